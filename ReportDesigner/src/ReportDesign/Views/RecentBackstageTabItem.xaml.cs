/*
 * Drives a backstage panel with four lists: pinned files, recent files, pinned places and recent
 * places. The list data lives in stores read from EditingContext.Instance.Items. Each handler
 * changes a store, either through RecentFileHelper or directly, and then re-evaluates which
 * separator lines are visible from the new store counts. It then queues a focus change at
 * Background dispatcher priority. Focus helpers search the visual tree depth-first, and
 * RecentNavigateButton is shown and focused when nothing else can take focus.
 */
using ReportDesign.Common;
using ReportDesign.Controls;
using ReportDesign.Items;
using ReportDesign.Models;
using ReportDesign.Services;
using ReportDesign.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ReportDesign.Views;

[DesignTimeVisible(false)]
internal partial class RecentBackstageTabItem : UserControl
{
    public static string Open
    {
        // Each read looks up the localized text again; the ! only silences the nullable warning
        // and does not guard against a missing resource.
        get { return ResourceHelper.GetString("Ribbon_File_Recent_ContextMenu_Open")!; }
    }

    public static string PinnedToList
    {
        get { return ResourceHelper.GetString("Ribbon_File_Recent_ContextMenu_PinnedToList")!; }
    }

    public static string UnpinFromList
    {
        get { return ResourceHelper.GetString("Ribbon_File_Recent_ContextMenu_UnpinFromList")!; }
    }

    public static string RemoveFromList
    {
        get { return ResourceHelper.GetString("Ribbon_File_Recent_ContextMenu_RemoveFromList")!; }
    }

    public static string ClearAll
    {
        get { return ResourceHelper.GetString("Ribbon_File_Recent_ContextMenu_ClearAll")!; }
    }

    /// <summary>
    /// Null whenever DataContext is not a RibbonViewModel, for example before the constructor
    /// assigns it.
    /// </summary>
    private RibbonViewModel? CurrentRibbonViewModel => DataContext as RibbonViewModel;

    public RecentBackstageTabItem()
    {
        InitializeComponent();
        InitializeResources();
        // The pinned separator lines are made visible here only when their stores already hold
        // entries; otherwise their visibility is left as it is.
        if (EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.RecentFiles.Count > 0)
            PinnedRecentFilesLine.Visibility = Visibility.Visible;

        if (EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.RecentPlaceInfos.Count > 0)
            PinnedRecentPlacesLine.Visibility = Visibility.Visible;

        // The ! asserts the main window is a MainWindow; if the cast yields null, reading
        // RibbonViewModel throws a NullReferenceException.
        DataContext = (EditingContext.Instance.Items.GetValue<AppMainWindow>().MainWindow as MainWindow)!.RibbonViewModel;
    }

