/*
 * Builds the function objects that the footprint design-rule checks pass to F# list folds, maps
 * and sorts, each holding its captured values as public fields. ObjectClassifierFactory and
 * ObjectClassifier sort engine objects into board segments, stored as an object with start and end
 * points, and other layered objects. SegmentAverageDistances, SegmentDistanceFolder and
 * MinAverageSplitter score each board segment by its mean endpoint distance to the rest and split
 * the segments by comparing each score with the minimum. FarAwaySegmentFilter collects objects
 * lying far from the board rectangle. The reporter classes route messages to the checker's
 * AddError.
 */
using System;
using FSharp = Microsoft.FSharp;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using E = FENGINE;
using G = FGLOBAL;
using K = FKERNEL;

namespace Footprints
{
  internal static partial class DrcChecks
  {
    [Serializable]
    internal partial class ObjectClassifier : FSharpFunc<E.CFEngineObject, Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>>, FSharpList<E.CFEngineObject>>>
    {
      /// <summary>
      /// Not read by the classifier itself; it is handed unchanged to SplitCircleSegments for
      /// board-layer circles.
      /// </summary>
      public double SMALL_CIRCLE_LIMIT;
      /// <summary>
      /// Accumulator of board segments, each an (object, start, end) triple; for a trace the two
      /// points are its line's position and endd.
      /// </summary>
      public FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>> boards;
      /// <summary>
      /// Accumulator of objects on non-board layers.
      /// </summary>
      public FSharpList<E.CFEngineObject> others;
      internal ObjectClassifier(double SMALL_CIRCLE_LIMIT, FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>> boards, FSharpList<E.CFEngineObject> others)
      {
        this.SMALL_CIRCLE_LIMIT = SMALL_CIRCLE_LIMIT;
        this.boards = boards;
        this.others = others;
      }
      /// <summary>
      /// One fold step that returns the updated (boards, others) pair and never changes the pair it
      /// captured. New entries are prepended, so both lists end up in reverse visiting order.
      /// </summary>
      public override Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>>, FSharpList<E.CFEngineObject>> Invoke(E.CFEngineObject obj)
      {
        // Returned for an object with no layer, and for a board-layer object that is neither a
        // trace nor a circle, so such objects reach neither list.
        Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>>, FSharpList<E.CFEngineObject>> unchanged = new Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>>, FSharpList<E.CFEngineObject>>(boards, others);
        FSharpOption<E.CFEngineLayer> layer = obj.GetLayer;
        if (layer != null)
        {
          // Runs for every object that has a layer, before any branch, so its bound rect is
          // recalculated even when the object is then dropped.
          obj.CalcBoundRect();
          if (layer.Value.IsBoard == true)
          {
            if (obj.IsTrace == true)
            {
              // Assumes IsTrace means the object is a CFEngineTrace; otherwise UnboxGeneric throws
              // InvalidCastException.
              E.CFEngineTrace line_obj = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<E.CFEngineTrace>(obj);
              return new Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>>, FSharpList<E.CFEngineObject>>(FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>>.Cons(new Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>(obj, line_obj.line.position, line_obj.line.endd), boards), others);
            }
            else if (obj.IsCircle == true)
              return DrcChecks.SplitCircleSegments(SMALL_CIRCLE_LIMIT, others, boards, obj, null);
            return unchanged;
          }
          else
            return new Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>>, FSharpList<E.CFEngineObject>>(boards, FSharpList<E.CFEngineObject>.Cons(obj, others));
        }
        return unchanged;
      }
    }

    /// <summary>
    /// Curried form of the classifier for List.fold: applied to the current (boards, others) state
    /// it returns an ObjectClassifier bound to that state, which is then applied to the object.
    /// Each step therefore allocates one classifier.
    /// </summary>
    [Serializable]
    internal class ObjectClassifierFactory : FSharpFunc<Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>>, FSharpList<E.CFEngineObject>>, FSharpFunc<E.CFEngineObject, Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>>, FSharpList<E.CFEngineObject>>>>
    {
      public double SMALL_CIRCLE_LIMIT;
      internal ObjectClassifierFactory(double SMALL_CIRCLE_LIMIT)
      {
        this.SMALL_CIRCLE_LIMIT = SMALL_CIRCLE_LIMIT;
      }
      public override FSharpFunc<E.CFEngineObject, Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>>, FSharpList<E.CFEngineObject>>> Invoke(Tuple<FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>>, FSharpList<E.CFEngineObject>> tupledArg)
      {
        FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>> boards = tupledArg.Item1;
        FSharpList<E.CFEngineObject> others = tupledArg.Item2;
        return new DrcChecks.ObjectClassifier(SMALL_CIRCLE_LIMIT, boards, others);
      }
    }

