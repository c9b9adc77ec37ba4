/*
 * Builds the grid columns for a panel of per-quant responses, together with the row type whose
 * accessors turn a bracket index and a dose key into a response and its Use flag. Create starts
 * with fixed read-only caption columns and view-derived field groups. It then adds one Use column
 * and one Resp column for every bracket and dose pair, and their getters and setters call into
 * QuantResponseRow. CollectBracketIndexes and CollectDoseKeys build the two axes passed to Create.
 * UseProperty and RespProperty encode a pair into a property name, and TryParseBand decodes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.GridViewModels.Views.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs
{
    /// <summary>
    /// Row holding one method Quant and resolver from dose + bracket indexes to values for the ISTD panel.
    /// </summary>
    internal sealed class QuantResponseRow
    {
        public required Quant Quant { get; init; }

        /// <summary>
        /// Compound + ISTD caption per analyte (<see cref="QuantView.FormatIstdLabel"/>). One row per quant.
        /// </summary>
        public string AnalyteQuant => QuantView.FormatIstdLabel(Quant);

        /// <summary>
        /// Empty string when the quant has no analyte.
        /// </summary>
        public string AcqKey => Quant.Analyte?.AcqKey ?? string.Empty;

        /// <summary>
        /// The bracket point's Use wins. Otherwise the matched response's Use is used. Null means
        /// neither was found, and the Use column setter treats that cell as not editable.
        /// </summary>
        public bool? GetUse(int bracketIndex, string doseKey)
        {
            BracketPoint? point = FindPoint(bracketIndex, doseKey);
            if (point is not null)
                return point.Use;
            Response? response = FindResponse(bracketIndex, doseKey);
            return response?.Use;
        }

        /// <summary>
        /// With a bracket point, nothing happens if the value is unchanged. Otherwise the point is
        /// updated, the same flag is copied to the run bracket entry that shares its source
        /// response, and the result is persisted through SaveDisabledOverrides. Without a point,
        /// only the matched response's Use is changed.
        /// </summary>
        public void SetUse(int bracketIndex, string doseKey, bool use)
        {
            BracketPoint? point = FindPoint(bracketIndex, doseKey);
            if (point is not null)
            {
                if (point.Use == use)
                    return;
                point.Use = use;
                SyncBracketEntryUse(bracketIndex, point.SourceResponse, use);
                Quant.SaveDisabledOverrides();
                return;
            }
            Response? response = FindResponse(bracketIndex, doseKey);
            if (response is not null && response.Use != use)
                response.Use = use;
        }

        /// <summary>
        /// Non-finite stored values such as NaN or infinity come back as null, so the cell shows
        /// empty instead of a number.
        /// </summary>
        public double? GetResponse(int bracketIndex, string doseKey)
        {
            Response? response = FindResponse(bracketIndex, doseKey);
            if (response is null || !double.IsFinite(response.ResponseValue))
                return null;
            return response.ResponseValue;
        }

        /// <summary>
        /// Nothing happens when no response matches. A finite stored value within 1e-12 of the new
        /// value is left alone: stored 2.5 and new 2.5 + 1e-13 makes no write. A non-finite stored
        /// value is always overwritten.
        /// </summary>
        public void SetResponse(int bracketIndex, string doseKey, double value)
        {
            Response? response = FindResponse(bracketIndex, doseKey);
            if (response is null)
                return;
            if (double.IsFinite(response.ResponseValue)
                && Math.Abs(response.ResponseValue - value) < 1e-12)
                return;
            response.ResponseValue = value;
        }

        /// <summary>
        /// Returns null when no CalBracket has this Index. Otherwise it returns the first point
        /// whose source response matches the dose key. DoseMatches also rejects null or deleted
        /// source responses.
        /// </summary>
        public BracketPoint? FindPoint(int bracketIndex, string doseKey)
        {
            if (!TryGetBracket(bracketIndex, out CalBracket bracket))
                return null;
            foreach (BracketPoint point in bracket.BracketPoints)
            {
                if (DoseMatches(point.SourceResponse, doseKey))
                    return point;
            }
            return null;
        }

        /// <summary>
        /// A non-deleted source response on the bracket point is preferred.
        /// </summary>
        public Response? FindResponse(int bracketIndex, string doseKey)
        {
            BracketPoint? point = FindPoint(bracketIndex, doseKey);
            if (point?.SourceResponse is not null && !point.SourceResponse.IsDeleted)
                return point.SourceResponse;
            // The flat ResponseList is only searched when the quant has no cal brackets or the
            // index is 0. With brackets present, index 2 and no matching point gives null, while
            // index 0 falls through to the first non-deleted matching response.
            if (Quant.CalBrackets.Count > 0 && bracketIndex != 0)
                return null;
            foreach (Response response in Quant.ResponseList)
            {
                if (!response.IsDeleted && DoseMatches(response, doseKey))
                    return response;
            }
            return null;
        }

        /// <summary>
        /// Linear search by Index, so the first bracket with a duplicate index wins. The out value
        /// is null when the method returns false and must not be used.
        /// </summary>
        bool TryGetBracket(int bracketIndex, out CalBracket bracket)
        {
            foreach (CalBracket candidate in Quant.CalBrackets)
            {
                if (candidate.Index == bracketIndex)
                {
                    bracket = candidate;
                    return true;
                }
            }
            bracket = null!;
            return false;
        }

        /// <summary>
        /// Finds non-deleted run brackets with the same index, then the first non-deleted entry
        /// whose SourceResponse is the very same object (reference comparison). It sets Use on that
        /// entry and stops. If no entry matches, nothing changes.
        /// </summary>
        void SyncBracketEntryUse(int bracketIndex, Response? source, bool use)
        {
            foreach (Valrebex.Core.Models.Run.Bracket bracket in Quant.BracketList)
            {
                if (bracket.IsDeleted || bracket.Index != bracketIndex)
                    continue;
                foreach (Valrebex.Core.Models.Run.BracketEntry entry in bracket.BracketEntryList)
                {
                    if (entry.IsDeleted)
                        continue;
                    if (ReferenceEquals(entry.SourceResponse, source))
                    {
                        entry.Use = use;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Comparison is case-insensitive, so "Low" and "LOW" are the same dose.
        /// </summary>
        public static bool DoseMatches(Response? response, string doseKey)
        {
            if (response is null || response.IsDeleted)
                return false;
            string key = DoseKey(response);
            return string.Equals(key, doseKey, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// DisplayDoseName is preferred, then Dose.Name, each trimmed. When both are empty the key
        /// is "(dose)", so all responses without a dose name share one column.
        /// </summary>
        public static string DoseKey(Response response)
        {
            string? raw = response.DisplayDoseName?.Trim();
            if (string.IsNullOrEmpty(raw))
                raw = response.Dose?.Name?.Trim();
            return string.IsNullOrEmpty(raw) ? "(dose)" : raw;
        }

        /// <summary>
        /// Applies the same trim and "(dose)" placeholder rules to a plain name, so method dose
        /// names and response keys line up.
        /// </summary>
        public static string DoseKey(string? name)
        {
            string? trimmed = name?.Trim();
            return string.IsNullOrEmpty(trimmed) ? "(dose)" : trimmed;
        }
    }

    /// <summary>
    /// Fast-grid catalog for the ISTD quant-response panel: one row per quant, Use/Resp bands per dose per bracket.
    /// </summary>
    internal static class FastQuantResponseCatalog
    {
        /// <summary>
        /// Source part of every band column key. The property part is built by UseProperty or
        /// RespProperty.
        /// </summary>
        public const string BandSource = "QuantResponseBand";

        /// <summary>
        /// If either list is null or empty, only the caption and view-derived columns are returned,
        /// with no band columns.
        /// </summary>
        public static List<FastColumnDefinition> Create(
            IReadOnlyList<int>? bracketIndexes = null,
            IReadOnlyList<string>? doseKeys = null,
            Action? onEdited = null)
        {
            List<FastColumnDefinition> cols = new()
            {
                new FastColumnDefinition
                {
                    Key = new FastFieldKey("QuantResponse", nameof(QuantResponseRow.AnalyteQuant)),
                    Header = "Analyte|Quant",
                    Width = 180,
                    Getter = row => ((QuantResponseRow)row).AnalyteQuant,
                    IsEssential = true,
                    IsReadOnly = true,
                },
                new FastColumnDefinition
                {
                    Key = new FastFieldKey("QuantResponse", nameof(QuantResponseRow.AcqKey)),
                    Header = "AcqKey",
                    Width = 72,
                    Getter = row => ((QuantResponseRow)row).AcqKey,
                    IsEssential = true,
                    IsReadOnly = true,
                },
            };
            // The Analyte group takes a filter on UseHighestCalUnexpectedQuantY, and the
            // CalBracket group reads the quant's primary cal bracket.
            cols.AddRange(ViewFieldCatalogBuilder.FromView<QuantView>("Quant", r => ((QuantResponseRow)r).Quant));
            cols.AddRange(ViewFieldCatalogBuilder.FromView<AnalyteView>(
                "Analyte", r => ((QuantResponseRow)r).Quant.Analyte, p => p.Name == nameof(AnalyteView.UseHighestCalUnexpectedQuantY)));
            cols.AddRange(ViewFieldCatalogBuilder.FromView<CalBracketView>(
                "CalBracket", r => ((QuantResponseRow)r).Quant.GetPrimaryCalBracket()));

            if (bracketIndexes is null || doseKeys is null || bracketIndexes.Count == 0 || doseKeys.Count == 0)
                return cols;

            // Columns come out bracket-major. For brackets {0,1} and doses {A,B} the order is
            // Use_0_A, Resp_0_A, Use_0_B, Resp_0_B, Use_1_A, and so on. Tooltips show index + 1,
            // so index 0 reads as bracket 1.
            foreach (int bracketIndex in bracketIndexes)
            {
                foreach (string doseKey in doseKeys)
                {
                    // Capture per column.
                    int bracket = bracketIndex;
                    string dose = doseKey;

                    cols.Add(new FastColumnDefinition
                    {
                        Key = new FastFieldKey(BandSource, UseProperty(bracket, dose)),
                        Header = "Use",
                        Tooltip = $"Include {dose} in bracket {bracket + 1}",
                        Width = 44,
                        ValueType = typeof(bool),
                        IsReadOnly = false,
                        IsEssential = true,
                        EditableIndicator = true,
                        ContentAlignment = Fast.HAlign.Center,
                        Getter = row => ((QuantResponseRow)row).GetUse(bracket, dose),
                        Setter = (row, value) =>
                        {
                            // Cells whose getter yields null (no point and no response) ignore
                            // edits and do not raise onEdited.
                            if (!((QuantResponseRow)row).GetUse(bracket, dose).HasValue)
                                return;
                            ((QuantResponseRow)row).SetUse(bracket, dose, CoerceBool(value));
                            onEdited?.Invoke();
                        },
                    });
                    cols.Add(new FastColumnDefinition
                    {
                        Key = new FastFieldKey(BandSource, RespProperty(bracket, dose)),
                        Header = "Resp",
                        Tooltip = $"Response for {dose} in bracket {bracket + 1}",
                        Width = 80,
                        ValueType = typeof(double),
                        FormatString = "Response",
                        IsReadOnly = false,
                        IsEssential = true,
                        EditableIndicator = true,
                        ContentAlignment = Fast.HAlign.Right,
                        Getter = row => ((QuantResponseRow)row).GetResponse(bracket, dose),
                        Setter = (row, value) =>
                        {
                            // Input that can't be turned into a finite number is dropped, and
                            // onEdited is not raised.
                            if (!TryCoerceDouble(value, out double parsed))
                                return;
                            ((QuantResponseRow)row).SetResponse(bracket, dose, parsed);
                            onEdited?.Invoke();
                        },
                    });
                }
            }

            return cols;
        }

        /// <summary>
        /// Bracket 1 with dose "Low" gives "Use_1_Low". Dose keys may contain underscores.
        /// </summary>
        public static string UseProperty(int bracketIndex, string doseKey)
            => $"Use_{bracketIndex}_{doseKey}";

        public static string RespProperty(int bracketIndex, string doseKey)
            => $"Resp_{bracketIndex}_{doseKey}";

        /// <summary>
        /// Prefix matching is ordinal and case-sensitive. Any other name returns false, with
        /// outputs 0, "" and false.
        /// </summary>
        public static bool TryParseBand(string propertyName, out int bracketIndex, out string doseKey, out bool isUse)
        {
            bracketIndex = 0;
            doseKey = "";
            isUse = false;
            if (propertyName.StartsWith("Use_", StringComparison.Ordinal))
            {
                isUse = true;
                return TrySplitBand(propertyName["Use_".Length..], out bracketIndex, out doseKey);
            }
            if (propertyName.StartsWith("Resp_", StringComparison.Ordinal))
                return TrySplitBand(propertyName["Resp_".Length..], out bracketIndex, out doseKey);
            return false;
        }

        /// <summary>
        /// Returns every index from 0 up to the largest CalBracket index across all quants, filling
        /// gaps: indexes {0,3} give 0,1,2,3. With no brackets it returns {0}, so flat response
        /// lists still get one band.
        /// </summary>
        public static IReadOnlyList<int> CollectBracketIndexes(IEnumerable<Quant> quants)
        {
            int max = -1;
            foreach (Quant quant in quants)
            {
                foreach (CalBracket bracket in quant.CalBrackets)
                    max = Math.Max(max, bracket.Index);
            }
            if (max < 0)
                return new[] { 0 };

            List<int> indexes = new();
            for (int i = 0; i <= max; i++)
                indexes.Add(i);
            return indexes;
        }

        /// <summary>
        /// Merges the non-deleted, non-blank method dose names with the keys of all non-deleted
        /// responses. The sorted set removes duplicates and orders them with
        /// DoseNames.NameComparer.
        /// </summary>
        public static IReadOnlyList<string> CollectDoseKeys(
            Valrebex.Core.Models.Method.Method method,
            IEnumerable<Quant> quants)
        {
            SortedSet<string> keys = new(Valrebex.Core.MethodMatching.DoseNames.NameComparer);
            foreach (DoseName dose in method.DoseList.Where(d => !d.IsDeleted))
            {
                if (!string.IsNullOrWhiteSpace(dose.Name))
                    keys.Add(QuantResponseRow.DoseKey(dose.Name));
            }
            foreach (Quant quant in quants)
            {
                foreach (Response response in quant.ResponseList.Where(r => !r.IsDeleted))
                    keys.Add(QuantResponseRow.DoseKey(response));
            }
            return keys.ToList();
        }

        /// <summary>
        /// Splits at the first underscore. Bracket digits hold none, so "1_Cal_2" gives bracket 1
        /// and dose "Cal_2". A missing or leading underscore, an unparsable or negative bracket, or
        /// an empty dose returns false.
        /// </summary>
        static bool TrySplitBand(string rest, out int bracketIndex, out string doseKey)
        {
            bracketIndex = 0;
            doseKey = "";
            int separator = rest.IndexOf('_');
            if (separator <= 0)
                return false;
            if (!int.TryParse(rest[..separator], out bracketIndex) || bracketIndex < 0)
                return false;
            doseKey = rest[(separator + 1)..];
            return doseKey.Length > 0;
        }

        /// <summary>
        /// Null and any unrecognised value become false, so clearing a cell unchecks it. Integers
        /// map nonzero to true.
        /// </summary>
        static bool CoerceBool(object? value)
            => value switch
            {
                bool b => b,
                string s when bool.TryParse(s, out bool parsed) => parsed,
                int i => i != 0,
                _ => false,
            };

        /// <summary>
        /// Accepts finite doubles and floats, any int, and strings that parse, under the current
        /// culture, to a finite number. On failure the result is NaN and false is returned.
        /// </summary>
        static bool TryCoerceDouble(object? value, out double result)
        {
            switch (value)
            {
                case double d when double.IsFinite(d):
                    result = d;
                    return true;
                case float f when float.IsFinite(f):
                    result = f;
                    return true;
                case int i:
                    result = i;
                    return true;
                case string s when double.TryParse(s, out double parsed) && double.IsFinite(parsed):
                    result = parsed;
                    return true;
                default:
                    result = double.NaN;
                    return false;
            }
        }

        /// <summary>
        /// Builds a read-only, essential column keyed under the "QuantResponse" source.
        /// </summary>
        static FastColumnDefinition Col(
            string property,
            string header,
            double width,
            Func<object, object?> getter)
            => new()
            {
                Key = new FastFieldKey("QuantResponse", property),
                Header = header,
                Width = width,
                Getter = getter,
                IsEssential = true,
                IsReadOnly = true,
            };
    }
}
