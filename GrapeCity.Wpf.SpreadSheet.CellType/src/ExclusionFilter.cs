/*
 * Splits a format at its one unescaped caret into an allowed part and an excluded part, and builds
 * a LiteralCharFilter for each through CreateFilter. Setting Format clears both filters, runs
 * ParseFormat, which calls SplitFormat, and puts the old pair back if parsing throws.
 * IsMatchingChar rejects whatever the exclude filter matches before it asks the include filter.
 */
using System;
using System.Text;
using System.Globalization;
using GrapeCity.Windows.Text.Filters;
using SR = GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR;

/// <summary>
/// 書式をキャレット (^) の前の許可部分と後ろの除外部分に分けて判定するフィルタです。
/// </summary>
internal class ExclusionFilter : CharacterFilter
{
	#region Fields (3) 

	private LiteralCharFilter _includeFilter;
	private LiteralCharFilter _excludeFilter;
	private string _format = string.Empty;

	#endregion Fields 

	#region Constructors (1) 

	/// <summary>
	/// フィルタを初期化します。
	/// </summary>
	public ExclusionFilter()
		: base()
	{
		// Until Format is assigned, this include filter accepts every character and the exclude
		// filter is null.
		this._includeFilter = new LiteralCharFilter();
	}

	#endregion Constructors 

	#region Properties (5) 

	/// <summary>
	/// 書式を取得および設定します。解析に失敗した場合は以前のフィルタに戻します。
	/// </summary>
	public string Format
	{
		get
		{
			return this._format;
		}
		set
		{
			if (this.Format != value)
			{
				LiteralCharFilter oldInclude = this.IncludeFilter;
				LiteralCharFilter oldExclude = this.ExcludeFilter;
				try
				{
					// Both are cleared so ParseFormat creates only the filters the new format
					// needs; a format without a caret leaves ExcludeFilter null.
					this.IncludeFilter = null;
					this.ExcludeFilter = null;
					this.ParseFormat(value);
				}
				catch
				{
					this.IncludeFilter = oldInclude;
					this.ExcludeFilter = oldExclude;
					throw;
				}
				this._format = value;
			}
		}
	}

	private LiteralCharFilter IncludeFilter
	{
		get
		{
			return this._includeFilter;
		}
		set
		{
			this._includeFilter = value;
		}
	}

	private LiteralCharFilter ExcludeFilter
	{
		get
		{
			return this._excludeFilter;
		}
		set
		{
			this._excludeFilter = value;
		}
	}

	private bool HasIncludeFilter
	{
		get
		{
			return this.IncludeFilter != null;
		}
	}

	private bool HasExcludeFilter
	{
		get
		{
			return this.ExcludeFilter != null;
		}
	}

	#endregion Properties 

	#region Methods (4) 

	// Public Methods (1) 

	/// <summary>
	/// 文字が除外部分に合致せず、許可部分に合致するかどうかを判定します。
	/// </summary>
	public override bool IsMatchingChar(char c)
	{
		// Tab, CR and LF bypass both filters and return this filter's own Include value.
		switch (c)
		{
			case '\t':
			case '\r':
			case '\n':
				return this.Include;
		}

		// Exclusion wins: for "A^a" the exclude filter built from "^a" matches single-byte
		// lowercase letters, so they return false before the "A" filter is asked.
		if (this.HasExcludeFilter && this.ExcludeFilter.IsMatchingChar(c))
		{
			return false;
		}
		if (this.HasIncludeFilter)
		{
			return this.IncludeFilter.IsMatchingChar(c);
		}
		// Only reached without an include filter, which makes this true; with "^a", every
		// character the exclude filter missed passes.
		return !this.HasExcludeFilter || !this.HasIncludeFilter;
	}

	// Protected Methods (2) 

	/// <summary>
	/// 書式を解析し、許可部分と除外部分のフィルタを作成します。
	/// </summary>
	protected virtual void ParseFormat(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			this.IncludeFilter = this.CreateFilter(value);
			return;
		}

		if (value == "^")
		{
			// A lone caret becomes an exclude filter matching every character, so everything but
			// tab, CR and LF is rejected.
			this.ExcludeFilter = this.CreateFilter(value);
			return;
		}

		string includeFormat = string.Empty;
		string excludeFormat = string.Empty;
		SplitFormat(value, ref includeFormat, ref excludeFormat);
		if (!string.IsNullOrEmpty(excludeFormat))
		{
			this.ExcludeFilter = this.CreateFilter(excludeFormat);
			if (!string.IsNullOrEmpty(includeFormat))
			{
				this.IncludeFilter = this.CreateFilter(includeFormat);
			}
		}
		else
		{
			this.IncludeFilter = this.CreateFilter(includeFormat);
		}
	}

	/// <summary>
	/// 指定した書式のフィルタを作成します。
	/// </summary>
	protected virtual LiteralCharFilter CreateFilter(string format)
	{
		LiteralCharFilter filter = new LiteralCharFilter();
		filter.Format = format;
		return filter;
	}

	// Private Methods (1) 

	/// <summary>
	/// 書式をキャレット (^) の前後に分けます。除外部分には先頭にキャレットを付けます。
	/// </summary>
	private static void SplitFormat(string format, ref string includeFormat, ref string excludeFormat)
	{
		if (string.IsNullOrEmpty(format))
		{
			return;
		}

		int caretCount = 0;
		StringBuilder includeBuilder = new StringBuilder();
		StringBuilder excludeBuilder = new StringBuilder();
		for (int i = 0; i < format.Length; i++)
		{
			char c = format[i];
			// An escape is copied with its backslash so LiteralCharFilter reads the next character
			// as a literal; an escaped caret is therefore never the split point.
			if (c == '\\')
			{
				if (i == format.Length - 1)
				{
					throw new ArgumentException(SR.GetString(CultureInfo.CurrentUICulture, "Exception.TextFilter.Format.Invalid"));
				}
				if (caretCount == 0)
				{
					includeBuilder.Append(c);
					includeBuilder.Append(format[i + 1]);
				}
				else
				{
					excludeBuilder.Append(c);
					excludeBuilder.Append(format[i + 1]);
				}
				i++;
			}
			else if (c == '^')
			{
				caretCount++;
				if (caretCount > 1)
				{
					throw new ArgumentException(SR.GetString(CultureInfo.CurrentUICulture, "Exception.TextFilter.Format.DuplicatedChar", new object[] { '^' }));
				}
			}
			else if (caretCount == 0)
			{
				includeBuilder.Append(c);
			}
			else
			{
				excludeBuilder.Append(c);
			}
		}

		if (caretCount == 1)
		{
			// The caret is not copied while splitting; putting it back at the front makes the
			// exclude part parse with Include false, e.g. "A^a" yields "A" and "^a".
			excludeBuilder.Insert(0, '^');
		}
		includeFormat = includeBuilder.ToString();
		excludeFormat = excludeBuilder.ToString();
	}

	#endregion Methods 
}