    /// <summary>
    /// Fold step that keeps the smaller of the running minimum and the next distance, so the
    /// initial state is the result for an empty list. A NaN distance fails the comparison and
    /// leaves the minimum as it is.
    /// </summary>
    [Serializable]
    internal class MinDistanceFolder : OptimizedClosures.FSharpFunc<double, double, double>
    {
      internal MinDistanceFolder()
      {
      }
      public override double Invoke(double min_dist, double dist)
      {
        if (dist < min_dist)
          return dist;
        return min_dist;
      }
    }

    /// <summary>
    /// Fold step that adds up the endpoint distances from one fixed segment, held as its three
    /// parts, to every entry of a segment list.
    /// </summary>
    [Serializable]
    internal class SegmentDistanceFolder : OptimizedClosures.FSharpFunc<double, Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>, double>
    {
      public E.CFEngineObject segment_0;
      public Tuple<double, double> segment_1;
      public Tuple<double, double> segment_2;
      public Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>> segment;
      internal SegmentDistanceFolder(E.CFEngineObject segment_0, Tuple<double, double> segment_1, Tuple<double, double> segment_2, Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>> segment)
      {
        this.segment_0 = segment_0;
        this.segment_1 = segment_1;
        this.segment_2 = segment_2;
        this.segment = segment;
      }
      public override double Invoke(double result, Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>> tupledArg)
      {
        E.CFEngineObject other_obj = tupledArg.Item1;
        Tuple<double, double> other_start = tupledArg.Item2;
        Tuple<double, double> other_end = tupledArg.Item3;
        // Self-match test: structural equality on the object plus exact equality of both
        // coordinates of both endpoints. Any entry identical to the fixed segment, including a
        // duplicate copy, adds nothing to the sum.
        if (((HashIdentity.Structural<E.CFEngineObject>().Equals(other_obj, this.segment_0) == true) && ((other_start.Item1 == this.segment_1.Item1) && (other_start.Item2 == this.segment_1.Item2))) && ((other_end.Item1 == this.segment_2.Item1) && (other_end.Item2 == this.segment_2.Item2)))
          return result;
        // The fixed segment is always the first argument and the list entry the second.
        return result + DrcChecks.GetMinimumEndpointDistance<E.CFEngineObject, E.CFEngineObject>(this.segment_0, this.segment_1, this.segment_2, other_obj, other_start, other_end);
      }
    }

    /// <summary>
    /// Fold step that pairs each board segment with its mean endpoint distance to all other entries
    /// of board_segments and prepends the pair to the result.
    /// </summary>
    [Serializable]
    internal class SegmentAverageDistances : OptimizedClosures.FSharpFunc<FSharpList<Tuple<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>, double>>, Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>, FSharpList<Tuple<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>, double>>>
    {
      public FSharpList<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>> board_segments;
      /// <summary>
      /// Divisor base: the mean is taken over segments_count - 1 others, which matches the number
      /// of entries summed only when board_segments holds segments_count distinct segments.
      /// </summary>
      public int segments_count;
      internal SegmentAverageDistances(FSharpList<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>> board_segments, int segments_count)
      {
        this.board_segments = board_segments;
        this.segments_count = segments_count;
      }
      public override FSharpList<Tuple<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>, double>> Invoke(FSharpList<Tuple<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>, double>> result, Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>> tupledArg)
      {
        E.CFEngineObject segment_0 = tupledArg.Item1;
        Tuple<double, double> segment_1 = tupledArg.Item2;
        Tuple<double, double> segment_2 = tupledArg.Item3;
        Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>> segment = new Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>(segment_0, segment_1, segment_2);
        FSharpFunc<double, FSharpFunc<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>, double>> fn = new DrcChecks.SegmentDistanceFolder(segment_0, segment_1, segment_2, segment);
        // Sum starts at 0; the segment's own entry contributes nothing, as SegmentDistanceFolder
        // skips it.
        double dist = ListModule.Fold<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>, double>(fn, 0, board_segments);
        // Example: with segments_count 4 and distances 3, 5 and 4 to the others, the stored mean
        // is 12 / 3 = 4. With segments_count 1 the int divisor is 0, so the double division gives
        // NaN for a zero sum or infinity otherwise.
        return FSharpList<Tuple<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>, double>>.Cons(new Tuple<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>, double>(segment, dist / (segments_count - 1)), result);
      }
    }

