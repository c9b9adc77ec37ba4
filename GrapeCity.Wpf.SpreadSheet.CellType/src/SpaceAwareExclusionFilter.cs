/// <summary>
/// 空白の書式 (S, Ｓ) を扱う <see cref="ExclusionFilter"/> です。
/// </summary>
internal class SpaceAwareExclusionFilter : ExclusionFilter
{
	#region Methods (1) 

	/// <summary>
	/// Each part is built as a SpaceAwareLiteralFilter so the S and Ｓ space codes are parsed.
	/// </summary>
	protected override LiteralCharFilter CreateFilter(string format)
	{
		SpaceAwareLiteralFilter filter = new SpaceAwareLiteralFilter();
		filter.Format = format;
		return filter;
	}

	#endregion Methods 
}
