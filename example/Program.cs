/*
 * Builds a 3-by-3 sparse array with class id 6 and no stored entries. It stores each "row column
 * value" triple of command-line arguments, using 1-based indices, then prints element (1,1) and
 * the real part as a dense grid, row by row.
 */
using System;
using System.Runtime.InteropServices;
using MathWorks.MATLAB.NET.Utility;

// Writes "row column value" triples into a 3-by-3 sparse double array.
internal static unsafe class Program
{
    [DllImport("mxproxy")] private static extern IntPtr mxCreateSparseNumericMatrix_730_proxy(nuint m, nuint n, nuint nzmax, int classid, int complexity);
    [DllImport("mxproxy")] private static extern IntPtr mxCreateNumericMatrix_730_proxy(nuint m, nuint n, int classid, int complexity);
    [DllImport("mxproxy")] private static extern double* mxGetData_proxy(IntPtr pa);

    private static void Main(string[] args)
    {
        MWSparseMatrixUtil matrix = new MWSparseMatrixUtil(mxCreateSparseNumericMatrix_730_proxy(3, 3, 0, 6, 0));
        // Arguments are read three at a time, and a trailing group of fewer than three is ignored.
        for (int i = 0; i + 2 < args.Length; i += 3)
        {
            // Set is passed an array handle, so each number goes into a new 1-by-1 array through
            // its data pointer.
            IntPtr value = mxCreateNumericMatrix_730_proxy(1, 1, 6, 0);
            *mxGetData_proxy(value) = double.Parse(args[i + 2]);
            matrix.Set(new[] { int.Parse(args[i]), int.Parse(args[i + 1]) }, value);
        }
        Console.WriteLine("(1,1) = " + *mxGetData_proxy(matrix.Get(new[] { 1, 1 })));
        double[,] all = (double[,])matrix.ToArray(true);
        for (int row = 0; row < 3; row++)
        {
            Console.WriteLine(all[row, 0] + " " + all[row, 1] + " " + all[row, 2]);
        }
    }
}
