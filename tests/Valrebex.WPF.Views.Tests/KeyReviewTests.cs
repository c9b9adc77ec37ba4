/*
 * Tests the Key Review grid, which gathers the samples sharing one sample key into dilution bands,
 * reports one result per row, sums analyte groups and reacts to accept, reset and reject clicks.
 * Each test builds its model by hand. The helpers add analytes with a sum group and quant key T,
 * samples with a key and a dilution, and a preselected result whose final concentration is its
 * concentration times the dilution. Each test runs SmpKeySelectionService.RecomputeAuto and then
 * builds the dataset with KeyReviewDatasetBuilder.Build.
 */
using Valrebex.Core.BatchOperations;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Core.Services;
using Valrebex.Services;
using Valrebex.WPF.Views.Suite.KeyReview;
using Valrebex.WPF.Views.Utilities;
using static Valrebex.WPF.Views.Suite.KeyReview.KeyReviewDatasetBuilder;

namespace Valrebex.WPF.Views.Tests;

/// <summary>The Key Review matrix of a sample key: bands, the reported result, group sums and the accept/reject clicks.</summary>
public class KeyReviewTests
{
    private readonly ModelFactory _factory = new();
    private readonly Batch _batch = new();
    private readonly Valrebex.Core.Models.Method.Method _method;

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from an empty batch with its
    /// own batch method.
    /// </summary>
    public KeyReviewTests()
    {
        _method = _factory.CreateMethod(_batch);
        BatchMethod.SetBatchMethod(_batch, _method);
    }

    private Analyte AddAnalyte(string name, string sumGroup, string acqKey = "")
    {
        var analyteName = new AnalyteName(_method.AnalyteNameList) { Name = name, SumGroup = sumGroup };
        Analyte analyte = _factory.CreateAnalyte(_method, analyteName);
        // An acquisition key is attached only when one is given, so the same analyte name can
        // appear under different keys.
        if (acqKey.Length > 0)
            analyte.AcqKeyRef = new AcqKeyName(_method.AcqKeyList) { Name = acqKey };
        // Every quant gets key T, which FindQuantResult matches below.
        _factory.CreateQuant(analyte).QntKey = "T";
        return analyte;
    }

    private Sample AddSample(string name, string key, double dilution)
    {
        Sample sample = _factory.CreateSample(_batch);
        sample.Name = sample.RelativeFilePath = name;
        sample.SmpKey = key;
        sample.Dilution = dilution;
        return sample;
    }

    /// <summary>The analyte's selected result in the sample, with its final concentration.</summary>
    private Result AddResult(Sample sample, Analyte analyte, double concentration)
    {
        Compound compound = _factory.CreateCompound(sample, analyte);
        Signal signal = _factory.CreateSignal(compound, _factory.CreateChannel(analyte));
        Candidate candidate = _factory.CreateCandidate(_factory.CreatePeak(signal), compound, createResults: true, addToCompound: true);
        // The selection is set by hand here, without running peak selection.
        compound.AutoSelectedCandidate = candidate;
        Result result = candidate.ResultList.Single();
        candidate.AutoSelectedResult = result;
        result.Concentration = concentration;
        // For example, 0.3 · 10 = 3.
        result.FinalConcentration = concentration * sample.Dilution;
        return result;
    }

    [Fact]
    public void Build_GroupsTheKeysSamplesIntoDilutionBandsAndReportsTheLowestDilution()
    {
        Analyte a = AddAnalyte("A", "Sum");
        Result undiluted = AddResult(AddSample("s1", "K", 1), a, 2);
        Result diluted = AddResult(AddSample("s10", "K", 10), a, 0.3);
        // A sample with key L, which Build for K must leave out.
        AddResult(AddSample("other", "L", 1), a, 9);
        new SmpKeySelectionService().RecomputeAuto(_batch.Samples);

        KeyReviewDataset dataset = Build("K", _batch.Samples);

        Assert.Equal(["s1", "s10"], dataset.Samples.Select(s => s.Name));
        // Dilutions 1 and 10 fall into bands with exponents 0 and 1, the powers of ten.
        Assert.Equal([0, 1], dataset.Bands.Select(b => b.DilutionExponent));
        KeyReviewRow row = Assert.Single(dataset.Rows);
        // The lowest dilution, s1, gives the reported result.
        Assert.Same(undiluted, row.ChosenResult);
        Assert.Same(diluted, row.CellsByBand[1]);
        // The group sum uses the reported result's final concentration, 2 · 1 = 2, not the diluted
        // 0.3 · 10 = 3.
        Assert.Equal(2, row.GroupSum);
        // Lower-case a and t still find analyte A and quant key T in band 1.
        Assert.Same(diluted, FindQuantResult(dataset.Samples, dataset.Bands[1], "a", "", "t"));
        Assert.Contains((row, 0), UniqueChosenSuperCells(dataset));
        // A null key gives an empty dataset.
        Assert.True(Build(null, _batch.Samples).IsEmpty);
    }

