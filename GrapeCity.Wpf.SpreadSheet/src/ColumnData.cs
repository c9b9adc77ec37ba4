/*
 * Column-level StyleFormat holder, empty when its format is, equal only to the same instance.
 */
using System;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
	class ColumnData : IEquatable<ColumnData>
	{
		internal StyleFormat Format;

		public bool IsEmpty
		{
			get
			{
				return Format.IsEmpty();
			}
		}

		public bool Equals(ColumnData other)
		{
			return this == other;
		}
	}
}
