/*
 * A button derived from the editor button type that, by default, cannot take focus and whose
 * content comes from XAML.
 */
using System.Windows;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    [DesignTimeVisible(false)]
    partial class EditorClearButton : Primitives.EditorButton
    {
        static EditorClearButton()
        {
            // Overriding the default metadata makes every instance non-focusable unless Focusable
            // is set on it.
            FocusableProperty.OverrideMetadata(typeof(EditorClearButton), new FrameworkPropertyMetadata(false));
        }

        public EditorClearButton()
        {
            // Loads the XAML half of this partial class.
            this.InitializeComponent();
        }
    }
}
