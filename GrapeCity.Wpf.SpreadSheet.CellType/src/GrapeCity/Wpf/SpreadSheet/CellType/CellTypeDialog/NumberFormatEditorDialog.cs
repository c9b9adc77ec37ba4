/*
 * Builds a dialog for editing a number format made of five parts: a digit pattern plus positive
 * and negative prefix and suffix strings. OnLoaded lays out a label, text box and menu button for
 * each part inside formatLayoutGrid. When the edited property has an owner type, it also puts a
 * NumberCellType showing zero into cell (0,0) of the preview workbook. Picking a sample fills the
 * five boxes, and each menu button opens a pattern menu that writes into its own box.
 * UpdatePattern rebuilds the preview from all five texts. SummitPattern reruns that check and, if
 * it passed and the digit pattern is not empty, writes the same five-argument object into
 * PropertyValue.Value.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Wpf.SpreadSheet.CellTypeInternal;
using GrapeCity.Wpf.SpreadSheet.Chart.Common;
using GrapeCity.Wpf.SpreadSheet.Ribbon;
using GrapeCity.Wpf.SpreadSheet.UIAdorners;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class NumberFormatEditorDialog : IMFormatEditorDialog
    {
        /// <summary>
        /// One menu per part; all five, along with the base _formatContextMenu, are replaced by
        /// InitializeFormatContextMenu on every menu-button click.
        /// </summary>
        private ContextMenu _positivePrefixMenu;
        private ContextMenu _positiveSuffixMenu;
        private ContextMenu _negativePrefixMenu;
        private ContextMenu _negativeSuffixMenu;
        /// <summary>
        /// The four affix strings; with _formatTextBox they supply the five constructor arguments
        /// in the order format, positive prefix, positive suffix, negative prefix, negative suffix.
        /// </summary>
        private System.Windows.Controls.TextBox _positivePrefixTextBox;
        private System.Windows.Controls.TextBox _positiveSuffixTextBox;
        private System.Windows.Controls.TextBox _negativePrefixTextBox;
        private System.Windows.Controls.TextBox _negativeSuffixTextBox;
        private TextBlock _digitLabel;
        private TextBlock _positivePrefixLabel;
        private TextBlock _positiveSuffixLabel;
        private TextBlock _negativePrefixLabel;
        private TextBlock _negativeSuffixLabel;
        private Button _positiveSuffixMenuButton;
        private Button _positivePrefixMenuButton;
        private Button _negativePrefixMenuButton;
        private Button _negativeSuffixMenuButton;
        /// <summary>
        /// Created only in OnLoaded when the property owner has a target type; while it is null,
        /// UpdatePattern skips the preview step but still clears the error state.
        /// </summary>
        private NumberCellType _previewType;

        internal override string Title
        {
            get
            {
                return SR.GetString("SetNumberFormatDialog");
            }
        }

        #region Override Methods

        protected override void OnLoaded()
        {
            base.OnLoaded();
            patternGroupBox.Header = SR.GetString("NumberFormatEditor_SampleGroupBox");

            // The controls are created fresh on each load, so the fields always point at the
            // controls of the latest layout.
            _digitLabel = NewTextBlock();
            _positivePrefixLabel = NewTextBlock();
            _positivePrefixTextBox = NewGcTextBox(false);
            _positivePrefixMenuButton = NewMenuButton(false);
            _positiveSuffixLabel = NewTextBlock();
            _positiveSuffixTextBox = NewGcTextBox(false);
            _positiveSuffixMenuButton = NewMenuButton(false);
            _negativePrefixLabel = NewTextBlock();
            _negativePrefixTextBox = NewGcTextBox(false);
            _negativePrefixMenuButton = NewMenuButton(false);
            _negativeSuffixLabel = NewTextBlock();
            _negativeSuffixTextBox = NewGcTextBox(false);
            _negativeSuffixMenuButton = NewMenuButton(false);

            _digitLabel.Text = SR.GetString("NumberFormat_lblDigit");
            _positivePrefixLabel.Text = SR.GetString("NumberFormat_lblPositivePrefix");
            _positiveSuffixLabel.Text = SR.GetString("NumberFormat_lblPositiveSuffix");
            _negativePrefixLabel.Text = SR.GetString("NumberFormat_lblNegativePrefix");
            _negativeSuffixLabel.Text = SR.GetString("NumberFormat_lblNegativeSuffix");

            // Top row, left in row 0 and column 0 of formatLayoutGrid by default: label, the
            // format text box in the star column, the base menu button, then the error indicator
            // with a wide left margin.
            Grid g = new Grid();

            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition());
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            _digitLabel.SetValue(Grid.RowProperty, 0);
            _digitLabel.SetValue(Grid.ColumnProperty, 0);
            _digitLabel.Margin = new Thickness(0, 0, 5, 0);

            _formatTextBox.SetValue(Grid.ColumnProperty, 1);
            _formatTextBox.Margin = new Thickness(0);

            contextMenuButton.SetValue(Grid.ColumnProperty, 2);
            contextMenuButton.Margin = new Thickness(6, 0, 6, 0);

            ErrorIndicator.SetValue(Grid.ColumnProperty, 3);
            ErrorIndicator.Margin = new Thickness(25, 0, 0, 0);

            // The empty Border sits in the star column and takes the width that column is given;
            // the text box binds its Width to the Border's ActualWidth, so the box is exactly as
            // wide as the column.
            Border border = new Border();
            border.SetValue(Grid.ColumnProperty, 1);
            g.Children.Add(border);
            _formatTextBox.SetBinding(FrameworkElement.WidthProperty, new Binding("ActualWidth") { Source = border });

            g.Children.Add(_digitLabel);
            g.Children.Add(_formatTextBox);
            g.Children.Add(contextMenuButton);
            g.Children.Add(ErrorIndicator);

            formatLayoutGrid.Children.Add(g);

            // Each affix grid has a fixed 95-unit label column, a star column for the text box, an
            // Auto column for the button and a 15-unit spacer. Positives go in row 1 and negatives
            // in row 2, with prefixes in column 0 and suffixes in column 2.
            Grid p = new Grid();

            p.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(95) });
            p.ColumnDefinitions.Add(new ColumnDefinition());
            p.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            p.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(15) });
            p.Margin = new Thickness(0, 8, 0, 0);

            p.SetValue(Grid.RowProperty, 1);
            p.SetValue(Grid.ColumnProperty, 0);

            _positivePrefixLabel.SetValue(Grid.RowProperty, 0);
            _positivePrefixLabel.SetValue(Grid.ColumnProperty, 0);
            _positivePrefixLabel.Margin = new Thickness(0, 0, 2, 0);

            _positivePrefixTextBox.SetValue(Grid.ColumnProperty, 1);
            _positivePrefixTextBox.Margin = new Thickness(0);

            _positivePrefixMenuButton.SetValue(Grid.ColumnProperty, 2);
            _positivePrefixMenuButton.Margin = new Thickness(6, 0, 6, 0);

            Border ppBorder = new Border();
            ppBorder.SetValue(Grid.ColumnProperty, 1);
            p.Children.Add(ppBorder);
            _positivePrefixTextBox.SetBinding(
                FrameworkElement.WidthProperty,
                new Binding("ActualWidth") { Source = ppBorder });

            p.Children.Add(_positivePrefixLabel);
            p.Children.Add(_positivePrefixTextBox);
            p.Children.Add(_positivePrefixMenuButton);

            formatLayoutGrid.Children.Add(p);

            Grid ps = new Grid();

            ps.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(95) });
            ps.ColumnDefinitions.Add(new ColumnDefinition());
            ps.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ps.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(15) });
            ps.Margin = new Thickness(0, 8, 0, 0);

            ps.SetValue(Grid.RowProperty, 1);
            ps.SetValue(Grid.ColumnProperty, 2);

            _positiveSuffixLabel.SetValue(Grid.RowProperty, 0);
            _positiveSuffixLabel.SetValue(Grid.ColumnProperty, 0);
            _positiveSuffixLabel.Margin = new Thickness(0, 0, 2, 0);

            _positiveSuffixTextBox.SetValue(Grid.ColumnProperty, 1);
            _positiveSuffixTextBox.Margin = new Thickness(0);

            _positiveSuffixMenuButton.SetValue(Grid.ColumnProperty, 2);
            _positiveSuffixMenuButton.Margin = new Thickness(6, 0, 6, 0);

            Border psBorder = new Border();
            psBorder.SetValue(Grid.ColumnProperty, 1);
            ps.Children.Add(psBorder);
            _positiveSuffixTextBox.SetBinding(
                FrameworkElement.WidthProperty,
                new Binding("ActualWidth") { Source = psBorder });

            ps.Children.Add(_positiveSuffixLabel);
            ps.Children.Add(_positiveSuffixTextBox);
            ps.Children.Add(_positiveSuffixMenuButton);

            formatLayoutGrid.Children.Add(ps);

            Grid n = new Grid();

            n.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(95) });
            n.ColumnDefinitions.Add(new ColumnDefinition());
            n.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            n.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(15) });
            n.Margin = new Thickness(0, 8, 0, 0);

            n.SetValue(Grid.RowProperty, 2);
            n.SetValue(Grid.ColumnProperty, 0);

            _negativePrefixLabel.SetValue(Grid.RowProperty, 0);
            _negativePrefixLabel.SetValue(Grid.ColumnProperty, 0);
            _negativePrefixLabel.Margin = new Thickness(0, 0, 2, 0);

            _negativePrefixTextBox.SetValue(Grid.ColumnProperty, 1);
            _negativePrefixTextBox.Margin = new Thickness(0);

            _negativePrefixMenuButton.SetValue(Grid.ColumnProperty, 2);
            _negativePrefixMenuButton.Margin = new Thickness(6, 0, 6, 0);

            // The negative prefix grid has no Border of its own; its box takes the width of
            // ppBorder from the positive prefix row, so both prefix boxes have the same width.
            _negativePrefixTextBox.SetBinding(
                FrameworkElement.WidthProperty,
                new Binding("ActualWidth") { Source = ppBorder });

            n.Children.Add(_negativePrefixLabel);
            n.Children.Add(_negativePrefixTextBox);
            n.Children.Add(_negativePrefixMenuButton);

            formatLayoutGrid.Children.Add(n);

            Grid ns = new Grid();

            ns.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(95) });
            ns.ColumnDefinitions.Add(new ColumnDefinition());
            ns.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ns.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(15) });
            ns.Margin = new Thickness(0, 8, 0, 0);

            ns.SetValue(Grid.RowProperty, 2);
            ns.SetValue(Grid.ColumnProperty, 2);

            _negativeSuffixLabel.SetValue(Grid.RowProperty, 0);
            _negativeSuffixLabel.SetValue(Grid.ColumnProperty, 0);
            _negativeSuffixLabel.Margin = new Thickness(0, 0, 2, 0);

            _negativeSuffixTextBox.SetValue(Grid.ColumnProperty, 1);
            _negativeSuffixTextBox.Margin = new Thickness(0);

            _negativeSuffixMenuButton.SetValue(Grid.ColumnProperty, 2);
            _negativeSuffixMenuButton.Margin = new Thickness(6, 0, 6, 0);

            // Likewise, the negative suffix box follows psBorder from the positive suffix row.
            _negativeSuffixTextBox.SetBinding(
                FrameworkElement.WidthProperty,
                new Binding("ActualWidth") { Source = psBorder });

            ns.Children.Add(_negativeSuffixLabel);
            ns.Children.Add(_negativeSuffixTextBox);
            ns.Children.Add(_negativeSuffixMenuButton);

            formatLayoutGrid.Children.Add(ns);

            // A null PropertyValue leaves _previewType null; otherwise the owner type is only
            // tested for null, and the preview is always a NumberCellType.
            var type = PropertyValue == null
                ? null
                : PropertyValue.ParentProperty.Owner.TargetType;
            if (type != null)
            {
                _previewType = new NumberCellType();
                _previewType.DropDownButtonVisibility = CellButtonVisibility.NotShow;

                this.PreviewControl.Workbook.ActiveSheet.Cells[0, 0].CellType = _previewType;
                // Decimal zero is the value the preview cell formats.
                this.PreviewControl.Workbook.ActiveSheet.Cells[0, 0].Value = decimal.Zero;
            }
        }

        /// <summary>
        /// The pattern argument is not read; the format comes from the five text boxes.
        /// </summary>
        protected override void UpdatePattern(string pattern)
        {
            // Ends any edit in the preview control before its cell type's fields are replaced.
            BuiltInCommands.StopEditing.Execute(null, this.PreviewControl);

            try
            {
                if (this._previewType != null)
                {
                    var propertyType = this.PropertyValue.ParentProperty.PropertyType;
                    // Every non-public instance constructor with exactly five parameters is
                    // invoked with the five texts. If there are several, the last one wins; if
                    // none match, null is passed on.
                    var ctors = propertyType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic);
                    object value = null;
                    for (int i = 0; i < ctors.Length; i++)
                    {
                        var param = ctors[i].GetParameters();
                        if (param.Length == 5)
                        {
                            value = ctors[i].Invoke(new object[] { this._formatTextBox.Text, this._positivePrefixTextBox.Text, this._positiveSuffixTextBox.Text, this._negativePrefixTextBox.Text, this._negativeSuffixTextBox.Text });
                        }
                    }
                    // FieldSet is set by reflection. A constructor or setter that throws reaches
                    // the catch below wrapped in TargetInvocationException.
                    _previewType.GetType().GetProperty("FieldSet").SetValue(_previewType, value, null);
                    _previewType.UpdateProperties();
                    PreviewControl.Refresh();
                }

                // Reached after every step above succeeds, or at once when there is no preview
                // type; this clears any earlier error, so SummitPattern will accept the format.
                this.HideErrorIcon();
                this.HasFormatError = false;
            }
            catch (Exception ex)
            {
                // Failures go to UpdateWhenReceiveException; HasFormatError is not cleared on this
                // path.
                this.UpdateWhenReceiveException(ex);
            }
        }

        internal override void ClearFields()
        {
            base.ClearFields();
            // The null checks cover calls made before OnLoaded has created the affix text boxes.
            if (this._positivePrefixTextBox != null)
                this._positivePrefixTextBox.Text = string.Empty;
            if (this._positiveSuffixTextBox != null)
                this._positiveSuffixTextBox.Text = string.Empty;
            if (this._negativePrefixTextBox != null )
                this._negativePrefixTextBox.Text = string.Empty;
            if (this._negativeSuffixTextBox != null)
                this._negativeSuffixTextBox.Text = string.Empty;
        }

        protected override void OnContextMenuButtonClick(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = null;

            // All menus are rebuilt on each click, so IsOpen is false on the new menu and the
            // toggle below opens it under the button that was clicked.
            this.InitializeFormatContextMenu();

            // A sender that is none of the five buttons leaves menu null, and nothing opens.
            if (sender == this.contextMenuButton)
                menu = this._formatContextMenu;
            else if (sender == this._positivePrefixMenuButton)
                menu = this._positivePrefixMenu;
            else if (sender == this._positiveSuffixMenuButton)
                menu = this._positiveSuffixMenu;
            else if (sender == this._negativePrefixMenuButton)
                menu = this._negativePrefixMenu;
            else if (sender == this._negativeSuffixMenuButton)
                menu = this._negativeSuffixMenu;

            if (menu != null)
            {
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                menu.PlacementTarget = sender as UIElement;
                menu.IsOpen = !menu.IsOpen;
            }
        }

        protected override void InitializeFormatContextMenu()
        {
            // Each pattern definition is routed by Name to the menu of its part. Names matching
            // none of the five are skipped, and a part with no definition gets an empty menu.
            _formatContextMenu = new ContextMenu();
            _positivePrefixMenu = new ContextMenu();
            _positiveSuffixMenu = new ContextMenu();
            _negativePrefixMenu = new ContextMenu();
            _negativeSuffixMenu = new ContextMenu();

            foreach (var patternDefinition in this.FormatSettingEditor.Definition.PatternDefinitions)
            {
                if (patternDefinition.Name == "Digit")
                {
                    PatternMenuBuilder.AddGroupMenus(_formatContextMenu, patternDefinition, this._formatTextBox);
                }
                else if (patternDefinition.Name == "PositivePrefix")
                {
                    PatternMenuBuilder.AddGroupMenus(_positivePrefixMenu, patternDefinition, this._positivePrefixTextBox);
                }
                else if (patternDefinition.Name == "PositiveSuffix")
                {
                    PatternMenuBuilder.AddGroupMenus(_positiveSuffixMenu, patternDefinition, this._positiveSuffixTextBox);
                }
                else if (patternDefinition.Name == "NegativePrefix")
                {
                    PatternMenuBuilder.AddGroupMenus(_negativePrefixMenu, patternDefinition, this._negativePrefixTextBox);
                }
                else if (patternDefinition.Name == "NegativeSuffix")
                {
                    PatternMenuBuilder.AddGroupMenus(_negativeSuffixMenu, patternDefinition, this._negativeSuffixTextBox);
                }
            }
        }

        protected override string GetFormatSettingSource()
        {
            return SR.GetString("NumberFormatSetting");
        }

        protected override void OnPatternSelectionChanged(SelectionChangedEventArgs e)
        {
            FormatSample sample = null;
            FormatSetting setting = this.FormatSettingEditor;
            // A cleared selection gives a SelectedIndex of -1 and leaves the text boxes as they are.
            if (this.patternListView.SelectedIndex < 0)
            {
                return;
            }
            // SelectedIndex indexes Samples directly, so the list view items and setting.Samples
            // must be in the same order.
            sample = setting.Samples[this.patternListView.SelectedIndex];

            // Names and values are paired by position and the loop stops at the shorter list; for
            // example, 3 names and 2 values fill only the first two. Names other than the five
            // parts are ignored, and their boxes keep their text.
            for (int i = 0; i < sample.PatternNames.Count && i < sample.PatternValues.Count; i++)
            {
                switch (sample.PatternNames[i])
                {
                    case "Digit":
                        this._formatTextBox.Text = sample.PatternValues[i];
                        break;
                    case "PositivePrefix":
                        this._positivePrefixTextBox.Text = sample.PatternValues[i];
                        break;
                    case "PositiveSuffix":
                        this._positiveSuffixTextBox.Text = sample.PatternValues[i];
                        break;
                    case "NegativePrefix":
                        this._negativePrefixTextBox.Text = sample.PatternValues[i];
                        break;
                    case "NegativeSuffix":
                        this._negativeSuffixTextBox.Text = sample.PatternValues[i];
                        break;
                }
            }
        }

        protected override void SummitPattern()
        {
            // UpdatePattern serves as the validation step; its argument is unused there.
            this.UpdatePattern("");
            // An error from that run, or an empty digit pattern, leaves PropertyValue untouched.
            if (!this.HasFormatError && !string.IsNullOrEmpty(_formatTextBox.Text))
            {
                var propertyType = this.PropertyValue.ParentProperty.PropertyType;
                // Builds the value the same way UpdatePattern does, with the same last-match rule
                // for five-parameter constructors.
                var ctors = propertyType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic);
                object value = null;
                for (int i = 0; i < ctors.Length; i++)
                {
                    var param = ctors[i].GetParameters();
                    if (param.Length == 5)
                    {
                        value = ctors[i].Invoke(new object[] { this._formatTextBox.Text, this._positivePrefixTextBox.Text, this._positiveSuffixTextBox.Text, this._negativePrefixTextBox.Text, this._negativeSuffixTextBox.Text });
                    }
                }

                // Stores the constructed object itself rather than text.
                this.PropertyValue.Value = value;
            }
        }
        #endregion

    }
}
