/*
 * Handles the pin and unpin commands for files and folders shown in the recent lists, moving each
 * entry between a recent list and a pinned list held in the shared EditingContext.Instance.Items
 * store. Each Execute handler reads a path from the command parameter and stops if it is null or
 * the relevant list is at its limit; otherwise it removes the entry from one list and then inserts
 * it into the other. The static helpers build RecentFileInfo or RecentPlaceInfo entries from
 * FileInfo and DirectoryInfo, and most are internal so other code can call them. Every CanExecute
 * handler enables its command unconditionally.
 */
using System.Windows;
using System.Windows.Controls;
using ReportDesign.Items;
using ReportDesign.Models;
using System.Windows.Input;
using System.IO;

namespace ReportDesign.Views;

internal class RecentFileHelper
{
    /// <summary>
    /// All four CanExecute handlers return true whatever the parameter, so the Execute handlers
    /// must do their own null and size checks.
    /// </summary>
    public void OnCanExecutePinnedCurrentFile(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    public void OnExecutePinnedCurrentFile(object sender, ExecutedRoutedEventArgs e)
    {
        string filepath = null;
        if (e.Parameter != null)
        {
            filepath = e.Parameter.ToString();
        }

        // Pinning is refused once the pinned file list already holds ten or more entries, and the
        // file stays in the recent list untouched. For example, with 10 pinned files the command
        // does nothing.
        if (filepath == null || EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.RecentFiles.Count >= 10)
        {
            return;
        }

        // Removal runs before insertion so the path does not end up in both the recent list and
        // the pinned list.
        DeleteCurrentFileInfo(filepath);
        InsertPinnedFileInfo(filepath);
    }

    public void OnCanExecuteUnpinnedCurrentFile(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    public void OnExecuteUnpinnedCurrentFile(object sender, ExecutedRoutedEventArgs e)
    {
        string filepath = null;
        if (e.Parameter != null)
        {
            filepath = e.Parameter.ToString();
        }
        if (filepath == null)
        {
            return;
        }
        // Unpinning a file is never refused for size. When the recent file list already has ten
        // entries, its last entry is dropped first to make room for the unpinned file.
        if (EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.RecentFiles.Count >= 10)
        {
            DeleteLastFileInfo();
        }

        DeletePinnedFileInfo(filepath);
        InsertLatestRecentInfo(filepath);
    }

    public void OnCanExecutePinnedCurrentPlace(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    public void OnExecutePinnedCurrentPlace(object sender, ExecutedRoutedEventArgs e)
    {
        string filepath = null;
        if (e.Parameter != null)
        {
            filepath = e.Parameter.ToString();
        }
        if (filepath == null)
        {
            return;
        }
        // Pinning a folder is refused once ten or more folders are pinned.
        if (EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.RecentPlaceInfos.Count >= 10)
        {
            return;
        }

        DeleteRecentPlaceInfo(filepath);
        InsertPinnedPlaceInfo(filepath);
    }

    public void OnCanExecuteUnpinnedCurrentPlace(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    public void OnExecuteUnpinnedCurrentPlace(object sender, ExecutedRoutedEventArgs e)
    {
        string filepath = null;
        if (e.Parameter != null)
        {
            filepath = e.Parameter.ToString();
        }
        if (filepath == null)
        {
            return;
        }
        // Here a full recent place list stops the unpin and evicts nothing, so the folder stays
        // pinned.
        if (EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.RecentPlaceInfos.Count >= 10)
        {
            return;
        }

        DeletePinnedPlaceInfo(filepath);
        InsertLatestRecentPlaceInfo(filepath);
    }


    /// <summary>
    /// 全体から削除
    /// </summary>
    /// <param name="fullName"></param>
    internal static void DeleteCurrentRecentInfo(string fullName)
    {
        if (fullName == null)
        {
            return;
        }
        // FileInfo.DirectoryName is null for a drive-root path; in that case only the file entry
        // is removed.
        var fileInfo = new FileInfo(fullName);
        if (fileInfo.DirectoryName != null)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(fileInfo.DirectoryName);
            // The folder leaves the recent place list only when it no longer exists on disk. The
            // file entry is removed in every non-null case.
            if (!directoryInfo.Exists)
            {
                EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.DeleteCurrent(directoryInfo.FullName);
            }
        }
        EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.DeleteCurrent(fullName);
    }

    /// <summary>
    /// 最近開いたファイルリストから削除
    /// </summary>
    /// <param name="fullName"></param>
    private static void DeleteCurrentFileInfo(string fullName)
    {
        if (fullName == null)
        {
            return;
        }
        EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.DeleteCurrent(fullName);
    }

    /// <summary>
    /// 最後を削除
    /// </summary>
    private static void DeleteLastFileInfo()
    {
        // The unpin file handler calls this only when the recent file list holds ten or more
        // entries.
        EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.DeleteLast();
    }

    /// <summary>
    /// 固定ファイルリストから削除
    /// </summary>
    /// <param name="fullName"></param>
    internal static void DeletePinnedFileInfo(string fullName)
    {
        if (fullName == null)
        {
            return;
        }
        EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.DeleteCurrent(fullName);
    }

    /// <summary>
    /// 固定ファイルへ移動(上に新規挿入・先頭)
    /// </summary>
    /// <param name="fullName"></param>
    internal static void InsertPinnedFileInfo(string fullName)
    {
        if (fullName == null)
        {
            return;
        }
        // FileInfo does not need the file to exist. Name and DirectoryName are split from the path
        // string, and FullName is the absolute path.
        FileInfo fileInfo = new FileInfo(fullName);
        Image image = OpenSaveFileHelper.GetImageFormPath(fullName);
        EditingContext.Instance.Items.GetValue<CurrentPinnedFile>().PinnedFile.Insert(new RecentFileInfo(fileInfo.Name, fileInfo.FullName, fileInfo.DirectoryName, image));
    }

    /// <summary>
    /// 最近開いたファイル一覧に移動
    /// </summary>
    /// <param name="fullName"></param>
    internal static void InsertLatestRecentInfo(string fullName)
    {
        if (fullName == null)
        {
            return;
        }
        FileInfo fileInfo = new FileInfo(fullName);
        Image image = OpenSaveFileHelper.GetImageFormPath(fullName);
        var recentFileInfo = new RecentFileInfo(fileInfo.Name, fileInfo.FullName, fileInfo.DirectoryName, image);
        EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.Insert(recentFileInfo);
    }

    /// <summary>
    /// 最近開いたファイル一覧と場所一覧に移動
    /// </summary>
    /// <param name="fullName"></param>
    internal static void InsertLatestRecentInfoAndPlace(string fullName)
    {
        if (fullName == null)
        {
            return;
        }
        FileInfo fileInfo = new FileInfo(fullName);
        // A drive-root path has no DirectoryName. This check comes before any insert, so nothing
        // is recorded for such a path, not even the file entry.
        if (fileInfo.DirectoryName == null)
        {
            return;
        }
        DirectoryInfo directoryInfo = new DirectoryInfo(fileInfo.DirectoryName);
        Image image = OpenSaveFileHelper.GetImageFormPath(fullName);
        var recentFileInfo = new RecentFileInfo(fileInfo.Name, fileInfo.FullName, fileInfo.DirectoryName, image);
        // The file goes into the recent file list before the folder check, so the file is recorded
        // even when its folder is already pinned.
        EditingContext.Instance.Items.GetValue<CurrentRecentFile>().RecentFile.Insert(recentFileInfo);
        RecentPlaceInfo recentPlaceInfo = new RecentPlaceInfo(directoryInfo.Name, directoryInfo.FullName);
        PinnedRecentPlace pinnedRecentPlace = EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace;
        bool isPinned = false;
        foreach (RecentPlaceInfo item in pinnedRecentPlace.RecentPlaceInfos)
        {
            // DirectoryPath is compared with the string == operator, which is an exact,
            // case-sensitive match against each pinned folder.
            if (item.DirectoryPath == recentPlaceInfo.DirectoryPath)
            {
                isPinned = true;
                break;
            }
        }
        if (isPinned)
        {
            // An already pinned folder is not added to recent places as well, so the folder
            // appears in only one of the two lists.
            return;
        }
        EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.Insert(recentPlaceInfo);
    }

    /// <summary>
    /// 最近の場所一覧から削除
    /// </summary>
    /// <param name="folderFullName"></param>
    internal static void DeleteRecentPlaceInfo(string folderFullName)
    {
        if (folderFullName == null)
        {
            return;
        }
        EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.DeleteCurrent(folderFullName);
    }

    /// <summary>
    /// 固定の場所一覧へ移動
    /// </summary>
    /// <param name="folderFullName"></param>
    internal static void InsertPinnedPlaceInfo(string folderFullName)
    {
        if (folderFullName == null)
        {
            return;
        }
        // Name supplies the last folder segment and FullName the absolute path for the new pinned
        // entry.
        DirectoryInfo directoryInfo = new DirectoryInfo(folderFullName);
        EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.Insert(new RecentPlaceInfo(directoryInfo.Name, directoryInfo.FullName));
    }

    /// <summary>
    /// 固定の場所一覧から削除
    /// </summary>
    /// <param name="folderFullName"></param>
    internal static void DeletePinnedPlaceInfo(string folderFullName)
    {
        if (folderFullName == null)
        {
            return;
        }
        // The unpin place handler calls this before InsertLatestRecentPlaceInfo, so the folder
        // leaves the pinned list before it is added back to recent places.
        EditingContext.Instance.Items.GetValue<CurrentPinnedPlace>().PinnedPlace.DeleteCurrent(folderFullName);
    }

    /// <summary>
    /// 最近場所リストへ移動
    /// </summary>
    /// <param name="folderFullName"></param>
    internal static void InsertLatestRecentPlaceInfo(string folderFullName)
    {
        if (folderFullName == null)
        {
            return;
        }
        DirectoryInfo directoryInfo = new DirectoryInfo(folderFullName);
        var recentPlaceInfo = new RecentPlaceInfo(directoryInfo.Name, directoryInfo.FullName);
        // DirectoryInfo does not need the folder to exist, so any non-null path produces an entry.
        EditingContext.Instance.Items.GetValue<CurrentRecentPlace>().RecentPlace.Insert(recentPlaceInfo);
    }
}
