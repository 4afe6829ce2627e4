/*
 * Reads, writes and densifies elements of a native sparse array in compressed-column form through
 * the proxy library's entry points. Per-type wrappers pick a Get, Set or ToArray instantiation.
 * Find turns 1-based indices into a stored-entry position, and Set reuses that position as the
 * insertion point when the element is absent. Set grows the buffers and shifts column offsets so
 * that the array stays sorted, which later Find and ToArray calls depend on.
 */
using System;
using System.Runtime.InteropServices;

namespace MathWorks.MATLAB.NET.Utility
{
    /// <summary>The runtime's native array, handled here only by pointer.</summary>
    internal struct mxArray_tag
    {
    }

    /// <summary>The native array runtime's entry points, and the per-class helpers.</summary>
    internal static unsafe class Module1
    {
        /// <summary>
        /// The helpers read the sparse layout this way: ir holds each stored entry's zero-based
        /// row, sorted within a column. jc holds n+1 offsets, so column c spans jc[c] up to
        /// jc[c+1], and jc[n] counts all stored entries.
        /// </summary>
        [DllImport("mxproxy")] internal static extern int mxGetClassID_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")][return: MarshalAs(UnmanagedType.U1)] internal static extern bool mxIsLogical_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")][return: MarshalAs(UnmanagedType.U1)] internal static extern bool mxIsComplex_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")] internal static extern mxArray_tag* mxCreateNumericMatrix_730_proxy(nuint m, nuint n, int classid, int complexity);
        [DllImport("mxproxy")] internal static extern void* mxGetData_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")] internal static extern void* mxGetImagData_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")] internal static extern void mxSetData_proxy(mxArray_tag* pa, void* data);
        [DllImport("mxproxy")] internal static extern void mxSetImagData_proxy(mxArray_tag* pa, void* data);
        [DllImport("mxproxy")] internal static extern void mxFree_proxy(void* ptr);
        [DllImport("mxproxy")] internal static extern nuint mxGetM_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")] internal static extern nuint mxGetN_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")] internal static extern nuint* mxGetIr_730_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")] internal static extern nuint* mxGetJc_730_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")] internal static extern void mxSetIr_730_proxy(mxArray_tag* pa, nuint* ir);
        [DllImport("mxproxy")] internal static extern nuint mxGetNzmax_730_proxy(mxArray_tag* pa);
        [DllImport("mxproxy")] internal static extern void mxSetNzmax_730_proxy(mxArray_tag* pa, nuint nzmax);
        [DllImport("mxproxy")] internal static extern void* mxRealloc_proxy(void* ptr, nuint size);

        /// <summary>
        /// The seven getters bind Get to bool, byte, short, int, long, float and double in that
        /// order. The seven setters do the same for Set, and the last six bind ToArray to byte
        /// through double, with no bool version.
        /// </summary>
        internal static mxArray_tag* ui(mxArray_tag* pa, int[] indices, bool real) => Get<bool>(pa, indices, real);
        internal static mxArray_tag* uj(mxArray_tag* pa, int[] indices, bool real) => Get<byte>(pa, indices, real);
        internal static mxArray_tag* uk(mxArray_tag* pa, int[] indices, bool real) => Get<short>(pa, indices, real);
        internal static mxArray_tag* ul(mxArray_tag* pa, int[] indices, bool real) => Get<int>(pa, indices, real);
        internal static mxArray_tag* um(mxArray_tag* pa, int[] indices, bool real) => Get<long>(pa, indices, real);
        internal static mxArray_tag* un(mxArray_tag* pa, int[] indices, bool real) => Get<float>(pa, indices, real);
        internal static mxArray_tag* uo(mxArray_tag* pa, int[] indices, bool real) => Get<double>(pa, indices, real);
        internal static void up(mxArray_tag* pa, int[] indices, bool real, void* value) => Set<bool>(pa, indices, real, value);
        internal static void uq(mxArray_tag* pa, int[] indices, bool real, void* value) => Set<byte>(pa, indices, real, value);
        internal static void ur(mxArray_tag* pa, int[] indices, bool real, void* value) => Set<short>(pa, indices, real, value);
        internal static void us(mxArray_tag* pa, int[] indices, bool real, void* value) => Set<int>(pa, indices, real, value);
        internal static void ut(mxArray_tag* pa, int[] indices, bool real, void* value) => Set<long>(pa, indices, real, value);
        internal static void uu(mxArray_tag* pa, int[] indices, bool real, void* value) => Set<float>(pa, indices, real, value);
        internal static void uv(mxArray_tag* pa, int[] indices, bool real, void* value) => Set<double>(pa, indices, real, value);
        internal static Array uw(mxArray_tag* pa, bool real) => ToArray<byte>(pa, real);
        internal static Array ux(mxArray_tag* pa, bool real) => ToArray<short>(pa, real);
        internal static Array uy(mxArray_tag* pa, bool real) => ToArray<int>(pa, real);
        internal static Array uz(mxArray_tag* pa, bool real) => ToArray<long>(pa, real);
        internal static Array va(mxArray_tag* pa, bool real) => ToArray<float>(pa, real);
        internal static Array vb(mxArray_tag* pa, bool real) => ToArray<double>(pa, real);

        /// <summary>Whether the element is stored; gives its zero-based row, column and entry.</summary>
        private static bool Find(mxArray_tag* pa, int[] indices, out nuint row, out nuint column, out nuint entry)
        {
            // Two subscripts are taken as (row, column). A single index is split column-major: in
            // a 3-row array, index 5 becomes 4, giving column 4/3 = 1 and row 4%3 = 1. The scan
            // stops at the first entry whose row is not smaller, so on a miss, entry is where the
            // row belongs.
            nuint m = mxGetM_proxy(pa);
            row = (nuint)(indices[0] - 1);
            column = indices.Length > 1 ? (nuint)(indices[1] - 1) : row / m;
            row = indices.Length > 1 ? row : row % m;
            nuint* ir = mxGetIr_730_proxy(pa);
            nuint* jc = mxGetJc_730_proxy(pa);
            for (entry = jc[column]; entry < jc[column + 1] && ir[entry] < row; entry++)
            {
            }
            return entry < jc[column + 1] && ir[entry] == row;
        }

        private static mxArray_tag* Get<T>(mxArray_tag* pa, int[] indices, bool real) where T : unmanaged
        {
            // The caller receives a new 1-by-1 real array of the source's class. Nothing is copied
            // into it when the element is not stored, or when the imaginary part is asked for and
            // data is null.
            mxArray_tag* result = mxCreateNumericMatrix_730_proxy(1u, 1u, mxGetClassID_proxy(pa), 0);
            T* data = (T*)(real ? mxGetData_proxy(pa) : mxGetImagData_proxy(pa));
            if (Find(pa, indices, out _, out _, out nuint entry) && data != null)
            {
                *(T*)mxGetData_proxy(result) = data[entry];
            }
            return result;
        }

        /// <summary>An unstored element gets a new entry unless the value is zero.</summary>
        private static void Set<T>(mxArray_tag* pa, int[] indices, bool real, void* value) where T : unmanaged
        {
            T element = *(T*)value;
            if (!Find(pa, indices, out nuint row, out nuint column, out nuint entry))
            {
                // Skipping zeros keeps absent elements absent. A stored element set to zero keeps
                // its entry and holds zero.
                if (element.Equals(default(T)))
                {
                    return;
                }
                nuint n = mxGetN_proxy(pa);
                nuint* jc = mxGetJc_730_proxy(pa);
                nuint count = jc[n];
                // A count equal to nzmax means the buffers are full. ir, the real data and, for
                // complex arrays, the imaginary data each grow to hold exactly one more entry.
                if (count == mxGetNzmax_730_proxy(pa))
                {
                    nuint size = (count + 1) * (nuint)sizeof(T);
                    mxSetIr_730_proxy(pa, (nuint*)mxRealloc_proxy(mxGetIr_730_proxy(pa), (count + 1) * (nuint)sizeof(nuint)));
                    mxSetData_proxy(pa, mxRealloc_proxy(mxGetData_proxy(pa), size));
                    if (mxIsComplex_proxy(pa))
                    {
                        mxSetImagData_proxy(pa, mxRealloc_proxy(mxGetImagData_proxy(pa), size));
                    }
                    mxSetNzmax_730_proxy(pa, count + 1);
                }
                // The row and zero placeholders go in at the same entry in every buffer so the
                // buffers stay aligned, and the part not being set reads zero.
                Insert(mxGetIr_730_proxy(pa), entry, count, row);
                Insert((T*)mxGetData_proxy(pa), entry, count, default(T));
                if (mxIsComplex_proxy(pa))
                {
                    Insert((T*)mxGetImagData_proxy(pa), entry, count, default(T));
                }
                // Every later column start moves up by one, jc[n] included. For example, with jc =
                // 0,1,2,2, an insert in column 1 gives 0,1,3,3.
                for (nuint c = column + 1; c <= n; c++)
                {
                    jc[c]++;
                }
            }
            ((T*)(real ? mxGetData_proxy(pa) : mxGetImagData_proxy(pa)))[entry] = element;
        }

        private static void Insert<U>(U* buffer, nuint entry, nuint count, U item) where U : unmanaged
        {
            // Moves the count - entry elements at and after entry one slot up, then writes item.
            // The buffer must already hold count + 1 elements, which Set's growth step provides.
            nuint bytes = (count - entry) * (nuint)sizeof(U);
            Buffer.MemoryCopy(buffer + entry, buffer + entry + 1, bytes, bytes);
            buffer[entry] = item;
        }

        private static Array ToArray<T>(mxArray_tag* pa, bool real) where T : unmanaged
        {
            // Starts from an all-default M-by-N array and writes each stored entry at its row and
            // column. If the requested part has no buffer, the result stays all default.
            nuint n = mxGetN_proxy(pa);
            T[,] result = new T[mxGetM_proxy(pa), n];
            T* data = (T*)(real ? mxGetData_proxy(pa) : mxGetImagData_proxy(pa));
            nuint* ir = mxGetIr_730_proxy(pa);
            nuint* jc = mxGetJc_730_proxy(pa);
            for (nuint column = 0; data != null && column < n; column++)
            {
                for (nuint entry = jc[column]; entry < jc[column + 1]; entry++)
                {
                    result[ir[entry], column] = data[entry];
                }
            }
            return result;
        }
    }
}
