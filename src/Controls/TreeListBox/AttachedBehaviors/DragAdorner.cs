using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace NorveVia.Pure.RestoreTool.Visuals.Controls.TreeListBox.AttachedBehaviors
{
    /// <summary>
    /// Shows the dragged data through a data template on the adorner layer of the dragged-from
    /// element, at the position last given to SetPosition.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly ContentPresenter _contentPresenter;
        private readonly AdornerLayer _adornerLayer;
        private double _left;
        private double _top;

        public DragAdorner(object data, DataTemplate dataTemplate, UIElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _adornerLayer = adornerLayer;
            // The adorner must not take the mouse, or the drop target under it would never see it.
            IsHitTestVisible = false;
            _contentPresenter = new ContentPresenter { Content = data, ContentTemplate = dataTemplate, Opacity = 0.7 };
            AddVisualChild(_contentPresenter);
            _adornerLayer.Add(this);
        }

        protected override int VisualChildrenCount => 1;

        public void SetPosition(double left, double top)
        {
            _left = left;
            _top = top;
            _adornerLayer.Update(AdornedElement);
        }

        public void Detach()
        {
            _adornerLayer.Remove(this);
        }

        protected override Visual GetVisualChild(int index) => _contentPresenter;

        protected override Size MeasureOverride(Size constraint)
        {
            _contentPresenter.Measure(constraint);
            return _contentPresenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _contentPresenter.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_left, _top));
            return result;
        }
    }
}
