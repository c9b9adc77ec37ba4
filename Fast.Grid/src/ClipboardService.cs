using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fast.Model;

namespace Fast.Grid;

/// <summary>Copy, cut and paste of grid cells as tab-separated text, and copy of the selection as an image.</summary>
public static class ClipboardService
{
    /// <summary>
    /// Copies the selection (its bounding range) as tab-separated lines; with a character selection
    /// only the selected text. <paramref name="withHeaders"/> puts the column header texts first.
    /// </summary>
    public static void Copy(GridControl grid, bool withHeaders = false)
    {
        if (grid.TextBlock is { } text)
        {
            TrySetText(TextBlockLayout.BuildClipboardText(grid, text));
            return;
        }

        if (BuildText(grid, withHeaders) is { } tsv)
            TrySetText(tsv);
    }

    /// <summary>Copies, then clears the editable cells of the selection.</summary>
    public static void Cut(GridControl grid)
    {
        Copy(grid);
        if (grid.Model.Config.IsReadOnly)
            return;
        grid.Model.BeginUpdate();
        try
        {
            foreach (var (modelRow, col) in SelectedCells(grid))
            {
                if (!grid.Model.IsCellReadOnly(modelRow, col))
                    grid.Model.SetCellValue(modelRow, col, null);
            }
        }
        finally
        {
            grid.Model.EndUpdate();
        }

        grid.Refresh();
    }

    /// <summary>
    /// Pastes tab-separated text at the current cell; a single value fills the whole selection.
    /// Read-only cells and cells past the grid's edge are skipped.
    /// </summary>
    public static void Paste(GridControl grid)
    {
        string? text;
        try
        {
            text = Clipboard.ContainsText() ? Clipboard.GetText() : null;
        }
        catch (System.Runtime.InteropServices.ExternalException)
        {
            return;
        }

        if (string.IsNullOrEmpty(text) || grid.Model.Config.IsReadOnly)
            return;
        var rows = ParseTsv(text);
        var model = grid.Model;
        model.BeginUpdate();
        try
        {
            if (rows.Count == 1 && rows[0].Length == 1)
            {
                foreach (var (modelRow, col) in SelectedCells(grid))
                    SetText(model, modelRow, col, rows[0][0]);
                return;
            }

            var start = grid.Selection.Range;
            for (var r = 0; r < rows.Count; r++)
            {
                var viewRow = start.Top + r;
                if (viewRow >= model.RowCount)
                    break;
                for (var c = 0; c < rows[r].Length && start.Left + c < model.ColumnCount; c++)
                    SetText(model, model.ViewToModelRow(viewRow), start.Left + c, rows[r][c]);
            }
        }
        finally
        {
            model.EndUpdate();
            grid.Refresh();
        }
    }

    /// <summary>Copies the selected cells as a picture (or lets <see cref="GridControl.CopyAsImageOverride"/> do it).</summary>
    public static void CopyAsImage(GridControl grid)
    {
        if (grid.CopyAsImageOverride?.Invoke(grid) == true)
            return;
        var range = grid.Selection.Range;
        var rect = grid.Engine.GetRangeRect(range);
        if (rect.Width <= 0 || rect.Height <= 0)
            return;
        SetClipboardBitmap(RenderRange(grid, range, rect, 2));
    }

    /// <summary>Each given cell drawn alone to a bitmap (at <paramref name="scale"/> device pixels per logical pixel).</summary>
    public static Dictionary<(int ViewRow, int Column), BitmapSource> CaptureCellBitmaps(GridControl grid,
        IEnumerable<(int ViewRow, int Column)> cells, out double scale)
    {
        scale = Math.Max(1, grid.Zoom) * 2;
        var result = new Dictionary<(int, int), BitmapSource>();
        foreach (var (viewRow, col) in cells)
        {
            var range = grid.GetEffectiveRange(new CellRef(viewRow, col));
            var rect = grid.Engine.GetRangeRect(range);
            if (rect.Width < 1 || rect.Height < 1)
                continue;
            result[(viewRow, col)] = RenderRange(grid, range, rect, scale);
        }

        return result;
    }

    /// <summary>The cells of <paramref name="range"/>, which fill <paramref name="rect"/>, drawn to a frozen bitmap.</summary>
    private static BitmapSource RenderRange(GridControl grid, GridRange range, Rect rect, double scale)
    {
        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            dc.PushTransform(new ScaleTransform(scale, scale));
            dc.PushTransform(new TranslateTransform(-rect.X, -rect.Y));
            DrawCells(grid, dc, range);
        }

        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(rect.Width * scale), (int)Math.Ceiling(rect.Height * scale), 96 * scale, 96 * scale, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>Puts an image on the clipboard; a busy clipboard is left as it is.</summary>
    public static void SetClipboardBitmap(BitmapSource image)
    {
        try
        {
            Clipboard.SetImage(image);
        }
        catch (System.Runtime.InteropServices.ExternalException)
        {
            // Another process holds the clipboard.
        }
    }

