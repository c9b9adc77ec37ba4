/*
 * Routed event arguments that also carry the ColumnDefinition the event concerns, set once when
 * the arguments are constructed.
 */
using System.Windows;
namespace DevComponents.WPF.Controls
{
	public class ColumnRoutedEventArgs : RoutedEventArgs
	{
		public ColumnDefinition Column
		{
			get;
			private set;
		}

		public ColumnRoutedEventArgs(RoutedEvent routedEvent, ColumnDefinition column, object source)
			: base(routedEvent, source)
		{
			Column = column;
		}
	}
}
