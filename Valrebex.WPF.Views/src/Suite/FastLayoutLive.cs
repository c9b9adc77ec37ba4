/*
 * Holds one layout document per view in a process-wide concurrent dictionary, filled lazily from
 * FastLayoutStore the first time a view is asked for, and changed directly through Publish and
 * Remove. The chart and HTML lookups each call EnsureLoaded first. They then search the cached
 * document's columns by source object and property name, ignoring case, and fall back to type- or
 * source-based defaults when nothing is stored. Cell lookups map each known cell type to a fixed
 * column and borrow view names from FastSurfaceSelection when the cell has none.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Fast.Dock;
using Valrebex.Core;

namespace Valrebex.WPF.Views.Suite
{
	/// <summary>
	/// Live in-memory <see cref="FastLayoutDocument"/> cache, keyed by view user name and view class name.
	/// </summary>
	internal static class FastLayoutLive
	{
		/// <summary>
		/// Entries compare ignoring case, so keys that differ only in letter case share one
		/// document.
		/// </summary>
		private static readonly ConcurrentDictionary<string, FastLayoutDocument> ByView =
			new(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Overwrites any entry under the document's current names; an entry under older names
		/// stays until Remove is called.
		/// </summary>
		public static void Publish(FastLayoutDocument document)
		{
			var key = Key(document.ViewUserName, document.ViewClassName);
			ByView[key] = document;
		}

		public static bool TryGet(string viewUserName, string viewClassName, out FastLayoutDocument document)
		{
			var key = Key(viewUserName, viewClassName);
			return ByView.TryGetValue(key, out document!);
		}

		/// <summary>
		/// A cached entry is never replaced by the file on disk. A missing or unreadable file
		/// leaves the key absent, so the next call tries the file again.
		/// </summary>
		public static void EnsureLoaded(string viewUserName, string viewClassName)
		{
			var key = Key(viewUserName, viewClassName);
			if (ByView.ContainsKey(key))
				return;
			if (FastLayoutStore.TryLoad(viewUserName, viewClassName, out var doc))
				ByView[key] = doc;
		}

		public static FastLayoutDocument? GetOrLoad(string viewUserName, string viewClassName)
		{
			EnsureLoaded(viewUserName, viewClassName);
			return TryGet(viewUserName, viewClassName, out var doc) ? doc : null;
		}

		public static void Remove(string viewUserName, string viewClassName)
		{
			ByView.TryRemove(Key(viewUserName, viewClassName), out _);
		}

		/// <summary>Chart options for a column from the live layout (null when missing).</summary>
		public static FastFieldChartOptions? ChartOptions(string viewUserName, string viewClassName,
			string sourceObjectName, string propertyName)
		{
			EnsureLoaded(viewUserName, viewClassName);
			if (!ByView.TryGetValue(Key(viewUserName, viewClassName), out var doc))
				return null;
			// The first matching column wins; a matched column with no chart settings also yields
			// null.
			var col = doc.Columns.FirstOrDefault(c =>
				string.Equals(c.SourceObjectName, sourceObjectName, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(c.PropertyName, propertyName, StringComparison.OrdinalIgnoreCase));
			return col?.Chart;
		}

		/// <summary>Chart options for a column, falling back to value-type defaults.</summary>
		public static FastFieldChartOptions ResolveChartOptions(string viewUserName, string viewClassName,
			string sourceObjectName, string propertyName, Type? valueType)
		{
			var stored = ChartOptions(viewUserName, viewClassName, sourceObjectName, propertyName);
			return stored ?? FastFieldChartOptions.DefaultsFor(valueType);
		}

		/// <summary>Resolve chart options for a chromatogram/curve/TIC cell from the live layout.</summary>
		public static FastFieldChartOptions ResolveForCell(object cell)
		{
			// Each cell type maps to a fixed source object and property, while qualifier cells
			// share the options of the first Q…Signal column. Any other object gets a new default
			// instance rather than type defaults.
			switch (cell)
			{
				case AnalyteChromCell analyte:
					return ResolveTyped(analyte.ViewUserName, analyte.ViewClassName, "Result", "ResultSignal", typeof(AnalyteChromCell));
				case IstdChromCell istd:
					return ResolveTyped(istd.ViewUserName, istd.ViewClassName, "Result", "IstdSignal", typeof(IstdChromCell));
				case QualifierChromCell qual:
					return ResolveQualifier(qual.ViewUserName, qual.ViewClassName);
				case CalibrationCurveCell curve:
					return ResolveTyped(curve.ViewUserName, curve.ViewClassName, "Result", "Curve", typeof(CalibrationCurveCell));
				case SampleTicCell tic:
					return ResolveTyped(tic.ViewUserName, tic.ViewClassName, "Sample", "TotalSignal", typeof(SampleTicCell));
				default:
					return new FastFieldChartOptions();
			}
		}

		/// <summary>True when the resolved options use immediate double-click edit.</summary>
		public static bool ImmediateEdit(object cell) => ResolveForCell(cell).ImmediateChartEdit;

		private static FastFieldChartOptions ResolveTyped(string? user, string? view, string source, string property, Type valueType)
		{
			// Blank view names fall back to the current surface selection, and if the view class
			// is still blank no lookup happens. A null user becomes an empty string, which Key
			// then replaces with the view class.
			view = string.IsNullOrWhiteSpace(view) ? FastSurfaceSelection.ViewClassName : view;
			user = string.IsNullOrWhiteSpace(user) ? FastSurfaceSelection.ViewUserName : user;
			if (string.IsNullOrWhiteSpace(view))
				return FastFieldChartOptions.DefaultsFor(valueType);
			return ResolveChartOptions(user ?? "", view, source, property, valueType);
		}

		private static FastFieldChartOptions ResolveQualifier(string? user, string? view)
		{
			view = string.IsNullOrWhiteSpace(view) ? FastSurfaceSelection.ViewClassName : view;
			user = string.IsNullOrWhiteSpace(user) ? FastSurfaceSelection.ViewUserName : user;
			if (string.IsNullOrWhiteSpace(view))
				return FastFieldChartOptions.DefaultsFor(typeof(QualifierChromCell));
			return ResolveQualifierDefaults(user ?? "", view);
		}

		/// <summary>Resolve a column's structured HTML options from the layout (null when missing).</summary>
		public static FastFieldHtmlOptions? HtmlOptions(string viewUserName, string viewClassName,
			string sourceObjectName, string propertyName)
		{
			EnsureLoaded(viewUserName, viewClassName);
			if (!ByView.TryGetValue(Key(viewUserName, viewClassName), out var doc))
				return null;
			var col = doc.Columns.FirstOrDefault(c =>
				string.Equals(c.SourceObjectName, sourceObjectName, StringComparison.OrdinalIgnoreCase) &&
				string.Equals(c.PropertyName, propertyName, StringComparison.OrdinalIgnoreCase));
			return col?.Html;
		}

		/// <summary>Resolve HTML options for a column, falling back to source-specific defaults.</summary>
		public static FastFieldHtmlOptions ResolveHtmlOptions(string viewUserName, string viewClassName,
			string sourceObjectName, string propertyName)
		{
			var stored = HtmlOptions(viewUserName, viewClassName, sourceObjectName, propertyName);
			// Cloned so a caller editing the result does not change the cached column's options.
			return (stored ?? FastFieldHtmlOptions.DefaultsFor(sourceObjectName, propertyName)).Clone();
		}

		/// <summary>Shared qualifier chart defaults across Q1Signal..QnSignal columns for a view.</summary>
		public static FastFieldChartOptions ResolveQualifierDefaults(string viewUserName, string viewClassName)
		{
			EnsureLoaded(viewUserName, viewClassName);
			if (ByView.TryGetValue(Key(viewUserName, viewClassName), out var doc))
			{
				foreach (var col in doc.Columns)
				{
					if (col.Chart == null)
						continue;
					// Matches names such as Q1Signal or Q12Signal, or any other name starting with
					// Q and ending in Signal, taking the first in column order.
					if (col.PropertyName.StartsWith('Q') && col.PropertyName.EndsWith("Signal", StringComparison.Ordinal))
						return col.Chart.Clone();
				}
			}
			return FastFieldChartOptions.DefaultsFor(typeof(QualifierChromCell));
		}

		/// <summary>
		/// A blank user name is replaced by the class name, so ("", "ResultsGridView") and
		/// ("ResultsGridView", "ResultsGridView") share one key: ResultsGridView, a unit separator,
		/// then ResultsGridView. Rename applies the same rule.
		/// </summary>
		private static string Key(string viewUser, string viewClass)
			=> (string.IsNullOrWhiteSpace(viewUser) ? viewClass : viewUser) + "\x1f" + viewClass;
	}
}
