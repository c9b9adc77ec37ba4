using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;

namespace DevComponents.WPF.Controls {
    /// <summary>
    /// Defines rules and overriding behavior of properties which are being rendered by the PropertyGrid.
    /// </summary>
    /// <remarks>
    /// This class provides a level of indirection between the parent object being rendered by the PropertyGrid and the property gird itself.
    /// Without this class, all types (classes/structs) being rendered within a PropertyGrid would have to explicitly implement the PropertyGrid
    /// design rules.  Additionally, designing rules against those object properties would not be possible in all cases.
    /// 
    /// This class also allows for logic specific to only the PropertyGrid without the need to clutter the parent object from which the
    /// properties were reflected for display.
    /// </remarks>
    public class PropertyDefinition : FrameworkContentElement {
		/// <summary>
		/// Identifies the <see cref="AllowResetOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AllowResetOverrideProperty = DependencyProperty.Register("AllowResetOverride", typeof(bool?), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="CategoryOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CategoryOverrideProperty = DependencyProperty.Register("CategoryOverride", typeof(string), typeof(PropertyDefinition));
		/// <summary>
		/// Identifies the <see cref="CategorySortStringOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CategorySortStringOverrideProperty = DependencyProperty.Register("CategorySortStringOverride", typeof(string), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="DescriptionOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DescriptionOverrideProperty = DependencyProperty.Register("DescriptionOverride", typeof(string), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="DisplayNameOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DisplayNameOverrideProperty = DependencyProperty.Register("DisplayNameOverride", typeof(string), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="EditorDescriptorOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty EditorDescriptorOverrideProperty = DependencyProperty.Register("EditorDescriptorOverride", typeof(EditorDescriptor), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="EditorStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty EditorStyleProperty = DependencyProperty.Register("EditorStyle", typeof(Style), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="MaxSubPropertyLevelOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MaxSubPropertyLevelOverrideProperty = DependencyProperty.Register("MaxSubPropertyLevelOverride", typeof(int), typeof(PropertyDefinition), new PropertyMetadata(0));
		/// <summary>
		/// Identifies the <see cref="PropertyGridItemStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PropertyGridItemStyleProperty = DependencyProperty.Register("PropertyGridItemStyle", typeof(Style), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="ShowPropertyOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowPropertyOverrideProperty = DependencyProperty.Register("ShowPropertyOverride", typeof(bool?), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="ShowSubPropertiesOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowSubPropertiesOverrideProperty = DependencyProperty.Register("ShowSubPropertiesOverride", typeof(bool?), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="SortStringOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SortStringOverrideProperty = DependencyProperty.Register("SortStringOverride", typeof(string), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="TypeConverterOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TypeConverterOverrideProperty = DependencyProperty.Register("TypeConverterOverride", typeof(TypeConverter), typeof(PropertyDefinition), new PropertyMetadata(null));
		/// <summary>
		/// Identifies the <see cref="ValidationErrorTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValidationErrorTemplateProperty = DependencyProperty.Register("ValidationErrorTemplate", typeof(ControlTemplate), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Created lazily by ValidationRules, so a null list means no rule was ever requested or
		/// added for this definition.
		/// </summary>
		List<ValidationRule> _ValidationRules;

