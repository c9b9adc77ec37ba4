/*
 * Round-trips spectra through the MS file reader and writer. Each test writes a file with
 * MSDChemDataMSFile opened by OpenWrite, appends spectra, and closes it with updateHeader so the
 * header counts and ranges are stored. It then reopens the file with OpenRead and checks what
 * comes back. Files live under a per-instance temporary folder that Dispose removes, and NewPath
 * gives every file its own unique name. The tests pin down header fields, value packing, TIC
 * selection by time, snapshots, guided writes and the refusals of open and append.
 */
using Agilent.MassSpectrometry.MSDChem;

namespace AgilentMassSpectrometryMSDChem.Tests;

public sealed class DataMsFileTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("msdchem-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    string NewPath() => Path.Combine(_root, Guid.NewGuid().ToString("N") + ".ms");

    /// <summary>
    /// Opens an existing file for reading and fails the test at once if OpenRead returns false, so
    /// later assertions never run against an unopened reader.
    /// </summary>
    static MSDChemDataMSFile Read(string path)
    {
        var file = new MSDChemDataMSFile();
        Assert.True(file.OpenRead(path));
        return file;
    }

    /// <summary>
    /// Reads the 1-based spectrum and compares retention time, masses and abundances exactly; the
    /// second out value is ignored.
    /// </summary>
    static void AssertSpectrum(MSDChemDataMSFile file, int index1Based, double rt, double[] mz, double[] y)
    {
        file.GetSpectrumByIndex1Based(index1Based, out double readRt, out _, out double[] readMz, out double[] readY);
        Assert.Equal(rt, readRt);
        Assert.Equal(mz, readMz);
        Assert.Equal(y, readY);
    }

    [Fact]
    public void Written_spectra_read_back_with_their_total_ion_chromatogram()
    {
        string path = NewPath();
        var writer = new MSDChemDataMSFile(bUseExtendedHeader: true);
        Assert.True(writer.OpenWrite(path));
        writer.DataName = "Sample 1";
        writer.Operator = "Ann";
        writer.AcqDateTime = new DateTime(2024, 3, 5, 14, 7, 9);
        writer.AppendSpectrum([50.0, 78.05, 91.0], [100, 2500, 12000], 1.5);
        writer.AppendSpectrum([51.0, 77.0], [300f, 400f], 1.6);
        writer.Close(updateHeader: true);

        MSDChemDataMSFile file = Read(path);
        Assert.True(file.UsesExtendedHeaderFormat);
        // The extended header keeps the full name and operator; two appended spectra give a count
        // of 2.
        Assert.Equal(("Sample 1", "Ann", 2), (file.DataName, file.Operator, file.NumberOfSpectra));
        // The written local DateTime comes back from the extended header marked as UTC, with the
        // same clock values.
        Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9, DateTimeKind.Utc), file.GetExtendedHeaderTime());
        // The same moment in the short text form: 14:07 becomes "02:07 pm" with a two-digit year.
        Assert.Equal("05 Mar 24  02:07 pm", file.GetStandardHeaderTime());
        AssertSpectrum(file, 1, 1.5, [50.0, 78.05, 91.0], [100, 2500, 12000]);
        AssertSpectrum(file, 2, 1.6, [51.0, 77.0], [300, 400]);

        // With both time bounds at 0 the test expects every point; each TIC value is the abundance
        // sum of one spectrum, 100 + 2500 + 12000 = 14600 and 300 + 400 = 700.
        file.GetTotalIonByTime(0, 0, out List<double> times, out List<double> tic);
        Assert.Equal([1.5, 1.6], times);
        Assert.Equal([14600d, 700], tic);
        file.Close();
    }

    [Fact]
    public void Abundances_pack_into_sixteen_bits_and_masses_into_twentieths()
    {
        string path = NewPath();
        var writer = new MSDChemDataMSFile();
        Assert.True(writer.OpenWrite(path));
        // Mass 78.03 is 1560.6 twentieths, which rounds to 1561 and reads back as 78.05; the other
        // masses are whole twentieths already.
        writer.AppendSpectrum([10, 20, 30, 40, 50, 60, 78.03], [-5, 16383, 16385, 131065, 2_000_000, 9_000_000, 1], 2.0);
        writer.Close(updateHeader: true);

        MSDChemDataMSFile file = Read(path);
        // Expected abundances: -5 becomes 0, 16383 survives exactly, 16385 drops to 16384, and
        // 9,000,000 is capped at 8,388,096 (16383 × 512); larger values lose their low bits.
        AssertSpectrum(file, 1, 2.0, [10, 20, 30, 40, 50, 60, 78.05], [0, 16383, 16384, 131008, 1_999_872, 8_388_096, 1]);
        file.Close();
    }

    [Fact]
    public void Classic_header_file_reads_its_names_and_selects_tic_points_by_time()
    {
        string path = NewPath();
        var writer = new MSDChemDataMSFile();
        Assert.True(writer.OpenWrite(path));
        writer.DataName = new string('d', 70);
        writer.MiscInfo = "misc";
        foreach (double rt in new[] { 1.0, 2.0, 3.0, 4.0 })
            writer.AppendSpectrum([100.0], [rt * 10], rt);
        Assert.Equal((1.0, 4.0), (writer.MinimumRetentionTime, writer.MaximumRetentionTime));
        writer.Close(updateHeader: true);

        MSDChemDataMSFile file = Read(path);
        // Without the constructor flag the writer uses the classic header.
        Assert.False(file.UsesExtendedHeaderFormat);
        // The classic header keeps only 61 of the 70 name characters.
        Assert.Equal((new string('d', 61), "misc", 4), (file.DataName, file.MiscInfo, file.NumberOfSpectra));
        Assert.Equal((1.0, 4.0), (file.MinimumRetentionTime, file.MaximumRetentionTime));

        // Both bounds are inclusive here: 2.0 and 3.0 are kept, 1.0 and 4.0 are not; each TIC is
        // rt × 10 from the single peak.
        file.GetTotalIonByTime(2.0, 3.0, out List<double> times, out List<double> tic);
        Assert.Equal([2.0, 3.0], times);
        Assert.Equal([20d, 30], tic);
        // Only 4 spectra exist, so 1-based index 5 is out of range.
        Assert.Throws<IndexOutOfRangeException>(() => file.GetSpectrumByIndex1Based(5, out double _));
        file.Close();
    }

    [Fact]
    public void Snapshot_gives_a_readable_copy_while_writing_goes_on()
    {
        string path = NewPath(), copy = NewPath();
        var writer = new MSDChemDataMSFile(true);
        Assert.True(writer.OpenWrite(path));
        writer.AppendSpectrum([100.0], [10.0], 1.0);
        // The copy holds the state as of this call, so the spectrum appended afterwards is only in
        // the original.
        writer.Snapshot(copy);
        writer.AppendSpectrum([101.0], [20.0], 2.0);
        writer.Close(updateHeader: true);

        MSDChemDataMSFile snapshot = Read(copy);
        Assert.Equal(1, snapshot.NumberOfSpectra);
        snapshot.Close();
        MSDChemDataMSFile file = Read(path);
        Assert.Equal(2, file.NumberOfSpectra);
        AssertSpectrum(file, 2, 2.0, [101.0], [20]);
        file.Close();
    }

    [Fact]
    public void A_file_opened_from_a_guide_counts_only_its_own_spectra()
    {
        string guidePath = NewPath(), path = NewPath();
        var guideWriter = new MSDChemDataMSFile(true);
        Assert.True(guideWriter.OpenWrite(guidePath));
        guideWriter.AppendSpectrum([100.0], [10.0], 1.0);
        guideWriter.AppendSpectrum([101.0], [20.0], 2.0);
        guideWriter.Close(updateHeader: true);
        MSDChemDataMSFile guide = Read(guidePath);

        var writer = new MSDChemDataMSFile();
        // The guide file's two spectra must not count toward this file; only the one appended here
        // does.
        Assert.True(writer.OpenWrite(path, guide));
        writer.AppendSpectrum([102.0], [30.0], 3.0);
        writer.Close(updateHeader: true);
        guide.Close();

        MSDChemDataMSFile file = Read(path);
        Assert.Equal(1, file.NumberOfSpectra);
        AssertSpectrum(file, 1, 3.0, [102.0], [30]);
        file.Close();
    }

    [Fact]
    public void Opening_and_appending_refuse_what_they_cannot_do()
    {
        string path = NewPath();
        // Reading a file that does not exist yet is refused.
        Assert.False(new MSDChemDataMSFile().OpenRead(path));

        var writer = new MSDChemDataMSFile();
        Assert.True(writer.OpenWrite(path));
        // A second writer cannot open a path that is already open for writing.
        Assert.False(new MSDChemDataMSFile().OpenWrite(path));
        // Two masses but one abundance: this append is ignored, so only the next one counts.
        writer.AppendSpectrum([100.0, 101.0], [10.0], 1.0);
        writer.AppendSpectrum([100.0], [10.0], 1.0);
        Assert.Equal(1, writer.NumberOfSpectra);
        writer.Close(updateHeader: true);
    }
}
