/*
 * Loads a per-sample index and answers chromatogram, spectrum and time-axis queries from a main
 * tree file plus an optional overlay of MRM and SIM series. TryOpen loads both side by side. A
 * sample opens only when the tree loads; a failed overlay is simply absent. The overlay decodes a
 * catalog of time grids, then MRM and SIM records whose intensity blocks are mapped onto those
 * grids, and bins the resulting series by product mass for lookup. SampleIndex resolves broad
 * scan-type masks to one concrete type, sends MRM and SIM types to the overlay when it holds them,
 * and otherwise falls back to the tree, trying polarities in turn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;

namespace GalriRel
{
    // MRM/SIM overlay read from AcqData/MSIndex.bin.
    internal sealed class MrmIndex
    {
        /// <summary>
        /// Width of the product-mass bins built by Index and probed by Chrom; a product of 184.07
        /// falls in bin round(1840.7) = 1841.
        /// </summary>
        private const double ProdBin = 0.1;
        /// <summary>
        /// Scan codes are single bits tested with bitwise AND against request masks; the SIM and
        /// MRM values match the ones SampleIndex uses.
        /// </summary>
        private const int ScanSim = 2;
        private const int ScanMrm = 256;
        /// <summary>
        /// Polarities are compared by equality, except that PolarAll and PolarCombined in a request
        /// match series of every polarity.
        /// </summary>
        private const int PolarPos = 0;
        private const int PolarNeg = 1;
        private const int PolarAll = 2;
        private const int PolarCombined = 3;
        /// <summary>
        /// Largest precursor difference at which Masses still counts a series as belonging to the
        /// requested precursor.
        /// </summary>
        private const double PrecursorTolerance = 0.05;
        /// <summary>
        /// Decoded series, MRM before SIM, each with X (time) and Y (intensity) arrays of equal
        /// length; the bin maps store positions in this array, so replacing it without rerunning
        /// Index misdirects Chrom.
        /// </summary>
        public ChromSeries[] Series = Array.Empty<ChromSeries>();
        /// <summary>
        /// Gets ScanMrm when the file held MRM records and ScanSim when it held SIM records.
        /// </summary>
        public int Types;

        /// <summary>
        /// Product bin number to positions in Series, kept apart for MRM and SIM and filled only by
        /// Index.
        /// </summary>
        private readonly Dictionary<int, int[]> _mrmBin = new Dictionary<int, int[]>();
        private readonly Dictionary<int, int[]> _simBin = new Dictionary<int, int[]>();
        /// <summary>
        /// Retention-time axis, filled from the catalog during load, or built lazily by Times when
        /// the catalog had no times.
        /// </summary>
        private double[] _axis = Array.Empty<double>();

        /// <summary>
        /// Returns null instead of throwing when the file is absent, unreadable or fails to parse
        /// at any point, so callers treat the overlay as optional.
        /// </summary>
        public static MrmIndex TryLoad(string folder)
        {
            string path = Path.Combine(folder, "AcqData", "MSIndex.bin");
            Buf r;
            try
            {
                r = Buf.File(path);
            }
            catch
            {
                return null;
            }
            if (r == null)
            {
                return null;
            }
            try
            {
                // The instance is returned only after a complete parse; a partly read one is
                // dropped along with the exception.
                var m = new MrmIndex();
                m.Read(r);
                return m;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sections are read in fixed file order; each skip consumes a field that is not kept but
        /// must be passed to reach the next one.
        /// </summary>
        private void Read(Buf r)
        {
            int version = r.I32();
            Dictionary<long, Cat> cat = ReadCat(r);
            r.SkipStr();
            r.SkipStr();
            r.F64();
            // Version 2 and later carry one more double here; reading it only for them keeps older
            // files aligned.
            if (version >= 2)
            {
                r.F64();
            }
            bool hasMrm = r.Flag();
            bool hasSim = r.Flag();
            var list = new List<ChromSeries>(64);
            // MRM records precede SIM records in the stream, so this order must match the file.
            if (hasMrm)
            {
                ReadMrm(r, cat, list);
                Types |= ScanMrm;
            }
            if (hasSim)
            {
                ReadSim(r, cat, list);
                Types |= ScanSim;
            }
            Series = list.ToArray();
            // Binning needs the final Series array, so Index runs only after it is assigned.
            Index();
        }

        // Dedup per-cycle + grid. The grid is a superset (union over all peaks), so a
        // series only needs {first, last, times} to be rebuilt.
        private sealed class Cat
        {
            public double[] Times = Array.Empty<double>();
            public int First, Last;
            public bool Dense;   // times = Times[first..last] contiguous and complete
            public int[] Cycles; // cycle id per point (non-dense only)

            /// <summary>
            /// Maps one peak's intensities onto this entry's time grid and returns equal-length
            /// time and intensity arrays; any empty input gives two empty arrays.
            /// </summary>
            public (double[], float[]) Xy(int first, int last, float[] y)
            {
                if (y == null || y.Length == 0 || Times.Length == 0)
                {
                    return (Array.Empty<double>(), Array.Empty<float>());
                }
                if (Dense)
                {
                    // The peak's first cycle is offset from the grid's First, clamped to 0, and
                    // the length is clipped to what remains. Example: First 10, 100 grid times,
                    // first 15 and 98 intensities give lo 5, and 5 + 98 > 100 clips len to 95,
                    // dropping the last 3 intensities.
                    int lo = first - First;
                    if (lo < 0)
                    {
                        lo = 0;
                    }
                    int len = y.Length;
                    if (lo + len > Times.Length)
                    {
                        len = Times.Length - lo;
                    }
                    if (len <= 0)
                    {
                        return (Array.Empty<double>(), Array.Empty<float>());
                    }
                    // Series built through this branch all share the one Times array, so none of
                    // them may be written to.
                    if (lo == 0 && len == Times.Length)
                    {
                        // The whole grid fits this series' points: share both arrays outright.
                        return (Times, len == y.Length ? y : y.AsSpan(0, len).ToArray());
                    }
                    var x = new double[len];
                    Times.AsSpan(lo, len).CopyTo(x);
                    // With no clipping, the caller's intensity array is handed back as it is.
                    if (len == y.Length)
                    {
                        return (x, y);
                    }
                    var ys = new float[len];
                    y.AsSpan(0, len).CopyTo(ys);
                    return (x, ys);
                }

                // a skips cycles before first from the front and b skips cycles after last from
                // the back, leaving the run a..b. Example: Cycles {2,3,5,8} with first 3 and last
                // 6 gives a 1, b 2 and two points.
                int a = 0;
                while (a < Cycles.Length && Cycles[a] < first)
                {
                    a++;
                }
                int b = Cycles.Length - 1;
                while (b >= a && Cycles[b] > last)
                {
                    b--;
                }
                int n = b - a + 1;
                if (n <= 0)
                {
                    return (Array.Empty<double>(), Array.Empty<float>());
                }
                var t = new double[n];
                var ty = new float[n];
                Times.AsSpan(a, n).CopyTo(t);
                // Only min(n, y.Length) intensities are copied; when the peak holds fewer values
                // than matched cycles, the tail of ty stays 0.
                y.AsSpan(0, Math.Min(n, y.Length)).CopyTo(ty);
                return (t, ty);
            }
        }

        /// <summary>
        /// Reads every catalog entry into a map keyed by its two leading ints and gathers all grid
        /// times into _axis.
        /// </summary>
        private Dictionary<long, Cat> ReadCat(Buf r)
        {
            int n = r.I32();
            var map = new Dictionary<long, Cat>(n);
            var times = new HashSet<double>();
            for (int i = 0; i < n; i++)
            {
                int first = r.I32();
                int last = r.I32();
                var c = new Cat
                {
                    First = r.I32(),
                    Last = r.I32(),
                    Dense = r.Flag()
                };
                int len = r.I32();
                c.Times = r.Blit<double>(len);
                if (!c.Dense)
                {
                    c.Cycles = r.Blit<int>(len);
                }
                // The pair is packed into one long, the first int in the high 32 bits and the
                // second as unsigned low bits; 3 and 7 give 0x0000000300000007. A repeated pair
                // overwrites the earlier entry, and ReadPeak builds its key the same way.
                map[((long)first << 32) | (uint)last] = c;
                foreach (double t in c.Times)
                {
                    // Rounding to 5 decimals makes times equal to that precision collapse into one
                    // axis point.
                    times.Add(Math.Round(t, 5));
                }
            }
            // Once set here, Times returns this catalog axis whenever it is non-empty.
            _axis = Io.Sorted(times);
            return map;
        }

        /// <summary>
        /// Skips header fields, then reads for each protocol a peak count and for each peak one
        /// int, four doubles, a string and that peak's intensity block.
        /// </summary>
        private void ReadMrm(Buf r, Dictionary<long, Cat> cat, List<ChromSeries> list)
        {
            r.I32(); // ms level
            int protocols = r.I32();
            r.I32(); // defaults protocol
            // One 4-byte value per protocol, so the header length depends on the protocol count.
            r.Skip(protocols * 4); // num scans
            r.Skip(16); // mz / rt
            for (int p = 0; p < protocols; p++)
            {
                int peaks = r.I32();
                for (int q = 0; q < peaks; q++)
                {
                    int peak = r.I32();
                    double mz = r.F64();
                    double start = r.F64();
                    double end = r.F64();
                    double ce = r.F64();
                    r.SkipStr();
                    // Values pass to Add by position: the int becomes Polarity and the four
                    // doubles become PrecursorMz, ProductMz, CollisionEnergy and FragmentorVoltage
                    // in read order.
                    Add(list, ScanMrm, peak, mz, start, end, ce, ReadXy(r, cat));
                }
            }
        }

        /// <summary>
        /// Reads n channels, each with an int and a double, then for each channel a list of named
        /// records whose data become SIM series.
        /// </summary>
        private void ReadSim(Buf r, Dictionary<long, Cat> cat, List<ChromSeries> list)
        {
            r.I32();
            int n = r.I32();
            int[] chidx = r.Blit<int>(n);
            double[] period = r.Blit<double>(n);
            r.F64();
            for (int i = 0; i < n; i++)
            {
                // A channel value of 0 or below marks negative polarity; any positive value marks
                // positive.
                int polarity = chidx[i] <= 0 ? PolarNeg : PolarPos;
                int count = r.I32();
                for (int j = 0; j < count; j++)
                {
                    r.SkipStr();
                    // SIM series get no precursor, energy or voltage; the channel's double is
                    // stored as ProductMz, which Index bins and Selected reports.
                    Add(list, ScanSim, polarity, 0, period[i], 0, 0, ReadXy(r, cat));
                }
            }
        }

        // flags + n_xs + n_dependents + xs + dependents
        private (double[], float[]) ReadXy(Buf r, Dictionary<long, Cat> cat)
        {
            // The initialized peaks of all components are concatenated, in stream order, into one
            // series.
            var xs = new List<double>();
            var ys = new List<float>();
            int components = r.I32();
            for (int c = 0; c < components; c++)
            {
                r.Skip(16); // merge / peak_detection flags, mass scale, resolving power
                int inited = r.I32();
                for (int i = 0; i < inited; i++)
                {
                    (double[] x, float[] y) = ReadPeak(r, cat);
                    if (x.Length == 0)
                    {
                        continue;
                    }
                    // Capacity grows to exactly what the next peak needs; xs and ys stay parallel
                    // because Xy always returns arrays of equal length.
                    if (xs.Capacity < xs.Count + x.Length)
                    {
                        xs.Capacity = xs.Count + x.Length;
                        ys.Capacity = ys.Count + y.Length;
                    }
                    xs.AddRange(x);
                    ys.AddRange(y);
                }
                // Missing peaks still occupy the stream and must be skipped to reach the
                // dependents count.
                int missing = r.I32();
                for (int i = 0; i < missing; i++)
                {
                    r.SkipPeak();
                }
                int dependents = r.I32();
                // Each dependent takes 16 bytes, followed by a fixed 16-byte tail.
                r.Skip(dependents * 16 + 16);
            }
            // An empty result makes Add drop the series.
            return xs.Count == 0 ? (Array.Empty<double>(), Array.Empty<float>()) : (xs.ToArray(), ys.ToArray());
        }

        private (double[], float[]) ReadPeak(Buf r, Dictionary<long, Cat> cat)
        {
            int index = r.I32();
            int proto = r.I32();
            int first = r.I32();
            int last = r.I32();
            int n = r.I32();
            // Intensities are read before the catalog lookup so the stream stays aligned even when
            // no entry matches and the peak is dropped.
            var y = r.Blit<float>(n);
            if (!cat.TryGetValue(((long)index << 32) | (uint)proto, out Cat c))
            {
                return (Array.Empty<double>(), Array.Empty<float>());
            }
            return c.Xy(first, last, y);
        }

        /// <summary>
        /// Series whose time array came back empty are never stored, so each series Add keeps has
        /// at least one point.
        /// </summary>
        private static void Add(List<ChromSeries> list, int scan, int polar, double pre, double prod, double ce, double fv, (double[], float[]) xy)
        {
            if (xy.Item1.Length == 0)
            {
                return;
            }
            list.Add(new ChromSeries { ScanType = scan, Polarity = polar, PrecursorMz = pre, ProductMz = prod, CollisionEnergy = ce, FragmentorVoltage = fv, X = xy.Item1, Y = xy.Item2 });
        }

        // Candidates are found by fragment bin, but scoring stays proximity-based
        // so crowded SIM recipes do not become a first-hit lottery.
        private void Index()
        {
            // Each series goes to the SIM map when its ScanType is exactly ScanSim, otherwise to
            // the MRM map, in the bin given by its product divided by ProdBin and rounded.
            var mrmTmp = new Dictionary<int, List<int>>();
            var simTmp = new Dictionary<int, List<int>>();
            for (int i = 0; i < Series.Length; i++)
            {
                ChromSeries s = Series[i];
                Dictionary<int, List<int>> map = s.ScanType == ScanSim ? simTmp : mrmTmp;
                int bin = (int)Math.Round(s.ProductMz / ProdBin);
                if (!map.TryGetValue(bin, out List<int> l))
                {
                    l = new List<int>();
                    map[bin] = l;
                }
                l.Add(i);
            }
            // Lists are turned into arrays so the lookup maps hold compact position arrays.
            Fill(_mrmBin, mrmTmp);
            Fill(_simBin, simTmp);
        }

        /// <summary>
        /// dest is cleared first, so a repeated call replaces the bins rather than merging them.
        /// </summary>
        private static void Fill(Dictionary<int, int[]> dest, Dictionary<int, List<int>> src)
        {
            dest.Clear();
            foreach (KeyValuePair<int, List<int>> kv in src)
            {
                dest[kv.Key] = kv.Value.ToArray();
            }
        }

        public bool Has(int scan) => (Types & scan) != 0;

        /// <summary>
        /// Distinct polarity codes of series matching scan, in the order they first appear in
        /// Series.
        /// </summary>
        public int[] Polarities(int scan)
        {
            var seen = new HashSet<int>();
            var q = new List<int>(2);
            foreach (ChromSeries s in Series)
            {
                if ((s.ScanType & scan) != 0 && seen.Add(s.Polarity))
                {
                    q.Add(s.Polarity);
                }
            }
            return q.ToArray();
        }

        // Product-mass axis, optionally limited to series near one precursor.
        public double[] Masses(int scan, int polar, double precursor)
        {
            var z = new HashSet<double>();
            foreach (ChromSeries s in Of(scan, polar))
            {
                // A zero precursor argument disables the filter, and series with zero PrecursorMz,
                // such as SIM series, always pass. Example: precursor 300.10 keeps a series at
                // 300.14 and drops one at 300.16.
                if (precursor != 0 && s.PrecursorMz != 0 && Math.Abs(s.PrecursorMz - precursor) > PrecursorTolerance)
                {
                    continue;
                }
                z.Add(s.ProductMz);
            }
            return Io.Sorted(z);
        }

        // Quad-1 selections — the precursors of the methodology's inclusion masks.
        public double[] Selected(int scan)
        {
            // Takes the precursor when set, else the product, so SIM series contribute their
            // stored channel value; the set collapses duplicates.
            var z = new HashSet<double>();
            foreach (ChromSeries s in Series)
            {
                if ((s.ScanType & scan) == 0)
                {
                    continue;
                }
                if (s.PrecursorMz != 0)
                {
                    z.Add(s.PrecursorMz);
                }
                else if (s.ProductMz != 0)
                {
                    z.Add(s.ProductMz);
                }
            }
            return Io.Sorted(z);
        }

        // Precursor/product identities for matching the injected .m recipe.
        public MrmIon[] Ions()
        {
            // Matches are counted first so the array is sized exactly; the test is equality, so a
            // series is included only when its ScanType is ScanMrm itself.
            int m = 0;
            foreach (ChromSeries s in Series)
            {
                if (s.ScanType == ScanMrm)
                {
                    m++;
                }
            }
            var q = new MrmIon[m];
            int n = 0;
            foreach (ChromSeries s in Series)
            {
                if (s.ScanType == ScanMrm)
                {
                    q[n++] = new MrmIon(s.PrecursorMz, s.ProductMz, s.Polarity);
                }
            }
            return q;
        }

        // Full MRM/SIM RT axis, shared by every scan type of the overlay.
        public double[] Times(int scan)
        {
            // The catalog axis is returned for any scan argument, and it is the stored array
            // itself, not a copy.
            if (_axis.Length != 0)
            {
                return _axis;
            }
            // Without catalog times, the axis is built from the X arrays of series matching scan.
            var b = new List<double>();
            foreach (ChromSeries s in Series)
            {
                if ((s.ScanType & scan) != 0 && s.X != null)
                {
                    b.AddRange(s.X);
                }
            }
            // The built axis is cached, so the scan of the first call decides the axis that every
            // later call sees.
            return _axis = Io.Unique(b);
        }

        // Every transition of the prepared recipe can be read from the index,
        // not only fragments having a standalone chromatogram file.
        public bool Chrom(ChromRequest q, out double[] x, out float[] y)
        {
            x = Array.Empty<double>();
            y = Array.Empty<float>();
            // The lowest Score value wins; on ties the first series met is kept.
            ChromSeries best = null;
            double bestScore = double.MaxValue;
            if (q.Product.HasValue)
            {
                // SIM bins are used only when the request names SIM without MRM; any request with
                // the MRM bit searches the MRM bins.
                Dictionary<int, int[]> map = ((q.ScanType & ScanSim) != 0 && (q.ScanType & ScanMrm) == 0) ? _simBin : _mrmBin;
                // Floor and ceiling widen the probed range to every bin a product inside the
                // window can round to; a window of 184.05 to 184.15 probes bins 1840 through 1842.
                int b0 = (int)Math.Floor(q.Product.Start / ProdBin);
                int b1 = (int)Math.Ceiling(q.Product.End / ProdBin);
                for (int b = b0; b <= b1; b++)
                {
                    if (map.TryGetValue(b, out int[] v))
                    {
                        foreach (int i in v)
                        {
                            Score(q, Series[i], ref best, ref bestScore);
                        }
                    }
                }
            }
            else
            {
                // Without a product window, every series of the scan type and polarity is scored.
                foreach (ChromSeries s in Of(q.ScanType, q.Polarity))
                {
                    Score(q, s, ref best, ref bestScore);
                }
            }
            // The winner is cut to the request's time window by Io.Slice; with no winner the
            // result is false and both outputs stay empty.
            return best != null && Io.Slice(best.X, best.Y, q.Time, out x, out y);
        }

        /// <summary>
        /// Filters first, then a distance; a series failing any filter leaves best unchanged.
        /// </summary>
        private static void Score(ChromRequest q, ChromSeries s, ref ChromSeries best, ref double score)
        {
            if ((s.ScanType & q.ScanType) == 0)
            {
                return;
            }
            if (q.Polarity != PolarCombined && q.Polarity != PolarAll && s.Polarity != q.Polarity)
            {
                return;
            }
            // A series with no precursor (PrecursorMz 0) is never rejected by the precursor
            // window.
            if (q.Precursor.HasValue && s.PrecursorMz > 0 && !q.Precursor.Hit(s.PrecursorMz))
            {
                return;
            }
            if (q.Product.HasValue && !q.Product.Hit(s.ProductMz))
            {
                return;
            }
            if (q.CollisionEnergy.HasValue && !q.CollisionEnergy.Hit(s.CollisionEnergy))
            {
                return;
            }
            if (q.FragmentorVoltage.HasValue && !q.FragmentorVoltage.Hit(s.FragmentorVoltage))
            {
                return;
            }
            // Product distance dominates and precursor distance counts at one hundredth. Example:
            // product off by 0.02 and precursor off by 0.5 scores 0.025, beating a series off by
            // 0.03 in product alone. With neither window set, every passing series scores 0 and
            // the first one wins.
            double d = 0;
            if (q.Product.HasValue)
            {
                d += Math.Abs(s.ProductMz - q.Product.Center);
            }
            if (q.Precursor.HasValue && s.PrecursorMz > 0)
            {
                d += Math.Abs(s.PrecursorMz - q.Precursor.Center) * 0.01;
            }
            // Strict less-than keeps the earlier series on equal scores.
            if (d < score)
            {
                score = d;
                best = s;
            }
        }

        /// <summary>
        /// Each series of the scan type and polarity adds one peak: its product m/z paired with the
        /// sum of its intensities inside the time window.
        /// </summary>
        public bool Spectrum(int scan, int polar, Window time, bool average, out double[] mz, out float[] y)
        {
            mz = Array.Empty<double>();
            y = Array.Empty<float>();
            // The bag is pooled; the finally block hands it back on every path, including the
            // early false.
            var bag = Bag.Rent();
            int n = 0;
            try
            {
                foreach (ChromSeries s in Of(scan, polar))
                {
                    if (s.X == null || s.X.Length == 0)
                    {
                        continue;
                    }
                    if (!Io.Slice(s.X, s.Y, time, out double[] xs, out float[] ys) || ys.Length == 0)
                    {
                        continue;
                    }
                    // A series whose window sum is zero is left out of the spectrum.
                    float t = Io.Sum(ys);
                    if (t == 0)
                    {
                        continue;
                    }
                    // n tracks the longest sliced series and serves below as the cycle count.
                    n = Math.Max(n, ys.Length);
                    bag.Add(s.ProductMz, t);
                }
                if (bag.N == 0)
                {
                    return false;
                }
                // Averaging divides the summed intensities by the number of cycles in the window,
                // which is the largest point count of any single series.
                if (average && n > 1)
                {
                    // With 12 points in the longest slice, each summed intensity is multiplied by
                    // 1/12.
                    bag.Scale(1f / n);
                }
                return bag.Finish(out mz, out y);
            }
            finally
            {
                Bag.Return(bag);
            }
        }

        /// <summary>
        /// index is a position on Times(scan); the unsigned compare rejects negative values as well
        /// as values past the end.
        /// </summary>
        public bool SpectrumAt(int scan, int index, [NotNullWhen(true)] out double[] mz, [NotNullWhen(true)] out float[] y)
        {
            mz = Array.Empty<double>();
            y = Array.Empty<float>();
            double[] t = Times(scan);
            if ((uint)index >= (uint)t.Length)
            {
                return false;
            }
            // The same axis is passed on, so the tolerance is measured on the grid the index came
            // from.
            return SpectrumAtTime(scan, t[index], t, out mz, out y);
        }

        // All product series at the global acquisition cycle nearest to rt.
        public bool SpectrumAtTime(int scan, double rt, [NotNullWhen(true)] out double[] mz, [NotNullWhen(true)] out float[] y)
        {
            // The matching tolerance is derived from the overlay's full axis for this scan type.
            return SpectrumAtTime(scan, rt, Times(scan), out mz, out y);
        }

        private bool SpectrumAtTime(int scan, double rt, double[] t, out double[] mz, out float[] y)
        {
            mz = Array.Empty<double>();
            y = Array.Empty<float>();
            // Grid positions are uneven; never bridge an absent cycle into a neighboring
            // point, or a caller can label that real cycle with the wrong RT.
            double max = 0.01;
            // Tolerance is 0.49 of the gap from the nearest grid point to the next, never below
            // 0.01. Example: points 5.00 and 5.04 give 0.0196; a gap of 0.01 gives 0.0049, raised
            // to 0.01. At the last grid point it stays 0.01.
            if (t.Length > 1)
            {
                int near = Io.Near(t, rt);
                if (near >= 0 && near + 1 < t.Length)
                {
                    max = Math.Max(max, Math.Abs(t[near + 1] - t[near]) * 0.49);
                }
            }
            var bag = Bag.Rent();
            try
            {
                // Series are walked directly rather than through Of, so every polarity of the scan
                // type contributes.
                foreach (ChromSeries s in Series)
                {
                    if ((s.ScanType & scan) == 0 || s.X == null || s.X.Length == 0)
                    {
                        continue;
                    }
                    int i = Io.Near(s.X, rt);
                    // A series with no point within tolerance of rt is skipped rather than given
                    // its nearest value.
                    if (i < 0 || Math.Abs(s.X[i] - rt) > max)
                    {
                        continue;
                    }
                    // One peak per series: its product m/z and the intensity at the matched cycle.
                    bag.Add(s.ProductMz, s.Y[i]);
                }
                return bag.Finish(out mz, out y);
            }
            finally
            {
                Bag.Return(bag);
            }
        }

        /// <summary>
        /// Builds one spectrum per axis time, with empty arrays where no series lands, so mz and y
        /// stay aligned with times.
        /// </summary>
        public bool Spectra(int scan, out double[] times, out double[][] mz, out float[][] y)
        {
            // times is the array returned by Times, which can be the cached axis itself.
            times = Times(scan);
            mz = Array.Empty<double[]>();
            y = Array.Empty<float[]>();
            int n = times.Length;
            if (n == 0)
            {
                return false;
            }
            mz = new double[n][];
            y = new float[n][];
            bool any = false;
            for (int i = 0; i < n; i++)
            {
                if (SpectrumAtTime(scan, times[i], times, out mz[i], out y[i]) && mz[i].Length != 0)
                {
                    any = true;
                }
                else
                {
                    mz[i] = Array.Empty<double>();
                    y[i] = Array.Empty<float>();
                }
            }
            // True when at least one cycle produced peaks.
            return any;
        }

        // Exact polarity, or every series when the request spans both polarities.
        private IEnumerable<ChromSeries> Of(int scan, int polar)
        {
            // Filtering is lazy and runs as the caller enumerates.
            foreach (ChromSeries s in Series)
            {
                if ((s.ScanType & scan) == 0)
                {
                    continue;
                }
                if (polar != PolarCombined && polar != PolarAll && s.Polarity != polar)
                {
                    continue;
                }
                yield return s;
            }
        }
    }

    // One index per sample folder: the main tree file plus the optional MRM/SIM overlay.
    public sealed class SampleIndex
    {
        /// <summary>
        /// Path of the main tree file relative to the sample folder; FilePath joins the two.
        /// </summary>
        private const string File = "AcqData/MSTree2.bin";
        private const int ScanMs1 = 1;
        private const int ScanSim = 2;
        private const int ScanFull = 4;
        private const int ScanMrm = 256;
        /// <summary>
        /// AnyScan equals AnySpectrum | AnySelector; these three broad masks are the values Pick
        /// resolves.
        /// </summary>
        private const int AnySpectrum = 15;
        private const int AnySelector = 7936;
        private const int AnyScan = 7951;
        /// <summary>
        /// Union of the tree's and the overlay's scan bits, fixed when the index is opened.
        /// </summary>
        public int ScanTypes;
        /// <summary>
        /// Sample folder passed to TryOpen; inside the class this field hides System.IO.Path.
        /// </summary>
        public string Path;
        private Tree _tree;
        /// <summary>
        /// Null when the overlay file is missing or fails to load.
        /// </summary>
        private MrmIndex _mrm;

        /// <summary>
        /// Instances come only from TryOpen.
        /// </summary>
        private SampleIndex()
        {
        }

        public static bool Exists(string sampleFolder)
        {
            // Any exception from building the path or querying the file system reports false.
            try
            {
                // Reject a missing file and the zero-byte state of an aborted writer.
                var info = new FileInfo(FilePath(sampleFolder));
                return info.Exists && info.Length > 0;
            }
            catch
            {
                return false;
            }
        }

        public static string FilePath(string sampleFolder)
        {
            // Fully qualified because the instance field Path hides System.IO.Path here.
            return System.IO.Path.Combine(sampleFolder, File);
        }

        // Throwing entry for consumers that already probed Exists(). It opens both
        // files in parallel — the tree plus the MRM overlay.
        public static SampleIndex Open(string sampleFolder)
        {
            // Same result as TryOpen, except that a null becomes an InvalidOperationException.
            SampleIndex s = TryOpen(sampleFolder);
            if (s == null)
            {
                throw new InvalidOperationException("Cannot open indexed sample: " + sampleFolder);
            }
            return s;
        }

        public static SampleIndex TryOpen(string sampleFolder)
        {
            string path = FilePath(sampleFolder);
            Tree tree = null;
            MrmIndex mrm = null;
            // Each lambda writes only its own local and catches its own exceptions, and
            // Parallel.Invoke returns after both finish, so the reads below see both results.
            Parallel.Invoke(
                () =>
                {
                    try
                    {
                        Buf r = Buf.File(path);
                        if (r != null)
                        {
                            tree = Tree.Load(r);
                        }
                    }
                    catch
                    {
                        tree = null;
                    }
                },
                () =>
                {
                    try
                    {
                        mrm = MrmIndex.TryLoad(sampleFolder);
                    }
                    catch
                    {
                        mrm = null;
                    }
                });
            // A missing or broken tree fails the open even if the overlay loaded; a missing
            // overlay does not.
            if (tree == null)
            {
                return null;
            }
            // Overlay bits count only when the overlay loaded.
            return new SampleIndex
            {
                Path = sampleFolder,
                _tree = tree,
                _mrm = mrm,
                ScanTypes = tree.Types | (mrm?.Types ?? 0)
            };
        }

        /// <summary>
        /// True when any bit of type is present.
        /// </summary>
        public bool Has(int type) => (ScanTypes & type) != 0;

        public bool TryExtract(ChromRequest request, out double[] x, out float[] y)
        {
            x = Array.Empty<double>();
            y = Array.Empty<float>();
            if (request == null)
            {
                return false;
            }
            // AllIons requests always go to the tree; other MRM or SIM requests try the overlay
            // first and fall back to the tree when it finds no match.
            if (request.Kind != ChromKind.AllIons && _mrm != null && IsMrmSim(request.ScanType) && _mrm.Chrom(request, out x, out y))
            {
                return true;
            }
            return _tree != null && _tree.Chrom(request, out x, out y);
        }

        public bool TryExtract(SpectrumRequest request, out double[] mz, out float[] intensity)
        {
            mz = Array.Empty<double>();
            intensity = Array.Empty<float>();
            if (request == null)
            {
                return false;
            }
            // Broad masks are resolved to one concrete type before routing.
            int ms = Pick(request.ScanType);
            // A SIM segment may be rejected by the main index even though the
            // dataset contains SIM series, so the overlay is asked first.
            if (_mrm != null && IsMrmSim(ms) && _mrm.Spectrum(ms, request.Polarity, request.Time, request.Average, out mz, out intensity))
            {
                return true;
            }
            return _tree != null && _tree.Spectrum(ms, request.Polarity, request.Time, request.Average, out mz, out intensity);
        }

        /// <summary>
        /// Number of points on the axis that Times picks for the type.
        /// </summary>
        public int Count(int scanType)
        {
            return Times(scanType).Length;
        }

        public double TimeAt(int scanType, int index)
        {
            double[] t = Times(scanType);
            // An index outside the axis yields 0 rather than throwing.
            return (uint)index >= (uint)t.Length ? 0 : t[index];
        }

        public int IndexAt(int scanType, double time)
        {
            // Position on the same axis that Count and TimeAt use.
            return Io.Near(Times(scanType), time);
        }

        public bool SpectrumAt(int scanType, int index, [NotNullWhen(true)] out double[] mz, [NotNullWhen(true)] out float[] intensity)
        {
            mz = Array.Empty<double>();
            intensity = Array.Empty<float>();
            int ms = Pick(scanType);
            // When the overlay owns the type, its answer is final and the tree is not consulted.
            if (_mrm != null && IsMrmSim(ms) && _mrm.Has(ms))
            {
                return _mrm.SpectrumAt(ms, index, out mz, out intensity);
            }
            // The index is checked against the first non-empty polarity axis, while each
            // polarity's own tree grid serves the lookup.
            double[] t = Times(ms);
            if ((uint)index >= (uint)t.Length)
            {
                return false;
            }
            if (_tree == null)
            {
                return false;
            }
            // Tree grids are per polarity; try each polarity in turn.
            foreach (int p in Io.PolarTry)
            {
                // A polarity that yields no peaks moves on to the next in Io.PolarTry order.
                if (_tree.SpectrumAt(ms, p, index, out mz, out intensity) && mz.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public bool Spectra(int scanType, out double[] times, out double[][] mz, out float[][] intensity)
        {
            times = Array.Empty<double>();
            mz = Array.Empty<double[]>();
            intensity = Array.Empty<float[]>();
            int ms = Pick(scanType);
            // Routed like SpectrumAt: the overlay's result is final when it owns the type.
            if (_mrm != null && IsMrmSim(ms) && _mrm.Has(ms))
            {
                return _mrm.Spectra(ms, out times, out mz, out intensity);
            }
            if (_tree == null)
            {
                return false;
            }
            foreach (int p in Io.PolarTry)
            {
                // A polarity is accepted only if at least one of its spectra has peaks.
                if (_tree.Spectra(ms, p, out times, out mz, out intensity) && HasPeaks(mz))
                {
                    return true;
                }
            }
            return false;
        }

        // Format-direct data access for tools that need selector metadata rather than TIC.
        public ChromSeries[] MrmSimSeries()
        {
            // Returns the overlay's own Series array, so edits to it affect later overlay queries.
            return _mrm?.Series ?? Array.Empty<ChromSeries>();
        }

        public MrmIon[] MrmTransitions()
        {
            // Only series whose type is exactly MRM are listed; empty when there is no overlay.
            return _mrm?.Ions() ?? Array.Empty<MrmIon>();
        }

        // Polarities actually present — never assume a polarity ordering.
        public int[] Polarities(int type)
        {
            // The type is used as given, without Pick, so a broad mask reaches the overlay only
            // when IsMrmSim accepts it.
            if (_mrm != null && IsMrmSim(type) && _mrm.Has(type))
            {
                return _mrm.Polarities(type);
            }
            return _tree?.Polarities(type) ?? Array.Empty<int>();
        }

        // Product-mass axis for a scan type, optionally limited to one precursor.
        public double[] Masses(int type, int polarity, double precursorMz = 0)
        {
            // Same routing; a precursorMz of 0 means no precursor filter in the overlay.
            if (_mrm != null && IsMrmSim(type) && _mrm.Has(type))
            {
                return _mrm.Masses(type, polarity, precursorMz);
            }
            return _tree?.Masses(type, polarity, precursorMz) ?? Array.Empty<double>();
        }

        // Precursor m/z of every selected window of a scan type (Quad-1 selections).
        public double[] IonsOfInterest(int type)
        {
            // The overlay reports each series' precursor or, when that is 0, its product value.
            if (_mrm != null && IsMrmSim(type) && _mrm.Has(type))
            {
                return _mrm.Selected(type);
            }
            return _tree?.Selected(type) ?? Array.Empty<double>();
        }

        public void Dispose()
        {
        }

        // The overlay's axis when it owns the type, else the first non-empty
        // per-polarity axis of the tree.
        private double[] Times(int scanType)
        {
            // A broad mask is resolved first, so the axis belongs to one concrete type.
            int ms = Pick(scanType);
            // An overlay with an empty axis falls through to the tree.
            if (_mrm != null && IsMrmSim(ms) && _mrm.Has(ms))
            {
                double[] t = _mrm.Times(ms);
                if (t.Length > 0)
                {
                    return t;
                }
            }
            if (_tree == null)
            {
                return Array.Empty<double>();
            }
            // Polarities are tried in Io.PolarTry order, and the first non-empty axis wins.
            foreach (int p in Io.PolarTry)
            {
                double[] t = _tree.Times(ms, p);
                if (t.Length > 0)
                {
                    return t;
                }
            }
            return Array.Empty<double>();
        }

        // Broad masks are not spectrum kinds; resolve them to the first concrete
        // kind the sample holds, and keep any granular kind as it is.
        private int Pick(int t)
        {
            // Values other than the three masks pass through unchanged, even if the sample lacks
            // them. Preference runs MS1, full, SIM, MRM: AnyScan on a sample holding only SIM and
            // MRM returns ScanSim, and a sample holding none of the four gets the mask back.
            if (t != AnyScan && t != AnySpectrum && t != AnySelector)
            {
                return t;
            }
            if (Has(ScanMs1))
            {
                return ScanMs1;
            }
            if (Has(ScanFull))
            {
                return ScanFull;
            }
            if (Has(ScanSim))
            {
                return ScanSim;
            }
            if (Has(ScanMrm))
            {
                return ScanMrm;
            }
            return t;
        }

        // Only types the MRM/SIM overlay actually owns. MS1 is in the tree,
        // so it must never be redirected to the overlay.
        private static bool IsMrmSim(int t)
        {
            // 256 and 2|256 go to the overlay; 15 (AnySpectrum) and 7951 (AnyScan) carry the MS1
            // bit and do not; 7936 (AnySelector) carries the MRM bit without MS1, so it does.
            return (t & (ScanMrm | ScanSim)) != 0 && (t & ScanMs1) == 0;
        }

        /// <summary>
        /// A null outer array and null or empty inner arrays all count as no peaks.
        /// </summary>
        private static bool HasPeaks(double[][] mz)
        {
            if (mz == null)
            {
                return false;
            }
            foreach (double[] a in mz)
            {
                if (a != null && a.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
