/*
 * Dialog page for the negative-value settings of a data bar: fill color, border color and axis
 * placement. The constructor builds the XAML controls, fills their labels from the conditional
 * formatting string resources, wires Checked handlers and attaches the three color pickers to the
 * spread. Each handler makes its option group behave exclusively by clearing the other choices,
 * and enables the related color picker only when the chosen option uses it. The IDialogControl
 * members accept any state and apply nothing, and no control state is read back in this class.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for DataBarNegativeSetting.xaml
    /// </summary>
    internal partial class DataBarNegativeSetting : UserControl, IDialogControl
    {
        BelnoRex _spread;

        public DataBarNegativeSetting(BelnoRex spread)
        {
            // Must run first, because every later step uses named controls that are created here.
            InitializeComponent();
            _spread = spread;
            InitResources();
            InitEvent();
            // All three color pickers are bound to the same spread.
            this.fillColorDiaglog.AttachSpread(this._spread, false);
            this.axisColorDiaglog.AttachSpread(this._spread, false);
            this.borderColorDiaglog.AttachSpread(this._spread, false);
        }

        /// <summary>
        /// Toggles replace each other in groups: fill color against positive fill color, border
        /// color against positive border color, and the three axis options among themselves.
        /// </summary>
        private void InitEvent()
        {
            this.fillColorButton.Checked += FillColorButton_Checked;
            this.usePositiveColorButton.Checked += UsePositiveColorButton_Checked;
            this.borderColorButton.Checked += BorderColorButton_Checked;
            this.usePositiveBorderColorButton.Checked += UsePositiveBorderColorButton_Checked;
            this.axisAuto.Checked += AxisAuto_Checked;
            this.axisMid.Checked += AxisMid_Checked;
            this.axisNone.Checked += AxisNone_Checked;
        }

        private void InitResources()
        {
            this.labelNegativeFillColor.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_NegativeBarFillColor");
            this.fillColorButton.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_FillColor");
            this.lableNegativeBorderColor.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_NegativeBarBorderColor");
            this.borderColorButton.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_BorderColor");
            this.usePositiveBorderColorButton.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_UsePositiveBorderColor");
            this.labelAxisSettings.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_AxisSettings");
            this.labelAxisSettingDescription.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_AxisSettingsDescription");
            this.axisAuto.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_AutoAxis");
            this.axisMid.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_MidMpointAxis");
            this.axisNone.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_NoneAxis");
            this.labelAxisColor.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_AxisColor");
            this.usePositiveColorButton.Content = ResourceManagers.ConditionalFormatting.GetString("DataBarNegativeSettingsDialog_usePositiveColorButton");
        }

        /// <summary>
        /// Choosing no axis disables the axis color picker; choosing Auto or the midpoint enables
        /// it again.
        /// </summary>
        private void AxisNone_Checked(object sender, RoutedEventArgs e)
        {
            this.axisAuto.IsChecked = false;
            this.axisMid.IsChecked = false;
            this.axisColorDiaglog.IsEnabled = false;
        }

        private void AxisMid_Checked(object sender, RoutedEventArgs e)
        {
            this.axisAuto.IsChecked = false;
            this.axisNone.IsChecked = false;
            this.axisColorDiaglog.IsEnabled = true;
        }

        private void AxisAuto_Checked(object sender, RoutedEventArgs e)
        {
            this.axisMid.IsChecked = false;
            this.axisNone.IsChecked = false;
            this.axisColorDiaglog.IsEnabled = true;
        }

        /// <summary>
        /// Reusing the positive border color leaves the own border color picker unused, so it stays
        /// disabled until borderColorButton is checked again.
        /// </summary>
        private void UsePositiveBorderColorButton_Checked(object sender, RoutedEventArgs e)
        {
            this.borderColorButton.IsChecked = false;
            this.borderColorDiaglog.IsEnabled = false;
        }

        private void BorderColorButton_Checked(object sender, RoutedEventArgs e)
        {
            this.usePositiveBorderColorButton.IsChecked = false;
            this.borderColorDiaglog.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern as the border pair, applied to the fill color.
        /// </summary>
        private void UsePositiveColorButton_Checked(object sender, RoutedEventArgs e)
        {
            this.fillColorButton.IsChecked = false;
            this.fillColorDiaglog.IsEnabled = false;
        }

        private void FillColorButton_Checked(object sender, RoutedEventArgs e)
        {
            this.usePositiveColorButton.IsChecked = false;
            this.fillColorDiaglog.IsEnabled = true;
        }

        /// <summary>
        /// Command and Value are plain storage; nothing in this class reads or sets them.
        /// </summary>
        public ICommand Command { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Both this public ValidateValue and the interface version accept any state.
        /// </summary>
        public bool ValidateValue()
        {
            return true;
        }

        bool IDialogControl.ValidateValue()
        {
            return true;
        }

        /// <summary>
        /// Returns true without applying the chosen settings anywhere.
        /// </summary>
        bool IDialogControl.Execute()
        {
            return true;
        }

        void IDialogControl.AttachToDialogWindow(DesignerDialogBase dialog)
        {

        }

        void IDialogControl.OnClosing()
        {

        }

        public void OnShown()
        {

        }
    }
}
