/*
 * Drives the add-ins through the ServiceProvider the program builds from the AddIns folder next to
 * the test binaries; a Lazy creates it once and the tests share it. The data tests write sample
 * folders through TestData into a temporary folder. A data provider then finds and reads them
 * through its ISampleFinder, ISampleFileReader and ISignalReader casts, and the tests check the
 * ion traces against the peaks TestData drew. Other tests cover the MassHunter method importer,
 * the method picked from a sample folder, the MRM total ion trace, and the Valrebex and Slice
 * integrators on Gaussian peaks.
 */
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.Services;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using Valrebex.WPF.Views.Suite;
using static GalriRel.Tests.SampleFiles;
using Peak = GalriRel.Tests.SampleFiles.Peak;

namespace Valrebex.Core.Tests;

/// <summary>The add-ins, reached as the program reaches them: found in its AddIns folder and looked up by name.</summary>
public class AddInTests
{
    /// <summary>
    /// The first use of Services triggers Initialize. The registry test expects that same call to
    /// also set ServiceProvider.Current.
    /// </summary>
    private static readonly Lazy<ServiceProvider> Program = new(() =>
        ServiceProvider.Initialize(Path.Combine(AppContext.BaseDirectory, ServiceProvider.AddInsFolderName)));

    private static ServiceProvider Services => Program.Value;

    private static (double X, double Y) Apex(SignalPoints trace)
    {
        // Takes the first index of the largest Y, so a flat top reports its leftmost point; an
        // empty trace makes Max throw.
        int i = Array.IndexOf(trace.Ys, trace.Ys.Max());
        return (trace.Xs[i], trace.Ys[i]);
    }

    [Fact]
    public void AddInsFolderGivesEachAddInUnderItsName()
    {
        Assert.Same(Services, ServiceProvider.Current);
        // Data provider and integrator names are sorted before comparing. The method importer list
        // has one entry and is compared as returned.
        Assert.Equal(["AgilentMassHunterDataProvider", "ChemStationDataProvider"],
            Services.DataProviderRegistry.All.Select(AddInRegistry<IDataProvider>.NameOf).Order());
        Assert.Equal(["AgilentMassHunterDataMethod"],
            Services.MethodImporterRegistry.All.Select(AddInRegistry<IMethodImporter>.NameOf));
        Assert.Equal(["Slice", "Valrebex"],
            Services.IntegratorRegistry.All.Select(AddInRegistry<IIntegrator>.NameOf).Order());
        // Lookup ignores letter case and returns the same instance for both spellings.
        Assert.Same(Services.IntegratorRegistry.Get("valrebex"), Services.IntegratorRegistry.Get("Valrebex"));
    }

    [Fact]
    public void ChemStationProviderFindsSampleReadsItAndExtractsIonTrace()
    {
        using var data = new TestData();
        string folder = data.ChemStationSample("Std1");
        IDataProvider provider = Services.DataProviderRegistry.Get("ChemStationDataProvider")!;

        SampleFile sample = Assert.Single(((ISampleFinder)provider).FindSamples(data.Folder));
        ((ISampleFileReader)provider).ReadSampleFile(sample);
        // The asserted range 2.5 to 3.5 and apex at 3 match the first peak TestData draws on ion
        // 131.
        SignalPoints trace = ((ISignalReader)provider).GetSignalPoints(folder, 3, -0.5, 0.5, 0, 0, 0, 131, 0.3, 0.3);

        Assert.Equal((folder, "Ready"), (sample.FileName, sample.Status));
        Assert.Same(provider, sample.DataProvider);
        Assert.All(trace.Xs, t => Assert.InRange(t, 2.5, 3.5));
        Assert.Equal(3, Apex(trace).X, 3);
        // The expected height is about 1010: the peak height 1000 plus the baseline 10, with a
        // sine ripple of at most 0.5.
        Assert.InRange(Apex(trace).Y, 950, 1050);
    }

