/*
 * Tests for the field resolvers and BatchAccess lookups, all of which read the batch held by
 * ApplicationContext. ProcessedBatch is an xUnit class fixture that builds one processed batch,
 * shared by all FieldResolutionTests. Each of those tests first reads the Batch property, which
 * makes that batch current again. BatchSnapshotTests build their own batches and change them with
 * Delete or new items followed by SetDataChanged. They check that the lookups are rebuilt from the
 * changed data, and each one clears the context at the end. DesignData and
 * ReferenceNameValueResolver are checked against the same values.
 */
using Spreado.Data;
using Spreado.Design;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.Domain.Tests;

namespace Spreado.Tests;

/// <summary>
/// One batch built as the program builds it (ChemStation samples, TallaNor method, processed):
/// calibration samples Cal L1..L3 at 1, 2 and 4, then Unknown 1 at 3; analyte Target with ISTD.
/// </summary>
public sealed class ProcessedBatch : IDisposable
{
    private readonly DomainData _data = new();

    /// <summary>
    /// BuildBatch also makes the new batch current: the snapshot tests use BatchAccess right after
    /// it without calling SetBatch.
    /// </summary>
    public ProcessedBatch() => Batch = _data.BuildBatch();

    public Batch Batch { get; }

    public void Dispose()
    {
        // The context is cleared before the data is disposed. After SetBatch(null), lookups find
        // nothing.
        ApplicationContext.SetBatch(null);
        _data.Dispose();
    }
}

/// <summary>The values that Q.Batch, Q.Method, Q.Sample, Q.Compound, Q.Level and the Names list read.</summary>
public class FieldResolutionTests(ProcessedBatch processed) : IClassFixture<ProcessedBatch>
{
    private Batch Batch
    {
        get
        {
            // Set on every read because other tests set a different batch or null. Each test reads
            // this before any static lookup.
            ApplicationContext.SetBatch(processed.Batch);
            return processed.Batch;
        }
    }

    [Fact]
    public void CompoundPathsReadResultPeakQualifierAndIstdOfTheSelectedCandidate()
    {
        _ = Batch;
        // The analyte name is passed with surrounding spaces and in lower case, yet the Target
        // compound is still found.
        Compound unknown = BatchAccess.FindCompound("Unknown_1.D", " target ")!;
        Compound istd = BatchAccess.FindIstdCompound(unknown)!;

        // The number after each expected value is the count of decimal places that must agree.
        Assert.Equal(3.0, (double)FieldResolver.GetCompoundValue(unknown, "Result.FinalConcentration")!, 1);
        Assert.Equal(3.0, (double)FieldResolver.GetCompoundValue(unknown, "Peak.ActRt")!, 2);
        Assert.Equal(40, (double)FieldResolver.GetCompoundValue(unknown, "Q1.Percent")!, 0);
        Assert.Equal("Unknown 1", FieldResolver.GetCompoundValue(unknown, "Sample.SampleName"));
        Assert.Equal("ISTD", istd.Analyte.Name);
        // The ISTD area is taken from the ISTD's selected candidate at the signal of that
        // candidate's selected result.
        Assert.Equal(istd.SelectedCandidate![istd.SelectedCandidate.SelectedResult!.Signal]!.Area,
            FieldResolver.GetCompoundValue(unknown, "ISTD.Peak.Area"));
        Assert.Equal(131.0, FieldResolver.GetCompoundValue(unknown, "Quant.Channel.Mass1"));
        Assert.Null(FieldResolver.GetCompoundValue(unknown, "Q2.Percent"));
        // A qualifier the compound lacks and an unknown field name both give null rather than
        // throwing.
        Assert.Null(FieldResolver.GetCompoundValue(unknown, "NoSuchField"));
    }

    [Fact]
    public void SampleRelationsReadTheSameAnalyteOnThePreviousSampleOfTheirKind()
    {
        _ = Batch;
        Compound unknown = BatchAccess.FindCompound("Unknown_1.D", "Target")!;
        Compound calL2 = BatchAccess.FindCompound("Cal_L2.D", "Target")!;

        // The Calibration relation from Unknown 1 reaches Cal L3, whose level concentration is 4.
        Assert.Equal(4.0, (double)FieldResolver.GetCompoundValue(unknown, "Calibration.Concentration")!, 1);
        Assert.Equal("Cal L1", FieldResolver.GetCompoundValue(calL2, "Prev.Sample.Name"));
        // The batch has no blank sample, so a Blank relation gives null.
        Assert.Null(FieldResolver.GetCompoundValue(unknown, "Blank.Concentration"));
        Assert.Equal(["Cal L1", "Cal L2", "Cal L3", "Unknown 1"], BatchAccess.GetOrderedSamples().Select(s => s.Name));
        Assert.Null(BatchAccess.GetPreviousSample(BatchAccess.FindSample("Cal_L1.D")!, "Calibration"));
    }

