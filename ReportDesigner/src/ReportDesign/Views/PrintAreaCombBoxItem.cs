/*
 * Supplies the three fixed print-area choices: active sheet, entire workbook and current
 * selection. Each choice has a localized header, localized content text and a pack URI that names
 * its icon image.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace ReportDesign.Views
{
    internal class PrintAreaCombBoxItem
    {
        public string Icon
        {
            get;
            set;
        }

        public string Header
        {
            get;
            set;
        }

        public string Content
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new list on every call. The resource strings are therefore read at that
        /// moment, and a caller can change its own list without affecting the lists of other
        /// callers.
        /// </summary>
        public static List<PrintAreaCombBoxItem> GetList()
        {
            return new List<PrintAreaCombBoxItem>
            {
              new PrintAreaCombBoxItem
              {
                  Content = Common.ResourceHelper.GetString("Print_PrintArea_ActiveSheet"),
                  Header = Common.ResourceHelper.GetString("Print_PrintArea_ActiveSheet_Header"),
                  Icon ="pack://application:,,,/ReportDesigner;component\\Images/PrintSheet32.png"
              },

              new PrintAreaCombBoxItem
              {
                  Content = Common.ResourceHelper.GetString("Print_PrintArea_Entire_Workbook"),
                  Header = Common.ResourceHelper.GetString("Print_PrintArea_Entire_Workbook_Header"),
                  Icon ="pack://application:,,,/ReportDesigner;component\\Images/PrintPageRange.png"
              },

              new PrintAreaCombBoxItem
              {
                  Content = Common.ResourceHelper.GetString("Print_PrintArea_CurrentSelection_Content"),
                  Header = Common.ResourceHelper.GetString("Print_PrintArea_CurrentSelection_Header"),
                  Icon ="pack://application:,,,/ReportDesigner;component\\Images/PrintSelectionArea32.png"
              }
            };
        }
    }
}