    [Fact]
    public void MassHunterProviderFindsSampleReadsDetailsAndExtractsIonTrace()
    {
        using var data = new TestData();
        string folder = data.MassHunterSample("Run1", "Std 1");
        IDataProvider provider = Services.DataProviderRegistry.Get("AgilentMassHunterDataProvider")!;

        SampleFile sample = Assert.Single(((ISampleFinder)provider).FindSamples(data.Folder));
        ((ISampleFileReader)provider).ReadSampleFile(sample);
        SignalPoints trace = ((ISignalReader)provider).GetSignalPoints(folder, 6, -0.5, 0.5, 0, 0, 0, 131, 0.3, 0.3);

        // The SystemDefined fields fill name, type and dilution. The single UserDefined field
        // Batch reaches SampleInfo as "Batch=B7".
        Assert.Equal(("Ready", "Std 1", "Calibration", 2.5, "Batch=B7"),
            (sample.Status, sample.SampleName, sample.SampleType, sample.Dilution, sample.SampleInfo));
        Assert.All(trace.Xs, t => Assert.InRange(t, 5.5, 6.5));
        Assert.Equal(6, Apex(trace).X, 3);
        // The second peak is 600 high on a baseline of 10, about 610 at 6 min. The MassHunter tree
        // stores it as float.
        Assert.InRange(Apex(trace).Y, 580, 620);
    }

    [Fact]
    public void ChemStationSimSampleListsItsIonsAndKeepsOnlyAcquiredPoints()
    {
        using var data = new TestData();
        string folder = data.ChemStationSimSample("Sim1");
        IDataProvider provider = Services.DataProviderRegistry.Get("ChemStationDataProvider")!;

        IReadOnlyList<MrmTransitionIdentity> ions = ((IMrmTransitionCatalog)provider).GetMrmTransitions(folder);
        SignalPoints trace = ((ISignalReader)provider).GetSignalPoints(folder, 0, 0, 0, 0, 0, 0, 131, 0.3, 0.3);

        // Ion 100, first acquired at 5 min, is listed with ExpectedRt 5. The ions present from the
        // start list 0.
        Assert.Equal([(69.0, 0.0), (100.0, 5.0), (131.0, 0.0)], ions.Select(i => (i.Mass2, i.ExpectedRt)));
        // Ion 131 is acquired only while t < 5. Of the 501 times that leaves i = 0 to 249, which
        // is 250 points, and the trace keeps just those.
        Assert.Equal(250, trace.PointCount);
        Assert.All(trace.Xs, t => Assert.True(t < 5));
    }

    [Fact]
    public void MassHunterSequenceFillsOnlyWhatSampleInfoLeftBlank()
    {
        using var data = new TestData();
        // The sequence may fill only fields that sample_info.xml leaves blank. The sample name
        // stays "Std 1", while LevelName and Comment come from the sequence.
        data.MassHunterSample("Run1", "Std 1", sequenceXml: """
            <SequenceDataSet>
              <Sequence Locked="True">
                <SampleName>Other name</SampleName><LevelName>L3</LevelName><Comment>from sequence</Comment>
              </Sequence>
            </SequenceDataSet>
            """);
        var provider = (ISampleFinder)Services.DataProviderRegistry.Get("AgilentMassHunterDataProvider")!;

        SampleFile sample = Assert.Single(provider.FindSamples(data.Folder));
        ((ISampleFileReader)provider).ReadSampleFile(sample);

        Assert.Equal(("Std 1", "L3", "from sequence", "Calibration"),
            (sample.SampleName, sample.DoseName, sample.Comment, sample.SampleType));
    }

    [Fact]
    public void MassHunterSampleWithCutShortScanFileIsMarkedAsError()
    {
        using var data = new TestData();
        string folder = data.MassHunterSample("Run1", "Std 1");
        // A 100-byte MSScan.bin of zeros is too short for the reader.
        File.WriteAllBytes(Path.Combine(folder, "AcqData", "MSScan.bin"), new byte[100]);
        var provider = (ISampleFileReader)Services.DataProviderRegistry.Get("AgilentMassHunterDataProvider")!;

        var sample = new SampleFile(folder);
        provider.ReadSampleFile(sample);

        // Reading does not throw: Status becomes an Error message that names the file and its
        // size, and SampleName stays empty.
        Assert.StartsWith("Error: MSScan.bin holds 100 bytes", sample.Status);
        Assert.Empty(sample.SampleName);
    }