    /// <summary>
    /// Turns a (segment, mean distance) pair into the negated distance, so ascending order on this
    /// key puts the largest means first.
    /// </summary>
    [Serializable]
    internal class NegateDistance : FSharpFunc<Tuple<Tuple<E.CFEngineObject, Tuple<double,  double>, Tuple<double,  double>>, double>, double>
    {
      internal NegateDistance()
      {
      }
      public override double Invoke(Tuple<Tuple<E.CFEngineObject, Tuple<double, double>, Tuple<double, double>>, double> tupledArg)
      {
        double dist = tupledArg.Item2;
        return -dist;
      }
    }

    /// <summary>
    /// Fold step that files each scored segment into one of two lists, keeping only the first item
    /// of its triple. The first list takes segments whose mean exceeds 1.3 times min_avg_dist and
    /// the second list takes the rest.
    /// </summary>
    [Serializable]
    internal class MinAverageSplitter<a, b, c> : FSharpFunc<Tuple<Tuple<a, b, c>, double>, Tuple<FSharpList<a>, FSharpList<a>>>
    {
      /// <summary>
      /// Reference value for the 1.3 ratio test; the same value is used for every element of the
      /// fold.
      /// </summary>
      public double min_avg_dist;
      public FSharpList<a> rem_segments;
      public FSharpList<a> mn_segments;
      internal MinAverageSplitter(double min_avg_dist, FSharpList<a> rem_segments, FSharpList<a> mn_segments)
      {
        this.min_avg_dist = min_avg_dist;
        this.rem_segments = rem_segments;
        this.mn_segments = mn_segments;
      }
      public override Tuple<FSharpList<a>, FSharpList<a>> Invoke(Tuple<Tuple<a, b, c>, double> tupledArg)
      {
        Tuple<a, b, c> pair = tupledArg.Item1;
        double dist = tupledArg.Item2;
        a element = pair.Item1;
        // Built before the tests because both the degenerate case and a ratio of 1.3 or less
        // return this pair.
        FSharpList<a> kept_segments = FSharpList<a>.Cons(element, this.mn_segments);
        Tuple<FSharpList<a>, FSharpList<a>> element_kept = new Tuple<FSharpList<a>, FSharpList<a>>(this.rem_segments, kept_segments);
        // A minimum average at or below 0.001 inch (2.54) counts as degenerate: every segment
        // then goes to the second list and none is removed, which also keeps the ratio below from
        // dividing by zero or by a tiny value.
        if (this.min_avg_dist <= G.inch.to_native(0.001))
          return element_kept;
        // Strictly greater: with min_avg_dist 2, a mean of 3 (ratio 1.5) goes to the first list,
        // while 2.5 (ratio 1.25) and 2.6 (exactly 1.3) go to the second.
        if (dist / this.min_avg_dist > 1.3)
          return new Tuple<FSharpList<a>, FSharpList<a>>(FSharpList<a>.Cons(element, this.rem_segments), this.mn_segments);
        return element_kept;
      }
    }

    /// <summary>
    /// Curried wrapper for List.fold: it takes the current pair of lists and returns a
    /// MinAverageSplitter bound to them and to the captured minimum average.
    /// </summary>
    [Serializable]
    internal class AverageDistanceFilter<a, b, c> : FSharpFunc<Tuple<FSharpList<a>, FSharpList<a>>, FSharpFunc<Tuple<Tuple<a, b, c>, double>, Tuple<FSharpList<a>, FSharpList<a>>>>
    {
      public double min_avg_dist;
      internal AverageDistanceFilter(double min_avg_dist)
      {
        this.min_avg_dist = min_avg_dist;
      }
      public override FSharpFunc<Tuple<Tuple<a, b, c>, double>, Tuple<FSharpList<a>, FSharpList<a>>> Invoke(Tuple<FSharpList<a>, FSharpList<a>> tupledArg)
      {
        FSharpList<a> rem_segments = tupledArg.Item1;
        FSharpList<a> mn_segments = tupledArg.Item2;
        return new DrcChecks.MinAverageSplitter<a, b, c>(min_avg_dist, rem_segments, mn_segments);
      }
    }

