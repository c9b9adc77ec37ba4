using System.Windows.Controls;
using System.Windows.Input;

namespace ReportDesign.Controls
{
    /// <summary>
    /// A scroll viewer that can leave the arrow keys to its content (the style galleries move
    /// their selection with them) instead of scrolling.
    /// </summary>
    internal class CustomScrollViewer : ScrollViewer
    {
        internal bool IsContinueDirectionalEvent { get; set; }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (IsContinueDirectionalEvent)
            {
                switch (e.Key)
                {
                    case Key.Right:
                    case Key.Left:
                    case Key.Up:
                    case Key.Down:
                        return;
                }
            }
            base.OnKeyDown(e);
        }
    }
}
