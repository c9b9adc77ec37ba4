namespace ReportDesign.Properties
{
    /// <summary>
    /// The designer's string resources (Properties/Resources.resx), one property a key.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Created on the first read of ResourceManager and reused for every lookup after that.
        /// </summary>
        static System.Resources.ResourceManager _resourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new System.Resources.ResourceManager("ReportDesign.Properties.Resources", typeof(Resources).Assembly);
                return _resourceManager;
            }
        }

        /// <summary>
        /// While this is null, lookups use the current UI culture. Setting it changes every string
        /// read afterwards, because no property caches its text.
        /// </summary>
        internal static System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property looks its key up on every read. The key string must stay equal to the key
        /// in the .resx file, because a key the resources lack gives null rather than an error.
        /// Renaming a property does not rename its key.
        /// </summary>
        internal static string About_AssemblyVersionPrompt => ResourceManager.GetString("About_AssemblyVersionPrompt", Culture);
        internal static string About_CopyRight => ResourceManager.GetString("About_CopyRight", Culture);
        internal static string About_DialogTitle => ResourceManager.GetString("About_DialogTitle", Culture);
        internal static string About_FileVersionPrompt => ResourceManager.GetString("About_FileVersionPrompt", Culture);
        internal static string About_LawInformation => ResourceManager.GetString("About_LawInformation", Culture);
        internal static string About_ManufacturerName => ResourceManager.GetString("About_ManufacturerName", Culture);
        internal static string About_OKButtonCaption => ResourceManager.GetString("About_OKButtonCaption", Culture);
        internal static string About_ProductName => ResourceManager.GetString("About_ProductName", Culture);
        internal static string About_ProductSeries => ResourceManager.GetString("About_ProductSeries", Culture);
        internal static string About_VersionPrompt => ResourceManager.GetString("About_VersionPrompt", Culture);
        internal static string About_WebURL => ResourceManager.GetString("About_WebURL", Culture);
        /// <summary>
        /// Captions and tooltips for the separator between the spread pane and the designer pane:
        /// the two tab headers, plus collapse, expand and swap.
        /// </summary>
        internal static string DesignSurface_Separator_CollapsePane_Tooltip => ResourceManager.GetString("DesignSurface_Separator_CollapsePane_Tooltip", Culture);
        internal static string DesignSurface_Separator_DesignerTabHeader => ResourceManager.GetString("DesignSurface_Separator_DesignerTabHeader", Culture);
        internal static string DesignSurface_Separator_DesignerTabHeader_Tooltip => ResourceManager.GetString("DesignSurface_Separator_DesignerTabHeader_Tooltip", Culture);
        internal static string DesignSurface_Separator_ExpandPane_Tooltip => ResourceManager.GetString("DesignSurface_Separator_ExpandPane_Tooltip", Culture);
        internal static string DesignSurface_Separator_SpreadTabHeader => ResourceManager.GetString("DesignSurface_Separator_SpreadTabHeader", Culture);
        internal static string DesignSurface_Separator_SpreadTabHeader_Tooltip => ResourceManager.GetString("DesignSurface_Separator_SpreadTabHeader_Tooltip", Culture);
        internal static string DesignSurface_Separator_SwapPanes_Tooltip => ResourceManager.GetString("DesignSurface_Separator_SwapPanes_Tooltip", Culture);
        /// <summary>
        /// Caption for the name box of the formula bar.
        /// </summary>
        internal static string FormulaBar_NameBox => ResourceManager.GetString("FormulaBar_NameBox", Culture);
        /// <summary>
        /// Captions of the colour selector used by the font commands: the automatic and no-fill
        /// choices, the theme and standard colour groups, and the entry that opens more colours.
        /// </summary>
        internal static string Ribbon_Home_Font_ColorSelector_Automatic => ResourceManager.GetString("Ribbon_Home_Font_ColorSelector_Automatic", Culture);
        internal static string Ribbon_Home_Font_ColorSelector_MoreColors => ResourceManager.GetString("Ribbon_Home_Font_ColorSelector_MoreColors", Culture);
        internal static string Ribbon_Home_Font_ColorSelector_NoFill => ResourceManager.GetString("Ribbon_Home_Font_ColorSelector_NoFill", Culture);
        internal static string Ribbon_Home_Font_ColorSelector_StandardColors => ResourceManager.GetString("Ribbon_Home_Font_ColorSelector_StandardColors", Culture);
        internal static string Ribbon_Home_Font_ColorSelector_ThemeColors => ResourceManager.GetString("Ribbon_Home_Font_ColorSelector_ThemeColors", Culture);
        /// <summary>
        /// Names of the alternating-row style and its light, medium and dark variants.
        /// </summary>
        internal static string Ribbon_Home_Styles_AlternatingRow => ResourceManager.GetString("Ribbon_Home_Styles_AlternatingRow", Culture);
        internal static string Ribbon_Home_Styles_AlternatingRow_Dark => ResourceManager.GetString("Ribbon_Home_Styles_AlternatingRow_Dark", Culture);
        internal static string Ribbon_Home_Styles_AlternatingRow_Light => ResourceManager.GetString("Ribbon_Home_Styles_AlternatingRow_Light", Culture);
        internal static string Ribbon_Home_Styles_AlternatingRow_Medium => ResourceManager.GetString("Ribbon_Home_Styles_AlternatingRow_Medium", Culture);
        /// <summary>
        /// Rule descriptions for average rules. The ten key suffixes are the ten
        /// AverageConditionType member names, so adding a member to that enum needs a matching key
        /// and property here.
        /// </summary>
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above1StdDev => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above1StdDev", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above2StdDev => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above2StdDev", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above3StdDev => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Above3StdDev", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below1StdDev => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below1StdDev", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below2StdDev => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below2StdDev", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below3StdDev => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_Below3StdDev", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_EqualOrAbove => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_EqualOrAbove", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_EqualOrBelow => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_AverageRule_EqualOrBelow", Culture);
        /// <summary>
        /// Rule descriptions for date-occurring rules. The ten key suffixes are the ten
        /// DateOccurringType member names, so the two must change together.
        /// </summary>
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Last7Days => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Last7Days", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_LastMonth => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_LastMonth", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_LastWeek => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_LastWeek", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_NextMonth => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_NextMonth", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_NextWeek => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_NextWeek", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_ThisMonth => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_ThisMonth", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_ThisWeek => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_ThisWeek", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Today => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Today", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Tomorrow => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Tomorrow", Culture);
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Yesterday => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_DateOccurringRule_Yesterday", Culture);
        /// <summary>
        /// Description of a unique-values rule.
        /// </summary>
        internal static string Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_UniqueRule => ResourceManager.GetString("Ribbon_Home_Styles_ConditionalFormatting_ManageRules_RuleDesc_UniqueRule", Culture);
    }
}
