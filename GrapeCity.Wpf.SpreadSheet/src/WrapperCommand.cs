/*
 * Bridges SpreadCommand objects to WPF buttons and menus. The command parameter carries the target
 * control, possibly paired with the real parameter, and both are handed to the wrapped command.
 * Subclasses change the unpacking or add gates. GroupToggleButtonCommand reads a four-item tuple
 * and picks one of two parameters from a toggle button's state. SingleSelectionCommand refuses
 * with a warning box unless exactly one selection exists. CustomSortWrapperCommand runs the
 * command only after a modal sort dialog is confirmed. InvalidateState lets callers raise
 * CanExecuteChanged on demand.
 */
using GrapeCity.Wpf.SpreadSheet.UI.Commands;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Spreadsheet;
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using static GrapeCity.Wpf.SpreadSheet.Commands.Actions;
using Workbook = GrapeCity.Spreadsheet.Workbook;
using Worksheet = GrapeCity.Spreadsheet.Worksheet;
using GrapeCity.Wpf.SpreadSheet.Dialogs;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GrapeCity.Wpf.SpreadSheet.Filters;
using GrapeCity.Windows.BaseControls;
using CellRange = GrapeCity.Windows.BaseControls.CellRange;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Adapts a SpreadCommand to ICommand by unpacking the target spreadsheet from the command
    /// parameter, so one instance can serve any BelnoRex.
    /// </summary>
    public class WrapperCommand : ICommand, IInvokableCanExecuteChanged
    {
        #region Private fields
        private readonly SpreadCommand _spreadCommand;
        #endregion

        #region Constructor
        public WrapperCommand(SpreadCommand spreadCommand)
        {
            _spreadCommand = spreadCommand;
        }

        #endregion

        /// <summary>
        /// Raises CanExecuteChanged with a null sender and null args so that listeners query
        /// CanExecute again.
        /// </summary>
        public void InvalidateState()
        {
            CanExecuteChanged?.Invoke(null, null);
        }

        public event EventHandler CanExecuteChanged;

        protected bool CanExecute(object parameter, BelnoRex spread)
        {
            // A parameter whose UIElement is not a BelnoRex reaches here as null, so the
            // command stays disabled instead of failing.
            if (spread == null)
            {
                return false;
            }

            // Here parameter is already the unpacked inner value, not the tuple.
            return _spreadCommand.CanExecute(parameter, spread);
        }

        #region ICommand Members
        /// <summary>
        /// A parameter of any other shape disables the command.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            if (ExtractTuple(parameter, out BelnoRex target, out object newParameter))
            {
                return CanExecute(newParameter, target);
            }
            return false;
        }

        /// <summary>
        /// A null target does nothing, and so does a null wrapped command.
        /// </summary>
        public void Execute(object parameter, BelnoRex targetSpread)
        {
            if (targetSpread == null)
            {
                return;
            }

            _spreadCommand?.Execute(parameter, targetSpread);
        }

        /// <summary>
        /// An unrecognized parameter shape is ignored without any message.
        /// </summary>
        public virtual void Execute(object parameter)
        {
            if (ExtractTuple(parameter, out BelnoRex target, out object newParameter))
            {
                Execute(newParameter, target);
            }
        }
        #endregion

        /// <summary>
        /// Accepts either Tuple&lt;UIElement, object&gt; (target plus parameter) or a bare
        /// UIElement (parameter null). Returning true only means the shape matched; target may
        /// still be null when the element is not a BelnoRex.
        /// </summary>
        protected static bool ExtractTuple(object tupleSource, out BelnoRex target, out object parameter)
        {
            target = null;
            parameter = null;
            // Example: a Tuple<UIElement, object> of (spread, 5) gives target spread and parameter
            // 5. A plain Button gives a null target and null parameter, yet the method still
            // returns true.
            if (tupleSource is Tuple<UIElement, object> wrapper)
            {
                target = wrapper.Item1 as BelnoRex;
                parameter = wrapper.Item2;
                return true;
            }
            else if (tupleSource is UIElement element)
            {
                target = element as BelnoRex;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Expects Tuple&lt;UIElement, UIElement, object, object&gt;: the target control, the
    /// triggering element, the parameter for the checked state and the parameter for the unchecked
    /// state.
    /// </summary>
    public class GroupToggleButtonCommand : WrapperCommand
    {
        public GroupToggleButtonCommand(SpreadCommand spreadCommand) : base(spreadCommand)
        {
        }

        public override bool CanExecute(object parameter)
        {
            // The as-cast gives null for any other shape, and wrapper is then dereferenced, so
            // callers must pass the four-item tuple.
            var wrapper = parameter as Tuple<UIElement, UIElement, object, object>;
            var target = wrapper.Item1 as BelnoRex;
            var newParameter = wrapper.Item3;
            if (target == null)
            {
                return false;
            }

            // Enablement is judged only with the checked-state parameter.
            return CanExecute(newParameter, target);
        }

        public override void Execute(object parameter)
        {

            var wrapper = parameter as Tuple<UIElement, UIElement, object, object>;
            var target = wrapper.Item1 as BelnoRex;
            var targetelement = wrapper.Item2;
            var trueParameter = wrapper.Item3;
            var falseParameter = wrapper.Item4;
            if (target == null)
            {
                return;
            }

            // IsChecked is a nullable bool, so an indeterminate state takes the unchecked
            // parameter. An element that is not a toggle button always uses the first parameter.
            if (targetelement is ToggleButton toggleButton)
            {
                if (toggleButton.IsChecked == true)
                {
                    Execute(trueParameter, target);
                }
                else
                {
                    Execute(falseParameter, target);
                }
            }
            else
            {
                Execute(trueParameter, target);
            }
        }
    }

    /// <summary>
    /// Adds a gate before running the wrapped command: the active sheet must have exactly one
    /// selection.
    /// </summary>
    public class SingleSelectionCommand : WrapperCommand
    {
        private static System.Resources.ResourceManager SpreadContextMenuResource => ResourceManagers.SpreadContextMenu;
        public SingleSelectionCommand(SpreadCommand spreadCommand) : base(spreadCommand)
        {
        }

        public override void Execute(object parameter)
        {
            CheckThenExecute(parameter, ExecuteCore);
        }

        /// <summary>
        /// Returns true only when the active sheet has exactly one selection. A count above one, or
        /// zero or below, shows a warning owned by the control's window and returns false. An
        /// unrecognized parameter or a non-BelnoRex target returns false silently. The active sheet
        /// is cast to Worksheet, so it must be one.
        /// </summary>
        protected virtual bool CheckBeforeExecute(object parameter)
        {
            if (ExtractTuple(parameter, out BelnoRex spread, out object newParameter))
            {
                if (spread != null)
                {
                    Window window = Window.GetWindow(spread);
                    int selectionCount = ((Worksheet)spread.Workbook.ActiveSheet).View.SelectionCount;
                    if (selectionCount > 1)
                    {
                        MessageBox.Show(window,
                            SpreadContextMenuResource.GetString("WarningMessage.MultiSelectionMessage"),
                            SpreadContextMenuResource.GetString("WarningMessage.MessageTitle"),
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    else if (selectionCount <= 0)
                    {
                        MessageBox.Show(window,
                            SpreadContextMenuResource.GetString("WarningMessage.NoSelectionMessage"),
                            SpreadContextMenuResource.GetString("WarningMessage.MessageTitle"),
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The delegate lets subclasses supply their own core step while reusing the check. The
        /// parameter is passed on still packed.
        /// </summary>
        protected void CheckThenExecute(object parameter, Action<object> ExecuteCore)
        {
            if (CheckBeforeExecute(parameter))
            {
                ExecuteCore(parameter);
            }
        }

        /// <summary>
        /// Calls the base Execute, which unpacks the parameter. Calling Execute here would re-enter
        /// the override and recurse through CheckThenExecute.
        /// </summary>
        private void ExecuteCore(object parameter)
        {
            base.Execute(parameter);
        }
    }

    /// <summary>
    /// Puts a modal sort dialog between the selection check and the wrapped command.
    /// </summary>
    public class CustomSortWrapperCommand : SingleSelectionCommand
    {
        public CustomSortWrapperCommand(SpreadCommand spreadCommand) : base(spreadCommand)
        {
        }

        public override void Execute(object parameter)
        {
            // The name resolves to this class's public ExecuteCore, because the base one is
            // private, so the dialog step replaces the direct run.
            CheckThenExecute(parameter, ExecuteCore);
        }

        public void ExecuteCore(object parameter)
        {
            if (ExtractTuple(parameter, out BelnoRex spread, out object newParameter))
            {
                if (spread != null)
                {
                    // The dialog targets the active sheet by name. The wrapped command runs only
                    // if the dialog returns true, through the two-argument Execute, so the
                    // selection check is not repeated.
                    IDialog openDialog = BuiltInDialogs.Sort(spread, spread.Workbook.ActiveSheet.Name, true, false);
                    if (openDialog != null)
                    {
                        if (openDialog.ShowDialog(double.NaN, double.NaN))
                        {
                            Execute(newParameter, spread);
                        }
                    }
                }
            }
        }
    }
}
