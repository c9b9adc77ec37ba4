/*
 * A modal text-input dialog. TryPrompt builds it with the title, prompt and default text, shows it
 * over the owner window, and hands back the text box contents only when the dialog result is true.
 */
using System.Windows;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// 指定した既定値で文字列を入力させるシンプルなダイアログ。
/// </summary>
internal partial class SpreadDesignerPromptDialog : Window
{
    private SpreadDesignerPromptDialog(string title, string prompt, string defaultValue)
    {
        InitializeComponent();
        Title = title;
        PromptText.Text = prompt;
        InputBox.Text = defaultValue;
        // The default text is preselected so that typing replaces it, and focus goes to the box.
        InputBox.SelectAll();
        InputBox.Focus();
    }

    internal string Value => InputBox.Text;

    /// <summary>OK で閉じたときは true、それ以外は false を返す。value に入力値を代入する。</summary>
    internal static bool TryPrompt(
        Window owner,
        string title,
        string prompt,
        string defaultValue,
        out string value)
    {
        // value stays null whenever false is returned.
        value = null;
        var dialog = new SpreadDesignerPromptDialog(title, prompt, defaultValue)
        {
            Owner = owner,
        };
        if (dialog.ShowDialog() != true)
        {
            return false;
        }
        value = dialog.Value;
        return true;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes the window and makes ShowDialog return true. Any other way
        // of closing does not produce true.
        DialogResult = true;
    }
}
