using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace GalriRel;

// In-memory index of an MSTree2 blob: the arms (one per scan type × polarity), each holding its
// selected-ion bins with their per-segment retention-time axes and product-ion streams.
sealed class Tree
{
    public int Types;
    Arm[] _arms = Array.Empty<Arm>();

    public static Tree Load(Buf r)
    {
        Tree t = new();
        t.ReadHeader(r);
        int types = r.I32();
        // Bounds the count read from the blob, so a corrupt value fails here and does not size the
        // list.
        if (types < 0 || types > 64)
            throw new InvalidDataException("bad scan types");
        // The capacity guess assumes about two polarities per type. The list still grows when a
        // type has more arms.
        List<Arm> arms = new(types * 2);
        for (int i = 0; i < types; i++)
        {
            int scan = r.Scan();
            t.Types |= scan;
            int n = r.I32();
            for (int k = 0; k < n; k++)
                arms.Add(Arm.Read(r, scan, r.Polar()));
        }
        t._arms = arms.ToArray();
        return t;
    }

    void ReadHeader(Buf r)
    {
        // Only the magic and the version are checked; the rest of the header is skipped.
        if (r.I32() != 86)
            throw new InvalidDataException("bad MSTree2");
        int v = r.I32();
        if (v < 1 || v > 5)
            throw new InvalidDataException("bad MSTree2 version " + v);
        // The skips must match the version-dependent layout exactly. Otherwise every later read is
        // misaligned.
        r.SkipStr(); r.SkipStr(); r.SkipStr();
        r.Skip(16);
        if (v >= 5) r.Skip(16);
        if (v >= 2) r.Flag();
        if (v >= 3) r.U8();
    }

    public bool Has(int scan) => (Types & scan) != 0;

    // The distinct polarities of the arms matching a scan type, in order of first appearance
    // (at most three).
    public int[] Polarities(int scan)
    {
        // Three locals instead of a set, so nothing is allocated per call.
        int a = -1, b = -1, c = -1, n = 0; // distinct polarities in order of first appearance
        foreach (Arm arm in _arms)
        {
            if ((arm.Scan & scan) == 0) continue;
            int p = arm.Polar;
            if (p == a || p == b || p == c) continue;
            switch (n)
            {
                // n stays below 3 when the default branch is reached, because the loop stops as
                // soon as n reaches 3.
                case 0: a = p; break; case 1: b = p; break; default: c = p; break;
            }
            if (++n == 3) break;
        }
        return n switch
        {
            0 => Array.Empty<int>(), 1 => new[] { a }, 2 => new[] { a, b }, _ => new[] { a, b, c },
        };
    }

    // The distinct non-zero selected values of all bins of the matching arms, sorted.
    public double[] Selected(int scan)
    {
        HashSet<double> s = new();
        foreach (Arm a in _arms)
        {
            if ((a.Scan & scan) == 0) continue;
            foreach (Bin b in a.Bins)
                if (b.Selected != 0) s.Add(b.Selected);
        }
        return Io.Sorted(s);
    }

    public double[] Masses(int scan, int polar, double precursor)
    {
        HashSet<double> m = new();
        foreach (Arm a in _arms)
        {
            if (!Match(a, scan, polar)) continue;
            foreach (Bin b in a.Bins)
            {
                // Bins with a selected value are skipped when it lies more than 0.05 from the
                // requested precursor.
                if (precursor != 0 && b.Selected != 0 && Math.Abs(b.Selected - precursor) > .05) continue;
                foreach (Mz mz in b.Mz) m.Add(mz.Value);
            }
        }
        return Io.Sorted(m);
    }

    // RT axis of the first matching arm: its TIC axis, else its concatenated segment times.
    public double[] Times(int scan, int polar)
    {
        foreach (Arm a in _arms)
        {
            if (!Match(a, scan, polar)) continue;
            // The TIC axis is preferred over the segment times. Callers that index rows by this
            // axis, such as SpectrumAt and Spectra, rely on the same choice.
            if (a.TicX.Length != 0) return a.TicX;
            double[] t = a.AllRt();
            if (t.Length != 0) return t;
        }
        // Fall back to any polarity of the scan type.
        foreach (Arm a in _arms)
        {
            if ((a.Scan & scan) == 0) continue;
            if (a.TicX.Length != 0) return a.TicX;
            double[] t = a.AllRt();
            if (t.Length != 0) return t;
        }
        return Array.Empty<double>();
    }

