// Stand-in of the native PCB CAD program that loads the engine plug-in: its board (objects,
// layers, nets, footprints), its geometry kernel (connect points, lines, circles, pads, texts)
// and the callbacks it hands to the plug-in's classes. It is not the CAD program: every shape is
// a segment with a radius (a disk when both ends meet), and distances come from that geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FENGINE;
using FGLOBAL;
using FKERNEL;
using Microsoft.FSharp.Collections;

namespace Host
{
    /// <summary>
    /// One point of the host's kernel; traces that share it are joined there.
    /// </summary>
    public class Pt
    {
        public double X, Y;
        public bool IsKeyPoint;
        public CFConnectPoint ConnectPoint;
        internal List<Shape> Lines = new List<Shape>();
        internal Tuple<double, double> Position => Tuple.Create(X, Y);
    }

    /// <summary>
    /// A kernel object: the segment A-B widened by R on every side.
    /// </summary>
    public class Shape
    {
        internal Pt A, B;
        internal double R;
        internal CFKernelObject Wrapper;
        internal Item Owner;
    }

    /// <summary>
    /// A board object as the host holds it.
    /// </summary>
    public class Item
    {
        public string Name;
        public int Type;
        public CFEngineObject Engine;
        public CFEngineLayer Layer;
        public CFEngineNet Net;
        public Shape Shape;
        public bool IsTop = true;
        public bool IllegalToSimplify, AddedByRouter;
        internal List<Item> Members = new List<Item>();
    }

    public class Error
    {
        public string Message;
        public int CheckId;
        public CFEngineObject First, Second;
    }

    public class Board
    {
        // Host object type codes.
        public const int TRACE = 1, CIRCLE = 2, PAD = 3, TEXT = 4, VIA = 5, FOOTPRINT = 18, ALL = 2000;
        static readonly IntPtr IS_SILK = (IntPtr)1, IS_ATTR = (IntPtr)2, IS_BOARD = (IntPtr)3, IS_COPPER = (IntPtr)4;

        public readonly CFEngine Engine;
        public readonly CFEngineLayer Silk, Attribute, Outline, Copper;
        public readonly CFKernelDistanceMeasurer DistanceMeasurer;
        public readonly List<Error> Errors = new List<Error>();
        public readonly List<string> Deleted = new List<string>();
        public readonly List<string> Involved = new List<string>();
        public int EndOps;
        public bool ProcessTexts;
        /// <summary>
        /// An end given as this point is left where it is by SetParam.
        /// </summary>
        public readonly Tuple<double, double> NullPoint = Tuple.Create(double.NaN, double.NaN);

        readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        readonly List<Item> items = new List<Item>();
        readonly Dictionary<CFEngineNet, string> netNames = new Dictionary<CFEngineNet, string>();
        readonly List<Tuple<Pt, double, double>> undo = new List<Tuple<Pt, double, double>>();
        int next = 100;

        // The callbacks, one instance each, shared by every object.
        readonly EngineObject_GetBoundRectDelegate getBoundRect;
        readonly EngineObject_GetNameDelegate getName;
        readonly EngineObject_GetIntersectingObjectsDelegate getIntersecting;
        readonly EngineObject_GetNetDelegate getNet;
        readonly EngineObject_SetNetDelegate setNet;
        readonly EngineObject_GetLayerDelegate getLayer;
        readonly EngineObject_GetIntersectionGroupPtrDelegate getGroup;
        readonly EngineTrace_SetParamDelegate setParam;
        readonly KernelObject_GetPointDelegate getStart, getEnd;
        readonly KernelObject_GetEngineObjectDelegate getEngineObject;
        readonly KernelObject_GetConnectedPointDelegate getConnectedPoint;
        readonly Kernel_GetValueDelegate getWidth, getLength, getRadius;
        readonly KernelLine_GetOtherPointDelegate getOtherPoint;
        readonly ConnectPoint_GetConnected1DLinesDelegate getLines;

