/*
 * Converts every Eagle library (*.lbr XML) in an input folder into one library file in the output
 * folder. Go folds ConvertEagle over the files, carrying a (files, footprints, devices) tuple.
 * ConvertEagle streams package elements into one temporary writer and device elements into
 * another. The two temporary files are then joined byte for byte into out.plb and deleted.
 * Coordinates pass through MM2NATIVE into native units of 0.01 mm with y negated. Free text such
 * as descriptions is cleaned by PrepareDescriptionItem and built by MakeDescription before it is
 * written into XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using NativeBridge;
using System.Windows.Forms;

namespace FSHARP
{
  [Serializable]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public partial class CEagleImporter
  {
    /// <summary>
    /// Public read-only views of the values passed to the constructor; the converter itself reads
    /// the internal fields.
    /// </summary>
    public string m_InputDir { get { return InputDir; } }

    public string m_OutDir { get { return OutDir; } }

    public string m_ItemDescriptionPattern { get { return ItemDescriptionPattern; } }

    public CMWnd m_staticStatus { get { return staticStatus; } }

    /// <summary>
    /// Status window shown to the user; it may be null, and ConvertEagle checks for that before
    /// each SetWindowText.
    /// </summary>
    internal CMWnd staticStatus;

    internal string OutDir;

    internal string ItemDescriptionPattern;

    internal string InputDir;

    /// <summary>
    /// A point with valid = false, returned by the element converters to mean "no designator anchor
    /// here".
    /// </summary>
    internal Point NoPoint;

    /// <summary>
    /// Upper bound on a description's length in characters; MakeDescription truncates to it and
    /// then drops any entity left cut in half.
    /// </summary>
    internal int MAX_ITEM_DESCRIPTION_LEN;

    /// <summary>
    /// Silk and ring limits in native units, set in the constructor: 0.15 mm gives 15, 1.0 mm gives
    /// 100.
    /// </summary>
    internal double MIN_SILK_WIDTH;

    internal double MAX_COPPER_RING_WIDTH;

    internal double MIN_COPPER_RING_WIDTH;

    internal double ATTR_WIDTH;

    /// <summary>
    /// Pad outer diameter divided by drill diameter, applied by GetOD before the ring-width clamps.
    /// </summary>
    internal double OD_2_HOLE_RATIO;

    /// <summary>
    /// Designator text length and the shift of the fallback designator position away from the
    /// package bounds, both in native units.
    /// </summary>
    internal double DesignatoTextLen;

    internal double DesignatorVerticalShift;

    /// <summary>
    /// Output layer name that AdjustLineWidth recognises; lines on it always get ATTR_WIDTH.
    /// </summary>
    internal string P2P_ATTRIBUTE_LAYER;

    /// <summary>
    /// Entries of the form "eagleLayer=outputLayer", searched by MapLayer.
    /// </summary>
    internal FSharpList<string> LAYER_MAP;

    /// <summary>
    /// Curried marker replacers: the first argument is the replacement text and the second is the
    /// string to search, so MakeDescription can apply them in a chain.
    /// </summary>
    internal FSharpFunc<string, FSharpFunc<string, string>> ReplaceDevsetNameMarker;

    internal FSharpFunc<string, FSharpFunc<string, string>> ReplaceDevsetDescrMarker;

    internal FSharpFunc<string, FSharpFunc<string, string>> ReplaceDeviceNameMarker;

    internal FSharpFunc<string, FSharpFunc<string, string>> ReplacePackageNameMarker;

    internal FSharpFunc<string, FSharpFunc<string, string>> ReplacePackageDescrMarker;

    /// <summary>
    /// Removes every match of a regex pattern from a string: pattern first, then the string.
    /// </summary>
    internal FSharpFunc<string, FSharpFunc<string, string>> RemovePattern;

    /// <summary>
    /// The host hands in the input folder of Eagle *.lbr files, the output folder, the pattern of
    /// item descriptions (markers %DEVSET_NAME%, %DEVSET_DESCR%, %DEVICE_NAME%, %PACKAGE_NAME%,
    /// %PACKAGE_DESCR%) and its status window.
    /// </summary>
    public CEagleImporter(string InputDir, string OutDir, string ItemDescriptionPattern, CMWnd staticStatus)
    {
      this.InputDir = InputDir;
      this.OutDir = OutDir;
      this.ItemDescriptionPattern = ItemDescriptionPattern;
      this.staticStatus = staticStatus;
      // Both coordinates are zero, but valid = false is what callers test.
      NoPoint = new Point(0.0, 0.0, false);
      MAX_ITEM_DESCRIPTION_LEN = 250;
      // With 100 native units per mm, 0.15 mm becomes 15 and 1.0 mm becomes 100.
      MIN_SILK_WIDTH = MM2NATIVE(0.15);
      MAX_COPPER_RING_WIDTH = MM2NATIVE(1.0);
      MIN_COPPER_RING_WIDTH = MM2NATIVE(0.15);
      ATTR_WIDTH = MM2NATIVE(0.1);
      OD_2_HOLE_RATIO = 1.6;
      DesignatoTextLen = MM2NATIVE(1.0);
      DesignatorVerticalShift = MM2NATIVE(1.0);
      P2P_ATTRIBUTE_LAYER = "attr";
      // Eagle layer number = layer of the output: 21 tPlace is silk, 51 tDocu the attribute layer.
      LAYER_MAP = FSharpList<string>.Cons("21=silk", FSharpList<string>.Cons("51=" + P2P_ATTRIBUTE_LAYER, FSharpList<string>.Empty));
      // Each replacer fixes its marker and defers to Replace, which escapes the marker so its
      // percent signs are matched literally.
      ReplaceDevsetNameMarker = FuncConvert.FromFunc<string, string, string>((replacer, str) => Replace("%DEVSET_NAME%", replacer, str));
      ReplaceDevsetDescrMarker = FuncConvert.FromFunc<string, string, string>((replacer, str) => Replace("%DEVSET_DESCR%", replacer, str));
      ReplaceDeviceNameMarker = FuncConvert.FromFunc<string, string, string>((replacer, str) => Replace("%DEVICE_NAME%", replacer, str));
      ReplacePackageNameMarker = FuncConvert.FromFunc<string, string, string>((replacer, str) => Replace("%PACKAGE_NAME%", replacer, str));
      ReplacePackageDescrMarker = FuncConvert.FromFunc<string, string, string>((replacer, str) => Replace("%PACKAGE_DESCR%", replacer, str));
      // The pattern is a real regex, unlike the markers above, so RemoveJunkThings can pass
      // alternations and case-insensitive flags.
      RemovePattern = FuncConvert.FromFunc<string, string, string>((pattern, str) => Regex.Replace(str, pattern, ""));
    }

    /// <summary>
    /// Converts all libraries, writes the merged output and shows one message box with the result
    /// or the exception details; that box's result is returned.
    /// </summary>
    public DialogResult Go()
    {
      // The attribute parsers use double.Parse, double.TryParse and int.Parse with the current
      // culture, so en-US keeps '.' as the decimal separator whatever the machine's locale.
      Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
      string dev_path = OutDir + "\\devices-p2p.xml";
      string pack_path = OutDir + "\\packages-p2p.xml";
      string file_merged = OutDir + "\\out.plb";
      StreamWriter dev_file = new StreamWriter(dev_path, append: false);
      StreamWriter pack_file = new StreamWriter(pack_path, append: false);
      // Adapts ConvertEagle to the folder signature (state first, then file) so the same two
      // writers are shared across every file.
      FSharpFunc<Tuple<int, int, int>, FSharpFunc<string, Tuple<int, int, int>>> fold_files = FuncConvert.FromFunc<Tuple<int, int, int>, string, Tuple<int, int, int>>((Tuple<int, int, int> n, string file) => ConvertEagle(file, dev_file, pack_file, n));
      string message;
      try
      {
        // The devices part opens the root and the packages part closes it. Concatenating devices
        // then packages yields <lib><devices>…</devices><packages>…</packages></lib>.
        dev_file.Write("<lib>\n<devices>\n");
        pack_file.Write("<packages>\n");
        // The seed is (0, 0, 0). Each ConvertEagle call returns a new tuple with the file count
        // increased by one and its footprints and devices added.
        Tuple<int, int, int> counts = SeqModule.Fold<string, Tuple<int, int, int>>(fold_files, new Tuple<int, int, int>(0, 0, 0), Directory.GetFiles(m_InputDir, "*.lbr"));
        int footprints = counts.Item2;
        int devices = counts.Item3;
        // The tuple order is (files, footprints, devices), while the message prints files,
        // devices, footprints.
        int files = counts.Item1;
        dev_file.Write("</devices>\n");
        pack_file.Write("</packages>\n</lib>\n");
        // Both writers must be closed and flushed before the merge reads their files.
        dev_file.Close();
        pack_file.Close();
        // Order matters: the devices file must come first for the root element opened there to
        // enclose the packages.
        MegreTwoFilesIntoOne(dev_path, pack_path, file_merged);
        // A folder with no *.lbr files gives files = 0 and this hint instead of the counts.
        message = ((files > 0) ? ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<int, FSharpFunc<int, FSharpFunc<int, string>>>, Unit, string, string, Tuple<int, int, int>>("Converted: %d files, %d devices, %d footprints. Please use the check footprints presense feature to collect missing footprints.")).Invoke(files).Invoke(devices).Invoke(footprints) : (("No files converted. There might have been an error. Please check there is at least one eagle *.lbr file in " + m_InputDir)));
      }
      catch (System.Exception ex)
      {
        object thrown;
        // An exception from F# code may arrive wrapped, so the inner object is shown when it is
        // one.
        if (!(ex is RuntimeWrappedException))
        {
          thrown = ex;
        }
        else
        {
          thrown = ((RuntimeWrappedException)ex).WrappedException;
        }
        System.Exception error = (System.Exception)thrown;
        // On failure the writers are closed but no merge happens, so devices-p2p.xml and
        // packages-p2p.xml stay in OutDir and out.plb is not written.
        dev_file.Close();
        pack_file.Close();
        message = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string, Tuple<string, string, string>>("Exception occurred.\nMessage: %s\n\nSource: %s\n\nStack: %s")).Invoke(error.Message).Invoke(error.Source).Invoke(error.StackTrace);
      }
      return MessageBox.Show(message);
    }

    [SpecialName]
    internal string MakeUpper(string str)
    {
      return str.ToUpper();
    }

    /// <summary>
    /// Builds an XName in the empty namespace, which is what the unqualified Eagle element and
    /// attribute names use.
    /// </summary>
    internal XName xns(string str)
    {
      return XNamespace.Get("").GetName(str);
    }

    /// <summary>
    /// The same as constructing a Point directly but marked valid, which distinguishes a real
    /// anchor from NoPoint.
    /// </summary>
    internal Point POINT(double x, double y)
    {
      return new Point(x, y, true);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal string MakeID(string prefix, string str)
    {
      // Every character outside letters, digits and underscore becomes '_'. For example,
      // MakeID("dev", "LM358-D") gives "devLM358_D".
      return prefix + Regex.Replace(str, "[^A-Za-z_0-9]", "_");
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal string MakeFootprintID(string str, int num)
    {
      // num is the number of files converted before this one, so IDs stay unique across libraries.
      // With num = 0, "SO-8" gives "packSO_8"; with num = 2 it gives "packf2SO_8".
      string prefix = ((num == 0) ? "pack" : ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("packf%d")).Invoke(num));
      return MakeID(prefix, str);
    }

    internal string TrimStr(string str)
    {
      // The lazy group keeps inner spacing and drops leading and trailing whitespace. An empty
      // string does not match and is returned as is.
      Match match = Regex.Match(str, "^\\s*(.+?)\\s*$");
      if (match.Success)
      {
        return match.Groups[1].ToString();
      }
      return str;
    }

    internal string MakeDeviceID(string str)
    {
      return MakeID("dev", str);
    }

    internal string MakeName(string str)
    {
      return Regex.Replace(str, "_", " ");
    }

    internal string MakeContinuousName(string str)
    {
      // Trims the text, then replaces each space, comma, semicolon or other whitespace character
      // one for one. For example, "Dual op amp, 8 pin" becomes "Dual_op_amp__8_pin".
      return Regex.Replace(TrimStr(str), "[ \\,\\;\\r\\n\\s]", "_");
    }

    internal string RemoveSpecialChars(string str)
    {
      // Double quotes, newlines and tabs become spaces, so the text cannot end a quoted XML
      // attribute early and RemoveHTML can match tags on one line.
      return Regex.Replace(str, "(?s)[\\\"\\n\\r\\t]", " ");
    }

    internal string RemoveJunkThings(string str)
    {
      // Strips datasheet references, revision notes, generator credits and "Reference design"
      // phrases from description text, each pattern case-insensitive and applied in turn.
      FSharpFunc<string, FSharpFunc<string, string>> remove = RemovePattern;
      string cleaned = remove.Invoke("(?i)(Source|Course|Drawing|Spurce:)(\\:|\\s).+(\\.pdf|\\.aspx|Data\\s+sheet|\\.html?|\\.txt|\\d)").Invoke(str);
      cleaned = remove.Invoke("(?i)Source\\:\\s+\\S+").Invoke(cleaned);
      cleaned = remove.Invoke("(?i)(Drawing\\s+Rev|Rev)\\.\\s+\\d+").Invoke(cleaned);
      cleaned = remove.Invoke("(?i)Auto\\s+generated\\s+by.+?\\.ulp").Invoke(cleaned);
      cleaned = remove.Invoke("(?i)Auto\\s+generated\\s+by.+?\\.ulp").Invoke(cleaned);
      return remove.Invoke("(?i)Reference\\s+designs?").Invoke(cleaned);
    }

    internal string HTMLCodeSpecialChars(string str)
    {
      // '&' is escaped first. Escaping it after '<' and '>' would turn the '&' of "&lt;" and
      // "&gt;" into "&amp;lt;" and "&amp;gt;".
      string input = Regex.Replace(str, "[\\&]", "&amp;");
      string input2 = Regex.Replace(input, "[\\<]", "&lt;");
      return Regex.Replace(input2, "[\\>]", "&gt;");
    }

    internal string CleanupPadName(string str)
    {
      // Drops angle brackets from pad names so they cannot break the pad element they are written
      // into.
      return Regex.Replace(str, "[\\<\\>]", "");
    }

    internal string RemoveHTML(string str)
    {
      // The lazy match replaces each tag with a space, so "a<br>b" becomes "a b" rather than "ab".
      return Regex.Replace(str, "\\<.+?\\>", " ");
    }

    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal string Replace(string marker, string replacer, string str)
    {
      // Every occurrence of the marker is replaced, not only the first.
      return Regex.Replace(str, Regex.Escape(marker), replacer);
    }

    internal double INCH2NATIVE(double x)
    {
      // 2540 native units per inch equals 25.4 mm times 100, so INCH2NATIVE and MM2NATIVE use the
      // same 0.01 mm unit.
      return x * 2540.0;
    }

    internal double MM2NATIVE(double x)
    {
      return x * 100.0;
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal int Str2Int(string str, int def)
    {
      // Returns def for any string int.Parse rejects, including empty and out-of-range values.
      int @int;
      try
      {
        @int = int.Parse(str);
      }
      catch (System.Exception)
      {
        @int = def;
      }
      return @int;
    }

    internal Tuple<string, string> GetFileDirAndName(string file_name)
    {
      // The greedy first group runs to the last backslash, so "C:\lib\a.lbr" gives ("C:\lib\",
      // "a.lbr"). A name with no backslash gives ("", "").
      Match match = Regex.Match(file_name, "(.+\\\\)([^\\\\]+)");
      if (((Group)match).Success)
      {
        return new Tuple<string, string>(((object)match.Groups[1]).ToString(), ((object)match.Groups[2]).ToString());
      }
      return new Tuple<string, string>("", "");
    }

    internal Tuple<string, string> GetFileNameAndExtension(string file_name)
    {
      // Splits at the last dot, so "a.b.lbr" gives ("a.b", "lbr"). A name without a dot gives ("",
      // "").
      Match match = Regex.Match(file_name, "(.+)\\.([^\\.]+)");
      if (((Group)match).Success)
      {
        return new Tuple<string, string>(((object)match.Groups[1]).ToString(), ((object)match.Groups[2]).ToString());
      }
      return new Tuple<string, string>("", "");
    }

    internal void SaveToFile(string file_name, string text)
    {
      // Overwrites any existing file; AppendToFile below differs only in appending.
      StreamWriter val = new StreamWriter(file_name, append: false);
      ((TextWriter)val).Write(text);
      ((TextWriter)val).Close();
    }

    internal void AppendToFile(string file_name, string text)
    {
      StreamWriter val = new StreamWriter(file_name, append: true);
      ((TextWriter)val).Write(text);
      ((TextWriter)val).Close();
    }

    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal void MegreTwoFilesIntoOne(string file_a, string file_b, string file_merged)
    {
      // Copies the bytes of file_a, then file_b, into a new file, and deletes both sources after
      // the streams are closed.
      FileStream merged = File.Create(file_merged);
      FileStream stream_a = File.OpenRead(file_a);
      FileStream stream_b = File.OpenRead(file_b);
      stream_a.CopyTo(merged);
      stream_b.CopyTo(merged);
      merged.Close();
      stream_a.Close();
      stream_b.Close();
      File.Delete(file_a);
      File.Delete(file_b);
    }

    /// <summary>
    /// Union of two bounding rectangles; a rect with valid = false acts as empty, so a fold can
    /// start from an invalid rect.
    /// </summary>
    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal Rect MergeBoundRects(Rect rect_a, Rect rect_b)
    {
      if (!rect_a.valid)
      {
        return rect_b;
      }
      if (!rect_b.valid)
      {
        return rect_a;
      }
      // left and top take the minimum, right and bottom the maximum. For example, (0,10,0,5) with
      // (-3,4,2,8) gives (-3,10,0,8).
      double num = ((!(rect_a.left < rect_b.left)) ? rect_b.left : rect_a.left);
      double num2 = ((!(rect_a.right > rect_b.right)) ? rect_b.right : rect_a.right);
      double num3 = ((!(rect_a.top < rect_b.top)) ? rect_b.top : rect_a.top);
      double num4 = ((!(rect_a.bottom > rect_b.bottom)) ? rect_b.bottom : rect_a.bottom);
      return new Rect(num, num2, num3, num4, true);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal double AdjustLineWidth(double width, string p2p_layer)
    {
      // Attribute-layer lines are always drawn at ATTR_WIDTH (10 native units), whatever width
      // Eagle gives them.
      if (string.Equals(p2p_layer, P2P_ATTRIBUTE_LAYER))
      {
        return ATTR_WIDTH;
      }
      // Other lines are raised to at least MIN_SILK_WIDTH (15) but never narrowed.
      if (width < MIN_SILK_WIDTH)
      {
        return MIN_SILK_WIDTH;
      }
      return width;
    }

    /// <summary>
    /// Outer pad diameter: the drill times 1.6, with the copper ring on each side clamped between
    /// 15 and 100 native units.
    /// </summary>
    internal double GetOD(double hole)
    {
      double num = hole * OD_2_HOLE_RATIO;
      double num2 = (num - hole) / 2.0;
      // For drill 80: 128, ring 24, kept. For drill 20: 32, ring 6, so 20 + 30 = 50. For drill
      // 400: 640, ring 120, so 400 + 200 = 600.
      if (num2 > MAX_COPPER_RING_WIDTH)
      {
        return hole + MAX_COPPER_RING_WIDTH * 2.0;
      }
      if (num2 < MIN_COPPER_RING_WIDTH)
      {
        return hole + MIN_COPPER_RING_WIDTH * 2.0;
      }
      return num;
    }

    internal string PrepareDescriptionItem(string item)
    {
      // Order matters: newlines go before RemoveHTML, tags go before the junk patterns, and
      // escaping comes last so no entity is touched by the steps before it.
      string text = RemoveSpecialChars(item);
      text = RemoveHTML(text);
      text = RemoveJunkThings(text);
      text = MakeContinuousName(text);
      return HTMLCodeSpecialChars(text);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal XElement GetChldNode(string name, XElement element)
    {
      IEnumerable<XElement> elements = element.Elements();
      // Returns the first child with that local name. Seq.find raises KeyNotFoundException when
      // there is none, so a library without drawing, library, packages or devicesets stops the
      // conversion of that file.
      return SeqModule.Find<XElement>(FuncConvert.FromFunc<XElement, bool>((XElement e) => string.Equals(e.Name.LocalName, name)), elements);
    }

    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal XElement GetChldNodeByAttr(string attr_name, string attr_value, XElement element)
    {
      IEnumerable<XElement> elements = element.Elements();
      // An element without the attribute compares as "" through GetAttr, so searching for an empty
      // value matches such elements.
      return SeqModule.Find<XElement>(FuncConvert.FromFunc<XElement, bool>((XElement e) => string.Equals(GetAttr(attr_name, e), attr_value)), elements);
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal double GetAttrDouble(string attr, XElement elem)
    {
      double value = 0.0;
      // A missing attribute makes Attribute return null, and reading Value then throws before any
      // parsing.
      bool parsed = double.TryParse(elem.Attribute(xns(attr)).Value, out value);
      if (!parsed)
      {
        // Text that does not parse raises an exception naming the attribute and element, so one
        // bad number aborts the run in Go's handler.
        FSharpFunc<string, FSharpFunc<string, Unit>> func = ExtraTopLevelOperators.PrintFormatToStringThenFail<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, Unit>>, Unit, string, Unit, Tuple<string, string>>("Invalid numeric format of attribute '%s' of '%s' item"));
        FSharpFunc<string, string>.InvokeFast<Unit>(func, elem.Attribute(xns(attr)).ToString(), elem.Name.ToString());
      }
      return value;
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal string GetAttr(string name, XElement elem)
    {
      // A missing attribute yields "" rather than null, which callers compare against directly.
      if (elem.Attribute(xns(name)) == null)
      {
        return "";
      }
      return elem.Attribute(xns(name)).Value;
    }

    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal double GetAttrDoubleDef(string attr, double def, XElement elem)
    {
      // Missing and unparseable values both fall back to def, for example roundness defaulting to
      // 0.
      string text = GetAttr(attr, elem);
      double value = 0.0;
      bool parsed = double.TryParse(text, out value);
      if (parsed)
      {
        return value;
      }
      return def;
    }

    [CompilationArgumentCounts(new int[] { 1, 1 })]
    internal double GetAttrDoubleNative(string attr, XElement elem)
    {
      // Eagle coordinates are in millimetres, so 1.27 becomes 127 native units.
      return MM2NATIVE(GetAttrDouble(attr, elem));
    }

    [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
    internal int GetAttrInt(string name, int def, XElement elem)
    {
      // A missing attribute becomes "", which int.Parse rejects, so def is returned.
      string text = ((elem.Attribute(xns(name)) != null) ? elem.Attribute(xns(name)).Value : "");
      int result;
      try
      {
        result = int.Parse(text);
      }
      catch (System.Exception)
      {
        result = def;
      }
      return result;
    }

    /// <summary>
    /// Converts an Eagle surface-mount pad into a type 1 pad element; it never supplies a
    /// designator anchor.
    /// </summary>
    internal Tuple<string, Point> ConvertSmd(XElement elem)
    {
      string name = CleanupPadName(elem.Attribute(xns("name")).Value);
      ListCollector<double> listCollector = new ListCollector<double>();
      FSharpList<string> attrs = FSharpList<string>.Cons("x", (FSharpList<string>.Cons("y", (FSharpList<string>.Cons("dx", (FSharpList<string>.Cons("dy", FSharpList<string>.Empty)))))));
      // Walks the list until the node whose tail is null, which covers x, y, dx and dy in order,
      // so values[0..3] line up with them.
      for (FSharpList<string> tailOrNull = attrs.TailOrNull; tailOrNull != null; attrs = tailOrNull, tailOrNull = attrs.TailOrNull)
      {
        string attr = attrs.HeadOrDefault;
        listCollector.Add(GetAttrDoubleNative(attr, elem));
      }
      FSharpList<double> values = listCollector.Close();
      double x = values[0];
      // y is negated here and in every other converter so the whole footprint flips consistently.
      double y = -values[1];
      double dx = values[2];
      double dy = values[3];
      string rot = GetAttr("rot", elem);
      double angle;
      // Takes the degrees from rot strings such as "R90" or "MR270"; an absent or different rot
      // counts as 0.
      Match match = Regex.Match(rot, "R(\\d+)");
      if (match.Success)
      {
        angle = double.Parse(match.Groups[1].ToString());
      }
      else
      {
        angle = 0.0;
      }
      int rect_shape = 1;
      int round_shape = 3;
      int shape;
      // Only square pads can become round (shape 3), and only when roundness exceeds 90; all
      // others use shape 1.
      if (dx == dy)
      {
        double roundness = GetAttrDoubleDef("roundness", 0.0, elem);
        if (roundness > 90.0)
        {
          shape = round_shape;
        }
        else
        {
          shape = rect_shape;
        }
      }
      else
      {
        shape = rect_shape;
      }
      double quarter_turns = angle / 90.0;
      // Odd quarter turns swap the sizes. At R90, dx 150 and dy 60 are written as 60 and 150; at
      // R180 they stay as they are. A 45-degree turn gives 0.5 and also swaps.
      bool keep_order = quarter_turns % 2.0 < 0.001;
      Tuple<double, double> size;
      if (keep_order)
      {
        size = new Tuple<double, double>(dx, dy);
      }
      else
      {
        size = new Tuple<double, double>(dy, dx);
      }
      FSharpFunc<string, FSharpFunc<double, FSharpFunc<double, FSharpFunc<int, FSharpFunc<double, FSharpFunc<double, string>>>>>> format = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, FSharpFunc<double, FSharpFunc<double, FSharpFunc<int, FSharpFunc<double, FSharpFunc<double, string>>>>>>, Unit, string, string, Tuple<string, double, double, int, double, double>>("<pad type=\"1\" name=\"%s\" x=\"%.2f\" y=\"%.2f\" shape=\"%d\" dx=\"%.2f\" dy=\"%.2f\"/>"));
      return new Tuple<string, Point>(FSharpFunc<string, double>.InvokeFast<double, int, double, FSharpFunc<double, string>>(format, name, x, y, shape, size.Item1).Invoke(size.Item2), NoPoint);
    }

    /// <summary>
    /// Converts a through-hole pad into a type 2 pad element, with its diameter derived from the
    /// drill by GetOD.
    /// </summary>
    internal Tuple<string, Point> ConvertPad(XElement elem)
    {
      string name = CleanupPadName(elem.Attribute(xns("name")).Value);
      ListCollector<double> listCollector = new ListCollector<double>();
      FSharpList<string> attrs = FSharpList<string>.Cons("x", (FSharpList<string>.Cons("y", (FSharpList<string>.Cons("drill", FSharpList<string>.Empty)))));
      for (FSharpList<string> tailOrNull = attrs.TailOrNull; tailOrNull != null; attrs = tailOrNull, tailOrNull = attrs.TailOrNull)
      {
        string attr = attrs.HeadOrDefault;
        listCollector.Add(GetAttrDoubleNative(attr, elem));
      }
      FSharpList<double> values = listCollector.Close();
      double x = values[0];
      double y = -values[1];
      double drill = values[2];
      double od = GetOD(drill);
      string shape_name;
      try
      {
        // A pad without a shape attribute throws NullReferenceException on Value, which is caught
        // and treated as "", giving shape 3.
        shape_name = elem.Attribute(xns("shape")).Value;
      }
      catch (System.Exception)
      {
        shape_name = "";
      }
      int shape = (string.Equals(shape_name, "square") ? 1 : 3);
      FSharpFunc<string, FSharpFunc<double, FSharpFunc<double, FSharpFunc<int, FSharpFunc<double, FSharpFunc<double, string>>>>>> format = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, FSharpFunc<double, FSharpFunc<double, FSharpFunc<int, FSharpFunc<double, FSharpFunc<double, string>>>>>>, Unit, string, string, Tuple<string, double, double, int, double, double>>("<pad type=\"2\" name=\"%s\" x=\"%.2f\" y=\"%.2f\" shape=\"%d\" hole=\"%.2f\" diameter=\"%.2f\"/>"));
      return new Tuple<string, Point>(FSharpFunc<string, double>.InvokeFast<double, int, double, FSharpFunc<double, string>>(format, name, x, y, shape, drill).Invoke(od), NoPoint);
    }

    /// <summary>
    /// Converts a mounting hole into an unnamed-style type 2 pad, always called "M", with the same
    /// drill, diameter and shape rules as ConvertPad.
    /// </summary>
    internal Tuple<string, Point> ConvertHole(XElement elem)
    {
      ListCollector<double> listCollector = new ListCollector<double>();
      FSharpList<string> attrs = FSharpList<string>.Cons("x", (FSharpList<string>.Cons("y", (FSharpList<string>.Cons("drill", FSharpList<string>.Empty)))));
      for (FSharpList<string> tailOrNull = attrs.TailOrNull; tailOrNull != null; attrs = tailOrNull, tailOrNull = attrs.TailOrNull)
      {
        string attr = attrs.HeadOrDefault;
        listCollector.Add(GetAttrDoubleNative(attr, elem));
      }
      FSharpList<double> values = listCollector.Close();
      double x = values[0];
      double y = -values[1];
      double drill = values[2];
      double od = GetOD(drill);
      string shape_name;
      try
      {
        shape_name = elem.Attribute(xns("shape")).Value;
      }
      catch (System.Exception)
      {
        shape_name = "";
      }
      int shape = (string.Equals(shape_name, "square") ? 1 : 3);
      FSharpFunc<double, FSharpFunc<double, FSharpFunc<int, FSharpFunc<double, FSharpFunc<double, string>>>>> format = ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<double, FSharpFunc<double, FSharpFunc<int, FSharpFunc<double, FSharpFunc<double, string>>>>>, Unit, string, string, Tuple<double, double, int, double, double>>("<pad type=\"2\" name=\"M\" x=\"%.2f\" y=\"%.2f\" shape=\"%d\" hole=\"%.2f\" diameter=\"%.2f\"/>"));
      return new Tuple<string, Point>(FSharpFunc<double, double>.InvokeFast<int, double, double, string>(format, x, y, shape, drill, od), NoPoint);
    }

    /// <summary>
    /// Text is never written to the package; a text whose content contains NAME or AREF, in any
    /// case, such as "&gt;NAME", only supplies the designator anchor.
    /// </summary>
    internal Tuple<string, Point> ConvertText(XElement elem)
    {
      Tuple<string, Point> no_anchor = new Tuple<string, Point>("", NoPoint);
      ListCollector<double> listCollector = new ListCollector<double>();
      FSharpList<string> attrs = FSharpList<string>.Cons("x", (FSharpList<string>.Cons("y", FSharpList<string>.Empty)));
      for (FSharpList<string> tailOrNull = attrs.TailOrNull; tailOrNull != null; attrs = tailOrNull, tailOrNull = attrs.TailOrNull)
      {
        string attr = attrs.HeadOrDefault;
        listCollector.Add(GetAttrDoubleNative(attr, elem));
      }
      FSharpList<double> values = listCollector.Close();
      // Coordinates are read before the content test, so any text without x or y throws even when
      // it is not a name.
      string text = elem.Value;
      Match match = Regex.Match(text, "(?i)(NAME|AREF)");
      if (match.Success)
      {
        double x = values[0];
        double y = -values[1];
        return new Tuple<string, Point>("", POINT(x, y));
      }
      return no_anchor;
    }
    /// <summary>
    /// The layer of the output that an Eagle layer number maps to, or "" for none.
    /// </summary>
    internal string MapLayer(string eagle_layer)
    {
      // Matching on the number plus "=" keeps "2" from hitting "21=silk". Eagle layer 21 gives
      // "silk", 51 gives "attr", and any unlisted layer gives "".
      FSharpOption<string> entry = ListModule.TryFind(FuncConvert.FromFunc<string, bool>(e => e.StartsWith(eagle_layer + "=")), LAYER_MAP);
      return entry == null ? "" : entry.Value.Substring(eagle_layer.Length + 1);
    }

    /// <summary>
    /// The description of an item: the pattern with each marker replaced by its prepared text, at
    /// most MAX_ITEM_DESCRIPTION_LEN long with no entity cut in half.
    /// </summary>
    internal string MakeDescription(string pattern, string devset_name, string devset_descr, string device_name, string package_name, string package_descr)
    {
      // Each field is cleaned and escaped before substitution; a marker absent from pattern leaves
      // its field unused.
      string text = ReplaceDevsetNameMarker.Invoke(PrepareDescriptionItem(devset_name)).Invoke(pattern);
      text = ReplaceDevsetDescrMarker.Invoke(PrepareDescriptionItem(devset_descr)).Invoke(text);
      text = ReplaceDeviceNameMarker.Invoke(PrepareDescriptionItem(device_name)).Invoke(text);
      text = ReplacePackageNameMarker.Invoke(PrepareDescriptionItem(package_name)).Invoke(text);
      text = ReplacePackageDescrMarker.Invoke(PrepareDescriptionItem(package_descr)).Invoke(text);
      // If the cut leaves "...&am" at the end, the trailing "&am" is removed, so the result can be
      // shorter than 250.
      if (text.Length > MAX_ITEM_DESCRIPTION_LEN)
        text = Regex.Replace(text.Substring(0, MAX_ITEM_DESCRIPTION_LEN), "&[^;]*$", "");
      return text;
    }

    internal string GetDescription(XElement elem)
    {
      XElement description = elem.Element(xns("description"));
      // An element with no description child yields "".
      return description == null ? "" : description.Value;
    }

    /// <summary>
    /// The point an element stands at, in native units with y turned as the pads are.
    /// </summary>
    internal Rect PointRect(XElement elem, string x, string y)
    {
      // Both edges equal the point, so merging it grows the bounds to include that point.
      double px = GetAttrDoubleNative(x, elem);
      double py = -GetAttrDoubleNative(y, elem);
      return new Rect(px, px, py, py, true);
    }

    /// <summary>
    /// Converts one Eagle library: a package element per package into pack_file, then a device
    /// element per device into dev_file. counts is (files, footprints, devices) so far.
    /// </summary>
    internal Tuple<int, int, int> ConvertEagle(string file, StreamWriter dev_file, StreamWriter pack_file, Tuple<int, int, int> counts)
    {
      // Shows the file being converted before it is loaded, so a file that throws is the one named
      // in the window.
      if (staticStatus != null)
        staticStatus.SetWindowText("Converting " + file);
      // The path is drawing, then library; a missing step throws through GetChldNode.
      XElement library = GetChldNode("library", GetChldNode("drawing", XDocument.Load(file).Root));
      // The number of files already converted; every package and device ID in this file is built
      // from it, so device footprints point to packages of the same file.
      int num = counts.Item1;
      int footprints = 0;
      int devices = 0;
      Dictionary<string, string> package_descrs = new Dictionary<string, string>();
      foreach (XElement package in GetChldNode("packages", library).Elements(xns("package")))
      {
        string name = GetAttr("name", package);
        // Keyed by package name for the device loop below; a duplicated name keeps the later
        // description.
        package_descrs[name] = GetDescription(package);
        List<string> items = new List<string>();
        Rect bounds = new Rect(0.0, 0.0, 0.0, 0.0, false);
        Point designator = NoPoint;
        foreach (XElement elem in package.Elements())
        {
          string kind = elem.Name.LocalName;
          Tuple<string, Point> converted = null;
          // smd, pad and hole produce an item; text produces only a possible anchor. Other kinds
          // reach the layer check below.
          if (kind == "smd")
            converted = ConvertSmd(elem);
          else if (kind == "pad")
            converted = ConvertPad(elem);
          else if (kind == "hole")
            converted = ConvertHole(elem);
          else if (kind == "text")
            converted = ConvertText(elem);
          if (converted != null)
          {
            // Only produced items extend the bounds, and only at their own x and y, not their full
            // size.
            if (converted.Item1 != "")
            {
              items.Add(converted.Item1);
              bounds = MergeBoundRects(bounds, PointRect(elem, "x", "y"));
            }
            // Later NAME texts replace earlier ones, so the last one in the package wins.
            if (converted.Item2.valid)
              designator = converted.Item2;
            continue;
          }
          string layer = MapLayer(GetAttr("layer", elem));
          // Only wires and circles on a mapped layer are kept; everything else, and anything on an
          // unmapped layer, is dropped.
          if (layer == "" || (kind != "wire" && kind != "circle"))
            continue;
          double width = AdjustLineWidth(GetAttrDoubleNative("width", elem), layer);
          if (kind == "wire")
          {
            items.Add(ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, string>>>>>>, Unit, string, string, Tuple<string, double, double, double, double, double>>("<line layer=\"%s\" x1=\"%.2f\" y1=\"%.2f\" x2=\"%.2f\" y2=\"%.2f\" width=\"%.2f\"/>"))
              .Invoke(layer).Invoke(GetAttrDoubleNative("x1", elem)).Invoke(-GetAttrDoubleNative("y1", elem)).Invoke(GetAttrDoubleNative("x2", elem)).Invoke(-GetAttrDoubleNative("y2", elem)).Invoke(width));
            // The bounds cover both end points but not the line width.
            bounds = MergeBoundRects(MergeBoundRects(bounds, PointRect(elem, "x1", "y1")), PointRect(elem, "x2", "y2"));
          }
          else
          {
            items.Add(ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, string>>>>>, Unit, string, string, Tuple<string, double, double, double, double>>("<circle layer=\"%s\" x=\"%.2f\" y=\"%.2f\" radius=\"%.2f\" width=\"%.2f\"/>"))
              .Invoke(layer).Invoke(GetAttrDoubleNative("x", elem)).Invoke(-GetAttrDoubleNative("y", elem)).Invoke(GetAttrDoubleNative("radius", elem)).Invoke(width));
            // Only the centre enters the bounds; the radius does not.
            bounds = MergeBoundRects(bounds, PointRect(elem, "x", "y"));
          }
        }
        // Without a NAME text the designator goes above the package, starting at its left edge.
        if (!designator.valid)
          designator = POINT(bounds.left, bounds.top - DesignatorVerticalShift);
        // The package description fills only the %PACKAGE_DESCR% marker; the user's pattern is
        // used for devices.
        pack_file.Write(ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, string>>>>>>, Unit, string, string, Tuple<string, string, string, double, double, double>>("<package id=\"%s\" name=\"%s\" description=\"%s\" designator_x=\"%.2f\" designator_y=\"%.2f\" designator_len=\"%.2f\">\n"))
          .Invoke(MakeFootprintID(name, num)).Invoke(HTMLCodeSpecialChars(name)).Invoke(MakeDescription("%PACKAGE_DESCR%", "", "", "", name, package_descrs[name])).Invoke(designator.x).Invoke(designator.y).Invoke(DesignatoTextLen));
        foreach (string item in items)
          pack_file.Write(item + "\n");
        pack_file.Write("</package>\n");
        footprints = footprints + 1;
      }
      foreach (XElement devset in GetChldNode("devicesets", library).Elements(xns("deviceset")))
      {
        string devset_name = GetAttr("name", devset);
        // One device element is written per device variant, named by the deviceset name followed
        // by the variant name.
        foreach (XElement device in GetChldNode("devices", devset).Elements(xns("device")))
        {
          string device_name = GetAttr("name", device);
          string package = GetAttr("package", device);
          string package_descr;
          // A package not defined in this file leaves package_descr null, which becomes "" below.
          package_descrs.TryGetValue(package, out package_descr);
          // A device with no package gets an empty footprint; otherwise the ID uses the same num
          // as the packages, so "SO-8" in the first file links to "packSO_8".
          dev_file.Write(ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>, Unit, string, string, Tuple<string, string, string, string>>("<device id=\"%s\" name=\"%s\" footprint=\"%s\" description=\"%s\"/>\n"))
            .Invoke(MakeDeviceID(devset_name + device_name)).Invoke(HTMLCodeSpecialChars(devset_name + device_name)).Invoke(package == "" ? "" : MakeFootprintID(package, num))
            .Invoke(MakeDescription(ItemDescriptionPattern, devset_name, GetDescription(devset), device_name, package, package_descr ?? "")));
          devices = devices + 1;
        }
      }
      // Returns the running totals with this file counted, in the same (files, footprints,
      // devices) order Go unpacks.
      return new Tuple<int, int, int>(counts.Item1 + 1, counts.Item2 + footprints, counts.Item3 + devices);
    }
  }
}
