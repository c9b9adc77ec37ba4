/// <summary>
/// Carries no state and no behavior beyond its parameterless constructor.
/// </summary>
internal class EmptyMarker
{
    public EmptyMarker()
    {
    }
}
