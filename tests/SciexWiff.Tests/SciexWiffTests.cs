/*
 * Exercises the data-provider and method-importer add-ins against a temporary wiff file that each
 * test writes through WiffTestFile and deletes on dispose. The provider is reached through its
 * sample-finder, sample-reader, signal-reader and transition-catalog interfaces. The importer is
 * used on its own and through the batch services. The static constructor loads the global
 * ServiceProvider from the add-ins folder before any test resolves an add-in by its registry name,
 * so tests share only those registries. Expected values are computed from the same Times,
 * Transitions and Response that generated the file, so the assertions compare traces point for
 * point.
 */
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;
using Valrebex.Services.Interfaces;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using static SciexWiff.Tests.WiffTestFile;
using AnalysisType = Valrebex.Core.Enums.SampleType;

namespace SciexWiff.Tests;

/// <summary>The Sciex add-ins as the program finds them in its add-ins folder and looks them up by name.</summary>
public class SciexWiffTests
{
    /// <summary>
    /// The static constructor runs once, before the first member use, so every test sees registries
    /// loaded from the add-ins folder beside the test assembly.
    /// </summary>
    static SciexWiffTests() =>
        ServiceProvider.Initialize(Path.Combine(AppContext.BaseDirectory, ServiceProvider.AddInsFolderName));

    /// <summary>
    /// IsAssignableFrom fails the test if the registry returns null or another type; otherwise it
    /// returns the cast value.
    /// </summary>
    private static IDataProvider Provider => Assert.IsAssignableFrom<IDataProvider>(
        ServiceProvider.Current.DataProviderRegistry.Get("SciexWiff"));

    private static IMethodImporter Importer => Assert.IsAssignableFrom<IMethodImporter>(
        ServiceProvider.Current.MethodImporterRegistry.Get("SciexWiffMethod"));

    /// <summary>
    /// Fixed tolerances: -0.5..+0.5 min around rt and ±0.3 around both Q1 and Q3. The argument
    /// before ce is always null here.
    /// </summary>
    private static SignalPoints Extract(string path, Transition t, double rt, IonPolarity? polarity, double? ce) =>
        ((ISignalReader)Provider).GetSignalPoints(path, rt, -0.5, 0.5, t.Q1, -0.3, 0.3, t.Q3, -0.3, 0.3, polarity, null, ce);

    [Fact]
    public void Finds_both_samples_of_a_file_and_reads_their_info()
    {
        using var data = new WiffTestFile();
        IDataProvider provider = Provider;

        // Samples of one file are named path#index, so sorting by FileName puts #0 before #1.
        List<SampleFile> samples = ((ISampleFinder)provider).FindSamples(data.Folder).OrderBy(s => s.FileName).ToList();
        foreach (SampleFile sample in samples)
            ((ISampleFileReader)provider).ReadSampleFile(sample);

        Assert.Equal([data.WiffPath + "#0", data.WiffPath + "#1"], samples.Select(s => s.FileName));
        Assert.All(samples, s => Assert.Same(provider, s.DataProvider));
        Assert.All(samples, s => Assert.Equal("Ready", s.Status));
        SampleFile std = samples[0], qc = samples[1];
        // Std 1's vial and plate are empty, so its rack R1 becomes the position; its dilution of 2
        // passes through unchanged.
        Assert.Equal(("Std 1", "comment of Std 1", "StandardUnknown", 2.0, "R1"), (std.SampleName, std.Comment, std.SampleType, std.Dilution, std.SamplePosition));
        // A dilution factor of 0 keeps the sample's own; the vial wins over rack and plate.
        Assert.Equal(("QC 1", "StandardKnown", 1.0, "V7"), (qc.SampleName, qc.SampleType, qc.Dilution, qc.SamplePosition));
        Assert.Equal(("analyst", "QTRAP", "SN123", "caffeine.dam", new DateTime(2024, 5, 1, 10, 30, 0)),
            (std.OperatorName, std.InstrumentName, std.InstrumentSerialNumber, std.AcqMethod, std.AcqDateTime));
        // SampleInfo holds the details as XML text; only one element is checked here.
        Assert.Contains("<SampleName>QC 1</SampleName>", qc.SampleInfo);
    }

    [Fact]
    public void Extracts_one_transition_of_the_chosen_sample_within_its_time_window()
    {
        using var data = new WiffTestFile();
        // Caffeine.1 has Q3 138.1 and CE 25.
        Transition caffeine1 = Transitions[1];

        // Caffeine.2 shares Q1 195.1, but its Q3 of 110.1 lies far outside ±0.3 of 138.1, so only
        // Caffeine.1 matches.
        SignalPoints points = Extract(data.WiffPath + "#1", caffeine1, caffeine1.Rt, IonPolarity.Positive, 25);

        // Rt 2.0 with ±0.5 gives 1.5..2.5, which is 21 of the 101 scan times (indices 30 through
        // 50).
        double[] window = Times.Where(t => t >= 1.5 && t <= 2.5).ToArray();
        Assert.Equal(window, points.Xs);
        // Sample 1's Caffeine.1 trace is a baseline of 20 plus a peak of height 2000 at 2.0 min.
        Assert.Equal(window.Select(t => Response(1, 1, t)), points.Ys);
    }

