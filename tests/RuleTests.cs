/*
 * Tests the rules the engine jobs rest on, one at a time. They cover how FootprintType values
 * order and compare, how pads group into rows and columns, which net a via takes, and how objects
 * split into grid cells. They also cover hidden-line geometry, pair de-duplication, flag combining
 * and a pointer fold. The F# list and comparison helpers are called directly from C#.
 */
using System;
using System.Linq;
using FENGINE;
using FGLOBAL;
using Footprints;
using Host;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;

// The rules that the jobs rest on.
public class RuleTests
{
    [Fact]
    public void FootprintTypesOrderByTagThenFieldsAndCompareByValue()
    {
        // F# structural comparison orders by union case first, here DIODE, then DIP, then NONE,
        // then by fields in turn, false before true.
        FootprintType[] sorted = ListModule.Sort(ListModule.OfArray(new[] { FootprintType.NONE, FootprintType.NewDIP(8, true, true), FootprintType.NewDIODE(2, true, false),
            FootprintType.NewDIP(6, true, true), FootprintType.NewDIODE(2, false, false) })).ToArray();
        Assert.Equal(new[] { FootprintType.NewDIODE(2, false, false), FootprintType.NewDIODE(2, true, false), FootprintType.NewDIP(6, true, true), FootprintType.NewDIP(8, true, true), FootprintType.NONE }, sorted);
        // Equality is by value: two separately built values with the same case and fields are
        // equal, and the same fields under another case are not.
        Assert.True(LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(FootprintType.NewIC(1, true, true), FootprintType.NewIC(1, true, true)));
        Assert.False(LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(FootprintType.NewIC(1, true, true), FootprintType.NewDIP(1, true, true)));
        Assert.NotEqual(FootprintType.NewECAP(3, false, true), FootprintType.NewTRANSISTOR(3, false, true));
    }

    static Tuple<string, double, double> P(string name, double dx, double dy) => Tuple.Create(name, dx, dy);

    [Fact]
    public void PadsGroupIntoRowsAndColumnsWithinTheCoordinateTolerance()
    {
        Board board = new Board();
        // Pad 2 sits 0.1 off the row at y 0 and must still join that row.
        CFEngineFootprintPCB fp = board.AddFootprint("U1", 0, 0, P("1", 0, 0), P("2", 254, 0.1), P("3", 508, 0), P("4", 0, 762), P("5", 508, 762));
        var rowsAndCols = fp.BuildPadRowsAndCols(fp.GetPads);
        // Rows come highest y first, each listing pads by falling x; columns come highest x first,
        // with pads by falling y.
        Assert.Equal(new[] { "5 4", "3 2 1" }, rowsAndCols.Item1.Select(r => string.Join(" ", r.Select(p => p.GetName))));
        Assert.Equal(new[] { "5 3", "2", "4 1" }, rowsAndCols.Item2.Select(r => string.Join(" ", r.Select(p => p.GetName))));
        Assert.True(fp.IsSimmetric(false, rowsAndCols.Item1));
        Assert.False(fp.IsSimmetric(true, rowsAndCols.Item2));
    }

    [Fact]
    public void MostUsedNetWinsAndATieKeepsTheLaterFirstPad()
    {
        Board board = new Board();
        CFEngineNet a = board.AddNet("A"), b = board.AddNet("B");
        CFEngineFootprintPCB j = board.AddFootprint("J", 0, 0);
        board.AddPad("1", 40, 0, 60, j, a);
        board.AddPad("2", -40, 0, 60, j, b);
        CFEngineVia via = board.AddVia("V", 0, 0, 60);
        NetUsageHelper.AssignMostUsedNet(new[] { a, b }, new NetUsageHelper.PadNetCollector(), via);
        // One pad each on A and B ties, and the tie goes to B, whose pad was added later.
        Assert.Same(b, via.GetNet.Value);
        board.AddPad("3", 0, 40, 60, j, a);
        NetUsageHelper.AssignMostUsedNet(new[] { a, b }, new NetUsageHelper.PadNetCollector(), via);
        Assert.Same(a, via.GetNet.Value);
        // The counter holds the two A pads of the last run, not a total over both runs.
        Assert.Equal(2, a.Get_usage_counter);
    }

