namespace AgilentCSData;

/// <summary>
/// The run settings that a ChemStation sample folder keeps in PRE_POST.INI: sections of
/// "key=value" lines.
/// </summary>
public sealed class PrePostIni
{
    public const string FileName = "PRE_POST.INI";

    private readonly List<KeyValuePair<string, string>> _entries;

    private PrePostIni(List<KeyValuePair<string, string>> entries) => _entries = entries;

    /// <summary>Null when the folder has no such file (any case) or it cannot be read.</summary>
    public static PrePostIni? TryLoad(string dataFilePath)
    {
        try
        {
            string? path = Directory.Exists(dataFilePath)
                ? Directory.EnumerateFiles(dataFilePath)
                    .FirstOrDefault(f => Path.GetFileName(f).Equals(FileName, StringComparison.OrdinalIgnoreCase))
                : null;
            if (path is null)
                return null;

            var entries = new List<KeyValuePair<string, string>>();
            foreach (string line in File.ReadLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.TrimStart().StartsWith(';'))
                    entries.Add(new(line[..eq].Trim(), line[(eq + 1)..].Trim()));
            }
            return new PrePostIni(entries);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The acquisition mode that the settings name, read from the first entry whose key speaks of
    /// a mode and whose value names SIM and/or scan; null when none does.
    /// </summary>
    public ChemStationAcquisitionMode? DetectModeWhenOnlyDataMsExists()
    {
        foreach (var (key, value) in _entries)
        {
            if (!key.Contains("mode", StringComparison.OrdinalIgnoreCase))
                continue;
            bool sim = value.Contains("SIM", StringComparison.OrdinalIgnoreCase);
            bool scan = value.Contains("Scan", StringComparison.OrdinalIgnoreCase);
            if (sim || scan)
                return sim && scan ? ChemStationAcquisitionMode.ScanAndSim
                    : sim ? ChemStationAcquisitionMode.Sim : ChemStationAcquisitionMode.Scan;
        }
        return null;
    }
}
