/*
 * Gathers distinct colors from item color settings, from the global and batch dose, bracket and
 * sample-type maps, from batch sample types, and from JSON layout files under the active grid
 * root. Every source feeds the local Add function. Add drops text that fails to parse and keeps
 * only the first entry for each ARGB value, so the earliest source keeps the label of a shared
 * color. The result is sorted by display text and then by source, ignoring case.
 */
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using Valrebex.Core.Configuration;
using Valrebex.Core.Configuration.Settings;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Enumerates all distinct colors currently used in settings, the open batch and saved grid layouts.
/// </summary>
internal static partial class ValrebexUsedColorCollector
{
	/// <summary>
	/// Captures the still-escaped string value of any ForegroundColor, BackgroundColor or Color
	/// JSON property, allowing backslash escapes inside the quotes.
	/// </summary>
	[GeneratedRegex("\"(?:ForegroundColor|BackgroundColor|Color)\"\\s*:\\s*\"([^\"\\\\]*(?:\\\\.[^\"\\\\]*)*)\"", RegexOptions.Compiled)]
	private static partial Regex LayoutColorPropertyRegex();

	public static IReadOnlyList<ValrebexUsedColorEntry> Collect()
	{
		var results = new List<ValrebexUsedColorEntry>();
		// This set is keyed by packed ARGB, so different texts for the same color collapse into
		// one entry.
		var seen = new HashSet<int>();

		void Add(string? text, string source)
		{
			if (!ValrebexColorFormatter.TryParse(text, out var color))
			{
				return;
			}

			var argb = ToArgb(color);
			if (!seen.Add(argb))
			{
				return;
			}

			results.Add(new ValrebexUsedColorEntry(color, source, ValrebexColorFormatter.Format(color)));
		}

		// The call order decides which source label a duplicate color keeps: settings first, then
		// the batch maps, then sample types, and layouts last.
		CollectSettingsColors(Add);
		CollectMapColors(AppSettings.Settings?.GlobalDoseColorMap, "Settings dose map", Add);
		CollectMapColors(AppSettings.Settings?.GlobalBracketColorMap, "Settings bracket map", Add);
		CollectMapColors(AppSettings.Settings?.GlobalSampleTypeColorMap, "Settings sample-type map", Add);

		var batch = ApplicationContext.Batch;
		var info = batch?.BatchInfo?.Values;
		if (info is not null)
		{
			CollectMapColors(info.DoseColorMap, "Batch dose map", Add);
			CollectMapColors(info.BracketColorMap, "Batch bracket map", Add);
			CollectMapColors(info.SampleTypeColorMap, "Batch sample-type map", Add);
		}

		if (batch?.SampleTypes is { } sampleTypes)
		{
			foreach (MethodSampleType sampleType in sampleTypes)
			{
				if (sampleType is null)
				{
					continue;
				}

				var label = string.IsNullOrWhiteSpace(sampleType.Name) ? "Sample type" : sampleType.Name;
				Add(sampleType.Color, $"Method sample type: {label}");
			}
		}

		CollectLayoutJsonColors(Add);

		return results
			.OrderBy(e => e.DisplayText, StringComparer.OrdinalIgnoreCase)
			.ThenBy(e => e.Source, StringComparer.OrdinalIgnoreCase)
			.ToList();
	}

	private static void CollectSettingsColors(Action<string?, string> add)
	{
		// Falls back to a new ItemColorSettings when settings are absent, so its property values
		// are still listed.
		var settings = AppSettings.Settings?.ItemColors ?? new ItemColorSettings();
		foreach (var prop in typeof(ItemColorSettings).GetProperties())
		{
			if (prop.PropertyType != typeof(System.Drawing.Color))
			{
				continue;
			}

			if (!prop.CanRead)
			{
				continue;
			}

			if (prop.GetValue(settings) is not System.Drawing.Color drawingColor)
			{
				continue;
			}

			// The value is converted to a WPF color and formatted, so Add reparses it through the
			// same formatter as the text sources.
			var color = System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
			add.Invoke(ValrebexColorFormatter.Format(color), $"Settings: {prop.Name}");
		}
	}

	private static void CollectMapColors(IDictionary<string, string>? map, string sourcePrefix, Action<string?, string> add)
	{
		if (map is null)
		{
			return;
		}

		foreach (var (key, value) in map)
		{
			add.Invoke(value, $"{sourcePrefix}: {key}");
		}
	}

	private static void CollectLayoutJsonColors(Action<string?, string> add)
	{
		try
		{
			var gridRoot = WorkspaceLayoutPaths.ActiveGridRoot;
			if (!Directory.Exists(gridRoot))
			{
				return;
			}

			foreach (var file in Directory.EnumerateFiles(gridRoot, "*.json", SearchOption.AllDirectories))
			{
				string json;
				try
				{
					json = File.ReadAllText(file);
				}
				catch
				{
					// An unreadable file is skipped and the scan goes on with the next file.
					continue;
				}

				var name = Path.GetFileNameWithoutExtension(file);
				foreach (Match match in LayoutColorPropertyRegex().Matches(json))
				{
					if (!match.Success)
					{
						continue;
					}

					var raw = match.Groups[1].Value;
					// Wrapping the raw capture in quotes and deserializing it decodes its JSON
					// escape sequences into plain text.
					var unescaped = JsonSerializer.Deserialize<string>($"\"{raw}\"");
					add.Invoke(unescaped, $"Layout: {name}");
				}
			}
		}
		catch
		{
			// ignore layout scan failures
		}
	}

	/// <summary>
	/// Packs the channels as AARRGGBB. For example, A=255, R=1, G=2, B=3 gives 0xFF010203, which is
	/// a negative int but still unique per color.
	/// </summary>
	private static int ToArgb(System.Windows.Media.Color color)
		=> (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
}
