using System.Text.Json.Serialization;
using Valrebex.Core.Enums;

namespace Valrebex.Core.Models.Method;

/// <summary>A named master entry of the method (analyte names, groups, doses, keys ...).</summary>
public abstract class NamedItem : Item
{
    protected NamedItem()
    {
    }

    protected NamedItem(IItemList list) : base(list)
    {
    }

    public string Name { get; set; } = string.Empty;

    public override string ToString() => Name;
}

/// <summary>An analyte name of the method's master: matching name, sum group, groups and codes.</summary>
public sealed class AnalyteName : NamedItem
{
    [JsonConstructor]
    private AnalyteName()
    {
    }

    public AnalyteName(ItemList<AnalyteName> list) : base(list)
    {
    }

    /// <summary>Reporting sum group shared by names that add together.</summary>
    public string SumGroup { get; set; } = string.Empty;

    /// <summary>Analyte groups the name belongs to.</summary>
    public List<string> Groups { get; set; } = [];

    public string Code { get; set; } = string.Empty;

    /// <summary>Alternative names, separated by '|'; display only.</summary>
    public string AlternativeNames { get; set; } = string.Empty;
}

/// <summary>An acquisition set: the analytes acquired together, usually from one imported method file.</summary>
public sealed class AcqKeyName : NamedItem
{
    [JsonConstructor]
    private AcqKeyName()
    {
    }

    public AcqKeyName(ItemList<AcqKeyName> list) : base(list)
    {
    }

    public string Color { get; set; } = string.Empty;

    /// <summary>The key of analytes and samples that name none.</summary>
    public bool Default { get; set; }

    /// <summary>Method file imported into this set.</summary>
    public string MethodName { get; set; } = string.Empty;
}

public sealed class AnalyteGroup : NamedItem
{
    [JsonConstructor]
    private AnalyteGroup()
    {
    }

    public AnalyteGroup(ItemList<AnalyteGroup> list) : base(list)
    {
    }

    public string Color { get; set; } = string.Empty;
}

/// <summary>A reporting sum group in use by the analyte names.</summary>
public sealed class AnalyteSumGroup : NamedItem
{
    [JsonConstructor]
    private AnalyteSumGroup()
    {
    }

    public AnalyteSumGroup(ItemList<AnalyteSumGroup> list) : base(list)
    {
    }
}

public sealed class SampleGroup : NamedItem
{
    [JsonConstructor]
    private SampleGroup()
    {
    }

    public SampleGroup(ItemList<SampleGroup> list) : base(list)
    {
    }

    public string Color { get; set; } = string.Empty;
}

/// <summary>A dose name of the master (Dose1, L1, ...), shared by the analytes' doses.</summary>
public sealed class DoseName : NamedItem
{
    [JsonConstructor]
    private DoseName()
    {
    }

    public DoseName(ItemList<DoseName> list) : base(list)
    {
    }

    public string Color { get; set; } = string.Empty;
}

/// <summary>A sample type of the method and what samples of that type are analysed as.</summary>
public sealed class MethodSampleType : NamedItem
{
    [JsonConstructor]
    private MethodSampleType()
    {
    }

    public MethodSampleType(ItemList<MethodSampleType> list) : base(list)
    {
    }

    public SampleType Analysis { get; set; }

    public string Color { get; set; } = string.Empty;

    /// <summary>A built-in type that cannot be renamed or deleted.</summary>
    public bool IsFixed { get; set; }
}

/// <summary>An analyte type of the method, with its display colour.</summary>
public sealed class MethodAnalyteType : NamedItem
{
    [JsonConstructor]
    private MethodAnalyteType()
    {
    }

    public MethodAnalyteType(ItemList<MethodAnalyteType> list) : base(list)
    {
    }

    public AnalyteType AnalyteType { get; set; }

    public string Color { get; set; } = string.Empty;

    public bool IsFixed { get; set; }
}

/// <summary>Where a sample import rule reads its text.</summary>
public enum SampleImportSource
{
    None = 0,
    DataFile = 1,
    SampleName = 2,
    SampleComment = 3
}

/// <summary>A sample import rule: the field it fills, the text it reads and the expression that captures the value.</summary>
public sealed class MethodSampleImport : Item
{
    [JsonConstructor]
    private MethodSampleImport()
    {
    }

    public MethodSampleImport(ItemList<MethodSampleImport> list) : base(list)
    {
    }

    public string Field { get; set; } = string.Empty;

    public SampleImportSource ImportSource { get; set; }

    /// <summary>Regular expression whose first capture group gives the value.</summary>
    public string ImportRegex { get; set; } = string.Empty;
}

/// <summary>
/// A sample extraction rule: a regular expression applied to a sample field fills the sample type,
/// acquisition key or dose of the sample; Value is the output template ($1, $2, ...).
/// </summary>
public sealed class MethodSampleExtraction : Item
{
    [JsonConstructor]
    private MethodSampleExtraction()
    {
    }

    public MethodSampleExtraction(ItemList<MethodSampleExtraction> list) : base(list)
    {
    }

    public bool Use { get; set; } = true;

    public SampleExtractionTarget Target { get; set; }

    public SampleExtractionSource Source { get; set; }

    public string RegEx { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    /// <summary>Rules run in ascending order.</summary>
    public int SortOrder { get; set; }
}

/// <summary>
/// A band of the general qualifier tolerance table: expected percents above
/// <see cref="GreaterThan"/> are allowed <see cref="Tolerance"/> percent deviation.
/// </summary>
public sealed class MethodQualifierTolerance : Item
{
    [JsonConstructor]
    private MethodQualifierTolerance()
    {
    }

    public MethodQualifierTolerance(ItemList<MethodQualifierTolerance> list) : base(list)
    {
    }

    public Method? Method { get; set; }

    /// <summary>Lower bound (exclusive) of the expected percent this band covers.</summary>
    public double GreaterThan { get; set; }

    /// <summary>Allowed deviation, relative percent of the expected percent.</summary>
    public double Tolerance { get; set; }

    /// <summary>The band as text, such as "&gt; 50 %".</summary>
    public string Range => $"> {GreaterThan:0.##} %";
}
