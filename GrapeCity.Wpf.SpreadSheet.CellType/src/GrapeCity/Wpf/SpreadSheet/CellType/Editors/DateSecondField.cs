/*
 * Edits the seconds part of a date in a NumericSegment built with the same arguments (2, 0, 99) as
 * the month field's Number pattern. The segment stays fixed for the field's lifetime, and the
 * value holder is a SecondSpinField wrapping the date editor's holder. Prompt character, spin
 * increment and value go to and from XML attributes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Xml;
using System.Globalization;
using GrapeCity.Windows.Text;
using GrapeCity.Spreadsheet.IO.OpenXml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Represents a DateSecondField.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateSecondField : DateInputField
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor and never replaced, since this field has no pattern
        /// choice.
        /// </summary>
        private NumericSegment segment;

        #endregion

        #region Fields Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DateSecondField" /> class.
        /// </summary>
        public DateSecondField()
        {
            this.segment = new NumericSegment(2, 0, 99);
        }
        #endregion

        #region Properties

        internal override ISegment Segment
        {
            get { return this.segment; }
        }

        #endregion

        #region Methods

        internal override CalendarHostBase CreateValueHolder()
        {
            // Returns null until a DateEditor is present.
            if (DateEditor == null)
                return null;
            return new SecondSpinField(DateEditor.ValueHolder);
        }

        /// <summary>
        /// Runs the base type's shared setup and points the default style key at this type.
        /// </summary>
        static DateSecondField()
        {
            DateInputField.InitializeDateFieldType();
            System.Type ownerType = typeof(DateSecondField);
            DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
        }

        /// <summary>
        /// Unlike the month field, PromptChar and SpinIncrement are always written; Value is
        /// written only when it has one, in invariant culture.
        /// </summary>
        internal override void WriteFieldXml(XmlWriter writer)
        {
            writer.WriteStartElement(nameof(DateSecondField));

            writer.WriteAttributeString(nameof(PromptChar), this.PromptChar.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(SpinIncrement), this.SpinIncrement.ToString(CultureInfo.InvariantCulture));
            if(this.Value.HasValue)
                writer.WriteAttributeString(nameof(Value), this.Value.Value.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }

        /// <summary>
        /// Attributes are read in whatever order they appear and unknown names are skipped; a
        /// missing Value attribute leaves the current value unchanged.
        /// </summary>
        internal override void ReadFieldXml(XmlReader reader)
        {
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    switch (reader.Name)
                    {
                        case nameof(PromptChar):
                            this.PromptChar = reader.Value[0];
                            break;
                        case nameof(SpinIncrement):
                            this.SpinIncrement = int.Parse(reader.Value);
                            break;
                        case nameof(Value):
                            this.Value = int.Parse(reader.Value);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
            }
        }
        #endregion
    }
}
