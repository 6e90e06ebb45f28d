// The example start: it does the CAD program's part and no more. It builds small demo boards on
// the host stand-in of stubs/Host, constructs the plug-in's classes through the host, calls each
// job and prints what comes back.
//   Example.exe                   the engine jobs (design rule checks, netlist, layout improver, units)
//   Example.exe eagle IN OUT      the Eagle library import of IN's *.lbr into OUT/out.plb
//   Example.exe crm-server PORT   the CRM stand-in on 127.0.0.1:PORT, printing each post
//   Example.exe crm               the contact posts, to the CRM that CRM_URL names
using System;
using System.Linq;
using FENGINE;
using FGLOBAL;
using Host;
using Microsoft.FSharp.Collections;

static class Program
{
    static Board board;

    static string Names(System.Collections.Generic.IEnumerable<CFEngineObjectBase> objects)
        => "[" + string.Join(", ", objects.Select(o => board.NameOf(o))) + "]";

    static void PrintErrors(string check)
    {
        Console.WriteLine(check + ": " + board.Errors.Count + " error(s)");
        foreach (Error e in board.Errors)
            Console.WriteLine("  " + board.NameOf(e.First) + " / " + board.NameOf(e.Second) + ": " + e.Message);
        board.Errors.Clear();
    }

    static Tuple<string, double, double> P(string name, double dx, double dy) => Tuple.Create(name, dx, dy);

    static string Describe(FootprintType t)
        => t is FootprintType.Case c ? c.GetType().Name + "(" + c.Item1 + ", " + c.Item2 + ", " + c.Item3 + ")" : "NONE";

