using System.Text.Json.Serialization;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Core.Models.Run;

/// <summary>
/// A sample of the batch: the data file it was read from, what the file and the method's rules say
/// about it, review flags, and its compounds (one an analyte of the method).
/// </summary>
public sealed class Sample : Item
{
    [JsonConstructor]
    private Sample()
    {
    }

    public Sample(ItemList<Sample> list) : base(list)
    {
    }

    /// <summary>Sample name from the data file or sequence.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Path of the data file relative to the batch's data folder.</summary>
    public string RelativeFilePath { get; set; } = string.Empty;

    /// <summary>Name of the data-provider add-in that reads the file.</summary>
    public string DataProvider { get; set; } = string.Empty;

    public DateTime AcqDateTime { get; set; }

    /// <summary>Free-text sample type from the data file or the extraction rules.</summary>
    public string SampleType { get; set; } = string.Empty;

    /// <summary>Name of the method sample type the sample was matched to.</summary>
    public string MethodSampleTypeName { get; set; } = string.Empty;

    /// <summary>Dose (calibration level) name from the data file or the extraction rules.</summary>
    public string DoseName { get; set; } = string.Empty;

    /// <summary>Dilution factor; final concentrations are concentrations × dilution.</summary>
    public double Dilution { get; set; } = 1;

    public double SampleAmount { get; set; }

    public string Comment { get; set; } = string.Empty;

    public string OperatorName { get; set; } = string.Empty;

    public string InstrumentName { get; set; } = string.Empty;

    public string? InstrumentSerialNumber { get; set; }

    /// <summary>True when the instrument's serial number holds a valid licence.</summary>
    public bool InstrumentSerialNumberLicensed { get; set; }

    public string SamplePosition { get; set; } = string.Empty;

    /// <summary>Further sample details from the data file.</summary>
    public string Information { get; set; } = string.Empty;

    public string AcqMethod { get; set; } = string.Empty;

    /// <summary>Sample group names, comma separated.</summary>
    public string Groups { get; set; } = string.Empty;

    public string Matrix { get; set; } = string.Empty;

    /// <summary>Acquisition set of the sample, from the extraction rules.</summary>
    public string AcqKey { get; set; } = string.Empty;

    /// <summary>Reporting key: the relative path until a user or a rule sets another.</summary>
    public string SmpKey { get; set; } = string.Empty;

    /// <summary>A key that the user set; it wins over <see cref="SmpKey"/>.</summary>
    public string ManualSmpKey { get; set; } = string.Empty;

    public string EffectiveSmpKey => !string.IsNullOrWhiteSpace(ManualSmpKey) ? ManualSmpKey : SmpKey;

    /// <summary>Load or processing error; empty when the sample loaded cleanly.</summary>
    public string Error { get; set; } = string.Empty;

    public bool IsRejected { get; set; }

    public bool IsApproved { get; set; }

    public bool IsReinject { get; set; }

    public string RejectReason { get; set; } = string.Empty;

    public string ReinjectReason { get; set; } = string.Empty;

    public double ReinjectDilution { get; set; } = 1;

    /// <summary>Drawn as an overlay on chromatogram plots.</summary>
    public bool Overlay { get; set; }

    public MethodModel? Method { get; set; }

    [JsonInclude]
    public List<Compound> CompoundList { get; private set; } = [];

    /// <summary>Full path of the data file under the given data folder.</summary>
    public string GetFilePath(string? basePath) =>
        string.IsNullOrEmpty(basePath) || Path.IsPathRooted(RelativeFilePath) ? RelativeFilePath : Path.Combine(basePath, RelativeFilePath);

    /// <summary>
    /// What the sample is analysed as: the analysis of its method sample type, else what its
    /// sample type text names.
    /// </summary>
    public SampleType GetSampleAnalysisCategory()
    {
        string typeName = !string.IsNullOrWhiteSpace(MethodSampleTypeName) ? MethodSampleTypeName : SampleType;
        MethodSampleType? methodType = Method?.SampleTypeList.FirstOrDefault(t =>
            !t.IsDeleted && string.Equals(t.Name, typeName?.Trim(), StringComparison.OrdinalIgnoreCase));
        return methodType?.Analysis ?? SampleTypeMatching.Parse(typeName);
    }

    /// <summary>The selected result of the quant in this sample.</summary>
    public Result? FindResult(Quant? quant)
    {
        if (quant is null)
            return null;
        Compound? compound = CompoundList.FirstOrDefault(c => !c.IsDeleted && ReferenceEquals(c.Analyte, quant.Analyte));
        Candidate? candidate = compound?.SelectedCandidate;
        return candidate?.ResultList.FirstOrDefault(r => !r.IsDeleted && ReferenceEquals(r.Quant, quant))
               ?? compound?.CandidateList.Where(c => !c.IsDeleted).SelectMany(c => c.ResultList)
                   .FirstOrDefault(r => !r.IsDeleted && ReferenceEquals(r.Quant, quant) && r.IsSelected);
    }

    public override string ToString() => string.IsNullOrEmpty(Name) ? RelativeFilePath : Name;
}
