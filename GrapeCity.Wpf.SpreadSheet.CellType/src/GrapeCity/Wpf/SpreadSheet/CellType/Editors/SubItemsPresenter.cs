/*
 * Lays out one ListItem's sub-items as a row, one cell per visible column. An indent rectangle and
 * a check box go in front of the sub-item whose column Owner.Columns.m_gmz returns for
 * Visibility.Visible. Item must be set first: Owner is read from Item.p_bgr, and both layout
 * passes return the base results while it is missing. MeasureOverride rebuilds the children while
 * _needsRebuild is set, sizes fixed and auto columns itself, and hands the remaining width to
 * Owner.Columns.m_gne for star columns. ArrangeOverride then places sub-items left to right at
 * each column's RenderedWidth.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// Used for displaying the SubItem controls of a ListItem
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public sealed class SubItemsPresenter : Panel
	{
		#region Fields

		private CheckBox _checkBox;
		private Rectangle _indentRect;
		private ListItem _item;
		/// <summary>
		/// Starts true so the first measure creates the indent rectangle, check box and sub-item
		/// children.
		/// </summary>
		private bool _needsRebuild = true;

		#endregion

		#region Constructors

		public SubItemsPresenter()
		{}
		#endregion

		#region Internal Properties

		internal ListItem Item
		{
			get
			{
				return this._item;
			}
			set
			{
				this._item = value;
			}
		}

		internal GcListBox Owner
		{
			get
			{
				if(this.Item == null)
					return null;

				return this.Item.p_bgr;
			}
		}

		internal CheckBox CheckBox
		{
			get
			{
				return this._checkBox;
			}
		}

		internal Rectangle IndentRect
		{
			get
			{
				return this._indentRect;
			}
		}
		#endregion

		protected override Size MeasureOverride(Size availableSize)
		{
			if(Owner == null || Item == null)
				return base.MeasureOverride(availableSize);

			// With auto height the row is measured with unlimited height and grows to the tallest
			// measured sub-item; otherwise every sub-item gets Item.Height, which is also the
			// returned height.
			bool isAutoHeight = LayoutHelper.IsAutoHeight(Item);

			double ourHeight = Item.Height;
			double height = Item.Height;
			if(isAutoHeight)
			{
				ourHeight = 0;
				height = double.PositiveInfinity;
			}

			// Rebuild the children when the layout has been invalidated.
			if(_needsRebuild)
			{
				// Children are rebuilt in the order indent rectangle, check box, sub-items; the
				// rectangle and check box are new objects on each rebuild.
				Children.Clear();
				CreateIndentAndCheckBox();
				AddSubItems();
			}

			double ourWidth = 0;
			double minWidth = 0;

			// Grab the visible columns.
			var visibleColumns = Owner.Columns.m_gmy(true);
			foreach(var col in visibleColumns)
			{
				// Columns without a sub-item for this item add nothing to the row's width or
				// height.
				SubItem subItem = col.FindSubItemForItem(Item, true);
				if(subItem == null)
					continue;

				// Sub-items of a TreeColumn are measured with unlimited width.
				if(col is TreeColumn)
				{
					// A TreeColumn's sub-item skips the width bookkeeping and does not count
					// toward the auto height.
					subItem.Measure(new Size(Double.PositiveInfinity, height));
					continue;
				}

				if(!col.Width.IsStar)
				{
					// Clamps the column's p_gka between its effective minimum and maximum; with
					// min 20 and max 200, a value of 250 gives 200 and a value of 10 gives 20.
					double valToSet = Math.Max(col.EffectiveMinWidth, Math.Min(col.EffectiveMaxWidth, col.Width.p_gka));
					col.SetDisplayWidth(valToSet);
				}

				Size sz = Size.Empty;
				// If the column width is auto or size to subitems, then measure them at the maximum width
				bool isAutoWidth = col.Width.IsAuto || col.Width.IsSizeToSubItems;
				if(isAutoWidth)
				{
					// An auto or size-to-sub-items column measures at its maximum width and
					// reports the resulting width to Owner.m_epu before its rendered width is
					// updated.
					sz = MeasureSubItem(new Size(col.EffectiveMaxWidth, height), subItem);
					this.Owner.m_epu(col, sz.Width);
					col.UpdateRenderedWidth(ourWidth);
				}
				else if(!col.Width.IsStar)
				{
					col.UpdateRenderedWidth(ourWidth);
					sz = MeasureSubItem(new Size(col.RenderedWidth, height), subItem);
				}

				// Star columns are left out here; their share comes from m_gne below.
				if(!col.Width.IsStar)
				{
					double colWidth = col.ActualWidth;
					ourWidth += colWidth;

					minWidth += col.RenderedWidth;
				}

				if(isAutoHeight)
				{
					ourHeight = Math.Max(ourHeight, sz.Height);
				}
			}

			// Measure the subitems of the star-sized columns.
			double widthToUse;
			double heightToUse;
			double maxHeightFromXCols;
			// Star columns get what the fixed ones leave: 500 available, minus 120 and 80 already
			// rendered, passes 300, and an infinite width stays infinite.
			Owner.Columns.m_gne(availableSize.Width - minWidth, Item, out widthToUse, out heightToUse, out maxHeightFromXCols);

			ourWidth += widthToUse;
			minWidth += heightToUse;
			if(isAutoHeight)
			{
				ourHeight = Math.Max(ourHeight, maxHeightFromXCols);
			}

			// Cleared only after a full measure, so later passes reuse the children until
			// InvalidateLayout or ResetState.
			_needsRebuild = false;
			return new Size(ourWidth, ourHeight);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			if(Owner == null)
				return base.ArrangeOverride(finalSize);

			double x = 0;
			// Sub-items without a column are skipped, and a sub-item of a collapsed column is
			// collapsed too and takes no space; widths 100, 50 (collapsed) and 80 put the other
			// two at x 0 and 100.
			var subItems = Item.m_exz();
			foreach(var si in subItems)
			{
				if(si.Column == null)
					continue;

				si.Visibility = si.Column.VisibilityInternal;
				if(si.Column.VisibilityInternal == Visibility.Collapsed)
				{
					continue;
				}
				double width = si.Column.RenderedWidth;

				this.ArrangeSubItem(new Rect(x, 0, width, finalSize.Height), si);
				x += width;
			}

			return finalSize;
		}

		#region Internal Methods

		internal void InvalidateLayout()
		{
			this._needsRebuild = true;
		}

		private void CreateIndentAndCheckBox()
		{
			// A transparent fill lets the rectangle take up the indent width without drawing
			// anything; its Width is bound to the item's Indent.
			this._indentRect = new Rectangle
			{
				Fill = new SolidColorBrush(System.Windows.Media.Colors.Transparent)
			};
			this.Children.Add(this._indentRect);

			Binding bind = new Binding("Indent")
			{
				Source = Item
			};
			_indentRect.SetBinding(WidthProperty, bind);

			// The check box cannot take keyboard focus, and its IsChecked is bound two-way to the
			// item so clicks write back to it.
			this._checkBox = new CheckBox
			{
				Focusable = false,
				IsTabStop = false,
				IsThreeState = false
			};
			this.Children.Add(this._checkBox);

			bind = new Binding("IsChecked")
			{
				Source = this.Item,
				Mode = BindingMode.TwoWay
			};
			_checkBox.SetBinding(CheckBox.IsCheckedProperty, bind);

			// Visibility is bound to the owner's ItemCheckBoxVisibility, so that owner setting
			// decides whether the check box shows.
			bind = new Binding("ItemCheckBoxVisibility")
			{
				Source = this.Owner
			};
			_checkBox.SetBinding(CheckBox.VisibilityProperty, bind);
			this.UpdateCheckBoxStyle();
		}

		private void AddSubItems()
		{
			var subItems = Item.m_exz();
			for(int i = 0; i < subItems.Count; i++)
			{
				Children.Add(subItems[i]);
			}
		}

		/// <summary>
		/// Clearing the local Style instead of setting null lets the check box fall back to its
		/// implicit or theme style; Owner must be non-null whenever a check box exists.
		/// </summary>
		internal void UpdateCheckBoxStyle()
		{
			if(CheckBox != null)
			{
				if(Owner.ItemCheckBoxStyle == null)
					CheckBox.ClearValue(FrameworkElement.StyleProperty);
				else
					CheckBox.Style = Owner.ItemCheckBoxStyle;
			}
		}

		internal Size MeasureSubItem(Size availableSize, SubItem subItem)
		{
			// Only the sub-item of the column that Owner.Columns.m_gmz returns for
			// Visibility.Visible shares its cell with the indent and check box.
			bool isFirstVisibleColumn = subItem.Column == this.Owner.Columns.m_gmz(new Visibility[] { Visibility.Visible });
			if(isFirstVisibleColumn)
			{
				return this.MeasureFirstSubItem(availableSize, subItem);
			}
			subItem.Measure(availableSize);
			return subItem.DesiredSize;
		}

		/// <summary>
		/// Measures indent, check box and sub-item in turn, each given what is left: for 100
		/// available, indent 20 and check box 16, the check box gets 80 and the sub-item 64. The
		/// returned width is the sum of the desired widths and can exceed the available width.
		/// </summary>
		private Size MeasureFirstSubItem(Size availableSize, SubItem subItem)
		{
			double minWidth = 0;
			double height = 0;

			this._indentRect.Measure(new Size(Item.Indent, availableSize.Height));
			minWidth += _indentRect.DesiredSize.Width;
			height = Math.Max(height, _indentRect.DesiredSize.Height);

			double width = availableSize.Width - minWidth;
			if(width < 0.0)
				width = 0.0;

			this._checkBox.Measure(new Size(width, availableSize.Height));
			minWidth += _checkBox.DesiredSize.Width;
			height = Math.Max(height, this._checkBox.DesiredSize.Height);

			width = availableSize.Width - minWidth;
			if(width < 0.0)
			{
				width = 0.0;
			}
			subItem.Measure(new Size(width, availableSize.Height));
			minWidth += subItem.DesiredSize.Width;
			height = Math.Max(height, subItem.DesiredSize.Height);

			return new Size(minWidth, height);
		}

		private void ArrangeSubItem(Rect rect, SubItem subitem)
		{
			bool isFirstVisibleColumn = subitem.Column == this.Owner.Columns.m_gmz(new Visibility[] { Visibility.Visible });
			if(isFirstVisibleColumn)
			{
				this.ArrangeFirstSubItem(rect, subitem);
				return;
			}
			subitem.Arrange(rect);
		}

		/// <summary>
		/// Uses the DesiredSize from the last measure and gives the indent and the check box each
		/// at most what is left, with the sub-item taking the rest. A 100 wide cell with indent 20
		/// and check box 16 puts the sub-item at 36 with width 64; a 10 wide cell leaves the check
		/// box and sub-item at width 0.
		/// </summary>
		private void ArrangeFirstSubItem(Rect rect, SubItem subItem)
		{
			double x = rect.Left;
			double remainingWidth = rect.Width;
			double width = 0.0;

			if(this.IndentRect != null)
			{
				// going to assume no margins
				width = this.IndentRect.DesiredSize.Width;
				width = Math.Min(remainingWidth, width);
				this.IndentRect.Arrange(new Rect(x, rect.Top, width, rect.Height));
				x += width;
				remainingWidth -= width;
				if(remainingWidth < 0.0)
				{
					remainingWidth = 0.0;
				}
			}
			if(this.CheckBox != null)
			{
				width = this.CheckBox.DesiredSize.Width;
				width = Math.Min(remainingWidth, width);
				this.CheckBox.Arrange(new Rect(x, rect.Top, width, rect.Height));
				x += width;
				remainingWidth -= width;
				if(remainingWidth < 0.0)
				{
					remainingWidth = 0.0;
				}
			}

			subItem.Arrange(new Rect(x, rect.Top, remainingWidth, rect.Height));
		}

		/// <summary>
		/// Clearing the check box and rectangle values removes their bindings, so the old Item and
		/// Owner no longer drive them; the next measure builds new ones.
		/// </summary>
		internal void ResetState()
		{
			this._needsRebuild = true;
			this.Children.Clear();
			if(_checkBox != null)
			{
				_checkBox.ClearValue(CheckBox.IsCheckedProperty);
				_checkBox.ClearValue(CheckBox.VisibilityProperty);
			}
			if(_indentRect != null)
			{
				_indentRect.ClearValue(WidthProperty);
			}
		}
		#endregion
	}
}
