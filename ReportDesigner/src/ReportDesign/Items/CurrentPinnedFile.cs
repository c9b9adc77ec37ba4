using System;
using ReportDesign.Models;

namespace ReportDesign.Items
{
	/// <summary>
	/// Current pinned file item
	/// </summary>
	internal class CurrentPinnedFile : ContextItem
	{
		/// <summary>
		/// Pinned file
		/// </summary>
		public PinnedRecentFile PinnedFile
		{
			get
			{
				// Created lazily, so an item built with null still yields a usable empty list.
				// Later reads return that same instance.
				if (_pinnedFile == null)
				{
					_pinnedFile = new PinnedRecentFile();
				}
				return _pinnedFile;
			} 
			private set
			{
				_pinnedFile = value;
			}
		}

		/// <summary>
		/// ItemType
		/// </summary>
		public override Type ItemType
		{
			get { return typeof(CurrentPinnedFile); }
		}

		/// <summary>
		/// private pinned file 
		/// </summary>
		private PinnedRecentFile _pinnedFile;

		/// <summary>
		/// constructor
		/// </summary>
		public CurrentPinnedFile()
			: this(null)
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="pinnedFile">pinned File</param>
		public CurrentPinnedFile(PinnedRecentFile pinnedFile)
		{
			// Writes the field directly. A null value here is replaced on first read of
			// PinnedFile.
			this._pinnedFile = pinnedFile;
		}
	}
}
