/*
 * Lists RatingItem elements as a row of rating marks: hovering previews a rating, clicking sets
 * Rating, and Rating is clamped to the range 0 to MaxRating. While Rating is 0 and AverageRating
 * is nonzero, the items show averaged states, with a fractional fill derived from the average.
 * When no items are supplied, MaxRating default items are created as the template is applied, and
 * each item's Value, 1-based by position unless set, decides which state it gets. Visual state is
 * pushed directly into each item's State, so every item must be a RatingItem.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
	[DesignTimeVisible(false)]
	public class RatingControl : ItemsControl
	{
		/// <summary>
		/// Lets the theme style registered for RatingControl apply by default.
		/// </summary>
		static RatingControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(RatingControl),
				new FrameworkPropertyMetadata(typeof(RatingControl)));
		}

		#region Routed Events

		public static readonly RoutedEvent RatingChangedEvent = EventManager.RegisterRoutedEvent("RatingChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RatingControl));

		/// <summary>
		/// Occurs when the value of the rating has changed.
		/// </summary>
		public event RoutedEventHandler RatingChanged
		{
			add
			{
				AddHandler(RatingChangedEvent, value);
			}
			remove
			{
				RemoveHandler(RatingChangedEvent, value);
			}
		}

		#endregion

		#region Dependency Properties

		public static readonly DependencyProperty AverageRatingProperty = DependencyProperty.Register("AverageRating", typeof(double), typeof(RatingControl), new UIPropertyMetadata((double)0, (s, e) => ((RatingControl)s).HandleAverageRatingChanged((double)e.OldValue, (double)e.NewValue)));
		public static readonly DependencyProperty MaxRatingProperty = DependencyProperty.Register("MaxRating", typeof(int), typeof(RatingControl), new UIPropertyMetadata(5));
		public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(RatingControl), new UIPropertyMetadata(Orientation.Horizontal));
		/// <summary>
		/// Rating is coerced with the MaxRating in effect at that moment; MaxRating has no change
		/// callback, so lowering it later does not re-clamp Rating.
		/// </summary>
		public static readonly DependencyProperty RatingProperty = DependencyProperty.Register("Rating", typeof(int), typeof(RatingControl), new UIPropertyMetadata(0, (s, e) => ((RatingControl)s).HandleRatingChanged((int)e.OldValue, (int)e.NewValue), (s, v) => ConformRating((int)v, (RatingControl)s)));
		public static readonly DependencyProperty RatingItemDataProperty = DependencyProperty.Register("RatingItemData", typeof(RatingItemData), typeof(RatingControl), new UIPropertyMetadata(null, (s, e) => ((RatingControl)s).HandleRatingItemDataChanged((RatingItemData)e.OldValue, (RatingItemData)e.NewValue)));
		public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(RatingControl), new UIPropertyMetadata(Stretch.Uniform));

		/// <summary>
		/// Gets or sets the average rating, typically this would be supplied from a database. This is only shown when nothing has
		/// been rated yet. Once the user has rated, the ratings are shown according to user's selection. Both integral and
		/// fractional values are supported.
		/// </summary>
		public double AverageRating
		{
			get
			{
				return (double)GetValue(AverageRatingProperty);
			}
			set
			{
				SetCurrentValue(AverageRatingProperty, value);
			}
		}
		/// <summary>
		/// Gets or sets the maximum rating.
		/// </summary>
		public int MaxRating
		{
			get
			{
				return (int)GetValue(MaxRatingProperty);
			}
			set
			{
				SetCurrentValue(MaxRatingProperty, value);
			}
		}
		/// <summary>
		/// Gets or sets the orientation of the control.
		/// Default value is Horizontal.
		/// </summary>
		public Orientation Orientation
		{
			get
			{
				return (Orientation)GetValue(OrientationProperty);
			}
			set
			{
				SetCurrentValue(OrientationProperty, value);
			}
		}
		/// <summary>
		/// Gets or sets the rating value. When not set (i.e. 0), the control shows the average rating if set (see AverageRating property).
		/// </summary>
		public int Rating
		{
			get
			{
				return (int)GetValue(RatingProperty);
			}
			set
			{
				SetCurrentValue(RatingProperty, value);
			}
		}
		/// <summary>
		/// Gets or sets the visual styling information of how to the items should look.
		/// </summary>
		public RatingItemData RatingItemData
		{
			get
			{
				return (RatingItemData)GetValue(RatingItemDataProperty);
			}
			set
			{
				SetCurrentValue(RatingItemDataProperty, value);
			}
		}
		/// <summary>
		/// Gets or sets the Stretch property of the rating contents.
		/// </summary>
		public Stretch Stretch
		{
			get
			{
				return (Stretch)GetValue(StretchProperty);
			}
			set
			{
				SetCurrentValue(StretchProperty, value);
			}
		}

		#endregion

		/// <summary>
		/// Default items are added only when no items were supplied. With both Rating and
		/// AverageRating at zero or below, no state is pushed here.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			if (!HasItems)
				LoadDefaultRatingItems();

			if (AverageRating <= 0 && Rating <= 0)
				return;

			GoToNormalState();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is RatingItem;
		}
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new RatingItem();
		}
		/// <summary>
		/// An item whose Value is 0 gets its 1-based position, so the third item gets 3. Its Data
		/// is bound to the control's RatingItemData only when the item has no value of its own.
		/// </summary>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);

			RatingItem rating = (RatingItem)element;
			if (rating.Value == 0)
				rating.Value = Items.IndexOf(item) + 1;

			if (RatingItem.DataProperty.IsUnsetValue(rating))
				rating.Bind(RatingItem.DataProperty, this, RatingControl.RatingItemDataProperty);
		}

		/// <summary>
		/// Hovering previews up to the item under the mouse; over any gap the normal state returns.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			RatingItem item = GetItemUnderMouse();
			if (item != null)
				GoToPreviewState(((RatingItem)item).Value);
			else
				GoToNormalState();
		}
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			GoToNormalState();
		}
		/// <summary>
		/// Goes through the Rating setter, so coercion and HandleRatingChanged both run.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);

			RatingItem item = GetItemUnderMouse();
			if (item != null)
				Rating = ((RatingItem)item).Value;
		}

		protected virtual void OnRatingChanged()
		{
			RaiseEvent(new RoutedEventArgs(RatingChangedEvent, this));
		}

		/// <summary>
		/// Applies the style named by StyleKey only when ItemContainerStyle has no value yet; a key
		/// that finds no Style sets the style to null.
		/// </summary>
		private void HandleRatingItemDataChanged(RatingItemData oldData, RatingItemData newData)
		{
			// Nothing is applied when the property is set back to null.
			if (newData == null)
				return;
			newData.IsSetOnRatingControl = true;
			if (newData.StyleKey != null
				&& ItemContainerStyleProperty.IsUnsetValue(this))
				ItemContainerStyle = TryFindResource(newData.StyleKey) as Style;
		}
		/// <summary>
		/// Creates items valued 1 to MaxRating; a MaxRating of 0 or less adds none.
		/// </summary>
		private void LoadDefaultRatingItems()
		{
			for (int i = 1; i <= MaxRating; i++)
				Items.Add(new RatingItem { Value = i });
		}
		/// <summary>
		/// While the mouse is over the control, the preview states stay; RatingChanged is raised in
		/// both cases.
		/// </summary>
		private void HandleRatingChanged(int oldRating, int newRating)
		{
			if (!IsMouseOver)
				GoToNormalState();
			OnRatingChanged();
		}
		/// <summary>
		/// A new average is shown only when nothing has been rated and the mouse is not over the
		/// control.
		/// </summary>
		private void HandleAverageRatingChanged(double oldAverage, double newAverage)
		{
			if (Rating > 0)
				return;

			if (IsMouseOver)
				return;

			GoToAveragedRatedStates();
		}
		/// <summary>
		/// Uses GetVisualParent to find the RatingItem enclosing the element directly under the
		/// mouse, giving null when there is none.
		/// </summary>
		private static RatingItem GetItemUnderMouse()
		{
			return ((DependencyObject)Mouse.DirectlyOver).GetVisualParent<RatingItem>();
		}
		private void HandleRatingItemSelected(object sender, EventArgs e)
		{
			Rating = ((RatingItem)sender).Value;
		}
		private void HandleRatingItemPreviewed(object sender, EventArgs e)
		{
			GoToPreviewState(((RatingItem)sender).Value);
		}

		private void GoToNormalState()
		{
			// Rated states are used when a rating exists or no average is set, so with both at 0
			// every item is Unrated.
			if (Rating > 0 || this.AverageRating == 0)
				GoToRatedStates();
			else
				GoToAveragedRatedStates();
		}
		/// <summary>
		/// Items up to the rounded-up average are AverageRated. For example, with 3.4 the ceiling
		/// is 4: items 1 to 3 get fraction 1, and item 4 gets 1 - (4 - 3.4) = 0.4. The fraction for
		/// items above the average does not depend on the item, so item 5 also gets 0.4 but is
		/// Unrated. With a whole average such as 3, every item gets fraction 1.
		/// </summary>
		private void GoToAveragedRatedStates()
		{
			double average = AverageRating;
			int ceiling = (int)Math.Ceiling(average);
			foreach (RatingItem item in Items.Cast<RatingItem>())
			{
				item.State = item.Value <= ceiling ? RatingItem.RatingItemState.AverageRated : RatingItem.RatingItemState.Unrated;
				item.AverageRatingFraction = item.Value <= average ? 1 : Math.Max(0, 1 - (ceiling - average));
			}
		}
		private void GoToRatedStates()
		{
			int rating = Rating;
			foreach (RatingItem item in Items.Cast<RatingItem>())
				item.State = item.Value <= rating ? RatingItem.RatingItemState.Rated : RatingItem.RatingItemState.Unrated;
		}
		private void GoToPreviewState(int rating)
		{
			foreach (RatingItem item in Items.Cast<RatingItem>())
				item.State = item.Value <= rating ? RatingItem.RatingItemState.PreviewRated : RatingItem.RatingItemState.PreviewUnrated;
		}

		/// <summary>
		/// Clamps to the range 0 to MaxRating; with MaxRating 5, a value of 7 becomes 5 and -1
		/// becomes 0.
		/// </summary>
		private static int ConformRating(int rating, RatingControl control)
		{
			if (rating < 0)
				return 0;

			int max = control.MaxRating;
			if (rating > max)
				return max;

			return rating;
		}
	}
}
