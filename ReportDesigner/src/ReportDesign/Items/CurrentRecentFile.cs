using System;
using ReportDesign.Models;

namespace ReportDesign.Items
{
	/// <summary>
	/// Current recent file item
	/// </summary>
	internal class CurrentRecentFile : ContextItem
	{
		/// <summary>
		/// Recent file
		/// </summary>
		public RecentFile RecentFile
		{
			get
			{
				// Created lazily, so an item built with null still yields a usable empty list.
				// Later reads return that same instance.
				if (_recentFile == null)
				{
					_recentFile = new RecentFile();
				}
				return _recentFile;
			} 
			private set
			{
				_recentFile = value;
			}
		}

		/// <summary>
		/// ItemType
		/// </summary>
		public override Type ItemType
		{
			get { return typeof(CurrentRecentFile); }
		}

		/// <summary>
		/// private RecentFile variable
		/// </summary>
		private RecentFile _recentFile;

		/// <summary>
		/// Constructor
		/// </summary>
		public CurrentRecentFile()
			: this(null)
		{
		}
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="recentFile">recentFile</param>
		public CurrentRecentFile(RecentFile recentFile)
		{
			// Writes the field directly. A null value here is replaced on first read of
			// RecentFile.
			this._recentFile = recentFile;
		}
	}
}
