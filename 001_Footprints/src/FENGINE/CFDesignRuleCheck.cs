/*
 * Runs design-rule checks over engine objects: footprint orientation, hole diameters, footprint
 * outline overlap, copper text overlap, silk outlines left on the attribute layer, silk over pads,
 * and board-layer objects lying far from the board outline. Before splitting, each object gets its
 * bound rect computed, and DivideScreen buckets the objects into a DivideX by DivideY grid over
 * the union of those rects. The resulting cell arrays are kept in fields that later checks read.
 * PrepareForOverlapChecks fills m_SilkObjects, m_PadCells, m_TextObjects and m_CopperCells, so it
 * has to run before CheckSilkOverlapPads_DRC and CheckCopperTextOveralp. AddError hands a message,
 * the check ID and two objects' native pointers back to the native side through the add_error
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using FKERNEL;
using FGLOBAL;
using Footprints;


namespace FENGINE
{
    [Serializable]
    public partial class CFDesignRuleCheck
    {
        #region Fields

        #region Engine
        internal IntPtr nthis;      // указатель на C++ класс владелец
        /// <summary>
        /// Passed back unchanged, together with nthis, on every AddError call.
        /// </summary>
        internal IntPtr add_error_funcptr;
        internal DesignRuleCheckAddErrorDelegate add_error;
        internal CFEngine Engine;
        #endregion Engine

        // distancemeasurer 
        internal double MIN_HOLE;
        /// <summary>
        /// Grid column and row counts for every DivideScreen call; note that SplitIntoCells
        /// receives the row count before the column count.
        /// </summary>
        internal int DivideX;
        internal int DivideY;
        /// <summary>
        /// Per-cell object lists produced by DivideScreen; a zero-length array when the split had
        /// no objects.
        /// </summary>
        internal FSharpList<CFEngineObject>[] m_SilkCells;
        internal FSharpList<CFEngineObject>[] m_PadCells;
        internal FSharpList<CFEngineObject>[] m_CopperCells;
        internal FSharpList<CFEngineObject>[] m_BoardCells;
        /// <summary>
        /// Filtered silk objects, assigned by PrepareForOverlapChecks and read by
        /// CheckSilkOverlapPads_DRC; null until then.
        /// </summary>
        internal CFEngineObject[] m_SilkObjects;
        /// <summary>
        /// Copper text objects, assigned by PrepareForOverlapChecks and read by
        /// CheckCopperTextOveralp; null until then.
        /// </summary>
        internal CFEngineObject[] m_TextObjects;
        /// <summary>
        /// IsOverlapped queries it for distances, and CheckCopperTextOveralp switches its text
        /// processing on and off.
        /// </summary>
        internal CFKernelDistanceMeasurer DistanceMeasurer;

        #endregion Fields

        public CFDesignRuleCheck(IntPtr nthis, IntPtr add_error_funcptr, DesignRuleCheckAddErrorDelegate add_error, CFEngine engine, double MIN_HOLE, int DivideX, int DivideY, CFKernelDistanceMeasurer distance_measurer)
        {
            this.nthis = nthis;
            this.add_error_funcptr = add_error_funcptr;
            this.add_error = add_error;
            Engine = engine;
            this.MIN_HOLE = MIN_HOLE;
            this.DivideX = DivideX;
            this.DivideY = DivideY;
            DistanceMeasurer = distance_measurer;
        }

        #region Properties
        public CFEngine m_Engine { get { return Engine; } }
        public IntPtr m_nthis { get { return nthis; } }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Bound rects are computed first because the union fold reads each object's temporary
        /// bound rect; a null array throws ArgumentNullException with parameter name "array".
        /// </summary>
        public CFEngineObject[] GetHiddenLinesOnBoardLayer(CFEngineObject[] outline_objects)
        {
            if (outline_objects == null) throw new ArgumentNullException("array"); for (int i = 0; i < outline_objects.Length; i++) outline_objects[i].CalcBoundRect();
            // The fold starts from a rect built from NumUtils.UndefValue and unions in every
            // object's rect, so the grid covers all outline objects.
            FRECTD all_bound_rect = ArrayModule.Fold(new DrcChecks.RectUnionFolder(this), new FRECTD(NumUtils.UndefValue), outline_objects);
            CFEngineObject[] objects_array = SeqModule.ToArray(DrcChecks.FilterBetweenEqualObjectsAtLayer(outline_objects, null));

            // divide
            m_BoardCells = DivideScreen(DivideX, DivideY, objects_array, all_bound_rect);
            // m_BoardCells is assigned before this sequence is built and enumerated. Distinct
            // drops repeated objects before HiddenLineSequence builds the returned array.
            IEnumerable<CFEngineObject> is_overlapped_sequence =
                SeqModule.Distinct(new DrcChecks.ZeroLengthExpansion(this, objects_array, null, null, null, null, null, 0, null));
            return SeqModule.ToArray(new DrcChecks.HiddenLineSequence(is_overlapped_sequence, null, null, 0, null));
        }

        public void get_RemoveAloneObjectsFarOutOfBoadOutline()
        {
        }

        /// <summary>
        /// Applies ProcessLineFunction to each object of the far-out list, which is recomputed on
        /// every call.
        /// </summary>
        public void DeleteBoardLayerObjectsFarOutOfOutline()
        {
            ListModule.Iterate(new DrcChecks.ProcessLineFunction(this), GetBoardLayerObjectFarOutOfOutline());
        }

        public bool AreThereBoardLayerObjectsFarOutOfOutline()
        {
            // True when the list has at least one element; this runs the whole classification, so
            // calling it and then the delete method classifies twice.
            return GetBoardLayerObjectFarOutOfOutline().Equals(FSharpList<CFEngineObject>.Empty) != true;
        }

        public FSharpList<CFEngineObject> GetBoardLayerObjectFarOutOfOutline()
        {
            // 10 inches, the lower bound for the search square.
            double board_realdimm_offset = inch.to_native(10);
            // 0.4 inch, 1016 units; this threshold is passed to the classifier that decides
            // which objects count as lying on the outline.
            double TOO_CLOSE_TO_OUTLINE_OFFSET = inch.to_native(0.4);
            CFEngineObject[] objects_array = Engine.GetObjects(Engine.ContextHandle, 2000);
            var classify_objects = new DrcChecks.ObjectClassifierFactory(TOO_CLOSE_TO_OUTLINE_OFFSET);
            // The accumulator is a pair: Item1 gathers each reported object with two pairs of
            // doubles, and Item2 gathers the objects the classifier places on the outline.
            var objects_with_distance_to_outline_and_board_dimm_in_list = ArrayModule.Fold(classify_objects,
                new Tuple<FSharpList<Tuple<CFEngineObject, Tuple<double, double>, Tuple<double, double>>>, FSharpList<CFEngineObject>>(
                    FSharpList<Tuple<CFEngineObject, Tuple<double, double>, Tuple<double, double>>>.Empty, FSharpList<CFEngineObject>.Empty),
                objects_array);

            var objects_on_outline = objects_with_distance_to_outline_and_board_dimm_in_list.Item2;
            var reported_objects_with_distance_and_board_dimm = objects_with_distance_to_outline_and_board_dimm_in_list.Item1;
            var reported_objects_with_distance_and_board_dimm_count = reported_objects_with_distance_and_board_dimm.Length;
            // With fewer than two reported objects no averaging is done and nothing is reported,
            // even if objects lie on the outline.
            if (reported_objects_with_distance_and_board_dimm_count < 2) return FSharpList<CFEngineObject>.Empty;

            // Receives the whole reported list and its count; the fold pairs each entry with a
            // computed double.
            var func_fold = new DrcChecks.SegmentAverageDistances(reported_objects_with_distance_and_board_dimm, reported_objects_with_distance_and_board_dimm_count);

            var objects_with_distance_to_outline_and_board_dimm = ListModule.Fold(func_fold,
                FSharpList<Tuple<Tuple<CFEngineObject, Tuple<double, double>, Tuple<double, double>>, double>>.Empty,
                reported_objects_with_distance_and_board_dimm);

            var SortedBy_objects_with_distance_to_outline_and_board_dimm = ListModule.SortBy(new DrcChecks.NegateDistance(), objects_with_distance_to_outline_and_board_dimm);

            var SortedBy_objects_with_distance_to_outline_and_board_dimm_count = SortedBy_objects_with_distance_to_outline_and_board_dimm.Length - 1;
            // Takes the double of the last element after sorting by NegateDistance's key; that
            // value becomes the threshold for the filter below.
            var SortedBy_objects_with_distance_to_outline_and_board_dimm_lastbivalue = SortedBy_objects_with_distance_to_outline_and_board_dimm.ElementAt(SortedBy_objects_with_distance_to_outline_and_board_dimm_count).Item2;
            // The fold starts from (objects on the outline, empty). Item2 then feeds the bound
            // rect, and Item1 is the list that FarAwaySegmentFilter screens.
            var far_out_of_outline_objects = ListModule.Fold(
                DrcChecks.CreateAverageDistanceFilter<CFEngineObject, Tuple<double, double>, Tuple<double, double>>(SortedBy_objects_with_distance_to_outline_and_board_dimm_lastbivalue),
                new Tuple<FSharpList<CFEngineObject>, FSharpList<CFEngineObject>>(objects_on_outline, FSharpList<CFEngineObject>.Empty),
                SortedBy_objects_with_distance_to_outline_and_board_dimm);

            FRECTD all_bound_rect = ListModule.Fold(new DrcChecks.RectUnionFolder(this), new FRECTD(NumUtils.UndefValue), far_out_of_outline_objects.Item2);

            // The search square is twice the largest dimension of that rect but never below 10
            // inches: a maxdim of 3 inches gives 6, which is raised to 10, while a maxdim of 8
            // inches gives 16.
            var square_object_dim_on_board = all_bound_rect.maxdim * 2 < board_realdimm_offset ? board_realdimm_offset
                      : all_bound_rect.maxdim * 2;

            return ListModule.Fold(new DrcChecks.FarAwaySegmentFilter(all_bound_rect, square_object_dim_on_board), FSharpList<CFEngineObject>.Empty, far_out_of_outline_objects.Item1);
        }

        /// <summary>
        /// The factory, curried with the check ID and message, yields the reporter. Footprints are
        /// listed with their angles, sorted by FootprintTypeSelector, grouped by
        /// GroupFootprintOrients, and each group goes to OrientationErrorReporter.
        /// </summary>
        public void CheckFootprintsOrientation_DRC(int nDRCCheckID)
        {
            var report_added_error = FSharpFunc<int, string>.InvokeFast(new DrcChecks.DrcErrorReporterFactory(this), nDRCCheckID, "The orientation of the highlighted footprint differs from similar footprints. For assembly it is recommended to use uniform orientations.");

            CFEngineObject[] pads_footprints = Engine.GetObjects(Engine.ContextHandle, 18);
            // Structural equality against a zero-length array is a test for no footprints, in
            // which case nothing is reported.
            if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(pads_footprints, new CFEngineObject[0]))
            {
                var report_orientation_error = new DrcChecks.OrientationErrorReporter(report_added_error);
                var footprints_angles_list = ListModule.SortBy(new DrcChecks.FootprintTypeSelector(),
                    SeqModule.ToList(new DrcChecks.PolarFootprintEnumerator(pads_footprints, null, null, null, null, null, null, 0, null)));
                ListModule.Iterate(report_orientation_error, DrcChecks.GroupFootprintOrients<double, CFEngineFootprintPCB>(footprints_angles_list));
            }
        }

        /// <summary>
        /// The result is whatever SmallHoleEnumerator yields for the given holes, materialized into
        /// an array.
        /// </summary>
        public CFEngineCircle[] CheckNPTHHoleDiameters_DRC(CFEngineCircle[] holes)
        {
            return SeqModule.ToArray(new DrcChecks.SmallHoleEnumerator(this, holes, null, null, 0, null));
        }

        public void CheckFootprintsOutlinesOverlap_DRC(int nDRCCheckID)
        {
            // Pairs of footprint and silk objects are built from the collected objects. The pairs
            // are folded through the pair accumulator, and every pair in the result is reported.
            var report_added_error = new DrcChecks.OverlapErrorReporter(this, nDRCCheckID);
            FSharpList<CFEngineObject> attr_objects =
                SeqModule.ToList(new DrcChecks.DrcObjectSequence(this, null, null, 0, null));

            var pairs = SeqModule.ToList(new DrcChecks.FootprintSilkPairSequence(this, attr_objects, null, null, null, null, 0, null));
            ListModule.Iterate(report_added_error,
                ListModule.Fold(DrcChecks.CreatePairAccumulator<CFEngineObject>(), FSharpList<Tuple<CFEngineObject, CFEngineObject>>.Empty, pairs));
        }

        public void CheckCopperTextOveralp(int nDRCCheckID) 
        { 
            var report_added_error = new DrcChecks.CopperTextErrorReporter(this, nDRCCheckID);
            var text_objects = m_TextObjects;
            
            // Text processing stays on only while the pairs are enumerated. ToList forces the lazy
            // sequence to run completely before the flag is reset to 0.
            DistanceMeasurer.SetProcessTexts(1);
            ListModule.Iterate(report_added_error,
                SeqModule.ToList(new DrcChecks.TextPairSequence(this, text_objects, null, null, null, null, 0, null)));

            DistanceMeasurer.SetProcessTexts(0);
        }

        public void CheckSilkBoxOnAttrLayer(int nDRCCheckID)
        {
            // The same reporter factory as the orientation check, here bound to the
            // attribute-layer message.
            var report_added_error = FSharpFunc<int, string>.InvokeFast(new DrcChecks.DrcErrorReporterFactory(this), nDRCCheckID, "The component footprint outline is on the attribute lyaer. The attribute layer lines will not be seen or used in the manufacture of your board. Please use the silk layer instead.");
            
            var footprints = Engine.GetObjects(Engine.ContextHandle, 18);

            // Folded over a footprint's objects, it returns two counts starting at (0, 0).
            var count_silk_and_attributes = new DrcChecks.CountTupleCurrier();

            foreach (var o in footprints)
            {
                // Objects of kind 18 are cast to footprints; an object of another type would raise
                // InvalidCastException.
                var footprint = (CFEngineFootprintPCB)o;
                var pads_num = footprint.GetPads.Length;
                // Footprints with zero or one pad are skipped.
                if (pads_num > 1)
                {
                    var counts = ArrayModule.Fold(count_silk_and_attributes, new Tuple<int, int>(0, 0), footprint.GetObjects);

                    // Reports only when the first count is zero and the second is positive, e.g.
                    // (0, 4) is reported while (2, 4) and (0, 0) are not.
                    if ((counts.Item1 == 0) && (counts.Item2 > 0))
                    {
                        // The reporter takes a pair, so the footprint is passed as both members.
                        report_added_error.Invoke(new Tuple<CFEngineFootprintPCB, CFEngineFootprintPCB>(footprint, footprint));
                    }
                }
            }
        }

        public void CheckSilkOverlapPads_DRC(int nDRCCheckID) 
        {
            CFEngineObject[] attr_objects = m_SilkObjects;
            var report_added_error = new DrcChecks.ThickSilkOverlapReporter(this, nDRCCheckID);
            #region _1PADS
            // 0.01 inch, 25.4 units, the minimum intersection passed to the overlap sequence.
            var MIN_SILK_PAD_INTERSECTION = inch.to_native(0.01);
            // m_PadCells is a zero-length array when there were no pads, and then no silk-over-pad
            // checking happens.
            if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(m_PadCells, new FSharpList<CFEngineObject>[0]))
            {
                var ret_list = SeqModule.ToList(new DrcChecks.ThinLineOverlapSequence(this, attr_objects, MIN_SILK_PAD_INTERSECTION, null, null, null, null, 0, null));
                ListModule.Iterate(report_added_error, ret_list);
            }
            #endregion _1PADS
        }
        
        #endregion Methods

        #region Helper Methods for NPL
        /// <summary>
        /// Silk is filtered and stored, pads are taken from the copper objects, and both are split
        /// on one shared grid. Copper text is stored separately, and the text and trace primitives
        /// get their own grid in m_CopperCells.
        /// </summary>
        public void PrepareForOverlapChecks(CFEngineObject[] silk_objects, CFEngineObject[] copper_objects)
        {
            CFEngineObject[] attr_objects = SeqModule.ToArray(DrcChecks.FilterBetweenEqualObjectsAtLayer(silk_objects, null));
            m_SilkObjects = attr_objects;
            CFEngineObject[] pad_objects = SeqModule.ToArray(DrcChecks.FilterViaPads(copper_objects, null));
            DivideScreenForSilkPadOverlapCheks(attr_objects, pad_objects);

            var text_objects = SeqModule.ToArray(DrcChecks.FilterBetweenEqualObjectsText(copper_objects, null));
            var copper_objects_prims = SeqModule.ToArray(DrcChecks.FilterBetweenEqualObjectsTextTrace(copper_objects, null));
            m_TextObjects = text_objects;
            DivideScreenForTextTraceOverlapCheks(copper_objects_prims);
        }

        /// <summary>
        /// Silk and pads are split over one grid, the union of both, so the cells a silk object
        /// lists index m_PadCells as well.
        /// </summary>
        public void DivideScreenForSilkPadOverlapCheks(CFEngineObject[] silk_objects, CFEngineObject[] pad_objects)
        {
            // Bound rects must exist before the union fold reads them.
            for (int i = 0; i < silk_objects.Length; i++) silk_objects[i].CalcBoundRect();
            for (int i = 0; i < pad_objects.Length; i++) pad_objects[i].CalcBoundRect();
            var f = new DrcChecks.RectUnionFolder(this);
            // The inner fold unions the silk rects, and the outer fold continues from that result
            // with the pad rects.
            FRECTD all_bound_rect = ArrayModule.Fold(f, ArrayModule.Fold(f, new FRECTD(NumUtils.UndefValue), silk_objects), pad_objects);
            m_SilkCells = DivideScreen(DivideX, DivideY, silk_objects, all_bound_rect);
            m_PadCells = DivideScreen(DivideX, DivideY, pad_objects, all_bound_rect);
        }

        public void DivideScreenForTextTraceOverlapCheks(CFEngineObject[] copper_objects)
        {
            // A null array throws ArgumentNullException named "array"; otherwise the grid covers
            // only these copper primitives.
            if (copper_objects == null) throw new ArgumentNullException("array"); for (int i = 0; i < copper_objects.Length; i++) copper_objects[i].CalcBoundRect();
            var f = new DrcChecks.RectUnionFolder(this);
            FRECTD all_bound_rect = ArrayModule.Fold(f, new FRECTD(NumUtils.UndefValue), copper_objects);
            m_CopperCells = DivideScreen(DivideX, DivideY, copper_objects, all_bound_rect);
        }

        internal FSharpList<CFEngineObject>[] DivideScreen(int num_x, int num_y, CFEngineObject[] objects, FRECTD all_bound_rect)
        {
            // Empty input returns a zero-length cell array whatever the grid size, which the pad
            // check uses as its skip signal.
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(objects, new CFEngineObject[0]))
                return new FSharpList<CFEngineObject>[0];
            return DrcChecks.SplitIntoCells(objects, num_y, num_x, all_bound_rect, null);
        }

        internal void AddError(int drc_check_id, string message, CFEngineObject objects_pair_0, CFEngineObject objects_pair_1)
        {
            // Each engine object is passed by its own native pointer.
            add_error(nthis, add_error_funcptr, message, drc_check_id, objects_pair_0.nthis, objects_pair_1.nthis);
        }

        internal bool IsOverlapped(CFEngineObject objA, CFEngineObject objB)
        {
            // Any distance of zero or less counts as overlap, so touching objects are overlapped.
            return 0 >= DistanceMeasurer.GetDistance(objA.GetKernelObject, objB.GetKernelObject);
        }

        internal bool IsFirstLineFullyHiddenUnderSecond(CFEngineTrace line1, CFEngineTrace line2)
        {
            // line2 is passed as the covering line A and line1 as the hidden line B. The tolerance
            // is the mean width: widths 10 and 20 give 15.
            return FGLOBAL.GEOMCALC.IsLineBHiddenUnderLineA(line2.line.position, line2.line.endd, line1.line.position, line1.line.endd, (line1.line.width + line2.line.width) / 2);
        }

        internal FRECTD UnionRects(FRECTD rect, CFEngineObject obj)
        {
            // Uses the temporary bound rect, which is valid only after CalcBoundRect.
            return rect.UnionWith(obj.GetTempBoundRect);
        }

        #endregion Helper Methods for NPL
    }
}
