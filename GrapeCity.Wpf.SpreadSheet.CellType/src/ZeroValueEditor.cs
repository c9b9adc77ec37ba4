/*
 * Decides whether a number editor shows and accepts a zero value, using an optional sign section
 * parsed from the applied format pattern. ApplyFormatPattern stores the parsed section and
 * DisplayText renders it. TryCommitZero sets the editor's value to zero when the typed text equals
 * one of the section's renderings.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Windows.Views;
internal class ZeroValueEditor : EditorBase
    {
        private SignSectionFormat signFormat;
        public ZeroValueEditor(NumberFieldsEditor editor) : base(editor)
        {
        }

        internal NumberFieldsEditor Editor
        {
            get
            {
                return base.Editor as NumberFieldsEditor;
            }
        }

        public override string DisplayText
        {
            get
            {
                if (signFormat != null)
                {
                    // Null fields are passed when the editor has no field collection, which makes
                    // the section fall back to the typed segments' fill text.
                    return signFormat.FormatDisplay(this.Editor, this.Editor.CurrentSignState, this.Editor.HasFieldsCollection() ? this.Editor.Fields : null, false);
                }
                return base.DisplayText;
            }
        }

        public sealed override bool IsZeroValue()
        {
            // Empty text never counts as zero, even when the editor holds 0.
            if (string.IsNullOrEmpty(Text))
            {
                return false;
            }
            if (this.Editor.Value.HasValue)
            {
                return this.Editor.Value.Value == 0m;
            }
            return false;
        }

        public sealed override bool TryCommitZero(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            if (signFormat == null)
            {
                if (text == DisplayText)
                {
                    Editor.TypedSegments.SetValue(0m, false);
                    return true;
                }
            }
            else
            {
                // The positive rendering is tried first unless the value sign is Negative. A
                // literal section renders the same for both signs, so such text commits as
                // positive zero unless the value sign is Negative.
                if (Editor.ValueSign != ValueSignControl.Negative && text == signFormat.FormatDisplay(Editor, SignState.Positive, Editor.Fields, false))
                {
                    Editor.TypedSegments.SetValue(0m, false);
                    Editor.TypedSegments.SetSignState(SignState.Positive);
                    return true;
                }
                else if (Editor.ValueSign != ValueSignControl.Positive && text == signFormat.FormatDisplay(Editor, SignState.Negative, Editor.Fields, false))
                {
                    Editor.TypedSegments.SetValue(0m, false);
                    Editor.TypedSegments.SetSignState(SignState.Negative);
                    return true;
                }
            }
            return false;
        }
        protected override void ApplyFormatPattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                signFormat = null;
            }
            else
            {
                // Updated before the base handler runs, so the section is current during that
                // call.
                signFormat = SignSectionFormat.Parse(pattern);
            }
            base.ApplyFormatPattern(pattern);
        }

        internal string Text { get; set; }
    }
