/*
 * Builds the column list for an editable grid whose rows are QuantChannelRow objects. Each column
 * pairs a getter with an optional setter, and both cast the untyped grid row back to
 * QuantChannelRow. Setters convert the incoming cell value with lenient parsing and then call the
 * optional onEdited callback. The helper builders Col, Num, Flag and IntCol fill in shared
 * settings: the "QuantChannel" key source, the essential flag, value type and alignment. The order
 * of entries in the returned list is the order of the grid's columns.
 */
using Fast;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Quant channels grid.</summary>
internal static class FastQuantChannelCatalog
{
    /// <summary>
    /// Every setter calls onEdited after its conversion attempt, even when the value could not be
    /// parsed and the row was left unchanged. Passing no callback only skips that notification.
    /// </summary>
    public static List<FastColumnDefinition> Create(Action? onEdited = null)
    {
        return
        [
            Col(nameof(QuantChannelRow.AnalyteName), "Analyte", width: 140, getter: r => Row(r).AnalyteName),
            Col(nameof(QuantChannelRow.AcqKey), "AcqKey", width: 72, getter: r => Row(r).AcqKey),
            Col(
                nameof(QuantChannelRow.QntKey),
                "Quant",
                width: 72,
                getter: r => Row(r).QntKey,
                setter: (row, value) =>
                {
                    // A null value becomes an empty string, and a non-string value is stored as
                    // its ToString text, so QntKey is never set to null here.
                    Row(row).QntKey = value as string ?? value?.ToString() ?? string.Empty;
                    onEdited?.Invoke();
                }),
            Col(nameof(QuantChannelRow.Role), "Role", width: 44, getter: r => Row(r).Role, readOnly: true, align: HAlign.Center),
            new FastColumnDefinition
            {
                Key = new FastFieldKey("QuantChannel", "Channel"),
                Header = "Channel",
                Tooltip = "Signal from this analyte's channel pool (Mass1>Mass2)",
                Width = 160,
                ValueType = typeof(string),
                IsReadOnly = false,
                IsEssential = true,
                EditableIndicator = true,
                Getter = r => Row(r).ChannelLabel,
                Setter = (row, value) =>
                {
                    Row(row).ChannelLabel = value as string ?? value?.ToString() ?? string.Empty;
                    onEdited?.Invoke();
                },
            },
            Num(nameof(QuantChannelRow.Mass1), "Mass 1", 72, "Mass1",
                r => Row(r).Mass1, (row, value) =>
                {
                    // If the value does not convert, Mass1 keeps its previous value, but onEdited
                    // still fires.
                    if (TryDouble(value, out var d))
                        Row(row).Mass1 = d;
                    onEdited?.Invoke();
                }),
            Num(nameof(QuantChannelRow.Mass2), "Mass 2", 72, "Mass2",
                r => Row(r).Mass2, (row, value) =>
                {
                    if (TryDouble(value, out var d))
                        Row(row).Mass2 = d;
                    onEdited?.Invoke();
                }),
            Flag(nameof(QuantChannelRow.UseGeneralAreaThreshold), "Gen area", 72,
                r => Row(r).UseGeneralAreaThreshold,
                (row, value) =>
                {
                    // Accepts a real bool or a "true"/"false" string, matched case-insensitively
                    // by bool.TryParse. Any other value leaves the flag as it was.
                    if (value is bool b)
                        Row(row).UseGeneralAreaThreshold = b;
                    else if (value is string s && bool.TryParse(s, out var parsed))
                        Row(row).UseGeneralAreaThreshold = parsed;
                    onEdited?.Invoke();
                },
                tooltip: "When checked (default), use the method general area threshold. Uncheck to set Area thr on this channel."),
            Num(nameof(QuantChannelRow.AreaThreshold), "Area thr", 80, "Area",
                r => Row(r).AreaThreshold, (row, value) =>
                {
                    // Because && binds tighter than ||, this reads as null, or a blank string.
                    // Either clears the nullable threshold, while unparseable text keeps the old
                    // value.
                    if (value is null || value is string s && string.IsNullOrWhiteSpace(s))
                        Row(row).AreaThreshold = null;
                    else if (TryDouble(value, out var d))
                        Row(row).AreaThreshold = d;
                    onEdited?.Invoke();
                }),
            Num(nameof(QuantChannelRow.EffectiveAreaThreshold), "Eff area", 80, "Area",
                r => Row(r).EffectiveAreaThreshold, null, readOnly: true),
            Num(nameof(QuantChannelRow.CollisionEnergy), "CE", 56, "CollisionEnergy",
                r => Row(r).CollisionEnergy, (row, value) =>
                {
                    if (value is null || value is string s && string.IsNullOrWhiteSpace(s))
                        Row(row).CollisionEnergy = null;
                    else if (TryDouble(value, out var d))
                        Row(row).CollisionEnergy = d;
                    onEdited?.Invoke();
                }),
            Col(
                nameof(QuantChannelRow.IonPolarity),
                "Polarity",
                width: 72,
                getter: r => Row(r).IonPolarity,
                setter: (row, value) =>
                {
                    // A null or blank value clears the polarity. An enum instance is stored as is,
                    // and any other value is matched against the enum's names by Enum.TryParse,
                    // ignoring case. A value that fails to match changes nothing.
                    if (value is null || value is string s && string.IsNullOrWhiteSpace(s))
                        Row(row).IonPolarity = null;
                    else if (value is Valrebex.Shared.Core.Enums.IonPolarity p)
                        Row(row).IonPolarity = p;
                    else if (Enum.TryParse<Valrebex.Shared.Core.Enums.IonPolarity>(
                        value.ToString(), ignoreCase: true, out var parsed))
                        Row(row).IonPolarity = parsed;
                    onEdited?.Invoke();
                },
                valueType: typeof(Valrebex.Shared.Core.Enums.IonPolarity)),
            Num(nameof(QuantChannelRow.Percent), "%", 56, "QualifierPercent",
                r => Row(r).Percent, (row, value) =>
                {
                    if (TryDouble(value, out var d))
                        Row(row).Percent = d;
                    onEdited?.Invoke();
                }),
            Flag(nameof(QuantChannelRow.UseGeneralTolerance), "Gen tol", 72,
                r => Row(r).UseGeneralTolerance,
                (row, value) =>
                {
                    if (value is bool b)
                        Row(row).UseGeneralTolerance = b;
                    else if (value is string s && bool.TryParse(s, out var parsed))
                        Row(row).UseGeneralTolerance = parsed;
                    onEdited?.Invoke();
                }),
            Num(nameof(QuantChannelRow.Tolerance), "Tol %", 56, "QualifierPercent",
                r => Row(r).Tolerance, (row, value) =>
                {
                    if (TryDouble(value, out var d))
                        Row(row).Tolerance = d;
                    onEdited?.Invoke();
                }),
            Num(nameof(QuantChannelRow.FragmentorVoltage), "Frag V", 56, "FragmentorVoltage",
                r => Row(r).FragmentorVoltage, (row, value) =>
                {
                    if (value is null || value is string s && string.IsNullOrWhiteSpace(s))
                        Row(row).FragmentorVoltage = null;
                    else if (TryDouble(value, out var d))
                        Row(row).FragmentorVoltage = d;
                    onEdited?.Invoke();
                }),
            Col(nameof(QuantChannelRow.Integrator), "Integrator", width: 90, getter: r => Row(r).Integrator,
                setter: (row, value) =>
                {
                    Row(row).Integrator = value as string ?? value?.ToString() ?? string.Empty;
                    onEdited?.Invoke();
                }),
            IntCol(nameof(QuantChannelRow.SavitzkyGolaySmoothPeakPointCount), "SG length", 72,
                r => Row(r).SavitzkyGolaySmoothPeakPointCount,
                (row, value) =>
                {
                    // The value is stored as soon as TryInt succeeds. The odd-length and
                    // length-greater-than-order rules appear only in the tooltip text and are not
                    // checked here.
                    if (TryInt(value, out var i))
                        Row(row).SavitzkyGolaySmoothPeakPointCount = i;
                    onEdited?.Invoke();
                },
                description:
                    "Savitzky–Golay window size (odd point count). Must be greater than SG order. 0 disables smoothing."),
            IntCol(nameof(QuantChannelRow.SavitzkyGolaySmoothPolynomialOrder), "SG order", 72,
                r => Row(r).SavitzkyGolaySmoothPolynomialOrder,
                (row, value) =>
                {
                    if (TryInt(value, out var i))
                        Row(row).SavitzkyGolaySmoothPolynomialOrder = i;
                    onEdited?.Invoke();
                },
                description: "Savitzky–Golay polynomial order. Must be less than SG length. 0 disables smoothing."),
            Num(nameof(QuantChannelRow.Mass1BeginOffset), "M1 beg", 64, "Mass1",
                r => Row(r).Mass1BeginOffset, (row, value) =>
                {
                    if (TryDouble(value, out var d))
                        Row(row).Mass1BeginOffset = d;
                    onEdited?.Invoke();
                }),
            Num(nameof(QuantChannelRow.Mass1EndOffset), "M1 end", 64, "Mass1",
                r => Row(r).Mass1EndOffset, (row, value) =>
                {
                    if (TryDouble(value, out var d))
                        Row(row).Mass1EndOffset = d;
                    onEdited?.Invoke();
                }),
            Num(nameof(QuantChannelRow.Mass2BeginOffset), "M2 beg", 64, "Mass2",
                r => Row(r).Mass2BeginOffset, (row, value) =>
                {
                    if (TryDouble(value, out var d))
                        Row(row).Mass2BeginOffset = d;
                    onEdited?.Invoke();
                }),
            Num(nameof(QuantChannelRow.Mass2EndOffset), "M2 end", 64, "Mass2",
                r => Row(r).Mass2EndOffset, (row, value) =>
                {
                    if (TryDouble(value, out var d))
                        Row(row).Mass2EndOffset = d;
                    onEdited?.Invoke();
                }),
        ];
    }

