/*
 * Turns spreadsheet fonts and drawing text documents into WPF FormattedText, and also supplies the
 * pen, alignment and base font size used to lay out that text. The document overloads build one
 * FormattedText for the whole string from a base font, then the private overlay walks paragraphs
 * and runs and calls ApplyTextFormat to set size, weight, style, brush, typeface and decorations
 * on each character range. Capitalization is applied to the string itself before the FormattedText
 * is built, because FormattedText can style ranges but cannot change characters. Point sizes
 * become WPF units through POINTS_TO_EM and are multiplied by the zoom scale.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GrapeCity.Drawing;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
	static class DrawingHelper
	{
		/// <summary>
		/// Converts points to WPF device-independent units (96 per inch over 72 points per inch),
		/// so 12pt becomes 16.
		/// </summary>
		internal const double POINTS_TO_EM = 4.0 / 3.0;

		/// <summary>
		/// Scale applied to the font size of small caps text.
		/// </summary>
		internal const double FONT_SMALL_CAPS_SCALE = 0.8d;

		/// <summary>
		/// Create formatted text without ImageCell concern.
		/// </summary>
		internal static FormattedText ToFormattedText( BelnoRex spread, string text, ref Spreadsheet.Font font, out Typeface typeface, double zoomScale = 1 )
		{
			// The stretch is always Normal; only the font's Italic and Bold flags reach the
			// typeface.
			typeface = new Typeface(
				 new FontFamily( font.Name ),
				 font.Italic ? FontStyles.Italic : FontStyles.Normal,
				 font.Bold ? FontWeights.Bold : FontWeights.Normal,
				 FontStretches.Normal );


			// Size is points times 4/3 times zoom: an 11pt font at zoom 1.5 gives 11 * 4/3 * 1.5 =
			// 22 units.
			FormattedText result = new FormattedText(
				text,
				spread.WorkbookInternal.WorkbookSet.Culture,
				FlowDirection.LeftToRight,
				typeface,
				font.Size * POINTS_TO_EM * zoomScale,
				System.Windows.Media.Brushes.Black,
				// Apposed to sheetview drawings. We must ensure the formatted text is drawing the same as viewport..
				spread == null ? 1 : VisualTreeHelper.GetDpi( spread ).PixelsPerDip
			);
			result.Trimming = TextTrimming.None;

			return result;
		}

		/// <summary>
		/// Create formatted text without ImageCell concern.
		/// </summary>
		static FormattedText ToFormattedText( BelnoRex spread, string text, GrapeCity.Drawing.TextFormat textFormat, out Typeface typeface, double zoomScale = 1 )
		{
			// The theme font output is discarded; only the resolved family name is used here.
			string renderFontName = textFormat.GetRenderFontName( (Workbook)spread.Workbook, out ThemeFont _ );
			typeface = new Typeface(
				 new FontFamily( renderFontName ),
				 textFormat.Italic ? FontStyles.Italic : FontStyles.Normal,
				 textFormat.Bold ? FontWeights.Bold : FontWeights.Normal,
				 FontStretches.Normal );

			// A format with no fill draws in black.
			System.Windows.Media.Brush fgBrush = textFormat.Fill == null ? System.Windows.Media.Brushes.Black :
				BrushToBrushConverter.GetBrush( spread, textFormat.Fill );

			// Small caps are drawn as uppercase text at 0.8 of the size: 10pt at zoom 1 gives
			// 13.33, then 10.67.
			double fontEmSize = textFormat.FontSize * POINTS_TO_EM * zoomScale;
			switch( textFormat.Capitalization )
			{
				case TextCaps.SmallCaps:
					fontEmSize *= FONT_SMALL_CAPS_SCALE;
					text = text.ToUpper( spread.WorkbookInternal.WorkbookSet.Culture );
					break;
				case TextCaps.AllCaps:
					text = text.ToUpper( spread.WorkbookInternal.WorkbookSet.Culture );
					break;
			}
			if( fontEmSize <= 0 )
			{
				// Out of memory exception if fontEmSize equals 0.
				fontEmSize = 1;
			}
			// The formatting mode is picked from the final size, after the small caps scale and
			// the minimum of 1.
			return new FormattedText(
				text,
				spread.WorkbookInternal.WorkbookSet.Culture,
				FlowDirection.LeftToRight,
				typeface,
				fontEmSize,
				fgBrush,
				null,
				GetTextFormattingMode( spread, fontEmSize ),
				spread == null ? 1 : VisualTreeHelper.GetDpi( spread ).PixelsPerDip
				);
		}

		/// <summary>
		/// Create formatted text.
		/// </summary>
		internal static FormattedText ToFormattedText( BelnoRex spread, TextDocument textDoc, ref Spreadsheet.Font baseFont, double zoomScale = 1 )
		{
			// An empty or null document text returns null, so callers must handle a missing
			// FormattedText.
			string text = textDoc.Text;
			if( string.IsNullOrEmpty( text ) )
			{
				return null;
			}

			// Builds the whole string with the base font first; the overlay call then changes only
			// the ranges that paragraphs and runs format.
			FormattedText fmtText = ToFormattedText( spread, text, ref baseFont, out Typeface defaultTypeface, zoomScale );
			return ToFormattedText( spread, textDoc, defaultTypeface, fmtText, zoomScale );
		}

		internal static FormattedText ToFormattedText( BelnoRex spread, TextDocument textDoc, TextFormat baseFont, double zoomScale = 1 )
		{
			string text = textDoc.Text;
			if( string.IsNullOrEmpty( text ) )
			{
				return null;
			}

			// A null base format means no document-wide capitalization.
			TextCaps defaultCapitalization = baseFont?.Capitalization ?? TextCaps.None;
			int paragraphCount = textDoc.ParagraphCount;
			// The string is rebuilt only when the base format or some paragraph or run asks for
			// caps; the check treats every value ordered at or above SmallCaps as caps.
			if( paragraphCount > 0 && ( defaultCapitalization >= TextCaps.SmallCaps || IsCapitalizationAvailable( textDoc ) ) )
			{
				// start holds the index just past the previous run or tail; a run that does not
				// begin there gets one '\n' in place of the gap, so "ab\0cd" with runs 0..1 and
				// 3..4 becomes "ab\ncd" and keeps its length.
				var start = 0;
				var culture = spread.WorkbookInternal.WorkbookSet.Culture;
				var builder = GrapeCity.CalcEngine.StringBuilderCache.Acquire();
				for( int i = 0; i < paragraphCount; i++ )
				{
					TextParagraph textParagraph = textDoc[i];
					TextFormat textFormat = textParagraph.DefaultFormat;
					// A paragraph with no format, or one marked NotSet, inherits the document
					// capitalization; runs inherit from the paragraph the same way.
					TextCaps paragraphCapitalization = textFormat == null || textFormat.Capitalization == TextCaps.NotSet ? defaultCapitalization : textFormat.Capitalization;
					for( int j = 0, runCount = textParagraph.TextRunCount; j < runCount; j++ )
					{
						textFormat = textParagraph.GetRun( j, out int runStart, out int runEnd );
						if( start != runStart )
						{
							builder.Append( '\n' );
						}
						// runEnd is inclusive, so the run covers runEnd - runStart + 1 characters.
						start = runEnd + 1;
						TextCaps runCapitalization = textFormat == null || textFormat.Capitalization == TextCaps.NotSet ? paragraphCapitalization : textFormat.Capitalization;
						switch( runCapitalization )
						{
							case TextCaps.SmallCaps:
							case TextCaps.AllCaps:
								builder.Append( text.Substring( runStart, runEnd - runStart + 1 ).ToUpper( culture ) );
								break;
							default:
								builder.Append( text, runStart, runEnd - runStart + 1 );
								break;
						}
					}
					// Text after the last run up to the paragraph end is copied with the last
					// run's capitalization.
					int paragraphEnd = textParagraph.Start + textParagraph.Length;
					// If the paragraph has no runs, textFormat here is still the paragraph
					// default, so the whole paragraph uses the paragraph capitalization.
					if( start < paragraphEnd )
					{
						TextCaps paragraphEndCapitalization = textFormat == null || textFormat.Capitalization == TextCaps.NotSet ? paragraphCapitalization : textFormat.Capitalization;
						switch( paragraphEndCapitalization )
						{
							case TextCaps.SmallCaps:
							case TextCaps.AllCaps:
								builder.Append( text.Substring( start, paragraphEnd - start ).ToUpper( culture ) );
								break;
							default:
								builder.Append( text, start, paragraphEnd - start );
								break;
						}
					}
				}
				// Returns the builder to the shared cache; it must not be touched after this call.
				text = GrapeCity.CalcEngine.StringBuilderCache.GetStringAndRelease( builder );
			}
			if( paragraphCount > 1 )
			{
				text = text.Replace( "\0", "\n" );  // TextWrapping.WrapWithOverflow does not work with placeholder characters.
			}

			FormattedText result;
			Typeface baseTypeface;
			// TextFormat.Empty counts as no base format; a single paragraph with runs and a
			// default format then uses that format as the base, and every other case falls back to
			// the workbook's Normal style font.
			if( baseFont is null || ReferenceEquals( baseFont, TextFormat.Empty ) )
			{
				if( paragraphCount == 1 )
				{
					TextParagraph tp = textDoc[0];
					if( tp.TextRunCount != 0 && tp.DefaultFormat != null )
					{
						result = ToFormattedText( spread, text, tp.DefaultFormat, out baseTypeface, zoomScale );
						return ToFormattedText( spread, textDoc, baseTypeface, result, zoomScale );
					}
				}

				Spreadsheet.Font normalFont = spread.WorkbookInternal.Styles.GetNormalStyleRef().Font;
				result = ToFormattedText( spread, text, ref normalFont, out baseTypeface, zoomScale );
			}
			else
			{
				result = ToFormattedText( spread, text, baseFont, out baseTypeface, zoomScale );
			}

			return ToFormattedText( spread, textDoc, baseTypeface, result, zoomScale );
		}

		/// <summary>
		/// Returns true at the first paragraph default or run that asks for caps, so the string is
		/// rebuilt only when needed.
		/// </summary>
		static bool IsCapitalizationAvailable( GrapeCity.Drawing.TextDocument textDoc )
		{
			for( int i = textDoc.ParagraphCount, j = 0; j < i; j++ )
			{
				TextParagraph textParagraph = textDoc[j];
				TextFormat textFormat = textParagraph.DefaultFormat;
				if( textFormat != null && textFormat.Capitalization >= TextCaps.SmallCaps )
				{
					return true;
				}
				for( int k = 0, runCount = textParagraph.TextRunCount; k < runCount; k++ )
				{
					textFormat = textParagraph.GetRun( k, out int start, out int end );
					if( textFormat != null && textFormat.Capitalization >= TextCaps.SmallCaps )
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The typeface a paragraph sets stays the default for its runs and for later paragraphs;
		/// it is only used as the fallback for double underline metrics.
		/// </summary>
		static FormattedText ToFormattedText( BelnoRex spread, TextDocument textDoc, Typeface defaultTypeface, FormattedText ft, double zoomScale = 1 )
		{
			int paragraphCount = textDoc.ParagraphCount;
			for( int i = 0; i < paragraphCount; i++ )
			{
				TextParagraph textParagraph = textDoc[i];
				if( textParagraph.DefaultFormat != null )
				{
					Typeface typeface = ApplyTextFormat( spread, ft, textParagraph.DefaultFormat, defaultTypeface, textParagraph.Start, textParagraph.Length, zoomScale );
					if( typeface != null )
					{
						defaultTypeface = typeface;
					}
				}

				int runCount = textParagraph.TextRunCount;
				if( runCount > 0 )
				{
					for( int j = 0; j < runCount; j++ )
					{
						TextFormat textRunFormat = textParagraph.GetRun( j, out int runStart, out int runEnd );

						// Ranges are formatted in order, so a run overrides its paragraph's
						// default on the characters they share.
						ApplyTextFormat( spread, ft, textRunFormat, defaultTypeface, runStart, runEnd - runStart + 1, zoomScale );
					}
				}
			}

			TextBodyProperties textBodyProperties = textDoc.BodyProperties;
			// Only Ellipsis overflow changes trimming; otherwise the trimming already set on ft
			// stays.
			if( textBodyProperties != null && textBodyProperties.HorizontalOverflow == TextOverflowType.Ellipsis )
			{
				ft.Trimming = TextTrimming.CharacterEllipsis;
			}

			return ft;
		}

		/// <summary>
		/// Applies one format to the range [start, start + count) and returns the typeface it set,
		/// or null when the format names no render font.
		/// </summary>
		static Typeface ApplyTextFormat( BelnoRex spread, FormattedText ft, TextFormat textFormat, Typeface defaultTypeface, int start, int count, double zoomScale = 1 )
		{
			string renderFontName = textFormat.GetRenderFontName( spread.WorkbookInternal, out ThemeFont themeFont );

			double fontEmSize = textFormat.FontSize;
			// A size of zero or less leaves the base size in place for this range.
			if( fontEmSize > 0 )
			{
				fontEmSize *= POINTS_TO_EM * zoomScale;
				if( textFormat.Capitalization == TextCaps.SmallCaps )
				{
					fontEmSize *= FONT_SMALL_CAPS_SCALE;
				}
				ft.SetFontSize( fontEmSize, start, count );
			}
			// Bold and italic are only ever switched on here; a format that is set to false leaves
			// the range as it was.
			if( textFormat.IsSet( FontAttributes.Bold ) && textFormat.Bold )
			{
				ft.SetFontWeight( FontWeights.Bold, start, count );
			}
			if( textFormat.IsSet( FontAttributes.Italic ) && textFormat.Italic )
			{
				ft.SetFontStyle( FontStyles.Italic, start, count );
			}
			var fgBrush = textFormat.Fill;
			if( fgBrush != null )
			{
				// A brush the converter cannot produce leaves the range's existing foreground.
				var brush = spread.SharedObjects.ShapeBrushConverter.ConvertCore( fgBrush );
				if( brush != null )
				{
					ft.SetForegroundBrush( brush, start, count );
				}
			}

			Typeface typeface;
			if( string.IsNullOrEmpty( renderFontName ) )
			{
				typeface = null;
			}
			else
			{
				typeface = new Typeface( new FontFamily( renderFontName ),
					textFormat.Italic ? FontStyles.Italic : FontStyles.Normal,
					textFormat.Bold ? FontWeights.Bold : FontWeights.Normal,
					FontStretches.Normal );
				// Changes the typeface of this range only.
				ft.SetFontTypeface( typeface, start, count );
			}

			if( textFormat.IsSet( FontAttributes.Underline ) )
			{
				var decorations = textFormat.Strike != TextStrike.NoStrike ? System.Windows.TextDecorations.Strikethrough : null;
				switch( textFormat.Underline )
				{
					case TextUnderline.NoUnderline:
						break;
					case TextUnderline.Double:
						// Double underline decorations come from the shared objects, keyed by the
						// typeface and the unscaled point size.
						var underlineDouble = spread.SharedObjects.GetUnderlineDouble( typeface ?? defaultTypeface, textFormat.FontSize );
						if( decorations != null )
						{
							// The static TextDecorations collections are frozen, so a copy is
							// needed before adding the underline.
							decorations = decorations.Clone();
							decorations.Add( underlineDouble );
						}
						else
						{
							decorations = underlineDouble;
						}
						ft.SetTextDecorations( decorations );
						break;
					default:
						if( decorations != null )
						{
							decorations = decorations.Clone();
							decorations.Add( System.Windows.TextDecorations.Underline );
						}
						else
						{
							decorations = System.Windows.TextDecorations.Underline;
						}
						ft.SetTextDecorations( decorations );
						break;
				}
			}

			return typeface;
		}

		/// <summary>
		/// Text under 9 units uses Display mode for on-screen sharpness; print view mode and larger
		/// text use Ideal. For example 6pt gives 8 units and Display mode, while 8pt gives 10.67
		/// units and Ideal mode.
		/// </summary>
		internal static TextFormattingMode GetTextFormattingMode( BelnoRex spread, double fontEmSize )
		{
			if( fontEmSize < 9 )
			{
				if( spread == null || spread.ViewMode != ViewMode.Print )
				{
					return TextFormattingMode.Display;
				}
			}
			return TextFormattingMode.Ideal;
		}

		/// <summary>
		/// Uses the size of the first paragraph's first run only if that run starts the paragraph,
		/// then the paragraph default, then the Normal style font; a 10pt result is returned as
		/// 13.33.
		/// </summary>
		internal static double GetFontSize( UI.WpfWorkbook workbook, TextDocument txBody )
		{
			int paragraphCount = txBody.ParagraphCount;
			if( paragraphCount == 0 )
			{
				Spreadsheet.Font normalFont = workbook.Styles.GetNormalStyleRef().Font;
				return normalFont.Size * POINTS_TO_EM;
			}

			var p = txBody[0];
			double fontSize;
			if( p.TextRunCount == 0 )
			{
				fontSize = p.DefaultFormat.FontSize;
				if( fontSize == 0 )
				{
					Spreadsheet.Font normalFont = workbook.Styles.GetNormalStyleRef().Font;
					fontSize = normalFont.Size;
				}
			}
			else
			{
				var f = p.GetRun( 0, out int start, out int _ );
				fontSize = 0;
				if( start == p.Start )
				{
					fontSize = f.FontSize;
				}
				if( fontSize <= 0 )
				{
					fontSize = p.DefaultFormat.FontSize;
					if( fontSize == 0 )
					{
						Spreadsheet.Font normalFont = workbook.Styles.GetNormalStyleRef().Font;
						fontSize = normalFont.Size;
					}
				}
			}
			return fontSize * POINTS_TO_EM;
		}
		/// <summary>
		/// HorizontalCenter on the body wins; otherwise only the first paragraph's alignment
		/// counts, and Justified and Distribute both map to Justify.
		/// </summary>
		internal static TextAlignment GetLayoutTextAlignment( GrapeCity.Drawing.TextDocument txBody )
		{
			TextBodyProperties bodyProps = txBody.BodyProperties;
			if( bodyProps != null && bodyProps.HorizontalCenter )
			{
				return TextAlignment.Center;
			}
			if( txBody.ParagraphCount == 0 )
			{
				return TextAlignment.Left;
			}

			switch( txBody[0].TextAlign )
			{
				case GrapeCity.Drawing.TextAlign.Center:
					return TextAlignment.Center;
				case GrapeCity.Drawing.TextAlign.Right:
					return TextAlignment.Right;
				case GrapeCity.Drawing.TextAlign.Justified:
				case GrapeCity.Drawing.TextAlign.Distribute:
					return TextAlignment.Justify;
				default:
					return TextAlignment.Left;
			}
		}

		internal static System.Windows.Media.Pen GetPen( BelnoRex spread, GrapeCity.Drawing.Pen pen )
		{
			System.Windows.Media.Brush brush = BrushToBrushConverter.GetBrush( spread, pen.Brush );
			if( brush != null )
			{
				// A width that is unset or zero falls back to 0.75; a brush that does not convert
				// yields no pen.
				return new System.Windows.Media.Pen( brush, pen.IsSet( Drawing.Pen.Attributes.Width ) && pen.Width != 0 ? pen.Width : 0.75 );
			}
			return null;
		}
	}
}
