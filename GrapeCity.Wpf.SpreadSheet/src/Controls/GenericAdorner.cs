/*
 * An adorner that hosts one element of type T above an adorned element, as both its logical and
 * its visual child. Measure passes straight through to that element. Arrange is delegated first to
 * the supplied IAdornerLayout, then to the adorned element if it implements that interface, and
 * otherwise is done at the origin.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
  sealed class GenericAdorner<T> : Adorner where T : UIElement
  {
    public interface IAdornerLayout
    {
      Size Arrange(T element, Size finalSize);
    }

    private IAdornerLayout _layouter;

    public GenericAdorner(UIElement adorneredElement, IAdornerLayout layouter, T element, bool isClipEnabled = true)
      : base(adorneredElement)
    {
      _element = element;
      _layouter = layouter;
      IsClipEnabled = isClipEnabled;
      AddLogicalChild(element);
      AddVisualChild(element);
    }

    public T Element
    {
      get { return _element; }
    }

    private T _element;
    protected override Visual GetVisualChild(int index)
    {
      // The index is ignored because VisualChildrenCount is fixed at 1.
      return _element;
    }
    protected override int VisualChildrenCount
    {
      get { return 1; }
    }
    protected override Size MeasureOverride(Size constraint)
    {
      _element.Measure(constraint);
      return _element.DesiredSize;
    }
    protected override Size ArrangeOverride(Size finalSize)
    {
      var layouter = _layouter;
      if (layouter != null)
      {
        return layouter.Arrange(_element, finalSize);
      }
      else
      {
        var adornedLayouter = AdornedElement as IAdornerLayout;
        if (adornedLayouter != null)
        {
          return adornedLayouter.Arrange(_element, finalSize);
        }
        else
        {
          var size = _element.DesiredSize;
          // Example: an element with a desired size of 200x50 in a 150x80 slot is arranged as
          // 150x50, yet the unclipped 200x50 is returned as the adorner's size.
          _element.Arrange(new Rect(0, 0,
              size.Width < finalSize.Width ? size.Width : finalSize.Width,
              size.Height < finalSize.Height ? size.Height : finalSize.Height));
          return size;
        }
      }
    }
  }
}
