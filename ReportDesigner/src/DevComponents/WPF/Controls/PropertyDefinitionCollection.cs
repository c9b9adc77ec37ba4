/*
 * Works out the effective PropertyDefinition for one grid property by combining the definitions
 * held in the collection. Each entry point creates a fresh definition and runs it through four
 * stages in a fixed order: name match, type or owner-type match, category match, then global
 * definitions. Merge fills a value only where the effective definition still reports it unset, so
 * whatever is merged first wins. Stage order therefore sets precedence, and each stage walks the
 * collection from the last item back so later-added definitions beat earlier ones. Validation
 * rules are the exception: they collect from every matching definition.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevComponents.WPF.Controls {
	/// <summary>
	/// Defines a collection of <see cref="PropertyDefinition"/> objects.
	/// </summary>
	public class PropertyDefinitionCollection : ObservableCollection<PropertyDefinition> {
        /// <summary>
        /// Builds from a descriptor alone, so with no explicit definition to seed it, the result
        /// comes entirely from the collection; the source type filters definitions by
        /// SelectedObjectType in every stage.
        /// </summary>
        internal PropertyDefinition GetDefinition(PropertyDescriptor property, Type sourceType) {
            PropertyDefinition effectiveDefinition = new PropertyDefinition();

            ApplyNameBasedDefinitions(property.Name, sourceType, effectiveDefinition);
            ApplyTypeBasedDefinitions(property.PropertyType, sourceType, effectiveDefinition, DependencyPropertyDescriptor.FromProperty(property));
            ApplyCategoryBasedDefinitions(property.Category, sourceType, effectiveDefinition);
            ApplyGlobalDefinitions(sourceType, effectiveDefinition);

            return effectiveDefinition;
        }

		/// <summary>
		/// Seeds the result with the given definition before any stage runs, so its set values
		/// outrank everything in the collection; a null definition just skips seeding.
		/// </summary>
		internal PropertyDefinition MergeApplicableDefinitions(PropertyDefinition propertyDefinition, PropertyGridProperty property) {
            PropertyDefinition effectiveDefinition = new PropertyDefinition();
            if (propertyDefinition != null)
                Merge(effectiveDefinition, propertyDefinition);

			// With no Target the source type is null, and every stage then accepts only
			// definitions whose SelectedObjectType is null.
			Type sourceType = property.Target != null ? property.Target.GetType() : null;

			ApplyNameBasedDefinitions(property.Name, sourceType, effectiveDefinition);

			// The dependency property is looked up by name on the target's own type; it stays null
			// without a target, which stops owner-type matching in the type stage.
			DependencyPropertyDescriptor dp = property.Target != null ? DependencyPropertyDescriptor.FromName(property.Name, property.Target.GetType(), property.Target.GetType()) : null;
			// A null property type skips the type stage entirely.
			if (property.PropertyType != null) {
				ApplyTypeBasedDefinitions(property.PropertyType, sourceType, effectiveDefinition, dp);
			}
			ApplyCategoryBasedDefinitions(property.Category, sourceType, effectiveDefinition);
			ApplyGlobalDefinitions(sourceType, effectiveDefinition);

			return effectiveDefinition;
		}
		private void ApplyNameBasedDefinitions(string propertyName, Type sourceType, PropertyDefinition effectiveDefinition) {
			for (int i = Count - 1; i >= 0; i--) {
				PropertyDefinition definedDefinition = this[i];
				// Matches by exact name only; a null SelectedObjectType applies to any object,
				// otherwise the object's type must be that type or derive from it.
				if (definedDefinition.SelectedObjectType == null || (sourceType != null && definedDefinition.SelectedObjectType.IsAssignableFrom(sourceType))) {
					if (definedDefinition.TargetPropertyName == propertyName) {
						Merge(effectiveDefinition, definedDefinition);
					}
				}
			}
		}
		private void ApplyTypeBasedDefinitions(Type propertyType, Type sourceType, PropertyDefinition effectiveDefinition, DependencyPropertyDescriptor dp) {
			List<PropertyDefinition> temp = new List<PropertyDefinition>();

			for (int i = Count - 1; i >= 0; i--) {
				PropertyDefinition definedDefinition = this[i];
				if (definedDefinition.SelectedObjectType == null || (sourceType != null && definedDefinition.SelectedObjectType.IsAssignableFrom(sourceType))) {
					// A definition with a TargetPropertyType matches when the property's type is
					// that type or derives from it; if it also names an owner type, the property
					// must be a dependency property whose owner derives from that type.
					if (definedDefinition.TargetPropertyType != null && definedDefinition.TargetPropertyType.IsAssignableFrom(propertyType)) {
						bool ok = false;
						if (definedDefinition.TargetPropertyOwnerType != null) {
							if (dp != null && definedDefinition.TargetPropertyOwnerType.IsAssignableFrom(dp.DependencyProperty.OwnerType)) {
								ok = true;
							}
						}
						else {
							ok = true;
						}

						if (ok) {
							// place them with the most derived first
							for (int definedIndex = 0; definedIndex < temp.Count; definedIndex++) {
								PropertyDefinition td = temp[definedIndex];
								// Example: for a Button property with definitions for Control and
								// Button, in either collection order the Button one ends up before
								// Control, because finding a strict base type in the list makes
								// the new entry insert ahead of it; entries with no target type
								// also fall behind typed ones inserted later.
								if (td.TargetPropertyType == null || (td.TargetPropertyType != definedDefinition.TargetPropertyType && td.TargetPropertyType.IsAssignableFrom(definedDefinition.TargetPropertyType))) {
									temp.Insert(definedIndex, definedDefinition);
									break;
								}
							}
							// Reached when no insertion point was found, so the definition goes to
							// the end.
							if (!temp.Contains(definedDefinition))
								temp.Add(definedDefinition);
						}
					}
					else if (definedDefinition.TargetPropertyOwnerType != null && dp != null && definedDefinition.TargetPropertyOwnerType.IsAssignableFrom(dp.DependencyProperty.OwnerType)) {
						// Owner-only definitions, those with no target type, are appended without
						// sorting.
						temp.Add(definedDefinition);
					}
				}
			}

			// Merging in list order lets the most derived type's values win.
			for (int index = 0; index < temp.Count; index++) {
				Merge(effectiveDefinition, temp[index]);
			}
		}
		private void ApplyCategoryBasedDefinitions(string category, Type sourceType, PropertyDefinition effectiveDefinition) {
			for (int i = Count - 1; i >= 0; i--) {
				PropertyDefinition definedDefinition = this[i];
				if (definedDefinition.SelectedObjectType == null || (sourceType != null && definedDefinition.SelectedObjectType.IsAssignableFrom(sourceType))) {
					// Only definitions that name a category and give no property name or type
					// count here.
					if (definedDefinition.TargetPropertyName == null && definedDefinition.TargetPropertyType == null && definedDefinition.TargetCategory != null) {
						bool ok = false;
						// A category set by an earlier stage takes the place of the descriptor's
						// category, so category rules follow the overridden category.
						if (effectiveDefinition.CategoryOverride != null) {
							if (definedDefinition.TargetCategory == effectiveDefinition.CategoryOverride) {
								ok = true;
							}
						}
						else {
							if (definedDefinition.TargetCategory == category) {
								ok = true;
							}
						}
						if (ok)
							Merge(effectiveDefinition, definedDefinition);
					}
				}
			}
		}
		private void ApplyGlobalDefinitions(Type sourceType, PropertyDefinition effectiveDefinition) {
			for (int i = Count - 1; i >= 0; i--) {
				PropertyDefinition definedDefinition = this[i];
				if (definedDefinition.SelectedObjectType == null || (sourceType != null && definedDefinition.SelectedObjectType.IsAssignableFrom(sourceType))) {
					// Global definitions name no target of any kind, PropertyGridPropertyType
					// included.
					if (definedDefinition.TargetCategory == null && definedDefinition.TargetPropertyName == null && definedDefinition.TargetPropertyType == null && definedDefinition.TargetPropertyOwnerType == null && definedDefinition.PropertyGridPropertyType == null) {
						Merge(effectiveDefinition, definedDefinition);
					}
				}
			}
		}
		private static void Merge(PropertyDefinition effectiveDefinition, PropertyDefinition definedDefinition) {
            // Only fills an empty effective type; a type already set is never replaced from a
            // definition here.
            if (effectiveDefinition.PropertyGridPropertyType == null && definedDefinition.PropertyGridPropertyType != null) {
                effectiveDefinition.PropertyGridPropertyType = definedDefinition.PropertyGridPropertyType;
            }

			// special case for merging category sort name
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.CategorySortStringOverrideProperty);

			// special case for merging sort name
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.SortStringOverrideProperty);

			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.DisplayNameOverrideProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.CategoryOverrideProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.DescriptionOverrideProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.ShowPropertyOverrideProperty);

			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.EditorStyleProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.PropertyGridItemStyleProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.ValidationErrorTemplateProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.TypeConverterOverrideProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.AllowResetOverrideProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.ShowSubPropertiesOverrideProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.MaxSubPropertyLevelOverrideProperty);
			Merge(effectiveDefinition, definedDefinition, PropertyDefinition.EditorDescriptorOverrideProperty);
		
			// Rules are appended rather than replaced, so the result carries rules from every
			// matched definition; checking HasValidationRules first keeps the ValidationRules
			// getter from creating an empty list on the defined definition.
			if (definedDefinition.HasValidationRules) {
				foreach (ValidationRule rule in definedDefinition.ValidationRules) {
					effectiveDefinition.ValidationRules.Add(rule);
				}
			}
		}
		private static void Merge(PropertyDefinition effectiveDefinition, PropertyDefinition definedDefinition, DependencyProperty property) {
			// The value is taken only when the effective side still reports it unset and the
			// defined side has one; it is linked by a one-way binding to the defined definition
			// rather than assigned.
			if (property.IsUnsetValue(effectiveDefinition, true) && !property.IsUnsetValue(definedDefinition, true)) {
				effectiveDefinition.Bind(property, definedDefinition, property, BindingMode.OneWay, null, null, UpdateSourceTrigger.Default, false, false, false, null);
			}
		}
    }
}
