using System.Collections.ObjectModel;
using System.Linq;

namespace ReportDesign.Models
{
	/// <summary>
	/// Manage pinned file list
	/// </summary>
	internal class PinnedRecentFile : RecentFile
	{
		/// <summary>
		/// Insert item in recent list
		/// </summary>
		/// <param name="fileInfo">File</param>
		public override void Insert(RecentFileInfo fileInfo)
		{
			// Make sure current item not exist
			var isExist = false;
			// Paths are compared with ordinal, case-sensitive string equality. A path that is
			// already pinned leaves the list untouched.
			foreach (RecentFileInfo tmpFileInfo in _recentFiles)
			{
				if (tmpFileInfo.FilePath == fileInfo.FilePath)
				{
					isExist = true;
					break;
				}
			}
			if (isExist)
			{
				return;
			}

			// Sort by FileName
			var collection = new ObservableCollection<RecentFileInfo>();
			// Unlike RecentFile.Insert, nothing here caps the list at MAXCOUNT, so the pinned list
			// can grow without limit.
			foreach (RecentFileInfo tmpFileInfo in _recentFiles)
			{
				collection.Add(new RecentFileInfo(tmpFileInfo.FileName, tmpFileInfo.FilePath, tmpFileInfo.FileDirectory, tmpFileInfo.Icon));
			}
			collection.Add(fileInfo);
			// The query reads the copy and not _recentFiles, so clearing _recentFiles below does
			// not empty what it enumerates.
			var query = collection.OrderBy(n => n.FileName);

			// The same collection instance is refilled rather than replaced, so bindings to
			// RecentFiles stay attached.
			_recentFiles.Clear();
			foreach (RecentFileInfo tmpFileInfo in query)
			{
				_recentFiles.Add(new RecentFileInfo(tmpFileInfo.FileName, tmpFileInfo.FilePath, tmpFileInfo.FileDirectory, tmpFileInfo.Icon));
			}
		}
	}
}
