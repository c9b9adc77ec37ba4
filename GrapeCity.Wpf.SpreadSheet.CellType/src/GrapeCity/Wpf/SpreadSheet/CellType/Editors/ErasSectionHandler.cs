/*
 * Configuration section handler for SpreadSheetEras that delegates XML parsing to a shared
 * KeyedSectionHandler keyed on the name attribute. The static constructor fixes the attribute
 * names and attaches a converter to each attribute. These converters check that text attributes
 * are non-empty, parse startDate and split shortcuts on commas, and any conversion error is
 * reported as an XmlSchemaException. Create wraps the resulting Hashtable in a SectionResult
 * signed with typeof(EraData), and EraData checks that sign before reading the payload with these
 * same attribute names.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;

#pragma warning disable CS0219

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// 構成ファイルの SpreadSheetEras セクションから和暦の元号情報を読み取るセクション ハンドラーです。<br />
    /// 各 add 要素には name、abbreviation、symbol、startDate、shortcuts の各属性が必要です。shortcuts はコンマ区切りで指定します。
    /// </summary>
    public class ErasSectionHandler : IConfigurationSectionHandler
    {
        internal static string NameAttributeName;
        internal static string AbbreviationAttributeName;
        internal static string SymbolAttributeName;
        internal static string StartDateAttributeName;
        internal static string ShortcutsAttributeName;

        /// <summary>
        /// The names are assigned before the inner handler is built because the AttributeInfo
        /// instances capture them. EraData later indexes each era's Hashtable with these same
        /// names.
        /// </summary>
        static ErasSectionHandler()
        {
            NameAttributeName = "name";
            AbbreviationAttributeName = "abbreviation";
            SymbolAttributeName = "symbol";
            StartDateAttributeName = "startDate";
            ShortcutsAttributeName = "shortcuts";
            // Because name is the key, a later add element with the same name replaces the earlier
            // one, and a remove element needs only the name. Every attribute is required.
            _innerHandler = new KeyedSectionHandler(new KeyedSectionHandler.AttributeInfo(NameAttributeName, XmlSchemaUse.Required, new LengthConverter(1, int.MaxValue)),
                new[]{
                    new KeyedSectionHandler.AttributeInfo(AbbreviationAttributeName, XmlSchemaUse.Required, new LengthConverter(1, int.MaxValue)),
                    new KeyedSectionHandler.AttributeInfo(SymbolAttributeName, XmlSchemaUse.Required, new LengthConverter(1, int.MaxValue)),
                    new KeyedSectionHandler.AttributeInfo(StartDateAttributeName, XmlSchemaUse.Required, new DateConverter()),
                    new KeyedSectionHandler.AttributeInfo(ShortcutsAttributeName, XmlSchemaUse.Required, new SplitConverter(','))
                });
        }

        /// <summary>
        /// Does not convert anything. It returns the string unchanged when its length lies between
        /// the bounds and throws FormatException otherwise.
        /// </summary>
        private class LengthConverter : TypeConverter
        {
            private int _minLength;
            private int _maxLength = int.MaxValue;
            public LengthConverter(int minLength, int maxLength)
            {
                _minLength = minLength;
                _maxLength = maxLength;
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string)) return true;
                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value is string)
                {

                    int length = (value as string).Length;
                    if (length < _minLength)
                        throw new FormatException("The length must bigger than 0.");
                    if (length > _maxLength)
                        throw new FormatException("The length must less than int.MaxValue.");
                    return value;
                }
                return base.ConvertFrom(context, culture, value);
            }
        }

        /// <summary>
        /// Parses with the en-US culture regardless of the culture passed in, so numeric dates are
        /// read month first on every machine.
        /// </summary>
        private class DateConverter : TypeConverter
        {

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string)) return true;
                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value is string)
                {
                    CultureInfo ci = new CultureInfo("en-US");
                    return DateTime.Parse(value as string, ci);
                }
                return base.ConvertFrom(context, culture, value);
            }
        }

        /// <summary>
        /// Empty pieces are kept in the result; EraData rejects them later. With no separators,
        /// string.Split splits on whitespace.
        /// </summary>
        private class SplitConverter : TypeConverter
        {
            private char[] _separators;

            public SplitConverter(params char[] separaters)
            {
                _separators = separaters ?? new char[0];
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string)) return true;
                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value is string)
                    return (value as string).Split(_separators);
                return base.ConvertFrom(context, culture, value);
            }
        }

        private static readonly IConfigurationSectionHandler _innerHandler;

        /// <summary>
        /// The parent's payload is unwrapped, so KeyedSectionHandler starts from a copy of the
        /// inherited eras and applies this section's add, remove and clear elements to it.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            SectionResult spc = parent as SectionResult;
            return new SectionResult(typeof(EraData), _innerHandler.Create((spc != null) ? spc.Payload : null, configContext, section));
        }
    }
}