    /// <summary>
    /// Fold step that widens a rectangle by each object through the checker's UnionRects; the
    /// caller's initial rectangle is the result for an empty list.
    /// </summary>
    [Serializable]
    internal class RectUnionFolder : OptimizedClosures.FSharpFunc<G.FRECTD, E.CFEngineObject, G.FRECTD>
    {
      public E.CFDesignRuleCheck checker;
      internal RectUnionFolder(E.CFDesignRuleCheck checker)
      {
        this.checker = checker;
      }
      public override G.FRECTD Invoke(G.FRECTD rect, E.CFEngineObject obj)
      {
        return this.checker.UnionRects(rect, obj);
      }
    }

    /// <summary>
    /// Fold step for a membership test by structural equality. It visits the whole list without
    /// stopping early, and once true the state stays true.
    /// </summary>
    [Serializable]
    internal class ContainsObjectFolder : OptimizedClosures.FSharpFunc<bool, E.CFEngineObject, bool>
    {
      public E.CFEngineObject obj;
      internal ContainsObjectFolder(E.CFEngineObject obj)
      {
        this.obj = obj;
      }
      public override bool Invoke(bool present, E.CFEngineObject curr_obj)
      {
        if (HashIdentity.Structural<E.CFEngineObject>().Equals(this.obj, curr_obj))
          return true;
        return present;
      }
    }

    /// <summary>
    /// Fold step for the smallest distance from the object's temporary bound rect to any of the
    /// given points. The state -1 stands for "no point seen yet" and is replaced by the first
    /// distance. Example: distances 5, 3 and 4 give -1 → 5 → 3 → 3.
    /// </summary>
    [Serializable]
    internal class MinDistanceToBoardFolder : OptimizedClosures.FSharpFunc<double, Tuple<double, double>, double>
    {
      public E.CFEngineObject obj;
      internal MinDistanceToBoardFolder(E.CFEngineObject obj)
      {
        this.obj = obj;
      }
      public override double Invoke(double curr_min_dist, Tuple<double, double> point)
      {
        // Reads GetTempBoundRect, so it depends on that rect being current for the object when the
        // fold runs.
        double dist = this.obj.GetTempBoundRect.GetDistanceToPoint(point);
        if (curr_min_dist == -1)
          return dist;
        if (dist < curr_min_dist)
          return dist;
        return curr_min_dist;
      }
    }

    /// <summary>
    /// Fold step that prepends an object to the far-away list when it is not listed yet and its
    /// nearest distance to BoardRect.points is above distance_limit.
    /// </summary>
    [Serializable]
    internal class FarAwaySegmentFilter : OptimizedClosures.FSharpFunc<FSharpList<E.CFEngineObject>, E.CFEngineObject, FSharpList<E.CFEngineObject>>
    {
      public G.FRECTD BoardRect;
      public double distance_limit;
      internal FarAwaySegmentFilter(G.FRECTD BoardRect, double distance_limit)
      {
        this.BoardRect = BoardRect;
        this.distance_limit = distance_limit;
      }
      public override FSharpList<E.CFEngineObject> Invoke(FSharpList<E.CFEngineObject> far_away_segments, E.CFEngineObject obj)
      {
        FSharpFunc<bool, FSharpFunc<E.CFEngineObject, bool>> fn_0 = new DrcChecks.ContainsObjectFolder(obj);
        // Linear scan of the list for every object, so building the list this way grows
        // quadratically with its length.
        bool is_present = ListModule.Fold<E.CFEngineObject, bool>(fn_0, false, far_away_segments);
        if (is_present == true)
          return far_away_segments;
        FSharpFunc<double, FSharpFunc<Tuple<double, double>, double>> fn = new DrcChecks.MinDistanceToBoardFolder(obj);
        // If BoardRect.points is empty the fold returns -1, which does not exceed a non-negative
        // limit, so the object is not added.
        double min_dist = ListModule.Fold<Tuple<double, double>, double>(fn, -1, this.BoardRect.points);
        // Strict comparison: an object exactly at distance_limit stays off the list.
        if (min_dist > distance_limit)
          return FSharpList<E.CFEngineObject>.Cons(obj, far_away_segments);
        return far_away_segments;
      }
    }

