// Stand-in for the piece of DevComponents.WPF.Controls.TextBoxBehavior.TextBoxHelper (a partial class of the DevComponents WPF controls) that the report designer's copy calls and does not hold.
namespace DevComponents.WPF.Controls
{
    public static partial class TextBoxBehavior
    {
        private partial class TextBoxHelper
        {
            /// <summary>The text box loaded: the settings that wait for it (initial text, mask, select all) are applied.</summary>
            private void HandleTextBoxLoaded(object sender, global::System.Windows.RoutedEventArgs e)
            {
                if (InitialTextOnLoad != null)
                    _TextBox.Text = InitialTextOnLoad;
                if (Mask != null)
                    SetTextFromMask(0);
                if (SelectAllOnLoad)
                    _TextBox.SelectAll();
                EnsureLoadedHandler();
            }
        }
    }
}
