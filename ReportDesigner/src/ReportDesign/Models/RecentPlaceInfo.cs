/*
 * Holds one recent-folder entry as a display name and a full path. RecentPlace and
 * PinnedRecentPlace treat two entries as the same folder only when DirectoryPath matches exactly
 * under ordinal, case-sensitive string equality. PinnedRecentPlace orders its entries by
 * DirectoryName.
 */
namespace ReportDesign.Models
{
	internal class RecentPlaceInfo
	{
		#region members


		private string _directoryName;		// directory name
		private string _directoryPath;		// directory path
		#region properties
		public string DirectoryName
		{
			get
			{
				return _directoryName;
			}
			set
			{
				_directoryName = value;
			}
		}
		public string DirectoryPath
		{
			get
			{
				return _directoryPath;
			}
			set
			{
				_directoryPath = value;
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Constructor 
		/// </summary>
		/// <param name="directoryName">directory name</param>
		/// <param name="directoryPath">directory path</param>
		public RecentPlaceInfo(string directoryName, string directoryPath)
		{
			_directoryName = directoryName;
			_directoryPath = directoryPath;
		}
	}
}
