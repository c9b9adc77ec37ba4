using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Descriptor for enum and nullable enum properties, with optional display names given in the
    /// order of the enum values.
    /// </summary>
    public class EnumEditorDescriptor : ValueTypeEditorDescriptor
    {
        #region Internal Variables

        private IList _DisplayNames;

        #endregion
        /// <summary>
        /// Creates new instance of EnumEditorDescriptor class.
        /// </summary>
        public EnumEditorDescriptor()
            : this(false, EditorType.DropDown, null)
        {
            
        }

        ///<summary>
        /// Creates a new instance of EnumEditorDescriptor class.
        ///</summary>
        ///<param name="displayNames">A list of string values for each possible enum value that is sequenced in same order as Enum values.</param>
        public EnumEditorDescriptor(params string[] displayNames)
            : this(false, EditorType.DropDown, displayNames)
        {

        }

        private EditorType _Type = (EditorType)(-1);
        public EnumEditorDescriptor(bool enableInCellEditing, EditorType type, params string[] displayNames)
            : base(enableInCellEditing)
        {
            this.Type = type;
            // The array is kept as given. The parameterless constructor passes null, so
            // DisplayNames then creates an empty list on first read.
            this._DisplayNames = displayNames;
            this.SeparatorToken = ", ";
        }

        #region Methods
        /// <summary>
        /// Returns style that should be applied to PropertyGridEditor (ContentPresenter) in order to display editor.
        /// Style is looked up in the application resources by default so set appropriate values for TargetType and DataType and other related attributes.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public override Style GetEditorStyle(PropertyGridItem property)
        {
            if (property != null)
                return property.TryFindResource(PropertyGridEditor.DefaultEnumEditorStyleKey) as Style;
            return null;
        }
        /// <summary>
        /// Prepares editor for the property. Override if you need to perform special editor preparation.
        /// </summary>
        /// <param name="editor"></param>
        protected internal override void PrepareEditor(PropertyGridEditor editor)
        {
            // Auto-complete forces in-cell editing on, which also marks it as explicit so the base
            // call pushes it to the editor. The list is built from the enum only when none was
            // supplied.
            if (this.AutoComplete != AutoCompleteOptions.Off)
            {
                this.EnableInCellEditing = true;
                if(this.AutoCompleteList == null)
                    this.AutoCompleteList = GetAutoCompleteList(editor);
            }
            Type enumType = GetEnumType(editor.Property);
            // For Flags enums the drop-down stays open on click, so several values can be toggled.
            bool isFlags = enumType != null && enumType.GetCustomAttributes(typeof(FlagsAttribute), true).Count() > 0;
            editor.DropDownClosesOnClick = !isFlags;
            // Called last so that the EnableInCellEditing assigned above is applied.
            base.PrepareEditor(editor);
        }

        internal override void MergeWithBaseDescriptor(EditorDescriptor baseDescriptor)
        {
            EnumEditorDescriptor baseEnum = baseDescriptor as EnumEditorDescriptor;
            if (baseEnum != null)
            {
                if(this._Type == (EditorType)(-1))
                    this._Type = baseEnum.Type;
            }
            base.MergeWithBaseDescriptor(baseDescriptor);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the editor type that determines how enum values are presented to the user. By default value is set to Dropdown.
        /// </summary>
        public EditorType Type
        {
            get
            {
                if (_Type == (EditorType)(-1))
                    _Type = EditorType.DropDown;
                return _Type;
            }
            set { _Type = value; }
        }
        /// <summary>
        /// Returns a list of enum display names or creates default if not set.
        /// </summary>
        public IList DisplayNames
        {
            get
            {
                if (_DisplayNames == null)
                    _DisplayNames = new List<String>();
                return _DisplayNames;
            }
            set { _DisplayNames = value; }
        }
        /// <summary>
        /// Gets or sets a token displayed between strings when multiple enum values are selected. Default is coma followed by space.
        /// </summary>
        public string SeparatorToken { get; set; }

        #endregion
        private IList GetAutoCompleteList(PropertyGridEditor editor)
        {
            Type enumType = GetEnumType(editor.Property);
            // For a property that is not an enum, the configured display names are used as they
            // are.
            if (enumType == null)
                return this.DisplayNames;
            Array values = enumType.GetEnumValues();
            List<string> displayNames = new List<string>(values.Length);

            foreach (var v in values)
            {
                // Unboxing to int requires an int-based enum; any other underlying type throws
                // InvalidCastException.
                displayNames.Add(GetEnumName(enumType, (int)v, this.DisplayNames, values));
            }
            return displayNames;
        }
        internal static Type GetEnumType(PropertyGridProperty property)
        {
            // Returns the enum type itself, the enum underlying a Nullable, or null.
            Type propertyType = property == null ? null : property.PropertyType;
            if (propertyType != null && !propertyType.IsEnum)
            {
                if (propertyType.IsNullable())
                {
                    propertyType = Nullable.GetUnderlyingType(propertyType);
                    if (!propertyType.IsEnum)
                        propertyType = null;
                }
                else
                    propertyType = null;
            }
            return propertyType;
        }
        internal static string GetEnumName(Type enumType, int value, IList displayNames, Array enumValues) 
        {
            if (displayNames != null)
            {
                int index = enumValues.IndexOf(value);
                // Display names are picked by position within the enum values; positions outside
                // the list fall back to the member name.
                if (index >= 0 && index < displayNames.Count)
                    return (string)displayNames[index];
            }

            // The value must be a defined member. Otherwise GetEnumName returns null and GetField
            // throws.
            string displayName = enumType.GetEnumName(value);
            var att = enumType.GetField(displayName).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            // A DescriptionAttribute on the member overrides its name.
            return att == null ? displayName : att.Description;
        }
        #region EditorType Enum

        public enum EditorType
        {
            /// <summary>
            /// Enum values are displayed in dropdown and user can select between possible choices.
            /// </summary>
            DropDown,
            /// <summary>
            /// Enum values are displayed in-line with labels.
            /// </summary>
            InLine
        }
        #endregion
    }
}
