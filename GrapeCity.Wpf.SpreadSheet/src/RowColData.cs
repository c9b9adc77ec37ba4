/*
 * A sheet's rows are kept as a sparse array of RowData, each of which is itself a sparse array of
 * CellData carrying a row-level StyleFormat; Equals defers to ==.
 */
using System;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
	class RowDataCollection : SparseArray<RowData>
	{
		public RowDataCollection(int length)
			: base(length)
		{
		}
	}

	class RowData : SparseArray<CellData>, IEquatable<RowData>
	{
		internal RowData(int length)
			: base(length)
		{
		}

		internal StyleFormat Format;

		public bool Equals(RowData other)
		{
			return this == other;
		}
	}

}
