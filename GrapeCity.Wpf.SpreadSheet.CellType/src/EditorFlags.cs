/// <summary>
/// Holds one compile-time constant, EnableLegacyParsing, set to false.
/// </summary>
internal class EditorFlags
{
	public const bool EnableLegacyParsing = false;
	public EditorFlags()
	{
	}
}
