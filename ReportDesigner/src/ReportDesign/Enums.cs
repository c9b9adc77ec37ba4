/*
 * Defines enumerations for average conditions, scale value types, formatting rule categories,
 * comparison operators, date occurrences and text comparisons, plus border line styles and resize
 * edges.
 */
using GrapeCity.Spreadsheet;
using ReportDesign.Common;
using ReportDesign.Dialogs;
using ReportDesign.ViewModels;
using System.Windows.Controls;

namespace ReportDesign
{
    internal enum AverageConditionType
    {
        Above,

        Below,

        EqualOrAbove,

        EqualOrBelow,

        Above1StdDev,

        Below1StdDev,

        Above2StdDev,

        Below2StdDev,

        Above3StdDev,

        Below3StdDev
    }



    /// <summary>
    /// Values start at 1, so default(ScaleValueType) is 0 and matches no named member; code testing
    /// an unset value must allow for that.
    /// </summary>
    internal enum ScaleValueType
    {
        Number = 1,
        LowestValue = 2,
        HighestValue = 3,
        Percent = 4,
        Percentile = 5,
        Automin = 6,
        Formula = 7,
        Automax = 8
    }

    internal enum FormattingRuleCategory
    {
        BasedOnCellValue,

        CellValueContains,

        TopBottom,

        Average,

        Duplicate,

        Formula
    }

    /// <summary>
    /// Thin is listed first, so Thin, not None, is the zero default.
    /// </summary>
    internal enum BorderLineStyle
    {
        Thin,

        None,
    }

    /// <summary>
    /// Also starts at 1: Between is 1 and LessThanOrEqualTo is 8, with 0 left unnamed.
    /// </summary>
    internal enum ComparisonOperator
    {
        Between = 1,
        NotBetween = 2,
        EqualTo = 3,
        NotEqualTo = 4,
        GreaterThan = 5,
        LessThan = 6,
        GreaterThanOrEqualTo = 7,
        LessThanOrEqualTo = 8
    }

    internal enum DateOccurringType
    {
        Today,

        Yesterday,

        Tomorrow,

        Last7Days,

        ThisMonth,

        LastMonth,

        NextMonth,

        ThisWeek,

        LastWeek,

        NextWeek
    }

    internal enum TextComparisonOperator
    {
        Contains,

        DoesNotContain,

        BeginsWith,

        EndsWith
    }

    internal enum ResizeEdgeType
    {
        HorizontalResize,

        VerticalResize,

        HorizontalResizeToShow,

        VerticalResizeToShow
    }
}
