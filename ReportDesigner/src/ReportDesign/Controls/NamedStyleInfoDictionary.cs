using System.Collections.Generic;

namespace ReportDesign.Controls
{
    /// <summary>
    /// Named cell styles by name.
    /// </summary>
    internal class NamedStyleInfoDictionary : Dictionary<string, NamedStyleInfo>
    {
    }
}
