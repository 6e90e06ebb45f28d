/*
 * Runs one engine job per test against the Board from Host. Board builds objects by name in native
 * units, and it records the errors, deletions, involved objects and EndOps calls that the jobs
 * make. It also answers distance queries through its DistanceMeasurer. Each test builds a small
 * board, runs one job, then compares object names, error pairs or positions with what that job
 * should produce.
 */
using System;
using System.Linq;
using FENGINE;
using FGLOBAL;
using Host;
using Xunit;

// One test a job of the engine parts, run through the host stand-in as the CAD program runs them.
public class EngineJobTests
{
    /// <summary>
    /// A pad for AddFootprint: its name and offset from the footprint's position, so J2's pad 1 at
    /// (0,-500) lands at (5000,1000).
    /// </summary>
    static Tuple<string, double, double> P(string name, double dx, double dy) => Tuple.Create(name, dx, dy);

    /// <summary>
    /// Sorting makes the comparisons independent of the order a job returns objects in.
    /// </summary>
    static string[] Names(Board board, System.Collections.Generic.IEnumerable<CFEngineObjectBase> objects)
        => objects.Select(board.NameOf).OrderBy(n => n).ToArray();

    /// <summary>
    /// Errors keep the order recorded, so these comparisons also fix which object is reported
    /// first.
    /// </summary>
    static string[] Errors(Board board) => board.Errors.Select(e => board.NameOf(e.First) + "/" + board.NameOf(e.Second)).ToArray();

    static Board Outlined()
    {
        Board board = new Board();
        // The outline box spans 0 to 20000 by 0 to 15000 with width 10.
        board.AddBox("EDGE", board.Outline, 0, 0, 20000, 15000, 10);
        return board;
    }

    [Fact]
    public void HiddenLinesAreTheOutlineTracesUnderAnother()
    {
        Board board = Outlined();
        // SHORT runs along the box's bottom edge at y 0 and must count as hidden under it.
        board.AddTrace("SHORT", board.Outline, 5000, 0, 9000, 0, 10);
        board.AddTrace("S", board.Outline, 100, 3000, 110, 3000, 30);
        // S and B share the same line and overlap, with each end a few units past the other's end,
        // and both are expected to count as hidden.
        board.AddTrace("B", board.Outline, 75, 3000, 105, 3000, 30);
        CFDesignRuleCheck drc = board.NewDesignRuleCheck(50, 4, 4);
        Assert.Equal(new[] { "B", "S", "SHORT" }, Names(board, drc.GetHiddenLinesOnBoardLayer(board.On(board.Outline))));
    }

    [Fact]
    public void FarOutObjectsAreListedAndDeleted()
    {
        Board board = Outlined();
        board.AddVia("NEAR", 1000, 1000, 50);
        // FAR at (90000,90000) lies far beyond the 20000 by 15000 outline; NEAR is inside it.
        board.AddVia("FAR", 90000, 90000, 50);
        CFDesignRuleCheck drc = board.NewDesignRuleCheck(50, 4, 4);
        Assert.Equal(new[] { "FAR" }, Names(board, drc.GetBoardLayerObjectFarOutOfOutline()));
        Assert.True(drc.AreThereBoardLayerObjectsFarOutOfOutline());
        // Deleting must remove FAR from the items and record it once, closing the edit with a
        // single EndOps call, after which the check finds nothing.
        drc.DeleteBoardLayerObjectsFarOutOfOutline();
        Assert.Equal(new[] { "FAR" }, board.Deleted);
        Assert.DoesNotContain(board.Items, i => i.Name == "FAR");
        Assert.Equal(1, board.EndOps);
        Assert.False(drc.AreThereBoardLayerObjectsFarOutOfOutline());
    }

    /// <summary>
    /// Six pins in two rows 762 apart at 254 pitch; turned is the same layout rotated 180 degrees,
    /// moving pin 1 from (0,0) to (508,762).
    /// </summary>
    static CFEngineFootprintPCB Dip6(Board board, string name, double x, bool turned)
        => turned ? board.AddFootprint(name, x, 0, P("4", 0, 0), P("5", 254, 0), P("6", 508, 0), P("3", 0, 762), P("2", 254, 762), P("1", 508, 762))
                  : board.AddFootprint(name, x, 0, P("1", 0, 0), P("2", 254, 0), P("3", 508, 0), P("6", 0, 762), P("5", 254, 762), P("4", 508, 762));

