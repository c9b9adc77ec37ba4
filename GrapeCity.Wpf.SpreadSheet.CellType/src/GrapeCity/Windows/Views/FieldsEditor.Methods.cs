/*
 * Bridges the segment action executor to the editor. It turns executor events into field updates,
 * input-container and UiScope syncing, and public events. It also routes public edit calls, keys,
 * mouse input, spin and the Clear command into action objects that run against the segmented text.
 * Two counters pair with a field-set transaction flag to suppress repeated TextChanging and
 * TextChanged notifications. BeforeExecuteAction and AfterExecuteAction must run as a pair around
 * each action, because the second compares against selection snapshots taken by the first.
 * Input-status recomputation can be suspended through a nesting counter. During IME composition,
 * edit keys clear the container, run the action on committed text, and then replay the
 * composition.
 */
using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using GrapeCity.Windows;
using GrapeCity.Windows.Controls.Primitives;
using GrapeCity.Windows.Text;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Windows.Views
{
	#region FieldsEditor

	/// <summary>
	/// 包含掩码(固定长度)字符串对象的编辑器。这是一个抽象类。不能直接在 XAML 标记或 C# 代码中实例化此类的对象。
	/// </summary>
	internal abstract partial class FieldsEditor : TextEditorBase
	{
		#region Methods

		#region Methods - TextChanged

		/// <summary>
		/// 处理文本更改后的更新。
		/// </summary>
		protected virtual void SegmentsActionExecutor_TextChanged(object sender, EventArgs e)
		{
			// Fields refresh their text and mask text first, so everything below reads field state
			// that already matches the new segment text.
			UpdateFieldText();

			// The input container is synced only when its layout is valid. Text and selection are
			// pushed only when they differ, so an unchanged container gets no SetText or
			// SelectInternal call.
			if (InputContainer is not null && InputContainer.IsMeasureValid is true && InputContainer.IsArrangeValid is true)
			{
				if (InputContainer.Text != this.Text)
				{
					InputContainer.SetText(this.Text);
				}
				if (InputContainer.SelectionStart != this.SelectionStart || InputContainer.SelectionLength != this.SelectionLength)
				{
					InputContainer.SelectInternal(this.SelectionStart, this.SelectionLength);
				}
			}

			// The flag is raised only while the UiScope text is being set, then lowered at once.
			this.IsSyncTextToUiScope = true;
			this.UiScope.SetText(this.Text);
			this.IsSyncTextToUiScope = false;

			// NeedCheckModified works once: the first text change after it is set marks the editor
			// Modified and clears the flag, so later changes do not pass through here again.
			if (this.NeedCheckModified)
			{
				this.NeedCheckModified = false;
				this.Modified = true;
			}

			this.RaiseTextChangedEvents(e);
		}

		/// <summary>
		/// Inside a field-set transaction the first TextChanged is held back and only later ones
		/// are raised, since the counter must already be above zero. For example, three changes in
		/// one transaction see counts 0, 1 and 2, so events fire for the second and third. Outside
		/// a transaction every change is raised.
		/// </summary>
		internal virtual void RaiseTextChangedEvents(EventArgs e)
		{
			if (this._isInFieldSetTransaction)
			{
				if (this._textChangedEventsRef > 0)
				{
					this.OnTextChanged(e);
				}
				this._textChangedEventsRef++;
			}
			else
			{
				this.OnTextChanged(e);
			}
		}

		/// <summary>
		/// With no fields this does nothing. Otherwise every field, inputable or not, updates both
		/// its text and its mask text.
		/// </summary>
		internal void UpdateFieldText()
		{
			if (this.HasFields)
			{
				foreach (Field field in this.Fields)
				{
					field.UpdateText();
					field.UpdateMaskText();
				}
			}
		}

		#endregion Methods - TextChanged

		#region Methods - TextChanging

		/// <summary>
		/// 处理文本将要更改之前的引发事件。
		/// </summary>
		protected virtual void SegmentsActionExecutor_TextChanging(object sender, TextChangingEventArgs e)
		{
			// This mirrors RaiseTextChangedEvents the other way round: within a transaction only
			// the first TextChanging (counter still 0) is raised. Three changes raise one event.
			if (this._isInFieldSetTransaction)
			{
				if (this._textChangingEventsRef == 0)
				{
					this.OnTextChanging(e);
				}
				this._textChangingEventsRef++;
			}
			else
			{
				this.OnTextChanging(e);
			}
		}

		#endregion Methods - TextChanging

		#region Methods - InvalidInput

		/// <summary>
		/// 输入无效时处理内部状态。
		/// </summary>
		protected virtual void SegmentsActionExecutor_InvalidInput(object sender, EventArgs e)
		{
			// The segment selection is restored only when the invalid input left the segment text
			// equal to the cached text and all four saved positions are set. An empty cached text
			// skips restoration entirely.
			if (!string.IsNullOrEmpty(this._cachedText) && this.Segments.Text == this._cachedText
				&& !this._startInputPosition.IsEmpty && !this._endInputPosition.IsEmpty
				&& !this.__OldSegmentSelectionStart.IsEmpty && !this.__OldSegmentSelectionEnd.IsEmpty)
			{
				// 恢复底层Segments状态
				int start;
				int length;
				// The reference selection is the range where an IME composition started, if there
				// was one, and otherwise the selection from before the action.
				if (this.InputContainer is not null && this.InputContainer.LastStartComposition is not null)
				{
					start = this.InputContainer.LastStartCompositionOffset;
					length = this.InputContainer.LastStartCompositionLength;
				}
				else
				{
					start = this.OldSelectionStart;
					length = this.OldSelectionLength;
				}

				// The old segment selection is put back when the flat selection still equals the
				// reference, or when the container has not yet processed the text input.
				if ((this.SelectionStart == start && this.SelectionLength == length)
					|| (this.InputContainer is not null && this.InputContainer.IsTextInputProcessed is false))
				{
					this.Segments.SetSelection(this.__OldSegmentSelectionStart, this.__OldSegmentSelectionEnd);
				}
			}

			// Whether or not restoration happened, the container is re-synced to the editor's text
			// and selection before InvalidInput is raised.
			if (this.InputContainer is not null)
			{
				this.InputContainer.SetText(this.Text);
				this.InputContainer.SelectInternal(this.SelectionStart, this.SelectionLength);
			}

			this.OnInvalidInput(e);
		}

		#endregion Methods - InvalidInput

		#region Methods - ActionExecuting/ActionExecuted

		/// <summary>
		/// 动作开始执行前进行处理。
		/// </summary>
		protected virtual void SegmentsActionExecutor_ActionExecuting(object sender, OperationEventArgs2 e)
		{
		}

		/// <summary>
		/// 动作执行后进行处理。
		/// </summary>
		protected virtual void SegmentsActionExecutor_ActionExecuted(object sender, OperationEventArgs2 e)
		{
			// Only text-notifying, uncanceled operations without the Fail bit update status and
			// notifiers. The test is bitwise, so a result combining Fail with other flags still
			// counts as a failure.
			if (e.Context.NotifyTextChanging
				&& !e.Context.Canceled
				&& (e.Context.OperationResult & OperationResult.Fail) != OperationResult.Fail)
			{
				this.UpdateInputStatus();
				new ActionTextNotifier(this.ShowLiterals).Update(this.Segments, e.Context);
			}
		}

		#endregion Methods - ActionExecuting/ActionExecuted

		#region Methods - BeforeExecuteAction/AfterExecuteAction

		/// <summary>
		/// 动作执行前由处理程序调用。
		/// </summary>
		protected virtual void SegmentsActionExecutor_BeforeExecuteAction(object sender, OperationEventArgs2 e)
		{		
			// These four snapshots feed the comparison in
			// SegmentsActionExecutor_AfterExecuteAction. The flat offsets and the segment char
			// positions are both kept because they can change independently.
			selectionStart = this.SelectionStart;
			selectionLength = this.SelectionLength;
			startCharPosition = this.Segments.SelectionStart;
			endCharPosition = this.Segments.SelectionEnd;
		}

		/// <summary>
		/// 动作执行后由处理程序调用。
		/// </summary>
		protected virtual void SegmentsActionExecutor_AfterExecuteAction(object sender, OperationEventArgs2 e)
		{
			// A canceled action never reaches the status update in ActionExecuted, so status is
			// recomputed here instead.
			if(e.Context.Canceled)
			{
				this.UpdateInputStatus();
			}
			
			// SelectionChanged is raised here only when the segment positions are unchanged but
			// the flat offsets moved, for example when the same char position now maps from flat
			// start 3 to flat start 4.
			if(this.Segments.SelectionStart == startCharPosition && this.Segments.SelectionEnd == endCharPosition)
			{
				//若Selection位置不变但其值发生变化也应触发Selection事件
				if(this.SelectionStart != this.selectionStart
					|| this.SelectionLength != this.selectionLength)
					this.RaiseSelectionChangedEvent(new EventArgs());
			}

			// A visual refresh happens when the operation notified a text change, or when the
			// segment text differs from the text the operation started with.
			if (e.Context.NotifyTextChanging || e.Context.OriginalText != this.Segments.Text)
			{
				// Field visibility is recomputed only when fields exist and the UiScope has been
				// initialized.
				if (this.HasFields && this.UiScope.IsInitialized)
				{
					this.UpdateFieldVisibility();
				}
				this.Refresh();
				this.UpdateCaretInternal();
			}
		}

		/// <summary>
		/// Each field's own automatic visibility update is disabled while its visibility is set
		/// here, then re-enabled. ShowLiterals.All makes every field visible. None and unknown
		/// values leave visibility as it was.
		/// </summary>
		internal void UpdateFieldVisibility()
		{
			if (!this.HasFields)
			{
				return;
			}
			foreach (Field field in this.Fields)
			{
				field.DisableAutoVisibilityUpdate = true;
				switch (this.ShowLiterals)
				{
					case ShowLiterals.All:
						{
							field.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Visible);
						}
						break;
					case ShowLiterals.All_I:
					case ShowLiterals.AllMask_I:
						// Under the _I modes a literal field is visible only when it shows prompt
						// characters, whatever the surrounding input.
						if (field.Segment is LiteralSegment)
						{
							if (field.Segment.ShowPromptChar)
							{
								field.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Visible);
							}
							else
							{
								field.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Hidden);
							}
						}
						else
						{
							// 取决于输入容器实际输入范围
							if (!string.IsNullOrEmpty(field.Segment.Text))
							{
								field.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Visible);
							}
							else
							{
								// 计算实际输入范围
								int lastInputtedField = this.Fields.Count - 1;
								int index = lastInputtedField;
								for (; index > this.CaretPosition.SegmentIndex; index--)
								{
									if (this.GetField(index).Visibility == Visibility.Visible)
									{
										break;
									}
								}
								if (lastInputtedField != index)
								{
									lastInputtedField = index;
								}

								// An empty input field stays visible with its prompts when it has
								// a minimum length, or when it lies at or before the last visible
								// field found above. Otherwise it is hidden.
								if (field.Segment.ShowPromptChar
									&& (field.Segment.MinimumLength > 0 || field.Index <= lastInputtedField))
								{
									field.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Visible);
								}
								else
								{
									field.SetCurrentValue(UIElement.VisibilityProperty, Visibility.Hidden);
								}
							}
						}
						break;
					case ShowLiterals.None:
					default:
						break;
				}
				field.DisableAutoVisibilityUpdate = false;
			}
		}

		/// <summary>
		/// Indicates whether the selection state was changed by an highlight action.
		/// </summary>
		internal bool SelectionCausedByHighlightAction { get; set; }

		#endregion Methods - BeforeExecuteAction/AfterExecuteAction

		#region Methods - BeforeEditing/AfterEditing

		/// <summary>
		/// 进入编辑状态之前的动作。
		/// </summary>
		protected internal override void OnBeforeEditing()
		{
			// The watermark is hidden and the view refreshed only when a display controller exists
			// and neither alternate-text source is active.
			if (this.DisplayController is not null
				&& !this.DisplayController.IsAlternateTextActive
				&& !this.AlternateTextManager.Document.IsAlternateTextActive)
			{
				this.HideWatermark();
				this.Refresh();
			}
			base.OnBeforeEditing();

			// 设置移动起始位置
			this.SegmentsActionExecutor.SetSegmentInputPosition = true;

			// 高亮显示选中文本
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				// The highlight is queued at Background priority, so it runs after higher-priority
				// dispatcher work already pending on the current thread.
				new HighlightTextAction(this).Run();
			}));
		}

		/// <summary>
		/// 在离开编辑状态后的动作。
		/// </summary>
		protected internal override void OnAfterEditing()
		{
			// Input-position tracking is turned off before the base handler runs, the reverse of
			// OnBeforeEditing, which turns it on after its base call.
			this.SegmentsActionExecutor.SetSegmentInputPosition = false;
			base.OnAfterEditing();
			if (!this.AlternateTextManager.Document.IsAlternateTextActive)
			{
				// Hiding the alternate text is wrapped in an executor action whose result is set
				// to Success, so it passes through the same pipeline as other edits.
				this.SegmentsActionExecutor.ExecuteAction(
					delegate(OperationTarget segments, OperationContext operationContext)
					{
						operationContext.OperationResult = OperationResult.Success;
						this.AlternateTextManager.Hide();
					}, false, true);
			}
			this.DisplayAlternateTextManager.Hide();
			// After editing, an empty editor shows its watermark and any other editor shows its
			// display text.
			if (this.DisplayController.IsEmpty)
			{
				this.DisplayController.ShowWatermark();
			}
			else
			{
				this.DisplayController.ShowDisplayText();
			}

			this.IsMouseDoubleClick = false;
		}

		#endregion Methods - BeforeEditing/AfterEditing

		#region Methods - Selection

		/// <summary>
		/// Flat offsets become char positions. If either end falls outside every segment, both
		/// collapse to the default selection. The select runs with input-position tracking
		/// suspended and resumes it afterward.
		/// </summary>
		internal override void UpdateSelection(int start, int length)
		{
			CharPosition selectionStart = CharPosition.FromOffset(start, this.Segments, SegmentedText2.BoundaryPolicy);
			CharPosition selectionEnd = CharPosition.FromOffset(start + length, this.Segments, SegmentedText2.BoundaryPolicy);

			//目标起始位置或终止位置对应的Segment不存在，退化到默认选中位置
			if(selectionStart == CharPosition.Empty
				|| selectionEnd == CharPosition.Empty)
			{
				selectionStart = (this.Segments as SegmentedText2).DefaultSelection;
				selectionEnd = (this.Segments as SegmentedText2).DefaultSelection;
			}
			
			this.SegmentsActionExecutor.SuspendInputPosition();
			
			//执行穿透用户约束的底层Segments选中状态更新
			this.ProcessSelect(selectionStart, selectionEnd);

			this.SegmentsActionExecutor.ResumeInputPosition();
		}
		/// <summary>
		/// Suspensions nest. For example, two suspends and one resume leave the count at 1, so
		/// UpdateInputStatus still returns early.
		/// </summary>
		internal void SuspendUpdateInputStatus()
		{
			this._updateInputStatusSuspendCount++;
		}

		internal void ResumeUpdateInputStatus()
		{
			// A resume at zero is ignored, so the count never goes negative.
			if (this._updateInputStatusSuspendCount > 0)
				this._updateInputStatusSuspendCount--;
		}

		internal bool NeedUpdateInputStatus
		{
			get { return this._updateInputStatusSuspendCount <= 0; }
		}

		/// <summary>
		/// 更新编辑器的状态。
		/// </summary>
		internal void UpdateInputStatus()
		{
			if (!this.NeedUpdateInputStatus)
				return;

			// Both flags start true and only inputable fields can clear them. With no fields, or
			// no inputable fields, both stay true. Every inputable field still refreshes its
			// status after a flag has turned false.
			bool isEmpty = true;
			bool isFull = true;
			if (this.HasFields)
			{
				foreach (Field field in this.Fields)
				{
					if (field.IsInputable)
					{
						field.UpdateInputStatusInternal();
						if (isEmpty)
						{
							isEmpty = isEmpty && field.IsEmpty;
						}
						if (isFull)
						{
							isFull = isFull && field.IsFull;
						}
					}
				}
			}

			// Control properties are written only when they change. IsEmpty is true when the
			// segment status is Empty, or when every inputable field is empty and fields exist.
			// IsCompleted is true when the status is Full or there are no fields. IsFull comes
			// straight from the field aggregate.
			FieldsEditorControl control = this.UiScope as FieldsEditorControl;
			if (control != null)
			{
				SegmentStatus status = this.Segments.Status;
				bool hasFields = this.HasFields;
				bool isEmpty2 = (status == SegmentStatus.Empty) || (isEmpty && hasFields);
				if (isEmpty2 != control.IsEmpty)
				{
					control.IsEmpty = isEmpty2;
				}
				bool isCompleted = (status == SegmentStatus.Full) || !hasFields;
				if (isCompleted != control.IsCompleted)
				{
					control.IsCompleted = isCompleted;
				}
				if (isFull != control.IsFull)
				{
					control.IsFull = isFull;
				}
			}
		}

		#endregion Methods - UpdateInputStatus

		#region Methods - CaretPosition

		/// <summary>
		/// 将插入符定位于默认的活动域起始位置。
		/// </summary>
		private void MoveCaretPositionToDefaultActiveField()
		{
			// The caret goes to the default active field at offset 0, or at its segment's
			// DefaultSelection. Plain-text mode uses segment index -1. The same position is passed
			// as start and end, so the selection collapses to a caret.
			int defaultActiveFieldIndex = this.DefaultActiveField.Index;

			CharPosition newCaretPosition = new CharPosition(defaultActiveFieldIndex, 0);
			if (defaultActiveFieldIndex != -1)
			{
				if (this.Segments.IsPlainTextMode)
				{
					newCaretPosition.SegmentIndex = -1;
				}
				else
				{
					AbstractSegment segments = this.Segments.Segments[defaultActiveFieldIndex] as AbstractSegment;
					if (segments != null)
					{
						newCaretPosition.Offset = segments.DefaultSelection;
					}
				}
			}

			this.SegmentsActionExecutor.ExecuteAction(ActionRegistry.SelectActionKey, new object[] { newCaretPosition, newCaretPosition }, false, false);
		}

		#endregion Methods - CaretPosition

		private int _FieldEnterLeaveEventRef
		{
			get;
			set;
		}

		/// <summary>
		/// The queue is drained by recursion, one event per call. The counter stays above zero
		/// while any Enter or Leave handler runs, and events queued by those handlers are picked up
		/// by the next recursive call. An unknown tag clears the rest of the queue and stops.
		/// </summary>
		internal void RaisePendentFieldEnterLeaveEvents()
		{
			this._FieldEnterLeaveEventRef++;
			try
			{
				if (this._fieldEnterLeaveEventQueue.Count > 0)
				{
					FieldEnterLeaveEventContext context = this._fieldEnterLeaveEventQueue.Dequeue();
					switch (context.Type)
					{
						case FieldEnterLeaveEventTag.Enter:
							context.Field.RaiseEnterEvent();
							break;
						case FieldEnterLeaveEventTag.Leave:
							context.Field.RaiseLeaveEvent();
							break;
						default:
							this._fieldEnterLeaveEventQueue.Clear();
							return;
					}
					this.RaisePendentFieldEnterLeaveEvents();
				}
			}
			finally
			{
				this._FieldEnterLeaveEventRef--;
			}
		}

		protected override void OnHideSelectionChanged(EventArgs e)
		{
			base.OnHideSelectionChanged(e);
			// The selection visual is refreshed after HideSelection changes, so the new setting
			// shows without waiting for another edit.
			this.UpdateSelectionVisual();
		}

		#endregion Methods

		#region Methods - Helper

		internal virtual bool HasFieldsCollection()
		{
			return (this.Fields != null);
		}

		#endregion Methods - Helper
		/// <summary>
		/// Leaving by key hides both alternate-text managers inside one executor action, then shows
		/// the watermark or the display text depending on whether the editor is empty.
		/// </summary>
		protected override void OnKeyExit(KeyExitEventArgs e)
		{
			base.OnKeyExit(e);
			this.SegmentsActionExecutor.ExecuteAction(
				delegate(OperationTarget segments, OperationContext context)
				{
					this.AlternateTextManager.Hide();
					this.DisplayAlternateTextManager.Hide();
					if (this.DisplayController.IsEmpty)
					{
						this.DisplayController.ShowWatermark();
					}
					else
					{
						this.DisplayController.ShowDisplayText();
					}
				}, true, true, false);
		}
		#region Public Methods

		#region Visual

		/// <summary>
		/// The recommended set is always the UiScope decorations plus Underline. It is built as a
		/// new collection, so the UiScope's own collection is not modified. With no decorations the
		/// result is Underline alone.
		/// </summary>
		public override void InvalidateRecommendedDecorations()
		{
			if (this.UiScope.TextDecorations == null || this.UiScope.TextDecorations.Count == 0)
			{
				this._recommendedTextDecorations = new TextDecorationCollection
				{
					TextDecorations.Underline
				};
			}
			else
			{
				this._recommendedTextDecorations = new TextDecorationCollection(this.UiScope.TextDecorations);
				this._recommendedTextDecorations.Add(TextDecorations.Underline);
			}
		}

		public override void InvalidateRenderScopeVisual()
		{
			base.InvalidateRenderScopeVisual();
			// The watermark visual is re-rendered only when either alternate text is active and
			// the container is a FieldsInputContainer holding a watermark visual.
			if (this.AlternateTextManager.Document.IsAlternateTextActive || this.DisplayAlternateTextManager.Document.IsAlternateTextActive)
			{
				FieldsInputContainer inputContainer = this.InputContainer as FieldsInputContainer;
				if (inputContainer is not null && inputContainer.WatermarkHolder.WatermarkVisual is not null)
				{
					inputContainer.WatermarkHolder.WatermarkVisual.InvalidateRenderVisual();
				}
			}
		}

		#endregion Visual

		#region Spin

		/// <summary>
		/// Public calls skip both CanSpin and the ReadOnly check. Internal calls need both to pass.
		/// The SpinUp event is raised whenever the early return is not taken, even when nothing
		/// spun because there are no segments or the editor is read-only.
		/// </summary>
		public virtual void DoSpinUp(bool fromPublicCall)
		{
			if (!fromPublicCall && this.CanSpin(true) is false)
			{
				return;
			}
			if (this.Segments.Segments.Count > 0)
			{
				if (fromPublicCall || this.ReadOnly == false)
				{
					this.SegmentsActionExecutor.ExecuteAction(
						delegate(OperationTarget segments, OperationContext context)
						{
							this.ProcessSpin(true);
						}, false, true, true);
				}
			}
			this.OnSpinUp(EventArgs.Empty);
		}

		/// <summary>
		/// Same gating as DoSpinUp, with a negative direction. SpinDown is raised after any spin
		/// that was not refused by CanSpin.
		/// </summary>
		public virtual void DoSpinDown(bool fromPublicCall)
		{
			if (!fromPublicCall && this.CanSpin(false) is false)
			{
				return;
			}
			if (this.Segments.Segments.Count > 0)
			{
				if (fromPublicCall || this.ReadOnly == false)
				{
					this.SegmentsActionExecutor.ExecuteAction(
						delegate(OperationTarget segments, OperationContext context)
						{
							this.ProcessSpin(false);
						}, false, true, true);
				}
			}
			this.OnSpinDown(EventArgs.Empty);
		}

		/// <summary>
		/// With the caret on no segment, the default selection's segment is used only while
		/// alternate text is active. Otherwise the index stays -1 and the result is null.
		/// </summary>
		protected virtual SpinnableField GetSpinableField()
		{
			if (HasFields is false)
			{
				return null;
			}

			SpinnableField spinableField = null;

			int fieldIndex = this.CaretPosition.SegmentIndex;
			if (fieldIndex == -1)
			{
				// 如果插入符在无效的位置
				SegmentedText2 fieldsGroup = (SegmentedText2)this.Segments;

				if (fieldsGroup.IsAlternateTextActive)
				{
					fieldIndex = fieldsGroup.DefaultSelection.SegmentIndex;
				}
			}
			if (fieldIndex >= 0 && fieldIndex < Fields.Count)
			{
				// 如果插入符在有效范围

				Field focusedField = this.GetField(fieldIndex);

				// 1. 优先返回当前字段（如果其为SpinnableField）
				spinableField = focusedField as SpinnableField;

				// 2. 如果当前字段不可微调，但其选中的是该字段起始位置（引用前一个SpinnableField域）
				if (spinableField == null && focusedField.Segment.SelectionEnd == 0)
				{
					// The backward scan passes over empty, optional, inputable non-spinnable
					// fields. It stops at the first field that is spinnable (returned) or that is
					// non-inputable, has a minimum length, or has content (null is returned,
					// because the cast failed).
					for (int index = fieldIndex - 1; index >= 0; index--)
					{
						Field field = this.GetField(index);
						spinableField = field as SpinnableField;
						if (spinableField != null
							|| !field.IsInputable
							|| field.Segment.MinimumLength != 0
							|| field.Segment.Length != 0)
						{
							break;
						}
					}
				}

				// 3. 如果当前字段不可微调，但其选中的是该字段结束位置（引用后一个SpinnableField域）
				int maxFieldLength = Math.Max(focusedField.Segment.MinimumLength, focusedField.Segment.Length);
				if (spinableField == null && focusedField.Segment.SelectionEnd == maxFieldLength)
				{
					// The forward scan runs only from a field that is inputable or already has
					// text, and it uses the same stopping rules as the backward scan.
					if (focusedField.IsInputable || focusedField.Segment.Length > 0)
					{
						for (int index = fieldIndex + 1; index < this.Fields.Count; index++)
						{
							Field field = this.GetField(index);
							spinableField = field as SpinnableField;
							if (spinableField != null
								|| !field.IsInputable
								|| field.Segment.MinimumLength != 0
								|| field.Segment.Length != 0)
							{
								break;
							}
						}
					}
				}
			}

			return spinableField;
		}

		protected virtual void ProcessSpin(bool isUp)
		{
			this.ProcessSpinByField(isUp);
		}

		/// <summary>
		/// Spin stops quietly when there are no segments, no spinnable field can be found, or its
		/// increment is 0.
		/// </summary>
		protected void ProcessSpinByField(bool isUp)
		{
			if (this.Segments.Segments.Count <= 0)
			{
				return;
			}

			SpinnableField field = this.GetSpinableField();
			if (field == null || field.SpinIncrement == 0)
			{
				return;
			}

			this.PerformSpinByField(field, field.SpinIncrement, isUp);
		}

		internal virtual void PerformSpinByField(SpinnableField spinableField, int increment, bool isUp)
		{
			if (spinableField == null || increment == 0)
			{
				return;
			}

			// In plain-text mode the alternate text is cleared before spinning. If the segments
			// are not an AlternateTextDocument, the spin is abandoned.
			if (this.Segments.IsPlainTextMode)
			{
				AlternateTextDocument group = this.Segments as AlternateTextDocument;
				if (group == null)
				{
					return;
				}
				group.ClearAlternateText();
			}

			// The selection end is captured before the spin. The segment index is then kept, while
			// the offset is re-read from that segment after the spin, so the caret stays in the
			// spun field and later spins act on the same field.
			CharPosition selectPosition = this.Segments.SelectionEnd;

			// 微调
			spinableField.Spin(isUp ? increment : -increment, Spin.Wrap);

			// 重新选择被微调字段，确保间接的上微调、下微调操作可控制到正确的字段上
			if (selectPosition.SegmentIndex != -1)
			{
				selectPosition = new CharPosition(
					selectPosition.SegmentIndex,
					this.Segments.Segments[selectPosition.SegmentIndex].SelectionEnd);
			}
			else
			{
				selectPosition = this.Segments.SelectionEnd;
			}
			this.Segments.SetSelection(selectPosition, selectPosition);
		}

		internal virtual bool CanSpin(bool isUp)
		{
			return true;
		}

		#endregion Spin

		#region Edit

		#region Basic Method

		[SecuritySafeCritical]
		public override void Copy()
		{
			this.ProcessCopy();
		}

		[SecuritySafeCritical]
		public override void Paste()
		{
			this.ProcessPaste();
		}

		[SecuritySafeCritical]
		public override void Cut()
		{
			this.ProcessCut();
		}

		public override void AppendText(string text)
		{
			// The caret moves to the end and the text is assigned through SelectedText. Any
			// exception from that setter is swallowed, so a rejected append does not propagate and
			// the caret stays at the end.
			this.SelectionStart = this.Text.Length;
			try
			{
				this.SelectedText = text;
			}
			catch
			{
			}
		}

		public override void Undo()
		{
			this.ProcessUndo();
		}

		public override void ClearUndo()
		{
			this.SegmentsActionExecutor.ClearUndo();
		}

		public override void Clear()
		{
			// Clearing runs as an executor action. Only the alternate-text manager matching the
			// current state is hidden: the editing one while active, the display one otherwise.
			this.SegmentsActionExecutor.ExecuteAction(
				delegate(OperationTarget segments, OperationContext operationContext)
				{
					segments.Clear();
					if (this.UiScope.IsActive)
					{
						this.AlternateTextManager.Hide();
					}
					else
					{
						this.DisplayAlternateTextManager.Hide();
					}
				}, false, true);
		}

		#endregion Basic Method

		#region Selection

		/// <summary>
		/// 选择指定的字符。
		/// </summary>
		/// <param name="start">要选择的第一个字符位置。</param>
		/// <param name="length">要选择的字符数量。</param>
		public override void Select(int start, int length)
		{
			// Start is clamped to the text length and length is clamped so the end does not pass
			// it. With length 10, start 12 and length 3 become start 10 and length 0. Start 8 and
			// length 5 become length 2. Negative values are not adjusted here.
			int endIndex = this.Segments.Text.Length;
			if (start > endIndex)
			{
				start = endIndex;
			}
			CharPosition startCharPosition = CharPosition.FromOffset(start, this.Segments, SegmentedText2.BoundaryPolicy);
			if (start + length > endIndex)
			{
				length = endIndex - start;
			}
			CharPosition endCharPosition = CharPosition.FromOffset(start + length, this.Segments, SegmentedText2.BoundaryPolicy);
			this.ProcessSelect(startCharPosition, endCharPosition);
		}

		/// <summary>
		/// 进入所有字段和常量的编辑状态。
		/// </summary>
		public override void SelectAll()
		{
			this.ProcessSelectAll();
		}

		/// <summary>
		/// 进入前一个填充域的编辑状态。
		/// </summary>
		public virtual void PreviousField()
		{
			this.ProcessPreviousField();
		}

		/// <summary>
		/// 进入下一个填充域的编辑状态。
		/// </summary>
		public virtual void NextField()
		{
			this.ProcessNextField();
		}

		/// <summary>
		/// 进入下一个填充域（微调框）的编辑状态。
		/// </summary>
		public virtual void NextFieldThenControl()
		{
			this.ProcessNextFieldThenControl();
		}

		/// <summary>
		/// 进入前一个填充域（微调框）的编辑状态。
		/// </summary>
		public virtual void PreviousFieldThenControl()
		{
			this.ProcessPreviousFieldThenControl();
		}

		#endregion Selection

		#region DropDown

		internal virtual void ProcessSyncDropDownData(IListDropDown dropDownField)
		{
			new SyncDropDownDataAction(this, dropDownField).Run();
		}
		/// <summary>
		/// 处理剪切事件。
		/// </summary>
		protected internal virtual void ProcessCut()
		{
			new CutAction(this).Run();
		}

		/// <summary>
		/// 处理粘贴事件。
		/// </summary>
		protected internal virtual void ProcessPaste()
		{
			// Without fields a paste raises InvalidInput instead of running. The caret is updated
			// in both cases.
			if (this.HasFields)
			{
				new PasteAction(this).Run();
			}
			else
			{
				this.OnInvalidInput(EventArgs.Empty);
			}
			this.UpdateCaret();
		}

		/// <summary>
		/// 处理拷贝事件。
		/// </summary>
		protected internal virtual void ProcessCopy()
		{
			new CopyAction(this).Run();
		}
		#endregion DropDown

		#region BaseText

		/// <summary>
		/// 处理选择事件。
		/// </summary>
		protected internal virtual void ProcessSelect(CharPosition selectionStart, CharPosition selectionEnd)
		{
			new SelectionAction(this, selectionStart, selectionEnd).Run();
		}

		/// <summary>
		/// 处理 Control + A 事件。
		/// </summary>
		protected internal virtual void ProcessSelectAll()
		{
			new SelectAllAction(this).Run();
		}

		/// <summary>
		/// 处理 Control + Z 事件。
		/// </summary>
		protected internal virtual void ProcessUndo()
		{
			new UndoRedoAction(this).Run();
		}
		#endregion BaseText

		#region Key

		/// <summary>
		/// 处理箭头左键。
		/// </summary>
		protected internal virtual void ProcessLeftKey(ModifierKeys modifierKeys)
		{
			// During IME composition, Left runs no action. The container is re-synced inside a
			// change block, and if that pushed the selection start forward, it is set back to its
			// old value.
			if (this.IsInIMEProcessing)
			{
				int oldSelectionStart = this.SelectionStart;
				if (oldSelectionStart > 0)
				{
					using (this.InputContainer.DeclareChangeBlock())
					{
						this.InputContainer.SetText(this.Text);
					}

					if(this.SelectionStart > oldSelectionStart)
					{
						this.SelectionStart = oldSelectionStart;
					}
				}
				return;
			}
			FieldsEditor.LeftKeyAction action = new FieldsEditor.LeftKeyAction(this);
			action.ModifierKeys = modifierKeys;
			action.Run();
		}

		/// <summary>
		/// 处理箭头右键。
		/// </summary>
		protected internal virtual void ProcessRightKey(ModifierKeys modifierKeys)
		{
			// Same as the left-key IME path, but the re-sync happens only when the caret is not
			// already at the end. The selection start is not restored afterward.
			if (this.IsInIMEProcessing)
			{
				int oldSelectionStart = this.SelectionStart;

				if (oldSelectionStart < this.TextLength)
				{
					using (this.InputContainer.DeclareChangeBlock())
					{
						this.InputContainer.SetText(this.Text);
					}
				}
				return;
			}
			FieldsEditor.RightKeyAction action = new FieldsEditor.RightKeyAction(this);
			action.ModifierKeys = modifierKeys;
			action.Run();
		}

		/// <summary>
		/// 处理箭头上键。
		/// </summary>
		protected virtual void ProcessUpKey()
		{
			// Up and Down always run with ModifierKeys.None, unlike Left, Right, Home and End,
			// which pass the pressed modifiers through.
			FieldsEditor.UpKeyAction action = new FieldsEditor.UpKeyAction(this);
			action.ModifierKeys = ModifierKeys.None;
			action.Run();
		}

		/// <summary>
		/// 处理箭头下键。
		/// </summary>
		protected virtual void ProcessDownKey()
		{
			FieldsEditor.DownKeyAction action = new FieldsEditor.DownKeyAction(this);
			action.ModifierKeys = ModifierKeys.None;
			action.Run();
		}

		/// <summary>
		/// 处理 Home 键。
		/// </summary>
		protected virtual void ProcessHomeKey(ModifierKeys modifierKeys)
		{
			FieldsEditor.HomeKeyAction action = new FieldsEditor.HomeKeyAction(this);
			action.ModifierKeys = modifierKeys;
			action.Run();
		}

		/// <summary>
		/// 处理 End 键。
		/// </summary>
		protected virtual void ProcessEndKey(ModifierKeys modifierKeys)
		{
			FieldsEditor.EndKeyAction action = new FieldsEditor.EndKeyAction(this);
			action.ModifierKeys = modifierKeys;
			action.Run();
		}

		/// <summary>
		/// 处理退出键。
		/// </summary>
		protected internal override void ProcessEscapeKey()
		{
			new EscapeKeyAction(this).Run();
		}

		/// <summary>
		/// 处理 PageUp 键。
		/// </summary>
		protected virtual void ProcessPageUpKey()
		{
			new PageUpKeyAction(this).Run();
		}

		/// <summary>
		/// 处理 PageDown 键。
		/// </summary>
		protected virtual void ProcessPageDownKey()
		{
			new PageDownKeyAction(this).Run();
		}

		/// <summary>
		/// 处理退格键。
		/// </summary>
		protected internal override void ProcessBackSpaceKey()
		{
			// In IME mode the pending composition is saved and the container is emptied with
			// IsInputHandled set, which the finally block always resets. Backspace then acts on
			// the committed text, the composition is replayed, and the caret is put back if the
			// replay moved it.
			using (this.DecleareTypingScope())
			{
				if (this.IsInIMEProcessing)
				{
					string textInputString = this.FullComposition;
					this.InputContainer.IsInputHandled = true;
					try
					{
						this.InputContainer.SetText("");
					}
					finally
					{
						this.InputContainer.IsInputHandled = false;
					}
					new BackspaceKeyAction(this).Run();
					
					int originalSelectionStart = this.SelectionStart;
					this.ProcessTextInput(textInputString);
					if (this.SelectionStart != originalSelectionStart)
					{
						this.SelectionStart = originalSelectionStart;
					}
				}
				else
				{
					new BackspaceKeyAction(this).Run();
				}
			}
		}

		/// <summary>
		/// Same flow as the parameterless overload, with the modifiers handed to the backspace
		/// action.
		/// </summary>
		protected internal virtual void ProcessBackSpaceKey(ModifierKeys modifierKeys)
		{
			using (this.DecleareTypingScope())
			{
				if (this.IsInIMEProcessing)
				{
					string textInputString = this.FullComposition;
					this.InputContainer.IsInputHandled = true;
					try
					{
						this.InputContainer.SetText("");
					}
					finally
					{
						this.InputContainer.IsInputHandled = false;
					}
					new BackspaceKeyAction(this) { ModifierKeys = modifierKeys }.Run();

					int originalSelectionStart = this.SelectionStart;
					this.ProcessTextInput(textInputString);
					if (this.SelectionStart != originalSelectionStart)
					{
						this.SelectionStart = originalSelectionStart;
					}
				}
				else
				{
					new BackspaceKeyAction(this) { ModifierKeys = modifierKeys }.Run();
				}
			}
		}
		/// <summary>
		/// 处理删除键。
		/// </summary>
		protected internal override void ProcessDeleteKey()
		{
			// Same IME flow as backspace, except the caret is not restored after the composition
			// is replayed.
			using (this.DecleareTypingScope())
			{
				if (this.IsInIMEProcessing)
				{
					string textInputString = this.FullComposition;
					this.InputContainer.IsInputHandled = true;
					try
					{
						this.InputContainer.SetText("");
					}
					finally
					{
						this.InputContainer.IsInputHandled = false;
					}
					new DeleteKeyAction(this).Run();
					this.ProcessTextInput(textInputString);
				}
				else
				{
					new DeleteKeyAction(this).Run();
				}
			}
		}

		/// <summary>
		/// Same flow as ProcessDeleteKey, with the modifiers handed to the delete action.
		/// </summary>
		protected internal virtual void ProcessDeleteKey(ModifierKeys modifierKeys)
		{
			using (this.DecleareTypingScope())
			{
				if (this.IsInIMEProcessing)
				{
					string textInputString = this.FullComposition;
					this.InputContainer.IsInputHandled = true;
					try
					{
						this.InputContainer.SetText("");
					}
					finally
					{
						this.InputContainer.IsInputHandled = false;
					}
					new DeleteKeyAction(this){ModifierKeys = modifierKeys}.Run();
					this.ProcessTextInput(textInputString);
				}
				else
				{
					new DeleteKeyAction(this){ModifierKeys = modifierKeys}.Run();
				}
			}
		}

		/// <summary>
		/// 处理 Insert 键。
		/// </summary>
		protected internal override void ProcessInsertKey()
		{
			new InsertKeyAction(this).Run();
		}

		/// <summary>
		/// 处理回车键。
		/// </summary>
		protected internal override void ProcessEnterKey()
		{
			new EnterKeyAction(this).Run();
		}

		/// <summary>
		/// 处理制表键。
		/// </summary>
		protected internal override void ProcessTabKey()
		{
			new TabKeyAction(this).Run();
		}

		/// <summary>
		/// 处理制表键。
		/// </summary>
		protected internal virtual void ProcessTabKey(ModifierKeys modifierKeys)
		{
			// Unlike the parameterless overload, this one passes the pressed modifiers to the tab
			// action.
			new TabKeyAction(this){ModifierKeys = modifierKeys}.Run();
		}

		/// <summary>
		/// 处理字符输入。
		/// </summary>
		/// <param name="c">输入的字符。</param>
		protected internal override void ProcessCharKey(char c)
		{
			new CharKeyAction(this, c).Run();
		}

		/// <summary>
		/// 处理空格键。
		/// </summary>
		protected internal override void ProcessSpaceKey()
		{
			// A space goes through the character-key path, so the same character rules apply to
			// it.
			this.ProcessCharKey(' ');
		}

		protected override void ProcessTextInputCore(string compositionText)
		{
			// In overwrite mode on an OS whose major version is below 6, each character is
			// processed as a separate key press. Otherwise the whole string runs as one text-input
			// action.
			if (this.OverWrite && Environment.OSVersion.Version.Major < 6)
			{
				string text = compositionText;
				for (int i = 0; i < text.Length; i++)
				{
					char inputChar = text[i];
					this.ProcessCharKey(inputChar);
				}
			}
			else
			{
				new TextInputAction(this, compositionText).Run();
			}
		}

		/// <summary>
		/// 处理 Del 键。
		/// </summary>
		protected internal virtual void ProcessDelete()
		{
			new DeleteAction(this).Run();
		}

		/// <summary>
		/// 处理移动到前一个可编辑填充域的动作。
		/// </summary>
		protected internal virtual void ProcessPreviousField()
		{
			new PreviousFieldAction(this).Run();
		}

		/// <summary>
		/// 处理移动到下一个可编辑填充域的动作。
		/// </summary>
		protected internal virtual void ProcessNextField()
		{
			new NextFieldAction(this).Run();
		}

		/// <summary>
		/// 处理移动到前一个可编辑填充域（微调框）的动作。
		/// </summary>
		protected internal virtual void ProcessPreviousFieldThenControl()
		{
			// Passing true selects the ThenControl variant of the field-navigation action. The
			// plain Previous and Next versions pass no flag.
			new PreviousFieldAction(this, true).Run();
		}

		/// <summary>
		/// 处理移动到下一个可编辑填充域（微调框）的动作。
		/// </summary>
		protected internal virtual void ProcessNextFieldThenControl()
		{
			new NextFieldAction(this, true).Run();
		}

		#endregion Key

		#region Mouse

		protected virtual void ProcessMouseMove(MouseEventArgs args)
		{
			// Dragging updates the selection only while the left button is held down.
			if (args.LeftButton == MouseButtonState.Pressed)
			{
				CharPosition position = this.PointToCharPosition(args.GetPosition(this.UiScope));
				new MouseMoveAction(this, position).Run();
			}
		}

		protected virtual void ProcessMouseWheelUp(MouseEventArgs args)
		{
			CharPosition position = this.PointToCharPosition(args.GetPosition(this.UiScope));
			new MouseWheelUpAction(this, position).Run();
		}

		protected virtual void ProcessMouseWheelDown(MouseEventArgs args)
		{
			CharPosition position = this.PointToCharPosition(args.GetPosition(this.UiScope));
			new MouseWheelDownAction(this, position).Run();
		}

		/// <summary>
		/// 处理鼠标按键的按下事件。
		/// </summary>
		protected virtual void ProcessMouseClick(MouseEventArgs args)
		{
			// A pending composition is committed before the click is handled. The container is
			// cleared, the composition's original range is selected, the full composition is
			// replayed, and the container is re-synced. Only then is the click position resolved.
			if (this.InputContainer is not null && this.InputContainer.LastStartComposition is not null)
			{
				string text = this.InputContainer.Text;
				int start = this.InputContainer.LastStartCompositionOffset;
				int length = this.InputContainer.LastStartCompositionLength;
				TextComposition composition = this.InputContainer.LastUpdateComposition;
				if (composition is null)
				{
					composition = this.InputContainer.LastStartComposition;
				}
				string fullComposition = this.FullComposition;
				this.InputContainer.IsInputHandled = true;
				this.InputContainer.SetText("");
				this.UpdateSelection(start, length);
				this.ProcessTextInput(fullComposition);
				if (this.InputContainer.Text != this.Text)
				{
					this.InputContainer.SetText(this.Text);
				}
				this.InputContainer.SelectInternal(this.SelectionStart, this.SelectionLength);
			}
			CharPosition position = this.PointToCharPosition(args.GetPosition(this.UiScope));
			new MouseClickAction(this, position).Run();
		}

		/// <summary>
		/// 处理鼠标双击事件。
		/// </summary>
		protected internal virtual void ProcessMouseDoubleClick(MouseEventArgs args)
		{
			CharPosition position = this.PointToCharPosition(args.GetPosition(this.UiScope));
			new MouseDoubleClickAction(this, position).Run();
		}

		/// <summary>
		/// A triple click does nothing at this level.
		/// </summary>
		protected virtual void ProcessMouseTripleClick(MouseEventArgs args)
		{
		}

		#endregion Mouse

		#endregion Edit

		#region Regist

		/// <summary>
		/// Only a locally set InstanceProperty is read. An unset value is not a FieldsEditor, so
		/// the cast yields null, as it does for a null element.
		/// </summary>
		internal static FieldsEditor GetFieldsEditor(FrameworkElement element)
		{
			if (element != null)
				return element.ReadLocalValue(InstanceProperty) as FieldsEditor;
			return null;
		}

		#endregion Regist

		#region Command

		[SecuritySafeCritical, SecurityCritical]
		public static void RegisterFieldsCommandHandlers(Type controlType, bool registerEventListeners)
		{
			// Under the lock, a type whose base type or same type is already registered is skipped
			// silently. Registering a base type after one of its subtypes throws. For example,
			// registering A and then B derived from A skips B, while registering B first and then
			// A throws. The helpers run only for types newly added.
			lock (_registeredEditingTypes)
			{
				for (int index = 0; index < _registeredEditingTypes.Count; index++)
				{
					if (_registeredEditingTypes[index].IsAssignableFrom(controlType))
					{
						// 具有更一般类型的基类被先注册，跳过。
						return;
					}
					if (controlType.IsAssignableFrom(_registeredEditingTypes[index]))
					{
						throw new InvalidOperationException(
							SR.GetString("CanNotRegisterCommandHandler", new object[] { _registeredEditingTypes[index].Name, controlType.Name }));
					}
				}
				_registeredEditingTypes.Add(controlType);
			}

			MouseEventHelper.RegisterEventHandlers(controlType, registerEventListeners);
			SelectionCommandHelper.RegisterClassHandlers(controlType);
			TypingHelper.RegisterClassHandlers(controlType);
		}

		internal static void OnClearCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			FieldsEditor editor = GetFieldsEditor(sender as FrameworkElement);
			// The clear action runs, and the event is marked handled, only for an enabled,
			// writable editor whose scope holds the source and which is not composing IME text.
			if (editor is not null
				&& editor.Enabled
				&& editor.ReadOnly is false
				&& editor.IsSourceInScope(e.Source)
				&& editor.IsInIMEProcessing is false)
			{
				new EditorClearAction(editor).Run();
				e.Handled = true;
			}
		}
		#endregion Command

		#endregion Public Methods
	}

	#endregion FieldsEditor
}
