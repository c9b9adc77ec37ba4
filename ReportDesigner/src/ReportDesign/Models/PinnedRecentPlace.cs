using System.Collections.ObjectModel;
using System.Linq;

namespace ReportDesign.Models
{
	/// <summary>
	/// Manage pinned place list
	/// </summary>
	internal class PinnedRecentPlace : RecentPlace
	{
		/// <summary>
		/// Insert item in recent list
		/// </summary>
		/// <param name="placeInfo">Place</param>
		public override void Insert(RecentPlaceInfo placeInfo)
		{
			// Make sure current directory not exist
			var isExist = false;
			// Paths are compared with ordinal, case-sensitive string equality. A directory that is
			// already pinned leaves the list untouched.
			foreach (RecentPlaceInfo tmpPlaceInfo in _recentPlaceInfos)
			{
				if (tmpPlaceInfo.DirectoryPath == placeInfo.DirectoryPath)
				{
					isExist = true;
					break;
				}
			}
			if (isExist)
			{
				return;
			}

			// sort by DirectoryName
			var collection = new ObservableCollection<RecentPlaceInfo>();
			// Unlike RecentPlace.Insert, nothing here caps the list at MAXCOUNT, so the pinned
			// list can grow without limit.
			foreach (RecentPlaceInfo tmpPlaceInfo in _recentPlaceInfos)
			{
				collection.Add(new RecentPlaceInfo(tmpPlaceInfo.DirectoryName, tmpPlaceInfo.DirectoryPath));
			}
			collection.Add(placeInfo);
			// The query reads the copy and not _recentPlaceInfos, so clearing that list below does
			// not empty what it enumerates.
			var query = collection.OrderBy(n => n.DirectoryName);

			// The same collection instance is refilled rather than replaced, so bindings to
			// RecentPlaceInfos stay attached.
			_recentPlaceInfos.Clear();
			foreach (RecentPlaceInfo tmpPlaceInfo in query)
			{
				_recentPlaceInfos.Add(new RecentPlaceInfo(tmpPlaceInfo.DirectoryName, tmpPlaceInfo.DirectoryPath));
			}
		}
	}
}
