/*
 * Provides a fixed-text field for the mask editor that takes no input and whose text is held in a
 * LiteralSegment. Incoming text is coerced so that null, empty or multi-line values become a
 * single space. Property changes are passed to OnSetText unless the isInitialized flag is raised.
 * The Text property is saved to and read back from a MaskLiteralField XML element.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Windows.Text;
using GrapeCity.Windows.Text.Filters;
using GrapeCity.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [System.ComponentModel.DesignTimeVisible(false)]
	/// <summary>
	/// Represents a field in <see cref="MaskEditor"/> that displays a literal value.
	/// </summary>
    public sealed class MaskLiteralField : MaskField
    {
        /// <summary>
        /// Holds the literal text that the Segment property exposes and that SyncText copies into
        /// the displayed value.
        /// </summary>
        private LiteralSegment _literalSegment;
        /// <summary>
        /// Backing store for TrimFormatBlank; while it is true, CoerceText ignores the incoming
        /// value and keeps the segment's text.
        /// </summary>
        private bool _trimFormatBlank;

        /// <summary>
        /// Initializes a new instance of <see cref="MaskLiteralField"/>.
        /// </summary>
        public MaskLiteralField()
        {
            // The segment starts as a single space, matching the Text default set in the static
            // constructor.
            _literalSegment = new LiteralSegment(" ");
            // isInitialized is raised around the coercion so that OnPropertyChanged does not call
            // OnSetText during construction.
            isInitialized = true;
            CoerceValue(TextProperty);
            isInitialized = false;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="MaskLiteralField"/>.
        /// </summary>
        /// <param name="literalText">Literal value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="literalText"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="literalText"/> is <see cref="string.Empty"/>.</exception>
        public MaskLiteralField(string literalText)
        {
            // Null and empty text are rejected before coercion, so only non-empty text reaches
            // CoerceText.
            if (literalText == null)
            {
                throw new ArgumentNullException("literalText");
            }
            if (literalText == string.Empty)
            {
                throw new ArgumentException(SR.GetString("MaskLiteralField.LiteralText"), "literalText");
            }

            // Text containing a line break is replaced here by a single space, so "a\nb" becomes "
            // " before the segment is built.
            literalText = CoerceText(literalText) as string;
            _literalSegment = new LiteralSegment(literalText);
            Text = literalText;
        }

        /// <summary>
        /// Gets a value indicating whether control can get focus.
        /// </summary>
        internal override bool IsInputable
        {
            get
            {
                // Literal fields never take input focus.
                return false;
            }
        }

        internal override GrapeCity.Windows.Text.ISegment Segment
        {
            get
            {
                return _literalSegment;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether string formatting will trim blank of string at the end.
        /// </summary>
        private bool TrimFormatBlank
        {
            get
            {
                return _trimFormatBlank;
            }
            set
            {
                _trimFormatBlank = value;
            }
        }

        static MaskLiteralField()
        {
            MaskField.DoNothing();
            var ownerType = typeof(MaskLiteralField);
            // Default formatting flags for literal fields: blanks are not formatted, while literal
            // and underline formatting are turned on.
            Field.IsFormatBlankProperty.OverrideMetadata(ownerType, new PropertyMetadata(false));
            Field.IsFormatLiteralProperty.OverrideMetadata(ownerType, new PropertyMetadata(true));
            Field.IsFormatUnderlineProperty.OverrideMetadata(ownerType, new PropertyMetadata(true));
            MaskField.TextProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(" "));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            OnBackgroundFieldChanged();
            // A value that still comes from its default is coerced again unless IsUpdated is set.
            if (DependencyPropertyHelper.GetValueSource(this, e.Property).BaseValueSource == BaseValueSource.Default && !IsUpdated)
            {
                CoerceValue(e.Property);
            }
            if (!isInitialized)
            {
                try
                {
                    // The cast throws for any property whose new value is not a string, and
                    // OnSetText can throw too; in either case a single space is passed instead.
                    OnSetText((string)e.NewValue);
                }
                catch
                {
                    OnSetText(" ");
                }
            }
        }

        internal override object CoerceText(object value)
        {
            // While trimming is on, the segment's current text wins over any value being set.
            if (TrimFormatBlank)
            {
                return Segment.Text;
            }
            else
            {
                var text = value as string;
                // Null, empty, or text containing any NewLineFilter.NewLineChars character becomes
                // " "; any other value passes through unchanged.
                if (string.IsNullOrEmpty(text) || text.IndexOfAny(NewLineFilter.NewLineChars.ToArray()) != -1)
                {
                    return " ";
                }
                return value;
            }
        }

        internal override void SyncText()
        {
            // valueBackField is written only when it differs from the segment's text.
            if (valueBackField != this.Segment.Text)
            {
                valueBackField = this.Segment.Text;
            }
        }

        internal override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("MaskLiteralField");
            // Text is written only when it has been marked dirty, so a default-valued field
            // produces an empty element.
            if (IsDirtyProperty(TextProperty))
            {
                writer.WriteAttributeString("Text", this.Text);
            }
            writer.WriteEndElement();
        }

        internal override void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    string name = reader.Name;
                    // Only the Text attribute is applied; all other attributes are skipped.
                    if (name == "Text")
                    {
                        this.Text = reader.Value;
                        continue;
                    }
                } while (reader.MoveToNextAttribute());
            }
        }

        private bool isInitialized;
        internal void OnBackgroundFieldChanged() { }
        internal bool IsUpdated { get; set; }
        internal void OnSetText(string newValue) { }
    }
}
