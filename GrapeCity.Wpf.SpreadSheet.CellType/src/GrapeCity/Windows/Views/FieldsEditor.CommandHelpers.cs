/*
 * Routes keyboard commands to a multi-field editor. Every handler resolves the FieldsEditor from
 * the command target with GetFieldsEditor, checks its state, and forwards to a Process* or
 * field-navigation method, passing the modifier combination as a ModifierKeys flag.
 * SelectionCommandHelper covers caret and selection moves (Ctrl+Right, Home, End and field
 * stepping), which need the editor to be enabled and the event source to be in its scope.
 * TypingHelper.RegisterClassHandlers binds the editing commands to a control type through
 * CommandManager and CommandBindingHelper. Those commands are backspace, delete, field-wise
 * deletion, tab and spin, and they carry status handlers that also require the editor not to be
 * read-only.
 */
namespace GrapeCity.Windows.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Threading;
    using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

    /// <summary>
    /// Provides a base implementation of an editor field that is compromised by multiple fields.
    /// </summary>
    internal abstract partial class FieldsEditor : TextEditorBase
    {
        #region static

        static partial class SelectionCommandHelper
        {
            /// <summary>
            /// Handles Ctrl+Right by forwarding ProcessRightKey(Control), which lets the editor
            /// choose the larger step for the Control modifier; the Shift-combined handler below
            /// adds Shift so the same move also extends the selection.
            /// </summary>
            static void OnControlRightKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                // Guard shared by these navigation handlers: a resolved editor, Enabled, and a
                // source that IsSourceInScope accepts. ReadOnly is not checked, so moving the
                // caret still works in a read-only editor. These key handlers leave args.Handled
                // unchanged.
                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessRightKey(ModifierKeys.Control);
                }
            }

            static void OnControlShiftRightKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessRightKey(ModifierKeys.Control | ModifierKeys.Shift);
                }
            }

            /// <summary>
            /// Home and End each get four handlers, one per modifier combination (None, Shift,
            /// Control, Control|Shift). The combination is fixed by which handler the binding
            /// calls, not read from the keyboard at run time, so ProcessHomeKey and ProcessEndKey
            /// receive it as an explicit flag.
            /// </summary>
            static void OnHomeKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessHomeKey(ModifierKeys.None);
                }
            }

            static void OnShiftHomeKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessHomeKey(ModifierKeys.Shift);
                }
            }

            static void OnControlHomeKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessHomeKey(ModifierKeys.Control);
                }
            }

            static void OnControlShiftHomeKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessHomeKey(ModifierKeys.Control | ModifierKeys.Shift);
                }
            }

            static void OnEndKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessEndKey(ModifierKeys.None);
                }
            }

            static void OnShiftEndKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessEndKey(ModifierKeys.Shift);
                }
            }

            static void OnControlEndKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessEndKey(ModifierKeys.Control);
                }
            }

            static void OnControlShiftEndKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessEndKey(ModifierKeys.Control | ModifierKeys.Shift);
                }
            }

            /// <summary>
            /// Moves to the next field. This handler and the three below mark the event handled
            /// only when the guard passes, so a command from outside the editor's scope keeps
            /// routing to other bindings.
            /// </summary>
            internal static void OnNextFieldCommandExecuted(object sender, ExecutedRoutedEventArgs e)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(e.Source))
                {
                    editor.NextField();
                    e.Handled = true;
                }
            }

            /// <summary>
            /// Variant of next-field that calls NextFieldThenControl instead of NextField; what
            /// happens at the last field is decided there.
            /// </summary>
            internal static void OnNextFieldThenControlCommandExecuted(object sender, ExecutedRoutedEventArgs e)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(e.Source))
                {
                    editor.NextFieldThenControl();
                    e.Handled = true;
                }
            }

            internal static void OnPreviousFieldCommandExecuted(object sender, ExecutedRoutedEventArgs e)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(e.Source))
                {
                    editor.PreviousField();
                    e.Handled = true;
                }
            }

            internal static void OnPreviousFieldThenControlCommandExecuted(object sender, ExecutedRoutedEventArgs e)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(e.Source))
                {
                    editor.PreviousFieldThenControl();
                    e.Handled = true;
                }
            }

            /// <summary>
            /// Status for the selection commands. When the guard fails, CanExecute keeps its
            /// default of false and Handled stays false, so an outer element can still answer the
            /// query.
            /// </summary>
            internal static void OnQueryCommandStatus(object sender, CanExecuteRoutedEventArgs e)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled && editor.IsSourceInScope(e.Source))
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }
        }

        static class TypingHelper
        {
            /// <summary>
            /// Registers the typing, tab and spin bindings for every instance of controlType. The
            /// standard EditingCommands.Backspace and Delete are bound to the same OnBackspace and
            /// OnDelete as the field commands, so both command routes reach the same editor
            /// methods.
            /// </summary>
            public static void RegisterClassHandlers(Type controlType)
            {
                // Standard commands
                CommandManager.RegisterClassCommandBinding(controlType, new CommandBinding(EditingCommands.Backspace, OnBackspace, OnQueryStatusNYI));
                CommandManager.RegisterClassCommandBinding(controlType, new CommandBinding(EditingCommands.Delete, OnDelete, OnQueryStatusNYI));

                // Fields commands
                CommandBindingHelper.RegisterCommandHandler(controlType, FieldsEditingCommands.DeletePreviousCharacter, OnBackspace, OnQueryStatusNYI, new InputGesture[] { CommandBindingHelper.CreateKeyGesture(SR.GetString("KeyBackspace"), SR.GetString("KeyBackspaceDisplayString")), CommandBindingHelper.CreateKeyGesture(SR.GetString("KeyShiftBackspace"), SR.GetString("KeyShiftBackspaceDisplayString")) });
                CommandBindingHelper.RegisterCommandHandler(controlType, FieldsEditingCommands.DeleteNextCharacter, OnDelete, OnQueryStatusNYI, new InputGesture[] { CommandBindingHelper.CreateKeyGesture(SR.GetString("KeyDelete"), SR.GetString("KeyDeleteDisplayString")) });
                // The Ctrl gestures use separate commands whose handlers pass
                // ModifierKeys.Control, selecting the by-field deletion in ProcessBackSpaceKey and
                // ProcessDeleteKey.
                CommandBindingHelper.RegisterCommandHandler(controlType, FieldsEditingCommands.DeletePreviousCharactersByField, OnCtrlBackspace, OnQueryStatusNYI, new InputGesture[] { CommandBindingHelper.CreateKeyGesture(SR.GetString("KeyCtrlBackspace"), SR.GetString("KeyCtrlBackspaceDisplayString")) });
                CommandBindingHelper.RegisterCommandHandler(controlType, FieldsEditingCommands.DeleteNextCharactersByField, OnCtrlDelete, OnQueryStatusNYI, new InputGesture[] { CommandBindingHelper.CreateKeyGesture(SR.GetString("KeyCtrlDelete"), SR.GetString("KeyCtrlDeleteDisplayString")) });
                // Tab commands are registered without a status handler, and their execute handlers
                // check only Enabled, not ReadOnly or scope.
                CommandBindingHelper.RegisterCommandHandler(controlType, FieldsEditingCommands.TabForward, OnTabForward, null, new InputGesture[] { CommandBindingHelper.CreateKeyGesture(SR.GetString("KeyTabForward"), SR.GetString("KeyTabForwardDisplayString")) });
                CommandBindingHelper.RegisterCommandHandler(controlType, FieldsEditingCommands.TabBackward, OnTabBackward, null, new InputGesture[] { CommandBindingHelper.CreateKeyGesture(SR.GetString("KeyTabBackward"), SR.GetString("KeyTabBackwardDisplayString")) });

                // Spin uses the plain Up and Down keys with no modifier, built directly as
                // KeyGestures rather than from resource strings.
                CommandBindingHelper.RegisterCommandHandler(controlType, FieldsEditingCommands.SpinUp, OnSpinUpCommandExecuted, OnQuerySpinCommandStatus, new InputGesture[] { new KeyGesture(Key.Up, ModifierKeys.None) });
                CommandBindingHelper.RegisterCommandHandler(controlType, FieldsEditingCommands.SpinDown, OnSpinDownCommandExecuted, OnQuerySpinCommandStatus, new InputGesture[] { new KeyGesture(Key.Down, ModifierKeys.None) });
            }

            /// <summary>
            /// CanExecute is true only for an enabled editor that is not read-only; the source
            /// scope is not checked and Handled is not set here.
            /// </summary>
            static void OnQueryStatusNYI(object target, CanExecuteRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);
                args.CanExecute = (editor != null) && editor.Enabled && !editor.ReadOnly;
            }

            static void OnTabBackward(object sender, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled)
                {
                    // Backward tab is distinguished by passing Shift; OnTabForward calls the
                    // parameterless overload.
                    editor.ProcessTabKey(ModifierKeys.Shift);
                }
            }

            static void OnTabForward(object sender, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled)
                {
                    editor.ProcessTabKey();
                }
            }

            static void OnBackspace(object sender, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                // Editing handlers add !ReadOnly to the navigation guard, so deletion is refused
                // in a read-only editor even if the status query was answered elsewhere.
                if ((editor != null) && editor.Enabled && !editor.ReadOnly && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessBackSpaceKey();
                }
            }

            static void OnCtrlBackspace(object sender, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled && !editor.ReadOnly && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessBackSpaceKey(ModifierKeys.Control);
                }
            }

            static void OnDelete(object sender, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled && !editor.ReadOnly && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessDeleteKey();
                }
            }

            static void OnCtrlDelete(object sender, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if ((editor != null) && editor.Enabled && !editor.ReadOnly && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessDeleteKey(ModifierKeys.Control);
                }
            }

            internal static void OnSpinUpCommandExecuted(object sender, ExecutedRoutedEventArgs e)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

				// If !spin.Enabled then OnQuerySpinCommandStatus handler is not called. Therefore the shortcuts should be checked here too.
                if ((editor != null) && !editor.ReadOnly && editor.Spin.Enabled && (e.OriginalSource != editor.ActiveField))
                {
                    // The user-action flag is set on SegmentsActionExecutor before ProcessUpKey,
                    // so it is already in place when the spin step runs. The handler does nothing
                    // when the original source is the active field itself.
                    editor.SegmentsActionExecutor.ExecuteIsInitiatedByUserAction = true;
                    editor.ProcessUpKey();
                }
            }

            internal static void OnSpinDownCommandExecuted(object sender, ExecutedRoutedEventArgs e)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);
				// If !spin.Enabled then OnQuerySpinCommandStatus handler is not called. Therefore the shortcuts should be checked here too.
                if ((editor != null) && !editor.ReadOnly && editor.Spin.Enabled && (e.OriginalSource != editor.ActiveField))
                {
                    // Same as spin up: the flag is set first, then ProcessDownKey runs.
                    editor.SegmentsActionExecutor.ExecuteIsInitiatedByUserAction = true;
                    editor.ProcessDownKey();
                }
            }

            internal static void OnQuerySpinCommandStatus(object sender, CanExecuteRoutedEventArgs e)
            {
                // If another handler already answered the query, its result is kept and nothing
                // here overrides it.
                if (e.Handled)
                {
                    return;
                }

                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                // CanSpin receives true for SpinUp and false for SpinDown; for example, a SpinDown
                // query evaluates CanSpin(false). The editor must also be enabled, not read-only,
                // and have Spin enabled.
                e.CanExecute = (editor != null) && editor.Enabled && !editor.ReadOnly && editor.Spin.Enabled && editor.CanSpin(FieldsEditingCommands.SpinUp == e.Command);
                // Handled is set even when CanExecute is false, so a refused spin is final and no
                // outer binding is asked.
                e.Handled = true;
            }
        }
        #endregion static

        private enum FieldEnterLeaveEventTag
        {
            Enter,
            Leave
        }
    }
}
