namespace FGLOBAL {
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	[global::Microsoft.FSharp.Core.Measure]
	public class mm {
		/// <summary>
		/// Scales millimetres by 0.01 into native units.
		/// </summary>
		public static double to_native(double x) =>
                                                   x * 0.01;
	}
	[global::System.Serializable]
	[global::Microsoft.FSharp.Core.Measure]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public class inch {
		/// <summary>
		/// One inch is 2540 native units, so 0.5 inch gives 1270.
		/// </summary>
		public static double to_native(double x) =>
                                                   x * 2540;
	}
	[global::System.Serializable]
	[global::Microsoft.FSharp.Core.Measure]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	public class mil {
		/// <summary>
		/// One mil is 2.54 native units, so 10 mil gives 25.4.
		/// </summary>
		public static double to_native(double x) =>
                                                   x * 2.54;
	}
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	public class FPOINTD {
		public double x;
		public double y;
		/// <summary>
		/// Euclidean distance; for (0,0) to (3,4) this returns 5. Coincident points give 0.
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
		/// <summary>
		/// Pairs the point as (x, y) in a new tuple on each read.
		/// </summary>
		public global::System.Tuple<double,
			double> value =>
                             new global::System.Tuple<double, double>(
				item1: x,
				item2: y);
	}
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	public class FRECTD {
		public double left;
		public double right;
		public double top;
		public double bottom;
		/// <summary>
		/// Grows this rectangle in place to cover other_rect and returns this same instance, so
		/// calls can be chained.
		/// </summary>
		public FRECTD
			UnionWith(
				FRECTD other_rect) {
			FRECTD a =
				this;
			// An undefined rectangle has only sentinel edges, so it takes the other rectangle's
			// edges outright instead of being compared with them.
			if (a.IsDefined) {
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
		/// All four edges hold this sentinel while the rectangle is undefined.
		/// </summary>
		public double UndefValue =>
			-global::System.Double.MaxValue;
		/// <summary>
		/// Resets all four edges to the undefined sentinel. It returns nothing and changes this
		/// instance.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public void get_Undef() {
			left =
				-global::System.Double.MaxValue;
			// Copies the sentinel from left so that all four edges hold the same value.
			right =
				left;
			top =
				left;
			bottom =
				left;
		}
		/// <summary>
		/// False only when all four edges equal the sentinel. A single real edge makes the
		/// rectangle count as defined.
		/// </summary>
		public bool IsDefined =>
			!(((-global::System.Double.MaxValue ==
				left) &
				(-global::System.Double.MaxValue ==
				right)) &
				(-global::System.Double.MaxValue ==
				top) &
				(-global::System.Double.MaxValue ==
				bottom));
		/// <summary>
		/// Abs keeps the width positive even if left and right are swapped.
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
		/// <summary>
		/// Abs keeps the height positive even if top and bottom are swapped.
		/// </summary>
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
		/// Midpoint of the edges; left 0, right 10, top 0, bottom 4 gives (5, 2).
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
		/// Corners in the order left-bottom, left-top, right-top, right-bottom.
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
		/// Larger of width and height; a 10 by 4 rectangle gives 10. On a tie the height branch is
		/// taken.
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
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	public enum SetParamFlagEnumB {
		SPF_SETEND =
		0x00000002,
		SPF_SETBEGIN =
		0x00000100,
		/// <summary>
		/// Shifted into the upper 16 bits, this gives 0x04000000, which keeps it clear of the other
		/// flags.
		/// </summary>
		SPF_SETPOSITION =
		0x00000400 <<
		16,
		SPF_NOTCALLBACK =
		0x00000080,
	}
	[global::Microsoft.FSharp.Core.AbstractClass]
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
	[global::System.Serializable]
	public abstract class CFEngineObjectBase {
		internal nint/*System.IntPtr*/ m_nthis;

		/// <summary>
		/// ORs the flags together, starting from 0. An empty list gives 0, and repeating a flag
		/// changes nothing.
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
		/// Multiplies native units by 100 to give millimetres.
		/// </summary>
		public static double to_mm(double x) =>
                                               x *
			100;
		/// <summary>
		/// Inverse of mil.to_native; 2540 native units give 1000 mil.
		/// </summary>
		public static double to_mil(double x) =>
                                               x *
			(1d /
			2.54d);
		/// <summary>
		/// Inverse of inch.to_native; 2540 native units give 1 inch.
		/// </summary>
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
			/// Bitwise OR commutes, so the order of the list does not change the result.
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
		[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
		public static double COOR_PRECISION =>
                                            global::Internal.Precision.CoordinatePrecision;
	}
	[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
	public static class WebUtils {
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
			/// <summary>
			/// Returns at once. The new thread is a foreground thread, so it keeps the process
			/// alive until the post finishes.
			/// </summary>
			public void Go() {
				new global::System.Threading.Thread(
					start: new global::System.Threading.ThreadStart(
						new global::FGLOBAL.WebUtils.ContactThread(
							this
							).Invoke)).Start();
			}
			internal void AddContact() {
				// The fields are read on the worker thread only after this delay.
				global::System.Threading.Thread.Sleep(100);
				global::System.Net.WebClient a =
					new global::System.Net.WebClient();
				global::System.Collections.Specialized.NameValueCollection b =
					new global::System.Collections.Specialized.NameValueCollection();
				b.Add(
					"busdiv", "p2p");
				// Only 1 for an order and 2 for a registration are accepted. Any other value
				// throws on the worker thread, and the post is never sent.
				if (reason ==
					1)
				{
					b.Add(
						"action", "order");
				}
				else {
					if (reason ==
						2)
					{
						b.Add(
							"action", "cad-register");
					}
					else {
						throw new global::System.Exception(
							"reason must be either 1 (order) or 2 (register)");
					}
				}
				b.Add(
					"email", email);
				b.Add(
					"firstname", firstname);
				b.Add(
					"lastname", lastname);
				b.Add(
					"company", company);
				b.Add(
					"country", country);
				b.Add(
					"phone", phone);
				b.Add(
					"addr1", addr1);
				b.Add(
					"addr2", addr2);
				b.Add(
					"city", city);
				b.Add(
					"state", state);
				b.Add(
					"zip", zip);
				b.Add(
					"code", "YOUR_FORM_CODE");
				b.Add(
					"submitted", "1");
				string c;
				// Any failure of the upload is caught, so network errors never leave this method.
				try {
					byte[] d =
						a.UploadValues(
							"https://www.boardshop.example/_prog/contacts/add.php", "POST", b);
					c =
						global::System.Text.Encoding.UTF8.GetString(
							d);
				}
				catch (global::System.Exception) {
					c =
						"ERROR";
				}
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
	internal static class Precision {
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		internal static readonly double CoordinatePrecision;

		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		internal static int Scratch;
		static Precision() {
			CoordinatePrecision =
				0.0001 *
				2540;
		}
	}
}
