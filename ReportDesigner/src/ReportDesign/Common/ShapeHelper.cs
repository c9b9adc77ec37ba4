/*
 * Declares the internal ShapeHelper class, which has no members.
 */
using DevComponents.WPF.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.Drawing;
using ReportDesign.Common;
using ReportDesign.Views;
using System.Windows;
using System.Windows.Markup;



namespace ReportDesign.Common
{
    internal class ShapeHelper
    {
    }
}
