/*
 * A Button subclass hidden from designer toolboxes whose default style is looked up by its own
 * type, and which lets code in the same assembly set the protected IsPressed flag directly,
 * outside normal click handling.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// CalculatorButton
    /// </summary>
	[DesignTimeVisible(false)]
    public class CalculatorButton : Button
	{
        ///<summary>
        /// CalculatorButton constructor.
        ///</summary>
        public CalculatorButton()
		{
			this.InitializeComponent();
		}

		internal void SetIsPressed(bool value)
		{
			this.IsPressed = value;
		}

		private void InitializeComponent()
		{
		}

		static CalculatorButton()
		{
			Type typeFromHandle = typeof(CalculatorButton);
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));
		}
	}
}