    [Fact]
    public void OrientationCheckReportsTheTurnedFootprintOnly()
    {
        Board board = new Board();
        Dip6(board, "U1", 0, false);
        Dip6(board, "U2", 2000, true);
        Dip6(board, "U3", 4000, false);
        // U2 is the only footprint turned against the other two, so it alone is reported, paired
        // with itself, under check id 3.
        board.NewDesignRuleCheck(50, 4, 4).CheckFootprintsOrientation_DRC(3);
        Assert.Equal(new[] { "U2/U2" }, Errors(board));
        Assert.Equal(3, board.Errors[0].CheckId);
    }

    [Fact]
    public void SmallHolesComeBack()
    {
        Board board = new Board();
        // The radii make diameters 40, 80, 30 and 50; only the two below 50 are expected back.
        CFEngineCircle[] holes = { board.AddCircle("H40", board.Copper, 0, 0, 20), board.AddCircle("H80", board.Copper, 500, 0, 40), board.AddCircle("H30", board.Copper, 900, 0, 15), board.AddCircle("H50", board.Copper, 1300, 0, 25) };
        Assert.Equal(new[] { "H30", "H40" }, Names(board, board.NewDesignRuleCheck(50, 4, 4).CheckNPTHHoleDiameters_DRC(holes)));
    }

    static CFDesignRuleCheck Prepared(Board board)
    {
        CFDesignRuleCheck drc = board.NewDesignRuleCheck(50, 4, 4);
        // The overlap checks need this preparation on the silk and copper layers first; one
        // prepared check serves all three below.
        drc.PrepareForOverlapChecks(board.On(board.Silk), board.On(board.Copper));
        return drc;
    }

    [Fact]
    public void OverlapChecksReportEachOverlapOnce()
    {
        Board board = new Board();
        // R1 and R2 silk boxes overlap between x 3300 and 3500, giving one error for the pair.
        board.AddBox("R1.SILK", board.Silk, 2500, 7700, 3500, 8300, 15, board.AddFootprint("R1", 3000, 8000, P("1", -200, 0), P("2", 200, 0)));
        board.AddBox("R2.SILK", board.Silk, 3300, 7700, 4300, 8300, 15, board.AddFootprint("R2", 3800, 8000, P("1", -200, 0), P("2", 200, 0)));
        // R3's silk line at x 12200 crosses its own pad 2, which lies at 12000 plus 200.
        board.AddTrace("R3.SILK", board.Silk, 12200, 7800, 12200, 8200, 30, board.AddFootprint("R3", 12000, 8000, P("1", -200, 0), P("2", 200, 0)));
        board.AddText("T1", board.Copper, 15000, 3000, 15600, 3000, 100);
        // GND crosses the copper text at x 15300, midway along T1 from 15000 to 15600.
        board.AddTrace("GND", board.Copper, 15300, 2500, 15300, 3500, 20);
        CFDesignRuleCheck drc = Prepared(board);
        drc.CheckFootprintsOutlinesOverlap_DRC(51);
        Assert.Single(board.Errors);
        // Both footprints see the same overlap, but it must be reported once; the names are sorted
        // because the pair's order is not fixed.
        Assert.Equal(new[] { "R1", "R2" }, new[] { board.NameOf(board.Errors[0].First), board.NameOf(board.Errors[0].Second) }.OrderBy(n => n));
        board.Errors.Clear();
        drc.CheckCopperTextOveralp(52);
        Assert.Equal(new[] { "T1/GND" }, Errors(board));
        // Text processing is expected to be off once the text check returns.
        Assert.False(board.ProcessTexts);
        board.Errors.Clear();
        drc.CheckSilkOverlapPads_DRC(53);
        Assert.Equal(new[] { "R3.SILK/2" }, Errors(board));
    }

