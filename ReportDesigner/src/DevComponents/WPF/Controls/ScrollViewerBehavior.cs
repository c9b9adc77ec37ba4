/*
 * Adds attached properties to ScrollViewer. Two offset properties pass each new value to
 * ScrollToHorizontalOffset or ScrollToVerticalOffset, so the offsets can be bound or animated. A
 * FadeOutPeriod property hides the scroll bars while the mouse is idle. Setting FadeOutPeriod
 * looks up or creates one FadeOutHelper per viewer in a shared static list and hands it the
 * period. The helper waits until the viewer is loaded, collects its scroll bars and makes them
 * transparent. A DispatcherTimer and two opacity storyboards then drive the bars: moving the mouse
 * over the viewer fades them in and starts the timer, a tick fades them out, and hovering a bar
 * keeps them fully shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    public static class ScrollViewerBehavior
    {
        /// <summary>
        /// ScrollViewer.HorizontalOffset is read-only, so this property sends each new value to
        /// ScrollToHorizontalOffset instead. The callback runs only when the value changes, so
        /// setting 0 while the default of 0 still holds does nothing. Because of the cast, only a
        /// ScrollViewer may carry this property.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double),
                typeof(ScrollViewerBehavior), new UIPropertyMetadata(0.0, (s, e) => ((ScrollViewer)s).ScrollToHorizontalOffset((double)e.NewValue)));
        /// <summary>
        /// Works like HorizontalOffset for the vertical axis. Its accessors accept any
        /// DependencyObject, but the callback still casts the target to ScrollViewer.
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached("VerticalOffset", typeof(double),
                typeof(ScrollViewerBehavior), new UIPropertyMetadata(0.0, (s, e) => ((ScrollViewer)s).ScrollToVerticalOffset((double)e.NewValue)));
        /// <summary>
        /// The period is the idle time before the bars start to fade, not the length of the fade,
        /// which is fixed at three seconds in CreateStoryboard.
        /// </summary>
        public static readonly DependencyProperty FadeOutPeriodProperty = DependencyProperty.RegisterAttached("FadeOutPeriod", typeof(Duration),
                typeof(ScrollViewerBehavior), new UIPropertyMetadata(default(Duration), (s, e) =>
                {
                    Duration duration = (Duration)e.NewValue;
                    // A helper is created only for a positive period. For example, a period of
                    // zero on a viewer that never had a helper finds none and stops here, while
                    // zero on a viewer that has one reaches the Duration setter, which unwires
                    // everything.
                    FadeOutHelper helper = GetFadeOutHelper((ScrollViewer)s, duration.TimeSpan.TotalSeconds > 0);
                    if (helper == null)
                    {
                        return;
                    }
                    helper.Duration = duration;
                }));

        /// <summary>
        /// Created on first use in GetFadeOutHelper and shared by all viewers. It holds at most one
        /// helper per viewer, because a helper is added only when FindHelper returns none.
        /// </summary>
        private static WeakElementHelperList<ScrollViewer> _FadeOutHelpers;

        public static double GetHorizontalOffset(ScrollViewer obj)
        {
            return (double)obj.GetValue(HorizontalOffsetProperty);
        }

        public static void SetHorizontalOffset(ScrollViewer obj, double value)
        {
            obj.SetValue(HorizontalOffsetProperty, value);
        }

        public static double GetVerticalOffset(DependencyObject obj)
        {
            return (double)obj.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject obj, double value)
        {
            obj.SetValue(VerticalOffsetProperty, value);
        }

        public static Duration GetFadeOutPeriod(ScrollViewer obj)
        {
            return (Duration)obj.GetValue(FadeOutPeriodProperty);
        }

        public static void SetFadeOutPeriod(ScrollViewer obj, Duration value)
        {
            obj.SetValue(FadeOutPeriodProperty, value);
        }

        /// <summary>
        /// Returns the viewer's existing helper, or, when create is true, a new one registered in
        /// the shared list; with create false the result can be null.
        /// </summary>
        private static FadeOutHelper GetFadeOutHelper(ScrollViewer scrollViewer, bool create)
        {
            if (_FadeOutHelpers == null)
            {
                _FadeOutHelpers = new WeakElementHelperList<ScrollViewer>();
            }

            var helper = (FadeOutHelper)_FadeOutHelpers.FindHelper(scrollViewer);
            if (helper == null && create)
            {
                helper = new FadeOutHelper(scrollViewer);
                _FadeOutHelpers.AddHelper(helper);
            }
            return helper;
        }

        /// <summary>
        /// Per-viewer fade state. The scroll bar list, the storyboards and the timer all belong to
        /// one ScrollViewer and are rewired each time Duration is set.
        /// </summary>
        private class FadeOutHelper : IWeakElementHelper<ScrollViewer>
        {
            private readonly List<ScrollBar> _ScrollBars = new List<ScrollBar>();
            private Storyboard _FadeOutStoryboard;
            private Storyboard _FadeInStoryboard;
            /// <summary>
            /// True from the start of a fade-in until the next fade-out, so repeated mouse moves do
            /// not restart the fade-in storyboard.
            /// </summary>
            private bool _IsScrollBarVisible;
            private ScrollViewer _ScrollViewer;
            private DispatcherTimer _Timer;
            private Duration _Duration;

            public FadeOutHelper(ScrollViewer scrollViewer)
            {
                _ScrollViewer = scrollViewer;
            }

            public ScrollViewer Element
            {
                get { return _ScrollViewer; }
            }

            public Duration Duration
            {
                get { return _Duration; }
                set
                {
                    _Duration = value;
                    // Unwires first, so setting the period again does not stack handlers.
                    TearDown();
                    if (_Duration.TimeSpan.TotalSeconds > 0)
                    {
                        Setup();
                    }
                }
            }

            private void Setup()
            {
                // The scroll bars come from the applied template, so before loading the work is
                // deferred to a one-shot Loaded handler that calls Setup again.
                if (!_ScrollViewer.IsLoaded)
                {
                    _ScrollViewer.Loaded += HandleScrollViewerLoaded;
                    return;
                }
                _ScrollViewer.PreviewMouseMove += HandleScrollViewerMouseMove;

                if (_Timer == null)
                {
                    // The timer is made once and kept across TearDown, and it runs at a low
                    // dispatcher priority. Its interval is the period, so a period of 2 seconds
                    // starts the fade-out 2 seconds after the timer starts.
                    _Timer = new DispatcherTimer(DispatcherPriority.ContextIdle, _ScrollViewer.Dispatcher);
                    _Timer.Interval = Duration.TimeSpan;
                }
                _Timer.Tick += HandleTimerTick;

                var scrollBars = _ScrollViewer.GetVisuals<ScrollBar>();
                foreach (var scrollBar in scrollBars)
                {
                    scrollBar.MouseEnter += HandleScrollBarMouseEntered;
                    scrollBar.MouseLeave += HandleScrollBarMouseLeave;
                    scrollBar.MouseMove += HandleScrollBarMouseMove;
                    // The bars start invisible. SetCurrentValue changes the shown opacity without
                    // replacing a binding or style setter on Opacity.
                    scrollBar.SetCurrentValue(UIElement.OpacityProperty, (double)0);
                    _ScrollBars.Add(scrollBar);
                }
            }

            /// <summary>
            /// Undoes Setup: it stops the timer, removes every handler, restores full opacity and
            /// stops both storyboards. Removing a handler that was never added has no effect, so
            /// this also works on a helper that never reached Setup.
            /// </summary>
            private void TearDown()
            {
                _ScrollViewer.Loaded -= HandleScrollViewerLoaded;
                if (_Timer != null)
                {
                    _Timer.Stop();
                    _Timer.Tick -= HandleTimerTick;
                }
                _ScrollViewer.PreviewMouseMove -= HandleScrollViewerMouseMove;
                foreach (var scrollBar in _ScrollBars)
                {
                    scrollBar.MouseEnter -= HandleScrollBarMouseEntered;
                    scrollBar.MouseLeave -= HandleScrollBarMouseLeave;
                    scrollBar.MouseMove -= HandleScrollBarMouseMove;
                    scrollBar.Opacity = 1;
                }
                _ScrollBars.Clear();

                if (_FadeInStoryboard != null)
                {
                    // Stop acts only on storyboards begun as controllable, which is why both are
                    // begun with true; stopping removes the animated opacity.
                    _FadeInStoryboard.Stop(_ScrollViewer);
                }

                if (_FadeOutStoryboard != null)
                {
                    _FadeOutStoryboard.Stop(_ScrollViewer);
                }
            }

            private void HandleScrollViewerLoaded(object sender, RoutedEventArgs e)
            {
                _ScrollViewer.Loaded -= HandleScrollViewerLoaded;
                Setup();
            }

            /// <summary>
            /// PreviewMouseMove on the viewer fires for movement anywhere inside it, including over
            /// the bars, so every move shows the bars and starts the countdown.
            /// </summary>
            private void HandleScrollViewerMouseMove(object sender, MouseEventArgs e)
            {
                _Timer.Start();
                DoFadeInAnimation();
            }

            private void HandleScrollBarMouseMove(object sender, MouseEventArgs e)
            {
                // For the same move, this runs after the viewer's PreviewMouseMove has started the
                // timer, so the bars do not fade while the pointer stays on one.
                _Timer.Stop();
            }

            private void HandleScrollBarMouseEntered(object sender, MouseEventArgs e)
            {
                // Hovering a bar cancels any fade in progress and shows every bar at full opacity.
                // The countdown resumes only when the pointer leaves the bar.
                _Timer.Stop();
                if (_FadeInStoryboard != null)
                {
                    _FadeInStoryboard.Stop(_ScrollViewer);
                }

                if (_FadeOutStoryboard != null)
                {
                    _FadeOutStoryboard.Stop(_ScrollViewer);
                }

                foreach (var scrollBar in _ScrollBars)
                {
                    scrollBar.SetCurrentValue(UIElement.OpacityProperty, (double)1);
                }
            }

            private void HandleScrollBarMouseLeave(object sender, MouseEventArgs e)
            {
                _Timer.Start();
            }

            private void HandleTimerTick(object sender, EventArgs e)
            {
                // The timer is stopped here, so one idle period produces a single fade-out until
                // the mouse moves again.
                _Timer.Stop();
                DoFadeOutAnimation();
            }

            private void DoFadeInAnimation()
            {
                if (_IsScrollBarVisible)
                {
                    return;
                }

                _IsScrollBarVisible = true;
                if (_FadeInStoryboard == null)
                {
                    // Built lazily from the bars collected at that moment, with one animation per
                    // bar.
                    _FadeInStoryboard = CreateStoryboard(1);
                }
                _FadeInStoryboard.Begin(_ScrollViewer, true);
            }

            private void DoFadeOutAnimation()
            {
                if (_FadeOutStoryboard == null)
                {
                    _FadeOutStoryboard = CreateStoryboard(0);
                }
                _IsScrollBarVisible = false;
                _FadeOutStoryboard.Begin(_ScrollViewer, true);
            }

            /// <summary>
            /// Each animation has a To value but no From, so a fade starts from the opacity the bar
            /// shows at that moment. For example, a fade-out begun halfway through a fade-in runs
            /// from about 0.5 to 0 over the full three seconds.
            /// </summary>
            private Storyboard CreateStoryboard(double toOpacity)
            {
                var storyboard = new Storyboard();
                foreach (var scrollBar in _ScrollBars)
                {
                    var animation = new DoubleAnimation { To = toOpacity, Duration = new Duration(TimeSpan.FromSeconds(3)) };
                    Storyboard.SetTarget(animation, scrollBar);
                    Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
                    storyboard.Children.Add(animation);
                }

                return storyboard;
            }
        }
    }
}
