/*
 * Fills cells downward for each selected range and each column in it. Both commands first gather
 * every write into a list of model row, column and value. They then apply the whole list between
 * one BeginUpdate and EndUpdate pair and refresh the grid. View rows are mapped to model rows with
 * ViewToModelRow for every write. IncrementDown picks one of three paths: colour cells cycle
 * through known colours, text with a number counts up, and other text repeats. Its writes go
 * through WriteValue, which converts text back to the cell's type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Fast.Grid.ColorPicker;
using Fast.Model;

namespace Fast.Grid;

/// <summary>
/// Fill Down (Ctrl+D) and Increment Down (Ctrl+I).
/// <para>
/// Fill Down repeats the top cell of each selected range, per column. A single selected cell
/// fills from itself to the last row.
/// </para>
/// <para>
/// Increment Down is the counting version. The last number in the text keeps counting —
/// <c>Row 1</c> → <c>Row 2</c> — padded to a common digit width. Colour cells step through
/// distinct known colours; text without a number is repeated as is.
/// </para>
/// </summary>
public static partial class FillService
{
    public static void FillDown(GridControl grid)
    {
        var model = grid.Model;
        if (model.RowCount == 0 || model.ColumnCount == 0)
        {
            return;
        }
        var writes = new List<(int Row, int Column, object Value)>();
        foreach (GridRange range in grid.Selection.Ranges)
        {
            int top = range.Top;
            // A single selected cell stretches to the last row. Selecting row 3 of 10 fills rows 4
            // to 9.
            int bottom = IsSingleCell(range) ? model.RowCount - 1 : range.Bottom;
            // A range that is one row tall has nothing below its top to fill, so it is skipped.
            // The same applies to a single cell already on the last row.
            if (bottom <= top)
            {
                continue;
            }
            for (int col = range.Left; col <= range.Right; col++)
            {
                if (col < 0 || col >= model.ColumnCount)
                {
                    continue;
                }
                // The seed is read once per column, and that same object is written to every row
                // below the top. FillDown writes it without the type conversion that IncrementDown
                // applies.
                object seed = model.GetCellValue(model.ViewToModelRow(top), col);
                for (int row = top + 1; row <= bottom; row++)
                {
                    writes.Add((model.ViewToModelRow(row), col, seed));
                }
            }
        }
        // EndUpdate runs even if a write throws. Writes applied before the failure stay in place.
        model.BeginUpdate();
        try
        {
            foreach (var (row, col, value) in writes)
            {
                model.SetCellValue(row, col, value);
            }
        }
        finally
        {
            model.EndUpdate();
        }
        grid.Refresh();
    }

    public static void IncrementDown(GridControl grid)
    {
        var model = grid.Model;
        if (model.RowCount == 0 || model.ColumnCount == 0)
        {
            return;
        }
        var writes = new List<(int Row, int Column, object Value)>();
        foreach (GridRange range in grid.Selection.Ranges)
        {
            int top = range.Top;
            int bottom = IsSingleCell(range) ? model.RowCount - 1 : range.Bottom;
            // Unlike FillDown, this lets a one-row range through. The count check below then drops
            // it unless it is a single cell.
            if (bottom < top)
            {
                continue;
            }
            int count = bottom - top + 1;
            // A single cell on the last row gives a count of 1. It continues, and only the seed
            // cell itself is rewritten.
            if (count <= 1 && !IsSingleCell(range))
            {
                continue;
            }
            for (int col = range.Left; col <= range.Right; col++)
            {
                if (col < 0 || col >= model.ColumnCount)
                {
                    continue;
                }
                int seedRow = model.ViewToModelRow(top);
                object seed = model.GetCellValue(seedRow, col);
                Type seedType = model.GetCellValueType(seedRow, col);
                // In this path i starts at 0, so the top cell is also rewritten, with
                // CycleDistinctKnown(baseColor, 0).
                if (IsColorViewerCell(seedType, seed))
                {
                    Color baseColor = ResolveColor(seed);
                    for (int i = 0; i < count; i++)
                    {
                        Color next = ColorFormatting.CycleDistinctKnown(baseColor, i);
                        writes.Add((model.ViewToModelRow(top + i), col, ToColorValue(next, seedType, seed)));
                    }
                    continue;
                }
                string text = FormatCellText(seed);
                if (!TrySplitLastNumber(text, out string prefix, out long number, out string suffix, out int digitLength))
                {
                    // Without a number, only the rows below the top receive the text. The top cell
                    // is left unchanged.
                    for (int row = top + 1; row <= bottom; row++)
                    {
                        writes.Add((model.ViewToModelRow(row), col, text));
                    }
                    continue;
                }
                // Take "Item 9" over 3 rows: last is 11 and width is max(1, 2) = 2. The result is
                // "Item 09", "Item 10", "Item 11", so the top cell is re-padded. With "Row 08"
                // over 5 rows, width stays 2.
                long last = number + count - 1L;
                int width = Math.Max(digitLength, DigitCount(last));
                for (int i = 0; i < count; i++)
                {
                    long value = number + i;
                    // The "D" format pads the number with leading zeros to the given width.
                    string filled = prefix + value.ToString($"D{width}", CultureInfo.InvariantCulture) + suffix;
                    writes.Add((model.ViewToModelRow(top + i), col, filled));
                }
            }
        }
        model.BeginUpdate();
        try
        {
            foreach (var (row, col, value) in writes)
            {
                WriteValue(model, row, col, value);
            }
        }
        finally
        {
            model.EndUpdate();
        }
        grid.Refresh();
    }

    private static bool IsSingleCell(GridRange range)
    {
        return range.Top == range.Bottom && range.Left == range.Right;
    }

    /// <summary>Value → display text; file names by their path, HTML content by its markup.</summary>
    private static string FormatCellText(object value)
    {
        // IFormattable values use the current culture. The text can therefore contain
        // culture-specific separators, and those can shift where the last digit run falls.
        return value switch
        {
            null => string.Empty,
            FileName fn => fn.Path,
            HtmlContent hc => hc.Html,
            IFormattable f => f.ToString(null, CultureInfo.CurrentCulture) ?? string.Empty,
            _ => value.ToString() ?? string.Empty,
        };
    }

    private static bool IsColorViewerCell(Type valueType, object value)
    {
        // A cell counts as a colour cell either by its runtime value or by its stripped declared
        // type. So a null seed in a colour-typed column still takes the colour path.
        return value is FastColor
            || value is Color
            || TypeUtil.Strip(valueType) == typeof(FastColor)
            || TypeUtil.Strip(valueType) == typeof(Color);
    }

    /// <summary>
    /// Anything that is not a FastColor or Color resolves to default(Color), and the cycle starts
    /// from there.
    /// </summary>
    private static Color ResolveColor(object value)
    {
        return value switch
        {
            FastColor fc => ColorFormatting.ToMediaColor(fc),
            Color c => c,
            _ => default,
        };
    }

    private static object ToColorValue(Color color, Type targetType, object source)
    {
        // The declared cell type wins, with the seed's runtime type as fallback. Only a Color type
        // gets a Media Color back. Every other case gets ToGridColor's result.
        Type type = TypeUtil.Strip(targetType) ?? TypeUtil.Strip(source?.GetType());
        if (type == typeof(Color))
        {
            return color;
        }
        return ColorFormatting.ToGridColor(color);
    }

    /// <summary>Writes a value, converting text to the cell's type where it has one; text that
    /// does not convert is written as is.</summary>
    private static void WriteValue(GridModel model, int modelRow, int col, object value)
    {
        object converted = value;
        Type cellType = model.GetCellValueType(modelRow, col);
        // Only strings headed for a typed, non-string cell are converted. Colour values and
        // strings for untyped or string cells are written unchanged.
        if (value is string text && cellType != null && cellType != typeof(string))
        {
            try
            {
                converted = ValueConversion.ConvertTo(text, cellType);
            }
            catch
            {
                // Any conversion exception falls back to writing the raw text.
                converted = text;
            }
        }
        model.SetCellValue(modelRow, col, converted);
    }

    internal static bool TrySplitLastNumber(string text, out string prefix, out long number, out string suffix, out int digitLength)
    {
        prefix = string.Empty;
        number = 0L;
        suffix = string.Empty;
        digitLength = 0;
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        // Finds the last run of digits. "v2-build17x" gives prefix "v2-build", number 17 and
        // suffix "x". A minus sign is not part of the match, so "-5" gives prefix "-" and number
        // 5.
        Match match = LastNumberRegex().Match(text);
        if (!match.Success)
        {
            return false;
        }
        prefix = text.Substring(0, match.Index);
        suffix = text.Substring(match.Index + match.Length);
        digitLength = match.Length;
        // NumberStyles.None accepts digits only. A digit run too large for long makes this return
        // false, with number 0 but prefix, suffix and digitLength already filled in.
        return long.TryParse(match.Value, NumberStyles.None, CultureInfo.InvariantCulture, out number);
    }

    private static int DigitCount(long n)
    {
        if (n < 0L)
        {
            n = -n;
        }
        // Zero counts as one digit, so that "D" width is never 0.
        if (n == 0L)
        {
            return 1;
        }
        int digits = 0;
        for (; n > 0L; n /= 10L)
        {
            digits++;
        }
        return digits;
    }

    [GeneratedRegex(@"\d+(?!.*\d)")]
    private static partial Regex LastNumberRegex();
}
