using System.Windows.Media;

namespace Fast.Wpf
{
    /// <summary>Checkbox-like that accepts colors from the presenter.</summary>
    public interface IThemeableCheck
    {
        string Text { get; set; }
        bool IsChecked { get; set; }
        /// <summary>
        /// A null fontSize is passed when the presenter does not supply a size.
        /// </summary>
        void ApplyTheme(Brush foreground, Brush checkBorder, double? fontSize);
    }
}
