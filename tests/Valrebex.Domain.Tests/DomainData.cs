using Agilent.MassSpectrometry.MSDChem;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.Shared.Core.Types;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Domain.Tests;

/// <summary>
/// A data folder of ChemStation samples (data.ms written with the part's writer) and a TallaNor
/// quantitation method: analyte "Target" on ion 131 (qualifier 132 at 40 %) at 3 min, internal
/// standard "ISTD" on ion 150 at 6 min spiked at 10; levels L1, L2, L3 at 1, 2 and 4.
/// </summary>
internal sealed class DomainData : IDisposable
{
    public static readonly ServiceProvider Services =
        ServiceProvider.Initialize(Path.Combine(AppContext.BaseDirectory, ServiceProvider.AddInsFolderName));

    /// <summary>Run times 0..10 min, one point each 0.02 min.</summary>
    private static readonly double[] Times = Enumerable.Range(0, 501).Select(i => i * 0.02).ToArray();

    /// <summary>Target peak height per unit of concentration; the ISTD peak is always 800 high.</summary>
    public const double HeightPerConcentration = 200;

    public string Folder { get; } = Directory.CreateTempSubdirectory("valrebex-domain-").FullName;

    public string DataFolder => Path.Combine(Folder, "Data");

    public void Dispose() => Directory.Delete(Folder, recursive: true);

    /// <summary>A ChemStation sample named <paramref name="name"/> whose target is at that concentration.</summary>
    public string Sample(string name, double concentration, int minute)
    {
        string folder = Directory.CreateDirectory(Path.Combine(DataFolder, name.Replace(' ', '_') + ".D")).FullName;
        var file = new MSDChemDataMSFile();
        Assert.True(file.OpenWrite(Path.Combine(folder, "data.ms")));
        file.DataName = name;
        double target = HeightPerConcentration * concentration;
        foreach (double t in Times)
            file.AppendSpectrum([131.0, 132.0, 150.0],
                [10 + target * Gauss(t, 3), 10 + 0.4 * target * Gauss(t, 3), 10 + 800 * Gauss(t, 6)], t);
        file.Close(updateHeader: true);
        // The header has no time of its own, so the file time is the acquisition time.
        File.SetLastWriteTime(Path.Combine(folder, "data.ms"), new DateTime(2024, 5, 6, 9, minute, 0));
        return folder;
    }

    private static double Gauss(double t, double apex) => Math.Exp(-Math.Pow((t - apex) / 0.05, 2) / 2);

    /// <summary>The TallaNor quantitation method file.</summary>
    public string MethodFolder()
    {
        string folder = Directory.CreateDirectory(Path.Combine(Folder, "Methods")).FullName;
        File.WriteAllText(Path.Combine(folder, "Assay.quantmethod.xml"), """
            <?xml version="1.0" encoding="utf-8"?>
            <QuantitationDataSet xmlns="Quantitation">
              <Batch><BatchID>1</BatchID><SampleID>1</SampleID></Batch>
              <TargetCompound>
                <BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>1</CompoundID>
                <CompoundName>Target</CompoundName><ISTDFlag>false</ISTDFlag><ISTDCompoundID>2</ISTDCompoundID>
                <RetentionTime>3.0</RetentionTime><LeftRetentionTimeDelta>0.5</LeftRetentionTimeDelta><RightRetentionTimeDelta>0.5</RightRetentionTimeDelta>
                <CurveFit>fitLinear</CurveFit><CurveFitWeight>weightEqual</CurveFitWeight><CurveFitOrigin>originIgnore</CurveFitOrigin>
                <ScanType>SIM</ScanType><MZ>131</MZ>
              </TargetCompound>
              <TargetCompound>
                <BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>2</CompoundID>
                <CompoundName>ISTD</CompoundName><ISTDFlag>true</ISTDFlag><ISTDConcentration>10</ISTDConcentration>
                <RetentionTime>6.0</RetentionTime><LeftRetentionTimeDelta>0.5</LeftRetentionTimeDelta><RightRetentionTimeDelta>0.5</RightRetentionTimeDelta>
                <ScanType>SIM</ScanType><MZ>150</MZ>
              </TargetCompound>
              <TargetQualifier>
                <BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>1</CompoundID><QualifierID>1</QualifierID>
                <MZ>132</MZ><RelativeResponse>40</RelativeResponse><Uncertainty>20</Uncertainty>
              </TargetQualifier>
              <Calibration><BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>1</CompoundID><LevelID>1</LevelID><LevelName>L1</LevelName><LevelConcentration>1</LevelConcentration></Calibration>
              <Calibration><BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>1</CompoundID><LevelID>2</LevelID><LevelName>L2</LevelName><LevelConcentration>2</LevelConcentration></Calibration>
              <Calibration><BatchID>1</BatchID><SampleID>1</SampleID><CompoundID>1</CompoundID><LevelID>3</LevelID><LevelName>L3</LevelName><LevelConcentration>4</LevelConcentration></Calibration>
            </QuantitationDataSet>
            """);
        return folder;
    }

    /// <summary>
    /// A batch as the program builds it: the method imported through its importer, the rules that
    /// read "Cal L1" as a calibration sample at dose L1, and the samples the data providers find:
    /// three calibration levels and an unknown at concentration 3.
    /// </summary>
    public Batch BuildBatch(bool process = true)
    {
        Sample("Cal L1", 1, 0);
        Sample("Cal L2", 2, 10);
        Sample("Cal L3", 4, 20);
        Sample("Unknown 1", 3, 30);

        var batch = new Batch();
        batch.BatchInfo.DataPath = DataFolder;
        ApplicationContext.SetBatch(batch);
        MethodFile methodFile = Assert.Single(Services.MethodImportService.FindMethods(MethodFolder()));
        MethodModel method = Services.MethodImportService.ImportMethod(batch, methodFile);
        AddRule(method, SampleExtractionTarget.SampleType, @"^Cal\b", "Calibration");
        AddRule(method, SampleExtractionTarget.Dose, @"^Cal\s+(L\d+)", "$1");
        Services.LoadSampleDataService.AddSamples(batch);
        if (process)
            Services.BatchProcessingService.ProcessBatch(batch.Samples,
                Valrebex.Services.Interfaces.BatchProcessingPipelines.ProcessingStepsOnly(Valrebex.Services.Interfaces.BatchProcessingPipelines.GetSignalsAnalysis));
        return batch;
    }

    public static MethodSampleExtraction AddRule(MethodModel method, SampleExtractionTarget target, string regex, string value) =>
        new(method.SampleExtractionList)
        {
            Target = target,
            Source = SampleExtractionSource.SampleName,
            RegEx = regex,
            Value = value,
            SortOrder = method.SampleExtractionList.Count
        };
}
