/*
 * Shared routed commands for adding, inserting, deleting and reordering items; views binding them
 * supply the handlers.
 */
using System.Windows.Input;

namespace ReportDesign.Views
{
    internal class GroupEditCommands
    {
        public GroupEditCommands()
        {
        }

        public static RoutedCommand Add = new RoutedCommand();

        public static RoutedCommand Insert = new RoutedCommand();

        public static RoutedCommand Delete = new RoutedCommand();

        /// <summary>
        /// Only the two move commands are given a name and owner type.
        /// </summary>
        public static RoutedCommand MoveUp = new RoutedCommand("MoveUp", typeof(GroupEditCommands));

        public static RoutedCommand MoveDown = new RoutedCommand("MoveDown", typeof(GroupEditCommands));
    }
}
