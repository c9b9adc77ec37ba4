/*
 * Abstract base with only a protected constructor and no members.
 */
using System.Windows;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal abstract class ThemeColorConverterBase
    {
        protected ThemeColorConverterBase()
        {
        }

    }
}
