/*
 * Looks up Spread command objects by member name through reflection and runs them against a given
 * spread. `ResolveSpreadRoutedCommand` checks the spread's runtime type first, then scans every
 * type in that type's assembly, and takes the first static field or property whose value is an
 * `ICommand`. The clipboard getters keep their result in static fields shared by all spreads.
 * `TryExecuteSpreadCommand` walks a list of candidate names and stops at the first command that
 * can execute.
 */
using System.Reflection;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet;

namespace Valrebex.WPF.Views.Report.Designer
{
    /// <summary>Finds and executes Spread's built-in commands by member name for the Report Designer panels.</summary>
    /// <remarks>Commands are looked up on the spread's type first and then on every type of the Spread assembly; the clipboard commands are cached after the first lookup.</remarks>
    internal static class SpreadDesignerUiCommands
    {
        /// <summary>
        /// Values are read with a null target, so only static members return a command; an instance
        /// member with a matching name throws, and the catch in `ReadCommandMember` turns that into
        /// null.
        /// </summary>
        const BindingFlags _anyMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        /// <summary>
        /// A lookup that returns null is not stored, so a failed clipboard lookup runs the full
        /// reflection scan again on the next call.
        /// </summary>
        static ICommand? _clipboardCopyCommand;
        static ICommand? _clipboardCutCommand;
        static ICommand? _clipboardPasteCommand;

        /// <summary>Resolves Spread's clipboard copy command once and caches the result, so each copy does not repeat the reflection lookup.</summary>
        internal static ICommand? GetClipboardCopyCommand(BelnoRex spread)
        {
            return _clipboardCopyCommand ?? (_clipboardCopyCommand = ResolveSpreadRoutedCommand(spread, "ClipboardCopyCommand"));
        }

        internal static ICommand? GetClipboardCutCommand(BelnoRex spread)
        {
            return _clipboardCutCommand ?? (_clipboardCutCommand = ResolveSpreadRoutedCommand(spread, "ClipboardCutCommand"));
        }

        internal static ICommand? GetClipboardPasteCommand(BelnoRex spread)
        {
            return _clipboardPasteCommand ?? (_clipboardPasteCommand = ResolveSpreadRoutedCommand(spread, "ClipboardPasteCommand"));
        }

        /// <summary>
        /// Not cached: each call repeats the lookup, which can scan the whole assembly when the
        /// spread's type lacks the member.
        /// </summary>
        internal static ICommand? GetNamedCommand(BelnoRex spread, string memberName)
        {
            return ResolveSpreadRoutedCommand(spread, memberName);
        }

        /// <summary>
        /// Returns false when no name resolves or none can execute, including for an empty name
        /// list.
        /// </summary>
        internal static bool TryExecuteSpreadCommand(BelnoRex spread, params string[] memberNames)
        {
            foreach (var memberName in memberNames)
            {
                var command = GetNamedCommand(spread, memberName);
                if (command is RoutedCommand routedCommand)
                {
                    // Passing the spread as target makes routing start at that element instead of
                    // at the keyboard focus.
                    if (routedCommand.CanExecute(parameter: null, spread))
                    {
                        routedCommand.Execute(parameter: null, spread);
                        return true;
                    }

                    // A routed command that cannot execute moves on to the next name instead of
                    // falling through to the plain `ICommand` path below.
                    continue;
                }

                if (command?.CanExecute(parameter: null) == true)
                {
                    command.Execute(parameter: null);
                    return true;
                }
            }

            return false;
        }

        static ICommand? ResolveSpreadRoutedCommand(BelnoRex spread, string memberName)
        {
            var direct = ReadCommandMember(spread!.GetType(), memberName);
            if (direct != null)
            {
                return direct;
            }

            // When several types declare the same member name, the order returned by `GetTypes`
            // decides which one wins.
            foreach (var type in spread.GetType().Assembly.GetTypes())
            {
                var command = ReadCommandMember(type, memberName);
                if (command != null)
                {
                    return command;
                }
            }

            return null;
        }

        static ICommand? ReadCommandMember(Type type, string name)
        {
            try
            {
                var field = type.GetField(name, _anyMembers);
                // A field whose value is not an `ICommand` yields null through `as`, so a property
                // of the same name is tried next.
                var command = field?.GetValue(obj: null) as ICommand;
                if (command != null)
                {
                    return command;
                }

                var property = type.GetProperty(name, _anyMembers);
                return property?.GetValue(obj: null) as ICommand;
            }
            catch
            {
                // Any reflection failure, such as an ambiguous match or an instance member read
                // with a null target, counts as not found, so the search continues with the next
                // type.
                return null;
            }
        }
    }
}
