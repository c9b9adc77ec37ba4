/*
 * Builds the shared pieces behind the report designer's reference panels. The three Create…Panel
 * methods only forward to their own panel classes. The rest sets up read-only catalog grids and a
 * Find box that filters them. CreateFindPanel treats visibleRows as the list bound to the grid: on
 * each text change or Enter it clears that list, refills it from allRows and rebinds through
 * BindRows. The selection helpers convert between view rows and model rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fast.Grid;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Shared helpers for the reference panels (data, names, functions) of the report designer,
/// including the Find panel used by the catalog grids.
/// </summary>
internal static class SpreadDesignerReferencePanel
{
	internal static System.Windows.UIElement CreateBuiltInFunctionsPanel( GrapeCity.Wpf.SpreadSheet.BelnoRex spread )
	{
		return SpreadDesignerGenFuncPanel.Create( spread );
	} /* CreateBuiltInFunctionsPanel */

	internal static System.Windows.UIElement CreateValrebexFunctionsPanel()
	{
		return SpreadDesignerValrebexFuncPanel.Create();
	} /* CreateValrebexFunctionsPanel */

	internal static UIElement CreateNamesPanel( GrapeCity.Wpf.SpreadSheet.BelnoRex spread )
	{
		return SpreadDesignerNamesPanel.Create( spread );
	} /* CreateNamesPanel */

	/// <summary>
	/// A null or empty value never matches, while an empty query matches any non-empty value; for
	/// example ContainsText("SUM", "su") is true because the comparison ignores case.
	/// </summary>
	internal static bool ContainsText( string? value, string query )
	{
		return !string.IsNullOrEmpty( value )
			&& value!.Contains( query, StringComparison.OrdinalIgnoreCase );
	} /* ContainsText */

	internal static GridControl CreateReferenceGrid()
	{
		// Services are initialized on every call, before the grid is constructed and attached, and
		// the theme is pinned last.
		FastAppServices.Initialize();
		GridControl grid = new() { AllowUiZoom = false };
		FastAppServices.Attach( grid );
		SpreadDesignerTheme.PinGrid( grid );
		return grid;
	} /* CreateReferenceGrid */

	internal static void BindRows<T>(
		GridControl grid,
		IList<T> rows,
		IReadOnlyList<FastColumnDefinition> catalog )
	{
		FastGridBinder.BindRows( grid, rows, catalog );
		// The theme is pinned again after every bind, not only when the grid is created.
		SpreadDesignerTheme.PinGrid( grid );
	} /* BindRows */

	/// <summary>Creates a read-only text column backed by a row getter.</summary>
	internal static FastColumnDefinition Col(
		string source,
		string property,
		string header,
		double width,
		Func<object?, object?> getter,
		string? title = null,
		string? tooltip = null )
	{
		// Title falls back to the humanized property name, and Tooltip falls back to title and
		// then header; every column is read-only and typed as string whatever the getter returns.
		return new FastColumnDefinition
		{
			Key = new FastFieldKey( source, property ),
			Title = title ?? Fast.Caption.Humanize( property ),
			Header = header,
			Tooltip = tooltip ?? title ?? header,
			Width = width,
			IsReadOnly = true,
			ValueType = typeof( string ),
			Getter = getter
		};
	} /* Col */

	internal static int GetSelectedRowIndex( GridControl grid )
	{
		// A negative current row means no cell is current; any other value is mapped from the view
		// position to the model row index.
		int viewRow = grid.Selection.Current.Row;
		if ( viewRow < 0 )
		{
			return -1;
		}

		return grid.Model.ViewToModelRow( viewRow );
	} /* GetSelectedRowIndex */

	internal static int GetSelectedColumnIndex( GridControl grid )
	{
		// Unlike the row, the column index is returned as the view reports it, with no
		// view-to-model mapping.
		return grid.Selection.Current.Column;
	} /* GetSelectedColumnIndex */

	/// <summary>Selects a row on <see cref="FastGridRowMap"/> so rebind does not wipe the selection.</summary>
	internal static void SelectRow( GridControl grid, int modelRowIndex, int columnIndex = 0 )
	{
		// An out-of-range row is ignored silently, without an exception.
		if ( modelRowIndex < 0 || modelRowIndex >= grid.Model.RowCount )
		{
			return;
		}

		// The column is clamped into range; for example, 7 with 3 columns becomes 2, and with no
		// columns maxColumn stays 0, so 0 is used.
		int maxColumn = Math.Max( 0, grid.Model.ColumnCount - 1 );
		int safeColumn = Math.Clamp( columnIndex, 0, maxColumn );
		FastGridRowMap.SetCurrentModelRow( grid, modelRowIndex, safeColumn );
	} /* SelectRow */

	/// <summary>
	/// visibleRows is cleared and refilled here, so it must be the list bound to the grid and must
	/// differ from allRows; otherwise clearing it would also empty the source.
	/// </summary>
	internal static System.Windows.UIElement CreateFindPanel<T>(
		GridControl grid,
		IList<T> visibleRows,
		IReadOnlyList<FastColumnDefinition> catalog,
		System.Windows.UIElement mainContent,
		IReadOnlyList<T> allRows,
		Func<T, string, bool> matches,
		Action? afterFilterApplied = null,
		SpreadDesignerReferenceListNavigation? listNavigation = null,
		Action? navigateBack = null,
		Action? navigateForward = null ) where T : class
	{
		TextBox findBox = new()
		{
			MinHeight = 22
		};

		Button clearButton = new()
		{
			MinHeight = 22,
			MinWidth = 22,
			Padding = new System.Windows.Thickness( 3, 1, 3, 1 ),
			Background = System.Windows.Media.Brushes.Transparent,
			BorderThickness = new System.Windows.Thickness( 0 ),
			ToolTip = "Clear",
			VerticalAlignment = System.Windows.VerticalAlignment.Center,
			Margin = new System.Windows.Thickness( 4, 0, 0, 0 ),
			Content = new System.Windows.Controls.TextBlock
			{
				Text = "\uE894",
				FontFamily = new System.Windows.Media.FontFamily( "Segoe Fluent Icons, Segoe MDL2 Assets" ),
				FontSize = 13,
				VerticalAlignment = System.Windows.VerticalAlignment.Center
			}
		};

		void ApplyFilter()
		{
			// The query is trimmed before matching, so "  sum " filters as "sum", and
			// whitespace-only text shows every row in allRows order.
			string query = findBox.Text?.Trim() ?? string.Empty;
			visibleRows.Clear();

			if ( string.IsNullOrEmpty( query ) )
			{
				foreach ( T row in allRows )
				{
					visibleRows.Add( row );
				}
			}
			else
			{
				foreach ( T row in allRows.Where( r => matches( r, query ) ) )
				{
					visibleRows.Add( row );
				}
			}

			BindRows( grid, visibleRows, catalog );
			afterFilterApplied?.Invoke();
		}

		void UpdateClearButton()
		{
			// The button tracks the raw text, so whitespace-only input enables Clear even though
			// the filter then shows all rows.
			clearButton.IsEnabled = !string.IsNullOrEmpty( findBox.Text );
		}

		findBox.TextChanged += ( _, _ ) =>
		{
			UpdateClearButton();
			// Every keystroke refilters; Enter below refilters again without a text change and is
			// marked handled.
			ApplyFilter();
		};
		findBox.KeyDown += ( _, e ) =>
		{
			if ( e.Key == System.Windows.Input.Key.Enter )
			{
				ApplyFilter();
				e.Handled = true;
			}
		};

		clearButton.Click += ( _, _ ) =>
		{
			// Clearing fires TextChanged, which refilters to all rows and disables the button;
			// focus then returns to the box.
			findBox.Clear();
			findBox.Focus();
		};

		DockPanel findRow = new()
		{
			LastChildFill = true,
			Margin = new Thickness( 0, 0, 0, 4 )
		};
		findRow.Children.Add( new TextBlock
		{
			Text = "Find:",
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness( 0, 0, 6, 0 )
		} );
		DockPanel.SetDock( findRow.Children[ 0 ], Dock.Left );

		// Navigation is wired only when all three arguments are supplied; otherwise the row has no
		// navigation buttons.
		if ( listNavigation is not null && navigateBack is not null && navigateForward is not null )
		{
			SpreadDesignerReferenceListChrome.AddNavigationButtons( findRow, listNavigation, navigateBack, navigateForward );
			SpreadDesignerReferenceListChrome.AttachGridNavigation( grid, listNavigation, navigateBack, navigateForward );
		}

		// The clear button docks right, and findBox is added last so that LastChildFill gives it
		// the remaining width.
		findRow.Children.Add( clearButton );
		DockPanel.SetDock( clearButton, Dock.Right );
		findRow.Children.Add( findBox );

		DockPanel panel = new()
		{
			Margin = new Thickness( 4 )
		};
		// findRow docks on top and mainContent, added last, fills the rest of the panel.
		DockPanel.SetDock( findRow, Dock.Top );
		panel.Children.Add( findRow );
		panel.Children.Add( mainContent );

		// The initial pass fills visibleRows and binds the grid before the panel is returned.
		ApplyFilter();
		UpdateClearButton();

		return panel;
	} /* CreateFindPanel */
} /* SpreadDesignerReferencePanel */
