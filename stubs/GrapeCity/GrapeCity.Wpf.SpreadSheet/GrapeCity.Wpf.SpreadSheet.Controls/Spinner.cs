// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.Spinner (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class Spinner : global::System.Windows.Controls.Control, global::System.Windows.IInputElement
    {
        internal virtual void ValueToTextBoxText(bool force = default) { }
        public double Minimum { get; set; }
        public virtual double? Value { get; set; }
        public bool SuppressParseTextOnLostFocus { get; set; }
        public event global::System.Windows.RoutedPropertyChangedEventHandler<double?> ValueChanged;
        public string Text { get; set; }
        public double Maximum { get; set; }
        public void SelectAll() { }
        public string Format { get; set; }
        public double Increment { get; set; }
        internal virtual void OnButtonUpClick(object sender, global::System.Windows.RoutedEventArgs e) { }
        internal virtual void OnButtonDownClick(object sender, global::System.Windows.RoutedEventArgs e) { }
        internal virtual void TextBoxTextToValue() { }
        public int DecimalDigits { get; set; }
        protected global::GrapeCity.Wpf.SpreadSheet.Controls.ITextBox textBox;
        public bool IsTemplateValid() => default!;
        public double? ParseTextBoxText(string text) => default!;
        public void ResetText(bool force = false) { }
    }
}