    // TIC comes verbatim; everything else is summed from the streams.
    // Returns false when the kind has no source here, leaving x/y empty.
    public bool Chrom(ChromRequest q, out double[] x, out float[] y)
    {
        x = Array.Empty<double>(); y = Array.Empty<float>();
        foreach (Arm a in _arms)
        {
            if (!Match(a, q.ScanType, q.Polarity)) continue;
            // A TIC is taken only from an arm whose slice over the window is non-empty. Otherwise
            // the next matching arm is tried.
            if (q.Kind == ChromKind.Tic) { if (Io.Slice(a.TicX, a.TicY, q.Time, out x, out y)) return true; }
            else if (a.Eic(q, out x, out y)) return true;
        }
        return false;
    }

    public bool Spectrum(int scan, int polar, Window time, bool average, out double[] mz, out float[] y)
    {
        mz = Array.Empty<double>(); y = Array.Empty<float>();
        Bag bag = Bag.Rent();
        int cycles = 0;
        try
        {
            foreach (Arm a in _arms)
                if (Match(a, scan, polar)) cycles += a.Spectrum(time, bag);
            // An empty bag with at least one cycle still goes to Finish, so a window that holds
            // cycles but no peaks gives its empty result from there.
            if (cycles == 0 && bag.N == 0) return false;
            // Averaging divides by the cycles summed over every matching arm. A cycle that two bins
            // of one arm share is counted once.
            if (average && cycles > 1) bag.Scale(1f / cycles);
            return bag.Finish(out mz, out y);
        }
        finally
        {
            Bag.Return(bag);
        }
    }

    public bool SpectrumAt(int scan, int polar, int index, out double[] mz, out float[] y)
    {
        mz = Array.Empty<double>(); y = Array.Empty<float>();
        Bag bag = Bag.Rent();
        try
        {
            foreach (Arm a in _arms)
                if (Match(a, scan, polar) && a.SpectrumAt(index, bag))
                    return bag.Finish(out mz, out y);
        }
        finally
        {
            Bag.Return(bag);
        }
        // No arm holds the row: sum a tight window around the row's time on the RT axis.
        double[] ts = Times(scan, polar);
        // The unsigned compare also rejects negative indexes.
        if ((uint)index >= (uint)ts.Length) return false;
        double t = ts[index];
        // The half-width is 0.49 of the gap to the next row, so the window around one row never
        // reaches the next. Example: rows at 1.00 and 1.02 give w = 0.0098. The last row measures
        // against itself, so it gets the 1e-4 floor.
        double w = ts.Length > 1 ? Math.Max(1e-4, Math.Abs(ts[Math.Min(index + 1, ts.Length - 1)] - t) * .49) : .001;
        return Spectrum(scan, polar, Window.FromMinMax(t - w, t + w), false, out mz, out y);
    }