    /// <summary>
    /// Two-argument reporter: given a message and an object pair, it records one error under the
    /// captured check id on the captured checker.
    /// </summary>
    [Serializable]
    internal class DrcErrorReporter : OptimizedClosures.FSharpFunc<string, Tuple<E.CFEngineObject, E.CFEngineObject>, Unit>
    {
      public E.CFDesignRuleCheck checker;
      public int drc_check_id;
      internal DrcErrorReporter(E.CFDesignRuleCheck checker, int drc_check_id)
      {
        this.checker = checker;
        this.drc_check_id = drc_check_id;
      }
      public override Unit Invoke(string message, Tuple<E.CFEngineObject, E.CFEngineObject> tupledArg)
      {
        E.CFEngineObject first = tupledArg.Item1;
        E.CFEngineObject second = tupledArg.Item2;
        this.checker.AddError(this.drc_check_id, message, first, second);
        // null is the Unit value for a C# override that returns Unit.
        return null;
      }
    }

    /// <summary>
    /// Lets a reporter that takes an object pair accept a pair of PCB footprints by passing them on
    /// as engine objects.
    /// </summary>
    [Serializable]
    internal class FootprintPairAdapter : FSharpFunc<Tuple<E.CFEngineFootprintPCB, E.CFEngineFootprintPCB>, Unit>
    {
      public FSharpFunc<Tuple<E.CFEngineObject, E.CFEngineObject>, Unit> reporter;
      internal FootprintPairAdapter(FSharpFunc<Tuple<E.CFEngineObject, E.CFEngineObject>, Unit> reporter)
      {
        this.reporter = reporter;
      }
      public override Unit Invoke(Tuple<E.CFEngineFootprintPCB, E.CFEngineFootprintPCB> tupledArg)
      {
        E.CFEngineFootprintPCB first = tupledArg.Item1;
        E.CFEngineFootprintPCB second = tupledArg.Item2;
        return this.reporter.Invoke(new Tuple<E.CFEngineObject, E.CFEngineObject>(first, second));
      }
    }

    /// <summary>
    /// Middle step of the reporter chain: it fixes the message on the object-pair reporter, then
    /// wraps the result so that it takes footprint pairs.
    /// </summary>
    [Serializable]
    internal class FootprintErrorReporterCurried : FSharpFunc<string, FSharpFunc<Tuple<E.CFEngineFootprintPCB, E.CFEngineFootprintPCB>, Unit>>
    {
      public FSharpFunc<string, FSharpFunc<Tuple<E.CFEngineObject, E.CFEngineObject>, Unit>> reporter;
      internal FootprintErrorReporterCurried(FSharpFunc<string, FSharpFunc<Tuple<E.CFEngineObject, E.CFEngineObject>, Unit>> reporter)
      {
        this.reporter = reporter;
      }
      public override FSharpFunc<Tuple<E.CFEngineFootprintPCB, E.CFEngineFootprintPCB>, Unit> Invoke(string message)
      {
        FSharpFunc<Tuple<E.CFEngineObject, E.CFEngineObject>, Unit> pairReporter = reporter.Invoke(message);
        return new DrcChecks.FootprintPairAdapter(pairReporter);
      }
    }

    /// <summary>
    /// Outer step: check id → message → footprint pair → AddError. Each Invoke builds a new pair
    /// reporter from CreatePairErrorReporter for that id.
    /// </summary>
    [Serializable]
    internal class DrcErrorReporterFactory : FSharpFunc<int, FSharpFunc<string, FSharpFunc<Tuple<E.CFEngineFootprintPCB, E.CFEngineFootprintPCB>, Unit>>>
    {
      public E.CFDesignRuleCheck checker;
      internal DrcErrorReporterFactory(E.CFDesignRuleCheck checker)
      {
        this.checker = checker;
      }
      public override FSharpFunc<string, FSharpFunc<Tuple<E.CFEngineFootprintPCB, E.CFEngineFootprintPCB>, Unit>> Invoke(int drc_check_id)
      {
        FSharpFunc<string, FSharpFunc<Tuple<E.CFEngineObject, E.CFEngineObject>, Unit>> reporter = DrcChecks.CreatePairErrorReporter(this.checker, drc_check_id);
        return new DrcChecks.FootprintErrorReporterCurried(reporter);
      }
    }

