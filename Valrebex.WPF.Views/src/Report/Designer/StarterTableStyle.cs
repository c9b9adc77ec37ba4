/*
 * Predefined styles that a designer table can start from.
 */
using GrapeCity.Spreadsheet;
using Valrebex.WPF.Views.Utilities;
using System;
using Workbook = GrapeCity.Spreadsheet.Workbook;

namespace Valrebex.WPF.Views.Report.Designer
{
    internal enum StarterTableStyle
    {
        Default,
        RetentionTime,
        DateTime,
        Concentration,
        Accuracy,
        Response,
        R2,
        QualifierPercent,
        /// <summary>
        /// Count comes after the eight real styles, so its value equals their number.
        /// </summary>
        Count
    }
}
