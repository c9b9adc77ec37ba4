using System.Text;
using Valrebex.Core.Models.Method;

namespace Valrebex.Core.Enums;

/// <summary>Signal names from masses: "195.1 > 138.1" for a transition, "131" for a single ion.</summary>
public static class SigNameLabels
{
    public static string FormatMasses(double mass1, double mass2, Func<double, string> format)
    {
        bool has1 = double.IsFinite(mass1) && mass1 > 0, has2 = double.IsFinite(mass2) && mass2 > 0;
        if (has1 && has2)
            return $"{format(mass1)} > {format(mass2)}";
        return has1 ? format(mass1) : has2 ? format(mass2) : string.Empty;
    }

    public static string FormatChannelMasses(Channel? channel, Func<double, string> format) =>
        channel is null ? string.Empty : FormatMasses(channel.Mass1, channel.Mass2, format);

    /// <summary>A precursor and a product mass make a transition; one mass a SIM ion.</summary>
    public static ChannelDetector InferDetector(double mass1, double mass2) =>
        mass1 > 0 && mass2 > 0 ? ChannelDetector.Primary : ChannelDetector.SIM;
}

/// <summary>Enum values as shown: detectors by their mode names, others in words.</summary>
public static class EnumDisplayFormatting
{
    public static string FormatValue(object? value) => value switch
    {
        null => string.Empty,
        ChannelDetector.Primary => "MS/MS",
        ChannelDetector.SIM => "SIM",
        ChannelDetector.SCAN => "Scan",
        ChannelDetector.None => string.Empty,
        Enum e => Words(e.ToString()),
        _ => value.ToString() ?? string.Empty
    };

    private static string Words(string name)
    {
        var text = new StringBuilder(name.Length + 4);
        for (int i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
                text.Append(' ');
            text.Append(i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]) ? char.ToLowerInvariant(name[i]) : name[i]);
        }

        return text.ToString();
    }
}
