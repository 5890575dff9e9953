using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using FTP.Shared;
using FTP.ViewModel;

namespace FTP.Controls
{
    /// <summary>
    /// The menu for the View Button button
    /// </summary>
    public class ViewButtonMenu : Control, INotifyPropertyChanged
    {
        #region Dependency Properties

        /// <summary>
        /// The coercion callback is used as a change hook: it maps the scale to a view type and
        /// returns the value unchanged. The default matches the Details position.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(double), typeof(ViewButtonMenu), new FrameworkPropertyMetadata(ScaleDetails, FrameworkPropertyMetadataOptions.None, null, CoerceScaleValue));

        #endregion Dependency Properties

        #region Public Properties

        /// <summary>
        /// Gets or sets the view to use for showing items
        /// </summary>
        public ViewType CurrentView
        {
            get { return currentView; }
            set 
            {
                // There is no equality check, so PropertyChanged fires on every set, even when the
                // value is the same.
                currentView = value;
                this.OnPropertyChanged("CurrentView");
            }
        }

        public bool LostMouse
        {
            get { return lostMouse; }
            set
            {
                // Raised on every set, so setting true again still closes the popup in ViewButton.
                // Nothing shown here resets it to false.
                lostMouse = value;
                this.OnPropertyChanged("LostMouse");
            }
        }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public DoubleCollection Ticks
        {
            get 
            {
                // A new collection is built on each read. Its tick marks sit exactly on the slider
                // positions below, with 0 matching ScaleTiles.
                DoubleCollection collection = new DoubleCollection();

                collection.Add(0d);
                collection.Add(ScaleDetails);
                collection.Add(ScaleSmall);
                collection.Add(ScaleMedium);
                collection.Add(ScaleLarge);
                collection.Add(ScaleExtraLarge);
                
                return collection;
            }
        }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Gets or sets the reference to the slider
        /// </summary>
        private Slider Slider { get; set; }

        /// <summary>
        /// Gets or sets the reference to the slider thumb    
        /// </summary>
        private Thumb Thumb { get; set; }

        #endregion Private Properties

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Public Events

        #region Private Fields

        // slider positions for each view type
        private const double ScaleExtraLarge = 10;
        /// <summary>
        /// These must stay in ascending order. UpdateCurrentViewForScale treats each one as the
        /// lower bound of its view type, e.g. 5.0 is at least 4.5 and below 6.5, so it maps to
        /// SmallIcons.
        /// </summary>
        private const double ScaleLarge = 8.2;
        private const double ScaleMedium = 6.5;
        private const double ScaleSmall = 4.5;
        private const double ScaleDetails = 2.3;
        private const double ScaleTiles = 0;

        /// <summary>
        /// Re-entrancy guard for UpdateCurrentViewForScale.
        /// </summary>
        private bool updatingCurrentView = false;
        private ViewType currentView = ViewType.Details;
        private bool lostMouse = false;

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Static constructor
        /// </summary>
        static ViewButtonMenu()
        {
            // Use a custom style for the button
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewButtonMenu), new FrameworkPropertyMetadata(typeof(ViewButtonMenu)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ViewButtonMenu()
        {
            // Register for the button click event
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnViewButtonMenuClicked));
        }
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Gets the position of the thumb element to pass to the popup placement for offset
        /// </summary>
        /// <returns>The thumb offset position</returns>
        public Point GetThumbOffset()
        {
            // Without a thumb, (0,0) is returned and the popup is not shifted.
            Point origin = new Point();

            if (Thumb != null)
            {
                // Centre of the thumb, expressed in this menu's coordinates.
                origin = Thumb.TranslatePoint(new Point(Thumb.DesiredSize.Width / 2, Thumb.DesiredSize.Height / 2), this);
            }

            return origin;
        }

        /// <summary>
        /// Updates the current view based on the scale
        /// </summary>
        /// <param name="scale"></param>
        public void UpdateCurrentViewForScale(double scale)
        {
            // Setting CurrentView notifies listeners, which can move the slider or Scale again and
            // call back in here. This flag drops such nested calls.
            if (updatingCurrentView) return;

            updatingCurrentView = true;

            try
            {
                if (DoubleComparisonConverter.IsLessThan(scale, ScaleDetails))
                {
                    this.CurrentView = ViewType.Tiles;
                    return;
                }

                if (DoubleComparisonConverter.IsLessThan(scale, ScaleSmall))
                {
                    this.CurrentView = ViewType.Details;
                    return;
                }

                if (DoubleComparisonConverter.IsLessThan(scale, ScaleMedium))
                {
                    this.CurrentView = ViewType.SmallIcons;
                    return;
                }
                
                if (DoubleComparisonConverter.IsLessThan(scale, ScaleLarge))
                {
                    this.CurrentView = ViewType.MediumIcons;
                    return;
                }

                if (DoubleComparisonConverter.IsLessThan(scale, ScaleExtraLarge))
                {
                    this.CurrentView = ViewType.LargeIcons;
                    return;
                }
                
                // Reached only for scales at or above ScaleExtraLarge.
                this.CurrentView = ViewType.ExtraLargeIcons;
            }
            finally
            {
                this.updatingCurrentView = false;
            }
        }

