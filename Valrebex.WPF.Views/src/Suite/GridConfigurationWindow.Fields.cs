/*
 * Reacts to changes in the app-wide surface selection. Grid surfaces inside this window are
 * ignored. If the change still points at the bound view or surface, the editor refreshes in place.
 * Otherwise the current edits are applied and the window reloads for the new view.
 */
using System.Windows;
using System.Windows.Media;
using Fast.Chart;
using Fast.Flow;

namespace Valrebex.WPF.Views.Suite;

public partial class GridConfigurationWindow
{
    private void OnSelectionChanged()
    {
        // The gate stays above zero from the start of LoadFromSelection until its idle callback
        // runs.
        if (_loading || _selectionGate > 0)
            return;
        if (IsSurfaceInsideThisWindow())
            return;

        // The same view means the same class (ordinal) and the same user name (ignoring case) on a
        // grid surface. The same surface instance also counts, even if the names changed.
        var boundMatch = string.Equals(_boundViewClass, FastSurfaceSelection.ViewClassName, StringComparison.Ordinal)
                         && string.Equals(_boundViewUser, FastSurfaceSelection.ViewUserName,
                             StringComparison.OrdinalIgnoreCase)
                         && FastSurfaceSelection.Kind == FastSurfaceKind.Grid;
        var surfaceMatch = ReferenceEquals(_boundSurface, FastSurfaceSelection.ActiveSurface)
                           && FastSurfaceSelection.Kind == FastSurfaceKind.Grid;
        if (boundMatch || surfaceMatch)
        {
            _boundViewClass = FastSurfaceSelection.ViewClassName;
            _boundViewUser = FastSurfaceSelection.ViewUserName;
            _boundSurface = FastSurfaceSelection.ActiveSurface;
            RefreshBoundViewChrome();
            SelectActiveFieldFromSurfaceQuiet();
            SelectEditorTabForActiveField(true);
            RefreshFieldValues(true);
            return;
        }

        // Tab choices are saved before the reload so LoadFromSelection can restore them.
        CaptureSessionEditorTabs();
        _liveApplyQueued = false;
        ApplyCurrent();
        LoadFromSelection();
    }

    /// <summary>
    /// True if this window is the active one, or if the active surface has this window among its
    /// visual ancestors.
    /// </summary>
    private bool IsSurfaceInsideThisWindow()
    {
        if (ReferenceEquals(FastSurfaceSelection.ActiveWindow, this))
            return true;
        if (FastSurfaceSelection.ActiveSurface is not { } surface)
            return false;
        for (DependencyObject? walk = surface; walk != null; walk = VisualTreeHelper.GetParent(walk))
        {
            if (ReferenceEquals(walk, this))
                return true;
        }

        return false;
    }
}
