using System;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Json;
using GrapeCity.Wpf.SpreadSheet.CellType;

namespace GrapeCity.Wpf.SpreadSheet
{
	/// <summary>
	/// Equality is by reference only.
	/// </summary>
	public class CellData : IEquatable<CellData>
	{

		/// <summary>
		/// Private sentinel value that marks the shared Empty instance. IsEmpty compares by
		/// reference, so a null Value is not treated as empty.
		/// </summary>
		static readonly object EmptyValue;

		static CellData()
		{
			EmptyValue = new object();
			Empty = new CellData();
			Empty.Value = EmptyValue;
			// The shared empty cell's fill is cleared so that it paints no background.
			Empty.CellFormatInternal.Format.Fill = Fill.Empty;
		}

		public bool IsEmpty()
		{
			return this.Value == EmptyValue;
		}

		/// <summary>
		/// Gets the formula
		/// </summary>
		/// <value>The formula</value>
		public string Formula
		{
			internal set;
			get;
		}

		public Boolean IsSpilled
		{
			get;
			internal set;
		}


		internal Boolean IsFormulaArray
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the value
		/// </summary>
		/// <value>The value</value>
		public object Value
		{
			internal set;
			get;
		}

		public static readonly CellData Empty;
		internal System.Windows.Media.Brush OverrideBackground;
		string _text;
		internal CfExecutedResult CellFormatInternal;

		public CfExecutedResult CellFormat
		{
			get
			{

				return this.CellFormatInternal;
			}
		}

		internal CellTypeBase CellType
		{
			get
			{
				return this.CellFormatInternal.Format.NumberFormat.CellType as CellTypeBase;
			}
		}

		/// <summary>
		/// Used for getting text value of cell.
		/// </summary>
		/// <param name="workbook">An instance of <see cref="Spreadsheet.Workbook"/> to get FormatOptions.</param>
		/// <returns>The string value of cell.</returns>
		public string GetText(IWorkbook workbook)
		{
			// The formatted text is cached on first use and never recomputed. Value and format
			// must therefore be final before GetText is first called.
			string text = _text;

			if (text == null)
			{
				var value = Value;
				if (value != null)
				{
					// Honors the workbook's 1904 date system when formatting date serials.
					FormatOptions options = workbook.Date1904 ? FormatOptions.Date1904 : FormatOptions.None;
					this._text = CellFormatInternal.Format.GetFormatter(workbook).Format(this.Value, options).Text;
				}
				else
				{
					// A null value caches an empty string, so later calls skip formatting.
					this._text = "";
				}
			}

			return _text;
		}

		public static CellData Create(object value, CfExecutedResult cfExecutedResult)
		{
			CellData data = new CellData();
			data.Value = value;
			data.CellFormatInternal = cfExecutedResult;
			return data;
		}

		internal CellData()
		{
		}

		bool IEquatable<CellData>.Equals(CellData other)
		{
			return this == other;
		}

		/// <summary>
		/// A diagonal that is styled but turned off for the requested direction returns Empty, not
		/// NoLine, which keeps "styled but not drawn" separate from "no line".
		/// </summary>
		internal static BorderLine GetBorder(Border border,BordersIndex bordersIndex)
		{ 
			switch(bordersIndex)
			{
				case BordersIndex.EdgeBottom:
					return border.Bottom;
				case BordersIndex.EdgeTop:
					return border.Top;
				case BordersIndex.EdgeLeft:
					return border.Left;
				case BordersIndex.EdgeRight:
					return border.Right;
				case BordersIndex.DiagonalDown:
					if(border.DiagonalDown)
					{ return border.Diagonal; }
					else
					{
						if (border.Diagonal.Style != BorderLineStyle.None)
    					{ return BorderLine.Empty; }
						else
						{ return BorderLine.NoLine; }
					}
				case BordersIndex.DiagonalUp:
					if(border.DiagonalUp)
					{ return border.Diagonal;}
					else
					{
						if (border.Diagonal.Style != BorderLineStyle.None)
    					{ return BorderLine.Empty; }
						else
						{ return BorderLine.NoLine; }
					}
				default:
					return BorderLine.NoLine;
			}
		}

		/// <summary>
		/// when CF icon dataBar and text all exist in a cell, we need to judge whether only show one of them:
		/// then judge:1. cf dataBar priority>cf iconSet priority, we need only show dataBar to show dataBar
		/// 2. cf iconSet priority>cf dataBar priority, we need only show icon to show iconSet.
		/// </summary>
		/// <returns></returns>
		internal bool ShowCfOnly()
		{
			// A lower Priority number wins. A data bar hides the text when it outranks the icon
			// set, or when there is no icon set, and ShowValue is false. Otherwise the icon set's
			// ShowIconOnly decides.
			var dataBarCf = this.CellFormatInternal.DatabarRule;
			var iconSetCf = this.CellFormatInternal.IconSetRule;
			if (dataBarCf != null)
			{
				if(iconSetCf == null || dataBarCf.Priority < iconSetCf.Priority)
				{
					return !dataBarCf.ShowValue;
					  
				}
			}
			if(iconSetCf != null)
			{
				return iconSetCf.ShowIconOnly;
			}
			return false;
		}
	}
}
