/*
 * Builds the two binary test inputs in memory. Tree writes nested scan groups, polarity arms,
 * bins, ions, frames and segments, and Index writes a catalog followed by an optional MRM section
 * and an optional SIM section. Both hand a body to Write, which runs it against a BinaryWriter
 * over a MemoryStream and returns the finished bytes. Both use Str for length-prefixed strings.
 * The record nesting mirrors the output: each collection is written as its count and then its
 * items. Version checks and null checks decide which optional fields appear.
 */
using System.Text;

namespace GalriRel.Tests;

// Writes AcqData/MSTree2.bin and AcqData/MSIndex.bin in the byte layout that Tree.Load and
// MrmIndex.Read read (little-endian; strings are a 7-bit byte count and UTF-8 bytes).
static class SampleFiles
{
    /// <summary>
    /// When Cycles is given, it replaces the First/Last pair with explicit cycle numbers; when
    /// null, the frame is written as a contiguous range starting at First.
    /// </summary>
    public sealed record Frame(float[] Y, int First, int[]? Cycles = null, double Fv = 0, double Ce = 0);
    public sealed record Ion(double Mz, params Frame[] Frames);
    public sealed record Seg(int First, params double[] Rt);
    public sealed record Bin(double Selected, Ion[] Ions, params Seg[] Segs);
    public sealed record Arm(string Polarity, double[] TicX, float[] TicY, params Bin[] Bins);
    public sealed record ScanGroup(string Scan, params Arm[] Arms);

    /// <summary>
    /// A null Last becomes First + Y.Length - 1 when Xy writes the peak.
    /// </summary>
    public sealed record Peak(int Index, int Proto, int First, float[] Y, int? Last = null);
    public sealed record Series(int Polarity, double Precursor, double Product, double Ce, double Fv, params Peak[] Peaks);
    public sealed record Sim(int Channel, double Period, params Peak[] Peaks);
    /// <summary>
    /// A null Cycles writes flag 1 and no cycle list.
    /// </summary>
    public sealed record Cat(int Index, int Proto, int First, int Last, double[] Times, int[]? Cycles = null);

    public static byte[] Tree(int version, params ScanGroup[] groups) => Write(w =>
    {
        // Fixed leading int, written ahead of the version.
        w.Write(86);
        w.Write(version);
        Str(w, "Instrument"); Str(w, "Device"); Str(w, "");
        // Zero block whose width depends on the version: 32 bytes from version 5, 16 below it.
        w.Write(new byte[version >= 5 ? 32 : 16]);
        // Versions 2 and 3 each add one flag byte, so a version-3 or later header carries both.
        if (version >= 2) w.Write((byte)1);
        if (version >= 3) w.Write((byte)0);
        w.Write(groups.Length);
        foreach (ScanGroup g in groups)
        {
            Str(w, g.Scan);
            w.Write(g.Arms.Length);
            foreach (Arm a in g.Arms)
            {
                Str(w, a.Polarity);
                // A single count covers both TIC arrays: TicY gets no length of its own, so it
                // must be as long as TicX or every later field is read at the wrong offset.
                w.Write(a.TicX.Length);
                foreach (double t in a.TicX) w.Write(t);
                foreach (float v in a.TicY) w.Write(v);
                w.Write(a.Bins.Length);
                foreach (Bin b in a.Bins)
                {
                    w.Write(b.Selected);
                    w.Write(b.Ions.Length);
                    foreach (Ion ion in b.Ions)
                    {
                        w.Write(ion.Mz);
                        w.Write(ion.Frames.Length);
                        foreach (Frame f in ion.Frames)
                        {
                            w.Write(f.Fv); w.Write(f.Ce);
                            w.Write(f.Y.Length);
                            foreach (float v in f.Y) w.Write(v);
                            // Flag 1 means a contiguous range, and only First and Last follow;
                            // flag 0 means the cycle list follows, with no count written for it.
                            w.Write((byte)(f.Cycles is null ? 1 : 0));
                            // Last is derived from the value count, e.g. First 10 with 5 values
                            // writes 10 and 14.
                            if (f.Cycles is null) { w.Write(f.First); w.Write(f.First + f.Y.Length - 1); }
                            else foreach (int c in f.Cycles) w.Write(c);
                        }
                    }
                    w.Write(b.Segs.Length);
                    foreach (Seg s in b.Segs)
                    {
                        // The value count comes before First, the reverse of the record's
                        // parameter order.
                        w.Write(s.Rt.Length);
                        w.Write(s.First);
                        foreach (double t in s.Rt) w.Write(t);
                    }
                }
            }
        }
    });

