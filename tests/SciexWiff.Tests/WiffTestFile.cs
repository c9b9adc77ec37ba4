using System.Text.Json;

namespace SciexWiff.Tests;

/// <summary>
/// Writes Batch.wiff, in the JSON form that the Clearcore2 stand-in reads, into a fresh temporary
/// folder: two samples, a positive MRM experiment with two transitions of Caffeine and a negative
/// one with its internal standard; the second sample also holds a Q1 scan experiment.
/// </summary>
internal sealed class WiffTestFile : IDisposable
{
    public sealed record Transition(string Name, double Q1, double Q3, double Rt, double Window, double Ce);

    public static Transition[] Transitions { get; } =
    [
        new("Caffeine.2", 195.1, 110.1, 2.0, 1.0, 35),
        new("Caffeine.1", 195.1, 138.1, 2.0, 1.0, 25),
        new("Caffeine-13C3", 198.1, 140.1, 3.0, 0, -25),
    ];

    /// <summary>Run times 0..5 min, one scan each 0.05 min.</summary>
    public static double[] Times { get; } = Enumerable.Range(0, 101).Select(i => Math.Round(i * 0.05, 2)).ToArray();

    /// <summary>Baseline by transition, and a Gaussian peak at its retention time whose height grows with the sample.</summary>
    public static double Response(int sample, int transition, double t) =>
        10 * (transition + 1) + 1000 * (sample + 1) * Math.Exp(-Math.Pow((t - Transitions[transition].Rt) / 0.1, 2) / 2);

    /// <summary>The constant intensity of the second sample's Q1 scan.</summary>
    public const double ScanIntensity = 5;

    public string Folder { get; } = Directory.CreateTempSubdirectory("valrebex-wiff-").FullName;

    public string WiffPath => Path.Combine(Folder, "Batch.wiff");

    public WiffTestFile()
    {
        var samples = new[]
        {
            new { details = Details("Std 1", "ClibrationStandard", 2, vial: "", rack: "R1", plate: ""), experiments = Experiments(0, withScan: false) },
            new { details = Details("QC 1", "QualityCOntrol", 0, vial: "V7", rack: "R1", plate: "P2"), experiments = Experiments(1, withScan: true) },
        };
        File.WriteAllText(WiffPath, JsonSerializer.Serialize(new { samples }));
    }

    public void Dispose() => Directory.Delete(Folder, recursive: true);

    private static object Details(string name, string type, double dilution, string vial, string rack, string plate) => new
    {
        sampleName = name,
        sampleComment = "comment of " + name,
        sampleType = type,
        userName = "analyst",
        instrumentName = "QTRAP",
        instrumentSerialNumber = "SN123",
        acquisitionMethodName = "caffeine.dam",
        acquisitionDateTime = new DateTime(2024, 5, 1, 10, 30, 0),
        dilutionFactor = dilution,
        vial,
        rack,
        plate,
    };

    private static object[] Experiments(int sample, bool withScan)
    {
        var experiments = new List<object>
        {
            Mrm(sample, "MRM positive", "Positive", 0, 1),
            Mrm(sample, "MRM negative", "Negative", 2),
        };
        if (withScan)
        {
            experiments.Add(new
            {
                name = "Q1 scan",
                experimentType = "Q1Scan",
                polarity = "Positive",
                massRanges = new[] { new { name = "Q1 100-400" } },
                scans = Times.Select(t => new { time = t, intensities = new[] { ScanIntensity } }),
            });
        }

        return experiments.ToArray();
    }

    private static object Mrm(int sample, string name, string polarity, params int[] transitions) => new
    {
        name,
        experimentType = "MRM",
        polarity,
        massRanges = transitions.Select(i => Transitions[i]).Select(t => new
        {
            name = t.Name,
            q1Mass = t.Q1,
            q3Mass = t.Q3,
            expectedRT = t.Rt,
            rtWindow = t.Window,
            compoundDepParameters = new Dictionary<string, double> { ["CE"] = t.Ce },
        }),
        scans = Times.Select(t => new { time = t, intensities = transitions.Select(i => Response(sample, i, t)) }),
    };
}