        /// <summary>
        /// Updates the slider value for the specified view type
        /// </summary>
        /// <param name="viewType">The selected view type</param>
        public void UpdateSliderForViewType(ViewType viewType)
        {
            // Before the template is applied, the slider is null and this call does nothing.
            if (Slider != null)
            {
                switch (viewType)
                {
                    case ViewType.Tiles:
                        Slider.Value = ScaleTiles;
                        break;
                    
                    case ViewType.Details:
                        Slider.Value = ScaleDetails;
                        break;

                    case ViewType.SmallIcons:
                        Slider.Value = ScaleSmall;
                        break;

                    case ViewType.MediumIcons:
                        Slider.Value = ScaleMedium;
                        break;

                    case ViewType.LargeIcons:
                        Slider.Value = ScaleLarge;
                        break;

                    case ViewType.ExtraLargeIcons:
                        Slider.Value = ScaleExtraLarge;
                        break;
                }
            }
        }

        /// <summary>
        /// Each assignment to Scale passes through CoerceScaleValue, so CurrentView is updated and
        /// announced as well.
        /// </summary>
        public void UpdateScaleForViewType(ViewType viewType)
        {   
            switch (viewType)
            {
                case ViewType.Tiles:
                    this.Scale = ScaleTiles;
                    break;

                case ViewType.Details:
                    this.Scale = ScaleDetails;
                    break;

                case ViewType.SmallIcons:
                    this.Scale = ScaleSmall;
                    break;

                case ViewType.MediumIcons:
                    this.Scale = ScaleMedium;
                    break;

                case ViewType.LargeIcons:
                    this.Scale = ScaleLarge;
                    break;

                case ViewType.ExtraLargeIcons:
                    this.Scale = ScaleExtraLarge;
                    break;
            }
        }

        #endregion Public Methods

        #region Overrides

        public override void OnApplyTemplate()
        {
            // Stop capturing the mouse for the thumb events
            if (Thumb != null)
            {
                // Detaches from the old thumb when the template is reapplied. Removing a fresh
                // delegate works because delegates compare by target and method.
                Thumb.MouseEnter -= new MouseEventHandler(CaptureMouseToThumb);
                Thumb.LostMouseCapture -= new MouseEventHandler(OnThumbLostCapture);
            }

            // Find the slider so we can update it when the user clicks a view button
            Slider = GetTemplateChild("PART_ViewSlider") as Slider;

            if (Slider != null)
            {
                // Find the thumb so we can get it's position for the popup offset
                Thumb = GetDescendantByType(Slider, typeof(Thumb)) as Thumb;

                // Assumes the slider template contains a thumb; a null result fails here.
                Thumb.MouseEnter += new MouseEventHandler(CaptureMouseToThumb);
                Thumb.LostMouseCapture += new MouseEventHandler(OnThumbLostCapture);
            }

            base.OnApplyTemplate();
        }

        #endregion Overrides

        #region Protected Methods

        /// <summary>
        /// Property changed event invoker
        /// </summary>
        /// <param name="propertyName">Property name</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion Protected Methods

        #region Private Methods

        private static object CoerceScaleValue(DependencyObject d, object v)
        {
            // Returned unchanged; the call above exists only to sync CurrentView with the new
            // scale.
            double scale = (double)v;
            (d as ViewButtonMenu).UpdateCurrentViewForScale(scale);
            return scale;
        }

        /// <summary>
        /// Depth-first search returning the first element whose type matches exactly. Subclasses of
        /// the given type are not matched.
        /// </summary>
        private static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }

            if (element.GetType() == type)
            {
                return element;
            }

            Visual foundElement = null;
            
            // Forces template children to be created so the search can reach them before the
            // element is first shown.
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);

                if (foundElement != null)
                {
                    break;
                }
            }

            return foundElement;
        }

        /// <summary>
        /// Handler when user clicks on an new item.
        /// </summary>
        /// <param name="sender">The new item button</param>
        /// <param name="e">Event args</param>
        private void OnViewButtonMenuClicked(object sender, RoutedEventArgs e)
        {
            // The handler also receives clicks from nested menus. Only clicks routed to this
            // instance are handled. The clicked button's DataContext must hold a ViewType.
            if (sender as ViewButtonMenu == this)
            {
                Button button = e.OriginalSource as Button;
                if (button == null) return;
                this.CurrentView = ((ViewType)button.DataContext);
                this.UpdateSliderForViewType(this.CurrentView);
                // Closes the popup after a view is chosen, through ViewButton's handler.
                this.LostMouse = true;
            }   
        }

        /// <summary>
        /// Handler for mouse entering the thumb element and keeps the mouse inside of the element
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CaptureMouseToThumb(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // If the mouse enters the thumb with the left button already held and another element
            // holding capture, a synthetic left-button-down is raised. The thumb then starts its
            // own drag and follows the pointer.
            if (e.LeftButton == MouseButtonState.Pressed && e.MouseDevice.Captured != (sender as Thumb))
            {
                MouseButtonEventArgs me = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
                me.RoutedEvent = UIElement.MouseLeftButtonDownEvent;
                (sender as Thumb).RaiseEvent(me);
            }
        }

        /// <summary>
        /// Handles when the mouse loses capture
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnThumbLostCapture(object sender, MouseEventArgs e)
        {
            // Losing capture ends a drag, and the popup is then closed through ViewButton.
            this.LostMouse = true;
        }

        #endregion Private Methods
    }
}
