/*
 * A spreadsheet combo box cell editor that works with whichever text control its template provides
 * as PART_EditHost, whether TextBox, GcMask or GcTextBox. Text and selection are kept in
 * pendingText, selectionStart and selectionLength, so values set before the template exists are
 * written into the host once it is found. When the editor is attached to a visual parent, the
 * template is chosen by IsEditable. Text and selection changes mark the editor dirty and raise
 * DirtyStateChanged, except while the drop-down list is initializing, and text changes also raise
 * IFormulaEditor.TextChanged. The drop-down and spin interfaces are mapped onto the combo box, and
 * IFormulaEditor returns fixed values that report no formula support.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;
using Style = System.Windows.Style;

internal class ComboBoxEditor : GcComboBox, IAllowDropDownElement, IAllowSpinElement, ITextEditor, IEditElement, IFormulaEditor
{
  private string pendingText;
  private TextBox textBox;
  private GcMask maskBox;
  private GcTextBox gcTextBox;
  private int? selectionStart;
  private int? selectionLength;
  private DropDownWindow dropDownWindow;
  private bool isDirty;
  private ProcessNavigationKeys processNavigationKeys;
  private MouseEventArgs mouseEventArgs;
  private TouchEventArgs touchEventArgs;

  /// <summary>
  /// Contained directional navigation keeps arrow keys inside the editor, the implicit
  /// DropDownButton style gives the button an arrow cursor, and F2 is bound to the placeholder
  /// NotACommand.
  /// </summary>
  public ComboBoxEditor()
  {
    BorderThickness = new Thickness(0.0);
    Padding = new Thickness(2.0, 0.0, 2.0, 0.0);
    ExitOnLeftRightKey = ExitOnLeftRightKey.None;
    Loaded += new RoutedEventHandler(OnLoaded);
    SetValue(KeyboardNavigation.DirectionalNavigationProperty, KeyboardNavigationMode.Contained);
    Style dropDownButtonStyle = new Style(typeof (DropDownButton));
    dropDownButtonStyle.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Arrow));
    Resources.Add((object) typeof (DropDownButton), (object) dropDownButtonStyle);
    InputBindings.Add(new InputBinding((ICommand) ApplicationCommands.NotACommand, (InputGesture) new KeyGesture(Key.F2)));
  }

  public override void OnApplyTemplate()
  {
    // Text is saved before the base call so RestorePendingText can write it into whichever edit
    // host is found afterwards.
    pendingText = Text;
    base.OnApplyTemplate();
    // Each cast gives null unless the part has that type, and the text and selection members try
    // the three fields in the order TextBox, GcMask, GcTextBox.
    object templateChild = GetTemplateChild("PART_EditHost");
    textBox = templateChild as TextBox;
    maskBox = templateChild as GcMask;
    gcTextBox = templateChild as GcTextBox;
    EditableBackground = Background;
    if (templateChild is Control)
    {
      VisualTreeFinder.TransferFocus(this, templateChild as Control);
    }
    RestorePendingText();
    dropDownWindow = GetTemplateChild("PART_Popup") as DropDownWindow;
    if (IsEditable)
      return;
    // The toggle's focus visual is removed only in the non-editable template.
    if (GetTemplateChild("PART_DropDownToggle") is ToggleButton dropDownToggle)
      dropDownToggle.FocusVisualStyle = (Style) null;
  }

  /// <summary>
  /// Setting Text raises OnTextChanged, which marks the editor dirty, so IsDirty is reset
  /// afterwards to keep a restore from counting as a user edit.
  /// </summary>
  private void RestorePendingText()
  {
    if (pendingText != null)
    {
      SetEditText(pendingText);
      Text = pendingText;
      m_dru();
      ((IEditElement) this).IsDirty = false;
      pendingText = (string) null;
    }
    // A saved selection is reapplied only when start plus length reaches the end of the text: with
    // text "abcd", start 1 and length 3 gives 4, which is not greater than 4, so it applies, while
    // start 0 and length 2 is skipped.
    if (Text == null || !selectionStart.HasValue || !selectionLength.HasValue || Text.Length > selectionLength.Value + selectionStart.Value)
      return;
    ((ITextEditor) this).Select(selectionStart.Value, selectionLength.Value);
  }

  protected override void OnVisualParentChanged(DependencyObject oldParent)
  {
    base.OnVisualParentChanged(oldParent);
    // Only an attach with no previous parent picks and applies the template; a second restore runs
    // only if pending text remains and differs from Text.
    if (oldParent != null)
      return;
    Template = IsEditable ? (ControlTemplate) EditableTemplate : (ControlTemplate) UnEditableTemplate;
    OnApplyTemplate();
    if (pendingText == null || !(Text != pendingText))
      return;
    RestorePendingText();
  }

  protected override void OnTextChanged(RoutedEventArgs a)
  {
    base.OnTextChanged(a);
    // Dirty tracking is suppressed while the list initializes, but formula listeners are still
    // told about every text change.
    if (!_isInitializingDropdownList)
      RaiseDirtyStateChanged(EventArgs.Empty);
    formulaTextChanged?.Invoke(this, EventArgs.Empty);
  }

  protected override void OnSelectionChanged(SelectionChangedEventArgs a)
  {
    base.OnSelectionChanged(a);
    if (_isInitializingDropdownList)
      return;
    RaiseDirtyStateChanged(EventArgs.Empty);
  }

  protected override void OnDropDownOpened(EventArgs a)
  {
    base.OnDropDownOpened(a);
    // The editor's own IsDropDownOpen property is kept in step with the open and close
    // notifications.
    if (IsDropDownOpen)
      return;
    IsDropDownOpen = true;
  }

  protected override void OnDropDownClosed(EventArgs a)
  {
    base.OnDropDownClosed(a);
    if (!IsDropDownOpen)
      return;
    IsDropDownOpen = false;
  }

  private void OnLoaded(object a, RoutedEventArgs b)
  {
    // When the editor is loaded already holding keyboard focus, the template is forced on before
    // m_dtc runs.
    if (!IsKeyboardFocused)
      return;
    ApplyTemplate();
    m_dtc();
  }

  internal void SetEditText(string a)
  {
    if (textBox != null)
      textBox.Text = a;
    else if (maskBox != null)
      maskBox.Text = a;
    else if (gcTextBox != null)
      gcTextBox.Text = a;
    // pendingText is recorded even when no edit host exists yet, so RestorePendingText can apply
    // it later.
    pendingText = a;
  }

  internal void OpenDropDown()
  {
    if (IsDropDownOpen)
      return;
    // Mouse capture is released before the drop-down opens.
    Mouse.Capture((IInputElement) null);
    IsDropDownOpen = true;
  }

  void IAllowDropDownElement.ShowDropDown() => OpenDropDown();

  bool IAllowDropDownElement.IsDropDownOpened
  {
    get
    {
      // When the popup's IsOpen disagrees with IsDropDownOpen, the popup's state wins.
      if (dropDownWindow != null && dropDownWindow.IsOpen != IsDropDownOpen)
        IsDropDownOpen = dropDownWindow.IsOpen;
      return IsDropDownOpen;
    }
  }

  /// <summary>
  /// Spinning executes the GcComboBox routed commands with this editor as the target.
  /// </summary>
  void IAllowSpinElement.SpinUp()
  {
    ((RoutedCommand) GcComboBox.SpinUpCommand).Execute((object) null, (IInputElement) this);
  }

  void IAllowSpinElement.SpinDown()
  {
    ((RoutedCommand) GcComboBox.SpinDownCommand).Execute((object) null, (IInputElement) this);
  }

  bool IEditElement.IsDirty
  {
    get => isDirty;
    set => isDirty = value;
  }

  public event EventHandler DirtyStateChanged;

  protected virtual void RaiseDirtyStateChanged(EventArgs a)
  {
    ((IEditElement) this).IsDirty = true;
    if (DirtyStateChanged == null)
      return;
    DirtyStateChanged((object) this, a);
  }

  object IEditElement.GetValue() => throw new NotImplementedException();

  ProcessNavigationKeys ITextEditor.ProcessNavigationKeys
  {
    get => processNavigationKeys;
    set
    {
      // Spin keys are registered again only when the value actually changes.
      if (processNavigationKeys == value)
        return;
      processNavigationKeys = value;
      ComboBoxCellType.RegisterSpinKeys(this, processNavigationKeys);
    }
  }

  MouseEventArgs ITextEditor.MouseEventArgs
  {
    get => mouseEventArgs;
    set => mouseEventArgs = value;
  }

  TouchEventArgs ITextEditor.TouchEventArgs
  {
    get => touchEventArgs;
    set => touchEventArgs = value;
  }

  TextWrapping ITextEditor.TextWrappingForMeasure => TextWrapping.NoWrap;

  /// <summary>
  /// A null Text is reported as an empty string.
  /// </summary>
  string ITextEditor.Text => Text ?? "";

  TextAlignment ITextEditor.TextAlignment => throw new NotImplementedException();

  bool ITextEditor.CanGetCharacterIndexFromPoint => false;

  int ITextEditor.GetCharacterIndexFromPoint(Point a, bool b)
  {
    throw new NotImplementedException();
  }

  Rect ITextEditor.GetRectFromCharacterIndex(int a, bool b)
  {
    throw new NotImplementedException();
  }

  int ITextEditor.SelectionLength
  {
    get
    {
      if (textBox != null)
        return textBox.SelectionLength;
      if (maskBox != null)
        return maskBox.SelectionLength;
      if (gcTextBox != null)
        return gcTextBox.SelectionLength;
      // With no edit host, the whole text counts as selected, and SelectionStart below then
      // reports 0.
      return Text != null ? Text.Length : 0;
    }
  }

  int ITextEditor.SelectionStart
  {
    get
    {
      if (textBox != null)
        return textBox.SelectionStart;
      if (maskBox != null)
        return maskBox.SelectionStart;
      return gcTextBox != null ? gcTextBox.SelectionStart : 0;
    }
  }

  void ITextEditor.Select(int a, int b)
  {
    if (textBox != null)
      textBox.Select(a, b);
    else if (maskBox != null)
      maskBox.Select(a, b);
    else if (gcTextBox != null)
      gcTextBox.Select(a, b);
    // The requested range is stored even with no host, so RestorePendingText can reapply it once
    // the template arrives.
    selectionLength = new int?(b);
    selectionStart = new int?(a);
  }

  void ITextEditor.SelectAll()
  {
    if (textBox != null)
      textBox.SelectAll();
    else if (maskBox != null)
      maskBox.SelectAll();
    else if (gcTextBox != null)
      gcTextBox.SelectAll();
    // SelectAll records 0 through Text.Length, or an empty range when Text is null.
    selectionLength = Text == null ? new int?(0) : new int?(Text.Length);
    selectionStart = new int?(0);
  }

  int ITextEditor.CaretIndex => throw new NotImplementedException();

  int ITextEditor.LineCount => 1;

  DependencyProperty ITextEditor.CaretBrushDependenceProperty => (DependencyProperty) ComboBoxEditElement.CaretBrushProperty;

  bool ITextEditor.CanGetLineIndexFromCharacterIndex => false;

  int ITextEditor.GetLineIndexFromCharacterIndex(int a)
  {
    throw new NotImplementedException();
  }

  protected override void OnMouseMove(MouseEventArgs a)
  {
    base.OnMouseMove(a);
    if (!IsDropDownOpen)
      return;
    // While the drop-down is open, mouse moves are marked handled so that elements further along
    // the route do not react.
    a.Handled = true;
  }

  private event EventHandler formulaTextChanged;

  /// <summary>
  /// The formula members report no formula support: positions are -1, setters are ignored, and
  /// every event except TextChanged drops its handlers.
  /// </summary>
  bool IFormulaEditor.IsSupportedFormula => false;

  Brush IFormulaEditor.Foreground => (Brush) null;

  int IFormulaEditor.CurrentPosition => -1;

  int IFormulaEditor.SelectionStart
  {
    get => -1;
    set
    {
    }
  }

  int IFormulaEditor.SelectionLength => 0;

  bool IFormulaEditor.FormulaAsRelative => false;

  bool IFormulaEditor.IsAppendingMode
  {
    get => false;
    set
    {
    }
  }

  bool IFormulaEditor.IncludeReferenceSource => false;

  bool IFormulaEditor.FocusOnWorkingSheet => false;

  bool IFormulaEditor.CanChangeReferenceSource => false;

  bool IFormulaEditor.IncludeStructureObjectReference => false;

  bool IFormulaEditor.StartWithEqualSign => true;

  event EventHandler IFormulaEditor.TextChanged
  {
    // TextChanged subscribers are stored in formulaTextChanged, which OnTextChanged raises.
    add => formulaTextChanged += value;
    remove => formulaTextChanged -= value;
  }

  event EventHandler IFormulaEditor.FormulaChanged
  {
    add
    {
    }
    remove
    {
    }
  }

  event EventHandler<KeyEventArgs> IFormulaEditor.OnKeyDown
  {
    add
    {
    }
    remove
    {
    }
  }

  event EventHandler IFormulaEditor.Clicked
  {
    add
    {
    }
    remove
    {
    }
  }

  void IFormulaEditor.SelectEntireText()
  {
  }

  GrapeCity.CalcEngine.Expression IFormulaEditor.GetTableSelectionExpression(
    Table a,
    GrapeCity.CalcEngine.StructuredItemSpecifiers b,
    int c,
    int d)
  {
    return (GrapeCity.CalcEngine.Expression) null;
  }

  void IFormulaEditor.ApplyStyleForRange(int a, int b, Brush c)
  {
  }

  FlowDirection ITextEditor.FlowDirection => FlowDirection;

  public global::System.Collections.Generic.IList<global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListColumn> Columns { get; set; }
  public bool AutoGenerateColumns { get; set; }
  public bool UseMultipleColumn { get; set; }
  public bool IsEditable { get; set; }
  public int GetItemDisplayIndex(int itemIndex) => default!;
  public object SelectedValue { get; set; }
  public object SelectedItem { get; set; }
  public void RefreshEditState() { }
  public int IndexOfValue(object value) => default!;
  public void SyncSelectionWithText() { }
  private void m_dru() { }
  internal global::System.Windows.Controls.ControlTemplate EditableTemplate { get; set; }
  internal global::System.Windows.Controls.ControlTemplate UnEditableTemplate { get; set; }
  /// <summary>
  /// While true, OnTextChanged and OnSelectionChanged skip marking the editor dirty.
  /// </summary>
  private bool _isInitializingDropdownList;
  internal bool IsDropDownOpen { get; set; }
  private void m_dtc() { }
}
