/*
 * Wraps a NumberFieldsEditor so that its display text can come from an assigned format, rendered
 * with the editor's current sign state and fields, falling back to the base text when no format is
 * set.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class SignedNumberEditor : FormatEditorBase
    {
        public SignedNumberEditor(NumberFieldsEditor editor) : base(editor)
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
                if (Format != null)
                {
                    return Format.FormatDisplay(Editor, Editor.CurrentSignState, Editor.Fields, false);
                }
                return base.DisplayText;
            }
        }
        public override bool IsZeroValue()
        {
            // A held value decides zeroness directly; the base check applies only when there is no
            // value.
            if (Editor.Value.HasValue)
            {
                return Editor.Value.Value == 0;
            }
            return base.IsZeroValue();
        }
        protected override NumberFormatBase CreateFormat(string pattern)
        {
            return SignSectionFormat.Parse(pattern);
        }

        internal global::IFormat Format { get; set; }
    }
