/// <summary>
/// A filter whose IsMatchingChar also matches high or low surrogate code units and defers to the
/// base otherwise.
/// </summary>
internal class SurrogateFilter : GrapeCity.Windows.Text.Filters.CharacterFilter
{
	/// <summary>
	/// 指定された文字チェックを行います。
	/// </summary>
	/// <param name="ch">チェック対象文字。</param>
	/// <returns>指定した文字が含まれていればtrue、含まれていなければfalse。</returns>
	public override bool IsMatchingChar(char ch)
	{
		if (char.IsSurrogate(ch))
		{
			return true;
		}

		return base.IsMatchingChar(ch);
	}
}
