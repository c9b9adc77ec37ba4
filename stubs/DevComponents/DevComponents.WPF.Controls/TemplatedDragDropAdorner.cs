// Stand-in for DevComponents.WPF.Controls.TemplatedDragDropAdorner (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Draws the data through the template in the adorned element's adorner layer. It joins that
    /// layer on construction and leaves it on Detach. SetPosition forces a new arrange, which
    /// places the presenter at the position plus PositionOffset.
    /// </summary>
    public class TemplatedDragDropAdorner : global::System.Windows.Documents.Adorner, global::DevComponents.WPF.Controls.IDragDropAdorner
    {
        readonly global::System.Windows.Controls.ContentPresenter _presenter;
        global::System.Windows.Point _position;

        /// <summary>Shows the data through the template over the adorned element, at the position it is moved to.</summary>
        public TemplatedDragDropAdorner(global::System.Windows.UIElement adornedElement, global::System.Windows.DataTemplate template, object data) : base(adornedElement)
        {
            _presenter = new global::System.Windows.Controls.ContentPresenter { Content = data, ContentTemplate = template };
            AddVisualChild(_presenter);
            IsHitTestVisible = false;
            global::System.Windows.Documents.AdornerLayer.GetAdornerLayer(adornedElement)?.Add(this);
        }
        public global::System.Windows.Point PositionOffset { get; set; }
        double global::DevComponents.WPF.Controls.IDragDropAdorner.Height { get => _presenter.Height; set => _presenter.Height = value; }
        double global::DevComponents.WPF.Controls.IDragDropAdorner.Width { get => _presenter.Width; set => _presenter.Width = value; }
        public void Detach() => global::System.Windows.Documents.AdornerLayer.GetAdornerLayer(AdornedElement)?.Remove(this);
        public void SetPosition(global::System.Windows.Point position) { _position = position; InvalidateArrange(); }
        protected override int VisualChildrenCount => 1;
        protected override global::System.Windows.Media.Visual GetVisualChild(int index) => _presenter;
        protected override global::System.Windows.Size MeasureOverride(global::System.Windows.Size constraint) { _presenter.Measure(constraint); return _presenter.DesiredSize; }
        protected override global::System.Windows.Size ArrangeOverride(global::System.Windows.Size finalSize)
        {
            _presenter.Arrange(new global::System.Windows.Rect(new global::System.Windows.Point(_position.X + PositionOffset.X, _position.Y + PositionOffset.Y), _presenter.DesiredSize));
            return finalSize;
        }
    }
}
