using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using Fast.Grid;
using Fast.Tree;
using Fast.Wpf;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>"Explore" context-menu entry across the suite.
    /// Grids get the entry appended through <c>AugmentContextMenu</c>; trees get
    /// a bound popup menu through <see cref="AttachTree"/>.
    /// The entry stays visible and is disabled while no location resolves.</summary>
    internal static class ExploreContextMenu
    {
        public static void Attach(GridControl grid, Func<string> currentPath)
        {
            // The handler already on the grid is captured so its entries stay ahead of the Explore
            // entry, and several attachments chain instead of replacing each other.
            var previous = grid.AugmentContextMenu;
            grid.AugmentContextMenu = (builder, g) =>
            {
                previous?.Invoke(builder, g);
                AddExplore(builder, currentPath, separator: true);
            };
        }

        /// <summary>Explore entry on a Fast tree. Builds a popup menu holding the
        /// entry, binds it to the tree and clears the tree's explicit context menu.</summary>
        public static void AttachTree(TreeControl tree, Func<string> currentPath)
        {
            var menu = PopupMenu.Build(builder => AddExplore(builder, currentPath, separator: false));
            menu.BindContext(tree);
            // Clearing the explicit context menu leaves the bound popup as the tree's only menu.
            tree.ContextMenu = null;
        }

        /// <summary>Null when no usable location (or nothing resolvable).</summary>
        internal static string ResolveExistingPath(string? path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            // An existing file or folder is returned as given; otherwise the nearest parent folder
            // is used, so a deleted file still opens its folder.
            if (Directory.Exists(path) || File.Exists(path)) return path;
            var parent = Path.GetDirectoryName(path);
            return !string.IsNullOrEmpty(parent) && Directory.Exists(parent) ? parent : null;
        }

        /// <summary>Reveals a file (or opens a folder) in Windows Explorer.</summary>
        internal static void Open(string path)
        {
            var resolved = ResolveExistingPath(path);
            if (resolved == null) return;
            // A file is revealed with /select and highlighted in its folder, while a folder is
            // opened directly. Quotes keep paths with spaces intact.
            var args = File.Exists(resolved) ? $"/select,\"{resolved}\"" : $"\"{resolved}\"";
            Process.Start(new ProcessStartInfo("explorer.exe", args) { UseShellExecute = true });
        }

        private static void AddExplore(PopupMenu.Builder builder, Func<string> currentPath, bool separator)
        {
            if (separator) builder.AddSeparator();
            // The enable check asks for the current path again each time the menu is shown, so the
            // entry tracks selection changes.
            builder.Add("Explore", () => Open(currentPath()), "Dialog.Explore", "\uE8B7", null,
                Color.FromRgb(14, 165, 233), null, false, true,
                () => ResolveExistingPath(currentPath()) != null, null);
        }
    }
}
