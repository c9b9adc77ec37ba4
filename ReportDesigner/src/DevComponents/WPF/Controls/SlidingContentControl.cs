using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Represents a content control that can be slided on or off view from either the top, bottom, left or right.
	/// </summary>
	[DesignTimeVisible(false)]
	public class SlidingContentControl : ContentControl
	{
		#region Static Fields

		/// <summary>
		/// Resource key under which a theme can supply the style for the drag thumb.
		/// </summary>
		public static readonly ComponentResourceKey DragThumbStyleKey = new ComponentResourceKey(typeof(SlidingContentControl), "DragThumbStyleKey");

		public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration",
			typeof(Duration),
			typeof(SlidingContentControl),
			new UIPropertyMetadata(new Duration(TimeSpan.FromSeconds(0.2))));

		public static readonly DependencyProperty ShowSlideThumbWhenDockedProperty = DependencyProperty.Register("ShowSlideThumbWhenDocked", typeof(bool), typeof(SlidingContentControl), new UIPropertyMetadata(true));

		/// <summary>
		/// Every change of State starts the slide animation toward the offset that matches the new
		/// state.
		/// </summary>
		public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State",
			typeof(SlidingContentControlState),
			typeof(SlidingContentControl),
			new UIPropertyMetadata(SlidingContentControlState.Normal, (s, e) => ((SlidingContentControl)s).HandleStateChanged((SlidingContentControlState)e.OldValue, (SlidingContentControlState)e.NewValue)));

		#endregion Static Fields
		#region Fields

		private FrameworkElement _ContentBorder;

		#endregion Fields

		#region Static Constructors


		static SlidingContentControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SlidingContentControl),
				new FrameworkPropertyMetadata(typeof(SlidingContentControl)));
		}

		#endregion Static Constructors

		/// <summary>
		/// Determines whether the content is not being dragged or under animation due to a reaction to dragging.
		/// </summary>
		public bool IsInPosition
		{
			// True only while neither a drag nor a slide animation is running.
			get { return (!IsDragging && !IsAnimating); }
		}

		/// <summary>
		/// Gets a value indicating whether the user is currently dragging the control. True if control is being dragged; otherwise false.
		/// </summary>
		public bool IsDragging { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the control is being animated due to either programatic change or as a reaction to dragging. True if the control is being animated; otherwise false.
		/// </summary>
		public bool IsAnimating { get; private set; }

		#region Public

		/// <summary>
		/// Gets or sets the duration of the sliding animation. Default value is TimeSpan.FromSeconds(0.2) representing 0.2s duration.
		/// </summary>
		[Description("The duration of the sliding animation.")]
		[Category("Metro")]
		[System.ComponentModel.Browsable(true)]
		public Duration Duration
		{
			get { return (Duration)GetValue(DurationProperty); }
			// SetCurrentValue keeps any binding or style value on the property in place instead of
			// replacing it with a local value.
			set { SetCurrentValue(DurationProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether a Thumb is shown on the edge of the control which allows the user to drag the content back into view. Default value is true.
		/// </summary>
		[Description("Determines whether a Thumb is shown on the edge of the control which allows the user to drag the content back into view.")]
		[Category("Metro")]
		[System.ComponentModel.Browsable(true)]
		public bool ShowSlideThumbWhenDocked
		{
			get { return (bool)GetValue(ShowSlideThumbWhenDockedProperty); }
			set { SetCurrentValue(ShowSlideThumbWhenDockedProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the content is in view (State = Normal) or off view to the left, right, bottom or top. Default value is Normal.
		/// </summary>
		[Description("Determines whether the content is in view (State = Normal) or off view to the left, right, bottom or top.")]
		[Category("Metro")]
		[System.ComponentModel.Browsable(true)]
		public SlidingContentControlState State
		{
			get { return (SlidingContentControlState)GetValue(StateProperty); }
			set { SetCurrentValue(StateProperty, value); }
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template must provide an element named ContentBorder whose RenderTransform is a
			// TranslateTransform; without it the control neither slides nor drags.
			this._ContentBorder = GetTemplateChild("ContentBorder") as FrameworkElement;

			if (_ContentBorder == null)
			{
				return;
			}

			var dragThumb = base.GetTemplateChild("DragThumb") as Thumb;

			if (dragThumb != null)
			{
				dragThumb.DragDelta += new DragDeltaEventHandler(HandleThumbDragDelta);
				dragThumb.DragCompleted += new DragCompletedEventHandler(HandleThumbDragCompleted);
			}

			// The offset depends on ActualWidth and ActualHeight, which are only known after
			// layout, so it is applied again once loaded.
			Loaded += (_param1, _param2) => UpdateTransform();
		}

		#endregion Public

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// A docked control must stay fully off view after a resize, so the offset is
			// recomputed from the new size.
			UpdateTransform();
		}

		private void HandleStateChanged(SlidingContentControlState oldState, SlidingContentControlState newState)
		{
			GoToSlideState();
		}

		private void HandleThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			// Assumes the RenderTransform is a TranslateTransform set by this control; any other
			// transform type throws here.
			var item = (TranslateTransform)_ContentBorder.RenderTransform;

			switch (State)
			{
				case SlidingContentControlState.DockedLeft:
				case SlidingContentControlState.DockedRight:
					{
						// Only the axis of the docked edge follows the drag; the other axis stays
						// at zero.
						_ContentBorder.RenderTransform = new TranslateTransform(item.X + (e.HorizontalChange), 0);
						break;
					}

				case SlidingContentControlState.DockedTop:
				case SlidingContentControlState.DockedBottom:
					{
						_ContentBorder.RenderTransform = new TranslateTransform(0, item.Y + (e.VerticalChange));
						break;
					}
			}

			IsDragging = true;
		}

		private void HandleThumbDragCompleted(object sender, DragCompletedEventArgs e)
		{
			var change = 0D;

			switch (State)
			{
				case SlidingContentControlState.DockedLeft:
				case SlidingContentControlState.DockedRight:
					{
						change = Math.Abs(e.HorizontalChange);
						break;
					}

				case SlidingContentControlState.DockedTop:
				case SlidingContentControlState.DockedBottom:
					{
						change = Math.Abs(e.VerticalChange);
						break;
					}
			}

			// A move under 3 pixels counts as a click and brings the content into view. A move
			// from 3 up to 160 pixels slides it back to its docked offset. A move of 160 or more
			// also brings it into view.
			if (change < 3)
			{
				// Changing State runs the storyboard through HandleStateChanged.
				State = SlidingContentControlState.Normal;
			}
			else if (change < 160)
			{
				RunStoryboard();
			}
			else
			{
				State = SlidingContentControlState.Normal;
			}

			IsDragging = false;
		}

		private void GoToSlideState()
		{
			RunStoryboard();
		}

		private void RunStoryboard()
		{
			if (_ContentBorder == null)
			{
				return;
			}

			var duration = Duration;

			var translatePoint = GetTranslateTransformPoint();

			// Only To is set, so each animation starts from the current offset, including one left
			// by a drag.
			var xAnimation = new DoubleAnimation() { BeginTime = TimeSpan.FromSeconds(0), To = translatePoint.X, Duration = duration };
			var yAnimation = new DoubleAnimation() { BeginTime = TimeSpan.FromSeconds(0), To = translatePoint.Y, Duration = duration };

			Storyboard.SetTarget(xAnimation, _ContentBorder);
			Storyboard.SetTarget(yAnimation, _ContentBorder);

			Storyboard.SetTargetProperty(xAnimation,
				new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.X)"));

			Storyboard.SetTargetProperty(yAnimation,
				new PropertyPath("(FrameworkElement.RenderTransform).(TranslateTransform.Y)"));

			var sb = new Storyboard();

			sb.Children.Add(xAnimation);
			sb.Children.Add(yAnimation);

			// IsAnimating stays true until the storyboard completes, so IsInPosition reads false
			// for the whole slide.
			IsAnimating = true;

			sb.Completed += (_param1, _param2) =>
			{
				// The visual state is named after the State enum member and is entered only after
				// the slide ends.
				VisualStateManager.GoToState(this, State.ToString(), true);
				IsAnimating = false;
			};

			sb.Begin();
		}

		private Point GetTranslateTransformPoint()
		{
			var x = 0.0;
			var y = 0.0;

			switch (State)
			{
				case SlidingContentControlState.DockedLeft:
					{
						// One pixel beyond the full width so that no edge of the content is left
						// on screen. For example, a width of 200 gives an X of -201.
						x = -ActualWidth - 1;
						break;
					}

				case SlidingContentControlState.DockedRight:
					{
						x = ActualWidth + 1;
						break;
					}

				case SlidingContentControlState.DockedTop:
					{
						y = -ActualHeight - 1;
						break;
					}

				case SlidingContentControlState.DockedBottom:
					{
						y = ActualHeight + 1;
						break;
					}
			}

			return new Point(x, y);
		}

		private void UpdateTransform()
		{
			if (_ContentBorder == null)
			{
				return;
			}

			var translate = GetTranslateTransformPoint();
			_ContentBorder.RenderTransform = new TranslateTransform(translate.X, translate.Y);
		}
	}
}
