/*
 * Provides a base window for spreadsheet designer dialogs that hosts an IDialogControl and exposes
 * it through IDialog. Callers set DialogControl first and then open the window modally or
 * modelessly; with no control attached, opening does nothing and returns false. OK closes only
 * when the control's Execute returns true, while Cancel always closes, and both then reactivate
 * the starting worksheet unless IgnoreActivateSheet is set. The control is also told when the
 * window has rendered and when it is closing.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls.NativeMethods;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    abstract class DesignerDialogBase : Window, IDialog
    {
        internal bool IsKeyboardNavigationDefault;
        internal BelnoRex _spread = null;
        /// <summary>
        /// Records whether the current showing is modal, because WPF only allows DialogResult to be
        /// set on a window opened with ShowDialog. The OK and Cancel handlers use it to choose
        /// between setting DialogResult and calling Close.
        /// </summary>
        bool _dialog = false;
        internal void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Handle_Cancel();
        }

        internal void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Handle_Ok();
        }

        /// <summary>
        /// Sheet to reactivate after the dialog closes. It is compared with _spread.ActiveSheet, so
        /// _spread must also be set whenever this is not null.
        /// </summary>
        internal Worksheet _startSheet = null;

        internal bool IgnoreActivateSheet { get; set; }


        IDialogControl _dialogControl;

        public IDialogControl DialogControl
        {
            get { return _dialogControl; }
            set
            {
                // The value must not be null, since AttachToDialogWindow is called on it straight
                // away.
                _dialogControl = value; _dialogControl.AttachToDialogWindow(this);
            }
        }

        object IDialog.Value
        {
            get { return _dialogControl.Value; }
            // Assigned values are ignored, so reads always come from the control.
            set { }
        }


        internal DesignerDialogBase()
        {
            // Bindings in derived dialogs resolve against the dialog itself.
            this.DataContext = this;
        }

        internal virtual void AttachFormulaControlEvents()
        {
        }

        protected void Handle_Cancel()
        {
            if (_dialog)
                this.DialogResult = false;
            Close();
            if (!IgnoreActivateSheet)
                ActivateWorkingWorksheet();
        }

        private void ActivateWorkingWorksheet()
        {
            if (_startSheet != null && _startSheet != _spread.ActiveSheet)
                _startSheet.Activate();
        }

        protected void Handle_Ok()
        {
            try
            {
                // If Execute returns false or throws, the window stays open, and the exception is
                // swallowed.
                if (_dialogControl.Execute())
                {
                    if (_dialog)
                        this.DialogResult = true;
                    else
                        this.Close();
                    if (!IgnoreActivateSheet)
                        ActivateWorkingWorksheet();
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        bool IDialog.ShowDialog(double x = double.NaN, double y = double.NaN)
        {
            return Show(true, x, y);
        }

        void IDialog.Show(double x = double.NaN, double y = double.NaN)
        {
            Show(false, x, y);
        }

        private bool Show(bool showDialog, double x = double.NaN, double y = double.NaN)
        {
            if (this.DialogControl != null)
            {
                // Without both coordinates, the window is centred on its owner unless the caller
                // already chose manual placement.
                if (double.IsNaN(x) || double.IsNaN(y))
                {
                    if (this.WindowStartupLocation != WindowStartupLocation.Manual)
                        this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    this.WindowStartupLocation = WindowStartupLocation.Manual;
                    this.Top = y;
                    this.Left = x;
                }
                _dialog = showDialog;
                if (_dialog)
                {
                    this.ShowDialog();
                    // ShowDialog blocks until the window closes, and only an explicit true
                    // DialogResult counts as success. Closing from the title bar leaves it false.
                    return this.DialogResult.HasValue && this.DialogResult.Value == true;
                }
                else
                {
                    this.Show();
                    // A modeless window returns at once, so formula control events are hooked up
                    // after it is shown.
                    this.AttachFormulaControlEvents();
                    return true;
                }
            }
            return false;
        }

        protected override void OnContentRendered(EventArgs e)
        {
            DialogControl.OnShown();
        }

        void IDialog.Close()
        {
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            try
            {
                // Exceptions from the control are ignored, so closing still goes ahead.
                DialogControl?.OnClosing();
            }
            catch (Exception)
            {
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native handle exists only from this point on, which is why the frame is restyled
            // here rather than in the constructor.
            var handle = new WindowInteropHelper(this).Handle;
            var extendedStyle = User32.GetWindowLong(handle, User32.GWL_EXSTYLE);
            User32.SetWindowLong(handle, User32.GWL_EXSTYLE, extendedStyle | User32.WS_EX_DLGMODALFRAME);
            var style = User32.GetWindowLong(handle, User32.GWL_STYLE);
            // Clears the maximize and minimize boxes together with one further style bit.
            style &= ~User32.WS_MAXIMIZEBOX & ~User32.WS_MINIMIZEBOX & ~0x0400;
            User32.SetWindowLong(handle, User32.GWL_STYLE, style);
            // SWP_FRAMECHANGED makes Windows apply the changed styles, while the other flags keep
            // the position, size and z-order unchanged.
            User32.SetWindowPos(handle,
                                IntPtr.Zero,
                                0, 0, 0, 0,
                                User32.SWP_NOZORDER | User32.SWP_NOMOVE | User32.SWP_NOSIZE | User32.SWP_FRAMECHANGED);
        }

        /// <summary>
        /// Forwards to Window.Owner, which CenterOwner placement relies on.
        /// </summary>
        Window IDialog.Owner { get => base.Owner; set => base.Owner = value; }
    }
}
