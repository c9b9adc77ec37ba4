/*
 * Provides a grid with one row per Analyte. Each dose name gets a Use checkbox and a concentration
 * cell. AnalyteDoseRow wraps an Analyte and turns those cell edits into changes on the model. It
 * finds, creates or deletes the analyte's Dose and keeps each quant's DoseList attached to it. It
 * also copies the Use flag onto matching responses and calibration bracket points.
 * FastQuantDoseCatalog builds the two fixed read-only columns, then a Use/Conc column pair per
 * dose name whose getters and setters call those row methods.
 */
using Fast;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Analyte × QuantDose checkbox grid (row = Analyte, not Quant).</summary>
internal sealed class AnalyteDoseRow
{
    public required Analyte Analyte { get; init; }

    public string AnalyteName => Analyte.Name;
        public string AcqKey => Analyte.AcqKey;

        /// <summary>
        /// Reports true only when a dose with this name exists and is not deleted.
        /// </summary>
        public bool GetUse(DoseName doseName)
    {
        var dose = QuantDoseAssignment.FindAnalyteDose(Analyte, doseName);
        return dose is not null && !dose.IsDeleted;
    }

    /// <summary>
    /// Turning Use on reuses the found dose or creates one, then attaches it to the live quants.
    /// Turning it off detaches the dose by name and deletes it. The Use flag is pushed to responses
    /// in both cases, even when no dose existed.
    /// </summary>
    public void SetUse(DoseName doseName, bool use)
    {
        var dose = QuantDoseAssignment.FindAnalyteDose(Analyte, doseName);
        if (use)
        {
            dose ??= CreateAnalyteDose(doseName);
            AssignToQuants(dose);
        }
        else if (dose is not null)
        {
            // Detaching comes before Delete because the removal predicate skips deleted doses.
            // Deleting first would leave the dose in the quants' lists.
            UnassignFromQuants(doseName);
            if (!dose.IsDeleted)
                dose.Delete();
        }

        ApplyUseToResponses(doseName, use);
    }

    /// <summary>
    /// NaN means the analyte has no dose of this name. The Conc column getter turns it into a null,
    /// blank cell.
    /// </summary>
    public double GetConcentration(DoseName doseName)
        => QuantDoseAssignment.FindAnalyteDose(Analyte, doseName)?.Concentration ?? double.NaN;

    /// <summary>
    /// Creates and attaches the dose if it is missing. A cleared Conc cell arrives here as NaN, so
    /// NaN is written as the concentration.
    /// </summary>
    public void SetConcentration(DoseName doseName, double concentration)
    {
            var dose = QuantDoseAssignment.FindAnalyteDose(Analyte, doseName)
                       ?? CreateAnalyteDose(doseName);
            dose.Concentration = concentration;
            AssignToQuants(dose);
    }

    private Dose CreateAnalyteDose(DoseName doseName)
    {
        // The new Dose comes from the model factory of the current global service provider.
        var dose = Valrebex.Services.ServiceProvider.Current.ModelFactory.CreateDose(Analyte);
        dose.DoseName = doseName;
        return dose;
    }

    /// <summary>
    /// Deleted quants are skipped. A quant that already has this dose is also skipped, so repeated
    /// calls never add it twice.
    /// </summary>
    private void AssignToQuants(Dose dose)
    {
        foreach (var quant in Analyte.QuantList)
        {
            if (quant.IsDeleted)
                continue;
            if (QuantDoseAssignment.IsAssigned(quant, dose))
                continue;
            quant.DoseList.Add(dose);
        }
    }

    /// <summary>
    /// Unlike AssignToQuants, this also visits deleted quants. It removes every non-deleted dose
    /// whose name matches.
    /// </summary>
    private void UnassignFromQuants(DoseName doseName)
    {
        foreach (var quant in Analyte.QuantList)
        {
            quant.DoseList.RemoveAll(d =>
                !d.IsDeleted && QuantDoseAssignment.SameDoseName(d, doseName));
        }
    }

    /// <summary>
    /// Only non-deleted quants are updated. After the responses and bracket points of each quant
    /// are changed, SaveDisabledOverrides is called on that quant.
    /// </summary>
    private void ApplyUseToResponses(DoseName doseName, bool use)
    {
        foreach (var quant in Analyte.QuantList.Where(q => !q.IsDeleted))
        {
            foreach (var response in quant.ResponseList)
            {
                if (response.IsDeleted)
                    continue;
                if (!ResponseMatchesDose(response, doseName))
                    continue;
                response.Use = use;
            }

            foreach (var cal in quant.CalBrackets)
            {
                foreach (var bp in cal.BracketPoints)
                {
                    if (!ResponseMatchesDose(bp.SourceResponse, doseName))
                        continue;
                    bp.Use = use;
                }
            }

            quant.SaveDisabledOverrides();
        }
    }

