/*
 * Edits a star rating by running a TextBoxEditor on an int built from the rating's Stars. On
 * commit the parsed int is clamped to the 0..5 range and wrapped in a new Rating.
 */
using System.Windows;
using System.Windows.Input;

namespace Fast.Grid.Editors
{
    /// <summary>Edits a star rating as a number, clamped to 0..5.</summary>
    public sealed class RatingEditor : ICellEditor
    {
        private readonly TextBoxEditor _inner = new TextBoxEditor();

        public FrameworkElement Element => _inner.Element;

        public void Begin(CellEditContext ctx)
        {
            // Only the fields listed here reach the inner editor; a value that is not a Rating
            // starts at 0 stars.
            _inner.Begin(new CellEditContext
            {
                Value = (ctx.Value as Rating)?.Stars ?? 0,
                TargetType = typeof(int),
                Palette = ctx.Palette,
                Typeface = ctx.Typeface,
                FontSize = ctx.FontSize,
                Background = ctx.Background,
                Foreground = ctx.Foreground,
                InitialText = ctx.InitialText
            });
        }

        public bool TryGetValue(out object value)
        {
            value = null;
            // Fails when the inner editor cannot parse the text or returns anything other than an
            // int.
            if (!_inner.TryGetValue(out object raw) || !(raw is int stars)) return false;
            // Out-of-range input is clamped, not rejected: 7 becomes 5 and -2 becomes 0.
            value = new Rating(System.Math.Clamp(stars, 0, 5));
            return true;
        }

        public bool HandlesKey(Key key) => false;

        public void FocusEditor() => _inner.FocusEditor();
    }
}
