/*
 * Selectable cell whose Color dependency property sets its background. Each change to Color runs
 * the static callback, which passes the old and new values to the virtual OnColorChanged, which
 * then paints a solid brush of the new color.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace DevComponents.WpfEditors
{
	[DesignTimeVisible(false)]
	public class CombCell : SelectableControl
	{
		#region Static Constructor

		static CombCell()
        {
			// Overriding the default style key makes WPF apply a theme style keyed to CombCell
			// rather than the base control's style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(CombCell), new FrameworkPropertyMetadata(typeof(CombCell)));
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Color dependency property.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = 
            DependencyProperty.Register("Color",typeof(Color),typeof(CombCell), new UIPropertyMetadata(Colors.Black, OnColorChanged));

        private static void OnColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CombCell cell = o as CombCell;
            if (cell == null)
                return;

            cell.OnColorChanged((Color)e.OldValue,(Color) e.NewValue);
        }

        /// <summary>
        /// Called when value of Color dependency is changing.
        /// </summary>
        protected virtual void OnColorChanged(Color oldValue,Color newValue)
        {
            // The Black default never reaches this method, because WPF runs the callback only on
            // changes, so Background keeps its styled value until Color is first set.
            base.Background = new SolidColorBrush(newValue);
        }

        /// <summary>
        /// Gets or sets the combination color.
        /// </summary>
        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        #endregion
    }
}
