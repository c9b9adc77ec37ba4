/*
 * Routes mouse and keyboard input to FieldsEditor controls through static class-level handlers.
 * Each handler finds the owning editor from the sender with GetFieldsEditor, then passes work to
 * the editor's Process methods. Mouse handlers drop events that come from inside an open drop-down
 * popup. Mouse down moves keyboard focus to the input container and captures the mouse on UiScope
 * for its subtree. Mouse move extends the selection only while that capture is held and no double
 * click is in progress, and mouse up releases the capture and clears the double-click flag.
 * IsMouseCapturingInProgress is raised around each capture change, so OnMouseMove skips any move
 * that arrives during it. SelectionCommandHelper binds arrow, Home and End key combinations to
 * editing commands.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Security;

using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System.Windows.Media;
using Editors = GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Windows.Views
{
    abstract partial class FieldsEditor : TextEditorBase
    {
        #region MouseEventHelper

        static class MouseEventHelper
        {
            /// <summary>
            /// Down, move and up handlers are added only when registerEventListeners is true. The
            /// wheel handler is always added, and its final argument true asks WPF to invoke it
            /// even for events already marked handled.
            /// </summary>
            [SecuritySafeCritical, SecurityCritical]
            public static void RegisterEventHandlers(Type controlType, bool registerEventListeners)
            {
                if (registerEventListeners)
                {
                    EventManager.RegisterClassHandler(controlType, Mouse.MouseDownEvent, new MouseButtonEventHandler(OnMouseDown));
                    EventManager.RegisterClassHandler(controlType, Mouse.MouseMoveEvent, new MouseEventHandler(OnMouseMove));
                    EventManager.RegisterClassHandler(controlType, Mouse.MouseUpEvent, new MouseButtonEventHandler(OnMouseUp));
                }

                EventManager.RegisterClassHandler(controlType, Mouse.MouseWheelEvent, new MouseWheelEventHandler(OnMouseWheel), true);
            }

            /// <summary>
            /// A sender that is not an EditBase, or is read-only, has its left-button or mouse-down
            /// event marked handled. The editor still processes the click either way.
            /// </summary>
            internal static void OnMouseDown(object sender, MouseButtonEventArgs e)
            {
                FieldsEditor owner = GetFieldsEditor(sender as FrameworkElement);
                if (owner != null)
                {
                    EditBase insertCaretOwner = sender as EditBase;

                    if (insertCaretOwner == null || insertCaretOwner.IsReadOnly == true)
                    {
                        if (e.RoutedEvent == UIElement.MouseLeftButtonDownEvent || e.RoutedEvent == UIElement.MouseDownEvent)
                        {
                            e.Handled = true;
                        }
                    }

                    ProcessMouseDown(owner, e);
                }
            }

            /// <summary>
            /// Forwards to the editor only when an owning editor is found.
            /// </summary>
            internal static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
            {
                FieldsEditor owner = GetFieldsEditor(sender as FrameworkElement);
                if (owner != null)
                {
                    ProcessMouseDoubleClick(owner, e);
                }
            }

            /// <summary>
            /// First tries a visual hit test at the mouse position against the input container. If
            /// that finds nothing, it falls back to UiScope.InputHitTest. Either way, the hit must
            /// lie under InputContainer.
            /// </summary>
            static bool IsAreaWithinClientValid(FieldsEditor editor)
            {
                Point pos = Mouse.GetPosition(editor.UiScope);
                HitTestResult hitResult = VisualTreeHelper.HitTest(editor.UiScope, pos);
                if (hitResult != null)
                {
                    //For entire Template.
                    if (hitResult.VisualHit != null && VisualTreeUtilities.IsAncestorOf(editor.InputContainer, hitResult.VisualHit))
                        return true;
                }

                //ensure the area within the client area even if the visual tree is not ready for hit test.
                DependencyObject dep = editor.UiScope.InputHitTest(pos) as DependencyObject;
                return dep != null ? VisualTreeUtilities.IsAncestorOf(editor.InputContainer, dep) : false;
            }

            /// <summary>
            /// Runs in this order: focus, client-area check, popup check, click forwarding, then
            /// capture. Each early return skips every step after it.
            /// </summary>
            static void ProcessMouseDown(FieldsEditor editor, MouseButtonEventArgs e)
            {
                bool keyBoardFocusChanged = false;
                //DropDown的Popup是作为一个Hwnd存在的，MouseDown不会根据Popup进行捕获，所以对应地将FieldsEditor进行隔离【否则点击候选文本，光标会跳转】
                bool isWithinDropDownPopup = editor.IsDropDownOpenInternal && DropDownWindow.IsDescendentOfDropDownWindow(editor.UiScope, e.OriginalSource as DependencyObject);
                bool focusable = editor.UiScope != null && editor.UiScope.IsEnabled && editor.UiScope.Focusable;

                // Focus is moved only when the container does not already have it. The
                // _isGotFocusByMouseDown flag is cleared in finally even if Keyboard.Focus throws.
                if (focusable && editor.InputContainer != null && !editor.InputContainer.IsKeyboardFocused)
                {
                    //此变量用于外部与Focus有关的处理的判断
                    editor._isGotFocusByMouseDown = true;
                    try
                    {
                        if (!isWithinDropDownPopup)
                        {
                            Keyboard.Focus(editor.InputContainer);
                        }
                    }
                    finally
                    {
                        editor._isGotFocusByMouseDown = false;
                    }

                    // This is set even when a click inside the popup skipped the Focus call.
                    keyBoardFocusChanged = true;
                }

                bool isWithinClient = IsAreaWithinClientValid(editor);
                if (!isWithinClient)
                {
                    // When the click is outside the client area but focus is inside, a focus
                    // change that left the active field inactive is repaired by
                    // UpdateActiveField(true) before returning.
                    if (editor.UiScope.IsKeyboardFocusWithin)
                    {
                        if (keyBoardFocusChanged && editor.ActiveField != null && !editor.ActiveField.IsActive)
                        {
                            editor.UpdateActiveField(true);
                        }
                    }

                    return;
                }

                // 点击DropDown区域时不进行后续动作
                if (isWithinDropDownPopup)
                {
                    return;
                }


                if (focusable)
                {
                    // A single left click is forwarded unless this same press just moved focus and
                    // a default active field exists that is not Hidden. For example, the first
                    // click that focuses an editor with a visible default field is not forwarded.
                    if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1 && (!keyBoardFocusChanged || editor.DefaultActiveField == null || editor.DefaultActiveField.Visibility == Visibility.Hidden))
                    {
                        editor.ProcessMouseClick(e);
                    }

                    // Set to true on a left double click and cleared in OnMouseUp. OnMouseMove
                    // checks it so that dragging does not change the selection.
                    editor.IsMouseDoubleClick = e.ChangedButton == MouseButton.Left && e.ClickCount == 2;
                }

                // SubTree capture keeps move and up events coming to UiScope's elements while the
                // mouse is dragged outside them.
                if (editor.UiScope.IsKeyboardFocusWithin && e.ChangedButton == MouseButton.Left)
                {
                    editor.IsMouseCapturingInProgress = true;
                    try
                    {
                        Mouse.Capture(editor.UiScope, CaptureMode.SubTree);
                    }
                    finally
                    {
                        editor.IsMouseCapturingInProgress = false;
                    }
                }
            }

            /// <summary>
            /// The double-click path applies the same client-area and popup filters as mouse down.
            /// It then forwards only a left double click with Shift released, on an enabled editor
            /// whose UiScope holds keyboard focus.
            /// </summary>
            static void ProcessMouseDoubleClick(FieldsEditor editor, MouseButtonEventArgs e)
            {
                //If arg.OriginalSource is within client area, hit test is also valid.
                //It is the scenario that a control(like Button) which can not get focus within the client area,
                // so the client still can get IsKeyboardFocusWithin is true
                if (!IsAreaWithinClientValid(editor))
                    return;


                if (editor.IsDropDownOpenInternal && DropDownWindow.IsDescendentOfDropDownWindow(editor.UiScope, e.OriginalSource as DependencyObject))
                    return;

                if (editor.Enabled &&
                    editor.UiScope != null && editor.UiScope.IsKeyboardFocusWithin &&
                    e.ChangedButton == MouseButton.Left &&
                    (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    editor.ProcessMouseDoubleClick(e);
                }
            }

            internal static void OnMouseMove(object sender, MouseEventArgs e)
            {
                // Like OnMouseUp, this handler ignores a sender with no owning editor.
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                // Moves raised while capture is being taken or released are ignored.
                if (editor == null || editor.IsMouseCapturingInProgress)
                    return;

                if (editor.IsDropDownOpenInternal && DropDownWindow.IsDescendentOfDropDownWindow(editor.UiScope, e.OriginalSource as DependencyObject))
                    return;

                //鼠标移动，只会产生选择，并不会产生Focus()的变化
                if (editor.UiScope.IsEnabled && IsViewValid(editor) && editor.UiScope.IsKeyboardFocusWithin && e.LeftButton == MouseButtonState.Pressed && editor.UiScope.IsMouseCaptured && (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control && !editor.IsMouseDoubleClick)
                {
                    // Reached only when UiScope is enabled, the view is laid out, focus is within,
                    // the left button is down, UiScope holds capture, Ctrl is up, and no double
                    // click is active.
                    editor.ProcessMouseMove(e);
                    e.Handled = true;
                }
            }

            /// <summary>
            /// With disposed segments, the result depends only on the watermark visual's layout.
            /// With no fields the result is false. Otherwise every field that has a Visual must be
            /// both measured and arranged, and fields with a null Visual are ignored.
            /// </summary>
            static bool IsViewValid(FieldsEditor editor)
            {
                if (editor.Segments.Disposed)
                {
                    FieldsInputContainer container = editor.InputContainer as FieldsInputContainer;
                    if ((container != null) && (container.WatermarkHolder != null))
                    {
                        FrameworkElement dv = container.WatermarkHolder.Visual;
                        if (dv != null)
                        {
                            return dv.IsArrangeValid && dv.IsMeasureValid;
                        }
                    }

                    return false;
                }

                if (!editor.HasFields)
                {
                    return false;
                }

                bool valid = true;
                foreach (Editors.Field field in editor.Fields)
                {
                    if (field.Visual != null)
                    {
                        if (!field.Visual.IsArrangeValid || !field.Visual.IsMeasureValid)
                        {
                            valid = false;
                        }
                    }
                }
                return valid;
            }

            /// <summary>
            /// The checks run in a fixed order: left button changed, right button released, owner
            /// found, enabled, parts present, capture held, and not inside the popup. Only then is
            /// the mouse capture released.
            /// </summary>
            internal static void OnMouseUp(object sender, MouseButtonEventArgs e)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                //针对于多按键的鼠标交互区分。默认点击是MouseButton.Left
                if (e.ChangedButton != MouseButton.Left)
                    return;

                //鼠标右键不可以选中区域
                if (e.RightButton != MouseButtonState.Released)
                    return;

                if (editor == null)
                    return;

                if (!editor.Enabled)
                    return;

                if (editor.UiScope == null || editor.InputContainer == null)
                    return;

                if (!editor.UiScope.IsMouseCaptured)
                    return;

                if (editor.IsDropDownOpenInternal && DropDownWindow.IsDescendentOfDropDownWindow(editor.UiScope, e.OriginalSource as DependencyObject))
                    return;

                // The event is marked handled only when UiScope is focusable, but capture is
                // released in both cases.
                if (editor.UiScope.Focusable)
                    e.Handled = true;

                editor.IsMouseCapturingInProgress = true;
                try
                {
                    editor.UiScope.ReleaseMouseCapture();
                }
                finally
                {
                    editor.IsMouseCapturingInProgress = false;
                }
                // Clearing this here lets the next drag change the selection again.
                editor.IsMouseDoubleClick = false;
            }

            /// <summary>
            /// The handler skips events that are already handled, and skips them while UiScope is
            /// inactive or IME input is in progress.
            /// </summary>
            internal static void OnMouseWheel(object sender, MouseWheelEventArgs e)
            {
                FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);

                if (editor != null && !e.Handled && editor.UiScope.IsActive && !editor.IsInIMEProcessing)
                {
                    // The sign picks the direction, and a Delta of 0 calls neither method. For
                    // example, Delta 120 calls ProcessMouseWheelUp, and Handled then becomes
                    // Spin.CanSpin && !ReadOnly && CanSpin(true).
                    if (e.Delta > 0)
                    {
                        editor.ProcessMouseWheelUp(e);
                    }
                    else if (e.Delta < 0)
                    {
                        editor.ProcessMouseWheelDown(e);
                    }

                    e.Handled = editor.Spin.CanSpin && !editor.ReadOnly && editor.CanSpin(e.Delta > 0);
                }
            }
        }
        #endregion //MouseEventHelper  

        #region SelectionCommandHelper

        static partial class SelectionCommandHelper
        {
            /// <summary>
            /// Binds 16 arrow, Home and End gestures, with and without Ctrl and Shift, and every
            /// binding shares OnQueryCommandStatus. The four field-navigation commands are added
            /// without a key gesture, and only for types that are neither NumberInputContainer nor
            /// GcNumber types.
            /// </summary>
            [SecuritySafeCritical, SecurityCritical]
            public static void RegisterClassHandlers(Type controlType)
            {
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.MoveRightByCharacter, Key.Right, ModifierKeys.None, OnRightKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.SelectLeftByCharacter, Key.Left, ModifierKeys.Shift, OnShiftLeftKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.MoveRightByField, Key.Right, ModifierKeys.Control, OnControlRightKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.SelectLeftByField, Key.Left, ModifierKeys.Control | ModifierKeys.Shift, OnControlShiftLeftKeyDownHandler, OnQueryCommandStatus);
                
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.MoveLeftByCharacter, Key.Left, ModifierKeys.None, OnLeftKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.SelectRightByCharacter, Key.Right, ModifierKeys.Shift, OnShiftRightKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.MoveLeftByField, Key.Left, ModifierKeys.Control, OnControlLeftKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.SelectRightByField, Key.Right, ModifierKeys.Control | ModifierKeys.Shift, OnControlShiftRightKeyDownHandler, OnQueryCommandStatus);

                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.MoveToFirst, Key.Home, ModifierKeys.None, OnHomeKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.MoveToFirstFieldStart, Key.Home, ModifierKeys.Control, OnControlHomeKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.SelectToFirst, Key.Home, ModifierKeys.Shift, OnShiftHomeKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.SelectToFirstFieldStart, Key.Home, ModifierKeys.Control | ModifierKeys.Shift, OnControlShiftHomeKeyDownHandler, OnQueryCommandStatus);

                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.MoveToLast, Key.End, ModifierKeys.None, OnEndKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.MoveToLastFieldEnd, Key.End, ModifierKeys.Control, OnControlEndKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.SelectToLast, Key.End, ModifierKeys.Shift, OnShiftEndKeyDownHandler, OnQueryCommandStatus);
                CommandBindingHelper.AddClassCommandBinding(controlType, FieldsEditingCommands.SelectToLastFieldEnd, Key.End, ModifierKeys.Control | ModifierKeys.Shift, OnControlShiftEndKeyDownHandler, OnQueryCommandStatus);

                if (!typeof(NumberInputContainer).IsAssignableFrom(controlType) &&
                    !typeof(GcNumber).IsAssignableFrom(controlType))
                {
                    CommandManager.RegisterClassCommandBinding(controlType, new CommandBinding(FieldsEditingCommands.NextField, OnNextFieldCommandExecuted, OnQueryCommandStatus));
                    CommandManager.RegisterClassCommandBinding(controlType, new CommandBinding(FieldsEditingCommands.NextFieldThenControl, OnNextFieldThenControlCommandExecuted, OnQueryCommandStatus));
                    CommandManager.RegisterClassCommandBinding(controlType, new CommandBinding(FieldsEditingCommands.PreviousField, OnPreviousFieldCommandExecuted, OnQueryCommandStatus));
                    CommandManager.RegisterClassCommandBinding(controlType, new CommandBinding(FieldsEditingCommands.PreviousFieldThenControl, OnPreviousFieldThenControlCommandExecuted, OnQueryCommandStatus));
                   }
            }


            /// <summary>
            /// Each arrow handler applies the same guard: the editor exists, is enabled, and the
            /// command source is in its scope. The handler then passes its own modifier combination
            /// to ProcessLeftKey or ProcessRightKey.
            /// </summary>
            static void OnLeftKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);
                if (editor != null && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessLeftKey(ModifierKeys.None);
                }
            }

            static void OnShiftLeftKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);
                if (editor != null && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessLeftKey(ModifierKeys.Shift);
                }
            }

            static void OnControlLeftKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);
                if (editor != null && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessLeftKey(ModifierKeys.Control);
                }
            }

            static void OnControlShiftLeftKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);
                if (editor != null && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessLeftKey(ModifierKeys.Control | ModifierKeys.Shift);
                }
            }

            /// <summary>
            /// This is the right-arrow counterpart of OnLeftKeyDownHandler. It uses the same guard
            /// and passes ModifierKeys.None to ProcessRightKey.
            /// </summary>
            static void OnRightKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);
                if (editor != null && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessRightKey(ModifierKeys.None);
                }
            }

            static void OnShiftRightKeyDownHandler(object target, ExecutedRoutedEventArgs args)
            {
                FieldsEditor editor = GetFieldsEditor(target as FrameworkElement);
                if (editor != null && editor.Enabled && editor.IsSourceInScope(args.Source))
                {
                    editor.ProcessRightKey(ModifierKeys.Shift);
                }
            }
        }
        #endregion //SelectionCommandHelper 
    }
}
