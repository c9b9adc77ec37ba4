/*
 * Implements the header cell of a list box column. It shows an optional vertical separator,
 * toggles the owning column's sort direction on a click, and resizes a column when a drag starts
 * within 5 px of an edge. A left button press captures the mouse and records in thread-static
 * fields whether the gesture is a sort or a resize, and which column is resizing. Mouse moves then
 * change that column's width, release either queues a sort or just ends capture, and losing
 * capture resets that state. Visual states for press, hover and sort direction are refreshed after
 * these events, but only while StateTracker.p_bvm is true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Unsorted", GroupName = "SortStates")]
	[TemplateVisualState(Name = "SortAscending", GroupName = "SortStates")]
	[TemplateVisualState(Name = "SortDescending", GroupName = "SortStates")]
	[DesignTimeVisible(false)]
	public class ListHeader : ContentControl
	{
		/// <summary>
		/// Template part named VerticalSeparator; it stays null when the template has none, and
		/// separator updates then do nothing.
		/// </summary>
		private Rectangle _verticalSeparator;

		private BatchUpdater _stateTracker = new BatchUpdater();

		public static readonly DependencyProperty SeparatorBrushProperty = DependencyProperty.Register("SeparatorBrush", typeof(Brush), typeof(ListHeader), new PropertyMetadata((PropertyChangedCallback)null));

		/// <summary>
		/// Defaults to true; a change re-evaluates separator visibility only once an owner column
		/// is set.
		/// </summary>
		public static readonly DependencyProperty ShowSeparatorProperty = DependencyProperty.Register("ShowSeparator", typeof(bool), typeof(ListHeader), new PropertyMetadata(true, OnShowSeparatorPropertyChanged));

		private ListColumn _ownerColumn;

		private bool _isPressed;

		/// <summary>
		/// Cursor in effect before the header switched to SizeWE, kept so UpdateCursor can put it
		/// back when the pointer leaves the resize zone; shared by all headers on the thread.
		/// </summary>
		[ThreadStatic]
		private static Cursor _savedCursor = null;

		/// <summary>
		/// True when the header had no local Cursor value at the moment SizeWE was set; restoring
		/// then assigns _savedCursor, otherwise the local value is cleared.
		/// </summary>
		[ThreadStatic]
		private static bool _restoreSavedCursor = false;

		[ThreadStatic]
		private static ListColumn _resizingColumn;

		/// <summary>
		/// Gesture in progress, shared by all headers on the thread: Sorting from a press until a
		/// resize begins, Resizing while a column is dragged, None after capture is lost.
		/// </summary>
		[ThreadStatic]
		private static HeaderAction _action;

		/// <summary>
		/// Pointer position where the resize began; ResizeColumn measures the width change from it
		/// rather than from the previous move.
		/// </summary>
		[ThreadStatic]
		private static Point? _resizeStartPoint;

		/// <summary>
		/// Width of _resizingColumn when the drag started; ResizeColumn adds the pointer offset to
		/// it.
		/// </summary>
		private static double _resizeStartWidth;

		private static Point? _lastMousePoint;

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Template parts exist only after the template is applied, so the separator and visual
			// states are synced here without animation.
			_verticalSeparator = GetTemplateChild("VerticalSeparator") as Rectangle;
			UpdateSeparatorVisibility();
			RefreshVisualState(useTransitions: false);
		}

		public Brush SeparatorBrush
		{
			get
			{
				return GetValue(SeparatorBrushProperty) as Brush;
			}
			set
			{
				SetValue(SeparatorBrushProperty, value);
			}
		}

		[SRCategory("Common Properties")]
		public bool ShowSeparator
		{
			get
			{
				return (bool)GetValue(ShowSeparatorProperty);
			}
			set
			{
				SetValue(ShowSeparatorProperty, value);
			}
		}

		private static void OnShowSeparatorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is ListHeader listHeader)
			{
				listHeader.OnShowSeparatorChanged(e);
			}
		}

		private void OnShowSeparatorChanged(DependencyPropertyChangedEventArgs e)
		{
			if (OwnerColumn != null)
			{
				UpdateSeparatorVisibility();
			}
		}

		/// <summary>
		/// Collapsed rather than hidden, so a switched-off separator takes no layout space.
		/// </summary>
		internal void UpdateSeparatorVisibility()
		{
			if (_verticalSeparator != null)
			{
				if (ActualShowSeparator)
				{
					_verticalSeparator.Visibility = Visibility.Visible;
				}
				else
				{
					_verticalSeparator.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Sets the separator directly, bypassing ShowSeparator; UpdateSeparatorForColumn uses it.
		/// </summary>
		internal void SetSeparatorVisibility(Visibility visibility)
		{
			if (_verticalSeparator != null)
			{
				_verticalSeparator.Visibility = visibility;
			}
		}

		protected override void OnContentChanged(object oldContent, object newContent)
		{
			// Only non-UIElement content such as text or data is allowed; a UIElement throws
			// NotSupportedException before the base handler runs.
			if (newContent is UIElement)
			{
				throw new NotSupportedException(SR.GetString("NotSupportException.NotSupport", new object[2]
				{
					"ListHeader.Content",
					"UIElement"
				}));
			}
			base.OnContentChanged(oldContent, newContent);
		}

		internal GcListBox OwnerListBox
		{
			get
			{
				if (OwnerColumn == null)
				{
					return null;
				}
				return OwnerColumn.Owner;
			}
		}

		internal ListColumn OwnerColumn
		{
			get
			{
				return _ownerColumn;
			}
			set
			{
				_ownerColumn = value;
			}
		}

		internal virtual bool IsPressed
		{
			get
			{
				return _isPressed;
			}
			set
			{
				_isPressed = value;
			}
		}

		internal virtual bool ActualShowSeparator
		{
			get
			{
				return ShowSeparator;
			}
		}

		internal void ApplyHeaderStyle(Style style)
		{
			// Skips headers without an owner, and headers whose Style is a local value other than
			// the argument and the column and list box header styles, so a style set directly on
			// the header is kept. The argument only exempts a style from this check; it is not
			// applied.
			if (OwnerListBox == null || OwnerColumn == null || (base.Style != null && base.Style != style && base.Style != OwnerColumn.HeaderStyle && base.Style != OwnerListBox.HeaderStyle && ReadLocalValue(FrameworkElement.StyleProperty) != DependencyProperty.UnsetValue))
			{
				return;
			}
			Style headerStyle = null;
			if (OwnerColumn != null)
			{
				headerStyle = OwnerColumn.HeaderStyle;
			}
			// The column's HeaderStyle wins; the list box's HeaderStyle is the fallback when the
			// column has none.
			if (headerStyle == null && OwnerListBox != null)
			{
				headerStyle = OwnerListBox.HeaderStyle;
			}
			LayoutHelper.ApplyStyle(this, headerStyle);
		}

		internal void UpdateSeparatorForColumn(ListColumn column)
		{
			if (OwnerColumn != null && OwnerListBox != null && column != null)
			{
				// On the header owned by the given column, the separator is collapsed while the
				// Columns.p_gnl column has zero width or is collapsed; every other case follows
				// ShowSeparator.
				if (OwnerColumn == column)
				{
					if (OwnerListBox.Columns.p_gnl.ActualWidth == 0.0 || OwnerListBox.Columns.p_gnl.Visibility == Visibility.Collapsed)
					{
						SetSeparatorVisibility(Visibility.Collapsed);
					}
					else
					{
						UpdateSeparatorVisibility();
					}
					return;
				}
				UpdateSeparatorVisibility();
			}
		}

		private void ToggleSort()
		{
			ListColumn ownerColumn = OwnerColumn;
			// Unsortable columns are left alone. Ascending becomes Descending; Descending or no
			// direction becomes Ascending, so the first click on an unsorted column sorts
			// ascending.
			if (ownerColumn != null && ownerColumn.IsSortable)
			{
				if (ownerColumn.SortDirection.HasValue && ownerColumn.SortDirection.Value == ListSortDirection.Ascending)
				{
					ownerColumn.SortDirection = ListSortDirection.Descending;
				}
				else
				{
					ownerColumn.SortDirection = ListSortDirection.Ascending;
				}
			}
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			Point position = e.GetPosition(this);
			// Shows the resize cursor on entry when the pointer is already in a resize zone,
			// unless a press is in progress as a sort.
			if (_action != HeaderAction.Sorting && CanUIResize(position))
			{
				UpdateCursor(position);
			}
			RefreshVisualState();
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			RefreshVisualState();
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			IsPressed = true;
			ListColumn listColumn = OwnerColumn;
			if (OwnerColumn != null && OwnerListBox != null)
			{
				// Capture keeps move and release events coming to this header while the pointer is
				// dragged outside it. Each press starts as a sort, and the checks below can turn
				// it into a resize.
				CaptureMouse();
				bool handled = e.Handled;
				_action = HeaderAction.Sorting;
				Point position = e.GetPosition(this);
				if (CanUIResize(position))
				{
					// Becomes the resize start point; OnMouseMove compares it with positions taken
					// relative to ListHeadersPresenter.
					_lastMousePoint = LayoutHelper.m_bbc(this, OwnerListBox.ListHeadersPresenter, position);
					double distanceFromLeft = position.X;
					double distanceFromRight = ActualWidth - distanceFromLeft;
					ListColumn previousVisibleColumn = GetPreviousVisibleColumn();
					// Within 2 px of the right edge, the column returned by m_gnj resizes the
					// column from m_gni instead, if there is one. Example: ActualWidth 100 and X
					// 98.5 gives distanceFromRight 1.5.
					if (_action == HeaderAction.Sorting && _resizingColumn == null && distanceFromRight <= 2.0)
					{
						if (listColumn == OwnerListBox.Columns.m_gnj())
						{
							ListColumn listColumn2 = OwnerListBox.Columns.m_gni(listColumn);
							if (listColumn2 != null)
							{
								handled = BeginResize(listColumn2);
							}
							else
							{
								handled = BeginResize(listColumn);
							}
						}
						else
						{
							handled = BeginResize(listColumn);
						}
					}
					else if (_action == HeaderAction.Sorting && _resizingColumn == null && 2.0 < distanceFromRight && distanceFromRight <= 5.0)
					{
						handled = BeginResize(listColumn);
					}
					else if (_action == HeaderAction.Sorting && _resizingColumn == null && distanceFromLeft <= 5.0 && previousVisibleColumn != null)
					{
						handled = BeginResize(previousVisibleColumn);
					}
					// Runs only when a branch above began a resize; it records the start point and
					// width and marks the press handled.
					if (_action == HeaderAction.Resizing && _resizingColumn != null)
					{
						_resizeStartPoint = _lastMousePoint;
						_resizeStartWidth = _resizingColumn.ActualWidth;
						handled = true;
					}
				}
				e.Handled = handled;
			}
			RefreshVisualState();
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			IsPressed = false;
			if (OwnerColumn == null || OwnerListBox == null)
			{
				return;
			}
			// A press that never became a resize sorts, except on the Columns.p_gnl header. The
			// sort is queued on the dispatcher so it runs after this input event has finished.
			if (_action == HeaderAction.Sorting && OwnerColumn != OwnerListBox.Columns.p_gnl)
			{
				Dispatcher.BeginInvoke(new Action(PerformSort), Array.Empty<object>());
			}
			bool handled = e.Handled;
			// Releasing capture raises OnLostMouseCapture, which resets the gesture state.
			ReleaseMouseCapture();
			handled = true;
			e.Handled = handled;
			RefreshVisualState();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (OwnerColumn != null && OwnerListBox != null && IsEnabled)
			{
				// While resizing, each move sets the width from the total offset since the press.
				// With no gesture active, the cursor follows the pointer over resize zones; during
				// a sort press it is left unchanged.
				if (_action != HeaderAction.Resizing)
				{
					if (_action != HeaderAction.Sorting)
					{
						Point point = e.GetPosition(this);
						UpdateCursor(point);
					}
				}
				else
				{
					Point presenterPoint = e.GetPosition(OwnerListBox.ListHeadersPresenter);
					ResizeColumn(presenterPoint);
					_lastMousePoint = presenterPoint;
				}
			}
		}

		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
			IsPressed = false;
			// Clears all gesture state whether capture ended by release or was taken away, so the
			// next press starts fresh.
			_action = HeaderAction.None;
			_resizingColumn = null;
			_resizeStartPoint = null;
			_lastMousePoint = null;
			Point point = e.GetPosition(this);
			UpdateCursor(point);
			RefreshVisualState();
		}

		private void UpdateCursor(Point position)
		{
			if (OwnerColumn == null || OwnerListBox == null)
			{
				return;
			}
			if (CanUIResize(position))
			{
				// Switches to SizeWE only once, saving the previous cursor only when the header
				// had no local Cursor value.
				if (Cursor != Cursors.SizeWE)
				{
					_restoreSavedCursor = ReadLocalValue(FrameworkElement.CursorProperty) == DependencyProperty.UnsetValue;
					if (_restoreSavedCursor)
					{
						_savedCursor = Cursor;
					}
					Cursor = Cursors.SizeWE;
				}
			}
			else if (_restoreSavedCursor)
			{
				Cursor = _savedCursor;
			}
			else
			{
				ClearValue(FrameworkElement.CursorProperty);
			}
		}

		private void ResizeColumn(Point position)
		{
			// Example: start X 200, start width 80, pointer at X 230 gives offset 30 and width
			// 110, then clamped between EffectiveMinWidth and EffectiveMaxWidth. A drag left of
			// the start gives a negative offset that shrinks the column. Nothing changes while the
			// resizing column's header is disabled.
			if (_action == HeaderAction.Resizing && _resizingColumn != null && _resizingColumn.HeaderElement.IsEnabled && _resizeStartPoint.HasValue)
			{
				double offset = position.X - _resizeStartPoint.Value.X;
				double newWidth = _resizeStartWidth + offset;
				newWidth = Math.Min(_resizingColumn.EffectiveMaxWidth, Math.Max(_resizingColumn.EffectiveMinWidth, newWidth));
				_resizingColumn.Width = new ListBoxLength(newWidth);
			}
		}

		/// <summary>
		/// Static because the resizing column may belong to another header; returns true so callers
		/// can mark the press handled.
		/// </summary>
		private static bool BeginResize(ListColumn column)
		{
			_resizingColumn = column;
			_action = HeaderAction.Resizing;
			return true;
		}

		internal virtual bool CanUIResize(Point a)
		{
			if (OwnerColumn == null || OwnerListBox == null)
			{
				return false;
			}
			double x = a.X;
			double distanceFromRight = ActualWidth - x;
			ListColumn listColumn = OwnerColumn;
			ListColumn previousVisibleColumn = GetPreviousVisibleColumn();
			// The right-edge zone is checked first and follows this column's CanUserResize; the
			// left-edge zone follows the previous visible column. Example: ActualWidth 100 and X
			// 97 checks this column, X 3 the previous one. In headers narrower than 10 px the
			// zones overlap and the right edge wins.
			if (distanceFromRight <= 5.0 && listColumn != null)
			{
				return listColumn.CanUserResize;
			}
			if (x <= 5.0 && previousVisibleColumn != null)
			{
				return previousVisibleColumn.CanUserResize;
			}
			return false;
		}

		internal virtual ListColumn GetPreviousVisibleColumn()
		{
			if (OwnerListBox != null && OwnerColumn != null)
			{
				return OwnerListBox.Columns.m_gnh(OwnerColumn);
			}
			return null;
		}

		internal BatchUpdater StateTracker
		{
			get
			{
				return _stateTracker;
			}
		}

		internal virtual void ChangeVisualState(bool UseTransitions)
		{
			ChangedCommonVisualStates(UseTransitions);
			if (OwnerColumn == null)
			{
				return;
			}
			// Maps the owner column's SortDirection onto SortStates; no direction gives Unsorted.
			ListSortDirection? sortDirection = OwnerColumn.SortDirection;
			if (sortDirection.HasValue)
			{
				if (sortDirection.Value == ListSortDirection.Ascending)
				{
					VisualStateHelper.m_bhw(this, UseTransitions, "SortAscending", "Unsorted");
				}
				if (sortDirection.Value == ListSortDirection.Descending)
				{
					VisualStateHelper.m_bhw(this, UseTransitions, "SortDescending", "Unsorted");
				}
			}
			else
			{
				VisualStateHelper.m_bhw(this, UseTransitions, "Unsorted");
			}
		}

		internal virtual void ChangedCommonVisualStates(bool UseTransitions)
		{
			// Pressed outranks MouseOver, which outranks Normal; during a resize both are
			// suppressed, so the header shows Normal while dragging.
			if (IsPressed && _action != HeaderAction.Resizing)
			{
				VisualStateHelper.m_bhw(this, UseTransitions, "Pressed", "MouseOver", "Normal");
			}
			else if (IsMouseOver && _action != HeaderAction.Resizing)
			{
				VisualStateHelper.m_bhw(this, UseTransitions, "MouseOver", "Normal");
			}
			else
			{
				VisualStateHelper.m_bhw(this, UseTransitions, "Normal");
			}
		}

		internal bool GoToVisualState(bool UseTransitions, string stateName)
		{
			return VisualStateManager.GoToState(this, stateName, UseTransitions);
		}

		internal void RefreshVisualState(bool useTransitions)
		{
			if (StateTracker.p_bvm)
			{
				ChangeVisualState(useTransitions);
			}
		}

		internal void RefreshVisualState()
		{
			RefreshVisualState(useTransitions: true);
		}

		static ListHeader()
		{
			Type headerType = typeof(ListHeader);
			// Makes the header use the ListHeader default style key and keeps it out of keyboard
			// focus and the tab order.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(headerType, new FrameworkPropertyMetadata(headerType));
			Control.IsTabStopProperty.OverrideMetadata(headerType, new FrameworkPropertyMetadata(false));
			UIElement.FocusableProperty.OverrideMetadata(headerType, new FrameworkPropertyMetadata(false));
		}

		private void PerformSort()
		{
			ToggleSort();
		}

		private enum HeaderAction
		{
			None = 0,
			Sorting = 1,
			Resizing = 2
		}
	}
}
