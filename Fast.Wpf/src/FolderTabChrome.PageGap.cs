using System.Windows;

namespace Fast.Wpf
{
    public sealed partial class FolderTabChrome
    {
        /// <summary>
        /// The selected tab opens the page border where it joins the page: the gap spans the tab and
        /// its scoops and tails, less <see cref="SeamOverlap"/> at each end so the tail and the page
        /// line meet in one seam.
        /// </summary>
        private void PublishPageGap(double w, double h, double baseline, double scoop, double tipExtend, TabStripPlacement placement)
        {
            if (TemplatedParent is not System.Windows.Controls.TabItem { IsSelected: true })
                return;
            var frame = FindPageFrame();
            if (frame == null)
                return;

            var vertical = placement == TabStripPlacement.Left || placement == TabStripPlacement.Right;
            var reach = Math.Max(0, scoop + tipExtend - SeamOverlap);
            var start = vertical ? new Point(baseline, -reach) : new Point(-reach, baseline);
            try
            {
                var onFrame = TranslatePoint(start, frame);
                frame.SetGap(placement, vertical ? onFrame.Y : onFrame.X, (vertical ? h : w) + 2 * reach);
            }
            catch (System.InvalidOperationException)
            {
                // Not connected to the page yet: the next render publishes the gap.
                frame.ClearGap();
            }
        }
    }
}
