/*
 * Runs the domain jobs end to end on DomainData: building a batch from a method and data files,
 * processing it into peaks, calibrating and quantitating, saving and reopening batches and method
 * packages, and checking settings, logging, licences and the grid row views. Each test that needs
 * files makes its own DomainData in a using block, so its folder is disposed after the test.
 * BuildBatch returns the batch either as built (process: false) or processed. The helpers below
 * find a sample by name and its Target result.
 */
using Valrebex.Core.BatchOperations;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;

namespace Valrebex.Domain.Tests;

/// <summary>The jobs of the domain layer, run as the program runs them, through ServiceProvider.Current.</summary>
public class JobTests
{
    private static ServiceProvider Services => DomainData.Services;

    /// <summary>
    /// Single throws when no sample, or more than one, has the name, so a renamed or duplicated
    /// sample fails the test at once.
    /// </summary>
    private static Sample SampleNamed(Batch batch, string name) => batch.Samples.Single(s => s.Name == name);

    /// <summary>
    /// Target has exactly one quant, and FindResult looks up that quant's result in the sample; a
    /// missing result makes the caller fail on a null dereference.
    /// </summary>
    private static Result TargetResult(Sample sample) =>
        sample.FindResult(sample.Method!.AnalyteList.Single(a => a.Name == "Target").QuantList.Single())!;

    [Fact]
    public void BuildsBatchFromMethodImporterAndDataProviders()
    {
        using var data = new DomainData();
        // With process: false the batch is checked as built, before any processing.
        Batch batch = data.BuildBatch(process: false);

        Method method = Assert.IsType<Method>(batch.Method);
        Assert.Equal(("TallaNor", "Assay"), (method.MethodProvider, method.Name));
        Analyte target = method.AnalyteList.Single(a => a.Name == "Target"), istd = method.AnalyteList.Single(a => a.Name == "ISTD");
        Quant quant = Assert.Single(target.QuantList);
        // The Target window opens 0.5 min before its 3.0 min time, and the ISTD is typed as an
        // internal standard.
        Assert.Equal((AnalyteType.InternalStandard, 3.0, -0.5), (istd.AnalyteType, target.Time, target.BeginOffset));
        // Same checks that the Target quant is normalised by the very ISTD quant object.
        Assert.Same(istd.QuantList.Single(), quant.IstdQuant);
        // A SIM channel on mass 131, with no second mass (0).
        Assert.Equal((ChannelDetector.SIM, 131.0, 0.0), (quant.Channel!.Detector, quant.Channel.Mass1, quant.Channel.Mass2));
        Qualifier qualifier = Assert.Single(quant.QualifierList);
        // The qualifier reads mass 132 and is expected at 40 percent, with a tolerance of 20.
        Assert.Equal((132.0, 40.0, 20.0), (qualifier.Channel!.Mass1, qualifier.Percent, qualifier.Tolerance));
        // Three calibration levels whose concentrations double: L1 1, L2 2, L3 4.
        Assert.Equal([("L1", 1.0), ("L2", 2.0), ("L3", 4.0)], quant.DoseList.Select(d => (d.Name, d.Concentration)));
        Assert.Equal(10, Assert.Single(istd.DoseList).Concentration);

        // Sorting by acquisition time gives a fixed order, whatever order the samples are listed
        // in.
        Assert.Equal(["Cal L1", "Cal L2", "Cal L3", "Unknown 1"], batch.Samples.OrderBy(s => s.AcqDateTime).Select(s => s.Name));
        // Every sample was read by the same data provider and carries an empty error string, so
        // none failed to load.
        Assert.All(batch.Samples, s => Assert.Equal(("ChemStationDataProvider", string.Empty), (s.DataProvider, s.Error)));
        Assert.Equal([SampleType.Calibration, SampleType.Calibration, SampleType.Calibration, SampleType.Sample],
            batch.Samples.OrderBy(s => s.AcqDateTime).Select(s => s.GetSampleAnalysisCategory()));
        // The calibrator carries the dose name L2, which ties it to the L2 dose of the quant.
        Assert.Equal("L2", SampleNamed(batch, "Cal L2").DoseName);
    }

