using System;
using ReportDesign.Models;

namespace ReportDesign.Items
{
	/// <summary>
	/// Current pinned place item
	/// </summary>
	internal class CurrentPinnedPlace : ContextItem
	{
		/// <summary>
		/// Pinned place
		/// </summary>
		public PinnedRecentPlace PinnedPlace
		{
			get
			{
				// Created lazily, so an item built with null still yields a usable empty list.
				// Later reads return that same instance.
				if (_pinnedPlace == null)
				{
					_pinnedPlace = new PinnedRecentPlace();
				}
				return _pinnedPlace;
			}
			private set
			{
				_pinnedPlace = value;
			}
		}
		/// <summary>
		/// ItemType
		/// </summary>
		public override Type ItemType
		{
			get { return typeof(CurrentPinnedPlace); }
		}

		/// <summary>
		/// private pinned place 
		/// </summary>
		private PinnedRecentPlace _pinnedPlace;

		/// <summary>
		/// Constructor
		/// </summary>
		public CurrentPinnedPlace()
			: this(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="pinnedPlace">pinnedPlace</param>
		public CurrentPinnedPlace(PinnedRecentPlace pinnedPlace)
		{
			// Writes the field directly. A null value here is replaced on first read of
			// PinnedPlace.
			this._pinnedPlace = pinnedPlace;
		}
	}
}
