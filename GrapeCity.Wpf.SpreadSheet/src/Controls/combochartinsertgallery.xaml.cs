/*
 * A compact combo-style control that shows the localized description of the chosen chart type and
 * hosts a ComboChartInsertControl, keeping both SelectedChart values in step. When the inner
 * control loads, it receives the gallery's value. When the user commits an item there, the gallery
 * copies it back, which updates the text and raises the gallery's bubbling SelectedChartChanged
 * through the property callback. Key presses on comboChart are forwarded to the inner control once
 * it is known.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Resources;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    /// <summary>
    /// Interaction logic for ComboChartInsertGallery.xaml
    /// </summary>
    internal partial class ComboChartInsertGallery : UserControl
    {
        /// <summary>
        /// The default is "ClusteredColumn"; the callback runs only when the stored value actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty SelectedChartProperty = DependencyProperty.Register("SelectedChart", typeof(string), typeof(ComboChartInsertGallery), new UIPropertyMetadata("ClusteredColumn", OnSelectedChartChanged));
        public static readonly RoutedEvent SelectedChartChangedEvent = EventManager.RegisterRoutedEvent("SelectedChartChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ComboChartInsertGallery));

        /// <summary>
        /// Copy used only to build the description text. A SetValue that bypasses the CLR setter,
        /// such as a binding, updates neither this copy nor ChartText.
        /// </summary>
        private string _selectedChart;
        public string SelectedChart
        {
            get
            {
                return (string)GetValue(SelectedChartProperty);
            }
            set
            {
                this._selectedChart = value;
                // The text is updated before SetValue, so SelectedChartChanged handlers already
                // see the new description.
                this.ChartText.Text = GetSelectedChartText();
                SetValue(SelectedChartProperty, value);
            }
        }

        static ComboChartInsertGallery()
        {
            // Local tab navigation makes Tab order among the children evaluated within this
            // control.
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(
                typeof(ComboChartInsertGallery),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
        }

        private ResourceManager resourceManager
        {
            get
            {
                return UI.ResourceManagers.InsertChart;
            }
        }

        private string GetSelectedChartText()
        {
            if (!string.IsNullOrEmpty(_selectedChart))
            {
                // Looks up "Charts." plus the name, e.g. "Charts.ClusteredColumn".
                return resourceManager.GetString("Charts." + this._selectedChart);
            }

            return null;
        }

        public ComboChartInsertGallery(string chartName = "ClusteredColumn")
        {
            InitializeComponent();
            this.SelectedChart = chartName;
            this.ChartText.Text = GetSelectedChartText();
        }

        private void comboChart_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The reference is set only when the inner control loads or an item is clicked. Before
            // that, keys are not forwarded.
            if(this.chartInsertControl != null)
            {
                this.chartInsertControl.ProcessKeyDown(sender, e);
            }
        }

        private static void OnSelectedChartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboChart = d as ComboChartInsertGallery;
            if(SelectedChartChangedEvent != null)
            {
                comboChart.RaiseEvent(new RoutedEventArgs(SelectedChartChangedEvent, comboChart));
            }
        }

        public event RoutedEventHandler SelectedChartChanged
        {
            add { this.AddHandler(SelectedChartChangedEvent, value); }
            remove { this.RemoveHandler(SelectedChartChangedEvent, value); }
        }

        /// <summary>
        /// Captured from event senders rather than from a named element.
        /// </summary>
        private ComboChartInsertControl chartInsertControl;
        private void chartGallery_ItemClicked(object sender, RoutedEventArgs e)
        {
            chartInsertControl = sender as ComboChartInsertControl;

            // change the chart type
            this.SelectedChart = chartInsertControl.SelectedChart;
        }

        private void chartGallery_Loaded(object sender, RoutedEventArgs e)
        {
            chartInsertControl = sender as ComboChartInsertControl;
            // Pushes the gallery's value into the inner control; this raises the inner
            // SelectedChartChanged but not ItemClicked.
            chartInsertControl.SelectedChart = this.SelectedChart;
            this.ChartText.Text = GetSelectedChartText();
        }

        private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus landing on the UserControl itself is redirected to comboChart, and the
            // original focus change is marked handled.
            if (e.NewFocus == this)
            {
                this.comboChart.Focus();
                e.Handled = true;
            }
        }
    }
}
