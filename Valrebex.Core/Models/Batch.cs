using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using MethodModel = Valrebex.Core.Models.Method.Method;
using Valrebex.Core.Models.Run;

namespace Valrebex.Core.Models;

/// <summary>
/// A batch: its samples with their per-compound results, the method they are quantitated with,
/// and the batch file it is stored in. Every item lives in <see cref="Data"/>.
/// </summary>
public sealed class Batch : IBatch
{
    public Batch()
    {
        Data = new BatchData { Batch = this };
    }

    public BatchData Data { get; }

    public BatchFile BatchInfo { get; } = new();

    /// <summary>The method of the batch; set through <c>BatchMethod.SetBatchMethod</c>.</summary>
    public MethodModel? Method { get; internal set; }

    public MethodModel? GetMethod() => Method ?? Data.GetList<MethodModel>().FirstOrDefault(m => !m.IsDeleted);

    public ItemList<Sample> Samples => Data.GetList<Sample>();

    public ItemList<Compound> Compounds => Data.GetList<Compound>();

    public ItemList<Analyte> Analytes => Data.GetList<Analyte>();

    public ItemList<Quant> Quants => Data.GetList<Quant>();

    public ItemList<Dose> Doses => Data.GetList<Dose>();

    public ItemList<MethodSampleType> SampleTypes => Data.GetList<MethodSampleType>();
}