    private void OpenFromPinned_Click(object sender, RoutedEventArgs e)
    {
        SelectedHomeTab();
        // The button's Tag carries the path; if Tag is not a string, path is null and is passed on
        // unchanged.
        string? path = (sender as Fluent.Button)!.Tag as string;
        // Differs from Open_Click only in the extra true argument.
        OpenSaveFileHelper.Instance.OnExecuteOpen(path, true);
    }

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        SelectedHomeTab();
        string? path = (sender as Fluent.Button)!.Tag as string;
        OpenSaveFileHelper.Instance.OnExecuteOpen(path);
    }

    private void OpenDirectoryFromPinned_Click(object sender, RoutedEventArgs e)
    {
        SelectedHomeTab();
        string? path = (sender as Fluent.Button)!.Tag as string;
        OpenSaveFileHelper.Instance.OpenDirectory(path, true);
        (EditingContext.Instance.Items.GetValue<AppMainWindow>().MainWindow as MainWindow)!.UpdateFileChanged();
    }

    private void OpenDirectory_Click(object sender, RoutedEventArgs e)
    {
        SelectedHomeTab();
        string? path = (sender as Fluent.Button)!.Tag as string;
        OpenSaveFileHelper.Instance.OpenDirectory(path);
        (EditingContext.Instance.Items.GetValue<AppMainWindow>().MainWindow as MainWindow)!.UpdateFileChanged();
    }

    private void UnpinnedCurrentFile_Click(object sender, RoutedEventArgs e)
    {
        string? path = (sender as Fluent.Button)!.Tag as string;
        // The ! asserts a non-null Tag string before the path enters the unpin routine.
        UnpinnedRecentFile(path!);
    }

    private void ContextMenuUnpinnedFile_Click(object sender, RoutedEventArgs e)
    {
        // The context menu item's DataContext is the bound RecentFileInfo, so the path comes from
        // the model rather than a Tag.
        string path = ((sender as MenuItem)!.DataContext as RecentFileInfo)!.FilePath!;
        UnpinnedRecentFile(path);
    }

    private void UnpinnedRecentFile(string filePath)
    {
        // The store is updated before the line checks, because those checks read the store counts
        // to decide visibility.
        RecentFileHelper.DeletePinnedFileInfo(filePath!);
        RecentFileHelper.InsertLatestRecentInfo(filePath!);
        // Hides the pinned line if this was the last pinned file, then shows the recent line if
        // the recent store now has entries or the pinned store is empty.
        CheckHiddenPinnedRecentFilesLine();
        CheckShowUnPinnedRecentFilesLine();

        // Deferred to Background priority so the list has time to create a button for the moved
        // entry before SetButtonFocus searches for it; if none matches, the first focusable
        // control in RecentFileGrid gets focus.
        Dispatcher.BeginInvoke(() => { SetFocusOnRecentFile(UnPinnedRecentFiles, filePath!, RecentFileGrid); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void PinnedCurrentFile_Click(object sender, RoutedEventArgs e)
    {
        string? path = (sender as Fluent.Button)!.Tag as string;
        PinnedRecentFile(path!);
    }

    private void ContextMenuPinnedFile_Click(object sender, RoutedEventArgs e)
    {
        string path = ((sender as MenuItem)!.DataContext as RecentFileInfo)!.FilePath!;

        PinnedRecentFile(path);
    }

    private void PinnedRecentFile(string path)
    {
        // Mirror of UnpinnedRecentFile: the entry leaves the recent store and joins the pinned
        // store, then the lines and focus follow the pinned list.
        RecentFileHelper.DeleteCurrentRecentInfo(path);
        RecentFileHelper.InsertPinnedFileInfo(path);
        CheckShowPinnedRecentFilesLine();
        CheckHiddenUnPinnedRecentFilesLine();

        Dispatcher.BeginInvoke(() => { SetFocusOnRecentFile(PinnedRecentFiles, path, RecentFileGrid); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void UnpinnedCurrentPlace_Click(object sender, RoutedEventArgs e)
    {
        string? path = (sender as Fluent.Button)!.Tag as string;
        UnpinnedPlace(path!);
    }

    private void ContextMenuUnpinnedPlace_Click(object sender, RoutedEventArgs e)
    {
        string folderPath = ((sender as MenuItem)!.DataContext as RecentPlaceInfo)!.DirectoryPath!;

        UnpinnedPlace(folderPath);
    }

    private void UnpinnedPlace(string folderPath)
    {
        // Same sequence as the file version, using the place stores and the place separator lines.
        RecentFileHelper.DeletePinnedPlaceInfo(folderPath);
        RecentFileHelper.InsertLatestRecentPlaceInfo(folderPath);
        CheckHiddenPinnedRecentPlacesLine();
        CheckShowUnPinnedRecentPlacesLine();
        // SetFocusOnRecentFile also serves places, since it matches any Fluent.Button whose Tag
        // string equals the given path.
        Dispatcher.BeginInvoke(() => { SetFocusOnRecentFile(UnPinnedRecentPlaces, folderPath, RecentFileGrid); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void PinnedCurrentPlace_Click(object sender, RoutedEventArgs e)
    {
        string? path = (sender as Fluent.Button)!.Tag as string;
        PinnedPlace(path!);
    }

    private void ContextMenuPinnedPlace_Click(object sender, RoutedEventArgs e)
    {
        string folderPath = ((sender as MenuItem)!.DataContext as RecentPlaceInfo)!.DirectoryPath!;

        PinnedPlace(folderPath);
    }

    private void PinnedPlace(string folderPath)
    {
        // Removes the place from the recent-place store before adding it to the pinned-place
        // store, so it is not listed twice.
        RecentFileHelper.DeleteRecentPlaceInfo(folderPath);
        RecentFileHelper.InsertPinnedPlaceInfo(folderPath);
        CheckShowPinnedRecentPlacesLine();
        CheckHiddenUnPinnedRecentPlacesLine();
        Dispatcher.BeginInvoke(() => { SetFocusOnRecentFile(PinnedRecentPlaces, folderPath, RecentFileGrid); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ContextMenuOpenPinnedFile_Click(object sender, RoutedEventArgs e)
    {
        SelectedHomeTab();
        var info = (MenuItem)sender;
        RecentFileInfo pinnedInfo = (info.DataContext as RecentFileInfo)!;
        // Differs from ContextMenuOpenRecentFile_Click only in the third argument, which is true
        // here.
        OpenSaveFileHelper.Instance.OpenFile(pinnedInfo.FilePath, false, true, false, false);
    }

    private void ContextMenuRemovePinnedFile_Click(object sender, RoutedEventArgs e)
    {
        var info = ((MenuItem)sender).DataContext as RecentFileInfo;
        // Deletes the entry straight from the pinned store without passing it to the recent list,
        // unlike the unpin routine.
        EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.DeleteCurrent(info!.FilePath!);
        CheckHiddenPinnedRecentFilesLine();
        CheckShowUnPinnedRecentFilesLine();

        // Focus goes to the first focusable control left in the pinned list, else anywhere in
        // RecentFileGrid, else to the navigate button.
        Dispatcher.BeginInvoke(() => { SetFocusAfterRemoveOnRecentPanel(PinnedRecentFiles); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ContextMenuClearPinnedFile_Click(object sender, RoutedEventArgs e)
    {
        var info = ((MenuItem)sender).DataContext;
        EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.Clear();
        // Collapsed unconditionally because the pinned store was just emptied, so no count check
        // is needed.
        PinnedRecentFilesLine.Visibility = Visibility.Collapsed;
        CheckShowUnPinnedRecentFilesLine();

        Dispatcher.BeginInvoke(() => { SetFocusAfterClearOnRecentPanel(); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ContextMenuOpenRecentFile_Click(object sender, RoutedEventArgs e)
    {
        SelectedHomeTab();
        var info = (MenuItem)sender;
        RecentFileInfo recentFileInfo = (info.DataContext as RecentFileInfo)!;
        OpenSaveFileHelper.Instance.OpenFile(recentFileInfo.FilePath, false, false, false, false);
    }

    private void ContextMenuRemoveRecentFile_Click(object sender, RoutedEventArgs e)
    {
        var info = ((MenuItem)sender).DataContext as RecentFileInfo;
        // Only the recent-file line needs re-checking because the pinned store is untouched.
        EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.DeleteCurrent(info!.FilePath!);
        CheckHiddenUnPinnedRecentFilesLine();

        Dispatcher.BeginInvoke(() => { SetFocusAfterRemoveOnRecentPanel(UnPinnedRecentFiles); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ContextMenuClearRecentFile_Click(object sender, RoutedEventArgs e)
    {
        var info = ((MenuItem)sender).DataContext;
        EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.Clear();
        CheckHiddenUnPinnedRecentFilesLine();

        Dispatcher.BeginInvoke(() => { SetFocusAfterClearOnRecentPanel(); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ContextMenuOpenPinnedPlace_Click(object sender, RoutedEventArgs e)
    {
        SelectedHomeTab();
        var info = (MenuItem)sender;
        RecentPlaceInfo pinnedInfo = (info.DataContext as RecentPlaceInfo)!;
        // Passes true, as the pinned-file open handlers do; the recent-place open omits it.
        OpenSaveFileHelper.Instance.OpenDirectory(pinnedInfo!.DirectoryPath, true);
    }

    private void ContextMenuRemovePinnedPlace_Click(object sender, RoutedEventArgs e)
    {
        var info = ((MenuItem)sender).DataContext as RecentPlaceInfo;
        EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.DeleteCurrent(info!.DirectoryPath!);
        CheckHiddenPinnedRecentPlacesLine();
        CheckShowUnPinnedRecentPlacesLine();

        Dispatcher.BeginInvoke(() => { SetFocusAfterRemoveOnRecentPanel(PinnedRecentPlaces); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ContextMenuClearPinnedPlaces_Click(object sender, RoutedEventArgs e)
    {
        // Same as clearing pinned files, applied to the pinned-place store and its separator line.
        EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.Clear();
        PinnedRecentPlacesLine.Visibility = Visibility.Collapsed;
        CheckShowUnPinnedRecentPlacesLine();

        Dispatcher.BeginInvoke(() => { SetFocusAfterClearOnRecentPanel(); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ContextMenuOpenRecentPlace_Click(object sender, RoutedEventArgs e)
    {
        SelectedHomeTab();
        var info = (MenuItem)sender;
        RecentPlaceInfo recentPlaceInfo = (info.DataContext as RecentPlaceInfo)!;
        OpenSaveFileHelper.Instance.OpenDirectory(recentPlaceInfo.DirectoryPath);
    }

    private void ContextMenuRemoveCurrentPlace_Click(object sender, RoutedEventArgs e)
    {
        var info = ((MenuItem)sender).DataContext as RecentPlaceInfo;
        // Only the recent-place line is re-checked because the pinned-place store is untouched.
        EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.DeleteCurrent(info!.DirectoryPath!);
        CheckHiddenUnPinnedRecentPlacesLine();

        Dispatcher.BeginInvoke(() => { SetFocusAfterRemoveOnRecentPanel(UnPinnedRecentPlaces); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ContextMenuClearRecentPlaces_Click(object sender, RoutedEventArgs e)
    {
        EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.Clear();
        CheckHiddenUnPinnedRecentPlacesLine();

        Dispatcher.BeginInvoke(() => { SetFocusAfterClearOnRecentPanel(); },
            System.Windows.Threading.DispatcherPriority.Background);
    }

    private void InitializeResources()
    {
        // Label texts are set in code from localized resources when the control is constructed.
        labelRecentFiles.Content = ResourceHelper.GetString("Ribbon_File_Recent_RecentDocuments");
        labelRecentPlaces.Content = ResourceHelper.GetString("Ribbon_File_Recent_RecentPlaces");
    }

    /// <summary>
    /// Picks the initial focus when the panel appears: the first focusable control in
    /// RecentFileGrid if any of the four lists has items, otherwise the navigate button.
    /// </summary>
    public void InitializeOnShown()
    {
        if (PinnedRecentFiles.Items.Count > 0 || UnPinnedRecentFiles.Items.Count > 0 ||
            PinnedRecentPlaces.Items.Count > 0 || UnPinnedRecentPlaces.Items.Count > 0)
        {
            RecentNavigateButton.Visibility = Visibility.Collapsed;
            // Deferred so the item containers exist before the tree is searched for something
            // focusable.
            Dispatcher.BeginInvoke(() => FocusChild(RecentFileGrid), System.Windows.Threading.DispatcherPriority.Background);
        }
        else
        {
            RecentNavigateButton.Visibility = Visibility.Visible;
            RecentNavigateButton.Dispatcher.BeginInvoke(() => RecentNavigateButton.Focus(),
                System.Windows.Threading.DispatcherPriority.Background);
        }
    }

    private void SelectedHomeTab()
    {
        // Switches the ribbon back to the Home tab before any open action runs.
        EditingContext.Instance.Services.GetRequiredService<IRibbonService>().ActivateHomeRibbon();
    }

    private void SetFocusOnRecentFile(ItemsControl files, string filePath, Grid rootGrid)
    {
        // Falls back to the first focusable control in rootGrid when no button carries the path,
        // for example if the entry was not added.
        if (SetButtonFocus(files, filePath))
            return;
        FocusChild(rootGrid);
    }

    private void SetFocusAfterRemoveOnRecentPanel(DependencyObject dp)
    {
        // Tries the affected list first, then the whole grid; only when neither yields focus is
        // the navigate button revealed.
        if (FocusChild(dp) || FocusChild(RecentFileGrid))
            return;
        RecentNavigateButton.Visibility = Visibility.Visible;
        RecentNavigateButton.Focus();
    }

    private void SetFocusAfterClearOnRecentPanel()
    {
        if (FocusChild(RecentFileGrid))
            return;
        RecentNavigateButton.Visibility = Visibility.Visible;
        RecentNavigateButton.Focus();
    }

    /// <summary>
    /// Depth-first search: each child is tested before its own subtree, and the search stops at the
    /// first Fluent.Button whose Tag.ToString() equals filePath with ordinal, case-sensitive
    /// comparison. It returns true once Focus is called, whatever Focus returns. For example, with
    /// two list buttons tagged "a.rdl" and "b.rdl", searching for "b.rdl" skips the first button's
    /// subtree and focuses the second.
    /// </summary>
    private bool SetButtonFocus(DependencyObject dObject, string filePath)
    {
        int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(dObject);
        if (count > 0)
        {
            for (var i = 0; i < count; i++)
            {
                var childObject = System.Windows.Media.VisualTreeHelper.GetChild(dObject, i);
                if (childObject is Fluent.Button button
                    && button?.Tag!.ToString() == filePath)
                {
                    button.Focus();
                    return true;
                }
                else if (SetButtonFocus(childObject, filePath))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check focusable items on the visual tree and set keyboard focus on first one.
    /// </summary>
    /// <param name="parent">line to check</param>
    /// <returns>False: No focusable element</returns>
    public static bool FocusChild(DependencyObject parent)
    {
        // Returns the result of Focus on the first eligible control. If that Focus call returns
        // false, the method returns false at once without trying its siblings, and the caller
        // moves on to the next branch.
        if (parent == null) return false;

        int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);

            if (child != null)
            {
                // Eligibility checks only the control's own Visibility, not its ancestors'. A
                // control that fails the test still has its children searched below.
                if (child is Control control && control.IsTabStop && control.Focusable &&
                    control.Visibility == Visibility.Visible)
                {
                    return control.Focus();
                }
            }

            if (FocusChild(child))
                return true;
        }

        return false;
    }

    private void CheckShowPinnedRecentFilesLine()
    {
        // The complement of CheckHiddenPinnedRecentFilesLine: it only ever shows the line and
        // never hides it.
        if (EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.RecentFiles.Count <= 0)
            return;

        PinnedRecentFilesLine.Visibility = Visibility.Visible;
    }

    private void CheckHiddenPinnedRecentFilesLine()
    {
        // Only ever hides the line, and only when the pinned store is empty.
        if (EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.RecentFiles.Count >= 1)
            return;

        PinnedRecentFilesLine.Visibility = Visibility.Collapsed;
    }

    private void CheckHiddenUnPinnedRecentFilesLine()
    {
        // The recent line is hidden only when the recent store is empty and the pinned line is
        // visible. With both stores empty it stays visible, so the panel never loses both lines.
        if (EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.RecentFiles.Count >= 1)
            return;

        if (PinnedRecentFilesLine.Visibility == Visibility.Visible)
            UnPinnedRecentFilesLine.Visibility = Visibility.Collapsed;
    }

    private void CheckShowUnPinnedRecentFilesLine()
    {
        // Shown when there are recent entries or when there are no pinned entries. For example,
        // pinned 0 and recent 0 gives visible, and pinned 2 and recent 0 leaves the visibility
        // unchanged.
        if (EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.RecentFiles.Count > 0 ||
            EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.RecentFiles.Count < 1)
            UnPinnedRecentFilesLine.Visibility = Visibility.Visible;
    }

    private void CheckShowPinnedRecentPlacesLine()
    {
        // Same rules as the pinned-file line, applied to the pinned-place store.
        if (EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.RecentPlaceInfos.Count <= 0)
            return;

        PinnedRecentPlacesLine.Visibility = Visibility.Visible;
    }

    private void CheckHiddenPinnedRecentPlacesLine()
    {
        if (EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.RecentPlaceInfos.Count >= 1)
            return;

        PinnedRecentPlacesLine.Visibility = Visibility.Collapsed;
    }

    private void CheckHiddenUnPinnedRecentPlacesLine()
    {
        // As with files, the recent-place line survives when both place stores are empty.
        if (EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.RecentPlaceInfos.Count >= 1)
            return;

        if (PinnedRecentPlacesLine.Visibility == Visibility.Visible)
            UnPinnedRecentPlacesLine.Visibility = Visibility.Collapsed;
    }

    private void CheckShowUnPinnedRecentPlacesLine()
    {
        // Shows the recent-place line when there are recent places or no pinned places; it never
        // hides it.
        if (EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.RecentPlaceInfos.Count > 0 ||
            EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.RecentPlaceInfos.Count < 1)
            UnPinnedRecentPlacesLine.Visibility = Visibility.Visible;
    }
}
