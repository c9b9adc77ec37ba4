/*
 * Maps dates and years between calendar years and fiscal years that start in firstFiscalMonth, on
 * top of the single-era Gregorian calendar. Each method first rejects a firstFiscalMonth outside 1
 * to 12 with a localized ArgumentOutOfRangeException. The two era methods then take the end or
 * start date of the era from GetEraInfo and apply the same month test to it.
 */
using System;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class FiscalGregorianCalendar : GregorianEraCalendar
{
    public virtual int GetFiscalYear(int firstFiscalMonth, DateTime dateTime)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException(nameof(firstFiscalMonth), SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)nameof(firstFiscalMonth), (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        // Months before firstFiscalMonth belong to the fiscal year that began in the previous
        // calendar year. With firstFiscalMonth 4, 2024-02-10 gives 2023 and 2024-05-01 gives 2024.
        // The MinSupportedDateTime branch clamps years that lie below the minimum.
        return dateTime.Month >= firstFiscalMonth ? dateTime.Year : (dateTime.Year >= MinSupportedDateTime.Year ? dateTime.Year - 1 : MinSupportedDateTime.Year);
    }

    public virtual int AdjustFiscalYear(int year, int firstFiscalMonth, int month)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException("firstFiscalMonth", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)"firstFiscalMonth", (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        // This reverses GetFiscalYear: a month before firstFiscalMonth falls in the next calendar
        // year. Fiscal year 2023 with firstFiscalMonth 4 and month 2 gives 2024, capped at
        // MaxSupportedDateTime.Year.
        return month >= firstFiscalMonth ? year : (year < MaxSupportedDateTime.Year ? year + 1 : MaxSupportedDateTime.Year);
    }

    public virtual int GetFiscalYearOfDate(int firstFiscalMonth, DateTime dateTime)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException(nameof(firstFiscalMonth), SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)nameof(firstFiscalMonth), (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        EraInfo era = this.GetEraInfo(dateTime);
        if (era == null)
            throw new ArgumentOutOfRangeException(nameof(dateTime));
        // An era that ends in a month before firstFiscalMonth ends inside the fiscal year that
        // began the year before, hence EndDate.Year - 1.
        return era.EndDate.Month < firstFiscalMonth ? era.EndDate.Year - 1 : era.EndDate.Year;
    }

    public virtual int GetFiscalYearOfStartEra(int firstFiscalMonth, DateTime dateTime)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException(nameof(firstFiscalMonth), SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)nameof(firstFiscalMonth), (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        EraInfo era = this.GetEraInfo(dateTime);
        if (era == null)
            throw new ArgumentOutOfRangeException(nameof(dateTime));
        return era.StartDate.Month < firstFiscalMonth ? era.StartDate.Year - 1 : era.StartDate.Year;
    }

    public global::EraInfo GetEraInfo(global::System.DateTime dateTime) => default!;
}
