/*
 * Resource dictionary that always merges a scroll-viewer style dictionary, then swaps one skin
 * dictionary in and out of its merged dictionaries whenever SkinColor changes. Each skin
 * dictionary is read from this dictionary's own entries under one of three component resource
 * keys. Because of that, InitializeComponent must run before the constructor first assigns
 * SkinColor. An unknown color or a missing key makes loading or unloading do nothing.
 */
using System.Windows;

namespace DevComponents.WPF.Controls
{
    public partial class Office2010VisualStyleResources : ResourceDictionary
    {
        public static readonly ComponentResourceKey BlueSkinKey = new ComponentResourceKey(typeof(Office2010VisualStyleResources), "BlueSkinKey");
        public static readonly ComponentResourceKey SilverSkinKey = new ComponentResourceKey(typeof(Office2010VisualStyleResources), "SilverSkinKey");
        public static readonly ComponentResourceKey BlackSkinKey = new ComponentResourceKey(typeof(Office2010VisualStyleResources), "BlackSkinKey");

        private Office2010SkinColor _SkinColor;
        public Office2010VisualStyleResources()
            : this(Office2010SkinColor.Blue)
        {
        }
        public Office2010VisualStyleResources(Office2010SkinColor color)
        {
            // Merged first, so any skin dictionary added later sits after it and, by WPF's
            // merged-dictionary lookup order, wins on keys both define.
            this.MergedDictionaries.Add(new ResourceDictionary() { Source = new System.Uri(@"pack://application:,,,/ReportDesigner;component/DevComponents/DevComponents.WPF.Controls/VisualStyle/Office2010UtilityScrollViewerStyle.xaml") });
            InitializeComponent();
            // Goes through the setter, which finds the skin dictionaries by key among the entries
            // InitializeComponent loaded.
            this.SkinColor = color;
        }

        /// <summary>
        /// Gets or sets the color skin of the visual style
        /// </summary>
        public Office2010SkinColor SkinColor
        {
            get { return _SkinColor; }
            set
            {
                if (_SkinColor == value)
                    // No change
                    return;

                // The old skin is removed before the new one is added; going from Blue to Black,
                // the Blue dictionary leaves MergedDictionaries and the Black one joins.
                UnloadSkin(_SkinColor);
                _SkinColor = value;
                LoadSkin(_SkinColor);
            }
        }

        /// <summary>
        /// Loads the control skin based on the skin color
        /// </summary>
        /// <param name="skin">Skin color</param>
        private void LoadSkin(Office2010SkinColor skin)
        {
            object skinKey = GetSkinKey(skin);
            // A color outside Blue, Silver and Black gives a null key and is ignored, as is a key
            // this dictionary does not contain.
            if (skinKey == null || !Contains(skinKey))
                return;
            // The entry stored under the key is itself merged, so the cast throws if that entry is
            // not a ResourceDictionary.
            this.MergedDictionaries.Add((ResourceDictionary)this[skinKey]);
        }

        /// <summary>
        /// Unloads the control skin based on the skin color
        /// </summary>
        /// <param name="skin">Skin color</param>
        private void UnloadSkin(Office2010SkinColor skin)
        {
            object skinKey = GetSkinKey(skin);
            if (skinKey == null || !Contains(skinKey))
                return;
            this.MergedDictionaries.Remove((ResourceDictionary)this[skinKey]);
        }

        private object GetSkinKey(Office2010SkinColor skinColor)
        {
            object skinKey = null;
            switch (skinColor)
            {
                case Office2010SkinColor.Blue:
                    skinKey = BlueSkinKey;
                    break;
                case Office2010SkinColor.Silver:
                    skinKey = SilverSkinKey;
                    break;
                case Office2010SkinColor.Black:
                    skinKey = BlackSkinKey;
                    break;
            }
            return skinKey;
        }
    }
}
