using System;
using System.Collections.Generic;

namespace Fast.Config;

public static partial class SampleConfigGenerator
{
    /// <summary>
    /// Builds the full-title translation table, keyed by resource name, with one ExtraPack per key.
    /// Keys without an entry fall back to the English text in ExtraTitle.
    /// </summary>
    private static Dictionary<string, ExtraPack> BuildExtra()
    {
        var packs = new Dictionary<string, ExtraPack>(StringComparer.Ordinal);
        AddQnPacks(packs, true);
        return packs;
    }
}
