/*
 * A scroll viewer for editor content that picks up its own default style, always lays out left to
 * right whatever direction its parents use, and never scrolls in response to the mouse wheel.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class InnerScrollViewer : ScrollViewer
{
  static InnerScrollViewer()
  {
    FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (InnerScrollViewer), (PropertyMetadata) new FrameworkPropertyMetadata((object) typeof (InnerScrollViewer)));
    // The coercion callback replaces any value, inherited or local, with LeftToRight.
    FrameworkElement.FlowDirectionProperty.OverrideMetadata(typeof (InnerScrollViewer), (PropertyMetadata) new FrameworkPropertyMetadata((object) FlowDirection.LeftToRight, FrameworkPropertyMetadataOptions.None, (PropertyChangedCallback) null, new CoerceValueCallback(InnerScrollViewer.CoerceFlowDirection)));
  }

  private static object CoerceFlowDirection(DependencyObject sender, object baseValue)
  {
    return (object) FlowDirection.LeftToRight;
  }

  /// <summary>
  /// The base ScrollViewer handler is not called, so the wheel does not scroll this viewer, and the
  /// event is not marked handled here, so it keeps bubbling to ancestors.
  /// </summary>
  protected override void OnMouseWheel(MouseWheelEventArgs e)
  {
  }
}
