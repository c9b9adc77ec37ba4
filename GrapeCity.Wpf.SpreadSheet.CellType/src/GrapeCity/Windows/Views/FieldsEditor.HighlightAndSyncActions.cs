/*
 * Sets up an editor's selection, and pushes a drop-down choice into its field, by running
 * operations on the owner's segments through the owner's action executor. HighlightTextAction
 * picks the initial selection from the owner's HighlightText mode. It can put a caret at the
 * default active field, select everything, or select one field, and then it releases mouse capture
 * on UiScope. SyncDropDownDataAction copies a combo's selected index into the drop-down field and
 * raises the max/min validation, all inside one executed operation. It then sets the caret and, if
 * the operation did not fail, may raise a key-exit. It sets the owner's NeedCheckModified to true
 * only while that operation runs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Security;

using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System.Windows.Controls;
using System.ComponentModel;
using Editors = GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Windows.Views
{
    abstract internal partial class FieldsEditor
    {
        #region HighlightTextAction

        protected partial class HighlightTextAction : AbstractFieldsEditorAction
        {
            /// <summary>
            /// The three modes are handled as an if/else-if chain. In SelectField mode with no
            /// visible default active field, none of the inner code runs, so no select action is
            /// executed and mouse capture is not released.
            /// </summary>
            public override void Run()
            {
                if (Owner.HighlightText == HighlightText.SelectField)
                {
                    if (Owner.DefaultActiveField != null && Owner.DefaultActiveField.Visibility == Visibility.Visible)
                    {
                        int segIndex = Owner.DefaultActiveField.SegmentIndex;
                        // The offset starts at 0 and is replaced by the segment's DefaultSelection
                        // only when the segment can be read. If the field has SegmentIndex -1, the
                        // position stays (-1, 0).
                        CharPosition pos = new CharPosition(segIndex, 0);
                        if (segIndex != -1)
                        {
                            // A disposed Segments collection is not indexed into; instead the
                            // position's segment index is forced to -1.
                            if (Owner.Segments.Disposed)
                                pos.SegmentIndex = -1;
                            else
                            {
                                AbstractSegment seg = Owner.Segments.Items[segIndex] as AbstractSegment;
                                if (seg != null)
                                    pos.Offset = seg.DefaultSelection;
                            }
                        }

                        // The same position is passed as both start and end, so the result is a
                        // collapsed caret rather than a range.
                        Owner.SegmentsActionExecutor.Execute(ActionRegistry.SelectActionKey, new object[] { pos, pos }, false, false);

                        Owner.UiScope.ReleaseMouseCapture();

                        return;
                    }
                }
                else if (Owner.HighlightText == HighlightText.All)
                {
                    Owner.SegmentsActionExecutor.Execute(ActionRegistry.SelectAllActionKey, new object[0] { }, false, false);

                    Owner.UiScope.ReleaseMouseCapture();

                    return;
                }
                else
                {
                    // This is the fallback mode. It selects one field, or selects everything when
                    // no field can be found.
                    int segmentIndex = -1;
                    if (Owner.DefaultActiveField != null && Owner.DefaultActiveField.Visibility == Visibility.Visible)
                    {
                        segmentIndex = Owner.DefaultActiveField.SegmentIndex;
                    }
                    else
                    {
                        // Without a visible default field, the search starts from the lower of the
                        // two selection segment indexes. For example, start 3 and end 1 give 1,
                        // and GetNextField then searches from segment 1.
                        segmentIndex = Math.Min(Owner.Segments.SelectionStart.SegmentIndex, Owner.Segments.SelectionEnd.SegmentIndex);
                        segmentIndex = TextPositionHelper.GetNextField(Owner.Segments, segmentIndex, true, false, true, true);
                    }

                    // A -1 from either source, or disposed segments, falls back to select-all.
                    // Otherwise the found index is passed to the select-word action as its only
                    // argument.
                    if (segmentIndex == -1 || Owner.Segments.Disposed)
                        Owner.SegmentsActionExecutor.Execute(ActionRegistry.SelectAllActionKey, new object[0] { }, false, false);
                    else
                        Owner.SegmentsActionExecutor.Execute(ActionRegistry.SelectWordActionKey, new object[1] { segmentIndex }, false, false);

                    Owner.UiScope.ReleaseMouseCapture();
                }
            }
        }

        #endregion //HighlightTextAction


        #region SyncDropDownDataAction

        /// <summary>
        /// Applies a value chosen in a list drop-down to its field and then sets the caret. The
        /// path taken depends on whether the field currently has focus.
        /// </summary>
        protected class SyncDropDownDataAction : AbstractFieldsEditorAction
        {
            /// <summary>
            /// The drop-down is also read as an Editors.Field through the Field property.
            /// </summary>
            IListDropDown _dropDownField;

            #region Constructors

            public SyncDropDownDataAction(FieldsEditor owner, IListDropDown dropDownField) : this(owner)
            {
                this._dropDownField = dropDownField;
            }

            SyncDropDownDataAction(FieldsEditor owner) : base(owner)
            {
            }

            #endregion //Constructors

            #region Properties

            Editors.Field Field
            {
                // The as-cast yields null when the drop-down is not a Field.
                get { return _dropDownField as Editors.Field; }
            }

            IListDropDown DropDownField
            {
                get { return _dropDownField; }
            }
            
            #endregion //Properties

            #region Methods

            public override void Run()
            {
                // This flag comes from the base action. When it is set, nothing is synced.
                if (this.IgnoreActionWhenDropDownOpen)
                {
                    return;
                }


                // Read-only editors and a missing owner or drop-down return before any state is
                // touched.
                if (Owner == null || Owner.ReadOnly || DropDownField == null)
                {
                    //只读不相应任何，包括focus的变化
                    return;
                }
                
                // A null Field (the drop-down is not a Field) is sent to the inactive path, the
                // same as a field that is not active.
                Field field = Field;
                if (field != null && field.IsActive)
                {
                    //有焦点与没焦点会产生不一样的结果
                    SyncDataWhenActive(field);
                }
                else
                {
                    SyncDataWhenInactive(field);
                }
            }

            /// <summary>
            /// Only three field kinds expose a FieldDropDownCombo. Any other type yields null, and
            /// the caller then leaves the selected index unchanged.
            /// </summary>
            FieldDropDownCombo GetFieldDropDown(Editors.Field field)
            {
                MaskEnumerationField maskField = field as MaskEnumerationField;
                if (maskField != null)
                    return maskField.FieldDropDown;

                DateEraField dateEraField = Field as DateEraField;
                if (dateEraField != null)
                    return dateEraField.FieldDropDown;

                DateMonthField dateMonthField = Field as DateMonthField;
                if (dateMonthField != null)
                    return dateMonthField.FieldDropDown;

                return null;
            }

            /// <summary>
            /// Copies the combo's SelectedIndex into the drop-down. It does nothing when
            /// GetFieldDropDown returns null.
            /// </summary>
            void UpdateDropDownFieldSelectedIndex()
            {
                FieldDropDownCombo combo = GetFieldDropDown(Field);
                if (combo != null)
                {
                    DropDownField.SelectedIndex = combo.SelectedIndex;
                }
            }

            /// <summary>
            /// An inclusive range test that works in either order. For example, start 5, end 2 and
            /// index 3 are swapped to the range 2..5, and the result is true.
            /// </summary>
            bool IsInSelection(int segIndexSelectionStart, int segIndexSelectionEnd, int segmentIndex)
            {
                int min = segIndexSelectionStart;
                int max = segIndexSelectionEnd;
                int index = segmentIndex;

                if(min > max)
                {
                    int temp = min;
                    min = max;
                    max = temp;
                }

                return ((min <= index) && (index <= max));
            }

            //焦点不在Field上
            void SyncDataWhenInactive(Editors.Field field)
            {
                int segIndexSelectionStart = Owner.Segments.SelectionStart.SegmentIndex;
                int segIndexSelectionEnd = Owner.Segments.SelectionEnd.SegmentIndex;

                // NeedCheckModified is true only for the duration of the executed operation below
                // and is reset right after it returns.
                Owner.NeedCheckModified = true;
                OperationContext operationContext = Owner.SegmentsActionExecutor.Execute(
                   (OperationTarget segments, OperationContext oc) =>
                   {
                                UpdateDropDownFieldSelectedIndex();

                                // The validation result is OR-ed into OperationResult. The
                                // selection is restored only if nothing at all was flagged.
                                oc.OperationResult |= Owner.RaiseSegmentsMaxMinValidateEvnet(false);

                                if (oc.OperationResult == OperationResult.None)
                                {
                                    //因为修改真实文本，而导致Selection变化

                                    CharPosition start = oc.OriginalSelectionStart;
                                    CharPosition end = oc.OriginalSelectionEnd;

                                    // If the text changed, the selection collapses. When the
                                    // original end lay in this field, the caret moves to the
                                    // field's editable length; otherwise it stays at the original
                                    // end.
                                    if(oc.OriginalText != segments.Text)
                                    {
                                        if(end.SegmentIndex == field.SegmentIndex)
                                        {
                                            //光标在这里只会在Field的开头或者结尾
                                            end = new CharPosition(end.SegmentIndex, field.GetEditableLength());
                                            start = end;
                                        }
                                        else
                                        {
                                            //不随着修改而变化
                                            start = end;
                                        }
                                    }

                                    segments.SelectCore(start, end, false);
                                }
                   }, true, true, true);
                Owner.NeedCheckModified = false;

                // Success means only that the Fail bit is clear; other result flags do not block
                // the exit.
                bool applySucceed = ((operationContext.OperationResult & OperationResult.Fail) != OperationResult.Fail);

                CharPosition lastPos = TextPositionHelper.GetLastPosition(Owner.Segments, true, true);

                // For an inactive field, the key-exit fires only when the last position in the
                // segments belongs to this same field.
                if (applySucceed && Owner.CanExitOnLastChar && lastPos.SegmentIndex == field.SegmentIndex)
                {
                    Owner.OnKeyExit(new KeyExitEventArgs(Editors.ExitKey.CharInput));
                }
            }

            //焦点在Field上
            void SyncDataWhenActive(Editors.Field field)
            {
                Owner.NeedCheckModified = true;

                //需要把焦点移动到下一个Field上，如果没有下一个的话
                //需要把光标放在文本的最后
                OperationContext operationContext = Owner.SegmentsActionExecutor.Execute(
                  (OperationTarget segments, OperationContext oc) =>
                  {
                     UpdateDropDownFieldSelectedIndex();

                     oc.OperationResult |= Owner.RaiseSegmentsMaxMinValidateEvnet(false);

                     if (oc.OperationResult == OperationResult.None)
                     {
                         // Moves the caret to the start of the next field. When GetNextField
                         // returns -1, the caret goes after the field's current text.
                         int segIndexNext = TextPositionHelper.GetNextField(segments, field.SegmentIndex, true, true);

                         CharPosition pos;
                         if (segIndexNext != -1)
                         {
                             pos = new CharPosition(segIndexNext, 0);
                         }
                         else
                         {
                             //只可以放在文本的后面
                             pos = new CharPosition(field.SegmentIndex, field.Segment.CurrentLength);
                         }

                         segments.SelectCore(pos, pos);
                     }
                  }, true, true, true);
                Owner.NeedCheckModified = false;

                bool applySucceed = ((operationContext.OperationResult & OperationResult.Fail) != OperationResult.Fail);

                // Unlike the inactive path, this exits whenever the operation succeeded and
                // CanExitOnLastChar is set, whichever field it is.
                if (applySucceed && Owner.CanExitOnLastChar)
                {
                    Owner.OnKeyExit(new KeyExitEventArgs(Editors.ExitKey.CharInput));
                }
            }
            #endregion //Methods
        }
        #endregion
    }
}
