namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    using System.Windows;

    /// <summary>
    /// Provides dictionary for visual styles associated with PropertyGrid.
    /// </summary>
    public class PropertyGridVisualStyleDictionary : ResourceDictionary { }
}
