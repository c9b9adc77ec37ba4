/*
 * Control marking the edge of pinned rows. A Pin dependency property, Top by default, tells which
 * side it serves, and the static constructor sets both the default style key and a component
 * resource key for its background resource.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class PinnedRowsSeparator : Control
    {
        public static readonly ComponentResourceKey BackgroundKey;

        public static readonly DependencyProperty PinProperty = DependencyProperty.Register(
            "Pin",
            typeof(RowPin),
            typeof(PinnedRowsSeparator),
            new UIPropertyMetadata(RowPin.Top));

        static PinnedRowsSeparator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PinnedRowsSeparator), new FrameworkPropertyMetadata(typeof(PinnedRowsSeparator)));
            BackgroundKey = new ComponentResourceKey(typeof(PinnedRowsSeparator), "BackgroundKey");
        }

        public RowPin Pin
        {
            get { return (RowPin)GetValue(PinProperty); }
            // SetCurrentValue leaves any binding on Pin in place.
            set { SetCurrentValue(PinProperty, value); }
        }
    }
}
