using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// Used to represent a sub-item in a GcListBox. This is where the item data is displayed
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class SubItem : ContentControl
	{
		#region Fields

		private ListColumn _column;
		private ListItem _item;

		#endregion

		#region Static Constructor

		static SubItem()
		{
			Type type = typeof(SubItem);
			DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
			// Tab moves stay inside the sub-item, and the sub-item itself is never a tab stop.
			KeyboardNavigation.TabNavigationProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
			Control.IsTabStopProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(false));
		}

		#endregion

		#region Constructors
		/// <summary>
		/// Instantiates a new SubItem with all default properties. For use in XAML only
		/// </summary>
		public SubItem()
		{}

		/// <summary>
		/// Instantiates a new SubItem
		/// </summary>
		/// <param name="content">The content to use for the SubItem's Content Property</param>
		public SubItem(object content) : this()
		{
			this.Content = content;
		}
		#endregion

		#region Internal Methods

		// Clears the references to the owning column and item.
		internal void ClearOwner()
		{
			// Item is cleared before the check below, so that check always sees null and Content
			// is never cleared here.
			this.Column = null;
			this.Item = null;

			if(this.Item != null && this.Item.p_eys)
			{
				this.Content = null;
			}
		}

		internal GcListBox Owner
		{
			get
			{
				if(this.Column == null)
					return null;

				return this.Column.Owner;
			}
		}

		internal ListColumn Column
		{
			get
			{
				return this._column;
			}
			set
			{
				this._column = value;
			}
		}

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

		internal bool ItemFlag
		{
			get
			{
				return (this.Item != null && this.Item.p_eys);
			}
		}

		internal void ApplyStyle(Style previousStyle)
		{
			// Nothing is applied until the sub-item belongs to a column with an owner list.
			if(this.Column == null ||  this.Owner == null)
				return;

			// Only a style that is unset, came from the previous or the inherited column or owner
			// style, or is not set locally is replaced, so a style set locally on this sub-item is
			// kept.
			if(this.Style == null || 
			   this.Style == previousStyle ||
			   this.Style == this.Column.SubItemStyle ||
			   this.Style == this.Owner.SubItemStyle ||
			   this.ReadLocalValue(FrameworkElement.StyleProperty) == DependencyProperty.UnsetValue)
			{
				Style style = null;
				// The column style wins over the owner style; if both are null, null is passed on.
				if(this.Column != null)
					style = this.Column.SubItemStyle;
				if(style == null && this.Owner != null)
					style = this.Owner.SubItemStyle;
				LayoutHelper.ApplyStyle(this, style);
			}
		}
		#endregion
	}
}
