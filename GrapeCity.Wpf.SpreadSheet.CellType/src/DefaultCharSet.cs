/// <summary>
/// Declares an empty internal class with no fields, members or base type.
/// </summary>
internal class DefaultCharSet
{
}