    [Fact]
    public void ProcessingExtractsIntegratesMeasuresAndSelectsPeaks()
    {
        using var data = new DomainData();
        // The default BuildBatch processes the batch, so signals, peaks and results exist.
        Batch batch = data.BuildBatch();

        Sample unknown = SampleNamed(batch, "Unknown 1");
        Compound compound = unknown.CompoundList.Single(c => c.Analyte!.Name == "Target");
        // Two signals, matching the quant channel plus the single qualifier channel.
        Assert.Equal(2, compound.SignalList.Count);
        // Every extracted point lies between 2.5 and 3.5 min, the expected time 3.0 plus or minus
        // 0.5.
        Assert.All(compound.SignalList, s => Assert.All(s.SignalPoints!.Xs, x => Assert.InRange(x, 2.5, 3.5)));
        // The peak that the selected candidate holds on the signal the Target result uses.
        Peak peak = compound.SelectedCandidate![TargetResult(unknown).Signal]!;
        Assert.Equal(3.0, peak.Time, 2);
        // A Gaussian of height 600 and sigma 0.05 min: area 600·σ·√(2π), full width at half height 2.355σ.
        Assert.InRange(peak.Height, 580, 620);
        // 600 · 0.05 · √(2π) ≈ 75.2, and the tolerance 75.1 · 0.03 allows about 3 percent of that
        // area.
        Assert.Equal(600 * 0.05 * Math.Sqrt(2 * Math.PI), peak.Area, 75.1 * 0.03);
        // 2.3548 · 0.05 ≈ 0.118 min, checked to within 0.01.
        Assert.Equal(2.3548 * 0.05, peak.FwAt50, 0.01);
        // A Gaussian is symmetric, so the ratio sits near 1.
        Assert.InRange(peak.Symmetry, 0.9, 1.1);
        Assert.True(peak.IsSelected);
        Qualified qualified = Assert.Single(TargetResult(unknown).QualifiedList);
        // The qualifier reads near the expected 40 percent (within 1.5), well inside its 20
        // percent tolerance, so the identity check passes.
        Assert.Equal(40, qualified.Percent!.Value, 1.5);
        Assert.True(TargetResult(unknown).PassesIdentityCheck);
    }

    [Fact]
    public void CalibratesWithInternalStandardAndQuantitatesEachResult()
    {
        using var data = new DomainData();
        Batch batch = data.BuildBatch();

        Quant quant = batch.Method!.AnalyteList.Single(a => a.Name == "Target").QuantList.Single();
        // A single bracket covers all the calibrators.
        CalBracket bracket = Assert.Single(quant.CalBrackets);
        Assert.True(bracket.IsSolved);
        // All three levels, L1 to L3, take part in the curve.
        Assert.Equal(3, bracket.GetEffectiveResponses().Count);
        Assert.True(bracket.CurveR2 > 0.999);
        // Normalized units: the target area over the ISTD area against the concentration over 10.
        Response l2 = bracket.GetEffectiveResponses().Single(r => r.DisplayDoseName == "L2");
        // The L2 point pairs its concentration 2 with the ISTD concentration 10, so its normalised
        // x is 2 / 10 = 0.2.
        Assert.Equal((2.0, 10.0), (l2.Concentration, l2.IstdResponse!.Concentration));

        Result unknown = TargetResult(SampleNamed(batch, "Unknown 1"));
        // The unknown reads back as 3.0, between L2 and L3, to within 0.05.
        Assert.Equal(3.0, unknown.Concentration, 0.05);
        // The final concentration equals the computed one to 9 digits, so no factor altered it for
        // this sample.
        Assert.Equal(unknown.Concentration, unknown.FinalConcentration, 9);
        // The unknown has no known dose to compare against, and its accuracy stays null.
        Assert.Null(unknown.Accuracy);
        Result calibrator = TargetResult(SampleNamed(batch, "Cal L2"));
        // A calibrator reads back at its own dose: about 100 percent, within 1.5.
        Assert.Equal(100, calibrator.Accuracy!.Value, 1.5);
        // The response is the ratio of the Target peak area to the area of its ISTD result's peak;
        // for example, areas 300 and 150 give 2.
        Assert.Equal(CalibrationArea(calibrator) / CalibrationArea(calibrator.IstdResult!), calibrator.Response, 9);
    }

    /// <summary>
    /// The area of the peak that the result's candidate holds on the result's signal.
    /// </summary>
    private static double CalibrationArea(Result result) => result.Candidate![result.Signal]!.Area;

