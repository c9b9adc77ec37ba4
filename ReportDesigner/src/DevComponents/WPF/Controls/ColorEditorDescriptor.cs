/*
 * Describes the colour property editor for the property grid: it fetches the default colour editor
 * style from resources and carries an editor Type setting. The value -1 marks Type as unset, which
 * lets MergeWithBaseDescriptor inherit a base descriptor's value, and reading Type turns an unset
 * value into ThreeState.
 */
using System;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Color type editor
    /// </summary>
    public class ColorEditorDescriptor:ValueTypeEditorDescriptor
    {
        /// <summary>
        /// Gets inline editor cell style.
        /// </summary>
        /// <param name="property">Target item to retrieve style for.</param>
        public override Style GetEditorStyle(PropertyGridItem property)
        {
            return property.TryFindResource(PropertyGridEditor.DefaultColorEditorStyleKey) as Style;
        }
        internal override void MergeWithBaseDescriptor(EditorDescriptor baseDescriptor)
        {
            base.MergeWithBaseDescriptor(baseDescriptor);

            ColorEditorDescriptor baseColorEditorDescriptor = baseDescriptor as ColorEditorDescriptor;
            // An explicitly set Type always wins; the base's raw field is copied, so a base that
            // is itself unset leaves this one unset too.
            if (baseColorEditorDescriptor == null || _Type != (EditorType)(-1))
                return;

            // Copy base settings
            _Type = baseColorEditorDescriptor._Type;
        }

        private EditorType _Type = (EditorType)(-1);
        public EditorType Type
        {
            get
            {
                // Fills in ThreeState on first read, after which a later merge no longer copies
                // the base's Type.
                if (_Type == (EditorType)(-1))
                    _Type = EditorType.ThreeState;

                return _Type;
            }
            set
            {
                _Type = value;
            }
        }

        public enum EditorType
        {
            DropDown,
            InRow,
            ThreeState,
            InCategory
        }
    }
}
