namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Диапазон ячеек по строкам: начальная строка и количество строк.
/// </summary>
internal readonly record struct RowSpan(int StartRow, int Count);

/// <summary>
/// Диапазон ячеек по столбцам: начальный столбец и количество столбцов.
/// </summary>
internal readonly record struct ColSpan(int StartColumn, int Count);
