using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    /// <summary>
    /// Visual style for AdvTree that matches Windows Explorer style implemented by Native rendering mode.
    /// </summary>
    public partial class AdvTreeWindowsExplorerStyle : AdvTreeVisualStyleDictionary
    {
        #region Private variables
        private VisualStylesDictionary _CommonStyles;
        #endregion

        #region Constructor
        public AdvTreeWindowsExplorerStyle(bool mergeCommon)
        {
            if (mergeCommon)
            {
                // Always include common styles
                _CommonStyles = new VisualStylesDictionary();
                // The style is set before the dictionary is merged, and the XAML loaded next can
                // override its resources.
                _CommonStyles.VisualStyle = VisualStyle.WindowsExplorer;
                this.MergedDictionaries.Add(_CommonStyles);
            }

            this.InitializeComponent();
        }
        #endregion

        public void InitializeComponent() { }
    }
}
