/*
 * Visual-tree utilities for tree and list controls: an ancestry test, and a list box height
 * calculation that relies on item containers already having been generated and laid out.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.UI.Helper
{
	/// <summary>
    ///The TreeHelper held the common method for Tree related controls.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static partial class TreeHelper
	{
		/// <summary>
		/// True when originalSource is container itself or has it anywhere among its visual
		/// parents.
		/// </summary>
		public static bool IsBelongTo(DependencyObject container, DependencyObject originalSource)
		{
			if (container == originalSource)
				return true;
			DependencyObject parent = VisualTreeHelper.GetParent(originalSource);
			while (parent != null)
			{
				if (parent == container)
					return true;
				parent = VisualTreeHelper.GetParent(parent);
			}
			return false;
		}

		/// <summary>
		/// Starts from the first item container's desired height times min(minItems, itemCount)
		/// and, when a VirtualizingStackPanel with an enclosing Border is found, adjusts using that
		/// border's measured height.
		/// </summary>
		internal static double GetListBoxPreferredHeight(ListBox listBox, int itemCount, int minItems)
		{
			if (itemCount > 0)
			{
				var item = listBox.ItemContainerGenerator.ContainerFromIndex(0) as UIElement;
				var size = item.DesiredSize;
				double itemHeight = size.Height;
				double desiredHeight = Math.Min(minItems, itemCount) * itemHeight;
				var stackPanel = FindVisualParrent<VirtualizingStackPanel>(item);
				if (stackPanel != null)
				{
					var border = FindVisualParrent<Border>(stackPanel);
					if (border != null)
					{
						//Calucate the exact height. As currently the ListBox has margin and padding, so need to calculate it after the layout updated
						if (itemCount <= 8)
						{
							desiredHeight = border.ActualHeight;
							return Math.Ceiling(desiredHeight);
						}
						else
						{
							// Chrome is the border height minus all item heights: itemHeight 20,
							// 10 items, minItems 8 and border 206 give 160 + 6 = 166; without a
							// surplus a fixed 4 is added.
							double itemCalHeight = border.ActualHeight;
							if(itemCalHeight > itemHeight * itemCount)
							{
								desiredHeight = desiredHeight + itemCalHeight - itemHeight * itemCount;
							}
							else
							{
								desiredHeight = desiredHeight + 4;
							}
							return Math.Ceiling(desiredHeight);
						}

					}
				}
				// With no panel or border found, the same fixed 4 is added; an empty list gets a
				// flat 20.
				return desiredHeight + 4;
			}
			else
				return 20;
		}

	}
}
