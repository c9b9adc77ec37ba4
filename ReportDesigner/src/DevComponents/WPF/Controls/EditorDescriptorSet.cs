/*
 * Keeps editor descriptors in an observable collection and chooses the descriptor used to edit a
 * property of a given type. The type indexer returns the last descriptor whose runtime type equals
 * the requested type. If none exists, it creates one and adds it, so later lookups reuse that
 * instance. GetDescriptorForType tests the property type against an ordered chain of cases and
 * uses the indexer for most results, which builds up the set on demand. Anything unmatched,
 * including a null type, ends at the plain EditorDescriptor entry.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DevComponents.WPF.Controls
{
    public class EditorDescriptorSet : System.Collections.ObjectModel.ObservableCollection<EditorDescriptor>
    {
        #region Methods
        public EditorDescriptor this[Type editorDescriptorType]
        {
            get
            {
                // Matching uses exact GetType equality, so a subclass instance never satisfies a
                // request for its base type, and when two descriptors of the same type were added,
                // the later one wins.
                EditorDescriptor ed = Enumerable.LastOrDefault(this.Where(e => e.GetType() == editorDescriptorType));
                // A type that does not derive from EditorDescriptor returns null and adds nothing;
                // otherwise Activator needs a public parameterless constructor on that type.
                if (ed == null && typeof(EditorDescriptor).IsAssignableFrom(editorDescriptorType))
                {
                    ed = (EditorDescriptor)Activator.CreateInstance(editorDescriptorType);
                    // Adding caches the new descriptor and raises the collection's change
                    // notification.
                    this.Add(ed);
                }
                return ed;
            }
        }

        /// <summary>
        /// Returns editor descriptor for the subproperty value of given type.
        /// </summary>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        public virtual EditorDescriptor GetDescriptorForType(Type propertyType)
        {
            if (propertyType != null)
            {
                var isNullableType = propertyType.IsNullable();

                // Order matters: enums, Color and nullable forms are value types too, so they must
                // be tested before the general value-type case below, or they would all get
                // ValueTypeEditorDescriptor.
                if (propertyType == typeof(bool) || isNullableType && Nullable.GetUnderlyingType(propertyType) == typeof(bool))
                    return this[typeof(BooleanEditorDescriptor)];

                if (propertyType.IsEnum || isNullableType && Nullable.GetUnderlyingType(propertyType).IsEnum)
                    return this[typeof(EnumEditorDescriptor)];

                if (propertyType == typeof(System.Windows.Media.Color) || isNullableType && Nullable.GetUnderlyingType(propertyType) == typeof(System.Windows.Media.Color))
                    return this[typeof(ColorEditorDescriptor)];

                if (propertyType == typeof(System.Windows.Media.Brush))
                    return this[typeof(BrushEditorDescriptor)];

                if (StaticMemberPicker.KnownClassTypes.ContainsKey(propertyType))
                {
                    // Known static-member types get a fresh SelectorEditorDescriptor on every
                    // call; it is not stored in the set.
                    return new SelectorEditorDescriptor { PossibleValuesSource = StaticMemberPicker.KnownClassTypes[propertyType] };
                }

                if (propertyType.IsValueType || isNullableType && Nullable.GetUnderlyingType(propertyType).IsValueType)
                    return this[typeof(ValueTypeEditorDescriptor)];

                // Only reference types that none of the cases above matched reach this collection
                // test.
                if (propertyType.IsCollection())
                {
                    Type memberType = propertyType.GetCollectionMemberType();
                    if (memberType != null)
                    {
                        // For example, a list of int or string gets the primitive editor and a
                        // list of other objects the general one; an array of int gets the
                        // primitive editor, while an array of other objects falls through to the
                        // non-editable descriptor.
                        if (propertyType.IsList())
                            return ConsiderAsPrimitive(memberType) ? this[typeof(PrimitiveCollectionEditorDescriptor)] : this[typeof(CollectionEditorDescriptor)];
                        else if (propertyType.IsArray)
                        {
                            if (ConsiderAsPrimitive(memberType))
                                return this[typeof(PrimitiveCollectionEditorDescriptor)];
                        }
                    }

                    // Anything else but List and Array should not be editable
                    return new EditorDescriptor
                    {
                        EnableInCellEditing = false
                    };
                }
            }
            // A null property type and every unmatched type share the single plain
            // EditorDescriptor kept in the set.
            return this[typeof(EditorDescriptor)];
        }

        private bool ConsiderAsPrimitive(Type type)
        {
            if (type == null)
                return false;
            // String and Decimal are not primitive by Type.IsPrimitive but are edited the same way
            // as primitives.
            return type.IsPrimitive || type.Equals(typeof(String)) || type.Equals(typeof(Decimal));
        }
        #endregion
    }
}
