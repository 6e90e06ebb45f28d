/*
 * Provides the geometry and unit layer that the rest of the program shares. Unit classes convert
 * millimetres, inches and mils to and from a native unit of 0.01 mm. FPOINTD and FRECTD hold
 * points and axis-aligned rectangles, and GEOMCALC measures angles and distances on (x, y) tuples.
 * A rectangle starts undefined, with every edge at -Double.MaxValue, and grows in place through
 * UnionWith. Coordinates count as equal within COOR_PRECISION, which is set once from 0.0001 inch.
 * CFEngineObjectBase wraps a native handle and ORs flag lists into one int, and a nested class
 * posts contact details as a web form on a background thread.
 */
namespace FGLOBAL {
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	[global::Microsoft.FSharp.Core.Measure]
	public class mm {
		/// <summary>
		/// One native unit is 0.01 mm, so a millimetre gives 100 and 25.4 mm give 2540, as 1 inch.
		/// </summary>
		public static double to_native(double x) =>
                                                   x * 100;
	}
	[global::System.Serializable]
	[global::Microsoft.FSharp.Core.Measure]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public class inch {
		public static double to_native(double x) =>
                                                   x * 2540;
	}
	[global::System.Serializable]
	[global::Microsoft.FSharp.Core.Measure]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public class mil {
		/// <summary>
		/// One mil is a thousandth of an inch, so 2540 / 1000 gives 2.54 native units per mil; 10
		/// mils give 25.4.
		/// </summary>
		public static double to_native(double x) =>
                                                   x * 2.54;
	}
	/// <summary>
	/// The x and y fields are public and mutable; value returns them as the (x, y) tuple that
	/// FRECTD and GEOMCALC take.
	/// </summary>
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	public class FPOINTD {
		public double x;
		public double y;
		/// <summary>
		/// Plain Euclidean distance, so swapping the two points gives the same result; (0, 0) to
		/// (3, 4) gives sqrt(9 + 16) = 5.
		/// </summary>
		[global::Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 2, 2 })]
		public static double
			Distance(
				double x1,
				double y1,
				double x2,
				double y2) {
			double a =
				x1 -
				x2;
			double b =
				y1 -
				y2;
			double c =
				(a *
				a) +
				(b *
				b);
			return global::System.Math.Sqrt(
				c);
		}
		public global::System.Tuple<double,
			double> value =>
                             new global::System.Tuple<double, double>(
				item1: x,
				item2: y);
	}
	/// <summary>
	/// top is the smaller y and bottom the larger, since UnionWith keeps the minimum top and the
	/// maximum bottom; the members change and read the four public fields in place.
	/// </summary>
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	public class FRECTD {
		public double left;
		public double right;
		public double top;
		public double bottom;
		/// <summary>
		/// All four edges take the value; UndefValue gives an undefined rectangle.
		/// </summary>
		public FRECTD(double value) {
			left = value;
			right = value;
			top = value;
			bottom = value;
		}
		/// <summary>
		/// Reads left, right, top and bottom, four doubles in that order, from the host's memory.
		/// </summary>
		public FRECTD(global::System.IntPtr ptr) {
			double[] edges = new double[4];
			// Copies 4 × 8 = 32 bytes, so ptr must point to at least that many readable bytes laid
			// out as left, right, top, bottom.
			global::System.Runtime.InteropServices.Marshal.Copy(ptr, edges, 0, 4);
			left = edges[0];
			right = edges[1];
			top = edges[2];
			bottom = edges[3];
		}
		/// <summary>
		/// 0 for a point inside or on the rectangle, else the distance to its nearest point.
		/// </summary>
		public double GetDistanceToPoint(global::System.Tuple<double, double> point) {
			// Each axis takes the larger overshoot past either edge, or 0 inside; for edges 0..10
			// by 0..5 and the point (13, 9), dx = 3, dy = 4 and the distance is 5.
			double dx = global::System.Math.Max(global::System.Math.Max(left - point.Item1, point.Item1 - right), 0);
			double dy = global::System.Math.Max(global::System.Math.Max(top - point.Item2, point.Item2 - bottom), 0);
			return FPOINTD.Distance(0, 0, dx, dy);
		}
		/// <summary>
		/// Changes this rectangle and returns the same instance, so every holder of the reference
		/// sees the grown edges.
		/// </summary>
		public FRECTD
			UnionWith(
				FRECTD other_rect) {
			// An undefined rectangle copies the other one instead of comparing, because edges at
			// -Double.MaxValue would never lose a "less than" test and left and top would stay
			// there; e.g. undefined united with 0..10 by 0..5 gives exactly 0..10 by 0..5.
			if (IsDefined) {
				if (other_rect.left < left)
				{
					left =
						other_rect.left;
				}
				if (other_rect.right > right)
				{
					right =
						other_rect.right;
				}
				if (other_rect.top < top)
				{
					top =
						other_rect.top;
				}
				if (other_rect.bottom > bottom)
				{
					bottom =
						other_rect.bottom;
				}
			}
			else {
				left =
					other_rect.left;
				right =
					other_rect.right;
				top =
					other_rect.top;
				bottom =
					other_rect.bottom;
			}
			return this;
		}
		/// <summary>
		/// Same value as NumUtils.UndefValue, so rectangles built from either one test as undefined
		/// here.
		/// </summary>
		public double UndefValue =>
			-global::System.Double.MaxValue;
		/// <summary>
		/// Resets all four edges in place to UndefValue, after which IsDefined is false and the
		/// next UnionWith copies its argument.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public void get_Undef() {
			left =
				UndefValue;
			right =
				left;
			top =
				left;
			bottom =
				left;
		}
		/// <summary>
		/// False only when all four edges equal UndefValue; a rectangle with even one other edge
		/// counts as defined.
		/// </summary>
		public bool IsDefined =>
			!(((UndefValue ==
				left) &
				(UndefValue ==
				right)) &
				(UndefValue ==
				top) &
				(UndefValue ==
				bottom));
		/// <summary>
		/// The absolute value keeps the width positive even when left and right are swapped; height
		/// below works the same way.
		/// </summary>
		public double width {
			get {
				double a =
					right -
					left;
				return global::System.Math.Abs(
					a);
			}
		}
		public double height {
			get {
				double a =
					bottom -
					top;
				return global::System.Math.Abs(
					a);
			}
		}
		public global::System.Tuple<double,
			double,
			double,
			double> value =>
			new global::System.Tuple<double, double, double, double>(
				item1: left,
				item2: right,
				item3: top,
				item4: bottom);
		/// <summary>
		/// The midpoint of each pair of edges; edges 0..10 by 0..5 give (5, 2.5).
		/// </summary>
		public global::System.Tuple<double,
			double> center =>
			new global::System.Tuple<double, double>(
				item1:
				(left +
				right) /
				2,
				item2:
				(top +
				bottom) /
				2);
		/// <summary>
		/// The four corners, in the order left-bottom, left-top, right-top, right-bottom, so
		/// consecutive entries share an edge.
		/// </summary>
		public global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<double,
			double>> points =>
			global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<double, double>>.Cons(
				new global::System.Tuple<double, double>(
					item1: left,
					item2: bottom),
				global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<double, double>>.Cons(
					new global::System.Tuple<double, double>(
						item1: left,
						item2: top),
					global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<double, double>>.Cons(
						new global::System.Tuple<double, double>(
							item1: right,
							item2: top),
						global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<double, double>>.Cons(
							new global::System.Tuple<double, double>(
								item1: right,
								item2: bottom),
							global::Microsoft.FSharp.Collections.FSharpList<global::System.Tuple<double, double>>.Empty))));
		/// <summary>
		/// The larger of width and height; on a tie it takes the height branch, which gives the
		/// same value.
		/// </summary>
		public double maxdim {
			get {
				double a =
					right -
					left;
				double b =
					global::System.Math.Abs(
						a);
				a =
					bottom -
					top;
				if (b >
					global::System.Math.Abs(
						a))
					{
						a =
							right -
							left;
						return global::System.Math.Abs(
							a);
					}
				else {
					a =
						bottom -
						top;
					return global::System.Math.Abs(
						a);
				}
			}
		}
	}
	/// <summary>
	/// Bit values that CombineSetParamFlags ORs together; SPF_SETPOSITION is 0x400 shifted left 16,
	/// i.e. 0x04000000.
	/// </summary>
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	public enum SetParamFlagEnumB {
		SPF_SETEND =
		0x00000002,
		SPF_SETBEGIN =
		0x00000100,
		SPF_SETPOSITION =
		0x00000400 <<
		16,
		SPF_NOTCALLBACK =
		0x00000080,
		SetIgnoreModifyBlockFlag =
		0x00000001,
		StartPointInterMap =
		0x00000004,
		SetModifyBlockFlag =
		0x00000008,
	}
	[global::Microsoft.FSharp.Core.AbstractClass]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	public abstract class CFEngineObjectBase {
		/// <summary>
		/// The native handle passed at construction; nothing here changes it afterwards.
		/// </summary>
		internal nint/*System.IntPtr*/ m_nthis;

		protected CFEngineObjectBase(nint nthis) {
			m_nthis = nthis;
		}
		public nint nthis => m_nthis;
		/// <summary>
		/// Layers and nets have no kernel object; the engine objects override this.
		/// </summary>
		public virtual FKERNEL.CFKernelObject GetKernelObject => null;
		/// <summary>
		/// With the base GetKernelObject this is false; it turns true only in a derived class whose
		/// override returns an object.
		/// </summary>
		public virtual bool KernelObjectExists => GetKernelObject != null;
		/// <summary>
		/// The type flags are false here; a derived class overrides the one that applies to it.
		/// </summary>
		public virtual bool IsCircle => false;
		public virtual bool IsArc => false;
		public virtual bool IsPad => false;
		public virtual bool IsHole => false;
		public virtual bool IsSelfAttribute => false;
		public virtual bool IsVia => false;
		public virtual bool IsTrace => false;
		public virtual bool IsText => false;
		public virtual bool IsFootprint => false;
		public virtual bool IsFootprintOld => false;
		public virtual bool IsFootprintPCB => false;
		public virtual bool IsGroup => false;
		public virtual bool IsFootprintExport => false;

		/// <summary>
		/// Folds the list with a bitwise OR starting from 0, so an empty list gives 0 and repeated
		/// flags change nothing; SPF_SETEND with SPF_SETBEGIN gives 0x102 = 258.
		/// </summary>
		public int
			CombineSetParamFlags(
				global::Microsoft.FSharp.Collections.FSharpList<SetParamFlagEnumB> flags) =>
			global::Microsoft.FSharp.Collections.ListModule.Fold<SetParamFlagEnumB,
				int>(new global::Internal.FlagCombiner.FlagOrClosure(), 0,
				flags);
	}
	[global::System.Serializable]
	[global::Microsoft.FSharp.Core.Measure]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public class native {
		/// <summary>
		/// Inverse of mm.to_native; 100 native units give 1 mm.
		/// </summary>
		public static double to_mm(double x) =>
                                               x *
			0.01;
		/// <summary>
		/// 2.54 native units give 1 mil, and 2540 give 1 inch in to_inch.
		/// </summary>
		public static double to_mil(double x) =>
                                               x *
			(1d /
			2.54d);
		public static double to_inch(double x) =>
                                               x *
			(1d / 2540);
	}
}
namespace Internal {
	internal static class FlagCombiner {
		[global::System.Serializable]
		internal class FlagOrClosure :
			global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<int,
			FGLOBAL.SetParamFlagEnumB,
			int> {
			internal FlagOrClosure() {
			}
			/// <summary>
			/// Fold passes the running result first and the next flag second, and the flag is cast
			/// to its int value before the OR.
			/// </summary>
			public override int Invoke(int result, FGLOBAL.SetParamFlagEnumB flag) =>
                                                                               (int)flag |
				result;
		}
	}
}
namespace FGLOBAL {
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
	public static class NumUtils {
		/// <summary>
		/// 0.254 native units, i.e. 0.00254 mm, from 0.0001 inch.
		/// </summary>
		[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
		public static double COOR_PRECISION =>
                                            global::Internal.Precision.CoordinatePrecision;
		/// <summary>
		/// The edge value of an undefined rectangle, as FRECTD.UndefValue.
		/// </summary>
		public static double UndefValue =>
			-global::System.Double.MaxValue;
		/// <summary>
		/// Strict less-than, so 10 and 10.2 are equal (0.2 &lt; 0.254), while a difference of
		/// exactly 0.254 is not.
		/// </summary>
		public static bool IsCoorEqual(double a, double b) =>
			global::System.Math.Abs(a - b) < COOR_PRECISION;
	}
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
	public static class COMMON {
		/// <summary>
		/// A new undefined rectangle at each read, since UnionWith grows the rectangle it is called
		/// on.
		/// </summary>
		public static FRECTD MINUS_INFINITY_FRECTD =>
			new FRECTD(NumUtils.UndefValue);
	}
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
	public static class GEOMCALC {
		public static double GetDistanceBetweenPoints(global::System.Tuple<double, double> p, global::System.Tuple<double, double> q) =>
			FPOINTD.Distance(p.Item1, p.Item2, q.Item1, q.Item2);
		/// <summary>
		/// The angle at p2 of the triangle p1, p2, p3, in degrees from 0 to 180.
		/// </summary>
		public static double GetTriangleAngleAtPoint2(global::System.Tuple<double, double> p1, global::System.Tuple<double, double> p2, global::System.Tuple<double, double> p3) {
			double ax = p1.Item1 - p2.Item1, ay = p1.Item2 - p2.Item2;
			double bx = p3.Item1 - p2.Item1, by = p3.Item2 - p2.Item2;
			// The absolute cross product and the dot product are sin and cos of the angle scaled
			// by the same lengths, so Atan2 gives 0 to π regardless of turn direction; p1 (1, 0),
			// p2 (0, 0), p3 (0, 1) give cross 1, dot 0 and 90 degrees.
			double a = global::System.Math.Atan2(global::System.Math.Abs(ax * by - ay * bx), ax * bx + ay * by);
			return a * 180 / global::System.Math.PI;
		}
		/// <summary>
		/// The foot of the perpendicular from p3 on the straight line through p1 and p2; p1 when
		/// both are the same point.
		/// </summary>
		public static global::System.Tuple<double, double> GetPointOnStraightNearestToPoint(global::System.Tuple<double, double> p1, global::System.Tuple<double, double> p2, global::System.Tuple<double, double> p3) {
			double dx = p2.Item1 - p1.Item1, dy = p2.Item2 - p1.Item2;
			double len2 = dx * dx + dy * dy;
			// t is the projection of p3 on the line as a fraction of p1-p2, and the zero-length
			// guard avoids dividing by zero; p1 (0, 0), p2 (10, 0), p3 (3, 4) give t = 0.3 and the
			// foot (3, 0).
			double t = len2 == 0 ? 0 : ((p3.Item1 - p1.Item1) * dx + (p3.Item2 - p1.Item2) * dy) / len2;
			return new global::System.Tuple<double, double>(p1.Item1 + t * dx, p1.Item2 + t * dy);
		}
		/// <summary>
		/// True when both ends of segment B lie within tol of segment A.
		/// </summary>
		public static bool IsLineBHiddenUnderLineA(global::System.Tuple<double, double> a1, global::System.Tuple<double, double> a2, global::System.Tuple<double, double> b1, global::System.Tuple<double, double> b2, double tol) =>
			GetDistanceToSegment(a1, a2, b1) <= tol && GetDistanceToSegment(a1, a2, b2) <= tol;
		/// <summary>
		/// The distance from p to the nearest point of segment a1-a2.
		/// </summary>
		public static double GetDistanceToSegment(global::System.Tuple<double, double> a1, global::System.Tuple<double, double> a2, global::System.Tuple<double, double> p) {
			global::System.Tuple<double, double> foot = GetPointOnStraightNearestToPoint(a1, a2, p);
			double len = GetDistanceBetweenPoints(a1, a2);
			// A foot beyond either end is replaced by that end: the one nearer to the foot.
			double from_a1 = GetDistanceBetweenPoints(a1, foot), from_a2 = GetDistanceBetweenPoints(a2, foot);
			// A foot within the segment is at most len from both ends; with a1 (0, 0), a2 (10, 0)
			// and p (13, 4), the foot (13, 0) is 13 from a1, so a2 is used and the result is 5.
			// When a1 equals a2, len is 0, the foot is a1 and the distance is measured from a1.
			if (from_a1 > len || from_a2 > len)
				foot = from_a1 < from_a2 ? a1 : a2;
			return GetDistanceBetweenPoints(foot, p);
		}
	}
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
	public static partial class WebUtils {
		[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
		[global::System.Serializable]
		public class OntraportCRM {
			internal string zip;
			internal string state;
			internal int reason;
			internal string phone;
			internal string lastname;
			internal string firstname;
			internal string email;
			internal string country;
			internal string company;
			internal string city;
			internal string addr2;
			internal string addr1;
			public OntraportCRM(int reason, string email, string firstname, string lastname, string company, string country, string phone, string addr1, string addr2, string city, string state, string zip) {
				this.reason = reason;
				this.email = email;
				this.firstname = firstname;
				this.lastname = lastname;
				this.company = company;
				this.country = country;
				this.phone = phone;
				this.addr1 = addr1;
				this.addr2 = addr2;
				this.city = city;
				this.state = state;
				this.zip = zip;
			}
			/// <summary>
			/// Every call starts its own thread and returns at once; nothing joins the thread or
			/// reports its outcome to the caller.
			/// </summary>
			public void Go() {
				new global::System.Threading.Thread(
					start: new global::System.Threading.ThreadStart(
						new global::FGLOBAL.WebUtils.ContactThread(
							this
							).Invoke)).Start();
			}
			internal void AddContact() {
				global::System.Threading.Thread.Sleep(100);
				global::System.Net.WebClient client =
					new global::System.Net.WebClient();
				global::System.Collections.Specialized.NameValueCollection values =
					new global::System.Collections.Specialized.NameValueCollection();
				values.Add(
					"busdiv", "p2p");
				// Reason 1 sends action "order" and 2 sends "cad-register"; any other value throws
				// on the background thread before a request is made.
				if (reason ==
					1)
				{
					values.Add(
						"action", "order");
				}
				else {
					if (reason ==
						2)
					{
						values.Add(
							"action", "cad-register");
					}
					else {
						throw new global::System.Exception(
							"reason must be either 1 (order) or 2 (register)");
					}
				}
				values.Add(
					"email", email);
				values.Add(
					"firstname", firstname);
				values.Add(
					"lastname", lastname);
				values.Add(
					"company", company);
				values.Add(
					"country", country);
				values.Add(
					"phone", phone);
				values.Add(
					"addr1", addr1);
				values.Add(
					"addr2", addr2);
				values.Add(
					"city", city);
				values.Add(
					"state", state);
				values.Add(
					"zip", zip);
				values.Add(
					"code", "YOUR_FORM_CODE");
				values.Add(
					"submitted", "1");
				string response;
				try {
					// UploadValues with "POST" sends the collection form-urlencoded and returns
					// the response body as bytes, which are decoded as UTF-8.
					byte[] bytes =
						client.UploadValues(
							ContactUrl("https://www.boardshop.example/_prog/contacts/add.php"), "POST", values);
					response =
						global::System.Text.Encoding.UTF8.GetString(
							bytes);
				}
				catch (global::System.Exception) {
					// Any failure of the upload or decoding becomes "ERROR" instead of escaping
					// the thread, so the Dispose call below still runs.
					response =
						"ERROR";
				}
				client.Dispose();
			}
		}
		[global::System.Serializable]
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto,
			CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
		[global::System.Runtime.CompilerServices.SpecialName]
		[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
		internal sealed class ContactThread {
			public OntraportCRM @this;
			internal ContactThread(OntraportCRM @this) {
				this.@this = @this;
			}
			internal void Invoke() {
				@this.AddContact();
			}
		}
	}
}
namespace Internal {
	/// <summary>
	/// The static constructor runs once, before the first read of CoordinatePrecision, so every
	/// coordinate comparison sees the same value.
	/// </summary>
	internal static class Precision {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		internal static readonly double CoordinatePrecision;

		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		internal static int Scratch;
		static Precision() {
			// 0.0001 × 2540 = 0.254 native units.
			CoordinatePrecision =
				global::FGLOBAL.inch.to_native(
				0.0001);
		}
	}
}
