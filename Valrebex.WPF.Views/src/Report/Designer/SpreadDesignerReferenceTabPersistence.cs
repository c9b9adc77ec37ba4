/*
 * Keeps one reference grid's layout in a settings object: content scale, HTML zoom percent, and
 * column widths keyed by header text. The Load methods replace invalid stored values with
 * defaults, and the Apply methods push the stored values onto a grid. TrySave captures the grid's
 * current widths and compares all three values with tolerances. It overwrites them together only
 * when at least one differs, and returns whether the settings changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Fast.Grid;
using Valrebex.Core.Configuration.Settings;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>Loads and saves Data and Names tab layout on <see cref="SpreadDesignerReferenceTabSettings"/>.</summary>
internal sealed class SpreadDesignerReferenceTabPersistence
{
	private readonly SpreadDesignerReferenceTabSettings _settings;

	internal SpreadDesignerReferenceTabPersistence( SpreadDesignerReferenceTabSettings settings )
	{
		_settings = settings;
	} /* SpreadDesignerReferenceTabPersistence */

	internal double LoadContentScale()
	{
		// The negated comparison also maps NaN to 1; 0 or -1 likewise load as 1.
		return !( _settings.GridContentScale > 0 )
			? 1d
			: _settings.GridContentScale;
	} /* LoadContentScale */

	internal double LoadHtmlZoomPercent()
	{
		double htmlZoom = _settings.HtmlZoomPercent;
		// Values outside 50–300 fall back to 100; for example, 25 loads as 100.
		return htmlZoom >= 50d && htmlZoom <= 300d ? htmlZoom : 100d;
	} /* LoadHtmlZoomPercent */

	internal void ApplyFieldWidths( GridControl grid )
	{
		for ( int c = 0; c < grid.Model.ColumnCount; c++ )
		{
			string? name = grid.Model.Columns[c].GridHeader;
			// Columns are matched by header text; a column with no header, no stored width, or a
			// stored width of 0 or less keeps its current width.
			if ( !string.IsNullOrEmpty( name ) && _settings.FieldWidths.TryGetValue( name!, out double width ) && width > 0 )
			{
				grid.Model.Columns[c].Width = width;
			}
		}
	} /* ApplyFieldWidths */

	internal void ApplyContentScale( GridControl grid )
	{
		double scale = LoadContentScale();
		// A scale within 0.001 of 1 leaves any existing LayoutTransform untouched rather than
		// resetting it.
		if ( Math.Abs( scale - 1d ) < 0.001 )
		{
			return;
		}

		grid.LayoutTransform = new ScaleTransform( scale, scale );
	} /* ApplyContentScale */

	internal bool TrySave( GridControl grid, double htmlZoomPercent, double contentScale = 1d )
	{
		Dictionary<string, double> fieldWidths = CaptureFieldWidths( grid );
		// Tolerances are 0.001 for scale and 0.5 for zoom and widths; for example, stored zoom 100
		// against 100.3 counts as unchanged.
		bool contentScaleChanged = !( Math.Abs( _settings.GridContentScale - contentScale ) < 0.001 );
		bool htmlChanged = !( Math.Abs( _settings.HtmlZoomPercent - htmlZoomPercent ) < 0.5 );
		bool widthsChanged = !FieldWidthsEqual( _settings.FieldWidths, fieldWidths );
		if ( !contentScaleChanged && !htmlChanged && !widthsChanged )
		{
			return false;
		}

		_settings.GridContentScale = contentScale;
		_settings.HtmlZoomPercent = htmlZoomPercent;
		_settings.FieldWidths = fieldWidths;
		return true;
	} /* TrySave */

	private static Dictionary<string, double> CaptureFieldWidths( GridControl grid )
	{
		// Keys ignore case, so headers differing only by case share one entry, and the last column
		// wins; a column with no width is recorded as 100.
		Dictionary<string, double> result = new( StringComparer.OrdinalIgnoreCase );
		for ( int c = 0; c < grid.Model.ColumnCount; c++ )
		{
			string? name = grid.Model.Columns[c].GridHeader;
			if ( !string.IsNullOrEmpty( name ) )
			{
				result[ name! ] = grid.Model.Columns[c].Width ?? 100d;
			}
		}

		return result;
	} /* CaptureFieldWidths */

	private static bool FieldWidthsEqual( IReadOnlyDictionary<string, double> left, IReadOnlyDictionary<string, double> right )
	{
		if ( left.Count != right.Count )
		{
			return false;
		}

		foreach ( KeyValuePair<string, double> pair in left )
		{
			// With equal counts, every left key must exist in right within 0.5; the lookup uses
			// right's own comparer.
			if ( !right.TryGetValue( pair.Key, out double width ) || Math.Abs( pair.Value - width ) > 0.5 )
			{
				return false;
			}
		}

		return true;
	} /* FieldWidthsEqual */
} /* SpreadDesignerReferenceTabPersistence */
