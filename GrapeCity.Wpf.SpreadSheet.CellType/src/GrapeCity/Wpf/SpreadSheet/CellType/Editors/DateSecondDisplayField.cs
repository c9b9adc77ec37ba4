using System;
using System.ComponentModel;
using System.Windows;
using System.Xml;
using System.Globalization;
using GrapeCity.Spreadsheet.IO.OpenXml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Represents a DateSecondDisplayField.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateSecondDisplayField : DateInputDisplayField
    {
        #region Field Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DateSecondDisplayField" /> class.
        /// </summary>
        public DateSecondDisplayField()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateSecondDisplayField" /> class with specified <paramref name="showLeadingZero" /> value.
        /// </summary>
        /// <param name="showLeadingZero">The value that indicates whether shows the leading zero.</param>
        public DateSecondDisplayField(bool showLeadingZero)
        {
            this.ShowLeadingZero = showLeadingZero;
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="ShowLeadingZero"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowLeadingZeroProperty =
            DependencyProperty.Register(
                nameof(ShowLeadingZero),
                typeof(bool),
                typeof(DateSecondDisplayField),
                new PropertyMetadata(false, OnDisplayFormatChanged));
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the value that indicates whether shows the leading zero ("0") before second 1 through 9. This dependency property.
        /// </summary>
        /// <returns>The value that indicates whether the leading zero ("0") is displayed.</returns>
        public bool ShowLeadingZero
        {
            get { return (bool)GetValue(ShowLeadingZeroProperty); }
            set { SetValue(ShowLeadingZeroProperty, value); }
        }

        /// <summary>
        /// Gets the value of this field.
        /// </summary>
        /// <returns>The value.</returns>
        private Int32? Value
        {
            get
            {
                if (EditorModel != null)
                {
                    if (EditorModel.Value.HasValue &&
                        DateEditor != null &&
                        !DateEditor.IsDateTimeKindMultiple)
                    {
                        // Null is returned when no date is set or the editor holds mixed date-time
                        // kinds, and the prompt characters are shown instead.
                        return EditorModel.Value.Value.Second;
                    }
                }
                return null;
            }
        }
        #endregion

        #region Methods

        static DateSecondDisplayField()
        {
            DateInputDisplayField.DoNothing();
            System.Type ownerType = typeof(DateSecondDisplayField);
            DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
        }

        internal override void OnEditorAttached()
        {
            if (this.Value.HasValue)
            {
                // With ShowLeadingZero the value is padded to MaxDigits; with MaxDigits 2, second
                // 5 shows as "05", otherwise as "5".
                this.TextContent = this.Value.Value.ToString(this.ShowLeadingZero ? "D" + this.MaxDigits.ToString() : string.Empty);
            }
            else
            {
                // With no value the field is filled with prompt characters as wide as the text
                // would be.
                this.TextContent = new string(this.PromptChar, this.ShowLeadingZero ? this.MaxDigits : this.MinDigits);
            }
        }

        internal override void WriteXmlContent(XmlWriter writer)
        {
            writer.WriteStartElement(nameof(DateSecondDisplayField));

            writer.WriteAttributeString(nameof(ShowLeadingZero), this.ShowLeadingZero ? "1" : "0");
            writer.WriteAttributeString(nameof(PromptChar), this.PromptChar.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }

        internal override void ReadXmlContent(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {
                        case nameof(ShowLeadingZero):
                            this.ShowLeadingZero = OpenXmlHelper.ReadAttributeAsBoolean(reader);
                            break;
                        case nameof(PromptChar):
                            // Only the first character is kept; an empty attribute throws
                            // IndexOutOfRangeException.
                            this.PromptChar = reader.Value[0];
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
            }
        }
        #endregion
    }
}
