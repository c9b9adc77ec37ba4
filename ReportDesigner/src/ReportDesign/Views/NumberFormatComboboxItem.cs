/*
 * Models one entry of a number-format dropdown: a localized category label, a preview string
 * showing a sample value through the entry's formatter, and the format code that entry applies.
 * The parameterless constructor builds either the General entry or a special "more formats" entry,
 * and neither has a formatter. The other constructor takes a predefined category and a formatter,
 * and renders its preview at once. UpdateText re-renders the preview for a new value and raises
 * PropertyChanged so bound views refresh. ToString returns the label so the item displays as its
 * text.
 */
using GrapeCity.Spreadsheet;
using ReportDesign.Common;
using ReportDesign.Models;
using ReportDesign.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;

namespace ReportDesign.Views
{
    /// <summary>
    /// 实现一种数据格式化的文本输入、格式定义下拉框以及数据预览
    /// 由于系统格式下拉列表功能过于单一，增加该下拉列表，实现更多的格式化功能。
    /// </summary>
    internal class NumberFormatComboboxItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the constructors; the special item never assigns it, so its Text and
        /// ToString return null.
        /// </summary>
        private string _text;
        /// <summary>
        /// A public field: the General item stores -1 cast to the enum, while the special item
        /// keeps the default zero value.
        /// </summary>
        public PredefinedNumberFormats PredefinedNumberFormat;
        private bool _isSpecialItem;
        /// <summary>
        /// Null for both items built by the parameterless constructor; NumberFormatCode and
        /// UpdateText check it before use.
        /// </summary>
        private IFormatter _formatter;
        public string Text
        {
            get { return _text; }
        }
        public string PreviewFormating { get; private set; }
        public string Icon { get; private set; }
        public bool IsSpecialItem { get { return _isSpecialItem; } }
        /// <summary>
        /// 自定义该格式下数据显示的格式
        /// </summary>
        internal string NumberFormatCode
        {
            // Without a formatter this falls back to General's code, so the General and special
            // items report the same format code.
            get { return _formatter == null ? NumberFormat.General.FormatCode : _formatter.FormatCode; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public void NotifyChange()
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            // A null property name tells listeners that every property may have changed, so
            // bindings re-read all of them.
            if (handler != null) handler(this, new PropertyChangedEventArgs(null));
        }

        public NumberFormatComboboxItem(bool isSpecialItem = false)
        {
            // Any call without true, including the default, produces the General item with a fixed
            // "no specific format" preview.
            if (!isSpecialItem)
            {
                PredefinedNumberFormat = (PredefinedNumberFormats)(-1);
                _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.General");
                PreviewFormating = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.NoSpecificFormat");
                return;
            }
            // The special item gets only preview text; Text and PredefinedNumberFormat keep their
            // defaults.
            PreviewFormating = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.MoreNF");
            _isSpecialItem = true;
        }
        public NumberFormatComboboxItem(PredefinedNumberFormats predefinedNumberFormats, IFormatter formatter, object value, bool isJapaneseCalendar)
        {
            PredefinedNumberFormat = predefinedNumberFormats;
            switch (predefinedNumberFormats)
            {
                case PredefinedNumberFormats.Number:
                    _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Number");
                    break;
                case PredefinedNumberFormats.Currency:
                    _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Currency");
                    break;
                case PredefinedNumberFormats.Accounting:
                    _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Accounting");
                    break;
                case PredefinedNumberFormats.ShortDate:
                    // With a Japanese calendar, ShortDate and LongDate get the same generic date
                    // label, so the two entries differ only in their preview and format code.
                    _text = isJapaneseCalendar
                        ? ResourceHelper.GetString("FormatCellsDialog_CellType_General_Category_Date")
                        : ResourceHelper.GetString("HomeRibbonNumberFormat.Category.SDate");
                    break;
                case PredefinedNumberFormats.LongDate:
                    _text = isJapaneseCalendar
                        ? ResourceHelper.GetString("FormatCellsDialog_CellType_General_Category_Date")
                        : ResourceHelper.GetString("HomeRibbonNumberFormat.Category.LDate");
                    break;
                case PredefinedNumberFormats.Time:
                    _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Time");
                    break;
                case PredefinedNumberFormats.Percentage:
                    _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Percentage");
                    break;
                case PredefinedNumberFormats.Fraction:
                    _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Fraction");
                    break;
                case PredefinedNumberFormats.Scientific:
                    _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Scientific");
                    break;
                case PredefinedNumberFormats.Text:
                    _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.Text");
                    break;
                // Every category not listed above, including General, gets the General label.
                default:
                    _text = ResourceHelper.GetString("HomeRibbonNumberFormat.Category.General");
                    break;
            }
            _formatter = formatter;
            // Unlike the other constructor, this one uses formatter without a null check to format
            // the sample value immediately.
            PreviewFormating = formatter.Format(value).Text;
        }

        public void UpdateText(object value)
        {
            // Items without a formatter keep their fixed preview, but the notification below is
            // still raised.
            if (_formatter != null)
            {
                PreviewFormating = _formatter.Format(value).Text;
            }
            NotifyChange();
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
