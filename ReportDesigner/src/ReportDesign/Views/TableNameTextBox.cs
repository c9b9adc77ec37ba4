/*
 * Text box for editing a name that commits when focus leaves and cancels on Escape. The text is
 * saved when focus enters, any other key arms a flag, and losing focus raises OnExecute only while
 * that flag is set.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Fluent;

namespace ReportDesign.Views
{
    /// <summary>
    /// Restores the text on Escape and raises OnExecute when focus leaves after editing.
    /// Inherited class of TextBox.
    /// </summary>
    internal class TableNameTextBox : TextBox
    {
        private string _backUpText;
        private bool shouldExecute;

        public event EventHandler<EventArgs> OnExecute;

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Saved each time focus enters, so Escape restores the value from the start of the
            // current edit.
            _backUpText = Text;

            base.OnPreviewGotKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;

                // Cleared before focus moves away, so the focus loss caused by the next lines
                // raises no OnExecute.
                shouldExecute = false;
                var mainWindow = ElementTreeHelper.GetParentOrSelf<MainWindow>(this);
                mainWindow.MainSpread.Focus();
                Keyboard.Focus(mainWindow.MainSpread);

                // Restored only after focus has left, so the discarded text is never reported.
                Text = _backUpText;
                InvalidateVisual();
            }
            else
            {
                shouldExecute = true;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            if (shouldExecute)
            {
                // Handlers receive the current text string as the sender argument, not this text
                // box.
                OnExecute?.Invoke(Text, new EventArgs());
            }

            // Reset so a later focus loss with no key pressed does not raise the event again.
            shouldExecute = false;
        }
    }
}
