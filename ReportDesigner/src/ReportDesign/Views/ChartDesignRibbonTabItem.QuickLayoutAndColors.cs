/*
 * Builds the chart-design ribbon tab: the quick-layout gallery, whose items depend on the active
 * chart's type, and the change-colors gallery of palettes tied to workbook color styles.
 * InitializeComponent creates the groups, buttons and galleries in code and wires their drop-down,
 * click and key handlers. When the colors drop-down opens, the palette list is rebuilt if it is
 * empty or the theme has changed, and the current chart color is then selected. Clicks and
 * Enter/Space map the gallery index to a color style and run it through the workbook's command
 * manager. GetPositionFromChartColor links the chart's ChartColor back to a gallery index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Fluent;
using GrapeCity.Core;
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Charts;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet;
using ReportDesign.Common;
using ReportDesign.Controls;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace ReportDesign.Views
{
    partial class ChartDesignRibbonTabItem : RibbonTabItem
	{
        /// <summary>
        /// Builds the quick-layout choices for surface charts as five gallery items with variant
        /// numbers 1 to 5. Each tooltip joins its parts with "\n- ", so the first part stands alone
        /// and every later part becomes its own dashed line. The legend part is made by formatting
        /// the legend text with either the right or the top position.
        /// </summary>
        private List<GalleryItem> CreateSurfaceMenu()
        {
            var result = new List<GalleryItem>();

            var normalItem = CreateGalleryItem("Surface", 1);
            ((ScreenTip)normalItem.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendRight), horizontalAxisTitle, verticalAxisTitle, depthAxis, horizontalAxis, verticalAxis, verticalAxisMajorGridlines);
            result.Add(normalItem);

            var surfaceItem = CreateGalleryItem("Surface", 2);
            ((ScreenTip)surfaceItem.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendTop), depthAxis, horizontalAxis);
            result.Add(surfaceItem);

            var twoDimensionalItem = CreateGalleryItem("Surface", 3);
            ((ScreenTip)twoDimensionalItem.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendTop), depthAxis, horizontalAxis, verticalAxis, verticalAxisMajorGridlines);
            result.Add(twoDimensionalItem);

            var normalAxisItem = CreateGalleryItem("Surface", 4);
            ((ScreenTip)normalAxisItem.ToolTip).Text = string.Join("\n- ", firstRow, chartTitle, string.Format(legend, legendRight), depthAxis, horizontalAxis, verticalAxis, depthAxisMajorGridlines, horizontalAxisMajorGridlines, verticalAxisMajorGridlines);
            result.Add(normalAxisItem);

            // This variant's tooltip leaves out the chart title, unlike the other four.
            var surfaceAxisItem = CreateGalleryItem("Surface", 5);
            ((ScreenTip)surfaceAxisItem.ToolTip).Text = string.Join("\n- ", firstRow, string.Format(legend, legendRight), depthAxis, horizontalAxis, verticalAxis, verticalAxisMajorGridlines);
            result.Add(surfaceAxisItem);
            return result;
        }

        /// <summary>
        /// Chooses the quick-layout builder for a chart type. The boolean sent to the column/bar
        /// builders is true for column types and false for bar types, so the same builder serves
        /// both orientations. Types not listed here fall back to the clustered column menu.
        /// </summary>
        private List<GalleryItem> GetQuickLayoutItemSource(ChartType chartType)
		{
			switch (chartType)
			{
				case ChartType.Area3D:
				case ChartType.AreaStacked3D:
				case ChartType.AreaStacked1003D:
				case ChartType.Area:
				case ChartType.AreaStacked:
				case ChartType.AreaStacked100:
					return CreateAreaMenu();

				case ChartType.BarClustered3D:
				case ChartType.ConeBarClustered:
				case ChartType.CylinderBarClustered:
				case ChartType.PyramidBarClustered:
					return CreateColumnBar3DMenu(false);

				case ChartType.BarStacked3D:
				case ChartType.BarStacked1003D:
				case ChartType.ConeBarStacked:
				case ChartType.ConeBarStacked100:
				case ChartType.CylinderBarStacked:
				case ChartType.CylinderBarStacked100:
				case ChartType.PyramidBarStacked:
				case ChartType.PyramidBarStacked100:
					return CreateColumnBar3DStackedMenu(false);

				case ChartType.Column3D:
				case ChartType.ColumnClustered3D:
				case ChartType.ConeCol:
				case ChartType.ConeColClustered:
				case ChartType.CylinderCol:
				case ChartType.CylinderColClustered:
				case ChartType.PyramidCol:
				case ChartType.PyramidColClustered:
					return CreateColumnBar3DMenu(true);

				case ChartType.ColumnStacked3D:
				case ChartType.ColumnStacked1003D:
				case ChartType.ConeColStacked:
				case ChartType.ConeColStacked100:
				case ChartType.CylinderColStacked:
				case ChartType.CylinderColStacked100:
				case ChartType.PyramidColStacked:
				case ChartType.PyramidColStacked100:
					return CreateColumnBar3DStackedMenu(true);

				case ChartType.Line3D:
				case ChartType.Line:
				case ChartType.LineMarkers:
				case ChartType.LineMarkersStacked:
				case ChartType.LineMarkersStacked100:
				case ChartType.LineStacked:
				case ChartType.LineStacked100:
					return CreateLineMenu();

				case ChartType.Pie3D:
				case ChartType.PieExploded3D:
				case ChartType.Pie:
				case ChartType.PieExploded:
					return CreatePieMenu();

				case ChartType.BarClustered:
					return CreateColumnBarMenu(false);
				case ChartType.BarOfPie:
					return CreateBarOfPieMenu();
				case ChartType.BarStacked:
				case ChartType.BarStacked100:
					return CreateColumnBarStackedMenu(false);

				case ChartType.Bubble:
				case ChartType.Bubble3DEffect:
				case ChartType.XYScatter:
				case ChartType.XYScatterLines:
				case ChartType.XYScatterLinesNoMarkers:
				case ChartType.XYScatterSmooth:
				case ChartType.XYScatterSmoothNoMarkers:
					return CreateScatterMenu();

				case ChartType.ColumnClustered:
					return CreateColumnBarMenu(true);

				case ChartType.ColumnStacked:
				case ChartType.ColumnStacked100:
					return CreateColumnBarStackedMenu(true);

				case ChartType.Doughnut:
				case ChartType.DoughnutExploded:
					return CreateDoughnutMenu();

				case ChartType.PieOfPie:
					return CreatePieOfPieMenu();

				case ChartType.Radar:
				case ChartType.RadarFilled:
				case ChartType.RadarMarkers:
					return CreateRadarMenu();

				case ChartType.StockHLC:
				case ChartType.StockOHLC:
				case ChartType.StockVHLC:
				case ChartType.StockVOHLC:
					return CreateStockMenu();

				case ChartType.Surface:
				case ChartType.SurfaceTopView:
				case ChartType.SurfaceTopViewWireframe:
				case ChartType.SurfaceWireframe:
					return CreateSurfaceMenu();

				case ChartType.Boxwhisker:
					return CreateBoxWhiskerMenu();

				case ChartType.Funnel:
					return CreateFunnelMenu();

				case ChartType.Histogram:
					return CreateHistogramMenu();

				case ChartType.Pareto:
					return CreateParetoMenu();

				case ChartType.Sunburst:
					return CreateSunburstMenu();

				case ChartType.Treemap:
					return CreateTreemapMenu();

				case ChartType.Waterfall:
					return CreateWaterfallMenu();

				default:
					return CreateColumnBarMenu(true);
			}
		}

		/// <summary>
		/// Fills the change-colors gallery the first time it opens, and refills it when the
		/// workbook theme differs from the cached one. The palettes show theme-dependent colors, so
		/// their swatches and names are stale after a theme change. Gallery order is a Colorful
		/// header, the colorful palettes, a Monochromatic header, then the monochromatic palettes.
		/// ExecuteChangeColorStyle relies on this order.
		/// </summary>
		private void btnChangeColors_DropDownOpened(object sender, EventArgs e)
		{
			// テーマが変わるときは再作成
			if (galChangeColors.Items.Count == 0 ||
				_cachedTheme != Spread.Workbook.Theme)
			{
				// The theme is cached before the rebuild, so the next opening skips the rebuild
				// unless the theme changes again.
				_cachedTheme = Spread.Workbook.Theme;
				if (galChangeColors.Items.Count > 0)
				{
					galChangeColors.Items.Clear();
				}
				galChangeColors.Items.Add(GetGalleryGroupItem(ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors_Colorful", false)));
				string colorfulToolTip = ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors_Colorful_Palette", false);

				for (int i = 0; i < PALETTE_COLORFULL_COUNT; i++)
				{
					int chartColor;
					// Each palette receives its scheme colors and the chartColor value that comes
					// out of this call. GetPositionFromChartColor later matches against that
					// stored value.
					SchemeColor[] schemeColors = ColorHelper.GetQuickColors(i, out chartColor, 4, true);
					ChartColorPaletteControl chartPaletteControl = CreatePaletteItem(string.Format(colorfulToolTip, i + 1), GetPaletteItemTooltipText(Spread.Workbook, schemeColors));
					chartPaletteControl.GenerateCollection(Spread, schemeColors, chartColor);
					galChangeColors.Items.Add(chartPaletteControl);
				}

				galChangeColors.Items.Add(GetGalleryGroupItem(ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors_Monochromatic", false)));
				string monotoneToolTip = ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors_Monochromatic_Palette", false);

				for (int i = 0; i < PALETTE_MONO_COUNT; i++)
				{
					int chartColor;
					SchemeColor[] schemeColors = ColorHelper.GetQuickColors(i, out chartColor, 4, false);
					// The seventh monochromatic palette (i == 6) takes a fixed resource tooltip
					// instead of one built from its colors.
					var tooltipText = i != 6 ?
						GetPaletteItemTooltipText(Spread.Workbook, schemeColors, false) :
						ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors_Monochromatic7Tooltip", false);
					var monotoneControl = CreatePaletteItem(string.Format(monotoneToolTip, i + 1), tooltipText);
					monotoneControl.GenerateCollection(Spread, schemeColors, chartColor);
					galChangeColors.Items.Add(monotoneControl);
				}
				// Passing true registers the handler for clicks that are already marked handled,
				// so a palette click still applies its color style.
				galChangeColors.AddHandler(GalleryItem.ClickEvent, new RoutedEventHandler(galChangeColors_Clicked), true);
			}
			// Runs on every opening, not just after a rebuild, so the selection always follows the
			// active chart's current color.
			var chartColorPosition = GetPositionFromChartColor();
			var panel = VisualTreeHelper.GetParent(galChangeColors.Items[0] as DependencyObject) as GalleryPanel;

			galChangeColors.SelectedIndex = chartColorPosition;
			if (chartColorPosition >= 0)
			{
				// Indexes the panel's children with the Items index, which assumes the panel holds
				// the items in the same order.
				if (panel != null) panel.Children[chartColorPosition].Focus();
			}
			else if (panel != null)
			{
				// No palette matches the chart color, so every highlight is cleared and no stale
				// palette looks current.
				for (int i = 0; i < panel.Children.Count; i++)
					((GalleryItem)panel.Children[i]).IsHighlight = false;
			}
		}

		/// <summary>
		/// Makes a group-header entry sized like a palette item, so headers line up with the
		/// palettes in the gallery.
		/// </summary>
		private GalleryItem GetGalleryGroupItem(string content)
		{
			return new GalleryItem(false)
			{
				Content = content,
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Center,
				Height = PALETTE_ITEM_HEIGHT,
				Width = PALETTE_ITEM_WIDTH,
				FontSize = 12,
				FontWeight = FontWeights.Bold
			};
		}

		private void galChangeColors_Clicked(object sender, RoutedEventArgs e)
		{
			ExecuteChangeColorStyle(galChangeColors.SelectedIndex);
		}

		/// <summary>
		/// Turns a gallery index into a chart color style by removing the header slots in front of
		/// it. Indexes up to 4 drop one header and later ones drop two. For example, index 1 gives
		/// 0, which is style 10; index 3 gives 2, which is style 12; index 6 gives 4, which is
		/// style 14. Does nothing if no chart is active.
		/// </summary>
		private void ExecuteChangeColorStyle(int position)
		{
			var chart = Spread.Workbook.ActiveChart;
			if (chart == null) return;
			if (position <= 4)
			{
				position--;
			}
			else
			{
				position = position - 2;
			}
			// Runs as a workbook command instead of setting the chart directly, so the change goes
			// through the command manager.
			Spread.Workbook.WorkbookSet.CommandManager.Execute(ChartCommand.ColorStyle(chart, 10 + position), null, true);
		}

		/// <summary>
		/// Creates a palette entry with a ScreenTip whose title names the palette and whose text
		/// lists its colors. The small vertical margin separates stacked palettes.
		/// </summary>
		private ChartColorPaletteControl CreatePaletteItem(string tooltipTitle, string tooltipText)
		{
			var margin = new Thickness(0, 2, 0, 2);
			var chartPaletteControl = new ChartColorPaletteControl();
			var screenTip = new ScreenTip();
			chartPaletteControl.ToolTip = screenTip;
			screenTip.Title = tooltipTitle;
			screenTip.Text = tooltipText;
			chartPaletteControl.Margin = margin;

			return chartPaletteControl;
		}

		/// <summary>
		/// Builds the palette tooltip text. For a monochromatic palette whose first color has a
		/// shade value of 0, it describes a gradient named after the first color. Otherwise it
		/// lists the closest color names joined by ", ", e.g. "Blue, Orange, Gray".
		/// </summary>
		private string GetPaletteItemTooltipText(IWorkbook workbook, SchemeColor[] schemeColors, bool isColorfull = true)
		{
			string tooltipText = string.Empty;
			if (!isColorfull &&
				schemeColors[0].GetColorTransform(ColorTransformType.ShadePercent).Value == 0)
			{
				// The gradient branch reads schemeColors[0] and schemeColors[1], so it needs at
				// least two colors.
				var color = ((WorkbookBase)workbook).WorkbookSet.ColorManager.ToArgbColor(workbook, schemeColors[0]);
				var lumMod1 = schemeColors[0].GetColorTransform(ColorTransformType.LuminancePercent).Value;
				var lumMod2 = schemeColors[1].GetColorTransform(ColorTransformType.LuminancePercent).Value;

				// Lower luminance in the first color than in the second means dark to light;
				// otherwise the light-to-dark text is used.
				return string.Format(
					lumMod1 < lumMod2 ?
						ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors_Monochromatic_Palette_GradientDarkToLight", false) :
						ResourceHelper.GetString("Ribbon_ChartDesign_ChartStyles_ChangeColors_Monochromatic_Palette_GradientLightToDark", false),
					ColorHelper.GetClosestColorName(workbook, color));
			}

			// An empty array returns an empty string.
			for (int i = 0; i < schemeColors.Length; i++)
			{
				var color = ((WorkbookBase)workbook).WorkbookSet.ColorManager.ToArgbColor(workbook, schemeColors[i]);
				tooltipText += ((i == 0) ? "" : ", ") + ColorHelper.GetClosestColorName(workbook, color);
			}

			return tooltipText;
		}

		/// <summary>
		/// Enter closes the quick-layout drop-down. The key is not marked handled, so the gallery
		/// still handles it as usual.
		/// </summary>
		private void galQuickLayout_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Enter) return;
			btnQuickLayout.IsDropDownOpen = false;
		}

		/// <summary>
		/// Keyboard handling for the colors gallery. Enter and Space apply the focused palette and
		/// then close the drop-down, and Escape only closes it. Up and Down move the selection back
		/// to the current chart color and keep the drop-down open. All other keys return without
		/// closing.
		/// </summary>
		private void galChangeColors_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Enter:
				case Key.Space:
					{
						// The highlight on the palette that matches the current chart color is
						// cleared before the newly chosen palette is applied.
						var position = GetPositionFromChartColor();
						var element = e.OriginalSource as GalleryItem;
						if (element != null)
						{
							if (position >= 0)
							{
								((GalleryItem)(VisualTreeHelper.GetParent(element) as GalleryPanel).Children[position]).IsHighlight = false;
							}
							// Gets the index from the element's DataContext, so the focused visual
							// is matched to its gallery item. Group headers and unmatched elements
							// give an index the code does not act on only when it is -1.
							var index = galChangeColors.Items.IndexOf(((FrameworkElement)element).DataContext);
							if (index != -1)
							{
								ExecuteChangeColorStyle(index);
								galChangeColors.SelectedIndex = index;
							}
						}
						// The break carries on to the code after the switch, which closes the
						// drop-down.
						break;
					}
				case Key.Escape:
					break;
				case Key.Up:
				case Key.Down:
					// 選択位置に表示アイテムが移動
					galChangeColors.SelectedIndex = GetPositionFromChartColor();
					var panel = VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource) as GalleryPanel;
					if (galChangeColors.SelectedIndex == -1)
					{
						// 未調整の色は、現在のフォーカスを残す
						((UIElement)e.OriginalSource).Focus();
					}
					else
					{
						((GalleryItem)panel.Children[galChangeColors.SelectedIndex]).IsHighlight = true;
					}
					// Returns early so arrow keys never close the drop-down; the event stays
					// unhandled so the gallery can still move focus.
					return;
				default:
					return;
			}
			btnChangeColors.IsDropDownOpen = false;
		}

		/// <summary>
		/// チャートの色の現在の位置をリターンします
		/// </summary>
		private int GetPositionFromChartColor()
		{
			// Needs an active chart, since ActiveChart is dereferenced here without a null check.
			// Header items are skipped because they are not palette controls, and -1 is returned
			// when no palette has this ChartColor.
			var chartColor = Spread.Workbook.ActiveChart.ChartColor;
			for (int i = 0; i < galChangeColors.Items.Count; i++)
			{
				var palette = galChangeColors.Items[i] as ChartColorPaletteControl;
				if (palette != null && palette.ChartColor == chartColor) return i;
			}
			return -1;
		}

		/// <summary>
		/// Builds the tab's controls in code. The _contentLoaded flag makes repeat calls do
		/// nothing, so handlers are attached only once. It adds four groups in order: chart
		/// layouts, chart styles, data and type.
		/// </summary>
		public void InitializeComponent ()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;

			this.chartDesignTabItem = this;

			this.grpChartLayouts = new RibbonGroupBox();
			this.btnAddChartElement = new DropDownButton();
			this.btnAddChartElement.DropDownOpened += new System.EventHandler(this.btnAddChartElement_DropDownOpened);
			this.grpChartLayouts.Items.Add(this.btnAddChartElement);
			this.btnQuickLayout = new DropDownButton();
			// The quick-layout gallery is placed inside its drop-down button, which lets the Enter
			// handler close it by clearing IsDropDownOpen.
			this.btnQuickLayout.DropDownOpened += new System.EventHandler(this.btnQuickLayout_DropDownOpened);
			this.galQuickLayout = new Gallery();
			this.galQuickLayout.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.galQuickLayout_PreviewKeyDown);
			this.btnQuickLayout.Items.Add(this.galQuickLayout);
			this.grpChartLayouts.Items.Add(this.btnQuickLayout);
			this.Groups.Add(this.grpChartLayouts);

			this.grpChartStyles = new RibbonGroupBox();
			this.btnChangeColors = new DropDownButton();
			// The colors gallery is filled lazily by this DropDownOpened handler, not here, so the
			// gallery starts empty.
			this.btnChangeColors.DropDownOpened += new System.EventHandler(this.btnChangeColors_DropDownOpened);
			this.galChangeColors = new Gallery();
			this.galChangeColors.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.galChangeColors_PreviewKeyDown);
			this.btnChangeColors.Items.Add(this.galChangeColors);
			this.grpChartStyles.Items.Add(this.btnChangeColors);
			this.galleryChartStyles = new Gallery();
			this.grpChartStyles.Items.Add(this.galleryChartStyles);
			this.Groups.Add(this.grpChartStyles);

			this.grpData = new RibbonGroupBox();
			this.btnSwitchRowColumn = new Fluent.Button();
			this.btnSwitchRowColumn.Click += new System.Windows.RoutedEventHandler(this.SwitchRowColumn_Click);
			this.grpData.Items.Add(this.btnSwitchRowColumn);
			this.btnSelectData = new Fluent.Button();
			this.btnSelectData.Click += new System.Windows.RoutedEventHandler(this.btnSelectData_Click);
			this.grpData.Items.Add(this.btnSelectData);
			this.Groups.Add(this.grpData);

			this.grpType = new RibbonGroupBox();
			this.btnChangeChartType = new Fluent.Button();
			this.btnChangeChartType.Click += new System.Windows.RoutedEventHandler(this.ChangeChartType_Click);
			this.grpType.Items.Add(this.btnChangeChartType);
			this.Groups.Add(this.grpType);
		}
	}
}
