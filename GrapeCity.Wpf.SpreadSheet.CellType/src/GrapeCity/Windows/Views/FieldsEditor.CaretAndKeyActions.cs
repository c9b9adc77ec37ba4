/*
 * Tracks which field holds the caret in a multi-field editor and draws the caret, the selection
 * state and the watermark caret to match. It also maps mouse points to character positions and
 * defines the arrow-key actions. UpdateActiveField sets IsActive on the field under
 * CaretPosition.SegmentIndex, then syncs the input container font, scrolls and refreshes the
 * selection visual. UpdateCaret draws either on the watermark holder, when alternate text is
 * displayed, or on each field through UpdateCaretOnField and ShowCaret. If the caret adorner or a
 * render scope is not ready yet, drawing is retried at Render priority. Key actions keep an owner
 * editor, filter out drop-down focus, Alt and mouse presses, then either raise a key exit or run a
 * segment action by its registry key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Windows.Text;
using GrapeCity.Windows.Views;

namespace GrapeCity.Windows.Views
{
	internal abstract partial class FieldsEditor : TextEditorBase
	{
		#region Methods

		/// <summary>
		/// Returns early when there are no fields. While UiScope is active, a caret outside every
		/// segment (index -1) deactivates and forgets the remembered field, and returns before the
		/// font, scroll and selection updates. Otherwise the field at the caret's segment becomes
		/// the remembered active field and the previous one is deactivated.
		/// </summary>
		internal void UpdateActiveField(bool isKeyboardFocusChanged)
		{
			if (!HasFields)
			{
				return;
			}

			if (UiScope.IsActive)
			{
				int segmentIndex = CaretPosition.SegmentIndex;

				if (segmentIndex == -1)
				{
					if (_lastActiveField != null && _lastActiveField.IsActive)
					{
						_lastActiveField.IsActive = false;
					}

					_lastActiveField = null;

					return;
				}

				var field = GetField(segmentIndex);
				var lastActiveField = _lastActiveField;

				if (field != null)
				{
					if (_lastActiveField != field)
					{
						if (lastActiveField != null)
						{
							lastActiveField.IsActive = false;
						}

						// The caret's segment is read again after the previous field is
						// deactivated. Only when it still equals segmentIndex is the new field
						// activated and remembered, so a field is not activated for a caret that
						// has moved in between.
						if (segmentIndex != -1 && segmentIndex == CaretPosition.SegmentIndex)
						{
							_lastActiveField = field;
							field.IsActive = true;
						}
					}
					else if (!field.IsActive)
					{
						field.IsActive = true;
					}
				}
			}
			else
			{
				if (_lastActiveField != null && _lastActiveField.IsActive)
				{
					_lastActiveField.IsActive = false;
				}
			}

			// Runs after any field change and also when nothing changed, so the font, scroll
			// position and selection always follow the current state.
			UpdateInputContainerFont(ActiveField);
			ScrollToCaret();
			UpdateSelectionVisual();
		}

		/// <summary>
		/// Copies the five font properties of the given field onto the input container so it
		/// matches that field. Does nothing when either the container or the field is null.
		/// </summary>
		internal void UpdateInputContainerFont(Field activeField)
		{
			var container = InputContainer;
			if (container != null && activeField != null)
			{
				container.FontSize = activeField.FontSize;
				container.FontFamily = activeField.FontFamily;
				container.FontStretch = activeField.FontStretch;
				container.FontStyle = activeField.FontStyle;
				container.FontWeight = activeField.FontWeight;
			}
		}

		internal override void UpdateSelectionVisual()
		{
			// With HideSelection on and keyboard focus outside UiScope, selection is hidden on
			// every field and on the watermark holder, and nothing else here runs.
			if (UiScope.HideSelection && !UiScope.IsKeyboardFocusWithin)
			{
				if (HasFields)
				{
					foreach (Field field in Fields)
					{
						if (field.FieldRenderScope != null)
						{
							field.FieldRenderScope.IsSelectionHidden = true;
						}
					}
				}

				if (Segments.HasAlternate)
				{
					var fContainer = InputContainer as FieldsInputContainer;
					if (fContainer != null)
					{
						var altField = fContainer.WatermarkHolder;
						if (altField != null && altField.FieldRenderScope != null)
						{
							altField.FieldRenderScope.IsSelectionHidden = true;
						}
					}
				}

				return;
			}

			// In every other case selection is shown on all fields.
			if (HasFields)
			{
				foreach (Field field in Fields)
				{
					if (field.FieldRenderScope != null)
					{
						field.FieldRenderScope.IsSelectionHidden = false;
					}
				}
			}

			if (Segments.HasAlternate)
			{
				var fContainer = InputContainer as FieldsInputContainer;
				if (fContainer != null)
				{
					var altField = fContainer.WatermarkHolder;
					if (altField != null && altField.FieldRenderScope != null)
					{
						// The watermark's selection is hidden only while the scope is inactive and
						// alternate text is displayed. For example, an inactive editor showing its
						// watermark hides it; once active, the selection shows.
						altField.FieldRenderScope.IsSelectionHidden = !UiScope.IsActive && DisplayController != null && DisplayController.HasAlternate;
					}
				}
			}
		}

		/// <summary>
		/// Delegates to the container only when it is a FieldsInputContainer and UiScope has a
		/// ScrollViewer; otherwise nothing scrolls.
		/// </summary>
		public override void ScrollToCaret()
		{
			var fContainer = InputContainer as FieldsInputContainer;
			if (fContainer != null && UiScope.ScrollViewer != null)
			{
				fContainer.ScrollToCaret();
			}
		}

		/// <summary>
		/// Same guard as ScrollToCaret, but asks the container to auto-scroll instead.
		/// </summary>
		protected virtual void AutoScroll(bool redraw)
		{
			var fContainer = InputContainer as FieldsInputContainer;
			if (fContainer != null && UiScope.ScrollViewer != null)
			{
				fContainer.AutoScroll();
			}
		}

		protected override void UpdateCaret()
		{
			// When alternate text is displayed, the caret belongs to the watermark holder. It is
			// drawn only with keyboard focus and an empty selection, or during IME composition,
			// and cleared otherwise.
			if (AlternateTextManager.DisplayController.HasAlternate)
			{
				if ((UiScope.IsKeyboardFocusWithin && SelectionLength == 0) || IsInIMEProcessing)
				{
					var container = InputContainer as FieldsInputContainer;
					if (container != null && AlternateTextManager.DisplayController.HasAlternate)
					{
						UpdateCaretOnAlternateTextHolder();
					}
				}
				else
				{
					var container = InputContainer as FieldsInputContainer;
					if (container != null && container.WatermarkHolder != null && container.WatermarkHolder.FieldRenderScope != null)
					{
						container.WatermarkHolder.FieldRenderScope.ClearCaretVisual();
					}
				}
			}
			else
			{
				// Without alternate text, any caret left on the watermark holder is cleared first,
				// then every field decides for itself whether to show or clear its caret.
				if (!HasFields || InputContainer == null)
				{
					return;
				}

				var c = InputContainer as FieldsInputContainer;
				if (c != null && c.WatermarkHolder != null && c.WatermarkHolder.FieldRenderScope != null)
				{
					c.WatermarkHolder.FieldRenderScope.ClearCaretVisual();
				}

				if (HasFields)
				{
					foreach (Field field in Fields)
					{
						UpdateCaretOnField(field);
					}
				}
			}
		}

		/// <summary>
		/// Clears the watermark caret when ShowCaretOnField refuses it. Otherwise the caret is
		/// placed as a zero-width box at the caret bound's location with the bound's height.
		/// </summary>
		internal virtual void UpdateCaretOnAlternateTextHolder()
		{
			var fContainer = InputContainer as FieldsInputContainer;
			if (fContainer != null && fContainer.WatermarkHolder != null)
			{
				var watermarkField = fContainer.WatermarkHolder;
				if (watermarkField.FieldRenderScope == null)
				{
					return;
				}

				if (ShowCaretOnField(watermarkField) == false)
				{
					watermarkField.FieldRenderScope.ClearCaretVisual();
					return;
				}

				Rect caretBoundOnField;
				if (watermarkField.GetCaretBoundOnField(out caretBoundOnField))
				{
					var caretVisual = (InputContainer as FieldsInputContainer).GetInputContainerAdorner(FieldsInputContainer.Adorners.CaretElement);
					if (caretVisual != null)
					{
						watermarkField.FieldRenderScope.SetCaretVisual(caretVisual);
						watermarkField.FieldRenderScope.SetCaretVisualOffset(caretBoundOnField.Location, new Size(0, caretBoundOnField.Height));
					}
					else
					{
						// The caret adorner can be missing before layout; the retry at Render
						// priority does nothing if alternate text stopped being displayed by then.
						Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
						{
							// If millisecond, a right-shaking of the editor, this code
							// is called, the focus is gone in this period of time.
							if (!AlternateTextManager.DisplayController.HasAlternate)
							{
								return;
							}

							caretVisual = (InputContainer as FieldsInputContainer).GetInputContainerAdorner(FieldsInputContainer.Adorners.CaretElement);
							watermarkField.FieldRenderScope.SetCaretVisual(caretVisual);
							watermarkField.FieldRenderScope.SetCaretVisualOffset(caretBoundOnField.Location, new Size(0, caretBoundOnField.Height));
						}));
					}
				}
			}
		}

		/// <summary>
		/// Attaches the caret adorner to the active field's render scope without moving it; the
		/// offset is set elsewhere, in ShowCaret and the watermark path.
		/// </summary>
		internal override void UpdateCaretVisual()
		{
			if (ActiveField != null && ActiveField.FieldRenderScope != null)
			{
				ActiveField.FieldRenderScope.SetCaretVisual((InputContainer as FieldsInputContainer).GetInputContainerAdorner(FieldsInputContainer.Adorners.CaretElement));
			}
		}

		/// <summary>
		/// During IME composition only the field receiving input shows a caret and every other
		/// field is cleared. Outside composition, only an active field may show a caret, subject to
		/// ShowCaretOnField. An inactive field is always cleared.
		/// </summary>
		protected internal virtual void UpdateCaretOnField(Field field)
		{
			if (field.Editor == null)
			{
				return;
			}

			if (IsInIMEProcessing && CurrentInputField != null)
			{
				if (field == CurrentInputField)
				{
					if (field.FieldRenderScope != null)
					{
						ShowCaret(field);
					}
				}
				else if (field.FieldRenderScope != null)
				{
					field.FieldRenderScope.ClearCaretVisual();
				}

				return;
			}

			if (field.IsActive)
			{
				if (ShowCaretOnField(field))
				{
					int newIndex = field.SegmentIndex;
					// A hidden active field hands the caret to another field. With PreDisplay and
					// empty text it goes to field 0. With PostDisplay it goes back to the nearest
					// earlier visible field, but index 0 itself is never tested: if active field 3
					// is hidden and fields 2 and 1 are hidden, the loop ends at 0.
					if (field.Visibility != Visibility.Visible)
					{
						if (ShowLiterals == ShowLiterals.PreDisplay)
						{
							if (string.IsNullOrEmpty(Segments.Text))
							{
								newIndex = 0;
							}
						}
						else if (ShowLiterals == ShowLiterals.PostDisplay)
						{
							while ((newIndex = newIndex - 1) > 0)
							{
								if (GetField(newIndex).Visibility == Visibility.Visible)
								{
									break;
								}
							}
						}
					}

					// Clamps the index into 0..Fields.Count-1. For example, PostDisplay starting
					// at field 0 decrements to -1, the loop does not run, and this turns it back
					// into 0.
					newIndex = newIndex >= 0 ? newIndex : 0;
					newIndex = HasFields && newIndex >= Fields.Count ? Fields.Count - 1 : newIndex;

					Field showCaretField = GetField(newIndex);
					// When the caret moved to another field, this field must not keep drawing its
					// own caret.
					if (showCaretField != field && field.FieldRenderScope != null)
					{
						field.FieldRenderScope.ClearCaretVisual();
					}

					if (showCaretField.FieldRenderScope != null)
					{
						ShowCaret(showCaretField);
					}
					else
					{
						// The target field has no render scope yet. Retry at Render priority, but
						// only if it then has one and is still active.
						UiScope.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
						{
							if (showCaretField.FieldRenderScope != null && showCaretField.IsActive)
							{
								ShowCaret(showCaretField);
							}
						}));
					}
				}
				else if (field.FieldRenderScope != null)
				{
					field.FieldRenderScope.ClearCaretVisual();
				}
			}
			else if (field.FieldRenderScope != null)
			{
				field.FieldRenderScope.ClearCaretVisual();
			}
		}

		/// <summary>
		/// Shows the caret only when the field reports a caret bound. If the adorner is missing,
		/// the Render-priority retry skips a field that is no longer the IME input field during
		/// composition, or is inactive or refused by ShowCaretOnField otherwise. It also reads the
		/// caret bound again, since layout may have changed.
		/// </summary>
		private void ShowCaret(Field showCaretField)
		{
			Rect caretBoundOnField;
			if (showCaretField.GetCaretBoundOnField(out caretBoundOnField))
			{
				var caretVisual = (InputContainer as FieldsInputContainer).GetInputContainerAdorner(FieldsInputContainer.Adorners.CaretElement);
				if (caretVisual != null)
				{
					showCaretField.FieldRenderScope.SetCaretVisual(caretVisual);
					showCaretField.FieldRenderScope.SetCaretVisualOffset(caretBoundOnField.Location, new Size(0, caretBoundOnField.Height));
				}
				else
				{
					Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
					{
						// If millisecond, a right-shaking of the editor, this code
						// is called, the focus is gone in this period of time.
						if (IsInIMEProcessing == true && showCaretField != _currentInputField)
						{
							return;
						}

						if (IsInIMEProcessing == false && (!showCaretField.IsActive || !ShowCaretOnField(showCaretField)))
						{
							return;
						}

						Rect rBoundOnField;

						if (showCaretField.GetCaretBoundOnField(out rBoundOnField))
						{
							caretVisual = (InputContainer as FieldsInputContainer).GetInputContainerAdorner(FieldsInputContainer.Adorners.CaretElement);
							showCaretField.FieldRenderScope.SetCaretVisual(caretVisual);
							showCaretField.FieldRenderScope.SetCaretVisualOffset(rBoundOnField.Location, new Size(0, rBoundOnField.Height));
						}
					}));
				}
			}
		}

		/// <summary>
		/// Refuses when the field has no segment text, when focus is outside UiScope (unless it was
		/// lost to the editor's own popup), when the drop-down is open, or when read-only without a
		/// visible read-only caret. Beyond that, a caret is allowed only in an active scope with an
		/// empty selection, during IME composition, or on the current input field.
		/// </summary>
		private bool ShowCaretOnField(Field field)
		{
			if (field.SegmentText == null || ((!UiScope.IsKeyboardFocusWithin) && !_isLostKeyboardFocusByPopup) || IsDropDownOpenInternal || ((ReadOnly) && !UiScope.IsReadOnlyCaretVisible))
			{
				return false;
			}

			if (UiScope.IsActive)
			{
				if (SelectionLength == 0 || IsInIMEProcessing)
				{
					return true;
				}

				if (field == CurrentInputField)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Decides from the current mouse position, not from src, whether the pointer is over the
		/// input area. The hit test must find a visual, the point must fall inside the container's
		/// rendered bounds, and the hit must be an AdornedTarget, part of a Field's template, or
		/// inside the container's scope.
		/// </summary>
		internal override bool IsAreaWithinValid(object src)
		{
			Point mousePt = Mouse.GetPosition(UiScope);
			//In case the owner is ContentControl, the hitTest method must be used
			HitTestResult hitResult = VisualTreeHelper.HitTest(UiScope, mousePt);
			//In 3.5sp1, the follwing verification fixes a bug if clicking in a non-visible Popup window area.
			if (hitResult == null || hitResult.VisualHit == null)
			{
				return false;
			}

			//Fix the bug in Designer, check if inputContainer is not null.
			//InputContainer could be null in the VisualStudio Designer. 
			if (InputContainer == null)
			{
				return false;
			}

			// Translating into container coordinates lets a Rect at the origin with the
			// container's RenderSize serve as its bounds.
			mousePt = UiScope.TranslatePoint(mousePt, InputContainer);
			Rect renderRect = new Rect(InputContainer.RenderSize);
			if (!renderRect.Contains(mousePt))
			{
				return false;
			}

			//Some control hit the InputContainer maybe completely. 
			//But if hit is not controlled by the UiScope visual tree, then return false. Otherwise, the modified
			// event maybe fired many times.
			if (hitResult.VisualHit is AdornedTarget ||
(hitResult.VisualHit is FrameworkElement &&
((FrameworkElement)hitResult.VisualHit).TemplatedParent is Field) ||
(InputContainer as FieldsInputContainer
).IsScopeWithin(hitResult.VisualHit))
			{
				return true;
			}

			return false;
		}

		#endregion Methods

		#region refresh

		/// <summary>
		/// Nesting depth of Refresh calls; only depth 1 does the work.
		/// </summary>
		private int RefreshCount { get; set; }

		/// <summary>
		/// Only the outermost call runs UpdateVisual. A nested Refresh raised during UpdateVisual
		/// counts up to 2, skips, counts back to 1 and queues a deferred Refresh. The outer call
		/// then returns to 0, and the deferred call resets the count and redraws once more. The
		/// clamp keeps the counter from going negative.
		/// </summary>
		internal void Refresh()
		{
			RefreshCount++;
			try
			{
				if (RefreshCount == 1)
				{
					UpdateVisual();
				}
			}
			finally
			{
				RefreshCount--;
				if (RefreshCount < 0)
				{
					RefreshCount = 0;
				}

				if (RefreshCount > 0)
				{
					//RefreshのNestチェック
					UiScope.Dispatcher.BeginInvoke(new Action(() =>
					{
						RefreshCount = 0;
						Refresh();
					}));
				}
			}
		}

		/// <summary>
		/// After invalidating measure, the font and caret updates are deferred to Render priority
		/// so they use the new layout.
		/// </summary>
		public override void InvalidateRenderScopeMeasure()
		{
			base.InvalidateRenderScopeMeasure();

			if (RenderScope != null)
			{
				RenderScope.InvalidateRenderScopeMeasure();
			}

			UiScope.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
			{
				Field activeField = CurrentInputField ?? ActiveField;

				UpdateInputContainerFont(activeField);
				UpdateCaret();

				// During IME composition the caret is placed after the text before the composition
				// start. For example, a prefix measuring 30 by 16 gives offset (32, 14). Substring
				// requires that offset to be within the segment text.
				if (_currentInputField != null)
				{
					string segmentText = _currentInputField.SegmentText.Substring(0, _startInputPosition.Offset);
					Size size = FieldMeasure.MeasureString(segmentText, _currentInputField);
					if (_currentInputField.FieldRenderScope != null)
					{
						_currentInputField.FieldRenderScope.SetCaretVisualOffset(new Point(size.Width + 2, size.Height - 2));
					}
				}
			}));
		}

		#endregion

		#region visual Tree

		/// <summary>
		/// Logical children are every field, followed by the container's watermark holder.
		/// EmptyChildren.Instance is returned when neither exists.
		/// </summary>
		internal virtual IEnumerator GetLogicalChildren()
		{
			ArrayList arrayList = new ArrayList();

			if (HasFields)
			{
				arrayList.AddRange(Fields);
			}

			FieldsInputContainer container = InputContainer as FieldsInputContainer;
			if (container != null)
			{
				arrayList.Add(container.WatermarkHolder);
			}

			if (arrayList.Count == 0)
			{
				return EmptyChildren.Instance;
			}

			return arrayList.GetEnumerator();
		}

		#endregion

		#region Point To CharPosition

		/// <summary>
		/// With alternate text, the result has segment -1 and an offset measured inside the
		/// watermark. The offset is 0 when the container's watermark text differs from the
		/// controller's. Without fields or alternate text, the result is CharPosition.Empty.
		/// </summary>
		private CharPosition PointToCharPosition(Point pos)
		{
			if (!HasFields && !Segments.HasAlternate)
			{
				return CharPosition.Empty;
			}

			if (Segments.HasAlternate)
			{
				var fContainer = InputContainer as FieldsInputContainer;
				if (fContainer != null && fContainer.WatermarkHolder != null)
				{
					if (AlternateTextManager.Controller == null)
					{
						return CharPosition.Empty;
					}

					if (fContainer.WatermarkText != AlternateTextManager.Controller.WatermarkText)
					{
						return new CharPosition(-1, 0);
					}

					return new CharPosition(-1, GetCharPositionOffset(fContainer.WatermarkHolder, UiScope.TranslatePoint(pos, fContainer.WatermarkHolder)));
				}
			}

			int lastNonzeroLengthFieldIndex = -1;

			int fieldIndex = GetSegmentIndex(pos, ref lastNonzeroLengthFieldIndex);

			// Falls to (0, 0) when no field has a positive rendered width, because
			// lastNonzeroLengthFieldIndex then stays -1.
			if (fieldIndex < Fields.Count && lastNonzeroLengthFieldIndex != -1)
			{
				Field field = GetField(fieldIndex);
				// Steps back from a hidden field to the nearest visible one. For example, a click
				// in hidden field 2 with field 1 visible measures in field 1. Running past 0 keeps
				// field 0 and reports index 0.
				while (field.Visibility != Visibility.Visible)
				{
					fieldIndex--;
					if (fieldIndex < 0)
					{
						break;
					}
					field = GetField(fieldIndex);
				}

				if (field.FieldRenderScope != null)
				{
					int charOffset = GetCharPositionOffset(field, UiScope.TranslatePoint(pos, field.FieldRenderScope));
					return new CharPosition(fieldIndex < 0 ? 0 : fieldIndex, charOffset);
				}
				
				return new CharPosition(fieldIndex < 0 ? 0 : fieldIndex, 0);
			}

			return new CharPosition(0, 0);
		}

		/// <summary>
		/// Scans fields in order and stops at the first whose span contains the point. It also
		/// records the first field starting to the right of the point. With no containing field,
		/// the result is that recorded field, or the last field if none was recorded.
		/// </summary>
		private int GetSegmentIndex(Point pos, ref int lastNonzeroLengthFieldIndex)
		{
			bool isLeftEdge = false;
			int leftEdgeIndex = -1;

			int i;
			for (i = 0; i < Fields.Count; i++)
			{
				Field field = GetField(i);
                //Count lastNonzeroLengthFieldIndex based on if RenderSize is Empty.
                //To avoid the position is at the last but one field when clicking at the last field.
                if (field.RenderSize.Width > 0)
                {
                    // Tracks the last field with a positive width, up to where the scan stops, so
                    // the caller can tell whether any field has a width.
                    lastNonzeroLengthFieldIndex = i;
                }

				Point mouseDownPointInField = UiScope.TranslatePoint(pos, field);
				Point fieldLeftTopPointInUiScope = field.TranslatePoint(new Point(0, 0), UiScope);
				Point fieldRightBottomPointInUiScope = field.TranslatePoint(new Point(field.RenderSize.Width, field.RenderSize.Height), UiScope);
				// A field whose bottom-right corner lands left of its top-left in UiScope is laid
				// out vertically, so the tests use the Y coordinate instead of X.
				bool isVertical = fieldRightBottomPointInUiScope.X < fieldLeftTopPointInUiScope.X;

				if (!isVertical)
				{
					if (mouseDownPointInField.X < 0)
					{
						isLeftEdge = true;
						if (leftEdgeIndex == -1)
						{
							leftEdgeIndex = i;
						}
					}
					if (mouseDownPointInField.X >= 0 && mouseDownPointInField.X <= field.RenderSize.Width)
					{
						break;
					}
				}
				else
				{
					if (mouseDownPointInField.Y < 0)
					{
						isLeftEdge = true;
						if (leftEdgeIndex == -1)
						{
							leftEdgeIndex = i;
						}
					}
					if (mouseDownPointInField.Y > 0 && mouseDownPointInField.Y <= field.RenderSize.Width)
					{
						break;
					}
					if (mouseDownPointInField.Y > field.RenderSize.Width && i == 0)
					{
						break;
					}
				}
			}

			// Example: fields span x 0–40 and 50–90. A click at 45 is past field 0 and left of
			// field 1, so leftEdgeIndex is 1 and the result is 1. A click at 100 matches nothing
			// and gives the last index, 1.
			if (i == Fields.Count)
			{
				if (leftEdgeIndex != -1)
				{
					i = leftEdgeIndex;
				}
				else
				{
					if (isLeftEdge)
					{
						i = 0;
					}
					else
					{
						i = Fields.Count - 1;
					}
				}
			}

			return i;
		}

		/// <summary>
		/// Points at or beyond the measured width give the text length, and points at or before 0
		/// give 0. Otherwise the offset snaps to the nearest text-element boundary, measured by
		/// prefix widths.
		/// </summary>
		protected virtual int GetCharPositionOffset(Field field, Point pos)
		{
			Size renderSize = FieldMeasure.MeasureString(field.SegmentText, field);

			if (pos.X >= renderSize.Width)
			{
				return field.SegmentText.Length;
			}

			if (pos.X <= 0)
			{
				return 0;
			}

			int charIndex = 0;
			double lastLength = 0;

			// Start indexes of text elements, so a base character and its combining marks are
			// never split.
			int[] charIndexes = StringInfo.ParseCombiningCharacters(field.SegmentText);

			while (charIndex < charIndexes.Length)
			{
				Size currLength = FieldMeasure.MeasureString(field.SegmentText.Substring(0, charIndexes[charIndex]), field);

				double charLength = currLength.Width - lastLength;

				// Example: "ab" with each letter 10 wide. At x=7, the prefix "a" ends at 10 and 7
				// lies within its right half, so the result is 1. At x=4 the next test returns 0.
				if (pos.X >= currLength.Width - charLength / 2 && pos.X <= currLength.Width)
				{
					return charIndexes[charIndex];
				}

				if (pos.X > lastLength && pos.X < lastLength + charLength / 2)
				{
					return charIndexes[charIndex >= 1 ? charIndex - 1 : 0];
				}
				
				charIndex++;
				lastLength = currLength.Width;
			}

			// The loop only measures prefixes before each element, so the last element's right
			// half is checked here. With "ab", x=16 returns 2 and x=12 returns 1.
			double lastCharLength = renderSize.Width - lastLength;

			if (pos.X >= renderSize.Width - lastCharLength / 2 && pos.X <= renderSize.Width)
			{
				return field.SegmentText.Length;
			}

			return charIndexes[charIndex - 1];
		}

		#endregion Point To CharPosition

		#region inner classe

		/// <summary>
		/// Pairs a field with the enter or leave tag of the event about it.
		/// </summary>
		private class FieldEnterLeaveEventContext
		{
			public FieldEnterLeaveEventContext(Field field, FieldEnterLeaveEventTag type)
			{
				Field = field;
				Type = type;
			}

			public FieldEnterLeaveEventTag Type { get; set; }
			public Field Field { get; set; }
		}

		#region Actions
		/// <summary>
		/// Base for actions that run against one owner editor. The constructor rejects a null
		/// owner, but the setter accepts any value and raises OwnerChanged only when the owner
		/// actually changes.
		/// </summary>
		abstract public class AbstractFieldsEditorAction : IOwnable<FieldsEditor>
		{
			private FieldsEditor _owner;

			public AbstractFieldsEditorAction(FieldsEditor owner)
			{
				if (owner == null)
				{
					throw new ArgumentNullException("owner");
				}
				_owner = owner;
			}

			abstract public void Run();

			public event EventHandler OwnerChanged;
			public FieldsEditor Owner
			{
				get
				{
					return _owner;
				}
				set
				{
					if (value != _owner)
					{
						_owner = value;
						OnOwnerChanged(EventArgs.Empty);
					}
				}
			}

			protected bool IgnoreActionWhenDropDownOpen
			{
				get
				{
					// False when nothing has keyboard focus. Otherwise true when there is no owner
					// or UiScope, or when the drop-down is open and focus is inside its popup.
					DependencyObject focusedObj = Keyboard.FocusedElement as DependencyObject;
					if (focusedObj == null)
					{
						return false;
					}
					return
						Owner == null || Owner.UiScope == null ||
						(Owner.IsDropDownOpenInternal && DropDownWindow.IsChildWithinPopup(Owner.UiScope, focusedObj));
				}
			}

			protected virtual void OnOwnerChanged(EventArgs e)
			{
				if (OwnerChanged != null)
				{
					OwnerChanged(this, e);
				}
			}
		}

		abstract public class AbstractFieldsEditorKeyAction : AbstractFieldsEditorAction
		{
			/// <summary>
			/// ModifierKeys reads None until a value is assigned.
			/// </summary>
			private ModifierKeys? _modifierKeys;

			public AbstractFieldsEditorKeyAction(FieldsEditor owner)
				: base(owner)
			{
			}

			public ModifierKeys ModifierKeys
			{
				get
				{
					if (_modifierKeys == null)
					{
						return ModifierKeys.None;
					}
					return (ModifierKeys)_modifierKeys;
				}
				set
				{
					_modifierKeys = value;
				}
			}

			/// <summary>
			/// The left button counts only while the mouse is captured by an element inside
			/// UiScope. The right, middle and X buttons count whenever they are pressed.
			/// </summary>
			public bool IsMouseKeyDown
			{
				get
				{
					DependencyObject focusedObj = Mouse.Captured as DependencyObject;
					bool iseditor = focusedObj != null && VisualTreeUtilities.IsAncestorOf(Owner.UiScope, focusedObj);
					return ((Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed) && iseditor) ||
						Mouse.PrimaryDevice.RightButton == MouseButtonState.Pressed ||
						Mouse.PrimaryDevice.MiddleButton == MouseButtonState.Pressed ||
						Mouse.PrimaryDevice.XButton1 == MouseButtonState.Pressed ||
						Mouse.PrimaryDevice.XButton2 == MouseButtonState.Pressed;
				}
			}
		}

		/// <summary>
		/// Alt combinations and any pressed mouse button are ignored. A collapsed caret at offset 0
		/// raises a key exit, Left or CtrlLeft, when ExitOnLeftRightKey includes Left; Shift
		/// combinations there do nothing. Otherwise the modifiers pick the caret or word action to
		/// execute.
		/// </summary>
		protected class LeftKeyAction : AbstractFieldsEditorKeyAction
		{
			public LeftKeyAction(FieldsEditor owner)
				: base(owner)
			{
			}
			public override void Run()
			{
				if (IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt || IsMouseKeyDown)
				{
					return;
				}

				// True only for an empty selection at the very start. A selection from 0 to 3 is
				// not collapsed, so Shift+Left still runs the selection action.
				bool outputEvent = (Owner.Segments.SelectionStart == Owner.Segments.SelectionEnd) && (CharPosition.ToOffset(Owner.Segments.SelectionEnd, Owner.Segments) == 0);

				if (outputEvent)
				{
					if ((Owner.ExitOnLeftRightKey & ExitOnLeftRightKey.Left) == ExitOnLeftRightKey.Left)
					{
						if (ModifierKeys == ModifierKeys.None)
						{
							Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.Left));
						}
						else if (ModifierKeys == ModifierKeys.Control)
						{
							Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.CtrlLeft));
						}
					}
				}
				else
				{
					switch (ModifierKeys)
					{
						case ModifierKeys.None:
							Owner.SegmentsActionExecutor.Execute(ActionRegistry.CaretLeftActionKey, new object[0], false, false);
							break;

						case ModifierKeys.Shift:
							Owner.SegmentsActionExecutor.Execute(ActionRegistry.ShiftCaretLeftActionKey, new object[0], false, false);
							break;

						case ModifierKeys.Control:
							Owner.SegmentsActionExecutor.Execute(ActionRegistry.WordLeftActionKey, new object[0], false, false);
							break;

						case ModifierKeys.Control | ModifierKeys.Shift:
							Owner.SegmentsActionExecutor.Execute(ActionRegistry.ShiftWordLeftActionKey, new object[0], false, false);
							break;

						case ModifierKeys.Alt: // Case of pressing ALT : do nothing
						default: // Case of others : do nothing
							break;
					}
				}
			}
		}

		protected class RightKeyAction : AbstractFieldsEditorKeyAction
		{
			public RightKeyAction(FieldsEditor owner)
				: base(owner)
			{
			}
			/// <summary>
			/// Mirrors LeftKeyAction: the exit check is for a collapsed caret at Segments.Length
			/// and ExitOnLeftRightKey.Right, and the actions move right.
			/// </summary>
			public override void Run()
			{
				if (IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt || IsMouseKeyDown)
				{
					return;
				}

				if ((Owner.Segments.SelectionStart == Owner.Segments.SelectionEnd) && (CharPosition.ToOffset(Owner.Segments.SelectionEnd, Owner.Segments) == Owner.Segments.Length))
				{
					if ((Owner.ExitOnLeftRightKey & ExitOnLeftRightKey.Right) == ExitOnLeftRightKey.Right)
					{
						if (ModifierKeys == ModifierKeys.None)
						{
							Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.Right));
						}
						else if (ModifierKeys == ModifierKeys.Control)
						{
							Owner.OnKeyExit(new KeyExitEventArgs(ExitKey.CtrlRight));
						}
					}
				}
				else
				{
					switch (ModifierKeys)
					{
						case ModifierKeys.None:
							Owner.SegmentsActionExecutor.Execute(ActionRegistry.CaretRightActionKey, new object[0], false, false);
							break;

						case ModifierKeys.Shift:
							Owner.SegmentsActionExecutor.Execute(ActionRegistry.ShiftCaretRightActionKey, new object[0], false, false);
							break;

						case ModifierKeys.Control:
							Owner.SegmentsActionExecutor.Execute(ActionRegistry.WordRightActionKey, new object[0], false, false);
							break;

						case ModifierKeys.Control | ModifierKeys.Shift:
							Owner.SegmentsActionExecutor.Execute(ActionRegistry.ShiftWordRightActionKey, new object[0], false, false);
							break;

						case ModifierKeys.Alt: // Case of pressing ALT : do nothing
						default: // Case of others : do nothing
							break;
					}
				}
			}
		}

		protected class UpKeyAction : AbstractFieldsEditorKeyAction
		{
			public UpKeyAction(FieldsEditor owner)
				: base(owner)
			{
			}
			/// <summary>
			/// Mouse buttons are not checked here. Plain Up spins up when spinning is possible and
			/// up/down keys are accepted; Shift and Ctrl+Shift extend the selection left like the
			/// Left-key actions; Ctrl alone does nothing.
			/// </summary>
			public override void Run()
			{
				if (IgnoreActionWhenDropDownOpen)
				{
					return;
				}

				if ((ModifierKeys & ModifierKeys.Alt) == ModifierKeys.Alt)
				{
					return;
				}

				switch (ModifierKeys)
				{
					case ModifierKeys.None:
						if (Owner.Spin.IsSpinnable && Owner.Spin.AcceptsUpAndDownKeys)
						{
							// NeedCheckModified is raised only for the duration of the spin.
							Owner.NeedCheckModified = true;
							Owner.DoSpinUp(false);
							Owner.NeedCheckModified = false;
						}
						break;

					case ModifierKeys.Shift:
						Owner.SegmentsActionExecutor.Execute(ActionRegistry.ShiftCaretLeftActionKey, new object[0], false, false);
						break;

					case ModifierKeys.Control | ModifierKeys.Shift:
						Owner.SegmentsActionExecutor.Execute(ActionRegistry.ShiftWordLeftActionKey, new object[0], false, false);
						break;

					case ModifierKeys.Alt: // Case of pressing ALT : do nothing
					default: // Case of others : do nothing
						break;
				}
			}
		}

		protected partial class DownKeyAction : AbstractFieldsEditorKeyAction
		{
			public DownKeyAction(FieldsEditor owner)
				: base(owner)
			{
			}
		}
		#endregion

		#endregion
	}
}
