/*
 * Stroked rating item data that carries path geometry and selects the path-based rating style key
 * when created.
 */
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    public class PathRatingItemData : StrokedRatingItemData
    {
        public PathRatingItemData()
        {
            StyleKey = RatingItem.PathBasedStyleKey;
        }

        public virtual Geometry PathData { get; set; }
    }
}
