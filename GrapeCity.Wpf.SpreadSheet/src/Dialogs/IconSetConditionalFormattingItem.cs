/*
 * Models one entry of an icon-set picker, holding either a whole icon set or a single icon. The
 * IconSetType constructor makes a set entry with Icon set to NoIcon. AddSubItems must then run
 * before SubItems or Icons are read, since both stay null until it does.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    [Browsable(true)]
    internal class IconSetConditionalFormattingItem
    {
        static IconSetConditionalFormattingItem()
        {
            // The shared Custom entry uses NumberOfIconSets as its type.
            Custom = new IconSetConditionalFormattingItem(IconSetType.NumberOfIconSets);
        }

        internal static IconSetConditionalFormattingItem Custom;
        internal CfIcon[] Icons;
        private List<IconSetConditionalFormattingItem> _subItems;

        public List<IconSetConditionalFormattingItem> SubItems
        {
            get { return _subItems; }
        }

        public CfIcon Icon { get; set; }
        public string ToolTipTitle { get; set; }

        internal string Name;
        internal string Text;
        internal string ToolTipBodyText;
        public IconSetType IconSetType { get; set; }

        /// <summary>
        /// Each call replaces both lists, building them from a fresh IconSetCfRule for the current
        /// IconSetType, so a later change to that type only shows after another call.
        /// </summary>
        internal void AddSubItems()
        {
            _subItems = new List<IconSetConditionalFormattingItem>();

            IconSetCfRule rule = new IconSetCfRule(this.IconSetType);

            int count = rule.GetIconsCount();
            Icons = new CfIcon[count];
            // Both collections are filled in the same order, so Icons[i] is the same icon as
            // SubItems[i].Icon.
            for (int i = 0; i < count; i++)
            {
                CfIcon icon = rule.GetIcon(i);
                _subItems.Add(new IconSetConditionalFormattingItem(icon));
                Icons[i] = icon;
            }
        }

        public IconSetConditionalFormattingItem(IconSetType type)
        {
            this.IconSetType = type;
            Icon = CfIcon.NoIcon;
        }

        /// <summary>
        /// Builds a single-icon entry whose IconSetType comes from the icon itself rather than from
        /// a caller.
        /// </summary>
        public IconSetConditionalFormattingItem(CfIcon icon)
        {
            Icon = icon;
            IconSetType = icon.IconSet;
        }
    }
}
