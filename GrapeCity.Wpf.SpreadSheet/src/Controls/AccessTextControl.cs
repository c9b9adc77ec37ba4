/*
 * Shows a label with one underlined access-key character. Assigning Text splits it at the first
 * underscore, rebuilds the Inlines of DisplayText as plain, underlined and plain runs, and raises
 * PropertyChanged. When the template is applied, the template's AccessText part gets the raw Text.
 * Only assignments through the Text setter rebuild DisplayText; SetValue on TextProperty does not.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    internal class AccessTextControl : Control, INotifyPropertyChanged
    {
        public static readonly DependencyProperty TextProperty;

        public AccessTextControl(String text)
        {
            // DisplayText must exist before Text is assigned, because the setter writes into its
            // Inlines.
            DisplayText = new TextBlock();
            this.Text = text;
            // Makes the control its own data source, so the PropertyChanged raised by NotifyChange
            // reaches bindings on its properties.
            this.DataContext = this;
            this.Focusable = false;
        }

        public String Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);

                // For example, "_File" gives "", "F" and "ile", so only F is underlined. Text with
                // no underscore gives a single part and is shown unchanged.
                var parts = GetAccessTextParts(Text);

                DisplayText.Inlines.Clear();
                if (parts.Length == 3)
                {
                    DisplayText.Inlines.Add(new Run(parts[0]));
                    DisplayText.Inlines.Add(new Underline(new Run(parts[1])));
                    DisplayText.Inlines.Add(new Run(parts[2]));
                }
                else
                {
                    DisplayText.Text = Text;
                }

                NotifyChange();
            }
        }

        public TextBlock DisplayText { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyChange()
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                // A null property name signals that all properties changed.
                handler(this, new PropertyChangedEventArgs(null));
            }
        }

        private String[] GetAccessTextParts(String text)
        {
            var index = text.IndexOf('_');
            // A trailing underscore has no character after it to underline, so that text is
            // returned whole.
            if (index >= 0 && index < text.Length - 1)
            {
                return new string[]
                {
                    text.Substring(0, index),
                    text.Substring(index + 1, 1),
                    text.Substring(index + 2, text.Length - index - 2)
                };
            }

            return new string[] { text };
        }

        static AccessTextControl()
        {
            TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(AccessTextControl), new UIPropertyMetadata(String.Empty));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(AccessTextControl), new FrameworkPropertyMetadata(typeof(AccessTextControl)));
        }

        private AccessText _accessControl;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _accessControl = this.GetTemplateChild("PART_AccessControl") as AccessText;
            // AccessText handles the underscore marker itself, so it receives the unsplit text.
            _accessControl.Text = this.Text;
        }
    }
}