    [Fact]
    public void ApplyGroupSums_AddsTheGroupsNamesOnceAndDropsARejectedGroup()
    {
        // A appears twice, under acquisition keys K1 and K2, and B once, all in group Sum.
        Analyte a = AddAnalyte("A", "Sum", "K1");
        Analyte aAgain = AddAnalyte("A", "Sum", "K2");
        Analyte b = AddAnalyte("B", "Sum");
        Sample sample = AddSample("s1", "K", 1);
        AddResult(sample, a, 1);
        AddResult(sample, aAgain, 5);
        AddResult(sample, b, 2);
        new SmpKeySelectionService().RecomputeAuto(_batch.Samples);

        KeyReviewDataset dataset = Build("K", _batch.Samples);
        // 1 (one A) + 2 (B) = 3, so A is counted once although two results carry its name.
        Assert.All(dataset.Rows, r => Assert.Equal(3, r.GroupSum));
        Assert.Equal(1, dataset.Rows.Count(r => r.Compound == "A" && r.IsSelectedForGroupSum));
        // One amount row for the group, 3, whose result has a final concentration of 2.
        KeyReviewAmountView amount = Assert.Single(BuildConcentrationRows(dataset.Rows));
        Assert.Equal(3, amount.Amount);
        Assert.Equal(2, amount.GetResult()!.FinalConcentration);

        Assert.True(SmpKeySumGroup.SetRejected(_batch.Data, "K", "Sum", true));
        // The name selection is refreshed before the rebuild, so the rows see the rejection.
        RefreshNameSelection("K", _batch.Samples);
        KeyReviewDataset rejected = Build("K", _batch.Samples);
        Assert.All(rejected.Rows, r => Assert.Null(r.GroupSum));
        Assert.False(SmpKeySumGroup.IsSelected(_batch.Data, "K", "Sum"));
    }

    [Fact]
    public void ExclusiveAccept_MakesTheClickedDilutionTheReportedOneAndResetReturnsToTheAutomaticChoice()
    {
        Analyte a = AddAnalyte("A", "Sum");
        Result undiluted = AddResult(AddSample("s1", "K", 1), a, 2);
        Result diluted = AddResult(AddSample("s10", "K", 10), a, 0.3);
        var service = new SmpKeySelectionService();
        service.RecomputeAuto(_batch.Samples);

        // A plain click on a result that is not reported resolves to an exclusive accept.
        Assert.Equal(KeyReviewSuperCellClick.Kind.ExclusiveAccept, KeyReviewSuperCellClick.Resolve(diluted, ctrl: false));
        KeyReviewSuperCellClick.Apply(KeyReviewSuperCellClick.Kind.ExclusiveAccept, diluted, _batch.Samples, service);
        Assert.True(diluted.IsSelectedForSmpKey);
        Assert.False(undiluted.IsSelectedForSmpKey);
        Assert.Same(diluted, Build("K", _batch.Samples).Rows.Single().ChosenResult);

        // The same plain click on the now reported result resolves to a reset, and a ctrl-click on
        // the other result to a reject.
        Assert.Equal(KeyReviewSuperCellClick.Kind.Reset, KeyReviewSuperCellClick.Resolve(diluted, ctrl: false));
        Assert.Equal(KeyReviewSuperCellClick.Kind.Reject, KeyReviewSuperCellClick.Resolve(undiluted, ctrl: true));
        // Reset gives the choice back to the automatic pick, the undiluted result.
        KeyReviewSuperCellClick.Apply(KeyReviewSuperCellClick.Kind.Reset, diluted, _batch.Samples, service);
        Assert.True(undiluted.IsSelectedForSmpKey);
        // Rejecting the undiluted result leaves the diluted one as the reported value.
        KeyReviewSuperCellClick.Apply(KeyReviewSuperCellClick.Kind.Reject, undiluted, _batch.Samples, service);
        Assert.True(diluted.IsSelectedForSmpKey);
    }
}
