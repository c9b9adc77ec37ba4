/*
 * Builds and maintains the property rows a PropertyGrid shows, either for one selected object, for
 * several selected objects at once, or for the child properties of a parent property. Rows come
 * from component-model property descriptors, filtered by browsable attributes, property
 * definitions, read-only and attached-property settings and ignored names or categories. Rows
 * whose Show is false are kept in a separate hidden list instead of the visible collection. The
 * grid-bound constructor listens for selection changes and reloads through the dispatcher, while
 * the Target setter hooks the target's PropertyChanged so matching rows refresh. Value changes in
 * nested collections bubble up through parent properties until a root collection raises
 * PropertyValueChanged.
 */
using System;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Markup;

    /// <summary>
    /// Collection of properties hosted in the PropertyGrid.
    /// </summary>
    public class PropertyGridPropertyCollection : ObservableCollection<PropertyGridProperty>
    {
        /// <summary>
        /// Set only by the sub-property constructor; null marks a root collection. InsertItem
        /// copies it onto every inserted row, and Load and FirePropertyValueChanged branch on it.
        /// </summary>
        internal PropertyGridProperty ParentProperty;
        internal PropertyGrid Grid { get; private set; }
        /// <summary>
        /// Rows kept out of the visible list because their Show was false or Hide was called. It is
        /// created lazily and is still searched by the name indexer, so hidden rows can be found
        /// and restored.
        /// </summary>
        private List<PropertyGridProperty> _HiddenProperties;
        private object _Target;

        /// <summary>
        /// Initializes new instance of the PropertyGridPropertyCollection class.
        /// </summary>
        public PropertyGridPropertyCollection(PropertyGrid grid, object target): this(grid)
        {
            // Target is assigned before loading so its PropertyChanged is hooked; the load then
            // clears and repopulates the rows for that object.
            Target = target;

            LoadProperties(target, grid.PropertyDefinitions, grid.IgnoredCategories, grid.IgnoredProperties, grid.BrowsableAttributes);
        }

        public PropertyGridPropertyCollection(PropertyGrid grid)
        {
            Grid = grid;
            // Reloads only when the grid's selected object differs from Target. The work is queued
            // with Dispatcher.BeginInvoke, so the rows are still the old ones when this handler
            // returns.
            Grid.SelectedObjectChanged += (sender, e) =>
            {
                if (Target != Grid.SelectedObject)
                {
                    Grid.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LoadProperties();
                        OnTargetChanged();
                    }));
                }
            };
            Grid.SelectedObjectsChanged += (sender, e) =>
            {
                // Skips reloading only when exactly one object is selected and it is already
                // Target; a null list, an empty list or a multi-selection always reloads.
                if (Grid.SelectedObjects == null || Grid.SelectedObjects.Count != 1 || Grid.SelectedObjects[0] != Target)
                {
                    Grid.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        LoadProperties();
                        OnTargetChanged();
                    }));
                }
            };
        }

        /// <summary>
        /// Nested collection: loads the parent property's child properties at once and does not
        /// subscribe to grid selection events.
        /// </summary>
        public PropertyGridPropertyCollection(PropertyGridProperty parentProperty, PropertyGrid parentGrid)
        {
            ParentProperty = parentProperty;
            Grid = parentGrid;
            LoadSubProperties();
        }

        #region Events
        /// <summary>
        /// Occurs when the target of the collection changes.
        /// </summary>
        public event EventHandler TargetChanged;

        /// <summary>
        /// Occurs when value of a child property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyValueChanged;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the default property. This is generally deduced from the target object from DefaultProperty or ContentProperty attribute.
        /// </summary>
        public PropertyGridProperty DefaultProperty { get; set; }

        /// <summary>
        /// Gets or sets the target of the collection. Each property in collection represents
        /// a property of Target object.
        /// </summary>
        public object Target
        {
            get { return _Target; }
            set
            {
                // Unhooks the old target before switching, so a replaced object no longer
                // refreshes this collection's rows. Assigning null unhooks and clears the target.
                if (_Target != null && value != _Target)
                {
                    INotifyPropertyChanged inpcTarget = _Target as INotifyPropertyChanged;
                    if (inpcTarget != null)
                    {
                        inpcTarget.PropertyChanged -= HandleTargetPropertyChanged;
                    }
                }

                // Re-assigning the same object is a no-op, which keeps the handler from being
                // subscribed twice.
                if (value != _Target)
                {
                    _Target = value;

                    INotifyPropertyChanged inpc = _Target as INotifyPropertyChanged;
                    if (inpc != null)
                    {
                        inpc.PropertyChanged += HandleTargetPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the collection of Targets. This is set only when PropertyGrid.SelectedObjects
        /// holds more than one item and collection of properties represents the properties
        /// that the targets have in common. The Target property is not defined when this is set.
        /// </summary>
        public IList Targets { get; private set; }

        /// <summary>
        /// Gets the common type of the targets properites represent.
        /// </summary>
        public Type TargetType
        {
            // Prefers the single Target; for a multi-selection the type of the first selected
            // object is returned, not a shared base type.
            get
            {
                if (Target != null)
                    return Target.GetType();
                else if (Targets != null && Targets.Count > 0)
                    return Targets[0].GetType();

                return null;
            }
        }
        #endregion

        #region Item Getters

        /// <summary>
        /// Gets the collection of properties of specified type.
        /// </summary>
        /// <param name="propertyType">Type of the property value. This argument can be primitive type, enumeration, object, etc.</param>
        /// <param name="includeDerived">Specifies whether properties of derived Type values are also included in the returned properties.</param>
        /// <returns>List of matching properties</returns>
        public IEnumerable<PropertyGridProperty> this[Type propertyType, bool includeDerived = true]
        {
            // Lazy iterator over visible rows only; nothing is filtered until enumeration. With
            // includeDerived, a Button-typed property matches a query for Control; without it,
            // only exact type equality counts.
            get
            {
                foreach (var property in this)
                {
                    if (includeDerived)
                    {
                        if (propertyType.IsAssignableFrom(property.PropertyType))
                        {
                            yield return property;
                        }
                    }
                    else
                    {
                        if (propertyType == property.PropertyType)
                        {
                            yield return property;
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Gets the property by its name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Matching property or null if property is not found.</returns>
        public PropertyGridProperty this[string propertyName]
        {
            // Searches visible rows first, then hidden ones, so a hidden property is still
            // reachable by name. The first match wins, and null is returned when neither list has
            // the name.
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
        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the collection based on the current configuration.
        /// </summary>
        public void Load()
        {
            // Does nothing until the grid is loaded. A nested collection rereads its parent's
            // child properties, and a root collection rereads the grid's selection.
            if (Grid.IsLoaded == false)
                return;
            if (ParentProperty != null)
                LoadSubProperties();
            else
                LoadProperties();
        }

        /// <summary>
        /// Refreshes all properties in the collection.
        /// </summary>
        public void Refresh()
        {
            foreach (var item in this)
                item.Refresh();
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Called when Target is changed.
        /// </summary>
        protected virtual void OnTargetChanged()
        {
            // TargetType is announced before TargetChanged is raised; the handler is copied to a
            // local so the null check and the call use the same delegate.
            OnPropertyChanged(new PropertyChangedEventArgs("TargetType"));

            var temp = TargetChanged;
            if (temp != null)
                temp(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when value of a property changes.
        /// </summary>
        protected virtual void OnPropertyValueChanged(PropertyChangedEventArgs e)
        {
            var temp = PropertyValueChanged;
            if (temp != null)
                temp(this, e);
        }
        #endregion

        #region Internal/Private Methods
        /// <summary>
        /// Inserts an item to the collection and sets its parent properties.
        /// Do not use this method to add properties manually.
        /// </summary>
        protected override void InsertItem(int index, PropertyGridProperty item)
        {
            // Every row, visible or hidden, gets its parent links here. A row whose Show is false
            // goes to the hidden list and never reaches the base collection, so no
            // CollectionChanged is raised for it.
            item.ParentProperty = ParentProperty;
            item.ParentCollection = this;

            if (!item.Show)
            {
                AddToHiddenProperties(item);
                return;
            }
            
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removes the property from the collection but keeps it for restore later.
        /// </summary>
        internal void Hide(PropertyGridProperty property)
        {
            // Only rows that are currently visible are moved; hiding a row that is unknown or
            // already hidden does nothing.
            if (this.Contains(property))
            {
                this.Remove(property);
                AddToHiddenProperties(property);
            }
        }

        internal void AddOrRestore(PropertyGridProperty property)
        {
            // Already visible rows are left alone. A hidden row leaves the hidden list and is
            // re-added through InsertItem, which hides it again if its Show is still false.
            if (this.Contains(property))
                return;
            if (_HiddenProperties != null && _HiddenProperties.Contains(property))
            {
                _HiddenProperties.Remove(property);
            }
            this.Add(property);
        }

        internal void FirePropertyValueChanged(string propertyName)
        {
            // A root collection raises PropertyValueChanged with the changed name. A nested one
            // reports its parent property's name to the parent's collection instead, repeating
            // upward, so a change to a child Left under a parent Margin reaches the root as
            // Margin.
            if (ParentProperty == null)
            {
                OnPropertyValueChanged(new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                ParentProperty.ParentCollection.FirePropertyValueChanged(ParentProperty.Name);
            }
        }
        #endregion

        #region Private Methods

        private void AddToHiddenProperties(PropertyGridProperty property)
        {
            if (_HiddenProperties == null)
                _HiddenProperties = new List<PropertyGridProperty>();
            // Guards against listing the same row twice when it is hidden more than once.
            if (!_HiddenProperties.Contains(property))
                _HiddenProperties.Add(property);
        }

        private void HandleTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is looked up in both visible and hidden rows; a name with no matching row
            // is ignored.
            var item = this[e.PropertyName];
            if (item != null)
                item.Refresh();
        }

        private void LoadProperties()
        {
            var grid = this.Grid;

            // Both targets are reset first. One selected item becomes Target, two or more become
            // Targets, and a null or empty list falls back to SelectedObject.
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

            // A multi-selection takes priority; with nothing selected at all, the rows are just
            // cleared.
            if (Targets != null)
            {
                LoadProperties(Targets, grid.PropertyDefinitions, grid.IgnoredCategories, grid.IgnoredProperties, grid.BrowsableAttributes);
            }
            else if (Target != null)
            {
                LoadProperties(Target, grid.PropertyDefinitions, grid.IgnoredCategories, grid.IgnoredProperties, grid.BrowsableAttributes);
            }
            else
            {
                this.Clear();
            }
        }

        private void LoadSubProperties()
        {
            // The parent's current value becomes Target, so change notifications from that value
            // refresh these child rows.
            Target = ParentProperty.Value;
            LoadSubProperties(ParentProperty, Grid.PropertyDefinitions, Grid.IgnoredCategories, Grid.IgnoredProperties, Grid.BrowsableAttributes);
        }

        private void LoadProperties(IList targets, PropertyDefinitionCollection propertyDefinitions, IEnumerable<string> ignoredCategories, IEnumerable<string> ignoredProperties, AttributeCollection browsableAttributes)
        {
            DefaultProperty = null; // we can't determine default property based on multiple targets

            if(this.Count > 0)
                this.Clear();

            // GetPropertyDescriptors fills this with properties whose values differ between the
            // selected objects; those rows show a placeholder text and are made read-only.
            List<PropertyDescriptor> differentValues = new List<PropertyDescriptor>();

            foreach (var property in GetPropertyDescriptors(targets, GetEffectiveAttributes(browsableAttributes), differentValues))
            {
                // Definitions are looked up without a target type here, unlike the single-object
                // overload, which passes the object's type.
                var propertyDefinition = propertyDefinitions.GetDefinition(property, null);
                if (ShowProperty(property, propertyDefinition, ignoredCategories, ignoredProperties) == false)
                    continue;

                var itemProperty = new PropertyGridProperty(property, propertyDefinition);
                if (differentValues.Contains(property))
                {
                    itemProperty.SetValueNoVerify("(multiple values)");
                    itemProperty.IsReadOnly = true;
                }

                this.Add(itemProperty);
            }
            // Custom properties get a null target, so any definition limited to a
            // SelectedObjectType is skipped for a multi-selection.
            AddCustomProperties(null, propertyDefinitions);
        }

        private void LoadProperties(object target, PropertyDefinitionCollection propertyDefinitions, IEnumerable<string> ignoredCategories, IEnumerable<string> ignoredProperties, AttributeCollection browsableAttributes)
        {
            DefaultProperty = null;

            // A null target returns before Clear, so any existing rows are kept.
            if (target == null)
                return;

            if(this.Count > 0)
                this.Clear();
            var type = target.GetType();

            foreach (PropertyDescriptor property in GetPropertyDescriptors(target, GetEffectiveAttributes(browsableAttributes)))
            {
                var propertyDefinition = propertyDefinitions.GetDefinition(property, type);
                if (ShowProperty(property, propertyDefinition, ignoredCategories, ignoredProperties) == false)
                    continue;

                var itemProperty = new PropertyGridProperty(property, propertyDefinition);
                this.Add(itemProperty);
            }

            AddCustomProperties(target, propertyDefinitions);

            // The default property is resolved only after every row, custom ones included, has
            // been added, because it is found by name in this collection.
            DefaultProperty = GetDefaultProperty(target);
        }

        private void AddCustomProperties(object target, PropertyDefinitionCollection propertyDefinitions)
        {
            // Only definitions naming a PropertyGridPropertyType create rows. A definition tied to
            // a SelectedObjectType is skipped unless the target is that type or derives from it.
            foreach (var propertyDefinition in propertyDefinitions.Where(p => p.PropertyGridPropertyType != null))
            {
                if (propertyDefinition.SelectedObjectType != null)
                {
                    if (target == null || propertyDefinition.SelectedObjectType.IsAssignableFrom(target.GetType()) == false)
                        continue;
                }
                // The row is created from the definition's type; a type that is not a
                // PropertyGridProperty yields null and is skipped.
                var customProperty = Activator.CreateInstance(propertyDefinition.PropertyGridPropertyType) as PropertyGridProperty;
                if (customProperty != null)
                {
                    // Show is read after the merged definition is assigned, so the merge can
                    // decide visibility. A custom row that is not shown is not added at all, not
                    // even to the hidden list.
                    customProperty.PropertyDefinition = propertyDefinitions.MergeApplicableDefinitions(propertyDefinition, customProperty);
                    if (customProperty.Show)
                        this.Add(customProperty);
                }
            }
        }

        private void LoadSubProperties(PropertyGridProperty parentProperty, PropertyDefinitionCollection propertyDefinitions, IEnumerable<string> ignoredCategories, IEnumerable<string> ignoredProperties, AttributeCollection browsableAttributes)
        {
            // Without a descriptor there are no child properties to read.
            if (parentProperty.Property == null)
                return;

            var value = parentProperty.Value;
            var type = parentProperty.PropertyType;
            var attributes = GetEffectiveAttributes(browsableAttributes);
            // Child properties that already have a row, visible or hidden, matched by name, only
            // get their value pushed without verification. New ones become rows if ShowProperty
            // allows.
            foreach (PropertyDescriptor property in parentProperty.Property.GetChildProperties(value, attributes))
            {
                var itemProperty = this[property.Name];
                if (itemProperty == null)
                {
                    var propertyDefinition = propertyDefinitions.GetDefinition(property, type);
                    if (ShowProperty(property, propertyDefinition, ignoredCategories, ignoredProperties))
                        this.Add(new PropertyGridProperty(property, propertyDefinition));
                }
                else
                {
                    // With a null parent value, existing rows keep their old values.
                    if (value != null)
                        itemProperty.SetValueNoVerify(property.GetValue(value));
                }
            }
        }

        /// <summary>
        /// Determines based on current configuration whether property should be shown in the PropertyGrid.
        /// </summary>
        private bool ShowProperty(PropertyDescriptor property, PropertyDefinition propertyDefinition, IEnumerable<string> ignoredCategories, IEnumerable<string> ignoredProperties )
        {
            // An explicit ShowPropertyOverride on the definition overrides every other rule.
            // Otherwise read-only properties need ShowReadOnlyProperties, attached dependency
            // properties need ShowAttachedDependencyProperties, and names or categories in the
            // ignore lists are rejected.
            if (propertyDefinition != null && propertyDefinition.ShowPropertyOverride.HasValue)
                return propertyDefinition.ShowPropertyOverride.Value;
            if (property.IsReadOnly == true)
            {
                if (Grid.ShowReadOnlyProperties == false)
                    return false;
            }
            if (!Grid.ShowAttachedDependencyProperties)
            {
                // FromProperty returns null for descriptors that are not dependency properties,
                // and those are never filtered out here.
                DependencyPropertyDescriptor dependencyProperty = DependencyPropertyDescriptor.FromProperty(property);
                if ((object)dependencyProperty != null && dependencyProperty.IsAttached)
                    return false;
            }

            if (ignoredProperties != null && ignoredProperties.Contains(property.Name))
            {
                return false;
            }
            if (ignoredCategories != null && ignoredCategories.Contains(property.Category))
            {
                return false;
            }
            return true;
        }

        private PropertyDescriptorCollection GetPropertyDescriptors(object target, Attribute[] attributes)
        {
            // Lookup order: the object's own ICustomTypeDescriptor, then a TypeConverter that
            // supports properties, then standard TypeDescriptor reflection. All three paths apply
            // the same attribute filter.
            if (target is ICustomTypeDescriptor)
                return ((ICustomTypeDescriptor)target).GetProperties(attributes);
            var converter = TypeDescriptor.GetConverter(target);
            if (converter != null && converter.GetPropertiesSupported())
                return converter.GetProperties(null, target, attributes);
            return TypeDescriptor.GetProperties(target, attributes);
        }

        private IEnumerable<PropertyDescriptor> GetPropertyDescriptors(IList targets, Attribute[] attributes, List<PropertyDescriptor> differentValues)
        {
            if (targets == null || targets.Count == 0)
                return null;
            List<PropertyDescriptor> properties = new List<PropertyDescriptor>();

            // Starts from the first object's descriptors and walks the later objects, dropping any
            // descriptor the next object lacks, so only shared properties survive.
            properties.AddRange(GetPropertyDescriptors(targets[0], attributes).Cast<PropertyDescriptor>());

            for (int i = 1; i < targets.Count; i++)
            {
                var nextTargetProperties = GetPropertyDescriptors(targets[i], attributes);

                // Walking backwards lets RemoveAt run without skipping the element after a removed
                // one.
                for (int j = properties.Count - 1; j >= 0; --j)
                {
                    PropertyDescriptor property = properties[j];
                    if (nextTargetProperties.Contains(property) == false)
                        properties.RemoveAt(j);
                    else
                    { // detect properties that have different values for multiple objects
                        // Each later object's value is compared with the first object's through
                        // Equals. For example, Width 10 on the first object and 20 on the second
                        // marks Width as differing, and so does null against a non-null value.
                        var value = property.GetValue(targets[0]);
                        var propval = property.GetValue(targets[i]);
                        if (value != null && value.Equals(propval) == false || value == null && propval != null)
                            differentValues.Add(property);
                    }
                }
            }
            return properties;
        }

        private PropertyGridProperty GetDefaultProperty(object target)
        {
            PropertyDescriptor defaultProperty = null;
            // The default comes from ICustomTypeDescriptor first, then from TypeDescriptor. When
            // neither names one, the ContentProperty attribute's name is used. A name with no
            // matching row gives null.
            if (target is ICustomTypeDescriptor)
            {
                defaultProperty = ((ICustomTypeDescriptor)target).GetDefaultProperty();
            }
            if (defaultProperty == null)
            {
                defaultProperty = TypeDescriptor.GetDefaultProperty(Target);
            }
            if (defaultProperty != null)
            {
                return this[defaultProperty.Name];
            }
            else
            {
                object attribute = TypeDescriptor.GetAttributes(target)[typeof(ContentPropertyAttribute)];
                var contentProperty = attribute as ContentPropertyAttribute;
                if (contentProperty != null)
                    return this[contentProperty.Name];
            }
            return null;
        }

        private static Attribute[] GetEffectiveAttributes(System.ComponentModel.AttributeCollection gridBrowsableAttributes)
        {
            // Without grid-supplied attributes, the filter is BrowsableAttribute.Yes, so
            // properties marked Browsable(false) are left out. Supplied attributes replace that
            // default entirely rather than adding to it.
            var attributes = new Attribute[1];

            if (gridBrowsableAttributes != null && gridBrowsableAttributes.Count > 0)
            {
                attributes = new Attribute[gridBrowsableAttributes.Count];
                gridBrowsableAttributes.CopyTo(attributes, 0);
            }
            else
            {
                attributes[0] = BrowsableAttribute.Yes;
            }
            return attributes;
        }
        #endregion
    }
}
