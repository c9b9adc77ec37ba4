/*
 * Builds the ribbon's conditional-formatting menu and turns its clicks into rule changes on the
 * active sheet of the main window's spreadsheet. Construction fills every menu header from
 * localized resources and loads three galleries (data bars, color scales, icon sets) with items
 * whose names or command parameters later choose the rule to apply. Gallery containers are
 * generated later, so click handlers, commands and screen tips are attached only when each
 * gallery's generator reports its containers ready. A click either applies a preset rule straight
 * to the selected ranges or opens the spreadsheet's built-in conditional-formatting dialog, and
 * the designer window is activated again when that dialog closes. Every operation reaches the
 * spreadsheet through the Spread property, which is resolved from the parent control's window at
 * each use.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Fluent;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using ReportDesign.Common;
using GrapeCity.Wpf.SpreadSheet.Dialogs;

namespace ReportDesign.Views
{
    /// <summary>
    /// Interaction logic for ConditionalFormatMenuItems.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class ConditionalFormatMenuItems
    {
        #region Fields

        /// <summary>
        /// Anchor control whose hosting window supplies both the spreadsheet (through Spread) and
        /// the owner of the preset dialogs. It must sit inside a MainWindow by the time any handler
        /// runs; otherwise the window lookup in Spread yields null and the access throws.
        /// </summary>
        private System.Windows.Controls.Control _parent = null;

        #endregion

        #region Ctor

        /// <summary>
        /// Stores the parent and then builds the menu. The parent is not read during construction
        /// itself: InitConditionalFormatting only touches the named XAML elements and resources, so
        /// the parent only has to be inside a MainWindow later, when a click handler first uses
        /// Spread or opens a dialog.
        /// </summary>
        public ConditionalFormatMenuItems(System.Windows.Controls.Control parent)
        {
            // Stored before any setup so every later Spread lookup and dialog-owner lookup has the
            // control to start from.
            this._parent = parent;
            // Must run before InitConditionalFormatting, because it creates the named menu items
            // and galleries from the XAML that the next call writes headers to and fills with
            // items; before it runs those fields are still null.
            InitializeComponent();
            InitConditionalFormatting();
        }

        #endregion

        #region Event Handlers

        private void ConditionalFormatMenuItems_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            InitConditionalFormatting();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Looked up on every access and never cached: finds the window that holds _parent, casts
        /// it to MainWindow and returns its MainSpread. If the parent is not yet in a window, or
        /// the window is of another type, the as-cast yields null and reading MainSpread throws a
        /// NullReferenceException, so handlers that use Spread depend on the menu being shown
        /// inside the main window.
        /// </summary>
        private BelnoRex Spread { get => (Window.GetWindow(this._parent) as MainWindow).MainSpread; }

        #endregion

        #region Methods

        /// <summary>
        /// Sets every visible menu header from resource keys, then builds the data-bar, color-scale
        /// and icon-set gallery items and subscribes to each gallery's ItemContainerGenerator, so
        /// click handling and screen tips can be attached once the GalleryItem containers exist.
        /// Nothing in this method reads Spread, so it can run before the control is placed in a
        /// window.
        /// </summary>
        private void InitConditionalFormatting()
        {
            // Headers come from ResourceHelper keys, so the visible text follows the application's
            // localized resources rather than the XAML.
            this.menuItemHighLight.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_HilightCellsRules");
            this.menuItemMoreRules2.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_MoreRules");
            GreaterThan.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_HilightCellsRules_GreaterThan");
            LessThan.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_HilightCellsRules_LessThan");
            Between.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_HilightCellsRules_Between");
            EqualTo.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_HilightCellsRules_EqualTo");
            TextContains.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_HilightCellsRules_TextThatContains");
            DateOccurring.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_HilightCellsRules_ADateOccurring");
            DuplicateValues.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_HilightCellsRules_DuplicateValues");
            this.menuItemMoreRules1.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_MoreRules");

            // Top/bottom submenu texts; the Names of these items are what
            // TopBottomRules_GalleryItem_Click compares, so only the headers are set here.
            this.menuITemTopBottom.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_TopBottomRules");
            this.Top10Items.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_TopBottomRules_Top10Items");
            this.Top10PercentageItems.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_TopBottomRules_Top10PerItems");
            this.Bottom10Items.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_TopBottomRules_Bottom10Items");
            this.Bottom10PercentageItems.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_TopBottomRules_Bottom10PerItems");
            this.AboveAverage.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_TopBottomRules_AboveAverage");
            this.BelowAverage.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_TopBottomRules_BelowAverage");
            this.menuItemMoreRules2.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_MoreRules");

            // Data-bar submenu header; the gallery inside it is filled with twelve items just
            // below.
            this.menuItemDataBar.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_DataBars");

            // The first constructor argument is the item name that
            // galleryDataBars_GalleryItem_Click matches to pick a rule, the second a pack URI for
            // an image resource compiled into the ReportDesigner assembly. Category holds the
            // gradient-fill heading shared by these six items, while the six solid items below
            // carry the solid-fill heading.
            var gradientBlueItem = new ConditionalFormatingItem("GradientBlueItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsGradientBlue.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_GradientFill"),
            };
            var gradientGreenItem = new ConditionalFormatingItem("GradientGreenItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsGradientGreen.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_GradientFill"),
            };
            var gradientRedItem = new ConditionalFormatingItem("GradientRedItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsGradientRed.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_GradientFill"),
            };
            var gradientOrangeItem = new ConditionalFormatingItem("GradientOrangeItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsGradientOrange.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_GradientFill"),
            };
            var gradientLightBlueItem = new ConditionalFormatingItem("GradientLightBlueItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsGradientLightBlue.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_GradientFill"),
            };
            var gradientPurpleItem = new ConditionalFormatingItem("GradientPurplItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsGradientPurple.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_GradientFill"),
            };
            // Solid-fill variants follow the same pattern with the solid-fill category; their
            // names are matched by the same data-bar click handler.
            var SolidBlueItem = new ConditionalFormatingItem("SolidBlueItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsSolidBlue.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_SolidFill"),
            };
            var SolidGreenItem = new ConditionalFormatingItem("SolidGreenItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsSolidGreen.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_SolidFill"),
            };
            var SolidRedItem = new ConditionalFormatingItem("SolidRedItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsSolidRed.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_SolidFill"),
            };
            var SolidOrangeItem = new ConditionalFormatingItem("SolidOrangeItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsSolidOrange.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_SolidFill"),
            };
            var SolidLightBlueItem = new ConditionalFormatingItem("SolidLightBlueItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsSolidLightBlue.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_SolidFill"),
            };
            var SolidPurpleItem = new ConditionalFormatingItem("SolidPurplItem", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/DataBarsSolidPurple.png", "")
            {
                Category = ResourceHelper.GetString("Ribbon_Home_SolidFill"),
            };

            // One body text is shared by every data-bar tooltip; only the titles differ per item.
            var TooltipBodyText = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_DataBars_Tooltip");
            // Titles are assigned by position in the loop below, so this array must list them in
            // the same order in which the items are added to galleryDataBars: six gradient colors,
            // then six solid ones. Example: index 6 is the seventh item added, SolidBlueItem, and
            // receives the seventh title, the blue solid data-bar text.
            var title = new[] { ResourceHelper.GetString("BlueDataBar_Tooltip"),
                                ResourceHelper.GetString("GreenDataBar_Tooltip"),
                                ResourceHelper.GetString("RedDataBar_Tooltip"),
                                ResourceHelper.GetString("OrangeDataBar_Tooltip"),
                                ResourceHelper.GetString("LightBlueDataBar_Tooltip"),
                                ResourceHelper.GetString("PurpleDataBar_Tooltip"),
                                ResourceHelper.GetString("BlueSolidDataBar_Tooltip"),
                                ResourceHelper.GetString("GreenSolidDataBar_Tooltip"),
                                ResourceHelper.GetString("RedSolidDataBar_Tooltip"),
                                ResourceHelper.GetString("OrangeSolidDataBar_Tooltip"),
                                ResourceHelper.GetString("LightBlueSolidDataBar_Tooltip"),
                                ResourceHelper.GetString("PurpleSolidDataBar_Tooltip") };

            // The add order fixes both the display order in the gallery and the index each item
            // has in the tooltip loop that follows.
            this.galleryDataBars.Items.Add(gradientBlueItem);
            this.galleryDataBars.Items.Add(gradientGreenItem);
            this.galleryDataBars.Items.Add(gradientRedItem);
            this.galleryDataBars.Items.Add(gradientOrangeItem);
            this.galleryDataBars.Items.Add(gradientLightBlueItem);
            this.galleryDataBars.Items.Add(gradientPurpleItem);

            this.galleryDataBars.Items.Add(SolidBlueItem);
            this.galleryDataBars.Items.Add(SolidGreenItem);
            this.galleryDataBars.Items.Add(SolidRedItem);
            this.galleryDataBars.Items.Add(SolidOrangeItem);
            this.galleryDataBars.Items.Add(SolidLightBlueItem);
            this.galleryDataBars.Items.Add(SolidPurpleItem);

            // Walks indexes 0 to 11 of the gallery, which are exactly the twelve items just added
            // when Items was empty before; title[i] must belong to Items[i]. Changing the number
            // of data-bar items means changing both this bound and the title array, or the
            // indexing goes out of range.
            for (int i = 0; i < 12; i++)
            {
                var item = this.galleryDataBars.Items[i] as ConditionalFormatingItem;
                item.ToolTipTitle = title[i];
                item.ToolTipBodyText = TooltipBodyText;
            }

            // Selectable is false, so clicked items are not kept as a selection; each click is
            // handled only through the handlers attached once containers exist.
            this.galleryDataBars.Selectable = false;
            // GalleryItem containers do not exist yet at this point. The handler waits for
            // generation to finish and only then attaches click handlers, commands and screen
            // tips.
            this.galleryDataBars.ItemContainerGenerator.StatusChanged += GalleryDataBars_ItemContainerGenerator_StatusChanged;

            // Gradient Fill
            this.menuItemMoreRules2_1.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_MoreRules");
            // Color-scale submenu header; its gallery is filled below.
            this.menuItemColorScales.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales");

            this.menuItemMoreRules3.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_MoreRules");
            // One body text shared by all twelve color-scale tooltips. Unlike the data bars,
            // titles are set in each initializer, so no positional pairing with an array is needed
            // here.
            var colorScalesTooltipBodyText = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_Tooltip");
            // The name string, here "GYRScaleItem", is what galleryColorScales_GalleryItem_Click
            // compares to pick the matching CfRuleData preset; renaming an item here needs the
            // same change in that handler, or the click applies nothing.
            var gyrScale = new ConditionalFormatingItem("GYRScaleItem", "pack://application:,,,/ReportDesigner;component/Images/GreenYellowRedScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_GeenYellowRed"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var rygScale = new ConditionalFormatingItem("RYGScaleItem", "pack://application:,,,/ReportDesigner;component/Images/RedYellowGreenScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_RedYellowGreen"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var gwrScale = new ConditionalFormatingItem("GWRScaleItem", "pack://application:,,,/ReportDesigner;component/Images/GreenWhiteRedScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_GreenWhiteRed"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var rwgScale = new ConditionalFormatingItem("RWGScaleItem", "pack://application:,,,/ReportDesigner;component/Images/RedWhiteGreenScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_RedWhiteGreen"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var bwrScale = new ConditionalFormatingItem("BWRScaleItem", "pack://application:,,,/ReportDesigner;component/Images/BlueWhiteRedScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_BlueWhiteRed"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var rwbScale = new ConditionalFormatingItem("RWBScaleItem", "pack://application:,,,/ReportDesigner;component/Images/RedWhiteBlueScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_RedWhiteBlue"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var wrScale = new ConditionalFormatingItem("WRScaleItem", "pack://application:,,,/ReportDesigner;component/Images/WhiteRedScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_WhiteRed"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var rwScale = new ConditionalFormatingItem("RWScaleItem", "pack://application:,,,/ReportDesigner;component/Images/RedWhiteScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_RedWhite"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var gwScale = new ConditionalFormatingItem("GWScaleItem", "pack://application:,,,/ReportDesigner;component/Images/GreenWhiteScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_GreenWhite"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var wgScale = new ConditionalFormatingItem("WGScaleItem", "pack://application:,,,/ReportDesigner;component/Images/WhiteGreenScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_WhiteGreen"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var gyScale = new ConditionalFormatingItem("GYScaleItem", "pack://application:,,,/ReportDesigner;component/Images/GreenYellowScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_GreenYellow"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };
            var ygScale = new ConditionalFormatingItem("YGScaleItem", "pack://application:,,,/ReportDesigner;component/Images/YellowGreenScale32.png", "")
            {
                ToolTipTitle = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ColorScales_YellowGreen"),
                ToolTipBodyText = colorScalesTooltipBodyText,
            };

            // Display order only: click dispatch goes by item name, so reordering these adds does
            // not change which rule an item applies.
            this.galleryColorScales.Items.Add(gyrScale);
            this.galleryColorScales.Items.Add(rygScale);
            this.galleryColorScales.Items.Add(gwrScale);
            this.galleryColorScales.Items.Add(rwgScale);
            this.galleryColorScales.Items.Add(bwrScale);
            this.galleryColorScales.Items.Add(rwbScale);
            this.galleryColorScales.Items.Add(wrScale);
            this.galleryColorScales.Items.Add(rwScale);
            this.galleryColorScales.Items.Add(gwScale);
            this.galleryColorScales.Items.Add(wgScale);
            this.galleryColorScales.Items.Add(gyScale);
            this.galleryColorScales.Items.Add(ygScale);
            // Same non-selectable setting as the data-bar gallery, so clicks act only through the
            // attached handler.
            this.galleryColorScales.Selectable = false;
            // Same deferred wiring: the color-scale containers get their click handler and screen
            // tips when generation completes.
            this.galleryColorScales.ItemContainerGenerator.StatusChanged += GalleryColorScaleRules_ItemContainerGenerator_StatusChanged;

            // Icon Set
            this.menuItemMoreRules4.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_MoreRules");
            // Icon-set header uses its own resource key; the gallery items come from
            // GetIconSetsItems.
            this.menuITemIconSet.Header = ResourceHelper.GetString("ConditionalFormatMenu_IconSetRule");
            // The returned items already carry their category, IconSetType and tooltip title; only
            // the shared tooltip body is added in the loop.
            var iconSetItems = GetIconSetsItems();
            var count = iconSetItems.Count;
            var bodyText = ResourceHelper.GetString("IconSetItem_TooltipBodyText");

            // Iterates the list in order, so the gallery shows the directional, shapes, indicators
            // and ratings groups in the order GetIconSetsItems lists them.
            for (int i = 0; i < count; i++)
            {
                var item = iconSetItems[i];
                item.ToolTipBodyText = bodyText;
                this.galleryIconSet.Items.Add(item);
            }

            // Non-selectable like the other two galleries; the icon-set click handler does the
            // work.
            this.galleryIconSet.Selectable = false;
            // Icon-set containers are wired the same way once their generator reports
            // ContainersGenerated.
            this.galleryIconSet.ItemContainerGenerator.StatusChanged += GalleryIconSet_ItemContainerGenerator_StatusChanged;

            // New rule
            this.menuItemNewRule.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_NewRule");
            // Headers only for the clear and manage entries; their clicks are served by
            // ClearSelectionRules_Click, ClearSheetRules_Click and MenuItemMangeRule_Click below.
            this.menuItemClearRules.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ClearRules");
            this.menuItemClearSelectionRules.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ClearRules_ClearRulesFromSelectedCells");
            this.menuItemClearSheetRules.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ClearRules_ClearAllRules");
            this.menuItemMangeRule.Header = ResourceHelper.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules");
        }

        /// <summary>
        /// Returns 20 icon-set items in four category groups: 7 directional, 5 shapes, 3 indicators
        /// and 5 ratings. Each carries its IconSetType as CommandParameter, which
        /// galleryIconSetScales_GalleryItem_Click casts back to build the rule, so the enum value
        /// and not the item name decides which icon set is applied.
        /// </summary>
        private List<ConditionalFormatingItem> GetIconSetsItems()
        {
            // A new list with new item instances is built on each call.
            return new List<ConditionalFormatingItem>
            {
                // Directional
                new ConditionalFormatingItem("directionalItem1", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3ArrowsColored.png", "")
                {
                    // Category groups the entry under its heading; CommandParameter is also copied
                    // onto the generated GalleryItem by InitConditionalFormatingGalleryItem, while
                    // the click handler reads it from the item held as the container's Content.
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_DirectionalIconSet"),
                    CommandParameter = IconSetType.ThreeArrowsColored,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3ArrowsColored_TooltipTitle")
                },
                new ConditionalFormatingItem("directionalItem2", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3ArrowsGray.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_DirectionalIconSet"),
                    CommandParameter = IconSetType.ThreeArrowsGray,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3ArrowsGray_TooltipTitle")
                },
                new ConditionalFormatingItem("directionalItem3", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3Triangles.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_DirectionalIconSet"),
                    CommandParameter = IconSetType.ThreeTriangles,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3Triangles_TooltipTitle")
                },
                new ConditionalFormatingItem("directionalItem4", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet4ArrowsGray.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_DirectionalIconSet"),
                    CommandParameter = IconSetType.FourArrowsGray,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_4ArrowsGray_TooltipTitle")
                },
                new ConditionalFormatingItem("directionalItem5", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet4ArrowsColored.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_DirectionalIconSet"),
                    CommandParameter = IconSetType.FourArrowsColored,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_4ArrowsColored_TooltipTitle")
                },
                new ConditionalFormatingItem("directionalItem6", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet5ArrowsGray.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_DirectionalIconSet"),
                    CommandParameter = IconSetType.FiveArrowsGray,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_5ArrowsGray_TooltipTitle")
                },
                new ConditionalFormatingItem("directionalItem7", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet5ArrowsColored.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_DirectionalIconSet"),
                    CommandParameter = IconSetType.FiveArrowsColored,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_5ArrowsColored_TooltipTitle")
                },

                // Shapes
                new ConditionalFormatingItem("shapeItem1", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3TrafficLightsUnrimmed.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_ShapesIconSet"),
                    CommandParameter = IconSetType.ThreeTrafficLightsUnrimmed,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3TraficLightsUnrimmed_TooltipTitle")
                },
                new ConditionalFormatingItem("shapeItem2", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3TrafficLightsRimmed.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_ShapesIconSet"),
                    CommandParameter = IconSetType.ThreeTrafficLightsRimmed,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3TraficLightsRimmed_TooltipTitle")
                },
                new ConditionalFormatingItem("shapeItem2", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3Signs.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_ShapesIconSet"),
                    CommandParameter = IconSetType.ThreeSigns,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3Signs_TooltipTitle")
                },
                new ConditionalFormatingItem("shapeItem2", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet4TrafficLights.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_ShapesIconSet"),
                    CommandParameter = IconSetType.FourTrafficLights,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_4TraficLights_TooltipTitle")
                },
                new ConditionalFormatingItem("shapeItem2", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSetRedToBlack.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_ShapesIconSet"),
                    CommandParameter = IconSetType.FourRedToBlack,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_RedToBlack_ToolTipTitle")
                },

                //Indicators
                new ConditionalFormatingItem("indicatorsItem1", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3SymbolsCircled.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_IndicatorsIconSet"),
                    CommandParameter = IconSetType.ThreeSymbolsCircled,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3SymbolsCircled_TooltipTitle")
                },
                new ConditionalFormatingItem("indicatorsItem2", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3SymbolsUncircled.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_IndicatorsIconSet"),
                    CommandParameter = IconSetType.ThreeSymbolsUncircled,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3SymbolsUncircled_TooltipTitle")
                },
                new ConditionalFormatingItem("indicatorsItem3", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3Flags.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_IndicatorsIconSet"),
                    CommandParameter = IconSetType.ThreeFlags,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3Flags_TooltipTitle")
                },

                // Ratings
                new ConditionalFormatingItem("ratingsItem1", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet3Stars.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_RatingsIconSet"),
                    CommandParameter = IconSetType.ThreeStars,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_3Stars_TooltipTitle")
                },
                new ConditionalFormatingItem("ratingsItem2", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet4Ratings.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_RatingsIconSet"),
                    CommandParameter = IconSetType.FourRatings,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_4Ratings_TooltipTitle")
                },
                new ConditionalFormatingItem("ratingsItem3", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet5Quarters.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_RatingsIconSet"),
                    CommandParameter = IconSetType.FiveQuarters,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_5Quarters_TooltipTitle")
                },
                new ConditionalFormatingItem("ratingsItem4", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet5Ratings.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_RatingsIconSet"),
                    CommandParameter = IconSetType.FiveRatings,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_5Ratings_TooltipTitle")
                },
                new ConditionalFormatingItem("ratingsItem5", "pack://application:,,,/ReportDesigner;component/Images/Tabs/Home/ConditionalFormat/IconSet5Boxes.png", "")
                {
                    Category = ResourceHelper.GetString("ConditionalFormatMenu_RatingsIconSet"),
                    CommandParameter = IconSetType.FiveBoxes,
                    ToolTipTitle = ResourceHelper.GetString("IconSet_5Boxes_TooltipTitle")
                },
            };
        }

        /// <summary>
        /// Runs on every status change of the color-scale generator; only the ContainersGenerated
        /// state guarantees that each item has a GalleryItem container to look up. It then attaches
        /// the click handler to every container and copies commands and screen tips onto them.
        /// </summary>
        private void GalleryColorScaleRules_ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
            // Earlier states such as not started or generating occur before containers exist;
            // returning keeps ContainerFromItem from being called too soon.
            if (this.galleryColorScales.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;
            foreach (ConditionalFormatingItem item in this.galleryColorScales.Items)
            {
                // ContainerFromItem maps the ConditionalFormatingItem object added in
                // InitConditionalFormatting to the GalleryItem generated for it.
                GalleryItem galleryItem = this.galleryColorScales.ItemContainerGenerator.ContainerFromItem(item) as GalleryItem;
                // The third argument, handledEventsToo, is true, so this handler still runs when
                // the Click event has already been marked handled earlier on its route.
                galleryItem.AddHandler(GalleryItem.ClickEvent, new System.Windows.RoutedEventHandler(galleryColorScales_GalleryItem_Click), true);
            }

            // Copies each item's command, parameter and tooltip onto its container. Here it runs
            // after the click handlers are attached, the reverse of the other two galleries; the
            // two steps touch different members of the container, so their order is not
            // significant.
            this.InitConditionalFormatingGalleryItem(this.galleryColorScales);
        }

        /// <summary>
        /// Same readiness check as the color-scale handler, wiring the data-bar containers to
        /// galleryDataBars_GalleryItem_Click after their commands and screen tips are set.
        /// </summary>
        private void GalleryDataBars_ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
            if (this.galleryDataBars.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;
            this.InitConditionalFormatingGalleryItem(this.galleryDataBars);

            foreach (ConditionalFormatingItem item in this.galleryDataBars.Items)
            {
                GalleryItem galleryItem = this.galleryDataBars.ItemContainerGenerator.ContainerFromItem(item) as GalleryItem;

                // Attached with handledEventsToo set to true, as for the color scales, so an
                // already handled Click still reaches the rule code.
                galleryItem.AddHandler(GalleryItem.ClickEvent, new RoutedEventHandler(galleryDataBars_GalleryItem_Click), true);
            }
        }

        /// <summary>
        /// Returns the ranges a rule should apply to: every selection range of the active sheet's
        /// view, or, when there is none, a one-cell range at the active cell, so callers always get
        /// at least one reference. The view must be a WorksheetView; otherwise the as-cast yields
        /// null and the following calls throw.
        /// </summary>
        private GrapeCity.Spreadsheet.Reference[] GetSelectedReferences(BelnoRex spread)
        {
            WorksheetView view = spread.Workbook.ActiveSheet.View as WorksheetView;
            view.GetSelection(0);
            int selectionCount = view.SelectionCount;
            GrapeCity.Spreadsheet.Reference[] references;
            // With two selected blocks, SelectionCount is 2 and the array holds GetSelection(0)
            // and GetSelection(1) in that order.
            if (selectionCount > 0)
            {
                references = new GrapeCity.Spreadsheet.Reference[selectionCount];
                for (int i = 0; i < selectionCount; i++)
                    references[i] = view.GetSelection(i);
            }
            else
            {
                // No selection: fall back to the active cell so rule creation and rule clearing
                // still have a target.
                int row, column;
                view.GetActiveCell(out row, out column);
                // A -1 coordinate is replaced by 0, keeping the reference inside the sheet.
                // Example: an active cell reported as row -1, column 3 becomes the single-cell
                // range from (0, 3) to (0, 3).
                if (row == -1)
                    row = 0;
                if (column == -1)
                    column = 0;

                // Start and end row and column are the same, giving a range of exactly one cell.
                references = new GrapeCity.Spreadsheet.Reference[] { new GrapeCity.Spreadsheet.Reference(row, column, row, column) };
            }
            return references;
        }

        /// <summary>
        /// Applies the color-scale preset named by the clicked item to the current selection. The
        /// clicked container is e.Source; its Content is the ConditionalFormatingItem added to the
        /// gallery, and that item's Name chooses one of twelve CfRuleData presets.
        /// </summary>
        private void galleryColorScales_GalleryItem_Click(object sender, RoutedEventArgs e)
        {
            GalleryItem galleryItem = e.Source as GalleryItem;
            // Content holds the item object itself because the items were added directly to the
            // gallery's Items collection.
            ConditionalFormatingItem item = (galleryItem.Content as ConditionalFormatingItem);
            // The workbook is read once and passed to Execute; each rule is created against the
            // active worksheet and the references from GetSelectedReferences.
            Workbook workbook = (Workbook)Spread.Workbook;

            // Names are compared with exact, case-sensitive string equality against the names
            // given when the items were built; a name that matches no branch applies nothing.
            if (item.Name.Equals("GYRScaleItem"))
            {
                // Create binds the preset to the active worksheet and the selected ranges, and
                // Execute is then called on the result with the workbook; the same two-step
                // pattern repeats in every branch below with a different preset.
                CfRuleData.GYR_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("RYGScaleItem"))
            {
                CfRuleData.RYG_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("GWRScaleItem"))
            {
                CfRuleData.GWR_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("RWGScaleItem"))
            {
                CfRuleData.RWG_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("BWRScaleItem"))
            {
                CfRuleData.BWR_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("RWBScaleItem"))
            {
                CfRuleData.RWB_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("WRScaleItem"))
            {
                CfRuleData.WR_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("RWScaleItem"))
            {
                CfRuleData.RW_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("GWScaleItem"))
            {
                CfRuleData.GW_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("WGScaleItem"))
            {
                CfRuleData.WG_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("GYScaleItem"))
            {
                CfRuleData.GY_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("YGScaleItem"))
            {
                CfRuleData.YG_SCALE_RULE.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
        }

        /// <summary>
        /// Applies the data-bar preset named by the clicked item to the current selection,
        /// following the same pattern as the color-scale handler: container from e.Source, item
        /// from its Content, and a chain of exact Name comparisons choosing one of twelve
        /// CfRuleData presets.
        /// </summary>
        private void galleryDataBars_GalleryItem_Click(object sender, RoutedEventArgs e)
        {
            GalleryItem galleryItem = e.Source as GalleryItem;
            ConditionalFormatingItem item = (galleryItem.Content as ConditionalFormatingItem);
            Workbook workbook = (Workbook)Spread.Workbook;

            // These strings must equal the names given to the data-bar items in
            // InitConditionalFormatting, spelling included; an unmatched name applies nothing.
            if (item.Name.Equals("GradientBlueItem"))
            {
                CfRuleData.GradienFillBlue.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("GradientGreenItem"))
            {
                CfRuleData.GradienFillGreen.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("GradientRedItem"))
            {
                CfRuleData.GradienFillRed.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("GradientOrangeItem"))
            {
                CfRuleData.GradienFillYellow.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("GradientLightBlueItem"))
            {
                CfRuleData.GradienFillLightBlue.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("GradientPurplItem"))
            {
                CfRuleData.GradienFillPurple.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("SolidBlueItem"))
            {
                CfRuleData.SolidFillBlue.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("SolidGreenItem"))
            {
                CfRuleData.SolidFillGreen.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("SolidRedItem"))
            {
                CfRuleData.SolidFillRed.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("SolidOrangeItem"))
            {
                CfRuleData.SolidFillYellow.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
            else if (item.Name.Equals("SolidLightBlueItem"))
            {
                CfRuleData.SolidFillLightBlue.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);

            }
            else if (item.Name.Equals("SolidPurplItem"))
            {
                CfRuleData.SolidFillPurple.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
            }
        }

        /// <summary>
        /// Same readiness check for the icon-set gallery; its containers get commands and screen
        /// tips first, then the icon-set click handler.
        /// </summary>
        private void GalleryIconSet_ItemContainerGenerator_StatusChanged(object sender, System.EventArgs e)
        {
            if (this.galleryIconSet.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return;
            this.InitConditionalFormatingGalleryItem(this.galleryIconSet);
            foreach (ConditionalFormatingItem item in this.galleryIconSet.Items)
            {
                GalleryItem galleryItem = this.galleryIconSet.ItemContainerGenerator.ContainerFromItem(item) as GalleryItem;

                galleryItem.AddHandler(GalleryItem.ClickEvent, new RoutedEventHandler(galleryIconSetScales_GalleryItem_Click), true);
            }
        }

        /// <summary>
        /// Copies each item's Command and CommandParameter onto its generated GalleryItem and gives
        /// the container a Fluent ScreenTip built from the item's tooltip title and body text.
        /// Items with no generated container, or with a container that is not a GalleryItem, are
        /// skipped by the pattern match instead of failing.
        /// </summary>
        private void InitConditionalFormatingGalleryItem(Gallery gallery)
        {
            foreach (ConditionalFormatingItem item in gallery.Items)
            {
                if (gallery.ItemContainerGenerator.ContainerFromItem(item) is GalleryItem galleryItem)
                {
                    // Command and CommandParameter are copied so the container carries the item's
                    // command data.
                    galleryItem.Command = item.Command;
                    galleryItem.CommandParameter = item.CommandParameter;

                    // IsRibbonAligned is false so the tip is not aligned to the ribbon, and
                    // MaxWidth 300 limits its width in device-independent units so long body texts
                    // wrap.
                    ScreenTip info = new ScreenTip();
                    info.IsRibbonAligned = false;
                    info.Title = item.ToolTipTitle;
                    info.Text = item.ToolTipBodyText;
                    info.MaxWidth = 300;
                    galleryItem.ToolTip = info;
                }
            }
        }

        /// <summary>
        /// Builds an icon-set rule from the clicked item's IconSetType and applies it to the
        /// current selection, using the same Create-then-Execute steps as the other galleries. The
        /// cast throws if CommandParameter holds anything other than an IconSetType; every item
        /// from GetIconSetsItems sets one.
        /// </summary>
        private void galleryIconSetScales_GalleryItem_Click(object sender, RoutedEventArgs e)
        {
            GalleryItem galleryItem = e.Source as GalleryItem;
            ConditionalFormatingItem item = (galleryItem.Content as ConditionalFormatingItem);
            // The rule is created fresh for each click from the enum value; both boolean arguments
            // are false for every icon set.
            var cfRule = CfRuleData.CreateIconSetRule((IconSetType)item.CommandParameter, false, false);
            Workbook workbook = (Workbook)Spread.Workbook;
            cfRule.Create((Worksheet)Spread.Workbook.ActiveSheet, GetSelectedReferences(Spread)).Execute(workbook);
        }

        /// <summary>
        /// Removes all conditional formats in one range spanning the whole active sheet, from row 0
        /// to RowCount - 1 and column 0 to ColumnCount - 1. Example: a sheet of 200 rows and 20
        /// columns gives Reference(0, 0, 199, 19).
        /// </summary>
        private void ClearSheetRules_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Spread.Workbook.ActiveSheet.Range(new [] {new GrapeCity.Spreadsheet.Reference(0, 0, Spread.Workbook.ActiveSheet.RowCount - 1, Spread.Workbook.ActiveSheet.ColumnCount - 1) }).FormatConditions.Delete();
        }

        /// <summary>
        /// Removes conditional formats only over the selected ranges, or over the active cell when
        /// nothing is selected, exactly as GetSelectedReferences resolves them.
        /// </summary>
        private void ClearSelectionRules_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Spread.Workbook.ActiveSheet.Range(GetSelectedReferences(Spread)).FormatConditions.Delete();
        }
        #endregion

        /// <summary>
        /// Opens the built-in conditional-formatting dialog preset for the highlight-cells entry,
        /// chosen by the MenuItem's Name. The branches differ only in condition type and operator:
        /// Cell with GreaterThan, LessThan, Between or EqualTo, then Text with EqualTo, Date with
        /// GreaterThan and UniqueValues with GreaterThan; every other argument is the same in all
        /// seven calls.
        /// </summary>
        private void HighlightCells_GalleryItem_Click(object sender, RoutedEventArgs e)
        {
            // sender is the element this handler is attached to, so the names compared below must
            // belong to that element; a sender that is not a Fluent.MenuItem makes the Name access
            // throw.
            Fluent.MenuItem item = sender as Fluent.MenuItem;
            IDialog dlg = null;

            if (item.Name.Equals("GreaterThan"))
            {
                //Greater Between
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.Cell,
                                                FormatConditionOperator.GreaterThan,
                                                false,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("LessThan"))
            {
                //Less Between
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.Cell,
                                                FormatConditionOperator.LessThan,
                                                false,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("Between"))
            {
                //Value Between
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.Cell,
                                                FormatConditionOperator.Between,
                                                false,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("EqualTo"))
            {
                //EqualTo
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.Cell,
                                                FormatConditionOperator.EqualTo,
                                                false,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("TextContains"))
            {
                //TextContains
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.Text,
                                                FormatConditionOperator.EqualTo,
                                                false,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("DateOccurring"))
            {
                //Date Occurring
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.Date,
                                                FormatConditionOperator.GreaterThan,
                                                false,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("DuplicateValues"))
            {
                //Duplicate Values
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.UniqueValues,
                                                FormatConditionOperator.GreaterThan,
                                                false,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }

            // A name without a branch leaves dlg null, and nothing opens.
            if (dlg == null)
            {
                return;
            }
            // Owning the dialog by the window that holds the parent keeps it above that window
            // while it is open.
            dlg.Owner = Window.GetWindow(this._parent);
            dlg.Show(double.NaN, double.NaN);
            ((Window)dlg).Closed += ConditionalFormatMenuItems_Closed;
        }

        /// <summary>
        /// Runs when any dialog opened here closes: it detaches itself from that window so the
        /// closed dialog holds no handler on this object, then activates the window holding the
        /// parent so focus returns to the designer.
        /// </summary>
        private void ConditionalFormatMenuItems_Closed(object sender, System.EventArgs e)
        {
            ((Window)sender).Closed -= ConditionalFormatMenuItems_Closed;
            // Uses the parent's window for every dialog, including those whose owner was taken
            // from the spreadsheet's window.
            Window.GetWindow(this._parent).Activate();
        }

        /// <summary>
        /// Opens the built-in dialog for the top/bottom entries, chosen by Name. The four top and
        /// bottom items use TopBottomRule and differ in the fifth argument (false for the
        /// item-count entries, true for the percentage entries) and in TopBottom.Top or Bottom;
        /// AboveAverage and BelowAverage use ExpressionCondition and differ from each other only in
        /// the seventh argument, true versus false.
        /// </summary>
        private void TopBottomRules_GalleryItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses e.Source rather than sender, so the element where the Click originated is
            // inspected even when the handler sits on a containing element; it must be a
            // Fluent.MenuItem or the Name access throws.
            Fluent.MenuItem item = e.Source as Fluent.MenuItem;
            IDialog dlg = null;

            // Example: Top10PercentageItems passes true and TopBottom.Top, while Bottom10Items
            // passes false and TopBottom.Bottom.
            if (item.Name.Equals("Top10Items"))
            {
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.TopBottomRule,
                                                FormatConditionOperator.EqualTo,
                                                false,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("Top10PercentageItems"))
            {
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.TopBottomRule,
                                                FormatConditionOperator.EqualTo,
                                                true,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("Bottom10PercentageItems"))
            {
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.TopBottomRule,
                                                FormatConditionOperator.EqualTo,
                                                true,
                                                TopBottom.Bottom,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("Bottom10Items"))
            {
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.TopBottomRule,
                                                FormatConditionOperator.EqualTo,
                                                false,
                                                TopBottom.Bottom,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("AboveAverage"))
            {
                // AboveAverage passes true as the seventh argument; BelowAverage below is the same
                // call with false there.
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.ExpressionCondition,
                                                FormatConditionOperator.EqualTo,
                                                true,
                                                TopBottom.Top,
                                                true,
                                                0,
                                                0);
            }
            else if (item.Name.Equals("BelowAverage"))
            {
                dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                false,
                                                FormatConditionType.ExpressionCondition,
                                                FormatConditionOperator.EqualTo,
                                                true,
                                                TopBottom.Top,
                                                false,
                                                0,
                                                0);
            }

            // Same guard as the highlight handler: an unmatched name opens nothing.
            if (dlg == null)
            {
                return;
            }
            dlg.Owner = Window.GetWindow(this._parent);
            dlg.Show(double.NaN, double.NaN);
            ((Window)dlg).Closed += ConditionalFormatMenuItems_Closed;
        }

        /// <summary>
        /// Opens the new-rule dialog with the cell-value category preselected.
        /// </summary>
        private void MenuItemMoreRules1Click(object sender, RoutedEventArgs e)
        {
            ShowNewRuleWindow(FormattingRuleCategory.CellValueContains);
        }

        /// <summary>
        /// Opens the new-rule dialog with the top/bottom category preselected.
        /// </summary>
        private void MenuItemMoreRules2Click(object sender, RoutedEventArgs e)
        {
            ShowNewRuleWindow(FormattingRuleCategory.TopBottom);
        }

        /// <summary>
        /// A Tag on the clicked menu item, when set, is parsed as the style rule index for the
        /// new-rule dialog; with no Tag the dialog opens with category 0 and index 0. A Tag of "2"
        /// gives styleRuleIndex 2, while a non-numeric Tag makes int.Parse throw a FormatException.
        /// </summary>
        private void MenuItemMoreRules3Click(object sender, RoutedEventArgs e)
        {
            var menuItem = (MenuItem)sender;
            if(menuItem.Tag == null)
            {
                ShowNewRuleWindow();
                return;
            }

            var styleRuleIndex = int.Parse(menuItem.Tag.ToString());
            ShowNewRuleWindow(styleRuleIndex: styleRuleIndex);
        }

        /// <summary>
        /// Opens the built-in dialog with true as its second argument, where the preset handlers
        /// pass false, plus the category as its int value and the style rule index. A null category
        /// becomes 0; for example, MenuItemMoreRules2Click passes
        /// (int)FormattingRuleCategory.TopBottom.
        /// </summary>
        private void ShowNewRuleWindow(FormattingRuleCategory? category = default, int styleRuleIndex = 0)
        {
            IDialog dlg = BuiltInDialogs.ConditionalFormatting(Spread,
                                                true,
                                                FormatConditionType.Cell,
                                                FormatConditionOperator.GreaterThan,
                                                false,
                                                TopBottom.Bottom,
                                                false,
                                                category.HasValue ? ((int)category.Value) : 0,
                                                styleRuleIndex);
            // The owner here is taken from the spreadsheet's window rather than from the parent's;
            // the Closed handler still refocuses the parent's window.
            dlg.Owner = Window.GetWindow(Spread);
            dlg.Show(double.NaN, double.NaN);
            ((Window)dlg).Closed += ConditionalFormatMenuItems_Closed;
        }

        /// <summary>
        /// Opens the rule manager dialog for the spreadsheet, owned by the spreadsheet's window and
        /// with the same refocus on close as the other dialogs.
        /// </summary>
        private void MenuItemMangeRule_Click(object sender, RoutedEventArgs e)
        {
            IDialog dlg = BuiltInDialogs.FormatConditinalManager(Spread);
            dlg.Owner = Window.GetWindow(Spread);
            dlg.Show(double.NaN, double.NaN);
            ((Window)dlg).Closed += ConditionalFormatMenuItems_Closed;
        }

        #region Inner Members

        /// <summary>
        /// Holds a data-bar choice as a gradient flag and a color; a new instance starts as a
        /// non-gradient bar with color RGB (99, 142, 198) until its fields are assigned.
        /// </summary>
        internal class DataBarInfo
        {
            public bool isGradient = false;

            public System.Windows.Media.Color color = System.Windows.Media.Color.FromRgb(99, 142, 198);
        }

        #endregion
    }
}
