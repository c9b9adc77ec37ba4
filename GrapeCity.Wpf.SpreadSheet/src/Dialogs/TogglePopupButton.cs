/*
 * A ToggleButton subtype that adds no members.
 */
using System.Windows.Controls.Primitives;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class TogglePopupButton : ToggleButton
    {
    }

}
