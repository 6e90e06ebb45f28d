/*
 * Runs the Eagle library importer on fresh temporary folders as the CAD program would, with Desk
 * reading and closing the message box that Go shows. It then checks the single output file it
 * writes. Separate tests call the conversion helpers directly for pad sizing, description cleaning
 * and footprint ids.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FSHARP;
using Host;
using NativeBridge;
using Xunit;

// The Eagle library import, run as the CAD program runs it: Go() on a folder, its message box
// read and closed.
public class EagleImporterTests
{
    static string NewDir()
    {
        // A GUID-named folder per call keeps each test and each run from seeing another's files.
        string dir = Path.Combine(Path.GetTempPath(), "eagle-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static string Go(string input, string output)
    {
        // In this template the device set description is the third space-separated word, which the
        // library test reads back.
        CEagleImporter importer = new CEagleImporter(input, output, "%DEVSET_NAME% %DEVICE_NAME%: %DEVSET_DESCR% (%PACKAGE_NAME%)", new CMWnd());
        // Go blocks while its message box is open, so Desk's timer closes it, and the box's text
        // is the result summary checked below.
        return Desk.ReadMessageBox(() => importer.Go());
    }

    [Fact]
    public void LibrariesConvertIntoOnePlb()
    {
        string input = NewDir(), output = NewDir();
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "lbr")))
            File.Copy(file, Path.Combine(input, Path.GetFileName(file)));
        Assert.StartsWith("Converted: 2 files, 3 devices, 3 footprints.", Go(input, output));
        Assert.Equal(new[] { "out.plb" }, Directory.GetFiles(output).Select(Path.GetFileName));
        XElement lib = XElement.Load(Path.Combine(output, "out.plb"));
        Assert.Equal(new[] { "BC847", "BC847-SMD", "CONN2" }, lib.Element("devices").Elements("device").Select(d => (string)d.Attribute("name")).OrderBy(n => n));
        XElement sot23 = lib.Element("packages").Elements("package").Single(p => (string)p.Attribute("name") == "SOT23");
        Assert.Equal("NPN_transistor", ((string)lib.Element("devices").Elements("device").First().Attribute("description")).Split(' ')[2]);
        Assert.Equal((string)sot23.Attribute("id"), (string)lib.Element("devices").Elements("device").First(d => (string)d.Attribute("name") == "BC847").Attribute("footprint"));
        XElement pad3 = sot23.Elements("pad").Single(p => (string)p.Attribute("name") == "3");
        // Expected values are the Eagle millimetre sizes times 100, matching the SMD test where
        // 0.8 becomes 80.00.
        Assert.Equal(new[] { "0.00", "-110.00", "90.00", "80.00" }, new[] { "x", "y", "dx", "dy" }.Select(a => (string)pad3.Attribute(a)));
        Assert.Equal(new[] { "-150.00", "-200.00" }, new[] { "designator_x", "designator_y" }.Select(a => (string)sot23.Attribute(a)));
        Assert.Equal(new[] { "15.00", "10.00" }, sot23.Elements("line").Select(l => (string)l.Attribute("width")));
        XElement dil2 = lib.Element("packages").Elements("package").Single(p => (string)p.Attribute("name") == "DIL2");
        // Each pad reads name:shape:hole:diameter; every expected diameter here is 1.6 times its
        // hole, 80 giving 128 and 300 giving 480.
        Assert.Equal(new[] { "1:1:80.00:128.00", "2:3:80.00:128.00", "M:3:300.00:480.00" },
            dil2.Elements("pad").Select(p => p.Attribute("name").Value + ":" + p.Attribute("shape").Value + ":" + p.Attribute("hole").Value + ":" + p.Attribute("diameter").Value));
    }

    [Fact]
    public void AnEmptyFolderAndABrokenLibraryEndInTheirMessages()
    {
        string input = NewDir(), output = NewDir();
        Assert.StartsWith("No files converted.", Go(input, NewDir()));
        File.WriteAllText(Path.Combine(input, "bad.lbr"), "<eagle><drawing>");
        // A truncated document is expected to end in the exception message, reported through the
        // box rather than thrown out of Go.
        Assert.StartsWith("Exception occurred.", Go(input, output));
        // Overwriting the broken file with a valid library shows the same folders convert again
        // after a failure, and the new output must load as XML.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "lbr", "smd.lbr"), Path.Combine(input, "bad.lbr"), true);
        Assert.StartsWith("Converted: 1 files", Go(input, output));
        XElement.Load(Path.Combine(output, "out.plb"));
    }

    /// <summary>
    /// No window is given, and these tests call the helpers directly instead of Go.
    /// </summary>
    static CEagleImporter Importer() => new CEagleImporter("in", "out", "%DEVSET_NAME%", null);

    [Fact]
    public void RingWidthIsClampedAndSquarePadsKeepTheirSides()
    {
        CEagleImporter importer = Importer();
        // The test name says the ring width is clamped; these cases expect a ring of 15 round a 30
        // hole and 100 round a 1000 hole, each added on both sides.
        Assert.Equal(30 + 2 * 15, importer.GetOD(30), 9);
        Assert.Equal(1000 + 2 * 100, importer.GetOD(1000), 9);
        // Roundness 100 on equal sides is expected as shape 3, and the R270 turn leaves the equal
        // sides unchanged.
        Assert.Contains("shape=\"3\" dx=\"80.00\" dy=\"80.00\"", importer.ConvertSmd(XElement.Parse("<smd name=\"1\" x=\"0\" y=\"0\" dx=\"0.8\" dy=\"0.8\" roundness=\"100\" rot=\"R270\"/>")).Item1);
        // Unequal sides without roundness give shape 1; the MR90 quarter turn swaps 0.8 by 0.9
        // into dx 90.00 and dy 80.00.
        Assert.Contains("shape=\"1\" dx=\"90.00\" dy=\"80.00\"", importer.ConvertSmd(XElement.Parse("<smd name=\"1\" x=\"0\" y=\"0\" dx=\"0.8\" dy=\"0.9\" rot=\"MR90\"/>")).Item1);
    }

    [Fact]
    public void DescriptionsLoseMarkupAndJunkAndStayValidXml()
    {
        CEagleImporter importer = Importer();
        // Expected cleaning trims the text, drops tags and the trailing Source part, escapes & as
        // &amp; and turns each whitespace character into an underscore.
        Assert.Equal("NPN__&amp;__PNP", importer.PrepareDescriptionItem("  NPN <b>&</b>\nPNP Source: http://x.example/data.pdf"));
        // The id is packf, the index, then the name with the dash, spaces and brackets each
        // replaced by an underscore.
        Assert.Equal("packf2SO_8__wide_", importer.MakeFootprintID("SO-8 (wide)", 2));
        // 200 copies of "a&" exceed the limit, so the result must be cut to
        // MAX_ITEM_DESCRIPTION_LEN without splitting an escaped entity, or the parse below fails.
        string longText = importer.MakeDescription("%DEVSET_DESCR%", "", string.Concat(Enumerable.Repeat("a&", 200)), "", "", "");
        Assert.True(longText.Length <= importer.MAX_ITEM_DESCRIPTION_LEN);
        XElement.Parse("<d a=\"" + longText + "\"/>");
    }
}