    static int Main(string[] args)
    {
        if (args.Length == 3 && args[0] == "eagle")
        {
            var status = new NativeBridge.CMWnd();
            var importer = new FSHARP.CEagleImporter(args[1], args[2], "%DEVSET_NAME% %DEVICE_NAME%: %DEVSET_DESCR% (%PACKAGE_NAME%: %PACKAGE_DESCR%)", status);
            Console.WriteLine("14. Go() shows: " + Desk.ReadMessageBox(() => importer.Go()));
            Console.WriteLine("    status window: " + status.Text);
            return 0;
        }
        if (args.Length == 2 && args[0] == "crm-server")
        {
            CrmServer server = new CrmServer(int.Parse(args[1]));
            server.Posted += (form, answer) => Console.WriteLine("CRM stand-in: " + form["action"] + " " + form["email"] + " -> " + answer);
            Console.WriteLine("CRM stand-in listening on " + server.Url);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
        if (args.Length == 1 && args[0] == "crm")
        {
            Console.WriteLine("15. AddContactToCRM(ann@example.com): " + WebUtils.AddContactToCRM("ann@example.com", "Ann", "Lee"));
            Console.WriteLine("    AddContactToCRM(empty email): " + WebUtils.AddContactToCRM("", "Ann", "Lee"));
            Console.WriteLine("16. OntraportCRM.Go, reason 1 (order) and 2 (registration), posted in the background");
            new WebUtils.OntraportCRM(1, "bob@example.com", "Bob", "Ray", "Acme", "NZ", "555", "1 Road", "", "Town", "", "1010").Go();
            new WebUtils.OntraportCRM(2, "cy@example.com", "Cy", "Ray", "Acme", "NZ", "555", "1 Road", "", "Town", "", "1010").Go();
            return 0;
        }
        EngineJobs();
        NetlistAndImproverJobs();
        return 0;
    }

    static void EngineJobs()
    {
        board = new Board();
        Console.WriteLine("== Demo board: outline 200 x 150 mm");
        board.AddBox("EDGE", board.Outline, 0, 0, 20000, 15000, 10, null);
        board.AddTrace("EDGE.5", board.Outline, 5000, 0, 9000, 0, 10);
        CFEngineVia far = board.AddVia("FAR1", 90000, 90000, 50);
        // Three DIP6 footprints, U3 turned half round.
        board.AddFootprint("U1", 2000, 2000, P("1", 0, 0), P("2", 254, 0), P("3", 508, 0), P("6", 0, 762), P("5", 254, 762), P("4", 508, 762));
        board.AddFootprint("U2", 5000, 2000, P("1", 0, 0), P("2", 254, 0), P("3", 508, 0), P("6", 0, 762), P("5", 254, 762), P("4", 508, 762));
        board.AddFootprint("U3", 8000, 2000, P("4", 0, 0), P("5", 254, 0), P("6", 508, 0), P("3", 0, 762), P("2", 254, 762), P("1", 508, 762));
        CFEngineFootprintPCB d1 = board.AddFootprint("D1", 11000, 2000, P("A", 0, 0), P("K", 200, 0));
        // R1 and R2: crossing silk outlines; R3: a wide silk line over its pad.
        board.AddBox("R1.SILK", board.Silk, 2500, 7700, 3500, 8300, 15, board.AddFootprint("R1", 3000, 8000, P("1", -200, 0), P("2", 200, 0)));
        board.AddBox("R2.SILK", board.Silk, 3300, 7700, 4300, 8300, 15, board.AddFootprint("R2", 3800, 8000, P("1", -200, 0), P("2", 200, 0)));
        board.AddTrace("R3.SILK", board.Silk, 12200, 7800, 12200, 8200, 30, board.AddFootprint("R3", 12000, 8000, P("1", -200, 0), P("2", 200, 0)));
        // A text on copper over a trace.
        board.AddText("T1", board.Copper, 15000, 3000, 15600, 3000, 100);
        board.AddTrace("GND.1", board.Copper, 15300, 2500, 15300, 3500, 20);
        // C1 outlined on the attribute layer only, C2 on silk.
        board.AddBox("C1.ATTR", board.Attribute, 14700, 11800, 15300, 12200, 15, board.AddFootprint("C1", 15000, 12000, P("1", -100, 0), P("2", 100, 0)));
        board.AddBox("C2.SILK", board.Silk, 16700, 11800, 17300, 12200, 15, board.AddFootprint("C2", 17000, 12000, P("1", -100, 0), P("2", 100, 0)));
        CFEngineCircle[] holes = { board.AddCircle("H1", board.Copper, 1000, 14000, 20), board.AddCircle("H2", board.Copper, 2000, 14000, 40) };

        CFDesignRuleCheck drc = board.NewDesignRuleCheck(50, 4, 4);

        Console.WriteLine("1. GetHiddenLinesOnBoardLayer: " + Names(drc.GetHiddenLinesOnBoardLayer(board.On(board.Outline))));
        Console.WriteLine("2. GetBoardLayerObjectFarOutOfOutline: " + Names(drc.GetBoardLayerObjectFarOutOfOutline()));
        Console.WriteLine("   AreThereBoardLayerObjectsFarOutOfOutline: " + drc.AreThereBoardLayerObjectsFarOutOfOutline());
        Console.WriteLine("   IsSmallObjectFarOutOfBoard(FAR1): " + far.IsSmallObjectFarOutOfBoard(board.NativeRect(Board.Rect(0, 20000, 0, 15000))));
        drc.DeleteBoardLayerObjectsFarOutOfOutline();
        Console.WriteLine("   DeleteBoardLayerObjectsFarOutOfOutline deleted: [" + string.Join(", ", board.Deleted) + "]");
        Console.WriteLine("   AreThereBoardLayerObjectsFarOutOfOutline: " + drc.AreThereBoardLayerObjectsFarOutOfOutline());
        drc.CheckFootprintsOrientation_DRC(3);
        PrintErrors("3. CheckFootprintsOrientation_DRC");
        Console.WriteLine("4. CheckNPTHHoleDiameters_DRC(H1 40, H2 80; MIN_HOLE 50): " + Names(drc.CheckNPTHHoleDiameters_DRC(holes)));
        drc.PrepareForOverlapChecks(board.On(board.Silk), board.On(board.Copper));
        drc.CheckFootprintsOutlinesOverlap_DRC(51);
        PrintErrors("5. CheckFootprintsOutlinesOverlap_DRC");
        drc.CheckCopperTextOveralp(52);
        PrintErrors("5. CheckCopperTextOveralp");
        drc.CheckSilkOverlapPads_DRC(53);
        PrintErrors("5. CheckSilkOverlapPads_DRC");
        drc.CheckSilkBoxOnAttrLayer(6);
        PrintErrors("6. CheckSilkBoxOnAttrLayer");

        foreach (CFEngineFootprintPCB fp in board.Items.Where(i => i.Type == Board.FOOTPRINT && i.Name != "R3" && i.Name[0] != 'C').Select(i => i.Engine))
        {
            var guess = fp.GuessPolarFootprintTypeAndOrientation;
            Console.WriteLine("10. " + board.NameOf(fp) + ": type " + Describe(guess.Item1) + ", pin-1 rotation " + (guess.Item2 == null ? "none" : guess.Item2.Value.ToString())
                + ", ref point " + fp.GetRefPoint + ", top " + fp.IsOnTop + ", export " + fp.IsFootprintExport + ", pads " + Names(fp.GetPads));
        }
        CFEngineObject pad = d1.GetPads[0];
        Console.WriteLine("11. " + pad.GetName + ": obj_type " + pad.obj_type + ", layer copper " + (pad.GetLayer.Value == board.Copper)
            + ", bound rect " + pad.GetBoundRect.value + ", intersecting " + Names(pad.GetIntersectingObjects)
            + ", far out of board " + pad.IsSmallObjectFarOutOfBoard(board.NativeRect(Board.Rect(0, 20000, 0, 15000))));
        CFEngineNet gnd = board.AddNet("GND");
        pad.SetNet(gnd);
        Console.WriteLine("    SetNet(GND) then GetNet: " + board.NetName(pad.GetNet.Value));
        CFEngineObject text = board.Get("T1"), trace = board.Get("GND.1");
        Console.WriteLine("12. GetDistance(T1, GND.1) with texts off: " + board.DistanceMeasurer.GetDistance(text.GetKernelObject, trace.GetKernelObject));
        board.DistanceMeasurer.SetProcessTexts(1);
        Console.WriteLine("    with SetProcessTexts(1): " + board.DistanceMeasurer.GetDistance(text.GetKernelObject, trace.GetKernelObject));
        Console.WriteLine("13. mm.to_native(25.4) = " + mm.to_native(25.4) + ", inch.to_native(1) = " + inch.to_native(1) + ", mil.to_native(10) = " + mil.to_native(10)
            + ", native.to_mm(100) = " + native.to_mm(100) + ", native.to_inch(2540) = " + native.to_inch(2540));
        FRECTD r = new FRECTD(NumUtils.UndefValue).UnionWith(Board.Rect(0, 10, 0, 4));
        Console.WriteLine("    FRECTD " + r.value + ": center " + r.center + ", maxdim " + r.maxdim + ", distance to (13, 8) " + r.GetDistanceToPoint(Tuple.Create(13.0, 8.0))
            + "; FPOINTD.Distance((0,0),(3,4)) " + FPOINTD.Distance(0, 0, 3, 4) + "; CombineSetParamFlags(SETEND, SETBEGIN) "
            + far.CombineSetParamFlags(ListModule.OfArray(new[] { SetParamFlagEnumB.SPF_SETEND, SetParamFlagEnumB.SPF_SETBEGIN })));
    }

    static string Ends(string name)
    {
        CFEngineTrace t = (CFEngineTrace)board.Get(name);
        return name + " " + t.line.position + "-" + t.line.endd;
    }

    static void NetlistAndImproverJobs()
    {
        board = new Board();
        Console.WriteLine("== Demo board 2: nets and traces");
        CFEngineNet a = board.AddNet("A"), b = board.AddNet("B"), c = board.AddNet("C"), n = board.AddNet("N"), m = board.AddNet("M");
        CFEngineFootprintPCB j1 = board.AddFootprint("J1", 1000, 1000);
        board.AddPad("1", 1050, 1000, 60, j1, a);
        board.AddPad("2", 950, 1000, 60, j1, a);
        board.AddPad("3", 1000, 1050, 60, j1, a);
        board.AddPad("4", 1000, 950, 60, j1, b);
        CFEngineVia v1 = board.AddVia("V1", 1000, 1000, 60), v2 = board.AddVia("V2", 3000, 1000, 60, c);
        board.NewImportNetlistManager().SetNetForVias();
        Console.WriteLine("7. SetNetForVias: V1 (pads A, A, A, B) takes " + board.NetName(v1.GetNet?.Value) + ", V2 (no pads, net C) keeps " + board.NetName(v2.GetNet?.Value));

        CFEngineFootprintPCB j2 = board.AddFootprint("J2", 5000, 1500);
        board.AddPad("1", 5000, 1000, 60, j2);
        board.AddPad("2", 5000, 2000, 60, j2);
        board.AddPad("3", 6000, 2000, 60, j2);
        Pt p1 = board.Point(5000, 1000), p2 = board.Point(5000, 2000), q1 = board.Point(5500, 1000), q2 = board.Point(5500, 2000);
        CFEngineTrace ht1 = board.AddTrace("HT1", board.Copper, p1, q1, 20, null, n);
        board.AddTrace("HT2", board.Copper, q1, board.Point(6000, 1500), 20, null, n);
        CFEngineTrace st1 = board.AddTrace("ST1", board.Copper, p2, q2, 20, null, n);
        board.AddTrace("ST2", board.Copper, q2, board.Point(6000, 2000), 20, null, n);
        CFLayoutImprover improver = board.NewLayoutImprover(100);
        Console.WriteLine("8. TryToRemoveHangingTraces(pad 1, HT1): " + improver.TryToRemoveHangingTraces(p1.ConnectPoint, ht1.line) + ", deleted [" + string.Join(", ", board.Deleted) + "]");
        Console.WriteLine("   TryToRemoveHangingTraces(pad 2, ST1) ending on pad 3: " + improver.TryToRemoveHangingTraces(p2.ConnectPoint, st1.line) + ", deleted [" + string.Join(", ", board.Deleted) + "]");

        foreach (double y in new[] { 5000.0, 8000.0 })
        {
            Pt j = board.Point(1000, y);
            string s = y == 5000 ? "FA" : "FB";
            board.AddTrace(s + ".a", board.Copper, j, board.Point(0, y), 20, null, n);
            board.AddTrace(s + ".b", board.Copper, j, board.Point(2000, y), 20, null, n);
            board.AddTrace(s + ".c", board.Copper, j, board.Point(1500, y + 500), 20, null, n);
            if (y == 8000)
                board.AddPad("X", 1500, y + 250, 40, board.AddFootprint("JX", 1500, y + 250), m);
            improver.FixAcuteAngle(j.ConnectPoint);
            Console.WriteLine("9. FixAcuteAngle at (1000, " + y + ")" + (y == 8000 ? " with a pad of net M in the way" : "") + ": junction now " + j.ConnectPoint.position
                + "; " + Ends(s + ".a") + ", " + Ends(s + ".b") + ", " + Ends(s + ".c"));
        }
        Pt k = board.Point(3000, 5000);
        board.AddTrace("FC.a", board.Copper, k, board.Point(3000, 6000), 20, null, n);
        board.AddTrace("FC.b", board.Copper, k, board.Point(3500, 5500), 20, null, n);
        improver.FixAcuteAngle(k.ConnectPoint);
        Console.WriteLine("   FixAcuteAngle at a junction of two traces: junction stays at " + k.ConnectPoint.position);
    }
}
