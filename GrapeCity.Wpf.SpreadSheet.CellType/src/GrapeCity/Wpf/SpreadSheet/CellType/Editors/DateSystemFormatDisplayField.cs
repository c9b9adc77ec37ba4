/*
 * Shows the editor's date as display-only text, formatted with a one-character .NET standard date
 * format string held in Pattern. IsValidPattern limits Pattern to a single character found in
 * PatternCharacters, and any change reruns OnEditorAttached, which rebuilds TextContent from
 * EditorModel. Formatting uses the current culture and retries with the en-US culture after a
 * FormatException; when there is no date, a prompt string is shown instead. WriteXmlContent and
 * ReadXmlContent persist Pattern and PromptChar.
 */
using GrapeCity.Windows.Text;
using global::System;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Globalization;
using global::System.Linq;
using global::System.Windows;
using global::System.Windows.Controls;
using global::System.Windows.Data;
using global::System.Windows.Documents;
using global::System.Windows.Input;
using global::System.Windows.Media;
using global::System.Xml;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Displays the specified date in the format regardless of <see cref="P:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateEditor.Culture" />, whih can only be used as a display field.
    /// </summary>
    [DesignTimeVisible(false)]
    public class DateSystemFormatDisplayField : DateInputDisplayField
    {
        #region Init

        /// <summary>
        /// Initializes a new <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateSystemFormatDisplayField" />.
        /// </summary>
        public DateSystemFormatDisplayField()
        {
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateSystemFormatDisplayField" />.
        /// </summary>
        /// <param name="pattern">The format of Pattern Charaters.</param>
        public DateSystemFormatDisplayField(string pattern)
        {
            // Goes through the property's validation, so anything but one allowed character throws
            // ArgumentException here.
            this.Pattern = pattern;
        }

        #endregion

        #region Field set

        /// <summary>
        /// Gets or sets the string of Pattern Charaters
        /// </summary>
        public string Pattern
        {
            get
            {
                return (string)this.GetValue(PatternProperty);
            }
            set
            {
                this.SetValue(PatternProperty, value);
            }
        }

        #endregion

        #region Operation

        private static bool CheckAvailablePatternChar(string ch)
        {
            // Null, which also covers non-string values turned to null by the as cast in
            // IsValidPattern, and any length other than one are rejected; "yyyy" fails on length
            // before the set is consulted.
            if (ch == null || ch.Length != 1)
            {
                return false;
            }
            // With a one-character argument, string.Contains is a membership test: "G" and "d"
            // pass, "x" fails.
            if (DateSystemFormatDisplayField.PatternCharacters.Contains(ch))
            {
                return true;
            }
            return false;
        }

        #endregion
     
        #region Field property

        /// <summary>
        /// Identifies the <see cref="P:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateSystemFormatDisplayField.Pattern" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty PatternProperty;

        static DateSystemFormatDisplayField()
        {
            // Assigned before PatternProperty is registered because registration validates the
            // default "G" through IsValidPattern, which reads this string; reading it while it was
            // still null would throw.
            DateSystemFormatDisplayField.PatternCharacters = "dDtTfFgGmMoOrRsuUyY";
            DateInputDisplayField.DoNothing();
            Type typeFromHandle = typeof(DateSystemFormatDisplayField);
            // The default is "G"; a change is handled by OnPatternChanged and checked by
            // IsValidPattern.
            DateSystemFormatDisplayField.PatternProperty = DependencyProperty.Register("Pattern", typeof(string), typeFromHandle, new PropertyMetadata("G", new PropertyChangedCallback(OnPatternChanged)), new ValidateValueCallback(IsValidPattern));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));

        }

        private static void OnPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DateSystemFormatDisplayField dateSystemFormatDisplayField = d as DateSystemFormatDisplayField;
            if (dateSystemFormatDisplayField != null)
            {
                // Rebuilding the text is all a pattern change needs, since OnEditorAttached reads
                // Pattern again.
                dateSystemFormatDisplayField.OnEditorAttached();
            }
        }

        private static bool IsValidPattern(object value)
        {

            if (DateSystemFormatDisplayField.CheckAvailablePatternChar(value as string))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Methods Overrides

        /// <summary>
        /// Uppdate the content of <see cref="T:GrapeCity.Wpf.SpreadSheet.CellType.Editors.DateSystemFormatDisplayField" />.
        /// </summary>
        internal override void OnEditorAttached()
        {
            // With no model or no date, the text is PromptChar repeated MinDigits times: '_' and 2
            // give "__".
            if (this.EditorModel == null || !this.EditorModel.Value.HasValue)
            {
                this.TextContent = new string(this.PromptChar, this.MinDigits);
                return;
            }
            try
            {
                this.TextContent = this.EditorModel.Value.Value.ToString(Pattern, CultureInfo.CurrentCulture);
            }
            catch (FormatException)
            {
                // Retries with the en-US culture after the current culture raised FormatException;
                // an exception from this second attempt is not caught.
                this.TextContent = this.EditorModel.Value.Value.ToString(Pattern, new CultureInfo("en-US"));
            }
        }

        #endregion

        #region  internal override void WriteElement (XmlWriter writer)

        internal override void WriteXmlContent(XmlWriter writer)
        {
            writer.WriteStartElement("DateSystemFormatDisplayField");
            // Pattern is already a string, so it is written verbatim and read back unchanged.
            writer.WriteAttributeString("Pattern", this.Pattern);
            writer.WriteAttributeString("PromptChar", this.PromptChar.ToString(global::System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion

        #region  internal override void ReadXmlContent (XmlReader reader)

        internal override void ReadXmlContent(XmlReader reader)
        {
            // Visits each attribute in document order; names other than Pattern and PromptChar are
            // skipped.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    string name = reader.Name;
                    if (name != null)
                    {
                        switch (name)
                        {
                            case "Pattern":
                                this.Pattern = reader.Value;
                                break;
                            case "PromptChar":
                                // Only the first character is used; an empty attribute throws
                                // IndexOutOfRangeException.
                                this.PromptChar = reader.Value[0];
                                break;
                        }
                    }
                }
                while (reader.MoveToNextAttribute());
            }
        }

        #endregion

        private const string DefaultPattern = "G";
        /// <summary>
        /// Set once in the static constructor; holds the characters IsValidPattern accepts as a
        /// pattern.
        /// </summary>
        internal static readonly string PatternCharacters;

    }
}