    /// <summary>The selection's bounding range as tab-separated lines, or null with no cells.</summary>
    internal static string? BuildText(GridControl grid, bool withHeaders)
    {
        var model = grid.Model;
        if (model.RowCount == 0 || model.ColumnCount == 0)
            return null;
        var range = grid.Selection.Ranges.Aggregate(grid.Selection.Range, (a, b) => a.Union(b));
        var sb = new StringBuilder();
        if (withHeaders)
        {
            for (var c = range.Left; c <= range.Right; c++)
            {
                if (c > range.Left) sb.Append('\t');
                sb.Append(Escape(model.GetColumnHeaderText(Math.Max(0, model.ColumnHeaderRows - 1), c)));
            }

            sb.AppendLine();
        }

        for (var r = range.Top; r <= range.Bottom; r++)
        {
            if (r > range.Top) sb.AppendLine();
            var modelRow = model.ViewToModelRow(r);
            for (var c = range.Left; c <= range.Right; c++)
            {
                if (c > range.Left) sb.Append('\t');
                if (!grid.Selection.IsSelected(r, c))
                    continue;
                var value = model.GetCellValue(modelRow, c);
                var text = value is IClipboardText clip
                    ? clip.ToClipboardText()
                    : grid.CreateRenderContext(modelRow, c, model.GetCellStyle(modelRow, c), value, r, null, null).FormatValue();
                sb.Append(Escape(text));
            }
        }

        return sb.ToString();
    }

    /// <summary>Splits tab-separated text into rows of fields; quoted fields may hold tabs, line breaks and doubled quotes.</summary>
    internal static List<string[]> ParseTsv(string text)
    {
        var rows = new List<string[]>();
        var fields = new List<string>();
        var field = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];
            if (quoted)
            {
                if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else if (ch == '"') quoted = false;
                else field.Append(ch);
                continue;
            }

            switch (ch)
            {
                case '"' when field.Length == 0:
                    quoted = true;
                    break;
                case '\t':
                    fields.Add(field.ToString());
                    field.Clear();
                    break;
                case '\r':
                    break;
                case '\n':
                    fields.Add(field.ToString());
                    field.Clear();
                    rows.Add(fields.ToArray());
                    fields.Clear();
                    break;
                default:
                    field.Append(ch);
                    break;
            }
        }

        // A trailing line break does not make an empty last row.
        if (field.Length > 0 || fields.Count > 0)
        {
            fields.Add(field.ToString());
            rows.Add(fields.ToArray());
        }

        return rows;
    }

    private static string Escape(string text) =>
        text.IndexOfAny(new[] { '\t', '\n', '\r', '"' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;

    private static void SetText(GridModel model, int modelRow, int col, string text)
    {
        if (modelRow < 0 || model.IsCellReadOnly(modelRow, col))
            return;
        var type = model.GetCellValueType(modelRow, col);
        // Text that does not convert to the column type is pasted as it is; the model decides.
        model.SetCellValue(modelRow, col, type is null || type == typeof(object) ? text : ValueConversion.ConvertTo(text, type) ?? text);
    }

    private static IEnumerable<(int ModelRow, int Col)> SelectedCells(GridControl grid)
    {
        var seen = new HashSet<(int, int)>();
        foreach (var range in grid.Selection.Ranges)
        {
            for (var r = range.Top; r <= range.Bottom && r < grid.Model.RowCount; r++)
            {
                for (var c = range.Left; c <= range.Right && c < grid.Model.ColumnCount; c++)
                {
                    var key = (grid.Model.ViewToModelRow(r), c);
                    if (seen.Add(key))
                        yield return key;
                }
            }
        }
    }

    private static void DrawCells(GridControl grid, DrawingContext dc, GridRange range)
    {
        var model = grid.Model;
        var pen = grid.Palette.Pen(ThemeKeys.BorderColor, 0.5);
        for (var r = range.Top; r <= range.Bottom; r++)
        {
            var modelRow = model.ViewToModelRow(r);
            for (var c = range.Left; c <= range.Right; c++)
            {
                var rect = grid.Engine.GetCellRect(r, c);
                var look = model.Look(modelRow, c);
                dc.DrawRectangle(Viewers.IdentityColorPaint.FillBrush(look.Style, grid.Palette, look.ValueType, look.Value)
                                 ?? grid.Palette.Brush(ThemeKeys.Background), pen, rect);
                if (look.Value is null)
                    continue;
                var ctx = grid.CreateRenderContext(modelRow, c, look, r);
                grid.Registry.ResolveViewer(ctx.ValueType!, look.Value).Render(dc, rect, ctx);
            }
        }
    }

    private static void TrySetText(string text)
    {
        try
        {
            Clipboard.SetText(text);
        }
        catch (System.Runtime.InteropServices.ExternalException)
        {
            // Another process holds the clipboard.
        }
    }
}