		/// <summary>
		/// Raised when a property on this object has been changed.
		/// </summary>
		public event DependencyPropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets or sets the type of the property grid property definition.
		/// </summary>
		[Browsable(false)]
		public Type PropertyGridPropertyType { get; set; }
		/// <summary>
		/// Gets or sets the type of the selected object.
		/// </summary>
		[Browsable(false)]
		public Type SelectedObjectType { get; set; }
		/// <summary>
		/// Gets or sets the name of the category the definition will be applied to.
		/// </summary>
		public string TargetCategory { get; set; }
		/// <summary>
		/// Gets or sets the name of the property the definition will be applied to.
		/// </summary>
		public string TargetPropertyName { get; set; }
		/// <summary>
		/// Gets or sets the type used to define to which properties this rule will be applied.
		/// </summary>
		[Browsable(false)]
		public Type TargetPropertyType { get; set; }
		/// <summary>
		/// Gets or sets the type in which the declaring property must belong to in order for the rule to apply.
		/// </summary>
		[Browsable(false)]
		public Type TargetPropertyOwnerType { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance has validation rules.
		/// </summary>
		public bool HasValidationRules {
			// Reading ValidationRules creates the list, so this check is the way to test for rules
			// without allocating one; after any read of ValidationRules it reports true even if
			// the list is still empty.
			get { return _ValidationRules != null; }
		}
		/// <summary>
		/// Gets the validation rules to be associated to the validation definitions.
		/// </summary>
		public List<ValidationRule> ValidationRules {
			// Lazily creates the list on first access, so callers can add rules directly without a
			// null check.
			get {
				if (_ValidationRules == null)
					_ValidationRules = new List<ValidationRule>();
				return _ValidationRules;
			}
		}

		/// <summary>
		/// Gets or sets a boolean value indicating whether this property is allowed to be reset.
		/// </summary>
		/// <remarks>
		/// The target of the effected instance may return null therefore these values used to acquire true override values must be nullable.
		/// </remarks>
		public bool? AllowResetOverride {
			// Null means this definition does not set the value, which lets a merge tell "not set"
			// apart from an explicit false.
			get { return (bool?)GetValue(AllowResetOverrideProperty); }
			set { SetValue(AllowResetOverrideProperty, value); }
		}
        /// <summary>
        /// Gets or sets the property category.
        /// </summary>
        public string CategoryOverride {
            // A null category leaves the reflected category in place, and category-based rules
            // then match against the property's own category instead of this override.
            get { return (string)GetValue(CategoryOverrideProperty); }
            set { SetValue(CategoryOverrideProperty, value); }
        }
        /// <summary>
        /// Gets or sets the string used to sort the category.
        /// </summary>
        public string CategorySortStringOverride {
			// Stored as a dependency property so the merged definition can bind to it from the
			// source definition.
			get { return (string)GetValue(CategorySortStringOverrideProperty); }
			set { SetValue(CategorySortStringOverrideProperty, value); }
		}
        /// <summary>
        /// Gets or sets the property description.
        /// </summary>
        public string DescriptionOverride {
			get { return (string)GetValue(DescriptionOverrideProperty); }
			set { SetValue(DescriptionOverrideProperty, value); }
		}
        /// <summary>
        /// Gets or sets the property display name.
        /// </summary>
        public string DisplayNameOverride {
			get { return (string)GetValue(DisplayNameOverrideProperty); }
			set { SetValue(DisplayNameOverrideProperty, value); }
		}
        /// <summary>
        /// Gets or sets the editor descriptor for the property.
        /// </summary>
        public EditorDescriptor EditorDescriptorOverride {
            // Null leaves the choice of editor to other definitions or to the grid.
            get { return (EditorDescriptor)GetValue(EditorDescriptorOverrideProperty); }
            set { SetValue(EditorDescriptorOverrideProperty, value); }
        }
        /// <summary>
        /// Gets or sets the style of the editor used to display the property value.
        /// </summary>
        public Style EditorStyle {
			get { return (Style)GetValue(EditorStyleProperty); }
			set { SetValue(EditorStyleProperty, value); }
		}
        /// <summary>
        /// Gets or sets the maximum sub property level.
        /// </summary>
        public int MaxSubPropertyLevelOverride {
			// The default of 0 counts as a set value for merging only if a local value was
			// assigned; an unset 0 lets a later definition supply the level.
			get { return (int)GetValue(MaxSubPropertyLevelOverrideProperty); }
			set { SetValue(MaxSubPropertyLevelOverrideProperty, value); }
		}
        /// <summary>
        /// Gets or sets the style of the property grid item used to host the editor.
        /// </summary>
        public Style PropertyGridItemStyle {
			get { return (Style)GetValue(PropertyGridItemStyleProperty); }
			set { SetValue(PropertyGridItemStyleProperty, value); }
		}
        /// <summary>
        /// Gets or sets whether or not to an associated property is shown.
        /// </summary>
        public bool?  ShowPropertyOverride {
            // A null value means no rule about visibility, so a later, less specific definition
            // can still decide.
            get { return (bool?)GetValue(ShowPropertyOverrideProperty); }
            set { SetValue(ShowPropertyOverrideProperty, value); }
        }
        /// <summary>
        /// Gets or sets whether or not to an associated property's sub properties are shown.
        /// </summary>
        public bool?  ShowSubPropertiesOverride {
            // Null lets other definitions decide; true or false is an explicit choice that blocks
            // later definitions from changing it.
            get { return (bool?)GetValue(ShowSubPropertiesOverrideProperty); }
            set { SetValue(ShowSubPropertiesOverrideProperty, value); }
        }
        /// <summary>
        /// Gets or sets the string used to sort the property.
        /// </summary>
        public string SortStringOverride {
			// Only the first definition that sets this wins during merging, so a name-based sort
			// string takes precedence over a type-based or global one.
			get { return (string)GetValue(SortStringOverrideProperty); }
			set { SetValue(SortStringOverrideProperty, value); }
		}
        /// <summary>
        /// Gets or sets the type converter used to convert an object instance to a string which can be displayed within the property grid.
        /// </summary>
        public TypeConverter TypeConverterOverride {
            // Overrides the converter used for display text; null leaves the reflected converter
            // in effect.
            get { return (TypeConverter)GetValue(TypeConverterOverrideProperty); }
            set { SetValue(TypeConverterOverrideProperty, value); }
        }
        /// <summary>
        /// Gets or sets the control template used to display validation error messages.
        /// </summary>
        public ControlTemplate ValidationErrorTemplate {
			get { return (ControlTemplate)GetValue(ValidationErrorTemplateProperty); }
			set { SetValue(ValidationErrorTemplateProperty, value); }
		}

        /// <summary>
        /// Called when a property on this object has been changed.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            // Calls the base first so WPF property-change handling finishes before listeners see
            // the event.
            base.OnPropertyChanged(e);
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
