/*
 * Fiscal-year arithmetic for the Japanese era calendar, where a fiscal year starting in
 * firstFiscalMonth can begin in one era and run into the next. Methods that take a date resolve
 * its era through the DateTime overload of GetEraInfo, and methods that take an era number use the
 * int overload. A null era ends in ArgumentOutOfRangeException. Gregorian years come from
 * ToGregorianYear, and the fiscal date range comes from the supported range of the base calendar.
 */
using System;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class FiscalJapaneseCalendar : JapaneseEraCalendar
{
    public virtual int GetFiscalEraYear(int firstFiscalMonth, DateTime dateTime)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException("firstFiscalMonth", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)"firstFiscalMonth", (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        EraInfo era = GetEraInfo(dateTime);
        if (era != null)
        {
            // Take a date in the era's first calendar year that falls before firstFiscalMonth, in
            // an era that itself began before that month. Such a date still lies in the fiscal
            // year opened by the previous era. With firstFiscalMonth 4, an era with Id 4 starting
            // 1989-01-08 and the date 1989-02-01, the result is 3. An Id of 1 gives -1 instead of
            // 0.
            if (dateTime.Year == era.StartDate.Year
             && era.StartDate.Month < firstFiscalMonth
             && dateTime.Month < firstFiscalMonth)
                return era.Id - 1 == 0 ? -1 : era.Id - 1;
            return era.Id;
        }
        throw new ArgumentOutOfRangeException();
    }

    public virtual int GetFiscalYearNumber(int firstFiscalMonth, DateTime dateTime)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException("firstFiscalMonth", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)"firstFiscalMonth", (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        EraInfo era = this.GetEraInfo(dateTime);
        if (era != null)
        {
            // This is the same boundary case as in GetFiscalEraYear. From firstFiscalMonth on, the
            // date opens fiscal year 1 of the new era. Before that month, the result is m_gyg of
            // the previous era minus 1.
            if (dateTime.Year == era.StartDate.Year && era.StartDate.Month < firstFiscalMonth)
                return dateTime.Month >= firstFiscalMonth ? 1 : this.m_gyg(era.Id - 1) - 1;
            int year = this.GetYear(dateTime);
            // Otherwise the era year counts back by one before firstFiscalMonth, so era year 3 in
            // month 2 with firstFiscalMonth 4 gives 2.
            return dateTime.Month >= firstFiscalMonth ? year : year - 1;
        }
        throw new ArgumentOutOfRangeException();
    }

    public virtual int AdjustFiscalYearForEra(int firstFiscalMonth, int month, int year, int era)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException("firstFiscalMonth", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)"firstFiscalMonth", (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        EraInfo eraInfo = GetEraInfo(era);
        if (eraInfo != null)
        {
            // Suppose the era's EndDate.Year equals year, the era ends before firstFiscalMonth,
            // and month is also before it. Then the month lies in year 1 of era + 1.
            if (eraInfo.EndDate.Year == year
             && eraInfo.EndDate.Month < firstFiscalMonth
             && month < firstFiscalMonth)
                return ToGregorianYear(1, era + 1);
            return month < firstFiscalMonth ? ToGregorianYear(year + 1, era) : ToGregorianYear(year, era);
        }
        throw new ArgumentOutOfRangeException();
    }

    public virtual int GetFiscalYearOfEra(int firstFiscalMonth, int era)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException("firstFiscalMonth", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)"firstFiscalMonth", (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        EraInfo eraInfo = GetEraInfo(era);
        if (eraInfo != null)
            return eraInfo.EndDate.Month < firstFiscalMonth ? m_gyg(era) - 1 : m_gyg(era);
        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Always returns 1; neither argument is read or checked.
    /// </summary>
    public virtual int GetFirstFiscalPeriod(int firstFiscalMonth, int era) => 1;

    public virtual DateTime GetFiscalMaxDate(int firstFiscalMonth)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException("firstFiscalMonth", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)"firstFiscalMonth", (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        return MaxSupportedDateTime;
    }

    public virtual DateTime GetFiscalMinDate(int firstFiscalMonth)
    {
        if (firstFiscalMonth < 1 || firstFiscalMonth > 12)
            throw new ArgumentOutOfRangeException("firstFiscalMonth", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", (object)"firstFiscalMonth", (object)firstFiscalMonth.ToString(), (object)1, (object)12));
        // With the parameterless constructor the minimum is 1868-09-08, so firstFiscalMonth 4
        // gives 1868-12-08.
        return MinSupportedDateTime.AddMonths(firstFiscalMonth - 1);
    }

    public int m_gyg(int arg0) => default!;
    public global::EraInfo GetEraInfo(int era) => default!;
}