    [Fact]
    public void SampleFileThatIsMissingIsReportedAndTheOthersAreProcessed()
    {
        using var data = new DomainData();
        // The batch is left unprocessed, so the data can be removed before processing starts.
        Batch batch = data.BuildBatch(process: false);
        Sample missing = SampleNamed(batch, "Cal L3");
        // Each sample's data is a directory under the batch data path, so it is deleted
        // recursively.
        Directory.Delete(missing.GetFilePath(batch.BatchInfo.DataPath), recursive: true);

        // Only the processing steps run, over all samples, including the one whose data is gone.
        Services.BatchProcessingService.ProcessBatch(batch.Samples, Valrebex.Services.Interfaces.BatchProcessingSteps.Processing);

        // The missing sample carries the error text, and the log holds an error entry naming its
        // relative path, instead of the whole run failing.
        Assert.StartsWith("Data file not found", missing.Error);
        Assert.Contains(Valrebex.Core.Infrastructure.Logging.Items, l => l.Severity == Valrebex.Core.Infrastructure.Severity.Error && l.Message.Contains(missing.RelativeFilePath));
        // The unknown is still quantitated to about 3.0, here to within 0.1.
        Assert.Equal(3.0, TargetResult(SampleNamed(batch, "Unknown 1")).Concentration, 0.1);
    }

    [Fact]
    public void ModelFactoryLinksItemsToTheirOwnersAndTheBatchMethod()
    {
        // The batch is built in memory with no files, so no DomainData is needed.
        var batch = new Batch();
        object? changedBy = null;
        // Captures the sender of the DataChanged event, to check what SetDataChanged reports.
        batch.Data.DataChanged += sender => changedBy = sender;
        ModelFactory factory = Services.ModelFactory;

        Method method = BatchMethod.GetOrCreateMethod(batch, factory);
        // The method is set as the batch method before any sample is created, and sample.Method is
        // later checked against it.
        BatchMethod.SetBatchMethod(batch, method);
        Analyte analyte = factory.CreateAnalyte(method, new AnalyteName(method.AnalyteNameList) { Name = "A" });
        Quant quant = factory.CreateQuant(analyte);
        quant.Channel = factory.CreateChannel(analyte);
        Qualifier qualifier = factory.CreateQualifier(quant);
        Sample sample = factory.CreateSample(batch);
        Compound compound = factory.CreateCompound(sample, analyte);
        Signal signal = factory.CreateSignal(compound, quant.Channel);
        Peak peak = factory.CreatePeak(signal);
        // The two true flags ask the factory to create the candidate's results and to add the
        // candidate to the compound.
        Candidate candidate = factory.CreateCandidate(peak, compound, true, true);
        batch.Data.SetDataChanged(compound);

        Assert.Same(method, BatchMethod.GetMethod(batch));
        Assert.Same(method, sample.Method);
        // Each child points back to its owner and is listed by it.
        Assert.Equal((analyte, quant, qualifier), (quant.Analyte, qualifier.Quant, Assert.Single(quant.QualifierList)));
        // The batch's quant list gathers the one quant of the batch method.
        Assert.Same(quant, Assert.Single(batch.Quants));
        Assert.Equal((peak, signal, candidate), (candidate[signal], peak.Signal, peak.Candidate));
        // One quant on the analyte gives one result, tied to that quant, the signal and the
        // compound.
        Result result = Assert.Single(candidate.ResultList);
        Assert.Equal((quant, signal, compound), (result.Quant, result.Signal, result.Compound));
        Assert.Same(compound, changedBy);
        Assert.True(batch.Data.IsChanged);
    }

