/*
 * Describes a selector editor for a property grid item: a list of possible values or a type to
 * take values from, plus a drop-down or in-line kind. GetEditorStyle picks the resource style
 * according to which of these is set. PrepareEditor turns on in-cell editing and fills the
 * autocomplete list from the possible values when autocomplete is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace DevComponents.WPF.Controls
{
    public class SelectorEditorDescriptor : EditorDescriptor
    {
        private IList _PossibleValues;
        /// <summary>
        /// -1 lies outside the enum and marks the kind as not yet set; the Type getter turns it
        /// into DropDown on first read.
        /// </summary>
        private EditorType _Type = (EditorType) (-1);

        public SelectorEditorDescriptor() : base(false)
        {
        }

        public SelectorEditorDescriptor(params object[] possibleValues)
                : this()
        {
            // The params array itself becomes the list, so the list has a fixed size and adding to
            // PossibleValues later throws NotSupportedException.
            _PossibleValues = possibleValues;
        }

        public override System.Windows.Style GetEditorStyle(PropertyGridItem property)
        {
            // Possible values take precedence: a non-empty list picks the selector style even when
            // PossibleValuesSource is also set. With neither set, null is returned.
            if (PossibleValues != null && PossibleValues.Count > 0)
            {
                return property.TryFindResource(PropertyGridEditor.DefaultSelectorEditorStyleKey) as System.Windows.Style;
            }
            if (PossibleValuesSource != null)
            {
                return property.TryFindResource(PropertyGridEditor.DefaultStaticMemberEditorStyleKey) as System.Windows.Style;
            }

            return null;
        }

        protected internal override void PrepareEditor(PropertyGridEditor editor)
        {
            // Runs before the base preparation, so the editor is prepared with in-cell editing and
            // the list. An autocomplete list assigned elsewhere is kept.
            if(AutoComplete != AutoCompleteMode.None)
            {
                EnableInCellEditing = true;
                if(AutoCompleteList == null)
                {
                    AutoCompleteList = PossibleValues;
                }
            }
            base.PrepareEditor(editor);
        }

        public IList PossibleValues
        {
            get
            {
                if(_PossibleValues == null)
                {
                    _PossibleValues = new List<object>();
                }
                return _PossibleValues;
            }
        }

        public Type PossibleValuesSource { get; set; }

        public enum EditorType
        {
            DropDown,
            InLine
        }

        /// <summary>
        /// Gets or sets the type of the selector editor.
        /// </summary>
        public EditorType Type
        {
            get
            {
                if(_Type == (EditorType)(-1))
                    _Type = EditorType.DropDown;
                return _Type;
            }
            set { _Type = value; }
        }
    }
}