        public Board()
        {
            getBoundRect = (h, f) => BoundRect(ItemOf(h).Shape);
            getName = (h, f) => ItemOf(h).Name;
            getIntersecting = (h, f) => Intersecting(ItemOf(h)).Select(i => (CFEngineObjectBase)i.Engine).ToArray();
            getNet = (h, f) => ItemOf(h).Net;
            setNet = (h, f, net) => ItemOf(h).Net = net;
            getLayer = (h, f) => ItemOf(h).Layer;
            getGroup = h => ItemOf(h).Net == null ? IntPtr.Zero : ItemOf(h).Net.nthis;
            setParam = SetParam;
            getStart = h => ShapeOf(h).A.Position;
            getEnd = h => ShapeOf(h).B.Position;
            getEngineObject = h => ShapeOf(h).Owner.Engine;
            getConnectedPoint = h => ShapeOf(h).A.ConnectPoint;
            getWidth = h => 2 * ShapeOf(h).R;
            getLength = h => Dist(ShapeOf(h).A.Position, ShapeOf(h).B.Position);
            getRadius = h => ShapeOf(h).R;
            getOtherPoint = (h, p) => ShapeOf(h).A.ConnectPoint.nthis == p ? ShapeOf(h).B.ConnectPoint : ShapeOf(h).A.ConnectPoint;
            getLines = h => ((Pt)handles[h]).Lines.Select(s => (CFKernelObjectBase)s.Wrapper).ToArray();

            Engine = new CFEngine(NewHandle(this), NewHandle(this), (ctx, type) => GetObjects(type),
                ctx => netNames.Keys.ToArray(), ctx => EndOps++, (ctx, h) => Delete(ItemOf(h)));
            Silk = NewLayer(IS_SILK);
            Attribute = NewLayer(IS_ATTR);
            Outline = NewLayer(IS_BOARD);
            Copper = NewLayer(IS_COPPER);
            DistanceMeasurer = new CFKernelDistanceMeasurer(NewHandle(this), (m, f, a, b) => Distance(ShapeOf(a), ShapeOf(b)), IntPtr.Zero,
                (m, on) => ProcessTexts = on != 0);
        }

        IntPtr NewHandle(object o)
        {
            IntPtr h = (IntPtr)(next++);
            handles[h] = o;
            return h;
        }

        Item ItemOf(IntPtr h) => (Item)handles[h];
        Shape ShapeOf(IntPtr h) => (Shape)handles[h];

        CFEngineLayer NewLayer(IntPtr type)
        {
            IntPtr h = NewHandle(type);
            return new CFEngineLayer(h, h, (l, func) => func == type, IS_SILK, IS_ATTR, IS_BOARD);
        }

        public CFEngineNet AddNet(string name)
        {
            IntPtr h = NewHandle(name);
            CFEngineNet net = new CFEngineNet(h);
            netNames[net] = name;
            return net;
        }

        public string NetName(CFEngineNet net) => net == null ? "(none)" : netNames[net];

        public Pt Point(double x, double y)
        {
            Pt p = new Pt { X = x, Y = y };
            p.ConnectPoint = new CFConnectPoint(NewHandle(p), h => ((Pt)handles[h]).Position, getLines);
            return p;
        }

        Shape NewShape(Pt a, Pt b, double r, Func<IntPtr, CFKernelObject> wrap)
        {
            Shape s = new Shape { A = a, B = b, R = r };
            s.Wrapper = wrap(NewHandle(s));
            return s;
        }

