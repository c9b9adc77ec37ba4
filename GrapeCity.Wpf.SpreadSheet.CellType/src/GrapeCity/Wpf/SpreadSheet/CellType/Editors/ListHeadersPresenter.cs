/*
 * Panel that holds the header elements of a GcListBox. Rebuilding clears its children, adds each
 * column's header in Columns order after applying the header style, and adds the header of
 * Columns.p_gnl last.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	[DesignTimeVisible(false)]
	public sealed class ListHeadersPresenter : Panel
	{
		private GcListBox _ownerListBox = null;

		public ListHeadersPresenter()
		{
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
		}

		internal void ClearHeaders()
		{
			Children.Clear();
		}

		internal GcListBox OwnerListBox
		{
			get
			{
				return _ownerListBox;
			}
			set
			{
				_ownerListBox = value;
			}
		}

		internal void RebuildHeaders()
		{
			// Does nothing until OwnerListBox is set.
			if (OwnerListBox == null)
			{
				return;
			}
			Children.Clear();
			foreach (ListColumn column in OwnerListBox.Columns)
			{
				AddHeader(column);
			}
			AddTrailingColumnHeader();
		}

		internal void AddHeader(ListColumn column)
		{
			ListHeader headerElement = column.HeaderElement;
			// Passing null lets the column or list box HeaderStyle apply, unless the header
			// carries its own local style.
			headerElement.ApplyHeaderStyle(null);
			Children.Add(column.HeaderElement);
		}

		private void AddTrailingColumnHeader()
		{
			AddHeader(OwnerListBox.Columns.p_gnl);
		}
	}
}