    /// <summary>
    /// Two-stage type function: Specialize&lt;c&gt; and then Specialize&lt;d&gt; give an
    /// OrientationSearchStep that calls GroupFootprintsByOrient&lt;c, d&gt;. This lets a function
    /// generic in both types be held as one value.
    /// </summary>
    [Serializable]
    internal class OrientTypeFunc : FSharpTypeFunc
    {
      internal OrientTypeFunc()
      {
      }
      public override object Specialize<c>()
      {
        return new DrcChecks.OrientationSearchLevel<c>(this); 
      }
    }

    [Serializable]
    internal class OrientationSearchLevel<c> : FSharpTypeFunc
    {
      /// <summary>
      /// Back reference to the outer type function; Specialize&lt;d&gt; passes it on to the step.
      /// </summary>
      public DrcChecks.OrientTypeFunc outerTypeFunc;
      [System.Diagnostics.DebuggerNonUserCode]
      internal OrientationSearchLevel(DrcChecks.OrientTypeFunc outerTypeFunc)
      {
        this.outerTypeFunc = outerTypeFunc;
      }

      [System.Diagnostics.DebuggerNonUserCode]
      public override object Specialize<d>()
      {
        return new DrcChecks.OrientationSearchStep<c, d>(outerTypeFunc, this); 
      }
    }

    /// <summary>
    /// Four-argument step that forwards its arguments unchanged to GroupFootprintsByOrient with the
    /// same type arguments.
    /// </summary>
    [Serializable]
    internal class OrientationSearchStep<c, d> : OptimizedClosures.FSharpFunc<FSharpOption<c>, FSharpList<Tuple<FSharpOption<c>, FSharpList<d>>>, FSharpList<d>, FSharpList<Tuple<FSharpOption<c>, d>>, FSharpList<Tuple<FSharpOption<c>, FSharpList<d>>>>
    {
      public DrcChecks.OrientTypeFunc outerTypeFunc;
      public DrcChecks.OrientationSearchLevel<c> levelFunc;
      [System.Diagnostics.DebuggerNonUserCode]
      internal OrientationSearchStep(DrcChecks.OrientTypeFunc outerTypeFunc, DrcChecks.OrientationSearchLevel<c> levelFunc)
      {
        this.outerTypeFunc = outerTypeFunc;
        this.levelFunc = levelFunc;
      }

      [System.Diagnostics.DebuggerNonUserCode]
      public override FSharpList<Tuple<FSharpOption<c>, FSharpList<d>>> Invoke(FSharpOption<c> last_orient, FSharpList<Tuple<FSharpOption<c>, FSharpList<d>>> result, FSharpList<d> footprints, FSharpList<Tuple<FSharpOption<c>, d>> footprint_orients)
      {
        return DrcChecks.GroupFootprintsByOrient<c, d>(last_orient, result, footprints, footprint_orients);
      }
    }

    /// <summary>
    /// Same two-stage type-function pattern as OrientTypeFunc, ending in a FootprintStep that calls
    /// ConcatenateByOrient&lt;c, d&gt;.
    /// </summary>
    [Serializable]
    internal class FootprintTypeFunc : FSharpTypeFunc
    {
      internal FootprintTypeFunc()
      {
      }
      public override object Specialize<c>()
      {
        return new DrcChecks.FootprintLevel<c>(this); 
      }
    }

    [Serializable]
    internal class FootprintLevel<c> : FSharpTypeFunc
    {
      public DrcChecks.FootprintTypeFunc outerTypeFunc;
      [System.Diagnostics.DebuggerNonUserCode]
      internal FootprintLevel(DrcChecks.FootprintTypeFunc outerTypeFunc)
      {
        this.outerTypeFunc = outerTypeFunc;
      }

      [System.Diagnostics.DebuggerNonUserCode]
      public override object Specialize<d>()
      {
        return new DrcChecks.FootprintStep<c, d>(outerTypeFunc, this); 
      }
    }

