/*
 * Builds the data for the drop-down calendar's month, year and decade views from the settings of a
 * GcDropDownCalendar owner. MonthViewBuilder lays out a 6-row, 7-column day grid with its week
 * numbers, weekday titles and month header. YearDecadeBuilder fills 12-cell grids of months or
 * years and builds the header range for those views, including fiscal years that start in a month
 * other than January. Both builders read only the owner passed to their constructor and pass every
 * candidate date or range through CalendarDateHelper.m_bea, which may change it by ref. A cell or
 * header is left null when m_bea returns false.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Security.Permissions;
using System.Globalization;
using GrapeCity.Windows.SpreadSheetData;

using GrapeCity.Windows.InputMan;
using GrapeCity.Windows.InputMan.Internal;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// Arranges one month into a fixed 42-slot grid so that the first column is the owner's first
	/// day of the week. The day, week-number and week-title arrays are built from the same
	/// leading-day count, so their rows and columns line up.
	/// </summary>
	internal class MonthViewBuilder
    {
        /// <summary>
        /// 每周天数
        /// </summary>
        const int DaysPerWeek = 7;

        /// <summary>
        /// Never null after construction, because the constructor rejects a null owner.
        /// </summary>
        GcDropDownCalendar _owner;

        /// <summary>
        /// DropDownCalendar类型示例
        /// </summary>
        public MonthViewBuilder( GcDropDownCalendar owner )
        {
            if( owner == null )
                throw new ArgumentNullException( "owner" );
            _owner = owner;
        }

        /// <summary>
        /// 获取本周的第一天
        /// </summary>
        internal int FirstDay
        {
            get
            {
                // An owner value of NotSet falls back to CalendarDefaults.p_bkm. Otherwise the
                // DayOfWeek value is cast straight to an int column offset.
                if( _owner.FirstDayOfWeek != DayOfWeek.NotSet )
                    return ( int )_owner.FirstDayOfWeek;
                return CalendarDefaults.p_bkm;
            }
        }

        /// <summary>
        /// 获取年月显示格式信息
        /// </summary>
        internal string MonthHeaderFormat
        {
            get
            {
                if( _owner != null )
                    return _owner.YearMonthFormat;
                return null;
            }
        }

        /// <summary>
        /// Returns how many slots of the grid come before day 1 of the month, given the weekday of
        /// day 1 and the first column's weekday.
        /// </summary>
        int GetLeadingDays( int dayOfWeek, int firstDay, int daysInMonth )
        {
            EmptyRow emptyRow = _owner.EmptyRow;
            // A 28-day month that starts on the first column fills exactly four rows. EmptyRow
            // then decides whether the two spare rows both go after it (0 leading days) or one
            // goes before it (7 leading days).
            if( daysInMonth == 28 && dayOfWeek == firstDay )
            {
                dayOfWeek = ( emptyRow == EmptyRow.AllAtEnd ) ? 0 : DaysPerWeek;
            }
            else
            {
                // Counts columns forward from firstDay and wraps around the week. For example,
                // with firstDay 1 and day 1 on weekday 0, the result is 7 - 1 + 0 = 6 leading
                // days.
                dayOfWeek = ( dayOfWeek >= firstDay ) ? dayOfWeek - firstDay : DaysPerWeek - firstDay + dayOfWeek;
            }
            return dayOfWeek;
        }

        /// <summary>
        /// 创建一个包含下拉日历控件上将要显示的所有日子的 DayInfo 数组。
        /// </summary>
        public DayInfo[] GetDayInfos( DateTime date )
        {
            DateTime firstOfMonth = new DateTime( date.Year, date.Month, 1 );
            int leadingDays = ( int )firstOfMonth.DayOfWeek;
            int firstDay = FirstDay;
            int daysInMonth = DateTime.DaysInMonth( date.Year, date.Month );
            leadingDays = GetLeadingDays( leadingDays, firstDay, daysInMonth );
            // In January of year 1 the slots before day 1 would fall before DateTime.MinValue, so
            // the loop starts at leadingDays and those slots stay null.
            int start = ( date.Year == 1 && date.Month == 1 ) ? leadingDays : 0;
            // In December 9999 the loop stops after the 31st, so no slot is built past
            // DateTime.MaxValue and the rest stay null.
            int end = ( date.Year == 9999 && date.Month == 12 ) ? leadingDays + 31 : 6 * DaysPerWeek;
            DayInfo[] infos = new DayInfo[6 * DaysPerWeek];

            for( int index = start; index < end; index++ )
            {
                // Slot index maps to firstOfMonth offset by index - leadingDays. For example, with
                // 3 leading days, slot 0 is offset -3 and slot 3 is day 1 of the month.
                DateTime day = CalendarDateHelper.AddOffset( firstOfMonth, CalendarLevel.p_acj, ( index - leadingDays ) );
                if( CalendarDateHelper.m_bea( _owner, ref day ) )
                {
                    bool isSelected = _owner.QueryIsSelected( day );
                    bool isBlackedOut = _owner.IsBlackedOutDate( day );
                    bool isOtherMonth = false; // Whether belong to another month
                    // Slots before day 1 or after the last day of the month belong to the adjacent
                    // months.
                    if( index < leadingDays )
                        isOtherMonth = true;
                    else if( index >= ( leadingDays + daysInMonth ) )
                        isOtherMonth = true;
                    HolidaySetting holidaySetting = null;
                    IHoliday holiday = null;
                    // holidaySetting is passed by ref and holiday comes back as an out value. Both
                    // are stored on the DayInfo along with the day type.
                    DayType dayType = _owner.GetDayType( day, ref holidaySetting, out holiday );
                    infos[index] = new DayInfo( day, isSelected, isOtherMonth, isBlackedOut, dayType );
                    infos[index].CurrentHoliday = holiday;
                    infos[index].SelectedHolidaySetting = holidaySetting;
                }
                else
                {
                    // A slot is null when m_bea returns false for its date, so callers must allow
                    // null entries anywhere in the array.
                    infos[index] = null;
                }
            }
            return infos;
        }

        /// <summary>
        /// 创建一个包含下拉日历控件上将要显示的所有周数的 WeekNumberInfo数组。
        /// </summary>
        public WeekNumberInfo[] GetWeekNumberInfos( DateTime date )
        {
            // Gives one week number per grid row, using the same leading-day count as GetDayInfos
            // so each number matches the row of dates beside it.
            DateTime firstOfMonth = new DateTime( date.Year, date.Month, 1 );

            int leadingDays = ( int )firstOfMonth.DayOfWeek;
            int firstDay = FirstDay;
            int daysInMonth = DateTime.DaysInMonth( date.Year, date.Month );
            leadingDays = GetLeadingDays( leadingDays, firstDay, daysInMonth );
            WeekNumberInfo[] infos = new WeekNumberInfo[6];

            for( int week = 0; week < 6; week++ )
            {
                // Row n starts n * 7 - leadingDays days from the first of the month, which is the
                // date in the row's first column.
                DateTime weekStart = CalendarDateHelper.AddOffset( firstOfMonth, CalendarLevel.p_acj, ( week * DaysPerWeek - leadingDays ) );
                System.Globalization.Calendar calendar = CultureInfo.CurrentCulture.Calendar;
                int weekNumber = 0;
                // When the row's start date is outside the range of the current culture's
                // calendar, the invariant culture calendar is used instead.
                if( calendar.MinSupportedDateTime <= weekStart && calendar.MaxSupportedDateTime >= weekStart )
                {
                    // With CalendarWeekRule.FirstDay, week 1 is the week that contains January 1,
                    // counted from FirstDay.
                    weekNumber = calendar.GetWeekOfYear( weekStart, CalendarWeekRule.FirstDay, ( System.DayOfWeek )FirstDay );
                }
                else
                {
                    weekNumber = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear( weekStart, CalendarWeekRule.FirstDay, ( System.DayOfWeek )FirstDay );
                }
                infos[week] = new WeekNumberInfo( weekNumber );
            }
            // In January the first row is forced to week 1, even when it starts in the previous
            // year's December and would get that year's last week number.
            if( date.Month == 1 )
                infos[0] = new WeekNumberInfo( 1 );
            if( date.Month == 12 )
            {
                int leading = leadingDays;
                // Counts the grid slots after December 31. For example, with 0 leading days, 42 -
                // 0 - 31 = 11 trailing days.
                int trailingDays = 42 - leading - daysInMonth;
                // More than 7 trailing days means row 4 already holds January 1. Rows 4 and 5 are
                // then numbered as weeks 1 and 2 of the next year; otherwise only row 5 is week 1.
                int firstWeekIndex = ( trailingDays > DaysPerWeek ) ? 4 : 5;
                if( firstWeekIndex == 4 )
                {
                    infos[4] = new WeekNumberInfo( 1 );
                    infos[5] = new WeekNumberInfo( 2 );
                }
                else
                {
                    infos[5] = new WeekNumberInfo( 1 );
                }
            }

            return infos;
        }

        /// <summary>
        /// 创建一个包含下拉日历控件上将要显示的，所有的WeekTitleInfo数组。
        /// </summary>
        public WeekTitleInfo[] GetWeekTitleInfos()
        {
            // Rotates the weekday titles so they start at FirstDay. For example, FirstDay 1 gives
            // Monday through Sunday, wrapping from 6 back to 0.
            int day = FirstDay;
            WeekTitleInfo[] infos = new WeekTitleInfo[DaysPerWeek];
            for( int index = 0; index < DaysPerWeek; index++ )
            {
                infos[index] = new WeekTitleInfo( ( System.DayOfWeek )day );
                day = ( ( ++day ) % DaysPerWeek );
            }
            return infos;
        }

        /// <summary>
        /// 创建一个包含下拉日历控件上将要显示的，所有的HeaderInfo项。
        /// </summary>
        public HeaderInfo GetHeaderInfo( DateTime date )
        {
            // The header covers the period returned for level p_aci. The range is only used once
            // m_bea accepts it and possibly adjusts it.
            DateRange range = CalendarDateHelper.GetPeriodRange( date, CalendarLevel.p_aci );
            DateTime start = range.FirstDate;
            DateTime end = range.LastDate;

            if( CalendarDateHelper.m_bea( _owner, ref start, ref end ) )
            {
                bool useFormat = !string.IsNullOrEmpty( MonthHeaderFormat );
                // The text uses the requested year and month, not the adjusted range, so a clamped
                // range still shows the month being viewed.
                string text = FormatMonthHeader( useFormat, MonthHeaderFormat, date.Year, date.Month, _owner.CalendarYear, _owner.FirstFiscalMonth );
                return new HeaderInfo( start, end, CalendarMode.Month, text );
            }
            return null;
        }

        /// <summary>
        /// 格式化月份标题。
        /// </summary>
        public static string FormatMonthHeader( bool useFormat, string format, int year, int month, CalendarYear calendarYear, Month firstFiscalMonth )
        {
            // In a fiscal calendar, months before the first fiscal month carry the previous year's
            // label. For example, with April first, February 2024 shows as 2023. A NotSet first
            // fiscal month is treated as April.
            if( calendarYear == CalendarYear.Fiscal )
            {
                firstFiscalMonth = ( firstFiscalMonth == Month.NotSet ) ? Month.April : firstFiscalMonth;
                if( month < ( int )firstFiscalMonth )
                    year--;
            }
            string text = string.Empty;
            if( useFormat )
            {
                // A non-empty format is handed to MonthHeaderStr.GetText with the fiscal-adjusted
                // year.
                text = MonthHeaderStr.GetText( year, month, format );
            }
            else
            {
                var value = System.DateTime.Now;
                try
                {
                    // A year or month that cannot form a DateTime, such as year 0 after the fiscal
                    // adjustment, gives an empty header.
                    value = new System.DateTime( year, month, 1 );
                }
                catch
                {
                    return string.Empty;
                }
                try
                {
                    var minDate = System.Globalization.CultureInfo.CurrentCulture.Calendar.MinSupportedDateTime;
                    var maxDate = System.Globalization.CultureInfo.CurrentCulture.Calendar.MaxSupportedDateTime;
                    // Uses the culture's own year-month pattern only when the year and month fall
                    // between the current calendar's minimum and maximum supported months.
                    if( ( year > minDate.Year || ( year == minDate.Year && month >= minDate.Month ) ) && ( year < maxDate.Year || ( year == maxDate.Year && month <= maxDate.Month ) ) )
                    {
                        // Inside the minimum or maximum supported month, the first-of-month value
                        // can lie outside the calendar's range, so it is clamped to the limit
                        // before formatting.
                        if( ( value < minDate ) && ( year == minDate.Year ) && ( month == minDate.Month ) )
                        {
                            value = minDate;
                        }
                        if( ( value > maxDate ) && ( year == maxDate.Year ) && ( month == maxDate.Month ) )
                        {
                            value = maxDate;
                        }
                        var pattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.YearMonthPattern;
                        text = value.ToString( pattern );
                    }
                    else
                    {
                        // Outside the culture calendar's range, and after any formatting
                        // exception, the header uses the invariant culture's year-month pattern.
                        text = value.ToString( System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.YearMonthPattern, System.Globalization.CultureInfo.InvariantCulture );
                    }
                }
                catch
                {
                    text = value.ToString( System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.YearMonthPattern, System.Globalization.CultureInfo.InvariantCulture );
                }
            }
            return text;
        }

    }

    /// <summary>
    /// Builds the headers and 12-cell grids for the year view (months) and the decade view (years).
    /// The first month of the year comes from the owner's CalendarYear and FirstFiscalMonth
    /// settings.
    /// </summary>
    internal class YearDecadeBuilder
    {
        /// <summary>
        /// Month number 4, the same month that GetMonthLayout and FormatMonthHeader use when
        /// FirstFiscalMonth is NotSet.
        /// </summary>
        public const int DefaultFiscalMonth = 4;
        public const int MonthsPerYear = 12;
        /// <summary>
        /// 正在检视的两个年月日期之间显示的分隔符。
        /// </summary>
        public const string RangeSeparator = " - ";

        GcDropDownCalendar _owner;

        /// <summary>
        /// DropDownCalendar类型示例
        /// </summary>
        public YearDecadeBuilder( GcDropDownCalendar owner )
        {
            if( owner == null )
                throw new ArgumentNullException( "owner" );
            _owner = owner;
        }

        /// <summary>
        /// 获取月份的个数
        /// </summary>
        internal int GetMonthLayout( out int firstMonth )
        {
            // Returns the number of months from the first month of the year through December and
            // outputs the first month. For example, a first month of 4 gives 13 - 4 = 9 months. A
            // calendar year gives 12 months starting at January.
            int monthCount;
            if( _owner.CalendarYear == CalendarYear.Fiscal )
            {
                if( _owner.FirstFiscalMonth == Month.NotSet )
                {
                    monthCount = ( MonthsPerYear + 1 ) - ( int )Month.April;
                    firstMonth = ( int )Month.April;
                }
                else
                {
                    monthCount = ( MonthsPerYear + 1 ) - ( int )_owner.FirstFiscalMonth;
                    firstMonth = ( int )_owner.FirstFiscalMonth;
                }
            }
            else
            {
                monthCount = MonthsPerYear;
                firstMonth = ( int )Month.January;
            }
            return monthCount;
        }

        /// <summary>
        /// 获取显示的月份的
        /// </summary>
        public HeaderInfo BuildHeader( DateTime date )
        {
            // The firstMonth result is used, while the month count is ignored here.
            CalendarLevel level = CalendarDateHelper.GetLevel( _owner.DisplayMode );
            int firstMonth = 1;
            GetMonthLayout( out firstMonth );
            DateTime minStart = CalendarDateHelper.GetPeriodStart( DateTime.MinValue.Date, level, firstMonth );

            DateRange range = GetRange( date, level, firstMonth );
            // At level _bdq with a first month after January, the periods around DateTime.MinValue
            // and around minStart are merged into one range when the date lies in either of them.
            if( ( level == CalendarLevel._bdq ) && ( firstMonth > 1 ) )
            {
                DateRange firstRange = GetRange( DateTime.MinValue, level, firstMonth );
                DateRange secondRange = GetRange( minStart, level, firstMonth );
                if( firstRange.m_azs( date ) || secondRange.m_azs( date ) )
                    range = new DateRange( firstRange.FirstDate, secondRange.LastDate );
            }
            DateTime start = range.FirstDate;
            DateTime end = range.LastDate;

            if( CalendarDateHelper.m_bea( _owner, ref start, ref end ) )
            {
                string startText = FormatYearHeader( start, _owner.DisplayMode, firstMonth );
                string endText = FormatYearHeader( end, _owner.DisplayMode, firstMonth );
                // At level p_ach only the start text is shown; other levels show "start - end".
                if( level == CalendarLevel.p_ach )
                    return new HeaderInfo( start, end, _owner.DisplayMode, startText );
                return new HeaderInfo( start, end, _owner.DisplayMode, startText + RangeSeparator + endText );
            }
            return null;
        }

        string FormatYearHeader( DateTime date, CalendarMode mode, int firstMonth )
        {
            CalendarLevel level = CalendarDateHelper.GetLevel( mode );
            DateTime periodStart = CalendarDateHelper.GetPeriodStart( date, level, firstMonth );
            int year = date.Year;
            // A date before its period's start belongs to the previous year's label, as in a
            // fiscal year that has not yet begun.
            if( date.CompareTo( periodStart ) < 0 )
                year--;
            if( string.IsNullOrEmpty( _owner.YearFormat ) )
            {
                // Without a YearFormat the year is written as a plain number using the current
                // culture.
                return year.ToString( CultureInfo.CurrentCulture.DateTimeFormat );
            }

            return YearHeaderStr.GetText( year, MonthsPerYear, _owner.YearFormat, mode, false );
        }




        /// <summary>
        /// Returns the whole period that contains date. It uses the period start and the starts of
        /// the neighbouring periods from m_bdv, and a null neighbour is replaced by
        /// DateTime.MinValue.Date or DateTime.MaxValue.Date.
        /// </summary>
        DateRange GetRange( DateTime date, CalendarLevel level, int firstMonth )
        {
            DateTime start = CalendarDateHelper.GetPeriodStart( date, level, firstMonth );

            DateTime? previous = CalendarDateHelper.m_bdv( date, level, -1 );
            DateTime? previousStart = previous == null ? default( DateTime? ) : CalendarDateHelper.GetPeriodStart( previous.Value, level, firstMonth );
            DateTime? next = CalendarDateHelper.m_bdv( date, level, 1 );
            DateTime? nextStart = next == null ? default( DateTime? ) : CalendarDateHelper.GetPeriodStart( next.Value, level, firstMonth );
            if( previousStart == null )
                previousStart = DateTime.MinValue.Date;
            if( nextStart == null )
                nextStart = DateTime.MaxValue.Date;

            if( date.CompareTo( start ) >= 0 )
            {
                // The period ends the day before the next one starts. When the next start is
                // DateTime.MaxValue.Date, the end is kept at that date so the last day is still
                // inside the range.
                DateTime end = nextStart.Value.Subtract( OneDay );
                if( nextStart.Value.CompareTo( DateTime.MaxValue.Date ) == 0 )
                    end = DateTime.MaxValue.Date;
                return new DateRange( start, end );
            }
            else
            {
                // A date before its computed start belongs to the earlier period, which runs from
                // the previous start up to the day before start.
                DateTime previousEnd = start.Subtract( OneDay );
                return new DateRange( previousStart.Value, previousEnd );
            }
        }

        /// <summary>
        /// 创建一个包含下拉日历控件上将要显示的年/月列表的 CalendarInfo 数组。
        /// </summary>
        public CalendarInfo[] GetCalendarInfos( DateTime date )
        {
            // Only the Year and Decade display modes have cells. Any other mode returns null.
            switch( _owner.DisplayMode )
            {
                case CalendarMode.Year:
                    return GetYearInfos( date );
                case CalendarMode.Decade:
                    return GetDecadeInfos( date );
                default:
                    return null;
            }
        }

        void GetDecadeBounds( DateTime date, out int firstYear, out int lastYear )
        {
            int year = date.Year;
            int span = 10;
            // Rounds the year down to its decade. For example, 2024 gives 2020 through 2029.
            firstYear = year - year % span;
            lastYear = firstYear + span - 1;
        }

        CalendarInfo[] GetDecadeInfos( DateTime date )
        {
            bool isFiscal = _owner.CalendarYear == CalendarYear.Fiscal;
            if( !isFiscal )
                return GetCalendarDecadeInfos( date );
            return GetFiscalDecadeInfos( date );
        }

        CalendarInfo[] GetFiscalDecadeInfos( DateTime date )
        {
            CalendarInfo[] infos = new CalendarInfo[MonthsPerYear];
            int firstMonth = 1;
            int monthCount = GetMonthLayout( out firstMonth );
            // This is the fiscal year's last month, in the following calendar year. For example, a
            // first month of 4 gives 9 months, so the last month is 12 - 9 = 3, and each fiscal
            // year runs from April through March.
            int lastMonth = firstMonth == 1 ? MonthsPerYear : ( MonthsPerYear - monthCount );
            if( firstMonth == 1 )
                return GetCalendarDecadeInfos( date );

            DateTime fiscalStart = CalendarDateHelper.GetPeriodStart( date, CalendarLevel._bdq, firstMonth );
            int firstYear = -1;
            int lastYear = -1;
            GetDecadeBounds( date, out firstYear, out lastYear );
            // A date before the start of its fiscal period belongs to the previous fiscal year.
            // When that start is after year 1, the whole decade shifts back by 10 years.
            if( date < fiscalStart && fiscalStart.Year > 1 )
            {
                firstYear = firstYear - 10;
                lastYear = lastYear - 10;
            }

            // Cells 0 to 10 are built in this loop, and cell 0 is the fiscal year before the
            // decade. Cell 11 is built separately below.
            for( int index = 0; index < ( MonthsPerYear - 1 ); index++ )
            {
                int year = firstYear + index - 1;
                // Year 0 is allowed so that the fiscal year ending in year 1 can be shown. Its
                // missing start becomes DateTime.MinValue.Date, and a year of 9999 gets
                // DateTime.MaxValue.Date as its end.
                if( ( year <= DateTime.MaxValue.Year ) && ( year >= ( DateTime.MinValue.Year - 1 ) ) )
                {
                    var startDate = default( DateTime? );
                    if( year > 0 )
                        startDate = new DateTime( year, firstMonth, 1 );
                    var endDate = default( DateTime? );
                    if( year < 9999 )
                        endDate = new DateTime( year + 1, lastMonth, DateTime.DaysInMonth( year + 1, lastMonth ) );
                    DateTime start = startDate == null ? DateTime.MinValue.Date : startDate.Value;
                    DateTime end = endDate == null ? DateTime.MaxValue.Date : endDate.Value;
                    if( CalendarDateHelper.m_bea( _owner, ref start, ref end ) )
                        infos[index] = CreateCalendarInfo( start, end, CalendarLevel.p_ach, firstMonth );
                }
            }
            // Cell 11 is the fiscal year after the decade. It is only built when both its start
            // year and end year stay below 9999.
            if( lastYear < 9999 )
            {
                int nextYear = lastYear + 1;
                DateTime nextStart = new DateTime( nextYear, firstMonth, 1 );
                DateTime? nextEndDate = nextYear < 9999 ? new DateTime( nextYear + 1, lastMonth, DateTime.DaysInMonth( nextYear + 1, lastMonth ) ) : default( DateTime? );
                if( nextEndDate != null )
                {
                    DateTime nextEnd = nextEndDate.Value;
                    if( CalendarDateHelper.m_bea( _owner, ref nextStart, ref nextEnd ) )
                        infos[MonthsPerYear - 1] = CreateCalendarInfo( nextStart, nextEnd, CalendarLevel.p_ach, firstMonth );
                }
            }

            // The first and last cells lie outside the decade and are flagged as trailing.
            if( infos[0] != null )
                infos[0].IsTrailing = true;
            if( infos[MonthsPerYear - 1] != null )
                infos[MonthsPerYear - 1].IsTrailing = true;
            return infos;
        }

        CalendarInfo[] GetCalendarDecadeInfos( DateTime date )
        {
            CalendarInfo[] infos = new CalendarInfo[MonthsPerYear];
            int firstYear = -1;
            int lastYear = -1;
            GetDecadeBounds( date, out firstYear, out lastYear );

            // Twelve consecutive years, from the year before the decade to the year after it. For
            // example, the 2020 decade shows 2019 through 2030, and out-of-range years such as 0
            // or 10000 leave a null cell.
            for( int index = 0; index < MonthsPerYear; index++ )
            {
                int year = firstYear + index - 1;
                if( year <= DateTime.MaxValue.Year && year >= DateTime.MinValue.Year )
                {
                    DateTime start = new DateTime( year, ( int )Month.January, 1 );
                    DateTime end = new DateTime( year, ( int )Month.December, 31 );
                    if( CalendarDateHelper.m_bea( _owner, ref start, ref end ) )
                        infos[index] = CreateCalendarInfo( start, end, CalendarLevel.p_ach );
                }
            }

            if( infos[0] != null )
                infos[0].IsTrailing = true;
            if( infos[MonthsPerYear - 1] != null )
                infos[MonthsPerYear - 1].IsTrailing = true;
            return infos;
        }

        CalendarInfo[] GetYearInfos( DateTime date )
        {
            bool isFiscal = _owner.CalendarYear == CalendarYear.Fiscal;
            if( !isFiscal )
                return GetCalendarYearInfos( date );
            return GetFiscalYearInfos( date );
        }

        CalendarInfo[] GetFiscalYearInfos( DateTime date )
        {
            CalendarInfo[] infos = new CalendarInfo[MonthsPerYear];
            int firstMonth = 1;
            int monthCount = GetMonthLayout( out firstMonth );

            if( firstMonth == ( int )Month.January )
                return GetCalendarYearInfos( date );//the Calender year is same with Fiscal year

            // Finds which fiscal year contains date. A date before its fiscal start belongs to the
            // fiscal year that began the previous calendar year.
            DateTime fiscalStart = CalendarDateHelper.GetPeriodStart( date, CalendarLevel.p_ach, firstMonth );
            int year = date.Year;
            if( date < fiscalStart )
                year--;
            // Year 0 can result from the decrement and has no valid DateTime, so those cells are
            // left null.
            if( year > 0 )
            {
                // The first monthCount cells hold months firstMonth to December of the fiscal
                // year's starting calendar year. For example, with April first, cells 0 to 8 are
                // April through December.
                for( int index = 0; index < monthCount; index++ )
                {
                    DateTime start = new DateTime( year, index + firstMonth, 1 );
                    DateTime end = new DateTime( year, index + firstMonth, DateTime.DaysInMonth( year, index + firstMonth ) );
                    if( CalendarDateHelper.m_bea( _owner, ref start, ref end ) )
                        infos[index] = CreateCalendarInfo( start, end, CalendarLevel.p_aci, firstMonth );
                }
            }

            if( year < DateTime.MaxValue.Year )
            {
                // The remaining cells hold January to firstMonth - 1 of the next calendar year.
                // For example, with April first, cells 9 to 11 are January through March.
                for( int month = 1; month < firstMonth; month++ )
                {
                    DateTime start = new DateTime( year + 1, month, 1 );
                    DateTime end = new DateTime( year + 1, month, DateTime.DaysInMonth( year + 1, month ) );
                    if( CalendarDateHelper.m_bea( _owner, ref start, ref end ) )
                        infos[monthCount + ( month - 1 )] = CreateCalendarInfo( start, end, CalendarLevel.p_aci, firstMonth );
                }
            }
            return infos;
        }

        CalendarInfo[] GetCalendarYearInfos( DateTime date )
        {
            CalendarInfo[] infos = new CalendarInfo[MonthsPerYear];
            for( int index = 0; index < MonthsPerYear; index++ )
            {
                DateTime start = new DateTime( date.Year, index + 1, 1 );
                DateTime end = new DateTime( date.Year, index + 1, DateTime.DaysInMonth( date.Year, index + 1 ) );
                if( CalendarDateHelper.m_bea( _owner, ref start, ref end ) )
                    infos[index] = CreateCalendarInfo( start, end, CalendarLevel.p_aci );
            }
            return infos;
        }

        /// <summary>
        /// Builds a cell's text from MonthFormat in year mode and from YearFormat otherwise.
        /// Without a format it uses the abbreviated month name or the plain year in the current
        /// culture.
        /// </summary>
        CalendarInfo CreateCalendarInfo( DateTime start, DateTime end, CalendarLevel level )
        {
            CalendarMode itemMode = CalendarDateHelper.GetMode( level );
            CalendarMode displayMode = _owner.DisplayMode;
            bool isYearMode = ( displayMode == CalendarMode.Year );
            string format = isYearMode ? _owner.MonthFormat : _owner.YearFormat;
            string text = null;
            if( string.IsNullOrEmpty( format ) )
            {
                switch( itemMode )
                {
                    case CalendarMode.Month:
                        text = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames[start.Month - 1];
                        break;
                    case CalendarMode.Year:
                        text = start.Year.ToString( CultureInfo.CurrentCulture.DateTimeFormat );
                        break;
                }
            }
            else
            {
                int year = start.Year;
                int month = start.Month;
                if( !isYearMode )
                    month = MonthsPerYear;
                text = YearHeaderStr.GetText( year, month, format, displayMode, isYearMode );
            }

            // The selection state comes from the owner's m_azf over the cell's full start-to-end
            // range.
            bool isSelected = _owner.m_azf( start, end );
            return new CalendarInfo( start, end, itemMode, text, isSelected );
        }

        #region 
        /// <summary>
        /// 返回对应日期的CalendarInfo
        /// </summary>
        CalendarInfo CreateCalendarInfo( DateTime start, DateTime end, CalendarLevel level, int firstMonth )
        {
            CalendarMode itemMode = CalendarDateHelper.GetMode( level );
            bool isSelected = _owner.m_azf( start, end );
            string itemText = FormatItemText( start, itemMode, firstMonth );
            string text = null;

            switch( level )
            {
                case CalendarLevel._bdq:
                case CalendarLevel.p_ach:
                    text = itemText;
                    break;
                default:
                    break;
            }
            return new CalendarInfo( start, end, itemMode, text, isSelected );
        }

        /// <summary>
        /// Works like the format selection above, but the year is taken back by one when date falls
        /// before the start of its period, so fiscal cells show their fiscal-year label.
        /// </summary>
        string FormatItemText( DateTime date, CalendarMode mode, int firstMonth )
        {
            CalendarMode displayMode = _owner.DisplayMode;
            bool isYearMode = ( displayMode == CalendarMode.Year );
            string format = isYearMode ? _owner.MonthFormat : _owner.YearFormat;
            CalendarLevel level = CalendarDateHelper.GetLevel( mode );
            DateTime periodStart = CalendarDateHelper.GetPeriodStart( date, level, firstMonth );

            int year = date.Year;
            if( date.CompareTo( periodStart ) < 0 )
                year--;
            string text = null;
            if( string.IsNullOrEmpty( format ) )
            {
                switch( mode )
                {
                    case CalendarMode.Month:
                        text = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedMonthNames[date.Month - 1];
                        break;
                    case CalendarMode.Year:
                        text = year.ToString( CultureInfo.CurrentCulture.DateTimeFormat );
                        break;
                }
            }
            else
            {
                int month = date.Month;
                if( !isYearMode )
                    month = MonthsPerYear;
                text = YearHeaderStr.GetText( year, month, format, displayMode, isYearMode );
            }
            return text;
        }
        #endregion
        /// <summary>
        /// Turns a next-period start into an inclusive end date in GetRange.
        /// </summary>
        static readonly TimeSpan OneDay = new TimeSpan( 1, 0, 0, 0 );//一天
    }
}