    /// <summary>
    /// Casts the grid's row object; any other row type throws InvalidCastException.
    /// </summary>
    private static QuantChannelRow Row(object r) => (QuantChannelRow)r;

    /// <summary>
    /// Makes a column read-only when readOnly is set or no setter is given. The editable indicator
    /// depends only on whether a setter exists, and the value type defaults to string.
    /// </summary>
    private static FastColumnDefinition Col(
        string property,
        string header,
        double width,
        Func<object, object?> getter,
        Action<object, object?>? setter = null,
        bool readOnly = false,
        HAlign? align = null,
        Type? valueType = null)
        => new()
        {
            Key = new FastFieldKey("QuantChannel", property),
            Header = header,
            Width = width,
            ValueType = valueType ?? typeof(string),
            IsReadOnly = readOnly || setter is null,
            IsEssential = true,
            EditableIndicator = setter is not null,
            ContentAlignment = align,
            Getter = getter,
            Setter = setter,
        };

    /// <summary>
    /// Makes an always-editable, centered bool column. Without a tooltip it falls back to the text
    /// describing the general expected-percent table.
    /// </summary>
    private static FastColumnDefinition Flag(
        string property,
        string header,
        double width,
        Func<object, object?> getter,
        Action<object, object?> setter,
        string? tooltip = null)
        => new()
        {
            Key = new FastFieldKey("QuantChannel", property),
            Header = header,
            Tooltip = tooltip ?? "When checked (default), use the method general expected-percent table instead of Tol",
            Width = width,
            ValueType = typeof(bool),
            IsReadOnly = false,
            IsEssential = true,
            EditableIndicator = true,
            ContentAlignment = HAlign.Center,
            Getter = getter,
            Setter = setter,
        };

