/*
 * A RepeatButton that reports presses to its editor. On mouse down it raises EditBase._gpy through
 * EditorEventRouter.m_bty before the base button handles the press. On mouse up it relays the
 * event through EditorMouseRelay after base handling.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// NumberScrollEditor 使用的 SpiButton
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	public class SpinButton : RepeatButton
	{
		static SpinButton()
		{
			Type type = typeof(SpinButton);
			DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			EditorEventRouter.m_bty(this, new RoutedEventArgs(EditBase._gpy, this));
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);
			EditorMouseRelay.RelayMouseUp(this, e);
		}
	}
}
