/*
 * Shows standard WPF message boxes for warnings, errors and button prompts, all captioned with the
 * shared default dialog title.
 */
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;

using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class DesignerDialogHelper
    {
        /// <summary>
        /// The caption is read again on each access rather than stored.
        /// </summary>
        public static string DESIGNER_CAPTION { get => Constants.DefaultDialogTitle; }

        public static void ShowWarningDialog(string warningMessage)
        {
            MessageBox.Show(warningMessage, DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowErrorDialog(string errorMessage)
        {
            MessageBox.Show(errorMessage, DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static MessageBoxResult ShowMessageBox(string message, MessageBoxButton msgButton)
        {
            // The warning icon is fixed; only the buttons vary, and the result reports which one
            // closed the box.
            return MessageBox.Show(message, DESIGNER_CAPTION, msgButton, MessageBoxImage.Warning);
        }
    }
}
