/*
 * Holds internal support types for the list box and the date and number editors, with most of them
 * unrelated to one another. ListSelectionTracker keeps a list box's selection, focus and per-batch
 * added and removed items, and reports a batch's changes to the list box in one call. TreeColumn
 * and ListFillerHeader form a zero-width filler column whose header offers a resize grip for the
 * column to its left. ValidationState runs an editor's validators and sets or clears a WPF
 * validation error later through the dispatcher. Attached key offsets, pass-through value
 * converters, a "{x:Null}"-aware nullable Boolean type converter and a serializable exception that
 * carries a SizeAxis complete the set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Windows.Core;
using GrapeCity.Windows.InputMan.Internal;
using GrapeCity.Windows.Spread.Editors;

#pragma warning disable 1591

/// <summary>
/// Changes to the selection collect in addedItems and removedItems until EndBatch hands snapshots
/// of both to the list box as one selection-changed call.
/// </summary>
internal class ListSelectionTracker
{
  private GcListBox listBox;
  private SelectionMode selectionMode;
  private bool isBatching;
  #region Fields
  /// <summary>
  /// Built lazily by the SelectedItems getter; code here writes to this list while callers only get
  /// the read-only wrapper.
  /// </summary>
  private ObservableCollection< ListItemBase > selectedItems;
  private ReadOnlyObservableCollection< ListItemBase > readOnlySelectedItems;
  private ListItemBase focusedItem;
  /// <summary>
  /// Items deselected during the current batch, kept without duplicates; BeginBatch and ClearAll
  /// empty it, EndBatch does not.
  /// </summary>
  private List< ListItemBase > removedItems = new List< ListItemBase >();

  /// <summary>
  /// Items selected during the current batch, kept without duplicates and emptied under the same
  /// rules as removedItems.
  /// </summary>
  private List< ListItemBase > addedItems = new List< ListItemBase >();

  #endregion
  #region ctor
  public ListSelectionTracker( GcListBox listBox )
  {
    ListBox = listBox;
    // The mode is copied once here, so a later change on the list box only applies if this setter
    // is called again.
    SelectionMode = ListBox.SelectionMode;
  }

  #endregion
  #region Methods
  /// <summary>
  /// Resets state without side effects: the old focused item keeps its IsActive value, and cleared
  /// items keep IsSelected and are not recorded as removed, so no selection change is reported.
  /// </summary>
  internal void ClearAll()
  {
    focusedItem = null;
    if ( selectedItems != null )
      selectedItems.Clear();

    removedItems.Clear();
    addedItems.Clear();
  }
  #endregion
  #region Properties
  public GcListBox ListBox
  {
    get
    {
      return listBox;
    }
    private set
    {
      listBox = value;
    }
  }

  public SelectionMode SelectionMode
  {
    get
    {
      return selectionMode;
    }
    set
    {
      selectionMode = value;
    }
  }

  public ReadOnlyObservableCollection< ListItemBase > SelectedItems
  {
    get
    {
      // The wrapper is made once and views selectedItems live. Reading this property also creates
      // selectedItems, which RemoveFromSelection and ClearSelection then use directly.
      if ( readOnlySelectedItems == null )
      {
        if ( selectedItems == null )
          selectedItems = new ObservableCollection< ListItemBase >();

        readOnlySelectedItems = new ReadOnlyObservableCollection< ListItemBase >( selectedItems );
      }
      return readOnlySelectedItems;
    }
  }

  public ListItemBase FocusedItem
  {
    get
    {
      return focusedItem;
    }
    set
    {
      // The old item is deactivated first. The new item is activated only while the list box is
      // active, so focus set on an inactive list box is remembered without being shown.
      if ( focusedItem != value )
      {
        if ( focusedItem != null )
          focusedItem.IsActive = false;

        focusedItem = value;

        if ( focusedItem != null && ListBox != null && ListBox.IsActive )
          focusedItem.IsActive = true;
      }
      else
      {
        // Assigning the item that already has focus re-asserts IsActive, even when the list box is
        // inactive.
        if ( focusedItem != null )
          focusedItem.IsActive = true;
      }
    }
  }

  public bool IsBatching
  {
    get
    {
      return isBatching;
    }
    set
    {
      isBatching = value;
    }
  }
  #endregion


  /// <summary>
  /// Returns false without touching the batch lists when a batch is already open, so a nested
  /// caller must not call EndBatch; a caller that gets true should.
  /// </summary>
  public bool BeginBatch()
  {
    if ( IsBatching )
      return false;

    IsBatching = true;
    removedItems.Clear();
    addedItems.Clear();
    return true;
  }

  public void EndBatch()
  {
    // The lists are copied so the handler gets snapshots. Nothing is raised when both are empty,
    // and IsBatching is only reset afterwards, so the handler still sees a batch in progress.
    var removedList = new List< ListItemBase >();
    var addList = new List< ListItemBase >();
    removedList.AddRange( removedItems );
    addList.AddRange( addedItems );
    if ( removedList.Count > 0 || addList.Count > 0 )
    {
      ListBox.RaiseSelectionChanged( removedList, addList );
    }
    IsBatching = false;
  }

  /// <summary>
  /// Losing activity clears the selection and records every cleared item as removed; gaining it
  /// changes nothing.
  /// </summary>
  public void OnIsActiveChanged( bool isActive )
  {
    if ( !isActive )
      ClearSelection();
  }

  /// <summary>
  /// A null item is ignored, and only Single mode acts; under any other mode this call leaves the
  /// selection as it is.
  /// </summary>
  public void SelectItem( ListItemBase item, bool isControlKeyDown )
  {
    if ( item == null )
      return;

    SelectionMode mode = SelectionMode;
    if ( mode == SelectionMode.Single )
    {
      ToggleSelection( item, isControlKeyDown );
    }
  }


  /// <summary>
  /// IsSelected is read back after being set, and the item is recorded only if the value read back
  /// is true. The SelectedItems check also creates selectedItems before the Add.
  /// </summary>
  private void AddToSelection( ListItemBase item )
  {
    item.IsSelected = true;

    if ( item.IsSelected )
    {
      if ( !addedItems.Contains( item ) )
        addedItems.Add( item );

      if ( !SelectedItems.Contains( item ) )
        selectedItems.Add( item );
    }
  }

  /// <summary>
  /// The removal is recorded even if the item was never recorded as added in this batch.
  /// </summary>
  private void RemoveFromSelection( ListItemBase item )
  {
    if ( !removedItems.Contains( item ) )
      removedItems.Add( item );

    item.IsSelected = false;
    selectedItems.Remove( item );
  }

  /// <summary>
  /// A true flag replaces the whole selection with the item; false deselects only that item. With
  /// {A} selected, (B, true) records A as removed and B as added. (A, false) then removes A, and
  /// (B, false) while B is unselected does nothing.
  /// </summary>
  private void ToggleSelection( ListItemBase item, bool isControlKeyDown )
  {
    if ( !CanChangeSelection( item, isControlKeyDown ) )
      return;

    if ( isControlKeyDown )
    {
      ClearSelection();
      AddToSelection( item );
    }
    else
      RemoveFromSelection( item );
  }

  private void ClearSelection()
  {
    // The loop runs over the live read-only view, so the backing list is cleared only after it
    // ends; clearing it inside the loop would break the enumeration.
    foreach ( var item in SelectedItems )
    {
      if ( !removedItems.Contains( item ) )
        removedItems.Add( item );

      item.IsSelected = false;
    }
    selectedItems.Clear();
  }

  /// <summary>
  /// The flag is the target state: the change is allowed only when the item is not already in it,
  /// such as selecting an unselected item.
  /// </summary>
  private bool CanChangeSelection( ListItemBase item, bool selected )
  {
    if ( selected )
      return !SelectedItems.Contains( item );
    else
      return SelectedItems.Contains( item );
  }

  /// <summary>
  /// Unlike ClearAll, this leaves the batch lists alone; like ClearAll, it drops focus without
  /// deactivating the old item and without marking items unselected.
  /// </summary>
  public void ClearSelectedItems()
  {
    if ( selectedItems != null )
      selectedItems.Clear();
    focusedItem = null;
  }
}

/// <summary>
/// A filler column that starts at width 0, may grow to Int32.MaxValue and shows no cell content;
/// its header is a ListFillerHeader.
/// </summary>
internal class TreeColumn : ListColumn
{
  public TreeColumn( GcListBox listBox )
  {
    Owner = listBox;
    SetMinWidthValue( 0d );
    SetMaxWidthValue( Int32.MaxValue );
    SetWidthValue( new ListBoxLength( 0d ) );
  }

  internal override ListHeader CreateHeader()
  {
    // OwnerColumn is set before the header style is applied.
    var header = new ListFillerHeader
    {
      OwnerColumn = this
    };
    header.ApplyHeaderStyle( null );
    return header;
  }

  /// <summary>
  /// Cells of this column get no element.
  /// </summary>
  protected override FrameworkElement GenerateElement(SubItem subItem)
  {
    return null;
  }

  internal override void WriteContent( XmlWriter writer )
  {
    // Saved under the element name ListFillerColumn, with the base class writing attributes and
    // child elements.
    writer.WriteStartElement( "ListFillerColumn" );
    WriteAttributes( writer );
    WriteElements( writer );
    writer.WriteEndElement();
  }

  internal override void ReadContent( XmlReader reader )
  {
    // IsEmptyElement is read before moving to the attributes, because once the reader sits on an
    // attribute node it no longer reports on the element.
    Boolean isEmptyElement = reader.IsEmptyElement   ;
    if ( reader.MoveToFirstAttribute() )
    {
      do
      {
        ReadAttribute( reader );
      }
      while ( reader.MoveToNextAttribute() );
    }
    if ( !isEmptyElement      )
    {
      // Every node that Read reaches goes to ReadElement; the loop ends only when Read returns
      // false.
      while ( reader.Read() )
      {
        ReadElement( reader );
      }
    }
  }
}

namespace GrapeCity.Windows.InputMan.Internal
{
    /// <summary>
    /// A header that never shows a pressed state or separator and always stays in the Normal visual
    /// state.
    /// </summary>
    internal class ListFillerHeader : ListHeader
    {
      public ListFillerHeader()
      {
      }

      internal override bool IsPressed
      {
        get
        {
          return false;
        }
        // Assignments are ignored, so the getter's false always holds.
        set
        {
        }
      }

      internal override bool ActualShowSeparator
      {
        get
        {
          return false;
        }
      }

      /// <summary>
      /// Allows a resize only within 5 pixels of the header's left edge, and only when the visible
      /// column before it allows user resizing and its header is enabled. With such a column, X = 3
      /// returns true and X = 6 returns false.
      /// </summary>
      internal override bool CanUIResize( Point mousePosition )
      {
        if ( OwnerColumn == null || OwnerListBox == null )
          return false;

        Double x = mousePosition.X;
        ListColumn preColumn = GetPreviousVisibleColumn();
        return x <= 5 && preColumn != null && preColumn.CanUserResize && preColumn.HeaderElement.IsEnabled;
      }

      internal override void ChangedCommonVisualStates( Boolean useTransitions )
      {
        VisualStateHelper.GoToVisualState( this, useTransitions, "Normal" );
      }
    }

}

/// <summary>
/// Four attached Int32 properties, each defaulting to 0, store an offset for each arrow direction
/// on any element.
/// </summary>
internal static class GridLayoutHelper
{
  public static readonly DependencyProperty MoveUpOffsetProperty;
  public static readonly DependencyProperty MoveDownOffsetProperty;

  public static readonly DependencyProperty MoveLeftOffsetProperty;

  public static readonly DependencyProperty MoveRightOffsetProperty;

  static GridLayoutHelper()
  {
    MoveUpOffsetProperty = DependencyProperty.RegisterAttached( "MoveUpOffset", typeof( Int32 ), typeof( GridLayoutHelper ), new PropertyMetadata(  0 ) );
    MoveDownOffsetProperty = DependencyProperty.RegisterAttached( "MoveDownOffset", typeof( Int32 ), typeof( GridLayoutHelper ), new PropertyMetadata(  0 ) );
    MoveLeftOffsetProperty = DependencyProperty.RegisterAttached( "MoveLeftOffset", typeof( Int32 ), typeof( GridLayoutHelper ), new PropertyMetadata(  0 ) );
    MoveRightOffsetProperty = DependencyProperty.RegisterAttached( "MoveRightOffset", typeof( Int32 ), typeof( GridLayoutHelper ), new PropertyMetadata(  0 ) );
  }

  public static Int32 GetMoveUpOffset( DependencyObject dependencyObject )
  {
    return (Int32)dependencyObject.GetValue( GridLayoutHelper.MoveUpOffsetProperty     );
  }

  public static void SetMoveUpOffset( DependencyObject dependencyObject, Int32 index )
  {
    dependencyObject.SetValue( GridLayoutHelper.MoveUpOffsetProperty   , index );
  }

  public static Int32 GetMoveDownOffset( DependencyObject dependencyObject )
  {
    return (Int32)dependencyObject.GetValue( GridLayoutHelper.MoveDownOffsetProperty     );
  }

  public static void SetMoveDownOffset( DependencyObject dependencyObject, Int32 index )
  {
    dependencyObject.SetValue( GridLayoutHelper.MoveDownOffsetProperty   , index );
  }

  public static Int32 GetMoveLeftOffset( DependencyObject dependencyObject )
  {
    return (Int32)dependencyObject.GetValue( GridLayoutHelper.MoveLeftOffsetProperty     );
  }

  public static void SetMoveLeftOffset( DependencyObject dependencyObject, Int32 index )
  {
    dependencyObject.SetValue( GridLayoutHelper.MoveLeftOffsetProperty   , index );
  }

  public static Int32 GetMoveRightOffset( DependencyObject dependencyObject )
  {
    return (Int32)dependencyObject.GetValue( GridLayoutHelper.MoveRightOffsetProperty     );
  }

  public static void SetMoveRightOffset( DependencyObject dependencyObject, Int32 index )
  {
    dependencyObject.SetValue( GridLayoutHelper.MoveRightOffsetProperty   , index );
  }

  public static Int32 GetOffsetForKey( DependencyObject dependencyObject, Key key )
  {
    // Only the four arrow keys are mapped; any other key returns 0, the same as an unset offset.
    switch ( key )
    {
      case System.Windows.Input.Key.Left:
        return GridLayoutHelper.GetMoveLeftOffset( dependencyObject );

      case System.Windows.Input.Key.Up:
        return GridLayoutHelper.GetMoveUpOffset( dependencyObject );

      case System.Windows.Input.Key.Right:
        return GridLayoutHelper.GetMoveRightOffset( dependencyObject );

      case System.Windows.Input.Key.Down:
        return GridLayoutHelper.GetMoveDownOffset( dependencyObject );
    }
    return 0;
  }
}

internal class ValidationErrorCollection : ObservableCollection< ValidationError >
{
  /// <summary>
  /// One shared empty read-only collection, so callers need not allocate an empty one.
  /// </summary>
  public static readonly ReadOnlyObservableCollection< ValidationError > Empty = new ReadOnlyObservableCollection< ValidationError >( new ValidationErrorCollection() );
}

internal class ObservableObjectSource : ObservableCollection< Object >
{
  public static readonly ReadOnlyObservableCollection< Object > Empty = new ReadOnlyObservableCollection< Object >( new ObservableObjectSource() );
}

/// <summary>
/// Per-editor validation state. Only GcDateTime and GcNumber editors are recognised; for any other
/// editor the trigger falls back to LostFocus and Validators is null.
/// </summary>
internal class ValidationState
{
  private FieldsEditorControl editor;
  private Object boundValue;
  internal static readonly DependencyProperty BindingToDataSourceProperty;
  public ValidationTrigger EditorValidationTrigger
  {
    get
    {
      GcDateTime dateEditor = editor     as GcDateTime;
      if ( dateEditor != null )
        return dateEditor.ValidationTrigger   ;

      GcNumber numberEditor = editor     as GcNumber;
      if ( numberEditor != null )
        return numberEditor.ValidationTrigger   ;

      return ValidationTrigger.LostFocus;
    }
  }

  /// <summary>
  /// Null for any other editor type, while Revalidate, ValidateIfLostFocus and
  /// ScheduleValidationMark read Validators.Count, so they need one of the two recognised editors.
  /// </summary>
  public ControlValidatorCollection Validators
  {
    get
    {
      GcDateTime dateEditor = editor     as GcDateTime;
      if ( dateEditor != null )
        return dateEditor.ControlValidatorSet.ControlValidators;

      GcNumber numberEditor = editor     as GcNumber;
      if ( numberEditor != null )
        return numberEditor.ControlValidatorSet.ControlValidators;

      return null;
    }
  }

  internal object BoundValue
  {
    get
    {
      return boundValue;
    }
    set
    {
      boundValue = value;
    }
  }

  internal void UpdateBoundValue()
  {
    // Nothing is captured in the designer or before the editor is loaded, so BoundValue keeps its
    // earlier value then.
    if ( DesignerProperties.GetIsInDesignMode( editor ) )
      return;

    if ( !editor.IsLoaded )
      return;

    GcDateTime dateEditor = editor     as GcDateTime;
    if ( dateEditor != null )
    {
      BoundValue = dateEditor.Value;
      return;
    }

    GcNumber numberEditor = editor     as GcNumber;
    if ( numberEditor != null )
    {
      BoundValue = numberEditor.Value;
      return;
    }
  }

  /// <summary>
  /// Skipped in the designer, before load and when no validator exists. Otherwise only the first
  /// failing RangeValidator processes the value, and then the error mark is scheduled.
  /// </summary>
  internal void Revalidate()
  {
    if ( DesignerProperties.GetIsInDesignMode( editor ) )
      return;

    if ( !editor.IsLoaded )
      return;

    if ( Validators.Count == 0 )
      return;

    ProcessFirstInvalidRange();

    ScheduleValidationMark();
  }

  internal void ValidateIfLostFocus()
  {
    if ( DesignerProperties.GetIsInDesignMode( editor ) )
      return;

    if ( !editor.IsLoaded )
      return;

    if ( Validators.Count == 0 )
      return;

    // A mark is scheduled only when the trigger is PropertyChanged; with any other trigger this
    // does nothing.
    if ( EditorValidationTrigger == ValidationTrigger.PropertyChanged )
      ScheduleValidationMark();
  }

  /// <summary>
  /// Stops at the first non-null validator that fails and returns false with that validator's
  /// ErrorContent; returns true with null when all pass or the list is empty.
  /// </summary>
  internal static bool ValidateAll( ValidationState validatorSupport, out Object errorContent )
  {
    errorContent = null;

    foreach ( ControlValidator cv in validatorSupport.Validators )
    {
      if ( cv != null && !cv.IsValid( validatorSupport.editor      ) )
      {
        errorContent = cv.ErrorContent    ;
        return false;
      }
    }

    return true;
  }

  private void ProcessAllValidators()
  {
    foreach ( ControlValidator cv in Validators )
      cv.ProcessValue( editor     );
  }

  /// <summary>
  /// Returns the ValidationState held by a GcDateTime or GcNumber, or null for any other control.
  /// </summary>
  internal static ValidationState GetHelper( FieldsEditorControl ctrl )
  {
    GcDateTime dateEditor = ctrl as GcDateTime;
    if ( dateEditor != null )
      return dateEditor.ValidationState;

    GcNumber numberEditor = ctrl as GcNumber;
    if ( numberEditor != null )
      return numberEditor.ValidationState;

    return null;
  }

  private void ProcessFirstInvalidRange()
  {
    if ( Validators.Count == 0 )
      return;

    // Only RangeValidator instances are considered; other validator types are skipped even when
    // invalid.
    foreach ( ControlValidator cv in Validators )
    {
      RangeValidator rangeValidator = cv as RangeValidator;
      if ( rangeValidator != null && !cv.IsValid( editor     ) )
      {
        cv.ProcessValue( editor     );
        return;
      }
    }
  }

  /// <summary>
  /// Registers the attached BindingToDataSource property, default null, whose binding expression
  /// gives Validation.MarkInvalid and ClearInvalid something to attach errors to.
  /// </summary>
  static ValidationState()
  {
    Type ownerType = typeof( ValidationState );
    BindingToDataSourceProperty = DependencyProperty.RegisterAttached( "BindingToDataSource", typeof( Object ), ownerType, new PropertyMetadata( null ) );
  }

  public ValidationState( FieldsEditorControl ctrl )
  {
    editor = ctrl;
  }

  /// <summary>
  /// Reuses an existing expression on the property; otherwise binds a new Binding with
  /// NotifyOnValidationError off, so marking it invalid raises no Validation.Error event.
  /// </summary>
  internal static BindingExpressionBase EnsureBinding( FrameworkElement ctrl )
  {
    Binding bindingToDataSource = BindingOperations.GetBinding( ctrl, ValidationState.BindingToDataSourceProperty        );
    if ( bindingToDataSource == null )
    {
      bindingToDataSource = new Binding();
      bindingToDataSource.NotifyOnValidationError = false;
    }

    BindingExpressionBase exp = BindingOperations.GetBindingExpression( ctrl, ValidationState.BindingToDataSourceProperty        );
    if ( exp == null )
      exp = ctrl.SetBinding( ValidationState.BindingToDataSourceProperty, bindingToDataSource );
    
    return exp;
  }

  /// <summary>
  /// Validity and error content are computed now and captured by the delegate, which applies them
  /// at Loaded priority, so the mark shows the state at scheduling time.
  /// </summary>
  internal void ScheduleValidationMark()
  {
    if ( Validators.Count == 0 )
      return;

    Object errorContent;
    Boolean valid = ValidateAll( this, out errorContent       );
    BindingExpressionBase expBindingToDataSource = EnsureBinding( editor     );

    (editor as UIElement).Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Loaded, ( Action )delegate ()
    {
      if ( !valid )
      {
        // ExceptionValidationRule serves only as the rule object the error needs, with the editor
        // as the binding in error.
        ValidationError ve = new ValidationError( new ExceptionValidationRule(), editor, errorContent, null );
        Validation.MarkInvalid( expBindingToDataSource, ve );
      }
      else
        Validation.ClearInvalid( expBindingToDataSource );
    } );
  }

  public static global::ValidationState GetState(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.FieldsEditorControl c) => default!;
  public object OriginalValue { get; set; }
}

/// <summary>
/// Passes <see cref="System.Boolean"/> values through unchanged.
/// </summary>
internal class NullableBoolConverter : IValueConverter
{
  #region IValueConverter

  /// <summary>
  /// Returns the value if it is a <see cref="System.Boolean"/> or a nullable Boolean; otherwise, <c>null</c>.
  /// </summary>
  /// <param name="value">The value to convert.</param>
  /// <param name="targetType">The value of this parameter is not used.</param>
  /// <param name="parameter">The value of this parameter is not used.</param>
  /// <param name="culture">The value of this parameter is not used.</param>
  /// <returns>The Boolean value, or <c>null</c>.</returns>
  public Object Convert( Object value, Type targetType, Object parameter, CultureInfo culture )
  {
    // A boxed Nullable<Boolean> is either null or a boxed Boolean, so both tests accept the same
    // values; null and any other type yield null.
    if ( value is Boolean || value is Boolean? )
      return value;

    return null;
  }

  /// <summary>
  /// Returns the value unchanged.
  /// </summary>
  /// <param name="value">The value to return.</param>
  /// <param name="targetType">Not used.</param>
  /// <param name="parameter">Not used.</param>
  /// <param name="culture">Not used.</param>
  /// <returns>The <paramref name="value"/>.</returns>
  public Object ConvertBack( Object value, Type targetType, Object parameter, CultureInfo culture )
  {
    Debugger.Break();
    return value;
  }

  #endregion // IValueConverter
}

/// <summary>
/// Passes <see cref="ImageSource"/> values through unchanged.
/// </summary>
internal class ImageSourceValueConverter : IValueConverter
{
  #region IValueConverter

  /// <summary>
  /// Returns the value if it is an <see cref="ImageSource"/>; otherwise, <c>null</c>.
  /// </summary>
  /// <param name="value">The value to convert.</param>
  /// <param name="targetType">The value of this parameter is not used.</param>
  /// <param name="parameter">The value of this parameter is not used.</param>
  /// <param name="culture">The value of this parameter is not used.</param>
  /// <returns>The image source, or <c>null</c>.</returns>
  public Object Convert( Object value, Type targetType, Object parameter, CultureInfo culture )
  {
    if ( value is ImageSource )
      return value;

    return null;
  }

  /// <summary>
  /// Returns the value unchanged.
  /// </summary>
  /// <param name="value">The value to return.</param>
  /// <param name="targetType">Not used.</param>
  /// <param name="parameter">Not used.</param>
  /// <param name="culture">Not used.</param>
  /// <returns>The <paramref name="value"/>.</returns>
  public Object ConvertBack( Object value, Type targetType, Object parameter, CultureInfo culture )
  {
    Debugger.Break();
    return value;
  }

  #endregion // IValueConverter
}

internal class NullableBoolTypeConverter
  : NullableConverter
{
  #region Constructors (2)

  /// <summary>
  /// Initializes a new instance of the <see cref="NullableBoolTypeConverter"/> class.
  /// </summary>
  public NullableBoolTypeConverter()
    : this( typeof( Nullable< Boolean > ) )
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="NullableBoolTypeConverter"/> class with the specified type.
  /// </summary>
  /// <param name="type">A <see cref="Type"/> that represents the type to convert from or to.</param>
  public NullableBoolTypeConverter( Type type )
    : base( type )
  {
  }

  #endregion Constructors
  #region Methods (2)

  /// <summary>
  /// Converts from the specified value object to a nullable Boolean object.
  /// </summary>
  public override Object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, Object value )
  {
    // Only the exact string "{x:Null}" becomes null, matched case-sensitively; every other value
    // goes to the nullable converter.
    if ( value is string && ( value as string ).Equals( "{x:Null}" ) )
      return null;
    else
      return base.ConvertFrom( context, culture, value );
  }

  /// <summary>
  /// Converts from the specified value object to a specified destination type.
  /// </summary>
  public override Object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType )
  {
    // Null written as a string becomes "{x:Null}", which ConvertFrom turns back into null.
    if ( value == null && destinationType == typeof( String ) )
      return "{x:Null}";
    else
      return base.ConvertTo( context, culture, value, destinationType );
  }

  #endregion Methods

}

/// <summary>
/// Tries each state name in order and stops at the first one VisualStateManager accepts; a null
/// array or a list with no match leaves the state unchanged.
/// </summary>
internal static class VisualStateHelper
{
  public static void GoToVisualState( Control control, Boolean useTransitions, params string[] states )
  {
    if ( states != null )
    {
      foreach ( var state in states )
      {
        if ( VisualStateManager.GoToState( control, state, useTransitions ) )
          return;
      }
    }
    return;
  }

  public static void m_bhw(global::System.Windows.Controls.ContentControl arg0, bool a, global::System.Collections.IEnumerable arg2) { }
  public static void m_bhw(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListHeader arg0, bool useTransitions, string arg2, string arg3, string arg4 = default) { }
}

namespace GrapeCity.Windows.Spread.Editors
{
  /// <summary>
  /// Represents a binding support for editor.
  /// </summary>
  public sealed class BindingAdapter : DependencyObject
  {
    /// <summary>
    /// Identifies the <see cref="BindingAdapter.Value"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register( "Value", typeof( object ), typeof( BindingAdapter ), new PropertyMetadata( null ) );

    /// <summary>
    /// Initializes a new instance of the BindingAdapter class.
    /// </summary>
    public BindingAdapter()
    {
    }

    /// <summary>
    /// Gets or sets the value item to display.
    /// </summary>
    /// <returns>
    /// The value item to display.
    /// </returns>
    public object Value
    {
      get
      {
        return this.GetValue( BindingAdapter.ValueProperty );
      }
      set
      {
        this.SetValue( BindingAdapter.ValueProperty, value );
      }
    }
  }

}

namespace GrapeCity.Windows.Core
{
  /// <summary>
  /// Carries a SizeAxis value that survives serialization, stored under the key "Type" that
  /// nameof(Type) produces.
  /// </summary>
  [Serializable]
  [SuppressMessage( "Microsoft.Design", "CA1064:ExceptionsShouldBePublic" )]
  internal class CalculatorErrorException : Exception
  {
    #region Constructors (2)

    internal CalculatorErrorException( SizeAxis type )
    {
      errorType = type;
    }

    protected CalculatorErrorException( SerializationInfo info, StreamingContext context )
      : base( info, context )
    {
      // The key must match the one written by GetObjectData, or deserialization cannot find the
      // value.
      errorType = (SizeAxis)info.GetValue( nameof( Type ), typeof( SizeAxis ) );
    }

    #endregion Constructors

    #region Methods (1)

    // Public Methods (1) 

    [System.Security.SecurityCritical]
    public override void GetObjectData( SerializationInfo info, StreamingContext context )
    {
      base.GetObjectData( info, context );
      // The base data is written first, then the axis under the same key the serialization
      // constructor reads.
      info.AddValue( nameof( Type ), errorType );
    }

    #endregion Methods

    #region Fields (1)

    private SizeAxis errorType;

    #endregion Fields

    #region Properties (1)

    internal SizeAxis Type
    {
      get { return errorType; }
    }

    #endregion Properties

  }
}
