/*
 * Extends SpaceAwareExclusionFilter so that surrogate code units never match and any format
 * containing the full-width 'Ｔ' is refused.
 */
using System;
using System.Globalization;

internal class ValidatedTextFilter : SpaceAwareExclusionFilter
{
	public ValidatedTextFilter()
	{
	}

	public override bool IsMatchingChar(char ch)
	{
		//サロゲートペア文字は対象外とする
		if (char.IsSurrogate(ch))
		{
			return false;
		}

		return base.IsMatchingChar(ch);
	}

	/// <summary>
	/// Sets the new format.
	/// </summary>
	/// <param name="format">フォーマット。</param>
	/// <exception cref="System.ArgumentException">フォーマットで'Ｔ'が書式で使われているためエラー。</exception>
	protected override void ParseFormat(string format)
	{
		// Checked before the base parses the format, so a refused format never reaches
		// base.ParseFormat; a null format passes through.
		if (format != null && format.IndexOf('Ｔ') != -1)
		{
			throw new ArgumentException(GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString(CultureInfo.CurrentUICulture, "Exception.TextFilter.Format.Invalid"));
		}
		base.ParseFormat(format);
	}
}
