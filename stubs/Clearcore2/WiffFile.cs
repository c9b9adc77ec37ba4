// Stand-in for the vendor's reading of a .wiff file (outside SDK, not served by any registry).
// It does not read real .wiff files: it reads a plain JSON file of its own that stands for one.
//
// File format (UTF-8 JSON, property names in any case; times in minutes, masses in m/z):
// {
//   "samples": [                              one entry a sample; "path.wiff#N" picks samples[N]
//     {
//       "details": {                          the sample's info (SampleInfo)
//         "sampleName": "Std 1", "sampleComment": "", "userName": "", "instrumentName": "",
//         "instrumentSerialNumber": "", "acquisitionMethodName": "", "sampleType": "Unknown",
//         "acquisitionDateTime": "2024-05-01T10:00:00", "dilutionFactor": 1,
//         "vial": "", "rack": "", "plate": ""
//       },
//       "experiments": [                      a sample without experiments has no MS data
//         {
//           "name": "MRM 1", "experimentType": "MRM", "polarity": "Positive",
//           "massRanges": [                   one entry a transition (MRM) or mass range
//             { "name": "Caffeine.1", "q1Mass": 195.1, "q3Mass": 138.1, "expectedRT": 2.5,
//               "rtWindow": 1.0, "compoundDepParameters": { "CE": 25 } }
//           ],
//           "scans": [                        one entry a cycle: its time and one intensity
//             { "time": 0.01, "intensities": [ 120 ] }      for each mass range, in order
//           ]
//         }
//       ]
//     }
//   ]
// }
// Enum values are written by name: sampleType (SampleTypesEnum), experimentType (ExperimentType),
// polarity (MSExperimentInfo.PolarityEnum). Chromatograms are computed from the scans.
using System.Text.Json;
using System.Text.Json.Serialization;
using Clearcore2.Data.DataAccess.SampleData;

namespace Clearcore2.Data;

internal sealed class WiffFile
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public List<WiffSampleRecord> Samples { get; set; } = [];

    public static WiffFile Load(string path)
    {
        using FileStream stream = File.OpenRead(path);
        WiffFile file = JsonSerializer.Deserialize<WiffFile>(stream, Options)
            ?? throw new InvalidDataException(path + " holds no samples.");
        foreach (WiffExperimentRecord experiment in file.Samples.SelectMany(s => s.Experiments))
        {
            if (experiment.Scans.Any(scan => scan.Intensities.Length != experiment.MassRanges.Count))
                throw new InvalidDataException($"{path}: a scan of experiment '{experiment.Name}' does not hold one intensity for each mass range.");
        }

        return file;
    }
}

internal sealed class WiffSampleRecord
{
    public SampleInfo Details { get; set; } = new();
    public List<WiffExperimentRecord> Experiments { get; set; } = [];
}

internal sealed class WiffExperimentRecord
{
    public string Name { get; set; } = string.Empty;
    public ExperimentType ExperimentType { get; set; }
    public MSExperimentInfo.PolarityEnum Polarity { get; set; }
    public List<WiffMassRangeRecord> MassRanges { get; set; } = [];
    public List<WiffScanRecord> Scans { get; set; } = [];
}

internal sealed class WiffMassRangeRecord
{
    public string Name { get; set; } = string.Empty;
    public double Q1Mass { get; set; }
    public double Q3Mass { get; set; }
    public double ExpectedRT { get; set; }
    public double RTWindow { get; set; }
    public Dictionary<string, double> CompoundDepParameters { get; set; } = [];
}

internal sealed class WiffScanRecord
{
    public double Time { get; set; }
    public double[] Intensities { get; set; } = [];
}
