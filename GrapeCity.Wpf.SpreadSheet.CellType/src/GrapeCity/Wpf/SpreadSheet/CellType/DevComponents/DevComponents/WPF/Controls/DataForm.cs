/*
 * DataForm is an ItemsControl that edits the properties of one object (Data) as a vertical list of
 * field rows, each shown in a DataFormField container. OnApplyTemplate infers DataType from Data
 * and registers a Loaded handler. On Loaded, that handler creates Data from DataType's
 * parameterless constructor when Data is null. If the form has no items, it fills ItemsSource with
 * descriptors for the object's writable properties. Each descriptor's container is bound two-way
 * to "Data.<PropertyName>" and given editor settings. Measuring sizes the header column to the
 * widest header, and arrow and Tab keys move editing to the neighbouring field.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Data;
   using System.Windows.Input;

   /// <summary>
   /// Represents the DataForm control.
   /// </summary>
   [DesignTimeVisible(false)]
   public class DataForm : System.Windows.Controls.ItemsControl
   {
      /// <summary>Identifies the <see cref="CommitChanges"/> dependency property.</summary>
      public static readonly DependencyProperty CommitChangesProperty = DependencyProperty.Register("CommitChanges", typeof(bool), typeof(DataForm), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
      /// <summary>Identifies the <see cref="Data"/> dependency property.</summary>
      public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(DataForm), new UIPropertyMetadata(null, (s, e) => ((DataForm)s).HandleDataChanged(e.OldValue, e.NewValue)));
      /// <summary>Identifies the <see cref="DataType"/> dependency property.</summary>
      public static readonly DependencyProperty DataTypeProperty = DependencyProperty.Register("DataType", typeof(Type), typeof(DataForm), new UIPropertyMetadata(null));
      /// <summary>Identifies the <see cref="HeaderColumnWidth"/> dependency property.</summary>
      public static readonly DependencyProperty HeaderColumnWidthProperty = DependencyProperty.Register("HeaderColumnWidth", typeof(double), typeof(DataForm), new UIPropertyMetadata(Double.NaN));

      #region class initialization
      /// <summary>
      /// Initializes the <see cref="DataForm"/> class.
      /// </summary>
      static DataForm()
      {
         // Makes WPF look up the theme style keyed by DataForm instead of the ItemsControl style.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(DataForm), new FrameworkPropertyMetadata(typeof(DataForm)));
      }
      #endregion

      #region public properties
      /// <summary>
      /// Determines whether changes are committed to the underlying data source.
      /// </summary>
      [Category("Behavior")]
      [System.ComponentModel.Browsable(true)]
      [Description("Determines whether changes are committed to the underlying data source.")]
      public bool CommitChanges
      {
         get { return (bool)GetValue(CommitChangesProperty); }
         // SetCurrentValue changes the effective value without replacing a binding or style setter
         // on the property; the other property setters below work the same way.
         set { SetCurrentValue(CommitChangesProperty, value); }
      }

      /// <summary>
      /// The object who's properties are to be edited.
      /// </summary>
      [Category("Common")]
      [System.ComponentModel.Browsable(true)]
      [Description("The object who's properties are to be edited.")]
      public object Data
      {
         get { return (object)GetValue(DataProperty); }
         set { SetCurrentValue(DataProperty, value); }
      }

      /// <summary>
      /// The Type of the data to edit.
      /// </summary>
      [Category("Common")]
      [System.ComponentModel.Browsable(true)]
      [Description("The Type of the data to edit.")]
      public Type DataType
      {
         get { return (Type)GetValue(DataTypeProperty); }
         set { SetCurrentValue(DataTypeProperty, value); }
      }

      /// <summary>
      /// The width of the left column.
      /// </summary>
      [Category("Behavior")]
      [System.ComponentModel.Browsable(true)]
      [Description("The width of the left column.")]
      public double HeaderColumnWidth
      {
         get { return (double)GetValue(HeaderColumnWidthProperty); }
         set { SetCurrentValue(HeaderColumnWidthProperty, value); }
      }
      #endregion

      #region public methods
      /// <summary>
      /// Resets the form, removing any uncommitted changes.
      /// </summary>
      public void Reset()
      {
         // Clear any pending changes
         foreach (var field in GetFields())
            field.ClearPendingChanges();
      }

      /// <summary>
      /// Gets all the <see cref="DataFormField"/> items in the form.
      /// </summary>
      public IEnumerable<DataFormField> GetFields()
      {
         // ContainerFromItem returns null for items without a generated container, so only
         // realized DataFormField rows are yielded to Reset and header sizing.
         foreach (var item in this.Items)
         {
            if (this.ItemContainerGenerator.ContainerFromItem(item) is DataFormField field)
               yield return field;
         }
      }

      /// <summary>
      /// Called when template is applied to the control.
      /// </summary>
      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         // DataType is inferred from Data's runtime type only here, so assigning a different Data
         // later leaves DataType as it was.
         if (this.DataType == null && this.Data != null)
            this.DataType = this.Data.GetType();

         this.Loaded += (sender, e) =>
         {
            // The remaining setup is deferred to the Loaded event rather than done while the
            // template is applied.
            if (this.Data == null && this.DataType != null)
            {
               // Type.EmptyTypes selects the public parameterless constructor; if the type has
               // none, Data stays null and no fields are generated.
               var ctor = this.DataType.GetConstructor(Type.EmptyTypes);
               if (ctor != null)
                  this.Data = ctor.Invoke(null);
            }

            // Items added directly to the form make Items.Count non-zero and are kept; default
            // descriptors are generated only for an empty form.
            if (this.Data != null && this.Items.Count == 0)
            {
               if (this.ItemsSource == null || !this.ItemsSource.HasItems())
                  this.ItemsSource = GetDefaultFieldDescriptors(this.Data);
            }
         };
      }

      /// <summary>
      /// Override base measure method.
      /// </summary>
      protected override Size MeasureOverride(Size constraint)
      {
         Size size = base.MeasureOverride(constraint);

         // The header width is fixed during measurement, once the fields have been measured and
         // can report their header widths.
         EnsureHeaderColumnWidth(size);

         return size;
      }

      /// <summary>
      /// Override key down to track navigATION.
      /// </summary>
      protected override void OnKeyDown(KeyEventArgs e)
      {
         base.OnKeyDown(e);

         // Down and Right both move to the next field, Up and Left to the previous one; Handled
         // mirrors the result, so at either end the key falls through to default handling.
         if (e.Key == Key.Down || e.Key == Key.Right)
         {
            e.Handled = this.NavigateNext(NavigationDirection.Down, KeyboardNavigation.GetDirectionalNavigation(this));
            return;
         }
         if (e.Key == Key.Up || e.Key == Key.Left)
         {
            e.Handled = this.NavigateNext(NavigationDirection.Up, KeyboardNavigation.GetDirectionalNavigation(this));
            return;
         }
         if (e.Key == Key.Tab)
         {
            // Tab with Ctrl, Alt or a combination of modifiers is not handled here.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
               e.Handled = this.NavigateNext(NavigationDirection.Down, KeyboardNavigation.GetTabNavigation(this));
               return;
            }
            if (Keyboard.Modifiers == ModifierKeys.Shift)
               e.Handled = this.NavigateNext(NavigationDirection.Up, KeyboardNavigation.GetTabNavigation(this));
         }
      }

      /// <summary>
      /// Handles moving to next/previous item in the data form.
      /// </summary>
      internal bool NavigateNext(NavigationDirection direction, KeyboardNavigationMode mode)
      {
         var focusedElement = Keyboard.FocusedElement as UIElement;
         if (focusedElement == null)
            return false;

         // If the use is moving focus using tab then change the edit container too.
         var container = ItemsControl.ContainerFromElement(this, focusedElement);
         if (container == null)
            return false;

         // The container's position among the items is the starting point; for example, focus in
         // field 2 of 5 with Down gives index 3.
         var index = this.ItemContainerGenerator.IndexFromContainer(container);

         if (direction == NavigationDirection.Down)
            index++;
         else if (direction == NavigationDirection.Up)
            index--;

         // Stepping past either end (index -1, or index == Items.Count after the last field)
         // returns false and nothing is edited.
         if (index >= 0 && index < this.Items.Count)
         {
            // See if a change is needed to edit the item changed in the tab navigation
            if (this.ItemContainerGenerator.ContainerFromIndex(index) is DataFormField field)
               field.BeginEdit(null);
            return true;
         }

         return false;
      }

      private void EnsureHeaderColumnWidth(Size measuredSize)
      {
         // The width is computed only while HeaderColumnWidth is NaN, its default; once it has
         // been assigned, here or by the user, it is never recalculated.
         if (this.Items.Count > 0 && double.IsNaN(this.HeaderColumnWidth))
         {
            double headerWidth = 0;
            foreach (var field in this.GetFields())
            {
               // Example: headers reporting 80, NaN and 120 give 120.
               var width = field.GetHeaderDesiredWidth();
               if (!double.IsNaN(width))
                  headerWidth = Math.Max(headerWidth, width);
            }

            // With no positive header width, a quarter of the measured width is used: 400 gives
            // 100.
            if (headerWidth > 0)
               this.HeaderColumnWidth = headerWidth;
            else
               this.HeaderColumnWidth = measuredSize.Width / 4;
         }
      }

      /// <summary>
      /// Determines whether the specified item is or should be its own container.
      /// </summary>
      protected override bool IsItemItsOwnContainerOverride(object item)
      {
         // Items that already are DataFormField are displayed as they are; any other item is
         // wrapped in a new DataFormField.
         return item is DataFormField;
      }

      /// <summary>
      /// Creates or identifies the container used to display the specified item. 
      /// </summary>
      protected override DependencyObject GetContainerForItemOverride()
      {
         return new DataFormField();
      }

      /// <summary>
      /// Prepares container to display the specified item. 
      /// </summary>
      protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
      {
         base.PrepareContainerForItemOverride(element, item);

         var field = (DataFormField)element;

         // The form's CommitChanges flows one way into the field only when IsUnsetValue reports
         // the field's own property as unset.
         if (DataFormField.CommitChangesProperty.IsUnsetValue(field, true))
            field.SetBinding(DataFormField.CommitChangesProperty, new Binding("CommitChanges") { Source = this, Mode = BindingMode.OneWay });

         // Only descriptors are bound to Data; other items keep whatever content they already
         // carry.
         if (!(item is DataFormFieldDescriptor descriptor))
            return;

         // The path is relative to the form, so PropertyName "Name" binds "Data.Name", and
         // replacing Data rebinds every field. With Explicit, edits reach Data only when
         // UpdateSource is called on this binding.
         var content = new Binding("Data." + descriptor.PropertyName) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.Explicit };
         field.SetBinding(DataFormField.ContentProperty, content);
         field.Header = descriptor.DisplayName;

         // With no settings supplied, the editor is chosen from the descriptor's PropertyType, or
         // else from the type of the matching property found on Data.
         if (descriptor.EditorSettings == null)
         {
            // Try to figure out the editor to use
            var dataType = descriptor.PropertyType;
            if (dataType == null && this.Data != null)
            {
               var pi = this.Data.GetProperty(descriptor.PropertyName);
               if (pi != null)
                  dataType = pi.PropertyType;
            }
            if (dataType != null)
               descriptor.EditorSettings = EditorSettingsFactory.GetSettings(dataType);
         }

         if (descriptor.EditorSettings != null)
         {
            field.EditorSettings = descriptor.EditorSettings;
            // The editor style is resolved against this form, so it can use the form's resources.
            field.EditorStyle = descriptor.EditorSettings.GetEditorStyle(this);
         }
      }
      #endregion

      #region private functions
      private void HandleDataChanged(object oldData, object newData)
      {
      }

      private static List<DataFormFieldDescriptor> GetDefaultFieldDescriptors(object data)
      {
         var fields = new List<DataFormFieldDescriptor>();
         // Read-only properties are left out, so every generated field can be written back through
         // the two-way binding.
         foreach (System.ComponentModel.PropertyDescriptor property in GetPropertyDescriptors(data))
         {
            if (!property.IsReadOnly)
            {
               fields.Add(new DataFormFieldDescriptor
               {
                  DisplayName = property.DisplayName,
                  PropertyName = property.Name,
                  PropertyType = property.PropertyType,
                  EditorSettings = EditorSettingsFactory.GetSettings(property.PropertyType)
               });
            }
         }

         return fields;
      }

      private static PropertyDescriptorCollection GetPropertyDescriptors(object target)
      {
         var tc = TypeDescriptor.GetConverter(target);
         // A type converter that supports properties decides the property list; otherwise
         // TypeDescriptor.GetProperties is used, which also honours custom type descriptors.
         if (tc != null && tc.GetPropertiesSupported())
            return tc.GetProperties(null, target);
         return TypeDescriptor.GetProperties(target);
      }
      #endregion
   }
}
