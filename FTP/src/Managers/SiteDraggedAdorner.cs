/*
 * Draws a dragged site as a templated ContentPresenter in an adorner layer and moves it with a
 * translate transform. The constructor adds it to the given layer, SetPosition stores the offset
 * and asks the layer to update, and GetDesiredTransform applies that offset. Detach takes it out
 * of the layer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using FTP.ViewModel.SiteManager;

namespace FTP.Managers
{
    public class SiteDraggedAdorner : Adorner
    {
        private ContentPresenter _contentPresenter;
        private double _left;
        private double _top;
        private AdornerLayer _adornerLayer;

        public SiteDraggedAdorner(object dragDropData, DataTemplate dragDropTemplate, FrameworkElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _adornerLayer = adornerLayer;

            // Without a layer no presenter is created and nothing is added, and SetPosition then
            // does nothing.
            if (_adornerLayer != null)
            {
                _contentPresenter = new ContentPresenter();

                var lSite = dragDropData as SiteViewModel;
                _contentPresenter.Content = lSite;
                _contentPresenter.ContentTemplate = dragDropTemplate;
                _adornerLayer.Add(this);
                UpdateLayout();
            }
        }

        public void SetPosition(double left, double top)
        {
            if (_contentPresenter != null)
            {
                // The offset adds half the presenter's size, plus 50 downward. Example: left 50,
                // top 50 and a size of 80 by 20 give _left 90 and _top 110.
                _left = left + _contentPresenter.ActualWidth / 2;
                _top = top + _contentPresenter.ActualHeight / 2 + 50;

                if (_adornerLayer != null)
                {
                    if (AdornedElement != null)
                    {
                        try
                        {
                            // Update makes the layer recompute the transform through
                            // GetDesiredTransform.
                            _adornerLayer.Update(AdornedElement);
                        }
                        catch (System.InvalidOperationException)
                        {
                            /*sometimes, when the adorned element becomes collapsed (e.g. for small dimensions for MainWindow), the adornerLayer throws error */
                        }
                    }
                }
            }
        }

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

        protected override Visual GetVisualChild(int index)
        {
            // The presenter is the only visual child, so the index is ignored.
            return _contentPresenter;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The stored offset is applied after the layer's own transform.
            result.Children.Add(new TranslateTransform(_left, _top));
            return result;
        }

        public void Detach()
        {
            if (_adornerLayer != null)
            {
                _adornerLayer.Remove(this);
            }
        }
    }
}
