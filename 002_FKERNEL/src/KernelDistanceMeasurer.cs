using System;
using Microsoft.FSharp.Core;

namespace FKERNEL
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CFKernelDistanceMeasurer
    {
        internal IntPtr m_nthis;

        /// <summary>
        /// Invoked with this measurer's handle, the functor, then both object handles.
        /// </summary>
        internal KernelDistanceMeasurer_GetDistanceDelegate m_GetDistance;
        internal IntPtr m_GetDistanceFunctor;

        public double GetDistance(CFKernelObject objA, CFKernelObject objB)
        {
            // Both objects are dereferenced without a null check, so a null argument throws
            // NullReferenceException before the native routine is called.
            return m_GetDistance(m_nthis, m_GetDistanceFunctor, objA.m_nthis, objB.m_nthis);
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate double KernelDistanceMeasurer_GetDistanceDelegate(IntPtr p0, IntPtr p1, IntPtr p2, IntPtr p3);
}
