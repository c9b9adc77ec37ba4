/*
 * Describes one currency choice by pairing a preset culture with a NumberFormat. The constructor
 * builds a caption from that culture's currency symbol and display name. For the None preset it
 * uses a localized resource string instead and flags the entry as special. The caption may contain
 * an underscore that marks one character: Text strips underscores, while AccessText renders the
 * marked character underlined.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GrapeCity.Spreadsheet;
using System.Globalization;


namespace ReportDesign.Views
{
    internal class CurrencyInfo
    {

        public PresetCultureInfo CultureInfo;
        public bool _isSpecialItem = false;
        string _text;

        /// <summary>
        /// Returns the raw caption with any underscore marker kept, unlike Text.
        /// </summary>
        public override string ToString()
        {
            return _text;
        }

        public bool IsSpecialItem
        {
            get
            {
                return _isSpecialItem;
            }
        }

        public string Text
        {
            get
            {
                // Removes every underscore, e.g. "M_ore" becomes "More".
                return _text.Replace("_", "");
            }
        }

        public TextBlock AccessText
        {
            get
            {
                TextBlock txt = new TextBlock();
                // Only the first underscore counts: the character right after it is underlined and
                // the underscore itself is dropped, so "M_ore" yields the runs "M", underlined
                // "o", and "re".
                int underlineIndex = _text.IndexOf("_");
                if (underlineIndex == -1)
                {
                    txt.Inlines.Add(_text);
                    return txt;
                }
                string preText = _text.Substring(0, underlineIndex);
                // The offset of two skips both the underscore and the underlined character.
                string posText = _text.Substring(underlineIndex + 2, _text.Length - underlineIndex - 2);
                txt.Inlines.Add(new Run(preText));
                txt.Inlines.Add(new Underline(new Run(_text[underlineIndex + 1].ToString())));
                txt.Inlines.Add(new Run(posText));
                return txt;
            }
        }

        public NumberFormat NumberFormat { get; private set; }

        public string GetCultureString(string cultureCode)
        {
            // GetCultureInfo throws CultureNotFoundException for an unknown code; the result is
            // the currency symbol, a space, then the culture's display name.
            System.Globalization.CultureInfo currentCulture = System.Globalization.CultureInfo.GetCultureInfo(cultureCode);
            return currentCulture.NumberFormat.CurrencySymbol + " " + currentCulture.DisplayName;

        }

        private readonly string[] currencyLocalCode = new string[]
        {
            "[$$-en-US]",
            "[$¥-ja-JP]",
            "[$¥-zh-CN]",
            "[$₩-ko-KR]",
        };

        public CurrencyInfo(PresetCultureInfo cultureInfo, NumberFormat numberFormat)
        {
            CultureInfo = cultureInfo;
            NumberFormat = numberFormat;
            // The None preset becomes the special entry with a resource caption; any value outside
            // the enum gets an empty caption.
            switch (CultureInfo)
            {
                case PresetCultureInfo.UnitedStates:
                    _text = GetCultureString("en-US");
                    break;
                case PresetCultureInfo.Japan:
                    _text = GetCultureString("ja-JP");
                    break;
                case PresetCultureInfo.Chinese:
                    _text = GetCultureString("zh-CN");
                    break;
                case PresetCultureInfo.Korean:
                    _text = GetCultureString("ko-KR");
                    break;
                case PresetCultureInfo.None:
                    _isSpecialItem = true;
                    _text = Common.ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Currency.More", false);
                    break;
                default:
                    _text = string.Empty;
                    break;
            }
        }

        public enum PresetCultureInfo
        {
            UnitedStates,
            Japan,
            Chinese,
            Korean,
            None
        }
    }
}
