/*
 * Code-behind for a user control that wraps a RichTextEditor named formulaTextBox and a toggle
 * button. Text reads and writes the editor directly, while the TextBinding dependency property
 * pushes bound values into the editor in one direction only. The editor's focus changes and the
 * button's click are re-raised as this control's own bubbling routed events, and the click also
 * flips IsCompact, which swaps the button image. Focus that lands on the control itself, or a
 * mouse press while the editor is unfocused, is forwarded to the editor.
 */
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
  internal partial class FormulaSelection : UserControl
  {
    private bool isCompact = false;
    private bool _formulaAsRelative = false;
    public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("ButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FormulaSelection));
    /// <summary>
    /// These static fields hide UIElement's GotFocusEvent and LostFocusEvent, so the GotFocus and
    /// LostFocus events declared below subscribe to these routed events rather than to the
    /// framework's ones.
    /// </summary>
    public static readonly RoutedEvent GotFocusEvent = EventManager.RegisterRoutedEvent("GotFocus", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FormulaSelection));
    public static readonly RoutedEvent LostFocusEvent = EventManager.RegisterRoutedEvent("LostFocus", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FormulaSelection));
    public bool CanChangeReferenceSource { get; set; } = true;
    public bool StartWithEqualSign { get; set; } = true;

    public FormulaSelection()
    {
      InitializeComponent();
      this.formulaTextBox.GotFocus += FormulaTextBox_GotFocus;
      this.formulaTextBox.LostFocus += FormulaTextBox_LostFocus;
      this.formulaTextBox.TextChanged += FormulaTextBox_TextChanged;
    }

    private void FormulaTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      this.Text = this.formulaTextBox.Text;
    }

    internal void SelectAll()
    {
      if (!string.IsNullOrEmpty(this.formulaTextBox.Text))
      {
        this.formulaTextBox.SelectAll();
      }
    }

    private void FormulaTextBox_LostFocus(object sender, RoutedEventArgs e)
    {
      RaiseLostFocusEvent();
    }

    private void FormulaTextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      RaiseGotFocusEvent();
    }

    public RichTextEditor FormulaTextBox
    {
      get { return this.formulaTextBox; }
    }

    [Obfuscation(Exclude = true)]
    private void Button_Click_1(object sender, RoutedEventArgs e)
    {
      // Toggling goes through the IsCompact setter, so the image is swapped before any ButtonClick
      // handler runs.
      IsCompact = !IsCompact;
      RaiseClickEvent();
    }

    private static void OnTextBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var item = d as FormulaSelection;
      if (item != null)
      {
        // Only the binding-to-editor direction exists: typing in the editor changes Text but never
        // writes back to TextBinding.
        item.Text = item.TextBinding;
      }
    }

    public string TextBinding
    {
      get { return GetValue(TextBindingProperty) as string; }
      set { SetValue(TextBindingProperty, value); }
    }

    public bool IsCompact
    {
      get
      {
        return isCompact;
      }
      set
      {
        isCompact = value;
        // The setter refreshes the image even when the value is unchanged.
        this.UpdateImageButton();
      }
    }

    public string Text
    {
      get { return this.formulaTextBox.Text; }
      set { this.formulaTextBox.Text = value; }
    }

    internal string AlternatingTitle
    {
      get;
      set;
    }

    private void UpdateImageButton()
    {
      if (this.isCompact)
      {
        // Pack URIs resolve against the resources of the GrapeCity.Wpf.SpreadSheet assembly, so
        // both images must stay compiled there under Res.
        this.imgButton.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/FormulaSelectorCompact.png"));
      }
      else
      {
        this.imgButton.Source = new BitmapImage(new Uri("pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/FormulaSelector.png"));
      }
    }

    /// <summary>
    /// Occurs when the FormulaSelection gets focus.
    /// </summary>
    public event RoutedEventHandler GotFocus
    {
      add { AddHandler(GotFocusEvent, value); }
      remove { RemoveHandler(GotFocusEvent, value); }
    }

    /// <summary>
    /// Occurs when the FormulaSelection lose focus.
    /// </summary>
    public event RoutedEventHandler LostFocus
    {
      add { AddHandler(LostFocusEvent, value); }
      remove { RemoveHandler(LostFocusEvent, value); }
    }

    /// <summary>
    /// Occurs when the button in FormulaSelection is clicked.
    /// </summary>
    public event RoutedEventHandler ButtonClick
    {
      add { AddHandler(ClickEvent, value); }
      remove { RemoveHandler(ClickEvent, value); }
    }

    public bool IncludeReferenceSource
    {
      get;
      set;
    }

    public bool IncludeStructureObjectReference
    {
      get;
      set;
    }

    public bool FocusToRange
    {
      get;
      set;
    }

    public SelectionAdapterMode SelectionMode
    {
      get;
      set;
    }

    public bool FormulaAsRelative
    {
      get
      {
        return _formulaAsRelative;
      }
      internal set
      {
        _formulaAsRelative = value;
      }
    }

    public bool IsAppendingMode
    {
      get
      {
        // The value lives in the editor, not on this control.
        return this.formulaTextBox.IsAppendingMode;
      }
      set
      {
        this.formulaTextBox.IsAppendingMode = value;
      }
    }

    /// <summary>
    /// Because the default is an empty string, no callback fires for it, and the editor keeps its
    /// own initial text until a bound value differs from that default.
    /// </summary>
    public static readonly DependencyProperty TextBindingProperty = DependencyProperty.Register("TextBinding", typeof(string), typeof(FormulaSelection), new UIPropertyMetadata("", new PropertyChangedCallback(OnTextBindingChanged)));

    private void RaiseClickEvent()
    {
      RoutedEventArgs newEventArgs = new RoutedEventArgs(FormulaSelection.ClickEvent);
      RaiseEvent(newEventArgs);
    }

    private void RaiseGotFocusEvent()
    {
      RoutedEventArgs newEventArgs = new RoutedEventArgs(FormulaSelection.GotFocusEvent);
      RaiseEvent(newEventArgs);
    }

    private void RaiseLostFocusEvent()
    {
      RoutedEventArgs newEventArgs = new RoutedEventArgs(FormulaSelection.LostFocusEvent);
      RaiseEvent(newEventArgs);
    }

    private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      // Only focus aimed at the UserControl itself is redirected to the editor; the editor's own
      // focus change carries NewFocus equal to the editor, so it passes this check untouched.
      if (e.NewFocus == this)
      {
        formulaTextBox.Focus();
        e.Handled = true;
      }
    }

    [Obfuscation(Exclude = true)]
    private void preview_mouseDown(object sender, MouseButtonEventArgs e)
    {
      // Select-all happens only on the press that brings focus to the editor; later presses leave
      // the caret and selection to the editor.
      if (!this.formulaTextBox.IsFocused)
      {
        this.formulaTextBox.Focus();
        this.formulaTextBox.SelectAll();
      }
    }
  }
}
