/// <summary>
/// Empty class with no members, state or behavior.
/// </summary>
internal class ReservedType
{
}
