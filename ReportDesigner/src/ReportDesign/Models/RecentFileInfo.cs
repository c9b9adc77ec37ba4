/*
 * Holds one recent-file entry: display name, full path, containing directory and an image control
 * used as its icon. RecentFile and PinnedRecentFile treat two entries as duplicates when their
 * FilePath strings are equal, and PinnedRecentFile sorts its entries by FileName.
 */
using System;
using System.Windows.Controls;

namespace ReportDesign.Models
{
	internal class RecentFileInfo
	{
		private String _filePath;						// file path
		private String _fileName;						// file name
		private String _fileDirectory;					// file directory
		/// <summary>
		/// The icon is a WPF Image control rather than image data, and a control can sit in only
		/// one parent at a time.
		/// </summary>
		private Image _icon;							// file icon

		#region properties
		public String FilePath
		{
			get
			{
				return _filePath;
			}
			set
			{
				_filePath = value;
			}
		}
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
		public String FileDirectory
		{
			get
			{
				return _fileDirectory;
			}
			set
			{
				_fileDirectory = value;
			}
		}
		public Image Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
			}
		}
		#endregion


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fileName">file name</param>
		/// <param name="filePath">file path</param>
		/// <param name="fileDirectory">file directory</param>
		/// <param name="icon">icon</param>
		public RecentFileInfo(String fileName, String filePath, String fileDirectory, Image icon)
		{
			_fileName = fileName;
			_filePath = filePath;
			_fileDirectory = fileDirectory;
			_icon = icon;
		}
	}
}
