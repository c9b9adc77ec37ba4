namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    /// <summary>
    /// Visual style matching Visual Studio 2010 theme.
    /// </summary>
	public partial class PropertyGridVS2010Style
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyGridVS2010Style"/> class.
        /// </summary>
        /// <param name="mergeCommon">Merges <see cref="VisualStylesDictionary"/> to this dictionary.</param>
        public PropertyGridVS2010Style(bool mergeCommon)
        {
            // Common styles are merged first so the XAML loaded next can resolve resources from
            // them.
            if (mergeCommon)
                this.MergedDictionaries.Add(new VisualStylesDictionary());
            InitializeComponent();
        }

        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.IMergedDictionaries MergedDictionaries { get; set; }
        internal void InitializeComponent() { }
    }
}
