/*
 * Creates the items of the batch model. Each item is built on the batch's master list of its type,
 * added to its owner's child list, and given a back-reference to that owner. An owner must already
 * belong to a batch, found through its Data; DataOf throws otherwise, before anything is created.
 * Methods and samples are made from the batch itself, with no owner check. CreatePeak also makes
 * the peak's automatic integration. CreateCandidate can create results, and results and qualifieds
 * look up the compound's signal for their channel, so the compound's signals should exist before
 * they are created.
 */
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Services;

/// <summary>
/// Creates the items of the batch model in their master lists and links them to their owners,
/// so that an owner's list and an item's owner always agree.
/// </summary>
public class ModelFactory
{
    /// <summary>
    /// Used by every create method that takes an owner. An owner with no Data makes the call fail
    /// with InvalidOperationException.
    /// </summary>
    private static BatchData DataOf(Item owner) =>
        owner.Data ?? throw new InvalidOperationException($"The {owner.GetType().Name} belongs to no batch.");

    /// <summary>
    /// The method is only placed in the batch's master list. Making it the batch's method is left
    /// to the caller.
    /// </summary>
    public MethodModel CreateMethod(Batch batch) => new(batch.Data.GetList<MethodModel>());

    public Analyte CreateAnalyte(MethodModel method, AnalyteName name)
    {
        var analyte = new Analyte(DataOf(method).GetList<Analyte>()) { Method = method, AnalyteName = name };
        method.AnalyteList.Add(analyte);
        return analyte;
    }

    public Quant CreateQuant(Analyte analyte)
    {
        var quant = new Quant(DataOf(analyte).GetList<Quant>()) { Analyte = analyte };
        analyte.QuantList.Add(quant);
        return quant;
    }

    public Qualifier CreateQualifier(Quant quant)
    {
        var qualifier = new Qualifier(DataOf(quant).GetList<Qualifier>()) { Quant = quant };
        quant.QualifierList.Add(qualifier);
        return qualifier;
    }

    public Channel CreateChannel(Analyte analyte)
    {
        var channel = new Channel(DataOf(analyte).GetList<Channel>()) { Analyte = analyte };
        analyte.ChannelList.Add(channel);
        return channel;
    }

    public Dose CreateDose(Analyte analyte)
    {
        var dose = new Dose(DataOf(analyte).GetList<Dose>()) { Analyte = analyte };
        analyte.DoseList.Add(dose);
        return dose;
    }

    public Response CreateResponse(Quant quant)
    {
        var response = new Response(DataOf(quant).GetList<Response>()) { Quant = quant };
        quant.ResponseList.Add(response);
        return response;
    }

    public Bracket CreateBracket(Quant quant, int index)
    {
        // The index is stored as given and is not checked against the quant's existing brackets.
        var bracket = new Bracket(DataOf(quant).GetList<Bracket>()) { Quant = quant, Index = index };
        quant.BracketList.Add(bracket);
        return bracket;
    }

    /// <summary>
    /// A sample is built on the batch's Samples list and takes the batch's current method at
    /// creation.
    /// </summary>
    public Sample CreateSample(Batch batch) => new(batch.Samples) { Method = batch.Method };

    public Compound CreateCompound(Sample sample, Analyte analyte)
    {
        // The compound's time starts at the analyte's time from the method.
        var compound = new Compound(DataOf(sample).GetList<Compound>()) { Sample = sample, Analyte = analyte, Time = analyte.Time };
        sample.CompoundList.Add(compound);
        return compound;
    }

    public Signal CreateSignal(Compound compound, Channel channel)
    {
        var signal = new Signal(DataOf(compound).GetList<Signal>()) { Compound = compound, Channel = channel };
        compound.SignalList.Add(signal);
        return signal;
    }

    public Integration CreateIntegration(Signal signal)
    {
        var integration = new Integration(DataOf(signal).GetList<Integration>()) { Signal = signal };
        signal.IntegrationList.Add(integration);
        return integration;
    }

    /// <summary>A peak on the signal, with an empty automatic integration to set the boundaries of.</summary>
    public Peak CreatePeak(Signal signal)
    {
        // The automatic integration is an ordinary Integration, so it also appears in the signal's
        // IntegrationList.
        var peak = new Peak(DataOf(signal).GetList<Peak>()) { Signal = signal };
        peak.AutoIntegration = CreateIntegration(signal);
        peak.AutoIntegration.IsAutoIntegration = true;
        signal.PeakList.Add(peak);
        return peak;
    }

    /// <summary>
    /// A candidate of the compound holding the peak. With <paramref name="createResults"/> it gets
    /// a result for each live quant of the analyte; with <paramref name="addToCompound"/> it is
    /// listed on the compound.
    /// </summary>
    public Candidate CreateCandidate(Peak peak, Compound compound, bool createResults, bool addToCompound)
    {
        // A NaN peak time is stored as a null candidate time. The peak and the candidate are
        // linked both ways.
        var candidate = new Candidate(DataOf(compound).GetList<Candidate>()) { Compound = compound, Time = double.IsNaN(peak.Time) ? null : peak.Time };
        candidate.PeakList.Add(peak);
        peak.Candidate = candidate;
        // Without addToCompound, the candidate points to its compound but is not listed in the
        // compound's CandidateList.
        if (addToCompound)
            compound.CandidateList.Add(candidate);
        // Results are made only when the compound has an analyte, one for each of its live quants.
        if (createResults && compound.Analyte is { } analyte)
            foreach (Quant quant in analyte.QuantList.Where(q => !q.IsDeleted))
                CreateResult(candidate, quant);
        return candidate;
    }

    public Result CreateResult(Candidate candidate, Quant quant)
    {
        Compound? compound = candidate.Compound;
        // With no compound, the result's signal is null. Otherwise it is the compound's signal for
        // the quant's channel.
        var result = new Result(DataOf(candidate).GetList<Result>())
        {
            Compound = compound,
            Candidate = candidate,
            Quant = quant,
            Signal = compound?.FindSignal(quant.Channel)
        };
        candidate.ResultList.Add(result);
        return result;
    }

    public Qualified CreateQualified(Result result, Qualifier qualifier)
    {
        // The signal is looked up on the result's compound by the qualifier's channel, and is null
        // when the result has no compound.
        var qualified = new Qualified(DataOf(result).GetList<Qualified>())
        {
            Result = result,
            Qualifier = qualifier,
            Signal = result.Compound?.FindSignal(qualifier.Channel)
        };
        result.QualifiedList.Add(qualified);
        return qualified;
    }
}
