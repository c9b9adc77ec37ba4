using System;
using System.Net;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Valrebex.WPF.Views.Utilities;
using Valrebex.WPF.Views.Suite;
using WpfApplication = System.Windows.Application;

namespace Valrebex.WPF.Views.Report.Designer
{
	internal static class SpreadDesignerReferenceHtml
	{
		internal const int LogicalBodyFontSizePx = 12;

		/// <summary>
		/// Body font size for the WebView2 HTML argument panel.
		/// Windows reads the reference HTML with a zoom derived from the visual DPI (1.2 at 120% Windows scaling),
		/// which makes fixed <c>font-size:12px</c> read larger than WPF controls (Segoe UI 9–10pt in DIW).
		/// We scale the logical size so the effective on-screen size matches ~12 DIW.
		/// </summary>
		internal static int ResolveBodyFontSizePx(Visual visual = null)
		{
			return ResolveBodyFontSizePx(ResolveDpiScale(visual));
		}

		internal static int ResolveBodyFontSizePx(double dpiScale)
		{
			double scale = dpiScale > 0 ? dpiScale : 1.0;
			int px = (int)Math.Round(LogicalBodyFontSizePx * scale);
			return Math.Clamp(px, 11, 36);
		}

		/// <summary>
		/// Effective WebView2/Chromium HTML zoom for reference panels: app zoom (Ctrl+wheel) times user HTML zoom (View ▾).
		/// </summary>
		internal static double ResolveEffectiveHtmlZoomPercent(double userHtmlZoomPercent)
		{
			double appZoom = 1.0;
			try
			{
				FastAppServices.Initialize();
				appZoom = Math.Max(0.5, FastAppServices.Zoom.Value);
			}
			catch
			{
				// Host without FAST services yet — fall back to user percent only.
			}

			return Math.Clamp(userHtmlZoomPercent * appZoom, 50, 600);
		}

		internal static double ResolveDpiScale(Visual visual)
		{
			if (TryGetPixelsPerDip(visual != null ? Window.GetWindow(visual) : null, out double windowDpi))
			{
				return windowDpi;
			}

			Window main = WpfApplication.Current?.MainWindow;
			if (main != null && TryGetPixelsPerDip(main, out double mainDpi))
			{
				return mainDpi;
			}

			return Math.Max(0.5, ReadSystemDpiScale());
		}

		private static double ReadSystemDpiScale()
		{
			try
			{
				using HwndSource source = new HwndSource(default(HwndSourceParameters));
				double scale = source.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
				return scale > 0 ? scale : 1.0;
			}
			catch
			{
				return 1.0;
			}
		}

		private static bool TryGetPixelsPerDip(Visual visual, out double pixelsPerDip)
		{
			pixelsPerDip = 1.0;
			if (visual == null)
			{
				return false;
			}

			try
			{
				DpiScale dpi = VisualTreeHelper.GetDpi(visual);
				pixelsPerDip = dpi.PixelsPerDip;
				return pixelsPerDip > 0;
			}
			catch
			{
				return false;
			}
		}

		internal static string WrapDocument(
			string bodyHtml,
			Visual visual = null,
			string emptyMessage = "Select an item above.",
			int? fontSizePx = null)
		{
			string inner = string.IsNullOrEmpty(bodyHtml)
				? "<p><i>" + WebUtility.HtmlEncode(T("Help.SelectItem", emptyMessage)) + "</i></p>"
				: LocalizeHelpHtml(bodyHtml);
			int effectiveFontSize = Math.Clamp(
				fontSizePx ?? ResolveBodyFontSizePx(visual),
				11,
				36);
			return
				"<!DOCTYPE html>\n" +
				"<html>\n<head>\n<meta charset=\"utf-8\" />\n" +
				"<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n" +
				"<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\" />\n" +
				"<meta name=\"color-scheme\" content=\"light\" />\n" +
				"<style>\n" +
				"html { color-scheme: light; }\n" +
				$"body {{\n  font-family: Segoe UI, sans-serif;\n  font-size: {effectiveFontSize}px;\n  margin: 8px;\n  background: {"#ffffff"};\n  color: {"#1e1e1e"};\n}}\n" +
				"p, td, th, li, div {\n  font-size: 1em;\n}\n" +
				"h1 { font-size: 1.25em; margin: 0 0 0.4em 0; }\n" +
				"h2 { font-size: 1.15em; margin: 0.8em 0 0.35em 0; }\n" +
				"h3 { font-size: 1.05em; margin: 0.7em 0 0.3em 0; }\n" +
				$"a {{ color: {"#0066cc"}; }}\n" +
				$"table {{ border-collapse: collapse; }}\n" +
				$"th, td {{ border: 1px solid {"#ccc"}; padding: 4px 8px; }}\n" +
				"code { font-family: Consolas, monospace; }\n" +
				"</style>\n</head>\n<body>" + inner + "</body>\n</html>";
		}

