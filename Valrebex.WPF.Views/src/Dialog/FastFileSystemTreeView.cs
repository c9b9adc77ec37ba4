using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Fast.Tree;
using Fast.Tree.FileSystem;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Dialog
{
    /// <summary>
    /// Wraps a Fast TreeControl over the file system and exposes a single selected path, kept in
    /// sync both ways with the tree selection.
    /// </summary>
    public sealed class FastFileSystemTreeView : UserControl
    {
        private readonly TreeControl _tree;
        private readonly FileSystemTreeSource _source;
        private string _selectedPath;
        /// <summary>
        /// True while a programmatic expand-and-select runs, so the resulting selection change is
        /// not reported as a user selection.
        /// </summary>
        private bool _suppressSelectionEvent;

        public FastFileSystemTreeView()
        {
            _source = new FileSystemTreeSource();

            // FastAppServices.Initialize is a WPF operation (it calls
            // PropertyMetadata.AddOwner) so it MUST run on the WPF Dispatcher thread. Callers such
            // as JobDialog/SendCopyDialog construct this on a background thread, so marshal it to
            // the UI thread before creating/attaching the Fast control. A no-op if already on the
            // UI thread.
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() => FastAppServices.Initialize());
            }
            else
            {
                FastAppServices.Initialize();
            }

            _tree = FastAppServices.Attach(new TreeControl
            {
                ShowHeaders = false,
                TreeColumnWidth = 360
            });
            _tree.Model.LoadChildrenAsync = _source.LoadChildrenAsync;
            _tree.Selection.SelectionChanged += OnTreeSelectionChanged;
            ExploreContextMenu.AttachTree(_tree, CurrentNodePath);
            Content = _tree;
        }

        /// <summary>
        /// Path of the row under the mouse, used by the Explore context menu. Falls back
        /// to the currently selected path when no node is hovered.
        /// </summary>
        private string CurrentNodePath()
        {
            // An empty or null hovered path falls through to the selected path, which may itself
            // be null.
            string hovered = FileSystemTreeSource.GetPath(_tree.CurrentNode);
            if (!string.IsNullOrEmpty(hovered)) return hovered;
            return _selectedPath;
        }

        public string RootPath
        {
            get => _source.RootPath;
            set => _source.SetRootPath(value);
        }

        public string SelectedPath
        {
            get => _selectedPath;
            set
            {
                // Setting the same path does nothing, so no reload or event happens.
                if (_selectedPath == value)
                    return;

                _selectedPath = value;
                // Fire-and-forget; SelectedPathChanged is raised right away, before the tree has
                // finished expanding to the path.
                _ = ExpandAndSelectAsync(_selectedPath);
                SelectedPathChanged?.Invoke(this, _selectedPath);
            }
        }

        public event EventHandler<string> SelectedPathChanged;

        public void RefreshItems()
        {
            // Rebuilding roots drops expansion state, so the current selection is expanded and
            // selected again afterwards.
            _tree.Model.SetRoots(_source.BuildRoots());
            if (!string.IsNullOrWhiteSpace(_selectedPath))
                _ = ExpandAndSelectAsync(_selectedPath);
        }

        private void OnTreeSelectionChanged()
        {
            if (_suppressSelectionEvent)
                return;

            var selectedPath = FileSystemTreeSource.GetPath(_tree.CurrentNode);
            if (string.IsNullOrEmpty(selectedPath))
                return;

            // Ignoring an unchanged path avoids raising the event and republishing twice for one
            // selection.
            if (_selectedPath == selectedPath)
                return;

            _selectedPath = selectedPath;
            SelectedPathChanged?.Invoke(this, _selectedPath);
            FastSurfaceSelection.PublishTree(Window.GetWindow(this), _tree, "FastFileSystemTreeView", "FastFileSystemTreeView");
        }

        private async Task ExpandAndSelectAsync(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;

            _suppressSelectionEvent = true;
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, which setting the tree selection
                // and clearing the flag require.
                int? nodeIndex = await _source.ExpandPathAsync(_tree.Model, path).ConfigureAwait(true);
                // A null index means the path was not found in the tree; the selection is left
                // unchanged.
                if (nodeIndex != null)
                    _tree.Selection.SetCurrent(nodeIndex.Value);
            }
            finally
            {
                // Cleared in finally so a failed expansion does not leave user selection events
                // permanently suppressed.
                _suppressSelectionEvent = false;
            }
        }
    }
}
