/*
 * Declares a TextBox subclass that adds nothing beyond the base control.
 */
using System.Windows;
using System.Windows.Controls;

namespace ReportDesign.Views
{
    internal class CustomTextBox: TextBox
    {
        public CustomTextBox() { }
    }
}
