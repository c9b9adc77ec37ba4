using GrapeCity.Wpf.SpreadSheet.CellType;

internal static class SourceValidator
{
    /// <summary>
    /// Method used to check if a provided event source is valid
    /// </summary>
    /// <param name="source">Event source</param>
    /// <returns>True if valid</returns>
    public static bool IsValidSource(ErrorSource source)
    {
        // Only these two ErrorSource values are accepted; any other value makes FailureEventArgs
        // throw.
        return (source == ErrorSource.m_azq || source == ErrorSource.m_azr);
    }
}