    /// <summary>
    /// Two enabled Caffeine transitions, with the primary one written second, and an
    /// internal-standard transition with no fragmentor.
    /// </summary>
    private const string MrmMethod = """
        <method>
          <timeSegment>
            <isDataSaved>true</isDataSaved>
            <scanSegment>
              <scanType>MRM</scanType>
              <ionPolarity>Positive</ionPolarity>
              <scanElement isEnabled="true">
                <compoundName>Caffeine</compoundName><ms1LowMz>195.1</ms1LowMz><ms2LowMz>110.1</ms2LowMz>
                <retTime>2.5</retTime><collisionEnergy>28</collisionEnergy><fragmentor>100</fragmentor><isPrimary>false</isPrimary>
              </scanElement>
              <scanElement isEnabled="true">
                <compoundName>Caffeine</compoundName><ms1LowMz>195.1</ms1LowMz><ms2LowMz>138.1</ms2LowMz>
                <retTime>2.5</retTime><collisionEnergy>20</collisionEnergy><fragmentor>100</fragmentor><isPrimary>true</isPrimary>
              </scanElement>
              <scanElement isEnabled="true">
                <compoundName>Atrazine-d5</compoundName><ms1LowMz>221.1</ms1LowMz><ms2LowMz>179.1</ms2LowMz>
                <retTime>4.1</retTime><collisionEnergy>16</collisionEnergy><isISTD>true</isISTD>
              </scanElement>
            </scanSegment>
          </timeSegment>
        </method>
        """;

    [Fact]
    public void MassHunterMethodImporterImportsCompoundsOfAcquisitionMethod()
    {
        using var data = new TestData();
        data.MassHunterSample("Run1", "Std 1", MrmMethod);
        IMethodImporter importer = Services.MethodImporterRegistry.Get("AgilentMassHunterDataMethod")!;

        MethodFile method = Assert.Single(importer.FindMethods(data.Folder));
        importer.ReadMethodFile(method);
        ICompound[] compounds = importer.GetCompounds();

        // The method is named after the sample folder Run1.d. Three transitions give two compounds
        // because both Caffeine rows join into one.
        Assert.Equal(("Run1.d", 2, "Ready"), (method.Name, method.CompoundCount, method.Status));
        Assert.Equal(["Caffeine", "Atrazine-d5"], compounds.Select(c => c.Name));
        ICompound caffeine = compounds[0];
        Assert.Equal((2.5, false), (caffeine.Time, caffeine.IsIstd));
        // The primary transition 138.1 becomes the quant signal and is listed first, although it
        // is second in the XML.
        Assert.Equal([(138.1, true, 20.0), (110.1, false, 28.0)],
            caffeine.Signals.Select(s => (s.Mass2, s.IsQuant, s.CollisionEnergy!.Value)));
        // Both Caffeine signals carry the precursor 195.1 and the segment's Positive polarity.
        Assert.All(caffeine.Signals, s => Assert.Equal((195.1, IonPolarity.Positive), (s.Mass1, s.IonPolarity!.Value)));
        Assert.True(compounds[1].IsIstd);
    }

    [Fact]
    public void MethodPickedInsideASampleFolderIsThatSamplesAcquisitionMethod()
    {
        using var data = new TestData();
        data.MassHunterSample("Run1", "Blank");
        // Run1 is written without an acquisition method, and only Run2 has one.
        string run2 = data.MassHunterSample("Run2", "Std 1", MrmMethod);

        // Both the Run2 folder and the qqqacqmethod.xml inside it must load Run2's method.
        foreach (string picked in new[] { run2, Path.Combine(run2, "AcqData", "Method.m", "qqqacqmethod.xml") })
        {
            var method = SuiteFileOrchestration.LoadOrImportMethod(new Batch(), picked);
            // Only analytes not flagged as deleted are counted. A null method makes the name
            // compare fail instead of throwing.
            Assert.Equal(("Run2.d", 2), (method?.Name, method?.AnalyteList.Count(a => !a.IsDeleted)));
        }
    }

    [Fact]
    public void MassHunterMrmTicSumsTheTransitionsAndASampleWithoutIndexHasNone()
    {
        using var data = new TestData();
        double[] rt = [1.0, 1.1, 1.2];
        // The tree's MultipleReaction arm reads 150, 37237, 360 at 1.0, 1.1 and 1.2. The two index
        // series read 20100 and 17137 at the middle time, which add up to 37237.
        data.MassHunterIndexedSample("Mrm", Tree(5, new ScanGroup("MultipleReaction", new Arm("Positive", rt, [150, 37237, 360]))),
            Index(2, [new Cat(0, 0, 0, 2, rt)],
            [
                new Series(0, 300, 150, 20, 130, new Peak(0, 0, 0, [100, 20100, 300])),
                new Series(0, 310, 160, 20, 130, new Peak(0, 0, 0, [50, 17137, 60])),
            ]));
        // This sample folder gets neither file.
        data.MassHunterIndexedSample("NoIndex", null, null);
        var batch = new Batch();
        batch.BatchInfo.DataPath = data.Folder;
        // The test then takes samples[0] as Mrm and samples[1] as NoIndex.
        IReadOnlyList<Sample> samples = Services.LoadSampleDataService.AddSamples(batch);

        // With only the msms flag on, the MRM sample yields a single trace whose apex is 37237 at
        // 1.1.
        SampleTicTrace tic = Assert.Single(SampleTicTraces.Resolve(samples[0], scan: false, sim: false, msms: true));
        Assert.Equal((1.1, 37237), Apex(tic.Points));
        // Even with every kind requested, the sample without index and tree yields no trace.
        Assert.Empty(SampleTicTraces.Resolve(samples[1], scan: true, sim: true, msms: true));
    }

