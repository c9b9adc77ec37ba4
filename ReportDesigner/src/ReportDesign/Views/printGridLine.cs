/*
 * Wires three page-setup controls in the report designer to the active worksheet. A command
 * binding toggles whether the sheet's gridlines print and keeps a toggle button's checked state in
 * step with it. A cached list supplies the portrait and landscape entries for an orientation
 * gallery. An attached Command property links a GcNumber input to a scale command: edits run the
 * command, spin buttons snap to steps of five, and the number is refreshed from the command
 * whenever the input lacks keyboard focus.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using ReportDesign.Common;
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Input;

namespace ReportDesign.Views
{
    internal class PrintGridLineCommandBinding : SpreadCommandBinding
    {
        public PrintGridLineCommandBinding()
        {
            this.Command = DesignerCommands.PrintGridLine;
        }

        /// <summary>
        /// Without a button parameter, CanExecute is never set and stays false, so the command is
        /// disabled; otherwise the button's checked state mirrors the sheet's current
        /// PrintGridlines setting.
        /// </summary>
        protected override void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            IButtonCommandParameter param = e.Parameter as IButtonCommandParameter;
            if (param == null) return;
            param.IsChecked = SpreadWrapper.Workbook.ActiveSheet.PageSetup.PrintGridlines;
            e.CanExecute = true;
        }

        protected override void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            base.OnExecuted(sender, e);
            // Requires the concrete ButtonCommandParameter, while OnCanExecute accepts any
            // IButtonCommandParameter.
            if (!(e.Parameter is ButtonCommandParameter)) return;
            this.SpreadWrapper.Workbook.ActiveSheet.PageSetup.PrintGridlines = !SpreadWrapper.Workbook.ActiveSheet.PageSetup.PrintGridlines;
            // The toggle changes the workbook, so the designer is flagged as modified.
            SpreadUtility.SetDesignerDirty(this.SpreadWrapper);
        }
    }

    internal class PrintOrientationCombBoxItem : ICommandGalleryItemParent
    {
        private static List<PrintOrientationCombBoxItem> _printOrientationItems;
        /// <summary>
        /// Builds the two entries once and hands every caller the same list, so their resource
        /// strings are read only on the first call; Command and CommandParameter are left unset
        /// here.
        /// </summary>
        public static List<PrintOrientationCombBoxItem> GetList()
        {
            if (_printOrientationItems == null)
            {
                _printOrientationItems = new List<PrintOrientationCombBoxItem>();
                _printOrientationItems.Add(new PrintOrientationCombBoxItem() { Content = ResourceHelper.GetString("Print_PrintOrientation_Portrait_Content", false), Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageOrientationPortrait32.png" });
                _printOrientationItems.Add(new PrintOrientationCombBoxItem() { Content = ResourceHelper.GetString("Print_PrintOrientation_Landscape_Content", false), Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageOrientationLandscape32.png" });
            }
            return _printOrientationItems;
        }
        public string Icon { get; set; }
        public string Content { get; set; }

        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }
    }

    internal class PrintScaleCommandHelper
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command", typeof(ICommand), typeof(PrintScaleCommandHelper), new PropertyMetadata(new PropertyChangedCallback(CommandPropertyChanged)));
        public static ICommand GetCommand(DependencyObject obj) { return (ICommand)obj.GetValue(CommandProperty); }
        public static void SetCommand(DependencyObject d, ICommand value) { d.SetValue(CommandProperty, value); }

        /// <summary>
        /// By the time this callback runs, GetCommand already returns the newly set value. A
        /// non-null command disposes any connector held in the input's Tag and stores a new one
        /// there, and clearing the command disposes the existing connector. The Tag therefore
        /// belongs to this helper.
        /// </summary>
        private static void CommandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GcNumber targetObject = d as GcNumber;
            ICommand oldValue = GetCommand(d);
            if (targetObject == null) return;
            if (oldValue != null)
            {
                (targetObject.Tag as PrintScaleCommandConnector)?.Dispose();
                targetObject.Tag = new PrintScaleCommandConnector(targetObject, oldValue);
            }
            else
            {
                PrintScaleCommandConnector connector = targetObject.Tag as PrintScaleCommandConnector;
                if (connector == null) return;
                connector.Dispose();
            }
        }
        internal class PrintScaleCommandConnector : IDisposable
        {
            private GcNumber _integerInput;
            private ICommand _command;
            private EventHandler _eventHandler;
            public ICommand Command { get { return _command; } }
            public PrintScaleCommandConnector(GcNumber integerInput, ICommand command)
            {
                _integerInput = integerInput;
                _command = command;
                _integerInput.ValueChanged += _integerInput_ValueChanged;
                _integerInput.SpinDown += _integerInput_SpinDown;
                _integerInput.SpinUp += _integerInput_SpinUp;
                _eventHandler = new EventHandler(_integerInput_CanExecuteChanged);
                _command.CanExecuteChanged += _eventHandler;
            }

            /// <summary>
            /// Rounds down to a multiple of five, then adds five: 37 gives 35 + 5 = 40, and 40
            /// gives 45.
            /// </summary>
            private void _integerInput_SpinUp(object sender, RoutedEventArgs e)
            {
                if ((sender as GcNumber).Value == null) return;
                (sender as GcNumber).Value = (int)((int)((sender as GcNumber).Value.Value) / 5 * 5 + 5);
            }

            /// <summary>
            /// Rounds up to a multiple of five, then subtracts five: 37 gives (41 / 5) * 5 - 5 =
            /// 35, and 40 gives 44 / 5 * 5 - 5 = 35.
            /// </summary>
            private void _integerInput_SpinDown(object sender, RoutedEventArgs e)
            {
                if ((sender as GcNumber).Value == null) return;
                (sender as GcNumber).Value = (int)(((int)((sender as GcNumber).Value.Value) + 4) / 5 * 5 - 5);
            }

            void _integerInput_ValueChanged(object sender, RoutedEventArgs e)
            {
                if (_integerInput.Value == null) return;
                _command.Execute(_integerInput.Value);
                // While the user is typing, the text is not overwritten with the value read back
                // from the command.
                if (_integerInput.IsKeyboardFocusWithin) return;
                RefreshIntegerInput();
            }
            void _integerInput_CanExecuteChanged(object sender, EventArgs e)
            {
                if (_integerInput.IsKeyboardFocusWithin) return;
                RefreshIntegerInput();
            }
            /// <summary>
            /// Passes an empty list to CanExecute for the command to fill. Only a single entry is
            /// shown, as a percentage, for example 0.75 becomes 75. With no entries or several, the
            /// input is left unchanged.
            /// </summary>
            void RefreshIntegerInput()
            {
                List<double> values = new List<double>();
                _command.CanExecute(values);
                if (values.Count != 1) return;
                _integerInput.Value = System.Convert.ToInt16(values[0] * 100);
            }
            /// <summary>
            /// Removes the same handler instances added in the constructor; the CanExecuteChanged
            /// delegate is kept in a field so that it can be detached here.
            /// </summary>
            public void Dispose()
            {
                _integerInput.SpinDown -= _integerInput_SpinDown;
                _integerInput.SpinUp -= _integerInput_SpinUp;
                _integerInput.ValueChanged -= _integerInput_ValueChanged;
                _command.CanExecuteChanged -= _eventHandler;
                _eventHandler = null;
            }
        }
    }
}
