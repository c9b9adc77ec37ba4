/*
 * A templated search box that finds its input, search icon, cancel button and search-type combo
 * box by part name when the template is applied. Typing switches between showing the search icon
 * and showing the cancel button. Focusing the input marks its text as real search text, and
 * cancelling clears the text, dims the input and hands focus back through the control to the
 * input. Up, Down and Tab from the input move focus outward through logical parents until it
 * reaches some other element.
 */
using GrapeCity.Wpf.SpreadSheet.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
  [TemplatePart(Name = "PART_Input", Type = typeof(TextBox))]
  [TemplatePart(Name = "PART_SearchImg", Type = typeof(Image))]
  [TemplatePart(Name = "PART_CancelBtn", Type = typeof(Button))]
  class SearchTextBox : Control
  {
    private TextBox _searchTextBox;
    private Image _searchImage;
    private Button _cancelButton;
    private ComboBox _searchTypeCombobox;
    /// <summary>
    /// This is set when the input gains focus and cleared on cancel; while it is false, Text
    /// reports null rather than whatever the input shows.
    /// </summary>
    private bool _isSearchText = false;
    public static readonly DependencyProperty WatermarkTextProperty =
      DependencyProperty.Register("WatermarkText", typeof(string), typeof(SearchTextBox));

    internal bool IsFromKeyboard
    {
      get;
      set;
    }

    public string Text
    {
      get
      {
        if (_searchTextBox == null || !_isSearchText)
        {
          return null;
        }

        return _searchTextBox.Text;
      }
    }

    public string WatermarkText
    {
      get { return (string)GetValue(WatermarkTextProperty); }
      set { SetValue(WatermarkTextProperty, value); }
    }

    internal void ClearText()
    {
      this._searchTextBox.Text = null;
    }

    public Dictionary<SearchType, string> AvailableSearchTypes
    {
      get;
      set;
    }

    public Visibility SearchTypeVisibility
    {
      get;
      internal set;
    }

    public SearchTextBox()
    {
      DefaultStyleKey = typeof(SearchTextBox);
      // Using the control as its own DataContext lets template bindings without an explicit source
      // reach properties such as WatermarkText and AvailableSearchTypes.
      DataContext = this;
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      if (Template != null)
      {
        _searchTextBox = Template.FindName("PART_Input", this) as TextBox;
        _searchImage = Template.FindName("PART_SearchImg", this) as Image;
        _cancelButton = Template.FindName("PART_CancelBtn", this) as Button;
        // PART_SearchTypeCbb is looked up by name although no TemplatePart attribute declares it;
        // any part that is missing stays null.
        _searchTypeCombobox = Template.FindName("PART_SearchTypeCbb", this) as ComboBox;
      }

      if (_searchTextBox != null)
      {
        _searchTextBox.TextChanged += Search_TextChanged;
        _searchTextBox.GotFocus += Search_Focused;
      }

      if (_searchImage != null)
      {
        _searchImage.Source = SR.GetImage("SearchBar_Search.png");
      }

      if (_cancelButton != null)
      {
        _cancelButton.Click += CancelBtn_OnClick;
      }

      // The first search type starts selected only if the combo box already has items at this
      // point.
      if (_searchTypeCombobox != null && _searchTypeCombobox.HasItems)
      {
        _searchTypeCombobox.SelectedIndex = 0;
      }
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
      if (IsFromKeyboard)
      {
        IsFromKeyboard = false;
      }

      // Focus on the control itself is always passed on to the input, which is why
      // CancelBtn_OnClick can call this.Focus(); this needs an applied template, since
      // _searchTextBox is used without a null check.
      _searchTextBox.Focus();
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);

      if (Keyboard.FocusedElement is FrameworkElement element && element == _searchTextBox)
      {
        switch (e.Key)
        {
          case Key.Down:
            // Handled is set only when focus actually moved, so a key that moves nothing still
            // reaches the input.
            e.Handled = MoveFocus(element, new TraversalRequest(FocusNavigationDirection.Next));
            break;
          case Key.Up:
            e.Handled = MoveFocus(element, new TraversalRequest(FocusNavigationDirection.Previous));
            break;
          case Key.Tab:
            e.Handled = MoveFocus(element, (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift ? new TraversalRequest(FocusNavigationDirection.Next) : new TraversalRequest(FocusNavigationDirection.Previous));
            break;
        }
      }
    }

    private bool MoveFocus(FrameworkElement element, TraversalRequest request)
    {
      var origin = element;
      while (element != null)
      {
        element.MoveFocus(request);
        var newElement = Keyboard.FocusedElement as FrameworkElement;
        // A move that leaves focus on the input or on this control counts as failed, and the
        // request is retried from the next logical parent; reaching an element with no logical
        // parent returns false.
        if (newElement != origin && newElement != this)
        {
          return true;
        }

        element = element.Parent as FrameworkElement;
      }

      return false;
    }

    public event TextChangedEventHandler TextChanged
    {
      // These accessors attach directly to template parts, so subscribing before OnApplyTemplate
      // has found the parts throws a NullReferenceException.
      add { _searchTextBox.TextChanged += value; }
      remove { _searchTextBox.TextChanged -= value; }
    }

    public event RoutedEventHandler SearchCanceled
    {
      add { _cancelButton.Click += value; }
      remove { _cancelButton.Click -= value; }
    }

    public event SelectionChangedEventHandler SearchTypeChanged
    {
      add { _searchTypeCombobox.SelectionChanged += value; }
      remove { _searchTypeCombobox.SelectionChanged -= value; }
    }

    private void Search_TextChanged(object sender, RoutedEventArgs e)
    {
      if (_searchTextBox.Text == string.Empty)
      {
        _searchImage.Visibility = Visibility.Visible;
        _cancelButton.Visibility = Visibility.Collapsed;
      }
      else
      {
        _searchImage.Visibility = Visibility.Collapsed;
        _cancelButton.Visibility = Visibility.Visible;
      }
    }

    private void Search_Focused(object sender, RoutedEventArgs e)
    {
      _isSearchText = true;
      _searchTextBox.Foreground = Brushes.Black;
      // Full opacity and black text undo the dimmed look that cancel applies.
      _searchTextBox.Opacity = 1.0;
    }

    private void CancelBtn_OnClick(object sender, RoutedEventArgs e)
    {
      _isSearchText = false;
      // When text was present, clearing it also raises TextChanged, so Search_TextChanged sets the
      // same visibilities as the two lines below.
      _searchTextBox.Text = null;
      _searchTextBox.Opacity = 0.5;
      _searchImage.Visibility = Visibility.Visible;
      _cancelButton.Visibility = Visibility.Collapsed;
      this.Focus();
    }
  }
}
