/*
 * Nested action types for the date-time fields editor. The two command actions, set-to-now and
 * complete-input, share a base that gives typed access to the editor. Each one returns at once
 * while a drop-down is open, and it sets NeedCheckModified only for the length of its editor call.
 * The private classes below hold a few values and one Apply method. The editor fills their public
 * fields and passes that method as an OperationCallback to SegmentsActionExecutor.Execute, which
 * later invokes it with the target and context. Each Apply method writes into the editor's
 * ValueHolder or spins the value.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	using System;
	using GrapeCity.Windows;
	using GrapeCity.Windows.Views;
	using GrapeCity.Windows.Text;

    internal partial class DateTimeFieldsEditor
    {
        #region AbstractFieldsEditorAction


        /// <summary>
        /// Common base for keyboard-command actions of the date-time editor. Editor casts the
        /// inherited Owner with "as", so it yields null rather than throwing when the owner is some
        /// other kind of fields editor.
        /// </summary>
        public abstract class ActionBase : GrapeCity.Windows.Views.FieldsEditor.AbstractFieldsEditorAction
        {
            public ActionBase(DateTimeFieldsEditor owner) : base(owner) { }

			public DateTimeFieldsEditor Editor => Owner as DateTimeFieldsEditor;
        }

        #endregion //AbstractFieldsEditorAction

        #region SetNow

        protected class SetNowAction : DateTimeFieldsEditor.ActionBase
        {
            public SetNowAction(DateTimeFieldsEditor owner) : base(owner) { }
            public override void Run()
            {
                if (IgnoreActionWhenDropDownOpen)
                    return;
                // NeedCheckModified is raised before the value changes and cleared in the finally
                // block, so it falls back to false even when SetToNow or the range check throws.
                Editor.NeedCheckModified = true;
                try
                {
                    Editor.SetToNow();
                    // When the host is not active, the range action is applied straight away with
                    // preserverLevel false, so any correction to the new value runs as its own
                    // executor action.
                    if (!Editor.UiScope.IsActive)
                    {
                        Editor.CheckValueRange(Editor.Value, false);
                    }
                }
                finally
                {
                    Editor.NeedCheckModified = false;
                }
            }
        }
        #endregion  //SetNow

        #region CompleteInput

        /// <summary>
        /// Same shape as SetNowAction, but it commits the typed field text through CompleteInput
        /// instead of loading the current time.
        /// </summary>
        protected class CompleteInputAction : DateTimeFieldsEditor.ActionBase
        {
            public CompleteInputAction(DateTimeFieldsEditor owner) : base(owner) { }
            public override void Run()
            {
                if (IgnoreActionWhenDropDownOpen)
                    return;

                // The flag is cleared in finally, so an exception from CompleteInput or the range
                // check cannot leave it set.
                Editor.NeedCheckModified = true;
                try
                {
                    Editor.CompleteInput();

                    if (!Editor.UiScope.IsActive)
                    {
                        Editor.CheckValueRange(Editor.Value, false);
                    }
                }
                finally
                {
                    Editor.NeedCheckModified = false;
                }
            }
        }
        #endregion  //CompleteInput

        /// <summary>
        /// Holds the value for SetValueInTransaction; ApplySetValue runs as the executor callback
        /// and stores Value2 in ValueHolder without any range check of its own.
        /// </summary>
        private sealed class SetValueAction
        {
            public DateTimeFieldsEditor Owner;
            public DateTime? Value2;

            public SetValueAction()
            {
            }

            internal void ApplySetValue(OperationTarget target, OperationContext context)
            {
                this.Owner.ValueHolder.Value = this.Value2;
            }
        }

        private sealed class SetEditModeAction
        {
            public DateTimeFieldsEditor Owner;
            public FieldsEditMode Mode;

            public SetEditModeAction()
            {
            }

            /// <summary>
            /// Reads the value before switching modes and writes it back afterwards, so the same
            /// date is reapplied under the new hidden and locked state of the segments; a null
            /// value is not written back. LeftSide shows and locks the segments, RightSide hides
            /// and locks them, and Unfixed hides and unlocks them. Any other mode throws. The
            /// method ends with a range check that writes straight into the holder, because it is
            /// already running inside an executor action.
            /// </summary>
            internal void ApplyEditMode(OperationTarget target, OperationContext context)
            {
                DateTime? datetime2 = this.Owner.ValueHolder.Value;
                this.Owner.m_fieldsEditMode = this.Mode;
                SegmentedText segments2 = target as SegmentedText;
                if (segments2 != null)
                {
                    switch (this.Mode)
                    {
                        case FieldsEditMode.LeftSide:
                            segments2.IsHidden = false;
                            segments2.IsLocked = true;
                            break;

                        case FieldsEditMode.RightSide:
                            segments2.IsHidden = true;
                            segments2.IsLocked = true;
                            break;

                        case FieldsEditMode.Unfixed:
                            segments2.IsHidden = true;
                            segments2.IsLocked = false;
                            break;
                        default:
                            throw new ArgumentException("value");
                    }
                    segments2.ResetSelection();
                }
                if (datetime2.HasValue)
                {
                    this.Owner.ValueHolder.Value = datetime2;
                }
                this.Owner.CheckValueRange(this.Owner.Value, true);
            }
        }

        private sealed class SegmentEditor
        {
            public DateTimeFieldsEditor Owner;
            public DateTime? Value3;

            public SegmentEditor()
            {
            }

            /// <summary>
            /// Used by SetValueCore. It stores the new value, resets the selection, and ORs the
            /// range-validation result into the context, so an out-of-range value is visible to
            /// whoever called Execute.
            /// </summary>
            internal void ApplyValueWithRange(OperationTarget target, OperationContext context)
            {
                this.Owner.ValueHolder.Value = this.Value3;
                (target as SegmentedText2).ResetSelection();
                context.OperationResult |= this.Owner.RaiseSegmentsMaxMinValidateEvnet(true);
            }
        }

        private sealed class SetRecommendedAction
        {
            public DateTimeFieldsEditor Owner;
            public DateTime Date;

            public SetRecommendedAction()
            {
            }

            /// <summary>
            /// Only CurrentDate on the holder changes here; the editor's Value is left as it is.
            /// </summary>
            internal void ApplyRecommended(OperationTarget target, OperationContext context)
            {
                this.Owner.ValueHolder.CurrentDate = this.Date;
            }
        }

        #region Spin

        /// <summary>
        /// SpinUpAction and SpinDownAction differ only in the direction they pass to
        /// SpinEntireValue; the span is set by the caller before Execute.
        /// </summary>
        private sealed class SpinUpAction
        {
            public DateTimeFieldsEditor Owner;
            public TimeSpan Span;

            public SpinUpAction()
            {
            }

            internal void ApplySpinUp(OperationTarget target, OperationContext context)
            {
                this.Owner.SpinEntireValue(this.Span, true);
            }
        }

        private sealed class SpinDownAction
        {
            public DateTimeFieldsEditor Owner;
            public TimeSpan Span;

            public SpinDownAction()
            {
            }

            internal void ApplySpinDown(OperationTarget target, OperationContext context)
            {
                this.Owner.SpinEntireValue(this.Span, false);
            }
        }

        #endregion  //Spin
    }
}