    /// <summary>
    /// A response matches when its Dose has the same name. Otherwise its trimmed display label must
    /// equal the dose name, ignoring case. For example, a label of " cal 1 " matches a dose named
    /// "Cal 1".
    /// </summary>
    private static bool ResponseMatchesDose(Response? response, DoseName doseName)
    {
        if (response is null || response.IsDeleted)
            return false;
        if (response.Dose is not null && QuantDoseAssignment.SameDoseName(response.Dose, doseName))
            return true;
        var label = response.DisplayDoseName;
        return !string.IsNullOrWhiteSpace(label)
               && string.Equals(label.Trim(), doseName.Name, StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>Dynamic columns — one Use + Conc pair per dose name.</summary>
internal static class FastQuantDoseCatalog
{
    /// <summary>
    /// Source part of the field keys for all dynamic Use/Conc columns; the fixed columns use
    /// "AnalyteDose".
    /// </summary>
    public const string DoseBandSource = "QuantDoseBand";
    /// <summary>
    /// Matches the two fixed columns, Analyte and AcqKey, that Create always adds before the dose
    /// columns.
    /// </summary>
    public const int FixedColumnCount = 2;

    public static List<FastColumnDefinition> Create(
        IReadOnlyList<DoseName>? doseNames = null,
        Action? onEdited = null)
    {
        var cols = new List<FastColumnDefinition>
        {
            Col(nameof(AnalyteDoseRow.AnalyteName), "Analyte", 160, r => Row(r).AnalyteName),
            Col(nameof(AnalyteDoseRow.AcqKey), "AcqKey", 72, r => Row(r).AcqKey),
        };

        // With no dose names, only the two fixed columns are returned.
        if (doseNames is null || doseNames.Count == 0)
            return cols;

        foreach (var doseName in doseNames)
        {
            var captured = doseName;
            var doseKey = DoseKey(captured);

            cols.Add(new FastColumnDefinition
            {
                Key = new FastFieldKey(DoseBandSource, $"Use_{doseKey}"),
                Header = "Use",
                Tooltip = $"Include dose '{captured.Name}' on this Analyte",
                Width = 44,
                ValueType = typeof(bool),
                IsReadOnly = false,
                IsEssential = true,
                EditableIndicator = true,
                ContentAlignment = HAlign.Center,
                Getter = row => Row(row).GetUse(captured),
                Setter = (row, value) => { Row(row).SetUse(captured, CoerceBool(value)); onEdited?.Invoke(); },
            });

            cols.Add(new FastColumnDefinition
            {
                Key = new FastFieldKey(DoseBandSource, $"Conc_{doseKey}"),
                Header = "Conc",
                Tooltip = $"Concentration for dose '{captured.Name}' on this analyte",
                Width = 80,
                ValueType = typeof(double),
                FormatString = "Concentration",
                IsReadOnly = false,
                IsEssential = true,
                EditableIndicator = true,
                ContentAlignment = HAlign.Right,
                Getter = row =>
                {
                    var c = Row(row).GetConcentration(captured);
                    return double.IsFinite(c) ? c : null;
                },
                Setter = (row, value) =>
                {
                    // Text that does not parse is ignored and onEdited is not called. Blank input
                    // counts as success and writes NaN.
                    if (!TryCoerceDouble(value, out var c))
                        return;
                    Row(row).SetConcentration(captured, c);
                    onEdited?.Invoke();
                },
            });
        }

        return cols;
    }

    /// <summary>
    /// A name such as "  Cal 1 " gives the key "Cal 1", and from it the field names "Use_Cal 1" and
    /// "Conc_Cal 1". A blank name falls back to "id" followed by the hex of its hash code.
    /// </summary>
    public static string DoseKey(DoseName doseName)
        => !string.IsNullOrWhiteSpace(doseName.Name)
            ? doseName.Name.Trim()
            : $"id{doseName.GetHashCode():x}";

    private static AnalyteDoseRow Row(object row) => (AnalyteDoseRow)row;

    /// <summary>
    /// Builds a read-only display column with no setter, keyed under the "AnalyteDose" source.
    /// </summary>
    private static FastColumnDefinition Col(
        string property,
        string header,
        double width,
        Func<object, object?> getter)
        => new()
        {
            Key = new FastFieldKey("AnalyteDose", property),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = true,
        };

    /// <summary>
    /// For example, "True" and 1 give true, while 0, null and "yes" give false.
    /// </summary>
    private static bool CoerceBool(object? value)
        => value switch
        {
            bool b => b,
            string s when bool.TryParse(s, out var b) => b,
            int i => i != 0,
            _ => false,
        };

    /// <summary>
    /// Null, empty and whitespace strings succeed as NaN, which means the value is cleared. Other
    /// strings use double.TryParse with the current culture and no invariant fallback. Unlike
    /// TryDouble in the channel catalog, a parsed or passed-in infinity or NaN is accepted. Types
    /// such as long or decimal fail.
    /// </summary>
    private static bool TryCoerceDouble(object? value, out double result)
    {
        switch (value)
        {
            case null or "":
                result = double.NaN;
                return true;
            case double d:
                result = d;
                return true;
            case float f:
                result = f;
                return true;
            case int i:
                result = i;
                return true;
            case string s when string.IsNullOrWhiteSpace(s):
                result = double.NaN;
                return true;
            case string s when double.TryParse(s, out var parsed):
                result = parsed;
                return true;
            default:
                result = double.NaN;
                return false;
        }
    }
}