    [Fact]
    public void ASampleRelationWithNoEarlierSampleReadsNothingOfTheStartSample()
    {
        _ = Batch;
        Compound calL1 = BatchAccess.FindCompound("Cal_L1.D", "Target")!;

        Assert.Null(FieldResolver.GetCompoundValue(calL1, "Prev.Sample.Name"));
        // Cal L1 is first in order, so the relation gives null instead of falling back to Cal L1's
        // own values, even with ISTD chained after it.
        Assert.Null(FieldResolver.GetCompoundValue(calL1, "Blank.ISTD.Concentration"));
    }

    [Fact]
    public void BatchMethodSampleAndLevelFieldsUseTheirAliases()
    {
        Batch batch = Batch;
        Compound calL2 = BatchAccess.FindCompound("Cal_L2.D", "Target")!;
        var levels = BatchAccess.GetCalibrationLevels(calL2);

        // The field name is padded with spaces and still resolves.
        Assert.Equal(batch.BatchInfo.DataPath, FieldResolver.GetBatchValue(batch, " DataPath "));
        Assert.Equal("Assay.quantmethod", FieldResolver.GetMethodValue(BatchAccess.CurrentMethod, "Name"));
        // The lookup is in lower case and still finds the sample stored as Cal_L2.D.
        Assert.Equal("Cal_L2.D", FieldResolver.GetSampleValue(BatchAccess.FindSample("cal_l2.d"), "RelativePath"));
        Assert.Equal([1.0, 2.0, 4.0], levels.Select(l => l.Concentration));
        Assert.Equal(2.0, FieldResolver.GetLevelValue(calL2, BatchAccess.FindLevelResponse(calL2, "L2"), "Concentration"));
        // The test expects "1" and "L2" to give the same level object.
        Assert.Same(BatchAccess.FindLevelResponse(calL2, "1"), BatchAccess.FindLevelResponse(calL2, "L2"));
        // Level.Concentration reads the calibration compound's own level, L2 at 2.0.
        Assert.Equal(2.0, FieldResolver.GetCompoundValue(calL2, "Level.Concentration"));
    }

    [Fact]
    public void NamesListValuesReadThroughTheGridViewsAndTheirModelAliases()
    {
        _ = Batch;
        // Each row resolves a source and property pair for the Target compound of Unknown 1, with
        // an empty third NameInfo part.
        var row = (string source, string property) => ReferenceNameValueResolver.ResolveRaw(new NameInfo(source, property, string.Empty), "Unknown_1.D", "Target");
        Compound unknown = BatchAccess.FindCompound("Unknown_1.D", "Target")!;
        var bracket = BatchAccess.GetCalBracket(unknown)!;

        Assert.Equal(bracket.CurveR2, row("CalBracket", "R2"));
        // R2 reads CurveR2 both through the Names list and directly through ReadValue.
        Assert.Equal(bracket.CurveR2, FieldResolver.ReadValue(bracket, "R2"));
        Assert.Equal(FieldResolver.GetCompoundValue(unknown, "Peak.ActRt"), row("Peak", "ActRt"));
        Assert.Equal("Unknown 1", row("Sample", "SampleName"));
        Assert.NotNull(row("IstdResult", "Response"));
        // IstdResult on the target gives the same response as Result on the ISTD compound itself.
        Assert.Equal(FieldResolver.GetCompoundValue(BatchAccess.FindIstdCompound(unknown), "Result.Response"), row("IstdResult", "Response"));
        Assert.Null(row("SmpKeySumGroup", "Selected"));
    }

    [Fact]
    public void SuggestedConcentrationLimitIsTheMedianSampleLimitRoundedDown()
    {
        _ = Batch;

        // One target per sample: the first-largest values are about 1, 2, 4 and 3; the upper median
        // of the sorted limits is 3, which rounds down to 2.
        Assert.Equal(2, DesignData.GetSuggestedFinalConcentrationLimit(1));
        // With argument 2 the suggested limit is 0.
        Assert.Equal(0, DesignData.GetSuggestedFinalConcentrationLimit(2));
        Assert.Equal(["ISTD", "Target"], DesignData.GetCompoundNames());
        Assert.Equal(["Cal_L1.D", "Cal_L2.D", "Cal_L3.D", "Unknown_1.D"], DesignData.GetBatchSamplePaths());
    }
}

