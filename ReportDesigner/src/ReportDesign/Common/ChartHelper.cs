/*
 * Decides whether a chart's axes are swapped, as in horizontal bar charts, and uses that to find
 * which axis carries a vertical or horizontal title. HasTitle calls IsAxisSwapOrientation first,
 * then picks the category or value axis to check.
 */
using System.Windows;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Charts;
using ReportDesign.Dialogs;

namespace ReportDesign.Common
{
	internal class ChartHelper
	{
        internal static bool IsAxisSwapOrientation(ChartObject chartObject)
		{

			ChartType chartType = chartObject.Chart.ChartType;

			// A combination chart with more than one series takes its type from the first series;
			// with a single series it stays Combination and falls through to false.
			if(chartType == ChartType.Combination && chartObject.Chart.Series.Count > 1)
			{
				chartType = chartObject.Chart.Series[0].ChartType;
			}

			switch(chartType)
			{
				case ChartType.BarClustered:
				case ChartType.BarStacked:
				case ChartType.BarStacked100:
				case ChartType.BarClustered3D:
				case ChartType.BarStacked3D:
				case ChartType.BarStacked1003D:
				case ChartType.CylinderBarClustered:
				case ChartType.CylinderBarStacked:
				case ChartType.CylinderBarStacked100:
				case ChartType.ConeBarClustered:
				case ChartType.ConeBarStacked:
				case ChartType.ConeBarStacked100:
				case ChartType.PyramidBarClustered:
				case ChartType.PyramidBarStacked:
				case ChartType.PyramidBarStacked100:
				case ChartType.Funnel:
					return true;
			}
			return false;
		}
        internal static bool HasTitle(ChartObject chartObject, AxisGroup group, bool isVertical, bool isSeriesAxis = false)
        {
            bool IsAxisSwap = ChartHelper.IsAxisSwapOrientation(chartObject);
            if (isSeriesAxis)
            {
                // The series axis always comes from the primary group, whatever group was passed,
                // and this branch takes precedence over isVertical.
                IAxis axis = chartObject.Chart.Axes[AxisType.Series, AxisGroup.Primary];
                return axis != null && axis.HasTitle;
            }
            if (isVertical)
            {
                // Example: for BarClustered the swap is true, so a vertical title is looked up on
                // the category axis; for a non-bar chart it is looked up on the value axis.
                IAxis axis = chartObject.Chart.Axes[IsAxisSwap ? AxisType.Category : AxisType.Value, group];
                return axis != null && axis.HasTitle;
            }
            else
            {
                IAxis axis = chartObject.Chart.Axes[IsAxisSwap ? AxisType.Value : AxisType.Category, group];
                return axis != null && axis.HasTitle;
            }
        }
    }
}
