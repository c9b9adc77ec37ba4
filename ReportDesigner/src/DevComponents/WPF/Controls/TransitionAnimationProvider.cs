using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Provides a transition animation service for TransitioningSelector.
	/// </summary>
	public abstract class TransitionAnimationProvider : DependencyObject
	{
		#region Methods

		/// <summary>
		/// Called during Initialize to complete the initialization of the transition provider.
		/// </summary>
		public virtual void Initialize()
		{

		}

		/// <summary>
		/// Prepares a storyboard for the item that is entering. By default, it will place the target in the
		/// viewport to be animated.
		/// </summary>
		/// <param name="target">Target that will be entering.</param>
		/// <returns>Animation to perform later when call to Animate is made.</returns>
		public abstract Storyboard PrepareEnteringViewStoryboard(UIElement target, TransitionAnimationFlags flags = TransitionAnimationFlags.None);

		/// <summary>
		/// Prepares a storyboard for the item that is exiting. By default, it will place the target in the
		/// viewport to be animated.
		/// </summary>
		/// <param name="target">Target that is leaving.</param>
		/// <returns>Animation to perform later when call to Animate is made.</returns>
		public abstract Storyboard PrepareLeavingViewStoryboard(UIElement target, TransitionAnimationFlags flags = TransitionAnimationFlags.None);

		/// <summary>
		/// Prepares a storyboard with both the incoming and target objects. 
		/// </summary>
		/// <param name="targetEntering">Target that is entering.</param>
		/// <param name="targetLeaving">Target that is leaving.</param>
		/// <returns>Animation to perform later when call to Animate is made.</returns>
		public abstract Storyboard PrepareSimultaneousStoryboard(UIElement targetEntering, UIElement targetLeaving, TransitionAnimationFlags flags = TransitionAnimationFlags.None);

		/// <summary>
		/// Performs the animation for the currently prepared animation.
		/// </summary>
		public abstract void Animate();

		/// <summary>
		/// Raises the AnimationComplete event.
		/// </summary>
		protected virtual void OnAnimationComplete()
		{
			// Listeners are attached per transition by the selector and detach themselves inside
			// the handler.
			if (AnimationComplete != null)
				AnimationComplete(this, EventArgs.Empty);
		}

		#endregion

		#region Dependency Properties

		/// <summary>
		/// Property to get or set the duration of the animation. When implementing custom animator
		/// use this property to determine how long the transition animation should take.
		/// </summary>
		public static readonly DependencyProperty DurationProperty =
			DependencyProperty.Register("Duration", typeof(Duration), typeof(TransitionAnimationProvider),
				new UIPropertyMetadata(new Duration(TimeSpan.FromSeconds(0.4))));

		/// <summary>
		/// Property to get or set which side transition should occur. For example a 3D flip can
		/// occur on the left side, right side or bottom.
		/// </summary>
		public static readonly DependencyProperty SideProperty =
			DependencyProperty.Register("Side", typeof(Dock), typeof(TransitionAnimationProvider),
				new UIPropertyMetadata(Dock.Left));

		#endregion

		#region Variables

		/// <summary>
		/// Gets or sets the animation transition Duration.
		/// </summary>
		public Duration Duration
		{
			// Bound one-way by TransitioningSelector to its AnimationDuration once the animator is
			// set up, so the 0.4 second default applies only to unattached providers.
			get { return (Duration)GetValue(DurationProperty); }
			// SetCurrentValue keeps any binding on the property intact.
			set { SetCurrentValue(DurationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the transition side.
		/// </summary>
		public Dock Side
		{
			get { return (Dock)GetValue(SideProperty); }
			set { SetCurrentValue(SideProperty, value); }
		}

		/// <summary>
		/// Gets or sets the container of the animation to apply the animation in. Transition effects that require 
		/// special rendering, such as 3D animations, will make use of this container to play out its animation.
		/// The container should be large enough to allow for the transition to happen, it should be at least
		/// double the size of the incoming view. In other words, after the animation completes expect the container,
		/// if necessary, to be approximately double the size.
		/// </summary>
		public FrameworkElement Container { get; set; }

		/// <summary>
		/// Occurs when active animation is complete.
		/// </summary>
		public event EventHandler AnimationComplete;

		#endregion
	}
}
