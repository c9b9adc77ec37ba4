/*
 * Resource dictionary that styles the tree with one of three Office 2010 skin colors. Each skin is
 * a nested ResourceDictionary stored under a ComponentResourceKey. Loading merges it into
 * MergedDictionaries and unloading removes it, so changing SkinColor swaps one skin for another.
 * When common styles were requested, their VisualStyle is kept in step with the loaded skin.
 */
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    /// <summary>
    /// Visual style for AdvTree that matches Office 2010 style for Native rendering mode.
    /// </summary>
    public partial class AdvTreeOffice2010Style : AdvTreeVisualStyleDictionary
    {
        #region Private variables
        /// <summary>
        /// Null unless the constructor was asked to merge common styles; LoadSkin checks for this.
        /// </summary>
        private VisualStylesDictionary _CommonStyles;
        private Office2010SkinColor _SkinColor;
        #endregion

        #region Constructor
        public AdvTreeOffice2010Style(Office2010SkinColor color, bool mergeCommon)
        {
            _SkinColor = color;

            // Merged before the skin, so a skin dictionary added later by LoadSkin comes after it
            // and wins on duplicate keys.
            if (mergeCommon)
            {
                // Always include common styles
                _CommonStyles = new VisualStylesDictionary();
                this.MergedDictionaries.Add(_CommonStyles);
            }

            this.InitializeComponent();

            LoadSkin(color);
        }
        #endregion

        #region Public
        /// <summary>
        /// Sets or gets the current skin color.
        /// </summary>
        public Office2010SkinColor SkinColor
        {
            get { return _SkinColor; }
            set
            {
                if (_SkinColor != value)
                {
                    // The old skin is removed using the current color before the field is
                    // overwritten; reversing these lines would leave the old skin merged.
                    UnloadSkin(_SkinColor);
                    _SkinColor = value;
                    LoadSkin(_SkinColor);
                }
            }
        }
        #endregion

        #region Implementation
        private void LoadSkin(Office2010SkinColor skin)
        {
            object skinKey = GetSkinKey(skin);
            // If the key is absent from this dictionary, nothing is merged and the common styles'
            // VisualStyle is left as it was.
            if (skinKey != null && this.Contains(skinKey))
            {
                this.MergedDictionaries.Add((ResourceDictionary)this[skinKey]);
                if (_CommonStyles != null)
                    _CommonStyles.VisualStyle = GetVisualStyle(skin);
            }
        }
        private void UnloadSkin(Office2010SkinColor skin)
        {
            object skinKey = GetSkinKey(skin);
            if (skinKey != null && this.Contains(skinKey))
            {
                this.MergedDictionaries.Remove((ResourceDictionary)this[skinKey]);
            }
        }

        private static ComponentResourceKey GetSkinKey(Office2010SkinColor skinColor)
        {
            ComponentResourceKey resource = null;
            // Any value other than the three cases leaves the key null, so LoadSkin and UnloadSkin
            // do nothing for it.
            switch (skinColor)
            {
                case Office2010SkinColor.Blue:
                    resource = AdvTreeOffice2010Style.BlueSkinKey;
                    break;
                case Office2010SkinColor.Black:
                    resource = AdvTreeOffice2010Style.BlackSkinKey;
                    break;
                case Office2010SkinColor.Silver:
                    resource = AdvTreeOffice2010Style.SilverSkinKey;
                    break;
            }
            return resource;
        }
        private static VisualStyle GetVisualStyle(Office2010SkinColor color)
        {
            VisualStyle style;
            // Everything not Blue or Silver maps to Black; LoadSkin calls this only after
            // GetSkinKey matched, so only the three known colors arrive.
            if (color == Office2010SkinColor.Blue)
                style = VisualStyle.Office2010Blue;
            else if (color == Office2010SkinColor.Silver)
                style = VisualStyle.Office2010Silver;
            else
                style = VisualStyle.Office2010Black;
            return style;
        }

        #region Skin Keys
        public static readonly ComponentResourceKey BlueSkinKey = new ComponentResourceKey(typeof(AdvTreeOffice2010Style), "BlueSkinKey");
        public static readonly ComponentResourceKey SilverSkinKey = new ComponentResourceKey(typeof(AdvTreeOffice2010Style), "SilverSkinKey");
        public static readonly ComponentResourceKey BlackSkinKey = new ComponentResourceKey(typeof(AdvTreeOffice2010Style), "BlackSkinKey");
        #endregion
        #endregion

        public void InitializeComponent() { }
    }
}
