using System;
using ReportDesign.Models;

namespace ReportDesign.Items
{
	/// <summary>
	/// Current recent place item
	/// </summary>
	internal class CurrentRecentPlace : ContextItem
	{
		/// <summary>
		/// Recent place
		/// </summary>
		public RecentPlace RecentPlace
		{
			get
			{
				// Created lazily, so an item built with null still yields a usable empty list.
				// Later reads return that same instance.
				if (_recentPlace == null)
				{
					_recentPlace = new RecentPlace();
				}
				return _recentPlace;
			} 
			private set
			{
				_recentPlace = value;
			}
		}

		/// <summary>
		/// ItemType
		/// </summary>
		public override Type ItemType
		{
			get { return typeof(CurrentRecentPlace); }
		}

		/// <summary>
		/// private RecentPlace variable
		/// </summary>
		private RecentPlace _recentPlace;

		/// <summary>
		/// constructor
		/// </summary>
		public CurrentRecentPlace()
			: this(null)
		{
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="recentPlace">recentPlace</param>
		public CurrentRecentPlace(RecentPlace recentPlace)
		{
			// Writes the field directly. A null value here is replaced on first read of
			// RecentPlace.
			this._recentPlace = recentPlace;
		}
	}
}