		internal static void SubscribeLanguageChanged(FrameworkElement lifetime, Action refreshHelp)
		{
			try
			{
				FastAppServices.Initialize();
				Action onLanguageChanged = () =>
					lifetime.Dispatcher.BeginInvoke(new Action(refreshHelp));
				FastAppServices.Languages.LanguageChanged += onLanguageChanged;
				lifetime.Unloaded += (_, _) =>
				{
					if (FastAppServices.IsInitialized)
					{
						FastAppServices.Languages.LanguageChanged -= onLanguageChanged;
					}
				};
			}
			catch
			{
				// Design-time.
			}
		}

		/// <summary>
		/// Translates English headings, labels, and notes in GrapeCity help HTML.
		/// </summary>
		internal static string LocalizeHelpHtml(string html)
		{
			return LocalizeHelpHtml(html, T);
		}

		internal static string LocalizeHelpHtml(string html, Func<string, string, string> translate)
		{
			if (string.IsNullOrEmpty(html))
			{
				return html;
			}

			html = ReplaceHeadings(html, translate);
			html = ReplaceStrong(html, "Argument", translate("Help.Argument", "Argument"));
			html = ReplaceStrong(html, "Description", translate("Help.Description", "Description"));
			html = ReplaceStrong(html, "Property", translate("Help.Property", "Property"));
			html = ReplaceStrong(html, "Role", translate("Help.Role", "Role"));
			html = ReplaceStrong(html, "Note", translate("Help.Note", "Note"));

			html = ReplacePhrase(html, "This function has these arguments:", translate("Help.HasTheseArguments", "This function has these arguments:"));
			html = ReplacePhrase(html, "The function has the following arguments:", translate("Help.HasTheFollowingArguments", "The function has the following arguments:"));
			html = ReplacePhrase(html, "The function provides the following arguments:", translate("Help.ProvidesTheFollowingArguments", "The function provides the following arguments:"));
			html = ReplacePhrase(html, "gives the result", translate("Help.GivesTheResult", "gives the result"));
			string optional = translate("Help.Optional", "Optional");
			html = ReplacePhrase(html, "[Optional]", "[" + optional + "]");
			html = ReplacePhrase(html, "(Optional)", "(" + optional + ")");
			html = ReplacePhrase(html, "<p>Related: ", "<p>" + translate("Help.Related", "Related") + ": ");
			string insertHint = translate(
				"Help.Names.InsertHint",
				"Double-click or press Enter in the Names list to insert the property. Click the Source column first if the formula needs the Source.Property prefix.");
			insertHint = insertHint.Replace("Source.Property", "<code>Source.Property</code>", StringComparison.Ordinal);
			html = html.Replace(
				"Double-click or press Enter in the Names list to insert the property. Click the Source column first if the formula needs the <code>Source.Property</code> prefix.",
				insertHint);
			string compoundTemplate = translate(
				"Help.Names.InsertHintCompound",
				"Double-click or press Enter in the Names list to insert the property. Use {0} around the path.");
			html = Regex.Replace(
				html,
				@"Double-click or press Enter in the Names list to insert the property\. Use (.*?) around the path\.",
				match => string.Format(
					System.Globalization.CultureInfo.InvariantCulture,
					compoundTemplate,
					match.Groups[1].Value));
			return html;
		}

		private static string T(string key, string fallback)
		{
			try
			{
				return DialogChrome.T(key, fallback);
			}
			catch
			{
				return fallback;
			}
		}

		private static string ReplaceHeadings(string html, Func<string, string, string> translate)
		{
			Dictionary<string, string> map =
				new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach ((string english, string key) in HelpHeadings)
			{
				map[english] = translate(key, english);
			}

			return Regex.Replace(
				html,
				@"<(?<tag>h[1-6])(?<attrs>[^>]*)>(?:\s*<em>)?\s*(?<text>Data Types|See Also|Arguments|Examples|Example|Syntax|Remarks|Usage|Related|Note)\s*(?:</em>\s*)?</\k<tag>>",
				match =>
				{
					string label = match.Groups["text"].Value;
					if (!map.TryGetValue(label, out string translated))
					{
						return match.Value;
					}

					return $"<{match.Groups["tag"].Value}{match.Groups["attrs"].Value}>" +
						WebUtility.HtmlEncode(translated) +
						$"</{match.Groups["tag"].Value}>";
				},
				RegexOptions.IgnoreCase);
		}

