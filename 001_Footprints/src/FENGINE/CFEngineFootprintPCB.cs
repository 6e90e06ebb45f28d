/*
 * Wraps a native footprint object for PCB use. Its pads, top-side flag, objects and reference
 * point are read through delegates, each called with the object handle and a stored function
 * pointer. GuessPolarFootprintTypeAndOrientation ties these together: it fetches the pads and
 * builds row and column groupings from their coordinates. It then requires both groupings to pass
 * the symmetry checks created in the constructor, and picks a footprint kind from the grid
 * dimensions or from marked pin names.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

using FGLOBAL;
using Footprints;

namespace FENGINE
{
	[Serializable]
	public class CFEngineFootprintPCB : CFEngineFootprint
	{

		public CFEngineFootprintPCB(IntPtr nthis, IntPtr pnthis, IntPtr nstub, FKERNEL.CFKernelObject kernel_object, int member_count, int object_count, IntPtr get_pads_func, EngineFootprint_GetPadsDelegate get_pads, IntPtr is_on_top_func, EngineFootprint_IsOnTopDelegate is_on_top, IntPtr get_objects_func, EngineFootprint_GetObjectsDelegate get_objects, IntPtr get_ref_point_func, EngineFootprint_GetRefPointDelegate get_ref_point)
			: base(nthis, pnthis, nstub, kernel_object, member_count, object_count)
		{
			// Each delegate is stored with the native function pointer it is later invoked with;
			// the two always travel together in the property getters.
			m_GetPadsFunc = get_pads_func;
			m_GetPads = get_pads;
			m_IsOnTopFunc = is_on_top_func;
			m_IsOnTop = is_on_top;
			m_GetObjectsFunc = get_objects_func;
			m_GetObjects = get_objects;
			m_GetRefPointFunc = get_ref_point_func;
			m_GetRefPoint = get_ref_point;
			// Both symmetry closures capture this instance, so they are bound to this footprint
			// rather than shared.
			IsSimmetricRows = new PadLayoutUtils.RowSymmetryCheck { @this = this };
			IsSimmetricCols = new PadLayoutUtils.ColumnSymmetryCheck { @this = this };
		}

		override public bool IsFootprintPCB => true;
		override public bool IsFootprint => true;
		/// <summary>
		/// This calls the pad delegate again on every read; nothing is cached.
		/// </summary>
		override public bool IsFootprintExport => this.GetPads.Length > 0;

		public CFEngineObject[] GetPads => this.m_GetPads(this.nthis, this.m_GetPadsFunc);
		public bool IsOnTop => this.m_IsOnTop(this.nthis, this.m_IsOnTopFunc);
		public CFEngineObject[] GetSilkObjects => this.m_GetObjects(this.nthis, this.m_GetObjectsFunc, true);
		public CFEngineObject[] GetObjects => this.m_GetObjects(this.nthis, this.m_GetObjectsFunc, false);
		/// <summary>
		/// A fresh FPOINTD is passed to the delegate, and its x and y are read after the call
		/// returns.
		/// </summary>
		public Tuple<double, double> GetRefPoint { get { FGLOBAL.FPOINTD point = new FGLOBAL.FPOINTD(); this.m_GetRefPoint(this.nthis, this.m_GetRefPointFunc, point); return new Tuple<double, double>(point.x, point.y); } }

		internal System.IntPtr m_GetPadsFunc;
		internal EngineFootprint_GetPadsDelegate m_GetPads;

		internal System.IntPtr m_IsOnTopFunc;
		internal EngineFootprint_IsOnTopDelegate m_IsOnTop;

		internal System.IntPtr m_GetObjectsFunc;
		internal EngineFootprint_GetObjectsDelegate m_GetObjects;

		internal System.IntPtr m_GetRefPointFunc;
		internal EngineFootprint_GetRefPointDelegate m_GetRefPoint;

		internal FSharpFunc<FSharpList<FSharpList<CFEngineObject>>, bool> IsSimmetricRows = null;
		internal FSharpFunc<FSharpList<FSharpList<CFEngineObject>>, bool> IsSimmetricCols = null;

		internal Tuple<int, int> GetNumPads(CFEngineObject[] pads)
		{
			var init = new Tuple<int, int>(0, 0);
			// Folds all pads into a pair of counts starting from (0, 0); an empty pad array yields
			// (0, 0).
			return ArrayModule.Fold<CFEngineObject, Tuple<int, int>>(new PadLayoutUtils.PadTypeCounterFactory(), init, pads);
		}

		internal bool IsSMD(CFEngineObject[] pads)
		{
			var num_pads = this.GetNumPads(pads);
			// Returns true only when the first count is strictly greater than the second, so a tie
			// such as (3, 3) gives false.
			return num_pads.Item1 > num_pads.Item2;
		}

		internal Tuple<FSharpList<FSharpList<CFEngineObject>>, FSharpList<FSharpList<CFEngineObject>>> BuildPadRowsAndCols(CFEngineObject[] pads)
		{
			// Each pad becomes a tuple of two coordinates plus the pad, materialised once and
			// reused for both sorts.
			var pad_coords = SeqModule.ToList<Tuple<double, double, CFEngineObject>>(new PadLayoutUtils.PadCoordinateSequence(pads, null, null, 0.0, 0.0, null, 0, null));
			var by_row = ListModule.SortWith<Tuple<double, double, CFEngineObject>>(PadLayoutUtils.CreateCoordinateComparer<CFEngineObject, CFEngineObject>(), pad_coords);

			var rows = PadLayoutUtils.GroupIntoRows<double, CFEngineObject>(by_row);

			// The same tuples have their coordinate pair passed through the swapper before
			// sorting, so grouping them yields columns with the same routine that yields rows.
			var by_col = ListModule.SortWith<Tuple<double, double, CFEngineObject>>(PadLayoutUtils.CreateCoordinateComparer<CFEngineObject, CFEngineObject>(), ListModule.Map<Tuple<double, double, CFEngineObject>, Tuple<double, double, CFEngineObject>>(new PadLayoutUtils.CoordinateSwapper(), pad_coords));
			return new Tuple<FSharpList<FSharpList<CFEngineObject>>, FSharpList<FSharpList<CFEngineObject>>>(rows, PadLayoutUtils.GroupIntoRows<double, CFEngineObject>(by_col));
		}

		internal bool IsSimmetric(bool is_cols, FSharpList<FSharpList<CFEngineObject>> rows)
		{
			// An empty grouping, or an empty first group, is reported as not symmetric.
			if (rows.Equals(FSharpList<FSharpList<CFEngineObject>>.Empty, LanguagePrimitives.GenericEqualityComparer))
				return false;
			var row0 = rows[0];
			if (row0.Equals(FSharpList<CFEngineObject>.Empty, LanguagePrimitives.GenericEqualityComparer))
				return false;
			int row0_len = (row0.Length - 1);
			var first = PadLayoutUtils.GetCoordinatePair(is_cols, row0[0]).Item1;
			var last = PadLayoutUtils.GetCoordinatePair(is_cols, row0[row0_len]).Item1;
			// The axis is the midpoint of the first group's end pads; for end coordinates 0.0 and
			// 10.0 it is 5.0, and every group is then checked against that axis.
			var axis = (first + last) / 2.0;
			return PadLayoutUtils.AreRowsSymmetric(is_cols, axis, rows);
		}

		public Tuple<FootprintType, FSharpOption<double>> GuessPolarFootprintTypeAndOrientation
		{
			get
			{
				var is_top = IsOnTop;
				var pads = GetPads;
				var rowsNCols = BuildPadRowsAndCols(pads);
				var rows = rowsNCols.Item1;
				var cols = rowsNCols.Item2;

				var num_rows = rows.Length;
				var num_cols = cols.Length;
				// Orders the counts so that min_dim <= max_dim. For example, 2 rows and 8 columns
				// give min 2 and max 8, which leads to a DIP of 2.
				var dims = num_rows > num_cols ? new Tuple<int, int>(num_cols, num_rows) : new Tuple<int, int>(num_rows, num_cols);
				var min_dim = dims.Item1;
				var max_dim = dims.Item2;

				// Both the row and the column groupings must pass the symmetry checks, or the
				// result is NONE with no orientation.
				if (this.IsSimmetricRows.Invoke(rows) && this.IsSimmetricCols.Invoke(cols))
				{
					var smd = IsSMD(pads);
					if (min_dim > 1)
					{
						var pin1 = PadLayoutUtils.FindRotationFromFirstRow(is_top, "1", rows);
						// A square grid, such as 4 by 4, is classed as IC; unequal grids with both
						// dimensions above 1 are classed as DIP.
						if (min_dim == max_dim)
							return new Tuple<FootprintType, FSharpOption<double>>(FootprintType.NewIC(min_dim, is_top, smd), pin1);
						return new Tuple<FootprintType, FSharpOption<double>>(FootprintType.NewDIP(min_dim, is_top, smd), pin1);
					}
					else if (min_dim == 1)
					{
						var pinA = PadLayoutUtils.GetRotationFromEnds("A", rows);
						var pinE = PadLayoutUtils.GetRotationFromEnds("E", rows);
						var pinP = PadLayoutUtils.GetRotationFromEnds("+", rows);

						// The distance is truncated to int before being stored in the footprint
						// type.
						var pad_distance = (int)PadLayoutUtils.GetPadDistance(pads);

						// The pin names are tried in a fixed order (A, E, +), so the first name
						// found decides the type. An F# None option is null in .NET, which makes
						// the null test mean "not found".
						if (pinA != null)
						{
							return new Tuple<FootprintType, FSharpOption<double>>(FootprintType.NewDIODE(pad_distance, is_top, smd), pinA);
						}
						else if (pinE != null)
						{
							return new Tuple<FootprintType, FSharpOption<double>>(FootprintType.NewTRANSISTOR(pad_distance, is_top, smd), pinE);
						}
						else if (pinP != null)
						{
							return new Tuple<FootprintType, FSharpOption<double>>(FootprintType.NewECAP(pad_distance, is_top, smd), pinP);
						}
						else
						{
							var pin1 = PadLayoutUtils.GetRotationFromEnds("1", rows);
							// When none of the marked names is found, the type comes from the
							// general classifier, and the orientation from pin "1".
							return new Tuple<FootprintType, FSharpOption<double>>(PadLayoutUtils.GetFootprintType(this, is_top, pads), pin1);
						}
					}
					// Reached when min_dim is 0, that is, when no rows or columns were formed.
					return new Tuple<FootprintType, FSharpOption<double>>(FootprintType.NONE, null);
				}

				return new Tuple<FootprintType, FSharpOption<double>>(FootprintType.NONE, null);
			}
		}
	}
}