    /// <summary>Without a method retention time the whole trace comes back.</summary>
    [Theory]
    [InlineData(2, IonPolarity.Negative, 25.0, true)]  // the file's CE of -25 compares as 25
    [InlineData(2, IonPolarity.Positive, 25.0, false)] // the transition was acquired in negative mode
    [InlineData(0, IonPolarity.Positive, 25.0, false)] // Caffeine.2 was acquired at CE 35
    [InlineData(0, null, null, true)]                  // no polarity or CE asked: any matches
    public void Matches_transitions_by_polarity_and_collision_energy(int transition, IonPolarity? polarity, double? ce, bool found)
    {
        using var data = new WiffTestFile();

        // An rt of 0 asks for no window.
        SignalPoints points = Extract(data.WiffPath + "#0", Transitions[transition], 0, polarity, ce);

        // An unmatched transition gives an empty Ys rather than null.
        Assert.Equal(found ? Times.Select(t => Response(0, transition, t)) : [], points.Ys);
    }

    [Fact]
    public void Lists_the_transitions_of_a_sample_with_their_polarity_and_collision_energy()
    {
        using var data = new WiffTestFile();

        // The list keeps the file's order, so Caffeine.2 comes before Caffeine.1, and the CE of
        // -25 comes back as 25.
        IReadOnlyList<MrmTransitionIdentity> transitions = ((IMrmTransitionCatalog)Provider).GetMrmTransitions(data.WiffPath + "#1");

        Assert.Equal(
        [
            new MrmTransitionIdentity(195.1, 110.1, 2.0, 35, null, IonPolarity.Positive),
            new MrmTransitionIdentity(195.1, 138.1, 2.0, 25, null, IonPolarity.Positive),
            new MrmTransitionIdentity(198.1, 140.1, 3.0, 25, null, IonPolarity.Negative),
        ], transitions);
    }

    [Fact]
    public void Total_signal_sums_the_experiments_of_the_asked_mode()
    {
        using var data = new WiffTestFile();
        var reader = (ISignalReader)Provider;
        string path = data.WiffPath + "#1";
        // The three MRM traces of sample 1, summed at each time point.
        double[] mrm = Times.Select(t => Response(1, 0, t) + Response(1, 1, t) + Response(1, 2, t)).ToArray();

        // With no mode given, every experiment counts, so the Q1 scan adds ScanIntensity at each
        // point.
        SignalPoints all = reader.GetTotalSignal(path);

        Assert.Equal(Times, all.Xs);
        Assert.Equal(mrm.Select(y => y + ScanIntensity), all.Ys);
        // MRM mode leaves the scan experiment out, and Scan mode keeps only it.
        Assert.Equal(mrm, reader.GetTotalSignal(path, ChromatogramAcquisitionMode.Mrm).Ys);
        Assert.Equal(Times.Select(_ => ScanIntensity), reader.GetTotalSignal(path, ChromatogramAcquisitionMode.Scan).Ys);
    }

    [Fact]
    public void Imports_the_compounds_of_a_file_from_its_transitions()
    {
        using var data = new WiffTestFile();
        IMethodImporter importer = Importer;

        // One wiff file gives exactly one method, named after the file without its extension.
        MethodFile method = Assert.Single(importer.FindMethods(data.Folder));
        importer.ReadMethodFile(method);
        ICompound[] compounds = importer.GetCompounds();

        // Both Caffeine transitions fold into one compound, so two transitions-based compounds
        // remain.
        Assert.Equal((2, "Ready", "Batch"), (method.CompoundCount, method.Status, method.Name));
        Assert.Equal(["Caffeine", "Caffeine-13C3"], compounds.Select(c => c.Name));
        ICompound caffeine = compounds[0], istd = compounds[1];
        // Caffeine's rtWindow of 1.0 is split into half a minute on each side.
        Assert.Equal((false, 2.0, -0.5, 0.5), (caffeine.IsIstd, caffeine.Time, caffeine.BeginOffset, caffeine.EndOffset));
        // The transitions sort by name, so Caffeine.1 is the quantifier though Caffeine.2 comes first.
        Assert.Equal(["Caffeine.1", "Caffeine.2"], caffeine.Signals.Select(s => s.Name));
        Assert.Equal((138.1, 25.0, true), (caffeine.Signals[0].Mass2, caffeine.Signals[0].CollisionEnergy, caffeine.Signals[0].IsQuant));
        Assert.False(caffeine.Signals[1].IsQuant);
        // A 13C label marks the internal standard; its window of 0 falls back to half a minute each side.
        Assert.Equal((true, 3.0, -0.5, 0.5), (istd.IsIstd, istd.Time, istd.BeginOffset, istd.EndOffset));
        // The internal standard takes its polarity from the negative experiment.
        Assert.Equal(IonPolarity.Negative, Assert.Single(istd.Signals).IonPolarity);
    }

