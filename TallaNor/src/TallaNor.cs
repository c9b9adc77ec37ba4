/*
 * Finds quantitation method XML on disk and turns it into compound objects. A method is either a
 * standalone .quantmethod.xml file or a folder holding DaMethod\Quant\quantitative.xml.
 * FindMethods checks a directory, its immediate subfolders and its top-level method files, and
 * returns MethodFile entries that point back at this importer. LoadMethod or ReadMethodFile reads
 * the XML into a QuantitationDataSet with constraints off. ImportCompounds then builds compounds,
 * ISTDs first, with signals, qualifiers and levels, and passes them to RaCompoundMerger.Merge. The
 * merged array is cached in _compounds, so GetCompounds reflects whichever load ran last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using static TallaNor.QuantitationDataSet;

namespace TallaNor
{
    public class TallaNor : IMethodImporter, IAddIn
    {
        /// <summary>
        /// IsMethodFolderPath compares both constants case-insensitively; GetFolderVersionFilePath
        /// appends the upper-case one.
        /// </summary>
        private const string _methodFolderExtensionUpper = ".M";   // .M
        private const string _methodFolderExtensionLower = ".m";   // .m
        private const string _methodFolderSubFolder1 = "DaMethod";
        private const string _methodFolderSubFolder2 = "Quant";
        private const string _methodFolderFileName = "quantitative.xml"; // Inside .M\DaMethod\Quant\
        private const string _methodFileExtension = ".quantmethod.xml";
        
        /// <summary>
        /// Set by each load, even when LoadMethod then finds no file and returns early.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Null until a load completes; GetCompounds turns null into an empty array.
        /// </summary>
        private ICompound[] _compounds;
        

        public TallaNor()
        {
            Name = GetType().Name;
        }
        public string Name { get; set; }


        /// <summary>
        /// Trims trailing separators first, so "D:\M\Pest.M\" becomes "D:\M\Pest.M". A path ending
        /// in .quantmethod.xml is returned as is if the file exists. Any other path is treated as a
        /// folder, and its DaMethod\Quant\quantitative.xml is returned if present, so the folder
        /// needs no .M suffix. Example: "D:\M\Pest.M" gives
        /// "D:\M\Pest.M\DaMethod\Quant\quantitative.xml". Returns null when the file is absent.
        /// </summary>
        public string GetMassHunterMethodXml(string filePath)
        {
            filePath = filePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            
            // If file, normalize .quantmethod.xml
            if (filePath.EndsWith(_methodFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                if (!File.Exists(filePath)) return null;
                return filePath;
            }
            // If folder, normalize .M\DaMethod\Quant\quantitative.xml
            else
            {
                var xmlFile = Path.Combine(filePath, _methodFolderSubFolder1, _methodFolderSubFolder2, _methodFolderFileName);
                if (!File.Exists(xmlFile)) return null;
                return xmlFile;
            }
        }

        /// <summary>
        /// Decides only whether the display name loses its ".M" suffix, not whether a folder counts
        /// as a method.
        /// </summary>
        private static bool IsMethodFolderPath(string path)
        {
            return path.EndsWith(_methodFolderExtensionUpper, StringComparison.OrdinalIgnoreCase) ||
                   path.EndsWith(_methodFolderExtensionLower, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Example: methodPath "D:\M" and methodName "Pest" give
        /// "D:\M\Pest.M\DaMethod\Quant\quantitative.xml".
        /// </summary>
        private string GetFolderVersionFilePath(string methodPath, string methodName)
        {
            return Path.Combine(methodPath, methodName + _methodFolderExtensionUpper,
                _methodFolderSubFolder1, _methodFolderSubFolder2, _methodFolderFileName);
        }

        /// <summary>
        /// Example: "D:\M" and "Pest" give "D:\M\Pest.quantmethod.xml".
        /// </summary>
        private string GetFileVersionFilePath(string methodPath, string methodName)
        {
            return Path.Combine(methodPath, methodName + _methodFileExtension);
        }

        /// <summary>
        /// Finds all method folders and method XML files in appfolder (method list directory)
        /// </summary>
        /// <returns>Set of MethodFile with "Name" and "MethodPath"</returns>
        public HashSet<MethodFile> FindMethods(string path)
        {
            // Trimming matters because GetDirectoryName on "D:\M\Pest.M\" would return the folder
            // itself rather than its parent. A null, blank or missing directory yields an empty
            // set.
            path = path?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
                return [];

            var methods = new List<MethodFile>();

            {
                // The chosen directory is itself tried as a method, with its parent as MethodPath,
                // so pointing directly at "D:\M\Pest.M" still lists Pest under "D:\M". At a drive
                // root the parent is null and this check is skipped.
                var parentPath = Path.GetDirectoryName(path);
                if (!string.IsNullOrWhiteSpace(parentPath))
                    TryAddMethodFolder(path, parentPath, methods);
            }

            // Only immediate subfolders are tried; deeper nesting is not searched.
            foreach (var subDir in Directory.EnumerateDirectories(path))
            {
                TryAddMethodFolder(subDir, path, methods);
            }

            // Only top-level files are matched. TryAddMethodFile checks each one again for
            // existence before adding it.
            foreach (var anyMethodFile in Directory.EnumerateFiles(path, "*" + _methodFileExtension, SearchOption.TopDirectoryOnly))
            {
                TryAddMethodFile(anyMethodFile, path, methods);
            }

            return new HashSet<MethodFile>(methods);
        }

        /// <summary>
        /// A folder without DaMethod\Quant\quantitative.xml is skipped silently. For the rest,
        /// MethodFile points at the XML file, while MethodPath keeps the listing directory.
        /// </summary>
        private void TryAddMethodFolder(string folderPath, string methodPath, List<MethodFile> methods)
        {
            string? methodFile = GetMassHunterMethodXml(folderPath);
            if (methodFile == null)
                return;

            var folderName = Path.GetFileName(folderPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            // "Pest.M" or "Pest.m" shows as "Pest"; a qualifying folder named "Pest" keeps its
            // name.
            var displayName = IsMethodFolderPath(folderName) ? Path.GetFileNameWithoutExtension(folderName) : folderName;

            methods.Add(new MethodFile(methodFile)
            {
                Name = displayName,
                MethodImporter = this,
                MethodPath = methodPath
            });
        }

        private void TryAddMethodFile(string filePath, string methodPath, List<MethodFile> methods)
        {
            string? methodFile = GetMassHunterMethodXml(filePath);
            if (methodFile == null)
                return;
            methods.Add(new MethodFile(methodFile)
            {
                Name = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filePath)),
                MethodImporter = this,
                MethodPath = methodPath
            });
        }

        /// <summary>
        /// If the file is missing, the method returns before importing, and _compounds keeps the
        /// result of any earlier load.
        /// </summary>
        public void LoadMethod(string filePath)
        {
            _filePath = filePath;

            if (!File.Exists(_filePath))
            {
                return;
            }

            QuantitationDataSet quantitationDataSet = new QuantitationDataSet();
            // With constraints off, rows whose keys or relations break the dataset schema rules
            // can still load instead of failing the whole read.
            quantitationDataSet.EnforceConstraints = false;
            try
            {
                // A read error is written to the console and is not rethrown. The import below
                // then runs on whatever rows were read, possibly none.
                quantitationDataSet.ReadXml(_filePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading XML file: " + ex.Message);
            }
            _compounds = ImportCompounds(quantitationDataSet);
        }

        #region IMethodImporter

        /// <summary>
        /// Returns the cached array from the last LoadMethod or ReadMethodFile; before either, it
        /// returns an empty array.
        /// </summary>
        public ICompound[] GetCompounds()
        {
            return _compounds ?? [];
        }

        /// <summary>
        /// Works like LoadMethod but has no existence check; a missing file surfaces as a caught
        /// read error. ReadDone, Status and CompoundCount are set after any read attempt, so an
        /// unreadable file shows as Ready with CompoundCount 0.
        /// </summary>
        public void ReadMethodFile(MethodFile info)
        {
            _filePath = info.PathAndName;
            QuantitationDataSet quantitationDataSet = new QuantitationDataSet();
            quantitationDataSet.EnforceConstraints = false;
            try
            {
                quantitationDataSet.ReadXml(_filePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading XML file: " + ex.Message);
            }
            _compounds = ImportCompounds(quantitationDataSet);
            info.CompoundCount = _compounds?.Length ?? 0;
            info.ReadDone = true;
            info.Status = "Ready";
        }

        /// <summary>
        /// ISTD rows are ordered first, so each target's ISTDCompoundID lookup finds its ISTD
        /// already in istds. The secondary order comes from RaCompoundMerger.GetImportSortOrder.
        /// Example: target A (ID 1, ISTD ID 2) and ISTD B (ID 2) import as B then A, so A.Istd is
        /// B. An ISTD that references an ISTD imported after it gets null. A duplicate CompoundID
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private ICompound[] ImportCompounds(QuantitationDataSet dataSet)
        {
            var istds = new Dictionary<short, ICompound>();
            var compounds = new Dictionary<short, ICompound>();

            foreach (var compoundRow in dataSet.TargetCompound
                .OrderByDescending(static c => c.IsISTDFlagNull() == false && c.ISTDFlag)
                .ThenBy(static c => RaCompoundMerger.GetImportSortOrder(
                    c.IsISTDFlagNull() == false && c.ISTDFlag,
                    RaCompoundMerger.IsAdditionalQntKey(c.IsCompoundNameNull() ? null : c.CompoundName))))
            {
                var compound = ImportCompound(compoundRow, istds);
                if (compoundRow.IsISTDFlagNull() == false && compoundRow.ISTDFlag)
                {
                    istds.Add(compoundRow.CompoundID, compound);
                }
                compounds.Add(compoundRow.CompoundID, compound);
            }

            // The merged result, not the raw per-row compounds, is what callers receive.
            return RaCompoundMerger.Merge(compounds.Values);
        }

        /// <summary>
        /// Signals[0] is always the compound row's own ion, followed by its qualifiers in row
        /// order, then one level per calibration row. The compound's ScanType becomes the default
        /// mode for qualifiers that have none.
        /// </summary>
        private Compound ImportCompound(TargetCompoundRow compoundRow, Dictionary<short, ICompound> istds)
        {
            var compound = ImportCompoundValues(compoundRow, istds);

            var acquisitionMode = MassHunterScanType.ToAcquisitionMode(
                compoundRow.IsScanTypeNull() ? null : compoundRow.ScanType);

            {
                var qualifierRow = ImportSignal(compoundRow, acquisitionMode: acquisitionMode);
                compound.Signals.Add(qualifierRow);
            }

            compound.Signals.AddRange(compoundRow.GetTargetQualifierRows()
                .Select(r => ImportQualifier(r, acquisitionMode)));

            {
                var calibrationRows = compoundRow.GetCalibrationRows();
                foreach (var calibrationRow in calibrationRows)
                {
                    compound.Levels.Add(ImportLevel(calibrationRow));
                }
            }

            return compound;
        }

        /// <summary>
        /// The stored name is split into a base name and an optional slice key; a non-null key
        /// marks the compound as a variant and becomes QntKey.
        /// </summary>
        private static Compound ImportCompoundValues(TargetCompoundRow compoundRow, Dictionary<short, ICompound> istds)
        {
            var (baseName, sliceKey) = RaCompoundMerger.ParseImportedCompoundNameWithSlice(
                compoundRow.IsCompoundNameNull() ? null : compoundRow.CompoundName);

            // Missing fields fall back to fixed values: group "DefaultGroup", time 0.0, and
            // "Unknown" for curve settings so each parser takes its default arm. The left delta is
            // negated, so a delta of 0.2 gives BeginOffset -0.2, a signed offset from Time. The
            // qualifier tolerance counts as relative when the field is absent or exactly
            // "Relative", case-sensitive. An ISTD ID not found in istds leaves Istd null.
            return new Compound
            {
                Name = baseName,
                IsRaVariant = sliceKey != null,
                QntKey = sliceKey ?? string.Empty,
                Group = compoundRow.IsCompoundGroupNull() ? "DefaultGroup" : compoundRow.CompoundGroup,
                Time = compoundRow.IsRetentionTimeNull() ? 0.0 : compoundRow.RetentionTime,
                BeginOffset = compoundRow.IsLeftRetentionTimeDeltaNull() ? null : -compoundRow.LeftRetentionTimeDelta,
                EndOffset = compoundRow.IsRightRetentionTimeDeltaNull() ? null : compoundRow.RightRetentionTimeDelta,
                IsIstd = !compoundRow.IsISTDFlagNull() && compoundRow.ISTDFlag,
                IsTimeReference = false, // No corresponding attribute in Agilent's XML
                QuantitateByHeight = !compoundRow.IsQuantitateByHeightNull() && compoundRow.QuantitateByHeight,
                Istd = compoundRow.IsISTDCompoundIDNull() ? null : istds.GetValueOrDefault(compoundRow.ISTDCompoundID),
                IsQualifierToleranceRelative = compoundRow.IsUncertaintyRelativeOrAbsoluteNull() || compoundRow.UncertaintyRelativeOrAbsolute == "Relative",
                CurveFit = ParseCurveFit(compoundRow.IsCurveFitNull() ? "Unknown" : compoundRow.CurveFit),
                CurveWeight = ParseCurveFitWeight(compoundRow.IsCurveFitWeightNull() ? "Unknown" : compoundRow.CurveFitWeight),
                CurveOrigin = ParseCurveFitOrigin(compoundRow.IsCurveFitOriginNull() ? "Unknown" : compoundRow.CurveFitOrigin),
                ConcentrationLowerLimit = compoundRow.IsLimitOfDetectionNull() ? null : compoundRow.LimitOfDetection,
                ConcentrationLowLimit = compoundRow.IsLimitOfQuantitationNull() ? null : compoundRow.LimitOfQuantitation,
                ConcentrationHighLimit = compoundRow.IsSampleAmountLimitHighNull() ? null : compoundRow.SampleAmountLimitHigh,
                IstdConcentration = compoundRow.IsISTDConcentrationNull() ? null : compoundRow.ISTDConcentration,
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any other value, including "Unknown", gives
        /// Ignore.
        /// </summary>
        private static CurveOrigin ParseCurveFitOrigin(string origin)
        {
            return origin switch
            {
                "originIgnore" => CurveOrigin.Ignore,
                "originForce" => CurveOrigin.Force,
                "originInclude" => CurveOrigin.Include,
                _ => CurveOrigin.Ignore // Default to Ignore if not set
            };
        }

        /// <summary>
        /// Both "weightOneOverYSqared" and "weightOneOverYSquared" map to OneOverYSquared; any
        /// unmatched string gives Equal.
        /// </summary>
        private static CurveWeight ParseCurveFitWeight(string weight)
        {
            return weight switch
            {
                "weightEqual" => CurveWeight.Equal,
                "weightOneOverX" => CurveWeight.OneOverX,
                "weightOneOverXSquared" => CurveWeight.OneOverXSquared,
                "weightOneOverY" => CurveWeight.OneOverY,
                "weightOneOverYSqared" => CurveWeight.OneOverYSquared,
                "weightOneOverYSquared" => CurveWeight.OneOverYSquared,
                "weightLog" => CurveWeight.Log,
                "weightOneOverSDSquared" => CurveWeight.OneOverSDSquared,
                _ => CurveWeight.Equal // Default to Equal if not set
            };
        }

        /// <summary>
        /// Unmatched strings, including "Unknown", give Linear.
        /// </summary>
        private static CurveFit ParseCurveFit(string fit)
        {
            return fit switch
            {
                "fitLinear" => CurveFit.Linear,
                "fitQuadratic" => CurveFit.Quadratic,
                "fitAverageOfResponseFactors" => CurveFit.AverageOfResponseFactors,
                "fitPower" => CurveFit.Power,
                "fitFirstOrderLog" => CurveFit.FirstOrderLog,
                "fitSecondOrderLog" => CurveFit.SecondOrderLog,
                _ => CurveFit.Linear // Default to Linear if not set
            };
        }

        /// <summary>
        /// A missing concentration becomes 0.0, not NaN, and a missing name becomes "DefaultLevel".
        /// </summary>
        private static Level ImportLevel(CalibrationRow levelRow)
        {
            return new Level
            {
                Name = levelRow.IsLevelNameNull() ? "DefaultLevel" : levelRow.LevelName,
                Concentration = levelRow.IsLevelConcentrationNull() ? 0.0 : levelRow.LevelConcentration
            };
        }


        /// <summary>
        /// A qualifier's own ScanType wins over the compound's. Only an absent ScanType inherits
        /// the compound mode; a present but unrecognized one becomes Unknown. Missing masses,
        /// response and uncertainty become 0.0, and RelativeResponse is stored as Percent.
        /// </summary>
        private static Signal ImportQualifier(
            TargetQualifierRow qualifierRow,
            ChromatogramAcquisitionMode compoundAcquisitionMode)
        {
            var qualifierAcquisitionMode = qualifierRow.IsScanTypeNull()
                ? compoundAcquisitionMode
                : MassHunterScanType.ToAcquisitionMode(qualifierRow.ScanType);

            return new Signal
            {
                Name = qualifierRow.IsQualifierNameNull() ? "DefaultQualifier" : qualifierRow.QualifierName,
                Mass1 = qualifierRow.IsSelectedMZNull() ? 0.0 : qualifierRow.SelectedMZ,
                Mass2 = qualifierRow.IsMZNull() ? 0.0 : qualifierRow.MZ,
                CollisionEnergy = qualifierRow.IsCollisionEnergyNull() ? null : qualifierRow.CollisionEnergy,
                FragmentorVoltage = qualifierRow.IsFragmentorVoltageNull() ? null : qualifierRow.FragmentorVoltage,
                IonPolarity = ParseIonPolarity(qualifierRow.IsIonPolarityNull() ? null : qualifierRow.IonPolarity),
                AcquisitionMode = qualifierAcquisitionMode,
                Percent = qualifierRow.IsRelativeResponseNull() ? 0.0 : qualifierRow.RelativeResponse,
                Tolerance = qualifierRow.IsUncertaintyNull() ? 0.0 : qualifierRow.Uncertainty,
                IsQuant = false,
                IsQualifierBase = false
            };
        }

        /// <summary>
        /// The compound row's own ion becomes the quant signal, flagged IsQuant and
        /// IsQualifierBase. It has a fixed Percent of 100 and a Tolerance of 20, since those values
        /// are not read from the row.
        /// </summary>
        private static Signal ImportSignal(TargetCompoundRow compoundRow, ChromatogramAcquisitionMode acquisitionMode)
        {
            return new Signal
            {
                Name = compoundRow.IsSignalNameNull() ? "DefaultSignal" : compoundRow.SignalName,
                Mass1 = compoundRow.IsSelectedMZNull() ? 0.0 : compoundRow.SelectedMZ,
                Mass2 = compoundRow.IsMZNull() ? 0.0 : compoundRow.MZ,
                CollisionEnergy = compoundRow.IsCollisionEnergyNull() ? null : compoundRow.CollisionEnergy,
                FragmentorVoltage = compoundRow.IsFragmentorVoltageNull() ? null : compoundRow.FragmentorVoltage,
                IonPolarity = ParseIonPolarity(compoundRow.IsIonPolarityNull() ? null : compoundRow.IonPolarity),
                AcquisitionMode = acquisitionMode,
                Percent = 100,
                Tolerance = 20,
                IsQuant = true,
                IsQualifierBase = true
            };
        }

        /// <summary>
        /// The TryParse success flag is ignored, and whatever it writes to the out value is
        /// returned, null input included.
        /// </summary>
        private static IonPolarity? ParseIonPolarity(string? value)
        {
            IonPolaritySpec.TryParse(value, out var parsed);
            return parsed;
        }
        #endregion


        /// <summary>
        /// The same relative path that AddInBootstrap exposes.
        /// </summary>
        public string AlternativeDllPath => @"AddIns\VendorSupportFiles\Agilent";

        /// <summary>
        /// Prefers the informational version attribute and falls back to the assembly version
        /// number. It returns null only when neither is available.
        /// </summary>
        public string? Version
        {
            get
            {
                var assembly = GetType().Assembly;
                return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                       ?? assembly.GetName().Version?.ToString();
            }
        }
    }
}
