using System;
using ReportDesign.Views;

namespace ReportDesign.Items
{
	/// <summary>
	/// This class  defines the Current Formula Bar item.
	/// </summary>
	internal class CurrentFormulaBar : ContextItem
	{
		public override Type ItemType
		{
			get { return typeof(CurrentFormulaBar); }
		}

		/// <summary>
		/// The current formula bar
		/// </summary>
		public FormulaBar FormulaBar
		{
			// Assigned only in the constructor. The parameterless constructor leaves it null, so
			// readers must check before use.
			get;
			private set;
		}

		/// <summary>
		///  Initializes a new instance of the <see cref="CurrentFormulaBar"/> class
		/// </summary>
		public CurrentFormulaBar()
			: this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CurrentFormulaBar"/> class
		/// </summary>
		/// <param name="formulaBar">The <paramref name="formulaBar">current formulaBar</paramref> .</param>
		public CurrentFormulaBar(FormulaBar formulaBar)
		{
			this.FormulaBar = formulaBar;
		}
	}
}
