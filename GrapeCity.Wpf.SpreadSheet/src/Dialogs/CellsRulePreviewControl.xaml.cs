/*
 * Shows a conditional-formatting style on a small embedded spreadsheet and lets the user edit that
 * style through the Format Cells dialog. The constructor sets up the preview sheet with B2 as the
 * sample cell, and changes to IsCellTemplate rerun that layout. Once a BelnoRex is attached
 * through ObsaTor, its theme is copied and StyleFormat is drawn onto B2. Later StyleFormat changes
 * are redrawn only while ObsaTor is set. The format button opens the dialog and merges back only
 * the parts of the style that the user changed.
 */
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using System.Windows.Automation;


namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	internal partial class CellsRulePreviewControl : UserControl
	{
		private StyleFormat _styleFormat = StyleFormat.Empty;
		/// <summary>
		/// Switching this flag reruns InitControl, so the control moves between the fixed-size
		/// preview layout and the borderless layout sized to the control.
		/// </summary>
		public static readonly DependencyProperty IsCellTemplateProperty = DependencyProperty.Register("IsCellTemplate", typeof(bool), typeof(CellsRulePreviewControl), new UIPropertyMetadata(false, onTempalate_change));

		private static void onTempalate_change(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{

			CellsRulePreviewControl control = d as CellsRulePreviewControl;
			control.InitControl();
		}

		public static readonly DependencyProperty StyleFormatProperty = DependencyProperty.Register("StyleFormat", typeof(StyleFormat), typeof(CellsRulePreviewControl), new UIPropertyMetadata(StyleFormat.Empty, styleFormat_changed));
		/// <summary>
		/// Registered under the name "ObsaTor". Every change copies the new workbook's theme into
		/// the preview and redraws the style.
		/// </summary>
		public static readonly DependencyProperty SpreadProperty = DependencyProperty.Register("ObsaTor", typeof(BelnoRex), typeof(CellsRulePreviewControl), new UIPropertyMetadata(null, Spread_changed));

		internal void AttachSpread(BelnoRex spreadSheet)
		{
			this.ObsaTor = spreadSheet;
		}

		public CellsRulePreviewControl()
		{
			InitializeComponent();
			InitSpreadPreviewControl();
		}

		public bool IsCellTemplate
		{
			get { return (bool)GetValue(IsCellTemplateProperty); }
			set { SetValue(IsCellTemplateProperty, value); }
		}

		private void InitSpreadPreviewControl()
		{
			InitResources();
			InitControl();
		}

		/// <summary>
		/// Sets up a view-only five-by-five sheet with no scrollbars, tabs, headers or gridlines,
		/// and places the "no format" text in B2.
		/// </summary>
		internal void InitControl()
		{
			this.spread.Workbook.ShowHorizontalScroll = false;
			this.spread.Workbook.ShowVerticalScroll = false;
			this.spread.Workbook.ShowSheetTabs = false;
			this.spread.ViewMode = ViewMode.ViewOnly;
			var sheet = this.spread.Workbook.ActiveSheet;
			var range = sheet.Cells["B2"];
			range.VerticalAlignment = Spreadsheet.VerticalAlignment.Center;
			range.HorizontalAlignment = Spreadsheet.HorizontalAlignment.Center;
			range.Value = ResourceManagers.ConditionalFormatting.GetString("No_Format_Set");
			sheet.ColumnCount = spread.Workbook.ActiveSheet.RowCount = 5;
			sheet.RowHeader.Visible = sheet.ColumnHeader.Visible = false;
			// Column A and row 1 shrink to 4 so that B2 sits almost at the top-left corner of the
			// preview.
			sheet.Columns[0].ColumnWidth = sheet.Rows[0].RowHeight = 4;
			// Moves the active cell to D4, away from the sample cell B2.
			sheet.Cells["D4"].Activate();
			var view = sheet.View;
			view.DisplayGridlines = false;
			view.DisplayOutline = false;
			if (this.IsCellTemplate)
			{
				this.labelPreview.Visibility = Visibility.Collapsed;
				this.buttonFormat.Visibility = Visibility.Collapsed;
				// In template mode every size comes from the control's own Width and Height. The
				// spread is made 12 wider and 5 taller, and is then shifted up and left by 3.
				var size = this.Width;
				this.canvas1.Margin = new Thickness(0);
				this.canvas1.Width = size;
				this.canvas1.Height = this.Height;
				this.border1.Width = size;
				this.border1.Height = this.Height;
				this.spread.Width = size + 12;
				this.spread.Height = this.Height + 5;
				// B2 is sized using the spread margin as it is here, before the assignment below
				// replaces that margin.
				range.ColumnWidth = (int)(size + this.spread.Margin.Left);
				range.RowHeight = (int)(this.Height + this.spread.Margin.Top);
				this.border1.BorderThickness = new Thickness(0);
				this.spread.Margin = new Thickness(-3, -3, 0, 0);
			}
			else
			{
				this.canvas1.Width = 202;
				this.canvas1.Height = 42;
				this.border1.Width = 200;
				this.border1.Height = 40;
				this.spread.Width = 220;
				this.spread.Height = 132;
				range.ColumnWidth = 194;
				range.RowHeight = 34;
			}
		}

		private void InitResources()
		{
			this.labelPreview.Content = ResourceManagers.ConditionalFormatting.GetString("Preview");
			this.buttonFormat.Content = ResourceManagers.ConditionalFormatting.GetString("Format");
		}

		private static void Spread_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = d as CellsRulePreviewControl;
			c.ApplyTheme();
			c.RenrederStyle();
		}

		protected override Size MeasureOverride(Size constraint)
		{
			return base.MeasureOverride(constraint);
		}

		internal void ApplyTheme()
		{
			if (this.ObsaTor != null)
			{
				this.spread.Workbook.ApplyTheme(this.ObsaTor.Workbook.Theme);
			}
		}

		/// <summary>
		/// Redraws B2 from StyleFormat. Its old formats are cleared first so that nothing from an
		/// earlier style remains, and then the value, borders, fill and font are applied.
		/// </summary>
		internal void RenrederStyle()
		{
			if (this.ObsaTor == null)
			{
				return;
			}

			StyleFormat styleFormat = this.StyleFormat;
			var numberFormat = BuiltInNumberFormats.GetBuiltInNumberFormat(0);
			IRange targetRange = this.spread.ActiveSheet.Cells["B2"];
			targetRange.Clear(ManipulationOptions.Format);
			targetRange.VerticalAlignment = Spreadsheet.VerticalAlignment.Center;
			targetRange.HorizontalAlignment = Spreadsheet.HorizontalAlignment.Center;
			// The numeric sample is shown only when the style has a non-empty number format that
			// differs from built-in format 0. Otherwise the text sample appears if the style has
			// any formatting at all, and the "no format" text appears when it has none.
			if (numberFormat.FormatCode != styleFormat.NumberFormat.FormatCode && !string.IsNullOrEmpty(styleFormat.NumberFormat.FormatCode))
			{
				targetRange.Value = 38718;
				targetRange.ApplyNumberFormat(styleFormat.NumberFormat);
			}
			else if (!styleFormat.IsEmpty())
			{
				targetRange.Value = "AaBbCcYyZz";
			}
			else
			{
				targetRange.Value = ResourceManagers.ConditionalFormatting.GetString("No_Format_Set");
			}
			targetRange.Borders.ApplyBorder(styleFormat.Border);
			#region 3.0不支持直接apply DiagonalDown，DiagonalUp，GradientFill。先读样式再将信息赋值到空底samplecell上
			Fill fill = styleFormat.Fill;
			Fill sampleCell = Fill.NoFill;
			// Merges the style's fill onto an empty fill so that sampleCell holds the fill the
			// preview will draw.
			Styles.CompositeCfFill(ref sampleCell, ref fill);
			if (fill.HasGradientEffect)
			{
				// Gradient details are read from the host workbook's styles and rebuilt as a
				// gradient fill in the preview workbook's own styles.
				var eff = this.ObsaTor.WorkbookInternal.Styles.GetGradientEffect(sampleCell);
				sampleCell = ((Workbook)this.spread.Workbook).Styles.CreateGradientFill(eff);
			}
			else if (sampleCell.PatternType == PatternType.DiagonalDown || sampleCell.PatternType == PatternType.DiagonalUp || sampleCell.PatternType == PatternType.GradientFill)
			{
				sampleCell = new Fill(sampleCell.PatternType, sampleCell.BackgroundColor, sampleCell.PatternColor);
			}
			targetRange.Interior.ApplyInterior(sampleCell);
			#endregion
			targetRange.Font.ApplyFont(styleFormat.Font);
		}

		/// <summary>
		/// Does nothing until a spread is attached. Attaching one later goes through
		/// Spread_changed, which draws the current style.
		/// </summary>
		private static void styleFormat_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = d as CellsRulePreviewControl;
			if (c.ObsaTor == null)
			{
				return;
			}
			c.RenrederStyle();


		}

		public StyleFormat StyleFormat
		{
			get { return (StyleFormat)GetValue(StyleFormatProperty); }
			set
			{
				// Setting ObsaTor to itself makes no change, so no change callback fires from
				// this line.
				this.ObsaTor = this.ObsaTor;
				SetValue(StyleFormatProperty, value);
			}
		}

		public BelnoRex ObsaTor
		{
			get { return (BelnoRex)GetValue(SpreadProperty); }
			set { SetValue(SpreadProperty, value); }
		}
		/// <summary>
		/// Remembers the tab last used in this control's Format dialog, kept apart from the host
		/// spread's own recent tab.
		/// </summary>
		private FormatCellsTabs _formatCellsRecentTab;

		internal void DisableStylePreviewControlContextMenu()
		{
		}

		[Obfuscation(Exclude = true)]
		private void ButtonFormat_Click(object sender, RoutedEventArgs e)
		{
			// The host's recent tab is swapped out for this control's own while the dialog is open
			// and is restored at the end, whatever the dialog result.
			FormatCellsTabs formatCellsRecentTab = this.ObsaTor.FormatCellsRecentTab;
			this.ObsaTor.FormatCellsRecentTab = this._formatCellsRecentTab;
			Fill fillBeforeFormat = this.StyleFormat.Fill;
			StyleFormat finalStyle = this.StyleFormat;
			var control = new FormatCellsControl(this.ObsaTor, this.ObsaTor.ActiveSheet.ActiveCell, this.StyleFormat, this._formatCellsRecentTab, true);
			var dialog = new DesignerDialog(true);
			dialog.DialogControl = control;
			dialog.Owner = Window.GetWindow(this);
			bool? dret = ((IDialog)dialog).ShowDialog(double.NaN, double.NaN);
			if (dret.Value)
			{
				StyleFormat formatCurrent = control.StyleFormat;
				// Each part is copied only if its view reports a change, so parts the user left
				// alone keep their values from the current style.
				if(control.NumberFormatView.IsChanged())
				{

					finalStyle.NumberFormat = formatCurrent.NumberFormat;
				}
				if(control.FontView.IsChanged())
				{
					finalStyle.Font = formatCurrent.Font;
				}
				if(control.BorderView.IsChanged())
				{
					finalStyle.Border = formatCurrent.Border;
				}
				if (control.FillView.IsChanged())
				{
					// The new fill is worked out relative to the fill the style had before the
					// dialog opened.
					finalStyle.Fill = control.FillView.GetFill(fillBeforeFormat);
				}
				this.StyleFormat = finalStyle;

				this._styleFormat = formatCurrent;
			}
			this._formatCellsRecentTab = this.ObsaTor.FormatCellsRecentTab;
			this.ObsaTor.FormatCellsRecentTab = formatCellsRecentTab;
		}
	}
}
