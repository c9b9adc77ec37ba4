// Stand-in for DateRange (struct) of the maker's input-control library: a run of whole days from a first to a last day, both included; the calendar code
// names its ends Start/End, DateStart/DateEnd and StartDate.
#nullable disable
using System;

public struct DateRange : IComparable<DateRange>
{
    public DateRange(DateTime startDate, DateTime endDate)
    {
        if (endDate < startDate) (startDate, endDate) = (endDate, startDate);
        Start = startDate.Date;
        End = endDate.Date;
    }

    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public DateTime DateStart { get => Start; set => Start = value; }
    public DateTime DateEnd { get => End; set => End = value; }
    public DateTime StartDate { get => Start; set => Start = value; }
    public DateTime FirstDate { get; set; }
    public DateTime LastDate { get; set; }

    /// <summary>Number of days in the range.</summary>
    public int Count => (int)(End - Start).TotalDays + 1;

    public bool Contains(DateTime item) => item.Date >= Start && item.Date <= End;
    public bool Contains(DateRange item) => item.Start >= Start && item.End <= End;
    public bool IsIntersectsWith(DateRange range) => range.Start <= End && range.End >= Start;
    public bool m_azs(DateRange range) => default;
    public bool m_azs(DateTime date) => default;

    /// <summary>Orders ranges by their first day, then by their last day.</summary>
    public int CompareTo(DateRange other)
    {
        int c = Start.CompareTo(other.Start);
        return c != 0 ? c : End.CompareTo(other.End);
    }
}
