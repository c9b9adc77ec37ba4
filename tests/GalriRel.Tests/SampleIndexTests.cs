/*
 * Tests for SampleIndex, which reads sample folders built on disk from the SampleFiles byte
 * builders. Sample lays out a ".d" folder with an AcqData subfolder holding MSTree2.bin and,
 * optionally, MSIndex.bin. Chromatograms are pulled out with ChromRequest windows on polarity,
 * precursor, product, collision energy and time, and spectra with SpectrumRequest. The expected
 * arrays are traced by hand from the intensities and times given to the builders. Among the cases:
 * a tree file that fails to open is rejected, while a broken MSIndex.bin only leaves MRM
 * unavailable.
 */
using static GalriRel.Tests.SampleFiles;

namespace GalriRel.Tests;

public sealed class SampleIndexTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("galrirel-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// Retention times shared by the scan arm and the single-catalog overlays, one per cycle 0..3.
    /// </summary>
    static readonly double[] Rt = [1.0, 1.1, 1.2, 1.3];

    // A full-scan arm: TIC plus ions 100 and 150 over one segment of cycles 0..3.
    static readonly ScanGroup ScanArm = new("Scan", new Arm("Positive", Rt, [11, 22, 33, 44],
        new Bin(0, [new Ion(100, new Frame([1, 2, 3, 4], 0)), new Ion(150, new Frame([5, 6, 7, 8], 0))], new Seg(0, Rt))));

    string Sample(byte[]? tree, byte[]? index = null)
    {
        // A fresh GUID-named folder per call, so one test can build several samples side by side.
        string folder = Path.Combine(_root, Guid.NewGuid().ToString("N") + ".d");
        string acq = Directory.CreateDirectory(Path.Combine(folder, "AcqData")).FullName;
        // A null argument means the file is not written at all. An empty array writes an empty
        // file, which is a different case for Exists.
        if (tree is not null) File.WriteAllBytes(Path.Combine(acq, "MSTree2.bin"), tree);
        if (index is not null) File.WriteAllBytes(Path.Combine(acq, "MSIndex.bin"), index);
        return folder;
    }

    static ChromRequest Mrm(double precursor, double product, int polarity = Polarity.Positive)
    {
        ChromRequest q = ChromRequest.Mrm();
        q.Polarity = polarity;
        // Half-widths of 0.5 on both sides, so Mrm(300, 150) accepts precursors from 299.5 to
        // 300.5 and products from 149.5 to 150.5.
        q.Precursor = Window.Around(precursor, .5, .5);
        q.Product = Window.Around(product, .5, .5);
        return q;
    }

    [Fact]
    public void Extracts_mrm_and_scan_chromatograms_from_the_sample_files()
    {
        string folder = Sample(Tree(5, ScanArm), Index(2,
            [new Cat(0, 0, 0, 3, Rt)],
            [new Series(Polarity.Positive, 300, 150, 20, 130, new Peak(0, 0, 0, [100, 200, 300, 400]))]));

        Assert.True(SampleIndex.Exists(folder));
        SampleIndex index = SampleIndex.Open(folder);
        Assert.True(index.Has(ScanType.Scan) && index.Has(ScanType.Mrm));

        ChromRequest mrm = Mrm(300, 150);
        // The window 1.05..1.25 keeps only the cycles at 1.1 and 1.2, so the MRM series [100, 200,
        // 300, 400] gives 200 and 300.
        mrm.Time = Window.Around(1.15, .1, .1);
        Assert.True(index.TryExtract(mrm, out double[] x, out float[] y));
        Assert.Equal([1.1, 1.2], x);
        Assert.Equal([200f, 300f], y);

        ChromRequest eic = ChromRequest.Scan();
        // Product 99.5..100.5 selects ion 100 of the scan arm, giving its whole frame [1, 2, 3, 4]
        // at every retention time.
        eic.Product = Window.Around(100, .5, .5);
        Assert.True(index.TryExtract(eic, out x, out y));
        Assert.Equal(Rt, x);
        Assert.Equal([1f, 2f, 3f, 4f], y);
    }

    [Fact]
    public void Reads_one_spectrum_per_scan_cycle()
    {
        SampleIndex index = SampleIndex.Open(Sample(Tree(3, ScanArm)));

        Assert.True(index.Spectra(ScanType.Scan, out double[] times, out double[][] mz, out float[][] y));

        Assert.Equal(Rt, times);
        Assert.All(mz, m => Assert.Equal([100d, 150d], m));
        // Cycle 2 holds 3 from ion 100 and 7 from ion 150, listed in m/z order.
        Assert.Equal([3f, 7f], y[2]);
    }

    [Fact]
    public void Open_refuses_a_bad_tree_but_not_a_bad_overlay()
    {
        byte[] good = Tree(5, ScanArm);
        byte[] badMagic = (byte[])good.Clone();
        badMagic[0] = 87;
        byte[] badVersion = (byte[])good.Clone();
        // Bytes 0 and 4 are changed in copies, so each case differs from the good tree in exactly
        // one place.
        badVersion[4] = 6;

        Assert.False(SampleIndex.Exists(Sample(null)));
        // An existing but empty tree file counts as no sample, just like a missing one.
        Assert.False(SampleIndex.Exists(Sample([])));
        Assert.Null(SampleIndex.TryOpen(Sample(badMagic)));
        Assert.Null(SampleIndex.TryOpen(Sample(badVersion)));
        Assert.Null(SampleIndex.TryOpen(Sample(good[..^4])));
        // A tree cut short by 4 bytes gives null from TryOpen, while Open throws
        // InvalidOperationException for the same input.
        Assert.Throws<InvalidOperationException>(() => SampleIndex.Open(Sample(good[..^4])));

        byte[] overlay = Index(2, [new Cat(0, 0, 0, 3, Rt)], [new Series(0, 300, 150, 20, 130, new Peak(0, 0, 0, [1, 2, 3, 4]))]);
        // The overlay cut short by 8 bytes does not stop Open. The sample still opens from the
        // tree, but MRM is reported as absent and MRM extraction fails.
        SampleIndex index = SampleIndex.Open(Sample(good, overlay[..^8]));
        Assert.False(index.Has(ScanType.Mrm));
        Assert.False(index.TryExtract(Mrm(300, 150), out _, out _));
    }

    [Fact]
    public void Tree_trace_sums_the_selected_frames_and_pads_with_tic_times()
    {
        double[] rt = [1.0, 1.1, 1.2];
        // Five TIC times 0.9..1.3 with TIC values 5..9. The two bins have segments on only 1.0,
        // 1.1 and 1.2.
        var arm = new Arm("Negative", [0.9, 1.0, 1.1, 1.2, 1.3], [5, 6, 7, 8, 9],
            new Bin(200, [new Ion(100, new Frame([50, 50, 50], 1))], new Seg(1, rt)),
            new Bin(250, [new Ion(100,
                new Frame([1, 2, 3], 1, Ce: 10),
                new Frame([10, 20, 30], 1, Ce: 20),
                new Frame([7, 9], 0, Cycles: [1, 3], Ce: 20))], new Seg(1, rt)));
        // The group is named SelectedIon, and a Sim request is what reads it below.
        SampleIndex index = SampleIndex.Open(Sample(Tree(1, new ScanGroup("SelectedIon", arm))));

        ChromRequest q = ChromRequest.Sim();
        q.Polarity = Polarity.Negative;
        q.Precursor = Window.Around(250, .5, .5);
        q.Product = Window.Around(100, .5, .5);
        q.CollisionEnergy = Window.Around(20, .5, .5);
        q.Time = Window.FromMinMax(0.85, 1.35);
        Assert.True(index.TryExtract(q, out double[] x, out float[] y));
        Assert.Equal([0.9, 1.0, 1.1, 1.2, 1.3], x);
        // Precursor 250 rules out bin 200, and CE 20 rules out the CE 10 frame. The frame [10, 20,
        // 30] lands on 1.0, 1.1 and 1.2, and [7, 9] on cycles 1 and 3 (1.0 and 1.2). That gives
        // 17, 20 and 39, with 0 padding the TIC times 0.9 and 1.3 that no frame covers.
        Assert.Equal([0f, 17f, 20f, 39f, 0f], y);

        q.Polarity = Polarity.Positive;
        // Only the polarity changes, and the arm is Negative, so nothing matches.
        Assert.False(index.TryExtract(q, out _, out _));

        ChromRequest tic = ChromRequest.Tic(ScanType.Sim);
        tic.Polarity = Polarity.Mixed;
        tic.Time = Window.FromMinMax(1.05, 1.25);
        Assert.True(index.TryExtract(tic, out x, out y));
        Assert.Equal([1.1, 1.2], x);
        // Mixed polarity accepts the Negative arm, and the window 1.05..1.25 keeps the TIC values
        // at 1.1 and 1.2.
        Assert.Equal([7f, 8f], y);
    }

    [Fact]
    public void Overlay_picks_the_closest_transition_and_places_its_points_on_the_catalog_times()
    {
        // The dense catalog maps points 10..14 to times 1.0..1.4. The sparse one lists its points
        // 20, 25 and 30 explicitly against 2.0, 2.5 and 3.0.
        Cat dense = new(0, 0, 10, 14, [1.0, 1.1, 1.2, 1.3, 1.4]);
        Cat sparse = new(0, 1, 20, 30, [2.0, 2.5, 3.0], [20, 25, 30]);
        byte[] overlay = Index(1, [dense, sparse],
            [
                new Series(Polarity.Positive, 300, 150.0, 20, 130, new Peak(0, 0, 12, [5, 6])),
                new Series(Polarity.Positive, 300, 150.3, 20, 130, new Peak(0, 1, 25, [7, 8], Last: 30)),
                new Series(Polarity.Negative, 300, 150.3, 20, 130, new Peak(0, 0, 10, [1, 1, 1, 1, 1])),
                new Series(Polarity.Positive, 400, 160.0, 20, 130, new Peak(9, 9, 0, [1])),
            ],
            [new Sim(0, 88.0, new Peak(0, 0, 10, [3, 3, 3, 3, 3]))]);
        SampleIndex index = SampleIndex.Open(Sample(Tree(5, ScanArm), overlay));

        // The product window 149.75..150.75 holds both 150.0 and 150.3. Since 150.3 is 0.05 away
        // against 0.25, its sparse series is chosen: points 25 and 30 become times 2.5 and 3.0.
        Assert.True(index.TryExtract(Mrm(300, 150.25), out double[] x, out float[] y));
        Assert.Equal([2.5, 3.0], x);
        Assert.Equal([7f, 8f], y);

        ChromRequest narrow = Mrm(300, 150);
        // Narrowing the product to 149.9..150.1 drops 150.3. The 150.0 series then starts at dense
        // point 12, so [5, 6] lands on 1.2 and 1.3.
        narrow.Product = Window.Around(150, .1, .1);
        Assert.True(index.TryExtract(narrow, out x, out y));
        Assert.Equal([1.2, 1.3], x);
        Assert.Equal([5f, 6f], y);

        Assert.True(index.TryExtract(Mrm(300, 150.3, Polarity.Negative), out x, out _));
        // The Negative series starts at dense point 10 with five values, so it covers every dense
        // time.
        Assert.Equal(dense.Times, x);

        ChromRequest otherEnergy = Mrm(300, 150);
        otherEnergy.CollisionEnergy = Window.Around(40, .5, .5);
        // Collision energy 39.5..40.5 excludes every series, which were all given 20.
        Assert.False(index.TryExtract(otherEnergy, out _, out _));

        ChromRequest sim = ChromRequest.Sim();
        sim.Polarity = Polarity.Negative;
        sim.Product = Window.Around(88, .1, .1);
        Assert.True(index.TryExtract(sim, out x, out y));
        Assert.Equal(dense.Times, x);
        Assert.Equal([3f, 3f, 3f, 3f, 3f], y);

        // Four series are listed, and three transitions are expected.
        Assert.Equal(3, index.MrmTransitions().Length);
        Assert.Equal([Polarity.Negative], index.Polarities(ScanType.Sim));
    }

    [Fact]
    public void Averaged_mrm_spectrum_divides_each_transition_by_its_cycles()
    {
        byte[] overlay = Index(2, [new Cat(0, 0, 0, 3, Rt)],
            [
                new Series(Polarity.Positive, 300, 150, 20, 130, new Peak(0, 0, 0, [10, 20, 30, 40])),
                new Series(Polarity.Positive, 300, 160, 20, 130, new Peak(0, 0, 0, [2, 4, 6, 8])),
            ]);
        SampleIndex index = SampleIndex.Open(Sample(Tree(5, ScanArm), overlay));

        var request = new SpectrumRequest { ScanType = ScanType.Mrm, Time = Window.FromMinMax(0.95, 1.35), Average = true };
        Assert.True(index.TryExtract(request, out double[] mz, out float[] y));
        Assert.Equal([150d, 160d], mz);
        // The time window covers all four cycles, so averaging gives (10+20+30+40)/4 = 25 for 150
        // and (2+4+6+8)/4 = 5 for 160.
        Assert.Equal([25f, 5f], y);
    }

    [Fact]
    public void Sim_spectrum_of_one_polarity_leaves_out_the_other_polarity()
    {
        byte[] overlay = Index(2, [new Cat(0, 0, 0, 3, Rt)], [],
            [new Sim(0, 88, new Peak(0, 0, 0, [1, 2, 3, 4])), new Sim(1, 99, new Peak(0, 0, 0, [5, 6, 7, 8]))]);
        SampleIndex index = SampleIndex.Open(Sample(Tree(5, ScanArm), overlay));

        var request = new SpectrumRequest { ScanType = ScanType.Sim, Polarity = Polarity.Negative, Time = Window.FromMinMax(0.95, 1.35) };
        Assert.True(index.TryExtract(request, out double[] mz, out float[] y));
        Assert.Equal([88d], mz);
        // Only the 88 entry is kept, and without Average its four points sum to 1+2+3+4 = 10.
        Assert.Equal([10f], y);
    }
}
