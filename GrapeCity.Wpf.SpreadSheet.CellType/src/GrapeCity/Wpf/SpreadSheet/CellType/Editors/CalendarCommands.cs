/*
 * Defines eight calendar routed UI commands, each created lazily and exposed through a static
 * read-only property. While a getter's backing field is null, it calls
 * CommandBindingHelper.Command with the field by reference, display text from SR under the key
 * "CalendarCommands." plus the property name, a command name equal to the property name, and
 * CalendarCommands as owner type. The class defines no handlers or bindings, so anything that
 * executes these commands must bind to the instances these properties return.
 */
using System.Windows;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Calendar commands.
    /// </summary>
    public static class CalendarCommands
    {
        /// <summary>
        /// Backing field for ZoomIn; it starts null and is handed to the helper by reference on the
        /// first read.
        /// </summary>
        private static RoutedUICommand _zoomIn;

        private static RoutedUICommand _zoomOut;

        private static RoutedUICommand _moveToPrevious;

        private static RoutedUICommand _moveToNext;

        private static RoutedUICommand _moveToStart;

        private static RoutedUICommand _moveToEnd;

        /// <summary>
        /// Each field is read and written only through its own property, so no other member shares
        /// this state.
        /// </summary>
        private static RoutedUICommand _moveToToday;

        private static RoutedUICommand _clear;

        /// <summary>
        /// Zoom in to month mode.
        /// </summary>
        public static RoutedUICommand ZoomIn
        {
            get
            {
                if (null == _zoomIn)
                {
                    // On this first path the getter returns the helper's result rather than
                    // rereading _zoomIn; later reads skip the helper only if the field is non-null
                    // by then.
                    return CommandBindingHelper.Command(ref _zoomIn, SR.GetString("CalendarCommands.ZoomIn"), "ZoomIn", typeof(CalendarCommands));
                }
                // Once the field is set, every read returns the same instance, so bindings and
                // CanExecute checks compare against one object per command.
                return _zoomIn;
            }
        }

        /// <summary>
        /// Zoom out to year mode.
        /// </summary>
        public static RoutedUICommand ZoomOut
        {
            get
            {
                if (null == _zoomOut)
                {
                    return CommandBindingHelper.Command(ref _zoomOut, SR.GetString("CalendarCommands.ZoomOut"), "ZoomOut", typeof(CalendarCommands));
                }
                return _zoomOut;
            }
        }

        /// <summary>
        /// Move to previous item.
        /// </summary>
        public static RoutedUICommand MoveToPrevious
        {
            get
            {
                if (null == _moveToPrevious)
                {
                    return CommandBindingHelper.Command(ref _moveToPrevious, SR.GetString("CalendarCommands.MoveToPrevious"), "MoveToPrevious", typeof(CalendarCommands));
                }
                return _moveToPrevious;
            }
        }

        /// <summary>
        /// Move to next item.
        /// </summary>
        public static RoutedUICommand MoveToNext
        {
            get
            {
                if (null == _moveToNext)
                {
                    return CommandBindingHelper.Command(ref _moveToNext, SR.GetString("CalendarCommands.MoveToNext"), "MoveToNext", typeof(CalendarCommands));
                }
                return _moveToNext;
            }
        }

        /// <summary>
        /// Move to the first item.
        /// </summary>
        public static RoutedUICommand MoveToStart
        {
            get
            {
                if (null == _moveToStart)
                {
                    // These keys have no "Text" suffix, unlike the keys used in
                    // FieldsEditingCommands.
                    return CommandBindingHelper.Command(ref _moveToStart, SR.GetString("CalendarCommands.MoveToStart"), "MoveToStart", typeof(CalendarCommands));
                }
                return _moveToStart;
            }
        }

        /// <summary>
        /// Move to the last item.
        /// </summary>
        public static RoutedUICommand MoveToEnd
        {
            get
            {
                if (null == _moveToEnd)
                {
                    return CommandBindingHelper.Command(ref _moveToEnd, SR.GetString("CalendarCommands.MoveToEnd"), "MoveToEnd", typeof(CalendarCommands));
                }
                return _moveToEnd;
            }
        }

        /// <summary>
        /// Move to today.
        /// </summary>
        public static RoutedUICommand MoveToToday
        {
            get
            {
                // If the field were ever left null, every read of MoveToToday would call the
                // helper again.
                if (null == _moveToToday)
                {
                    return CommandBindingHelper.Command(ref _moveToToday, SR.GetString("CalendarCommands.MoveToToday"), "MoveToToday", typeof(CalendarCommands));
                }
                return _moveToToday;
            }
        }

        /// <summary>
        /// Clear selections.
        /// </summary>
        public static RoutedUICommand Clear
        {
            get
            {
                if (null == _clear)
                {
                    // This Clear is held in a field separate from the Clear in
                    // FieldsEditingCommands, with the same name but a different owner type.
                    return CommandBindingHelper.Command(ref _clear, SR.GetString("CalendarCommands.Clear"), "Clear", typeof(CalendarCommands));
                }
                return _clear;
            }
        }
    }
}