		private static string ReplaceStrong(string html, string english, string translated)
		{
			if (string.Equals(english, translated, StringComparison.Ordinal))
			{
				return html;
			}

			return Regex.Replace(
				html,
				@"<strong>\s*" + Regex.Escape(english) + @"\s*</strong>",
				"<strong>" + WebUtility.HtmlEncode(translated) + "</strong>",
				RegexOptions.IgnoreCase);
		}

		private static string ReplacePhrase(string html, string english, string translated)
		{
			if (string.Equals(english, translated, StringComparison.Ordinal))
			{
				return html;
			}

			return html.Replace(english, translated, StringComparison.Ordinal);
		}

		private static readonly (string Label, string Key)[] HelpHeadings =
		{
			("Data Types", "Help.DataTypes"),
			("See Also", "Help.SeeAlso"),
			("Arguments", "Help.Arguments"),
			("Examples", "Help.Examples"),
			("Example", "Help.Example"),
			("Syntax", "Help.Syntax"),
			("Remarks", "Help.Remarks"),
			("Usage", "Help.Usage"),
			("Related", "Help.Related"),
			("Note", "Help.Note"),
		};

		internal static UIElement CreatePersistentHorizontalSplit(
			UIElement top,
			UIElement bottom,
			Func<double> loadTopHeight,
			Action<double> saveTopHeight,
			double minTopHeight,
			double minBottomHeight)
		{
			System.Windows.Controls.RowDefinition listRow = new System.Windows.Controls.RowDefinition
			{
				Height = new GridLength(Math.Max(loadTopHeight(), minTopHeight)),
				MinHeight = minTopHeight,
			};
			System.Windows.Controls.RowDefinition browserRow = new System.Windows.Controls.RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star),
				MinHeight = minBottomHeight,
			};

			System.Windows.Controls.Grid layout = new System.Windows.Controls.Grid();
			layout.RowDefinitions.Add(listRow);
			layout.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
			{
				Height = new GridLength(5),
			});
			layout.RowDefinitions.Add(browserRow);

			System.Windows.Controls.Grid.SetRow(top, 0);
			layout.Children.Add(top);

			System.Windows.Controls.GridSplitter splitter = new System.Windows.Controls.GridSplitter
			{
				Height = 5,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
				VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
				Background = SystemColors.ControlDarkBrush,
				ShowsPreview = true,
				ResizeDirection = System.Windows.Controls.GridResizeDirection.Rows,
				ResizeBehavior = System.Windows.Controls.GridResizeBehavior.PreviousAndNext,
			};
			System.Windows.Controls.Grid.SetRow(splitter, 1);
			layout.Children.Add(splitter);

			System.Windows.Controls.Grid.SetRow(bottom, 2);
			layout.Children.Add(bottom);

			splitter.DragCompleted += (_, _) => saveTopHeight(listRow.ActualHeight);
			return layout;
		}

		internal static UIElement CreatePersistentHorizontalSplitWithSizedBottom(
			UIElement top,
			UIElement bottom,
			Func<double> loadBottomHeight,
			Action<double> saveBottomHeight,
			double minTopHeight,
			double minBottomHeight)
		{
			System.Windows.Controls.RowDefinition topRow = new System.Windows.Controls.RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star),
				MinHeight = minTopHeight,
			};
			System.Windows.Controls.RowDefinition bottomRow = new System.Windows.Controls.RowDefinition
			{
				Height = new GridLength(Math.Max(loadBottomHeight(), minBottomHeight)),
				MinHeight = minBottomHeight,
			};

			System.Windows.Controls.Grid layout = new System.Windows.Controls.Grid();
			layout.RowDefinitions.Add(topRow);
			layout.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
			{
				Height = new GridLength(5),
			});
			layout.RowDefinitions.Add(bottomRow);

			System.Windows.Controls.Grid.SetRow(top, 0);
			layout.Children.Add(top);

			System.Windows.Controls.GridSplitter splitter = new System.Windows.Controls.GridSplitter
			{
				Height = 5,
				HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
				VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
				Background = SystemColors.ControlDarkBrush,
				ShowsPreview = true,
				ResizeDirection = System.Windows.Controls.GridResizeDirection.Rows,
				ResizeBehavior = System.Windows.Controls.GridResizeBehavior.PreviousAndNext,
			};
			System.Windows.Controls.Grid.SetRow(splitter, 1);
			layout.Children.Add(splitter);

			System.Windows.Controls.Grid.SetRow(bottom, 2);
			layout.Children.Add(bottom);

			splitter.DragCompleted += (_, _) => saveBottomHeight(bottomRow.ActualHeight);
			return layout;
		}
	}
}
