/*
 * Holds one calendar era as a fixed id, a start and end date, and four name forms, all set once in
 * the constructor and exposed read-only. Contains tests a date against the era's range, and Clone
 * gives a field-by-field copy.
 */
using System;

internal class EraInfo : ICloneable
{
  private int _id;
  private DateTime _startDate;
  private DateTime _endDate;
  private string _eraName;
  private string _abbreviatedName;
  private string _englishName;
  private string _shortName;

  public EraInfo(int id, DateTime startDate, DateTime endDate, string eraName, string abbreviatedName, string englishName, string shortName)
  {
    this._id = id;
    this._startDate = startDate;
    this._endDate = endDate;
    this._eraName = eraName;
    this._abbreviatedName = abbreviatedName;
    this._englishName = englishName;
    this._shortName = shortName;
  }

  public int Id
  {
    get
    {
      return this._id;
    }
  }

  public DateTime StartDate
  {
    get
    {
      return this._startDate;
    }
  }

  public DateTime EndDate
  {
    get
    {
      return this._endDate;
    }
  }

  public string EraName
  {
    get
    {
      return this._eraName;
    }
  }

  public string AbbreviatedName
  {
    get
    {
      return this._abbreviatedName;
    }
  }

  public string EnglishName
  {
    get
    {
      return this._englishName;
    }
  }

  public string ShortName
  {
    get
    {
      return this._shortName;
    }
  }

  public bool Contains(DateTime date)
  {
    // Both ends are inclusive, and the comparison uses the full DateTime including time of day. A
    // moment on the end day that is later than EndDate's time therefore falls outside the era.
    return date >= this.StartDate && date <= this.EndDate;
  }

  public object Clone()
  {
    // All fields are value types or strings, so the shallow copy shares nothing mutable with the
    // original.
    return this.MemberwiseClone();
  }
}
