/*
 * Cleans up routed lines around a connection point by calling back into a host through delegates,
 * each of which receives the stored native stub handle. The constructor captures these callbacks
 * and tuning values. The thin wrappers pair them with the native handle of a line, trace or point,
 * so the LineSimplifier helpers can query and edit the host layout. FixAcuteAngle gathers the
 * lines meeting at a point, searches the orderings of exactly three of them, and hands a chosen
 * triple to FinalizeFixAcuteAngle. That method applies new connection parameters toward a computed
 * point and rolls the host back if line_c then breaks gap or intersection rules.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using FGLOBAL;
using FKERNEL;

namespace FENGINE {
    [Serializable()]
    public partial class CFLayoutImprover {
        /// <summary>
        /// Restores host state to a position obtained earlier from get_undo_pos; only UndoChanges
        /// calls it.
        /// </summary>
        internal UndoChangesDelegate undo_changes;
        /// <summary>
        /// Native host handle that every wrapper passes as the first argument to its callback.
        /// </summary>
        internal IntPtr nstub;
        internal IsLineCloseToBoardContourDelegate is_line_close_to_board_contour;
        internal IsKeyPointOrPadConnectedDelegate is_key_point_or_pad_connected;
        internal IsIllegalToSimplifyDelegate is_illegal_to_simplify;
        internal IsGapOrIntersecViolationDelegate is_gapintersect_violation;
        internal IsAddedByRouterDelegate is_added_by_router;
        internal GetUndoPosDelegate get_undo_pos;
        internal DeleteTraceDelegate delete_trace;
        internal AddToInvolvedTracesDelegate add_to_involved_traces;
        /// <summary>
        /// Both fields start at zero but the constructor always overwrites them;
        /// BOARD_CONTOUR_CLOSENESS is forwarded as the distance argument of the contour callback.
        /// </summary>
        internal double EPSILON_DIST = 0;
        internal double BOARD_CONTOUR_CLOSENESS = 0;
        internal Tuple<double, double> NullPoint;
        /// <summary>
        /// Zero handle used as the seed when folding intersection groups in FinalizeFixAcuteAngle.
        /// </summary>
        internal IntPtr nullptr = IntPtr.Zero;

        /// <summary>
        /// Stores every argument as given, without checks.
        /// </summary>
        public CFLayoutImprover(IntPtr nstub, UndoChangesDelegate undo_changes, IsLineCloseToBoardContourDelegate is_line_close_to_board_contour, IsKeyPointOrPadConnectedDelegate is_key_point_or_pad_connected, IsIllegalToSimplifyDelegate is_illegal_to_simplify, IsGapOrIntersecViolationDelegate is_gapintersect_violation, IsAddedByRouterDelegate is_added_by_router, GetUndoPosDelegate get_undo_pos, DeleteTraceDelegate delete_trace, AddToInvolvedTracesDelegate add_to_involved_traces, double EPSILON_DIST, double BOARD_CONTOUR_CLOSENESS, Tuple<double, double> NullPoint) {
            this.nstub = nstub;
            this.undo_changes = undo_changes;
            this.is_line_close_to_board_contour = is_line_close_to_board_contour;
            this.is_key_point_or_pad_connected = is_key_point_or_pad_connected;
            this.is_illegal_to_simplify = is_illegal_to_simplify;
            this.is_gapintersect_violation = is_gapintersect_violation;
            this.is_added_by_router = is_added_by_router;
            this.get_undo_pos = get_undo_pos;
            this.delete_trace = delete_trace;
            this.add_to_involved_traces = add_to_involved_traces;
            this.EPSILON_DIST = EPSILON_DIST;
            this.BOARD_CONTOUR_CLOSENESS = BOARD_CONTOUR_CLOSENESS;
            this.NullPoint = NullPoint;
        }

        // The host's callbacks, each given this improver's stub and the native handles.
        internal bool IsIllegalToSimplify(CFKernel1DLine line) => is_illegal_to_simplify(nstub, line.nthis);
        internal bool IsLineCloseToBoardContour(CFKernel1DLine line) => is_line_close_to_board_contour(nstub, line.nthis, BOARD_CONTOUR_CLOSENESS);
        internal bool IsAddedByRouter(CFKernel1DLine line) => is_added_by_router(nstub, line.nthis);
        /// <summary>
        /// The flag is passed through unchanged; FixAcuteAngle passes false.
        /// </summary>
        internal bool IsKeyPointOrPadConnected(CFConnectPoint conn_point, bool flag) => is_key_point_or_pad_connected(nstub, conn_point.nthis, flag);
        internal void AddToInvolvedTraces(CFEngineTrace trace) => add_to_involved_traces(nstub, trace.nthis);
        internal void DeleteTrace(CFEngineTrace trace) => delete_trace(nstub, trace.nthis);
        /// <summary>
        /// Returns an opaque host position; passing it to UndoChanges rolls the host back to that
        /// point.
        /// </summary>
        internal IntPtr GetUndoPos() => get_undo_pos(nstub);
        internal bool IsGapOrIntersectViolation(CFKernel1DLine line, IntPtr intersection_group) => is_gapintersect_violation(nstub, line.nthis, intersection_group);
        internal void UndoChanges(IntPtr undo_pos) => undo_changes(nstub, undo_pos);

        /// <summary>
        /// Delegates entirely to LineSimplifier.RemoveHangingChain and returns its result.
        /// </summary>
        public bool TryToRemoveHangingTraces(CFConnectPoint conn_point, CFKernel1DLine line) {
            return Footprints.LineSimplifier.RemoveHangingChain(this, conn_point, line);
        }

        
        public void FixAcuteAngle(CFConnectPoint conn_point) {
            // Collects the lines meeting at conn_point into a list, so the chosen triplet's
            // indices can address them below.
            FSharpList<CFKernel1DLine> lst = SeqModule.ToList<CFKernel1DLine>(new Footprints.LineSimplifier.ConnectedLineSequence(conn_point, null, null, 0, null));
            // Folder that tests index triplets into lst; it is built before the size check but
            // only used when lst holds three lines.
            FSharpFunc<Tuple<Tuple<int, int, int>, bool>, FSharpFunc<Tuple<int, int, int>, Tuple<Tuple<int, int, int>, bool>>> folder = new Footprints.LineSimplifier.AngleTripletPredicateFactory(this, conn_point, lst);
            // Starts from true and folds over every line, so an empty list also yields true;
            // NonZeroLengthFilter decides for each line.
            bool all_non_zero = ListModule.Fold<CFKernel1DLine, bool>(new Footprints.LineSimplifier.NonZeroLengthFilter(), true, lst);
            // Only a junction of exactly three lines that all pass the filter and is not reported
            // as a key point or pad connection is changed.
            if (lst.Length == 3 && all_non_zero && !IsKeyPointOrPadConnected(conn_point, false))
            {
                // Folds over the six orderings of indices 0, 1, 2, seeded with ((0,1,2), false);
                // the result carries the triplet the folder settled on and whether one qualified.
                // For example, a result of ((1,2,0), true) makes lst[1], lst[2] and lst[0] the
                // lines a, b and c.
                Tuple<Tuple<int, int, int>, bool> tuple = ListModule.Fold<Tuple<int, int, int>, Tuple<Tuple<int, int, int>, bool>>(folder, new Tuple<Tuple<int, int, int>, bool>(new Tuple<int, int, int>(0, 1, 2), false), FSharpList<Tuple<int, int, int>>.Cons(new Tuple<int, int, int>(0, 1, 2), FSharpList<Tuple<int, int, int>>.Cons(new Tuple<int, int, int>(1, 0, 2), FSharpList<Tuple<int, int, int>>.Cons(new Tuple<int, int, int>(1, 2, 0), FSharpList<Tuple<int, int, int>>.Cons(new Tuple<int, int, int>(2, 0, 1), FSharpList<Tuple<int, int, int>>.Cons(new Tuple<int, int, int>(2, 1, 0), FSharpList<Tuple<int, int, int>>.Cons(new Tuple<int, int, int>(0, 2, 1), FSharpList<Tuple<int, int, int>>.Empty)))))));
                // If no ordering qualified, the layout is left untouched.
                if (tuple.Item2)
                {
                    CFKernel1DLine line_a = lst[tuple.Item1.Item1];
                    CFKernel1DLine line_b = lst[tuple.Item1.Item2];
                    CFKernel1DLine line_c = lst[tuple.Item1.Item3];
                    FinalizeFixAcuteAngle(line_a, line_b, line_c, conn_point);
                }
            }
        }

        /// <summary>
        /// Returns the angle at point_b of the triangle formed with the end of each line that lies
        /// away from point_b.
        /// </summary>
        internal double GetAngleBetweenLines(CFKernel1DLine line_a, CFKernel1DLine line_b, Tuple<double, double> point_b) {
            Tuple<double, double> point_a = Footprints.LineSimplifier.SelectFarEndpoint(this, point_b, line_a);
            Tuple<double, double> point_c = Footprints.LineSimplifier.SelectFarEndpoint(this, point_b, line_b);
            return FGLOBAL.GEOMCALC.GetTriangleAngleAtPoint2(point_a, point_b, point_c);
        }

        internal void FinalizeFixAcuteAngle(CFKernel1DLine line_a, CFKernel1DLine line_b, CFKernel1DLine line_c, CFConnectPoint conn_point) {
            Tuple<double, double> junction = conn_point.position;
            // Far ends of the three lines relative to the junction, taken before any edit so that
            // later changes cannot shift them.
            Tuple<double, double> p1 = Footprints.LineSimplifier.SelectOppositeEnd(junction, line_a);
            Tuple<double, double> p2 = Footprints.LineSimplifier.SelectOppositeEnd(junction, line_b);
            Tuple<double, double> p3 = Footprints.LineSimplifier.SelectOppositeEnd(junction, line_c);
            FSharpList<CFKernel1DLine> lines = FSharpList<FKERNEL.CFKernel1DLine>.Cons(line_a, FSharpList<FKERNEL.CFKernel1DLine>.Cons(line_b, FSharpList<FKERNEL.CFKernel1DLine>.Cons(line_c, FSharpList<FKERNEL.CFKernel1DLine>.Empty)));
            FSharpList<CFEngineTrace> involved_traces = SeqModule.ToList<CFEngineTrace>(new Footprints.LineSimplifier.LineTraceSequence(lines, null, null, 0, null));
            // Target point computed from the three far ends; the same point is used for all three
            // ApplyConnectionParams calls.
            Tuple<double, double> nearest_point = FGLOBAL.GEOMCALC.GetPointOnStraightNearestToPoint(p1, p2, p3);
            Footprints.LineSimplifier.NullPointerSelector folder = new Footprints.LineSimplifier.NullPointerSelector(this);
            // Gathers the intersection groups of every involved trace and folds them with
            // NullPointerSelector, starting from a zero handle, into the single group given to the
            // violation check.
            IntPtr intersection_group = ListModule.Fold<IntPtr, IntPtr>(folder, nullptr, SeqModule.ToList<IntPtr>(new Footprints.LineSimplifier.IntersectionGroupSequence(involved_traces, null, null, 0, default(IntPtr))));
            // Captured before the first edit so that UndoChanges can restore the layout if line_c
            // ends up in violation.
            IntPtr undo_pos = GetUndoPos();
            // Step 2 runs first and is the only step followed by a violation check, on line_c;
            // steps 0 and 1 run only after that check passes.
            Footprints.LineSimplifier.ApplyConnectionParams(this, conn_point, lines, involved_traces, nearest_point, 2);
            if (IsGapOrIntersectViolation(line_c, intersection_group)) {
                UndoChanges(undo_pos);
                return;
            }
            // The remaining two steps run with no further check and no new undo position.
            Footprints.LineSimplifier.ApplyConnectionParams(this, conn_point, lines, involved_traces, nearest_point, 0);
            Footprints.LineSimplifier.ApplyConnectionParams(this, conn_point, lines, involved_traces, nearest_point, 1);
        }
    }
}