    [Fact]
    public void SavedBatchOpensWithItsResultsCurvesAndInfoValues()
    {
        using var data = new DomainData();
        Batch batch = data.BuildBatch();
        string path = Path.Combine(data.Folder, "Run.qtb");
        // The batch is saved before the navigation history is set, so the history can reach the
        // file only through the info-values write below.
        Valrebex.Data.PersistentServices.Services.ZipService.SaveBatch(batch, path);
        batch.BatchInfo.Values.NavigationHistory = [new SampleCompoundPosition { SampleRelativeFilePath = "Unknown_1.D", AnalyteName = "Target" }];
        batch.BatchInfo.Values.NavigationHistoryIndex = 0;
        // The write updates the info values in the already saved zip and reports success as true.
        Assert.True(Valrebex.Data.PersistentServices.Services.ZipService.WriteBatchInfoValuesToZip(batch.BatchInfo));

        Batch opened = Valrebex.Data.PersistentServices.Services.ZipService.OpenBatch(path);

        // The name comes from the file name without .qtb, and the data path and sample count 4
        // survive the round trip.
        Assert.Equal(("Run", data.DataFolder, 4), (opened.BatchInfo.Name, opened.BatchInfo.DataPath, opened.BatchInfo.Values.SampleCount));
        Assert.Equal("Target", Assert.Single(opened.BatchInfo.Values.NavigationHistory!).AnalyteName);
        Result before = TargetResult(SampleNamed(batch, "Unknown 1")), after = TargetResult(SampleNamed(opened, "Unknown 1"));
        Assert.Equal((before.Concentration, before.Response), (after.Concentration, after.Response));
        Assert.Equal(before.Candidate![before.Signal]!.Area, after.Candidate![after.Signal]!.Area);
        // The reopened graph is relinked: compound and quant share one analyte object, and the
        // sample uses the batch method.
        Assert.Same(after.Compound!.Analyte, after.Quant!.Analyte);
        Assert.Same(opened.Method, after.Compound.Sample!.Method);
        // The curve coefficient is restored to 12 digits.
        Assert.Equal(before.Quant!.CalBrackets[0].Coeff1, after.Quant.CalBrackets[0].Coeff1, 12);
        // Opening does not mark the batch as changed.
        Assert.False(opened.Data.IsChanged);
    }

    [Fact]
    public void SavedMethodPackageOpensIntoANewBatch()
    {
        using var data = new DomainData();
        Batch batch = data.BuildBatch(process: false);
        string path = Path.Combine(data.Folder, "Assay.qtm");
        Valrebex.Data.PersistentServices.Services.ZipService.SaveMethod(batch, path);

        var other = new Batch();
        // OpenMethod loads the package into a batch that has no samples and returns the method.
        Method method = Valrebex.Data.PersistentServices.Services.ZipService.OpenMethod(other, path);

        Assert.Equal(["ISTD", "Target"], method.AnalyteList.Select(a => a.Name).Order());
        Quant quant = method.AnalyteList.Single(a => a.Name == "Target").QuantList.Single();
        // The ISTD link is rebuilt between the reopened objects.
        Assert.Same(method.AnalyteList.Single(a => a.Name == "ISTD").QuantList.Single(), quant.IstdQuant);
        // The source batch was never processed, so there are no responses to carry over, and none
        // appear.
        Assert.Empty(quant.ResponseList);
        // CompoundCount 2 counts Target and ISTD.
        Assert.Equal(2, Valrebex.Data.PersistentServices.Services.ZipService.ReadMethodInfo(path)!.CompoundCount);
    }

    [Fact]
    public void MethodPackageOpenedIntoABatchWithSamplesAppliesItsRules()
    {
        using var data = new DomainData();
        string path = Path.Combine(data.Folder, "Assay.qtm");
        // The package is written from a separate, unprocessed batch built on the same data.
        Valrebex.Data.PersistentServices.Services.ZipService.SaveMethod(data.BuildBatch(process: false), path);
        var batch = new Batch();
        batch.BatchInfo.DataPath = data.DataFolder;
        // The samples are loaded before the method is opened, so the method must apply its rules
        // to samples already present.
        Services.LoadSampleDataService.AddSamples(batch);

        Valrebex.Data.PersistentServices.Services.ZipService.OpenMethod(batch, path);
        // Only the processing steps of the signals-analysis pipeline run, which the assertions
        // show is enough to quantitate.
        Services.BatchProcessingService.ProcessBatch(batch.Samples,
            Valrebex.Services.Interfaces.BatchProcessingPipelines.ProcessingStepsOnly(Valrebex.Services.Interfaces.BatchProcessingPipelines.GetSignalsAnalysis));

        // Cal L2 got its type and dose from the method's rules when the method was opened.
        Assert.Equal((SampleType.Calibration, "L2"), (SampleNamed(batch, "Cal L2").GetSampleAnalysisCategory(), SampleNamed(batch, "Cal L2").DoseName));
        Assert.Equal(3.0, TargetResult(SampleNamed(batch, "Unknown 1")).Concentration, 0.05);
    }

