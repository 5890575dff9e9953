using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using FTP.Controls;
using FTP.Shared;
using FTP.ViewModel;

namespace FTP.Controls
{
    /// <summary>
    /// Returns the images for the View Button based on the current OS version
    /// </summary>
    public static class ViewButtonImages
    {
        #region Image Paths

        public static string TilesImage
        {
            // Windows 10 and later get the "_win10" variant, e.g. icon_menu_tiles_win10.png
            // instead of icon_menu_tiles.png.
            get { return String.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_tiles{0}.png", (Tools.IsWindows10OrHigher() ? "_win10" : String.Empty)); }
        }

        public static string DetailsImage
        {
            get { return String.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_details{0}.png", (Tools.IsWindows10OrHigher() ? "_win10" : String.Empty)); }
        }

        public static string SmallIconsImage
        {
            get { return String.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_small{0}.png", (Tools.IsWindows10OrHigher() ? "_win10" : String.Empty)); }
        }

        public static string MediumIconsImage
        {
            get { return String.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_medium{0}.png", (Tools.IsWindows10OrHigher() ? "_win10" : String.Empty)); }
        }

        public static string LargeIconsImage
        {
            get { return String.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_large{0}.png", (Tools.IsWindows10OrHigher() ? "_win10" : String.Empty)); }
        }

        public static string ExtraLargeIconsImage
        {
            get { return String.Format("pack://application:,,,/Steed;component/Resources/Images/icon_menu_extralarge{0}.png", (Tools.IsWindows10OrHigher() ? "_win10" : String.Empty)); }
        }

        #endregion Image Paths
    }

    /// <summary>
    /// The View Button button
    /// </summary>
    public class ViewButton : Button, INotifyPropertyChanged
    {

        #region Dependency Properties

        /// <summary>
        /// Defaults to Tiles, but OnApplyTemplate switches the control to Details once the template
        /// is applied.
        /// </summary>
        public static readonly DependencyProperty CurrentViewProperty = 
            DependencyProperty.Register("CurrentView", typeof(ViewType), typeof(ViewButton), new FrameworkPropertyMetadata(ViewType.Tiles, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ButtonToolTipProperty =
            DependencyProperty.Register("ButtonToolTip", typeof(String), typeof(ViewButton), null);

        public static readonly DependencyProperty ToggleToolTipProperty =
            DependencyProperty.Register("ToggleToolTip", typeof(String), typeof(ViewButton), null);

        #endregion Dependency Properties

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Gets or sets the reference to the menu
        /// </summary>
        public ViewButtonMenu Menu { get; set; }

        /// <summary>
        /// Gets or sets the view to use for showing items
        /// </summary>
        public ViewType CurrentView
        {
            get { return (ViewType)GetValue(CurrentViewProperty); }
            // PropertyChanged fires only when the value is set through this CLR setter. Bindings
            // and SetValue calls write the dependency property directly and skip the setter.
            set 
            { 
                SetValue(CurrentViewProperty, value);
                OnPropertyChanged("CurrentView");
            }
        }

        public String ButtonToolTip
        {
            get { return (String)GetValue(ButtonToolTipProperty); }
            set { SetValue(ButtonToolTipProperty, value); }
        }

        public String ToggleToolTip
        {
            get { return (String)GetValue(ToggleToolTipProperty); }
            set { SetValue(ToggleToolTipProperty, value); }
        }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Gets or sets the reference to the view icon
        /// </summary>
        private DPIImage ViewIcon { get; set; }

        /// <summary>
        /// Gets or sets the reference to the popup
        /// </summary>
        private Popup Popup { get; set; }

        #endregion Private Properties

        #region Private Fields

        private Border _viewButton;
        private Border _viewToggle;

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Static Constructor
        /// </summary>
        static ViewButton()
        {   
            // Use a custom style for the button
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewButton), new FrameworkPropertyMetadata(typeof(ViewButton)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ViewButton()
        {
            // Register for the parent button click event
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnViewButtonClicked));
        }

        #endregion Constructor

        #region Overrides

        /// <summary>
        /// Get the template items
        /// </summary>
        public override void OnApplyTemplate()
        {   
            // The template must supply all of these parts. The ones used below are dereferenced
            // without a null check.
            ViewIcon = GetTemplateChild("PART_Image") as DPIImage;
            Popup = GetTemplateChild("PART_Popup") as Popup;
            Menu = GetTemplateChild("PART_ViewButtonMenu") as ViewButtonMenu;
            _viewButton = GetTemplateChild("PART_ViewButton") as Border;
            _viewToggle = GetTemplateChild("PART_ViewToggle") as Border;

            // The tooltips are copied once per template application. Later changes to
            // ButtonToolTip or ToggleToolTip do not reach the borders.
            _viewButton.ToolTip = ButtonToolTip;
            _viewToggle.ToolTip = ToggleToolTip;

            Menu.PropertyChanged += new PropertyChangedEventHandler(Menu_PropertyChanged);
            Popup.Opened += new EventHandler(Popup_Opened);

            // initial view type
            SetViewType(ViewType.Details);

            base.OnApplyTemplate();
        }

        #endregion Overrides

        #region Public Methods

        /// <summary>
        /// Sets the view type and updates the image
        /// </summary>
        /// <param name="viewType">The desired view type</param>
        public void SetViewType(ViewType viewType)
        {
            // Order matters: CurrentView first, then the icon, the menu slider and the view model
            // all follow from it.
            CurrentView = viewType;
            ViewIcon.SourceName = this.ImageForViewType(CurrentView);
            Menu.UpdateSliderForViewType(viewType);

            // Without a DataContext, only the button and menu are updated. A DataContext of any
            // other type fails on this cast.
            if (this.DataContext != null)
            {
                (this.DataContext as FileBrowserViewModel).ViewType = CurrentView;
            }
        }

        /// <summary>
        /// Sets the appropriate image based on view type
        /// </summary>
        /// <param name="viewType">The view type for which to look up the image</param>
        /// <returns>The image string of the matching view type</returns>
        public string ImageForViewType(ViewType viewType)
        {
            // A view type not listed below yields an empty image name.
            string image = String.Empty;
            switch (viewType)
            {
                case ViewType.Tiles:
                    image = ViewButtonImages.TilesImage;
                    break;
                case ViewType.Details:
                    image = ViewButtonImages.DetailsImage;
                    break;
                case ViewType.SmallIcons:
                    image = ViewButtonImages.SmallIconsImage;
                    break;
                case ViewType.MediumIcons:
                    image = ViewButtonImages.MediumIconsImage;
                    break;
                case ViewType.LargeIcons:
                    image = ViewButtonImages.LargeIconsImage;
                    break;
                case ViewType.ExtraLargeIcons:
                    image = ViewButtonImages.ExtraLargeIconsImage;
                    break;
            }
            return image;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Property changed event invoker
        /// </summary>
        /// <param name="propertyName">Property name</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Forwards a view picked in the menu to the button. The popup closes whenever the menu
        /// reports LostMouse as true.
        /// </summary>
        private void Menu_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentView")
            {
                this.SetViewType(Menu.CurrentView);
            }

            if (e.PropertyName == "LostMouse" && Menu.LostMouse)
            {
                Popup.IsOpen = false;
            }
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            // The offsets are zeroed before the thumb position is read, so the new offsets do not
            // build on the previous opening.
            Popup.HorizontalOffset = 0;
            Popup.VerticalOffset = 0;

            var offset = Menu.GetThumbOffset();

            Popup.Placement = PlacementMode.Right;
            // The popup is shifted left and up by the thumb centre, so the thumb lands on the
            // popup's anchor point. Example: a thumb centre at (12, 40) moves the popup 12 left
            // and 40 up.
            Popup.HorizontalOffset = -offset.X;
            Popup.VerticalOffset = -offset.Y;
        }

        private void Menu_LostMouse(object sender, RoutedEventArgs e)
        {
            Popup.IsOpen = false;
        }

        /// <summary>
        /// Handler when user clicks on the view button
        /// </summary>
        /// <param name="sender">The button</param>
        /// <param name="e">Event args</param>
        private void OnViewButtonClicked(object sender, RoutedEventArgs e)
        {
            // ignore clicks that come from the toggle
            if (e.OriginalSource is System.Windows.Controls.Primitives.ToggleButton)
            {
                return;
            }

            // we want to ignore the event if it came from **any** button under the PART_ViewButtonMenu element
            if (e.OriginalSource == this)
            {
                // this will happen if they click the main icon, not the toggle
                ViewType newView = ViewType.SmallIcons;
                // The main icon cycles Details → Tiles → SmallIcons → Details. Tiles falls through
                // to the SmallIcons default, and any icon size goes back to Details.
                switch (CurrentView)
                {
                    case ViewType.Details:
                        newView = ViewType.Tiles;
                        break;
                    case ViewType.SmallIcons:
                    case ViewType.MediumIcons:
                    case ViewType.LargeIcons:
                    case ViewType.ExtraLargeIcons:
                        newView = ViewType.Details;
                        break;
                }

                // Setting Scale runs the coercion callback, which sets Menu.CurrentView. That
                // raises PropertyChanged and, through Menu_PropertyChanged, calls SetViewType as
                // well, before the explicit call below.
                Menu.UpdateScaleForViewType(newView);
                SetViewType(newView);
            }                  
        }
        #endregion Private Methods
    }
}