    [Fact]
    public void ValrebexIntegratorFindsBothPeaksOfSignal()
    {
        IIntegrator integrator = Services.IntegratorRegistry.Get("Valrebex")!;

        PeakValues[] peaks = integrator.Integrate(TestData.Times, TestData.TwoPeaks(1000, 600), string.Empty);

        Assert.Equal(2, peaks.Length);
        // Each peak's span contains its apex, at 3 and at 6 min.
        Assert.InRange(3, peaks[0].BegX, peaks[0].EndX);
        Assert.InRange(6, peaks[1].BegX, peaks[1].EndX);
        // Both Gaussians have a width parameter of 0.05 min, so each detected span stays under 0.6
        // min.
        Assert.True(peaks[0].EndX - peaks[0].BegX < 0.6 && peaks[1].EndX - peaks[1].BegX < 0.6);
        // The baseline ends stay within 9 to 11, around the baseline of 10 and its ripple of 0.5.
        Assert.All(peaks, p => Assert.InRange(p.BegB, 9, 11));
        Assert.All(peaks, p => Assert.InRange(p.EndB, 9, 11));
    }

    [Fact]
    public void ValrebexIntegratorSplitsOverlappingPeaksAtTheirValley()
    {
        IIntegrator integrator = Services.IntegratorRegistry.Get("Valrebex")!;
        // The apexes are 0.25 min apart with width 0.05, so the peaks overlap with a valley
        // between them. There is no sine ripple here.
        double[] ys = TestData.Times.Select(t => 10 + 1000 * Math.Exp(-Math.Pow((t - 3) / 0.05, 2) / 2)
                                                    + 600 * Math.Exp(-Math.Pow((t - 3.25) / 0.05, 2) / 2)).ToArray();

        PeakValues[] peaks = integrator.Integrate(TestData.Times, ys, string.Empty);

        Assert.Equal(2, peaks.Length);
        // The split is one shared point: the first peak ends where the second begins, in the
        // valley between 3.1 and 3.2.
        Assert.Equal(peaks[0].EndX, peaks[1].BegX);
        Assert.InRange(peaks[0].EndX, 3.1, 3.2);
        Assert.Equal(peaks[0].EndB, peaks[1].BegB);
        // An EndB above 20 shows the split drops to the valley height rather than back to the
        // baseline of 10.
        Assert.True(peaks[0].EndB > 20);
    }

    [Fact]
    public void SliceIntegratorLeavesPeaksToTheUser()
    {
        IIntegrator integrator = Services.IntegratorRegistry.Get("Slice")!;

        // The Slice integrator returns no peaks even when the signal clearly has two.
        Assert.Empty(integrator.Integrate(TestData.Times, TestData.TwoPeaks(1000, 600), string.Empty));
    }

    [Fact]
    public void FolderWithoutDataAndEmptySignalGiveNothing()
    {
        using var data = new TestData();
        // Both folders are left empty.
        Directory.CreateDirectory(Path.Combine(data.Folder, "NoMsFile.D"));
        Directory.CreateDirectory(Path.Combine(data.Folder, "NoAcqData.d"));

        // No registered provider reports either folder.
        Assert.All(Services.DataProviderRegistry.All, p => Assert.Empty(((ISampleFinder)p).FindSamples(data.Folder)));
        // Empty time and intensity arrays give no peaks.
        Assert.Empty(Services.IntegratorRegistry.Get("Valrebex")!.Integrate([], [], string.Empty));
        // An unknown add-in name gives null rather than an exception.
        Assert.Null(Services.DataProviderRegistry.Get("NoSuchProvider"));
    }
}