    [Fact]
    public void SettingsResolveFormatsLoggingKeepsEntriesAndUnsignedLicencesLicenseNothing()
    {
        using var data = new DomainData();
        // Settings is a global shared by all tests, which is why the Area format is cleared at the
        // end.
        Valrebex.Core.Infrastructure.Settings settings = Valrebex.Core.Configuration.AppSettings.Settings;
        int changes = 0;
        settings.SettingsChanged += (_, _) => changes++;
        string licence = Path.Combine(data.Folder, "Site.lic");
        File.WriteAllText(licence, """<ValrebexLicense><Instrument SerialNumber="US123" Company="Lab" ExpireDate="2099-01-01"/><Signature>AAAA</Signature></ValrebexLicense>""");

        settings.SetFormat("Area", "F2");
        // An empty scope: forceLog makes the entry be logged with an elapsed time even though
        // nothing ran.
        using (Valrebex.Core.Infrastructure.Logging.Performance("Timed step", "Test", forceLog: true))
        {
        }

        // Area resolves to its new F2 override, a literal specifier such as 0.00 passes through
        // unchanged, and the retention time keeps F3.
        Assert.Equal(("F2", "0.00", "F3"), (Valrebex.Core.Configuration.AppSettings.ResolveFormatSpecifier("Area"),
            Valrebex.Core.Configuration.AppSettings.ResolveFormatSpecifier("0.00"), Valrebex.Core.Configuration.AppSettings.Formats.RetentionTime));
        // One SetFormat raised one change event and left unsaved changes.
        Assert.Equal((1, true), (changes, settings.HasUnsavedChanges));
        Assert.Contains(Valrebex.Core.Infrastructure.Logging.Items, l => l.Message == "Timed step" && l.Elapsed is not null);
        // The file is recognised as a licence file, yet Load returns no licence from the folder,
        // and the serial is not licensed.
        Assert.True(Valrebex.Core.Licensing.LicenseFileInstaller.IsLicenseFile(licence));
        Assert.Empty(Valrebex.Core.Licensing.InstrumentLicenses.Load(data.Folder));
        Assert.False(Valrebex.Core.Licensing.InstrumentLicenses.IsLicensed("US123"));
        // Sets the Area format back to empty, so the global settings do not carry F2 into other
        // tests.
        settings.SetFormat("Area", string.Empty);
    }

    [Fact]
    public void RowViewsShowAndEditTheModel()
    {
        using var data = new DomainData();
        Batch batch = data.BuildBatch();
        Sample calibrator = SampleNamed(batch, "Cal L2");
        Result result = TargetResult(calibrator);
        CalBracket bracket = result.Quant!.CalBrackets[0];
        Response response = bracket.GetEffectiveResponses().Single(r => r.DisplayDoseName == "L2");

        // Each view wraps one model object through SetItem and reads and writes through it.
        var sampleView = new Valrebex.GridViewModels.Views.Run.SampleView();
        sampleView.SetItem(calibrator);
        var resultView = new Valrebex.GridViewModels.Views.Run.ResultView();
        resultView.SetItem(result);
        var peakView = new Valrebex.GridViewModels.Views.Run.PeakView();
        peakView.SetItem(result.Candidate![result.Signal]!);
        var istdView = new Valrebex.GridViewModels.Views.Run.IstdResultView();
        istdView.SetItem(result);
        var responseView = new Valrebex.GridViewModels.Views.Run.ResponseView();
        // The response view also takes the bracket, since its Use switch acts on the bracket point
        // that wraps the response.
        responseView.SetItem(response, bracket);
        // Setting Use through the view switches off the bracket point whose source response is
        // this one.
        responseView.Use = false;
        // The Comment edit goes straight to the sample.
        sampleView.Comment = "checked";

        Assert.Equal(("Cal L2", "Calibration", "L2"), (sampleView.SampleName, sampleView.Type, sampleView.DoseName));
        // A calibrator's Type cell is pale green; ToArgb compares the colour values, not the Color
        // objects.
        Assert.Equal(System.Drawing.Color.PaleGreen.ToArgb(), sampleView.GetColor("Type").ToArgb());
        Assert.Equal((result.Concentration, result.Accuracy), (resultView.Concentration, resultView.Accuracy));
        Assert.Equal((3.0, "A"), (Math.Round(peakView.ActRt!.Value, 2), resultView.ResultSource));
        // The ISTD dose, 10.
        Assert.Equal(10, istdView.ISConcentration);
        Assert.False(bracket.BracketPoints.Single(p => ReferenceEquals(p.SourceResponse, response)).Use);
        Assert.Equal("checked", calibrator.Comment);
    }
}
