/*
 * One sort entry: a column key and its direction, ascending by default.
 */
namespace Valrebex.WPF.Views.Suite;

public sealed class FastLayoutSort
{
	public string ColumnKey { get; set; } = "";

	public bool Ascending { get; set; } = true;
}
