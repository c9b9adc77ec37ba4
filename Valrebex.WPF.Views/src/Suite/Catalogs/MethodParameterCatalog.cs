namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Display definitions of the method's general parameters, by parameter name.</summary>
internal static class MethodParameterCatalog
{
	public sealed record MethodParameterDefinition(string Name, string Title);

	private static readonly Dictionary<string, MethodParameterDefinition> Definitions = new[]
	{
		new MethodParameterDefinition("UseResultConcentrationMax", "Limit result concentration"),
		new MethodParameterDefinition("ResultConcentrationMax", "Maximum result concentration"),
		new MethodParameterDefinition("UseChannelCollisionEnergy", "Use channel collision energy"),
		new MethodParameterDefinition("UseChannelFragmentorVoltage", "Use channel fragmentor voltage"),
	}.ToDictionary(d => d.Name, StringComparer.OrdinalIgnoreCase);

	/// <summary>The parameter's definition; an unknown name gets its humanized name as title.</summary>
	public static MethodParameterDefinition GetDefinition(string name)
		=> Definitions.TryGetValue(name, out var definition) ? definition : new MethodParameterDefinition(name, Caption.Humanize(name));
}
