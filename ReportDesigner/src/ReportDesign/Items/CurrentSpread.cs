using System;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Items
{
	/// <summary>
	/// This class defines the Current Spread item.
	/// </summary>
	internal class CurrentSpread : ContextItem
	{
		/// <summary>
		/// This is null after the parameterless constructor until SetCurrentSpread supplies a
		/// sheet.
		/// </summary>
		private BelnoRex _spread;

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentSpread"/> class.
		/// </summary>
		public CurrentSpread()
			: this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentSpread"/> class.
		/// </summary>
		/// <param name="spread">The <paramref name="spread">current spread</paramref>.</param>
		public CurrentSpread(BelnoRex spread)
		{
			_spread = spread;
			if (CurrentSpreadChanged != null)
			{
				CurrentSpreadChanged(this, EventArgs.Empty);
			}
		}

		internal event EventHandler CurrentSpreadChanged;

		/// <summary>
		/// Sets the current spread.
		/// </summary>
		/// <param name="spread">The current spread.</param>
		public void SetCurrentSpread(BelnoRex spread)
		{
			// Swaps the sheet and raises CurrentSpreadChanged. Holders of this item are notified
			// so they can read the new sheet from Spread.
			_spread = spread;
			if (CurrentSpreadChanged != null)
			{
				CurrentSpreadChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the current spread.
		/// </summary>
		public BelnoRex Spread
		{
			get
			{
				return _spread;
			}
		}
		/// <summary>
		/// Gets the type of the item.
		/// </summary>
		public override Type ItemType
		{
			get
			{
				return typeof(CurrentSpread);
			}
		}
	}
}
