using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Valrebex.Core.Configuration.Settings;

/// <summary>
/// The value formats of the program by key ("Area", "RetentionTime", ...): each property gives the
/// format of its key, from the settings' format map or the built-in default.
/// </summary>
public sealed class ValueFormatSettings
{
    internal static readonly IReadOnlyDictionary<string, string> Defaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        [nameof(Area)] = "F0",
        [nameof(Height)] = "F0",
        [nameof(Response)] = "G5",
        [nameof(Concentration)] = "F3",
        [nameof(FinalConcentration)] = "F3",
        [nameof(Accuracy)] = "F1",
        [nameof(RelativeDeviation)] = "F1",
        [nameof(RetentionTime)] = "F3",
        [nameof(Mass1)] = "F1",
        [nameof(Mass2)] = "F1",
        [nameof(CollisionEnergy)] = "F1",
        [nameof(FragmentorVoltage)] = "F0",
        [nameof(Dilution)] = "G4",
        [nameof(SampleAmount)] = "G4",
        [nameof(InjectionVolume)] = "G4",
        [nameof(QualifierPercent)] = "F1",
        [nameof(QualifierCoelutionScore)] = "F0",
        [nameof(CurveR)] = "F5",
        [nameof(CurveR2)] = "F5",
        [nameof(Coeff0)] = "G6",
        [nameof(Coeff1)] = "G6",
        [nameof(Coeff2)] = "G6",
        [nameof(CurveYMaximum)] = "G5",
        [nameof(MaxRelativeResidual)] = "F1",
        [nameof(DateTime)] = "yyyy-MM-dd HH:mm"
    };

    private readonly Func<IReadOnlyDictionary<string, string>> _map;

    public ValueFormatSettings(Func<IReadOnlyDictionary<string, string>> map)
    {
        _map = map;
    }

    public string Area => Get();
    public string Height => Get();
    public string Response => Get();
    public string Concentration => Get();
    public string FinalConcentration => Get();
    public string Accuracy => Get();
    public string RelativeDeviation => Get();
    public string RetentionTime => Get();
    public string Mass1 => Get();
    public string Mass2 => Get();
    public string CollisionEnergy => Get();
    public string FragmentorVoltage => Get();
    public string Dilution => Get();
    public string SampleAmount => Get();
    public string InjectionVolume => Get();
    public string QualifierPercent => Get();
    public string QualifierCoelutionScore => Get();
    public string CurveR => Get();
    public string CurveR2 => Get();
    public string Coeff0 => Get();
    public string Coeff1 => Get();
    public string Coeff2 => Get();
    public string CurveYMaximum => Get();
    public string MaxRelativeResidual => Get();
    public string DateTime => Get();

    private string Get([CallerMemberName] string key = "") =>
        _map().TryGetValue(key, out string? format) && !string.IsNullOrWhiteSpace(format) ? format : Defaults[key];
}

/// <summary>The user's own headers, format and tooltip of a grid field.</summary>
public sealed class FieldRegistrationOverride
{
    public string? LongHeader { get; set; }

    public string? ShortHeader { get; set; }

    public string? FormatString { get; set; }

    public string? Tooltip { get; set; }
}

/// <summary>Column widths and zoom of a reference tab of the spreadsheet designer.</summary>
public sealed class SpreadDesignerReferenceTabSettings
{
    public Dictionary<string, double> FieldWidths { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    public double GridContentScale { get; set; } = 100;

    public double HtmlZoomPercent { get; set; } = 100;
}

/// <summary>The colours of plot items: peaks, integration lines, traces and axes. Empty colours (A = 0) are unset.</summary>
public sealed class ItemColorSettings
{
    public Color SelectedQuantResultPeak { get; set; } = Color.FromArgb(120, 255, 165, 0);
    public Color IdentifiedQuantPeak { get; set; } = Color.FromArgb(120, 60, 179, 113);
    public Color AlternativeQuantPeak { get; set; } = Color.FromArgb(90, 128, 128, 128);
    public Color IntegrationLine { get; set; } = Color.FromArgb(255, 30, 30, 200);
    public Color ManualIntegrationLine { get; set; } = Color.FromArgb(255, 200, 30, 30);
    public Color ChromatogramTraceQuant { get; set; } = Color.FromArgb(255, 0, 0, 0);
    public Color ChromatogramTraceQ1 { get; set; } = Color.FromArgb(255, 31, 119, 180);
    public Color ChromatogramTraceQ2 { get; set; } = Color.FromArgb(255, 255, 127, 14);
    public Color ChromatogramTraceQ3 { get; set; } = Color.FromArgb(255, 44, 160, 44);
    public Color ChromatogramTraceQ4 { get; set; } = Color.FromArgb(255, 148, 103, 189);
    public Color PlotAxis { get; set; }
    public Color PlotAxisLabel { get; set; }
    public Color PlotTitleBackground { get; set; }
}

/// <summary>How report workbooks are saved.</summary>
public sealed class ReportSaveSettings
{
    public bool AutomaticSaveMethodSpread { get; set; }

    public bool SkipMethodSwitchPrompt { get; set; }
}

/// <summary>Settings of the spreadsheet designer panes.</summary>
public sealed class SpreadDesignerSettings
{
    public bool NavigateOnCellChange { get; set; } = true;

    public SpreadDesignerReferenceTabSettings GenFunc { get; set; } = new();

    public SpreadDesignerReferenceTabSettings Names { get; set; } = new();

    public SpreadDesignerReferenceTabSettings ValrebexFunc { get; set; } = new();

    public double GenFuncListHeight { get; set; }

    public double NamesDescriptionHeight { get; set; }

    public double ValrebexFuncListHeight { get; set; }

    public double SideTabWidth { get; set; }
}

/// <summary>Reads and writes colours as "#AARRGGBB".</summary>
internal sealed class ColorJsonConverter : JsonConverter<Color>
{
    public override Color Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options) =>
        MethodMatching.MethodDisplayColor.ToDrawingColor(reader.GetString()) ?? Color.Empty;

    public override void Write(System.Text.Json.Utf8JsonWriter writer, Color value, System.Text.Json.JsonSerializerOptions options) =>
        writer.WriteStringValue($"#{value.A:X2}{value.R:X2}{value.G:X2}{value.B:X2}");
}
