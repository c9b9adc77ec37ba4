/*
 * Shows a panel whose first child can be swapped in with an animation against a frozen bitmap
 * snapshot of how it looked before. StartStateTransition renders child 0 into an Image, adds the
 * image as an extra child, pushes it on a stack and pre-offsets or hides child 0.
 * AnimateStateTransition pops that image and runs two animations: one brings child 0 back to its
 * normal place or opacity, and the other moves, clips or fades the snapshot away. A completion
 * handler removes the snapshot once its animation ends. CancelStateTransition instead pops the
 * snapshot and restores child 0 at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevComponents.WpfEditors
{
    /// <summary>
    /// Provides animation for state of control.
    /// </summary>
    [DesignTimeVisible(false)]
    public class StateAnimationControl : Panel
    {
        #region Private Variables

        /// <summary>
        /// Maps each snapshot's AnimationClock to its Image, so the completion handler can find
        /// which image to remove; IsAnimating is true while any entry remains.
        /// </summary>
        private Hashtable _Animations = new Hashtable();
        /// <summary>
        /// Holds snapshots added by StartStateTransition but not yet animated or cancelled; each
        /// AnimateStateTransition or CancelStateTransition call pops only the most recent one.
        /// </summary>
        private Stack<Image> _ImageStates = new Stack<Image>();

        #endregion

        #region Static Constructor

        /// <summary>
        /// Initializes static members of the StateAnimationControl class.
        /// </summary>
        static StateAnimationControl()
        {
            // ClipToBounds is forced on so content translated past the panel edges during a scroll
            // or slide is not drawn outside the panel.
            FrameworkElement.FocusableProperty.OverrideMetadata(typeof(StateAnimationControl),
                                                                new FrameworkPropertyMetadata(false));
            UIElement.ClipToBoundsProperty.OverrideMetadata(typeof(StateAnimationControl),
                                                            new FrameworkPropertyMetadata(true));
            FrameworkElement.FocusVisualStyleProperty.OverrideMetadata(typeof(StateAnimationControl),
                                                                       new FrameworkPropertyMetadata(null));
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Horizontal Content Alignment property backing field.
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(StateAnimationControl),
                                        new FrameworkPropertyMetadata(System.Windows.HorizontalAlignment.Stretch, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Gets or sets indication of horizontal content alignment.
        /// </summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        /// <summary>
        /// The Vertical Content Alignment property backing field.
        /// </summary>
        public static readonly DependencyProperty VerticalContentAlignmentProperty =
            DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(StateAnimationControl),
                                        new FrameworkPropertyMetadata(System.Windows.VerticalAlignment.Stretch, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Gets or sets indication of vertical content alignment.
        /// </summary>
        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

        /// <summary>
        /// The animation type property backing field.
        /// </summary>
        public static readonly DependencyProperty AnimationTypeProperty =
            DependencyProperty.Register("AnimationType", typeof(eStateAnimationType), typeof(StateAnimationControl),
                                        new UIPropertyMetadata(eStateAnimationType.ScrollFromRightToLeft));

        /// <summary>
        /// Gets or sets the type of animation.
        /// </summary>
        public eStateAnimationType AnimationType
        {
            // This value is read again at every call, so StartStateTransition and the next Animate
            // or Cancel call should see the same value: the scroll and slide paths animate the
            // TranslateTransform that StartStateTransition installed.
            get { return (eStateAnimationType)GetValue(AnimationTypeProperty); }
            set { SetValue(AnimationTypeProperty, value); }
        }

        /// <summary>
        /// The Duraton property backing field.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty =
            DependencyProperty.Register("AnimationDuration", typeof(double), typeof(StateAnimationControl),
                                        new UIPropertyMetadata((double)300));

        /// <summary>
        /// Gets or sets the animation duration.
        /// </summary>
        public double AnimationDuration
        {
            // In milliseconds (default 300); a value of zero or less makes StartStateTransition
            // return without taking a snapshot.
            get { return (double)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        /// <summary>
        /// The AnimationEnabled property backing field.
        /// </summary>
        public static readonly DependencyProperty AnimationEnabledProperty =
            DependencyProperty.Register("AnimationEnabled", typeof(bool), typeof(StateAnimationControl),
                                        new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether animations are enabled.
        /// </summary>
        public bool AnimationEnabled
        {
            get { return (bool)GetValue(AnimationEnabledProperty); }
            set { SetValue(AnimationEnabledProperty, value); }
        }

        #endregion

        #region Internal Implementation


        /// <summary>
        /// Measures the size in layout required for child elements and determines a size for the FrameworkElement-derived object.
        /// </summary>
        /// <param name="availableSize">The available size that parent can give to the child. May be infinity</param>
        /// <returns>The size that this Layout panel determines it needs during layout, based on its calculations of child elements and measuring</returns>
        ///
        protected override Size MeasureOverride(Size availableSize)
        {
            UIElementCollection children = Children;
            Size resultSize = new Size();

            // Every child is measured with the full available size, including any snapshot images,
            // whose desired size is their bitmap size because Stretch is None; the panel asks for
            // the largest width and the largest height found.
            foreach (UIElement child in children)
            {
                child.Measure(availableSize);
                resultSize.Width = Math.Max(resultSize.Width, child.DesiredSize.Width);
                resultSize.Height = Math.Max(resultSize.Height, child.DesiredSize.Height);
            }

            return resultSize;
        }

        /// <summary>
        /// Called to arrange and size the content of a Panel object.
        /// </summary>
        /// <param name="finalSize">The size that this element computes for the Panel.</param>
        /// <returns>The size of the arranged Panel.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            UIElementCollection children = Children;
            HorizontalAlignment horAlign = HorizontalContentAlignment;
            VerticalAlignment verAlign = VerticalContentAlignment;

            foreach (UIElement child in children)
            {
                Rect finalPositionRect;
                // Only when both alignments are Stretch does a child fill the whole panel.
                // Otherwise it keeps its desired size, and an axis left at Stretch, Left or Top
                // stays at offset 0.
                if (horAlign == HorizontalAlignment.Stretch && verAlign == VerticalAlignment.Stretch)
                    finalPositionRect = new Rect(finalSize);
                else
                {
                    finalPositionRect = new Rect(child.DesiredSize);

                    // Justify horizontally.
                    if (horAlign == HorizontalAlignment.Center) finalPositionRect.X = ((finalSize.Width - finalPositionRect.Width) / 2);
                    else if (horAlign == HorizontalAlignment.Right) finalPositionRect.X = (finalSize.Width - finalPositionRect.Width);

                    // Justify vertically.
                    if (verAlign == VerticalAlignment.Center) finalPositionRect.Y = ((finalSize.Height - finalPositionRect.Height) / 2);
                    else if (verAlign == VerticalAlignment.Bottom) finalPositionRect.Y = (finalSize.Height - finalPositionRect.Height);
                }

                child.Arrange(finalPositionRect);
            }
            // Children were already placed above; the base Panel call only returns finalSize as
            // the arranged size.
            return base.ArrangeOverride(finalSize);
        }
        private UIElement GetTransitionTarget()
        {
            // Child 0 is always the animated content; snapshots are appended after it, so they
            // draw on top of it.
            return Children[0];
        }

        public void StartStateTransition()
        {
            // Skips the transition when the panel has no size or no children, is not yet
            // initialized, or animation is off, since a zero-size bitmap cannot be rendered.
            if (ActualWidth == 0d || ActualHeight == 0d
                || !IsInitialized || Children.Count == 0
                || AnimationDuration <= 0 || !AnimationEnabled)
                return;

            UIElement targetElement = GetTransitionTarget();
            // The bitmap takes the panel's size truncated to whole pixels (for example, 120.7
            // becomes 120) at 96 dpi. It captures child 0 as it looks at this moment.
            RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)this.ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Default);
            renderTarget.Render(targetElement);
            // Freezing makes the captured image read-only and fixed.
            renderTarget.Freeze();

            Image state = new Image();
            state.SnapsToDevicePixels = true;
            state.Source = renderTarget;
            state.Stretch = Stretch.None;
            Children.Add(state);

            switch (AnimationType)
            {
                case eStateAnimationType.ScrollFromRightToLeft:
                case eStateAnimationType.SlideFromRightToLeft:
                    // Child 0 starts one full width to the right, so it is hidden under the
                    // snapshot until AnimateStateTransition slides its X offset back to 0. The
                    // other cases do the same to the left, below or above.
                    targetElement.RenderTransform = new TranslateTransform(targetElement.RenderSize.Width, 0);
                    break;
                case eStateAnimationType.ScrollFromLeftToRight:
                case eStateAnimationType.SlideFromLeftToRight:
                    targetElement.RenderTransform = new TranslateTransform(-targetElement.RenderSize.Width, 0);
                    break;
                case eStateAnimationType.ScrollUpwards:
                    targetElement.RenderTransform = new TranslateTransform(0, targetElement.RenderSize.Height);
                    break;
                case eStateAnimationType.ScrollDownards:
                    targetElement.RenderTransform = new TranslateTransform(0, -targetElement.RenderSize.Height);
                    break;
                case eStateAnimationType.FadeIn:
                    // FadeIn sets no transform and only hides the element; its fade-in animation
                    // restores the opacity.
                    targetElement.Opacity = 0;
                    break;
            }
            _ImageStates.Push(state);
        }

        /// <summary>
        /// Drops the most recent snapshot without animating and puts the content back in place. The
        /// opacity set for FadeIn is restored to full.
        /// </summary>
        public void CancelStateTransition()
        {
            if (_ImageStates.Count == 0) return;
            GetTransitionTarget().RenderTransform = null;
            if (AnimationType == eStateAnimationType.FadeIn)
                GetTransitionTarget().Opacity = 1;
            // Only the top snapshot is removed, so any older snapshots from earlier
            // StartStateTransition calls stay on screen.
            Children.Remove(_ImageStates.Pop());
        }

        public void AnimateStateTransition()
        {
            // With no pending snapshot, there is nothing to animate, so the call does nothing.
            if (_ImageStates.Count == 0) return;

            eStateAnimationType animType = AnimationType;
            UIElement target = GetTransitionTarget();
            // Popping here means the image is tracked only through _Animations from now on, until
            // its completion handler removes it.
            Image img = _ImageStates.Pop();

            switch (animType)
            {
                case eStateAnimationType.ScrollFromRightToLeft:
                case eStateAnimationType.ScrollFromLeftToRight:
                    StartHorizontalScrollAnimation(animType, target, img);
                    break;
                case eStateAnimationType.ScrollUpwards:
                case eStateAnimationType.ScrollDownards:
                    StartVerticalScrollAnimation(animType, target, img);
                    break;
                case eStateAnimationType.SlideFromRightToLeft:
                case eStateAnimationType.SlideFromLeftToRight:
                    StartHorizontalSlideAnimation(animType, target, img);
                    break;
                case eStateAnimationType.FadeIn:
                    StartFadeInAnimation(target, img);
                    break;
            }
        }

        private void StartFadeInAnimation(UIElement target, Image imageState)
        {
            // show element
            DoubleAnimation fadeInAnim = new DoubleAnimation();
            SetAnimationProperties(fadeInAnim);

            // Both fades share one duration, so the new content reaches full opacity just as the
            // snapshot reaches zero.
            double duration = AnimationDuration;
            fadeInAnim.From = 0;
            fadeInAnim.To = 1;
            fadeInAnim.Completed += ElementAnimationCompleted;
            fadeInAnim.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            target.BeginAnimation(OpacityProperty, fadeInAnim);
            // hide state image
            DoubleAnimation fadeOutAnim = new DoubleAnimation();
            SetAnimationProperties(fadeOutAnim);
            fadeOutAnim.From = 1;
            fadeOutAnim.To = 0;
            
            fadeOutAnim.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            fadeOutAnim.Completed += ImageAnimationCompleted;
            // This clock is both the key in _Animations and the clock that runs, so
            // ImageAnimationCompleted receives it as the sender.
            AnimationClock c = fadeOutAnim.CreateClock();
            _Animations[c] = imageState;
            imageState.ApplyAnimationClock(OpacityProperty, c);
        }

        private void StartVerticalScrollAnimation(eStateAnimationType animType, UIElement target, Image imageState)
        {
            DoubleAnimation animation = new DoubleAnimation();
            double duration = AnimationDuration;

            if (animType == eStateAnimationType.ScrollUpwards)
            {
                // Child 0 moves from one height below (or above) back to 0, while the snapshot
                // moves the other way by height + 1. For example, with a height of 100, child 0
                // goes from 100 to 0 and the snapshot from 0 to -101.
                animation.From = target.RenderSize.Height;
                animation.To = 0;
            }
            else
            {
                animation.From = -target.RenderSize.Height;
                animation.To = 0;
            }
            // The ratios are set after From and To here, and before them in the horizontal path;
            // the order makes no difference to the result.
            SetAnimationProperties(animation);
            animation.Completed += ElementAnimationCompleted;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            // This animates the TranslateTransform that StartStateTransition placed on child 0, so
            // a RenderTransform of another type at this point would not take the Y animation.
            target.RenderTransform.BeginAnimation(TranslateTransform.YProperty, animation);

            // animate field
            DoubleAnimation fieldAnim = new DoubleAnimation();
            SetAnimationProperties(fieldAnim);
            if (animType == eStateAnimationType.ScrollUpwards)
            {
                fieldAnim.From = 0;
                fieldAnim.To = -(target.RenderSize.Height + 1);
            }
            else
            {
                fieldAnim.From = 0;
                fieldAnim.To = (target.RenderSize.Height + 1);
            }

            fieldAnim.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            fieldAnim.Completed += ImageAnimationCompleted;
            AnimationClock c = fieldAnim.CreateClock();
            _Animations[c] = imageState;
            // The snapshot gets its own fresh transform, so its offset starts at 0 whatever
            // transform it had before.
            imageState.RenderTransform = new TranslateTransform(0, 0);
            imageState.RenderTransform.ApplyAnimationClock(TranslateTransform.YProperty, c);
        }

        private void StartHorizontalScrollAnimation(eStateAnimationType animType, UIElement target, Image imageState)
        {
            DoubleAnimation animation = new DoubleAnimation();
            SetAnimationProperties(animation);
            double duration = AnimationDuration;

            if (animType == eStateAnimationType.ScrollFromRightToLeft)
            {
                // Example: width 200 scrolling right to left moves child 0 from X = 200 to 0 while
                // the snapshot moves from 0 to -201, so the two slide together as one strip.
                animation.From = target.RenderSize.Width;
                animation.To = 0;
            }
            else
            {
                animation.From = -target.RenderSize.Width;
                animation.To = 0;
            }
            animation.Completed += ElementAnimationCompleted;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            target.RenderTransform.BeginAnimation(TranslateTransform.XProperty, animation);

            // animate field
            DoubleAnimation fieldAnim = new DoubleAnimation();
            SetAnimationProperties(fieldAnim);
            if (animType == eStateAnimationType.ScrollFromRightToLeft)
            {
                fieldAnim.From = 0;
                fieldAnim.To = -(target.RenderSize.Width + 1);
            }
            else
            {
                fieldAnim.From = 0;
                fieldAnim.To = (target.RenderSize.Width + 1);
            }

            fieldAnim.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            fieldAnim.Completed += ImageAnimationCompleted;
            AnimationClock c = fieldAnim.CreateClock();
            _Animations[c] = imageState;
            imageState.RenderTransform = new TranslateTransform(0, 0);
            imageState.RenderTransform.ApplyAnimationClock(TranslateTransform.XProperty, c);
        }

        private static void SetAnimationProperties(AnimationTimeline anim)
        {
            // The first 40 percent of the duration speeds up and the last 20 percent slows down;
            // with the default 300 ms, that is 120 ms of acceleration and 60 ms of deceleration.
            anim.AccelerationRatio = 0.4;
            anim.DecelerationRatio = 0.2;
        }

        private void StartHorizontalSlideAnimation(eStateAnimationType animType, UIElement target, Image imageState)
        {
            DoubleAnimation animation = new DoubleAnimation();
            double duration = AnimationDuration;
            if (animType == eStateAnimationType.SlideFromRightToLeft)
            {
                animation.From = target.RenderSize.Width;
                animation.To = 0;
            }
            else
            {
                animation.From = -target.RenderSize.Width;
                animation.To = 0;
            }
            SetAnimationProperties(animation);
            animation.Completed += ElementAnimationCompleted;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            target.RenderTransform.BeginAnimation(TranslateTransform.XProperty, animation);

            // animate field
            RectAnimation fieldAnim = new RectAnimation();
            SetAnimationProperties(fieldAnim);
            if (animType == eStateAnimationType.SlideFromRightToLeft)
            {
                // Right to left keeps the clip's left edge at 0 and shrinks its width to 0, so the
                // snapshot vanishes toward the left edge.
                fieldAnim.From = new Rect(target.RenderSize);
                fieldAnim.To = new Rect(new System.Windows.Size(0, target.RenderSize.Height));
            }
            else
            {
                fieldAnim.From = new Rect(target.RenderSize);
                // Left to right moves the clip's left edge to the full width while its width
                // shrinks to 0. For example, with a width of 200 it ends at Rect(200, 0, 0,
                // height), so the snapshot vanishes toward the right edge.
                fieldAnim.To = new Rect(target.RenderSize.Width, 0, 0, target.RenderSize.Height);
            }

            fieldAnim.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            fieldAnim.Completed += ImageAnimationCompleted;
            AnimationClock c = fieldAnim.CreateClock();
            _Animations[c] = imageState;
            RectangleGeometry rectangleGeometry = new RectangleGeometry(new Rect(target.RenderSize));
            imageState.Clip = rectangleGeometry;
            imageState.RenderTransform = new TranslateTransform(0, 0);
            // The clock drives the RectangleGeometry's Rect, while the key in _Animations is that
            // same clock; this lets ImageAnimationCompleted match it.
            rectangleGeometry.ApplyAnimationClock(RectangleGeometry.RectProperty, c);
        }

        private void ElementAnimationCompleted(object sender, EventArgs e)
        {
            // The handler acts on the current child 0 rather than on the sender, and it drops the
            // transform before the checks below.
            UIElement target = Children[0];
            target.RenderTransform = null;

            // When child 0 has no animated properties, clearing the transform is all that is
            // needed.
            if(!target.HasAnimatedProperties)
                return;
            if (AnimationType == eStateAnimationType.FadeIn)
            {
                // Passing null removes the opacity animation's hold on the value, so the plain
                // assignment of 1 after it takes effect.
                target.BeginAnimation(OpacityProperty, null);
                target.Opacity = 1;
            }
            else
            {
                target.BeginAnimation(RenderTransformProperty, null);
            }
        }

        private void ImageAnimationCompleted(object sender, EventArgs e)
        {
            // The sender is the AnimationClock stored as the key when the snapshot animation was
            // started, so it finds the matching image.
            Image imgElement = _Animations[sender] as Image;
            _Animations.Remove(sender);
            Children.Remove(imgElement);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether Effects engine is running any animation.
        /// </summary>
        public bool IsAnimating
        {
            // This counts only snapshot animations started by AnimateStateTransition; a snapshot
            // that was only pushed by StartStateTransition does not make this true.
            get { return _Animations.Count > 0; }
        }

        #endregion
    }
}
