/*
 * Re-raises a mouse-up from a child control as a MouseUp event on its nearest FieldsEditorControl
 * ancestor, sourced there; without such an ancestor nothing happens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class EditorMouseRelay {
  public static void RelayMouseUp(Control s, MouseButtonEventArgs e) {
    var fec = VisualTreeUtilities.FindAncestor<FieldsEditorControl>(s);
    if (fec == null) return;
    fec.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton, e.StylusDevice) { RoutedEvent = Mouse.MouseUpEvent, Source = fec });
  }
}
