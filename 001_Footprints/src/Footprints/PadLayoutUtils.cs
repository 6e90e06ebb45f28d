/*
 * Helpers that inspect a PCB footprint's pads and silkscreen to classify the part and work out its
 * rotation. Pads can be enumerated as (x, y, pad) tuples, optionally swapped to (y, x, pad),
 * ordered y-then-x by the coordinate comparer, and split into rows wherever y changes. Lists of
 * rows in that shape are the input to the rotation finders, which look for a named pad at row
 * corners or ends, and to the mirror-symmetry checks. The nested function classes are the
 * per-element steps that the folds and callbacks call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using FENGINE;
using FGLOBAL;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Collections;


namespace Footprints
{
    internal static class PadLayoutUtils
    {
        /// <summary>
        /// Measures the straight-line distance between the first two pads only; any other pads are
        /// ignored, and fewer than two pads gives 0.
        /// </summary>
        internal static double GetPadDistance(CFEngineObject[] pads)
        {
            if (pads.Length < 2)
            {
                return 0.0;
            }
            Tuple<double, double> pp1 = pads[0].GetKernelObject.position;
            Tuple<double, double> pp2 = pads[1].GetKernelObject.position;
            
            double x1 = pp1.Item1;
            double y1 = pp1.Item2;
            double x2 = pp2.Item1;
            double y2 = pp2.Item2;
            return FPOINTD.Distance(x1, y1, x2, y2);                        
        }

        /// <summary>
        /// Folds over the silkscreen objects with a (circles, traces) counter; each step builds a
        /// fresh SilkCounter from the running totals and applies it to one object. The result is
        /// true only with at least one circle and at least two traces, e.g. (1, 4) gives true and
        /// (1, 1) gives false.
        /// </summary>
        internal static bool HasSilkCircleOutline(CFEngineFootprintPCB @this, Unit unitVar0)
        {
            FSharpFunc<Tuple<int, int>, FSharpFunc<CFEngineObject, Tuple<int, int>>> counter = new SilkCounterFactory();
            Tuple<int, int> counts = ArrayModule.Fold<CFEngineObject, Tuple<int, int>>(counter, new Tuple<int, int>(0, 0), @this.GetSilkObjects);
            int lines = counts.Item2;
            int circles = counts.Item1;
            if (circles > 0)
            {
                return lines > 1;
            }
            return false;
        }

        internal static FootprintType GetFootprintType(CFEngineFootprintPCB @this, bool is_top, CFEngineObject[] pads)
        {
            // The pattern takes one non-digit character followed by digits at the start of the
            // name, so "C12" gives "C", while "12C" or "CX1" do not match and leave the prefix
            // empty.
            Match match = Regex.Match(@this.GetName, "^(\\D)\\d+");
            string prefix;
            if (match.Success)
            {
                prefix = match.Groups[1].ToString().ToUpper();
            }
            else
            {
                prefix = "";
            }
            // The distance is truncated toward zero by the cast, so 5.08 becomes 5.
            int pad_distance = (int)GetPadDistance(pads);
            bool smd = @this.IsSMD(pads);
            if (string.Equals(prefix, "D") || string.Equals(prefix, "LED"))
            {
                return FootprintType.NewDIODE(pad_distance, is_top, smd);
            }
            // A "C" prefix yields ECAP only when the silk has a circle outline; otherwise it falls
            // through to NONE like any unrecognised prefix.
            if (string.Equals(prefix, "C"))
            {
                if (HasSilkCircleOutline(@this, null))
                {
                    return FootprintType.NewECAP(pad_distance, is_top, smd);
                }
            }
            else if (string.Equals(prefix, "Q"))
            {
                return FootprintType.NewTRANSISTOR(pad_distance, is_top, smd);
            }
            return FootprintType.NONE;
        }
        
        /// <summary>
        /// Returns the end pads of row start_row and of its mirror row counted from the end, as
        /// (left, right, mirror left, mirror right). With 4 rows and start_row 1 the rows used are
        /// 1 and 2; with one row and start_row 0 both pairs come from the same row. Rows must be
        /// non-empty.
        /// </summary>
        internal static Tuple<CFEngineObject, CFEngineObject, CFEngineObject, CFEngineObject> GetRowCorners(FSharpList<FSharpList<CFEngineObject>> pad_rows, int start_row)
        {
            FSharpList<CFEngineObject> row_1 = pad_rows[start_row];
            CFEngineObject left_pad = row_1[0];
            int last_in_row = row_1.Length - 1;
            CFEngineObject right_pad = row_1[last_in_row];
            int start_from_end = pad_rows.Length - 1 - start_row;
            FSharpList<CFEngineObject> row_2 = pad_rows[start_from_end];
            CFEngineObject left_pad2 = row_2[0];
            int last_in_row2 = row_2.Length - 1;
            CFEngineObject right_pad2 = row_2[last_in_row2];
            return new Tuple<CFEngineObject, CFEngineObject, CFEngineObject, CFEngineObject>(left_pad, right_pad, left_pad2, right_pad2);
        }

        /// <summary>
        /// Works inward ring by ring: each pass checks the four corner pads of row start_row and
        /// its mirror row, and if the named pad is not among them moves one row further in. With 5
        /// rows the passes use start_row 0 (rows 0 and 4) and 1 (rows 1 and 3); at start_row 2 only
        /// one row is left, so the result is None.
        /// </summary>
        internal static FSharpOption<double> FindRotationFromRows(bool is_top, string pad_name, FSharpList<FSharpList<CFEngineObject>> pad_rows, int start_row)
        {
            while (true)
            {
                if (pad_rows.Length - start_row * 2 < 2)
                {
                    return null;
                }
                // Only the first row is checked for having at least two pads; inner rows are used
                // as they are.
                if (pad_rows[0].Length < 2)
                {
                    return null;
                }
                Tuple<CFEngineObject, CFEngineObject, CFEngineObject, CFEngineObject> corners = GetRowCorners(pad_rows, start_row);
                CFEngineObject right_pad = corners.Item2;
                CFEngineObject right_pad2 = corners.Item4;
                CFEngineObject left_pad = corners.Item1;
                CFEngineObject left_pad2 = corners.Item3;
                FSharpList<Tuple<string, double>> corner_angles;
                // Top and bottom sides walk the corners in opposite directions, so the same pad
                // name maps to different angles depending on is_top.
                if (is_top)
                {
                    corner_angles = FSharpList<Tuple<string, double>>.Cons(new Tuple<string, double>(right_pad.GetName, 0.0), FSharpList<Tuple<string, double>>.Cons(new Tuple<string, double>(right_pad2.GetName, 90.0), FSharpList<Tuple<string, double>>.Cons(new Tuple<string, double>(left_pad2.GetName, 180.0), FSharpList<Tuple<string, double>>.Cons(new Tuple<string, double>(left_pad.GetName, 270.0), FSharpList<Tuple<string, double>>.Empty))));
                }
                else
                {
                    corner_angles = FSharpList<Tuple<string, double>>.Cons(new Tuple<string, double>(left_pad.GetName, 0.0), FSharpList<Tuple<string, double>>.Cons(new Tuple<string, double>(right_pad.GetName, 90.0), FSharpList<Tuple<string, double>>.Cons(new Tuple<string, double>(right_pad2.GetName, 180.0), FSharpList<Tuple<string, double>>.Cons(new Tuple<string, double>(left_pad2.GetName, 270.0), FSharpList<Tuple<string, double>>.Empty))));
                }
                // The fold keeps the angle of the last corner whose name matches, ignoring case,
                // so if one pad sits at several corners (a one-pad row) the later entry in the
                // list wins. No match leaves None, which is null.
                FSharpOption<double> result = ListModule.Fold<Tuple<string, double>, FSharpOption<double>>(new PadNameMatcher(pad_name), null, corner_angles);
                if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<FSharpOption<double>>(result, null))
                {
                    return result;
                }
                start_row = start_row + 1;
            }
        }

        /// <summary>
        /// Starts the ring search at the outermost pair of rows.
        /// </summary>
        internal static FSharpOption<double> FindRotationFromFirstRow(bool is_top, string pad_name, FSharpList<FSharpList<CFEngineObject>> pad_rows)
        {
            return FindRotationFromRows(is_top, pad_name, pad_rows, 0);
        }

        /// <summary>
        /// Uses only the end pads: in a single row the first pad gives 0 and the last gives 180;
        /// with several rows the first pad of the first row gives 270 and the first pad of the last
        /// row gives 90. Names compare ignoring case, and a name found nowhere gives None.
        /// </summary>
        internal static FSharpOption<double> GetRotationFromEnds(string pad_name, FSharpList<FSharpList<CFEngineObject>> rows)
        {
            FSharpList<CFEngineObject> row;
            int last_in_row;
            if (rows.Length == 1)
            {
                row = rows[0];
                last_in_row = row.Length - 1;
                if (string.Equals(row[0].GetName.ToUpper(), pad_name.ToUpper()))
                {
                    return FSharpOption<double>.Some(0.0);
                }
                if (string.Equals(row[last_in_row].GetName.ToUpper(), pad_name.ToUpper()))
                {
                    return FSharpOption<double>.Some(180.0);
                }
                return null;
            }
            last_in_row = rows.Length - 1;
            if (string.Equals(rows[0][0].GetName.ToUpper(), pad_name.ToUpper()))
            {
                return FSharpOption<double>.Some(270.0);
            }
            if (string.Equals(rows[last_in_row][0].GetName.ToUpper(), pad_name.ToUpper()))
            {
                return FSharpOption<double>.Some(90.0);
            }
            return null;
        }

        /// <summary>
        /// Returns a curried comparer: the first tuple fixes (x1, y1) and the returned function
        /// compares them with a second tuple's coordinates, ordering by y first and then by x. The
        /// third items are never looked at.
        /// </summary>
        internal static FSharpFunc<Tuple<double, double, a>, FSharpFunc<Tuple<double, double, b>, int>> CreateCoordinateComparer<a, b>()
        {
            return new CoordinateComparerFactory<a, b>();
        }

        /// <summary>
        /// Splits a list of (_, y, pad) tuples into rows at each change of y, treating y values
        /// within NumUtils tolerance as equal. Pads are pushed onto the front of their row and rows
        /// onto the front of the list, so both the rows and the pads inside each row come out in
        /// reverse input order. Input should already be sorted so equal y values are adjacent.
        /// </summary>
        internal static FSharpList<FSharpList<b>> BuildRows<b, a>(FSharpList<b> row, FSharpList<FSharpList<b>> rows, FSharpList<Tuple<a, double, b>> pad_coors, double prior_y)
        {
            while (true)
            {
                if (pad_coors.Equals(FSharpList<Tuple<a, double, b>>.Empty, LanguagePrimitives.GenericEqualityComparer))
                {
                    // Empty input still returns one row; when no pads were given, that row is
                    // empty.
                    return FSharpList<FSharpList<b>>.Cons(row, rows);
                }
                Tuple<a, double, b> pad_placed = pad_coors[0];
                double cur_y = pad_placed.Item2;
                b cur_pad = pad_placed.Item3;
                if (NumUtils.IsCoorEqual(prior_y, cur_y))
                {
                    row = FSharpList<b>.Cons(cur_pad, row);
                    pad_coors = ListModule.Tail<Tuple<a, double, b>>(pad_coors);
                    prior_y = cur_y;
                }
                else
                {
                    if (!row.Equals(FSharpList<b>.Empty, LanguagePrimitives.GenericEqualityComparer))
                    {
                        rows = FSharpList<FSharpList<b>>.Cons(row, rows);
                    }
                    prior_y = cur_y;
                    row = FSharpList<b>.Empty;
                }
            }
        }

        /// <summary>
        /// prior_y starts at 0.0, so a first pad at y = 0 joins the first row at once, while any
        /// other first y triggers a row break on an empty row, which is discarded.
        /// </summary>
        internal static FSharpList<FSharpList<b>> GroupIntoRows<a, b>(FSharpList<Tuple<a, double, b>> pad_coors)
        {
            return BuildRows<b, a>(FSharpList<b>.Empty, FSharpList<FSharpList<b>>.Empty, pad_coors, 0.0);
        }

        /// <summary>
        /// For columns the pair is swapped so Item1 is always the coordinate along the row being
        /// tested.
        /// </summary>
        internal static Tuple<double, double> GetCoordinatePair(bool is_cols, CFEngineObject obj)
        {
            Tuple<double, double> position = obj.GetKernelObject.position;
            double y = position.Item2;
            double x = position.Item1;
            if (is_cols)
            {
                return new Tuple<double, double>(y, x);
            }
            return new Tuple<double, double>(x, y);
        }

        /// <summary>
        /// Compares pads pairwise from both ends inward: the first pad's offset past the middle
        /// line must equal the middle line's offset past the last pad. With middle 0, pads at -2
        /// and 2 give d1 = -2 and d2 = -2, so they pass. With an odd count the centre pad is paired
        /// with itself and passes only if it lies on the middle line; an empty row passes.
        /// </summary>
        internal static bool IsRowSymmetric(bool is_cols, double middle_line, FSharpList<CFEngineObject> row, int first)
        {
            while (true)
            {
                int last = row.Length - 1 - first;
                if (last < first)
                {
                    return true;
                }
                double xf = GetCoordinatePair(is_cols, row[first]).Item1;
                double xl = GetCoordinatePair(is_cols, row[last]).Item1;
                double d1 = xf - middle_line;
                double d2 = middle_line - xl;
                if (!NumUtils.IsCoorEqual(d1, d2))
                {
                    return false;
                }
                first = first + 1;
            }
        }

        /// <summary>
        /// True only if every row passes IsRowSymmetric against the same middle line; an empty list
        /// of rows passes.
        /// </summary>
        internal static bool AreRowsSymmetric(bool is_cols, double middle_line, FSharpList<FSharpList<CFEngineObject>> rows)
        {
            while (true)
            {
                if (rows.Equals(FSharpList<FSharpList<CFEngineObject>>.Empty, LanguagePrimitives.GenericEqualityComparer))
                {
                    return true;
                }
                if (!IsRowSymmetric(is_cols, middle_line, rows[0], 0))
                {
                    return false;
                }
                rows = ListModule.Tail<FSharpList<CFEngineObject>>(rows);
            }
        }

        [Serializable]
        internal class RowSymmetryCheck : FSharpFunc<FSharpList<FSharpList<CFEngineObject>>, bool>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CFEngineFootprintPCB @this;

            public override bool Invoke(FSharpList<FSharpList<CFEngineObject>> rows)
            {
                return this.@this.IsSimmetric(false, rows);
            }
        }

        /// <summary>
        /// Same as RowSymmetryCheck but passes true, so the footprint's test treats the lists as
        /// columns.
        /// </summary>
        [Serializable]
        internal class ColumnSymmetryCheck : FSharpFunc<FSharpList<FSharpList<CFEngineObject>>, bool>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public CFEngineFootprintPCB @this;

            public override bool Invoke(FSharpList<FSharpList<CFEngineObject>> rows)
            {
                return this.@this.IsSimmetric(true, rows);
            }
        }

        /// <summary>
        /// One step of the silkscreen count: returns new totals with circles or traces increased by
        /// one, and unchanged totals for any other object. The fields are only read, never changed.
        /// </summary>
        [Serializable]
        internal class SilkCounter : FSharpFunc<CFEngineObject, Tuple<int, int>>
        {
            public int circles;

            public int lines;

            internal SilkCounter(int circles, int lines)
            {
                this.circles = circles;
                this.lines = lines;
            }

            public override Tuple<int, int> Invoke(CFEngineObject obj)
            {
                if (obj.IsCircle)
                {
                    return new Tuple<int, int>(circles + 1, lines);
                }
                if (obj.IsTrace)
                {
                    return new Tuple<int, int>(circles, lines + 1);
                }
                return new Tuple<int, int>(circles, lines);
            }
        }

        /// <summary>
        /// Curried entry point for the fold: given the running (circles, traces) pair it returns a
        /// counter that applies the next object.
        /// </summary>
        [Serializable]
        internal class SilkCounterFactory : FSharpFunc<Tuple<int, int>, FSharpFunc<CFEngineObject, Tuple<int, int>>>
        {
            internal SilkCounterFactory()
            {
            }

            public override FSharpFunc<CFEngineObject, Tuple<int, int>> Invoke(Tuple<int, int> tupledArg)
            {
                int circles = tupledArg.Item1;
                int lines = tupledArg.Item2;
                return new SilkCounter(circles, lines);
            }
        }

        /// <summary>
        /// Fold step that replaces the accumulated angle with the entry's angle when the entry name
        /// matches pad_name ignoring case, and otherwise passes the accumulator through unchanged.
        /// </summary>
        [Serializable]
        internal class PadNameMatcher : OptimizedClosures.FSharpFunc<FSharpOption<double>, Tuple<string, double>, FSharpOption<double>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public string pad_name;

            internal PadNameMatcher(string pad_name)
            {
                this.pad_name = pad_name;
            }

            public override FSharpOption<double> Invoke(FSharpOption<double> result, Tuple<string, double> tupledArg)
            {
                string name = tupledArg.Item1;
                double angle = tupledArg.Item2;
                if (string.Equals(pad_name.ToUpper(), name.ToUpper()))
                {
                    return FSharpOption<double>.Some(angle);
                }
                return result;
            }
        }

        /// <summary>
        /// Counts pads by type: objects reporting IsPad go to count_smt, and every other object is
        /// counted in count_pth.
        /// </summary>
        [Serializable]
        internal class PadTypeCounter : FSharpFunc<CFEngineObject, Tuple<int, int>>
        {
            public int count_smt;

            public int count_pth;

            internal PadTypeCounter(int count_smt, int count_pth)
            {
                this.count_smt = count_smt;
                this.count_pth = count_pth;
            }

            public override Tuple<int, int> Invoke(CFEngineObject pad)
            {
                if (pad.IsPad)
                {
                    return new Tuple<int, int>(count_smt + 1, count_pth);
                }
                return new Tuple<int, int>(count_smt, count_pth + 1);
            }
        }

        /// <summary>
        /// Curried entry point for the pad-type fold, mirroring SilkCounterFactory.
        /// </summary>
        [Serializable]
        internal class PadTypeCounterFactory : FSharpFunc<Tuple<int, int>, FSharpFunc<CFEngineObject, Tuple<int, int>>>
        {
            internal PadTypeCounterFactory()
            {
            }

            public override FSharpFunc<CFEngineObject, Tuple<int, int>> Invoke(Tuple<int, int> tupledArg)
            {
                int count_smt = tupledArg.Item1;
                int count_pth = tupledArg.Item2;
                return new PadTypeCounter(count_smt, count_pth);
            }
        }

        /// <summary>
        /// Holds the first point and compares it with a second: equal y (within tolerance) falls
        /// back to x, and equal x as well gives 0. For (1, 2) against (3, 2) the y values match and
        /// 1 &lt; 3 gives -1; for (5, 1) against (0, 2) the y values differ and 1 &lt; 2 gives -1
        /// regardless of x.
        /// </summary>
        [Serializable]
        internal class CoordinateComparer<b> : FSharpFunc<Tuple<double, double, b>, int>
        {
            public double x1;

            public double y1;

            internal CoordinateComparer(double x1, double y1)
            {
                this.x1 = x1;
                this.y1 = y1;
            }

            public override int Invoke(Tuple<double, double, b> tupledArg)
            {
                double x2 = tupledArg.Item1;
                double y2 = tupledArg.Item2;
                if (NumUtils.IsCoorEqual(this.y1, y2))
                {
                    if (NumUtils.IsCoorEqual(this.x1, x2))
                    {
                        return 0;
                    }
                    if (this.x1 < x2)
                    {
                        return -1;
                    }
                    return 1;
                }
                if (this.y1 < y2)
                {
                    return -1;
                }
                return 1;
            }
        }

        /// <summary>
        /// Builds a CoordinateComparer from the first tuple's x and y; its third item is dropped.
        /// </summary>
        [Serializable]
        internal class CoordinateComparerFactory<a, b> : FSharpFunc<Tuple<double, double, a>, FSharpFunc<Tuple<double, double, b>, int>>
        {
            internal CoordinateComparerFactory()
            {
            }

            public override FSharpFunc<Tuple<double, double, b>, int> Invoke(Tuple<double, double, a> tupledArg)
            {
                double x1 = tupledArg.Item1;
                double y1 = tupledArg.Item2;
                return new CoordinateComparer<b>(x1, y1);
            }
        }

        /// <summary>
        /// Generic function value over two type parameters: specializing for a and then b yields a
        /// GroupingFunction that forwards to GroupIntoRows.
        /// </summary>
        [Serializable]
        internal class GroupingTypeFunc : FSharpTypeFunc
        {
            internal GroupingTypeFunc()
            {
            }

            public override object Specialize<a>()
            {
                return new GroupingSpecialization<a>(this);
            }
        }

        /// <summary>
        /// Second specialization stage; keeps a link to the outer type function and fixes b on
        /// request.
        /// </summary>
        [Serializable]
        internal class GroupingSpecialization<a> : FSharpTypeFunc
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public GroupingTypeFunc typeFunc;

            [DebuggerNonUserCode]
            internal GroupingSpecialization(GroupingTypeFunc typeFunc)
            {
                this.typeFunc = typeFunc;
            }

            [DebuggerNonUserCode]
            public override object Specialize<b>()
            {
                return new GroupingFunction<a, b>(typeFunc, this);
            }
        }

        /// <summary>
        /// Typed wrapper whose only work is calling GroupIntoRows on the given list; the stored
        /// type-function fields are not used by Invoke.
        /// </summary>
        [Serializable]
        internal class GroupingFunction<a, b> : FSharpFunc<FSharpList<Tuple<a, double, b>>, FSharpList<FSharpList<b>>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public GroupingTypeFunc outerTypeFunc;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public GroupingSpecialization<a> innerTypeFunc;

            [DebuggerNonUserCode]
            internal GroupingFunction(GroupingTypeFunc outerTypeFunc, GroupingSpecialization<a> innerTypeFunc)
            {
                this.outerTypeFunc = outerTypeFunc;
                this.innerTypeFunc = innerTypeFunc;
            }

            [DebuggerNonUserCode]
            public override FSharpList<FSharpList<b>> Invoke(FSharpList<Tuple<a, double, b>> pad_coors)
            {
                return GroupIntoRows<a, b>(pad_coors);
            }
        }

        /// <summary>
        /// Lazy sequence of (x, y, pad) tuples, one per pad in order. stateIndex tracks progress: 0
        /// not started, 1 enumerator just created, 2 an item was just produced, 3 finished.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class PadCoordinateSequence : GeneratedSequenceBase<Tuple<double, double, CFEngineObject>>
        {
            public CFEngineObject[] pads;

            public CFEngineObject pad;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<double, double> position;

            public double y;

            public double x;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<CFEngineObject> @enum;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int stateIndex;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Tuple<double, double, CFEngineObject> current;

            public PadCoordinateSequence(CFEngineObject[] pads, CFEngineObject pad, Tuple<double, double> position, double y, double x, IEnumerator<CFEngineObject> @enum, int stateIndex, Tuple<double, double, CFEngineObject> current)
            {
                this.pads = pads;
                this.pad = pad;
                this.position = position;
                this.y = y;
                this.x = x;
                this.@enum = @enum;
                this.stateIndex = stateIndex;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 after placing the next tuple in current and 0 once the pads run out, when
            /// the array enumerator is disposed and the state becomes 3. Calling it again in state
            /// 3 keeps returning 0.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Tuple<double, double, CFEngineObject>> next)
            {
                bool finished = false;
                switch (stateIndex)
                {
                    // Entering in state 1 means the sequence is treated as already finished and
                    // goes straight to cleanup.
                    case 1:
                        finished = true;
                        break;
                    // After an item has been produced, the per-pad fields are reset before moving
                    // to the next pad.
                    case 2:
                        this.x = 0.0;
                        this.y = 0.0;
                        this.position = null;
                        this.pad = null;
                        break;
                    case 3:
                        this.current = null;
                        return 0;
                    // First call (state 0) opens the enumerator over pads and then falls through
                    // to fetch the first pad.
                    default:
                        this.@enum = ((IEnumerable<CFEngineObject>)pads).GetEnumerator();
                        this.stateIndex = 1;
                        break;
                }

                if (!finished && this.@enum.MoveNext())
                {
                    this.pad = this.@enum.Current;
                    this.position = this.pad.GetKernelObject.position;
                    this.y = this.position.Item2;
                    this.x = this.position.Item1;
                    this.stateIndex = 2;
                    this.current = new Tuple<double, double, CFEngineObject>(this.x, this.y, this.pad);
                    return 1;
                }

                this.stateIndex = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFEngineObject>>(this.@enum);
                this.@enum = null;
                this.current = null;
                return 0;
            }

            /// <summary>
            /// Used when iteration stops early: disposes the enumerator if it was opened, marks the
            /// sequence finished, and rethrows the exception seen during disposal, unwrapping
            /// non-Exception throws.
            /// </summary>
            public override void Close()
            {
                Exception ex = null;
                while (this.stateIndex != 3)
                {
                    try
                    {
                        if (this.stateIndex != 0)
                        {
                            this.stateIndex = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<CFEngineObject>>(this.@enum);
                        }
                        this.stateIndex = 3;
                        this.current = null;
                    }
                    catch (Exception e)
                    {
                        RuntimeWrappedException wrapped = e as RuntimeWrappedException;
                        ex = wrapped != null ? (Exception)wrapped.WrappedException : e;
                    }
                }
                if (ex != null)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Cleanup is needed only while an enumerator may be open (states 1 and 2).
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    switch (this.stateIndex)
                    {
                        case 0:
                        case 3:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            [DebuggerNonUserCode]
            public override Tuple<double, double, CFEngineObject> LastGenerated
            {
                get
                {
                    return this.current;
                }
            }

            /// <summary>
            /// Each new enumeration gets its own instance in state 0 over the same pads array, so
            /// enumerations start from the first pad and do not share progress.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<Tuple<double, double, CFEngineObject>> GetFreshEnumerator()
            {
                return new PadCoordinateSequence(pads, null, null, 0.0, 0.0, null, 0, null);
            }
        }

        /// <summary>
        /// Swaps the first two items and keeps the pad, turning (x, y, pad) into (y, x, pad) so
        /// y-then-x ordering and row grouping can work along x instead.
        /// </summary>
        [Serializable]
        internal class CoordinateSwapper : FSharpFunc<Tuple<double, double, CFEngineObject>, Tuple<double, double, CFEngineObject>>
        {
            internal CoordinateSwapper()
            {
            }

            public override Tuple<double, double, CFEngineObject> Invoke(Tuple<double, double, CFEngineObject> tupledArg)
            {
                double num = tupledArg.Item1;
                double num2 = tupledArg.Item2;
                CFEngineObject item = tupledArg.Item3;
                return new Tuple<double, double, CFEngineObject>(num2, num, item);
            }
        }
    }
}
