using Fluent;

namespace ReportDesign.Views
{
    // The controls that InitializeComponent (ChartDesignRibbonTabItem.QuickLayoutAndColors.cs) builds in code.
    partial class ChartDesignRibbonTabItem
    {
        bool _contentLoaded;

        internal ChartDesignRibbonTabItem chartDesignTabItem;
        internal RibbonGroupBox grpChartLayouts;
        internal DropDownButton btnAddChartElement;
        internal DropDownButton btnQuickLayout;
        internal Gallery galQuickLayout;
        internal RibbonGroupBox grpChartStyles;
        internal DropDownButton btnChangeColors;
        internal Gallery galChangeColors;
        internal Gallery galleryChartStyles;
        internal RibbonGroupBox grpData;
        internal Fluent.Button btnSwitchRowColumn;
        internal Fluent.Button btnSelectData;
        internal RibbonGroupBox grpType;
        internal Fluent.Button btnChangeChartType;

        // The tab is built in code: there is no markup to connect.
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
        }
    }
}
