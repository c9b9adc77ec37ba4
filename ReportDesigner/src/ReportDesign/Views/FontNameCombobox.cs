/*
 * A font-name combo box whose command parameter is the selected FontFamily's string form, or null
 * when nothing is selected, and which commits its selection on Tab.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ReportDesign.Views
{
    internal class FontNameCombobox : BaseComboBox
    {
        protected override object Parameter
        {
            get
            {
                if (SelectedItem == null)
                {
                    return null;
                }
                return ((FontFamily)SelectedItem).ToString();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                _backUpText = Text;
                if (SelectedIndex >= 0)
                {
                    // Replays the current item through the base selection-change handling as an
                    // added item, records its Source as the backup text and marks Tab handled.
                    base.OnSelectionChanged(new SelectionChangedEventArgs(Selector.SelectionChangedEvent, new object[] { }, new object[] { SelectedItem }));
                    _backUpText = ((FontFamily)SelectedItem).Source;
                    e.Handled = true;
                }
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
