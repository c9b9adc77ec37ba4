/*
 * Abstract ResourceDictionary base for the tree's visual style dictionaries; it adds no members of
 * its own.
 */
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public abstract class AdvTreeVisualStyleDictionary : ResourceDictionary
    {
        protected AdvTreeVisualStyleDictionary()
            : base()
        {
        }
    }
}