        Item Add(string name, int type, CFEngineLayer layer, Shape shape, CFEngineObject master, CFEngineNet net, Func<IntPtr, CFEngineObject> make)
        {
            Item item = new Item { Name = name, Type = type, Layer = layer, Shape = shape, Net = net };
            IntPtr h = NewHandle(item);
            item.Engine = make(h);
            shape.Owner = item;
            // The host keeps each object's type in its own memory; the plug-in reads it there.
            IntPtr type_ptr = Marshal.AllocHGlobal(sizeof(int));
            Marshal.WriteInt32(type_ptr, type);
            item.Engine.SetType(type_ptr);
            item.Engine.BindCommonFunctions(IntPtr.Zero, getBoundRect, IntPtr.Zero, getName, IntPtr.Zero, getIntersecting,
                IntPtr.Zero, getNet, IntPtr.Zero, setNet, IntPtr.Zero, getLayer);
            item.Engine.BindCommonStubFunctions(getGroup);
            if (master != null)
            {
                item.Engine.master = master;
                ((Item)handles[master.nthis]).Members.Add(item);
            }
            items.Add(item);
            return item;
        }

        public Item Find(CFEngineObjectBase obj) => obj == null ? null : (Item)handles[obj.nthis];
        public string NameOf(CFEngineObjectBase obj) => Find(obj).Name;
        public IEnumerable<Item> Items => items;

        public CFEngineTrace AddTrace(string name, CFEngineLayer layer, Pt a, Pt b, double width, CFEngineObject master = null, CFEngineNet net = null)
        {
            Shape s = NewShape(a, b, width / 2, h => new CFKernel1DLine(h, getStart, getEnd, getEngineObject, getConnectedPoint, getWidth, getLength, getOtherPoint));
            a.Lines.Add(s);
            b.Lines.Add(s);
            return (CFEngineTrace)Add(name, TRACE, layer, s, master, net,
                h => new CFEngineTrace(h, h, h, setParam, h, null, (CFKernel1DLine)s.Wrapper, items.Count)).Engine;
        }

        public CFEngineTrace AddTrace(string name, CFEngineLayer layer, double x1, double y1, double x2, double y2, double width, CFEngineObject master = null, CFEngineNet net = null)
            => AddTrace(name, layer, Point(x1, y1), Point(x2, y2), width, master, net);

        public CFEngineCircle AddCircle(string name, CFEngineLayer layer, double x, double y, double radius, CFEngineObject master = null)
        {
            Pt c = Point(x, y);
            Shape s = NewShape(c, c, radius, h => new CFKernel1DCircle(h, getStart, getEngineObject, getRadius));
            return (CFEngineCircle)Add(name, CIRCLE, layer, s, master, null, h => new CFEngineCircle(h, h, h, (CFKernel1DCircle)s.Wrapper, 32)).Engine;
        }

        CFKernelObject PlainKernelObject(IntPtr h) => new CFKernelObject(h, getStart, getEnd, getEngineObject, getConnectedPoint);

        public CFEnginePad AddPad(string name, double x, double y, double size, CFEngineObject master, CFEngineNet net = null)
        {
            Pt c = Point(x, y);
            Shape s = NewShape(c, c, size / 2, PlainKernelObject);
            return (CFEnginePad)Add(name, PAD, Copper, s, master, net, h => new CFEnginePad(h, h, h, s.Wrapper)).Engine;
        }

        public CFEngineVia AddVia(string name, double x, double y, double size, CFEngineNet net = null)
        {
            Pt c = Point(x, y);
            Shape s = NewShape(c, c, size / 2, PlainKernelObject);
            return (CFEngineVia)Add(name, VIA, Copper, s, null, net, h => new CFEngineVia(h, h, h, s.Wrapper)).Engine;
        }

        /// <summary>
        /// A text written along (x1, y1)-(x2, y2), height high.
        /// </summary>
        public CFEngineText AddText(string name, CFEngineLayer layer, double x1, double y1, double x2, double y2, double height)
        {
            Shape s = NewShape(Point(x1, y1), Point(x2, y2), height / 2, PlainKernelObject);
            return (CFEngineText)Add(name, TEXT, layer, s, null, null, h => new CFEngineText(h, h, h, s.Wrapper)).Engine;
        }

