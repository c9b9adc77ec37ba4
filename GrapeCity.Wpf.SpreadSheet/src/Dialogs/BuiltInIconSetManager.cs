/*
 * Builds and caches two lookup tables for the icon-set conditional formatting UI. One maps each
 * icon-set type to a gallery item that carries its tooltip title and a shared tooltip body. The
 * other maps individual icons to localized display names, starting with an entry for no icon.
 * Callers reach both tables through the single shared object returned by Instance, and each table
 * is built on the first read of its property and kept from then on. Neither table reads the other,
 * so they can be requested in any order.
 */
using System.Collections.Generic;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Holds the two cached tables behind a private constructor, so the only object of this type in
    /// use is the one created by Instance.
    /// </summary>
    internal class BuiltInIconSetManager
    {
        /// <summary>
        /// Backing field for Instance. It stays null until the first read of Instance and then
        /// holds the one shared object for the rest of the process.
        /// </summary>
        static BuiltInIconSetManager _instance;

        /// <summary>
        /// Cache behind BuiltInIconSetItems. It stays null until that property is first read, after
        /// which it holds the dictionary returned by GetBuiltInItems.
        /// </summary>
        IDictionary<IconSetType, IconSetConditionalFormattingItem> _builtInIconSetItems;
        /// <summary>
        /// Cache behind BuiltIconSets. It stays null until that property is first read, after which
        /// it holds the filled icon-to-name dictionary.
        /// </summary>
        Dictionary<CfIcon, string> _builtIconSets;

        /// <summary>
        /// Private so that code outside the class cannot create extra objects. The empty body
        /// leaves both caches null, and each property fills its own cache on demand.
        /// </summary>
        BuiltInIconSetManager()
        {
        }

        /// <summary>
        /// Gallery items keyed by icon-set type, with IconSetType.None mapping to the custom item.
        /// All resource strings are looked up on the first read only, so later reads return the
        /// same dictionary and the same item objects. Any change a caller makes to an item is
        /// therefore seen by every later reader.
        /// </summary>
        public IDictionary<IconSetType, IconSetConditionalFormattingItem> BuiltInIconSetItems
        {
            get
            {
                // Lazy build. GetBuiltInItems runs only while the field is null, and once it has
                // returned, the same dictionary is handed out from then on.
                if (_builtInIconSetItems == null) { _builtInIconSetItems = GetBuiltInItems(); }
                return _builtInIconSetItems;
            }
        }

        /// <summary>
        /// Icon Sets in Built-in Icon Setversus originally stored im Spread.
        /// <remarks>
        /// Only IconSets availbale in Menu and Ribbon gallery are uncluded.
        /// </remarks>
        /// </summary>
        public Dictionary<CfIcon, string> BuiltIconSets
        {
            // Fills the dictionary the first time and returns the cached one on every later read.
            // The labels are therefore looked up only once, during the first call.
            get
            {
                // Only the first read enters this block. After that, the populated field
                // short-circuits straight to the return.
                if (_builtIconSets == null) 
                {
                    // Keys are the CfIcon values returned by GetIcon, and Add throws if a key is
                    // already present. So every icon added below must compare unequal to every
                    // earlier key, or the first read fails partway through. When every Add
                    // succeeds, the finished dictionary holds 53 entries: the no-icon entry plus
                    // 52 icons from 17 sets.
                    _builtIconSets = new Dictionary<CfIcon, string>();
                    // The no-icon choice is added first, under CfIcon.NoIcon, with its own label
                    // from the conditional formatting resources.
                    _builtIconSets.Add( CfIcon.NoIcon, ResourceManagers.ConditionalFormatting.GetString("ComboCfIconGallery.NoCellIcon"));

                    // A rule object is created only to call GetIcon(index) on it. The same
                    // variable is reassigned for each icon-set type below, and each icon is paired
                    // with the resource string named after it.
                    IconSetCfRule rule = new IconSetCfRule(IconSetType.ThreeArrowsColored);    
                    // Indices are added from highest to lowest within each set. For this
                    // three-icon set that means 2, then 1, then 0, each with its own label.
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GreenUpArrow)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowSideArrow)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.RedDownArrow)));

                    rule = new IconSetCfRule(IconSetType.ThreeArrowsGray);
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GrayUpArrow)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GraySideArrow)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GrayDownArrow)));

                    rule = new IconSetCfRule(IconSetType.ThreeFlags);
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GreenFlag)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowFlag)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.RedFlag)));

                    rule = new IconSetCfRule(IconSetType.ThreeTrafficLightsUnrimmed);
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GreenCircle)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowCircle)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.RedCircleWithBorder)));

                    rule = new IconSetCfRule(IconSetType.FourTrafficLights);
                    // Only index 0 of this four-icon set is added here. Adding any other index
                    // would need a key not already used by an earlier set, or Add throws.
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.BlackCircleWithBorder)));

                    rule = new IconSetCfRule(IconSetType.ThreeTrafficLightsRimmed);
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GreenTrafficLight)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowTrafficLight)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.RedTrafficLight)));

                    rule = new IconSetCfRule(IconSetType.ThreeSigns);
                    // This set contributes only indices 1 and 0. Index 2 is not added, so nothing
                    // in this table comes from it.
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowTriangle)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.RedDiamond)));

                    rule = new IconSetCfRule(IconSetType.ThreeSymbolsCircled);
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GreenCheckSymbol)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowExclamationSymbol)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.RedCrossSymbol)));

                    rule = new IconSetCfRule(IconSetType.ThreeSymbols);
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GreenCheck)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowExclamation)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.RedCross)));

                    rule = new IconSetCfRule(IconSetType.FourArrowsColored);
                    // Only indices 2 and 1 of this set are added, and the same holds for
                    // FourArrowsGray below.
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowUpInclineArrow)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowDownInclineArrow)));

                    rule = new IconSetCfRule(IconSetType.FourArrowsGray);
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GrayUpInclineArrow)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GrayDownInclineArrow)));

                    rule = new IconSetCfRule(IconSetType.FourRedToBlack);
                    // All four indices of this set are added, counting down from 3 to 0.
                    _builtIconSets.Add(rule.GetIcon(3), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.RedCircle)));
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.PinkCircle)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GrayCircle)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.BlackCircle)));

                    rule = new IconSetCfRule(IconSetType.FiveQuarters);
                    // Indices 3 down to 0 of this five-icon set are added; index 4 is not.
                    _builtIconSets.Add(rule.GetIcon(3), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.CircleWithOneWhiteQuarter)));
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.CircleWithTwoWhiteQuarters)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.CircleWithThreeWhiteQuarters)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.WhiteCircle)));

                    rule = new IconSetCfRule(IconSetType.FiveRatings);
                    // Only index 0 of this set is added. Its other icons are not listed here,
                    // although FourRatings below contributes four entries.
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.SignalMeterWithNoFilledBars)));

                    rule = new IconSetCfRule(IconSetType.FourRatings);
                    _builtIconSets.Add(rule.GetIcon(3), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.SignalMeterWithFourFilledBars)));
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.SignalMeterWithThreeFilledBars)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.SignalMeterWithTwoFilledBars)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.SignalMeterWithOneFilledBar)));

                    rule = new IconSetCfRule(IconSetType.ThreeStars);
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GoldStar)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.HalfGoldStar)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.SilverStar)));

                    rule = new IconSetCfRule(IconSetType.ThreeTriangles);
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.GreenUpTriangle)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.YellowDash)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.RedDownTriangle)));

                    rule = new IconSetCfRule(IconSetType.FiveBoxes);
                    // This is the only set whose index 4 is added. All five of its icons appear,
                    // counting down from 4 to 0.
                    _builtIconSets.Add(rule.GetIcon(4), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.FourFilledBoxes)));
                    _builtIconSets.Add(rule.GetIcon(3), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.ThreeFilledBoxes)));
                    _builtIconSets.Add(rule.GetIcon(2), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.TwoFilledBoxes)));
                    _builtIconSets.Add(rule.GetIcon(1), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.OneFilledBox)));
                    _builtIconSets.Add(rule.GetIcon(0), ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.ZeroFilledBoxes)));
                }
                // Returns the cached instance, so callers that modify the dictionary change it for
                // every later reader.
                return _builtIconSets;
            }
        }

        /// <summary>
        /// Creates one gallery item for each of 20 icon-set types. Each item gets AddSubItems, a
        /// tooltip title from its own resource key, and the shared body text. The items and the
        /// custom item are then collected into a new dictionary with 21 entries. It is called only
        /// from BuiltInIconSetItems while that cache is empty.
        /// </summary>
        IDictionary<IconSetType, IconSetConditionalFormattingItem> GetBuiltInItems()
        {
            // The body text is looked up once and assigned to every item below, so all 20 items
            // share the same string.
            string bodyText = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSetItem_TooltipBodyText));

            // The first two items are built from a CfIcon made with the set type and 255. The
            // others use the constructor that takes only the IconSetType. The dictionary key comes
            // from each item's IconSetType property, not from the constructor argument.
            IconSetConditionalFormattingItem item_ThreeArrowsColored = new IconSetConditionalFormattingItem(new CfIcon(IconSetType.ThreeArrowsColored, 255));
            item_ThreeArrowsColored.AddSubItems();
            item_ThreeArrowsColored.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3ArrowsColored_TooltipTitle));
            item_ThreeArrowsColored.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_ThreeArrowsGray = new IconSetConditionalFormattingItem(new CfIcon(IconSetType.ThreeArrowsGray, 255));
            item_ThreeArrowsGray.AddSubItems();
            item_ThreeArrowsGray.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3ArrowsGray_TooltipTitle));
            item_ThreeArrowsGray.ToolTipBodyText = bodyText;

            // The same three steps repeat for each remaining type: construct the item, call
            // AddSubItems, then set its tooltip title and body text.
            IconSetConditionalFormattingItem item_ThreeFlags = new IconSetConditionalFormattingItem(IconSetType.ThreeFlags);
            item_ThreeFlags.AddSubItems();
            item_ThreeFlags.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3Flags_TooltipTitle));
            item_ThreeFlags.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_ThreeTrafficLightsUnrimmed = new IconSetConditionalFormattingItem(IconSetType.ThreeTrafficLightsUnrimmed);
            item_ThreeTrafficLightsUnrimmed.AddSubItems();
            item_ThreeTrafficLightsUnrimmed.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3TraficLightsUnrimmed_TooltipTitle));
            item_ThreeTrafficLightsUnrimmed.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_ThreeTrafficLightsRimmed = new IconSetConditionalFormattingItem(IconSetType.ThreeTrafficLightsRimmed);
            item_ThreeTrafficLightsRimmed.AddSubItems();
            item_ThreeTrafficLightsRimmed.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3TraficLightsRimmed_TooltipTitle));
            item_ThreeTrafficLightsRimmed.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_ThreeSigns = new IconSetConditionalFormattingItem(IconSetType.ThreeSigns);
            item_ThreeSigns.AddSubItems();
            item_ThreeSigns.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3Signs_TooltipTitle));
            item_ThreeSigns.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_ThreeSymbolsCircled = new IconSetConditionalFormattingItem(IconSetType.ThreeSymbolsCircled);
            item_ThreeSymbolsCircled.AddSubItems();
            item_ThreeSymbolsCircled.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3SymbolsCircled_TooltipTitle));
            item_ThreeSymbolsCircled.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_ThreeSymbols = new IconSetConditionalFormattingItem(IconSetType.ThreeSymbols);
            item_ThreeSymbols.AddSubItems();
            item_ThreeSymbols.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3SymbolsUncircled_TooltipTitle));
            item_ThreeSymbols.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_ThreeStars = new IconSetConditionalFormattingItem(IconSetType.ThreeStars);
            item_ThreeStars.AddSubItems();
            item_ThreeStars.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3Stars_TooltipTitle));
            item_ThreeStars.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_ThreeTriangles = new IconSetConditionalFormattingItem(IconSetType.ThreeTriangles);
            item_ThreeTriangles.AddSubItems();
            item_ThreeTriangles.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_3Triangles_TooltipTitle));
            item_ThreeTriangles.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FourArrowsColored = new IconSetConditionalFormattingItem(IconSetType.FourArrowsColored);
            item_FourArrowsColored.AddSubItems();
            item_FourArrowsColored.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_4ArrowsColored_TooltipTitle));
            item_FourArrowsColored.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FourArrowsGray = new IconSetConditionalFormattingItem(IconSetType.FourArrowsGray);
            item_FourArrowsGray.AddSubItems();
            item_FourArrowsGray.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_4ArrowsGray_TooltipTitle));
            item_FourArrowsGray.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FourRedToBlack = new IconSetConditionalFormattingItem(IconSetType.FourRedToBlack);
            item_FourRedToBlack.AddSubItems();
            item_FourRedToBlack.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_RedToBlack_ToolTipTitle));
            item_FourRedToBlack.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FourRatings = new IconSetConditionalFormattingItem(IconSetType.FourRatings);
            item_FourRatings.AddSubItems();
            item_FourRatings.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_4Ratings_TooltipTitle));
            item_FourRatings.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FourTrafficLights = new IconSetConditionalFormattingItem(IconSetType.FourTrafficLights);
            item_FourTrafficLights.AddSubItems();
            item_FourTrafficLights.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_4TraficLights_TooltipTitle));
            item_FourTrafficLights.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FiveArrowsColored = new IconSetConditionalFormattingItem(IconSetType.FiveArrowsColored);
            item_FiveArrowsColored.AddSubItems();
            item_FiveArrowsColored.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_5ArrowsColored_TooltipTitle));
            item_FiveArrowsColored.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FiveArrowsGray = new IconSetConditionalFormattingItem(IconSetType.FiveArrowsGray);
            item_FiveArrowsGray.AddSubItems();
            item_FiveArrowsGray.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_5ArrowsGray_TooltipTitle));
            item_FiveArrowsGray.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FiveRatings = new IconSetConditionalFormattingItem(IconSetType.FiveRatings);
            item_FiveRatings.AddSubItems();
            item_FiveRatings.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_5Ratings_TooltipTitle));
            item_FiveRatings.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FiveQuarters = new IconSetConditionalFormattingItem(IconSetType.FiveQuarters);
            item_FiveQuarters.AddSubItems();
            item_FiveQuarters.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_5Quarters_TooltipTitle));
            item_FiveQuarters.ToolTipBodyText = bodyText;

            IconSetConditionalFormattingItem item_FiveBoxes = new IconSetConditionalFormattingItem(IconSetType.FiveBoxes);
            item_FiveBoxes.AddSubItems();
            item_FiveBoxes.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.IconSet_5Boxes_TooltipTitle));
            item_FiveBoxes.ToolTipBodyText = bodyText;

            // Dictionary keys come from each item's IconSetType, and Add throws if two items
            // report the same type or one reports None. Such a collision would make the first read
            // of BuiltInIconSetItems fail.
            Dictionary<IconSetType, IconSetConditionalFormattingItem> cf = new Dictionary<IconSetType, IconSetConditionalFormattingItem>();

            // Custom is read from a static member of the item class rather than constructed here.
            // The title set below is therefore applied to whatever object that member returns.
            IconSetConditionalFormattingItem custom = IconSetConditionalFormattingItem.Custom;

            // The custom item gets only a title from the ColorDialog_Custom resource, unlike the
            // built-in items, which also get the shared body text.
            custom.ToolTipTitle = ResourceManagers.ConditionalFormatting.GetString(nameof(ResourceStrings.ColorDialog_Custom));
            // The custom item is stored under IconSetType.None, which is how a lookup for None
            // reaches it. It is added first, so no built-in item can use None without causing Add
            // to throw.
            cf.Add(IconSetType.None, custom);

            // The remaining 20 entries are added in the same order the items were created above.
            cf.Add(item_ThreeArrowsColored.IconSetType, item_ThreeArrowsColored);
            cf.Add(item_ThreeArrowsGray.IconSetType, item_ThreeArrowsGray);
            cf.Add(item_ThreeFlags.IconSetType, item_ThreeFlags);
            cf.Add(item_ThreeTrafficLightsUnrimmed.IconSetType, item_ThreeTrafficLightsUnrimmed);
            cf.Add(item_ThreeTrafficLightsRimmed.IconSetType, item_ThreeTrafficLightsRimmed);
            cf.Add(item_ThreeSigns.IconSetType, item_ThreeSigns);
            cf.Add(item_ThreeSymbolsCircled.IconSetType, item_ThreeSymbolsCircled);
            cf.Add(item_ThreeSymbols.IconSetType, item_ThreeSymbols);
            cf.Add(item_ThreeStars.IconSetType, item_ThreeStars);
            cf.Add(item_ThreeTriangles.IconSetType, item_ThreeTriangles);
            cf.Add(item_FourArrowsColored.IconSetType, item_FourArrowsColored);
            cf.Add(item_FourArrowsGray.IconSetType, item_FourArrowsGray);
            cf.Add(item_FourRedToBlack.IconSetType, item_FourRedToBlack);
            cf.Add(item_FourRatings.IconSetType, item_FourRatings);
            cf.Add(item_FourTrafficLights.IconSetType, item_FourTrafficLights);
            cf.Add(item_FiveArrowsColored.IconSetType, item_FiveArrowsColored);
            cf.Add(item_FiveArrowsGray.IconSetType, item_FiveArrowsGray);
            cf.Add(item_FiveRatings.IconSetType, item_FiveRatings);
            cf.Add(item_FiveQuarters.IconSetType, item_FiveQuarters);
            cf.Add(item_FiveBoxes.IconSetType, item_FiveBoxes);
            // The new dictionary is handed to BuiltInIconSetItems, which stores it, so this method
            // runs at most once through that property.
            return cf;
        }

        /// <summary>
        /// Single access point for the shared object. The private constructor means no other code
        /// path in this class produces one.
        /// </summary>
        public static BuiltInIconSetManager Instance
        {
            get
            {
                // Creates the object on the first read only. Later reads return that same object,
                // along with whatever tables it has already cached.
                if (_instance == null) { _instance = new BuiltInIconSetManager(); }
                return _instance;
            }
        }
    }
}
