/*
 * Reads MassHunter .d directories for the host: it finds sample directories, fills sample metadata
 * from their XML files, and extracts chromatograms, total-signal traces, MRM transitions and
 * centroid spectra. Signal reads go through AgilentIndexedDataCache, which supplies the
 * SampleIndex for a file path, a series catalog that is asked first for SIM and Scan reads, and a
 * store of total-signal results keyed by path, mode and a restrict flag. Each extraction takes the
 * per-thread ChromRequest from RentChromFilter, sets its windows and hands it to ReadPoints, so a
 * request must be fully set before ReadPoints runs and must not be kept across another rent on the
 * same thread. The acquisition mode comes from the caller or from AgilentAcquisitionModeDetector,
 * and Scan is used when detection gives Unknown. Metadata import reads sample_info.xml before
 * sequence.xml, so sequence values only fill fields that are still blank, or replace a generic
 * sample type.
 */
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using GalriRel;
using Valrebex.Shared.Core.Licensing;
using Valrebex.Shared.Core.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace AgilentMHData
{
    /// <summary>
    /// The class has no instance fields; all per-file state lives in the static cache and in the
    /// per-thread request, so one instance can serve any number of files.
    /// </summary>
    public class AgilentMassHunterDataProvider : IDataProvider, ISignalReader, ISampleFileReader, ISampleFinder,
        IAddIn, IMrmTransitionCatalog, IDataFilePrefetch
    {
        private const string _dataFileExtension = ".d";
        /// <summary>
        /// A single shared result for every failed or empty read, and also the value cached for
        /// files that lack a mode. Its arrays have zero length, so sharing the one instance is
        /// harmless.
        /// </summary>
        private static readonly SignalPoints EmptyPoints = new(Array.Empty<double>(), Array.Empty<double>());

        /// <summary>
        /// Per-thread Agilent <see cref="ChromRequest"/> reused across chromatogram extractions to avoid allocating
        /// one on every <c>GetSignalPoints</c> call.
        /// </summary>
        [ThreadStatic]
        private static ChromRequest? t_filter;

        /// <summary>
        /// Returns the cleared per-thread chromatogram request, preset with the chromatogram kind,
        /// MS level and scan type for the given acquisition mode.
        /// </summary>
        private static ChromRequest RentChromFilter(AgilentAcquisitionMode mode)
        {
            // Clear runs before the presets so that windows set by an earlier extraction on this
            // thread, such as Precursor, CollisionEnergy or Time, are not carried into this
            // request.
            ChromRequest filter = t_filter ??= new();
            filter.Clear();
            // SIM and Scan differ only in scan type. Every other mode, Unknown included, gets the
            // MRM settings.
            if (mode == AgilentAcquisitionMode.Sim)
            {
                filter.Kind = ChromKind.Eic;
                filter.Level = MsLevel.Ms;
                filter.ScanType = ScanType.Sim;
            }
            else if (mode == AgilentAcquisitionMode.Scan)
            {
                filter.Kind = ChromKind.Eic;
                filter.Level = MsLevel.Ms;
                filter.ScanType = ScanType.Scan;
            }
            else
            {
                filter.Kind = ChromKind.Mrm;
                filter.Level = MsLevel.MsMs;
                filter.ScanType = ScanType.Mrm;
            }

            // 0 is the value ToPolarity returns for a wildcard polarity. ExtractChromatogramPoints
            // overwrites it, while total-ion reads keep it.
            filter.Polarity = 0;
            return filter;
        }

        /// <summary>
        /// Walks the modes from BuildModeTryOrder and returns the first non-empty read, or
        /// EmptyPoints if every read is empty. For each mode it tries a time-restricted read first.
        /// Example: Auto on a file whose mode is detected as Unknown with rt 2.5 tries Scan, SIM
        /// and MRM, up to two reads each, which makes at most six extractions.
        /// </summary>
        public SignalPoints GetSignalPoints(
            string dataFilePath,
            double rt,
            double beginOffsetTime,
            double endOffsetTime,
            double mass1,
            double beginOffsetMass1,
            double endOffsetMass1,
            double mass2,
            double beginOffsetMass2,
            double endOffsetMass2,
            IonPolarity? ionPolarity = null,
            double? fragmentorVoltage = null,
            double? collisionEnergy = null,
            ChromatogramAcquisitionMode preferredMode = ChromatogramAcquisitionMode.Auto)
        {
            // The sequence is lazy, so AgilentAcquisitionModeDetector is only consulted when
            // preferredMode is none of Sim, Normal or Mrm.
            foreach (AgilentAcquisitionMode mode in BuildModeTryOrder(dataFilePath, preferredMode))
            {
                SignalPoints signalPoints = ExtractChromatogramPoints(dataFilePath, mode, rt,
                    beginOffsetTime, endOffsetTime,
                    mass1, beginOffsetMass1, endOffsetMass1,
                    mass2, beginOffsetMass2, endOffsetMass2,
                    ionPolarity, fragmentorVoltage, collisionEnergy,
                    restrictTimeRange: true);
                if (signalPoints.PointCount > 0)
                    return signalPoints;

                // When the time-restricted read is empty and an RT was given, retry without the
                // retention-time window.
                if (rt > 0)
                {
                    SignalPoints looseTimeRead = ExtractChromatogramPoints(dataFilePath, mode, rt,
                        beginOffsetTime, endOffsetTime,
                        mass1, beginOffsetMass1, endOffsetMass1,
                        mass2, beginOffsetMass2, endOffsetMass2,
                        ionPolarity, fragmentorVoltage, collisionEnergy,
                        restrictTimeRange: false);
                    // With rt of zero or below this retry is skipped, so each mode gets only the
                    // restricted read, whose window is centred on that rt.
                    if (looseTimeRead.PointCount > 0)
                        return looseTimeRead;
                }
            }

            return EmptyPoints;
        }

        /// <summary>
        /// An explicit Sim, Normal or Mrm request yields exactly that one mode with no fallback.
        /// Otherwise it yields the detected mode alone. Only when detection gives Unknown does it
        /// yield Scan, then SIM, then MRM.
        /// </summary>
        private static IEnumerable<AgilentAcquisitionMode> BuildModeTryOrder(
            string dataFilePath,
            ChromatogramAcquisitionMode preferredMode)
        {
            if (preferredMode == ChromatogramAcquisitionMode.Sim)
            {
                yield return AgilentAcquisitionMode.Sim;
                yield break;
            }

            if (preferredMode == ChromatogramAcquisitionMode.Normal)
            {
                yield return AgilentAcquisitionMode.Scan;
                yield break;
            }

            if (preferredMode == ChromatogramAcquisitionMode.Mrm)
            {
                yield return AgilentAcquisitionMode.Mrm;
                yield break;
            }

            // Auto, or any other preferredMode value, reaches detection here.
            AgilentAcquisitionMode detectedMode = AgilentAcquisitionModeDetector.GetMode(dataFilePath);
            AgilentAcquisitionMode primaryMode = detectedMode == AgilentAcquisitionMode.Unknown
                ? AgilentAcquisitionMode.Scan
                : detectedMode;
            yield return primaryMode;

            if (detectedMode != AgilentAcquisitionMode.Unknown)
                yield break;

            // Unknown layout: try every acquisition kind in the order Scan, SIM, MRM.
            foreach (AgilentAcquisitionMode fallbackMode in new[]
            {
                AgilentAcquisitionMode.Scan,
                AgilentAcquisitionMode.Sim,
                AgilentAcquisitionMode.Mrm
            })
            {
                // This skips Scan, which was already yielded as the primary mode, so each mode is
                // read at most once.
                if (fallbackMode != primaryMode)
                    yield return fallbackMode;
            }
        }

        /// <summary>
        /// Extraction core for <see cref="GetSignalPoints"/>. When <paramref name="restrictTimeRange"/>
        /// is false the per-call retention-time window is dropped.
        /// </summary>
        private SignalPoints ExtractChromatogramPoints(
            string dataFilePath,
            AgilentAcquisitionMode mode,
            double rt,
            double beginOffsetTime,
            double endOffsetTime,
            double mass1,
            double beginOffsetMass1,
            double endOffsetMass1,
            double mass2,
            double beginOffsetMass2,
            double endOffsetMass2,
            IonPolarity? ionPolarity,
            double? fragmentorVoltage,
            double? collisionEnergy,
            bool restrictTimeRange)
        {
            // For SIM and Scan, ask the per-file series catalog first.
            if (mode is AgilentAcquisitionMode.Sim or AgilentAcquisitionMode.Scan
                && AgilentIndexedDataCache.GetSeriesCatalog(dataFilePath)
                    .TryGet(mode, rt, beginOffsetTime, endOffsetTime,
                            mass1, beginOffsetMass1, endOffsetMass1,
                            mass2, beginOffsetMass2, endOffsetMass2,
                            ionPolarity, fragmentorVoltage, collisionEnergy,
                            restrictTimeRange, out SignalPoints seriesPoints))
                return seriesPoints;

            // This point is reached for MRM, and for SIM or Scan when the series catalog has no
            // answer.
            SampleIndex dataAccess = GetIndexedDataAccess(dataFilePath);
            ChromRequest chromFilter = RentChromFilter(mode);
            // A mass1 of zero or below leaves Precursor in its cleared state. Product is set in
            // every case, even for a zero mass2.
            if (mass1 > 0)
            {
                chromFilter.Precursor = Window.Around(mass1, beginOffsetMass1, endOffsetMass1);
            }

            chromFilter.Product = Window.Around(mass2, beginOffsetMass2, endOffsetMass2);
            // Collision energy and fragmentor windows apply only to MRM. A value the spec classes
            // treat as a wildcard adds no window, and each window uses the same tolerance on both
            // sides.
            if (mode == AgilentAcquisitionMode.Mrm)
            {
                if (!CollisionEnergySpec.IsWildcard(collisionEnergy))
                    chromFilter.CollisionEnergy = Window.Around(collisionEnergy.GetValueOrDefault(), CollisionEnergySpec.Tolerance, CollisionEnergySpec.Tolerance);
                if (!FragmentorVoltageSpec.IsWildcard(fragmentorVoltage))
                    chromFilter.FragmentorVoltage = Window.Around(fragmentorVoltage.GetValueOrDefault(), FragmentorVoltageSpec.Tolerance, FragmentorVoltageSpec.Tolerance);
            }
            chromFilter.Polarity = ToPolarity(ionPolarity);
            // When restrictTimeRange is false the Time window stays cleared; the loose retry in
            // GetSignalPoints depends on this.
            if (restrictTimeRange)
            {
                chromFilter.Time = Window.Around(rt, beginOffsetTime, endOffsetTime);
            }

            return ReadPoints(dataAccess, chromFilter);
        }

        private static SignalPoints ReadPoints(SampleIndex dataAccess, ChromRequest chromFilter)
        {
            // A failed extraction, or one with no time points, gives the shared EmptyPoints.
            if (!dataAccess.TryExtract(chromFilter, out double[] chromatogramTimes,
                    out float[] chromatogramIntensities) ||
                chromatogramTimes.Length == 0)
                return EmptyPoints;

            // The copy is limited to the shorter of the two arrays, and the times array is handed
            // over unchanged.
            int count = Math.Min(chromatogramTimes.Length, chromatogramIntensities.Length);
            // An uninitialised allocation is enough because the loop writes every index below
            // count while widening each float intensity to double.
            var signalIntensities = GC.AllocateUninitializedArray<double>(count, pinned: false);
            for (int i = 0; i < count; i++)
                signalIntensities[i] = chromatogramIntensities[i];
            return new SignalPoints(chromatogramTimes, signalIntensities);
        }

        /// <summary>
        /// These are names relative to a .d directory. AcqData holds the XML files read by
        /// GetSampleFile and the import methods, and data.ms sits at the directory root.
        /// </summary>
        public const string AcqDataFolder = "AcqData";
        public const string MsScanBinFileName = "MSScan.bin";
        public const long MsScanBinMinimumSizeBytes = 1024;
        public const string SampleInfoXml = "sample_info.xml";
        public const string SequenceXml = "sequence.xml";
        public const string TempBase = "TEMPBASE";
        public const string DataMs = "data.ms";
        public const string ContentsXml = "Contents.xml";

        private static int ToPolarity(IonPolarity? ionPolarity)
        {
            // The enum's underlying number is passed to the request unchanged;
            // FromAgilentIonPolarityFilter performs the reverse cast.
            if (!IonPolaritySpec.IsWildcard(ionPolarity))
                return (int)ionPolarity!.Value;
            return 0;
        }

        public static IonPolarity FromAgilentIonPolarityFilter(int ionPolarity)
        {
            // This is a plain cast with no range check, so an integer outside IonPolarity's
            // defined members gives an undefined enum value.
            return (IonPolarity)ionPolarity;
        }

        public SignalPoints GetTotalSignal(string filePath)
            => GetTotalSignal(filePath, ChromatogramAcquisitionMode.Auto);

        public SignalPoints GetTotalSignal(string filePath, ChromatogramAcquisitionMode mode)
        {
            // Auto, and any unmapped value, uses the detected mode. Unknown is then replaced by
            // Scan, so later steps never see Unknown.
            AgilentAcquisitionMode requestedMode = mode switch
            {
                ChromatogramAcquisitionMode.Normal => AgilentAcquisitionMode.Scan,
                ChromatogramAcquisitionMode.Sim => AgilentAcquisitionMode.Sim,
                ChromatogramAcquisitionMode.Mrm => AgilentAcquisitionMode.Mrm,
                _ => AgilentAcquisitionModeDetector.GetMode(filePath)
            };
            if (requestedMode == AgilentAcquisitionMode.Unknown)
                requestedMode = AgilentAcquisitionMode.Scan;

            // Results for the plain request are cached with restrictToFileKind false; the MRM
            // wildcard result uses the true key.
            if (AgilentIndexedDataCache.TryGetCachedTotalSignal(filePath, requestedMode, restrictToFileKind: false, out SignalPoints cachedSignal))
                return cachedSignal;

            // A file lacking the mode gets EmptyPoints cached, so later calls return from the
            // cache without touching the index.
            if (!FileHasMode(filePath, requestedMode))
                return AgilentIndexedDataCache.CacheTotalSignal(filePath, requestedMode, restrictToFileKind: false, EmptyPoints);

            SignalPoints signalPoints = ExtractTotalIon(filePath, requestedMode, useMrmWildcard: false);
            if (signalPoints.PointCount == 0 && requestedMode == AgilentAcquisitionMode.Mrm)
            {
                // An empty MRM TIC falls back to the all-wildcard MRM request.
                if (AgilentIndexedDataCache.TryGetCachedTotalSignal(
                    filePath,
                    AgilentAcquisitionMode.Mrm,
                    restrictToFileKind: true,
                    out SignalPoints cachedWildcardSignal))
                    return cachedWildcardSignal;

                // Only the wildcard result is cached here, and the empty plain MRM result is not.
                // A repeat call therefore misses the false key, runs the plain extraction again,
                // gets nothing, and then returns the wildcard signal from the true key.
                signalPoints = ExtractTotalIon(filePath, AgilentAcquisitionMode.Mrm, useMrmWildcard: true);
                return AgilentIndexedDataCache.CacheTotalSignal(
                    filePath,
                    AgilentAcquisitionMode.Mrm,
                    restrictToFileKind: true,
                    signalPoints);
            }

            return AgilentIndexedDataCache.CacheTotalSignal(filePath, requestedMode, restrictToFileKind: false, signalPoints);
        }

        private static bool FileHasMode(string filePath, AgilentAcquisitionMode mode)
        {
            // GetTotalSignal has already replaced Unknown with Scan, so calls from there do not
            // reach the default arm.
            SampleIndex dataAccess = GetIndexedDataAccess(filePath);
            // The scan types passed to Has are the same that RentChromFilter and
            // ExtractTotalIon put into ScanType for each mode.
            return mode switch
            {
                AgilentAcquisitionMode.Sim => dataAccess.Has(ScanType.Sim),
                AgilentAcquisitionMode.Mrm => dataAccess.Has(ScanType.Mrm),
                // A file with neither SIM nor MRM series is still read as Scan.
                AgilentAcquisitionMode.Scan => dataAccess.Has(ScanType.Scan) || dataAccess.Has(ScanType.HighResolutionScan) || dataAccess.Has(ScanType.TotalIon) ||
                                              (!dataAccess.Has(ScanType.Sim) && !dataAccess.Has(ScanType.Mrm)),
                _ => true
            };
        }

        private SignalPoints ExtractTotalIon(string filePath, AgilentAcquisitionMode mode, bool useMrmWildcard)
        {
            SampleIndex dataAccess = GetIndexedDataAccess(filePath);
            ChromRequest chromFilter = RentChromFilter(mode);
            // The wildcard path needs both a true useMrmWildcard and MRM mode; a wildcard request
            // for any other mode gets a plain TIC.
            if (!useMrmWildcard || mode != AgilentAcquisitionMode.Mrm)
            {
                // The TIC kind replaces the extraction kind set by RentChromFilter; level and scan type
                // are set again to match the mode.
                chromFilter.Kind = ChromKind.Tic;
                if (mode == AgilentAcquisitionMode.Mrm)
                {
                    chromFilter.Level = MsLevel.MsMs;
                    chromFilter.ScanType = ScanType.Mrm;
                }
                else
                {
                    chromFilter.Level = MsLevel.Ms;
                    chromFilter.ScanType = mode == AgilentAcquisitionMode.Sim ? ScanType.Sim : ScanType.Scan;
                }
            }
            else
            {
                // The wildcard keeps the MRM extraction kind preset by RentChromFilter and sets
                // fixed Precursor and Product windows instead of switching to TIC. Polarity stays
                // at 0.
                chromFilter.Precursor = Window.Around(1000d, 1000d, 1000d);
                chromFilter.Product = Window.Around(1000d, 1000d, 1000d);
            }

            return ReadPoints(dataAccess, chromFilter);
        }

        public void ReadSampleFile(SampleFile sampleFile)
        {
            try
            {
                // Validation runs first. A failure sets an error status and skips all metadata
                // import.
                string? generatedBinError = IndexedDataConverter.TryGetMsScanBinValidationError(sampleFile.FileName);
                if (generatedBinError is not null)
                {
                    sampleFile.Status = "Error: " + generatedBinError;
                    return;
                }

                // The order matters: sequence import only fills fields that sample info left
                // blank, and the serial number is applied only if it is still missing after both.
                ImportFromSampleInfoValues(sampleFile);
                ImportFromSequenceValues(sampleFile);
                InstrumentSerialNumberReader.ApplyIfMissing(sampleFile);

                sampleFile.Status = "Ready";
            }
            catch (Exception ex)
            {
                // An exception from any step, including a sample_info.xml parse failure, becomes
                // an error status instead of propagating. Fields already assigned keep their
                // values.
                sampleFile.Status = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// A MassHunter data file is a directory with an AcqData subfolder.
        /// </summary>
        public bool IsMassHunterDataFile(string filePath)
        {
            if (!Directory.Exists(filePath))
                return false;

            // The .d extension is not checked here; FindSamples filters by it before calling this
            // method.
            if (!Directory.Exists(Path.Combine(filePath, AcqDataFolder)))
                return false;

            return true;
        }

        public void Prefetch(IReadOnlyList<string> filePaths, int maxDegreeOfParallelism = 0)
        {
            // maxDegreeOfParallelism is passed on unchanged, including the default 0.
            AgilentIndexedDataCache.Prefetch(filePaths, maxDegreeOfParallelism);
        }

        public HashSet<SampleFile> FindSamples(string path)
        {
            // Only immediate subdirectories whose names match *.d are considered. A missing path
            // makes Directory.GetDirectories throw, and nothing here catches it.
            var samples = Directory.GetDirectories(path, $"*{_dataFileExtension}", SearchOption.TopDirectoryOnly)
                .Where(IsMassHunterDataFile)
                .ToArray();

            return samples
                .Select(file => GetSampleFile(file))
                .ToHashSet();
        }

        private static SampleIndex GetIndexedDataAccess(string dataFilePath)
        {
            return AgilentIndexedDataCache.GetIndexedDataAccess(dataFilePath);
        }

        public SampleFile GetSampleFile(string dataFilePath)
        {
            var sampleFile = new SampleFile(dataFilePath)
            {
                DataProvider = this,
                FileName = dataFilePath
            };

            // Each existing source checked below overwrites FileDateTime, so a present data.ms
            // write time wins, then the Contents.xml write time, and otherwise the creation-time
            // lookup made on the Contents.xml path.
            string acqDataFilePath = System.IO.Path.Combine(
                dataFilePath, AcqDataFolder, ContentsXml);

            if (Directory.Exists(dataFilePath))
                sampleFile.FileDateTime = Directory.GetCreationTime(acqDataFilePath);

            acqDataFilePath = System.IO.Path.Combine(
                dataFilePath, AcqDataFolder, ContentsXml);
            if (System.IO.File.Exists(acqDataFilePath))
                sampleFile.FileDateTime = System.IO.File.GetLastWriteTime(acqDataFilePath);

            acqDataFilePath = System.IO.Path.Combine(dataFilePath, DataMs);
            if (System.IO.File.Exists(acqDataFilePath))
                sampleFile.FileDateTime = System.IO.File.GetLastWriteTime(acqDataFilePath);

            // The acquisition time starts as the file time, and ImportFromSampleInfoValues
            // replaces it only when sample_info.xml has a readable acquisition time.
            sampleFile.AcqDateTime = sampleFile.FileDateTime;

            return sampleFile;
        }

        private void ImportFromSampleInfoValues(SampleFile sampleFile)
        {
            string sampleInfoXmlFilePath = System.IO.Path.Combine(
                sampleFile.FileName, AcqDataFolder, SampleInfoXml);

            // A missing sample_info.xml leaves every field unchanged. ReadXml failures are not
            // caught here, so they reach ReadSampleFile's handler.
            if (!System.IO.File.Exists(sampleInfoXmlFilePath))
                return;

            var _sampleInfo = new SampleInfoDataSet();
            _sampleInfo.ReadXml(sampleInfoXmlFilePath);

            // These are plain assignments, so an empty value from the XML overwrites whatever the
            // sample file held.
            sampleFile.SampleName = _sampleInfo.SampleName;
            sampleFile.SampleGroup = _sampleInfo.SampleGroup;
            sampleFile.DoseName = _sampleInfo.LevelName;
            SampleInfoImporter.ApplyUserDefined(sampleFile, _sampleInfo.UserDefined);
            sampleFile.Comment = _sampleInfo.Comment;
            sampleFile.OperatorName = _sampleInfo.OperatorName;
            sampleFile.InstrumentName = _sampleInfo.InstrumentName;
            sampleFile.SamplePosition = _sampleInfo.SamplePosition;
            sampleFile.AcqMethod = _sampleInfo.Method;
            // A blank type becomes "Sample", which ImportFromSequenceValues treats as replaceable;
            // any other value is trimmed.
            sampleFile.SampleType = string.IsNullOrWhiteSpace(_sampleInfo.SampleType)
                ? "Sample"
                : _sampleInfo.SampleType.Trim();

            sampleFile.AcqDateTime = _sampleInfo.TryGetAcqTime(out DateTime acqDateTime)
                ? acqDateTime
                : sampleFile.AcqDateTime;

            // Dilution and Amount are only set when parsing succeeds; otherwise their previous
            // values stay.
            if (_sampleInfo.TryGetDilution(out double dilution))
                sampleFile.Dilution = dilution;

            if (_sampleInfo.TryGetSampleAmount(out double amount))
                sampleFile.Amount = amount;
        }

        private void ImportFromSequenceValues(SampleFile sampleFile)
        {
            string sequenceXmlFilePath = System.IO.Path.Combine(
                sampleFile.FileName, AcqDataFolder, SequenceXml);

            if (!System.IO.File.Exists(sequenceXmlFilePath))
                return;

            var _sequence = new SequenceDataSet();
            string xml = System.IO.File.ReadAllText(sequenceXmlFilePath);

            // Problem: .NET IO can't read xml attribute properties 'False' or 'True' but only starting with an *lower case* letter
            xml = xml.Replace("\"False\"", "\"false\"").Replace("\"True\"", "\"true\"");
            // A sequence.xml that cannot be read is ignored, and the sample keeps only its
            // sample-info values.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                try
                {
                    // ignore exception if sequence.xml cannot be loaded/read
                    _sequence.ReadXml(stream);
                }
                catch (Exception)
                {
                    return;
                }

                stream.Close();
            }

            // Only the first sequence row is used. A file with no rows adds nothing.
            SequenceDataSet.SequenceRow? _sequenceRow =
                _sequence.Sequence.FirstOrDefault();

            if (_sequenceRow is null)
                return;

            // The sequence type replaces a blank type or "Sample" in any casing, including the
            // default written during sample-info import. For example, a row type of " Blank "
            // becomes "Blank".
            if (string.IsNullOrWhiteSpace(sampleFile.SampleType)
                || string.Equals(sampleFile.SampleType, "Sample", StringComparison.OrdinalIgnoreCase))
            {
                if (!_sequenceRow.IsSampleTypeNull() && !string.IsNullOrWhiteSpace(_sequenceRow.SampleType))
                    sampleFile.SampleType = _sequenceRow.SampleType.Trim();
            }

            // The remaining fields are filled only when blank and when the row's column is not
            // null, so sample-info values take precedence.
            if (string.IsNullOrWhiteSpace(sampleFile.DoseName) && !_sequenceRow.IsLevelNameNull())
                sampleFile.DoseName = _sequenceRow.LevelName;

            if (string.IsNullOrWhiteSpace(sampleFile.SampleName) && !_sequenceRow.IsSampleNameNull())
                sampleFile.SampleName = _sequenceRow.SampleName;

            if (string.IsNullOrWhiteSpace(sampleFile.SampleGroup) && !_sequenceRow.IsSampleGroupNull())
                sampleFile.SampleGroup = _sequenceRow.SampleGroup;

            if (string.IsNullOrWhiteSpace(sampleFile.SampleInfo) && !_sequenceRow.IsSampleFileNull())
                sampleFile.SampleInfo = _sequenceRow.SampleFile;

            if (string.IsNullOrWhiteSpace(sampleFile.Comment) && !_sequenceRow.IsCommentNull())
                sampleFile.Comment = _sequenceRow.Comment;
        }

        public IReadOnlyList<MrmTransitionIdentity> GetMrmTransitions(string filePath)
        {
            // Transitions keep the reader's order, and each integer polarity is cast back to
            // IonPolarity.
            return AgilentMrmReader.GetMrmTransitions(filePath)
                .Select(transition => new MrmTransitionIdentity(
                    transition.PrecursorMz,
                    transition.ProductMz,
                    transition.ExpectedRt,
                    transition.CollisionEnergy,
                    transition.FragmentorVoltage,
                    FromAgilentIonPolarityFilter(transition.IonPolarity)))
                .ToList();
        }

        /// <summary>
        /// Centroid spectrum decoded from a MassHunter `.d` directory.
        ///
        /// `Mz` and `Intensities` are parallel arrays of the centroid data for one spectrum.
        /// </summary>
        public readonly record struct CentroidSpectrum(
            double RetentionTime,
            double[] Mz,
            float[] Intensities);

        /// <summary>
        /// Returns the SCAN spectra of a data file. Empty arrays represent a spectrum with no peaks.
        /// </summary>
        public IReadOnlyList<CentroidSpectrum> GetScanSpectra(string dataFilePath, int maxDegreeOfParallelism = 0)
            => GetSpectra(dataFilePath, scanType: ScanType.Scan, maxDegreeOfParallelism);

        /// <summary>
        /// Returns the spectra of the requested scan type. A SCAN request falls back to type 4;
        /// any request without spectra falls back to type 7951.
        /// </summary>
        public IReadOnlyList<CentroidSpectrum> GetSpectra(string dataFilePath, int scanType, int maxDegreeOfParallelism = 0)
        {
            // Each fallback is tried only when the previous attempt returns false, meaning the
            // read failed or had no retention times. The HighResolutionScan attempt follows only a
            // Scan request.
            SampleIndex dataAccess = GetIndexedDataAccess(dataFilePath);
            int type = scanType;

            if (TryPackSpectra(dataAccess, type, out CentroidSpectrum[] spectra))
                return spectra;

            if (type == ScanType.Scan && TryPackSpectra(dataAccess, ScanType.HighResolutionScan, out spectra))
                return spectra;

            if (TryPackSpectra(dataAccess, ScanType.All, out spectra))
                return spectra;

            return Array.Empty<CentroidSpectrum>();
        }

        private static bool TryPackSpectra(
            SampleIndex dataAccess,
            int type,
            out CentroidSpectrum[] spectra)
        {
            // spectra is set before any early return, so callers receive an empty array rather
            // than null on failure.
            spectra = Array.Empty<CentroidSpectrum>();
            if (!dataAccess.Spectra(type, out double[] retentionTimes,
                    out double[][] mz, out float[][] intensities) ||
                retentionTimes.Length == 0)
                return false;

            spectra = new CentroidSpectrum[retentionTimes.Length];
            // The loop counts retention times and indexes mz and intensities with the same index,
            // so those arrays need at least as many entries. A null per-scan array becomes an
            // empty one.
            for (int scan = 0; scan < retentionTimes.Length; scan++)
                spectra[scan] = new CentroidSpectrum(
                    retentionTimes[scan],
                    mz[scan] ?? Array.Empty<double>(),
                    intensities[scan] ?? Array.Empty<float>());

            return true;
        }

        public string AlternativeDllPath
        {
            // This is a relative path with backslash separators, returned as a fixed string.
            get => "AddIns\\VendorSupportFiles\\Agilent";
        }

        public string Version
        {
            get
            {
                // The informational version is preferred, then the assembly version, and the
                // result is null if neither is present.
                Assembly addin = GetType().Assembly;
                return addin.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                       ?? addin.GetName().Version?.ToString();
            }
        }
    }
}
