using System;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Items
{
	/// <summary>
	/// This class defines the Main Spread item.
	/// </summary>
	internal class MainSpread : ContextItem
	{
		/// <summary>
		/// Gets the spreadsheet.
		/// </summary>
		/// <value>The spreadsheet.</value>
		public BelnoRex Spread
		{
			get;
			// Assigned only in the constructor. The parameterless constructor leaves it null.
			private set;
		}

		/// <summary>
		/// Gets the type of the item.
		/// </summary>
		/// <value>The type of the item.</value>
		public override Type ItemType
		{
			get { return typeof(MainSpread); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MainSpread"/> class.
		/// </summary>
		public MainSpread()
			: this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MainSpread"/> class.
		/// </summary>
		/// <param name="spread">The <paramref name="spread">main spread</paramref>.</param>
		public MainSpread(BelnoRex spread)
		{
			this.Spread = spread;
		}

		internal event EventHandler DocumentLoaded;

		internal event EventHandler DocumentLoading;

		/// <summary>
		/// Raises the event synchronously on the caller's thread. With no subscribers nothing
		/// happens.
		/// </summary>
		internal void OnDocumentLoaded()
		{
			if (DocumentLoaded != null)
			{
				DocumentLoaded(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the event synchronously on the caller's thread. With no subscribers nothing
		/// happens.
		/// </summary>
		internal void OnDocumentLoading()
		{
			if (DocumentLoading != null)
			{
				DocumentLoading(this, EventArgs.Empty);
			}
		}
	}
}
