/// <summary>
/// Named constants for the space, full-width space, backslash, caret, tab and line-break characters
/// that filter formats treat specially.
/// </summary>
internal class FormatChars
{
	#region Fields (7) 

	public const char FullWidthSpace = '\u3000';
	public const char Space = ' ';
	public const char Backslash = '\\';
	public const char Caret = '^';
	public const char Tab = '\t';
	public const char LineFeed = '\n';
	public const char CarriageReturn = '\r';

	#endregion Fields 
}
