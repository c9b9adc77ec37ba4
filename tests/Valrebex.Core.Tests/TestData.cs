using Agilent.MassSpectrometry.MSDChem;

namespace Valrebex.Core.Tests;

/// <summary>Writes the data folders that the add-ins read, into a fresh temporary folder.</summary>
internal sealed class TestData : IDisposable
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("valrebex-addins-").FullName;

    public void Dispose() => Directory.Delete(Folder, recursive: true);

    /// <summary>Run times 0..10 min, one point each 0.02 min.</summary>
    public static double[] Times { get; } = Enumerable.Range(0, 501).Select(i => i * 0.02).ToArray();

    /// <summary>Baseline 10 with a Gaussian peak of the given height at 3 min and another at 6 min.</summary>
    public static double[] TwoPeaks(double firstHeight, double secondHeight) =>
        Times.Select(t => 10 + firstHeight * Gauss(t, 3) + secondHeight * Gauss(t, 6)
                          + 0.5 * Math.Sin(t * 37)).ToArray();

    private static double Gauss(double t, double apex) => Math.Exp(-Math.Pow((t - apex) / 0.05, 2) / 2);

    /// <summary>A ChemStation sample folder whose data.ms holds ion 131 with both peaks and ion 69 flat.</summary>
    public string ChemStationSample(string name)
    {
        string folder = Directory.CreateDirectory(Path.Combine(Folder, name + ".D")).FullName;
        double[] ion131 = TwoPeaks(1000, 600);
        var file = new MSDChemDataMSFile();
        Assert.True(file.OpenWrite(Path.Combine(folder, "data.ms")));
        for (int i = 0; i < Times.Length; i++)
            file.AppendSpectrum([69.0, 131.0], [50.0, ion131[i]], Times[i]);
        file.Close(updateHeader: true);
        return folder;
    }

    /// <summary>
    /// A ChemStation SIM sample (dataSim.ms): ions 69 and 131 are monitored before 5 min, ions 69
    /// and 100 after, so ion 131 has no acquired point after 5 min.
    /// </summary>
    public string ChemStationSimSample(string name)
    {
        string folder = Directory.CreateDirectory(Path.Combine(Folder, name + ".D")).FullName;
        var file = new MSDChemDataMSFile();
        Assert.True(file.OpenWrite(Path.Combine(folder, "dataSim.ms")));
        foreach (double t in Times)
            file.AppendSpectrum(t < 5 ? [69.0, 131.0] : [69.0, 100.0], [50.0, 80.0], t,
                SpectralRecordType.SIMspectrum, 0);
        file.Close(updateHeader: true);
        return folder;
    }

    /// <summary>
    /// A MassHunter sample folder: a scan index (AcqData/MSTree2.bin, positive ions 131 with both
    /// peaks and 69 flat), its sample_info.xml and, when given, an acquisition method.
    /// </summary>
    public string MassHunterSample(string name, string sampleName, string? acquisitionMethodXml = null,
        string? sequenceXml = null)
    {
        string folder = Path.Combine(Folder, name + ".d");
        string acqData = Directory.CreateDirectory(Path.Combine(folder, "AcqData")).FullName;
        WriteScanTree(Path.Combine(acqData, "MSTree2.bin"),
            [(69.0, Times.Select(_ => 50f).ToArray()), (131.0, TwoPeaks(1000, 600).Select(y => (float)y).ToArray())]);
        File.WriteAllText(Path.Combine(acqData, "sample_info.xml"), $"""
            <?xml version="1.0" encoding="utf-8"?>
            <SampleInfo>
              <Version>1</Version>
              <Field><Name>Sample Name</Name><Value>{sampleName}</Value><FieldType>SystemDefined</FieldType></Field>
              <Field><Name>Sample Type</Name><Value>Calibration</Value><FieldType>SystemDefined</FieldType></Field>
              <Field><Name>Dilution</Name><Value>2.5</Value><FieldType>SystemDefined</FieldType></Field>
              <Field><Name>Batch</Name><Value>B7</Value><FieldType>UserDefined</FieldType></Field>
            </SampleInfo>
            """);
        if (sequenceXml is not null)
            File.WriteAllText(Path.Combine(acqData, "sequence.xml"), sequenceXml);
        if (acquisitionMethodXml is not null)
        {
            string method = Directory.CreateDirectory(Path.Combine(acqData, "Method.m")).FullName;
            File.WriteAllText(Path.Combine(method, "qqqacqmethod.xml"), acquisitionMethodXml);
        }
        return folder;
    }

    /// <summary>A MassHunter sample folder holding the given AcqData/MSTree2.bin and MSIndex.bin (none when null).</summary>
    public string MassHunterIndexedSample(string name, byte[]? tree, byte[]? index)
    {
        string acqData = Directory.CreateDirectory(Path.Combine(Folder, name + ".d", "AcqData")).FullName;
        if (tree is not null) File.WriteAllBytes(Path.Combine(acqData, "MSTree2.bin"), tree);
        if (index is not null) File.WriteAllBytes(Path.Combine(acqData, "MSIndex.bin"), index);
        return Path.GetDirectoryName(acqData)!;
    }

    /// <summary>MSTree2.bin, version 1: one positive scan arm, one unselected bin, one frame an ion.</summary>
    private static void WriteScanTree(string path, (double Mz, float[] Y)[] ions)
    {
        using var w = new BinaryWriter(File.Create(path));
        w.Write(86);
        w.Write(1);
        w.Write(""); w.Write(""); w.Write("");
        w.Write(new byte[16]);
        w.Write(1);            // scan types
        w.Write("Scan");
        w.Write(1);            // arms
        w.Write("Positive");
        w.Write(Times.Length); // total ion trace
        foreach (double t in Times) w.Write(t);
        for (int i = 0; i < Times.Length; i++) w.Write(ions.Sum(ion => ion.Y[i]));
        w.Write(1);            // bins
        w.Write(0.0);          // unselected
        w.Write(ions.Length);
        foreach (var (mz, y) in ions)
        {
            w.Write(mz);
            w.Write(1);        // frames
            w.Write(0.0); w.Write(0.0);
            w.Write(y.Length);
            foreach (float v in y) w.Write(v);
            w.Write((byte)1);  // dense
            w.Write(0); w.Write(y.Length - 1);
        }
        w.Write(1);            // segments
        w.Write(Times.Length);
        w.Write(0);
        foreach (double t in Times) w.Write(t);
    }
}
