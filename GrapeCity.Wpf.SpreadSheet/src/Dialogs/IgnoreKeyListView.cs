/*
 * Ignores key presses while either Ctrl key is down. Up on the first item and Down on the last
 * item are not passed to the base ListView.
 */
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class IgnoreKeyListView : System.Windows.Controls.ListView
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                return;
            }

            if (ShouldAccessBase(e))
            {
                base.OnKeyDown(e);
            }

            // Up and Down are marked handled even when the base handler was skipped, so they never
            // go further.
            e.Handled = (e.Key == Key.Up || e.Key == Key.Down);
        }

        private bool ShouldAccessBase(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    return SelectedIndex != 0;
                case Key.Down:
                    return SelectedIndex != Items.Count - 1;
                default:
                    return true;
            }
        }
    }
}
