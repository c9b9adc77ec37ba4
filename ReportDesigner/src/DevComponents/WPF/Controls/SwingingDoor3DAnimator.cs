/*
 * Swings a 3D view like a door about the vertical axis during a view transition. Each storyboard
 * getter first installs a fresh RotateTransform3D on the target, hinged at the geometry's X bound.
 * It registers that transform's rotation as "angleRotation" in a new name scope on Container. It
 * then returns a one-animation storyboard that drives that rotation's Angle to 0, or to 120 or
 * -120 depending on Side.
 */
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
	public class SwingingDoor3DAnimator : TransitionAnimation3DProvider
	{

		protected override Storyboard GetEnteringViewStoryboard(Viewport2DVisual3D target, TransitionAnimationFlags flags = TransitionAnimationFlags.None)
		{
			this.EnsureTransformGroup(target, false);
			return this.CreateEnteringViewStoryboard();
		}

		protected override Storyboard GetLeavingViewStoryboard(Viewport2DVisual3D target, TransitionAnimationFlags flags = TransitionAnimationFlags.None)
		{
			this.EnsureTransformGroup(target, true);
			return this.CreateLeavingViewStoryboard();
		}

		protected override Storyboard GetSimultaneousStoryboard(Viewport2DVisual3D targetEntering, Viewport2DVisual3D targetLeaving, TransitionAnimationFlags flags = TransitionAnimationFlags.None)
		{
			// Only the entering view receives the transform, so the simultaneous storyboard is
			// just the entering one.
			this.EnsureTransformGroup(targetEntering, false, targetLeaving);
			return this.CreateEnteringViewStoryboard();
		}

		private Storyboard CreateLeavingViewStoryboard()
		{
			DoubleAnimation animation = new DoubleAnimation() { To = Side == Dock.Left ? 120 : -120 };
			animation.Duration = Duration;
			Storyboard.SetTargetName(animation, "angleRotation");
			Storyboard.SetTargetProperty(animation, new PropertyPath("Angle"));
			Storyboard storyboard = new Storyboard();
			storyboard.Children.Add(animation);

			return storyboard;
		}

		private Storyboard CreateEnteringViewStoryboard()
		{
			// With only To set, the animation runs from the rotation's current angle, which
			// EnsureTransformGroup set to 120 or -120 for a hidden view.
			DoubleAnimation animation = new DoubleAnimation() { To = 0 };
			animation.Duration = Duration;
			Storyboard.SetTargetName(animation, "angleRotation");
			Storyboard.SetTargetProperty(animation, new PropertyPath("Angle"));
			Storyboard storyboard = new Storyboard();
			storyboard.Children.Add(animation);

			return storyboard;
		}

		private void EnsureTransformGroup(Viewport2DVisual3D viewport, bool isVisible, Viewport2DVisual3D viewport2 = null)
		{
			int angle = 0;
			// A view that starts visible begins flat at 0; a hidden one starts swung open at 120,
			// or at -120 when Side is not Left.
			if (!isVisible)
			{
				angle = Side == Dock.Left ? 120 : -120;
			}

			RotateTransform3D transform = new RotateTransform3D()
			{
				CenterX = Side == Dock.Left ? viewport.Geometry.Bounds.X : -viewport.Geometry.Bounds.X,
				Rotation = new AxisAngleRotation3D() { Angle = angle, Axis = new Vector3D(0, 1, 0) }
			};
			viewport.Transform = transform;
			// A new name scope on every call drops the previous registration, so the name always
			// points at the rotation just installed.
			NameScope.SetNameScope(Container, new NameScope());
			Container.RegisterName("angleRotation", transform.Rotation);
		}
	}
}
