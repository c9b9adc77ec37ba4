/*
 * Parts of the spreadsheet designer that a point can land on.
 */
namespace Valrebex.WPF.Views.Report.Designer
{
    internal enum SpreadHitArea
    {
        Unknown,
        Viewport,
        RowHeader,
        ColumnHeader,
        Tab,
        NewTab,
        Corner
    }
}