    [Fact]
    public void ObjectsJoinEveryCellTheirBoundsOverlap()
    {
        Board board = new Board();
        CFEngineObject[] objects = { board.AddPad("A", 100, 100, 20, null), board.AddTrace("T", board.Silk, 100, 900, 900, 900, 20), board.AddPad("B", 900, 100, 20, null) };
        // Bounds must be computed first, since objects are placed into cells by their bound
        // rectangles.
        foreach (CFEngineObject o in objects)
            o.CalcBoundRect();
        // On this 2 by 2 grid, A goes in cell 0 and B in cell 1, and T at y 900 spans cells 2 and
        // 3.
        FSharpList<CFEngineObject>[] cells = DrcChecks.SplitIntoCells(objects, 2, 2, Board.Rect(0, 1000, 0, 1000), null);
        Assert.Equal(new[] { "A", "B", "T", "T" }, cells.Select(c => string.Join(" ", c.Select(o => o.GetName))));
        // Each object also records the indexes of the cells it joined.
        Assert.Equal(new[] { 2, 3 }, objects[1].Cells);
        Assert.Equal(new[] { 0 }, objects[0].Cells);
    }

    [Fact]
    public void LineIsHiddenOnlyWhenBothEndsLieWithinTheToleranceOfTheOther()
    {
        Func<double, double, Tuple<double, double>> p = Tuple.Create;
        Assert.True(GEOMCALC.IsLineBHiddenUnderLineA(p(0, 0), p(100, 0), p(10, 5), p(100, 5), 5));
        // (106,0) lies on A's line but 6 past its end at 100, beyond the tolerance of 5.
        Assert.False(GEOMCALC.IsLineBHiddenUnderLineA(p(0, 0), p(100, 0), p(10, 5), p(106, 0), 5));
        // (10,6) is 6 off the line, over the tolerance.
        Assert.False(GEOMCALC.IsLineBHiddenUnderLineA(p(0, 0), p(100, 0), p(10, 6), p(90, 0), 5));
        // In the triangle (10,10), (0,0), (10,0), the angle at (0,0) is 45 degrees.
        Assert.Equal(45, GEOMCALC.GetTriangleAngleAtPoint2(p(10, 10), p(0, 0), p(10, 0)), 9);
        // The foot of the perpendicular from (5,7) onto the line through (0,0) and (1,0) is (5,0).
        Assert.Equal(p(5, 0), GEOMCALC.GetPointOnStraightNearestToPoint(p(0, 0), p(1, 0), p(5, 7)));
    }

    [Fact]
    public void PairsAreKeptOnceWhicheverWayRound()
    {
        // The accumulator drops (b,a) as the reverse of (a,b) and the later repeat, and it
        // prepends, so the newest kept pair comes first.
        var pairs = ListModule.Fold(DrcChecks.CreatePairAccumulator<string>(), FSharpList<Tuple<string, string>>.Empty,
            ListModule.OfArray(new[] { Tuple.Create("a", "b"), Tuple.Create("b", "a"), Tuple.Create("a", "c"), Tuple.Create("a", "b") }));
        Assert.Equal(new[] { Tuple.Create("a", "c"), Tuple.Create("a", "b") }, pairs);
    }

    [Fact]
    public void SetParamFlagsCombineByOr()
    {
        SetParamFlagEnumB[] flags = Enum.GetValues(typeof(SetParamFlagEnumB)).Cast<SetParamFlagEnumB>().ToArray();
        // Each flag is passed twice; OR makes repeats harmless, so the result equals the OR of
        // every distinct value.
        Assert.Equal(flags.Aggregate(0, (x, y) => x | (int)y), new Board().AddVia("V", 0, 0, 1).CombineSetParamFlags(ListModule.OfArray(flags.Concat(flags).ToArray())));
    }

    [Fact]
    public void IntersectionGroupFoldKeepsTheLastNonNullGroup()
    {
        var selector = new LineSimplifier.NullPointerSelector(new Board().NewLayoutImprover(100));
        // A non-zero pointer replaces the state and zero leaves it, so folding 5, 7 and zero ends
        // on 7.
        Assert.Equal((IntPtr)7, ListModule.Fold(selector, IntPtr.Zero, ListModule.OfArray(new[] { (IntPtr)5, (IntPtr)7, IntPtr.Zero })));
    }
}
