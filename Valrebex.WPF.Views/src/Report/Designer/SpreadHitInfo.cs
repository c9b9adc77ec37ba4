namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// 命中结果，固定的列顺序便于解构。
/// </summary>
internal readonly record struct SpreadHitInfo(
	SpreadHitArea Area,
	int Row,
	int Column,
	int RowCount,
	int ColumnCount,
	int SheetIndex = -1,
	string? SheetName = null)
{
 }
