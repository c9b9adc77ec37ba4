/*
 * Control marking the edge of pinned columns. A Pin dependency property, Left by default, tells
 * which side it serves, and the static constructor sets both the default style key and a component
 * resource key for its background resource.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class PinnedColumnsSeparator : Control
    {
        public static readonly ComponentResourceKey BackgroundKey;

        public static readonly DependencyProperty PinProperty = DependencyProperty.Register(
            "Pin",
            typeof(ColumnPin),
            typeof(PinnedColumnsSeparator),
            new UIPropertyMetadata(ColumnPin.Left));

        static PinnedColumnsSeparator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PinnedColumnsSeparator), new FrameworkPropertyMetadata(typeof(PinnedColumnsSeparator)));
            BackgroundKey = new ComponentResourceKey(typeof(PinnedColumnsSeparator), "BackgroundKey");
        }

        public ColumnPin Pin
        {
            get { return (ColumnPin)GetValue(PinProperty); }
            // SetCurrentValue leaves any binding on Pin in place.
            set { SetCurrentValue(PinProperty, value); }
        }
    }
}
