/*
 * Shows a cell value as text in a borderless text box and parses the edited text back into the
 * column's type. Begin formats the value, with special cases for FileName and DateTime, or uses
 * InitialText as given. TryGetValue tries string-like types, FileName, Uri and blank nullable
 * input in turn, then falls back to ValueConversion.ConvertTo; any exception makes it fail.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Fast.Model;

namespace Fast.Grid.Editors
{
    /// <summary>Plain text editor; parses the text into the column's value type.</summary>
    public sealed class TextBoxEditor : ICellEditor
    {
        private Type _targetType;
        private readonly System.Windows.Controls.TextBox _box = new System.Windows.Controls.TextBox();

        public FrameworkElement Element => _box;

        public void Begin(CellEditContext ctx)
        {
            _targetType = ctx.TargetType;
            EditorStyling.MakeBorderless(_box, ctx);
            // InitialText replaces the formatted value entirely when present.
            _box.Text = ctx.InitialText ?? ValueToText(ctx.Value);
            if (ctx.InitialText != null)
            {
                // Starting text keeps the caret at its end; otherwise the whole value is selected
                // so typing replaces it.
                _box.CaretIndex = _box.Text.Length;
                return;
            }
            _box.SelectAll();
        }

        private static string ValueToText(object value)
        {
            switch (value)
            {
                case null: return string.Empty;
                // File names are edited as their path alone.
                case FileName fileName: return fileName.Path;
                // "G" uses the current culture's short date and long time, so seconds are shown and
                // kept on save.
                case DateTime dateTime: return dateTime.ToString("G");
                default: return value.ToString() ?? string.Empty;
            }
        }

        public bool TryGetValue(out object value)
        {
            value = null;
            string text = _box.Text;
            Type type = TypeUtil.Strip(_targetType);
            try
            {
                // A missing, string or object target type takes the text unchanged, including
                // empty text.
                if (type == null || type == typeof(string) || type == typeof(object))
                {
                    value = text;
                    return true;
                }
                if (type == typeof(FileName))
                {
                    value = new FileName(text, false);
                    return true;
                }
                if (type == typeof(Uri))
                {
                    value = new Uri(text, UriKind.RelativeOrAbsolute);
                    return true;
                }
                // Checks the unstripped target type, so blank text in an int? column gives null,
                // while blank text in an int column goes to ConvertTo.
                if (string.IsNullOrWhiteSpace(text) && _targetType != null && Nullable.GetUnderlyingType(_targetType) != null)
                {
                    value = null;
                    return true;
                }
                value = ValueConversion.ConvertTo(text, type);
                return true;
            }
            catch
            {
                // Any exception while converting is swallowed and reported as failure, with value
                // left null.
                return false;
            }
        }

        public bool HandlesKey(Key key) => false;

        public void FocusEditor() => _box.Focus();
    }
}
