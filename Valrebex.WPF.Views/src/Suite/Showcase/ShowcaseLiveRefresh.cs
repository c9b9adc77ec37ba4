/*
 * Keeps a view rebuilt while it is loaded by tying one shared handler to the sample and analyte
 * selection coordinators and the three filter coordinators. On Loaded, Attach subscribes that
 * handler once and calls rebuild straight away. On Unloaded, it removes the handler from all five
 * sources. While the view is not loaded the handler does nothing. When an event arrives off the
 * view's UI thread, the handler queues rebuild on the view's dispatcher instead of calling it
 * directly.
 */
using System;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Showcase
{
    internal static class ShowcaseLiveRefresh
    {
        public static void Attach(System.Windows.FrameworkElement view, Action rebuild)
        {
            EventHandler handler = (_, _) =>
            {
                if (!view.IsLoaded)
                    return;
                if (!view.Dispatcher.CheckAccess())
                {
                    view.Dispatcher.BeginInvoke(rebuild);
                    return;
                }

                rebuild();
            };

            // Shared by both lambdas so subscribe and unsubscribe stay paired: a second Loaded
            // without an Unloaded in between only rebuilds, and an Unloaded with no prior
            // subscribe does nothing.
            var listening = false;
            view.Loaded += (_, _) =>
            {
                if (!listening)
                {
                    listening = true;
                    SampleSelectionCoordinator.Current.SelectionChanged += handler;
                    AnalyteQuantSelectionCoordinator.Current.SelectionChanged += handler;
                    SampleGroupFilterCoordinator.FilterChanged += handler;
                    CompoundGroupFilterCoordinator.FilterChanged += handler;
                    AcqKeyFilterCoordinator.FilterChanged += handler;
                }

                rebuild();
            };

            view.Unloaded += (_, _) =>
            {
                if (!listening)
                    return;

                listening = false;
                SampleSelectionCoordinator.Current.SelectionChanged -= handler;
                AnalyteQuantSelectionCoordinator.Current.SelectionChanged -= handler;
                SampleGroupFilterCoordinator.FilterChanged -= handler;
                CompoundGroupFilterCoordinator.FilterChanged -= handler;
                AcqKeyFilterCoordinator.FilterChanged -= handler;
            };
        }
    }
}
