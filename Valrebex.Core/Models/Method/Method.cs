using System.Text.Json.Serialization;
using Valrebex.Core.Enums;

namespace Valrebex.Core.Models.Method;

/// <summary>
/// The quantitation method of a batch: its analytes and the masters they draw on (analyte names,
/// acquisition keys, doses, groups, sample types, rules), and the general settings.
/// The master lists are the batch's own lists.
/// </summary>
public sealed class Method : Item
{
    [JsonConstructor]
    private Method()
    {
    }

    public Method(ItemList<Method> list) : base(list)
    {
    }

    /// <summary>Full method path and file name.</summary>
    public string PathAndName { get; set; } = string.Empty;

    private string _name = string.Empty;

    /// <summary>Method name: the name it was imported under, else the file name without extension.</summary>
    public string Name
    {
        get => _name.Length > 0 ? _name : string.IsNullOrEmpty(PathAndName) ? string.Empty : System.IO.Path.GetFileNameWithoutExtension(PathAndName);
        set => _name = value ?? string.Empty;
    }

    /// <summary>Directory that holds the method file.</summary>
    public string Path => string.IsNullOrEmpty(PathAndName) ? string.Empty : System.IO.Path.GetDirectoryName(PathAndName) ?? string.Empty;

    /// <summary>Name of the method importer that produced the method.</summary>
    public string MethodProvider { get; set; } = string.Empty;

    public string Comment { get; set; } = string.Empty;

    public CalibrationMode CalibrationMode { get; set; } = CalibrationMode.Initial;

    public bool BorrowFromAdjacentBracket { get; set; }

    /// <summary>General area threshold, percent of the <see cref="AreaThresholdDoseName"/> calibration point.</summary>
    public double AreaThresholdPercent { get; set; } = 30;

    /// <summary>Dose name of the area-threshold reference; "Lowest" is the lowest calibration dose.</summary>
    public string AreaThresholdDoseName { get; set; } = MethodMatching.MethodAreaThresholdLookup.LowestDoseName;

    /// <summary>General Q-value confirmation threshold (0–100); 0 or NaN turns the confirmation off.</summary>
    public double QValueConfirmationThreshold { get; set; } = 90;

    public bool UseResultConcentrationMax { get; set; }

    public double ResultConcentrationMax { get; set; } = double.NaN;

    public bool UseChannelCollisionEnergy { get; set; } = true;

    public bool UseChannelFragmentorVoltage { get; set; } = true;

    public ItemList<Analyte> AnalyteList => Master<Analyte>();

    public ItemList<AnalyteName> AnalyteNameList => Master<AnalyteName>();

    public ItemList<AcqKeyName> AcqKeyList => Master<AcqKeyName>();

    public ItemList<AnalyteGroup> AnalyteGroupList => Master<AnalyteGroup>();

    public ItemList<AnalyteSumGroup> AnalyteSumGroupList => Master<AnalyteSumGroup>();

    public ItemList<MethodAnalyteType> AnalyteTypeList => Master<MethodAnalyteType>();

    public ItemList<DoseName> DoseList => Master<DoseName>();

    public ItemList<SampleGroup> SampleGroupList => Master<SampleGroup>();

    public ItemList<MethodSampleType> SampleTypeList => Master<MethodSampleType>();

    public ItemList<MethodSampleImport> SampleImportList => Master<MethodSampleImport>();

    public ItemList<MethodSampleExtraction> SampleExtractionList => Master<MethodSampleExtraction>();

    public ItemList<MethodQualifierTolerance> QualifierToleranceList => Master<MethodQualifierTolerance>();

    private ItemList<T> Master<T>() where T : Item => Data?.GetList<T>() ?? new ItemList<T>();
}