    [Fact]
    public void OutlineOnTheAttributeLayerOnlyIsReported()
    {
        Board board = new Board();
        // C1's body outline is only on the attribute layer and is reported.
        board.AddBox("C1.ATTR", board.Attribute, 14700, 11800, 15300, 12200, 15, board.AddFootprint("C1", 15000, 12000, P("1", -100, 0), P("2", 100, 0)));
        CFEngineFootprintPCB c2 = board.AddFootprint("C2", 17000, 12000, P("1", -100, 0), P("2", 100, 0));
        // C2 has the same outline on silk too, so it is not reported.
        board.AddBox("C2.SILK", board.Silk, 16700, 11800, 17300, 12200, 15, c2);
        board.AddBox("C2.ATTR", board.Attribute, 16700, 11800, 17300, 12200, 15, c2);
        // J1 is attribute-only as well, but with its single pad it is expected not to be reported.
        board.AddBox("J1.ATTR", board.Attribute, 18800, 11800, 19200, 12200, 15, board.AddFootprint("J1", 19000, 12000, P("1", 0, 0)));
        board.NewDesignRuleCheck(50, 4, 4).CheckSilkBoxOnAttrLayer(6);
        Assert.Equal(new[] { "C1/C1" }, Errors(board));
    }

    [Fact]
    public void FootprintTypeAndPinOneRotationAreGuessedFromThePads()
    {
        Board board = new Board();
        CFEngineFootprintPCB u1 = Dip6(board, "U1", 0, false), u2 = Dip6(board, "U2", 2000, true);
        CFEngineFootprintPCB d1 = board.AddFootprint("D1", 5000, 0, P("A", 0, 0), P("K", 200, 0));
        // Built with the flag false and no pads; the test expects it off the top side, not
        // exported and of type NONE.
        CFEngineFootprintPCB empty = board.AddFootprint("X1", 9000, 0, false);
        // Four pads on the corners of a 500 square are expected to read as an IC, not a DIP.
        CFEngineFootprintPCB u3 = board.AddFootprint("U3", 7000, 0, P("1", 0, 0), P("2", 0, 500), P("3", 500, 500), P("4", 500, 0));
        Assert.Equal(FootprintType.NewIC(2, true, true), u3.GuessPolarFootprintTypeAndOrientation.Item1);
        Assert.Equal(Tuple.Create(FootprintType.NewDIP(2, true, true), 90.0), Tuple.Create(u1.GuessPolarFootprintTypeAndOrientation.Item1, u1.GuessPolarFootprintTypeAndOrientation.Item2.Value));
        // The turned DIP gives 270 against 90 for the plain one, the same 180 degrees apart as
        // their layouts.
        Assert.Equal(270.0, u2.GuessPolarFootprintTypeAndOrientation.Item2.Value);
        // The diode, anode at the origin and cathode 200 to the right, is expected at 180 degrees.
        Assert.Equal(Tuple.Create(FootprintType.NewDIODE(200, true, true), 180.0), Tuple.Create(d1.GuessPolarFootprintTypeAndOrientation.Item1, d1.GuessPolarFootprintTypeAndOrientation.Item2.Value));
        Assert.Equal(FootprintType.NONE, empty.GuessPolarFootprintTypeAndOrientation.Item1);
        // The reference point is the footprint's position, not the pads' centre, which would be
        // (5100,0).
        Assert.Equal(Tuple.Create(5000.0, 0.0), d1.GetRefPoint);
        Assert.True(d1.IsOnTop);
        Assert.False(empty.IsOnTop);
        Assert.True(d1.IsFootprintExport);
        Assert.False(empty.IsFootprintExport);
        Assert.Equal(new[] { "A", "K" }, Names(board, d1.GetPads));
    }

    [Fact]
    public void EngineObjectsAnswerThroughTheHost()
    {
        Board board = new Board();
        // The pad is 60 across at (1000,1000), so its bounds run 970 to 1030 on both axes, and T,
        // starting at its centre, is the only object it meets.
        CFEngineObject pad = board.AddPad("1", 1000, 1000, 60, board.AddFootprint("J1", 1000, 1000));
        CFEngineObject far = board.AddVia("FAR", 90000, 90000, 50);
        board.AddTrace("T", board.Copper, 1000, 1000, 2000, 1000, 20);
        // Rect takes left, right, top, bottom, so this outline is 0 to 20000 by 0 to 15000.
        IntPtr outline = board.NativeRect(Board.Rect(0, 20000, 0, 15000));
        Assert.True(far.IsSmallObjectFarOutOfBoard(outline));
        Assert.False(pad.IsSmallObjectFarOutOfBoard(outline));
        Assert.Equal(Board.PAD, pad.obj_type);
        Assert.Equal("1", pad.GetName);
        Assert.Same(board.Copper, pad.GetLayer.Value);
        Assert.Equal(Tuple.Create(970.0, 1030.0, 970.0, 1030.0), pad.GetBoundRect.value);
        Assert.Equal(new[] { "T" }, Names(board, pad.GetIntersectingObjects));
        // No net was given, so the option is null until SetNet assigns one.
        Assert.Null(pad.GetNet);
        CFEngineNet gnd = board.AddNet("GND");
        pad.SetNet(gnd);
        Assert.Same(gnd, pad.GetNet.Value);
    }

