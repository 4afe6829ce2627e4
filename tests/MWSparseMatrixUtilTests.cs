/*
 * Exercises the sparse helper's Get, Set and ToArray on native sparse arrays created through the
 * proxy library. Value builds the 1-by-1 inputs and Read reads 1-by-1 results back.
 */
using System;
using System.Runtime.InteropServices;
using MathWorks.MATLAB.NET.Utility;
using Xunit;

public unsafe class MWSparseMatrixUtilTests
{
    [DllImport("mxproxy", EntryPoint = "mxCreateSparseNumericMatrix_730_proxy")] static extern IntPtr Sparse(nuint m, nuint n, nuint nzmax, int classid, int complexity);
    [DllImport("mxproxy")] static extern IntPtr mxCreateNumericMatrix_730_proxy(nuint m, nuint n, int classid, int complexity);
    [DllImport("mxproxy")] static extern void* mxGetData_proxy(IntPtr pa);
    [DllImport("mxproxy")] static extern void* mxGetImagData_proxy(IntPtr pa);
    [DllImport("mxproxy")] static extern nuint* mxGetJc_730_proxy(IntPtr pa);
    [DllImport("mxproxy")] static extern nuint mxGetNzmax_730_proxy(IntPtr pa);

    static IntPtr Value<T>(int classid, T real, T imag) where T : unmanaged
    {
        // The scalar is made complex only when imag differs from the type's default, and the
        // imaginary part is written only if that buffer exists.
        IntPtr pa = mxCreateNumericMatrix_730_proxy(1, 1, classid, imag.Equals(default(T)) ? 0 : 1);
        *(T*)mxGetData_proxy(pa) = real;
        if (mxGetImagData_proxy(pa) != null) *(T*)mxGetImagData_proxy(pa) = imag;
        return pa;
    }

    static T Read<T>(IntPtr pa) where T : unmanaged => *(T*)mxGetData_proxy(pa);

    [Fact]
    public void GetReadsElements()
    {
        MWSparseMatrixUtil real = new(Sparse(3, 2, 0, 6, 0));
        real.Set(new[] { 2, 2 }, Value(6, 2.5, 0.0));
        // In this 3-row array, linear index 5 maps to zero-based row 1, column 1, which is the
        // element set just above.
        Assert.Equal(2.5, Read<double>(real.Get(new[] { 5 })));
        Assert.Equal(0.0, Read<double>(real.Get(new[] { 1, 2 })));
        MWSparseMatrixUtil complex = new(Sparse(2, 2, 1, 6, 1));
        complex.Set(new[] { 1, 2 }, Value(6, 3.0, 4.0));
        IntPtr element = complex.Get(new[] { 1, 2 });
        Assert.Equal(3.0, Read<double>(element));
        Assert.Equal(4.0, *(double*)mxGetImagData_proxy(element));
        MWSparseMatrixUtil logical = new(Sparse(2, 2, 0, 3, 0));
        logical.Set(new[] { 2, 1 }, Value(3, true, false));
        Assert.True(Read<bool>(logical.Get(new[] { 2, 1 })));
        // Expects Get on a sparse array with class id 4 to return IntPtr.Zero.
        Assert.Equal(IntPtr.Zero, new MWSparseMatrixUtil(Sparse(1, 1, 0, 4, 0)).Get(new[] { 1, 1 }, true));
    }

    [Fact]
    public void SetInsertsInRowOrderGrowsStorageAndSkipsZeros()
    {
        // With nzmax 1, the second and third inserts each grow storage by one entry.
        IntPtr pa = Sparse(3, 3, 1, 6, 0), text = Sparse(1, 1, 1, 4, 0);
        MWSparseMatrixUtil matrix = new(pa);
        // Traced through Set: jc ends as 0,1,3,3 with nzmax 3, and the zero at (3,3) adds no
        // entry.
        matrix.Set(new[] { 3, 2 }, Value(6, 7.0, 0.0));
        matrix.Set(new[] { 2, 1 }, Value(6, 5.0, 0.0));
        matrix.Set(new[] { 1, 2 }, Value(6, 4.0, 0.0));
        matrix.Set(new[] { 3, 3 }, Value(6, 0.0, 0.0));
        Assert.Equal(new double[,] { { 0, 4, 0 }, { 5, 0, 0 }, { 0, 7, 0 } }, matrix.ToArray(true));
        Assert.Equal(3u, mxGetJc_730_proxy(pa)[3]);
        Assert.Equal(3u, mxGetNzmax_730_proxy(pa));
        // Expects Set on a class id 4 array to store nothing, so jc[1] stays 0.
        new MWSparseMatrixUtil(text).Set(new[] { 1, 1 }, Value<short>(4, 65, 0));
        Assert.Equal(0u, mxGetJc_730_proxy(text)[1]);
    }

    [Fact]
    public void ToArrayCopiesEitherPart()
    {
        MWSparseMatrixUtil complex = new(Sparse(2, 2, 0, 6, 1));
        // A value with a zero real part but a nonzero imaginary part must still create an entry:
        // the real copy shows 0 there and the imaginary copy shows 6.
        complex.Set(new[] { 2, 2 }, Value(6, 0.0, 6.0));
        complex.Set(new[] { 1, 1 }, Value(6, 1.0, 2.0));
        Assert.Equal(new double[,] { { 1, 0 }, { 0, 0 } }, complex.ToArray(true));
        Assert.Equal(new double[,] { { 2, 0 }, { 0, 6 } }, complex.ToArray(false));
        MWSparseMatrixUtil int32 = new(Sparse(1, 2, 0, 12, 0));
        int32.Set(new[] { 1, 2 }, Value(12, -9, 0));
        Assert.Equal(new int[,] { { 0, -9 } }, int32.ToArray(true));
        // Expects ToArray to return null for sparse arrays with class ids 3 and 4.
        Assert.All(new[] { 3, 4 }, classid => Assert.Null(new MWSparseMatrixUtil(Sparse(1, 1, 0, classid, 0)).ToArray(true)));
    }
}
