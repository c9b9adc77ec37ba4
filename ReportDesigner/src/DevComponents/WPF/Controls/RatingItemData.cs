using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Base object for all data that determines how to display a rating item.
    /// </summary>
    public abstract class RatingItemData
    {
        /// <summary>
        /// Gets or sets whether this <see cref="RatingItemData"/> is set directly on a 
        /// <see cref="RatingControl"/>.
        /// </summary>
        internal bool IsSetOnRatingControl { get; set; }

        /// <summary>
        /// Gets or sets the key that will be used to find a <see cref="Style"/> for items.
        /// </summary>
        public ComponentResourceKey StyleKey { get; set; }
    }
}
