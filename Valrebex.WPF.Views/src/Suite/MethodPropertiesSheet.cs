/*
 * Fills a two-column grid as a vertical property sheet for a single MethodPropertiesAdapter.
 * BuildRows returns an ordered list of category headers and property rows, and Bind sizes the grid
 * to that list. Column 0 holds the titles, and column 1 binds each row to an adapter property
 * through the "Settings" data source at index 0. A null adapter resets the grid's column structure
 * instead of building rows.
 */
using System.Collections.Generic;
using Fast;
using Fast.Grid;
using Fast.Model;
using Valrebex.Core.Configuration;
using Valrebex.Core.MethodMatching;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views.Suite;

/// <summary>Vertical property sheet for method settings (rows = properties).</summary>
internal static class MethodPropertiesSheet
{
	public static void Bind(GridControl grid, MethodPropertiesAdapter? adapter)
	{
		// Attach runs even when the adapter is null.
		FastAppServices.Attach(grid);
		if (adapter is null)
		{
			grid.Batch(g => g.Model.ResetColumnStructure(0, 2));
			return;
		}

		List<SheetRow> rows = BuildRows();
		grid.Batch(g =>
		{
			// The adapter is wrapped in a one-element array, which is why every binding uses index
			// 0. Sorting is off and the title column is fixed, so grid row i keeps matching
			// rows[i].
			g.Data(new Dictionary<string, object?>
				{
					["Settings"] = new MethodPropertiesAdapter[] { adapter },
				})
				.Dimensions(rows.Count, 2)
				.Options(cfg => cfg.FixedColumns(1).AllowSort(false))
				.Column(0, c => c
					.Key("Property")
					.Caption("Property", "Prop", "Setting name")
					.Width(240)
					.ReadOnly(true)
					.Style(s => s.Bold().Alignment(HAlign.Left)))
				.Column(1, c => c
					.Key("Value")
					.Caption("Value", "Value", "Setting value")
					.RelativeWidth(1, 140));

			for (int i = 0; i < rows.Count; i++)
			{
				SheetRow row = rows[i];
				// A category row shows its name in column 0 and an empty read-only value cell,
				// merged across both columns.
				if (row.Category is not null)
				{
					g.Cell(i, 0, c => c
						.Value(row.Category)
						.ReadOnly(true)
						.Style(s => s.Bold()));
					g.Cell(i, 1, c => c.Value(string.Empty).ReadOnly(true));
					g.Merge(i, 0, 1, 2);
					continue;
				}

				g.Cell(i, 0, c => c.Value(row.Title).ReadOnly(true));
				// Read-only rows are bound without a dropdown list or a format.
				if (row.ReadOnly)
				{
					g.Cell(i, 1, c => c
						.Bind("Settings", 0, row.Property)
						.ReadOnly(true));
				}
				else
				{
					g.Cell(i, 1, c =>
					{
						c.Bind("Settings", 0, row.Property);
						// A source list turns the value cell into a choice list, as for the area
						// threshold dose.
						if (row.SourceList is not null)
							c.SourceList(row.SourceList);
					});
					// The format is applied to the whole row style, and only on editable rows.
					if (row.Format is not null)
						g.Row(i, rb => rb.Style(s => s.Format(row.Format!)));
				}
			}
		});
	}

	/// <summary>
	/// List order defines row order and indexes in Bind, so inserting an entry shifts every row
	/// after it.
	/// </summary>
	private static List<SheetRow> BuildRows()
	{
		return
		[
			Cat("Identity"),
			Prop("Name", nameof(MethodPropertiesAdapter.Name), ReadOnly: true),
			Prop("Method file", nameof(MethodPropertiesAdapter.PathAndName), ReadOnly: true),
			Prop("Provider", nameof(MethodPropertiesAdapter.MethodProvider), ReadOnly: true),
			Cat("Calibration"),
			Prop("Calibration mode", nameof(MethodPropertiesAdapter.CalibrationMode)),
			Prop(
				"Borrow from adjacent bracket",
				nameof(MethodPropertiesAdapter.BorrowFromAdjacentBracket)),
			Cat("Identification"),
			Prop(
				"Area threshold %",
				nameof(MethodPropertiesAdapter.AreaThresholdPercent),
				Format: AppSettings.ResolveFormatSpecifier("QualifierPercent")),
			Prop(
				"Area threshold dose",
				nameof(MethodPropertiesAdapter.AreaThresholdDose),
				SourceList: MethodDropdownSourceLists.AreaThresholdDoseChoices()),
			Prop(
				"Q-value confirmation",
				nameof(MethodPropertiesAdapter.QValueConfirmationThreshold),
				Format: AppSettings.ResolveFormatSpecifier("QualifierPercent")),
			Cat("Results"),
			Prop(
				MethodParameterCatalog.GetDefinition("UseResultConcentrationMax").Title,
				nameof(MethodPropertiesAdapter.UseResultConcentrationMax)),
			Prop(
				MethodParameterCatalog.GetDefinition("ResultConcentrationMax").Title,
				nameof(MethodPropertiesAdapter.ResultConcentrationMax),
				Format: AppSettings.ResolveFormatSpecifier("Concentration")),
			Cat("Signals"),
			Prop(
				MethodParameterCatalog.GetDefinition("UseChannelCollisionEnergy").Title,
				nameof(MethodPropertiesAdapter.UseChannelCollisionEnergy)),
			Prop(
				MethodParameterCatalog.GetDefinition("UseChannelFragmentorVoltage").Title,
				nameof(MethodPropertiesAdapter.UseChannelFragmentorVoltage)),
		];
	}

	/// <summary>
	/// A header has a Category, an empty Title and no Property.
	/// </summary>
	private static SheetRow Cat(string name)
	{
		return new SheetRow(name, "", null);
	}

	private static SheetRow Prop(string title, string property, bool ReadOnly = false, string? Format = null, IReadOnlyList<object>? SourceList = null)
	{
		return new SheetRow(null, title, property, ReadOnly, Format, SourceList);
	}

	/// <summary>
	/// A non-null Category marks a header row; Bind checks it before any other field.
	/// </summary>
	private readonly record struct SheetRow(
		string? Category,
		string Title,
		string? Property,
		bool ReadOnly = false,
		string? Format = null,
		IReadOnlyList<object>? SourceList = null);
}