    /// <summary>
    /// Three-argument step that forwards unchanged to ConcatenateByOrient.
    /// </summary>
    [Serializable]
    internal class FootprintStep<c, d> : OptimizedClosures.FSharpFunc<FSharpOption<c>, FSharpList<d>, FSharpList<Tuple<FSharpOption<c>, FSharpList<d>>>, FSharpList<d>>
    {
      public DrcChecks.FootprintTypeFunc outerTypeFunc;
      public DrcChecks.FootprintLevel<c> levelFunc;
      [System.Diagnostics.DebuggerNonUserCode]
      internal FootprintStep(DrcChecks.FootprintTypeFunc outerTypeFunc, DrcChecks.FootprintLevel<c> levelFunc)
      {
        this.outerTypeFunc = outerTypeFunc;
        this.levelFunc = levelFunc;
      }

      [System.Diagnostics.DebuggerNonUserCode]
      public override FSharpList<d> Invoke(FSharpOption<c> last_orient, FSharpList<d> result, FSharpList<Tuple<FSharpOption<c>, FSharpList<d>>> footprint_orients)
      {
        return DrcChecks.ConcatenateByOrient<c, d>(last_orient, result, footprint_orients);
      }
    }

    /// <summary>
    /// Key function that returns the negated length of a group's list, so ascending order puts the
    /// largest groups first. Example: lengths 2 and 5 give keys -2 and -5, so the group of 5 comes
    /// first. FSharpList.Length walks the whole list.
    /// </summary>
    [Serializable]
    internal class FootprintCountComparer<c, e> : FSharpFunc<Tuple<FSharpOption<e>, FSharpList<c>>, int>
    {
      internal FootprintCountComparer()
      {
      }
      public override int Invoke(Tuple<FSharpOption<e>, FSharpList<c>> tupledArg)
      {
        FSharpList<c> list = tupledArg.Item2;
        return -list.Length;
      }
    }


    [Serializable]
    internal class ProcessLineFunction : FSharpFunc<E.CFEngineObject, Unit>
    {
      /// <summary>
      /// The checker that is passed, together with each object, to NotifyObjectChanged.
      /// </summary>
      public E.CFDesignRuleCheck x;
      internal ProcessLineFunction(E.CFDesignRuleCheck x)
      {
        this.x = x;
      }
      /// <summary>
      /// Deletes the far-out object through the host.
      /// </summary>
      public override Unit Invoke(E.CFEngineObject obj)
      {
        // Returns Unit, so this object fits List.iter-style iteration over the objects.
        DrcChecks.NotifyObjectChanged(this.x, obj);
        return null;
      }
    }

    [Serializable]
    internal class OrientationErrorReporter : FSharpFunc<E.CFEngineFootprintPCB, Unit>
    {
      /// <summary>
      /// Footprint-pair reporter, usually with its check id and message already fixed.
      /// </summary>
      public FSharpFunc<Tuple<E.CFEngineFootprintPCB, E.CFEngineFootprintPCB>, Unit> report_added_error;
      internal OrientationErrorReporter(FSharpFunc<Tuple<E.CFEngineFootprintPCB, E.CFEngineFootprintPCB>, Unit> report_added_error)
      {
        this.report_added_error = report_added_error;
      }
      /// <summary>
      /// One error a footprint, which stands as both objects of the pair.
      /// </summary>
      public override Unit Invoke(E.CFEngineFootprintPCB fp)
      {
        return this.report_added_error.Invoke(new Tuple<E.CFEngineFootprintPCB, E.CFEngineFootprintPCB>(fp, fp));
      }
    }

    /// <summary>
    /// Projection of the footprint type from a (type, optional value, footprint) triple, for
    /// example as a grouping or sorting key.
    /// </summary>
    [Serializable]
    internal class FootprintTypeSelector : FSharpFunc<Tuple<E.FootprintType, FSharpOption<double>, E.CFEngineFootprintPCB>, E.FootprintType>
    {
      internal FootprintTypeSelector()
      {
      }
      public override E.FootprintType Invoke(Tuple<E.FootprintType, FSharpOption<double>, E.CFEngineFootprintPCB> tupledArg)
      {
        return tupledArg.Item1;
      }
    }

    /// <summary>
    /// Projection of the optional first item of a pair, for example as a grouping key over
    /// (orientation, value) pairs.
    /// </summary>
    [Serializable]
    internal class FirstOptionSelector<c, e> : FSharpFunc<Tuple<FSharpOption<e>, c>, FSharpOption<e>>
    {
      internal FirstOptionSelector()
      {
      }
      public override FSharpOption<e> Invoke(Tuple<FSharpOption<e>, c> tupledArg)
      {
        return tupledArg.Item1;
      }
    }

