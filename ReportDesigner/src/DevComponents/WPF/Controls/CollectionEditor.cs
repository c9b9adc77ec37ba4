/*
 * Edits a list through a PropertyGrid named "PropertyGrid" in the control template, working on a
 * separate list of wrappers (Items) instead of on Collection. Applying the template fills in
 * missing NewItemTypes and wraps each existing element. An element is wrapped as a property copy
 * when its type has a public parameterless constructor, and otherwise as itself. The New, Delete,
 * MoveUp and MoveDown commands change only Items and the grid selection. Collection changes only
 * in PersistChanges, which copies edits back and inserts, reorders and trims the list to match
 * Items. All four commands are disabled when CollectionType reports a read-only collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ApplicationCommands = System.Windows.Input.ApplicationCommands;
using ExecutedRoutedEventArgs = System.Windows.Input.ExecutedRoutedEventArgs;
using CanExecuteRoutedEventArgs = System.Windows.Input.CanExecuteRoutedEventArgs;

namespace DevComponents.WPF.Controls
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class CollectionEditor : Control
    {
        public static readonly DependencyProperty CollectionProperty;
        public static readonly DependencyProperty CollectionTypeProperty;
        public static readonly DependencyProperty NewItemTypesProperty;
        public static readonly DependencyProperty PropertyGridPropertyDefinitionsProperty;
        public static readonly DependencyProperty ShowPropertyGridHelpPanelProperty;
        public static readonly DependencyProperty ShowPropertyGridSearchBoxProperty;
        /// <summary>
        /// The default style key override makes WPF look up the theme style keyed by the
        /// CollectionEditor type.
        /// </summary>
        static CollectionEditor()
        {
            CollectionProperty = DependencyProperty.Register("Collection", typeof(IList), typeof(CollectionEditor), new UIPropertyMetadata(null));
            CollectionTypeProperty = DependencyProperty.Register("CollectionType", typeof(Type), typeof(CollectionEditor), new UIPropertyMetadata(null));
            NewItemTypesProperty = DependencyProperty.Register("NewItemTypes", typeof(IList<Type>), typeof(CollectionEditor), new PropertyMetadata(null));
            PropertyGridPropertyDefinitionsProperty = DependencyProperty.Register("PropertyGridPropertyDefinitions", typeof(IList<PropertyDefinition>), typeof(CollectionEditor), new PropertyMetadata(null));
            ShowPropertyGridHelpPanelProperty = DependencyProperty.Register("ShowPropertyGridHelpPanel", typeof(bool), typeof(CollectionEditor), new UIPropertyMetadata(false));
            ShowPropertyGridSearchBoxProperty = DependencyProperty.Register("ShowPropertyGridSearchBox", typeof(bool), typeof(CollectionEditor), new UIPropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CollectionEditor), new FrameworkPropertyMetadata(typeof(CollectionEditor)));
        }

        public CollectionEditor()
        {
            // Items is created once and its setter is private, so anything bound to it sees the
            // same instance for the control's lifetime.
            this.Items = new ObservableCollection<PropertyGridItemWrapper>();

            // The bindings sit on the control, so routed commands raised inside the template
            // bubble up to these handlers. The parameter carries a Type for New and a
            // PropertyGridItemWrapper for the other three commands.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.New, this.HandleNewCommandExecuted, this.HandleNewCommandCanExecute));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, this.HandleDeleteCommandExecuted, this.HandleDeleteCommandCanExecute));
            CommandBindings.Add(new CommandBinding(ComponentCommands.MoveDown, this.HandleMoveDownCommandExecuted, this.HandleMoveDownCommandCanExecute));
            CommandBindings.Add(new CommandBinding(ComponentCommands.MoveUp, this.HandleMoveUpCommandExecuted, this.HandleMoveUpCommandCanExecute));
        }

        protected PropertyGrid PropertyGrid { get; private set; }

        public ObservableCollection<PropertyGridItemWrapper> Items { get; private set; }

        /// <summary>
        /// These setters use SetCurrentValue, which changes the effective value without discarding
        /// a binding. NewItemTypes and PropertyGridPropertyDefinitions use SetValue instead, which
        /// replaces any local binding.
        /// </summary>
        public IList Collection
        {
            get { return (IList)this.GetValue(CollectionProperty); }
            set { this.SetCurrentValue(CollectionProperty, value); }
        }

        public Type CollectionType
        {
            get { return (Type)this.GetValue(CollectionTypeProperty); }
            set { this.SetCurrentValue(CollectionTypeProperty, value); }
        }

        public IList<Type> NewItemTypes
        {
            get { return (IList<Type>)this.GetValue(NewItemTypesProperty); }
            set { this.SetValue(NewItemTypesProperty, value); }
        }

        public IList<PropertyDefinition> PropertyGridPropertyDefinitions
        {
            get { return (IList<PropertyDefinition>)this.GetValue(PropertyGridPropertyDefinitionsProperty); }
            set { this.SetValue(PropertyGridPropertyDefinitionsProperty, value); }
        }

        public bool ShowPropertyGridHelpPanel
        {
            get { return (bool)this.GetValue(ShowPropertyGridHelpPanelProperty); }
            set { this.SetCurrentValue(ShowPropertyGridHelpPanelProperty, value); }
        }

        public bool ShowPropertyGridSearchBox
        {
            get { return (bool)this.GetValue(ShowPropertyGridSearchBoxProperty); }
            set { this.SetCurrentValue(ShowPropertyGridSearchBoxProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The selection changes made in the command handlers and in LoadExistingItems
            // dereference this, so the template must contain a PropertyGrid with this name.
            this.PropertyGrid = this.GetTemplateChild("PropertyGrid") as PropertyGrid;

            // Inference runs only when no types or an empty list was supplied; an explicitly
            // supplied list is kept.
            if (this.NewItemTypes == null || this.NewItemTypes.Count == 0)
            {
                this.NewItemTypes = this.GetDefaultNewItemTypes();
            }

            this.LoadExistingItems();
        }

        /// <summary>
        /// Example: Collection [A,B,C] and Items [C',A'], where B was deleted and C moved up. Edits
        /// are copied to C and A. At i=0, C is found at 2 and moved to 0, giving [C,A,B]. At i=1, A
        /// is already at 1. The tail then removes B, leaving [C,A].
        /// </summary>
        public void PersistChanges()
        {
            // Edited values are written back to the originals first, so the elements being
            // repositioned below already hold them.
            foreach (var item in this.Items)
            {
                if (item.BasedOn != null)
                {
                    this.CopyEditableProperties(item.Item, item.BasedOn);
                }
            }

            // Incrementally update the collection
            var list = this.EnsureCollection();

            if (list == null)
            {
                // There must be a default constructor in order for us to reinflate the collection.
                return;
            }

            for (int i = 0; i < this.Items.Count; i++)
            {
                var item = this.Items[i];
                // Any wrapper without BasedOn has its Item inserted at position i, which shifts
                // later elements one place to the right.
                if (item.BasedOn == null)
                {
                    // New item hasn't been inserted yet
                    list.Insert(i, item.Item);
                    continue;
                }

                var index = list.IndexOf(item.BasedOn);
                // Positions before i already hold the earlier entries of Items, so only an element
                // found further on is pulled forward to i.
                if (index > i)
                {
                    // Move the item
                    list.RemoveAt(index);
                    list.Insert(i, item.BasedOn);
                }
            }

            // After the loop, the first Items.Count positions follow Items. Anything past them
            // belonged to deleted wrappers. Removing from the end keeps the remaining indexes
            // valid.
            if (list.Count > this.Items.Count)
            {
                // Remove any remaining items
                for (int i = list.Count - 1; i >= this.Items.Count; i--)
                {
                    list.RemoveAt(i);
                }
            }
        }

        private void HandleMoveDownCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var wrapper = (PropertyGridItemWrapper)e.Parameter;

            if (wrapper == null)
            {
                return;
            }

            // No bounds check here; HandleMoveDownCommandCanExecute excludes the last wrapper.
            // Example: with [A,B,C], moving A removes it, giving [B,C], then inserts it at 1,
            // giving [B,A,C].
            var index = this.Items.IndexOf(wrapper);
            this.Items.RemoveAt(index);
            this.Items.Insert(index + 1, wrapper);

            this.PropertyGrid.SelectedObject = wrapper.Item;
        }

        private void HandleMoveDownCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;

            if (this.CollectionType != null && this.CollectionType.IsReadOnlyCollection())
            {
                return;
            }

            var wrapper = (PropertyGridItemWrapper)e.Parameter;

            // The last wrapper cannot move down.
            if (wrapper == null || this.Items.IndexOf(wrapper) >= this.Items.Count - 1)
            {
                return;
            }

            e.CanExecute = true;
        }

        private void HandleMoveUpCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var wrapper = (PropertyGridItemWrapper)e.Parameter;

            if (wrapper == null)
            {
                return;
            }

            var index = this.Items.IndexOf(wrapper);

            // Unlike move down, this handler itself rejects the first position.
            if (index <= 0)
            {
                return;
            }

            this.Items.RemoveAt(index);
            this.Items.Insert(index - 1, wrapper);

            this.PropertyGrid.SelectedObject = wrapper.Item;
        }

        private void HandleMoveUpCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;

            if (this.CollectionType != null && this.CollectionType.IsReadOnlyCollection())
            {
                return;
            }

            var wrapper = (PropertyGridItemWrapper)e.Parameter;

            if (wrapper == null || this.Items.IndexOf(wrapper) <= 0)
            {
                return;
            }

            e.CanExecute = true;
        }

        private void HandleDeleteCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var wrapper = (PropertyGridItemWrapper)e.Parameter;

            if (wrapper == null)
            {
                return;
            }

            var index = this.Items.IndexOf(wrapper);
            // Only the wrapper is removed here; the element stays in Collection until
            // PersistChanges trims it.
            this.Items.RemoveAt(index);

            // The test uses the count after removal. Deleting A from [A,B,C] leaves [B,C], and 0 <
            // 1 selects B. Deleting B leaves [A,C], and 1 < 1 fails, so the last item, C, is
            // selected. Deleting the only item selects nothing.
            if (index < this.Items.Count - 1)
            {
                this.PropertyGrid.SelectedObject = this.Items[index].Item;
            }
            else if (this.Items.Count > 0)
            {
                this.PropertyGrid.SelectedObject = this.Items[this.Items.Count - 1].Item;
            }
        }

        private void HandleDeleteCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.CollectionType != null && this.CollectionType.IsReadOnlyCollection())
            {
                e.CanExecute = false;
                return;
            }

            // Any non-null parameter enables deletion.
            e.CanExecute = e.Parameter != null;
        }

        private void HandleNewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.CreateNewItem((Type)e.Parameter);
        }

        private void HandleNewCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // If we cannot write to the collection then this command cannot execute
            if (this.CollectionType != null && this.CollectionType.IsReadOnlyCollection())
            {
                e.CanExecute = false;
                return;
            }

            var type = e.Parameter as Type;
            e.CanExecute = type != null;

            if (!e.CanExecute)
            {
                return;
            }

            // GetConstructor with Type.EmptyTypes finds only a public parameterless constructor,
            // which Activator.CreateInstance in CreateNewItem needs.
            var ctor = type.GetConstructor(Type.EmptyTypes);
            e.CanExecute = ctor != null;
        }

        /// <summary>
        /// Returns Collection when set. Otherwise it builds an instance of CollectionType through
        /// its public parameterless constructor. The result is stored in Collection, and is null
        /// when there is no such constructor or the instance is not an IList. Callers treat null as
        /// nothing to load or persist.
        /// </summary>
        private IList EnsureCollection()
        {
            var list = this.Collection;

            if (list != null)
            {
                return list;
            }

            var collectionType = this.CollectionType;

            if (collectionType == null)
            {
                return null;
            }

            // If the collection is null, but we have an appropriate type we can make one
            var ctor = collectionType.GetConstructor(Type.EmptyTypes);

            if (ctor != null)
            {
                list = ctor.Invoke(null) as IList;
            }

            this.Collection = list;
            return list;
        }

        /// <summary>
        /// The new wrapper is appended with no BasedOn, so PersistChanges later inserts its Item at
        /// that position in Collection.
        /// </summary>
        private void CreateNewItem(Type type)
        {
            var instance = Activator.CreateInstance(type);
            this.Items.Add(new PropertyGridItemWrapper() { Item = instance, DisplayName = type.Name });
            this.PropertyGrid.SelectedObject = instance;
        }

        /// <summary>
        /// Example: for List&lt;Widget&gt;, the single generic argument gives [Widget]. A generic
        /// type with two arguments, such as Dictionary&lt;string,int&gt;, skips the interface
        /// search and falls back to object.
        /// </summary>
        private List<Type> GetDefaultNewItemTypes()
        {
            var itemTypes = new List<Type>();

            // Make a best attempt to see what the collection holds and include it in the list of acceptable item types
            var collectionType = this.CollectionType;

            if (collectionType == null)
            {
                if (this.Collection == null)
                {
                    return itemTypes;
                }

                // This works for both IList and IList<T>
                collectionType = this.Collection.GetType();
            }

            // First check if the collection type is generic (derived from List<T>)
            if (collectionType.IsGenericType)
            {
                var genArgs = collectionType.GetGenericArguments();

                if (genArgs != null && genArgs.Length == 1)
                {
                    itemTypes.Add(genArgs[0]);
                }
            }
            else
            {
                // Check all the interface types of the collection for generic types (implements IList<T>)
                foreach (var type in collectionType.GetInterfaces())
                {
                    if (type.IsGenericType)
                    {
                        var genArgs = type.GetGenericArguments();

                        if (genArgs != null && genArgs.Length == 1)
                        {
                            itemTypes.Add(genArgs[0]);
                            break;
                        }
                    }
                }
            }

            // Final fallback to object.
            if (itemTypes.Count == 0)
            {
                // Object has a public parameterless constructor, so the New command still works
                // with this fallback.
                itemTypes.Add(typeof(object));
            }

            return itemTypes;
        }

        /// <summary>
        /// Appends a wrapper for each element to Items and selects the first one.
        /// </summary>
        private void LoadExistingItems()
        {
            var list = this.EnsureCollection();

            if (list == null)
            {
                return;
            }

            // Wrap all the items in the list in a property grid wrapper
            foreach (var item in list)
            {
                // Each element's runtime type is used, so an element of a derived type is copied
                // as that derived type.
                var ctor = item.GetType().GetConstructor(Type.EmptyTypes);

                if (ctor != null)
                {
                    // Each item gets a copy so we can cancel pending changes until the editor applies the changes.
                    var wrapped = ctor.Invoke(null);
                    this.CopyEditableProperties(item, wrapped);
                    this.Items.Add(new PropertyGridItemWrapper() { Item = wrapped, BasedOn = item, DisplayName = item.GetType().Name });
                }
                else
                {
                    // There is no default constructor so we can't cancel pending changes...
                    this.Items.Add(new PropertyGridItemWrapper() { Item = item, DisplayName = item.GetType().Name });
                }
            }

            if (this.Items.Count > 0)
            {
                this.PropertyGrid.SelectedObject = this.Items[0].Item;
            }
        }

        /// <summary>
        /// Builds the grid's property collection over source and copies every shown, writable value
        /// onto destination. It runs from original to copy when loading and from copy to original
        /// when persisting. A setter that throws is skipped, so the remaining properties are still
        /// copied.
        /// </summary>
        private void CopyEditableProperties(object source, object destination)
        {
            var properties = new PropertyGridPropertyCollection(this.PropertyGrid, source);
            foreach (var property in properties)
            {
                if (!property.Show || property.IsReadOnly)
                {
                    continue;
                }

                try
                {
                    property.Property.SetValue(destination, property.Value);
                }
                catch
                {
                    // Just skip over it...
                }
            }
        }

        #region Inner Types
        /// <summary>
        /// Item is what the grid edits. BasedOn is the original element in Collection when Item is
        /// a copy; it is null for new items and for elements edited in place. DisplayName is the
        /// item's type name.
        /// </summary>
        public class PropertyGridItemWrapper
        {
            public object Item { get; set; }
            public object BasedOn { get; set; }

            public string DisplayName { get; set; }
        }
        #endregion
    }
}
