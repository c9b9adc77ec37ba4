/*
 * Editor settings for a selector. The list of possible values also becomes the autocomplete list
 * unless one is already set, and a string converter turns edited text back into the matching
 * possible value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    public class SelectorEditorSettings : EditorSettings
    {
        private IList _PossibleValues;

        public SelectorEditorSettings()
        {
            ToStringValueConverter = new SelectorEditorToStringValueConverter();
        }

        private class SelectorEditorToStringValueConverter : PropertyToStringValueConverter
        {
            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The settings arrive as the converter parameter; without them, or without a
                // match, the base conversion is used.
                SelectorEditorSettings settings = parameter as SelectorEditorSettings;
                if (settings == null)
                    return base.ConvertBack(value, targetType, parameter, culture);

                string stringValue = value as string;
                if (stringValue == null)
                {
                    return null;
                }

                // The first value whose ToString equals the text wins. For example, with possible
                // values 1 and "1", the text "1" returns the integer 1.
                foreach (object data in settings.PossibleValues)
                {
                    if (data.ToString() == stringValue)
                    {
                        return data;
                    }
                }
                return base.ConvertBack(value, targetType, parameter, culture);
            }
        }

        public enum EditorType
        {
            DropDown,
            InLine
        }

        /// <summary>
        /// Defaults to DropDown, the enum's first member.
        /// </summary>
        public EditorType Type { get; set; }

        public IList PossibleValues
        {
            get
            {
                // Creates the list through the setter, so an empty list also becomes the
                // autocomplete list when none was set.
                if(_PossibleValues == null)
                    PossibleValues = new List<object>();
                return _PossibleValues;
            }
            set
            {
                _PossibleValues = value;
                if(AutoCompleteList != null)
                    return;
                AutoCompleteList = _PossibleValues;
            }
        }

        public override Style GetEditorStyle(FrameworkElement element)
        {
            // A style from the base settings takes precedence; the selector style resource is only
            // the fallback.
            return base.GetEditorStyle(element) ?? element.TryFindResource(EditingContentControl.DefaultSelectorEditorStyleKey) as Style;
        }
    }
}