    /// <summary>
    /// Fold step that collects unordered pairs without duplicates. Example: from [(a, b)], both (a,
    /// b) and (b, a) leave the list unchanged, and (a, a) is added once because it is its own
    /// reverse.
    /// </summary>
    [Serializable]
    internal class PairAccumulator<T> : OptimizedClosures.FSharpFunc<FSharpList<Tuple<T, T>>, Tuple<T, T>, FSharpList<Tuple<T, T>>>
    {
      internal PairAccumulator()
      {
      }
      /// <summary>
      /// Prepends the pair unless it, or the same two items the other way round, is listed
      /// already.
      /// </summary>
      public override FSharpList<Tuple<T, T>> Invoke(FSharpList<Tuple<T, T>> pairs, Tuple<T, T> pair)
      {
        Tuple<T, T> reverse = new Tuple<T, T>(pair.Item2, pair.Item1);
        // Both checks use F# structural equality on the tuples and scan the whole list, so
        // building n pairs costs on the order of n² comparisons.
        if (ListModule.Contains<Tuple<T, T>>(pair, pairs) || ListModule.Contains<Tuple<T, T>>(reverse, pairs))
          return pairs;
        return FSharpList<Tuple<T, T>>.Cons(pair, pairs);
      }
    }

    /// <summary>
    /// Pair reporter with a fixed footprint-outline overlap message and a captured check id.
    /// </summary>
    [Serializable]
    internal class OverlapErrorReporter : FSharpFunc<Tuple<E.CFEngineObject, E.CFEngineObject>, Unit>
    {
      public E.CFDesignRuleCheck x;
      public int nDRCCheckID;
      internal OverlapErrorReporter(E.CFDesignRuleCheck x, int nDRCCheckID)
      {
        this.x = x;
        this.nDRCCheckID = nDRCCheckID;
      }
      public override Unit Invoke(Tuple<E.CFEngineObject, E.CFEngineObject> tupledArg)
      {
        // Each pair passed in records one error; pairs are not deduplicated here.
        this.x.AddError(this.nDRCCheckID, "The outlines of the highlighted footprints overlap. It is recommended to move the footprints apart.", tupledArg.Item1, tupledArg.Item2);
        return null;
      }
    }

    /// <summary>
    /// Pair reporter with a fixed message about a silk line over a pad, using a captured check id.
    /// </summary>
    [Serializable]
    internal class ThickSilkOverlapReporter : FSharpFunc<Tuple<E.CFEngineObject, E.CFEngineObject>, Unit>
    {
      public E.CFDesignRuleCheck x;
      public int nDRCCheckID;
      internal ThickSilkOverlapReporter(E.CFDesignRuleCheck x, int nDRCCheckID)
      {
        this.x = x;
        this.nDRCCheckID = nDRCCheckID;
      }
      public override Unit Invoke(Tuple<E.CFEngineObject, E.CFEngineObject> tupledArg)
      {
        this.x.AddError(this.nDRCCheckID, "The silk line overlaps a pad. Silk is not printed on pads, so the line will be cut. It is recommended to move the line off the pad.", tupledArg.Item1, tupledArg.Item2);
        return null;
      }
    }

    /// <summary>
    /// Fold step with no captured state, so one instance can be reused for every footprint.
    /// </summary>
    [Serializable]
    internal class CountTupleCurrier : OptimizedClosures.FSharpFunc<Tuple<int, int>, E.CFEngineObject, Tuple<int, int>>
    {
      internal CountTupleCurrier()
      {
      }
      /// <summary>
      /// Fold step over a footprint's objects giving (silk, attribute) counts of its significant
      /// graphics; an object without a layer leaves the counts as they are.
      /// </summary>
      public override Tuple<int, int> Invoke(Tuple<int, int> counts, E.CFEngineObject obj)
      {
        // The significance test runs before the layer lookup, so graphics that are not significant
        // are skipped even when they have a layer.
        if (!DrcChecks.IsSignificantGraphic(obj))
          return counts;
        FSharpOption<E.CFEngineLayer> layer = obj.GetLayer;
        if (layer == null)
          return counts;
        // Both counts are passed separately along with the original tuple and the object's layer;
        // CountSilkAndAttributes produces the new pair.
        return DrcChecks.CountSilkAndAttributes(counts.Item1, counts.Item2, counts, layer.Value);
      }
    }

  }
}