    /// <summary>
    /// A batch built and processed as the shell does it: the compounds imported through the
    /// method importer, the file's samples found and each transition's peak integrated.
    /// </summary>
    [Fact]
    public void Processing_a_batch_of_the_file_finds_each_peak_and_reads_calibration_and_qc_samples()
    {
        using var data = new WiffTestFile();
        ServiceProvider services = ServiceProvider.Current;
        // The data path is set and the batch made current before the import and AddSamples run on
        // it.
        var batch = new Batch();
        batch.BatchInfo.DataPath = data.Folder;
        ApplicationContext.SetBatch(batch);
        Method method = services.MethodImportService.ImportMethod(batch, Assert.Single(services.MethodImportService.FindMethods(data.Folder)));
        services.LoadSampleDataService.AddSamples(batch);

        // Only the signal-analysis processing steps run.
        services.BatchProcessingService.ProcessBatch(batch.Samples,
            BatchProcessingPipelines.ProcessingStepsOnly(BatchProcessingPipelines.GetSignalsAnalysis));

        // Sorting by relative path puts #0 (Std 1) first, so i equals the sample index that
        // Response uses.
        List<Sample> samples = batch.Samples.OrderBy(s => s.RelativeFilePath).ToList();
        Assert.Equal([("Std 1", AnalysisType.Calibration), ("QC 1", AnalysisType.QualityControl)],
            samples.Select(s => (s.Name, s.GetSampleAnalysisCategory())));
        for (int i = 0; i < samples.Count; i++)
        {
            Assert.Empty(samples[i].Error);
            foreach (Quant quant in method.AnalyteList.SelectMany(a => a.QuantList))
            {
                // Each Q3 is unique among the transitions, so it identifies the transition behind
                // a quant.
                Transition t = Transitions.Single(t => t.Q3 == quant.Channel!.Mass2);
                Compound compound = samples[i].CompoundList.Single(c => c.Analyte == quant.Analyte);
                Peak peak = compound.SelectedCandidate![samples[i].FindResult(quant)!.Signal]!;
                // A Gaussian of height 1000·(sample + 1) and sigma 0.1 min: area height·σ·√(2π).
                Assert.Equal(t.Rt, peak.Time, 2);
                // For sample 0 the expected area is 1000·0.1·√(2π) ≈ 250.7, within ±7.52; sample 1
                // doubles both, giving ≈ 501.3 within ±15.04.
                Assert.Equal(1000 * (i + 1) * 0.1 * Math.Sqrt(2 * Math.PI), peak.Area, 250.7 * (i + 1) * 0.03);
            }
        }
    }

    [Fact]
    public void A_path_with_no_such_file_gives_nothing()
    {
        using var data = new WiffTestFile();
        // Neither path is ever created.
        string missingFolder = Path.Combine(data.Folder, "missing");
        string missingFile = Path.Combine(data.Folder, "missing.wiff");
        var sample = new SampleFile(missingFile + "#1");

        ((ISampleFileReader)Provider).ReadSampleFile(sample);

        Assert.Empty(((ISampleFinder)Provider).FindSamples(missingFolder));
        Assert.Equal(("Ready", string.Empty), (sample.Status, sample.SampleName));
        Assert.Empty(Extract(missingFile + "#0", Transitions[1], 2.0, null, null).Xs);
        Assert.Empty(((IMrmTransitionCatalog)Provider).GetMrmTransitions(missingFile));
        Assert.Empty(Importer.FindMethods(missingFolder));
        // LoadMethod on a missing path doesn't throw, and GetCompounds afterwards is empty.
        Importer.LoadMethod(missingFile);
        Assert.Empty(Importer.GetCompounds());
    }

    [Fact]
    public void An_unreadable_file_is_found_as_one_sample_whose_read_reports_the_error()
    {
        using var data = new WiffTestFile();
        string broken = Path.Combine(Directory.CreateDirectory(Path.Combine(data.Folder, "broken")).FullName, "Broken.wiff");
        // The file has the .wiff extension but plain text content.
        File.WriteAllText(broken, "not a data file");

        // The finder lists the broken file as a single sample named by its plain path, with no
        // #index.
        SampleFile sample = Assert.Single(((ISampleFinder)Provider).FindSamples(Path.GetDirectoryName(broken)!));
        ((ISampleFileReader)Provider).ReadSampleFile(sample);

        Assert.Equal(broken, sample.FileName);
        // The failure shows up in Status, prefixed "Error: ", rather than as an exception.
        Assert.StartsWith("Error: ", sample.Status);
    }
}
