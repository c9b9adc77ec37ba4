/*
 * Displays one column whose ColumnDefinition comes from the DataContext, and keeps the two in
 * sync. Once the template is applied, it two-way binds visibility, selection, pin, padding,
 * background and alignment to the definition, and it rebinds whenever the DataContext changes.
 * Header clicks sort or select according to the definition's HeaderClickBehavior, and resize-thumb
 * drags write a new pixel width back to the definition. Selection changes and keyboard focus
 * changes on the columns owner drive visual states on both the presenter and its header. A pin
 * change restyles every sibling presenter in ParentColumns. ParentColumns must be set before the
 * template is applied for header clicks, selection extension and owner focus tracking to be wired.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
namespace DevComponents.WPF.Controls
{
	[TemplatePart(Name = "Header", Type = typeof(Button))]
	[TemplatePart(Name = "ResizeThumb", Type = typeof(Thumb))]
	[DesignTimeVisible(false)]
	public class ColumnPresenter : Control
	{
		/// <summary>
		/// Member names double as visual state names through Enum.GetName in GoToSelectionState, so
		/// renaming a member needs a matching state in the template and header.
		/// </summary>
		internal enum SelectionState
		{
			Unselected,
			ColumnSelected,
			SelectedInactive,
			CellSelectedWithin
		}

		/// <summary>
		/// Resource keys a theme can use to supply header brushes and styles; the static
		/// constructor creates each one with its own field name as the key id.
		/// </summary>
		public static readonly ComponentResourceKey HeaderForegroundKey;

		public static readonly ComponentResourceKey ColumnSortGlyphStyleKey;

		public static readonly ComponentResourceKey HeaderSelectHighlightForegroundKey;

		public static readonly ComponentResourceKey HeaderSelectHighlightBackgroundKey;

		public static readonly ComponentResourceKey HeaderSelectHighlightBorderBrushKey;

		public static readonly ComponentResourceKey HeaderHighlightForegroundKey;

		public static readonly ComponentResourceKey HeaderHighlightBackgroundKey;

		public static readonly ComponentResourceKey HeaderHighlightBorderBrushKey;

		public static readonly ComponentResourceKey HeaderPressedForegroundKey;

		public static readonly ComponentResourceKey HeaderPressedBackgroundKey;

		public static readonly ComponentResourceKey HeaderPressedBorderBrushKey;

		public static readonly ComponentResourceKey ColumnSelectedHeaderForegroundKey;

		public static readonly ComponentResourceKey ColumnSelectedHeaderBackgroundKey;

		public static readonly ComponentResourceKey ColumnSelectedHeaderBorderBrushKey;

		public static readonly ComponentResourceKey CellSelectedHeaderForegroundKey;

		public static readonly ComponentResourceKey CellSelectedHeaderBackgroundKey;

		public static readonly ComponentResourceKey CellSelectedHeaderBorderBrushKey;

		public static readonly ComponentResourceKey SelectedInactiveHeaderForegroundKey;

		public static readonly ComponentResourceKey SelectedInactiveHeaderBorderBrushKey;

		public static readonly ComponentResourceKey SelectedInactiveHeaderBackgroundKey;

		/// <summary>
		/// The "Header" template part cast to ColumnHeader; it is null when the template lacks it
		/// or it has another type, and each use checks for null.
		/// </summary>
		private ColumnHeader _Header;

		/// <summary>
		/// All four routed events are registered with the Bubble strategy, so ancestors such as the
		/// columns owner can handle them.
		/// </summary>
		public static readonly RoutedEvent HeaderClickedEvent;

		public static readonly RoutedEvent SelectedEvent;

		public static readonly RoutedEvent UnselectedEvent;

		public static readonly RoutedEvent PinChangedEvent;

		public static readonly DependencyProperty AlternationIndexProperty;

		public static readonly DependencyProperty HeaderBackgroundProperty;

		public static readonly DependencyProperty HeaderBorderThicknessProperty;

		public static readonly DependencyProperty HeaderGridLineBrushProperty;

		public static readonly DependencyProperty IsCellSelectedWithinProperty;

		public static readonly DependencyProperty IsSelectableProperty;

		public static readonly DependencyProperty IsSelectedProperty;

		public static readonly DependencyProperty PinProperty;

		/// <summary>
		/// Set in OnApplyTemplate and not reset afterwards; until then SetPropertiesFromDefinition
		/// and HandlePinChanged return without doing anything.
		/// </summary>
		private bool _IsTemplateApplied;

		public event RoutedEventHandler HeaderClicked
		{
			add
			{
				AddHandler(HeaderClickedEvent, value);
			}
			remove
			{
				RemoveHandler(HeaderClickedEvent, value);
			}
		}

		public event RoutedEventHandler Selected
		{
			add
			{
				AddHandler(SelectedEvent, value);
			}
			remove
			{
				RemoveHandler(SelectedEvent, value);
			}
		}

		public event RoutedEventHandler Unselected
		{
			add
			{
				AddHandler(UnselectedEvent, value);
			}
			remove
			{
				RemoveHandler(UnselectedEvent, value);
			}
		}

		public event RoutedEventHandler PinChanged
		{
			add
			{
				AddHandler(PinChangedEvent, value);
			}
			remove
			{
				RemoveHandler(PinChangedEvent, value);
			}
		}

		/// <summary>
		/// Null when the DataContext is not a ColumnDefinition.
		/// </summary>
		public ColumnDefinition ColumnDefinition => base.DataContext as ColumnDefinition;

		/// <summary>
		/// Set from outside; GetSelectionState, DoColumnSort and HandlePinChanged read it directly,
		/// so it must be non-null by the time selection or pin changes occur after the template is
		/// applied.
		/// </summary>
		internal ColumnsPresenter ParentColumns
		{
			get;
			set;
		}

		/// <summary>
		/// Reports the header's measured height, so it is only meaningful after a measure pass; it
		/// is 0 while no header part exists.
		/// </summary>
		internal double HeaderHeight
		{
			get
			{
				if (_Header == null)
				{
					return 0.0;
				}
				return _Header.DesiredSize.Height;
			}
		}

		/// <summary>
		/// Like most setters here, this uses SetCurrentValue so a binding made by
		/// SetPropertiesFromDefinition stays in place; HeaderBackground's setter uses SetValue
		/// instead, which replaces such a binding.
		/// </summary>
		public int AlternationIndex
		{
			get
			{
				return (int)GetValue(AlternationIndexProperty);
			}
			set
			{
				SetCurrentValue(AlternationIndexProperty, value);
			}
		}

		public Brush HeaderBackground
		{
			get
			{
				return (Brush)GetValue(HeaderBackgroundProperty);
			}
			set
			{
				SetValue(HeaderBackgroundProperty, value);
			}
		}

		public Thickness HeaderBorderThickness
		{
			get
			{
				return (Thickness)GetValue(HeaderBorderThicknessProperty);
			}
			set
			{
				SetCurrentValue(HeaderBorderThicknessProperty, value);
			}
		}

		public Brush HeaderGridLineBrush
		{
			get
			{
				return (Brush)GetValue(HeaderGridLineBrushProperty);
			}
			set
			{
				SetCurrentValue(HeaderGridLineBrushProperty, value);
			}
		}

		/// <summary>
		/// Read-only on the presenter; the value comes from a binding to the DataContext's
		/// IsCellSelectedWithin, which SetPropertiesFromDefinition sets up.
		/// </summary>
		public bool IsCellSelectedWithin => (bool)GetValue(IsCellSelectedWithinProperty);

		public bool IsSelectable
		{
			get
			{
				return (bool)GetValue(IsSelectableProperty);
			}
			set
			{
				SetCurrentValue(IsSelectableProperty, value);
			}
		}

		public bool IsSelected
		{
			get
			{
				return (bool)GetValue(IsSelectedProperty);
			}
			set
			{
				SetCurrentValue(IsSelectedProperty, value);
			}
		}

		public ColumnPin Pin
		{
			get
			{
				return (ColumnPin)GetValue(PinProperty);
			}
			set
			{
				SetCurrentValue(PinProperty, value);
			}
		}

		static ColumnPresenter()
		{
			HeaderForegroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderForegroundKey");
			ColumnSortGlyphStyleKey = new ComponentResourceKey(typeof(ColumnPresenter), "ColumnSortGlyphStyleKey");
			HeaderSelectHighlightForegroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderSelectHighlightForegroundKey");
			HeaderSelectHighlightBackgroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderSelectHighlightBackgroundKey");
			HeaderSelectHighlightBorderBrushKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderSelectHighlightBorderBrushKey");
			HeaderHighlightForegroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderHighlightForegroundKey");
			HeaderHighlightBackgroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderHighlightBackgroundKey");
			HeaderHighlightBorderBrushKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderHighlightBorderBrushKey");
			HeaderPressedForegroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderPressedForegroundKey");
			HeaderPressedBackgroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderPressedBackgroundKey");
			HeaderPressedBorderBrushKey = new ComponentResourceKey(typeof(ColumnPresenter), "HeaderPressedBorderBrushKey");
			ColumnSelectedHeaderForegroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "ColumnSelectedHeaderForegroundKey");
			ColumnSelectedHeaderBackgroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "ColumnSelectedHeaderBackgroundKey");
			ColumnSelectedHeaderBorderBrushKey = new ComponentResourceKey(typeof(ColumnPresenter), "ColumnSelectedHeaderBorderBrushKey");
			CellSelectedHeaderForegroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "CellSelectedHeaderForegroundKey");
			CellSelectedHeaderBackgroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "CellSelectedHeaderBackgroundKey");
			CellSelectedHeaderBorderBrushKey = new ComponentResourceKey(typeof(ColumnPresenter), "CellSelectedHeaderBorderBrushKey");
			SelectedInactiveHeaderForegroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "SelectedInactiveHeaderForegroundKey");
			SelectedInactiveHeaderBorderBrushKey = new ComponentResourceKey(typeof(ColumnPresenter), "SelectedInactiveHeaderBorderBrushKey");
			SelectedInactiveHeaderBackgroundKey = new ComponentResourceKey(typeof(ColumnPresenter), "SelectedInactiveHeaderBackgroundKey");
			HeaderClickedEvent = EventManager.RegisterRoutedEvent("HeaderClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColumnPresenter));
			SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColumnPresenter));
			UnselectedEvent = EventManager.RegisterRoutedEvent("Unselected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColumnPresenter));
			PinChangedEvent = EventManager.RegisterRoutedEvent("PinChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ColumnPresenter));
			AlternationIndexProperty = DependencyProperty.Register("AlternationIndex", typeof(int), typeof(ColumnPresenter), new UIPropertyMetadata(0));
			// AddOwner shares ColumnDefinition's property identity and defaults, which lets
			// SetPropertyFromDefinition pair each presenter property with the definition property
			// of the same name.
			HeaderBackgroundProperty = ColumnDefinition.HeaderBackgroundProperty.AddOwner(typeof(ColumnPresenter));
			HeaderBorderThicknessProperty = ColumnDefinition.HeaderBorderThicknessProperty.AddOwner(typeof(ColumnPresenter));
			HeaderGridLineBrushProperty = DependencyProperty.Register("HeaderGridLineBrush", typeof(Brush), typeof(ColumnPresenter));
			IsCellSelectedWithinProperty = ColumnDefinition.IsCellSelectedWithinProperty.AddOwner(typeof(ColumnPresenter));
			IsSelectableProperty = ColumnDefinition.IsSelectableProperty.AddOwner(typeof(ColumnPresenter));
			// Coercion turns true into the current IsSelectable value and lets false through; for
			// example, setting true while IsSelectable is false yields false. The change callback
			// then raises Selected or Unselected and updates the visual state.
			IsSelectedProperty = ColumnDefinition.IsSelectedProperty.AddOwner(typeof(ColumnPresenter), new FrameworkPropertyMetadata(delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
			{
				((ColumnPresenter)s).HandleIsSelectedChanged((bool)e.NewValue);
			}, (DependencyObject s, object v) => (!(bool)v) ? v : ((ColumnPresenter)s).IsSelectable));
			// The old value is passed along because HandlePinChanged needs both values; the
			// callback does nothing until the template has been applied.
			PinProperty = ColumnDefinition.PinProperty.AddOwner(typeof(ColumnPresenter), new UIPropertyMetadata(delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
			{
				((ColumnPresenter)s).HandlePinChanged((ColumnPin)e.OldValue, (ColumnPin)e.NewValue);
			}));
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnPresenter), new FrameworkPropertyMetadata(typeof(ColumnPresenter)));
		}

		/// <summary>
		/// A new DataContext means a new definition, so all property links are rebuilt; an
		/// IsCellSelectedWithin change only affects the header's selection visuals.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == FrameworkElement.DataContextProperty)
			{
				SetPropertiesFromDefinition();
			}
			else if (e.Property == IsCellSelectedWithinProperty)
			{
				GoToSelectionState();
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_IsTemplateApplied = true;
			// Registered on the presenter itself, so DragDelta bubbling from any Thumb in the
			// template resizes the column.
			AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(HandleResizeThumbDragDelta));
			_Header = (GetTemplateChild("Header") as ColumnHeader);
			if (_Header != null && ParentColumns != null)
			{
				_Header.AddHandler(ColumnHeader.ClickEvent, new RoutedEventHandler(HandleHeaderClick));
				_Header.SelectionExtended += HandleSelectionExtended;
			}
			// A pin set before the template was applied was ignored by HandlePinChanged, so it is
			// replayed here with NotPinned as the old value.
			if (Pin != 0)
			{
				HandlePinChanged(ColumnPin.NotPinned, Pin);
			}
			if (ParentColumns != null && ParentColumns.ColumnsOwner != null)
			{
				// Removing each handler before adding it keeps a single subscription when the
				// template is applied more than once.
				ParentColumns.ColumnsOwner.IsKeyboardFocusWithinChanged -= HandleOwnerIsKeyboardFocusWithinChanged;
				ParentColumns.ColumnsOwner.IsKeyboardFocusWithinChanged += HandleOwnerIsKeyboardFocusWithinChanged;
				Loaded -= HandleLoaded;
				Loaded += HandleLoaded;
				Unloaded -= HandleUnloaded;
				Unloaded += HandleUnloaded;
			}
			// Runs last, after _Header is found and _IsTemplateApplied is true, because the
			// bindings it creates can fire change callbacks that need both.
			SetPropertiesFromDefinition();
		}

		private void HandleOwnerIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			GoToSelectionState();
		}

		/// <summary>
		/// HandleUnloaded drops the owner subscription, so it is restored here, and the state is
		/// refreshed because focus may have changed while the presenter was unloaded.
		/// </summary>
		private void HandleLoaded(object sender, RoutedEventArgs e)
		{
			if (ParentColumns != null && ParentColumns.ColumnsOwner != null)
			{
				ParentColumns.ColumnsOwner.IsKeyboardFocusWithinChanged -= HandleOwnerIsKeyboardFocusWithinChanged;
				ParentColumns.ColumnsOwner.IsKeyboardFocusWithinChanged += HandleOwnerIsKeyboardFocusWithinChanged;
				GoToSelectionState();
			}
		}

		private void HandleUnloaded(object sender, RoutedEventArgs e)
		{
			if (ParentColumns != null && ParentColumns.ColumnsOwner != null)
			{
				ParentColumns.ColumnsOwner.IsKeyboardFocusWithinChanged -= HandleOwnerIsKeyboardFocusWithinChanged;
			}
		}

		protected virtual void OnHeaderClicked(RoutedEventArgs args)
		{
			RaiseEvent(args);
		}

		protected virtual void OnSelected()
		{
			RaiseEvent(new RoutedEventArgs(SelectedEvent, this));
		}

		protected virtual void OnUnselected()
		{
			RaiseEvent(new RoutedEventArgs(UnselectedEvent, this));
		}

		protected virtual void OnPinChanged()
		{
			RaiseEvent(new RoutedEventArgs(PinChangedEvent, this));
		}

		/// <summary>
		/// A selected column is ColumnSelected unless the owner is selection-focus-aware and lacks
		/// keyboard focus, in which case it is SelectedInactive. An unselected column whose
		/// definition contains a selected cell shows CellSelectedWithin when the owner enables
		/// HighlightSelectedCellColumnHeader, with the same focus rule falling back to
		/// SelectedInactive. Every other case is Unselected.
		/// </summary>
		internal SelectionState GetSelectionState()
		{
			SelectionState selectionState = SelectionState.Unselected;
			if (IsSelected)
			{
				selectionState = ((ParentColumns.ColumnsOwner == null || !ParentColumns.ColumnsOwner.IsSelectionFocusAware || ParentColumns.ColumnsOwner.IsKeyboardFocusWithin) ? SelectionState.ColumnSelected : SelectionState.SelectedInactive);
			}
			else if (ParentColumns.ColumnsOwner != null && ParentColumns.ColumnsOwner.HighlightSelectedCellColumnHeader && ColumnDefinition != null && ColumnDefinition.IsCellSelectedWithin)
			{
				selectionState = ((!ParentColumns.ColumnsOwner.IsSelectionFocusAware || ParentColumns.ColumnsOwner.IsKeyboardFocusWithin) ? SelectionState.CellSelectedWithin : SelectionState.SelectedInactive);
			}
			return selectionState;
		}

		private void HandleSelectionExtended(object sender, ColumnHeader.SelectionExtendedEventArgs e)
		{
			DoExtendedSelection(e.InitiatedAt, e.ExtendedTo);
		}

		/// <summary>
		/// Selects every column in col1's collection whose IndexInParent lies between the two
		/// indices inclusive, in either order, and deselects all others. For example, start 4 and
		/// end 2 select indices 2, 3 and 4.
		/// </summary>
		private void DoExtendedSelection(ColumnDefinition col1, ColumnDefinition col2)
		{
			int startIndex = col1.IndexInParent;
			int endIndex = col2.IndexInParent;
			foreach (ColumnDefinition item in col1.ParentCollection)
			{
				bool isSelected = startIndex >= endIndex ? (item.IndexInParent <= startIndex && item.IndexInParent >= endIndex) : (item.IndexInParent >= startIndex && item.IndexInParent <= endIndex);
				item.IsSelected = isSelected;
			}
		}

		/// <summary>
		/// HeaderClicked is raised first; a handler that sets Handled suppresses the default sort
		/// or select. Other HeaderClickBehavior values do nothing.
		/// </summary>
		private void HandleHeaderClick(object sender, RoutedEventArgs e)
		{
			RoutedEventArgs routedEventArgs = new RoutedEventArgs(HeaderClickedEvent, this);
			OnHeaderClicked(routedEventArgs);
			if (!routedEventArgs.Handled)
			{
				if (ColumnDefinition.HeaderClickBehavior == ColumnHeaderClickBehavior.SortByColumn)
				{
					DoColumnSort();
				}
				else if (ColumnDefinition.HeaderClickBehavior == ColumnHeaderClickBehavior.SelectColumn)
				{
					DoSelection();
				}
			}
		}

		/// <summary>
		/// None or Descending sorts ascending and any other sortable value sorts descending, so
		/// repeated clicks alternate direction. Unsortable columns are ignored, and sorting is left
		/// to the columns owner, so nothing happens without one.
		/// </summary>
		private void DoColumnSort()
		{
			System.ComponentModel.ListSortDirection direction;
			switch (ColumnDefinition.ColumnSort)
			{
			case ColumnSort.Unsortable:
				return;
			case ColumnSort.None:
			case ColumnSort.Descending:
				direction = System.ComponentModel.ListSortDirection.Ascending;
				break;
			default:
				direction = System.ComponentModel.ListSortDirection.Descending;
				break;
			}
			if (ParentColumns.ColumnsOwner != null)
			{
				ParentColumns.ColumnsOwner.SortByColumn(ColumnDefinition, direction);
			}
		}

		/// <summary>
		/// Single mode clears the selection and selects this column; Multiple toggles it. Any other
		/// mode reads the modifier keys: Shift extends from this column to the focused column (or
		/// this column alone when none is focused), Control toggles, and anything else, including
		/// Ctrl+Shift since the match is exact, clears the selection and selects this column.
		/// </summary>
		private void DoSelection()
		{
			if (!IsSelectable)
			{
				return;
			}
			if (ColumnDefinition.ParentCollection.SelectionMode == System.Windows.Controls.SelectionMode.Single)
			{
				ClearSelectedColumns();
				ColumnDefinition.IsSelected = true;
			}
			else if (ColumnDefinition.ParentCollection.SelectionMode == System.Windows.Controls.SelectionMode.Multiple)
			{
				ColumnDefinition.IsSelected = !ColumnDefinition.IsSelected;
			}
			else
			{
				switch (Keyboard.Modifiers)
				{
				case ModifierKeys.Shift:
					DoExtendedSelection(ColumnDefinition, ColumnDefinition.ParentCollection.FocusedColumn ?? ColumnDefinition);
					break;
				case ModifierKeys.Control:
					ColumnDefinition.IsSelected = !ColumnDefinition.IsSelected;
					break;
				default:
					ClearSelectedColumns();
					ColumnDefinition.IsSelected = true;
					break;
				}
			}
		}

		/// <summary>
		/// Only item properties change during the loop, never the collection itself, so enumerating
		/// the lazy Where filter while deselecting items is fine.
		/// </summary>
		private void ClearSelectedColumns()
		{
			foreach (ColumnDefinition item in from c in ColumnDefinition.ParentCollection
				where c.IsSelected
				select c)
			{
				item.IsSelected = false;
			}
		}

		/// <summary>
		/// Focus moves to this column only when it is the single selected column, so a
		/// Shift-extended range keeps the column it was anchored at as FocusedColumn.
		/// </summary>
		private void HandleIsSelectedChanged(bool newIsSelected)
		{
			if (newIsSelected)
			{
				if (ColumnDefinition.ParentCollection.FocusedColumn != ColumnDefinition && EnumerableExtensions.Count(ColumnDefinition.ParentCollection.SelectedColumns) == 1)
				{
					ColumnDefinition.ParentCollection.FocusedColumn = ColumnDefinition;
				}
				OnSelected();
			}
			else
			{
				OnUnselected();
			}
			GoToSelectionState();
		}

		private void GoToSelectionState()
		{
			SelectionState selectionState = GetSelectionState();
			// The same state is pushed to the header so the presenter and header visuals stay
			// consistent.
			VisualStateManager.GoToState(this, Enum.GetName(typeof(SelectionState), selectionState), useTransitions: true);
			if (_Header != null)
			{
				_Header.GoToSelectionState(selectionState);
			}
		}

		/// <summary>
		/// Only the presenter being unpinned is explicitly sent to NotPinned. The loop then
		/// restyles each pinned sibling in collection order: left-pinned ones get PinnedLeft and
		/// the last of them is switched to PinnedLeftLast afterwards, while the first right-pinned
		/// one gets PinnedRightFirst and later ones PinnedRight. For pins Left, Left, none, Right,
		/// Right this gives PinnedLeft, PinnedLeftLast, unchanged, PinnedRightFirst, PinnedRight.
		/// </summary>
		private void HandlePinChanged(ColumnPin oldPin, ColumnPin newPin)
		{
			if (!_IsTemplateApplied)
			{
				return;
			}
			if (newPin == ColumnPin.NotPinned)
			{
				VisualStateManager.GoToState(this, "NotPinned", useTransitions: true);
			}
			ColumnPresenter lastLeftPinned = null;
			bool rightPinnedSeen = false;
			foreach (ColumnPresenter presenter in ParentColumns.ColumnPresenters)
			{
				if (presenter.Pin == ColumnPin.Left)
				{
					presenter.GoToPinState("PinnedLeft");
					lastLeftPinned = presenter;
				}
				else if (presenter.Pin == ColumnPin.Right)
				{
					if (!rightPinnedSeen)
					{
						presenter.GoToPinState("PinnedRightFirst");
					}
					else
					{
						presenter.GoToPinState("PinnedRight");
					}
					rightPinnedSeen = true;
				}
			}
			lastLeftPinned?.GoToPinState("PinnedLeftLast");
			OnPinChanged();
		}

		/// <summary>
		/// Applies the pin state to the presenter and the header alike, so their templates must
		/// both define the state names used by HandlePinChanged.
		/// </summary>
		private void GoToPinState(string state)
		{
			VisualStateManager.GoToState(this, state, useTransitions: true);
			if (_Header != null)
			{
				VisualStateManager.GoToState(_Header, state, useTransitions: true);
			}
		}

		/// <summary>
		/// A right-edge thumb adds the drag distance and a left-edge thumb subtracts it, so
		/// dragging a left thumb leftwards widens the column. For example, ActualWidth 120 with a
		/// left thumb and HorizontalChange -30 gives 150. Other alignments leave the width
		/// unchanged, and the result is clamped to MinWidth.
		/// </summary>
		private void HandleResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			double newWidth = base.ActualWidth;
			Thumb thumb = (Thumb)e.OriginalSource;
			if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
			{
				newWidth += e.HorizontalChange;
			}
			else if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
			{
				newWidth -= e.HorizontalChange;
			}
			if (newWidth < base.MinWidth)
			{
				newWidth = base.MinWidth;
			}
			// The width goes to the definition rather than to Width, so the definition decides how
			// the new size is laid out.
			ColumnDefinition.UserSetPixelWidth(newWidth);
		}

		private void SetPropertiesFromDefinition()
		{
			if (_IsTemplateApplied)
			{
				ClearValue(IsCellSelectedWithinProperty);
				// Bound by path against the DataContext, so it follows whichever definition is
				// current.
				SetBinding(IsCellSelectedWithinProperty, new Binding("IsCellSelectedWithin"));
				ColumnDefinition columnDefinition = ColumnDefinition;
				if (columnDefinition != null)
				{
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.VisibilityProperty, UIElement.VisibilityProperty);
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.IsSelectableProperty, IsSelectableProperty);
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.IsSelectedProperty, IsSelectedProperty);
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.PinProperty, PinProperty);
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.PaddingProperty, Control.PaddingProperty);
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.HeaderBackgroundProperty, HeaderBackgroundProperty);
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.HeaderBorderThicknessProperty, HeaderBorderThicknessProperty);
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.BackgroundProperty, Control.BackgroundProperty);
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.HorizontalContentAlignmentProperty, Control.HorizontalContentAlignmentProperty);
					SetPropertyFromDefinition(columnDefinition, ColumnDefinition.VerticalContentAlignmentProperty, Control.VerticalContentAlignmentProperty);
				}
			}
		}

		/// <summary>
		/// The local value is cleared first so stale links from a previous definition are dropped.
		/// If IsUnsetValue reports the presenter property as unset, the presenter binds two-way to
		/// the definition; otherwise the definition binds two-way to the presenter. Either way the
		/// pair stays in sync.
		/// </summary>
		private void SetPropertyFromDefinition(ColumnDefinition definition, DependencyProperty definitionProperty, DependencyProperty propertyToSet)
		{
			ClearValue(propertyToSet);
			if (propertyToSet.IsUnsetValue(this, true))
			{
				this.Bind(propertyToSet, definition, definitionProperty, BindingMode.TwoWay);
			}
			else
			{
				definition.Bind(definitionProperty, this, propertyToSet, BindingMode.TwoWay);
			}
		}
	}
}