        public CFEngineFootprintPCB AddFootprint(string name, double x, double y, bool top = true)
        {
            Pt c = Point(x, y);
            Shape s = NewShape(c, c, 0, PlainKernelObject);
            Item item = Add(name, FOOTPRINT, null, s, null, null, h => new CFEngineFootprintPCB(h, h, h, s.Wrapper, 0, 0,
                IntPtr.Zero, (fp, f) => Members(fp).Where(i => i.Type == PAD).Select(i => i.Engine).ToArray(),
                IntPtr.Zero, (fp, f) => ItemOf(fp).IsTop,
                IntPtr.Zero, (fp, f, silk_only) => Members(fp).Where(i => i.Type != PAD && (!silk_only || i.Layer == Silk)).Select(i => i.Engine).ToArray(),
                IntPtr.Zero, (fp, f, point) => { point.x = ItemOf(fp).Shape.A.X; point.y = ItemOf(fp).Shape.A.Y; }));
            item.IsTop = top;
            return (CFEngineFootprintPCB)item.Engine;
        }

        /// <summary>
        /// A footprint with pads of the given names at (x + dx, y + dy), 60 across.
        /// </summary>
        public CFEngineFootprintPCB AddFootprint(string name, double x, double y, params Tuple<string, double, double>[] pads)
        {
            CFEngineFootprintPCB fp = AddFootprint(name, x, y);
            foreach (var pad in pads)
                AddPad(pad.Item1, x + pad.Item2, y + pad.Item3, 60, fp);
            return fp;
        }

        /// <summary>
        /// A rectangle of four traces named name.1 to name.4.
        /// </summary>
        public void AddBox(string name, CFEngineLayer layer, double left, double top, double right, double bottom, double width, CFEngineObject master = null)
        {
            AddTrace(name + ".1", layer, left, top, right, top, width, master);
            AddTrace(name + ".2", layer, right, top, right, bottom, width, master);
            AddTrace(name + ".3", layer, right, bottom, left, bottom, width, master);
            AddTrace(name + ".4", layer, left, bottom, left, top, width, master);
        }

        public CFEngineObject Get(string name) => items.First(i => i.Name == name).Engine;
        public CFEngineObject[] On(CFEngineLayer layer) => items.Where(i => i.Layer == layer).Select(i => i.Engine).ToArray();

        List<Item> Members(IntPtr fp) => ItemOf(fp).Members.Where(items.Contains).ToList();

        CFEngineObject[] GetObjects(int type) => items.Where(i => type == ALL || i.Engine.obj_type == type).Select(i => i.Engine).ToArray();

        void Delete(Item item)
        {
            items.Remove(item);
            item.Shape.A.Lines.Remove(item.Shape);
            item.Shape.B.Lines.Remove(item.Shape);
            Deleted.Add(item.Name);
        }

        /// <summary>
        /// Copies the rectangle into the host's memory as left, right, top, bottom.
        /// </summary>
        public IntPtr NativeRect(FRECTD rect)
        {
            IntPtr p = Marshal.AllocHGlobal(4 * sizeof(double));
            Marshal.Copy(new[] { rect.left, rect.right, rect.top, rect.bottom }, 0, p, 4);
            return p;
        }

        public static FRECTD Rect(double left, double right, double top, double bottom)
            => new FRECTD(0) { left = left, right = right, top = top, bottom = bottom };

        static FRECTD BoundRect(Shape s)
            => Rect(Math.Min(s.A.X, s.B.X) - s.R, Math.Max(s.A.X, s.B.X) + s.R, Math.Min(s.A.Y, s.B.Y) - s.R, Math.Max(s.A.Y, s.B.Y) + s.R);

        static double Dist(Tuple<double, double> p, Tuple<double, double> q) => GEOMCALC.GetDistanceBetweenPoints(p, q);

        static double SegmentToPoint(Shape s, Tuple<double, double> p)
            => GEOMCALC.GetDistanceToSegment(s.A.Position, s.B.Position, p);

