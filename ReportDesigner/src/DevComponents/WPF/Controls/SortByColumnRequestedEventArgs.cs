/*
 * Routed event arguments for a sort request, carrying the sort path and direction beside the
 * column and source handed to the base class.
 */
using System.ComponentModel;
using System.Windows;

namespace DevComponents.WPF.Controls
{
	public class SortByColumnRequestedEventArgs : ColumnRoutedEventArgs
	{
		public SortByColumnRequestedEventArgs(RoutedEvent routedEvent, ColumnDefinition column, string path, ListSortDirection direction, object source)
			: base(routedEvent, column, source)
		{
			Path = path;
			Direction = direction;
		}

		public string Path { get; private set; }

		public ListSortDirection Direction { get; private set; }
	}
}
