/*
 * Lays children out in a single row or column, letting children that measure at Double.MaxValue
 * stretch to share whatever space the other children leave. MeasureOverride picks the horizontal
 * or vertical pass from Orientation. Each pass first measures every child against an unbounded
 * size and totals the ones with finite results. Only when space remains does it divide that space
 * evenly among the stretching children and measure them again. ArrangeOverride then places
 * children end to end at their desired sizes, centred across the other axis, so it depends on the
 * DesiredSize values left by the last measure.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{

	[System.ComponentModel.DesignTimeVisible(false)]
	public class StretchingStackPanel : Panel
	{
		#region Orientation
		/// <summary>
		/// Horizontal by default; AffectsMeasure makes any change re-run MeasureOverride, which is
		/// where the two measure passes are chosen between.
		/// </summary>
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
			   "Orientation",
			   typeof(Orientation),
			   typeof(StretchingStackPanel),
			   new FrameworkPropertyMetadata((Orientation)Orientation.Horizontal, FrameworkPropertyMetadataOptions.AffectsMeasure));

		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
			// SetCurrentValue changes the effective value without replacing a binding or other
			// value source already set on the property.
			set { SetCurrentValue(OrientationProperty, value); }
		}
		#endregion Orientation

		protected override Size MeasureOverride(Size availableSize)
		{
			// Any value other than Vertical takes the horizontal pass.
			if (this.Orientation != Orientation.Vertical)
			{
				var s = this.MeasureHorizontal(availableSize);
				return s;
			}
			var s2 = this.MeasureVertical(availableSize);
			return s2;
		}

		private Size MeasureHorizontal(Size availableSize)
		{
			int nKnown = 0;
			double desiredWidth = 0;
			double desiredHeight = 0;
			Size infinteSize = new Size(Double.MaxValue, Double.MaxValue);
			foreach (UIElement child in this.Children)
			{
				child.Measure(infinteSize);
				// A child whose desired width or height comes back as exactly Double.MaxValue is
				// treated as stretching and left out of the totals. Every other child counts as
				// known, with its width added and its height kept if it is the tallest.
				if (child.DesiredSize.Width != Double.MaxValue && child.DesiredSize.Height != Double.MaxValue)
				{
					desiredWidth += child.DesiredSize.Width;
					desiredHeight = Math.Max(desiredHeight, child.DesiredSize.Height);
					nKnown++;
				}
			}
			double nTotalCount = this.Children.Count;
			// There is no second pass when the known children already overflow the width, or when
			// every child is known and both totals are finite; with no children at all this
			// returns 0 by 0.
			if (desiredWidth > availableSize.Width || (nKnown == nTotalCount && !Double.IsPositiveInfinity(desiredWidth) && !Double.IsPositiveInfinity(desiredHeight)))
			{
				return new Size(desiredWidth, desiredHeight);
			}

			double availableHeight = Double.IsPositiveInfinity(availableSize.Height) ? Double.MaxValue : availableSize.Height;

			// Remaining width is split evenly among the stretching children. For example,
			// available 300, known total 100 and two stretching children give 100 each. An
			// infinite available width makes this positive infinity.
			double cwidth = (availableSize.Width - desiredWidth) / (nTotalCount - nKnown);
			// With unbounded width, the items owner's MinWidth stands in as the space to share.
			// Failing that, an unbounded height with a positive owner MinHeight measures
			// stretching children at MaxValue width and at that height.
			if (Double.IsPositiveInfinity(cwidth))
			{
				var owner = ItemsControl.GetItemsOwner(this);
				if (owner.MinWidth > 0)
				{
					cwidth = (owner.MinWidth - desiredWidth) / (nTotalCount - nKnown);
				}
				else if (double.IsInfinity(availableSize.Height))
				{
					if (owner.MinHeight > 0)
					{
						cwidth = Double.MaxValue;
						availableHeight = owner.MinHeight;
					}
					else
					{
						if ((Double.IsInfinity(desiredWidth) || Double.IsInfinity(desiredHeight)))
						{
							// Falls back to the base panel measure when a known total is infinite;
							// otherwise the known totals are the result.
							return base.MeasureOverride(availableSize);
						}
						return new Size(desiredWidth, desiredHeight);
					}
				}
				else
				{
					// When height is bounded but width is not, stretching children get
					// Double.MaxValue width.
					cwidth = Double.MaxValue;
				}
			}
			infinteSize = new Size(cwidth, availableHeight);
			double measuredWidth = 0.0;
			double measuredHeight = 0.0;
			foreach (UIElement child in Children)
			{
				// Only stretching children are measured again. Known children keep the DesiredSize
				// from the first pass, and both kinds feed the totals.
				if (child.DesiredSize.Width == Double.MaxValue || child.DesiredSize.Height == Double.MaxValue)
				{
					// Measure the child passing down full available size
					child.Measure(infinteSize);
				}
				measuredWidth += child.DesiredSize.Width;
				measuredHeight = Math.Max(child.DesiredSize.Height, measuredHeight);
			}

			return new Size(measuredWidth, measuredHeight);
		}

		/// <summary>
		/// Mirrors MeasureHorizontal with the axes swapped: heights are summed, widths take the
		/// maximum, and leftover height is split among the stretching children.
		/// </summary>
		private Size MeasureVertical(Size availableSize)
		{
			int nKnown = 0;
			double desiredWidth = 0;
			double desiredHeight = 0;
			Size infinteSize = new Size(Double.MaxValue, Double.MaxValue);
			foreach (UIElement child in this.Children)
			{
				child.Measure(infinteSize);
				if (child.DesiredSize.Width != Double.MaxValue && child.DesiredSize.Height != Double.MaxValue)
				{
					desiredHeight += child.DesiredSize.Height;
					desiredWidth = Math.Max(desiredWidth, child.DesiredSize.Width);
					nKnown++;
				}
			}
			double nTotalCount = this.Children.Count;

			if (desiredHeight > availableSize.Height || (nKnown == nTotalCount && !Double.IsPositiveInfinity(desiredWidth) && !Double.IsPositiveInfinity(desiredHeight)))
			{
				return new Size(desiredWidth, desiredHeight);
			}
			double cheight = (availableSize.Height - desiredHeight) / (nTotalCount - nKnown);
			double availableWidth = Double.IsInfinity(availableSize.Width) ? Double.MaxValue : availableSize.Width;
			
			if (Double.IsPositiveInfinity(cheight))
			{
				var owner = ItemsControl.GetItemsOwner(this);
				if (owner.MinHeight > 0)
				{
					cheight = (owner.MinHeight - desiredHeight) / (nTotalCount - nKnown);
				}
				else if (double.IsInfinity(availableSize.Width))
				{
					if (owner.MinWidth > 0)
					{
						availableWidth = owner.MinWidth;
						cheight = Double.MaxValue;
					}
					else
					{
						// Unlike the horizontal pass, this returns the base measure straight away,
						// without first trying the known totals.
						return base.MeasureOverride(availableSize);
					}
				}
				else
				{
					cheight = Double.MaxValue;
				}
			}
			infinteSize = new Size(availableWidth, cheight);
			double measuredWidth = 0.0;
			double measuredHeight = 0.0;
			foreach (UIElement child in Children)
			{
				if (child.DesiredSize.Width == Double.MaxValue || child.DesiredSize.Height == Double.MaxValue)
				{
					// Measure the child passing down full available size
					child.Measure(infinteSize);
				}
				measuredHeight += child.DesiredSize.Height;
				measuredWidth = Math.Max(child.DesiredSize.Width, measuredWidth);
			}

			return new Size(measuredWidth, measuredHeight);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			int nTotalCount = Children.Count;
			
			double maxWidth = 0;
			double maxHeight = 0;
			if (this.Orientation == Orientation.Horizontal)
			{
				double x = 0.0;
				// Arrange the Children
				foreach (UIElement child in Children)
				{
					// Centres each child across the row. A final height of 50 and a child height
					// of 20 give a top of 15; a child taller than the row is clamped to 0 rather
					// than shifted up.
					var availableMaxHeight = Math.Max(0, (finalSize.Height - child.DesiredSize.Height) / 2);
					// Children get exactly their DesiredSize; finalSize along the stacking axis is
					// never used to stretch them.
					child.Arrange(new Rect(x, availableMaxHeight, child.DesiredSize.Width, child.DesiredSize.Height));
					x += child.DesiredSize.Width;
					maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
					maxWidth += child.DesiredSize.Width;
				}
			}
			else
			{
				double y = 0.0;
				// Arrange the Children
				foreach (UIElement child in Children)
				{
					var availableMaxWidth = Math.Max(0, (finalSize.Width - child.DesiredSize.Width) / 2);
					child.Arrange(new Rect(availableMaxWidth, y, child.DesiredSize.Width, child.DesiredSize.Height));
					y += child.DesiredSize.Height;
					maxHeight += child.DesiredSize.Height;
					maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
				}
			}
			// Reports the summed extent along the stacking axis and the largest extent across it.
			return new Size(maxWidth, maxHeight);
		}
	}
}