        static bool Crosses(Shape s, Shape t)
        {
            Func<Pt, Pt, Pt, double> side = (a, b, c) => Math.Sign((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));
            return side(s.A, s.B, t.A) * side(s.A, s.B, t.B) < 0 && side(t.A, t.B, s.A) * side(t.A, t.B, s.B) < 0;
        }

        /// <summary>
        /// The gap between two shapes: zero or less when they overlap. While texts are not
        /// processed, a text is never near anything.
        /// </summary>
        public double Distance(Shape s, Shape t)
        {
            if (!ProcessTexts && (s.Owner.Type == TEXT || t.Owner.Type == TEXT))
                return double.MaxValue;
            double d = Crosses(s, t) ? 0 : new[] { SegmentToPoint(s, t.A.Position), SegmentToPoint(s, t.B.Position), SegmentToPoint(t, s.A.Position), SegmentToPoint(t, s.B.Position) }.Min();
            return d - s.R - t.R;
        }

        IEnumerable<Item> Intersecting(Item item)
            => items.Where(i => i != item && i.Type != FOOTPRINT && Distance(item.Shape, i.Shape) <= 0).ToList();

        public CFDesignRuleCheck NewDesignRuleCheck(double min_hole, int divide_x, int divide_y)
        {
            return new CFDesignRuleCheck(NewHandle(this), IntPtr.Zero,
                (d, f, message, id, a, b) => Errors.Add(new Error { Message = message, CheckId = id, First = ItemOf(a).Engine, Second = ItemOf(b).Engine }),
                Engine, min_hole, divide_x, divide_y, DistanceMeasurer);
        }

        public CFImportNetlistManager NewImportNetlistManager() => new CFImportNetlistManager(NewHandle(this), Engine);

        /// <summary>
        /// Copper objects of another net closer than this to a moved trace are a clearance
        /// violation.
        /// </summary>
        public double Clearance = 10;

        public CFLayoutImprover NewLayoutImprover(double board_contour_closeness)
        {
            Func<IntPtr, Item> line = h => ShapeOf(h).Owner;
            return new CFLayoutImprover(NewHandle(this),
                (s, pos) => Undo((int)pos),
                (s, h, closeness) => items.Any(i => i.Layer == Outline && Distance(line(h).Shape, i.Shape) < closeness),
                (s, h, flag) => ((Pt)handles[h]).IsKeyPoint || items.Any(i => i.Type == PAD && SegmentToPoint(i.Shape, ((Pt)handles[h]).Position) <= i.Shape.R),
                (s, h) => line(h).IllegalToSimplify,
                (s, h, group) => items.Any(i => i.Layer == Copper && i != line(h) && (i.Net == null || i.Net.nthis != group) && Distance(line(h).Shape, i.Shape) < Clearance),
                (s, h) => line(h).AddedByRouter,
                s => (IntPtr)undo.Count,
                (s, h) => Delete(ItemOf(h)),
                (s, h) => Involved.Add(ItemOf(h).Name),
                1.0, board_contour_closeness, NullPoint);
        }

        void SetParam(IntPtr h, double sx, double sy, double ex, double ey, int flags)
        {
            Shape s = ItemOf(h).Shape;
            Move(s.A, sx, sy);
            Move(s.B, ex, ey);
        }

        /// <summary>
        /// Moves a connect point, so every trace that ends there follows; the old place is kept
        /// for undo.
        /// </summary>
        void Move(Pt p, double x, double y)
        {
            if (double.IsNaN(x) && double.IsNaN(y))
                return;
            undo.Add(Tuple.Create(p, p.X, p.Y));
            p.X = x;
            p.Y = y;
        }

        void Undo(int pos)
        {
            for (int i = undo.Count - 1; i >= pos; i--)
            {
                undo[i].Item1.X = undo[i].Item2;
                undo[i].Item1.Y = undo[i].Item3;
                undo.RemoveAt(i);
            }
        }
    }
}
