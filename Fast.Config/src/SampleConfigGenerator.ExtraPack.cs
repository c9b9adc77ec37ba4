namespace Fast.Config;

/// <summary>Generates the bundled sample config workbooks.</summary>
public static partial class SampleConfigGenerator
{
    private readonly partial record struct ExtraPack(string? De, string? Fr, string? Es, string? It, string? ZhHans, string? ZhHant);
}
