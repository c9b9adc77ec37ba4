/*
 * Header cell for an AdvGridRow. It sets its own visual states and foreground, selects its row
 * when clicked, extends the selection while the mouse is dragged with the button held, and resizes
 * the row height or the header width from thumbs in its template. OnApplyTemplate must run before
 * any mouse or focus handling, because every handler reads the parent row that it locates. The
 * common state (Normal, Disabled, Highlighted) and the row's selection state together pick the
 * foreground resource, so GoToCommonState and GoToSelectionState both re-run that choice.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// The grid row header control.
	/// </summary>
	[DesignTimeVisible(false)]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Highlighted", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
	[TemplateVisualState(Name = "CellSelectedWithin", GroupName = "SelectionStates")]
	[TemplateVisualState(Name = "SelectedInactive", GroupName = "SelectionStates")]
	[TemplateVisualState(Name = "CellSelectedInactive", GroupName = "SelectionStates")]
	[TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates")]
	[TemplateVisualState(Name = "RowFocused", GroupName = "FocusStates")]
	[TemplateVisualState(Name = "RowUnfocused", GroupName = "FocusStates")]
	public class AdvGridRowHeader : ContentControl
	{
		private AdvGridRow _Row;

		static AdvGridRowHeader()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGridRowHeader), new FrameworkPropertyMetadata(typeof(AdvGridRowHeader)));
		}

		public AdvGridRowHeader()
		{
			// Catches drag deltas that bubble up from any Thumb in the template;
			// HandleThumbDragDelta uses the thumb's alignment to tell a row resize from a header
			// resize.
			AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HandleThumbDragDelta));   
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			_Row = this.GetVisualParent<AdvGridRow>();
			// handledEventsToo is true so that focus changes already handled by cells inside the
			// row still update the header's focus state.
			_Row.AddHandler(UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(HandleRowGotKeyboardFocus), true);
			_Row.AddHandler(UIElement.LostKeyboardFocusEvent, new RoutedEventHandler(HandleRowLostKeyboardFocus), true);
		}
		#region Mouse overrides

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			if (CanSelectRow)
			{
				_Row.DoSelect();
				_Row.Focus();
				// Capturing the mouse keeps OnMouseMove receiving events while the pointer is
				// dragged over other rows, and that is what drives extended selection.
				CaptureMouse();
			}

			GoToCommonState();
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			GoToCommonState();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
			{
				AdvTabularControl tabularControl = _Row.ParentTable;
				AdvGridRow row;
				Point p = e.GetPosition(_Row.ParentTable);

				// X is pinned near the table's left edge, so the hit test depends only on the
				// pointer's vertical position.
				p.X = 2;
				row = tabularControl.HitTestForOne<AdvGridRow>(p, null);
				// When the pointer is past every row, the selection is left unchanged and the
				// event stays unhandled.
				if (row == null)
					return;

				_Row.ParentTable.DoExtendedSelection(row);
				e.Handled = true;
			}
			else
				base.OnMouseMove(e);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			ReleaseMouseCapture();
			GoToCommonState();
			OnMouseUp(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			GoToCommonState();
			base.OnMouseLeave(e);
		}
		#endregion


		internal void GoToSelectionState(AdvRowControl.RowSelectionState state)
		{
			VisualStateManager.GoToState(this, Enum.GetName(typeof(AdvRowControl.RowSelectionState), state), true);
			UpdateForeground(GetCommonState(), state);
		}

		private void HandleRowGotKeyboardFocus(object sender, RoutedEventArgs e)
		{
			VisualStateManager.GoToState(this, "RowFocused", true);
		}

		private void HandleRowLostKeyboardFocus(object sender, RoutedEventArgs e)
		{
			// If focus only moved to another element inside the same row, the header stays in
			// RowFocused.
			if (_Row.IsKeyboardFocusWithin) return;

			VisualStateManager.GoToState(this, "RowUnfocused", true);
		}

		private void HandleThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			Thumb thumb = (Thumb)e.OriginalSource;

			// A thumb stretched horizontally resizes the height. For example, ActualHeight 20 with
			// VerticalChange 5 sets Height to 25, and the result is never below MinHeight.
			if (e.VerticalChange != 0 && thumb.HorizontalAlignment == HorizontalAlignment.Stretch)		// Row resize
			{
				_Row.Height = Math.Max(MinHeight, ActualHeight + e.VerticalChange);
			}
			else if (e.HorizontalChange != 0 && thumb.VerticalAlignment == VerticalAlignment.Stretch)		// Row header resize
			{
				AdvGrid grid = (AdvGrid)_Row.ParentTable;
				// The drag delta is added to the grid-wide header width and clamped to this
				// header's MinWidth.
				grid.RowHeaderWidth = Math.Max(MinWidth, grid.RowHeaderWidth + e.HorizontalChange);
			}
		}

		
		#region Foreground stuff
		/// <summary>
		/// Disabled takes priority over hover, and the header highlights on hover only when a click
		/// would select the row.
		/// </summary>
		private string GetCommonState()
		{
			string state = "Normal";

			if (!IsEnabled)
				state = "Disabled";
			else if (IsMouseOver && CanSelectRow)
				state = "Highlighted";

			return state;
		}

		private void GoToCommonState()
		{
			string stateName = GetCommonState();

			VisualStateManager.GoToState(this, stateName, true);
			UpdateForeground(stateName, _Row.GetSelectionState());
		}

		private void UpdateForeground(string commonState, AdvRowControl.RowSelectionState selectionState)
		{

			// Clearing first lets any case with no match (Disabled, or Normal with an unselected
			// row) fall back to the foreground from the style.
			ClearValue(ForegroundProperty);
			switch (commonState)
			{
				case "Highlighted":
					SetResourceReference(ForegroundProperty, AdvGridRow.HighlightHeaderForegroundKey);
					return;
				case "Normal":
					switch (selectionState)
					{
						case AdvRowControl.RowSelectionState.Selected:
						case AdvRowControl.RowSelectionState.AllColumnsSelected:
							SetResourceReference(ForegroundProperty, AdvGridRow.RowSelectedHeaderForegroundKey);
							return;
						case AdvRowControl.RowSelectionState.CellSelectedWithin:
							SetResourceReference(ForegroundProperty, AdvGridRow.CellSelectedHeaderForegroundKey);
							return;
						case AdvRowControl.RowSelectionState.SelectedInactive:
						case AdvRowControl.RowSelectionState.CellSelectedWithinInactive:
						case AdvRowControl.RowSelectionState.AllColumnsSelectedInactive:
							SetResourceReference(ForegroundProperty, AdvGridRow.SelectedInactiveForegroundKey);
							return;
					}
					break;
			}
		}

		#endregion

		/// <summary>
		/// True only for the two selection units in which clicking the header selects the whole
		/// row.
		/// </summary>
		private bool CanSelectRow
		{
			get
			{
				AdvGridSelectionUnit unit = ((AdvGrid)_Row.ParentTable).SelectionUnit;
				return (unit == AdvGridSelectionUnit.CellOrRowHeader || unit == AdvGridSelectionUnit.Row);
			}
		}
	}
}