    /// <summary>
    /// Makes an editable, right-aligned int column whose tooltip is the description text.
    /// </summary>
    private static FastColumnDefinition IntCol(
        string property,
        string header,
        double width,
        Func<object, object?> getter,
        Action<object, object?> setter,
        string description)
        => new()
        {
            Key = new FastFieldKey("QuantChannel", property),
            Header = header,
            Tooltip = description,
            Width = width,
            ValueType = typeof(int),
            IsReadOnly = false,
            IsEssential = true,
            EditableIndicator = true,
            ContentAlignment = HAlign.Right,
            Getter = getter,
            Setter = setter,
        };

    /// <summary>
    /// Makes a right-aligned double column. The format argument is handed to the grid as its
    /// FormatString, such as "Mass1" or "Area". The editable indicator appears only when a setter
    /// exists and readOnly is false.
    /// </summary>
    private static FastColumnDefinition Num(
        string property,
        string header,
        double width,
        string format,
        Func<object, object?> getter,
        Action<object, object?>? setter,
        bool readOnly = false)
        => new()
        {
            Key = new FastFieldKey("QuantChannel", property),
            Header = header,
            Width = width,
            ValueType = typeof(double),
            FormatString = format,
            IsReadOnly = readOnly || setter is null,
            IsEssential = true,
            EditableIndicator = setter is not null && !readOnly,
            ContentAlignment = HAlign.Right,
            Getter = getter,
            Setter = setter,
        };

