/*
 * Lays out read-only columns for a grid whose rows are InstrumentLicense objects: four string
 * columns and one expiry-date column. Every getter casts the row through License, so any other row
 * type throws InvalidCastException. The date column also supplies a colour getter that tints the
 * cell whenever the license reports IsExpired.
 */
using System.Collections.Generic;
using System;
using Valrebex.Core.Licensing;
using Valrebex.GridViewModels.Metadata;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Field catalog for licensed instrument serials: read-only fields plus expiry date styling.
/// </summary>
internal static class FastLicensedSerialCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // The expiry getter returns null when HasExpireDate is false, giving an empty cell instead
        // of whatever ExpireDate holds.
        return new List<FastColumnDefinition>
        {
            Col(nameof(InstrumentLicense.SerialNumber), "Serial", 130, r => License(r).SerialNumber),
            Col(nameof(InstrumentLicense.Company), "Company", 160, r => License(r).Company),
            DateCol(nameof(InstrumentLicense.ExpireDate), "Expires", 100, r => License(r).HasExpireDate ? License(r).ExpireDate : null),
            Col(nameof(InstrumentLicense.Product), "Product", 90, r => License(r).Product),
            Col(nameof(InstrumentLicense.UserName), "User", 110, r => License(r).UserName),
        };
    }

    private static InstrumentLicense License(object row)
    {
        return (InstrumentLicense)row;
    }

    /// <summary>
    /// Date fields use a year-month-day format and the DateTime value type. ColorGetter returns
    /// light red (255, 127, 127) for expired licenses and null otherwise. It checks IsExpired on
    /// its own, without looking at HasExpireDate.
    /// </summary>
    private static FastColumnDefinition DateCol(string property, string header, double width, Func<object, object>  getter)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(InstrumentLicense), property),
            Header = header,
            Width = width,
            Getter = getter,
            FormatString = "yyyy-MM-dd",
            ValueType = typeof(DateTime),
            ColorGetter = row => License(row).IsExpired
                ? System.Drawing.Color.FromArgb(255, 127, 127)
                : null,
            IsEssential = true,
            IsReadOnly = true,
        };
    }

    /// <summary>
    /// Plain columns declare string as their value type.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object> getter)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(InstrumentLicense), property),
            Header = header,
            Width = width,
            Getter = getter,
            ValueType = typeof(string),
            IsEssential = true,
            IsReadOnly = true,
        };
    }
}
