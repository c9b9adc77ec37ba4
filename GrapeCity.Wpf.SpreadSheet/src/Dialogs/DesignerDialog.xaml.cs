using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class DesignerDialog : DesignerDialogBase
    {
        public DesignerDialog(bool isDefaultOk = true)
        {
            InitializeComponent();
            // OK always acts on Enter, whichever button gets first focus.
            buttonOk.IsDefault = true;
            buttonOk.Content = UI.ResourceManagers.Strings.GetString("OK");
            buttonCancel.Content = UI.ResourceManagers.Strings.GetString("Cancel");
            if (isDefaultOk)
            {
                this.buttonOk.Focus();
                FocusManager.SetFocusedElement(this, this.buttonOk);
            }
            else
            {
                this.buttonCancel.Focus();
                FocusManager.SetFocusedElement(this, this.buttonCancel);
            }
            this.DataContext = this;
        }

        public void FocusTo(IInputElement element)
        {
            FocusManager.SetFocusedElement(this, element);
            element.Focus();
        }

        /// <summary>
        /// Adds a new button in the Left region of the DesignerDialog.
        /// </summary>
        /// <param name="button">the button will be added.</param>
        /// <returns>the index of the button in the containter where the button will be added.</returns>
        public int AddOptionalButton(Button button)
        {
            if (pnlOptionalButtons.Children.Contains(button))
                return -1;
            return pnlOptionalButtons.Children.Add(button);
        }

        /// <summary>
        /// Arrows and Tab move focus only when the dialog is not using default keyboard navigation
        /// and nothing else handled the key.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (!this.IsKeyboardNavigationDefault && !e.Handled)
            {
                switch (e.Key)
                {
                    case Key.Tab:
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                        {
                            // Shift+Tab moves back like Left; Tab moves forward like Right.
                            goto case Key.Left;
                        }
                        goto case Key.Right;
                    case Key.Right:
                    case Key.Down:
                        e.Handled = this.MoveFocus(Keyboard.FocusedElement as FrameworkElement, new TraversalRequest(FocusNavigationDirection.Next));
                        break;
                    case Key.Left:
                    case Key.Up:
                        e.Handled = this.MoveFocus(Keyboard.FocusedElement as FrameworkElement, new TraversalRequest(FocusNavigationDirection.Previous));
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Fix moving focus temporarily.
        /// If element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)) failed while element.Parent.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)) succeed.
        /// DesignerDialog can't loss focus
        /// </summary>
        /// <param name="element">Current focused element. If null, MoveFocus will be use from the root of the visual tree.</param>
        /// <param name="request">Traversal request that describes the direction and intentions of focus navigation.</param>
        /// <returns>Returns true if focus was successfully moved to the next element.</returns>
        private bool MoveFocus(FrameworkElement element, TraversalRequest request)
        {
            // Walks up the parent chain until some ancestor's MoveFocus changes the focused
            // element, so focus stays inside the dialog; returns false when no ancestor can move
            // it.
            FrameworkElement fomerFocused = element;

            while (element != null)
            {
                // Parent Don't chain to base,because for element.Parent is null,
                // base.MoveFocus navigates to the first focusable element on this control.
                // So we must process this class specialy. But I find it has limitation.
                // It only suitable for simple context. We must change the solution to
                // prevent DesignerDialog loss focus in the future.
                element.MoveFocus(request);

                FrameworkElement focusedElement = Keyboard.FocusedElement as FrameworkElement;
                if (focusedElement != fomerFocused)//focus has been moved to next element.
                {
                    return true;
                }

                element = element.Parent as FrameworkElement;
            }

            return false;
        }
    }
}
