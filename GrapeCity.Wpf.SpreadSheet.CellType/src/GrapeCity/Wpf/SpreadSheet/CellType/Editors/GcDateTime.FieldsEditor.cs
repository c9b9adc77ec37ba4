/*
 * Date-time editor built on the generic fields editor. The date lives in a lazily created
 * DateTimeSpinModel (ValueHolder), and most changes to it run as callbacks inside
 * SegmentsActionExecutor. The executor hooks then snapshot the old value, clamp the new one,
 * compare the two, push value and number to the GcDateTime owner, and raise ValueChanged and
 * ValueEdited. Range handling follows RangeActionMode, which is taken from the first
 * RangeValidator in the owner's validator set and keeps, clamps, clears or restores out-of-range
 * values. Spinning, key commands, display fields and the yyyyMMddHHmmss number conversion all work
 * on this one value.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Globalization;
	using System.Reflection;
	using System.Security;
	using System.Security.Permissions;
	using System.Text;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Input;

	using GrapeCity.Windows;
	using GrapeCity.Windows.Text;
	using GrapeCity.Windows.Views;
	using GrapeCity.Windows.Controls;


	internal partial class DateTimeFieldsEditor : FieldsEditor
	{

		#region fields
		/// <summary>
		/// Host control that owns this editor; value and number changes are pushed back to it
		/// through SetValueFromEditor and SetNumberFromEditor.
		/// </summary>
		readonly GcDateTime m_owner;
		/// <summary>
		/// Value as it stood before the current executor action, refreshed again by every sync; the
		/// hooks compare it with Value to decide whether the value changed.
		/// </summary>
		DateTime? m_originalValue;
		/// <summary>
		/// Created on first use by ValueHolder, and registered as a snapable with the executor in
		/// CreateSegmentsActionExecutor.
		/// </summary>
		DateTimeSpinModel m_valueHolder;
		/// <summary>
		/// Assigned only inside SetEditModeAction.ApplyEditMode, so a change made through the
		/// EditMode setter always passes through an executor action.
		/// </summary>
		FieldsEditMode m_fieldsEditMode;
		private bool m_hasFocus;
		SpinSettings m_spin;
		/// <summary>
		/// Types that already have command handlers. A type equal to or derived from a listed type
		/// is skipped, and registering a base of a listed type throws.
		/// </summary>
		static List<Type> s_registeredTypes = new List<Type>(4);
		/// <summary>
		/// Fourteen digits, year down to second. For example, 1 January of year 1 at midnight
		/// formats as 00010101000000, which becomes the long 10101000000.
		/// </summary>
		private const string NumberFormat = "yyyyMMddHHmmss";
		DateDisplayController m_dateDisplayController;
		AlternateTextDisplay m_alternateTextDisplay;
		/// <summary>
		/// Set only around the SetValueFromEditor call in SyncValueToOwner, so that code reacting to the owner's
		/// change can recognise it as coming from this editor.
		/// </summary>
		bool m_isSyncingFromEditor;
		/// <summary>
		/// Set only around the SetNumberFromEditor call in SyncValueToOwner, for the same reason as
		/// IsSyncingFromEditor.
		/// </summary>
		bool m_isUpdatingNumber;
		/// <summary>
		/// When true, RaiseValueChanged and RaiseValueEdited return without calling any handler.
		/// </summary>
		bool m_eventsSuppressed;
		/// <summary>
		/// m_max and m_min are copied from the owner's MaxDate and MinDate in the constructor;
		/// range validation, clamping and spin limits all read them.
		/// </summary>
		DateTime m_max;
		DateTime m_min;
		// fields for events.
		private static readonly object ValueChangedEventKey = new object();
		private static readonly object ValueEditedEventKey = new object();
		/// <summary>
		/// Last value seen inside the bounds. ApplyRangeAction uses it as the replacement under the
		/// Restore option.
		/// </summary>
		DateTime? m_recommendedDateValue;
		/// <summary>
		/// Copied from the first RangeValidator's AdjustValueOnFocus; NeedsRangeMonitoring requires
		/// it to be true.
		/// </summary>
		bool m_adjustValueOnFocus;
		/// <summary>
		/// True only while ProcessTextInputCore is running the base input processing.
		/// </summary>
		bool m_isTextInputProcessing;

		#endregion //fields

		#region ctor

        /// <summary>
        /// The owner's bounds are copied into fields here. The display controller has to be created
        /// first because the alternate-text display takes it as an argument.
        /// </summary>
        public DateTimeFieldsEditor(GcDateTime owner) : base(owner)
        {
            m_owner = owner;
            MaxDateTime = owner.MaxDate;
            MinDateTime = owner.MinDate;
            m_dateDisplayController = new DateDisplayController(this);
            m_alternateTextDisplay = new AlternateTextDisplay(this, m_dateDisplayController);
        }
		#endregion //ctor

        #region internal properties

        /// <summary>
        /// Never returns null, because a new model is created on the first read.
        /// </summary>
        internal DateTimeSpinModel ValueHolder
        {
            get
            {
                if (m_valueHolder == null)
                {
                    m_valueHolder = new DateTimeSpinModel();
                }
                return m_valueHolder;
            }
        }

        internal GcDateTime Editor => m_owner;

        /// <summary>
        /// The setter does nothing when the mode is unchanged. Otherwise it applies the mode in an
        /// executor action, where the value is reapplied and range-checked, and then remeasures the
        /// inputable fields so their literals show correctly.
        /// </summary>
        internal FieldsEditMode EditMode
        {
            get => m_fieldsEditMode;
            set
            {
                SetEditModeAction action = new SetEditModeAction();
                action.Owner = this;
                action.Mode = value;
                if (m_fieldsEditMode != action.Mode)
                {
                    SegmentsActionExecutor.Execute(new OperationCallback(action.ApplyEditMode), false, true, false);
                    InvalidateInputFields();
                }
            }
        }

        /// <summary>
        /// Returns _ftc in every case, so each check below that compares SpinScope with _ftc takes
        /// its _ftc branch.
        /// </summary>
        internal FieldKind SpinScope => FieldKind._ftc;

        /// <summary>
        /// True when the fields hold text that does not form a date, meaning there is no value but
        /// the owner does not count as empty.
        /// </summary>
        internal bool HasInvalidText => !Value.HasValue && !Editor.IsEmpty;

        internal bool IsSyncingFromEditor
        {
            get => m_isSyncingFromEditor;
            set => m_isSyncingFromEditor = value;
        }

        internal bool IsUpdatingNumber
        {
            get => m_isUpdatingNumber;
            set => m_isUpdatingNumber = value;
        }

        internal bool EventsSuppressed
        {
            get => m_eventsSuppressed;
            set => m_eventsSuppressed = value;
        }

        public override DisplayController2 DisplayController => m_dateDisplayController;

        public override AlternateTextDisplay DisplayAlternateTextManager => m_alternateTextDisplay;

        /// <summary>
        /// False when the display controller is not a DateDisplayController.
        /// </summary>
        internal bool IsTextStateActive
        {
            get
            {
                DateDisplayController controller = DisplayController as DateDisplayController;
                return controller != null && controller.IsTextStateActive;
            }
        }

        #endregion //internal properties

		#region public properties

		#region Value //pub-prop

		/// <summary>
		/// Defaults to Keep, under which ValidateRange reports success for any value until
		/// a range validator selects another action.
		/// </summary>
		OperationOptions m_rangeActionMode = OperationOptions.Keep;

		/// <summary>
		/// Equal values return at once. The executor is locked while the value is set, so the
		/// after-action hook, which checks IsUnlocked, does not sync or raise value events in the
		/// middle. If SetValueCore throws, the exception is swallowed and the owner is reset to the
		/// editor's current value. After unlocking, OnSetTextCompleted pushes value and number to
		/// the owner, and pending events are raised only when an action actually ran, meaning the
		/// context is non-null.
		/// </summary>
		public DateTime? Value
		{
			get => ValueHolder.Value;
			set
			{
				if (value == Value) return;

				OperationContext context = null;
				SegmentsActionExecutor.Lock();
				try
				{
					context = SetValueCore(value);
				}
				catch
				{
					m_owner.SetValueFromEditor(Value);
				}
				finally
				{
					SegmentsActionExecutor.Unlock();
				}
				OnSetTextCompleted(context);
				if (context != null)
				{
					RaisePendingEvents(context);
				}
			}
		}

        /// <summary>
        /// Returns null without executing when the value already matches, and the caller then skips
        /// RaisePendingEvents.
        /// </summary>
        OperationContext SetValueCore(DateTime? value)
        {
            SegmentEditor action = new SegmentEditor();
            action.Owner = this;
            action.Value3 = value;
            OperationContext context = null;
            if (action.Value3 != Value)
            {
                context = SegmentsActionExecutor.Execute(new OperationCallback(action.ApplyValueWithRange), true, true);
            }
            return context;
        }

        #endregion

        #region Number
        /// <summary>
        /// With no fields, a stored value is dropped when the owner's p_gse is set. If the segments
        /// are a SegmentedText, value and number are each pushed to the owner only when they differ
        /// from it. After that the display fields are refreshed, and the alternate text is reset
        /// directly while the host is inactive.
        /// </summary>
        internal override void OnSetTextCompleted(OperationContext context)
        {
            SegmentedText segments = Segments as SegmentedText;
            if (!HasFields)
            {
                if (ValueHolder.Value.HasValue && Editor != null && Editor.p_gse)
                {
                    ValueHolder.Value = null;
                }
            }
            if (segments != null)
            {
                if (Value != m_owner.Value)
                {
                    m_owner.SetValueFromEditor(Value);
                }

                if (Number != m_owner.Number)
                {
                    m_owner.SetNumberFromEditor(Number);
                }
            }
            UpdateDisplayFields();
            if (!UiScope.IsActive)
            {
                ResetAlternateText(false);
            }
            base.OnSetTextCompleted(context);
        }

        #endregion

        /// <summary>
        /// The value counts as changed when it differs from the pre-action snapshot or from the
        /// owner's value. The owner is synced before base.OnRaisePendingTextChangedEvent runs.
        /// Modified is set only when CheckModifiedOnDropDownValueSubmission allows it, and
        /// ValueChanged and ValueEdited come last, after the snapshots, literals and display fields
        /// are refreshed.
        /// </summary>
        internal override void OnRaisePendingTextChangedEvent(OperationContext context)
        {
            bool valueChanged = false;
            if (Editor != null)
            {
                if (m_originalValue != Value || Value != Editor.Value)
                {
                    valueChanged = true;
                    SyncValueToOwner();
                }
            }

            Editor.IsInvalidText = HasInvalidText;
            base.OnRaisePendingTextChangedEvent(context);
            if (valueChanged && CheckModifiedOnDropDownValueSubmission)
            {
                Modified = true;
            }
            UpdateFieldSnapshots();
            if (ShowLiterals != ShowLiterals.None)
            {
                RefreshFieldLiterals();
            }
            UpdateDisplayFields();

            if (valueChanged)
            {
                RaiseValueEvents();
            }
        }

        #region DateTime Max & Min

        internal DateTime MaxDateTime
        {
            get => m_max;
            set => m_max = value;
        }

        internal DateTime MinDateTime
        {
            get => m_min;
            set => m_min = value;
        }

        #endregion  //DateTime Max & Min

        /// <summary>
        /// With considerMax false, clamping happens only when the value is non-null and the owner's
        /// p_ecb is set; otherwise the value is returned unchanged. When clamping applies, both
        /// bounds are checked and the bound takes the Kind of the input. Example: with bounds from
        /// year 2000 to 2010, a Local value in 2012 returns MaxDateTime marked Local. A null value
        /// returns null.
        /// </summary>
        internal DateTime? ClampToRange(DateTime? value, bool considerMax)
        {
            bool canmin = value.HasValue && m_owner.p_ecb;
            if (!considerMax && !canmin)
            {
                return value;
            }

            if (value.HasValue && value.Value > MaxDateTime)
            {
                return new DateTime?(DateTime.SpecifyKind(MaxDateTime, value.Value.Kind));
            }
            if (value.HasValue && value.Value < MinDateTime)
            {
                return new DateTime?(DateTime.SpecifyKind(MinDateTime, value.Value.Kind));
            }

            return value;
        }

        #region Number end


        /// <summary>
        /// Value as a yyyyMMddHHmmss long, or 0 for null. The setter converts back using the
        /// holder's ResultKind; zero, negative and unparsable numbers all become a null Value.
        /// </summary>
        public long Number
        {
            get => ToNumber(Value);
            set
            {
                if (value != Number)
                    Value = FromNumber(value, ValueHolder.ResultKind);
            }
        }

        #endregion //Number column

        /// <summary>
        /// Runs SetNowCore inside an executor action so the usual before, after and range hooks
        /// apply.
        /// </summary>
        internal void SetToNow()
        {
			SegmentsActionExecutor.Execute(new OperationCallback(SetNowCore), true, true);
        }

        /// <summary>
        /// The snapshot is refreshed first, so later hooks do not treat the same change as new.
        /// Syncing is skipped when the owner's p_ech or p_eci is set and the owner already matches.
        /// Otherwise value and number are each pushed only when they differ, with
        /// IsSyncingFromEditor or IsUpdatingNumber raised just around the matching call.
        /// </summary>
        void SyncValueToOwner()
        {
            m_originalValue = Value;
            bool skipSync = (Editor.p_ech || Editor.p_eci) && Editor.Value == Value && Editor.Number == Number;
            if (!skipSync)
            {
                if (Editor.Value != Value)
                {
                    IsSyncingFromEditor = true;
                    Editor.SetValueFromEditor(Value);
                    IsSyncingFromEditor = false;
                }

                if (Editor.Number != Number)
                {
                    IsUpdatingNumber = true;
                    Editor.SetNumberFromEditor(Number);
                    IsUpdatingNumber = false;
                }
            }
        }
        /// <summary>
        /// ValueChanged is always raised before ValueEdited.
        /// </summary>
        private void RaiseValueEvents()
        {
            RaiseValueChanged(EventArgs.Empty);
            RaiseValueEdited(EventArgs.Empty);
        }

        #region IsSingleDayPart

		/// <summary>
		/// OnHasFocusChanged runs only when the flag actually changes.
		/// </summary>
		internal bool HasFocus
        {
            get => this.m_hasFocus;
            set
            {
                if (m_hasFocus != value)
                {
                    m_hasFocus = value;
                    OnHasFocusChanged();
                }
            }
        }


		#endregion//IsSingleDayPart

		#region BasicInputMode

		/// <summary>
		/// Always false in Unfixed mode; otherwise it needs both focus and fields. CompleteInput
		/// and UpdateFieldSnapshots depend on it.
		/// </summary>
		internal virtual bool CanSpinFields
        {
            get
            {
                return EditMode == GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsEditMode.Unfixed
                    ? false
                    : HasFocus && HasFields;
            }
        }


		#endregion

		#region SingleDayText

		/// <summary>
		/// Joins the text of every field, using DisplayText for date input fields and the segment
		/// text for all others. It is empty when there are no fields. CompleteInputCore writes this
		/// string back as the new segment text.
		/// </summary>
		internal string FieldsText
        {
            get
            {
                StringBuilder strDayTime = new StringBuilder();
                if (this.HasFields)
                {
                    foreach (Field item in Fields)
                    {
                        var field = item as DateInputField;
                        if (field != null)
                        {
                            strDayTime.Append(field.DisplayText);
                        }
                        else
                        {
                            strDayTime.Append(item.Segment.Text);
                        }
                    }
                }

                return strDayTime.ToString();

            }
        }


		#endregion //SingleDayText

		#region BasicDate

		/// <summary>
		/// The setter stores the date through an executor action and then refreshes the field
		/// snapshots. SegmentsActionExecutor_ActionExecuted copies the result to the owner's
		/// RecommendedValue.
		/// </summary>
		internal DateTime RecommendedDate
        {
            get => ValueHolder.CurrentDate;

            set
            {
                SetRecommendedAction action = new SetRecommendedAction();
                action.Owner = this;
                action.Date = value;
                SegmentsActionExecutor.Execute(new OperationCallback(action.ApplyRecommended), false, true, false);
                UpdateFieldSnapshots();
            }
        }


		#endregion //BasicDate

		#endregion

		#region methods

		#region CompleteInput
		/// <summary>
		/// Does nothing unless CanSpinFields. After CompleteInputCore runs, a key exit with
		/// CharInput is raised only when the action did not fail and CanExitOnLastChar is set.
		/// </summary>
		public void CompleteInput()
        {
            if (!CanSpinFields) return;
            {
                var context = SegmentsActionExecutor.Execute(new OperationCallback(CompleteInputCore), true, true);
                bool canExit = (context.OperationResult & OperationResult.Fail) != OperationResult.Fail
                               && CanExitOnLastChar;
                if (canExit)
                {
                    OnKeyExit(new KeyExitEventArgs(GrapeCity.Wpf.SpreadSheet.CellType.Editors.ExitKey.CharInput));
                }
            }
        }
        #endregion //CompleteInput

		#region Spin

        /// <summary>
        /// Created on first use under a double-checked lock on this editor.
        /// </summary>
        internal override SpinController Spin
        {
            get
            {
                if (m_spin == null)
                {
                    lock (this)
                    {
                        if (m_spin == null)
                        {
                            m_spin = new SpinSettings();
                        }
                    }
                }
                return m_spin;
            }
        }

        internal SpinSettings SpinConfig => Spin as SpinSettings;

        /// <summary>
        /// The spin is applied only when there are segments and the editor is writable, unless
        /// ignoreReadOnly is set. OnSpinUp is raised in every case, even when nothing was spun.
        /// </summary>
        internal void SpinUpByTime(TimeSpan ts, bool ignoreReadOnly)
        {
            SpinUpAction action = new SpinUpAction();
            action.Owner = this;
            action.Span = ts;
            if (Segments.Segments.Count > 0)
            {
                if (ignoreReadOnly || !ReadOnly)
                {
                    SegmentsActionExecutor.Execute(new OperationCallback(action.ApplySpinUp), false, true, true);
                }
            }
            OnSpinUp(EventArgs.Empty);
        }

        /// <summary>
        /// Mirror of SpinUpByTime: it spins down and raises OnSpinDown in every case.
        /// </summary>
        internal void SpinDownByTime(TimeSpan ts, bool ignoreReadOnly)
        {
            SpinDownAction action = new SpinDownAction();
            action.Owner = this;
            action.Span = ts;
            if (Segments.Segments.Count > 0)
            {
                if (ignoreReadOnly || !ReadOnly)
                {
                    SegmentsActionExecutor.Execute(new OperationCallback(action.ApplySpinDown), false, true, true);
                }
            }
            OnSpinDown(EventArgs.Empty);
        }

        /// <summary>
        /// Spins the whole value by ts, upward when plus is true. It does nothing when there are no
        /// segments or the span is zero, and in those cases the selection is left untouched as
        /// well.
        /// </summary>
        private void SpinEntireValue(TimeSpan ts, bool plus)
        {
            if (Segments.Segments.Count <= 0)
                return;

            if (ts == TimeSpan.Zero)
                return;

            // The caret position is saved here and put back at the end, so spinning does not move
            // the caret to another segment.
            CharPosition charPosition = Segments.SelectionEnd;
            if (SpinScope != FieldKind._ftc)
            {
                ValueHolder.SpinBy(plus ? ts : -ts, Spin.p_axt);
            }
            else
            {
                DateTime min, max;
                // When GetSpinLimits reports an empty range, the value is not changed, but the
                // caret is still restored.
                if (GetSpinLimits(out min, out max))
                {
                    bool moveToNext = true;
                    TimeSpan tsp = plus ? ts : -ts;
                    if (moveToNext)                                 // find next correct value.
                    {
                        if (Value.HasValue)
                        {
                            if (tsp.Ticks > 0)
                            {
                                // At the upper limit, spinning up wraps to min when Spin.p_axt is
                                // set; otherwise it stays at max. Example: with a limit range
                                // covering one year and Value equal to max, a wrapping spin up
                                // gives min.
                                if (Value.Value == max)
                                {
                                    // if value is max,  
                                    if (Spin.p_axt)
                                    {
                                        ValueHolder.Value = min;
                                    }
                                    else
                                    {
                                        moveToNext = false;
                                    }
                                }
                                else if (Value.Value > max ||
                                         Value.Value < min)
                                {
                                    ValueHolder.Value = min;
                                }
                                else
                                    ValueHolder.SpinBy(plus ? ts : -ts, Spin.p_axt);
                            }
                            else
                            {
                                // if value is min, 
                                if (Value.Value == min)
                                {
                                    if (Spin.p_axt)
                                    {
                                        ValueHolder.Value = max;
                                    }
                                    else
                                    {
                                        moveToNext = false;
                                    }
                                }
                                else if (Value.Value < min ||
                                         Value.Value > max)
                                {
                                    ValueHolder.Value = max;
                                }
                                else
                                    ValueHolder.SpinBy(plus ? ts : -ts, Spin.p_axt);
                            }
                        }
                        else
                        {
                            // With no value, empty segments start at min when spinning up and at
                            // max when spinning down. Partly filled segments, or Unfixed mode, are
                            // spun and then pulled back inside the bounds when out of range. Other
                            // statuses change nothing.
                            if (Segments.Status == SegmentStatus.Empty)
                            {
                                if (tsp.Ticks > 0)
                                    ValueHolder.Value = min;
                                else if (tsp.Ticks < 0)
                                    ValueHolder.Value = max;
                            }
                            else if (Segments.Status == SegmentStatus.Part ||
                                     EditMode == FieldsEditMode.Unfixed)
                            {
                                ValueHolder.SpinBy(plus ? ts : -ts, Spin.p_axt);
                                if (ValidateRange(Value, false) != OperationResult.Success)
                                {
                                    DateTime? newDate = ClampToBounds(Value);
                                    ApplyRangeValue(newDate, Value, true);
                                }
                                moveToNext = false;
                            }
                        }
                    }

                    // Final pass: any value the spin pushed past a limit is clamped to it.
                    // Example: with max at noon and a one-hour spin from 11:30, the result 12:30
                    // is set back to noon.
                    if (moveToNext)
                    {
                        if (Value.HasValue)
                        {
                            if (Value.Value > max)
                            {
                                ValueHolder.Value = max;
                            }
                            else if (Value.Value < min)
                            {
                                ValueHolder.Value = min;
                            }
                        }
                    }
                }
            }


            // The caret goes to the end of the selection in the segment that held it before; a
            // position with no segment index falls back to the segments' own selection end.
            if (charPosition.SegmentIndex != -1)
            {
                charPosition = new CharPosition(charPosition.SegmentIndex,
                    Segments.Segments[charPosition.SegmentIndex].SelectionEnd);
            }
            else
            {
                charPosition = Segments.SelectionEnd;
            }
            Segments.SetSelection(charPosition, charPosition);
        }

        /// <summary>
        /// Spins one field by increment. In plain-text mode the alternate text is cleared first,
        /// and the method returns when the segments are not an AlternateTextDocument. A null field
        /// or a zero increment does nothing.
        /// </summary>
        internal override void PerformSpinByField(SpinnableField field, int increment, bool up)
        {
            if (field == null || increment == 0)
                return;
            if (Segments.IsPlainTextMode)
            {
                AlternateTextDocument srtConvert = Segments as AlternateTextDocument;
                if (srtConvert == null)
                {
                    return;
                }

                srtConvert.ClearAlternateText();
            }

            CharPosition charPosition = Segments.SelectionEnd;

            if (SpinScope != FieldKind._ftc)
            {
                field.m_hdv(up ? increment : -increment, Spin.p_axt);
            }
            else
            {
                DateTime min, max;
                bool hasLimits = GetSpinLimits(out min, out max);
                // Only a cycle-end field wraps the whole value at a limit; other fields are spun
                // themselves, and the final pass handles any overflow.
                bool isCycleEnd = IsCycleEndField(field as DateInputField);
                bool findMinuteValue = false;

                if (hasLimits)
                {
                    bool moveToNext = true;
                    int n = up ? increment : -increment;
                    if (moveToNext)                                 // find next correct value.
                    {
                        if (Value.HasValue)
                        {
                            if (n > 0)
                            {
                                if (Value.Value > max || Value.Value < min)
                                {
                                    ValueHolder.Value = min;
                                }
                                else if (Value.Value == max || ValueHolder.IsAtMaximum)
                                {
                                    if (isCycleEnd)
                                    {
                                        if (Spin.p_axt)
                                        {
                                            // When wrapping is allowed and the holder is not at
                                            // its own maximum, the value jumps to min; when the
                                            // holder is at its maximum, the field spin is left to
                                            // handle it.
                                            if (!ValueHolder.IsAtMaximum)
                                            {
                                                ValueHolder.Value = min;
                                            }
                                            else
                                            {
                                                field.m_hdv(up ? increment : -increment, Spin.p_axt);
                                            }
                                        }
                                        else
                                        {
                                            moveToNext = false;
                                        }
                                    }
                                    else
                                    {
                                        field.m_hdv(up ? increment : -increment, Spin.p_axt);
                                        // findMinuteValue records that the field spin reached or
                                        // passed max, so the final pass wraps to min under
                                        // Spin.p_axt instead of clamping to max.
                                        findMinuteValue = Value.Value >= max;
                                    }
                                }
                                else
                                {
                                    field.m_hdv(up ? increment : -increment, Spin.p_axt);
                                }
                            }
                            else
                            {
                                // Mirror of the upward case: an out-of-range value goes to max,
                                // and at the lower limit the same rules apply in reverse with
                                // IsAtMinimum.
                                if (Value.Value < min || Value.Value > max)
                                {
                                    ValueHolder.Value = max;
                                }
                                else if (Value.Value == min || ValueHolder.IsAtMinimum)
                                {
                                    if (isCycleEnd)
                                    {
                                        if (Spin.p_axt)
                                        {
                                            if (!ValueHolder.IsAtMinimum)
                                            {
                                                ValueHolder.Value = max;
                                            }
                                            else
                                            {
                                                field.m_hdv(up ? increment : -increment, Spin.p_axt);
                                            }
                                        }
                                        else
                                        {
                                            moveToNext = false;
                                        }
                                    }
                                    else
                                    {
                                        field.m_hdv(up ? increment : -increment, Spin.p_axt);
                                        findMinuteValue = Value.Value <= min;
                                    }
                                }
                                else
                                {
                                    field.m_hdv(up ? increment : -increment, Spin.p_axt);
                                }
                            }
                        }
                        else
                        {
                            // No value: empty segments start at a limit; partly filled segments or
                            // Unfixed mode spin the field and then correct out-of-range results
                            // through ClampToBounds.
                            if (Segments.Status == SegmentStatus.Empty)
                            {
                                if (n > 0)
                                    ValueHolder.Value = min;
                                else if (n < 0)
                                    ValueHolder.Value = max;
                            }
                            else if (Segments.Status == SegmentStatus.Part ||
                                     EditMode == FieldsEditMode.Unfixed)
                            {
                                field.m_hdv(up ? increment : -increment, Spin.p_axt);
                                if (ValidateRange(Value, false) != OperationResult.Success)
                                {
                                    DateTime? newDate = ClampToBounds(Value);
                                    ApplyRangeValue(newDate, Value, true);
                                }
                                moveToNext = false;
                            }
                        }
                    }

                    // Example: with max at 23:00, spinning a non-cycle-end hour field up from
                    // 23:00 gives midnight of the next day, above max; with findMinuteValue and
                    // Spin.p_axt set the value becomes min, otherwise it is clamped to max.
                    if (moveToNext)
                    {
                        if (Value.HasValue)
                        {
                            if (Value.Value > max)
                            {
                                if (findMinuteValue && Spin.p_axt)
                                {
                                    ValueHolder.Value = min;
                                }
                                else
                                {
                                    ValueHolder.Value = max;
                                }
                            }
                            else if (Value.Value < min)
                            {
                                if (findMinuteValue && Spin.p_axt)
                                {
                                    ValueHolder.Value = max;
                                }
                                else
                                {
                                    ValueHolder.Value = min;
                                }
                            }
                        }
                    }
                }

            }

            if (charPosition.SegmentIndex != -1)
            {
                charPosition = new CharPosition(charPosition.SegmentIndex,
                    Segments.Segments[charPosition.SegmentIndex].SelectionEnd);
            }
            else
            {
                charPosition = Segments.SelectionEnd;
            }
            Segments.SetSelection(charPosition, charPosition);
        }

        /// <summary>
        /// The effective limits are the tighter of the editor's bounds and the holder's own
        /// MinValue and MaxValue, both tagged with the holder's ResultKind. It returns false when
        /// min is later than max, and callers then neither spin nor allow spinning.
        /// </summary>
        private bool GetSpinLimits(out DateTime min, out DateTime max)
        {
            min = MinDateTime < ValueHolder.MinValue ? ValueHolder.MinValue : MinDateTime;
            max = MaxDateTime > ValueHolder.MaxValue ? ValueHolder.MaxValue : MaxDateTime;
            min = DateTime.SpecifyKind(min, ValueHolder.ResultKind);
            max = DateTime.SpecifyKind(max, ValueHolder.ResultKind);
            return min <= max;
        }

        /// <summary>
        /// In Value spin mode the whole value is checked against span p_axz; otherwise the field
        /// returned by GetSpinableField must be spinnable by its own increment, and no such field
        /// means no spin.
        /// </summary>
        internal override bool CanSpin(bool direction)
        {
            if (SpinConfig.p_axy == DateSpinMode.Value)
            {
                return CanSpinByTime(SpinConfig.p_axz, direction);
            }

            SpinnableField focusedField = GetSpinableField();
            return focusedField != null && CanSpinField(focusedField, focusedField.SpinIncrement, direction);
        }

        /// <summary>
        /// False when there are no segments or the limits are empty. Without Spin.p_axt, spinning
        /// is blocked only when the value already sits exactly on the limit in the spin direction;
        /// a null or out-of-range value, or a zero span, still reports true.
        /// </summary>
        internal bool CanSpinByTime(TimeSpan ts, bool plus)
        {
            if (Segments.Segments.Count <= 0)
            {
                return false;
            }

            bool canSpin = true;
            if (this.SpinScope == FieldKind._ftc)
            {
              DateTime min, max;
              if (GetSpinLimits(out min, out max))
              {
                  var spinTimeStemp = plus ? ts : -ts;
                  if (!Spin.p_axt)
                  {
                      var curDateTime = Value;
                      if (curDateTime.HasValue)
                      {
                          if((spinTimeStemp > TimeSpan.Zero && curDateTime == max) || (spinTimeStemp < TimeSpan.Zero && curDateTime == min))
                          {
                              canSpin = false;
                          }
                      }
                  }
              }
              else
              {
                  canSpin = false;
              }
            } 

            return canSpin;
        }

        /// <summary>
        /// Only cycle-end fields can be blocked without Spin.p_axt, and only at a limit or when the
        /// holder reports IsAtMaximum or IsAtMinimum; values outside the limits stay spinnable so
        /// the spin can bring them back.
        /// </summary>
        internal bool CanSpinField(SpinnableField field, int value, bool plus)
        {
            if (field == null) return false;

            bool canSpin = true;
            if (SpinScope == FieldKind._ftc)
            {
                DateTime min, max;
                if (GetSpinLimits(out min, out max))
                {
                    value = plus ? value : -value;
                    if (!Spin.p_axt)
                    {
                        if (Value.HasValue && IsCycleEndField(field as DateInputField))
                        {
                            DateTime currentValue = Value.Value;
                            if (currentValue > max || currentValue < min)
                            {
                                canSpin = true;
                            }
                            else if ((value > 0 && (currentValue == max || ValueHolder.IsAtMaximum)) ||
                                     (value < 0 && (currentValue == min || ValueHolder.IsAtMinimum)))
                            {
                                canSpin = false;
                            }
                        }
                    }
                }
                else
                {
                    canSpin = false;
                }
            }


            return canSpin;
        }


        #endregion //spin



        /// <summary>
        /// Walks from the field's ValueHolder up through ParentField while both the current level's
        /// Target.p_abo and its parent's Target.p_abn are set, and stops at the first level where
        /// either one is not. The field counts as cycle end only when the stop point is an EraField
        /// or a TwoDigitYearField whose own Target has both p_abn and p_abo set. A null field gives
        /// false.
        /// </summary>
        bool IsCycleEndField(DateInputField field)
        {
            if (field == null)
                return false;

            bool isCycleEnd = true;
            if (field != null)
            {
                CalendarHostBase segmentEndField;
                for (segmentEndField = field.ValueHolder; segmentEndField != null && segmentEndField.ParentField != null; segmentEndField = segmentEndField.ParentField)
                {
                    if (!segmentEndField.Target.p_abo || !segmentEndField.ParentField.Target.p_abn)
                    {
                        break;
                    }
                }

                if (segmentEndField == null)
                {
                    isCycleEnd = false;
                }

                if (segmentEndField is EraField)
                {
                    if (!segmentEndField.Target.p_abn || !segmentEndField.Target.p_abo)
                    {
                        isCycleEnd = false;
                    }
                }
                else
                {
                    if (!(segmentEndField is TwoDigitYearField))
                    {
                        isCycleEnd = false;
                    }
                    else
                    {
                        if (!segmentEndField.Target.p_abn || !segmentEndField.Target.p_abo)
                        {
                            isCycleEnd = false;
                        }
                    }
                }
            }

            return isCycleEnd;
        }

        /// <summary>
        /// Value spin mode spins the whole value by SpinConfig.p_axz; any other mode goes through
        /// the per-field path.
        /// </summary>
        protected override void ProcessSpin(bool plus)
        {
            if (SpinConfig.p_axy == DateSpinMode.Value)
            {
                SpinEntireValue(SpinConfig.p_axz, plus);    // SpinMode.Value
                return;
            }

            ProcessSpinByField(plus);   // SpinMode.Parts
        }

        #region event ValueChanged & ValueEdited

        /// <summary>
        /// Handlers are stored in the inherited Events list under a private static key, and
        /// RaiseValueChanged reads them back with the same key.
        /// </summary>
        public event System.EventHandler ValueChanged
        {
            add { Events.AddHandler(ValueChangedEventKey, value); }

            remove { Events.RemoveHandler(ValueChangedEventKey, value); }
        }

        protected virtual void RaiseValueChanged(EventArgs e)
        {
            if (EventsSuppressed)
            {
                return;
            }

            EventHandler eventHandler = (EventHandler)Events[ValueChangedEventKey];
            if (eventHandler != null)
            {
                eventHandler.Invoke(this, e);
            }
        }

        public event System.EventHandler ValueEdited
        {
            add { Events.AddHandler(ValueEditedEventKey, value); }

            remove { Events.RemoveHandler(ValueEditedEventKey, value); }
        }

        protected virtual void RaiseValueEdited(EventArgs e)
        {
            if (EventsSuppressed)
            {
                return;
            }

            EventHandler eventHandler = (EventHandler)Events[ValueEditedEventKey];
            if (eventHandler != null)
            {
                eventHandler.Invoke(this, e);
            }
        }

        #endregion //event ValueChanged & ValueEdited

        /// <summary>
        /// Reassigns the current value to the holder and rebuilds the field text; a null value
        /// leaves both untouched.
        /// </summary>
        internal void RefreshValueFromField()
        {
            DateTime? value = Value;
            if (value.HasValue)
            {
                ValueHolder.Value = value;
                UpdateFieldText();
            }

        }

        /// <summary>
        /// Notifies each of the owner's display fields that the editor is attached, which makes
        /// them pick up the current value.
        /// </summary>
        internal void UpdateDisplayFields()
        {
            if (m_owner.DisplayFields != null)
            {
                foreach (DisplayField df in m_owner.DisplayFields)
                {
                    df.OnEditorAttached();
                }
            }
        }

        /// <summary>
        /// With useExecutor, the reset runs as an executor action through ResetAlternateTextCore;
        /// otherwise it runs directly, which suits callers that are already inside an action, such
        /// as ClearCore.
        /// </summary>
        internal void ResetAlternateText(bool useExecutor)
        {
            if (SegmentsActionExecutor != null & useExecutor)
            {
                SegmentsActionExecutor.Execute(new OperationCallback(ResetAlternateTextCore), false, true);
                return;
            }

            AlternateTextManager.m_r();
            DisplayAlternateTextManager.m_r();
        }

        /// <summary>
        /// When the owner has no field set, the getter returns null during a field-set transaction;
        /// otherwise it coerces FieldSetProperty on the owner before reading FieldsInternal.
        /// </summary>
        internal override FieldCollection Fields
        {
            get
            {
                if (m_owner.FieldSet == null)
                {
                    if (IsInFieldSetTransaction)
                    {
                        return null;
                    }
                    m_owner.CoerceValue(GcDateTime.FieldSetProperty);
                }
                return m_owner.FieldSet.FieldsInternal;
            }
        }

        /// <summary>
        /// False when the owner has no field set or the set is empty; callers check it before
        /// iterating Fields.
        /// </summary>
        internal override bool HasFields =>
            m_owner.FieldSet != null && m_owner.FieldSet.HasFields;

        public override void Clear()
        {
            SegmentsActionExecutor.Execute(new OperationCallback(ClearCore), true, true);
        }

        /// <summary>
        /// The new increment is stored on Spin, then every date input field coerces its
        /// SpinIncrementProperty again, with p_gbr set only for the length of that coercion.
        /// </summary>
        internal void OnSpinIncrementChanged(DependencyPropertyChangedEventArgs e)
        {
            Spin.p_axr = (int) e.NewValue;
            if (!HasFields)
                return;
            foreach (Field field in Fields)
            {
                var dateInputContainer = field as DateInputField;
                if (dateInputContainer != null)
                {
                    dateInputContainer.p_gbr = true;
                    dateInputContainer.CoerceValue(DateInputField.SpinIncrementProperty);
                    dateInputContainer.p_gbr = false;
                }
            }
        }

        /// <summary>
        /// When no default active field is set, the method falls back to the owner's field at
        /// DefaultActiveFieldIndex, if there is one.
        /// </summary>
        internal override void OnDefaultActiveFieldChanged()
        {
            var field = DefaultActiveField;
            if (field is null)
            {
                DateField df = m_owner.m_dzq(m_owner.DefaultActiveFieldIndex);

                if (df != null)
                {
                    DefaultActiveField = df;
                }
            }

        }

        #region command bind

        /// <summary>
        /// The duplicate check runs under the lock, while the command registration itself runs
        /// after it is released. Key map: F2 clears, F5 sets now, Ctrl+Up and Ctrl+Down toggle the
        /// era or month drop-down, Alt+Up, Alt+Down and F4 toggle the calendar, and Ctrl+Enter
        /// applies the recommended value.
        /// </summary>
        [SecuritySafeCritical, SecurityCritical]
        internal static void RegisterCommandHandlers(Type type)
        {
            lock (s_registeredTypes)
            {
                for (int index = 0; index < s_registeredTypes.Count; ++index)
                {
                    if (s_registeredTypes[index].IsAssignableFrom(type))
                        return;
                    if (type.IsAssignableFrom(s_registeredTypes[index]))
                        throw new InvalidOperationException(
                            SR.GetString("CanNotRegisterCommandHandler", s_registeredTypes[index].Name, type.Name));
                }

                s_registeredTypes.Add(type);
            }

            CommandBindingHelper.RegisterCommandHandler(type, FieldsEditingCommands.Clear, Key.F2, ModifierKeys.None,
                new ExecutedRoutedEventHandler(OnClearCommandExecuted),
                new CanExecuteRoutedEventHandler(OnClearCommandCanExecute));
            CommandBindingHelper.RegisterCommandHandler(type, GcDateTime.SetNowCommand, Key.F5, ModifierKeys.None,
                new ExecutedRoutedEventHandler(OnSetNowExecuted), new CanExecuteRoutedEventHandler(OnSetNowCanExecute));

            CommandBindingHelper.RegisterCommandHandler(type, DateEraField.p_dgm,
                new ExecutedRoutedEventHandler(OnDropDownExecuted),
                new CanExecuteRoutedEventHandler(OnDropDownCanExecute),
                new KeyGesture(Key.Up, ModifierKeys.Control),
                new KeyGesture(Key.Down, ModifierKeys.Control));

            CommandBindingHelper.RegisterCommandHandler(type, DateMonthField.SwitchDropDownCommand,
                new ExecutedRoutedEventHandler(OnDropDownExecuted),
                new CanExecuteRoutedEventHandler(OnDropDownCanExecute),
                new KeyGesture(Key.Up, ModifierKeys.Control),
                new KeyGesture(Key.Down, ModifierKeys.Control));


            CommandBindingHelper.RegisterCommandHandler(type, GcDateTime.SwitchDropDownCommand,
                new ExecutedRoutedEventHandler(OnSwitchDropDownExecuted),
                new CanExecuteRoutedEventHandler(OnSwitchDropDownCanExecute),
                new KeyGesture(Key.Up, ModifierKeys.Alt),
                new KeyGesture(Key.Down, ModifierKeys.Alt),
                new KeyGesture(Key.F4));


            CommandBindingHelper.RegisterCommandHandler(type, GcDateTime.ApplyRecommendedValueCommand,
                              new ExecutedRoutedEventHandler(OnApplyRecommendedExecuted), new CanExecuteRoutedEventHandler(OnApplyRecommendedCanExecute),
                              CommandBindingHelper.CreateKeyGesture(Key.Enter, ModifierKeys.Control));

        }

        /// <summary>
        /// Runs only for an enabled, writable editor whose command source lies inside its scope and
        /// which is not in IME processing.
        /// </summary>
        internal static void OnSetNowExecuted(object target, ExecutedRoutedEventArgs args)
        {
            DateTimeFieldsEditor editor = GetFieldsEditor(target as FrameworkElement) as DateTimeFieldsEditor;
            if (editor != null && editor.Enabled && !editor.ReadOnly && (editor.IsSourceInScope((args).Source) && !editor.IsInIMEProcessing))
            {
                new SetNowAction(editor).Run();
                (args).Handled = true;
            }
        }

        internal static void OnSetNowCanExecute(object target, CanExecuteRoutedEventArgs args)
        {
            FieldsEditor editor = GetFieldsEditor((target as FrameworkElement));
            if (editor != null && editor.Enabled && !editor.ReadOnly)
            {
                args.CanExecute = true;
                (args).Handled = true;
            }
        }

        /// <summary>
        /// The target itself may be the drop-down; otherwise the editor's active field is tried.
        /// The drop-down toggles only when it allows opening, but the event is marked handled even
        /// when nothing toggles.
        /// </summary>
        internal static void OnDropDownExecuted(object target, ExecutedRoutedEventArgs args)
        {
            IDropDown dropDown = target as IDropDown;
            if (dropDown == null)
            {
                FieldsEditor editorobj = GetFieldsEditor((target as FrameworkElement));
                if (editorobj != null)
                {
                    dropDown = editorobj.ActiveField as IDropDown;
                }
            }
            if (dropDown != null && dropDown.AllowDropDownOpen)
                dropDown.IsDropDownOpen = !dropDown.IsDropDownOpen;
            (args).Handled = true;
        }

        /// <summary>
        /// Returns without setting CanExecute when an earlier handler already handled the query.
        /// </summary>
        internal static void OnDropDownCanExecute(object target, CanExecuteRoutedEventArgs args)
        {
            IDropDown dropDown = target as IDropDown;
            if (dropDown == null)
            {
                FieldsEditor editorobj = GetFieldsEditor((target as FrameworkElement));
                if (editorobj != null)
                {
                    dropDown = editorobj.ActiveField as IDropDown;
                }
            }
            if (args.Handled == false && dropDown != null && dropDown.AllowDropDownOpen)
            {
                args.CanExecute = true;
                (args).Handled = true;
            }
        }

        /// <summary>
        /// Toggles the host GcDateTime's calendar drop-down; the event stays unhandled when the
        /// editor is disabled, out of scope or in IME processing.
        /// </summary>
        internal static void OnSwitchDropDownExecuted(object target, ExecutedRoutedEventArgs args)
        {
            DateTimeFieldsEditor editor = GetFieldsEditor((target as FrameworkElement)) as DateTimeFieldsEditor;
            if (editor != null && editor.Enabled && editor.IsSourceInScope((args).Source) && !editor.IsIMEProcessing)
            {
                GcDateTime gcDateTime = editor.UiScope as GcDateTime;
                if (gcDateTime != null)
                {
                    gcDateTime.IsDropDownOpen = !gcDateTime.IsDropDownOpen;
                }
                (args).Handled = true;
            }
        }

        internal static void OnSwitchDropDownCanExecute(object target, CanExecuteRoutedEventArgs args)
        {
            FieldsEditor editor = GetFieldsEditor((target as FrameworkElement));
            if (editor != null && editor.Enabled)
            {
                args.CanExecute = true;
                (args).Handled = true;
            }
        }

        /// <summary>
        /// Ctrl+Enter is carried out by CompleteInputAction, which commits the typed text and then
        /// applies the range rules.
        /// </summary>
        private static void OnApplyRecommendedExecuted(object target, ExecutedRoutedEventArgs args)
        {
            DateTimeFieldsEditor editor = GetFieldsEditor((target as FrameworkElement)) as DateTimeFieldsEditor;
            if (editor != null && editor.Enabled && !editor.ReadOnly && editor.IsInIMEProcessing == false)
            {
                new CompleteInputAction(editor).Run();
                (args).Handled = true;
            }
        }
        /// <summary>
        /// Unlike the other queries, this one also requires focus, which matches CompleteInput
        /// returning early when CanSpinFields is false.
        /// </summary>
        private static void OnApplyRecommendedCanExecute(object target, CanExecuteRoutedEventArgs args)
        {
            DateTimeFieldsEditor editor = GetFieldsEditor((target as FrameworkElement)) as DateTimeFieldsEditor;
            if ((editor != null) && editor.Enabled && !editor.ReadOnly && editor.HasFocus)
            {
                (args).Handled = true;
                args.CanExecute = true;
            }
        }

		#endregion //command bind

        /// <summary>
        /// Builds the executor over a fresh SegmentedText, adds ValueHolder to its snapables, and
        /// maps delete-left to DeleteKeyBehavior.
        /// </summary>
        protected override global::SegmentEditor CreateSegmentsActionExecutor()
        {
            global::SegmentEditor acctiong = new global::SegmentEditor(new SegmentedText());
            acctiong.Snapables.Add(ValueHolder);
            acctiong.ActionTypes[ActionRegistry.DeleteLeftActionKey] = typeof(DeleteKeyBehavior);
            return acctiong;
        }

        /// <summary>
        /// Takes the snapshot that the executed and after hooks compare against to detect a value
        /// change.
        /// </summary>
        protected override void SegmentsActionExecutor_BeforeExecuteAction(object sender, OperationEventArgs2 e)
        {
            base.SegmentsActionExecutor_BeforeExecuteAction(sender, e);
            m_originalValue = Value;
        }

        /// <summary>
        /// Before base runs, the new value is clamped with considerMax false, which has an effect
        /// only when the owner's p_ecb is set. Afterwards the recommended date is copied to the
        /// owner when it differs.
        /// </summary>
        protected override void SegmentsActionExecutor_ActionExecuted(object sender, OperationEventArgs2 e)
        {
            if (ValueHolder.Value.HasValue)
            {
                DateTime? value = ClampToRange(ValueHolder.Value.Value, false);
                if (ValueHolder.Value != value)
                {
                    ValueHolder.Value = value;
                }
            }

            base.SegmentsActionExecutor_ActionExecuted(sender, e);
            if (m_owner.RecommendedValue != RecommendedDate)
            {
                m_owner.RecommendedValue = RecommendedDate;
            }

        }

        /// <summary>
        /// After a successful, uncanceled action that changed the text or requested text-changing
        /// notification, the alternate text is recomputed, and while the owner is inactive the
        /// display controller is redrawn according to whether it is empty. Sync and value events
        /// happen only when the executor is unlocked; the Value setter locks it and raises pending
        /// events itself. IsInvalidText is updated every time, and field text is rebuilt unless a
        /// field-set transaction is running.
        /// </summary>
        protected override void SegmentsActionExecutor_AfterExecuteAction(object sender, OperationEventArgs2 e)
        {
            if (!e.Context.Canceled && ((e.Context.OperationResult & OperationResult.Fail) != OperationResult.Fail))
            {
                if (e.Context.NotifyTextChanging || e.Context.OriginalText != Segments.Text)
                {
                    if (DisplayAlternateTextManager != null)
                    {
                        DisplayAlternateTextManager.m_r();
                        if (!m_owner.IsActive)
                        {
                            if (DisplayController.IsEmpty)
                                DisplayController.m_mh();
                            else
                                DisplayController.m_mi();
                        }
                    }
                }
            }
            base.SegmentsActionExecutor_AfterExecuteAction(sender, e);

            if (SegmentsActionExecutor.IsUnlocked && (Editor != null))
            {
                if (m_originalValue != this.Value)
                {
                    SyncValueToOwner();
                    RaiseValueEvents();
                }
            }

            Editor.IsInvalidText = HasInvalidText;

            if (!IsInFieldSetTransaction)
            {
                UpdateFieldText();
            }
            UpdateFieldSnapshots();
        }

        /// <summary>
        /// Same sync rule as the after-action hook, but without the unlock check. Inputable fields
        /// with empty shown text are remeasured so their literals appear, and value events come
        /// after the display fields are refreshed.
        /// </summary>
        protected override void SegmentsActionExecutor_TextChanged(object sender, EventArgs e)
        {
            bool valueChanged = false;
            if (Editor != null)
            {
                if (m_originalValue != this.Value)
                {
                    valueChanged = true;
                    SyncValueToOwner();
                }
            }

            Editor.IsInvalidText = HasInvalidText;
            base.SegmentsActionExecutor_TextChanged(sender, e);
            UpdateFieldSnapshots();
            if (ShowLiterals != ShowLiterals.None && HasFields)
            {
                foreach (Field field in Fields)
                {
                    if (field.IsInputable && string.IsNullOrEmpty(field.ShownText) &&
                        field.p_gav != null)
                    {
                        field.p_gav.InvalidateMeasure();
                    }
                }
            }

            UpdateDisplayFields();
            if (valueChanged)
                RaiseValueEvents();
        }

        /// <summary>
        /// Zero or a negative number gives null. Shorter numbers are left-padded to 14 digits, so
        /// 10101000000 reads as 00010101000000, midnight on 1 January of year 1, and 101000000
        /// reads as year 0, which fails to parse. Numbers with more than 14 digits or invalid parts
        /// also give null, since the FormatException is caught.
        /// </summary>
        internal static DateTime? FromNumber(long subVal, DateTimeKind kind)
        {
            if (subVal <= 0)
                return null;

            try
            {
                string text = subVal.ToString().PadLeft(NumberFormat.Length, '0');
                DateTime dateTime = DateTime.ParseExact(text, NumberFormat,
                    CultureInfo.InvariantCulture);
                return new DateTime?(DateTime.SpecifyKind(dateTime, kind));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Null gives 0, which FromNumber maps back to null, so the two functions round-trip for
        /// every value with whole seconds.
        /// </summary>
        internal static long ToNumber(DateTime? value)
        {
            if (value.HasValue)
                return long.Parse(value.Value.ToString(NumberFormat, CultureInfo.InvariantCulture));
            return 0L;
        }

        /// <summary>
        /// Down drops the sub-second ticks. Up adds what is missing to the next second, or returns
        /// DateTime.MaxValue with the input's Kind when that would overflow. Example: with
        /// 3,000,000 ticks (0.3 s) past a second, Down subtracts 3,000,000 and Up adds 7,000,000.
        /// </summary>
        internal static DateTime RoundToSecond(DateTime value, RoundDirection dir)
        {
            long residue = value.Ticks % TimeSpan.TicksPerSecond;
            if (residue == 0)
                return value;

            if (dir == RoundDirection.Down)
            {
                return value.AddTicks(-residue);
            }

            long maxMinusTick = DateTime.MaxValue.Ticks - value.Ticks;
            if (maxMinusTick >= TimeSpan.TicksPerSecond - residue)
            {
                return value.AddTicks(TimeSpan.TicksPerSecond - residue);
            }
            else
            {
                return DateTime.SpecifyKind(DateTime.MaxValue, value.Kind);
            }
        }

        internal enum RoundDirection
        {
            Down,
            Up
        }

        /// <summary>
        /// The function is called when text has changed.
        /// </summary>
        /// <param name="e">Arguments.</param>
        protected override void OnTextChanged(EventArgs e)
        {
            // Display fields are refreshed before base raises text-changed; afterwards the
            // recommended value is updated without clearing it for a null value.
            UpdateDisplayFields();
            base.OnTextChanged(e);
            UpdateRecommendedValue(false);
        }

        /// <summary>
        /// Alternate text is rebuilt inside an executor action, then the current value is checked
        /// against the range, because new fields can change what value the text stands for.
        /// </summary>
        internal override void OnFieldsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnFieldsCollectionChanged(e);
            SegmentsActionExecutor.Execute(new OperationCallback(RefreshAlternateTextCore), true, true, false);
            CheckValueRange(Value, false);
        }

        /// <summary>
        /// True only when the base reports an open drop-down and the host's calendar window is open
        /// as well.
        /// </summary>
        internal override bool IsDropDownOpenInternal
        {
            get
            {
                bool calendarOpen = false;
                GcDateTime gcDateTime = UiScope as GcDateTime;
                if (gcDateTime != null && gcDateTime.DropDownWindow != null)
                {
                    calendarOpen = gcDateTime.DropDownWindow.IsOpen;
                }
                return base.IsDropDownOpenInternal && calendarOpen;
            }
        }

        /// <summary>
        /// Does nothing until the host is initialized. The result is forced to Success, and
        /// TextChanging is raised only when the text differs from what it was before the action.
        /// </summary>
        protected override void TryRaisePendingEvents(OperationContext context)
        {
            if (UiScope.IsInitialized)
            {
                context.OperationResult = OperationResult.Success;
                if (context.OriginalText != Text)
                {
                    this.OnTextChanging(new TextChangingEventArgs(false, Text));
                }
                RaisePendingEvents(context);
            }
        }

        #region range processing

        /// <summary>
        /// The value is mirrored to the owner's p_eck.p_bhr whenever p_eck is present.
        /// </summary>
        internal DateTime? RecommendedDateValue
        {
            get => m_recommendedDateValue;
            set
            {
                m_recommendedDateValue = value;
                if (m_owner.p_eck != null)
                {
                    m_owner.p_eck.p_bhr = value;
                }
            }
        }

        /// <summary>
        /// Subscribes to OperationCompleted on SegmentedText segments, so every finished segment
        /// operation is checked against the range; UnwireEvents removes the same handler.
        /// </summary>
        protected override void WireEvents()
        {
            base.WireEvents();
            SegmentedText segments = Segments as SegmentedText;
            if (segments != null)
            {
                segments.OperationCompleted += new EventHandler<OperationEventArgs>(OnSegmentsOperationCompleted);
            }

        }

        protected override void UnwireEvents()
        {
            base.UnwireEvents();
            SegmentedText segments = Segments as SegmentedText;
            if (segments != null)
            {
                segments.OperationCompleted -= new EventHandler<OperationEventArgs>(OnSegmentsOperationCompleted);
            }
        }

        /// <summary>
        /// The range option comes from e.p_ahv when it is given; otherwise it is RangeActionMode
        /// while range monitoring is on, and Keep otherwise, which always validates as Success. An
        /// out-of-range value gets the range action applied in place, and the result is written
        /// back to e.p_ahu, with Fail added under CancelInput.
        /// </summary>
        private void OnSegmentsOperationCompleted(object sender, OperationEventArgs e)
        {
            var currentVal = Value;
            OperationOptions clearMode = ResolveRangeAction(e.p_ahv);
            OperationResult result = ValidateRange(currentVal, false, clearMode);

            if (result != OperationResult.Success)
            {
                ApplyRangeAction(currentVal, true, clearMode);
                if (clearMode == OperationOptions.CancelInput)
                {
                    e.p_ahu = OperationResult.Fail | result;
                }
                else
                {
                    e.p_ahu = result;
                }
            }
        }

        /// <summary>
        /// Only a value within the bounds replaces the recommended value; an out-of-range value
        /// keeps the previous one, and null clears it only when resetClearValue is true.
        /// </summary>
        internal void UpdateRecommendedValue(bool resetClearValue)
        {
            if (!Value.HasValue)
            {
                if (resetClearValue)
                {
                    RecommendedDateValue = null;
                }
            }
            else if (Value.Value <= MaxDateTime &&
                         Value.Value >= MinDateTime)
            {
                RecommendedDateValue = Value;
            }
        }

        /// <summary>
        /// Uses the option from RangeActionMode.
        /// </summary>
        internal OperationResult ValidateRange(DateTime? value, bool ignoreKeyValue)
        {
            return ValidateRange(value, ignoreKeyValue, RangeActionMode);
        }

        /// <summary>
        /// Keep always reports Success. Unless ignoreKeyValue is true, Success is also returned
        /// when range processing does not apply, and a null value passes as well. Example: with
        /// MinDateTime in the year 2000, a value in 1999 returns LessThanLowerBound.
        /// </summary>
        internal OperationResult ValidateRange(DateTime? value, bool ignoreKeyValue, OperationOptions keyValue)
        {
            if (keyValue == OperationOptions.Keep)
            {
                return OperationResult.Success;
            }

            if (!ignoreKeyValue && !HasRangeProcessing())
            {
                return OperationResult.Success;
            }

            if (!value.HasValue)
            {
                return OperationResult.Success;
            }

            if (value < MinDateTime)
            {
                return OperationResult.LessThanLowerBound;
            }

            if (value > MaxDateTime)
            {
                return OperationResult.GreaterThanUpperBound;
            }

            return OperationResult.Success;
        }

        /// <summary>
        /// Range processing is off when the owner has no fields or is in Unfixed mode.
        /// </summary>
        private bool HasRangeProcessing()
        {
            GcDateTime owner = m_owner;
            if (owner != null)
            {
                if (owner.MaxDate > DateTime.MaxValue && owner.MinDate <= DateTime.MinValue)
                {
                    return false;
                }

                if ((owner.FieldSet == null) || (!owner.FieldSet.HasFields))
                {
                    return false;
                }

                if (owner.FieldsEditMode == FieldsEditMode.Unfixed)
                {
                    return false;
                }
            }

            if (SpinScope != FieldKind._ftc)
            {
                return false;
            }

            return true;
        }

        internal void ApplyRangeAction(DateTime? value, bool preserverLevel)
        {
            ApplyRangeAction(value, preserverLevel, RangeActionMode);
        }

        /// <summary>
        /// Returns early when UiScope.p_dxx is false and p_dxy is true. AdjustToMinMax replaces the
        /// value with the bound it crossed, Clear replaces it with null, and Restore uses
        /// RecommendedDateValue; every other option, Keep included, leaves the value as it is.
        /// </summary>
        internal void ApplyRangeAction(DateTime? value, bool preserverLevel, OperationOptions keyValue)
        {
            if (!UiScope.p_dxx && UiScope.p_dxy)
                return;

            switch (keyValue)
            {
                case OperationOptions.AdjustToMinMax:                            
                    if (value < MinDateTime)                           // Max min control
                    {
                        ApplyRangeValue(new DateTime?(MinDateTime), value, preserverLevel);
                    }
                    else if (value > MaxDateTime)
                    {
                        ApplyRangeValue(new DateTime?(MaxDateTime), value, preserverLevel);
                    }
                    break;
                case OperationOptions.Clear:
                    ApplyRangeValue(null, value, preserverLevel);
                    break;
                case OperationOptions.Restore:
                    ApplyRangeValue(RecommendedDateValue, value, preserverLevel);
                    break;
            }
        }

        /// <summary>
        /// A replacement outside the owner's MinDate and MaxDate becomes null, and its Kind is
        /// copied from the original. With preserverLevel the holder is written directly, which
        /// suits calls already inside an action; without it a new executor action is opened.
        /// </summary>
        private void ApplyRangeValue(DateTime? value, DateTime? originalValue, bool preserverLevel)
        {
            if (value != null &&
                    (value.Value < this.m_owner.MinDate || value.Value > this.m_owner.MaxDate))
            {
                value = null;
            }

            value = MatchKind(value, originalValue);

            if (preserverLevel)
            {
                ValueHolder.Value = value;
            }
            else
            {
                SetValueInTransaction(value);
            }

            SegmentedText2 d = Segments as SegmentedText2;
            d?.ResetSelection();
        }

        private void SetValueInTransaction(DateTime? enableValue)
        {
            SetValueAction action = new SetValueAction();
            action.Owner = this;
            action.Value2 = enableValue;
            SegmentsActionExecutor.Execute(new OperationCallback(action.ApplySetValue), true, true);
        }

        /// <summary>
        /// Under Keep this returns before ResetRecommendedDate. Otherwise validation ignores
        /// HasRangeProcessing, the range action is applied to the current Value, and the
        /// recommended date is reset.
        /// </summary>
        internal void CheckValueRange(DateTime? value, bool preserverLevel)
        {
            OperationOptions keyValue = RangeActionMode;
            if (keyValue == OperationOptions.Keep)
            {
                return;
            }

            OperationResult result = ValidateRange(value, true);
            if (result != OperationResult.Success)
            {
                ApplyRangeAction(Value, preserverLevel);
            }

            ResetRecommendedDate();
        }

        /// <summary>
        /// When range processing applies, the restore target and the undo history are both cleared.
        /// </summary>
        internal void ResetRecommendedDate()
        {
            if (HasRangeProcessing())
            {
                RecommendedDateValue = null;
                ClearUndo();
            }
        }

        /// <summary>
        /// Unlike ClampToRange, this ignores the owner's p_ecb and returns the bound with its own
        /// Kind, not the input's.
        /// </summary>
        internal DateTime? ClampToBounds(DateTime? value)
        {
            if (value == null)
            {
                return value;
            }

            if (value < MinDateTime)
            {
                return new DateTime?(MinDateTime);
            }

            if (value > MaxDateTime)
            {
                return new DateTime?(MaxDateTime);
            }

            return value;
        }

        /// <summary>
        /// Either side being null leaves current as it is.
        /// </summary>
        private static DateTime?
                    MatchKind(DateTime? current, DateTime? previous)
        {
            if (current.HasValue && previous.HasValue)
            {
                current = new DateTime?(DateTime.SpecifyKind(current.Value, previous.Value.Kind));
            }
            return current;
        }
        #endregion  //range processing

        #region IsValueOutOfRange

        /// <summary>
        /// With fields, the current Value is validated. Without fields, the plain text is parsed
        /// with DateTime.TryParse in the current culture, and text that does not parse counts as in
        /// range.
        /// </summary>
        protected override bool IsValueOutOfRange()
        {
            if (Fields.Count != 0)
            {
                return (ValidateRange(Value, true)) != OperationResult.Success;
            }

            DateTime result;
            return DateTime.TryParse(((SegmentedText)Segments).PlainText, out result) &&
                        ValidateRange(result, true) != OperationResult.Success;
        }
        #endregion   //IsValueOutOfRange.

        #region QualityOfCodeAssertion

        protected internal override void OnBeforeEditing()
        {
            base.OnBeforeEditing();
            UpdateRecommendedValue(true);
        }

        /// <summary>
        /// Passes RangeActionMode to RaiseResult when checkValueLevel is true, and null otherwise.
        /// </summary>
        internal override OperationResult RaiseSegmentsMaxMinValidateEvnet(bool checkValueLevel)
        {
            OperationOptions? value = null;

            if (checkValueLevel)
            {
                value = new OperationOptions?(RangeActionMode);
            }

            OperationResult operationResult = (Segments as SegmentedText).RaiseResult(value);
            return operationResult;
        }
        #endregion // QualityOfCodeAssertion

        #region validators

        internal OperationOptions RangeActionMode => m_rangeActionMode;

        internal bool ShouldAdjustOnFocus => m_adjustValueOnFocus;


        /// <summary>
        /// Handlers move from the old validator set to the new one, the range option and the
        /// adjust-on-focus flag are reloaded, and the current value is validated against the new
        /// rules.
        /// </summary>
        internal void OnValidatorSetChanged(DependencyPropertyChangedEventArgs e)
        {
            ControlValidatorSet oldValue = e.OldValue as ControlValidatorSet;
            ControlValidatorSet newValue = e.NewValue as ControlValidatorSet;
            if (oldValue != null)
            {
                oldValue.ControlValidators.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnValidatorsCollectionChanged);
                UnregisterRangeValidator(oldValue.ControlValidators);
            }

            if (newValue != null)
            {
                newValue.ControlValidators.CollectionChanged += new NotifyCollectionChangedEventHandler(OnValidatorsCollectionChanged);
                RegisterRangeValidator(newValue.ControlValidators);
            }

            ApplyValueProcessAction(GetValueProcessAction());
            LoadAdjustOnFocus();
            ValidateOnPropertyChanged();
        }

        /// <summary>
        /// Re-registers against the owner's current set rather than the sender, then reloads the
        /// option and flag; validation runs even when the sender is not a validator collection.
        /// </summary>
        internal void OnValidatorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ControlValidatorCollection conValidatorCol = sender as ControlValidatorCollection;
            if (conValidatorCol != null)
            {
                UnregisterRangeValidator(m_owner.ControlValidatorSet.ControlValidators);
                RegisterRangeValidator(m_owner.ControlValidatorSet.ControlValidators);
                ApplyValueProcessAction(GetValueProcessAction());
                LoadAdjustOnFocus();
            }
            ValidateOnPropertyChanged();
        }

        /// <summary>
        /// Only the first RangeValidator is hooked, which matches GetValueProcessAction and
        /// LoadAdjustOnFocus reading only the first one.
        /// </summary>
        private void RegisterRangeValidator(ControlValidatorCollection validators)
        {
            foreach (ControlValidator validator in validators)
            {
                RangeValidator rangevalidator = validator as RangeValidator;
                if (rangevalidator != null)
                {
                    rangevalidator.ValueProcessActionChanged += OnValueProcessActionChanged;
                    rangevalidator.AdjustValueOnFocusChanged += OnAdjustValueOnFocusChanged;
                    break;
                }
            }
        }

        private void UnregisterRangeValidator(ControlValidatorCollection validators)
        {
            foreach (ControlValidator validator in validators)
            {
                RangeValidator rangevalidator = validator as RangeValidator;
                if (rangevalidator != null)
                {
                    rangevalidator.ValueProcessActionChanged -= OnValueProcessActionChanged;
                    rangevalidator.AdjustValueOnFocusChanged -= OnAdjustValueOnFocusChanged;
                    break;
                }
            }
        }
        /// <summary>
        /// Runs when the hooked validator changes its action, so RangeActionMode follows it without
        /// a full reload.
        /// </summary>
        private void OnValueProcessActionChanged(object sender, EventArgs e)
        {
            RangeValidator validator = sender as RangeValidator;
            if (validator != null)
            {
                ApplyValueProcessAction(validator.ValueProcessAction);
            }
        }
        private void OnAdjustValueOnFocusChanged(object sender, EventArgs e)
        {
            RangeValidator validator = sender as RangeValidator;
            if (validator != null)
            {
                m_adjustValueOnFocus = validator.AdjustValueOnFocus;
            }
        }

        /// <summary>
        /// Falls back to Keep when there is no validator set or no RangeValidator in it.
        /// </summary>
        private ValueProcessAction GetValueProcessAction()
        {
            if (m_owner.ControlValidatorSet != null)
            {
                foreach (ControlValidator validator in m_owner.ControlValidatorSet.ControlValidators)
                {
                    RangeValidator rangevalidator = validator as RangeValidator;
                    if (rangevalidator != null)
                    {
                        return rangevalidator.ValueProcessAction;
                    }
                }
            }

            return ValueProcessAction.Keep;
        }

        /// <summary>
        /// Maps a validator action onto the range option; any action not listed leaves the current
        /// mode unchanged.
        /// </summary>
        internal void ApplyValueProcessAction(ValueProcessAction action)
        {
            switch (action)
            {
                case ValueProcessAction.AdjustToMinMax:
                    m_rangeActionMode = OperationOptions.AdjustToMinMax;
                    break;
                case ValueProcessAction.Clear:
                    m_rangeActionMode = OperationOptions.Clear;
                    break;
                case ValueProcessAction.Keep:
                    m_rangeActionMode = OperationOptions.Keep;
                    break;
                case ValueProcessAction.Restore:
                    m_rangeActionMode = OperationOptions.Restore;
                    break;
            }
        }

        /// <summary>
        /// When no RangeValidator is found, the flag keeps its previous value.
        /// </summary>
        internal void LoadAdjustOnFocus()
        {
            if (m_owner.ControlValidatorSet != null)
            {
                foreach (ControlValidator validator in m_owner.ControlValidatorSet.ControlValidators)
                {
                    RangeValidator rangevalidator = validator as RangeValidator;
                    if (rangevalidator != null)
                    {
                        m_adjustValueOnFocus = rangevalidator.AdjustValueOnFocus;
                        return;
                    }
                }
            }
        }

        private OperationOptions ResolveRangeAction(OperationOptions? replaceMode)
        {
            if (replaceMode.HasValue)
            {
                return replaceMode.Value;
            }
            if (!NeedsRangeMonitoring)
            {
                return OperationOptions.Keep;
            }
            return RangeActionMode;
        }

        /// <summary>
        /// Monitoring applies only while the host is active, adjust-on-focus is set, and the owner
        /// validates on property change.
        /// </summary>
        private bool NeedsRangeMonitoring => UiScope.IsActive && ShouldAdjustOnFocus && m_owner.ValidationTrigger == ValidationTrigger.PropertyChanged;

        /// <summary>
        /// Any correction here runs as its own executor action, because it is triggered from
        /// validator changes outside of any action.
        /// </summary>
        private void ValidateOnPropertyChanged()
        {
            var operationResult = ValidateRange(Value, false);
            if (operationResult != OperationResult.Success)
            {
                ApplyRangeAction(Value, false);
            }
        }
        #endregion //validators

        /// <summary>
        /// Runs after an edit-mode change so that inputable fields lay out their literals again.
        /// </summary>
        private void InvalidateInputFields()
        {
            if (ShowLiterals != ShowLiterals.None && HasFields)
            {
                foreach (Field field in Fields)
                {
                    if (field.IsInputable && field.p_gav != null)
                    {
                        field.p_gav.InvalidateMeasure();
                    }
                }
            }
        }

        /// <summary>
        /// Order: the input container is notified, removed fields are detached, new ones are
        /// attached, the alternate text is recomputed, and the display controller is redrawn (an
        /// empty one always, a non-empty one only when not typing). Then every display field is
        /// told the editor is attached, and the editor refreshes.
        /// </summary>
        internal void OnDisplayFieldsChanged(NotifyCollectionChangedEventArgs e)
        {
            FieldsInputContainer displayFieldsContainer = InputContainer as FieldsInputContainer;
            if (displayFieldsContainer != null)
            {
                displayFieldsContainer.OnDisplayFieldsCollectionChanged(e);
            }

            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    ((oldItem) as DisplayField).DetachEditor();
                }
            }

            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems)
                {
                    ((newItem) as DisplayField).AttachEditor(this);
                }
            }
            DisplayAlternateTextManager.m_r();
            if (this.DisplayController.IsEmpty)
                this.DisplayController.m_mh();
            else if (!this.IsTyping)
                this.DisplayController.m_mi();
            foreach (DisplayField df in m_owner.DisplayFields)
            {
                df.OnEditorAttached();
            }

            Refresh();
        }

        /// <summary>
        /// Literals are refreshed first; the caret is then placed on the active field only while
        /// the host is active.
        /// </summary>
        private void OnHasFocusChanged()
        {
            RefreshFieldLiterals();

            if (UiScope.IsActive && ActiveField != null)
            {
                UpdateCaretOnField(ActiveField);
            }
        }

        /// <summary>
        /// Field visuals are always invalidated; display-field visuals only while the host is
        /// inactive and has a display field set.
        /// </summary>
        public override void InvalidateRenderScopeVisual()
        {
            base.InvalidateRenderScopeVisual();
            if (HasFields)
            {
                foreach (Field field in Fields)
                {
                    if (field.p_gav != null)
                    {
                        field.p_gav.m_vw();
                    }
                }
            }
            GcDateTime date = UiScope as GcDateTime;
            if (date != null && !date.IsActive && date.DisplayFieldSet != null)
            {
                foreach (DisplayField df in date.DisplayFields)
                {
                    if (df.ContentVisual != null)
                    {
                        df.ContentVisual.m_vw();
                    }
                }
            }
        }

        /// <summary>
        /// During IME processing, display fields are hidden when alternate text is active and there
        /// is no value or the text state is on; base always updates. Otherwise display fields show
        /// only when DisplayController.p_mj is set, the host is inactive, and there are display
        /// fields. Even then, active alternate text with no value, or with the text state on, hides
        /// them. In every other case they are hidden and base updates.
        /// </summary>
        internal override void UpdateVisual()
        {
            if (IsInIMEProcessing)
            {
                if (!Value.HasValue || ((DisplayController as DateDisplayController).IsTextStateActive))
                {
                    if (DisplayAlternateTextManager.p_v.IsAlternateTextActive)
                    {
                        HideDisplayFields();
                    }
                }
                base.UpdateVisual();
                return;
            }
            if (DisplayController.p_mj && !UiScope.IsActive && m_owner.DisplayFields != null && m_owner.DisplayFields.Count > 0)
            {
                if (!Value.HasValue || ((DisplayController as DateDisplayController).IsTextStateActive))
                {
                    if (DisplayAlternateTextManager.p_v.IsAlternateTextActive)
                    {
                        HideDisplayFields();
                        base.UpdateVisual();
                        return;
                    }
                }

                FieldsInputContainer displayFieldsContainer = InputContainer as FieldsInputContainer;
                if (displayFieldsContainer != null)
                {
                    HideWatermark();
                }
                ShowDisplayFields();
            }
            else
            {
                HideDisplayFields();
                base.UpdateVisual();
            }
        }

        private void ShowDisplayFields()
        {
            FieldsInputContainer displayFieldsContainer = InputContainer as FieldsInputContainer;
            if (displayFieldsContainer != null)
            {
                displayFieldsContainer.ShouldShowDisplayFields = true;
                displayFieldsContainer.InvalidateMeasure();
                displayFieldsContainer.InvalidateArrange();

                foreach (DisplayField df in m_owner.DisplayFields)
                {
                    if (df.ContentVisual != null)
                    {
                        df.ContentVisual.m_vw();
                    }
                }
            }
        }

        private void HideDisplayFields()
        {
            FieldsInputContainer displayFieldsContainer = InputContainer as FieldsInputContainer;
            if (displayFieldsContainer != null)
            {
                displayFieldsContainer.ShouldShowDisplayFields = false;
                displayFieldsContainer.InvalidateMeasure();
                displayFieldsContainer.InvalidateArrange();
            }
        }

        #region text input state

        internal bool IsTextInputProcessing
        {
            get => m_isTextInputProcessing;
            private set => m_isTextInputProcessing = value;
        }
        #endregion   //text input state

        #region FieldsEditor overrides.

        /// <summary>
        /// IsTextInputProcessing is true for the duration of the base call.
        /// </summary>
        protected override void ProcessTextInputCore(string inputText)
        {
            IsTextInputProcessing = true;
            base.ProcessTextInputCore(inputText);
            IsTextInputProcessing = false;
        }

        /// <summary>
        /// In Unfixed mode, the click X is moved left by the width of the prompt characters the
        /// field does not show, so the offset is measured against the visible text. The hidden
        /// count is MaximumLength for numeric segments and MinimumLength otherwise, minus the shown
        /// length. Example: a numeric field with a maximum of 4 showing "12" subtracts the width of
        /// two prompt characters.
        /// </summary>
        protected override int GetCharPositionOffset(Field field, Point position)
        {
            if (EditMode == FieldsEditMode.Unfixed)
            {
                var tempField = field as DateInputField;
                if (tempField != null)
                {
                    int fieldInvisibleLen = (tempField.Segment is NumericSegment)? tempField.Segment.MaximumLength - tempField.ShownText.Length : tempField.Segment.MinimumLength - tempField.ShownText.Length;
                    if (fieldInvisibleLen > 0)
                    {
                        string displayCharText = new string(tempField.PromptChar, fieldInvisibleLen);
                        double tempCharWidth = FieldMeasure.m_bwz(displayCharText, tempField).Width;
                        position = new Point(position.X - tempCharWidth, position.Y);
                    }
                }
            }
            return base.GetCharPositionOffset(field, position);
        }

        internal void RefreshFieldLiterals()
        {
            if (HasFields)
            {
                foreach (Field field in Fields)
                {
                    if (field.IsInputable)
                    {
                        field.kbmji();
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots are updated only while fields can spin, meaning focused, with fields, and not
        /// in Unfixed mode.
        /// </summary>
        private void UpdateFieldSnapshots()
        {
            if (CanSpinFields && HasFields)
            {
                foreach (Field field in Fields)
                {
                    var dateField = field as DateInputField;
                    dateField?.UpdateTextSnapshot();
                }
            }
        }

        /// <summary>
        /// The input field is captured before base runs, so the remeasure targets the field that
        /// was current when the input arrived; it happens only in Unfixed mode with the IME on.
        /// </summary>
        protected internal override void OnTextInput(TextCompositionEventArgs e)
        {
            Field sourceField = CurrentInputField;
            base.OnTextInput(e);
            UpdateFieldSnapshots();

            if (sourceField != null && EditMode == FieldsEditMode.Unfixed &&
                       InputMethod.Current.ImeState == InputMethodState.On)
            {

                sourceField.p_gav.InvalidateMeasure();
            }
        }

        #endregion   //FieldsEditor overrides.


        /// <summary>
        /// Base children followed by the owner's display fields; an empty list returns the shared
        /// empty enumerator.
        /// </summary>
        internal override IEnumerator GetLogicalChildren()
        {
            IEnumerator enumerator = base.GetLogicalChildren();
            ArrayList al = new ArrayList();

            while (enumerator.MoveNext())
                al.Add(enumerator.Current);

            if (m_owner.DisplayFields != null)
            {
                al.AddRange(m_owner.DisplayFields);
            }

            if (al.Count == 0)
                return EmptyChildren.Instance;
            else
                return (IEnumerator)al.GetEnumerator();
        }

        /// <summary>
        /// DateTime.Now is clamped only when the owner's p_ecb is set, and the range result is
        /// collected without an option level.
        /// </summary>
        private void SetNowCore(OperationTarget target, OperationContext context)
        {
            ValueHolder.Value = ClampToRange(DateTime.Now, false);
            (target as SegmentedText2).ResetSelection();
            context.OperationResult |= RaiseSegmentsMaxMinValidateEvnet(false);
        }

        /// <summary>
        /// Active alternate text is cleared first, then the fields' own text is written back
        /// through SetText so the segments parse it again; failure marks the context Fail. While
        /// monitoring, an out-of-range value is reported, with Fail added under CancelInput, and
        /// the range action is applied in place. The caret ends at the last position.
        /// </summary>
        private void CompleteInputCore(OperationTarget target, OperationContext context)
        {
            AlternateTextDocument rt = target as AlternateTextDocument;
            if (rt != null && rt.IsAlternateTextActive)
            {
                rt.ClearAlternateText();
            }

            string text = FieldsText;
            var result = target.SetText(ref text);
            if (result != OperationResult.Success)
            {
                context.OperationResult = OperationResult.Fail;
            }
            if (NeedsRangeMonitoring)
            {
                var currentVal = Value;
                result = ValidateRange(currentVal, false);
                if (result != OperationResult.Success)
                {
                    if (RangeActionMode == OperationOptions.CancelInput)
                    {
                        context.OperationResult |= OperationResult.Fail | result;
                    }
                    else
                    {
                        context.OperationResult |= result;
                    }
                    ApplyRangeAction(currentVal, true);
                }
            }

            var charPosition = TextPositionHelper.GetLastPosition(target, true, false);
            target.SetSelection(charPosition, charPosition);
        }

        private void ResetAlternateTextCore(OperationTarget target, OperationContext context)
        {
            AlternateTextManager.m_r();
            DisplayAlternateTextManager.m_r();
        }

        /// <summary>
        /// The alternate text is reset directly, not through the executor, because this already
        /// runs inside an executor action.
        /// </summary>
        private void ClearCore(OperationTarget target, OperationContext context)
        {
            target.Clear();
            ValueHolder.Value = null;
            ResetAlternateText(false);
        }

        private void RefreshAlternateTextCore(OperationTarget target, OperationContext context)
        {
            AlternateTextManager.m_r();
            DisplayAlternateTextManager.m_r();
        }

        #endregion //methods

		/// <summary>
		/// ValueHolder is never null, so both ValueIsEmpty and IsNull come down to the holder's own
		/// state.
		/// </summary>
		internal bool ValueIsEmpty => ValueHolder == null || ValueHolder.IsAllEmpty;
		public bool IsDateTimeKindMultiple { get; set; }
		public bool p_lk { get; set; }
		internal bool IsNull => ValueHolder == null || !ValueHolder.Value.HasValue;
		public global::DateTimeSpinModel p_ld { get; set; }
		public bool IsTyping { get; set; }
    }
}