/// <summary>The snapshot follows the batch: a data change rebuilds it.</summary>
public class BatchSnapshotTests
{
    [Fact]
    public void DataChangeRebuildsTheLookupsAndNoBatchFindsNothing()
    {
        using var data = new DomainData();
        Batch batch = data.BuildBatch(process: false);
        // Built without processing, which these lookups do not need.
        Sample cal = BatchAccess.FindSample("Cal_L3.D")!;
        Assert.Equal(["Cal L1", "Cal L2", "Cal L3", "Unknown 1"], BatchAccess.GetOrderedSamples().Select(s => s.Name));

        // The manual key is set before the SetDataChanged call below, so the rebuilt snapshot sees
        // it.
        BatchAccess.FindSample("Unknown_1.D")!.ManualSmpKey = "K1";
        cal.Delete();
        // Without this call the lookups would be read from the snapshot taken before the delete.
        batch.Data.SetDataChanged(cal);

        Assert.Null(BatchAccess.FindSample("Cal_L3.D"));
        Assert.Equal(["Cal L1", "Cal L2", "Unknown 1"], BatchAccess.GetOrderedSamples().Select(s => s.Name));
        // Samples without a manual key are listed by their path. Unknown 1 is listed by its key
        // K1.
        Assert.Equal(["Cal_L1.D", "Cal_L2.D", "K1"], BatchAccess.GetSmpKeys());

        ApplicationContext.SetBatch(null);
        Assert.Null(BatchAccess.FindSample("Cal_L1.D"));
        // With no current batch, sample and analyte lookups come back empty instead of reading the
        // last batch.
        Assert.Empty(BatchAccess.GetUniqueAnalyteNames());
    }

    [Fact]
    public void ARelationAfterAHopToASampleWithoutTheAnalyteReadsNothing()
    {
        using var data = new DomainData();
        Batch batch = data.BuildBatch();
        Compound calL3 = BatchAccess.FindCompound("Cal_L3.D", "Target")!;
        calL3.Delete();
        batch.Data.SetDataChanged(calL3);

        // With Cal L3's Target removed, the chain Prev then ISTD from Unknown 1's Target is
        // expected to give null rather than a value from another sample.
        Assert.Null(FieldResolver.GetCompoundValue(BatchAccess.FindCompound("Unknown_1.D", "Target"), "Prev.ISTD.Sample.Name"));
        ApplicationContext.SetBatch(null);
    }

    [Fact]
    public void ALevelOfACompoundListedOnlyOnItsSampleIsFound()
    {
        using var data = new DomainData();
        Batch batch = data.BuildBatch();
        Compound target = BatchAccess.FindCompound("Unknown_1.D", "Target")!;
        // The compound gets its own new list and is added only to its sample's CompoundList.
        var listed = new Compound(new ItemList<Compound>()) { Sample = target.Sample, Analyte = target.Analyte };
        target.Sample!.CompoundList.Add(listed);
        batch.Data.SetDataChanged(listed);

        Assert.Contains(listed, BatchAccess.GetCompoundsForSample("Unknown_1.D"));
        Assert.NotNull(BatchAccess.FindLevelResponse(listed, "L2"));
        // It shares the analyte of the existing Target, and the same L2 level object is found for
        // both.
        Assert.Same(BatchAccess.FindLevelResponse(target, "L2"), BatchAccess.FindLevelResponse(listed, "L2"));
        ApplicationContext.SetBatch(null);
    }

    [Fact]
    public void AReacquiredSampleStandsForItsPath()
    {
        using var data = new DomainData();
        Batch batch = data.BuildBatch(process: false);
        Sample first = BatchAccess.FindSample("Cal_L3.D")!;
        // Same relative path as Cal L3, acquired one hour later.
        var again = new Sample(batch.Samples) { Name = "Cal L3 again", RelativeFilePath = first.RelativeFilePath, AcqDateTime = first.AcqDateTime.AddHours(1) };
        batch.Data.SetDataChanged(again);

        Assert.Same(again, BatchAccess.FindSample("Cal_L3.D"));
        // The older Cal L3 drops out of the ordered list, and the newer sample with its path comes
        // last.
        Assert.Equal(["Cal L1", "Cal L2", "Unknown 1", "Cal L3 again"], BatchAccess.GetOrderedSamples().Select(s => s.Name));
        ApplicationContext.SetBatch(null);
    }
}