    [Fact]
    public void DistanceComesFromTheHostKernelAndTextsCountOnlyWhenSwitchedOn()
    {
        Board board = new Board();
        CFEngineObject text = board.AddText("T1", board.Copper, 0, 0, 600, 0, 100);
        CFEngineObject a = board.AddTrace("A", board.Copper, 300, -500, 300, 500, 20), b = board.AddTrace("B", board.Copper, 1000, 0, 1000, 500, 20);
        // A is vertical at x 300 and B at x 1000; the 700 between centres minus half of each 20
        // width gives 680.
        Assert.Equal(680, board.DistanceMeasurer.GetDistance(a.GetKernelObject, b.GetKernelObject), 6);
        // While texts are off, any distance involving a text is double.MaxValue; once switched on,
        // the text crossing A gives zero or less.
        Assert.Equal(double.MaxValue, board.DistanceMeasurer.GetDistance(text.GetKernelObject, a.GetKernelObject));
        board.DistanceMeasurer.SetProcessTexts(1);
        Assert.True(board.DistanceMeasurer.GetDistance(text.GetKernelObject, a.GetKernelObject) <= 0);
    }

    [Fact]
    public void UnitsConvertThroughNativeUnits()
    {
        // One inch and 25.4 mm must map to the same native value.
        Assert.Equal(inch.to_native(1), mm.to_native(25.4), 9);
        // 100 native units per millimetre, so 2540 is 25.4 mm, which is 1000 mil.
        Assert.Equal(1, native.to_mm(100), 9);
        Assert.Equal(1000, native.to_mil(2540), 9);
        // Union with an undefined rectangle yields 0..10 by 0..4; (13,8) lies 3 right and 4 below
        // it, a distance of 5.
        Assert.Equal(5, new FRECTD(NumUtils.UndefValue).UnionWith(Board.Rect(0, 10, 0, 4)).GetDistanceToPoint(Tuple.Create(13.0, 8.0)), 9);
        Assert.Equal(Tuple.Create(5.0, 2.0), Board.Rect(0, 10, 0, 4).center);
    }

    [Fact]
    public void ViasTakeTheNetOfMostOfTheirPads()
    {
        Board board = new Board();
        CFEngineNet a = board.AddNet("A"), b = board.AddNet("B"), c = board.AddNet("C");
        CFEngineFootprintPCB j1 = board.AddFootprint("J1", 1000, 1000);
        // Of V1's four surrounding pads, three are on A and one on B, so V1 should take A.
        board.AddPad("1", 1050, 1000, 60, j1, b);
        board.AddPad("2", 950, 1000, 60, j1, a);
        board.AddPad("3", 1000, 1050, 60, j1, a);
        board.AddPad("4", 1000, 950, 60, j1, a);
        // V2 already has net C and no pads near it, and it must keep C.
        CFEngineVia v1 = board.AddVia("V1", 1000, 1000, 60), v2 = board.AddVia("V2", 3000, 1000, 60, c);
        board.NewImportNetlistManager().SetNetForVias();
        Assert.Same(a, v1.GetNet.Value);
        Assert.Same(c, v2.GetNet.Value);
    }

