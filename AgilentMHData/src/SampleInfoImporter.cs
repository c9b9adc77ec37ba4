using Valrebex.Shared.Core.Types;

namespace AgilentMHData;

/// <summary>Carries sample details that have no field of their own onto the sample.</summary>
public static class SampleInfoImporter
{
    /// <summary>
    /// Writes the user-defined fields into <see cref="SampleFile.SampleInfo"/> as "Name=Value" pairs
    /// separated by "; ", where import rules can match them; no fields leave it unchanged.
    /// </summary>
    public static void ApplyUserDefined(SampleFile sampleFile, IReadOnlyList<KeyValuePair<string, string>> userDefined)
    {
        if (userDefined.Count == 0)
            return;
        sampleFile.SampleInfo = string.Join("; ", userDefined.Select(f => f.Key + "=" + f.Value));
    }
}
