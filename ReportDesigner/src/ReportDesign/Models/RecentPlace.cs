using System;
using System.Collections.ObjectModel;


namespace ReportDesign.Models
{
	/// <summary>
	/// RecentPlace class 
	/// </summary>
	internal class RecentPlace
	{
		/// <summary>
		/// Max count of recent places 
		/// </summary>
		public const int MAXCOUNT = 10;

		/// <summary>
		///  The observableCollection object that store the RecentPlaceInfo object
		/// </summary>
		protected ObservableCollection<RecentPlaceInfo> _recentPlaceInfos;

		/// <summary>
		/// Recent place infos property 
		/// </summary>
		public ObservableCollection<RecentPlaceInfo> RecentPlaceInfos
		{
			get
			{
				return _recentPlaceInfos;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public RecentPlace()
		{
			// Every mutator changes this instance in place, so bindings to RecentPlaceInfos stay
			// valid.
			_recentPlaceInfos = new ObservableCollection<RecentPlaceInfo>();
		}

		/// <summary>
		/// Insert item in recent list
		/// </summary>
		/// <param name="placeInfo">Place</param>
		public virtual void Insert(RecentPlaceInfo placeInfo)
		{
			// Removing an existing entry first makes revisiting a directory move it to the front
			// instead of duplicating it.
			DeleteCurrent(placeInfo.DirectoryPath);
			// With MAXCOUNT at 10, index 9 is the oldest entry. With 10 entries and a new
			// directory, that entry is dropped and the count stays 10.
			if (_recentPlaceInfos.Count >= MAXCOUNT)
			{
				_recentPlaceInfos.RemoveAt(9);
			}
			_recentPlaceInfos.Insert(0, placeInfo);
		}

		/// <summary>
		/// Remove current directory info 
		/// </summary>
		/// <param name="fullPath">full name of directory</param>
		public void DeleteCurrent(String fullPath)
		{
			RecentPlaceInfo info = null;
			// Exact ordinal match on DirectoryPath. A path that is not found is a no-op.
			foreach (RecentPlaceInfo temp in _recentPlaceInfos)
			{
				if (temp.DirectoryPath == fullPath)
				{
					info = temp;
					break;
				}
			}
			if (info == null)
			{
				return;
			}

			_recentPlaceInfos.Remove(info);
		}

		/// <summary>
		/// Clear directory info 
		/// </summary>
		public void Clear()
		{
			_recentPlaceInfos.Clear();
		}
	}
}