    [Fact]
    public void HangingChainIsDeletedWholeAndAChainBetweenPadsStays()
    {
        Board board = new Board();
        // J2's pads land at (5000,1000), (5000,2000) and (6000,2000).
        CFEngineFootprintPCB j2 = board.AddFootprint("J2", 5000, 1500, P("1", 0, -500), P("2", 0, 500), P("3", 1000, 500));
        Pt p1 = board.Point(5000, 1000), p2 = board.Point(5000, 2000), q1 = board.Point(5500, 1000), q2 = board.Point(5500, 2000), key = board.Point(6000, 3000);
        key.IsKeyPoint = true;
        // HT1 and HT2 run from pad 1 to a free end at (6000,1500), so the whole chain hangs.
        CFEngineTrace ht1 = board.AddTrace("HT1", board.Copper, p1, q1, 20);
        board.AddTrace("HT2", board.Copper, q1, board.Point(6000, 1500), 20);
        // ST1 and ST2 join pad 2 to pad 3, so this chain must stay.
        CFEngineTrace st1 = board.AddTrace("ST1", board.Copper, p2, q2, 20);
        board.AddTrace("ST2", board.Copper, q2, board.Point(6000, 2000), 20);
        // KT ends at a point flagged as a key point, which must also keep it.
        CFEngineTrace kt = board.AddTrace("KT", board.Copper, board.Point(5000, 3000), key, 20);
        CFLayoutImprover improver = board.NewLayoutImprover(100);
        // The call starts at the pad end; the chain is deleted and listed from its free end back,
        // so HT2 comes first.
        Assert.True(improver.TryToRemoveHangingTraces(p1.ConnectPoint, ht1.line));
        Assert.Equal(new[] { "HT2", "HT1" }, board.Deleted);
        Assert.Equal(new[] { "HT2", "HT1" }, board.Involved);
        Assert.False(improver.TryToRemoveHangingTraces(p2.ConnectPoint, st1.line));
        Assert.False(improver.TryToRemoveHangingTraces(kt.line.GetConnectedPoint(), kt.line));
        Assert.Equal(2, board.Deleted.Count);
    }

    /// <summary>
    /// Three traces meet at (1000,y): a runs left, b comes in from (2000,y), and c leaves to
    /// (1500,y+500), 45 degrees from b.
    /// </summary>
    static Pt Junction(Board board, string name, double y, CFEngineNet net)
    {
        Pt j = board.Point(1000, y);
        board.AddTrace(name + ".a", board.Copper, j, board.Point(0, y), 20, null, net);
        board.AddTrace(name + ".b", board.Copper, board.Point(2000, y), j, 20, null, net);
        board.AddTrace(name + ".c", board.Copper, j, board.Point(1500, y + 500), 20, null, net);
        return j;
    }

    [Fact]
    public void AcuteJunctionMovesSquareUnlessTheHostReportsAViolation()
    {
        Board board = new Board();
        CFEngineNet n = board.AddNet("N");
        Pt j = Junction(board, "FA", 5000, n);
        CFLayoutImprover improver = board.NewLayoutImprover(100);
        // The junction moves to (1500,5000), below c's far end, so c turns vertical and the angle
        // becomes square; b's end moves with it.
        improver.FixAcuteAngle(j.ConnectPoint);
        Assert.Equal(Tuple.Create(1500.0, 5000.0), j.ConnectPoint.position);
        Assert.Equal(Tuple.Create(1500.0, 5000.0), ((CFEngineTrace)board.Get("FA.b")).line.endd);
        Assert.Equal(Tuple.Create(1500.0, 5500.0), ((CFEngineTrace)board.Get("FA.c")).line.endd);

        Pt blocked = Junction(board, "FB", 8000, n);
        // A pad on another net at (1500,8250) would sit on the moved c, which would run from
        // (1500,8000) to (1500,8500), so the junction must stay.
        board.AddPad("X", 1500, 8250, 40, board.AddFootprint("JX", 1500, 8250), board.AddNet("M"));
        improver.FixAcuteAngle(blocked.ConnectPoint);
        Assert.Equal(Tuple.Create(1000.0, 8000.0), blocked.ConnectPoint.position);

        // Only two traces meet at k, 45 degrees apart, and the point is expected not to move.
        Pt k = board.Point(3000, 5000);
        board.AddTrace("FC.a", board.Copper, k, board.Point(3000, 6000), 20, null, n);
        board.AddTrace("FC.b", board.Copper, k, board.Point(3500, 5500), 20, null, n);
        improver.FixAcuteAngle(k.ConnectPoint);
        Assert.Equal(Tuple.Create(3000.0, 5000.0), k.ConnectPoint.position);
    }
}
