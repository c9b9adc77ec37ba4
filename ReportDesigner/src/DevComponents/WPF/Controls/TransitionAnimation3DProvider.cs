using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace DevComponents.WPF.Controls
{
	/// <summary>
	/// Provides a transition animation service for TransitioningSelector with 3D transition effects.
	/// </summary>
	public abstract class TransitionAnimation3DProvider : TransitionAnimationProvider
	{
		#region Methods

		/// <summary>
		/// Returns the storyboard animation to use with entering target.
		/// </summary>
		/// <param name="target">Target that is about to enter the view.</param>
		/// <returns>Returns the storyboard to use with entering view/target.</returns>
		protected abstract Storyboard GetEnteringViewStoryboard(Viewport2DVisual3D target, TransitionAnimationFlags flags = TransitionAnimationFlags.None);

		/// <summary>
		/// Returns the storyboard animation to use with leaving target.
		/// </summary>
		/// <param name="target">Target that is about to leave the view.</param>
		/// <returns>Returns the storyboard to use with leaving view/target.</returns>
		protected abstract Storyboard GetLeavingViewStoryboard(Viewport2DVisual3D target, TransitionAnimationFlags flags = TransitionAnimationFlags.None);

		/// <summary>
		/// Returns the storyboard to use when two targets are entering and leaving simultaneously.
		/// </summary>
		/// <param name="targetEntering">The target entering into view.</param>
		/// <param name="targetLeaving">The target leaving from view.</param>
		/// <returns>An storyboard to perform the simultaneous animation.</returns>
		protected abstract Storyboard GetSimultaneousStoryboard(Viewport2DVisual3D targetEntering, Viewport2DVisual3D targetLeaving, TransitionAnimationFlags flags = TransitionAnimationFlags.None);

		/// <summary>
		/// Prepares the 3D rectangle that all 3d animations will use.
		/// </summary>
		/// <returns>Returns if it was successful in preparing the viewport and rectangle element.</returns>
		protected virtual bool Ensure3DRectangle()
		{
			// Already have one ready
			if (Rectangle3D != null)
				return true;

			// We need a container to work with
			if(Container == null)
				return false;

			// Container itself is a 3D rectangle
			Rectangle3D = Container as Rectangle3D;
			// A container that is itself the rectangle is used directly, so no child is added to
			// it.
			if(Rectangle3D != null)
				return true;

			// Do we already have one in the container
			Rectangle3D = Container.GetFirstDescendent<Rectangle3D>();
			// An existing rectangle found in the tree is reused so that repeated initialization
			// never adds a second one.
			if (Rectangle3D != null)
				return true;

			// Try to add a new rectangle to the container
			Panel panel = Container as Panel;
			// Only a Panel can receive a new child; any other container type leaves the provider
			// without 3D support and every Prepare call then returns null.
			if(panel != null)
			{
				Rectangle3D = new Rectangle3D();
				panel.Children.Add(Rectangle3D);
			}

			return Rectangle3D != null;
		}

		/// <summary>
		/// Puts snapshots of the active targets onto the rectangle faces: face 0 always shows the
		/// first target, face 1 the second only in a simultaneous transition.
		/// </summary>
		private void PrepareMaterial()
		{
			// No active target, animator wasn't initialized or just didn't create 3D elements
			if (_ActiveTarget == null || !Ensure3DRectangle())
				return;

			// Use diffuse material for the rectangle
			Rectangle3D[0].Material = new DiffuseMaterial();
			if (_ActiveTarget2 != null)
				Rectangle3D[1].Material = new DiffuseMaterial();

			// If target is a framework element and isn't loaded yet then wait for it to load, otherwise
			// ActualWidth/ActualHeight will be 0 and cause error trying to make image
			FrameworkElement element = _ActiveTarget as FrameworkElement;
			// Unloaded elements have zero ActualWidth/ActualHeight, so the snapshot is deferred
			// until Loaded and this method runs again from HandleTargetElementLoaded.
			if(element != null && !element.IsLoaded)
			{
				element.Loaded += HandleTargetElementLoaded;
				return;
			}
			FrameworkElement element2 = _ActiveTarget2 as FrameworkElement;
			// Same deferral for the second target; face 1 keeps a blank material until it is
			// loaded.
			if(element2 != null && !element2.IsLoaded)
			{
				element2.Loaded += HandleTargetElementLoaded;
				Rectangle3D[1].Material = new DiffuseMaterial();
				return;
			}

			// Lets try to keep best quality
			(Rectangle3D[0].Material as DiffuseMaterial).Brush = TargetToVisualBrush(_ActiveTarget);
			if (_ActiveTarget2 != null)
				(Rectangle3D[1].Material as DiffuseMaterial).Brush = TargetToVisualBrush(_ActiveTarget2);
		}

		/// <summary>
		/// Builds a brush of the target's snapshot placed at the target's offset inside the
		/// rectangle, so the 3D face lines up with where the 2D element sat.
		/// </summary>
		private VisualBrush TargetToVisualBrush(UIElement target)
		{
			// We have to make sure it's visible to render properly
			var oldVisibility = target.Visibility;
			// Hidden or collapsed elements render nothing, so visibility is forced on only for the
			// snapshot and then restored.
			target.Visibility = Visibility.Visible;
			Image img = target.ToImage();
			target.Visibility = oldVisibility;

			// Using border and padding to translate the image
			Border border = new Border() { Child = img, Background = Brushes.Transparent };
			Point p = target.TranslatePoint(new Point(0, 0), Rectangle3D);
			// Padding fills the rest of the rectangle: e.g. a 200x100 target at (50,20) in a
			// 400x300 rectangle gets padding 50,20,150,180, so the image keeps its position when
			// stretched over the whole face.
			border.Padding = new Thickness(p.X, p.Y, Rectangle3D.ActualWidth - target.RenderSize.Width - p.X, Rectangle3D.ActualHeight - target.RenderSize.Height - p.Y);

			return new VisualBrush(border);
		}

		/// <summary>
		/// Unhooks itself so each Loaded raise triggers at most one retry of PrepareMaterial.
		/// </summary>
		private void HandleTargetElementLoaded(object sender, EventArgs e)
		{
			FrameworkElement element = (FrameworkElement)sender;
			element.Loaded -= HandleTargetElementLoaded;
			// Wait for layout if dynamic layout is still in progress
			element.Dispatcher.BeginInvoke(new Action(() => PrepareMaterial()), System.Windows.Threading.DispatcherPriority.Loaded);
		}

		#endregion

		#region Variables

		/// <summary>
		/// Visibility of each target before Animate hid it, restored when the storyboard completes.
		/// </summary>
		private Visibility _TargetVisibility, _Target2Visibility;
		/// <summary>
		/// Targets of the prepared transition; the second is set only by
		/// PrepareSimultaneousStoryboard and cleared on completion.
		/// </summary>
		private UIElement _ActiveTarget, _ActiveTarget2;

		/// <summary>
		/// Gets or sets the target Rectangle3D used by the provider for the entering/leaving targets.
		/// </summary>
		public Rectangle3D Rectangle3D { get; set; }

		/// <summary>
		/// Returns active storyboard animation that is being used by the provider.
		/// </summary>
		protected Storyboard ActiveStoryboard { get; set; }

		#endregion

		#region TransitionAnimationProvider Members

		/// <summary>
		/// Initializes the transition provider by making neccessary 3D components in order to run
		/// proper animation. It creates the viewport and rectangle that is then used for the actual
		/// animation routines.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();

			// Make 3D components
			Ensure3DRectangle();
		}

		/// <summary>
		/// Prepares a storyboard for the item that is entering. By default, it will place the target in the
		/// viewport to be animated.
		/// </summary>
		/// <param name="target">Target that will be entering.</param>
		/// <returns>Animation to perform later when call to Animate is made.</returns>
		public override Storyboard PrepareEnteringViewStoryboard(UIElement target, TransitionAnimationFlags flags = TransitionAnimationFlags.None)
		{
			// Failed to make 3D
			if (!Ensure3DRectangle())
				return null;

			// The storyboard animates the 3D face, not the target; the target is kept so Animate
			// can hide it and paint its snapshot onto the face.
			_ActiveTarget = target;
			ActiveStoryboard = GetEnteringViewStoryboard(Rectangle3D[0], flags);
			return ActiveStoryboard;
		}

		/// <summary>
		/// Prepares a storyboard for the item that is exiting. By default, it will place the target in the
		/// viewport to be animated.
		/// </summary>
		/// <param name="target">Target that is leaving.</param>
		/// <returns>Animation to perform later when call to Animate is made.</returns>
		public override Storyboard PrepareLeavingViewStoryboard(UIElement target, TransitionAnimationFlags flags = TransitionAnimationFlags.None)
		{
			// Failed to make 3D
			if (!Ensure3DRectangle())
				return null;

			_ActiveTarget = target;
			ActiveStoryboard = GetLeavingViewStoryboard(Rectangle3D[0], flags);
			return ActiveStoryboard;
		}

		/// <summary>
		/// Prepares a storyboard with both the incoming and target objects. 
		/// </summary>
		/// <param name="targetEntering">Target that is entering.</param>
		/// <param name="targetLeaving">Target that is leaving.</param>
		/// <returns>Animation to perform later when call to Animate is made.</returns>
		public override Storyboard PrepareSimultaneousStoryboard(UIElement targetEntering, UIElement targetLeaving, TransitionAnimationFlags flags = TransitionAnimationFlags.None)
		{
			// Failed to make 3D
			if (!Ensure3DRectangle())
				return null;

			_ActiveTarget = targetEntering;
			_ActiveTarget2 = targetLeaving;
			// Face 0 carries the entering target and face 1 the leaving one, matching the material
			// order in PrepareMaterial.
			ActiveStoryboard = GetSimultaneousStoryboard(Rectangle3D[0], Rectangle3D[1], flags);
			return ActiveStoryboard;
		}

		/// <summary>
		/// Performs the animation for the currently prepared animation.
		/// </summary>
		public override void Animate()
		{
			// Animate without a successful Prepare does nothing and never raises
			// AnimationComplete, so subscribed completion handlers stay attached.
			if (ActiveStoryboard == null)
				return;

			// Use the active target to apply to rectangle
			PrepareMaterial();

			_TargetVisibility = _ActiveTarget.Visibility;
			// The real targets are hidden while their 3D snapshots animate, so the content is not
			// shown twice; Hidden keeps their layout space.
			_ActiveTarget.Visibility = Visibility.Hidden;
			if (_ActiveTarget2 != null)
			{
				_Target2Visibility = _ActiveTarget2.Visibility;
				_ActiveTarget2.Visibility = Visibility.Hidden;
			}

			Rectangle3D.Visibility = Visibility.Visible;
			ActiveStoryboard.Completed += HandleStoryboardCompleted;
			// Completed is hooked before Begin so a zero-length storyboard still reports
			// completion.
			ActiveStoryboard.Begin(Container);
		}

		/// <summary>
		/// Restores the targets, hides the rectangle again and clears the active state before
		/// notifying, so a handler may start the next transition.
		/// </summary>
		private void HandleStoryboardCompleted(object sender, EventArgs e)
		{
			ActiveStoryboard.Completed -= HandleStoryboardCompleted;
			ActiveStoryboard = null;

			_ActiveTarget.Visibility = _TargetVisibility;
			_ActiveTarget = null;
			if (_ActiveTarget2 != null)
			{
				_ActiveTarget2.Visibility = _Target2Visibility;
				_ActiveTarget2 = null;
			}

			// Re-Hide it
			Rectangle3D.Visibility = Visibility.Hidden;
			OnAnimationComplete();
		}

		#endregion
	}
}
