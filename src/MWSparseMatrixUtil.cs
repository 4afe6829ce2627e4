/*
 * Reads and writes single elements of a sparse MATLAB mxArray, and converts it to a managed Array,
 * by checking its class ID and calling a matching Module1 routine for each of six handled IDs. The
 * component-level Get and Set take a flag choosing real or imaginary data. The overloads without
 * that flag handle logical arrays on their own path, and for complex arrays they call the
 * component-level versions twice, joining or splitting the two parts through 1x1 numeric matrices.
 */
using System;
using System.Runtime.InteropServices;

namespace MathWorks.MATLAB.NET.Utility
{
    public class MWSparseMatrixUtil
    {
        /// <summary>
        /// The native sparse array that every call reads or writes; this class never copies or
        /// frees it.
        /// </summary>
        private unsafe mxArray_tag* m_pMXArray;

        public unsafe MWSparseMatrixUtil(IntPtr mxSparse)
        {
            this.m_pMXArray = (mxArray_tag*)mxSparse.ToPointer();
        }

        /// <summary>
        /// The flag picks the real part when true and the imaginary part otherwise; any class ID
        /// outside the six cases yields IntPtr.Zero, which callers must check before use.
        /// </summary>
        public unsafe IntPtr Get(int[] indices, [MarshalAs(UnmanagedType.U1)] bool realComponent)
        {
            IntPtr element;
            switch (Module1.mxGetClassID_proxy(this.m_pMXArray))
            {
                case 6:
                    {
                        element = new IntPtr(Module1.uo(this.m_pMXArray, indices, realComponent));
                        break;
                    }
                case 7:
                    {
                        element = new IntPtr(Module1.un(this.m_pMXArray, indices, realComponent));
                        break;
                    }
                case 9:
                    {
                        element = new IntPtr(Module1.uj(this.m_pMXArray, indices, realComponent));
                        break;
                    }
                case 10:
                    {
                        element = new IntPtr(Module1.uk(this.m_pMXArray, indices, realComponent));
                        break;
                    }
                case 12:
                    {
                        element = new IntPtr(Module1.ul(this.m_pMXArray, indices, realComponent));
                        break;
                    }
                case 14:
                    {
                        element = new IntPtr(Module1.um(this.m_pMXArray, indices, realComponent));
                        break;
                    }
                default:
                    {
                        element = IntPtr.Zero;
                        break;
                    }
            }
            return element;
        }

        public unsafe IntPtr Get(int[] indices)
        {
            // Logical arrays skip the real/imaginary split and go straight to their own routine.
            if (Module1.mxIsLogical_proxy(this.m_pMXArray))
            {
                return new IntPtr(Module1.ui(this.m_pMXArray, indices, true));
            }
            IntPtr element = this.Get(indices, true);
            // A real numeric element is returned as the real-component result with no further
            // work.
            if (!Module1.mxIsComplex_proxy(this.m_pMXArray))
            {
                return element;
            }
            // Both component results are read as mxArrays, and the class of the real part sets the
            // class of the combined matrix.
            mxArray_tag* realElement = (mxArray_tag*)element;
            mxArray_tag* imagElement = (mxArray_tag*)this.Get(indices, false);
            int classID = Module1.mxGetClassID_proxy(realElement);
            // The last argument 1 asks for a complex matrix, so it owns both a real and an
            // imaginary buffer.
            mxArray_tag* result = Module1.mxCreateNumericMatrix_730_proxy(1u, 1u, classID, 1);
            void* realData = Module1.mxGetData_proxy(realElement);
            void* imagData = Module1.mxGetData_proxy(imagElement);
            void* ownReal = Module1.mxGetData_proxy(result);
            void* ownImag = Module1.mxGetImagData_proxy(result);
            // Its own buffers are freed before being replaced, so the result points at the data of
            // realElement and imagElement rather than at copies.
            Module1.mxFree_proxy(ownReal);
            Module1.mxFree_proxy(ownImag);
            Module1.mxSetData_proxy(result, realData);
            Module1.mxSetImagData_proxy(result, imagData);
            return new IntPtr(result);
        }

        public unsafe void Set(int[] indices, [MarshalAs(UnmanagedType.U1)] bool realComponent, IntPtr pValueArray)
        {
            int classID = Module1.mxGetClassID_proxy(this.m_pMXArray);
            // Only the data pointer of pValueArray is passed on, and its class is not checked
            // against the target's; class IDs outside the cases below make the call do nothing.
            void* value = Module1.mxGetData_proxy((mxArray_tag*)pValueArray);
            switch (classID)
            {
                case 6:
                {
                    Module1.uv(this.m_pMXArray, indices, realComponent, value);
                    return;
                }
                case 7:
                {
                    Module1.uu(this.m_pMXArray, indices, realComponent, value);
                    return;
                }
                case 9:
                {
                    Module1.uq(this.m_pMXArray, indices, realComponent, value);
                    return;
                }
                case 10:
                {
                    Module1.ur(this.m_pMXArray, indices, realComponent, value);
                    return;
                }
                case 12:
                {
                    Module1.us(this.m_pMXArray, indices, realComponent, value);
                    return;
                }
                case 14:
                {
                    Module1.ut(this.m_pMXArray, indices, realComponent, value);
                    return;
                }
            }
        }

        public unsafe void Set(int[] indices, IntPtr pValueArray)
        {
            void* value = Module1.mxGetData_proxy((mxArray_tag*)pValueArray);
            // Logical targets take the value directly through their own routine.
            if (Module1.mxIsLogical_proxy(this.m_pMXArray))
            {
                Module1.up(this.m_pMXArray, indices, true, value);
                return;
            }
            // The real part is always written, but the imaginary part only when both target and
            // value are complex; a real value written into a complex target does not touch the
            // imaginary part.
            this.Set(indices, true, pValueArray);
            if (Module1.mxIsComplex_proxy(this.m_pMXArray) && Module1.mxIsComplex_proxy((mxArray_tag*)pValueArray))
            {
                int classID = Module1.mxGetClassID_proxy(this.m_pMXArray);
                // The component-level Set reads only mxGetData of its argument, so a real 1x1
                // carrier has its own buffer freed and swapped for the value's imaginary data.
                mxArray_tag* carrier = Module1.mxCreateNumericMatrix_730_proxy(1u, 1u, classID, 0);
                void* carrierData = Module1.mxGetData_proxy(carrier);
                void* imagValue = Module1.mxGetImagData_proxy((mxArray_tag*)pValueArray);
                Module1.mxFree_proxy(carrierData);
                Module1.mxSetData_proxy(carrier, imagValue);
                this.Set(indices, false, new IntPtr(carrier));
            }
        }

        /// <summary>
        /// Returns the real or imaginary part as a managed Array through the routine for the
        /// array's class, or null for any class ID outside the six handled.
        /// </summary>
        public unsafe Array ToArray([MarshalAs(UnmanagedType.U1)] bool real)
        {
            switch (Module1.mxGetClassID_proxy(this.m_pMXArray))
            {
                case 6:
                {
                    return Module1.vb(this.m_pMXArray, real);
                }
                case 7:
                {
                    return Module1.va(this.m_pMXArray, real);
                }
                case 9:
                {
                    return Module1.uw(this.m_pMXArray, real);
                }
                case 10:
                {
                    return Module1.ux(this.m_pMXArray, real);
                }
                case 12:
                {
                    return Module1.uy(this.m_pMXArray, real);
                }
                case 14:
                {
                    return Module1.uz(this.m_pMXArray, real);
                }
                default:
                {
                    return null;
                }
            }
        }
    }
}