    // Per-cycle spectra aligned to the RT axis. Returns false when the axis is empty or no row
    // holds a peak.
    public bool Spectra(int scan, int polar, out double[] times, out double[][] mz, out float[][] y)
    {
        times = Times(scan, polar);
        mz = Array.Empty<double[]>(); y = Array.Empty<float[]>();
        if (times.Length == 0) return false;
        foreach (Arm a in _arms)
            if (Match(a, scan, polar) && a.Spectra(times, out mz, out y)) return true;

        // No arm could map the whole axis: assemble every row separately.
        mz = new double[times.Length][]; y = new float[times.Length][];
        bool any = false;
        for (int i = 0; i < times.Length; i++)
        {
            if (SpectrumAt(scan, polar, i, out mz[i], out y[i]) && mz[i].Length != 0) any = true;
            else { mz[i] = Array.Empty<double>(); y[i] = Array.Empty<float>(); }
        }
        return any;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static bool Match(Arm a, int scan, int polar) =>
        (a.Scan & scan) != 0 && (polar == 3 || polar == 2 || a.Polar == polar);

    // ---- the arm: one scan type × one polarity

    sealed class Arm
    {
        public int Scan, Polar;
        public double[] TicX = Array.Empty<double>();
        public float[] TicY = Array.Empty<float>();
        public Bin[] Bins = Array.Empty<Bin>();
        Bin _axis;

        public static Arm Read(Buf r, int scan, int polar)
        {
            Arm a = new() { Scan = scan, Polar = polar };
            // TIC block: n times followed by n intensities.
            int n = r.I32();
            a.TicX = r.Blit<double>(n);
            a.TicY = r.Blit<float>(n);
            int bins = r.I32();
            a.Bins = new Bin[bins];
            for (int i = 0; i < bins; i++)
                a.Bins[i] = Bin.Read(r, r.F64());
            // The axis bin is cached at load, since Bins does not change after Read.
            a._axis = a.Bin0();
            return a;
        }

        // The axis bin: the first one without a selected value, else the first one.
        Bin Bin0()
        {
            foreach (Bin b in Bins)
                if (b.Selected == 0) return b;
            return Bins.Length != 0 ? Bins[0] : null;
        }

        // Concatenate the segment times of the axis bin in blob order.
        public double[] AllRt()
        {
            if (Bins.Length == 0) return Array.Empty<double>();
            Bin b = _axis ?? Bin0();
            if (b == null || b.Segs.Length == 0) return Array.Empty<double>();
            int n = 0;
            foreach (Seg s in b.Segs) n += s.Rt.Length;
            double[] x = GC.AllocateUninitializedArray<double>(n);
            int o = 0;
            foreach (Seg s in b.Segs)
            {
                s.Rt.AsSpan().CopyTo(x.AsSpan(o));
                o += s.Rt.Length;
            }
            return x;
        }

        // An extracted ion trace: the time axis is the segments of the first matching bin, cut to
        // the request window, and every matching bin adds its product ions into a zeroed row.
        public bool Eic(ChromRequest q, out double[] x, out float[] y)
        {
            x = Array.Empty<double>(); y = Array.Empty<float>();
            Seg[] axis = null;
            foreach (Bin b in Bins)
            {
                // A bin is skipped only when it has a selected value, the request names a
                // precursor, and that value lies outside it.
                if (b.Selected != 0 && q.Precursor.HasValue && !q.Precursor.Hit(b.Selected)) continue;
                if (b.Segs.Length != 0) { axis = b.Segs; break; }
            }
            if (axis == null || axis.Length == 0) return false;
            int total = 0;
            foreach (Seg s in axis)
                if (s.Range(q.Time, out _, out _, out int a, out int b)) total += b - a + 1;
            if (total == 0) return false;
            double[] cx = GC.AllocateUninitializedArray<double>(total);
            // This array is zero-initialized, unlike cx, because bins add into it with +=.
            float[] cy = new float[total];
            int o = 0;
            foreach (Seg s in axis)
            {
                if (!s.Range(q.Time, out int c0, out int c1, out int i0, out int i1)) continue;
                int len = i1 - i0 + 1;
                s.Rt.AsSpan(i0, len).CopyTo(cx.AsSpan(o));
                Span<float> dest = cy.AsSpan(o, len);
                foreach (Bin b in Bins)
                {
                    if (b.Selected != 0 && q.Precursor.HasValue && !q.Precursor.Hit(b.Selected)) continue;
                    b.Add(dest, c0, c1, q);
                }
                o += len;
            }
            // Padding runs after the summing, so the added lead and trail points stay at zero
            // intensity.
            Pad(ref cx, ref cy, q.Time);
            x = cx; y = cy;
            return true;
        }

        // Extend the trace with the TIC times inside the window that lie before its first and after
        // its last point; the added points carry zero intensity.
        void Pad(ref double[] x, ref float[] y, Window t)
        {
            if (TicX.Length == 0 || x.Length == 0) return;
            double ta = t.HasValue ? t.Start : TicX[0];
            double tb = t.HasValue ? t.End : TicX[TicX.Length - 1];
            int lead = -1, leadN = 0;
            // The lead scan stops at the trace's first time and counts only TIC times at or after
            // the window start. Example: window 1..5, TIC 0,1,2,3 and trace starting at 3 give
            // lead = 1 and leadN = 2.
            for (int i = 0; i < TicX.Length && TicX[i] < x[0]; i++)
                if (TicX[i] >= ta) { if (lead < 0) lead = i; leadN++; }
            int trail = -1, trailN = 0;
            for (int i = 0; i < TicX.Length; i++)
            {
                if (TicX[i] <= x[x.Length - 1]) continue;
                if (TicX[i] > tb) break;
                if (trail < 0) trail = i;
                trailN++;
            }
            if (leadN == 0 && trailN == 0) return;
            double[] cx = GC.AllocateUninitializedArray<double>(leadN + x.Length + trailN);
            float[] cy = new float[cx.Length];
            if (leadN > 0) { TicX.AsSpan(lead, leadN).CopyTo(cx); }
            x.AsSpan().CopyTo(cx.AsSpan(leadN));
            if (trailN > 0) TicX.AsSpan(trail, trailN).CopyTo(cx.AsSpan(leadN + x.Length));
            // y lands at offset leadN, which leaves the padded points zero.
            y.AsSpan().CopyTo(cy.AsSpan(leadN));
            x = cx; y = cy;
        }

        // Sum every bin over the window into the shared bag; returns the number of distinct cycles
        // summed (for averaging mode).
        public int Spectrum(Window time, Bag bag)
        {
            HashSet<int> cycles = new();
            foreach (Bin b in Bins)
                b.Spectrum(time, bag, cycles);
            return cycles.Count;
        }

        // Row-indexed assembly: the row picks a cycle on the axis bin's segments, then every
        // product ion contributes that cycle. Rows past the segments are matched by TIC time.
        public bool SpectrumAt(int index, Bag bag)
        {
            if (Bins.Length == 0) return false;
            Bin b = _axis ?? Bin0();
            if (b == null || b.Segs.Length == 0) return false;
            int left = index;
            foreach (Seg s in b.Segs)
            {
                // Rows are counted across the segments in blob order, so row index minus earlier
                // segment lengths gives the offset into this segment.
                if (left < s.Rt.Length) { FillCycle(s.First + left, bag); return true; }
                left -= s.Rt.Length;
            }
            // This fallback is reached only for rows beyond the total segment length. Such rows
            // are looked up by their TIC time.
            if ((uint)index < (uint)TicX.Length && b.Segs.Length != 0)
            {
                double t = TicX[index];
                foreach (Seg s in b.Segs)
                {
                    int k = Io.Near(s.Rt, t);
                    if (k >= 0) { FillCycle(s.First + k, bag); return true; }
                }
            }
            return false;
        }

        void FillCycle(int cycle, Bag bag)
        {
            foreach (Bin b in Bins)
                foreach (Mz m in b.Mz)
                    bag.Add(m.Value, m.At(cycle));
        }

        // Per-row spectra over the given axis; rows without a peak get empty arrays.
        public bool Spectra(double[] times, out double[][] mz, out float[][] y)
        {
            mz = Array.Empty<double[]>(); y = Array.Empty<float[]>();
            int n = times.Length;
            if (n == 0 || Bins.Length == 0) return false;
            Bin ax = _axis ?? Bin0();
            if (ax == null || ax.Segs.Length == 0) return false;

            // Per row: the cycle whose time is that row's.
            int[] cyc = new int[n];
            bool[] has = new bool[n];
            // cyc and has must be filled before min and max are taken. Rows left unmapped keep has
            // false and are ignored later.
            if (!MapCycles(n, times, ax, cyc, has)) return false;
            int min = int.MaxValue, max = int.MinValue;
            for (int i = 0; i < n; i++) if (has[i]) { if (cyc[i] < min) min = cyc[i]; if (cyc[i] > max) max = cyc[i]; }
            // When no row is mapped, min stays above max.
            if (min > max) return false;

            // cycle → row scatter table over the mapped cycle range.
            int[] toSpec = new int[max - min + 1];
            Array.Fill(toSpec, -1);
            // If two rows map to one cycle, the later row wins that cycle, and the earlier row
            // stays empty.
            for (int i = 0; i < n; i++) if (has[i]) toSpec[cyc[i] - min] = i;

            // This is a two-pass scatter: counting first sizes each row exactly, and filling then
            // writes without growing the arrays.
            int[] counts = new int[n]; CountPeaks(toSpec, min, counts);
            int[] fill = new int[n];
            double[][] ma = new double[n][]; float[][] ya = new float[n][];
            for (int i = 0; i < n; i++)
            {
                if (counts[i] == 0) { ma[i] = Array.Empty<double>(); ya[i] = Array.Empty<float>(); continue; }
                ma[i] = GC.AllocateUninitializedArray<double>(counts[i]);
                ya[i] = GC.AllocateUninitializedArray<float>(counts[i]);
            }
            FillPeaks(toSpec, min, ma, ya, fill);
            for (int i = 0; i < n; i++)
            {
                // A fill count that differs from the allocated length is handled by Io.Spec.
                // Otherwise, rows with more than one peak are sorted by m/z and their equal masses
                // merged.
                if (fill[i] != ma[i].Length) Io.Spec(ref ma[i], ref ya[i], fill[i]);
                else if (ma[i].Length > 1)
                {
                    Array.Sort(ma[i], ya[i]);
                    Io.Merge(ref ma[i], ref ya[i]);
                }
            }
            mz = ma; y = ya;
            return true;
        }

        // Every axis row → its cycle: the leading segments map rows 1:1, the remaining rows are
        // matched by time to the nearest segment cycle.
        bool MapCycles(int n, double[] times, Bin axis, int[] cycles, bool[] has)
        {
            int row = 0;
            foreach (Seg s in axis.Segs)
            {
                int k = s.Rt.Length;
                // Rows are capped at n, so a segment longer than the remaining axis is cut short.
                if (row + k > n) k = n - row;
                for (int i = 0; i < k; i++) { cycles[row + i] = s.First + i; has[row + i] = true; }
                row += k;
                if (row >= n) return true;
            }
            // With no TIC, a partial mapping is still accepted when at least one row was mapped.
            if (TicX.Length == 0) return row > 0;
            for (int i = row; i < n; i++)
            {
                // Rows past the TIC length use the axis's own time.
                double t = i < TicX.Length ? TicX[i] : times[i];
                foreach (Seg s in axis.Segs)
                {
                    int k = Io.Near(s.Rt, t);
                    if (k >= 0) { cycles[i] = s.First + k; has[i] = true; break; }
                }
            }
            return true;
        }

        void CountPeaks(int[] toSpec, int minC, int[] counts)
        {
            int end = minC + toSpec.Length - 1;
            foreach (Bin b in Bins)
            foreach (Mz m in b.Mz)
                foreach (Frame f in m.Frames)
                    if (f.Dense)
                    {
                        int lo = f.First < minC ? minC : f.First, hi = f.Last > end ? end : f.Last;
                        if (lo > hi) continue;
                        float[] ys = f.Y;
                        int o = f.First;
                        for (int p = lo; p <= hi; p++)
                        {
                            int r = toSpec[p - minC];
                            // Only positive intensities are counted. FillPeaks applies the same
                            // test, so the counts and fills agree.
                            if (r >= 0 && ys[p - o] > 0) counts[r]++;
                        }
                    }
                    else if (f.Cycles != null)
                    {
                        int[] cs = f.Cycles;
                        float[] ys = f.Y;
                        for (int j = 0; j < cs.Length; j++)
                        {
                            int p = cs[j] - minC;
                            // The unsigned compare drops cycles both below min and above max.
                            if ((uint)p >= (uint)toSpec.Length) continue;
                            int r = toSpec[p];
                            if (r >= 0 && ys[j] > 0) counts[r]++;
                        }
                    }
        }

        void FillPeaks(int[] toSpec, int minC, double[][] mza, float[][] ya, int[] fill)
        {
            int end = minC + toSpec.Length - 1;
            foreach (Bin b in Bins)
            foreach (Mz m in b.Mz)
            {
                double v = m.Value;
                foreach (Frame f in m.Frames)
                    if (f.Dense)
                    {
                        int lo = f.First < minC ? minC : f.First, hi = f.Last > end ? end : f.Last;
                        if (lo > hi) continue;
                        float[] ys = f.Y;
                        int o = f.First;
                        for (int p = lo; p <= hi; p++)
                        {
                            int r = toSpec[p - minC];
                            if (r < 0) continue;
                            float val = ys[p - o];
                            if (val <= 0) continue;
                            int d = fill[r]++;
                            mza[r][d] = v;
                            ya[r][d] = val;
                        }
                    }
                    else if (f.Cycles != null)
                    {
                        int[] cs = f.Cycles;
                        float[] ys = f.Y;
                        for (int j = 0; j < cs.Length; j++)
                        {
                            int p = cs[j] - minC;
                            if ((uint)p >= (uint)toSpec.Length) continue;
                            int r = toSpec[p];
                            if (r < 0) continue;
                            float val = ys[j];
                            if (val <= 0) continue;
                            int d = fill[r]++;
                            mza[r][d] = v;
                            ya[r][d] = val;
                        }
                    }
            }
        }
    }

    // One selected-ion bin: the product ions (sorted by m/z), the per-segment retention-time axes
    // in blob order, and the selected value (0 when unselected).
    sealed class Bin
    {
        public double Selected;
        public Mz[] Mz = Array.Empty<Mz>();
        public Seg[] Segs = Array.Empty<Seg>();
        public double[] MzAxis = Array.Empty<double>(); // sorted mz values, parallel binary search

        public static Bin Read(Buf r, double selected)
        {
            Bin b = new() { Selected = selected };
            int n = r.I32();
            b.Mz = new Mz[n];
            b.MzAxis = n <= 0 ? Array.Empty<double>() : GC.AllocateUninitializedArray<double>(n);
            for (int i = 0; i < n; i++)
            {
                double m = r.F64();
                Mz j = Tree.Mz.Read(r, m);
                b.Mz[i] = j;
                b.MzAxis[i] = j.Value;
            }
            // MzAxis and Mz are sorted together, so a binary search on MzAxis indexes into Mz. Add
            // relies on this order.
            Array.Sort(b.MzAxis, b.Mz);
            int segs = r.I32();
            b.Segs = new Seg[segs];
            for (int i = 0; i < segs; i++)
                b.Segs[i] = Seg.Read(r);
            return b;
        }

        // Add the product ions inside the request's product window.
        public void Add(Span<float> dest, int c0, int c1, ChromRequest q)
        {
            if (!q.Product.HasValue || Mz.Length == 0) return;
            double lo = q.Product.Start, hi = q.Product.End;
            // The scan starts at the first ion at or above lo and stops past hi, so the bounds are
            // inclusive.
            int i = Io.LowerBound(MzAxis, lo);
            for (; i < Mz.Length; i++)
            {
                Mz m = Mz[i];
                if (m.Value > hi) break;
                m.Add(dest, c0, c1, q);
            }
        }

        // Sum all product ions over the window-cut cycles of every segment into the shared bag;
        // adds the cycles summed to the set.
        public void Spectrum(Window time, Bag bag, HashSet<int> cycles)
        {
            foreach (Seg s in Segs)
            {
                if (!s.Range(time, out int c0, out int c1, out _, out _)) continue;
                // Cycles are counted per segment even when no ion has any intensity there.
                for (int c = c0; c <= c1; c++) cycles.Add(c);
                foreach (Mz m in Mz)
                    bag.Add(m.Value, m.Sum(c0, c1));
            }
        }
    }

    // One product ion: its collision-energy / fragmentor-voltage frames in recording order.
    sealed class Mz
    {
        public double Value;
        public Frame[] Frames = Array.Empty<Frame>();

        public static Mz Read(Buf r, double mz)
        {
            Mz m = new() { Value = mz };
            int n = r.I32();
            m.Frames = new Frame[n];
            for (int i = 0; i < n; i++)
                m.Frames[i] = Frame.Read(r);
            return m;
        }

        // Add every frame that passes q's collision-energy and fragmentor selectors.
        public void Add(Span<float> y, int c0, int c1, ChromRequest q)
        {
            foreach (Frame f in Frames)
                if (!q.CollisionEnergy.HasValue || q.CollisionEnergy.Hit(f.Ce))
                    if (!q.FragmentorVoltage.HasValue || q.FragmentorVoltage.Hit(f.Fv))
                        f.Add(y, c0, c1);
        }

        public float Sum(int c0, int c1)
        {
            float s = 0;
            foreach (Frame f in Frames) s += f.Sum(c0, c1);
            return s;
        }

        // Summed intensity at one cycle; 0 where no frame holds it.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float At(int cycle)
        {
            float s = 0;
            foreach (Frame f in Frames) s += f.At(cycle);
            return s;
        }
    }

    // One collision energy / fragmentor voltage component. Dense frames cover one contiguous
    // cycle range; sparse ones list their cycles explicitly.
    sealed class Frame
    {
        public double Fv, Ce;
        public bool Dense = true;
        public float[] Y = Array.Empty<float>();
        public int First, Last; // registered cycle range (sparse: first/last listed)
        public int[] Cycles;

        public static Frame Read(Buf r)
        {
            Frame f = new() { Fv = r.F64(), Ce = r.F64() };
            int n = r.I32();
            f.Y = r.Blit<float>(n);
            f.Dense = r.Flag();
            if (!f.Dense)
            {
                f.Cycles = r.Blit<int>(n);
                // For sparse frames First and Last come from the listed cycles, so those cycles
                // are assumed ascending. The binary searches below rely on that.
                if (n > 0) { f.First = f.Cycles[0]; f.Last = f.Cycles[n - 1]; }
            }
            else { f.First = r.I32(); f.Last = r.I32(); }
            return f;
        }

        public void Add(Span<float> dest, int c0, int c1)
        {
            if (c1 < First || c0 > Last) return;
            if (Dense)
            {
                // The overlap is clamped to both ranges, and dest index 0 corresponds to cycle c0.
                int a = c0 > First ? c0 : First, b = c1 < Last ? c1 : Last;
                int n = b - a + 1;
                if (n <= 0) return;
                Io.Add(dest.Slice(a - c0, n), Y.AsSpan(a - First, n));
            }
            else if (Cycles != null)
            {
                int i = Array.BinarySearch(Cycles, c0);
                if (i < 0) i = ~i;
                for (; i < Cycles.Length; i++)
                {
                    int c = Cycles[i];
                    if (c > c1) break;
                    // c lies within [c0, c1], so c - c0 is a valid offset into dest.
                    dest[c - c0] += Y[i];
                }
            }
        }

        public float Sum(int c0, int c1)
        {
            if (c1 < First || c0 > Last) return 0;
            float s = 0;
            if (Dense)
            {
                int a = c0 > First ? c0 - First : 0, b = c1 - First;
                // b is clamped to Y's length, in case Last exceeds First plus that length.
                if (b >= Y.Length) b = Y.Length - 1;
                if (a > b) return 0;
                return Io.Sum(Y.AsSpan(a, b - a + 1));
            }
            if (Cycles != null)
            {
                int i = Array.BinarySearch(Cycles, c0);
                if (i < 0) i = ~i;
                for (; i < Cycles.Length; i++)
                {
                    int c = Cycles[i];
                    if (c > c1) break;
                    s += Y[i];
                }
            }
            return s;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float At(int cycle)
        {
            if (Dense)
            {
                int i = cycle - First;
                // The unsigned compare handles cycles both before First and past the data.
                return (uint)i < (uint)Y.Length ? Y[i] : 0;
            }
            if (Cycles == null) return 0;
            int k = Array.BinarySearch(Cycles, cycle);
            return k >= 0 ? Y[k] : 0;
        }
    }

    // One contiguous acquisition segment: its retention-time axis and where it starts in the
    // run's global cycle numbering.
    sealed class Seg
    {
        public int First;
        public double[] Rt = Array.Empty<double>();

        public static Seg Read(Buf r)
        {
            int n = r.I32();
            // The count comes before First in the blob, but Rt is read last, so this initializer
            // order follows the read order.
            return new() { First = r.I32(), Rt = r.Blit<double>(n) };
        }

        // Cycles of this segment inside the retention window (all of it when unset): [c0..c1]
        // global cycle numbers, [i0..i1] offsets into Rt.
        public bool Range(Window t, out int c0, out int c1, out int i0, out int i1)
        {
            i0 = 0; i1 = Rt.Length - 1;
            c0 = First; c1 = First + i1;
            // An empty segment still sets c1 = First - 1 before returning false.
            if (Rt.Length == 0) return false;
            if (!t.HasValue) return true;
            // The window is clipped to the Rt indexes. A window that misses the segment fails.
            if (!Io.Span(Rt, t.Start, t.End, true, out i0, out i1)) return false;
            c0 = First + i0; c1 = First + i1;
            return true;
        }
    }
}
