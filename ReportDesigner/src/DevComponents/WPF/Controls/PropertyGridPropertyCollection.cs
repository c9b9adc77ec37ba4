/*
 * Builds and keeps up to date the rows a property grid shows, either for the grid's selected
 * object or objects, or for the child properties of one parent row. Descriptors come from
 * ICustomTypeDescriptor, a TypeConverter or TypeDescriptor, are filtered by browsable attributes,
 * grid settings, ignored names and categories and property definitions, and each becomes a
 * PropertyGridProperty. With several targets only descriptors shared by all are kept, and those
 * whose values differ become read-only "(multiple values)" rows. Rows whose Show is false are kept
 * in a hidden list that the name indexer still searches. Grid selection changes rebuild the rows
 * through the dispatcher, PropertyChanged on the target refreshes the matching row, and value
 * changes in nested collections are passed up to the root's PropertyValueChanged.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Reflection;
using System.Linq.Expressions;
using System.Windows.Markup;

namespace DevComponents.WPF.Controls
{
    public class PropertyGridPropertyCollection : ObservableCollection<PropertyGridProperty>
    {
        #region Private Variables

        /// <summary>
        /// Non-null only for a child-property collection; it makes Load call LoadSubProperties,
        /// makes FirePropertyValueChanged forward upward, and InsertItem copies it into every
        /// inserted row.
        /// </summary>
        internal PropertyGridProperty ParentProperty;
        /// <summary>
        /// Created on first use; holds rows whose Show was false when inserted or that were hidden
        /// later. They are not in the observable collection, so bound views never see them, but the
        /// string indexer and HandleTargetPropertyChanged still find them.
        /// </summary>
        private List<PropertyGridProperty> _HiddenProperties;
        private object _Target;

        #endregion

        #region Properties

        /// <summary>
        /// Reset to null at the start of every load; only the single-target load sets it again.
        /// </summary>
        public PropertyGridProperty DefaultProperty { get; set; }
        /// <summary>
        /// Setting this moves the PropertyChanged subscription, so only the current target's
        /// notifications refresh rows.
        /// </summary>
        public object Target
        {
            get
            {
                return _Target;
            }
            set
            {
                // The handler is always removed from the old target, even when the same object is
                // set again; the code below then re-adds it, so it is never attached twice.
                if (_Target != null)
                {
                    var npc = _Target as INotifyPropertyChanged;
                    if (npc != null)
                        npc.PropertyChanged -= HandleTargetPropertyChanged;
                }

                _Target = value;

                var newNpc = _Target as INotifyPropertyChanged;
                if (newNpc != null)
                    newNpc.PropertyChanged += HandleTargetPropertyChanged;
            }
        }
        /// <summary>
        /// Set by LoadProperties only when the grid has more than one selected object; Target is
        /// null in that case.
        /// </summary>
        public IList Targets { get; private set; }
        /// <summary>
        /// With several targets this reports only the first object's type, whatever the types of
        /// the others.
        /// </summary>
        public Type TargetType
        {
            get
            {
                if (Target != null)
                    return Target.GetType();
                if (Targets != null && Targets.Count > 0)
                    return Targets[0].GetType();

                return null;
            }
        }
        internal PropertyGrid Grid { get; private set; }
        #endregion

        #region Events

        /// <summary>
        /// Fires when property grid shows different object.
        /// </summary>
        public event EventHandler TargetChanged;

        /// <summary>
        /// Raised only by the root collection; nested collections forward to their parent with the
        /// parent row's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyValueChanged;
        #endregion

        #region Constructor

        /// <summary>
        /// Loads at once for the given object rather than the grid's selection; Target is set first
        /// so the subscription exists before rows are built.
        /// </summary>
        public PropertyGridPropertyCollection(PropertyGrid grid, object target)
            : this(grid)
        {
            this.Target = target;
            this.LoadProperties(target, grid.PropertyDefinitions, grid.IgnoredCategories, grid.IgnoredProperties, grid.BrowsableAttributes);
        }

        public PropertyGridPropertyCollection(PropertyGrid grid)
        {
            this.Grid = grid;
            // Reselecting the object already shown causes no reload.
            this.Grid.SelectedObjectChanged += (s, s1) =>
            {
                if (Target == Grid.SelectedObject)
                    return;
                DispatchTargetChanged();
            };
            // A one-element selection equal to the current Target is skipped; any other change,
            // including every multi-selection, reloads.
            this.Grid.SelectedObjectsChanged += (s, s1) =>
            {
                if (Grid.SelectedObjects != null && Grid.SelectedObjects.Count == 1 && Grid.SelectedObjects[0] == Target)
                    return;
                DispatchTargetChanged();
            };
        }

        /// <summary>
        /// A child collection does not listen to grid selection changes; it loads at once from the
        /// parent row's current value.
        /// </summary>
        public PropertyGridPropertyCollection(PropertyGridProperty parentProperty, PropertyGrid parentGrid)
        {
            this.ParentProperty = parentProperty;
            this.Grid = parentGrid;
            this.LoadSubProperties();
        }
        #endregion

        #region Methods

        /// <summary>
        /// The reload is queued with BeginInvoke, so it runs later on the dispatcher and reads
        /// whatever selection the grid has then; TargetChanged is raised only after the rows are
        /// rebuilt.
        /// </summary>
        private void DispatchTargetChanged()
        {
            Grid.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadProperties();
                OnTargetChanged();
            }));
        }

        /// <summary>
        /// Lazily yields visible rows only. With includeDerived true a row matches when its type
        /// can be assigned to propertyType, so typeof(object) matches every row; with false the
        /// types must be equal.
        /// </summary>
        public IEnumerable<PropertyGridProperty> this[Type propertyType, bool includeDerived = true]
        {
            get
            {
                foreach (var item in this)
                {
                    if (includeDerived)
                    {
                        if (propertyType.IsAssignableFrom(item.PropertyType))
                            yield return item;
                    }
                    else if (propertyType == item.PropertyType)
                        yield return item;
                }
            }
        }
        /// <summary>
        /// Searches visible rows first, then hidden ones, and returns the first row whose name is
        /// equal by ordinal comparison, or null when none matches.
        /// </summary>
        public PropertyGridProperty this[string propertyName]
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.Name == propertyName)
                        return item;
                }
                if (_HiddenProperties != null)
                {
                    foreach (var item in _HiddenProperties)
                    {
                        if (item.Name == propertyName)
                            return item;
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// Does nothing until the grid is loaded.
        /// </summary>
        public void Load()
        {
            if (!this.Grid.IsLoaded)
                return;

            if (this.ParentProperty != null)
                this.LoadSubProperties();
            else
                this.LoadProperties();
        }
        /// <summary>
        /// Causes refresh of all properties in the collection by raising Refresh on individual
        /// PropertyGridProperty object.
        /// </summary>
        public void Refresh()
        {
            foreach (var item in this)
            {
                item.Refresh();
            }
        }

        protected virtual void OnTargetChanged()
        {
            // Raises the collection's own change notification for TargetType before the public
            // event, so bindings on TargetType update first.
            OnPropertyChanged(new PropertyChangedEventArgs("TargetType"));

            var targetChanged = this.TargetChanged;
            if (targetChanged != null)
                targetChanged(this, EventArgs.Empty);
        }
        protected virtual void OnPropertyValueChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyValueChanged;
            if (handler != null)
                handler(this, e);
        }
        /// <summary>
        /// Every insertion, Add included, passes here. Parent links are set even for rows that go
        /// to the hidden list, so AddOrRestore can later show them with their links intact.
        /// </summary>
        protected override void InsertItem(int index, PropertyGridProperty item)
        {
            item.ParentProperty = this.ParentProperty;
            item.ParentCollection = this;

            if (!item.Show)
                AddToHiddenProperties(item);
            else
                base.InsertItem(index, item);
        }
        /// <summary>
        /// Only rows currently visible can be hidden; removing one raises the normal
        /// collection-changed notification.
        /// </summary>
        internal void Hide(PropertyGridProperty property)
        {
            if (!Contains(property))
                return;

            Remove(property);
            AddToHiddenProperties(property);
        }
        /// <summary>
        /// A restored row is appended at the end, not at its former position.
        /// </summary>
        internal void AddOrRestore(PropertyGridProperty property)
        {
            if (Contains(property))
                return;

            if (_HiddenProperties != null && _HiddenProperties.Contains(property))
                _HiddenProperties.Remove(property);

            Add(property);
        }
        /// <summary>
        /// Walks up one level per call until the root raises the event; for example a change to
        /// "Width" under a "Size" row reaches the root as "Size". It relies on
        /// ParentProperty.ParentCollection, which InsertItem sets.
        /// </summary>
        internal void FirePropertyValueChanged(string propertyName)
        {
            if(this.ParentProperty==null)
                OnPropertyValueChanged(new PropertyChangedEventArgs(propertyName));
            else
            {
                this.ParentProperty.ParentCollection.FirePropertyValueChanged(this.ParentProperty.Name);
            }
        }
        private void AddToHiddenProperties(PropertyGridProperty property)
        {
            if (_HiddenProperties == null)
                _HiddenProperties = new List<PropertyGridProperty>();
            if (_HiddenProperties.Contains(property))
                return;

            _HiddenProperties.Add(property);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Matches the changed name against visible and hidden rows; names with no row are ignored.
        /// </summary>
        private void HandleTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = this[e.PropertyName];
            if (item != null)
                item.Refresh();
        }

        #endregion

        /// <summary>
        /// SelectedObjects wins over SelectedObject: one element gives single-target mode, more
        /// than one gives multi-target mode, and a null or empty list falls back to SelectedObject.
        /// With nothing selected the rows are cleared.
        /// </summary>
        private void LoadProperties()
        {
            var grid = Grid;

            // Setting Target to null first detaches the handler from the previous object before a
            // new one is chosen.
            Target = Targets = null;

            if (grid.SelectedObjects != null)
            {
                if (grid.SelectedObjects.Count == 1)
                    Target = grid.SelectedObjects[0];
                else if (grid.SelectedObjects.Count > 1)
                    Targets = grid.SelectedObjects;
            }

            if (Targets == null && Target == null)
                Target = Grid.SelectedObject;

            if (Targets != null)
                LoadProperties(Targets, grid.PropertyDefinitions, grid.IgnoredCategories, grid.IgnoredProperties, grid.BrowsableAttributes);
            else if (Target != null)
                LoadProperties(Target, grid.PropertyDefinitions, grid.IgnoredCategories, grid.IgnoredProperties, grid.BrowsableAttributes);
            else
                Clear();
        }
        /// <summary>
        /// Target becomes the parent row's current value, so that object's PropertyChanged
        /// notifications refresh these child rows.
        /// </summary>
        private void LoadSubProperties()
        {
            Target = ParentProperty.Value;
            LoadSubProperties(ParentProperty, Grid.PropertyDefinitions, Grid.IgnoredCategories, Grid.IgnoredProperties, Grid.BrowsableAttributes);
        }
        /// <summary>
        /// Definitions are looked up with a null type because the targets may differ in type,
        /// custom rows are limited to definitions without SelectedObjectType, and DefaultProperty
        /// stays null.
        /// </summary>
        private void LoadProperties(IList targets, PropertyDefinitionCollection propertyDefinitions, IEnumerable<string> ignoredCategories, IEnumerable<string> ignoredProperties, AttributeCollection browsableAttributes)
        {
            DefaultProperty = null;
            if (Count > 0)
                this.Clear();

            List<PropertyDescriptor> differentValues = new List<PropertyDescriptor>();
            var properties = GetPropertyDescriptors(targets, GetEffectiveAttributes(browsableAttributes), differentValues);
            if (properties != null)
            {
                foreach (PropertyDescriptor item in properties)
                {
                    var definition = propertyDefinitions.GetDefinition(item, null);
                    if (ShowProperty(item, definition, ignoredCategories, ignoredProperties))
                    {
                        PropertyGridProperty gridProperty = new PropertyGridProperty(item, definition);
                        // differentValues can hold a descriptor more than once, once per differing
                        // target; Contains only needs one entry. The row shows the placeholder
                        // text and is made read-only.
                        if (differentValues.Contains(item))
                        {
                            gridProperty.SetValueNoVerify("(multiple values)");
                            gridProperty.IsReadOnly = true;
                        }
                        Add(gridProperty);
                    }
                }
            }

            AddCustomProperties(null, propertyDefinitions);
        }
        /// <summary>
        /// A null target returns before Clear, so existing rows stay. DefaultProperty is found
        /// last, after custom rows are added, because it is resolved by name among the rows.
        /// </summary>
        private void LoadProperties(object target, PropertyDefinitionCollection propertyDefinitions, IEnumerable<string> ignoredCategories, IEnumerable<string> ignoredProperties, AttributeCollection browsableAttributes)
        {
            DefaultProperty = null;
            if (target == null)
                return;
            if (Count > 0)
                this.Clear();

            var targetType = target.GetType();
            var properties = GetPropertyDescriptors(target, GetEffectiveAttributes(browsableAttributes));
            if (properties != null)
            {
                foreach (PropertyDescriptor item in properties)
                {
                    var definition = propertyDefinitions.GetDefinition(item, targetType);
                    if (ShowProperty(item, definition, ignoredCategories, ignoredProperties))
                        Add(new PropertyGridProperty(item, definition));
                }
            }

            AddCustomProperties(target, propertyDefinitions);
            DefaultProperty = GetDefaultProperty(target);
        }
        /// <summary>
        /// Each definition with a PropertyGridPropertyType yields a row created through that type's
        /// parameterless constructor. It applies when it has no SelectedObjectType, or when that
        /// type accepts the target; with a null target only unrestricted definitions apply.
        /// Instances that are not PropertyGridProperty, or whose Show is false, are dropped rather
        /// than hidden.
        /// </summary>
        private void AddCustomProperties(object target, PropertyDefinitionCollection propertyDefinitions)
        {
            foreach (var item in propertyDefinitions.Where(p => p.PropertyGridPropertyType != null))
            {
                if (item.SelectedObjectType == null || (target != null && item.SelectedObjectType.IsAssignableFrom(target.GetType())))
                {
                    var gridProperty = Activator.CreateInstance(item.PropertyGridPropertyType) as PropertyGridProperty;
                    if (gridProperty != null)
                    {
                        gridProperty.PropertyDefinition = propertyDefinitions.MergeApplicableDefinitions(item, gridProperty);
                        if (gridProperty.Show)
                            Add(gridProperty);
                    }
                }
            }
        }
        /// <summary>
        /// Works incrementally: a descriptor whose name already has a row updates that row's value,
        /// a new name adds a row, and rows whose descriptor no longer appears stay in place.
        /// Nothing happens when the parent row has no descriptor.
        /// </summary>
        private void LoadSubProperties(PropertyGridProperty parentProperty, PropertyDefinitionCollection propertyDefinitions, IEnumerable<string> ignoredCategories, IEnumerable<string> ignoredProperties, AttributeCollection browsableAttributes)
        {
            if (parentProperty.Property == null)
                return;

            var value = parentProperty.Value;
            var parentPropertyType = parentProperty.PropertyType;
            var properties = parentProperty.Property.GetChildProperties(value, GetEffectiveAttributes(browsableAttributes));
            if (properties != null)
            {
                foreach (PropertyDescriptor item in properties)
                {
                    var existingProperty = this[item.Name];
                    if (existingProperty == null)
                    {
                        var definition = propertyDefinitions.GetDefinition(item, parentPropertyType);
                        if (ShowProperty(item, definition, ignoredCategories, ignoredProperties))
                            Add(new PropertyGridProperty(item, definition));
                    }
                    else
                    {
                        // With a null parent value, existing child rows keep their old values.
                        if (value != null)
                            existingProperty.SetValueNoVerify(item.GetValue(value));
                    }
                }
            }
        }
        /// <summary>
        /// A definition's ShowPropertyOverride decides alone. Otherwise the checks run in order:
        /// read-only rows when the grid hides them, attached dependency properties when the grid
        /// hides them, ignored names, then ignored categories.
        /// </summary>
        private bool ShowProperty(PropertyDescriptor property, PropertyDefinition propertyDefinition, IEnumerable<string> ignoredCategories, IEnumerable<string> ignoredProperties)
        {
            if (propertyDefinition != null)
            {
                if (propertyDefinition.ShowPropertyOverride != null)
                    return propertyDefinition.ShowPropertyOverride.Value;
            }
            if (property.IsReadOnly && !Grid.ShowReadOnlyProperties)
                return false;
            if (!Grid.ShowAttachedDependencyProperties)
            {
                var dp = DependencyPropertyDescriptor.FromProperty(property);
                if (dp != null && dp.IsAttached)
                    return false;
            }
            if (ignoredProperties != null && ignoredProperties.Contains(property.Name))
                return false;
            if (ignoredCategories != null && ignoredCategories.Contains(property.Category))
                return false;

            return true;
        }

        #region PropertyDescriptors Retrieval
        /// <summary>
        /// Order of sources: the object's own ICustomTypeDescriptor, then its TypeConverter when it
        /// supports properties, otherwise TypeDescriptor filtered by the attributes.
        /// </summary>
        private PropertyDescriptorCollection GetPropertyDescriptors(object target, Attribute[] attributes)
        {
            var customTypeDescriptor = target as ICustomTypeDescriptor;
            if (customTypeDescriptor != null)
                return customTypeDescriptor.GetProperties(attributes);
            else
            {
                TypeConverter converter = TypeDescriptor.GetConverter(target);
                if (converter == null || !converter.GetPropertiesSupported())
                    return TypeDescriptor.GetProperties(target, attributes);
                else
                    return converter.GetProperties(null, target, attributes);
            }
        }
        /// <summary>
        /// Keeps the intersection of descriptors across all targets and compares each kept value
        /// only against targets[0]. For example, with Width values 10, 10 and 12, target 1 matches
        /// and target 2 differs, so Width is added to differentValues. Two nulls count as equal;
        /// null against a value counts as different.
        /// </summary>
        private IEnumerable<PropertyDescriptor> GetPropertyDescriptors(IList targets, Attribute[] attributes, List<PropertyDescriptor> differentValues)
        {
            if (targets == null || targets.Count == 0)
                return null;

            List<PropertyDescriptor> comparedProperties = new List<PropertyDescriptor>();
            comparedProperties.AddRange(GetPropertyDescriptors(targets[0], attributes).Cast<PropertyDescriptor>());

            for (int i = 1; i < targets.Count; i++)
            {
                var properties = GetPropertyDescriptors(targets[i], attributes);
                // Walking backward lets RemoveAt delete entries without skipping the next one.
                for (int j = comparedProperties.Count - 1; j >= 0; j--)
                {
                    PropertyDescriptor prop = comparedProperties[j];
                    if (!properties.Contains(prop))
                        comparedProperties.RemoveAt(j);
                    else
                    {
                        object firstValue = prop.GetValue(targets[0]);
                        object otherValue = prop.GetValue(targets[i]);

                        if ((firstValue != null && !firstValue.Equals(otherValue)) || (firstValue == null && otherValue != null))
                            differentValues.Add(prop);
                    }
                }
            }

            return comparedProperties;
        }
        #endregion

        /// <summary>
        /// Tries the object's ICustomTypeDescriptor default, then TypeDescriptor's default
        /// property, then the ContentPropertyAttribute name. The result is the row with that name,
        /// hidden or visible, or null if no row has it.
        /// </summary>
        private PropertyGridProperty GetDefaultProperty(object target)
        {
            PropertyDescriptor clrdefault = null;
            ICustomTypeDescriptor custom = target as ICustomTypeDescriptor;
            if (custom != null)
                clrdefault = custom.GetDefaultProperty();

            if (clrdefault == null)
                clrdefault = TypeDescriptor.GetDefaultProperty(Target);

            if (clrdefault != null)
                return this[clrdefault.Name];

            //ContentPropertyAttribute
            var contentAttribute = TypeDescriptor.GetAttributes(target)[typeof(ContentPropertyAttribute)] as ContentPropertyAttribute;
            if (contentAttribute != null)
                return this[contentAttribute.Name];

            return null;
        }
        /// <summary>
        /// The grid's attributes are copied into an array; when none are set, only descriptors
        /// marked browsable are requested.
        /// </summary>
        private static Attribute[] GetEffectiveAttributes(AttributeCollection gridBrowsableAttributes)
        {
            Attribute[] attributes;
            if (gridBrowsableAttributes != null && gridBrowsableAttributes.Count > 0)
            {
                attributes = new Attribute[gridBrowsableAttributes.Count];
                gridBrowsableAttributes.CopyTo(attributes, 0);
            }
            else
                attributes = new Attribute[] { BrowsableAttribute.Yes };
            return attributes;
        }
    }
}