    /// <summary>
    /// A null sim leaves the SIM section out entirely, and an empty mrm leaves out the MRM section;
    /// the two flag bytes below announce which ones follow.
    /// </summary>
    public static byte[] Index(int version, Cat[] catalog, Series[] mrm, Sim[]? sim = null) => Write(w =>
    {
        w.Write(version);
        w.Write(catalog.Length);
        foreach (Cat c in catalog)
        {
            w.Write(c.Index); w.Write(c.Proto); w.Write(c.First); w.Write(c.Last);
            // Same flag rule as frames: 1 means no cycle list follows.
            w.Write((byte)(c.Cycles is null ? 1 : 0));
            // Times carries its own count, but a present Cycles list does not.
            w.Write(c.Times.Length);
            foreach (double t in c.Times) w.Write(t);
            if (c.Cycles is not null) foreach (int k in c.Cycles) w.Write(k);
        }
        Str(w, "method"); Str(w, "");
        w.Write(0.0);
        // From version 2 a second double follows the first.
        if (version >= 2) w.Write(0.0);
        // These presence flags must agree with the sections written below, or the reader looks for
        // a section that isn't there.
        w.Write((byte)(mrm.Length > 0 ? 1 : 0));
        w.Write((byte)(sim is null ? 0 : 1));
        if (mrm.Length > 0)
        {
            w.Write(2); w.Write(1); w.Write(0); // ms level, one protocol, default protocol
            w.Write(mrm.Length);                // scans of the protocol
            w.Write(new byte[16]);
            // mrm.Length is written twice, once as the protocol's scan count and once as the
            // number of series.
            w.Write(mrm.Length);
            foreach (Series s in mrm)
            {
                w.Write(s.Polarity); w.Write(s.Precursor); w.Write(s.Product); w.Write(s.Ce); w.Write(s.Fv);
                Str(w, "");
                Xy(w, s.Peaks);
            }
        }
        if (sim is not null)
        {
            // One SIM group. Its per-channel data is written in passes: all channel numbers, then
            // all periods, then one component per channel.
            w.Write(1);
            w.Write(sim.Length);
            foreach (Sim s in sim) w.Write(s.Channel);
            foreach (Sim s in sim) w.Write(s.Period);
            w.Write(0.0);
            foreach (Sim s in sim)
            {
                // Each channel writes a 1 and an empty name before its component.
                w.Write(1);
                Str(w, "");
                Xy(w, s.Peaks);
            }
        }
    });

    // One component: the peaks, one missing peak record and one dependent, which the reader skips.
    static void Xy(BinaryWriter w, Peak[] peaks)
    {
        // One component, with a 16-byte zero block ahead of its peak list.
        w.Write(1);
        w.Write(new byte[16]);
        w.Write(peaks.Length);
        foreach (Peak p in peaks)
        {
            // A null Last becomes the last index the values cover, e.g. First 3 with 4 values
            // gives 6.
            w.Write(p.Index); w.Write(p.Proto); w.Write(p.First); w.Write(p.Last ?? p.First + p.Y.Length - 1);
            w.Write(p.Y.Length);
            foreach (float v in p.Y) w.Write(v);
        }
        w.Write(1);
        // The missing-peak record's body: 108 zero bytes, an int 2, then 56 zero bytes (2·8 + 40).
        w.Write(new byte[108]); w.Write(2); w.Write(new byte[2 * 8 + 40]);
        // The dependent record: a count of 1 and 32 zero bytes.
        w.Write(1);
        w.Write(new byte[16 + 16]);
    }

    /// <summary>
    /// Str writes a one-byte UTF-8 byte count, not a character count. Below 128 that single byte is
    /// the same as the 7-bit form, and every string written here is that short.
    /// </summary>
    static void Str(BinaryWriter w, string s)
    {
        byte[] b = Encoding.UTF8.GetBytes(s);
        w.Write((byte)b.Length);
        w.Write(b);
    }

    static byte[] Write(Action<BinaryWriter> body)
    {
        using var ms = new MemoryStream();
        // Disposing the writer flushes it and closes ms; ToArray still works on a closed
        // MemoryStream, so the bytes are read after the close.
        using (var w = new BinaryWriter(ms)) body(w);
        return ms.ToArray();
    }
}
