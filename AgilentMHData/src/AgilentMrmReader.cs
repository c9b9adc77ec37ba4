// AgilentMHData - AgilentMrmReader.cs
// Transition lists for SIM and MRM acquisitions of Agilent .d folders.
// Transitions are loaded once per sample via AgilentIndexedDataCache.GetTransitions ->
// LoadMrmTransitions -> ReadMrmTransitions / ReadSimIons (or the ScanInfo /
// acqmeth.txt fallbacks inside LoadMrmTransitions).
using GalriRel;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Exceptions;
using Valrebex.Shared.Core.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace AgilentMHData
{
    /// <summary>
    /// Resolves a sample's transition list from several sources in priority order. MRM and SIM
    /// entries come from the acquisition method first. Scan-info SIM ions come next, and SIM masses
    /// parsed from acqmeth.txt come last, each later source consulted only when the earlier ones
    /// yielded nothing.
    /// </summary>
    public static class AgilentMrmReader
    {
        private const string DataFileExtension = ".d";

        /// <summary>
        /// Only a directory holding an AcqData subdirectory qualifies; a path naming a regular file
        /// returns false because Directory.Exists is false for files.
        /// </summary>
        public static bool IsMassHunterDataFile(string filePath) 
        {
            if (!Directory.Exists(filePath))
                return false;

            return Directory.Exists(Path.Combine(filePath, "AcqData"));
        }

        /// <summary>
        /// A path that is not a data folder yields an empty list rather than an exception, but a
        /// valid folder lacking indexed data throws MissingIndexedDataException. The loader is
        /// handed to the cache as a delegate, so when it runs is decided by GetTransitions.
        /// </summary>
        public static IReadOnlyList<AgilentMrmTransition> GetMrmTransitions(string dataFilePath)
        {
            if (!IsMassHunterDataFile(dataFilePath))
                return Array.Empty<AgilentMrmTransition>();

            IndexedDataConverter.EnsureMsScanBinValid(dataFilePath);

            if (!IndexedDataConverter.HasIndexedDataForSample(dataFilePath))
                throw new MissingIndexedDataException(dataFilePath);

            return AgilentIndexedDataCache.GetTransitions(dataFilePath, LoadMrmTransitions);
        }

        /// <summary>
        /// A failure while reading the method is logged and falls through to the later sources. A
        /// failure anywhere else, such as obtaining the data access, is logged and still tries the
        /// text file when nothing was collected, so the caller gets a possibly empty list instead
        /// of an exception.
        /// </summary>
        private static IReadOnlyList<AgilentMrmTransition> LoadMrmTransitions(string dataFilePath)
        {
            var transitions = new List<AgilentMrmTransition>();

            try
            {
                // Fetched before the method is read because the scan-info fallback needs it; if
                // this throws, control goes straight to the outer catch and only acqmeth.txt is
                // tried.
                var dataAccess = AgilentIndexedDataCache.GetDataAccess(dataFilePath);

                try
                {
                    var acqMethod = AcqMethod.TryLoad(dataFilePath);
                    if (acqMethod is not null)
                    {
                        // Both readers are lazy iterators, so an exception raised while
                        // enumerating segments surfaces inside AddRange and is caught by the inner
                        // handler; entries already added before the throw remain in the list.
                        transitions.AddRange(ReadMrmTransitions(acqMethod));
                        transitions.AddRange(ReadSimIons(acqMethod));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(
                        $"Acquisition method not available for {dataFilePath}: {ex.Message}");
                }

                // All-or-nothing: method-based transitions are never merged with scan-info SIM
                // ions, which are used only when the method produced none at all.
                if (transitions.Count == 0)
                    transitions.AddRange(ReadSimIonsFromScanInfo(dataAccess));

                if (transitions.Count == 0)
                    transitions.AddRange(ReadSimIonsFromAcqMethTxt(dataFilePath));

                return transitions;
            }
            catch (Exception ex)
            {
                Console.WriteLine(
                    $"Error reading Agilent transitions from {dataFilePath}: {ex.Message}");

                // The text-file fallback is retried only if nothing was gathered before the
                // failure, and any exception it raises is swallowed, leaving whatever entries it
                // yielded first.
                if (transitions.Count == 0)
                {
                    try { transitions.AddRange(ReadSimIonsFromAcqMethTxt(dataFilePath)); }
                    catch { /* best effort */ }
                }

                return transitions;
            }
        }

        /// <summary>
        /// Each MRM segment yields one transition. A missing compound name is replaced by a label
        /// built from both masses: precursor 285.1 and product 193.05 give Q1=285.10/Q3=193.05. The
        /// function name appends the precursor with no decimals and the product with two, here
        /// 285-&gt;193.05, formatted in the current culture.
        /// </summary>
        private static IEnumerable<AgilentMrmTransition> ReadMrmTransitions(AcqMethod acqMethod)
        {
            foreach (var segment in acqMethod.Mrm)
            {
                var compoundLabel = segment.CompoundName;
                if (string.IsNullOrEmpty(compoundLabel))
                    compoundLabel = $"Q1={segment.PrecursorMz:F2}/Q3={segment.ProductMz:F2}";

                var functionName = $"{compoundLabel} {segment.PrecursorMz:F0}->{segment.ProductMz:F2}";

                yield return new AgilentMrmTransition(
                    functionName,
                    compoundLabel,
                    segment.PrecursorMz,
                    segment.ProductMz,
                    segment.ScheduledRt,
                    segment.LeftRtDelta,
                    segment.RightRtDelta,
                    segment.CompoundGroup,
                    segment.IsIstd,
                    segment.IsPrimary,
                    segment.CollisionEnergy,
                    segment.FragmentorVoltage,
                    segment.Polarity);
            }
        }

        /// <summary>
        /// SIM segments have no precursor, scheduled time or RT window, so zeros go in those
        /// positions and collision energy is null, while a fragmentor voltage of zero or less
        /// becomes null. The first segment seen for each label, compared case-insensitively, is
        /// passed as primary; two segments named Caffeine give true, then false.
        /// </summary>
        private static IEnumerable<AgilentMrmTransition> ReadSimIons(AcqMethod acqMethod)
        {
            var seenCompounds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var segment in acqMethod.Sim)
            {
                var compoundLabel = segment.CompoundName;
                // Unnamed segments share a label when their m/z rounds to the same tenth: 150.04
                // and 150.02 both become m/z=150.0, so only the first of them is primary.
                if (string.IsNullOrEmpty(compoundLabel))
                    compoundLabel = $"m/z={segment.Mz:F1}";

                var isFirstOfCompound = seenCompounds.Add(compoundLabel);
                var functionName = $"{compoundLabel} {segment.Mz:F1}";

                yield return new AgilentMrmTransition(
                    functionName,
                    compoundLabel,
                    0d,
                    segment.Mz,
                    0d,
                    0d,
                    0d,
                    segment.CompoundGroup,
                    segment.IsIstd,
                    isFirstOfCompound,
                    null,
                    segment.FragmentorVoltage > 0 ? segment.FragmentorVoltage : null,
                    segment.Polarity);
            }
        }

        /// <summary>
        /// Scan-info SIM extraction, used when the acquisition method yields no
        /// transitions: every distinct positive SIM ion of interest exposed by the
        /// DataAccess index becomes a synthetic SIM transition, in ascending m/z order.
        /// </summary>
        private static IEnumerable<AgilentMrmTransition> ReadSimIonsFromScanInfo(
            SampleIndex dataAccess)
        {
            // yield return cannot sit inside a try block that has a catch, so the index query is
            // isolated here; any exception it raises ends the sequence empty instead of
            // propagating.
            double[]? ions;
            try { ions = dataAccess.IonsOfInterest(ScanType.Sim); }
            catch { yield break; }
            if (ions == null) yield break;
            if (ions.Length == 0) yield break;

            // Exact duplicate values are removed and the rest sorted ascending; every synthetic
            // transition gets a group start time of zero because scan info carries no grouping.
            foreach (var mz in ions.Distinct().OrderBy(m => m))
            {
                if (mz <= 0) continue;

                yield return CreateSyntheticSimTransition(mz, groupStartTime: 0d);
            }
        }

        /// <summary>
        /// Proceeds only when the text contains both Acquisition Mode and SIM somewhere,
        /// case-insensitively; these are plain substring tests over the whole file, not checks of a
        /// particular field.
        /// </summary>
        private static IEnumerable<AgilentMrmTransition> ReadSimIonsFromAcqMethTxt(string dataFilePath)
        {
            var methodFilePath = Path.Combine(dataFilePath, "acqmeth.txt");
            if (!File.Exists(methodFilePath))
                yield break;

            string methodContents;
            try
            {
                methodContents = File.ReadAllText(methodFilePath);
            }
            catch
            {
                yield break;
            }

            if (!methodContents.Contains("Acquisition Mode", StringComparison.OrdinalIgnoreCase))
                yield break;
            if (!methodContents.Contains("SIM", StringComparison.OrdinalIgnoreCase))
                yield break;

            // A Group Start Time: t line sets the start time stamped on every mass found after it
            // until the next such line; masses appearing before any group line get zero.
            var groupStartRegex = new Regex(
                @"Group\s+Start\s+Time\s*:\s*(?<t>[\d.]+)",
                RegexOptions.IgnoreCase);
            // Masses appear as parenthesised pairs such as (152.1, 50); only the first number is
            // used, and one line may hold several pairs.
            var massRegex = new Regex(
                @"\(\s*(?<mz>[\d.]+)\s*,\s*(?<dwell>[\d.]+)\s*\)");

            // Splitting on CR and LF separately produces empty strings between CRLF pairs; they
            // match neither pattern and are skipped naturally.
            var lines = methodContents.Split(new[] { '\r', '\n' });
            var currentGroupStart = 0d;
            // Deduplication is by exact double value across all groups, so a mass repeated in a
            // later group keeps the start time of the first group that listed it.
            var seenMz = new HashSet<double>();

            foreach (var line in lines)
            {
                var groupMatch = groupStartRegex.Match(line);
                // Invariant culture makes 12.5 parse identically under any machine locale; text
                // such as 1.2.3, which the pattern still matches, fails to parse and leaves the
                // previous start time in place.
                if (groupMatch.Success && double.TryParse(
                        groupMatch.Groups["t"].Value,
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out var startTime))
                {
                    currentGroupStart = startTime;
                }

                foreach (Match massMatch in massRegex.Matches(line))
                {
                    // Unparseable, zero or negative masses are skipped without ending the scan of
                    // the line.
                    if (!double.TryParse(
                            massMatch.Groups["mz"].Value,
                            System.Globalization.NumberStyles.Float,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out var mz))
                        continue;

                    if (mz <= 0)
                        continue;

                    if (!seenMz.Add(mz))
                        continue;

                    yield return CreateSyntheticSimTransition(mz, currentGroupStart);
                }
            }
        }

        /// <summary>
        /// Name and label are the same m/z label, so 152.06 gives m/z=152.1. Precursor and the RT
        /// deltas are zero, the group start time fills the scheduled-RT position, and the group is
        /// DefaultGroup. False and true fill the ISTD and primary positions, with no collision
        /// energy or fragmentor voltage and polarity 0.
        /// </summary>
        private static AgilentMrmTransition CreateSyntheticSimTransition(
            double mz,
            double groupStartTime)
        {
            var functionName = $"m/z={mz:F1}";

            return new AgilentMrmTransition(
                functionName,
                functionName,
                0d,
                mz,
                groupStartTime,
                0d,
                0d,
                "DefaultGroup",
                false,
                true,
                null,
                null,
                0);
        }
        
        public static string GetDataFileExtension() => DataFileExtension;
    }

    /// <summary>
    /// Series lookup over an immutable per-file catalog of every MRM and SIM
    /// chromatogram exposed by the Agilent DataAccess index.
    ///
    /// The catalog materializes those series once per sample and then answers
    /// every lookup from memory.
    ///
    /// A returned trace is the stored chromatogram, optionally delimited by the
    /// caller's requested time window. No summation, averaging, smoothing or
    /// interpolation.
    ///
    /// Among in-tolerance series the decision rule is |delta product| plus a
    /// small precursor factor and a small collision-energy factor.
    /// </summary>
    internal sealed class AgilentMrmSeriesCatalog
    {
        /// <summary>
        /// Width in m/z of each product index bin. It also serves as both offsets of the precursor
        /// and product windows when series are extracted one transition at a time.
        /// </summary>
        private const double ProductBinWidth = 0.1;

        /// <summary>One immutable chromatogram series, retained for the life of the cache.</summary>
        private sealed class CachedSeries
        {
            internal CachedSeries(bool IsSim, int Polarity, double Precursor, double Product, double CollisionEnergy, double FragmentorVoltage, double[] X, double[] Y)
            {
                this.IsSim = IsSim;
                this.Polarity = Polarity;
                this.Precursor = Precursor;
                this.Product = Product;
                this.CollisionEnergy = CollisionEnergy;
                this.FragmentorVoltage = FragmentorVoltage;
                this.X = X;
                this.Y = Y;
            }

            internal bool IsSim { get; }
            internal int Polarity { get; }
            internal double Precursor { get; }
            internal double Product { get; }
            /// <summary>
            /// NaN when the series came from per-transition extraction; TryGet then applies no
            /// collision-energy or fragmentor filter and adds no energy term to the score.
            /// </summary>
            internal double CollisionEnergy { get; }
            internal double FragmentorVoltage { get; }

            /// <summary>
            /// Slice binary-searches X, so it relies on the times being in ascending order.
            /// </summary>
            internal double[] X { get; }
            internal double[] Y { get; }
        }

        /// <summary>
        /// All series live in this one array; the two bin maps hold indices into it, kept apart by
        /// acquisition mode so a lookup visits only series of the requested mode.
        /// </summary>
        private readonly CachedSeries[] _series;
        /// <summary>
        /// Keys are product m/z divided by ProductBinWidth and rounded; values are series indices
        /// in ascending order.
        /// </summary>
        private readonly Dictionary<int, int[]> _simByProductBin;
        private readonly Dictionary<int, int[]> _mrmByProductBin;

        /// <summary>
        /// Immutable empty catalog for files without any MRM or SIM series.
        /// </summary>
        internal static readonly AgilentMrmSeriesCatalog Empty =
            new AgilentMrmSeriesCatalog(Array.Empty<CachedSeries>());

        /// <summary>
        /// Bins are built once here; the arrays are never modified afterwards, so lookups need no
        /// locking of their own.
        /// </summary>
        private AgilentMrmSeriesCatalog(CachedSeries[] series)
        {
            _series = series;
            BuildProductBins(series, out _simByProductBin, out _mrmByProductBin);
        }

        internal int Count => _series.Length;

        /// <summary>
        /// Reads every raw series once through the DataAccess index, falling back
        /// to per-transition extraction when the index lists no series.
        /// </summary>
        internal static AgilentMrmSeriesCatalog Build(GalriRel.SampleIndex dataAccess)
        {
            var builder = new List<CachedSeries>();

            try
            {
                // Entries without time points are dropped inside Add.
                var series = dataAccess.MrmSimSeries();
                if (series is not null)
                    for (var i = 0; i < series.Length; i++)
                        Add(builder, series[i]);
            }
            catch { /* Build an empty catalog rather than failing the whole file. */ }

            // Tree extraction runs only when the listed series gave nothing, which includes the
            // case where listing threw.
            if (builder.Count == 0)
                AddFromTree(builder, dataAccess);

            // Reuses the shared Empty instance rather than allocating a catalog with no series.
            return builder.Count == 0 ? Empty : new AgilentMrmSeriesCatalog(builder.ToArray());
        }

        /// <summary>
        /// Resolves the closest series for a (Q1, Q3) target.
        /// Candidates must match the acquisition mode and polarity and lie within
        /// the requested precursor and product windows; in MRM the collision energy
        /// and fragmentor voltage must also match when specified.
        /// The winner is the series closest to the requested masses, with a small
        /// preference, in MRM, for the collision energy closest to the requested value.
        /// </summary>
        internal bool TryGet(
            AgilentAcquisitionMode mode,
            double rt, double beginOffsetTime, double endOffsetTime,
            double mass1, double beginOffsetMass1, double endOffsetMass1,
            double mass2, double beginOffsetMass2, double endOffsetMass2,
            IonPolarity? ionPolarity,
            double? fragmentorVoltage,
            double? collisionEnergy,
            bool restrictTimeRange,
            out SignalPoints points)
        {
            // Starts empty, so both a false return and a true return with no matching series leave
            // an empty trace.
            points = new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
            // An empty catalog or any mode other than SIM or MRM returns false, unlike a supported
            // mode with no matching series, which returns true with empty points.
            if (_series.Length == 0 || mode is not (AgilentAcquisitionMode.Sim or AgilentAcquisitionMode.Mrm))
                return false;

            var isSim = mode == AgilentAcquisitionMode.Sim;
            // Offsets are used as magnitudes, so a negative offset still widens the window: mass2
            // 150 with offsets 0.5 and 0.5 gives a product window of 149.5 to 150.5.
            var precursorMin = mass1 - Math.Abs(beginOffsetMass1);
            var precursorMax = mass1 + Math.Abs(endOffsetMass1);
            var productMin = mass2 - Math.Abs(beginOffsetMass2);
            var productMax = mass2 + Math.Abs(endOffsetMass2);

            CachedSeries? best = null;
            var bestScore = double.MaxValue;
            var bins = isSim ? _simByProductBin : _mrmByProductBin;
            // Floor and Ceiling bracket the rounding used when binning, so any series whose
            // product lies in the window sits in a visited bin; the 149.5 to 150.5 window visits
            // bins from about 1495 to 1505.
            var firstBin = (int)Math.Floor(productMin / ProductBinWidth);
            var lastBin = (int)Math.Ceiling(productMax / ProductBinWidth);
            for (var b = firstBin; b <= lastBin; b++)
            {
                if (!bins.TryGetValue(b, out var candidates))
                    continue;

                for (var i = 0; i < candidates.Length; i++)
                {
                    var series = _series[candidates[i]];
                    // Bins are coarser than the window edges, so the exact product range is
                    // rechecked for each candidate.
                    if (series.Product < productMin || series.Product > productMax)
                        continue;
                    // The precursor window applies only when both the request and the series have
                    // a positive precursor, so SIM series stored with precursor 0 pass whatever
                    // mass1 is.
                    if (mass1 > 0 && series.Precursor > 0 && (series.Precursor < precursorMin || series.Precursor > precursorMax))
                        continue;
                    if (!IonPolaritySpec.Matches(ionPolarity, (IonPolarity)series.Polarity))
                        continue;

                    if (mode == AgilentAcquisitionMode.Mrm)
                    {
                        // A series with NaN energy, or a wildcard request, skips this check;
                        // otherwise the spec's match decides, and the fragmentor voltage check
                        // below follows the same rule.
                        if (!double.IsNaN(series.CollisionEnergy) && !CollisionEnergySpec.IsWildcard(collisionEnergy)
                            && !CollisionEnergySpec.Matches(collisionEnergy, series.CollisionEnergy))
                            continue;
                        if (!double.IsNaN(series.FragmentorVoltage) && !FragmentorVoltageSpec.IsWildcard(fragmentorVoltage)
                            && !FragmentorVoltageSpec.Matches(fragmentorVoltage, series.FragmentorVoltage))
                            continue;
                    }

                    // Product distance dominates. Request 150.0, precursor 300.0, CE 20 against a
                    // series at 150.02, 300.5, CE 25 scores 0.02 + 0.005 + 0.005 = 0.03, so
                    // precursor and energy mostly act as tie-breakers.
                    var score = Math.Abs(series.Product - mass2);
                    if (mass1 > 0 && series.Precursor > 0)
                        score += Math.Abs(series.Precursor - mass1) * 0.01;
                    if (mode == AgilentAcquisitionMode.Mrm && !CollisionEnergySpec.IsWildcard(collisionEnergy)
                        && !double.IsNaN(series.CollisionEnergy))
                        score += Math.Abs(series.CollisionEnergy - collisionEnergy!.Value) * 0.001;

                    // Strict less-than keeps the first series visited among equal scores, meaning
                    // the lowest bin and, within it, the lowest index.
                    if (score < bestScore)
                    {
                        bestScore = score;
                        best = series;
                    }
                }
            }

            // No candidate survived the filters: still a successful lookup, with empty points.
            if (best is null)
                return true;

            // Without a time restriction the cached arrays themselves are returned, so a caller
            // changing them would change the catalog's stored series.
            points = restrictTimeRange
                ? Slice(best, rt - Math.Abs(beginOffsetTime), rt + Math.Abs(endOffsetTime))
                : new SignalPoints(best.X, best.Y);
            return true;
        }

        /// <summary>
        /// Series with no X or Y, or with no time points, are skipped. The length is the shorter of
        /// X and Y, and Y is copied element by element into a new double array. X is reused as is
        /// when it already has that length and is otherwise trimmed into a copy.
        /// </summary>
        private static void Add(List<CachedSeries> dest, GalriRel.ChromSeries raw)
        {
            if (raw.X is null || raw.Y is null || raw.X.Length == 0)
                return;

            var count = Math.Min(raw.X.Length, raw.Y.Length);
            // An uninitialized array is sufficient because the loop below writes every element.
            var intensity = GC.AllocateUninitializedArray<double>(count);
            for (var i = 0; i < count; i++)
                intensity[i] = raw.Y[i];

            dest.Add(new CachedSeries(
                IsSim: raw.ScanType == GalriRel.ScanType.Sim,
                Polarity: raw.Polarity,
                Precursor: raw.PrecursorMz,
                Product: raw.ProductMz,
                CollisionEnergy: raw.CollisionEnergy,
                FragmentorVoltage: raw.FragmentorVoltage,
                X: count == raw.X.Length ? raw.X : raw.X.AsSpan(0, count).ToArray(),
                Y: intensity));
        }

        /// <summary>
        /// Fallback when the index carries no explicit series list: extracts each
        /// MRM transition and each SIM mass per polarity.
        /// </summary>
        private static void AddFromTree(List<CachedSeries> dest, GalriRel.SampleIndex dataAccess)
        {
            if (dataAccess.Has(GalriRel.ScanType.Mrm))
            {
                foreach (var transition in dataAccess.MrmTransitions())
                {
                    if (TryExtract(dataAccess, AgilentAcquisitionMode.Mrm, transition.PrecursorMz, transition.ProductMz, transition.Polarity, out var series))
                        dest.Add(series);
                }
            }

            if (dataAccess.Has(GalriRel.ScanType.Sim))
            {
                foreach (var polarity in dataAccess.Polarities(GalriRel.ScanType.Sim))
                    foreach (var mz in dataAccess.Masses(GalriRel.ScanType.Sim, polarity, 0d))
                        if (mz > 0 && TryExtract(dataAccess, AgilentAcquisitionMode.Sim, 0d, mz, polarity, out var series))
                            dest.Add(series);
            }
        }

        /// <summary>
        /// The requested masses, not measured ones, are stored as precursor and product, and both
        /// energies are NaN, so TryGet never filters these series by collision energy or fragmentor
        /// voltage.
        /// </summary>
        private static bool TryExtract(GalriRel.SampleIndex dataAccess, AgilentAcquisitionMode mode, double mass1, double mass2, int polarity, out CachedSeries? series)
        {
            series = null;
            var request = mode == AgilentAcquisitionMode.Sim
                ? GalriRel.ChromRequest.Sim()
                : GalriRel.ChromRequest.Mrm();
            request.Polarity = polarity;
            // A precursor window is requested only for a positive mass1, which leaves SIM requests
            // with a product window alone.
            if (mass1 > 0)
                request.Precursor = GalriRel.Window.Around(mass1, ProductBinWidth, ProductBinWidth);
            request.Product = GalriRel.Window.Around(mass2, ProductBinWidth, ProductBinWidth);

            double[] x;
            float[] y;
            // Failure or an empty time array yields false; the intensities are widened to doubles
            // over the shorter length, while x is kept as returned.
            if (!dataAccess.TryExtract(request, out x, out y) || x.Length == 0)
                return false;

            var n = Math.Min(x.Length, y.Length);
            var intensity = GC.AllocateUninitializedArray<double>(n);
            for (var i = 0; i < n; i++)
                intensity[i] = y[i];

            series = new CachedSeries(
                IsSim: mode == AgilentAcquisitionMode.Sim,
                Polarity: polarity,
                Precursor: mass1,
                Product: mass2,
                CollisionEnergy: double.NaN,
                FragmentorVoltage: double.NaN,
                X: x,
                Y: intensity);
            return true;
        }

        /// <summary>Exact window slice. Never synthesizes or merges points.</summary>
        private static SignalPoints Slice(CachedSeries series, double start, double end)
        {
            var xs = series.X;
            var ys = series.Y;
            if (xs.Length == 0)
                return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
            if (xs[0] >= start && xs[xs.Length - 1] <= end)
                return new SignalPoints(xs, ys);

            var first = Array.BinarySearch(xs, start);
            if (first < 0)
                first = ~first;
            var last = Array.BinarySearch(xs, end);
            if (last < 0)
                last = ~last - 1;
            // A window entirely before or after the data, or falling between two adjacent points,
            // gives an empty result.
            if (first > last || first >= xs.Length || last < 0)
                return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());

            var n = last - first + 1;
            var outX = new double[n];
            var outY = new double[n];
            Array.Copy(xs, first, outX, 0, n);
            Array.Copy(ys, first, outY, 0, n);
            return new SignalPoints(outX, outY);
        }

        /// <summary>
        /// Rounds to the nearest bin: 150.04 goes to 1500 and 150.06 to 1501.
        /// </summary>
        private static int ProductBin(double mz) => (int)Math.Round(mz / ProductBinWidth);

        /// <summary>
        /// Series indices are grouped by product bin separately for SIM and MRM, and ascend within
        /// each bin because series are visited in order.
        /// </summary>
        private static void BuildProductBins(CachedSeries[] series, out Dictionary<int, int[]> simByProductBin, out Dictionary<int, int[]> mrmByProductBin)
        {
            var simBuckets = new Dictionary<int, List<int>>();
            var mrmBuckets = new Dictionary<int, List<int>>();
            for (var s = 0; s < series.Length; s++)
            {
                var buckets = series[s].IsSim ? simBuckets : mrmBuckets;
                var bin = ProductBin(series[s].Product);
                if (!buckets.TryGetValue(bin, out var list))
                {
                    list = new List<int>();
                    buckets[bin] = list;
                }

                list.Add(s);
            }

            simByProductBin = ToIndexMap(simBuckets);
            mrmByProductBin = ToIndexMap(mrmBuckets);
        }

        /// <summary>
        /// Lists are frozen into arrays so lookups index plain arrays.
        /// </summary>
        private static Dictionary<int, int[]> ToIndexMap(Dictionary<int, List<int>> source)
        {
            var map = new Dictionary<int, int[]>(source.Count);
            foreach (var kv in source)
                map[kv.Key] = kv.Value.ToArray();
            return map;
        }
    }
}
