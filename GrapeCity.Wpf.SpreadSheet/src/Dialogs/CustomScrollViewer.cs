/*
 * Scroll viewer that can leave arrow-key presses to other handlers instead of scrolling with them.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	internal class CustomScrollViewer : System.Windows.Controls.ScrollViewer
	{

		internal bool IsContinueDirectionalEvent { get; set; }

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (IsContinueDirectionalEvent)
			{
				switch (e.Key)
				{
					case Key.Right:
					case Key.Left:
					case Key.Up:
					case Key.Down:
						{
							// Returning before the base call keeps this arrow key from scrolling
							// the viewer.
							return;
						}
				}
			}
			base.OnKeyDown(e);
		}
	}
}
