using System;
using System.Collections.ObjectModel;


namespace ReportDesign.Models
{
	/// <summary>
	/// RecentFile event argument
	/// </summary>
	internal class RecentFileEventArgs : EventArgs
	{
		private String _fileName;				// file name

		/// <summary>
		/// File name property 
		/// </summary>
		public String FileName
		{
			get
			{
				return _fileName;
			}
			set
			{
				_fileName = value;
			}
		}
		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="fileName">full name of file</param>
		public RecentFileEventArgs(String fileName)
		{
			_fileName = fileName;
		}
	}

	/// <summary>
	/// Manage recent file list 
	/// </summary>
	internal class RecentFile
	{
		/// <summary>
		/// Max count of recentFiles 
		/// </summary>
		public const int MAXCOUNT = 10;

		/// <summary>
		///The ObservableCollection object that store the RecentFileInfo object 
		/// </summary>
		protected ObservableCollection<RecentFileInfo> _recentFiles;

		/// <summary>
		/// Items changed event 
		/// </summary>
		public event RecentFileEventHandler ItemsChanged;

		/// <summary>
		/// Call ItemsChanged event 
		/// </summary>
		/// <param name="fileName">file name</param>
		public void OnItemsChanged(String fileName)
		{
			// Insert, DeleteCurrent, DeleteLast and Clear never raise this event; it fires only
			// when a caller invokes this method.
			if (this.ItemsChanged != null)
			{
				this.ItemsChanged.Invoke(this, new RecentFileEventArgs(fileName));
			}
		}

		/// <summary>
		/// Recent files property
		/// </summary>
		public ObservableCollection<RecentFileInfo> RecentFiles
		{
			get
			{
				return _recentFiles;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public RecentFile()
		{
			// Every mutator changes this instance in place, so bindings to RecentFiles stay valid
			// for the object's lifetime.
			_recentFiles = new ObservableCollection<RecentFileInfo>();
		}

		/// <summary>
		/// Insert item in recent list
		/// </summary>
		/// <param name="fileInfo">File</param>
		public virtual void Insert(RecentFileInfo fileInfo)
		{
			// Removing an existing entry first makes reopening a file move it to the front instead
			// of adding a duplicate.
			DeleteCurrent(fileInfo.FilePath);
			// With MAXCOUNT at 10, index 9 is the oldest entry. For example, with 10 entries and a
			// new path, index 9 is dropped and the new file goes to 0, so the count stays 10.
			if (_recentFiles.Count >= MAXCOUNT)
			{
				_recentFiles.RemoveAt(9);
			}
			_recentFiles.Insert(0, fileInfo);
		}

		/// <summary>
		/// Remove current file info 
		/// </summary>
		/// <param name="fullFileName">full name of file</param>
		public void DeleteCurrent(String fullFileName)
		{
			RecentFileInfo info = null;
			// Exact ordinal match on FilePath, so paths that differ only in case are treated as
			// different files.
			foreach (RecentFileInfo temp in _recentFiles)
			{
				if (temp.FilePath == fullFileName)
				{
					info = temp;
					break;
				}
			}
			// An unknown path is a no-op.
			if (info == null)
			{
				return;
			}

			_recentFiles.Remove(info);
		}

		/// <summary>
		/// Remove last file info 
		/// </summary>
		public void DeleteLast()
		{
			// An empty list is a no-op.
			if (_recentFiles.Count <= 0)
			{
				return;
			}
			_recentFiles.RemoveAt(_recentFiles.Count - 1);
		}

		/// <summary>
		/// Clear all file info 
		/// </summary>
		public void Clear()
		{
			_recentFiles.Clear();
		}

	}
}