    /// <summary>
    /// Tries int first, then a long within int range, then a finite double rounded with Math.Round.
    /// For example, 7.6 gives 8 and 2.5 gives 2 under the default banker's rounding. Anything else
    /// goes through its string form, parsed in the current culture and then in the invariant
    /// culture. A null value gives a null string, which both parses reject. An out-of-range long
    /// such as 3000000000 falls through and fails to parse, so the result is false.
    /// </summary>
    private static bool TryInt(object? value, out int i)
    {
        // The out parameter must be assigned on every path; 0 is what callers see on failure,
        // though the setters ignore it then.
        i = 0;
        if (value is int n)
        {
            i = n;
            return true;
        }

        if (value is long l && l is >= int.MinValue and <= int.MaxValue)
        {
            i = (int)l;
            return true;
        }

        // NaN and infinities skip this branch. Their text ("NaN", "∞" and similar) then fails int
        // parsing, so they end up rejected.
        if (value is double d && double.IsFinite(d))
        {
            i = (int)Math.Round(d);
            return true;
        }

        return int.TryParse(value?.ToString(), System.Globalization.NumberStyles.Integer,
                   System.Globalization.CultureInfo.CurrentCulture, out i)
               || int.TryParse(value?.ToString(), System.Globalization.NumberStyles.Integer,
                   System.Globalization.CultureInfo.InvariantCulture, out i);
    }

    /// <summary>
    /// Null is rejected at once. Finite double and float values and any int are taken directly.
    /// Anything else, including long, decimal and non-finite values, is parsed from its text, which
    /// must come out finite.
    /// </summary>
    private static bool TryDouble(object? value, out double d)
    {
        d = 0;
        if (value is null)
            return false;

        if (value is double dbl && double.IsFinite(dbl))
        {
            d = dbl;
            return true;
        }

        if (value is float f && float.IsFinite(f))
        {
            d = f;
            return true;
        }

        if (value is int i)
        {
            d = i;
            return true;
        }

        // Each parse is paired with its own IsFinite check by &&, which binds tighter than ||. The
        // invariant attempt catches text the current culture rejects. For example, under a German
        // culture "1.5" fails because NumberStyles.Float allows no group separator, then parses as
        // 1.5 invariantly. "NaN" can parse, but it fails the finite check in both attempts.
        return double.TryParse(value.ToString(),
                   System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.CurrentCulture,
                   out d)
               && double.IsFinite(d)
               || double.TryParse(value.ToString(),
                   System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture,
                   out d)
               && double.IsFinite(d);
    }
}
