/*
 * Converts header/footer code into three WPF paragraphs (left, center, right) so they can be shown
 * in an editor. Formatting codes toggle or overwrite a single current font, and the parser does
 * not write them out as text. Field codes are handed to the base parser. Text is collected into
 * Runs: consecutive text extends the last Run, and any font change clears it so the next text
 * starts a new Run styled with the current font. Each section start resets the font and creates
 * that section's paragraph on first use.
 */
using System;
using System.Linq;
using System.Windows.Documents;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Spreadsheet.Printing;
using GrapeCity.Wpf.SpreadSheet.UI;
using Color = GrapeCity.Spreadsheet.Color;
using Paragraph = System.Windows.Documents.Paragraph;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	internal sealed class EditHeaderFooterParser : TextHeaderFooterParser
	{
		private Paragraph _paragraph;
		private Paragraph _leftParagraph;
		private Paragraph _centerParagraph;
		private Paragraph _rightParagraph;
		/// <summary>
		/// Run that receives further text. When it is null, the next AppendText creates a new Run
		/// with the current font.
		/// </summary>
		Run _lastRun;
		PaintingContext _paintingContext;
		Font _normalFont;
		Font _font;

		HeaderFooterParser.Section _currentSection;
		Workbook _workbook;

		/// <summary>
		/// These stay null for any section that the code never starts.
		/// </summary>
		public Paragraph LeftRenderElement
		{
			get { return this._leftParagraph; }
		}

		public Paragraph CenterRenderElement
		{
			get { return this._centerParagraph; }
		}

		public Paragraph RightRenderElement
		{
			get { return this._rightParagraph; }
		}

		public EditHeaderFooterParser(Workbook workbook, string code)
			: base(workbook, code, false)
		{
			_workbook = workbook;
		}

		protected override void OnStartSection(HeaderFooterParser.Section section)
		{
			// On the very first section _normalFont has not been loaded yet. Initialize, called
			// just below, assigns both _normalFont and _font.
			this._font = this._normalFont;
			this._lastRun = null;
			this._currentSection = section;
			switch (section)
			{
				case HeaderFooterParser.Section.Center:
					// The paragraph is created only once, so a section that appears again in the
					// code appends to its existing content.
					if (this._centerParagraph == null)
					{
						this._centerParagraph = new Paragraph();
						this.Initialize(this._centerParagraph);
					}
					this._paragraph = this._centerParagraph;
					break;
				case HeaderFooterParser.Section.Left:
					if (this._leftParagraph == null)
					{
						this._leftParagraph = new Paragraph();
						this.Initialize(this._leftParagraph);
					}
					this._paragraph = this._leftParagraph;
					break;
				case HeaderFooterParser.Section.Right:
					if (this._rightParagraph == null)
					{
						this._rightParagraph = new Paragraph();
						this.Initialize(this._rightParagraph);
					}
					this._paragraph = this._rightParagraph;
					break;
			}
		}

		private void Initialize(Paragraph textParagraph)
		{
			textParagraph.Background = System.Windows.Media.Brushes.Transparent;
			// The painting context and normal-style font are loaded only once, when the first
			// paragraph is created. The workbook must be a WpfWorkbook for the Spread lookup to
			// succeed.
			if (this._paintingContext == null)
			{
				var workbook = this._workbook;
				_paintingContext = new PaintingContext((workbook as WpfWorkbook).Spread, null);
				_normalFont = _font = workbook.Styles.GetNormalStyleRef().Font;
			}
		}

		protected override void Append(HeaderFooterParser.Codes code)
		{
			// Each formatting code flips its own setting. For example, &B twice returns Bold to
			// its previous state. Each one also clears _lastRun so that the following text is not
			// merged into a Run styled with the old font.
			switch (code)
			{
				case HeaderFooterParser.Codes.Underline:
					// Double and single underline share one property. A double-underline code
					// while single underline is active switches to double rather than clearing it.
					if (this._font.Underline == UnderlineStyle.Double)
					{
						this._font.Underline = UnderlineStyle.None;
					}
					else
					{
						this._font.Underline = UnderlineStyle.Double;
					}
					this._lastRun = null;
					break;
				case HeaderFooterParser.Codes.Subscript:
					if (this._font.VerticalAlign == VerticalTextAlignment.Subscript)
					{
						this._font.VerticalAlign = VerticalTextAlignment.Normal;
					}
					else
					{
						this._font.VerticalAlign = VerticalTextAlignment.Subscript;
					}
					this._lastRun = null;
					break;
				case HeaderFooterParser.Codes.Superscript:
					if (this._font.VerticalAlign == VerticalTextAlignment.Superscript)
					{
						this._font.VerticalAlign = VerticalTextAlignment.Normal;
					}
					else
					{
						this._font.VerticalAlign = VerticalTextAlignment.Superscript;
					}
					this._lastRun = null;
					break;
				case HeaderFooterParser.Codes.Boldface:
					this._font.Bold = !this._font.Bold;
					this._lastRun = null;
					break;
				case HeaderFooterParser.Codes.Italic:
					this._font.Italic = !this._font.Italic;
					this._lastRun = null;
					break;
				case HeaderFooterParser.Codes.SingleUnderline:
					if (this._font.Underline == UnderlineStyle.Single)
					{
						this._font.Underline = UnderlineStyle.None;
					}
					else
					{
						this._font.Underline = UnderlineStyle.Single;
					}
					this._lastRun = null;
					break;
				case HeaderFooterParser.Codes.Strikethrough:
					this._font.Strikethrough = !this._font.Strikethrough;
					this._lastRun = null;
					break;
			}
			// Only field codes reach the base parser. Formatting codes and any other codes stop
			// here.
			switch (code)
			{
				case HeaderFooterParser.Codes.Ampersand:
				case HeaderFooterParser.Codes.SheetName:
				case HeaderFooterParser.Codes.Page:
				case HeaderFooterParser.Codes.Date:
				case HeaderFooterParser.Codes.FilePath:
				case HeaderFooterParser.Codes.Picture:
				case HeaderFooterParser.Codes.Pages:
				case HeaderFooterParser.Codes.Time:
				case HeaderFooterParser.Codes.FullFileName:
					base.Append(code);
					return;
			}
		}

		protected override void AppendColor(ref Color color)
		{
			this._font.Color = color;
			this._lastRun = null;
		}

		/// <summary>
		/// Size and Color are not copied, so they keep the values set earlier by size or color
		/// codes.
		/// </summary>
		protected override void AppendFont(ref Font font)
		{
			this._font.Bold = font.Bold;
			this._font.Italic = font.Italic;
			this._font.Name = font.Name;
			this._font.Strikethrough = font.Strikethrough;
			this._font.Underline = font.Underline;
			this._font.VerticalAlign = font.VerticalAlign;
			this._lastRun = null;
		}

		protected override void AppendFontSize(int fontSize)
		{
			this._font.Size = (double)fontSize;
			this._lastRun = null;
		}

		protected override void AppendText(string text)
		{
			// Carriage returns become line feeds before the text is stored in a Run.
			text = text.Replace('\r', '\n');
			if (this._lastRun == null)
			{
				Run run = this._lastRun = new Run(text);
				ControlUIHelper.SetupFontForTextBlock(this._paintingContext, ref this._font, run);
				this._paragraph.Inlines.Add(run);
			}
			else
			{
				// Adding to the existing Run keeps adjacent text in a single Run with the same
				// styling.
				this._lastRun.Text += text;
			}
		}

		/// <summary>
		/// The field code is appended first, followed by the adjustment as invariant-culture text.
		/// For example, an adjustment of -2 adds "-2".
		/// </summary>
		protected override void AppendPageNumber(int adjustment, bool isPageNumber)
		{
			this.Append(isPageNumber ? HeaderFooterParser.Codes.Pages : HeaderFooterParser.Codes.Page);
			this.AppendText(adjustment.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		[CLSCompliant(false), System.Security.SecuritySafeCritical]
		unsafe protected override void AppendText(char* codePtr, int index, int length)
		{
			// Copies length characters starting at index from the code buffer into a managed
			// string.
			this.AppendText(new string(codePtr, index, length));
		}

		[CLSCompliant(false), System.Security.SecuritySafeCritical]
		unsafe protected override void AppendInvalidCode(HeaderFooterParser.Codes code, char* codePtr, int index, int length)
		{
			// An unrecognised code is shown literally, using its original characters from the
			// source.
			this.AppendText(codePtr, index, length);
		}

		protected override void AppendText(char value)
		{
			// Single characters go through the string overload, so they join the current Run in
			// the same way.
			this.AppendText(value.ToString());
		}
	}
}
