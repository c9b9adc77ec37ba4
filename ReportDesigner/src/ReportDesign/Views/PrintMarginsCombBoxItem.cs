/*
 * Builds the list of page-margin choices shown in a print margins gallery, and remembers the
 * user's last margins when they match no preset. Three static presets (normal, wide, narrow) each
 * hold a Thickness for left, top, right and bottom, plus separate header and footer distances, all
 * in the pixel units that UnitConverter turns into centimeters or inches. GetList reads the last
 * custom margins back through RegistryKeyHelper and returns four items with the custom one first.
 * Each item carries the raw values to apply and formatted strings to display.
 * UpdateLastCustomMargins is the write side: it stores margins only when CompareMargin finds they
 * differ from every preset, so picking a preset leaves the stored custom values as they were.
 */
using GrapeCity.Spreadsheet.IO.OpenXml;
using ReportDesign.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace ReportDesign.Views
{
    /// <summary>
    /// One gallery entry: a localized title, an icon path, six label/value pairs for the four
    /// sides, header and footer, and the margins to apply. The value strings notify bindings when
    /// they change. The labels are looked up from resources on every read, hold no state and raise
    /// no change event.
    /// </summary>
    internal class PrintMarginsCombBoxItem : ICommandGalleryItemParent, INotifyPropertyChanged
    {
        /// <summary>
        /// Preset margins in pixels, in Thickness order left, top, right, bottom. These static
        /// values both fill the items built by GetList and serve as the references
        /// UpdateLastCustomMargins compares against, so editing one preset changes both uses.
        /// </summary>
        private static Thickness _normalMargin = new Thickness(67.2, 72, 67.2, 72);
        private static double _normalHeaderMargin = 28.8;
        private static double _normalFooterMargin = 28.8;

        /// <summary>
        /// Wide preset: all four sides equal, with header and footer distances larger than those of
        /// the normal preset.
        /// </summary>
        private static Thickness _wideMargin = new Thickness(96, 96, 96, 96);
        private static double _wideHeaderMargin = 48;
        private static double _wideFooterMargin = 48;

        /// <summary>
        /// Narrow uses the same header and footer distances as normal, so the two presets differ
        /// only in their Thickness.
        /// </summary>
        private static Thickness _narrowMargin = new Thickness(24.2, 72.2, 24.2, 72.2);
        private static double _narrowHeaderMargin = 28.8;
        private static double _narrowFooterMargin = 28.8;
        /// <summary>
        /// Resource path of the image for this entry, as set by GetList.
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// Raw resource text, possibly a composite format string with a {0} slot. It is kept
        /// unformatted so HeaderSelected can compare it with resource values.
        /// </summary>
        private string _header;
        public string Header
        {
            get
            {
                // Fills any {0} slot with an empty string, so the plain title drops the suffix
                // that HeaderSelected adds. string.Format throws ArgumentNullException if _header
                // was never set, and FormatException if the text holds braces that do not form a
                // valid placeholder.
                return string.Format(_header, "");
            }
            set
            {
                _header = value;
            }
        }
        /// <summary>
        /// Title shown once the entry is chosen, with the localized Margins caption filling {0}.
        /// The last-custom and normal entries switch to their own resources with the suffix 1,
        /// while every other entry formats _header itself.
        /// </summary>
        public string HeaderSelected
        {
            get
            {
                // Matching is on the raw resource text, not the formatted title. If two of these
                // resources had identical text in some language, the earlier branch would win.
                if (ResourceHelper.GetString("Print_PrintMargins_LastCustomSetting", false) == _header)
                    return string.Format(ResourceHelper.GetString("Print_PrintMargins_LastCustomSetting1", false), ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Margins", false));
                else if (ResourceHelper.GetString("Print_PrintMargins_Normal", false) == _header)
                    return string.Format(ResourceHelper.GetString("Print_PrintMargins_Normal1", false), ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Margins", false));
                else
                    return string.Format(_header, ResourceHelper.GetString("Ribbon_PageLayout_PageSetup_Margins", false));
            }
        }
        public string TopHeader
        {
            get
            {
                return ResourceHelper.GetString("Print_PrintMargins_TopHeader", false);
            }
        }
        private string _topContent;
        /// <summary>
        /// Formatted top margin with its unit suffix, as written by GetList.
        /// </summary>
        public string TopContent
        {
            get
            {
                return _topContent;
            }
            set
            {
                // Ordinal string comparison: assigning equal text stores nothing and raises
                // nothing, so bindings refresh only on real changes.
                if (_topContent != value)
                {
                    _topContent = value;
                    // With no subscribers the event is null; the new value is still stored and the
                    // notification is simply skipped.
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("TopContent"));
                }
            }
        }
        public string BottomHeader
        {
            get
            {
                return ResourceHelper.GetString("Print_PrintMargins_BottomHeader", false);
            }
        }
        private string _bottomContent;
        /// <summary>
        /// Same store-and-notify pattern as TopContent. The name passed to PropertyChangedEventArgs
        /// must match the property name exactly, or bound controls will not refresh.
        /// </summary>
        public string BottomContent
        {
            get
            {
                return _bottomContent;
            }
            set
            {
                if (_bottomContent != value)
                {
                    _bottomContent = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("BottomContent"));
                }
            }
        }
        public string LeftHeader
        {
            get
            {
                return ResourceHelper.GetString("Print_PrintMargins_LeftHeader", false);
            }
        }
        private string _leftContent;
        /// <summary>
        /// Left margin text; it follows the same compare, store and notify steps as the other
        /// Content setters.
        /// </summary>
        public string LeftContent
        {
            get
            {
                return _leftContent;
            }
            set
            {
                if (_leftContent != value)
                {
                    _leftContent = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("LeftContent"));
                }
            }
        }
        public string RightHeader
        {
            get
            {
                return ResourceHelper.GetString("Print_PrintMargins_RightHeader", false);
            }
        }
        private string _rightContent;
        /// <summary>
        /// Right margin text; it follows the same compare, store and notify steps as the other
        /// Content setters.
        /// </summary>
        public string RightContent
        {
            get
            {
                return _rightContent;
            }
            set
            {
                if (_rightContent != value)
                {
                    _rightContent = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("RightContent"));
                }
            }
        }
        public string HeaderHeader
        {
            get
            {
                return ResourceHelper.GetString("Print_PrintMargins_HeaderHeader", false);
            }
        }
        private string _headContent;
        /// <summary>
        /// The backing field is _headContent, but the event carries the property name
        /// HeaderContent, which is the name bindings listen for.
        /// </summary>
        public string HeaderContent
        {
            get
            {
                return _headContent;
            }
            set
            {
                if (_headContent != value)
                {
                    _headContent = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("HeaderContent"));
                }
            }
        }
        public string FooterHeader
        {
            get
            {
                return ResourceHelper.GetString("Print_PrintMargins_FooterHeader", false);
            }
        }
        private string _footerContent;
        /// <summary>
        /// Footer distance text; it follows the same compare, store and notify steps as the other
        /// Content setters.
        /// </summary>
        public string FooterContent
        {
            get
            {
                return _footerContent;
            }
            set
            {
                if (_footerContent != value)
                {
                    _footerContent = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("FooterContent"));
                }
            }
        }
        /// <summary>
        /// GetList does not set Command or CommandParameter, so they stay null unless the caller
        /// assigns them.
        /// </summary>
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raw margins in pixels that the entry applies. The Content strings are only their rounded
        /// display form, so comparisons and registry writes work from these values.
        /// </summary>
        public Thickness Margin { get; set; }
        public double HeaderMargin { get; set; }
        public double FooterMargin { get; set; }

        /// <summary>
        /// Tests two margin sets for equality after rounding each of the six values to three
        /// decimals, so small floating-point drift does not turn a preset into a custom setting.
        /// Example: 67.2 and 67.2004 both round to 67.2 and match, while 67.2006 rounds to 67.201
        /// and does not.
        /// </summary>
        private static bool CompareMargin(Thickness margin1, double headerMargin1, double footerMargin1, Thickness margin2, double headerMargin2, double footerMargin2)
        {
            // All six values must match, and the && chain stops at the first one that differs.
            return Math.Round(margin1.Left, 3) == Math.Round(margin2.Left, 3) &&
                 Math.Round(margin1.Top, 3) == Math.Round(margin2.Top, 3) &&
                 Math.Round(margin1.Right, 3) == Math.Round(margin2.Right, 3) &&
                 Math.Round(margin1.Bottom, 3) == Math.Round(margin2.Bottom, 3) &&
                 Math.Round(headerMargin1, 3) == Math.Round(headerMargin2, 3) &&
                 Math.Round(footerMargin1, 3) == Math.Round(footerMargin2, 3);
        }

        /// <summary>
        /// Stores margins as the last custom setting unless they equal one of the three presets.
        /// The checks run normal, then wide, then narrow, and any match returns without writing.
        /// </summary>
        public static void UpdateLastCustomMargins(Thickness margin, double headerMargin, double footerMargin)
        {
            // normal
            if (CompareMargin(margin, headerMargin, footerMargin, _normalMargin, _normalHeaderMargin, _normalFooterMargin))
                return;

            // wide
            if (CompareMargin(margin, headerMargin, footerMargin, _wideMargin, _wideHeaderMargin, _wideFooterMargin))
                return;

            // narrow
            if (CompareMargin(margin, headerMargin, footerMargin, _narrowMargin, _narrowHeaderMargin, _narrowFooterMargin))
                return;

            // Reached only when no preset matched. The values stored here are what GetList later
            // reads for its first entry.
            RegistryKeyHelper.WriteLastMarginsToRegistry(margin, headerMargin, footerMargin);
        }

        /// <summary>
        /// Builds a new list on each call, in a fixed order: last custom, normal, wide, narrow.
        /// Values are rounded to two decimals with .NET's default round-half-to-even rule and
        /// formatted by ToString in the current culture, so a culture that uses a comma as its
        /// decimal separator shows a comma.
        /// </summary>
        public static List<PrintMarginsCombBoxItem> GetList()
        {
            // These start at zero; if the registry read does not overwrite them, the custom entry
            // shows zero for every side.
            Thickness _lastCustomMargin = new Thickness();
            double _lastCustomHeaderMargin = 0;
            double _lastCustomFooterMargin = 0;

            // Passed by ref so the helper can overwrite all three locals in place.
            RegistryKeyHelper.ReadLastMarginsFromRegistry(ref _lastCustomMargin, ref _lastCustomHeaderMargin, ref _lastCustomFooterMargin);
            List<PrintMarginsCombBoxItem> items = new List<PrintMarginsCombBoxItem>();

            // The unit follows the current region's measurement system, not the UI language.
            // Metric regions get centimeters with a " cm" suffix; all others get inches followed
            // by a double-quote mark. Both branches build the same four entries with identical raw
            // values; only the display strings differ.
            if (RegionInfo.CurrentRegion.IsMetric)
            {       
                // The last custom entry comes first. Its header uses the same resource key that
                // HeaderSelected tests to choose its special title.
                items.Add(new PrintMarginsCombBoxItem() {
                    Header = ResourceHelper.GetString("Print_PrintMargins_LastCustomSetting", false),
                    Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageMarginCustom48.png",
                    TopContent = Math.Round(UnitConverter.PixelsToCentimeters(_lastCustomMargin.Top), 2).ToString() + " cm",
                    BottomContent = Math.Round(UnitConverter.PixelsToCentimeters(_lastCustomMargin.Bottom), 2).ToString() + " cm",
                    LeftContent = Math.Round(UnitConverter.PixelsToCentimeters(_lastCustomMargin.Left), 2).ToString() + " cm",
                    RightContent = Math.Round(UnitConverter.PixelsToCentimeters(_lastCustomMargin.Right), 2).ToString() + " cm",
                    HeaderContent = Math.Round(UnitConverter.PixelsToCentimeters(_lastCustomHeaderMargin), 2).ToString() + " cm",
                    FooterContent = Math.Round(UnitConverter.PixelsToCentimeters(_lastCustomFooterMargin), 2).ToString() + " cm",
                    Margin = _lastCustomMargin, HeaderMargin = _lastCustomHeaderMargin, FooterMargin = _lastCustomFooterMargin
                });

                // Print_PrintMargins_Normal is the other header key that HeaderSelected handles
                // specially.
                items.Add(new PrintMarginsCombBoxItem()
                {
                    Header = ResourceHelper.GetString("Print_PrintMargins_Normal", false),
                    Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageMarginNormal48.png",
                    TopContent = Math.Round(UnitConverter.PixelsToCentimeters(_normalMargin.Top), 2).ToString() + " cm",
                    BottomContent = Math.Round(UnitConverter.PixelsToCentimeters(_normalMargin.Bottom), 2).ToString() + " cm",
                    LeftContent = Math.Round(UnitConverter.PixelsToCentimeters(_normalMargin.Left), 2).ToString() + " cm",
                    RightContent = Math.Round(UnitConverter.PixelsToCentimeters(_normalMargin.Right), 2).ToString() + " cm",
                    HeaderContent = Math.Round(UnitConverter.PixelsToCentimeters(_normalHeaderMargin), 2).ToString() + " cm",
                    FooterContent = Math.Round(UnitConverter.PixelsToCentimeters(_normalFooterMargin), 2).ToString() + " cm",
                    Margin = _normalMargin, HeaderMargin = _normalHeaderMargin, FooterMargin = _normalFooterMargin
                });

                // The wide and narrow titles go through the generic format path in HeaderSelected.
                items.Add(new PrintMarginsCombBoxItem()
                {
                    Header = ResourceHelper.GetString("Print_PrintMargins_Wide", false),
                    Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageMarginWide48.png",
                    TopContent = Math.Round(UnitConverter.PixelsToCentimeters(_wideMargin.Top), 2).ToString() + " cm",
                    BottomContent = Math.Round(UnitConverter.PixelsToCentimeters(_wideMargin.Bottom), 2).ToString() + " cm",
                    LeftContent = Math.Round(UnitConverter.PixelsToCentimeters(_wideMargin.Left), 2).ToString() + " cm",
                    RightContent = Math.Round(UnitConverter.PixelsToCentimeters(_wideMargin.Right), 2).ToString() + " cm",
                    HeaderContent = Math.Round(UnitConverter.PixelsToCentimeters(_wideHeaderMargin), 2).ToString() + " cm",
                    FooterContent = Math.Round(UnitConverter.PixelsToCentimeters(_wideFooterMargin), 2).ToString() + " cm",
                    Margin = _wideMargin, HeaderMargin = _wideHeaderMargin, FooterMargin = _wideFooterMargin
                });               

                // Rounding happens after unit conversion, so the shown text is approximate, while
                // Margin keeps the exact pixel values.
                items.Add(new PrintMarginsCombBoxItem()
                {
                    Header = ResourceHelper.GetString("Print_PrintMargins_Narrow", false),
                    Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageMarginNarrow48.png",
                    TopContent = Math.Round(UnitConverter.PixelsToCentimeters(_narrowMargin.Top), 2).ToString() + " cm",
                    BottomContent = Math.Round(UnitConverter.PixelsToCentimeters(_narrowMargin.Bottom), 2).ToString() + " cm",
                    LeftContent = Math.Round(UnitConverter.PixelsToCentimeters(_narrowMargin.Left), 2).ToString() + " cm",
                    RightContent = Math.Round(UnitConverter.PixelsToCentimeters(_narrowMargin.Right), 2).ToString() + " cm",
                    HeaderContent = Math.Round(UnitConverter.PixelsToCentimeters(_narrowHeaderMargin), 2).ToString() + " cm",
                    FooterContent = Math.Round(UnitConverter.PixelsToCentimeters(_narrowFooterMargin), 2).ToString() + " cm",
                    Margin = _narrowMargin, HeaderMargin = _narrowHeaderMargin, FooterMargin = _narrowFooterMargin
                });
            }
            else
            {
                // Imperial branch: same order and raw values as the metric branch, with inch
                // values rounded to two decimals and marked with a double quote.
                items.Add(new PrintMarginsCombBoxItem()
                {
                    Header = ResourceHelper.GetString("Print_PrintMargins_LastCustomSetting", false),
                    Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageMarginCustom48.png",
                    TopContent = Math.Round(UnitConverter.PixelsToInches(_lastCustomMargin.Top), 2).ToString() + "\"",
                    BottomContent = Math.Round(UnitConverter.PixelsToInches(_lastCustomMargin.Bottom), 2).ToString() + "\"",
                    LeftContent = Math.Round(UnitConverter.PixelsToInches(_lastCustomMargin.Left), 2).ToString() + "\"",
                    RightContent = Math.Round(UnitConverter.PixelsToInches(_lastCustomMargin.Right), 2).ToString() + "\"",
                    HeaderContent = Math.Round(UnitConverter.PixelsToInches(_lastCustomHeaderMargin), 2).ToString() + "\"",
                    FooterContent = Math.Round(UnitConverter.PixelsToInches(_lastCustomFooterMargin), 2).ToString() + "\"",
                    Margin = _lastCustomMargin, HeaderMargin = _lastCustomHeaderMargin, FooterMargin = _lastCustomFooterMargin
                });

                items.Add(new PrintMarginsCombBoxItem()
                {
                    Header = ResourceHelper.GetString("Print_PrintMargins_Normal", false),
                    Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageMarginNormal48.png",
                    TopContent = Math.Round(UnitConverter.PixelsToInches(_normalMargin.Top), 2).ToString() + "\"",
                    BottomContent = Math.Round(UnitConverter.PixelsToInches(_normalMargin.Bottom), 2).ToString() + "\"",
                    LeftContent = Math.Round(UnitConverter.PixelsToInches(_normalMargin.Left), 2).ToString() + "\"",
                    RightContent = Math.Round(UnitConverter.PixelsToInches(_normalMargin.Right), 2).ToString() + "\"",
                    HeaderContent = Math.Round(UnitConverter.PixelsToInches(_normalHeaderMargin), 2).ToString() + "\"",
                    FooterContent = Math.Round(UnitConverter.PixelsToInches(_normalFooterMargin), 2).ToString() + "\"",
                    Margin = _normalMargin, HeaderMargin = _normalHeaderMargin, FooterMargin = _normalFooterMargin
                });

                items.Add(new PrintMarginsCombBoxItem()
                {
                    Header = ResourceHelper.GetString("Print_PrintMargins_Wide", false),
                    Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageMarginWide48.png",
                    TopContent = Math.Round(UnitConverter.PixelsToInches(_wideMargin.Top), 2).ToString() + "\"",
                    BottomContent = Math.Round(UnitConverter.PixelsToInches(_wideMargin.Bottom), 2).ToString() + "\"",
                    LeftContent = Math.Round(UnitConverter.PixelsToInches(_wideMargin.Left), 2).ToString() + "\"",
                    RightContent = Math.Round(UnitConverter.PixelsToInches(_wideMargin.Right), 2).ToString() + "\"",
                    HeaderContent = Math.Round(UnitConverter.PixelsToInches(_wideHeaderMargin), 2).ToString() + "\"",
                    FooterContent = Math.Round(UnitConverter.PixelsToInches(_wideFooterMargin), 2).ToString() + "\"",
                    Margin = _wideMargin, HeaderMargin = _wideHeaderMargin, FooterMargin = _wideFooterMargin
                });

                items.Add(new PrintMarginsCombBoxItem()
                {
                    Header = ResourceHelper.GetString("Print_PrintMargins_Narrow", false),
                    Icon = "pack://application:,,,/ReportDesigner;component\\Images/PageMarginNarrow48.png",
                    TopContent = Math.Round(UnitConverter.PixelsToInches(_narrowMargin.Top), 2).ToString() + "\"",
                    BottomContent = Math.Round(UnitConverter.PixelsToInches(_narrowMargin.Bottom), 2).ToString() + "\"",
                    LeftContent = Math.Round(UnitConverter.PixelsToInches(_narrowMargin.Left), 2).ToString() + "\"",
                    RightContent = Math.Round(UnitConverter.PixelsToInches(_narrowMargin.Right), 2).ToString() + "\"",
                    HeaderContent = Math.Round(UnitConverter.PixelsToInches(_narrowHeaderMargin), 2).ToString() + "\"",
                    FooterContent = Math.Round(UnitConverter.PixelsToInches(_narrowFooterMargin), 2).ToString() + "\"",
                    Margin = _narrowMargin, HeaderMargin = _narrowHeaderMargin, FooterMargin = _narrowFooterMargin
                });
            }
            // Thickness is a struct, so each item holds its own copy of the preset margins;
            // changing an item's Margin does not alter the static presets.
            return items;
        }
    }
}
