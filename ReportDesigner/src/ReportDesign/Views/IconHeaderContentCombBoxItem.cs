/*
 * Builds the four print-scaling choices, each pairing an image path with a header and a
 * description looked up by resource key, and returns them as a new list on every call.
 */
using ReportDesign.Common;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ReportDesign.Views
{
    internal class IconHeaderContentCombBoxItem
    {
        public string Icon { get; set; }
        public string Header { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// Each call creates new instances, so each caller gets its own list. The header and
        /// content strings are fetched from ResourceHelper at call time, not cached.
        /// </summary>
        public static List<IconHeaderContentCombBoxItem> GetPrintScalingData()
        {
            // Entry order matters. The inline numbers mark each item's index, so inserting or
            // reordering entries shifts the position of every later option.
            var list = new List<IconHeaderContentCombBoxItem>() {
            new IconHeaderContentCombBoxItem(){//0
                // Icons are pack URIs into the ReportDesigner assembly's Images folder, and every
                // entry uses this same path form.
                Icon="pack://application:,,,/ReportDesigner;component\\Images/PrintNoScaling32.png",
                Header=ResourceHelper.GetString("Print_IconHeader_NoScaling"),
                Content=ResourceHelper.GetString("Print_IconHeader_NoScaling_Content"),
            },
            new IconHeaderContentCombBoxItem(){//1
                Icon="pack://application:,,,/ReportDesigner;component\\Images/PrintFitSheetOnOnePage32.png",
                Header=ResourceHelper.GetString("Print_Fit_Sheet"),
                Content=ResourceHelper.GetString("Print_Fit_Sheet_Content"),
            },
            new IconHeaderContentCombBoxItem(){//2
                Icon="pack://application:,,,/ReportDesigner;component\\Images/PrintFitAllColumnsOnPage32.png",
                Header=ResourceHelper.GetString("Print_FitColumn"),
                Content=ResourceHelper.GetString("Print_FitColumn_Content"),
            },
            new IconHeaderContentCombBoxItem(){//3
                Icon="pack://application:,,,/ReportDesigner;component\\Images/PrintFitAllRowsOnPage32.png",
                Header=ResourceHelper.GetString("Print_FitRow"),
                Content=ResourceHelper.GetString("Print_FitRow_Content"),
            },
           };
            return list;
        }
    }
}
