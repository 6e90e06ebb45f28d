/*
 * Wraps a native distance measurer as a handle plus callbacks, and each public method forwards to
 * its stored delegate with the handle passed first.
 */
using System;
using Microsoft.FSharp.Core;

namespace FKERNEL
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CFKernelDistanceMeasurer
    {
        internal IntPtr m_nthis;

        internal KernelDistanceMeasurer_GetDistanceDelegate m_GetDistance;
        /// <summary>
        /// Opaque pointer passed back to the distance callback on every call, after the measurer
        /// handle.
        /// </summary>
        internal IntPtr m_GetDistanceFunctor;
        internal KernelDistanceMeasurer_SetProcessTextsDelegate m_SetProcessTexts;

        public CFKernelDistanceMeasurer(IntPtr nthis, KernelDistanceMeasurer_GetDistanceDelegate get_distance, IntPtr get_distance_functor, KernelDistanceMeasurer_SetProcessTextsDelegate set_process_texts)
        {
            m_nthis = nthis;
            m_GetDistance = get_distance;
            m_GetDistanceFunctor = get_distance_functor;
            m_SetProcessTexts = set_process_texts;
        }

        /// <summary>
        /// 1 makes the host's distances take texts by their outlines, 0 switches that off again.
        /// </summary>
        public void SetProcessTexts(int process_texts)
        {
            m_SetProcessTexts(m_nthis, process_texts);
        }

        public double GetDistance(CFKernelObject objA, CFKernelObject objB)
        {
            // Only the two objects' handles are passed to the callback, so a null objA or objB
            // throws before the callback runs.
            return m_GetDistance(m_nthis, m_GetDistanceFunctor, objA.m_nthis, objB.m_nthis);
        }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate double KernelDistanceMeasurer_GetDistanceDelegate(IntPtr p0, IntPtr p1, IntPtr p2, IntPtr p3);
}
