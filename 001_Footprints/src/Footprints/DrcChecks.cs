/*
 * Design-rule-check helpers over engine objects: they gather objects near a line, a text or a silk
 * object, turn them into lists of object pairs, split circles into edge segments, measure segment
 * endpoints, count layer kinds and report errors through the check object. Nothing here keeps
 * static state; each helper that touches the design takes the CFDesignRuleCheck `x` and reads its
 * engine or its error list. Footprint ordering runs as a chain: GroupFootprintOrients starts
 * GroupByFootprintType, which flushes each run of one footprint type through SortAndGroupByOrient.
 * That in turn drives the curried type functions it is given.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using FENGINE;
using FGLOBAL;
using FKERNEL;

namespace Footprints
{

internal static partial class DrcChecks
{
  /// <summary>
  /// Forces the lazy LineObjectEnumerable into an F# list in one pass, so callers can walk the
  /// result more than once without querying the engine again.
  /// </summary>
  internal static FSharpList<CFEngineObject> ObjectsOnLine(CFDesignRuleCheck x, CFEngineObject line)
  {
    return SeqModule.ToList<CFEngineObject>(new LineObjectEnumerable(x, line, 0, null, null, null, 0, null));
  }

  /// <summary>
  /// Calls the engine's DeleteObject on the object's native handle and then EndOpGeneral, both
  /// against the engine's context handle. The two calls must stay in this order so the delete falls
  /// inside the operation that EndOpGeneral closes.
  /// </summary>
  internal static void NotifyObjectChanged(CFDesignRuleCheck x, CFEngineObject obj)
  {
    CFEngine engine = x.Engine;
    IntPtr objectHandle = obj.nthis;
    engine.DeleteObject.Invoke(engine.ContextHandle, objectHandle);
    engine = x.Engine;
    engine.EndOpGeneral.Invoke(engine.ContextHandle);
  }

  /// <summary>
  /// Boxes a circle for the segment list. If the radius is above SMALL_CIRCLE_LIMIT, it prepends
  /// four axis-aligned sides of the bounding square; otherwise it prepends one entry that spans the
  /// square's bottom-left to top-right corners. `others` passes through untouched. Example: center
  /// (10,20) and radius 5 give corners (5,15), (5,25), (15,15) and (15,25).
  /// </summary>
  internal static Tuple<FSharpList<Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>>,FSharpList<CFEngineObject>> SplitCircleSegments(double SMALL_CIRCLE_LIMIT, FSharpList<CFEngineObject> others, FSharpList<Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>> boards, CFEngineObject obj, Unit unitVar)
  {
    // UnboxGeneric throws if obj is not a CFEngineCircle, so callers must pass only circles.
    CFEngineCircle circle = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<CFEngineCircle>(obj);
    double radius = circle.circle.Radius;
    Tuple<double,double> center = circle.circle.position;
    double centerY = center.Item2;
    double centerX = center.Item1;
    double bottomLeftX = centerX - radius;
    double bottomLeftY = centerY - radius;
    double topLeftX = centerX - radius;
    double topLeftY = centerY + radius;
    double bottomRightX = centerX + radius;
    double bottomRightY = centerY - radius;
    double topRightX = centerX + radius;
    double topRightY = centerY + radius;
    // A radius exactly equal to the limit takes the single-diagonal branch.
    if (radius > SMALL_CIRCLE_LIMIT)
    {
      // The list is built innermost first, so it reads left side, top side, right side, bottom
      // side, then the earlier boards. With the example numbers the left side runs (5,15)–(5,25)
      // and the bottom side runs (5,15)–(15,15).
      return new Tuple<FSharpList<Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>>,FSharpList<CFEngineObject>>(FSharpList<Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>>.Cons(new Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>(obj, new Tuple<double,double>(bottomLeftX, bottomLeftY), new Tuple<double,double>(topLeftX, topLeftY)), FSharpList<Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>>.Cons(new Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>(obj, new Tuple<double,double>(topLeftX, topLeftY), new Tuple<double,double>(topRightX, topRightY)), FSharpList<Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>>.Cons(new Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>(obj, new Tuple<double,double>(bottomRightX, bottomRightY), new Tuple<double,double>(topRightX, topRightY)), FSharpList<Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>>.Cons(new Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>(obj, new Tuple<double,double>(bottomLeftX, bottomLeftY), new Tuple<double,double>(bottomRightX, bottomRightY)), boards)))), others);
    }

    return new Tuple<FSharpList<Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>>,FSharpList<CFEngineObject>>(FSharpList<Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>>.Cons(new Tuple<CFEngineObject,Tuple<double,double>,Tuple<double,double>>(obj, new Tuple<double,double>(bottomLeftX, bottomLeftY), new Tuple<double,double>(topRightX, topRightY)), boards), others);
  }

  /// <summary>
  /// Only the endpoint pairs of the two segments are compared: A1–B1, A1–B2, A2–B1 and A2–B2. The
  /// first item of each segment tuple is ignored.
  /// </summary>
  internal static double GetMinimumEndpointDistance<TSegmentA, TSegmentB>(TSegmentA segA_0, Tuple<double,double> segA_1, Tuple<double,double> segA_2, TSegmentB segB_0, Tuple<double,double> segB_1, Tuple<double,double> segB_2)
  {
    FSharpList<double> distances = FSharpList<double>.Cons(GEOMCALC.GetDistanceBetweenPoints(segA_1, segB_1), FSharpList<double>.Cons(GEOMCALC.GetDistanceBetweenPoints(segA_1, segB_2), FSharpList<double>.Cons(GEOMCALC.GetDistanceBetweenPoints(segA_2, segB_1), FSharpList<double>.Cons(GEOMCALC.GetDistanceBetweenPoints(segA_2, segB_2), FSharpList<double>.Empty))));
    // The fold is seeded with the first of the four distances, so the list is never folded from an
    // empty start.
    return ListModule.Fold<double, double>(new MinDistanceFolder(), distances[0], distances);
  }

  internal static FSharpFunc<Tuple<FSharpList<TObject>,FSharpList<TObject>>,FSharpFunc<Tuple<Tuple<TObject,TStart,TEnd>,double>,Tuple<FSharpList<TObject>,FSharpList<TObject>>>> CreateAverageDistanceFilter<TObject, TStart, TEnd>(double min_avg_dist)
  {
    return new AverageDistanceFilter<TObject, TStart, TEnd>(min_avg_dist);
  }

  /// <summary>
  /// Returns a curried reporter that takes a message and then an object pair.
  /// CreateTextErrorReporter builds the same DrcErrorReporter type.
  /// </summary>
  internal static FSharpFunc<string,FSharpFunc<Tuple<CFEngineObject,CFEngineObject>,Unit>> CreatePairErrorReporter(CFDesignRuleCheck x, int drc_check_id)
  {
    return new DrcErrorReporter(x, drc_check_id);
  }

  /// <summary>
  /// Folds an orient-sorted list into (orient, footprints) groups, one group per run of equal
  /// orients. Groups come out in reverse order, and footprints within a group are reversed too. A
  /// null option (None) as last_orient lets the next entry join the current group whatever its
  /// orient. Example: [(None,a),(Some 1,b),(Some 2,c)] gives [(Some 2,[c]),(Some 1,[b,a])].
  /// </summary>
  internal static FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>> GroupFootprintsByOrient<TOrient, TFootprint>(FSharpOption<TOrient> last_orient, FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>> result, FSharpList<TFootprint> footprints, FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>> footprint_orients)
  {
    while (true)
    {
      // The current group is staged before the checks, so both the final return and the
      // orient-change branch can reuse it.
      FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>> withGroup = FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>.Cons(new Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>(last_orient, footprints), result);
      if (footprint_orients.IsEmpty)
      {
        if (footprints.IsEmpty)
        {
          // This branch is reached only when the input was empty from the start. After an orient
          // change, the next pass always adds the pending entry before the list can run out.
          return FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>.Empty;
        }
        return withGroup;
      }

      Tuple<FSharpOption<TOrient>,TFootprint> head = footprint_orients.Head;
      FSharpOption<TOrient> orient = head.Item1;
      TFootprint footprint = head.Item2;
      if (LanguagePrimitives.GenericEquality<FSharpOption<TOrient>>(last_orient, orient) || last_orient == null)
      {
        footprints = FSharpList<TFootprint>.Cons(footprint, footprints);
        footprint_orients = ListModule.Tail<Tuple<FSharpOption<TOrient>,TFootprint>>(footprint_orients);
        last_orient = orient;
      }
      else
      {
        // On an orient change the head entry is not consumed. The next pass sees it again with
        // last_orient already equal to it, and it starts the new group.
        result = withGroup;
        footprints = FSharpList<TFootprint>.Empty;
        last_orient = orient;
      }
    }
  }

  /// <summary>
  /// Walks the groups as a loop instead of recursion. A group whose orient differs from last_orient
  /// has its footprints placed in front of the accumulated result. A matching group, or any group
  /// while last_orient is null, is stepped over, and only that branch updates last_orient.
  /// </summary>
  internal static FSharpList<TFootprint> ConcatenateByOrient<TOrient, TFootprint>(FSharpOption<TOrient> last_orient, FSharpList<TFootprint> result, FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>> footprint_orients)
  {
    while (true)
    {
      if (footprint_orients.IsEmpty)
      {
        return result;
      }

      Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>> head = footprint_orients.Head;
      FSharpOption<TOrient> orient = head.Item1;
      FSharpList<TFootprint> footprints = head.Item2;
      if (LanguagePrimitives.GenericEquality<FSharpOption<TOrient>>(last_orient, orient) || last_orient == null)
      {
        footprint_orients = ListModule.Tail<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>(footprint_orients);
        last_orient = orient;
      }
      else
      {
        result = Operators.op_Append<TFootprint>(footprints, result);
        footprint_orients = ListModule.Tail<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>(footprint_orients);
      }
    }
  }

  /// <summary>
  /// Sorts one footprint type's entries by orient with a stable sort, groups them, then orders the
  /// groups by the int key from FootprintCountComparer. The groups are then flattened and placed in
  /// front of result_all.
  /// </summary>
  internal static FSharpList<TFootprint> SortAndGroupByOrient<TFootprint, TOrient>(FSharpList<TFootprint> result_all, FSharpTypeFunc concatByOrient, FSharpTypeFunc groupByOrient, FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>> footprint_orients)
  {
    FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>> sorted = ListModule.SortBy<Tuple<FSharpOption<TOrient>,TFootprint>, FSharpOption<TOrient>>(new FirstOptionSelector<TFootprint, TOrient>(), footprint_orients);
    // The type functions are specialized to TOrient and then TFootprint, and cast to the curried
    // shapes used below. A function of another shape fails here with an InvalidCastException.
    FSharpFunc<FSharpOption<TOrient>, FSharpFunc<FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>, FSharpFunc<FSharpList<TFootprint>, FSharpFunc<FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>>, FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>>>>> groupFunc = (FSharpFunc<FSharpOption<TOrient>, FSharpFunc<FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>, FSharpFunc<FSharpList<TFootprint>, FSharpFunc<FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>>, FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>>>>>)((FSharpTypeFunc)groupByOrient.Specialize<TOrient>()).Specialize<TFootprint>();
    // Grouping starts with last_orient null (None), no finished groups and no pending footprints,
    // matching the start state GroupFootprintsByOrient expects.
    FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>> groups = ListModule.SortBy<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>, int>(new FootprintCountComparer<TFootprint, TOrient>(), FSharpFunc<FSharpOption<TOrient>, FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>>.InvokeFast<FSharpList<TFootprint>, FSharpFunc<FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>>, FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>>>(groupFunc, null, FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>.Empty, FSharpList<TFootprint>.Empty).Invoke(sorted));
    FSharpFunc<FSharpOption<TOrient>, FSharpFunc<FSharpList<TFootprint>, FSharpFunc<FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>, FSharpList<TFootprint>>>> concatFunc = (FSharpFunc<FSharpOption<TOrient>, FSharpFunc<FSharpList<TFootprint>, FSharpFunc<FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>, FSharpList<TFootprint>>>>)((FSharpTypeFunc)concatByOrient.Specialize<TOrient>()).Specialize<TFootprint>();
    return Operators.op_Append<TFootprint>(FSharpFunc<FSharpOption<TOrient>, FSharpList<TFootprint>>.InvokeFast<FSharpFunc<FSharpList<Tuple<FSharpOption<TOrient>,FSharpList<TFootprint>>>, FSharpList<TFootprint>>>(concatFunc, null, FSharpList<TFootprint>.Empty).Invoke(groups), result_all);
  }

  /// <summary>
  /// Gathers consecutive entries of one FootprintType into a bucket and flushes each bucket through
  /// SortAndGroupByOrient. Only adjacent entries merge, so a type that reappears later forms a
  /// second bucket. Each flush is placed in front of result_all, so later buckets come first in the
  /// result.
  /// </summary>
  internal static FSharpList<TFootprint> GroupByFootprintType<TFootprint, TOrient>(FSharpTypeFunc concatByOrient, FSharpTypeFunc groupByOrient, FootprintType last_typ, FSharpList<TFootprint> result_all, FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>> footprints_of_type, FSharpList<Tuple<FootprintType,FSharpOption<TOrient>,TFootprint>> orients)
  {
    while (true)
    {
      if (orients.IsEmpty)
      {
        if (footprints_of_type.IsEmpty)
        {
          // Like the orient grouping, this is reached only for an empty input list. Any earlier
          // flush is followed by at least one entry added to the new bucket.
          return FSharpList<TFootprint>.Empty;
        }
        return SortAndGroupByOrient<TFootprint, TOrient>(result_all, concatByOrient, groupByOrient, footprints_of_type);
      }

      Tuple<FootprintType,FSharpOption<TOrient>,TFootprint> head = orients.Head;
      FootprintType typ = head.Item1;
      FSharpOption<TOrient> orient = head.Item2;
      TFootprint footprint = head.Item3;
      // NONE works as the start sentinel. An entry whose own type is NONE also lets the following
      // entry join its bucket regardless of that entry's type.
      if (LanguagePrimitives.GenericEquality<FootprintType>(typ, last_typ) || LanguagePrimitives.GenericEquality<FootprintType>(last_typ, FootprintType.NONE))
      {
        footprints_of_type = FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>>.Cons(new Tuple<FSharpOption<TOrient>,TFootprint>(orient, footprint), footprints_of_type);
        orients = ListModule.Tail<Tuple<FootprintType,FSharpOption<TOrient>,TFootprint>>(orients);
        last_typ = typ;
      }
      else
      {
        // On a type change the head is not consumed. The next pass adds it to the now empty bucket
        // under the new last_typ.
        result_all = SortAndGroupByOrient<TFootprint, TOrient>(result_all, concatByOrient, groupByOrient, footprints_of_type);
        footprints_of_type = FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>>.Empty;
        last_typ = typ;
      }
    }
  }

  /// <summary>
  /// Entry point of the ordering chain: it starts with the NONE sentinel, an empty result and an
  /// empty bucket.
  /// </summary>
  internal static FSharpList<TFootprint> GroupFootprintOrients<TOrient, TFootprint>(FSharpList<Tuple<FootprintType,FSharpOption<TOrient>,TFootprint>> orients)
  {
    FSharpTypeFunc groupByOrient = new OrientTypeFunc();
    FSharpTypeFunc concatByOrient = new FootprintTypeFunc();
    return GroupByFootprintType<TFootprint, TOrient>(concatByOrient, groupByOrient, FootprintType.NONE, FSharpList<TFootprint>.Empty, FSharpList<Tuple<FSharpOption<TOrient>,TFootprint>>.Empty, orients);
  }

  internal static void ReportFarOutOfBounds(CFDesignRuleCheck x, int nDRCCheckID, CFEngineObject a, CFEngineObject b)
  {
    // Both objects go to AddError under the caller's check id, so one message can point at a pair.
    x.AddError(nDRCCheckID, "It seems the object is far far out of the board outline. This may result in viewing problems like empty workspace, the zoom commands working incorrectly, etc. It\'s recommended to delete the object or change the coordinates.", a, b);
  }

  internal static FSharpFunc<FSharpList<Tuple<T,T>>,FSharpFunc<Tuple<T,T>,FSharpList<Tuple<T,T>>>> CreatePairAccumulator<T>()
  {
    return new PairAccumulator<T>();
  }

  internal static FSharpList<Tuple<CFEngineObject,CFEngineObject>> FindSilkPairs(CFDesignRuleCheck x, CFEngineObject silk_obj)
  {
    CFEngineObject master = silk_obj.master;
    // Materializes the overlap pairs for the silk object and its master, then folds them with
    // PairAccumulator from an empty list. Any filtering or deduplication the accumulator does
    // happens in this single fold.
    return ListModule.Fold<Tuple<CFEngineObject,CFEngineObject>, FSharpList<Tuple<CFEngineObject,CFEngineObject>>>(CreatePairAccumulator<CFEngineObject>(), FSharpList<Tuple<CFEngineObject,CFEngineObject>>.Empty, SeqModule.ToList<Tuple<CFEngineObject,CFEngineObject>>(new OverlapPairEnumerator(x, silk_obj, master, 0, null, null, null, null, 0, null)));
  }

  internal static FSharpList<Tuple<CFEngineObject,CFEngineObject>> FindTextOverlaps(CFDesignRuleCheck x, CFEngineObject text_obj)
  {
    // Distinct uses default equality on the engine objects. An object found in several cells is
    // therefore passed on only once, before neighbors are built.
    IEnumerable<CFEngineObject> cellObjects = SeqModule.Distinct<CFEngineObject>(new CopperTextCellObjectSequence(x, text_obj, 0, null, null, null, 0, null));
    // The neighbor list is built eagerly, so the pair sequence below reuses it instead of
    // re-scanning cells for each pair.
    FSharpList<CFEngineObject> neighbors = SeqModule.ToList<CFEngineObject>(new TextNeighborList(cellObjects, null, null, 0, null));
    return SeqModule.ToList<Tuple<CFEngineObject,CFEngineObject>>(new OverlappingTracePairSequence(x, text_obj, neighbors, null, null, 0, null));
  }

  internal static FSharpFunc<string,FSharpFunc<Tuple<CFEngineObject,CFEngineObject>,Unit>> CreateTextErrorReporter(CFDesignRuleCheck x, int drc_check_id)
  {
    return new DrcErrorReporter(x, drc_check_id);
  }

  /// <summary>
  /// Circles and arcs always count. A trace counts only when it is strictly longer than 0.01 inch
  /// (25.4 units); any other kind of object never counts.
  /// </summary>
  internal static bool IsSignificantGraphic(CFEngineObject obj)
  {
    double minLength = inch.to_native(0.01);
    if (obj.IsTrace)
    {
      // Unboxing is safe here only because IsTrace was checked first. A circle or arc never
      // reaches a length test.
      CFEngineTrace trace = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<CFEngineTrace>(obj);
      return trace.line.length > minLength;
    }

    if (obj.IsCircle)
    {
      return true;
    }

    if (obj.IsArc)
    {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Adds one to the silk or the attribute count depending on the layer. Silk is tested first, so a
  /// layer flagged as both counts only as silk. A layer that is neither returns `skip` as given,
  /// not the current counts. Example: counts (2,3) on a silk layer give (3,3).
  /// </summary>
  internal static Tuple<int,int> CountSilkAndAttributes(int silk_count, int attr_count, Tuple<int,int> skip, CFEngineLayer layer)
  {
    if (layer.IsSilk)
    {
      return new Tuple<int,int>(silk_count + 1, attr_count);
    }
    else if (layer.IsAttribute)
    {
      return new Tuple<int,int>(silk_count, attr_count + 1);
    }

    return skip;
  }

  internal static bool IsTraceWideEnough(double MIN_LINE_WIDTH, CFEngineObject obj)
  {
    if (obj.IsTrace)
    {
      CFEngineTrace trace = LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<CFEngineTrace>(obj);
      // The test is inclusive: a width exactly equal to MIN_LINE_WIDTH passes. Any object that is
      // not a trace returns false.
      return trace.line.width >= MIN_LINE_WIDTH;
    }

    return false;
  }

  internal static FSharpList<Tuple<CFEngineObject,CFEngineObject>> FindSilkOverlaps(CFDesignRuleCheck x, CFEngineObject silk_obj)
  {
    // Neighbors are deduplicated before pairing, so one object seen more than once near the silk
    // object does not yield repeated pad overlap pairs.
    IEnumerable<CFEngineObject> neighbors = SeqModule.Distinct<CFEngineObject>(new SilkNeighborEnumerable(x, silk_obj, 0, null, null, null, 0, null));
    return SeqModule.ToList<Tuple<CFEngineObject,CFEngineObject>>(new SilkPadOverlapSequence(x, silk_obj, neighbors, null, null, 0, null));
  }
}
}
