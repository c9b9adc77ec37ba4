using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// An item within a rating column.
    /// </summary>
    [DesignTimeVisible(false)]
    public class RatingItem:Control
    {
        /// <summary>
        /// The resource key for the path-based style.
        /// </summary>
        public static readonly ComponentResourceKey PathBasedStyleKey;

        /// <summary>
        /// The resource key for the image-based style.
        /// </summary>
        public static readonly ComponentResourceKey ImageBasedStyleKey;

        /// <summary>
        /// Both keys must be ready before any theme dictionary resolves them; the metadata override
        /// makes the theme style keyed by RatingItem the default look.
        /// </summary>
        static RatingItem()
        {
            PathBasedStyleKey = new ComponentResourceKey(typeof(RatingItem), "PathBasedStyleKey");
            ImageBasedStyleKey = new ComponentResourceKey(typeof(RatingItem), "ImageBasedStyleKey");
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RatingItem), new FrameworkPropertyMetadata(typeof(RatingItem)));
        }

        /// <summary>
        /// Read-only from outside; the default of 1.0 means a whole item is shown when no fraction
        /// has been set.
        /// </summary>
        private static readonly DependencyPropertyKey AverageRatingFractionPropertyKey = DependencyProperty.RegisterReadOnly("AverageRatingFraction", typeof(Double), typeof(RatingItem), new UIPropertyMetadata((Double)1.0));
        /// <summary>
        /// Indentifies the <see cref="AverageRatingFraction"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AverageRatingFractionProperty = AverageRatingFractionPropertyKey.DependencyProperty;
        /// <summary>
        /// Gets the amount to fraction to display for the average rating. This is represented as an
        /// amount between 0.0 and 1.0 (inclusive).
        /// </summary>
        public Double AverageRatingFraction
        {
            get { return (Double)GetValue(AverageRatingFractionProperty);}
            // Only code in this assembly can set it; callers are expected to keep it within 0.0 to
            // 1.0.
            internal set { SetValue(AverageRatingFractionPropertyKey, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Data"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            "Data", typeof(RatingItemData), typeof(RatingItem), new UIPropertyMetadata(null, (s, e) => ((RatingItem)s).HandleDataChanged((RatingItemData)e.OldValue, (RatingItemData)e.NewValue)));
        /// <summary>
        /// Gets or sets the <see cref="RatingItemData"/> that specifies more details about how this item is to be displayed.
        /// </summary>
        public RatingItemData Data
        {
            get
            {
                return (RatingItemData)GetValue(DataProperty);
            }
            set
            {
                // SetCurrentValue changes the value without replacing a binding or style setter
                // that targets this property.
                SetCurrentValue(DataProperty, value);
            }
        }

        /// <summary>
        /// A null or control-owned data object leaves the current Style untouched, so clearing Data
        /// never clears the style.
        /// </summary>
        private void HandleDataChanged(RatingItemData oldData, RatingItemData newData)
        {
            // If the item data is set via the RatingControl then we don't want to handle anything here.
            if (newData == null || newData.IsSetOnRatingControl)
                return;

            // If this object does not have a key then we want to keep the current style.
            if (newData.StyleKey == null)
                return;

            // When no resource matches the key, the cast yields null and the local Style is
            // cleared, so the theme default style applies again.
            Style = TryFindResource(newData.StyleKey) as Style;
        }

        private static readonly DependencyPropertyKey StatePropertyKey = DependencyProperty.RegisterReadOnly(
            "State", typeof(RatingItemState), typeof(RatingItem), new UIPropertyMetadata(RatingItemState.Unrated));
        /// <summary>
        /// Identifies the <see cref="State"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StateProperty = StatePropertyKey.DependencyProperty;
        /// <summary>
        /// Gets the current <see cref="RatingItemState"/> of this item.
        /// </summary>
        public RatingItemState State
        {
            get { return (RatingItemState)GetValue(StateProperty); }
            // Only code in this assembly sets the state; outside code reads it, for example from
            // triggers.
            internal set { SetValue(StatePropertyKey, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(Int32), typeof(RatingItem), new UIPropertyMetadata(0));
        /// <summary>
        /// Gets or sets the integer value that represents this rating item's value. If an item has no 
        /// value specified then it is the same as specifying a 0 value.
        /// </summary>
        public Int32 Value
        {
            get { return (Int32)GetValue(ValueProperty); }
            // SetCurrentValue keeps any existing binding on Value in place.
            set { SetCurrentValue(ValueProperty, value); }
        }

        /// <summary>
        /// Specifies the current selection state of the <see cref="RatingItem"/>.
        /// </summary>
        public enum RatingItemState
        {
            /// <summary>
            /// The item is neither selected or is under preview.
            /// </summary>
            Unrated,
            /// <summary>
            /// The item's selection status is being previewed (meaning the mouse is over the item or the
            /// default item) and the item is not selected.
            /// </summary>
            PreviewUnrated,
            /// <summary>
            /// The item is selected but is not under preview.
            /// </summary>
            Rated,
            /// <summary>
            /// The item is currently selected (it is the default item or there was a selection because
            /// an item was clicked) and is also under preview because the mouse is over the item.
            /// </summary>
            PreviewRated,
            /// <summary>
            /// The item is not selected but the control is displaying the average rating using this
            /// item's area. This means that the <see cref="RatingControl.AverageValue"/> is not a whole
            /// number and has fractional parts (1.5, 2.3, etc.).
            /// </summary>
            AverageRated

        }
    }
}
