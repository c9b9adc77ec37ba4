/*
 * Reads SCIEX WIFF data through one shared Analyst data provider, giving sample counts, samples,
 * MRM transition lists, retention-time-cropped MRM chromatograms and total-signal chromatograms.
 * Each public method holds one static lock for its whole call and then delegates to a Core or
 * helper method, so those helpers assume the lock is already held. Data-file paths of the form
 * "file.wiff#n" are split by WiffSamplePath into file and sample index. Batches are opened once
 * per file path and cached. A path that fails to parse, a sample without mass-spectrometer data,
 * or an unmatched transition each yields an empty SignalPoints.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Clearcore2.Data;
using Clearcore2.Data.AnalystDataProvider;
using Clearcore2.Data.DataAccess.SampleData;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Types;
using Sciex.Data.XYData;
using SciexWiff;

namespace SciexWiff
{
    public static class SciexWiffReader
    {
        /// <summary>
        /// Serializes every use of the provider and of the cached batches; every public entry point
        /// enters it before touching either.
        /// </summary>
        private static readonly Lock _providerLock = new();
        /// <summary>
        /// The provider is built on first access to Provider, and the same instance is reused for
        /// every later call.
        /// </summary>
        private static readonly Lazy<AnalystWiffDataProvider> _providerLazy = new(() => new AnalystWiffDataProvider());

        private static AnalystWiffDataProvider Provider => _providerLazy.Value;
        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so paths differing only in letter case share one
        /// batch. Nothing in this class removes entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Batch> _batchCache = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Number of samples in a WIFF; use with <see cref="GetSample"/> for batch indexing.
        /// </summary>
        public static int GetSampleCount(string wiffPath)
        {
            using var _ = _providerLock.EnterScope();
            // Asks the provider directly instead of going through the cached batch.
            return Provider.GetNumberOfSamples(wiffPath);
        }

        public static Sample GetSample(string wiffPath, int sampleIndex)
        {
            using var _ = _providerLock.EnterScope();
            // The index is passed straight to the batch without a range check here.
            return GetBatchCore(wiffPath).GetSample(sampleIndex);
        }

        /// <summary>
        /// dataFilePath is a "file.wiff#n" designator. Each offset is added to its centre value, so
        /// begin offsets are normally negative: mass1 500 with offsets -0.5 and 0.5 selects Q1 from
        /// 499.5 to 500.5 inclusive.
        /// </summary>
        public static SignalPoints ReadMrmChromatogram(string dataFilePath, double rt, double beginOffsetTime, double endOffsetTime, double mass1, double beginOffsetMass1, double endOffsetMass1, double mass2, double beginOffsetMass2, double endOffsetMass2, double? collisionEnergy = null, IonPolarity? ionPolarity = null)
        {
            using var _ = _providerLock.EnterScope();
            return ReadMrmChromatogramCore(dataFilePath, rt, beginOffsetTime, endOffsetTime, mass1, beginOffsetMass1, endOffsetMass1, mass2, beginOffsetMass2, endOffsetMass2, collisionEnergy, ionPolarity);
        }

        /// <summary>
        /// Unlike the chromatogram readers, this takes a bare WIFF path and a separate sample
        /// index.
        /// </summary>
        public static IReadOnlyList<SciexMrmTransition> GetMrmTransitions(string wiffPath, int sampleIndex = 0)
        {
            using var _ = _providerLock.EnterScope();
            return GetMrmTransitionsCore(wiffPath, sampleIndex);
        }

        public static SignalPoints ReadTotalSignal(string dataFilePath, ChromatogramAcquisitionMode mode = ChromatogramAcquisitionMode.Default)
        {
            using var _ = _providerLock.EnterScope();
            return ReadTotalSignalCore(dataFilePath, mode);
        }

        /// <summary>
        /// Collects every MRMMassRange of every MRM experiment, in experiment order and then range
        /// order. The polarity is read once per experiment and applied to all of that experiment's
        /// transitions.
        /// </summary>
        private static IReadOnlyList<SciexMrmTransition> GetMrmTransitionsCore(string wiffPath, int sampleIndex)
        {
            var sample = GetBatchCore(wiffPath).GetSample(sampleIndex);
            if (!sample.HasMassSpectrometerData)
            {
                return Array.Empty<SciexMrmTransition>();
            }

            var transitions = new List<SciexMrmTransition>();
            MassSpectrometerSample msSample = sample.MassSpectrometerSample;
            for (int e = 0; e < msSample.ExperimentCount; e++)
            {
                using MSExperiment experiment = msSample.GetMSExperiment(e);
                if (experiment.Details.ExperimentType != ExperimentType.MRM)
                {
                    continue;
                }

                IonPolarity? polarity = SciexPolarity.FromExperiment(experiment.Details);
                // A null MassRangeInfo is treated as an experiment with no ranges.
                foreach (MassRange massRange in experiment.Details.MassRangeInfo ?? Array.Empty<MassRange>())
                {
                    if (massRange is not MRMMassRange mrm)
                    {
                        continue;
                    }

                    transitions.Add(new SciexMrmTransition(
                        massRange.Name,
                        mrm.Q1Mass,
                        mrm.Q3Mass,
                        mrm.ExpectedRT,
                        mrm.RTWindow,
                        experiment.Details.Name,
                        GetCollisionEnergy(mrm),
                        polarity));
                }
            }

            return transitions;
        }

        private static SignalPoints ReadMrmChromatogramCore(string dataFilePath, double rt, double beginOffsetTime, double endOffsetTime, double mass1, double beginOffsetMass1, double endOffsetMass1, double mass2, double beginOffsetMass2, double endOffsetMass2, double? collisionEnergy, IonPolarity? ionPolarity)
        {
            // Parsing also fails when the file does not exist, because TryParse checks
            // File.Exists.
            if (!WiffSamplePath.TryParse(dataFilePath, out string wiffPath, out int sampleIndex))
            {
                return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
            }

            Sample sample = GetBatchCore(wiffPath).GetSample(sampleIndex);
            if (!sample.HasMassSpectrometerData)
            {
                return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
            }

            // On a match this returns the experiment still open, together with the array index of
            // the matching range; disposing it is this method's job.
            MSExperiment? xic = TryFindMrmExperiment(
                sample.MassSpectrometerSample,
                mass1,
                beginOffsetMass1,
                endOffsetMass1,
                mass2,
                beginOffsetMass2,
                endOffsetMass2,
                collisionEnergy,
                ionPolarity,
                out int indexInExperiment);

            // A using block accepts null, so the null check can sit inside it, and a found
            // experiment is disposed after its data is read.
            using (xic)
            {
                if (xic == null || indexInExperiment < 0)
                {
                    return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
                }

                // The index is the range's position in MassRangeInfo, which is what the settings
                // constructor receives here.
                ExtractedIonChromatogram tic = xic.GetExtractedIonChromatogram(new ExtractedIonChromatogramSettings(indexInExperiment));
                double[] times = tic.GetActualXValues();
                double[] intensities = tic.GetActualYValues();
                return CropChromatogram(times, intensities, rt, beginOffsetTime, endOffsetTime);
            }
        }

        private static SignalPoints ReadTotalSignalCore(string dataFilePath, ChromatogramAcquisitionMode mode)
        {
            if (!WiffSamplePath.TryParse(dataFilePath, out string wiffPath, out int sampleIndex))
            {
                return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
            }

            Sample sample = GetBatchCore(wiffPath).GetSample(sampleIndex);
            if (!sample.HasMassSpectrometerData)
            {
                return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
            }

            MassSpectrometerSample msSample = sample.MassSpectrometerSample;
            // Default uses the sample-level TIC; every other mode is rebuilt from the experiments
            // that match the mode.
            if (mode == ChromatogramAcquisitionMode.Default)
            {
                TotalIonChromatogram tic = msSample.GetTotalIonChromatogram();
                return new SignalPoints(tic.GetActualXValues(), tic.GetActualYValues());
            }

            return ReadModeTotalSignal(msSample, mode);
        }

        /// <summary>
        /// Takes the total ion trace of each experiment that matches the mode, drops empty ones,
        /// and sums the rest point by point through MergeTics.
        /// </summary>
        private static SignalPoints ReadModeTotalSignal(MassSpectrometerSample msSample, ChromatogramAcquisitionMode mode)
        {
            var parts = new List<SignalPoints>();
            for (int e = 0; e < msSample.ExperimentCount; e++)
            {
                using MSExperiment experiment = msSample.GetMSExperiment(e);
                if (!ExperimentMatchesMode(experiment.Details.ExperimentType, mode))
                {
                    continue;
                }

                SignalPoints total = ReadExperimentTotalIon(experiment);
                if (total.PointCount > 0)
                {
                    parts.Add(total);
                }
            }

            return MergeTics(parts);
        }

        private static bool ExperimentMatchesMode(ExperimentType type, ChromatogramAcquisitionMode mode)
        {
            // Classification works on the enum name's text: MRM itself, plus any name containing
            // MRM, Product or MSMS, counts as MRM. A name can be both MRM and SIM, and Scan means
            // neither.
            string name = type.ToString();
            bool isMrm = type == ExperimentType.MRM
                || name.Contains("MRM", StringComparison.OrdinalIgnoreCase)
                || name.Contains("Product", StringComparison.OrdinalIgnoreCase)
                || name.Contains("MSMS", StringComparison.OrdinalIgnoreCase);
            bool isSim = name.Contains("SIM", StringComparison.OrdinalIgnoreCase)
                || name.Contains("SelectedIon", StringComparison.OrdinalIgnoreCase);

            // Default and any other mode value accept every experiment.
            return mode switch
            {
                ChromatogramAcquisitionMode.Mrm => isMrm,
                ChromatogramAcquisitionMode.Sim => isSim,
                ChromatogramAcquisitionMode.Scan => !isMrm && !isSim,
                _ => true
            };
        }

        /// <summary>
        /// Uses the experiment TIC when available; otherwise sums individual MRM transition XICs.
        /// </summary>
        private static SignalPoints ReadExperimentTotalIon(MSExperiment experiment)
        {
            // Any exception from reading the experiment TIC is swallowed, and the code falls
            // through to the fallback below.
            try
            {
                TotalIonChromatogram total = experiment.GetTotalIonChromatogram();
                if (total != null)
                {
                    double[] x = total.GetActualXValues();
                    double[] y = total.GetActualYValues();
                    if (x != null && x.Length > 0 && y != null && y.Length > 0)
                    {
                        return new SignalPoints(x, y);
                    }
                }
            }
            catch
            {
            }

            // The per-transition fallback applies only to MRM experiments; any other type whose
            // TIC failed or was empty returns an empty trace.
            if (experiment.Details.ExperimentType != ExperimentType.MRM)
            {
                return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
            }

            var all = new List<SignalPoints>();
            MassRange[] ranges = experiment.Details.MassRangeInfo ?? Array.Empty<MassRange>();
            for (int i = 0; i < ranges.Length; i++)
            {
                if (ranges[i] is not MRMMassRange)
                {
                    continue;
                }

                // Passes i, the range's position in the full array, so skipped non-MRM entries do
                // not shift the index.
                ExtractedIonChromatogram xic = experiment.GetExtractedIonChromatogram(new ExtractedIonChromatogramSettings(i));
                double[] x = xic.GetActualXValues();
                double[] y = xic.GetActualYValues();
                if (x != null && x.Length > 0 && y != null && y.Length > 0)
                {
                    all.Add(new SignalPoints(x, y));
                }
            }

            return MergeTics(all);
        }

        /// <summary>
        /// With no parts the result is empty, and a single part is returned unchanged, neither
        /// sorted nor deduplicated. Several parts are summed at exactly equal x values and come out
        /// sorted by x: (1.0→5, 2.0→3) and (1.0→2, 1.5→4) give x [1.0, 1.5, 2.0] and y [7, 4, 3].
        /// Times differing by any rounding amount stay separate points.
        /// </summary>
        private static SignalPoints MergeTics(IReadOnlyList<SignalPoints> parts)
        {
            if (parts.Count == 0)
            {
                return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
            }

            if (parts.Count == 1)
            {
                return parts[0];
            }

            var summed = new SortedDictionary<double, double>();
            foreach (SignalPoints part in parts)
            {
                for (int i = 0; i < part.PointCount; i++)
                {
                    double x = part.Xs[i];
                    if (!summed.TryAdd(x, part.Ys[i]))
                    {
                        summed[x] += part.Ys[i];
                    }
                }
            }

            return new SignalPoints(summed.Keys.ToArray(), summed.Values.ToArray());
        }

        private static Batch GetBatchCore(string wiffPath)
        {
            // GetOrAdd's factory could run twice under contention, but every caller already holds
            // the provider lock.
            return _batchCache.GetOrAdd(
                wiffPath,
                path => AnalystDataProviderFactory.CreateBatch(path, Provider));
        }

        private static double? GetCollisionEnergy(MRMMassRange massRange)
        {
            // Reads the "CE" compound-dependent parameter and uses its Start value; a transition
            // without it has no collision energy.
            if (!massRange.CompoundDepParameters.TryGetValue("CE", out Parameter ceParam))
            {
                return null;
            }

            // The sign is dropped, so a stored -35 is reported and compared as 35.
            return Math.Abs(ceParam.Start);
        }

        /// <summary>
        /// Returns the first match in experiment order and then range order. On no match it returns
        /// null with indexInExperiment set to -1.
        /// </summary>
        private static MSExperiment? TryFindMrmExperiment(
            MassSpectrometerSample msSample,
            double q1,
            double q1BeginOffset,
            double q1EndOffset,
            double q3,
            double q3BeginOffset,
            double q3EndOffset,
            double? collisionEnergy,
            IonPolarity? ionPolarity,
            out int indexInExperiment)
        {
            indexInExperiment = -1;
            // The bounds are inclusive and built by adding the offsets, so a begin offset larger
            // than the end offset selects nothing.
            double q1Low = q1 + q1BeginOffset;
            double q1High = q1 + q1EndOffset;
            double q3Low = q3 + q3BeginOffset;
            double q3High = q3 + q3EndOffset;

            for (int e = 0; e < msSample.ExperimentCount; e++)
            {
                // Every experiment that is not returned is disposed before the loop moves on; only
                // the returned match stays open.
                MSExperiment experiment = msSample.GetMSExperiment(e);
                if (experiment.Details.ExperimentType != ExperimentType.MRM)
                {
                    experiment.Dispose();
                    continue;
                }

                IonPolarity? experimentPolarity = SciexPolarity.FromExperiment(experiment.Details);
                if (!SciexPolarity.MatchesRequest(ionPolarity, experimentPolarity))
                {
                    experiment.Dispose();
                    continue;
                }

                MassRange[] ranges = experiment.Details.MassRangeInfo ?? Array.Empty<MassRange>();
                for (int i = 0; i < ranges.Length; i++)
                {
                    if (ranges[i] is not MRMMassRange mrm)
                    {
                        continue;
                    }

                    if (mrm.Q1Mass < q1Low || mrm.Q1Mass > q1High)
                    {
                        continue;
                    }

                    if (mrm.Q3Mass < q3Low || mrm.Q3Mass > q3High)
                    {
                        continue;
                    }

                    if (!MatchesCollisionEnergy(collisionEnergy, GetCollisionEnergy(mrm)))
                    {
                        continue;
                    }

                    indexInExperiment = i;
                    return experiment;
                }

                experiment.Dispose();
            }

            return null;
        }

        /// <summary>
        /// A wildcard request accepts any transition, even one with no CE. Any other request
        /// rejects a transition lacking CE before comparing values.
        /// </summary>
        private static bool MatchesCollisionEnergy(double? requested, double? actual)
        {
            if (CollisionEnergySpec.IsWildcard(requested))
            {
                return true;
            }

            if (!actual.HasValue)
            {
                return false;
            }

            return CollisionEnergySpec.Matches(requested, actual.Value);
        }

        /// <summary>
        /// Keeps points whose time lies inclusively within rt plus each offset: rt 5 with -0.5 and
        /// 0.5 keeps 4.5 through 5.5. When HasMethodRetentionTime rejects rt, the bounds become
        /// infinite and the whole trace is kept.
        /// </summary>
        private static SignalPoints CropChromatogram(double[] times, double[] intensities, double rt, double beginOffset, double endOffset)
        {
            if (times.Length == 0)
            {
                return new SignalPoints(Array.Empty<double>(), Array.Empty<double>());
            }

            double low = rt + beginOffset;
            double high = rt + endOffset;
            if (!SignalExtractionWindows.HasMethodRetentionTime(rt))
            {
                low = double.NegativeInfinity;
                high = double.PositiveInfinity;
            }

            var xs = new List<double>(times.Length);
            var ys = new List<double>(times.Length);
            for (int i = 0; i < times.Length; i++)
            {
                if (times[i] < low || times[i] > high)
                {
                    continue;
                }

                xs.Add(times[i]);
                ys.Add(intensities[i]);
            }

            return new SignalPoints(xs.ToArray(), ys.ToArray());
        }
    }
}
