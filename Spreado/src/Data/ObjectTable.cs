/*
 * Holds a fixed-size grid of evaluated cell objects and reads it back by cell, as text, or as a
 * flat row-major list.
 */
namespace Spreado.Data;

/// <summary>
/// Matrix of evaluated values.
/// </summary>
internal sealed class ObjectTable
{
    public int RowCount { get; }
    public int ColCount { get; }
    public object[,] Objects { get; }

    public ObjectTable(int rowCount, int colCount)
    {
        RowCount = rowCount;
        ColCount = colCount;
        Objects = new object[rowCount, colCount];
    }

    /// <summary>
    /// Indices wrap with modulo, so row 5 in a 3-row table reads row 2. A zero count throws
    /// DivideByZeroException, and a negative index fails because C# % keeps the sign.
    /// </summary>
    public object GetObject(int row, int col) => Objects[row % RowCount, col % ColCount];

    public string GetString(int row, int col)
    {
        var value = GetObject(row, col);
        // Error cells read as empty text.
        if (value is GrapeCity.CalcEngine.CalcError)
            return string.Empty;
        return Convert.ToString(value) ?? string.Empty;
    }

    /// <summary>Row-major snapshot.</summary>
    public List<object> GetList()
    {
        var list = new List<object>(RowCount * ColCount);
        for (int r = 0; r < RowCount; r++)
        {
            for (int c = 0; c < ColCount; c++)
                list.Add(GetObject(r, c));
        }
        return list;
    }
}
