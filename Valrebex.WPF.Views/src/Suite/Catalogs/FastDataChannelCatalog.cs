/*
 * Defines a read-only row for one acquisition signal and the column list that shows it in the Data
 * Channel grid. FromTransition copies a transition identity into a row, inferring the detector
 * from the two masses and defaulting a missing polarity to Unassigned. Create turns a table of
 * eight specs into read-only columns whose getters cast the row object directly, so the grid must
 * supply DataChannelSignalRow items.
 */
using Valrebex.Core.Enums;
using Valrebex.Core.MethodMatching;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Types;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// One acquisition signal row (SRM transition, MRM transition, or SIM ion).
/// </summary>
internal sealed class DataChannelSignalRow
{
    public required double Mass1 { get; init; }
    public required double Mass2 { get; init; }
    public required double ExpectedRt { get; init; }
    public double? CollisionEnergy { get; init; }
    public double? FragmentorVoltage { get; init; }
    public IonPolarity IonPolarity { get; init; }
    public required ChannelDetector Detector { get; init; }

    /// <summary>
    /// SIM and SCAN signals show one mass, Mass1 if positive or else Mass2; a SIM row with Mass1 0
    /// and Mass2 212.1 shows "212.1". Other detectors combine both masses through SigNameLabels.
    /// </summary>
    public string SignalLabel => Detector is ChannelDetector.SIM or ChannelDetector.SCAN
                                     ? FormatMass(Mass1 > 0 ? Mass1 : Mass2)
                                     : SigNameLabels.FormatMasses(Mass1, Mass2, FormatMass);

    public string DetectorLabel => Valrebex.Core.Enums.EnumDisplayFormatting.FormatValue(Detector);

    /// <summary>
    /// Up to four decimals with trailing zeros dropped, using the current culture's separator:
    /// 212.10000 shows as "212.1".
    /// </summary>
    private static string FormatMass(double m) =>
        m.ToString("0.####", System.Globalization.CultureInfo.CurrentCulture);

    public static DataChannelSignalRow FromTransition(MrmTransitionIdentity t)
    {
        // The detector comes from the masses alone, not from any detector field on the transition.
        var detector = SigNameLabels.InferDetector(t.Mass1, t.Mass2);
        return new DataChannelSignalRow
        {
            Mass1 = t.Mass1,
            Mass2 = t.Mass2,
            ExpectedRt = t.ExpectedRt,
            CollisionEnergy = t.CollisionEnergy,
            FragmentorVoltage = t.FragmentorVoltage,
            IonPolarity = t.IonPolarity ?? IonPolarity.Unassigned,
            Detector = detector
        };
    }
}

/// <summary>
/// FAST column catalog for the Data Channel grid — detector / signal, masses,
/// RT, CE, Frag V, polarity. Backed by <see cref="DataChannelSignalRow"/>.
/// </summary>
internal static class FastDataChannelCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // Tuple order is property, header, title, width, getter, format and tooltip; a null format
        // leaves the column without a FormatString.
        ReadOnlySpan<(string, string, string, double, Func<object, object?>, string?, string?)> specs =
        [
            ("DetectorLabel", "Detector", "Detector", 64, r => Row(r).DetectorLabel, null, "Acquisition detector (SCAN / SIM / MSMS)"),
            ("SignalLabel", "Signal", "Signal", 120, r => Row(r).SignalLabel, null, "Transition or ion label"),
            ("Mass1", "Mass 1", "Precursor mass", 72, r => Row(r).Mass1, "Mass1", "Precursor / Q1 mass"),
            ("Mass2", "Mass 2", "Product mass", 72, r => DisplayMass2(Row(r)), "Mass2", "Product / Q3 mass"),
            ("ExpectedRt", "RT", "Retention time", 72, r => Row(r).ExpectedRt, "RetentionTime", "Expected retention time"),
            ("CollisionEnergy", "CE", "Collision energy", 56, r => Row(r).CollisionEnergy, "CollisionEnergy", "Collision energy"),
            ("FragmentorVoltage", "Frag V", "Fragmentor voltage", 72, r => Row(r).FragmentorVoltage, "FragmentorVoltage", "Fragmentor voltage"),
            ("IonPolarity", "Polarity", "Polarity", 72, r => Row(r).IonPolarity, null, "Ion polarity")
        ];

        var list = new List<FastColumnDefinition>(specs.Length);
        foreach (var (property, header, title, width, getter, format, tooltip) in specs)
        {
            list.Add(Col(property, header, title, width, getter, format, tooltip));
        }

        return list;
    }

    /// <summary>
    /// Blank for SIM and SCAN, whose single mass already appears in the signal label.
    /// </summary>
    private static object? DisplayMass2(DataChannelSignalRow row) =>
        row.Detector is ChannelDetector.SIM or ChannelDetector.SCAN ? null : row.Mass2;

    /// <summary>
    /// A direct cast, so any other row type throws InvalidCastException.
    /// </summary>
    private static DataChannelSignalRow Row(object r) => (DataChannelSignalRow)r;

    /// <summary>
    /// The tooltip falls back to the title when no tooltip is given.
    /// </summary>
    private static FastColumnDefinition Col(string property,
                                            string header,
                                            string title,
                                            double width,
                                            Func<object, object?> getter,
                                            string? format = null,
                                            string? tooltip = null) => new()
    {
        Key = new FastFieldKey("DataChannel", property),
        Title = title,
        Header = header,
        Width = width,
        FormatString = format,
        Getter = getter,
        Tooltip = tooltip ?? title,
        IsEssential = true,
        IsReadOnly = true
    };
}
