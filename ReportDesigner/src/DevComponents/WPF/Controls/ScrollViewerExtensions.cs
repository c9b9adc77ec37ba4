/*
 * Extension methods that report the size available to a ScrollViewer's content. When a scroll bar
 * is shown, they read the size of the first ScrollContentPresenter found below the viewer, which
 * leaves out the bar; otherwise they use the viewer's own ActualWidth and ActualHeight.
 */
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    public static class ScrollViewerExtensions
    {
        public static double UsableActualWidth(this ScrollViewer scrollViewer)
        {   
            double width = 0;
            // Only the vertical bar takes width. For example, a 300-wide viewer whose presenter
            // measures 283 returns 283; with no presenter, or a presenter width of 0, it returns
            // 300.
            if (scrollViewer.ComputedVerticalScrollBarVisibility != System.Windows.Visibility.Collapsed)
            {
                var contentPresenter = scrollViewer.GetFirstDescendent<ScrollContentPresenter>();
                if(contentPresenter != null)
                    width = contentPresenter.ActualWidth;
            }

            if (width == 0) width = scrollViewer.ActualWidth;

            return width;
        }

        public static double UsableActualHeight(this ScrollViewer scrollViewer)
        {
            double height = 0;
            if (scrollViewer.ComputedHorizontalScrollBarVisibility != System.Windows.Visibility.Collapsed)
            {
                var contentPresenter = scrollViewer.GetFirstDescendent<ScrollContentPresenter>();
                if (contentPresenter != null)
                    height = contentPresenter.ActualHeight;
            }

            if (height == 0) height = scrollViewer.ActualHeight;

            return height;
        }

        public static void GetUsableActualHeightAndWidth(this ScrollViewer scrollViewer, out double width, out double height)
        {
            // A visible bar on either axis takes both sizes from the presenter. Unlike the
            // single-axis methods, a presenter size of 0 is returned as it is rather than
            // replaced.
            if (scrollViewer.ComputedVerticalScrollBarVisibility != System.Windows.Visibility.Collapsed || scrollViewer.ComputedHorizontalScrollBarVisibility != System.Windows.Visibility.Collapsed)
            {
                var contentPresenter = scrollViewer.GetFirstDescendent<ScrollContentPresenter>();
                if (contentPresenter != null)
                {
                    width = contentPresenter.ActualWidth;
                    height = contentPresenter.ActualHeight;
                    return;
                }
            }

            width = scrollViewer.ActualWidth;
            height = scrollViewer.ActualHeight;
        }
    }
}
