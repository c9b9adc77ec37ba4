/*
 * Defines shared routed command objects as static fields; WPF command bindings and command sources
 * match these commands by object identity.
 */
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal static class TabStripCommands
    {
        public static ICommand ScrollLeft = new RoutedCommand();
        public static ICommand ScrollRight = new RoutedCommand();
        public static ICommand ScrollFirst = new RoutedCommand();
        public static ICommand ScrollLast = new RoutedCommand();
        public static ICommand NewSheet = new RoutedCommand();
        public static ICommand ActiveMoreLeftSheet = new RoutedCommand();
        public static ICommand ActiveMoreRightSheet = new RoutedCommand();

        /// <summary>
        /// Typed as RoutedCommand rather than ICommand, so callers can use members such as
        /// Execute(parameter, target) without a cast.
        /// </summary>
        public static RoutedCommand ActiveSheet = new RoutedCommand();
    }
}
