/*
 * Draws a dragged site as a WPF adorner by rendering the dragged data through a data template and
 * shifting it to the position passed to SetPosition. The constructor adds the adorner to the given
 * layer, and a ContentPresenter acts as its single visual child and decides its size.
 * GetDesiredTransform adds the stored offset to the layer's transform, and Detach takes the
 * adorner off the layer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using FTP.ViewModel.SiteManager;

namespace FTP.Managers
{
    public class SiteDraggedAdorner : Adorner
    {
        ContentPresenter _contentPresenter;
        double _left;
        double _top;
        AdornerLayer _adornerLayer;

        public SiteDraggedAdorner(object dragDropData, DataTemplate dragDropTemplate, FrameworkElement adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            _adornerLayer = adornerLayer;

            // The presenter is created and the adorner added only when a layer is given; without
            // one, SetPosition does nothing.
            if (_adornerLayer != null)
            {
                _contentPresenter = new ContentPresenter();
                // Data that is not a SiteViewModel becomes null content.
                var sharedData = dragDropData as SiteViewModel;
                _contentPresenter.Content = sharedData;
                _contentPresenter.ContentTemplate = dragDropTemplate;
                _adornerLayer.Add(this);

                UpdateLayout();
            }
        }

        public void SetPosition(double left, double top)
        {
            if (_contentPresenter != null)
            {
                // The offset is half the presenter's size past the given point, plus 50 down: left
                // 100 and width 80 give 140; top 20 and height 30 give 85.
                _left = left + _contentPresenter.ActualWidth / 2;
                _top = top + _contentPresenter.ActualHeight / 2 + 50;
                if (_adornerLayer != null && AdornedElement != null)
                {
                    try
                    {
                        // Updating the layer makes it render again with the new transform; an
                        // InvalidOperationException from this call is ignored.
                        _adornerLayer.Update(AdornedElement);
                    }
                    catch (InvalidOperationException)
                    {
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
            // Always returns the presenter, matching the child count of one.
            return _contentPresenter;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            // The layer's own transform comes first and the translation by _left and _top second.
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(_left, _top));
            return result;
        }

        public void Detach()
        {
            if (_adornerLayer != null)
                _adornerLayer.Remove(this);
        }
    }
}
