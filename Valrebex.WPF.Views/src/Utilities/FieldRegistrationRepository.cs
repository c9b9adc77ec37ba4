/*
 * Builds and serves a process-wide, case-insensitive catalog of grid column definitions, each
 * holding default long and short headers, a tooltip, a format reference, an optional alignment and
 * a sort order. Initialize fills it once, in a fixed sequence whose order decides which source
 * wins: hand-written entries, catalog-only extras, a reflection scan of view classes for
 * ColumnAttribute properties, a copy of Analyte entries under Istd, format alignment with view
 * attributes, and canonical header and tooltip defaults. Get, GetByFieldIdentity and GetAll each
 * call Initialize first. FieldRegistration reads user overrides from AppSettings on every property
 * access, and the Set methods write those overrides and flag the settings as changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using Valrebex.Core.Attributes;
using Valrebex.Core.Configuration;
using Valrebex.Core.Configuration.Settings;
using Valrebex.Core.Interfaces;
using Valrebex.GridViewModels.Views.Run;
using Valrebex.WPF.Views.Utilities.Configuration;

namespace Valrebex.WPF.Views.Utilities
{
    /// <summary>
    /// Central registry of data fields that can be used to create synchronized data column
    /// instances across multiple DataGrid instances. Keyed by "SourceObject.PropertyName"
    /// (e.g. "Sample.Acquired").
    /// </summary>
    public static class FieldRegistrationRepository
    {
        /// <summary>
        /// All registrations keyed by "SourceObject.PropertyName" (case-insensitive).
        /// </summary>
        private static readonly Dictionary<string, FieldRegistration> _byKey = new Dictionary<string, FieldRegistration>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set at the very start of Initialize, before any entry is added. A nested call made while
        /// Initialize is running returns at once and sees a partly filled registry, and a run that
        /// throws part way is never repeated.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Matches a lowercase letter or digit followed by an uppercase letter.
        /// HumanizePropertyName puts a space between the two, so "QuantCount" becomes "Quant Count"
        /// and "R2Value" becomes "R2 Value". A run of capitals such as "ISTDName" is not split,
        /// because the character before each capital must be lowercase or a digit.
        /// </summary>
        private static readonly Regex _humanizeRegex = new Regex("([a-z0-9])([A-Z])", RegexOptions.CultureInvariant);

        /// <summary>
        /// Later steps in this method rely on earlier ones having run. The view scan only fills
        /// gaps, the mirror copies what exists by then, and the format sync and canonical defaults
        /// rewrite entries already present.
        /// </summary>
        public static void Initialize()
        {
            // Later calls return immediately, so Get, GetByFieldIdentity and GetAll can call this
            // on every access and callers need not invoke it themselves.
            if (_initialized) return;
            _initialized = true;

            // Each key is written out by hand as "Source.Property", and Register stores the entry
            // by key. A later Register with the same key in any letter case replaces this entry.
            // nameof yields only the last identifier, so FormatKey here is the string "DateTime",
            // which ResolveFormat later hands to AppSettings.Settings.GetFormat.
            var sampleAcquired = new FieldRegistration
            {
                Key = "Sample.Acquired",
                SourceObjectName = "Sample",
                PropertyName = "Acquired",
                DefaultLongHeader = "Acquired",
                DefaultShortHeader = "Acq",
                FormatKey = nameof(AppSettings.Formats.DateTime),
                DefaultTooltip = "Date and time when data was acquired",
                DefaultOrder = 10
            };
            Register(sampleAcquired);

            // No FormatKey or DefaultFormatString is set, so FormatString resolves to null unless
            // a user override or a view Format attribute later supplies one.
            var sampleSampleName = new FieldRegistration
            {
                Key = "Sample.SampleName",
                SourceObjectName = "Sample",
                PropertyName = "SampleName",
                DefaultLongHeader = "Sample",
                DefaultShortHeader = "Sample",
                DefaultTooltip = "Sample name",
                DefaultOrder = 20
            };
            Register(sampleSampleName);

            // Order 21 places this entry right after SampleName (20) in GetAll. GetAll sorts by
            // DefaultOrder across all sources, not per source, so entries from other sources with
            // nearby numbers interleave with these.
            var sampleSmpKey = new FieldRegistration
            {
                Key = "Sample.SmpKey",
                SourceObjectName = "Sample",
                PropertyName = "SmpKey",
                DefaultLongHeader = "SmpKey",
                DefaultShortHeader = "SmpKey",
                DefaultTooltip = "Sample key (edit sets ManualSmpKey; clear to use auto key from the extraction table)",
                DefaultOrder = 21
            };
            Register(sampleSmpKey);

            // Uses order 20, the same as Sample.SampleName. GetAll breaks such ties by key, so
            // "Result.ResultSelected" is listed before "Sample.SampleName".
            var resultResultSelected = new FieldRegistration
            {
                Key = "Result.ResultSelected",
                SourceObjectName = "Result",
                PropertyName = "ResultSelected",
                DefaultLongHeader = "Result sel",
                DefaultShortHeader = "RSel",
                DefaultTooltip = "This quant result is the effective selection for the peak candidate. Check to pin; uncheck to restore auto.",
                DefaultOrder = 20
            };
            Register(resultResultSelected);

            var resultResultRejected = new FieldRegistration
            {
                Key = "Result.ResultRejected",
                SourceObjectName = "Result",
                PropertyName = "ResultRejected",
                DefaultLongHeader = "Result rej",
                DefaultShortHeader = "RRej",
                DefaultTooltip = "Exclude this quant result from automatic result selection.",
                DefaultOrder = 21
            };
            Register(resultResultRejected);

            // Registration order does not affect sorting. This entry is added before ResultSource
            // and the Key fields but numbered 26, so the Result fields list as 20 selected, 21
            // rejected, 22 source, 23 to 25 for the key-level trio, then 26 approved, 27 reinject,
            // 28 reason and 29 dilution.
            var resultResultApproved = new FieldRegistration
            {
                Key = "Result.ResultApproved",
                SourceObjectName = "Result",
                PropertyName = "ResultApproved",
                DefaultLongHeader = "Result app",
                DefaultShortHeader = "RApp",
                DefaultTooltip = "Review flag: this quant result is approved.",
                DefaultOrder = 26
            };
            Register(resultResultApproved);

            var resultResultReinject = new FieldRegistration
            {
                Key = "Result.ResultReinject",
                SourceObjectName = "Result",
                PropertyName = "ResultReinject",
                DefaultLongHeader = "Result inj",
                DefaultShortHeader = "RInj",
                DefaultTooltip = "Review flag: this quant result should be reinjected.",
                DefaultOrder = 27
            };
            Register(resultResultReinject);

            var resultResultRejectReason = new FieldRegistration
            {
                Key = "Result.ResultRejectReason",
                SourceObjectName = "Result",
                PropertyName = "ResultRejectReason",
                DefaultLongHeader = "R reason",
                DefaultShortHeader = "RRsn",
                DefaultTooltip = "Free-text reason for rejecting this quant result.",
                DefaultOrder = 28
            };
            Register(resultResultRejectReason);

            // Shares the Dilution format key with Sample.SampleReinjectDilution, so the one
            // AppSettings format behind that key formats both reinject-dilution columns.
            var resultResultReinjectDilution = new FieldRegistration
            {
                Key = "Result.ResultReinjectDilution",
                SourceObjectName = "Result",
                PropertyName = "ResultReinjectDilution",
                DefaultLongHeader = "R inj dil",
                DefaultShortHeader = "RDil",
                FormatKey = nameof(AppSettings.Formats.Dilution),
                DefaultTooltip = "Dilution factor to use when this quant result is reinjected.",
                DefaultOrder = 29
            };
            Register(resultResultReinjectDilution);

            var resultResultSource = new FieldRegistration
            {
                Key = "Result.ResultSource",
                SourceObjectName = "Result",
                PropertyName = "ResultSource",
                DefaultLongHeader = "Result src",
                DefaultShortHeader = "RSrc",
                DefaultTooltip = "How the quant result was selected: A = automatic, M = manual pin.",
                DefaultOrder = 22
            };
            Register(resultResultSource);

            // KeySelected, KeyRejected and KeySource take orders 23, 24 and 25. In GetAll this
            // places them between ResultSource (22) and ResultApproved (26).
            var resultKeySelected = new FieldRegistration
            {
                Key = "Result.KeySelected",
                SourceObjectName = "Result",
                PropertyName = "KeySelected",
                DefaultLongHeader = "Key sel",
                DefaultShortHeader = "KSel",
                DefaultTooltip = "Reported result for this analyte within the sample-key group. Check to pin; uncheck to restore auto.",
                DefaultOrder = 23
            };
            Register(resultKeySelected);

            var resultKeyRejected = new FieldRegistration
            {
                Key = "Result.KeyRejected",
                SourceObjectName = "Result",
                PropertyName = "KeyRejected",
                DefaultLongHeader = "Key rej",
                DefaultShortHeader = "KRej",
                DefaultTooltip = "Exclude this sample from automatic sample-key reporting for this analyte.",
                DefaultOrder = 24
            };
            Register(resultKeyRejected);

            var resultKeySource = new FieldRegistration
            {
                Key = "Result.KeySource",
                SourceObjectName = "Result",
                PropertyName = "KeySource",
                DefaultLongHeader = "Key src",
                DefaultShortHeader = "KSrc",
                DefaultTooltip = "How the sample-key choice was selected: A = automatic, M = manual pin.",
                DefaultOrder = 25
            };
            Register(resultKeySource);

            // Added after the Result entries but numbered 22, so it sorts among the early Sample
            // fields. It ties with Result.ResultSource, and the key tie-break lists
            // "Result.ResultSource" first.
            var sampleSampleAmount = new FieldRegistration
            {
                Key = "Sample.SampleAmount",
                SourceObjectName = "Sample",
                PropertyName = "SampleAmount",
                DefaultLongHeader = "Amount",
                DefaultShortHeader = "Amount",
                FormatKey = nameof(AppSettings.Formats.SampleAmount),
                DefaultTooltip = "Sample amount",
                DefaultOrder = 22
            };
            Register(sampleSampleAmount);

            // The header contains a superscript character but the key is plain text. Lookups by
            // "CalBracket.R2" do not depend on how the header renders.
            var calBracketR2 = new FieldRegistration
            {
                Key = "CalBracket.R2",
                SourceObjectName = "CalBracket",
                PropertyName = "R2",
                DefaultLongHeader = "R²",
                DefaultShortHeader = "R²",
                FormatKey = nameof(AppSettings.Formats.CurveR2),
                DefaultTooltip = "Calibration-curve coefficient of determination R²",
                DefaultOrder = 100
            };
            Register(calBracketR2);

            // Orders 100 and 110 put the calibration-bracket pair after every entry numbered below
            // 100 and before the chromatogram columns at 210 to 214.
            var calBracketFormula = new FieldRegistration
            {
                Key = "CalBracket.Formula",
                SourceObjectName = "CalBracket",
                PropertyName = "Formula",
                DefaultLongHeader = "Formula",
                DefaultShortHeader = "Formula",
                DefaultTooltip = "Fitted calibration-curve formula",
                DefaultOrder = 110
            };
            Register(calBracketFormula);

            // MirrorSourceRegistrations later copies this entry to "Istd.MthRt" with order 51,
            // unless that key exists by then. Before canonical defaults apply, the copy's long
            // header becomes "ISTD RT mth" and its short header "ISRT m", because a six-character
            // short header is cut to four characters after the "IS" prefix.
            var analyteMthRt = new FieldRegistration
            {
                Key = "Analyte.MthRt",
                SourceObjectName = "Analyte",
                PropertyName = "MthRt",
                DefaultLongHeader = "RT mth",
                DefaultShortHeader = "RT mth",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "Method expected RT. Edits apply to this method analyte on every sample that uses it.",
                DefaultOrder = 50
            };
            Register(analyteMthRt);

            // The two-part source "Compound.Peak" is also what ResolveAutoRegisterSource returns
            // for PeakView, so PeakView's columns produce keys of this form. The view scan skips
            // PeakView.ActRt outright, which leaves this hand-written entry as that key's
            // definition.
            var compoundPeakActRt = new FieldRegistration
            {
                Key = "Compound.Peak.ActRt",
                SourceObjectName = "Compound.Peak",
                PropertyName = "ActRt",
                DefaultLongHeader = "RT",
                DefaultShortHeader = "RT",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "Actual retention time",
                DefaultOrder = 51
            };
            Register(compoundPeakActRt);

            // If PeakView declares a non-null Format value on its Response column,
            // SyncRegistrationFormatsFromViews replaces the format stored here with the view's
            // value.
            var compoundPeakResponse = new FieldRegistration
            {
                Key = "Compound.Peak.Response",
                SourceObjectName = "Compound.Peak",
                PropertyName = "Response",
                DefaultLongHeader = "Rsp",
                DefaultShortHeader = "Rsp",
                FormatKey = nameof(AppSettings.Formats.Response),
                DefaultTooltip = "Peak response used for quantitation (area or height)",
                DefaultOrder = 52
            };
            Register(compoundPeakResponse);

            // Mass1 and Mass2 use two separate format keys, so precursor and fragment masses draw
            // their formats from different AppSettings entries.
            Register(new FieldRegistration
            {
                Key = "Signal.Mass1",
                SourceObjectName = "Signal",
                PropertyName = "Mass1",
                DefaultLongHeader = "Mass 1",
                DefaultShortHeader = "Mass 1",
                FormatKey = nameof(AppSettings.Formats.Mass1),
                DefaultTooltip = "Precursor mass used to extract the signal chromatogram.",
                DefaultOrder = 53
            });
            Register(new FieldRegistration
            {
                Key = "Signal.Mass2",
                SourceObjectName = "Signal",
                PropertyName = "Mass2",
                DefaultLongHeader = "Mass 2",
                DefaultShortHeader = "Mass 2",
                FormatKey = nameof(AppSettings.Formats.Mass2),
                DefaultTooltip = "Fragment mass used to extract the signal chromatogram.",
                DefaultOrder = 54
            });
            // CollisionEnergy and FragmentorVoltage reuse the format keys that the
            // MethodChannelLayout entries of the same names also use. The Signal and
            // MethodChannelLayout columns therefore share one AppSettings format each.
            Register(new FieldRegistration
            {
                Key = "Signal.CollisionEnergy",
                SourceObjectName = "Signal",
                PropertyName = "CollisionEnergy",
                DefaultLongHeader = "CE",
                DefaultShortHeader = "CE",
                FormatKey = nameof(AppSettings.Formats.CollisionEnergy),
                DefaultTooltip = "Collision energy used to extract the signal chromatogram.",
                DefaultOrder = 55
            });
            Register(new FieldRegistration
            {
                Key = "Signal.FragmentorVoltage",
                SourceObjectName = "Signal",
                PropertyName = "FragmentorVoltage",
                DefaultLongHeader = "Frag V",
                DefaultShortHeader = "Frag V",
                FormatKey = nameof(AppSettings.Formats.FragmentorVoltage),
                DefaultTooltip = "Fragmentor voltage used to extract the signal chromatogram.",
                DefaultOrder = 56
            });
            // IonPolarity, SigName and Title carry no format. Their FormatString stays null unless
            // a view attribute or a user override supplies one.
            Register(new FieldRegistration
            {
                Key = "Signal.IonPolarity",
                SourceObjectName = "Signal",
                PropertyName = "IonPolarity",
                DefaultLongHeader = "Polarity",
                DefaultShortHeader = "Polarity",
                DefaultTooltip = "Ion polarity used to extract the signal chromatogram.",
                DefaultOrder = 57
            });
            Register(new FieldRegistration
            {
                Key = "Signal.SigName",
                SourceObjectName = "Signal",
                PropertyName = "SigName",
                DefaultLongHeader = "SigName",
                DefaultShortHeader = "SigName",
                DefaultTooltip = "Signal name from Mass 1 and Mass 2 formats.",
                DefaultOrder = 58
            });
            Register(new FieldRegistration
            {
                Key = "Signal.Title",
                SourceObjectName = "Signal",
                PropertyName = "Title",
                DefaultLongHeader = "Title",
                DefaultShortHeader = "Title",
                DefaultTooltip = "Signal title: masses, polarity (P/N/M), collision energy (C), and fragmentor (F).",
                DefaultOrder = 59
            });
            // GetByFieldIdentity reaches this entry directly for source "Channel". It also reaches
            // it through suffix matching for longer sources that end in ".Channel" and have no
            // entry of their own.
            Register(new FieldRegistration
            {
                Key = "Channel.SigName",
                SourceObjectName = "Channel",
                PropertyName = "SigName",
                DefaultLongHeader = "SigName",
                DefaultShortHeader = "SigName",
                DefaultTooltip = "Signal name from Mass 1 and Mass 2 formats.",
                DefaultOrder = 60
            });
            // This is the one hand-written key built by a helper instead of a literal, and
            // Register stores the entry under whatever string the helper returns.
            // GetByFieldIdentity with source "Result.Signal.Channel" and property "SigName" finds
            // it either by the direct key or by the source-and-property match that follows.
            Register(new FieldRegistration
            {
                Key = GridLayoutFieldNames.RegistrationKey("Result.Signal.Channel", "SigName"),
                SourceObjectName = "Result.Signal.Channel",
                PropertyName = "SigName",
                DefaultLongHeader = "SigName",
                DefaultShortHeader = "SigName",
                DefaultTooltip = "Signal name from Mass 1 and Mass 2 formats.",
                DefaultOrder = 61
            });
            // Several entries share order 61: Channel.Title, the entry above,
            // SignalChoice.EndOffset and MethodChannelLayout.BegRt. Ties sort by key, so
            // "Channel.Title" comes first among them.
            Register(new FieldRegistration
            {
                Key = "Channel.Title",
                SourceObjectName = "Channel",
                PropertyName = "Title",
                DefaultLongHeader = "Title",
                DefaultShortHeader = "Title",
                DefaultTooltip = "Channel title (custom name, or signal masses with polarity P/N/M, collision energy C, and fragmentor F).",
                DefaultOrder = 61
            });

            // The SignalChoice orders 55 to 64 overlap the Signal range (53 to 59) and the
            // MethodChannelLayout range (50 to 67). GetAll therefore interleaves these groups
            // rather than listing each as a block.
            var signalChoiceUse = new FieldRegistration
            {
                Key = "SignalChoice.Use",
                SourceObjectName = "SignalChoice",
                PropertyName = "Use",
                DefaultLongHeader = "Use",
                DefaultShortHeader = "Use",
                DefaultTooltip = "Include this signal in the method when saved (on by default for method rows, off for data rows)",
                DefaultOrder = 55
            };
            Register(signalChoiceUse);

            var signalChoiceIsQuantifier = new FieldRegistration
            {
                Key = "SignalChoice.IsQuantifier",
                SourceObjectName = "SignalChoice",
                PropertyName = "IsQuantifier",
                DefaultLongHeader = "Quant",
                DefaultShortHeader = "Quant",
                DefaultTooltip = "Quantifier signal for this analyte (only one per analyte among used method rows)",
                DefaultOrder = 56
            };
            Register(signalChoiceIsQuantifier);

            // IsQuantifier and IsQualifier both use order 56, and the key tie-break lists
            // "SignalChoice.IsQualifier" before "SignalChoice.IsQuantifier".
            var signalChoiceIsQualifier = new FieldRegistration
            {
                Key = "SignalChoice.IsQualifier",
                SourceObjectName = "SignalChoice",
                PropertyName = "IsQualifier",
                DefaultLongHeader = "Qual",
                DefaultShortHeader = "Qual",
                DefaultTooltip = "Qualifier signal (mutually exclusive with quantifier; both off means no signal role)",
                DefaultOrder = 56
            };
            Register(signalChoiceIsQualifier);

            var signalChoiceAnalyteName = new FieldRegistration
            {
                Key = "SignalChoice.AnalyteName",
                SourceObjectName = "SignalChoice",
                PropertyName = "AnalyteName",
                DefaultLongHeader = "Analyte",
                DefaultShortHeader = "Analyte",
                DefaultTooltip = "Analyte name",
                DefaultOrder = 57
            };
            Register(signalChoiceAnalyteName);

            // Rt, DataRt and both offsets use the RetentionTime key. A change to that single
            // AppSettings format reaches every column here that names it, unless a column has its
            // own user override.
            var signalChoiceRt = new FieldRegistration
            {
                Key = "SignalChoice.Rt",
                SourceObjectName = "SignalChoice",
                PropertyName = "Rt",
                DefaultLongHeader = "RT",
                DefaultShortHeader = "RT",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "Retention time (min)",
                DefaultOrder = 58
            };
            Register(signalChoiceRt);

            var signalChoiceDataRt = new FieldRegistration
            {
                Key = "SignalChoice.DataRt",
                SourceObjectName = "SignalChoice",
                PropertyName = "DataRt",
                DefaultLongHeader = "Data RT",
                DefaultShortHeader = "Data RT",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "Average measured retention time from selected samples",
                DefaultOrder = 59
            };
            Register(signalChoiceDataRt);

            var signalChoiceBeginOffset = new FieldRegistration
            {
                Key = "SignalChoice.BeginOffset",
                SourceObjectName = "SignalChoice",
                PropertyName = "BeginOffset",
                DefaultLongHeader = "Beg off",
                DefaultShortHeader = "Beg off",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "Begin RT offset relative to expected RT",
                DefaultOrder = 60
            };
            Register(signalChoiceBeginOffset);

            var signalChoiceEndOffset = new FieldRegistration
            {
                Key = "SignalChoice.EndOffset",
                SourceObjectName = "SignalChoice",
                PropertyName = "EndOffset",
                DefaultLongHeader = "End off",
                DefaultShortHeader = "End off",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "End RT offset relative to expected RT",
                DefaultOrder = 61
            };
            Register(signalChoiceEndOffset);

            // DataQualifierPercent, MethodQualifierPercent and the tolerance column all resolve
            // through the QualifierPercent format key.
            Register(new FieldRegistration
            {
                Key = "SignalChoice.DataQualifierPercent",
                SourceObjectName = "SignalChoice",
                PropertyName = "DataQualifierPercent",
                DefaultLongHeader = "Data Q%",
                DefaultShortHeader = "Data Q%",
                FormatKey = nameof(AppSettings.Formats.QualifierPercent),
                DefaultTooltip = "Average measured qualifier percent from selected samples",
                DefaultOrder = 62
            });
            Register(new FieldRegistration
            {
                Key = "SignalChoice.MethodQualifierPercent",
                SourceObjectName = "SignalChoice",
                PropertyName = "MethodQualifierPercent",
                DefaultLongHeader = "Mth Q%",
                DefaultShortHeader = "Mth Q%",
                FormatKey = nameof(AppSettings.Formats.QualifierPercent),
                DefaultTooltip = "Method qualifier percent",
                DefaultOrder = 63
            });

            Register(new FieldRegistration
            {
                Key = "SignalChoice.RelativeUncertainty",
                SourceObjectName = "SignalChoice",
                PropertyName = "RelativeUncertainty",
                DefaultLongHeader = "Tol %",
                DefaultShortHeader = "Tol %",
                FormatKey = nameof(AppSettings.Formats.QualifierPercent),
                DefaultTooltip = "Qualifier tolerance (relative percent when enabled on quant)",
                DefaultOrder = 64
            });

            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.SourceLabel",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "SourceLabel",
                DefaultLongHeader = "Source",
                DefaultShortHeader = "Src",
                DefaultTooltip = "Row source: Method (method channel) or Data (sample acquisition)",
                DefaultOrder = 50
            });

            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.Use",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "Use",
                DefaultLongHeader = "Use",
                DefaultShortHeader = "Use",
                DefaultTooltip = "Include this channel in the method when saved",
                DefaultOrder = 51
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.IsQuantifier",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "IsQuantifier",
                DefaultLongHeader = "Quant",
                DefaultShortHeader = "Quant",
                DefaultTooltip = "Quantifier — only one per analyte",
                DefaultOrder = 52
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.IsQualifier",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "IsQualifier",
                DefaultLongHeader = "Qual",
                DefaultShortHeader = "Qual",
                DefaultTooltip = "Qualifier — mutually exclusive with Quant on this row",
                DefaultOrder = 53
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.AnalyteName",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "AnalyteName",
                DefaultLongHeader = "Analyte",
                DefaultShortHeader = "Analyte",
                DefaultTooltip = "Analyte name",
                DefaultOrder = 54
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.SigName",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "SigName",
                DefaultLongHeader = "SigName",
                DefaultShortHeader = "SigName",
                DefaultTooltip = "Signal name from masses, or method channel name when set",
                DefaultOrder = 55
            });

            // This entry does not follow the "Source.Property" pattern: the key ends in "Quant",
            // the property is "QntKey", and the source has three parts. A lookup with that source
            // and property misses the direct key "MethodChannelLayout.Analyte.Quant.QntKey" and is
            // answered by the source-and-property match in GetByFieldIdentity.
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.Analyte.Quant",
                SourceObjectName = "MethodChannelLayout.Analyte.Quant",
                PropertyName = "QntKey",
                DefaultLongHeader = "Quant",
                DefaultShortHeader = "Quant",
                DefaultTooltip = "Quant key (QntKey)",
                DefaultOrder = 56
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.MethodUsage",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "MethodUsage",
                DefaultLongHeader = "Mth use",
                DefaultShortHeader = "Mth use",
                DefaultTooltip = "Method analytes with matching Mass1/Mass2 and data RT in the method RT window: name (Quant|Qual, mth RT)",
                DefaultOrder = 57
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.DataSource",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "DataSource",
                DefaultLongHeader = "Data src",
                DefaultShortHeader = "Data src",
                DefaultTooltip = "Data-file compound names with matching Mass1/Mass2 and near RT: name (Quant|Qual, data RT)",
                DefaultOrder = 58
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.Rt",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "Rt",
                DefaultLongHeader = "RT",
                DefaultShortHeader = "RT",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "Method retention time (min)",
                DefaultOrder = 59
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.DataRt",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "DataRt",
                DefaultLongHeader = "Data RT",
                DefaultShortHeader = "Data RT",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "Average measured RT from selected samples",
                DefaultOrder = 60
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.BegRt",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "BegRt",
                DefaultLongHeader = "Beg RT",
                DefaultShortHeader = "Beg RT",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "Begin RT (RT − begin offset)",
                DefaultOrder = 61
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.EndRt",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "EndRt",
                DefaultLongHeader = "End RT",
                DefaultShortHeader = "End RT",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "End RT (RT + end offset)",
                DefaultOrder = 62
            });
            // Mass1, Mass2, CollisionEnergy and FragmentorVoltage in this group reuse the same
            // format keys as the Signal entries, so both groups format these values from the same
            // settings.
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.Mass1",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "Mass1",
                DefaultLongHeader = "Mass 1",
                DefaultShortHeader = "Mass 1",
                FormatKey = nameof(AppSettings.Formats.Mass1),
                DefaultTooltip = "Precursor mass (Q1)",
                DefaultOrder = 63
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.Mass2",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "Mass2",
                DefaultLongHeader = "Mass 2",
                DefaultShortHeader = "Mass 2",
                FormatKey = nameof(AppSettings.Formats.Mass2),
                DefaultTooltip = "Fragment mass (Q3)",
                DefaultOrder = 64
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.CollisionEnergy",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "CollisionEnergy",
                DefaultLongHeader = "CE",
                DefaultShortHeader = "CE",
                FormatKey = nameof(AppSettings.Formats.CollisionEnergy),
                DefaultTooltip = "Collision energy (V)",
                DefaultOrder = 65
            });
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.FragmentorVoltage",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "FragmentorVoltage",
                DefaultLongHeader = "Frag V",
                DefaultShortHeader = "Frag V",
                FormatKey = nameof(AppSettings.Formats.FragmentorVoltage),
                DefaultTooltip = "Fragmentor voltage (V)",
                DefaultOrder = 66
            });
            // No format key is set, so the point count shows with a null FormatString unless a
            // view attribute or a user override adds one.
            Register(new FieldRegistration
            {
                Key = "MethodChannelLayout.PointCount",
                SourceObjectName = "MethodChannelLayout",
                PropertyName = "PointCount",
                DefaultLongHeader = "Points",
                DefaultShortHeader = "Pts",
                DefaultTooltip = "Average chromatogram point count in selected samples",
                DefaultOrder = 67
            });

            // This is the only hand-written entry that uses the Area format key.
            Register(new FieldRegistration
            {
                Key = "BatchFile.BatchAreaSum",
                SourceObjectName = "BatchFile",
                PropertyName = "BatchAreaSum",
                DefaultLongHeader = "Area sum",
                DefaultShortHeader = "Area sum",
                FormatKey = nameof(AppSettings.Formats.Area),
                DefaultTooltip = "Area sum of all peaks in the batch",
                DefaultOrder = 53
            });

            // Candidate.Time shares the RetentionTime format with the other retention-time
            // columns.
            Register(new FieldRegistration
            {
                Key = "Candidate.Time",
                SourceObjectName = "Candidate",
                PropertyName = "Time",
                DefaultLongHeader = "RT",
                DefaultShortHeader = "RT",
                FormatKey = nameof(AppSettings.Formats.RetentionTime),
                DefaultTooltip = "Candidate retention time",
                DefaultOrder = 54
            });

            Register(new FieldRegistration
            {
                Key = "Integration.ModifiedUtcTicks",
                SourceObjectName = "Integration",
                PropertyName = "ModifiedUtcTicks",
                DefaultLongHeader = "Modified",
                DefaultShortHeader = "Mod",
                FormatKey = nameof(AppSettings.Formats.DateTime),
                DefaultTooltip = "UTC date/time when the integration was last modified",
                DefaultOrder = 55
            });

            // ------------------------------------------------------------
            // Sample fields (prebuilt registry instances for layouts)
            // ------------------------------------------------------------

            Register(new FieldRegistration
            {
                Key = "Sample.RelativePath",
                SourceObjectName = "Sample",
                PropertyName = "RelativePath",
                DefaultLongHeader = "Path",
                DefaultShortHeader = "Path",
                DefaultTooltip = "Relative file path",
                DefaultOrder = 5
            });

            // Sample fields in this block use orders 5 to 60 and interleave with the earlier
            // Sample entries in GetAll. Those earlier entries are Acquired 10, SampleName 20,
            // SmpKey 21 and SampleAmount 22. RelativePath, at 5, has the lowest order of all.
            Register(new FieldRegistration
            {
                Key = "Sample.Comment",
                SourceObjectName = "Sample",
                PropertyName = "Comment",
                DefaultLongHeader = "Comment",
                DefaultShortHeader = "Comment",
                DefaultTooltip = "Sample comment",
                DefaultOrder = 25
            });

            Register(new FieldRegistration
            {
                Key = "Sample.Type",
                SourceObjectName = "Sample",
                PropertyName = "Type",
                DefaultLongHeader = "Type",
                DefaultShortHeader = "Type",
                DefaultTooltip = "Sample type",
                DefaultOrder = 30
            });

            // The long header "Bracket" differs from the property name. Lookups and overrides
            // still use the key "Sample.Bkt".
            Register(new FieldRegistration
            {
                Key = "Sample.Bkt",
                SourceObjectName = "Sample",
                PropertyName = "Bkt",
                DefaultLongHeader = "Bracket",
                DefaultShortHeader = "Bkt",
                DefaultTooltip = "Bracket index for current analyte selection (same bracket for leading/trailing non-bracketed sample blocks).",
                DefaultOrder = 35
            });

            Register(new FieldRegistration
            {
                Key = "Sample.DoseName",
                SourceObjectName = "Sample",
                PropertyName = "DoseName",
                DefaultLongHeader = "Dose",
                DefaultShortHeader = "Dose",
                DefaultTooltip = "Dose name (edit sets ManualDoseName; clear to use auto dose from data file / type default).",
                DefaultOrder = 40
            });

            Register(new FieldRegistration
            {
                Key = "Sample.AcqKey",
                SourceObjectName = "Sample",
                PropertyName = "AcqKey",
                DefaultLongHeader = "AcqKey",
                DefaultShortHeader = "AcqKey",
                DefaultTooltip = "Acquisition set (edit sets ManualAcqKey; clear to use the method AcqKey)",
                DefaultOrder = 42
            });

            Register(new FieldRegistration
            {
                Key = "Sample.Groups",
                SourceObjectName = "Sample",
                PropertyName = "Groups",
                DefaultLongHeader = "Groups",
                DefaultShortHeader = "Group",
                DefaultTooltip = "Sample groups, comma separated",
                DefaultOrder = 45
            });

            // Dil has no format key, unlike Sample.SampleReinjectDilution, which uses Dilution.
            // Its FormatString is null unless a view attribute or a user override supplies one.
            Register(new FieldRegistration
            {
                Key = "Sample.Dil",
                SourceObjectName = "Sample",
                PropertyName = "Dil",
                DefaultLongHeader = "Dilution",
                DefaultShortHeader = "Dil",
                DefaultTooltip = "Sample dilution",
                DefaultOrder = 50
            });

            // This entry and the two SmpKeySumGroup entries are the only hand-written ones that
            // set DefaultContentAlignment. ApplyCanonicalDisplayDefaults later replaces the
            // alignment of any key listed in its table with the canonical value.
            Register(new FieldRegistration
            {
                Key = "Sample.DilutionExponent",
                SourceObjectName = "Sample",
                PropertyName = "DilutionExponent",
                DefaultLongHeader = "Dilution exponent",
                DefaultShortHeader = "Dil exp",
                DefaultTooltip = "log10 banding of Dilution (1→0, 10→1, 100→2)",
                DefaultOrder = 51,
                DefaultContentAlignment = TextAlignment.Right
            });

            Register(new FieldRegistration
            {
                Key = "Sample.Position",
                SourceObjectName = "Sample",
                PropertyName = "Position",
                DefaultLongHeader = "Position",
                DefaultShortHeader = "Pos",
                DefaultTooltip = "Sample position",
                DefaultOrder = 55
            });

            // Order 56 ties with Sample.InjectionVolume, which RegisterCatalogOnlyFields adds, and
            // with several SignalChoice entries. GetAll orders these ties by key.
            var sampleSampleApproved = new FieldRegistration
            {
                Key = "Sample.SampleApproved",
                SourceObjectName = "Sample",
                PropertyName = "SampleApproved",
                DefaultLongHeader = "Sample app",
                DefaultShortHeader = "SApp",
                DefaultTooltip = "Review flag: this sample is approved.",
                DefaultOrder = 56
            };
            Register(sampleSampleApproved);

            var sampleSampleReinject = new FieldRegistration
            {
                Key = "Sample.SampleReinject",
                SourceObjectName = "Sample",
                PropertyName = "SampleReinject",
                DefaultLongHeader = "Sample inj",
                DefaultShortHeader = "SInj",
                DefaultTooltip = "Review flag: this sample should be reinjected.",
                DefaultOrder = 57
            };
            Register(sampleSampleReinject);

            var sampleSampleRejectReason = new FieldRegistration
            {
                Key = "Sample.SampleRejectReason",
                SourceObjectName = "Sample",
                PropertyName = "SampleRejectReason",
                DefaultLongHeader = "S reason",
                DefaultShortHeader = "SRsn",
                DefaultTooltip = "Free-text reason for rejecting this sample.",
                DefaultOrder = 58
            };
            Register(sampleSampleRejectReason);

            var sampleSampleReinjectReason = new FieldRegistration
            {
                Key = "Sample.SampleReinjectReason",
                SourceObjectName = "Sample",
                PropertyName = "SampleReinjectReason",
                DefaultLongHeader = "Inj rsn",
                DefaultShortHeader = "IRsn",
                DefaultTooltip = "Free-text reason for requesting a reinjection of this sample.",
                DefaultOrder = 59
            };
            Register(sampleSampleReinjectReason);

            var sampleSampleReinjectDilution = new FieldRegistration
            {
                Key = "Sample.SampleReinjectDilution",
                SourceObjectName = "Sample",
                PropertyName = "SampleReinjectDilution",
                DefaultLongHeader = "S inj dil",
                DefaultShortHeader = "SDil",
                FormatKey = nameof(AppSettings.Formats.Dilution),
                DefaultTooltip = "Dilution factor to use when this sample is reinjected.",
                DefaultOrder = 60
            };
            Register(sampleSampleReinjectDilution);

            // Runs before the Analyte block and before the view scan. RegisterCatalogField skips
            // keys that already exist, so it only fills gaps left by the entries above. Whatever
            // it adds then keeps the view scan from adding the same key.
            RegisterCatalogOnlyFields();

            // ------------------------------------------------------------
            // Analyte
            // ------------------------------------------------------------

            Register(new FieldRegistration
            {
                Key = "Analyte.Name",
                SourceObjectName = "Analyte",
                PropertyName = "Name",
                DefaultLongHeader = "Analyte",
                DefaultShortHeader = "Analyte",
                DefaultTooltip = "Analyte name",
                DefaultOrder = 70
            });

            // Analyte.Name (70), Analyte.Type (80) and Analyte.QuantCount (82) are later copied to
            // Istd.Name (71), Istd.Type (81) and Istd.QuantCount (83). No other entry uses those
            // numbers, so each ISTD column sorts directly after its analyte counterpart.
            Register(new FieldRegistration
            {
                Key = "Analyte.Type",
                SourceObjectName = "Analyte",
                PropertyName = "Type",
                DefaultLongHeader = "Type",
                DefaultShortHeader = "Type",
                DefaultTooltip = "Analyte type",
                DefaultOrder = 80
            });

            // The mirrored copy of this entry gets the long header "ISTD Quants" and the short
            // header "ISQuan", since "Quants" is cut to four characters after the prefix.
            // Canonical defaults may replace both afterwards.
            Register(new FieldRegistration
            {
                Key = "Analyte.QuantCount",
                SourceObjectName = "Analyte",
                PropertyName = "QuantCount",
                DefaultLongHeader = "Quants",
                DefaultShortHeader = "Quants",
                DefaultTooltip = "Number of quants for this analyte",
                DefaultOrder = 82
            });

            // Method / LoadMethodSummary grid (Method.* and MethodSampleType.*).
            Register(new FieldRegistration
            {
                Key = "Method.Name",
                SourceObjectName = "Method",
                PropertyName = "Name",
                DefaultLongHeader = "Method Name",
                DefaultShortHeader = "Name",
                DefaultTooltip = "Method file name (without extension)",
                DefaultOrder = 315
            });

            // The Method and MethodSampleType entries use orders from 315 upward, which places
            // them after every entry numbered below 315 in GetAll.
            Register(new FieldRegistration
            {
                Key = "Method.Path",
                SourceObjectName = "Method",
                PropertyName = "Path",
                DefaultLongHeader = "Method Path",
                DefaultShortHeader = "Path",
                DefaultTooltip = "Method directory path",
                DefaultOrder = 316
            });

            Register(new FieldRegistration
            {
                Key = "Method.PathAndName",
                SourceObjectName = "Method",
                PropertyName = "PathAndName",
                DefaultLongHeader = "Method file",
                DefaultShortHeader = "Method",
                DefaultTooltip = "Full method path and file name",
                DefaultOrder = 317
            });

            Register(new FieldRegistration
            {
                Key = "MethodSampleType.SampleName",
                SourceObjectName = "MethodSampleType",
                PropertyName = "SampleName",
                DefaultLongHeader = "Type",
                DefaultShortHeader = "Type",
                DefaultTooltip = "Sample type name",
                DefaultOrder = 318
            });

            Register(new FieldRegistration
            {
                Key = "MethodSampleType.Analysis",
                SourceObjectName = "MethodSampleType",
                PropertyName = "Analysis",
                DefaultLongHeader = "Analysis",
                DefaultShortHeader = "Analysis",
                DefaultTooltip = "How samples of this type are analyzed (Blank, Sample, QC, or Calibration)",
                DefaultOrder = 319
            });

            Register(new FieldRegistration
            {
                Key = "MethodSampleType.ImportSource",
                SourceObjectName = "MethodSampleType",
                PropertyName = "ImportSource",
                DefaultLongHeader = "Source",
                DefaultShortHeader = "Src",
                DefaultTooltip = "Text source for ImportRegex matching (None, DataFile, SampleName, SampleInfo)",
                DefaultOrder = 320
            });

            Register(new FieldRegistration
            {
                Key = "MethodSampleType.ImportRegex",
                SourceObjectName = "MethodSampleType",
                PropertyName = "ImportRegex",
                DefaultLongHeader = "Regex",
                DefaultShortHeader = "Regex",
                DefaultTooltip = "Regular expression matched against the import source text",
                DefaultOrder = 322
            });

            Register(new FieldRegistration
            {
                Key = "MethodSampleType.Color",
                SourceObjectName = "MethodSampleType",
                PropertyName = "Color",
                DefaultLongHeader = "Color",
                DefaultShortHeader = "Color",
                DefaultTooltip = "Display color. Built-in types keep a fixed palette color; custom types can be changed.",
                DefaultOrder = 323
            });

            Register(new FieldRegistration
            {
                Key = "MethodSampleType.DefaultDose",
                SourceObjectName = "MethodSampleType",
                PropertyName = "DefaultDose",
                DefaultLongHeader = "Dose",
                DefaultShortHeader = "Dose",
                DefaultTooltip = "Dose name shown in Add Samples and copied onto a newly added sample of this type when Dose is empty. Not used as a fallback for existing empty doses.",
                DefaultOrder = 324
            });

            Register(new FieldRegistration
            {
                Key = "MethodSampleImport.Field",
                SourceObjectName = "MethodSampleImport",
                PropertyName = "Field",
                DefaultLongHeader = "Field",
                DefaultShortHeader = "Field",
                DefaultTooltip = "Sample field to import",
                DefaultOrder = 325
            });

            Register(new FieldRegistration
            {
                Key = "MethodSampleImport.ImportSource",
                SourceObjectName = "MethodSampleImport",
                PropertyName = "ImportSource",
                DefaultLongHeader = "Source",
                DefaultShortHeader = "Src",
                DefaultTooltip = "Text source for ImportRegex matching (None, DataFile, SampleName, SampleComment)",
                DefaultOrder = 326
            });

            Register(new FieldRegistration
            {
                Key = "MethodSampleImport.ImportRegex",
                SourceObjectName = "MethodSampleImport",
                PropertyName = "ImportRegex",
                DefaultLongHeader = "Regex",
                DefaultShortHeader = "Regex",
                DefaultTooltip = "Regular expression with capture group for the field value",
                DefaultOrder = 327
            });

            Register(new FieldRegistration
            {
                Key = "MethodAnalyteType.TypeName",
                SourceObjectName = "MethodAnalyteType",
                PropertyName = "TypeName",
                DefaultLongHeader = "Type",
                DefaultShortHeader = "Type",
                DefaultTooltip = "Analyte type name",
                DefaultOrder = 328
            });

            Register(new FieldRegistration
            {
                Key = "MethodAnalyteType.AnalyteType",
                SourceObjectName = "MethodAnalyteType",
                PropertyName = "AnalyteType",
                DefaultLongHeader = "Analysis",
                DefaultShortHeader = "Analysis",
                DefaultTooltip = "Analyte type role (ISTD, Target, or Surrogate)",
                DefaultOrder = 329
            });

            Register(new FieldRegistration
            {
                Key = "MethodAnalyteType.Color",
                SourceObjectName = "MethodAnalyteType",
                PropertyName = "Color",
                DefaultLongHeader = "Color",
                DefaultShortHeader = "Color",
                DefaultTooltip = "Display color from the analyte-type palette",
                DefaultOrder = 330
            });

            Register(new FieldRegistration
            {
                Key = "DoseName.Name",
                SourceObjectName = "DoseName",
                PropertyName = "Name",
                DefaultLongHeader = "Dose",
                DefaultShortHeader = "Dose",
                DefaultTooltip = "Dose name (must be unique, no leading/trailing whitespace)",
                DefaultOrder = 335
            });

            Register(new FieldRegistration
            {
                Key = "DoseName.Color",
                SourceObjectName = "DoseName",
                PropertyName = "Color",
                DefaultLongHeader = "Color",
                DefaultShortHeader = "Color",
                DefaultTooltip = "Display color for the dose name",
                DefaultOrder = 336
            });

            Register(new FieldRegistration
            {
                Key = "AnalyteName.Name",
                SourceObjectName = "AnalyteName",
                PropertyName = "Name",
                DefaultLongHeader = "Analyte",
                DefaultShortHeader = "Analyte",
                DefaultTooltip = "Unique analyte name (master)",
                DefaultOrder = 337
            });

            Register(new FieldRegistration
            {
                Key = "AnalyteName.SumGroup",
                SourceObjectName = "AnalyteName",
                PropertyName = "SumGroup",
                DefaultLongHeader = "Sum group",
                DefaultShortHeader = "Sum",
                DefaultTooltip = "Sum group (e.g. isomer group id). An analyte name belongs to at most one.",
                DefaultOrder = 3371
            });

            // DefaultOrder values are compared as integers, not as text. GetAll lists 3371, 3372,
            // 3373, 3374, 3375, then 33715, 33731, 33732, 337311 and 337321. As a result, Groups
            // (33715) sorts after both SmpKeySumGroup entries, not right after SumGroup.
            Register(new FieldRegistration
            {
                Key = "AnalyteName.Groups",
                SourceObjectName = "AnalyteName",
                PropertyName = "Groups",
                DefaultLongHeader = "Groups",
                DefaultShortHeader = "Groups",
                DefaultTooltip = "Analyte groups, comma separated. An analyte name may belong to several. Distinct from Sum group.",
                DefaultOrder = 33715
            });

            Register(new FieldRegistration
            {
                Key = "AnalyteName.Code",
                SourceObjectName = "AnalyteName",
                PropertyName = "Code",
                DefaultLongHeader = "Code",
                DefaultShortHeader = "Code",
                DefaultTooltip = "Short code / CAS / catalog identifier",
                DefaultOrder = 3372
            });

            Register(new FieldRegistration
            {
                Key = "AnalyteName.AlternativeNames",
                SourceObjectName = "AnalyteName",
                PropertyName = "AlternativeNames",
                DefaultLongHeader = "Alt names",
                DefaultShortHeader = "Alts",
                DefaultTooltip = "Alternative names, pipe-separated (|). Stored on the AnalyteNames master; not used for name matching.",
                DefaultOrder = 3373
            });

            Register(new FieldRegistration
            {
                Key = "AnalyteGroup.Name",
                SourceObjectName = "AnalyteGroup",
                PropertyName = "Name",
                DefaultLongHeader = "Group",
                DefaultShortHeader = "Group",
                DefaultTooltip = "Analyte group name (unique). An analyte name may belong to several groups.",
                DefaultOrder = 33731
            });

            // At 337311, this sorts after both group-name entries (33731 and 33732), and
            // SampleGroup.Color at 337321 comes last. The two color columns therefore follow both
            // names instead of each following its own name.
            Register(new FieldRegistration
            {
                Key = "AnalyteGroup.Color",
                SourceObjectName = "AnalyteGroup",
                PropertyName = "Color",
                DefaultLongHeader = "Color",
                DefaultShortHeader = "Color",
                DefaultTooltip = "Display color for the analyte group",
                DefaultOrder = 337311
            });

            Register(new FieldRegistration
            {
                Key = "SampleGroup.Name",
                SourceObjectName = "SampleGroup",
                PropertyName = "Name",
                DefaultLongHeader = "Group",
                DefaultShortHeader = "Group",
                DefaultTooltip = "Sample group name (unique). A sample may belong to several groups.",
                DefaultOrder = 33732
            });

            Register(new FieldRegistration
            {
                Key = "SampleGroup.Color",
                SourceObjectName = "SampleGroup",
                PropertyName = "Color",
                DefaultLongHeader = "Color",
                DefaultShortHeader = "Color",
                DefaultTooltip = "Display color for the sample group",
                DefaultOrder = 337321
            });

            // Orders 3374 and 3375 place these two entries between AnalyteName.AlternativeNames
            // (3373) and AnalyteName.Groups (33715).
            Register(new FieldRegistration
            {
                Key = "SmpKeySumGroup.Selected",
                SourceObjectName = "SmpKeySumGroup",
                PropertyName = "Selected",
                DefaultLongHeader = "Sel",
                DefaultShortHeader = "Sel",
                DefaultTooltip = "Whether this SumGroup is selected in the Key Review group sum for this sample key.",
                DefaultOrder = 3374,
                DefaultContentAlignment = TextAlignment.Center
            });

            Register(new FieldRegistration
            {
                Key = "SmpKeySumGroup.Reject",
                SourceObjectName = "SmpKeySumGroup",
                PropertyName = "Reject",
                DefaultLongHeader = "Rej",
                DefaultShortHeader = "Rej",
                DefaultTooltip = "Exclude this SumGroup from the Key Review group sum for this sample key.",
                DefaultOrder = 3375,
                DefaultContentAlignment = TextAlignment.Center
            });

            // The AcqKeyName orders 338, 339 and 342 come after AnalyteName.Name (337).
            // AnalyteName's other fields start at 3371, so in GetAll the AcqKeyName columns fall
            // between AnalyteName.Name and AnalyteName.SumGroup.
            Register(new FieldRegistration
            {
                Key = "AcqKeyName.Name",
                SourceObjectName = "AcqKeyName",
                PropertyName = "Name",
                DefaultLongHeader = "AcqKey",
                DefaultShortHeader = "AcqKey",
                DefaultTooltip = "Acquisition-set name (master)",
                DefaultOrder = 338
            });

            Register(new FieldRegistration
            {
                Key = "AcqKeyName.MethodName",
                SourceObjectName = "AcqKeyName",
                PropertyName = "MethodName",
                DefaultLongHeader = "Method",
                DefaultShortHeader = "Mth",
                DefaultTooltip = "Method file imported into this acquisition set",
                DefaultOrder = 339
            });

            Register(new FieldRegistration
            {
                Key = "AcqKeyName.Color",
                SourceObjectName = "AcqKeyName",
                PropertyName = "Color",
                DefaultLongHeader = "Color",
                DefaultShortHeader = "Color",
                DefaultTooltip = "Display color for the acquisition set",
                DefaultOrder = 342
            });

            Register(new FieldRegistration
            {
                Key = "Response.Acquired",
                SourceObjectName = "Response",
                PropertyName = "Acquired",
                DefaultLongHeader = "Acquired",
                DefaultShortHeader = "Acq",
                DefaultTooltip = "Acquisition date and time",
                DefaultOrder = 95,
                FormatKey = nameof(AppSettings.Formats.DateTime)
            });

            // NameInfo (settings grid only)
            Register(new FieldRegistration
            {
                Key = "Spread.NameInfo.Source",
                SourceObjectName = "NameInfo",
                PropertyName = "Source",
                DefaultLongHeader = "Source",
                DefaultShortHeader = "Src",
                DefaultTooltip = "Source identifier for name mapping",
                DefaultOrder = 400
            });
            // The key carries a "Spread." prefix that the source name lacks. A lookup with source
            // "NameInfo" and property "Property" misses the direct key "NameInfo.Property" and is
            // answered by the source-and-property match in GetByFieldIdentity.
            Register(new FieldRegistration
            {
                Key = "Spread.NameInfo.Property",
                SourceObjectName = "NameInfo",
                PropertyName = "Property",
                DefaultLongHeader = "Property",
                DefaultShortHeader = "Prop",
                DefaultTooltip = "Property name in the source for name mapping",
                DefaultOrder = 401
            });
            Register(new FieldRegistration
            {
                Key = "Spread.NameInfo.Description",
                SourceObjectName = "NameInfo",
                PropertyName = "Description",
                DefaultLongHeader = "Description",
                DefaultShortHeader = "Desc",
                DefaultTooltip = "Description of the mapped name/property",
                DefaultOrder = 402
            });

            // NavigationHistory (settings + welcome filter objects)
            Register(new FieldRegistration
            {
                Key = "NavigationHistory.CurrentPositionGraphic",
                SourceObjectName = "NavigationHistory",
                PropertyName = "CurrentPositionGraphic",
                DefaultLongHeader = "C",
                DefaultShortHeader = "C",
                DefaultTooltip = "Current position in navigation history",
                DefaultOrder = 430
            });
            Register(new FieldRegistration
            {
                Key = "NavigationHistory.LayoutPresetFileName",
                SourceObjectName = "NavigationHistory",
                PropertyName = "LayoutPresetFileName",
                DefaultLongHeader = "Layout",
                DefaultShortHeader = "Layout",
                DefaultTooltip = "Saved layout preset file name used for this navigation entry",
                DefaultOrder = 431
            });
            // Shares headers and tooltip with the NavigationHistory entry above but has its own
            // key. Overrides are stored per key, so an edit to one column's header or tooltip
            // leaves the other unchanged.
            Register(new FieldRegistration
            {
                Key = "NavigationBookmark.LayoutPresetFileName",
                SourceObjectName = "NavigationBookmark",
                PropertyName = "LayoutPresetFileName",
                DefaultLongHeader = "Layout",
                DefaultShortHeader = "Layout",
                DefaultTooltip = "Saved layout preset file name used for this navigation entry",
                DefaultOrder = 432
            });

            // LayoutPreset (settings dialog only)
            Register(new FieldRegistration
            {
                Key = "LayoutPreset.CurrentPresetGraphic",
                SourceObjectName = "LayoutPreset",
                PropertyName = "CurrentPresetGraphic",
                DefaultLongHeader = "C",
                DefaultShortHeader = "C",
                DefaultTooltip = "Current layout preset",
                DefaultOrder = 440
            });
            Register(new FieldRegistration
            {
                Key = "LayoutPreset.Priority",
                SourceObjectName = "LayoutPreset",
                PropertyName = "Priority",
                DefaultLongHeader = "Priority",
                DefaultShortHeader = "Pri",
                DefaultTooltip = "Sort priority (1 = first; lower numbers appear first)",
                DefaultOrder = 441
            });
            Register(new FieldRegistration
            {
                Key = "LayoutPreset.Name",
                SourceObjectName = "LayoutPreset",
                PropertyName = "Name",
                DefaultLongHeader = "Name",
                DefaultShortHeader = "Name",
                DefaultTooltip = "Layout preset name",
                DefaultOrder = 442
            });
            Register(new FieldRegistration
            {
                Key = "LayoutPreset.Comment",
                SourceObjectName = "LayoutPreset",
                PropertyName = "Comment",
                DefaultLongHeader = "Comment",
                DefaultShortHeader = "Comment",
                DefaultTooltip = "Layout description or comment",
                DefaultOrder = 443
            });
            // DefaultFormatString holds a literal date pattern rather than a format key.
            // ResolveFormat still passes it to GetFormat first and returns the literal itself when
            // GetFormat gives a blank result.
            Register(new FieldRegistration
            {
                Key = "LayoutPreset.SavedUtcText",
                SourceObjectName = "LayoutPreset",
                PropertyName = "SavedUtcText",
                DefaultLongHeader = "Saved",
                DefaultShortHeader = "Saved",
                DefaultTooltip = "Date and time when the layout was saved",
                DefaultOrder = 444
                , DefaultFormatString = "yyyy-MM-dd"
            });
            // This literal pattern shows an abbreviated weekday with a 24-hour time, and it
            // resolves the same way as the pattern above.
            Register(new FieldRegistration
            {
                Key = "LayoutPreset.AutoSavedUtcText",
                SourceObjectName = "LayoutPreset",
                PropertyName = "AutoSavedUtcText",
                DefaultLongHeader = "Auto saved",
                DefaultShortHeader = "Auto",
                DefaultTooltip = "Last automatic snapshot (working state) for this layout",
                DefaultOrder = 445
                , DefaultFormatString = "ddd HH:mm"
            });

            // Runs after every hand-written and catalog entry, so the scan adds only keys that are
            // still missing. Hand-written headers, tooltips and orders stay as they are.
            AutoRegisterFromViews();
            // Copies each Analyte entry to an Istd key, including Analyte entries the scan just
            // added. Istd keys that already exist are kept unchanged.
            MirrorSourceRegistrations("Analyte", "Istd", "ISTD analyte: ");
            // Runs after mirroring, so the Istd copies are checked against view formats too. View
            // values replace registry formats only where the view supplies a non-null value.
            SyncRegistrationFormatsFromViews();
            // Runs last, so canonical headers, tooltips and alignment win over every earlier
            // source for the keys the canonical table lists. Format and order carry over
            // unchanged.
            ApplyCanonicalDisplayDefaults();
        }

        /// <summary>Catalog columns that live on the type-catalog view but have no registration yet.</summary>
        private static void RegisterCatalogOnlyFields()
        {
            // The positional arguments are source, property, long header, short header, tooltip,
            // format key, literal format and order. Only InjectionVolume passes a format key, and
            // every call here passes its own order, so the default of 500 is never used from this
            // method.
            RegisterCatalogField("Sample", "InjectionVolume", "Volume", "InjVol", "Injection volume", nameof(AppSettings.Formats.InjectionVolume), null, 56);
            RegisterCatalogField("Sample", "TotalSignal", "Total Signal", "TIC", "Sample total signal chromatogram", null, null, 15);
            RegisterCatalogField("Sample", "SampleSummary", "Summary", "Sample", "Sample summary", null, null, 58);
            // The chromatogram, curve and summary columns take orders 210 to 214. This places them
            // after every data field numbered below 200 and before the Method range that starts at
            // 315.
            RegisterCatalogField("Result", "ResultSignal", "Quant Chromatogram", "QSig", "Quant chromatogram", null, null, 210);
            RegisterCatalogField("Result", "IstdSignal", "ISTD Chromatogram", "ISig", "ISTD chromatogram", null, null, 211);
            RegisterCatalogField("Result", "QualifierSignal", "Qualifier Chromatogram", "Qual", "Qualifier chromatogram", null, null, 212);
            RegisterCatalogField("Result", "Curve", "Calibration Curve", "Curve", "Calibration curve", null, null, 213);
            RegisterCatalogField("Result", "CompoundSummary", "Analyte Summary", "Analyte", "Analyte summary (shows the ISTD summary when the row's analyte is an ISTD)", null, null, 214);
        }

        private static void RegisterCatalogField(
            string sourceObjectName,
            string propertyName,
            string longHeader,
            string shortHeader,
            string tooltip,
            string formatKey = null,
            string defaultFormatString = null,
            int order = 500)
        {
            // Builds the key from the two parts; for example, "Sample" and "InjectionVolume" give
            // "Sample.InjectionVolume".
            var key = sourceObjectName + "." + propertyName;
            // Unlike Register, this method never replaces an entry. Because the dictionary ignores
            // case, a key that differs only in letter case also counts as present.
            if (_byKey.ContainsKey(key)) return;

            Register(new FieldRegistration
            {
                Key = key,
                SourceObjectName = sourceObjectName,
                PropertyName = propertyName,
                DefaultLongHeader = longHeader,
                DefaultShortHeader = shortHeader,
                DefaultTooltip = tooltip,
                FormatKey = formatKey,
                DefaultFormatString = defaultFormatString,
                DefaultOrder = order
            });
        }

        /// <summary>
        /// Duplicates existing registrations under another source label
        /// (e.g. <c>Analyte.*</c> metadata reused as <c>Istd.*</c> where bindings match).
        /// </summary>
        private static void MirrorSourceRegistrations(string fromSource, string toSource, string tooltipPrefix = null)
        {
            // ToList takes a snapshot of the matching entries before the loop starts. The loop
            // adds to _byKey, and enumerating a Dictionary while it is being changed throws
            // InvalidOperationException.
            foreach (var reg in _byKey.Values.Where(r =>
                         string.Equals(r.SourceObjectName, fromSource, StringComparison.OrdinalIgnoreCase))
                         .ToList())
            {
                // The new key is built from toSource and the property name, not from the old key.
                // An Analyte entry whose key has another shape still maps to "Istd." plus its
                // property.
                var mirroredKey = toSource + "." + reg.PropertyName;
                // Targets that already exist are left alone. Running this again, or after the scan
                // has created an Istd key, adds nothing for those properties.
                if (_byKey.ContainsKey(mirroredKey)) continue;

                // With the prefix "ISTD analyte: ", the tooltip "Analyte name" becomes "ISTD
                // analyte: Analyte name". A blank source tooltip becomes just the trimmed prefix
                // "ISTD analyte:", and a blank prefix copies the tooltip unchanged.
                var tip = string.IsNullOrWhiteSpace(tooltipPrefix)
                    ? reg.DefaultTooltip
                    : string.IsNullOrWhiteSpace(reg.DefaultTooltip)
                        ? tooltipPrefix.TrimEnd()
                        : tooltipPrefix + reg.DefaultTooltip;

                // DefaultContentAlignment is not set here, so copies start with a null alignment.
                // DefaultOrder plus one puts each copy right after its source in GetAll, unless
                // another entry already uses that number. For example, Istd.MthRt's 51 ties with
                // Compound.Peak.ActRt and is placed by key.
                Register(new FieldRegistration
                {
                    Key = mirroredKey,
                    SourceObjectName = toSource,
                    PropertyName = reg.PropertyName,
                    DefaultLongHeader = PrefixIstdFieldLabel(reg.DefaultLongHeader, reg.PropertyName),
                    DefaultShortHeader = PrefixIstdFieldShortHeader(reg.DefaultShortHeader, reg.PropertyName),
                    FormatKey = reg.FormatKey,
                    DefaultFormatString = reg.DefaultFormatString,
                    DefaultTooltip = tip,
                    DefaultOrder = reg.DefaultOrder + 1
                });
            }
        }

        private static string HumanizePropertyName(string propertyName)
        {
            // A null or whitespace name gives an empty string. Otherwise the name is trimmed
            // before spaces are inserted, so " MthRt " becomes "Mth Rt".
            if (string.IsNullOrWhiteSpace(propertyName))
                return string.Empty;

            return _humanizeRegex.Replace(propertyName.Trim(), "$1 $2");
        }

        private static string MakeCompactHeader(string longHeader, string propertyName)
        {
            // With no long header, the property name is cut to six characters; for example,
            // "PointCount" gives "PointC".
            if (string.IsNullOrWhiteSpace(longHeader))
            {
                return propertyName.Length > 6
                    ? propertyName.Substring(0, 6)
                    : propertyName;
            }

            // A single word of up to six characters, such as "Points", is returned unchanged. A
            // short header that contains a space goes on to the acronym step.
            if (longHeader.Length <= 6 && !longHeader.Contains(' '))
                return longHeader;

            // Splits on space, hyphen, slash and dot, drops empty pieces and trims each piece.
            // "Quant Count" gives two words, and "Begin RT - offset" gives three, because the lone
            // hyphen leaves an empty piece that is dropped.
            var words = longHeader.Split(new[] { ' ', '-', '/', '.' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (words.Length >= 2)
            {
                // First letters are upper-cased and joined: "Quant Count" becomes "QC", and "ion
                // polarity" becomes "IP".
                var acronym = string.Concat(words.Select(w => w.Length > 0 ? char.ToUpperInvariant(w[0]).ToString() : string.Empty));
                // A one-word header never gets this far. An acronym of seven or more letters, from
                // seven or more words, is rejected, and the header is cut instead.
                if (acronym.Length >= 2
                    && acronym.Length <= 6)
                {
                    return acronym;
                }
            }

            // A single eight-letter word such as "Polarity" becomes "Polari". A header of six
            // characters or fewer that contains a space but yields no usable acronym is returned
            // whole.
            if (longHeader.Length > 6)
            {
                return longHeader.Substring(0, Math.Min(6, longHeader.Length));
            }

            return longHeader;
        }

        private static string PrefixIstdFieldLabel(string label, string propertyName)
        {
            // A blank label is rebuilt from the property name; for example, "QuantCount" gives
            // "ISTD Quant Count".
            if (string.IsNullOrWhiteSpace(label))
                return "ISTD " + HumanizePropertyName(propertyName);

            // The check ignores case, so "istd area" is kept as it is and never becomes "ISTD istd
            // area".
            if (label.StartsWith("ISTD", StringComparison.OrdinalIgnoreCase))
                return label;

            return "ISTD " + label;
        }

        private static string PrefixIstdFieldShortHeader(string shortHeader, string propertyName)
        {
            var prefix = "IS";
            // A blank header becomes "IS" plus the full property name with no length limit; for
            // example, "Name" gives "ISName".
            if (string.IsNullOrWhiteSpace(shortHeader))
                return prefix + propertyName;

            // The check ignores case, so headers such as "Istd" or "Isomer" count as already
            // prefixed and are returned as they are.
            if (shortHeader.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return shortHeader;

            // Headers longer than four characters are cut to four after the prefix: "Quants"
            // becomes "ISQuan", and "RT mth" becomes "ISRT m". Shorter ones are kept whole, so
            // "Type" becomes "ISType". A non-blank header that does not already start with "IS"
            // therefore ends up at most six characters long.
            if (shortHeader.Length > 4)
                return prefix + shortHeader.Substring(
                    0,
                    Math.Min(4, shortHeader.Length));

            return prefix + shortHeader;
        }

        /// <summary>
        /// Scans every type-view assembly for <see cref="ColumnAttribute"/>-decorated
        /// properties and registers a row for each one that is not already registered.
        /// </summary>
        private static void AutoRegisterFromViews()
        {
            // Any exception ends the whole scan without a message. One example is a
            // ReflectionTypeLoadException thrown by GetTypes. Entries registered before the throw
            // stay, and Initialize carries on with its remaining steps.
            try
            {
                // A type counts as a view when it is concrete, implements IItemView and has a name
                // ending in "View", compared case-sensitively. The query is deferred, so type
                // loading happens in the foreach below, still inside the try. If both assemblies
                // are the same, each type is visited twice, and the second visit finds its keys
                // already present.
                var types = new[]
                {
                    typeof(SampleView).Assembly,
                    Assembly.GetExecutingAssembly()
                }
                .SelectMany(a => a.GetTypes())
                .Where(t => typeof(IItemView).IsAssignableFrom(t)
                         && !t.IsAbstract && !t.IsInterface
                         && t.Name.EndsWith("View", StringComparison.Ordinal));

                // The value is discarded; the read only makes the Formats getter run before any
                // view is processed.
                _ = AppSettings.Settings.Formats;

                foreach (var viewType in types)
                {
                    // PeakView maps to "Compound.Peak", and other views lose "View" from their
                    // names; for example, "SampleView" gives "Sample".
                    var source = ResolveAutoRegisterSource(viewType);

                    // Only public instance properties are examined, and only those carrying
                    // ColumnAttribute produce entries.
                    foreach (var prop in viewType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    {
                        var attr = prop.GetCustomAttribute<ColumnAttribute>();
                        if (attr == null) continue;

                        var propertyName = prop.Name;
                        // PeakView.ActRt is never added by the scan, so the hand-written
                        // Compound.Peak.ActRt entry remains that key's only definition.
                        if (viewType == typeof(PeakView)
                            && string.Equals(propertyName, nameof(PeakView.ActRt), StringComparison.Ordinal))
                        {
                            continue;
                        }

                        var effectiveSource = source;
                        var key = effectiveSource + "." + propertyName;
                        // Existing keys win, so headers, tooltips and orders from the hand-written
                        // list and from the catalog extras are never replaced here.
                        if (_byKey.ContainsKey(key)) continue;

                        // A null ColumnAttribute value falls back to the property name. An empty
                        // or whitespace value is kept and is handled by the blank checks below.
                        var attrLong = attr.Value ?? propertyName;

                        string formatKey = null;
                        string defaultFormatString = null;
                        var formatAttr = prop.GetCustomAttribute<FormatAttribute>();
                        if (formatAttr != null)
                        {
                            // A value of the form nameof(AppSettings.Formats.X) sets formatKey to
                            // X. Any other non-blank value becomes the literal format string.
                            TryParseFormatKeyFromAttribute(formatAttr.Value, out formatKey, out defaultFormatString);
                        }

                        // Type inference runs only when the attribute supplied neither a key nor a
                        // literal. A DateTime or DateTime? property with no Format attribute
                        // therefore gets the "DateTime" key.
                        if (formatKey == null && defaultFormatString == null)
                        {
                            formatKey = InferFormatKeyFromPropertyType(prop);
                        }

                        string tooltip = null;
                        var ttAttr = prop.GetCustomAttribute<ToolTipAttribute>();
                        if (ttAttr != null) tooltip = ttAttr.Value;
                        // The tooltip comes from ToolTipAttribute first, then from
                        // GridMetadata.GetTooltip for the same source and property. If both are
                        // blank, a text is generated; for example, a column headed "Data RT" on
                        // SampleView gets "Data RT (Sample)".
                        if (string.IsNullOrWhiteSpace(tooltip))
                            tooltip = Valrebex.GridViewModels.Metadata.GridMetadata.GetTooltip(effectiveSource, propertyName);
                        if (string.IsNullOrWhiteSpace(tooltip))
                            tooltip = string.IsNullOrWhiteSpace(attrLong)
                                ? $"{propertyName} value"
                                : $"{attrLong} ({effectiveSource})";

                        // When the attribute text is non-blank, both headers use it, so they start
                        // out equal. Only a blank attribute text leads to a humanized long header
                        // and a compact short one; for example, "IonPolarity" gives "Ion Polarity"
                        // and "IP", with the tooltip "IonPolarity value".
                        var fullHeader = !string.IsNullOrWhiteSpace(attrLong) ? attrLong : HumanizePropertyName(propertyName);
                        var shortHeader = !string.IsNullOrWhiteSpace(attrLong)
                            ? attrLong
                            : MakeCompactHeader(fullHeader, propertyName);
                        // Keeps the short header from being longer than the long one. An over-long
                        // short header is replaced by the first six characters of the long header,
                        // or compacted from the property name when the long header is empty.
                        if (shortHeader.Length > fullHeader.Length)
                        {
                            shortHeader = fullHeader.Length > 0
                                ? fullHeader.Substring(0, Math.Min(6, fullHeader.Length))
                                : MakeCompactHeader(propertyName, propertyName);
                        }

                        // DefaultOrder is the registry size plus 1000 at this moment, so scanned
                        // entries number upward in discovery order: with 150 entries already
                        // present, the next gets 1150, then 1151. They sort after every
                        // hand-written order below 1000, and before 3371 as long as the registry
                        // holds fewer than 2371 entries.
                        Register(new FieldRegistration
                        {
                            Key = key,
                            SourceObjectName = effectiveSource,
                            PropertyName = propertyName,
                            DefaultLongHeader = fullHeader,
                            DefaultShortHeader = shortHeader,
                            FormatKey = formatKey,
                            DefaultFormatString = defaultFormatString,
                            DefaultTooltip = tooltip,
                            DefaultOrder = _byKey.Count + 1000
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For already-registered fields, aligns registry format with
        /// <see cref="ColumnAttribute"/> view metadata (views win).
        /// </summary>
        private static void SyncRegistrationFormatsFromViews()
        {
            // Yields one tuple for every ColumnAttribute property of each matching view, including
            // keys that are not registered. The next line skips those.
            foreach (var (key, viewFormatKey, viewFormatString) in EnumerateViewColumnFormats())
            {
                if (!_byKey.TryGetValue(key, out var reg)) continue;

                // FormatKey is compared ignoring case and the literal format exactly. A difference
                // in either one triggers a replacement.
                if (!string.Equals(reg.FormatKey, viewFormatKey, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(reg.DefaultFormatString, viewFormatString, StringComparison.Ordinal))
                {
                    // CopyRegistration keeps the registry value wherever the view value is null. A
                    // registry FormatKey "RetentionTime" survives a view column that has no Format
                    // attribute. A view literal is stored next to an existing registry key, and
                    // ResolveFormat gives the key precedence. The entry is replaced by a new
                    // object because FieldRegistration's properties are init-only.
                    Register(CopyRegistration(reg, viewFormatKey, viewFormatString));
                }
            }
        }

        private static string ResolveAutoRegisterSource(Type viewType)
        {
            // PeakView is the single exception to the name rule, so its columns share the two-part
            // source of the hand-written Compound.Peak entries.
            if (viewType == typeof(PeakView))
            {
                return "Compound.Peak";
            }

            // Replace removes every case-sensitive occurrence of "View", not only a trailing one.
            // A lowercase "view" inside a name such as "ReviewView" is left alone, which gives
            // "Review".
            return viewType.Name.Replace("View", string.Empty, StringComparison.Ordinal);
        }

        private static IEnumerable<(string Key, string FormatKey, string FormatString)> EnumerateViewColumnFormats()
        {
            // Uses the same assemblies and type filter as AutoRegisterFromViews, but with no try
            // block. An exception from GetTypes propagates through
            // SyncRegistrationFormatsFromViews and out of Initialize, after the flag has already
            // been set.
            var assemblies = new[]
            {
                typeof(SampleView).Assembly,
                Assembly.GetExecutingAssembly()
            };

            // The iterator is lazy, so no assembly is scanned until
            // SyncRegistrationFormatsFromViews starts enumerating.
            var viewTypes = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(IItemView).IsAssignableFrom(t)
                         && !t.IsAbstract && !t.IsInterface
                         && t.Name.EndsWith("View", StringComparison.Ordinal));

            foreach (var viewType in viewTypes)
            {
                var source = ResolveAutoRegisterSource(viewType);
                foreach (var prop in viewType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (prop.GetCustomAttribute<ColumnAttribute>() == null) continue;

                    string formatKey = null;
                    string formatString = null;

                    var formatAttr = prop.GetCustomAttribute<FormatAttribute>();
                    if (formatAttr != null)
                    {
                        TryParseFormatKeyFromAttribute(formatAttr.Value, out formatKey, out formatString);
                    }

                    // Here type inference runs whenever no key was parsed, even if a literal was
                    // found. A DateTime property with a literal Format therefore yields both the
                    // "DateTime" key and the literal, while AutoRegisterFromViews stores only the
                    // literal.
                    if (formatKey == null)
                    {
                        formatKey = InferFormatKeyFromPropertyType(prop);
                    }

                    // Keys are built exactly as in the scan, with no ActRt exception.
                    // Compound.Peak.ActRt is therefore matched against PeakView's own ActRt
                    // format.
                    yield return (source + "." + prop.Name, formatKey, formatString);
                }
            }
        }

        private static string InferFormatKeyFromPropertyType(PropertyInfo prop)
        {
            // Unwraps Nullable<T>, so DateTime and DateTime? both map to "DateTime". Every other
            // property type gets no key.
            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            if (type == typeof(DateTime)) return nameof(AppSettings.Formats.DateTime);
            return null;
        }

        private static bool TryParseFormatKeyFromAttribute(string attributeValue, out string formatKey, out string literalFormat)
        {
            // Both outputs start as null, and the method returns true for any non-blank input. It
            // returns false only for null or whitespace, which leaves both outputs null.
            formatKey = null;
            literalFormat = null;
            if (string.IsNullOrWhiteSpace(attributeValue)) return false;

            const string prefix = "nameof(AppSettings.Formats.";
            // The prefix is matched case-sensitively and exactly, so
            // "nameof(AppSettings.Formats.Mass1)" gives "Mass1". TrimEnd drops every trailing ')',
            // and a value that lacks the closing parenthesis still yields the same key.
            if (attributeValue.StartsWith(prefix, StringComparison.Ordinal))
            {
                formatKey = attributeValue.Substring(prefix.Length).TrimEnd(')');
                return true;
            }

            // Any other non-blank text, such as "0.000", is taken as a literal format string.
            literalFormat = attributeValue;
            return true;
        }

        private static void ApplyCanonicalDisplayDefaults()
        {
            foreach (var (key, canonical) in FieldRegistrationCanonicalDefaults.ByKey)
            {
                // Keys missing from the registry are skipped, so the canonical table can only
                // reshape existing entries and never adds new ones.
                if (!_byKey.TryGetValue(key, out var reg)) continue;
                // Replaces headers, tooltip and alignment with the canonical values as given,
                // while key, source, property, format and order are copied from the current entry.
                Register(new FieldRegistration
                {
                    Key = reg.Key,
                    SourceObjectName = reg.SourceObjectName,
                    PropertyName = reg.PropertyName,
                    DefaultLongHeader = canonical.LongHeader,
                    DefaultShortHeader = canonical.ShortHeader,
                    FormatKey = reg.FormatKey,
                    DefaultFormatString = reg.DefaultFormatString,
                    DefaultTooltip = canonical.Tooltip,
                    DefaultContentAlignment = canonical.Alignment,
                    DefaultOrder = reg.DefaultOrder
                });
            }
        }

        private static FieldRegistration CopyRegistration(
            FieldRegistration reg,
            string formatKey = null,
            string defaultFormatString = null)
        {
            // Clones every field. The two optional arguments replace FormatKey and
            // DefaultFormatString only when they are non-null, so a null argument can never clear
            // an existing format.
            return new FieldRegistration
            {
                Key = reg.Key,
                SourceObjectName = reg.SourceObjectName,
                PropertyName = reg.PropertyName,
                DefaultLongHeader = reg.DefaultLongHeader,
                DefaultShortHeader = reg.DefaultShortHeader,
                FormatKey = formatKey ?? reg.FormatKey,
                DefaultFormatString = defaultFormatString ?? reg.DefaultFormatString,
                DefaultTooltip = reg.DefaultTooltip,
                DefaultContentAlignment = reg.DefaultContentAlignment,
                DefaultOrder = reg.DefaultOrder
            };
        }

        private static void Register(FieldRegistration reg)
        {
            // A null or empty key is ignored without a message.
            if (string.IsNullOrEmpty(reg.Key)) return;
            // The indexer overwrites, so the last registration for a key wins. Because the
            // comparer ignores case, "sample.dil" and "Sample.Dil" count as the same key.
            _byKey[reg.Key] = reg;
        }

        /// <summary>
        /// Returns the registration for the given key, or null if not found.
        /// </summary>
        public static FieldRegistration? Get(string key)
        {
            // Fills the registry on first use. The dictionary lookup ignores case, an unknown key
            // returns null, and a null key throws ArgumentNullException from the dictionary.
            Initialize();
            FieldRegistration? reg;
            _ = _byKey.TryGetValue(key, out reg);
            return reg;
        }

        /// <summary>
        /// Single resolver for field label, tooltip, and format. Tries
        /// <c>Source.Property</c> (e.g. <c>Compound.Peak.ActRt</c>), then any registration
        /// with the same source and property, then each suffix of
        /// <paramref name="sourceObjectName"/> (shortest prefix removed first), with
        /// <c>Compound.Peak.Property</c> tried when a suffix is <c>Peak</c>.
        /// </summary>
        public static FieldRegistration? GetByFieldIdentity(string sourceObjectName, string propertyName)
        {
            // A blank property name returns null before the registry is initialized.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return null;
            }

            Initialize();

            // Both parts are trimmed. A null or blank source becomes empty, which skips the direct
            // and suffix steps and leaves only the source-and-property match.
            var so = sourceObjectName?.Trim() ?? string.Empty;
            var pn = propertyName.Trim();

            // The first step tries the direct key: "Sample" and "Dil" give "Sample.Dil".
            if (!string.IsNullOrEmpty(so) && TryGetByKey(so + "." + pn, out var direct))
            {
                return direct;
            }

            // The second step finds entries whose key is not Source.Property; for example, source
            // "NameInfo" with property "Source" finds "Spread.NameInfo.Source". Nothing is sorted
            // here, so with several matches the first in dictionary enumeration order is returned.
            var ordered = _byKey.Values
                .Where(r => string.Equals(r.SourceObjectName, so, StringComparison.OrdinalIgnoreCase)
                         && string.Equals(r.PropertyName, pn, StringComparison.OrdinalIgnoreCase))
                .ToList();
            if (ordered.Count > 0)
            {
                return ordered[0];
            }

            if (!string.IsNullOrEmpty(so))
            {
                // The third step tries shorter source names. "Result.Signal.Channel" with "Title"
                // tries "Signal.Channel.Title" and then "Channel.Title", which is registered.
                foreach (var suffix in EnumerateSourceSuffixes(so))
                {
                    if (TryGetByKey(suffix + "." + pn, out var bySuffix))
                    {
                        return bySuffix;
                    }

                    // A suffix equal to "Peak" also tries the Compound.Peak prefix. Source
                    // "Istd.Peak" with "ActRt" misses "Peak.ActRt" and then finds
                    // "Compound.Peak.ActRt".
                    if (string.Equals(suffix, "Peak", StringComparison.OrdinalIgnoreCase)
                        && TryGetByKey("Compound.Peak." + pn, out var byPeak))
                    {
                        return byPeak;
                    }
                }
            }

            // Returns null when all three steps fail.
            return null;
        }

        private static bool TryGetByKey(string key, out FieldRegistration reg)
        {
            // The dictionary's comparer already ignores case, so a hit here covers any letter
            // case.
            if (_byKey.TryGetValue(key, out reg))
            {
                return true;
            }

            // A missing key falls through to a case-insensitive scan of every entry. It ends with
            // reg null and a false result.
            reg = _byKey.FirstOrDefault(kv =>
                string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
            return reg != null;
        }

        private static IEnumerable<string> EnumerateSourceSuffixes(string sourceObjectName)
        {
            // Splits on every dot. Empty pieces from doubled dots are kept as parts and are joined
            // back with dots.
            var parts = sourceObjectName.Split('.');
            if (parts.Length == 1)
            {
                // A one-part name yields itself, which repeats the direct key already tried in
                // GetByFieldIdentity.
                yield return parts[0];
                yield break;
            }

            // A multi-part name yields each tail after dropping one more leading part, and never
            // the whole name; for example, "Compound.Peak" yields only "Peak".
            for (var start = 1; start < parts.Length; start++)
            {
                yield return string.Join(".", parts.Skip(start));
            }
        }

        /// <summary>All registrations for inspection/testing.</summary>
        public static IEnumerable<FieldRegistration> GetAll()
        {
            // The sort is deferred. It runs when the caller enumerates, over the registry as it is
            // at that moment. Ties in DefaultOrder fall back to Key under the default,
            // culture-sensitive string comparer.
            Initialize();
            return _byKey.Values.OrderBy(r => r.DefaultOrder).ThenBy(r => r.Key);
        }

        /// <summary>
        /// Persists a user-edited short header (DataGrid column header) for the given
        /// registration key. Pass null or whitespace to clear the override (revert to
        /// the default value).
        /// </summary>
        public static void SetShortHeader(string key, string value)
        {
            // Blank keys are ignored. The key is not checked against the registry and Initialize
            // is not called, so an override can be stored for any key, registered or not.
            if (string.IsNullOrWhiteSpace(key)) return;
            var overrides = AppSettings.Settings.FieldRegistrationOverrides;
            // Creates and stores a fresh override when the key has none or maps to null. Otherwise
            // the existing object is edited in place, so its other fields keep their earlier
            // values.
            if (!overrides.TryGetValue(key, out var ov) || ov == null)
            {
                ov = new FieldRegistrationOverride();
                overrides[key] = ov;
            }
            // Null or whitespace clears only this field, which makes ShortHeader fall back to its
            // default. The override object itself stays in the settings dictionary.
            ov.ShortHeader = string.IsNullOrWhiteSpace(value) ? null : value;
            // Only flags the settings as changed; nothing in this method writes them out.
            AppSettings.Settings.SetSettingsChanged();
        }

        /// <summary>Same as <see cref="SetShortHeader"/> for the long header / name.</summary>
        public static void SetLongHeader(string key, string value)
        {
            // Follows the same steps as SetShortHeader but writes the long-header field of the
            // same override object.
            if (string.IsNullOrWhiteSpace(key)) return;
            var overrides = AppSettings.Settings.FieldRegistrationOverrides;
            if (!overrides.TryGetValue(key, out var ov) || ov == null)
            {
                ov = new FieldRegistrationOverride();
                overrides[key] = ov;
            }
            // Clearing stores null, which makes LongHeader return DefaultLongHeader again.
            ov.LongHeader = string.IsNullOrWhiteSpace(value) ? null : value;
            AppSettings.Settings.SetSettingsChanged();
        }

        /// <summary>Persists a user-edited display format (e.g. ".00 min") override.</summary>
        public static void SetFormat(string key, string value)
        {
            // Follows the same steps as SetShortHeader but writes the format field.
            if (string.IsNullOrWhiteSpace(key)) return;
            var overrides = AppSettings.Settings.FieldRegistrationOverrides;
            if (!overrides.TryGetValue(key, out var ov) || ov == null)
            {
                ov = new FieldRegistrationOverride();
                overrides[key] = ov;
            }
            // The stored text is a format reference. ResolveFormat first asks GetFormat to resolve
            // it and falls back to the text itself, so either a format key name or a literal
            // pattern may be stored.
            ov.FormatString = string.IsNullOrWhiteSpace(value) ? null : value;
            AppSettings.Settings.SetSettingsChanged();
        }

        /// <summary>Persists a user-edited tooltip override.</summary>
        public static void SetDescription(string key, string value)
        {
            // Follows the same steps as SetShortHeader but writes the tooltip field.
            if (string.IsNullOrWhiteSpace(key)) return;
            var overrides = AppSettings.Settings.FieldRegistrationOverrides;
            if (!overrides.TryGetValue(key, out var ov) || ov == null)
            {
                ov = new FieldRegistrationOverride();
                overrides[key] = ov;
            }
            // Clearing stores null, which makes Tooltip fall back to DefaultTooltip.
            ov.Tooltip = string.IsNullOrWhiteSpace(value) ? null : value;
            AppSettings.Settings.SetSettingsChanged();
        }

        /// <summary>
        /// A registered field with user-overridable metadata. Register one instance
        /// per distinct field (keyed by Key); each DataGrid view gets its own
        /// actual-column instance sharing this definition. Overrides are read
        /// lazily from AppSettings so they are immune to grid serialization.
        /// </summary>
        public sealed class FieldRegistration
        {
            /// <summary>Unique registry key, e.g. "Sample.Acquired".</summary>
            public string Key { get; init; } = string.Empty;

            /// <summary>Default source object name (fallback when not overridden).</summary>
            public string SourceObjectName { get; init; } = string.Empty;

            /// <summary>Default bound property / Mtd name (fallback when not overridden).</summary>
            public string PropertyName { get; init; } = string.Empty;

            /// <summary>Default Header text, used when no user override exists.</summary>
            public string DefaultLongHeader { get; init; } = string.Empty;

            /// <summary>Default Header text, used when no user override exists.</summary>
            public string DefaultShortHeader { get; init; } = string.Empty;

            /// <summary>Optional format reference; resolved through Settings.GetFormat(...) when known.</summary>
            public string? FormatKey { get; init; }

            /// <summary>Optional literal format string fallback.</summary>
            public string? DefaultFormatString { get; init; }

            /// <summary>Default tooltip text.</summary>
            public string DefaultTooltip { get; init; } = string.Empty;

            /// <summary>Horizontal alignment for cell text (Settings / grid designer defaults).</summary>
            public TextAlignment? DefaultContentAlignment { get; init; }

            /// <summary>Order hint for the metadata repository initializer.</summary>
            public int DefaultOrder { get; init; }

            /// <summary>Editable long-form label (full DataGrid column header). Reads live overrides.</summary>
            public string LongHeader
            {
                get
                {
                    // The override wins only when it has visible text. Null, empty or whitespace
                    // falls back to DefaultLongHeader.
                    var ov = GetOverride();
                    return (ov != null && !string.IsNullOrWhiteSpace(ov.LongHeader))
                        ? ov.LongHeader
                        : DefaultLongHeader;
                }
            }

            /// <summary>
            /// True when Settings has a non-empty LongHeader override for this key.
            /// </summary>
            public bool HasLongHeaderOverride
            {
                get
                {
                    // Uses IsNullOrEmpty where LongHeader uses IsNullOrWhiteSpace. An override of
                    // only spaces counts as present here while LongHeader ignores it, although
                    // SetLongHeader itself never stores such a value.
                    var ov = GetOverride();
                    return ov != null && !string.IsNullOrEmpty(ov.LongHeader);
                }
            }

            /// <summary>Inline column header alias. Reads live overrides.</summary>
            public string ShortHeader =>
                GetOverride()?.ShortHeader ?? DefaultShortHeader ?? LongHeader;

            /// <summary>Editable format reference key used by <see cref="FormatString"/>.</summary>
            public string? FormatReference =>
                GetOverride()?.FormatString ?? FormatKey ?? DefaultFormatString;

            /// <summary>Resolved binding format string (reads live overrides).</summary>
            public string? FormatString => ResolveFormat();

            /// <summary>Tooltip text. Reads live overrides.</summary>
            public string Tooltip => GetOverride()?.Tooltip ?? DefaultTooltip;

            private FieldRegistrationOverride? GetOverride()
            {
                // Reads the settings on every call with no caching, so edits made through the Set
                // methods appear at the next property read. A null override dictionary means no
                // override.
                var all = AppSettings.Settings.FieldRegistrationOverrides;
                if (all != null && all.TryGetValue(Key, out var ov)) return ov;
                return null;
            }

            private string? ResolveFormat()
            {
                string? fmtRef = null;
                // Takes the first non-blank of the user override, FormatKey and
                // DefaultFormatString. ShortHeader and FormatReference use ?? instead and stop at
                // any non-null value, even an empty one.
                var ov = GetOverride();
                if (ov != null && !string.IsNullOrWhiteSpace(ov.FormatString))
                {
                    fmtRef = ov.FormatString;
                }
                else if (!string.IsNullOrWhiteSpace(FormatKey))
                {
                    fmtRef = FormatKey;
                }
                else
                {
                    fmtRef = DefaultFormatString;
                }

                if (!string.IsNullOrWhiteSpace(fmtRef))
                {
                    // GetFormat turns a key such as "RetentionTime" into its stored pattern. When
                    // GetFormat returns a blank result, the reference text itself is returned,
                    // which is how a literal such as "yyyy-MM-dd" becomes the format.
                    var resolved = AppSettings.Settings.GetFormat(fmtRef);
                    return !string.IsNullOrWhiteSpace(resolved) ? resolved : fmtRef;
                }
                // Returns null when no level supplies a non-blank reference.
                return null;
            }
        }
    }
}
