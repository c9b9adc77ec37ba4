/*
 * A MenuItem that, on gaining focus while its AutoFilterEditor header has no keyboard focus inside
 * it, sends focus to the editor's cancel button or its search box according to MoveFocusUp, then
 * clears the flag.
 */
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
  class SearchMenuItem : MenuItem
  {
    static SearchMenuItem()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchMenuItem),
          new FrameworkPropertyMetadata(typeof(SearchMenuItem)));
    }

    /// <summary>
    /// Tri-state: null leaves focus on the item, and a value is used by one OnGotFocus and then
    /// reset.
    /// </summary>
    internal bool? MoveFocusUp
    {
      get;
      set;
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
      if (Header is AutoFilterEditor autoFilterEditor && !autoFilterEditor.IsKeyboardFocusWithin)
      {
        if (MoveFocusUp == true)
        {
          autoFilterEditor.CancelButton.Focus();
        }
        else if (MoveFocusUp == false)
        {
          autoFilterEditor.SearchTextBox.IsFromKeyboard = true;
          autoFilterEditor.SearchTextBox.Focus();
        }

        MoveFocusUp = null;
      }
    }
  }
}
