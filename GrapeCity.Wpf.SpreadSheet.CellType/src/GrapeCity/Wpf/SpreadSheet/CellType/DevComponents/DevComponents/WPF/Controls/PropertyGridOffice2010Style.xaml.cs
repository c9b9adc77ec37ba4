/*
 * Supplies PropertyGrid resources in one of three Office 2010 skins by merging a skin
 * sub-dictionary, found under a per-skin resource key, into this dictionary's merged dictionaries.
 * The constructor can first merge a common style dictionary and then loads the chosen skin.
 * Changing SkinColor removes the old skin dictionary before merging the new one, so the previous
 * skin's resources stop applying. The common dictionary's VisualStyle is kept in step with the
 * skin.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// Defines PropertyGrid elements using Office 2010 visual style.
    /// </summary>
	public partial class PropertyGridOffice2010Style : PropertyGridVisualStyleDictionary
    {
        /// <summary>
        /// Keys under which each skin's ResourceDictionary is expected to be stored in this
        /// dictionary; LoadSkin and UnloadSkin check Contains before reading them.
        /// </summary>
        public static readonly ComponentResourceKey BlueSkinKey = new ComponentResourceKey(typeof(PropertyGridOffice2010Style), "BlueSkinKey");
        public static readonly ComponentResourceKey SilverSkinKey = new ComponentResourceKey(typeof(PropertyGridOffice2010Style), "SilverSkinKey");
        public static readonly ComponentResourceKey BlackSkinKey = new ComponentResourceKey(typeof(PropertyGridOffice2010Style), "BlackSkinKey");

        /// <summary>
        /// Stays null unless the constructor was asked to include common styles, which is why
        /// LoadSkin checks it before setting VisualStyle.
        /// </summary>
        private VisualStylesDictionary _CommonStyles;
        private Office2010SkinColor _SkinColor;

        /// <summary>Initializes a new instance of <see cref="PropertyGridOffice2010Style"/> class.</summary>
        /// <param name="color">Office 2010 color scheme.</param>
        /// <param name="includeCommon">Specifies whether common elements are also defined by this dictionary.</param>
        public PropertyGridOffice2010Style(Office2010SkinColor color, bool includeCommon)
        {
            // Common styles are merged before the skin, so the skin dictionary comes later in
            // MergedDictionaries and wins WPF key lookups over the common one.
            if (includeCommon)
            {
                _CommonStyles = new VisualStylesDictionary();
                this.MergedDictionaries.Add(_CommonStyles);
            }
            InitializeComponent();
            _SkinColor = color;
            LoadSkin(_SkinColor);
        }

        /// <summary>
        /// Gets or sets the Office 2010 skin color.
        /// </summary>
        public Office2010SkinColor SkinColor
        {
            get { return _SkinColor; }
            set
            {
                // Setting the current color again does nothing; otherwise the old skin is removed
                // first so its resources do not mix with the new skin's.
                if (_SkinColor != value)
                {
                    UnloadSkin(_SkinColor);
                    _SkinColor = value;
                    LoadSkin(_SkinColor);
                }
            }
        }

        private void LoadSkin(Office2010SkinColor skin)
        {
            var key = GetSkinKey(skin);
            // An unknown key, or one missing from this dictionary, merges nothing and leaves the
            // common VisualStyle unchanged.
            if (key != null && this.Contains(key))
            {
                this.MergedDictionaries.Add(this[key] as ResourceDictionary);
                if (_CommonStyles != null)
                    _CommonStyles.VisualStyle = GetVisualStyle(skin);
            }
        }

        private void UnloadSkin(Office2010SkinColor skin)
        {
            var key = GetSkinKey(skin);
            if (key != null && this.Contains(key))
            {
                this.MergedDictionaries.Remove(this[key] as ResourceDictionary);
            }
        }

        /// <summary>
        /// Maps each of the three colors to its key; any other enum value yields null, which the
        /// load and unload paths treat as no skin.
        /// </summary>
        private static ComponentResourceKey GetSkinKey(Office2010SkinColor skinColor)
        {
            ComponentResourceKey key = null;
            switch (skinColor)
            {
                case Office2010SkinColor.Blue:
                    key = BlueSkinKey;
                    break;
                case Office2010SkinColor.Black:
                    key = BlackSkinKey;
                    break;
                case Office2010SkinColor.Silver:
                    key = SilverSkinKey;
                    break;
            }
            return key;
        }

        /// <summary>
        /// Unlike GetSkinKey, any color other than Blue or Silver falls through to Office2010Black.
        /// </summary>
        private static VisualStyle GetVisualStyle(Office2010SkinColor color)
        {
            VisualStyle style;
            if (color == Office2010SkinColor.Blue)
                style = VisualStyle.Office2010Blue;
            else if (color == Office2010SkinColor.Silver)
                style = VisualStyle.Office2010Silver;
            else
                style = VisualStyle.Office2010Black;
            return style;
        }

        internal void InitializeComponent() { }
    }
}
