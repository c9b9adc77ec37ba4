/*
 * Finds the one method XML file under a sample folder's AcqData directory and streams it with an
 * XmlReader. It collects enabled scan elements from saved time segments into MRM and SIM target
 * arrays. FilePath picks the file. Parse walks time and scan segments, tracking nesting depth and
 * per-segment settings. ReadScanElement gathers one element's children, and Emit decides which
 * list, if any, receives it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace GalriRel;

public sealed class AcqMethod
{
    public MrmScan[] Mrm = [];
    public SimScan[] Sim = [];

    /// <summary>
    /// Any exception, from a missing folder to malformed XML, becomes a null result.
    /// </summary>
    public static AcqMethod TryLoad(string sampleFolder)
    {
        try { return Load(sampleFolder); }
        catch { return null; }
    }

    public static AcqMethod Load(string sampleFolder)
    {
        var file = FilePath(sampleFolder);
        // FilePath can fall back to an acq.ms file; that format is rejected here, so TryLoad
        // yields null for it.
        if (file.EndsWith("acq.ms", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("acq.ms method");
        var mrm = new List<MrmScan>(64);
        var sim = new List<SimScan>(32);
        // With DTD processing prohibited, a document that declares a DTD throws an XmlException
        // instead of being processed.
        var s = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Prohibit };
        using var fs = File.OpenRead(file);
        using var r = XmlReader.Create(fs, s);
        Parse(r, mrm, sim);
        return new AcqMethod { Mrm = mrm.ToArray(), Sim = sim.ToArray() };
    }

    private static void Parse(XmlReader r, List<MrmScan> mrm, List<SimScan> sim)
    {
        // seg and scan count open timeSegment and scanSegment elements, and their end tags
        // decrement them, so the settings below apply only while inside those elements.
        int seg = 0, scan = 0;
        bool segSaved = true;
        string type = ""; int polar = 0; double sched = 0;
        // ReadText leaves the reader on the node after the element it consumed; more makes the
        // next pass use that node instead of calling Read, which would skip it.
        bool more = false;
        while (more || r.Read())
        {
            more = false;
            if (r.NodeType != XmlNodeType.Element) { if (r.NodeType == XmlNodeType.EndElement && r.LocalName == "scanSegment" && scan > 0) scan--; else if (r.NodeType == XmlNodeType.EndElement && r.LocalName == "timeSegment" && seg > 0) seg--; continue; }
            var n = r.LocalName;
            bool direct = scan > 0;
            if (direct && (n == "scanType" || n == "ionPolarity" || n == "scheduledTime"))
            {
                var v = ReadText(r, ref more);
                if (n == "scanType") type = v;
                else if (n == "ionPolarity") polar = Io.Polar(v);
                else sched = Num(v);
                continue;
            }
            // isDataSaved counts only directly under a time segment, outside any scan segment.
            // Each timeSegment restarts at true, so a segment with isDataSaved false drops every
            // scan element in it.
            if (seg > 0 && scan == 0 && n == "isDataSaved") { segSaved = Flag(ReadText(r, ref more)); continue; }
            if (n == "timeSegment") { seg++; segSaved = true; continue; }
            // Type, polarity and scheduled time reset per scan segment, so each scan element sees
            // only its own segment's values.
            if (n == "scanSegment" && seg > 0) { scan++; type = ""; polar = 0; sched = 0; continue; }
            // ReadScanElement consumes the whole element through a subtree reader, leaving the
            // outer reader on its end tag for the next Read.
            if (n == "scanElement" && scan > 0) ReadScanElement(r, mrm, sim, type, polar, sched, segSaved);
        }
    }
    private static void ReadScanElement(XmlReader r, List<MrmScan> mrm, List<SimScan> sim, string type, int polar, double sched, bool saved)
    {
        bool enabled = true;
        // A missing isEnabled means enabled; otherwise only the exact lowercase text true enables.
        // MoveToElement returns to the element so ReadSubtree starts there.
        if (r.MoveToAttribute("isEnabled")) { enabled = r.Value == "true"; r.MoveToElement(); }
        string name = "", group = ""; double pre = 0, prod = 0, rt = 0, left = 0, right = 0, ce = 0, fv = 0;
        bool istd = false; string isPrimary = null, isPrimaryMrm = null;
        using var sub = r.ReadSubtree();
        sub.Read();
        bool more = false;
        while (more || sub.Read())
        {
            more = false;
            // Only direct children of the scan element are read, and unknown names are skipped
            // before ReadText consumes anything.
            if (sub.NodeType != XmlNodeType.Element || sub.Depth != 1) continue;
            string k = sub.LocalName;
            if (k is not ("compoundName" or "compoundGroup" or "ms1LowMz" or "ms2LowMz" or "retTime" or "leftRTDelta" or "rightRTDelta" or "collisionEnergy" or "fragmentor" or "isISTD" or "isPrimary" or "isPrimaryMRM")) continue;
            string v = ReadText(sub, ref more);
            switch (k)
            {
                case "compoundName": name = v.Trim(); break;
                case "compoundGroup": group = v.Trim(); break;
                case "ms1LowMz": pre = Num(v); break;
                case "ms2LowMz": prod = Num(v); break;
                case "retTime": rt = Num(v); break;
                case "leftRTDelta": left = Num(v); break;
                case "rightRTDelta": right = Num(v); break;
                case "collisionEnergy": ce = Num(v); break;
                case "fragmentor": fv = Num(v); break;
                case "isISTD": istd = Flag(v); break;
                case "isPrimary": isPrimary = v; break;
                case "isPrimaryMRM": isPrimaryMrm = v; break;
            }
        }
        if (saved && enabled)
            Emit(mrm, sim, type, polar, sched, name, group, pre, prod, rt, left, right, ce, fv, istd, isPrimary, isPrimaryMrm);
    }
    private static string ReadText(XmlReader r, ref bool stay)
    {
        if (r.IsEmptyElement) return "";
        var v = r.ReadElementContentAsString();
        stay = true;
        return v;
    }
    private static void Emit(List<MrmScan> mrm, List<SimScan> sim, string type, int polar, double sched, string name, string group,
        double pre, double prod, double rt, double left, double right, double ce, double fv, bool istd, string isPrimary, string isPrimaryMrm)
    {
        if (group.Length == 0) group = "DefaultGroup";
        if (type is "MRM" or "DynamicMRM" or "TriggeredMRM")
        {
            // isPrimary wins when present; otherwise isPrimaryMRM decides, and with both missing
            // the transition counts as primary.
            bool pri = isPrimary != null ? isPrimary.Equals("true", StringComparison.OrdinalIgnoreCase) : isPrimaryMrm == null || isPrimaryMrm.Equals("true", StringComparison.OrdinalIgnoreCase);
            // A zero retention time falls back to the scheduled time and a zero right delta to the
            // left one: retTime 0, scheduledTime 5.2, leftRTDelta 0.5 and rightRTDelta 0 give 5.2
            // with deltas 0.5 and 0.5.
            mrm.Add(new MrmScan(name, group, pre, prod, rt != 0 ? rt : sched, left, right != 0 ? right : left,
                istd, pri, true, ce, fv, polar));
        }
        else if (type is "MS1SIM" or "MS2SIM")
        {
            // MS1SIM takes the first-stage m/z and MS2SIM the second; zero or below, including a
            // missing value, drops the element, as does any other scan type.
            double mz = type == "MS1SIM" ? pre : prod;
            if (mz > 0) sim.Add(new SimScan(name, group, mz, istd, fv, polar));
        }
    }
    private static string FilePath(string folder)
    {
        string dir = Path.Combine(folder, "AcqData");
        if (!Directory.Exists(dir)) throw new InvalidDataException("no AcqData");
        string sub = null;
        foreach (var d in Directory.EnumerateDirectories(dir, "*.m"))
        {
            // Exactly one *.m directory is accepted; none or several throw.
            if (sub != null) throw new InvalidDataException("acq method");
            sub = d;
        }
        if (sub == null) throw new InvalidDataException("acq method");
        string a = Path.Combine(sub, "qqqacqmethod.xml");
        if (File.Exists(a)) return a;
        string b = Path.Combine(sub, "192_1.xml");
        if (File.Exists(b)) return b;
        // After the two fixed names, files are scanned for a case-insensitive name match. The
        // single XML file is used if it is the only one, and acq.ms comes last.
        string only = null; int count = 0;
        foreach (var x in Directory.EnumerateFiles(sub, "*.xml"))
        {
            count++;
            only ??= x;
            var name = Path.GetFileName(x);
            if (name.Equals("qqqacqmethod.xml", StringComparison.OrdinalIgnoreCase) || name.Contains("192_1", StringComparison.OrdinalIgnoreCase)) return x;
        }
        if (count == 1) return only;
        foreach (var m in Directory.EnumerateFiles(sub, "acq.ms")) return m;
        throw new InvalidDataException("no method xml");
    }
    private static bool Flag(string t) => t != null && t.Equals("true", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// The invariant culture makes a decimal point parse the same under any locale; null or
    /// unparsable text gives 0.
    /// </summary>
    private static double Num(string t) => t != null && double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
}
