/*
 * Carries a proposed input string for the ValidateInput event; clearing AcceptInput makes
 * EditorInputBase.SetInputStack discard it.
 */
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    internal class InputValidationRoutedEventArgs : RoutedEventArgs
    {
        public readonly string Input = "";
        /// <summary>
        /// Starts true, so an unhandled event accepts the input.
        /// </summary>
        public bool AcceptInput = true;

        public InputValidationRoutedEventArgs(string input)
        {
            this.Input = input;
        }

        public InputValidationRoutedEventArgs(RoutedEvent e, string input)
            : base(e)
        {
            this.Input = input;
        }

        public InputValidationRoutedEventArgs(RoutedEvent e, object source, string input)
            : base(e, source)
        {
            this.Input = input;
        }
    }
}
