/*
 * Base type for the editable parts of a number editor. Each part exposes a read-only Text
 * dependency property. TextInternal is the write path into Text. It raises IsUpdatingText so that
 * the coercion callback substitutes the segment's text. A change to Text then runs
 * OnPropertyChangedCore and UpdateTextInternal in that order. The field also keeps a lazily
 * created tag dictionary. On attach, that dictionary decides whether OnTagsRestored or
 * OnTagsAbsent runs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Xml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public abstract class NumberField : Field
    {
        public static readonly DependencyProperty TextProperty;

        internal static readonly DependencyPropertyKey TextPropertyKey;

        /// <summary>
        /// Plain flag with no side effects. The code here only stores and returns it.
        /// </summary>
        private bool _isSegmentLocked;

        /// <summary>
        /// Stays null until the first SetTag. ClearTags drops it back to null.
        /// </summary>
        private Dictionary<object, object> _tags;

        internal DigitFormatter HostContainer
        {
            get
            {
                // Null when the executor's typed segments are not a DigitFormatter.
                return SegmentsExecutor.TypedSegments as DigitFormatter;
            }
        }

        internal override string TextInternal
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            // Both branches run while IsUpdatingText is true, and CoerceText then returns
            // Segment.Text. The stored Text therefore follows the segment, not the value argument.
            // Coercion alone is used when the field is attached and not editing, or when
            // ForceTextCoercion is set. Otherwise the value goes through the internal key, which
            // is needed because Text is read-only.
            set
            {
                IsUpdatingText = true;
                if ((!IsEditing && IsAttachedToEditor) || ForceTextCoercion)
                {
                    CoerceValue(TextProperty);
                }
                else
                {
                    SetValue(TextPropertyKey, value);
                }
                // Cleared afterwards so later coercions of Text go through CoerceTextValue again.
                IsUpdatingText = false;
            }
        }

        internal NumberFieldsEditor HostEditor
        {
            get
            {
                return Editor as NumberFieldsEditor;
            }
        }

        internal bool IsSegmentLocked
        {
            get
            {
                return _isSegmentLocked;
            }
            set
            {
                _isSegmentLocked = value;
            }
        }

        /// <summary>
        /// Tags are applied after base attachment completes, so the tag hooks run against an
        /// attached field.
        /// </summary>
        internal override void OnAttached()
        {
            base.OnAttached();
            ApplyTags();
        }

        internal override void UpdateEditorState()
        {
        }

        internal override void RefreshEditorState()
        {
        }

        /// <summary>
        /// Creates the dictionary on first use. After that it overwrites an existing key or adds a
        /// new one, so a duplicate key replaces the old value instead of throwing. A null key is
        /// passed to Dictionary, which throws.
        /// </summary>
        internal void SetTag(object key, object value)
        {
            if (_tags == null)
            {
                _tags = new Dictionary<object, object>();
                _tags.Add(key, value);
            }
            else if (_tags.ContainsKey(key))
            {
                _tags[key] = value;
            }
            else
            {
                _tags.Add(key, value);
            }
        }

        /// <summary>
        /// OnTagsReset runs even when no dictionary existed.
        /// </summary>
        private void ClearTags()
        {
            if (_tags != null)
            {
                _tags.Clear();
                _tags = null;
            }
            OnTagsReset();
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value. Callers
        /// cannot tell the two apart.
        /// </summary>
        internal object GetTag(object key)
        {
            if (_tags != null && _tags.ContainsKey(key))
            {
                return _tags[key];
            }

            return null;
        }

        /// <summary>
        /// An empty dictionary counts as absent. For example, a field with zero tags gets
        /// OnTagsAbsent, not OnTagsRestored.
        /// </summary>
        private void ApplyTags()
        {
            if (_tags != null && _tags.Count > 0)
            {
                OnTagsRestored();
            }
            else
            {
                OnTagsAbsent();
            }
        }

        internal virtual void OnTagsRestored()
        {
        }

        internal virtual void OnTagsAbsent()
        {
        }

        internal virtual void OnTagsReset()
        {
        }

        /// <summary>
        /// True only when a local value is set on this object. Values from styles, inheritance or
        /// defaults count as unset.
        /// </summary>
        internal bool HasLocalValue(DependencyProperty property)
        {
            return ReadLocalValue(property) != DependencyProperty.UnsetValue;
        }

        static NumberField()
        {
            Field.EnsureTypeInitialized();
            // Text defaults to an empty string. A change triggers a measure pass on the field and
            // its parent, so the layout resizes when the digits change. The public TextProperty is
            // read-only, and only code holding TextPropertyKey can set it.
            TextPropertyKey = DependencyProperty.RegisterReadOnly("Text", typeof(string), typeof(NumberField), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnTextPropertyChanged, CoerceText));
            TextProperty = TextPropertyKey.DependencyProperty;
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(NumberField), new FrameworkPropertyMetadata(typeof(NumberField)));
        }

        /// <summary>
        /// While IsUpdatingText is set, the segment's text wins over any base value. Otherwise the
        /// subclass's CoerceTextValue decides. Objects that are not a NumberField keep their base
        /// value.
        /// </summary>
        private static object CoerceText(DependencyObject d, object baseValue)
        {
            NumberField numberField = d as NumberField;
            if (numberField != null)
            {
                if (numberField.IsUpdatingText)
                {
                    return numberField.Segment.Text;
                }

                return numberField.CoerceTextValue(baseValue);
            }

            return baseValue;
        }

        /// <summary>
        /// OnPropertyChangedCore runs before UpdateTextInternal, so the general change hook sees
        /// the new value before text-dependent state is refreshed.
        /// </summary>
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumberField numberField = d as NumberField;
            if (numberField != null)
            {
                numberField.OnPropertyChangedCore(e);
                numberField.UpdateTextInternal();
            }
        }

        internal static void EnsureTypeInitialized()
        {
        }

        internal virtual void WriteXmlContent(XmlWriter writer)
        {
        }

        internal virtual void ReadXmlContent(XmlReader reader)
        {
        }

        protected NumberField()
        {
        }

        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ContentVisual ContentVisual { get; set; }
        internal virtual int ExtraLength { get; set; }
        internal virtual void UpdateDisplayText() { }
        internal virtual string GetEditText(string text) => default!;
        /// <summary>
        /// Raised only for the duration of the TextInternal setter and read by CoerceText.
        /// </summary>
        public bool IsUpdatingText { get; set; }
        public object CoerceTextValue(object baseValue) => default!;
        internal virtual void OnPropertyChangedCore(global::System.Windows.DependencyPropertyChangedEventArgs e) { }
        internal virtual void UpdateTextInternal() { }
        internal void AttachEditor(global::NumberFieldsEditor editor) { }
        internal virtual int ImeLengthOffset { get; set; }
        internal virtual global::System.Windows.Rect GetCaretBounds() => default!;
        internal virtual string ComposeImeText(string text) => default!;
        internal virtual int AdjustImeOffset(int offset) => default!;
        internal virtual void OnDependencyPropertyChanged(global::System.Windows.DependencyPropertyChangedEventArgs e) { }
        internal virtual int ImeSelectionStart { get; set; }
        internal virtual int ImeSelectionLength { get; set; }
        internal virtual int ExtraTextLength { get; set; }
        internal virtual int SelectionOffsetInText { get; set; }
        internal virtual void SyncEditingText() { }
        internal virtual string BuildComposedText(string input) => default!;
        /// <summary>
        /// IsEditing, IsAttachedToEditor and ForceTextCoercion together choose which branch the
        /// TextInternal setter takes.
        /// </summary>
        internal bool IsEditing { get; set; }
        internal bool IsAttachedToEditor { get; set; }
        internal bool ForceTextCoercion { get; set; }
        internal virtual bool IsPatternActive { get; set; }
        internal virtual global::AdornedTarget CreateSignBehavior() => default!;
        internal virtual void UpdateProtectedRanges() { }
        internal virtual void RefreshPatternProperties() { }
        internal virtual bool HasLocalEdits { get; set; }
        internal virtual bool IsSegmentValid() => default!;
        internal virtual void ClearValueBinding() { }
        internal virtual int GetSegmentLength() => default!;
        internal virtual bool IsTextActive { get; set; }
        internal virtual global::AdornedTarget CreateAutomationPeer() => default!;
        internal virtual void UpdateTextRanges() { }
        internal virtual void RestoreLocalValues() { }
        internal virtual bool IsFieldFull() => default!;
        internal virtual void ClearValueState() { }
        internal virtual bool IsTextEditing { get; set; }
        internal virtual global::AdornedTarget CreateSnapshot() => default!;
        internal virtual void SyncValueWithUi() { }
        internal virtual void UpdateCompositionRanges() { }
        internal bool _ignoreControlStates;
    }
}
