/*
 * Selector condition that matches calendar items falling on a configured weekday. For a DayInfo,
 * the date is tested by a WeeklyHoliday built from DayOfWeek and WeekInMonth. For a WeekTitleInfo,
 * only the weekday is compared, so WeekInMonth has no effect on week titles.
 */
using System;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

public class DayOfWeekCondition : SelectorCondition
{
    private WeeklyHoliday _WeeklyHoliday;

    public Weeks WeekInMonth
    {
        get
        {
            return _WeeklyHoliday.WeekInMonth;
        }
        set
        {
            _WeeklyHoliday.WeekInMonth = value;
        }
    }

    /// <summary>
    /// The serializer skips WeekInMonth while it still has the default Weeks.All.
    /// </summary>
    private bool ShouldSerializeWeekInMonth()
    {
        return WeekInMonth != Weeks.All;
    }

    public System.DayOfWeek DayOfWeek
    {
        get
        {
            return _WeeklyHoliday.DayOfWeek;
        }
        set
        {
            _WeeklyHoliday.DayOfWeek = value;
        }
    }

    /// <summary>
    /// The serializer skips DayOfWeek while it still has the default Sunday.
    /// </summary>
    private bool ShouldSerializeDayOfWeek()
    {
        return DayOfWeek != System.DayOfWeek.Sunday;
    }

    public DayOfWeekCondition()
    {
        _WeeklyHoliday = new WeeklyHoliday();
    }

    internal override bool MatchesStyle(object item, Style targetStyle)
    {
        bool result = false;
        // An item that is neither a DayInfo nor a WeekTitleInfo never matches.
        DayInfo dayInfo = item as DayInfo;
        WeekTitleInfo weekTitleInfo = item as WeekTitleInfo;
        if (dayInfo != null)
        {
            result = _WeeklyHoliday.IsDefined(dayInfo.Date);
        }
        else if (weekTitleInfo != null)
        {
            result = weekTitleInfo.DayOfWeek == _WeeklyHoliday.DayOfWeek;
        }
        if (result && targetStyle != null)
        {
            Apply(targetStyle.TargetType);
        }
        return result;
    }

    internal void Apply(global::System.Type targetType) { }
}
