using System;
using Microsoft.FSharp.Core;

namespace FKERNEL
{
    /// <summary>
    /// Base of every kernel wrapper; the host's connect points hand their lines back under this
    /// type.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CFKernelObjectBase
    {
    }

    /// <summary>
    /// A host kernel object: the geometry stays in the host, so each member asks it anew through
    /// the delegate handed in with the handle.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CFKernelObject : CFKernelObjectBase
    {
        internal IntPtr m_nthis;
        internal KernelObject_GetPointDelegate m_GetPosition;
        internal KernelObject_GetPointDelegate m_GetEnd;
        internal KernelObject_GetEngineObjectDelegate m_GetEngineObject;
        internal KernelObject_GetConnectedPointDelegate m_GetConnectedPoint;

        public CFKernelObject(IntPtr nthis, KernelObject_GetPointDelegate get_position, KernelObject_GetPointDelegate get_end, KernelObject_GetEngineObjectDelegate get_engine_object, KernelObject_GetConnectedPointDelegate get_connected_point)
        {
            m_nthis = nthis;
            m_GetPosition = get_position;
            m_GetEnd = get_end;
            m_GetEngineObject = get_engine_object;
            m_GetConnectedPoint = get_connected_point;
        }

        public IntPtr nthis => m_nthis;
        public Tuple<double, double> position => m_GetPosition(m_nthis);
        public Tuple<double, double> endd => m_GetEnd(m_nthis);
        /// <summary>
        /// The engine object that owns this kernel object; FKERNEL does not know the engine types,
        /// so the caller casts it.
        /// </summary>
        public object GetEngineObject() => m_GetEngineObject(m_nthis);
        /// <summary>
        /// The connect point at the start of the line.
        /// </summary>
        public CFConnectPoint GetConnectedPoint() => m_GetConnectedPoint(m_nthis);
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CFKernel1DLine : CFKernelObject
    {
        internal Kernel_GetValueDelegate m_GetWidth;
        internal Kernel_GetValueDelegate m_GetLength;
        internal KernelLine_GetOtherPointDelegate m_GetOtherPoint;

        public CFKernel1DLine(IntPtr nthis, KernelObject_GetPointDelegate get_position, KernelObject_GetPointDelegate get_end, KernelObject_GetEngineObjectDelegate get_engine_object, KernelObject_GetConnectedPointDelegate get_connected_point, Kernel_GetValueDelegate get_width, Kernel_GetValueDelegate get_length, KernelLine_GetOtherPointDelegate get_other_point)
            : base(nthis, get_position, get_end, get_engine_object, get_connected_point)
        {
            m_GetWidth = get_width;
            m_GetLength = get_length;
            m_GetOtherPoint = get_other_point;
        }

        public double width => m_GetWidth(m_nthis);
        public double length => m_GetLength(m_nthis);
        /// <summary>
        /// The connect point at the other end of the line from conn_point.
        /// </summary>
        public CFConnectPoint GetOtherPoint(CFConnectPoint conn_point) => m_GetOtherPoint(m_nthis, conn_point.m_nthis);
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CFKernel1DCircle : CFKernelObject
    {
        internal Kernel_GetValueDelegate m_GetRadius;

        public CFKernel1DCircle(IntPtr nthis, KernelObject_GetPointDelegate get_position, KernelObject_GetEngineObjectDelegate get_engine_object, Kernel_GetValueDelegate get_radius)
            : base(nthis, get_position, get_position, get_engine_object, null)
        {
            m_GetRadius = get_radius;
        }

        public double Radius => m_GetRadius(m_nthis);
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CFConnectPoint : CFKernelObject
    {
        internal ConnectPoint_GetConnected1DLinesDelegate m_GetConnected1DLines;

        public CFConnectPoint(IntPtr nthis, KernelObject_GetPointDelegate get_position, ConnectPoint_GetConnected1DLinesDelegate get_connected_lines)
            : base(nthis, get_position, get_position, null, null)
        {
            m_GetConnected1DLines = get_connected_lines;
        }

        /// <summary>
        /// The lines that end at this point, as the host holds them now.
        /// </summary>
        public CFKernelObjectBase[] GetConnected1DLines() => m_GetConnected1DLines(m_nthis);
    }

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate Tuple<double, double> KernelObject_GetPointDelegate(IntPtr p0);

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate object KernelObject_GetEngineObjectDelegate(IntPtr p0);

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate CFConnectPoint KernelObject_GetConnectedPointDelegate(IntPtr p0);

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate double Kernel_GetValueDelegate(IntPtr p0);

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate CFConnectPoint KernelLine_GetOtherPointDelegate(IntPtr p0, IntPtr p1);

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate CFKernelObjectBase[] ConnectPoint_GetConnected1DLinesDelegate(IntPtr p0);

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate void KernelDistanceMeasurer_SetProcessTextsDelegate(IntPtr p0, int p1);
}
