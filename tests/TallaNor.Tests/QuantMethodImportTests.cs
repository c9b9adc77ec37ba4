/*
 * Runs the TallaNor method importer, loaded from the add-ins folder beside the test binaries,
 * against quantitation XML written into a temporary folder that Dispose deletes. Each test keeps
 * the same order: FindMethods on a folder, ReadMethodFile on one found method, then GetCompounds
 * for what that read produced. The shared XML holds three TargetCompound rows, one qualifier and
 * two calibration levels. The tests check how these rows join into two compounds with signals,
 * levels, curve settings and an extra quant slice.
 */
using Valrebex.Services;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;

namespace TallaNor.Tests;

public sealed class QuantMethodImportTests : IDisposable
{
    // Two compounds, the internal standard and a target that names it, an "Atrazine RA" row that
    // belongs to the target, a qualifier of the target and two calibration levels of the target.
    private const string QuantMethodXml = """
        <?xml version="1.0" encoding="utf-8"?>
        <QuantitationDataSet xmlns="Quantitation">
          <Batch><BatchID>1</BatchID><SampleID>1</SampleID></Batch>
          <TargetCompound>
            <BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>1</CompoundID>
            <CompoundName>Atrazine</CompoundName><CompoundGroup>Triazines</CompoundGroup>
            <ISTDFlag>false</ISTDFlag><ISTDCompoundID>2</ISTDCompoundID>
            <RetentionTime>5.12</RetentionTime><LeftRetentionTimeDelta>0.3</LeftRetentionTimeDelta><RightRetentionTimeDelta>0.4</RightRetentionTimeDelta>
            <CurveFit>fitQuadratic</CurveFit><CurveFitWeight>weightOneOverX</CurveFitWeight><CurveFitOrigin>originForce</CurveFitOrigin>
            <LimitOfDetection>0.01</LimitOfDetection><LimitOfQuantitation>0.05</LimitOfQuantitation>
            <ScanType>MRM</ScanType><SignalName>216.1 -&gt; 174.1</SignalName><SelectedMZ>216.1</SelectedMZ><MZ>174.1</MZ>
            <CollisionEnergy>15</CollisionEnergy><FragmentorVoltage>110</FragmentorVoltage><IonPolarity>Positive</IonPolarity>
          </TargetCompound>
          <TargetCompound>
            <BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>2</CompoundID>
            <CompoundName>Atrazine-d5</CompoundName><ISTDFlag>true</ISTDFlag><ISTDConcentration>50</ISTDConcentration>
            <RetentionTime>5.10</RetentionTime><ScanType>MRM</ScanType><SelectedMZ>221.1</SelectedMZ><MZ>179.1</MZ>
          </TargetCompound>
          <TargetCompound>
            <BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>3</CompoundID>
            <CompoundName>Atrazine RA</CompoundName><ISTDFlag>false</ISTDFlag><ISTDCompoundID>2</ISTDCompoundID>
            <RetentionTime>5.12</RetentionTime><ScanType>MRM</ScanType><SelectedMZ>216.1</SelectedMZ><MZ>68</MZ>
          </TargetCompound>
          <TargetQualifier>
            <BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>1</CompoundID><QualifierID>1</QualifierID>
            <QualifierName>216.1 -&gt; 96</QualifierName><SelectedMZ>216.1</SelectedMZ><MZ>96</MZ>
            <RelativeResponse>45.5</RelativeResponse><Uncertainty>20</Uncertainty>
          </TargetQualifier>
          <Calibration>
            <BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>1</CompoundID><LevelID>1</LevelID>
            <LevelName>L1</LevelName><LevelConcentration>1</LevelConcentration>
          </Calibration>
          <Calibration>
            <BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>1</CompoundID><LevelID>2</LevelID>
            <LevelName>L2</LevelName><LevelConcentration>10</LevelConcentration>
          </Calibration>
        </QuantitationDataSet>
        """;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own fresh folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("tallanor-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private static IMethodImporter Importer()
    {
        // The service provider is initialized anew on each call from the AddIns folder next to the
        // test assembly. A missing TallaNor add-in fails the test with a readable message.
        var services = ServiceProvider.Initialize(Path.Combine(AppContext.BaseDirectory, ServiceProvider.AddInsFolderName));
        return services.MethodImporterRegistry.Get("TallaNor")
               ?? throw new InvalidOperationException("TallaNor was not found in the add-ins folder.");
    }

    [Fact]
    public void QuantMethodImportsCompoundsWithSignalsLevelsAndCurveSettings()
    {
        // The method is found in two forms. One is a Pest.M folder holding
        // DaMethod/Quant/quantitative.xml, and the other is a file named Screen.quantmethod.xml.
        // Each is named without its suffix.
        string quantFolder = Directory.CreateDirectory(Path.Combine(_folder, "Pest.M", "DaMethod", "Quant")).FullName;
        File.WriteAllText(Path.Combine(quantFolder, "quantitative.xml"), QuantMethodXml);
        File.WriteAllText(Path.Combine(_folder, "Screen.quantmethod.xml"), QuantMethodXml);
        IMethodImporter importer = Importer();

        var methods = importer.FindMethods(_folder);
        Assert.Equal(["Pest", "Screen"], methods.Select(m => m.Name).Order());
        var pest = methods.Single(m => m.Name == "Pest");
        importer.ReadMethodFile(pest);
        ICompound[] compounds = importer.GetCompounds();

        Assert.True(pest.ReadDone);
        // Three TargetCompound rows give two compounds because the Atrazine RA row is folded into
        // Atrazine.
        Assert.Equal(2, pest.CompoundCount);
        // The internal standard comes first, although its row is second in the file.
        Assert.Equal(["Atrazine-d5", "Atrazine"], compounds.Select(c => c.Name));
        ICompound istd = compounds[0], atrazine = compounds[1];
        Assert.True(istd.IsIstd);
        Assert.Equal(50, istd.IstdConcentration);
        // ISTDCompoundID 2 resolves to the same compound object, not to a copy.
        Assert.Same(istd, atrazine.Istd);
        // CompoundGroup becomes Group. LeftRetentionTimeDelta 0.3 becomes a BeginOffset of -0.3,
        // while the right delta 0.4 stays positive.
        Assert.Equal(("Triazines", 5.12, -0.3, 0.4), (atrazine.Group, atrazine.Time, atrazine.BeginOffset, atrazine.EndOffset));
        // fitQuadratic, weightOneOverX and originForce map to the Quadratic, OneOverX and Force
        // enum values.
        Assert.Equal((CurveFit.Quadratic, CurveWeight.OneOverX, CurveOrigin.Force), (atrazine.CurveFit, atrazine.CurveWeight, atrazine.CurveOrigin));
        // LimitOfDetection 0.01 maps to ConcentrationLowerLimit, and LimitOfQuantitation 0.05 maps
        // to ConcentrationLowLimit.
        Assert.Equal((0.01, 0.05), (atrazine.ConcentrationLowerLimit, atrazine.ConcentrationLowLimit));
        Assert.Equal([("L1", 1.0), ("L2", 10.0)], atrazine.Levels.Select(l => (l.Name, l.Concentration)));

        Assert.Equal(2, atrazine.Signals.Count);
        ISignal quant = atrazine.Signals[0], qualifier = atrazine.Signals[1];
        // The compound's own transition is the quant signal at 100 percent. Its name is SignalName
        // with the escaped arrow read back as "->", and SelectedMZ and MZ become Mass1 and Mass2.
        Assert.Equal(("216.1 -> 174.1", 216.1, 174.1, 100.0, true), (quant.Name, quant.Mass1, quant.Mass2, quant.Percent, quant.IsQuant));
        Assert.Equal((15.0, 110.0, IonPolarity.Positive), (quant.CollisionEnergy!.Value, quant.FragmentorVoltage!.Value, quant.IonPolarity!.Value));
        // The qualifier row gives the second signal, with RelativeResponse 45.5 as Percent and
        // Uncertainty 20 as Tolerance.
        Assert.Equal(("216.1 -> 96", 216.1, 96.0, 45.5, 20.0, false), (qualifier.Name, qualifier.Mass1, qualifier.Mass2, qualifier.Percent, qualifier.Tolerance, qualifier.IsQuant));
        // The qualifier has no ScanType of its own and takes the compound's.
        Assert.All(atrazine.Signals, s => Assert.Equal(ChromatogramAcquisitionMode.MultipleReaction, s.AcquisitionMode));

        // The "Atrazine RA" row is folded into Atrazine as its RA slice.
        var slice = Assert.Single(Assert.IsAssignableFrom<ICompoundWithAdditionalQuants>(atrazine).AdditionalQuantSlices);
        // The slice keeps the parent's name, takes RA as its key and uses MZ 68 from its own row.
        Assert.Equal(("Atrazine", "RA", 68.0), (slice.Name, slice.QntKey, slice.Signals[0].Mass2));
        // ISTDCompoundID 2 on the RA row links the slice to the same internal standard object.
        Assert.Same(istd, slice.Istd);
    }

    [Fact]
    public void OneOverYSquaredWeightingIsImported()
    {
        string file = Path.Combine(_folder, "Screen.quantmethod.xml");
        // Including the '<' ties the replacement to the end of the CurveFitWeight value.
        File.WriteAllText(file, QuantMethodXml.Replace("weightOneOverX<", "weightOneOverYSquared<"));
        IMethodImporter importer = Importer();

        // Only the Screen file is written here, so exactly one method is found.
        importer.ReadMethodFile(importer.FindMethods(_folder).Single());

        Assert.Equal(CurveWeight.OneOverYSquared, importer.GetCompounds().Single(c => c.Name == "Atrazine").CurveWeight);
    }

    [Fact]
    public void MethodFolderWithoutQuantFileIsNotAMethod()
    {
        // The .M folder has DaMethod but no Quant/quantitative.xml.
        string methodFolder = Directory.CreateDirectory(Path.Combine(_folder, "Empty.M", "DaMethod")).FullName;
        IMethodImporter importer = Importer();

        Assert.Empty(importer.FindMethods(_folder));
        // It is not reported whether the search starts at the temporary folder or at the Empty.M
        // folder itself.
        Assert.Empty(importer.FindMethods(Path.GetDirectoryName(methodFolder)!));
    }
}
