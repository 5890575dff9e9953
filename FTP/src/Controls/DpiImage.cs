using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media;
using SOLTENIX.Shared;
using FTP.Shared;

namespace FTP.Controls
{
    /// <summary>
    /// Loads a PNG named after SourceName with a scaling suffix, such as "logo-150.png", and
    /// reloads it when the main window's DPI changes.
    /// </summary>
    public class DPIImage : Image
    {
        private ImageSource _imgSource;
        private readonly int scaling;

        public string SourceName
        {
            get
            {
                return (String)GetValue(SourceNameProperty);
            }
            set
            {
                SetValue(SourceNameProperty, value);
            }
        }

        /// <summary>
        /// Overridden the event onInitialized to register the event onDpiChanged, weakly so that the
        /// window does not keep the image alive
        /// </summary>
        /// <param name="e">Base object to raise the event</param>
        protected override void  OnInitialized(EventArgs e)
        {
            // Expects Application.MainWindow to be an AeroWindow that already exists when the
            // image is initialised.
            base.OnInitialized(e);
            WeakEventManager<AeroWindow, EventArgs>.AddHandler(System.Windows.Application.Current.MainWindow as AeroWindow, "DpiChanged", DPIImage_DPIChanged);
        }

        /// <summary>
        /// Function for DPIImage_DPIChanged
        /// Fire when Dpi Change
        /// </summary>
        /// <param name="sender">Sender object innvolve in process</param>
        /// <param name="e">Raise Event</param>
        void DPIImage_DPIChanged(object sender, EventArgs e)
        {
            SetSources();
            UpdateImage();
        }

        public DPIImage()
        {
            // Without per-monitor awareness the system DPI is fixed for the process, so it is read
            // once here; otherwise scaling keeps its default of zero.
            if (!(System.Windows.Application.Current.MainWindow as AeroWindow).IsPerMonitorDpiEnabled)
            {
                var dpi = SOLTENIX.Shared.DpiAware.GetSystemDPI();
                scaling = (int)(dpi.X / 96 * 100);
            }
        }

        /// <summary>
        /// Overridden the Dependency property change to change source
        /// </summary>
        /// <param name="e">To change source</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Loads a new image whenever SourceName changes, before the base handling.
            if (e.Property.Name.Equals("SourceName"))
            {
                SetSources();
                UpdateImage();
            }
            base.OnPropertyChanged(e);
        }

        #region "Dependency Properties"
        /// <summary>
        /// Method to register dependency properties.
        /// </summary>
        public static readonly DependencyProperty SourceNameProperty =
        DependencyProperty.Register("SourceName", typeof(string), typeof(DPIImage));

        /// <summary>
        /// Method to change source as per DPI.
        /// </summary>
        /// <param name="imageName">Original image name.</param>
        /// <returns></returns>
        public static BitmapImage DPIIMage(string imageName)
        {
            if (string.IsNullOrEmpty(imageName))
                return null;
            int scaling = 100;
            if (!(System.Windows.Application.Current.MainWindow as AeroWindow).IsPerMonitorDpiEnabled)
            {
                var dpi = SOLTENIX.Shared.DpiAware.GetSystemDPI();
                scaling = (int)(dpi.X/96 * 100);
            }
            else
            {
                scaling = (System.Windows.Application.Current.MainWindow as AeroWindow).Scaling;
            }
            // A scaling of zero returns no image instead of building a path with "-0".
            if(scaling == 0)
            {
                return null;
            }

            // Anything over 150 uses the 200 asset here, while SetSources rounds only from 175 up,
            // so 160 differs between the two.
            if (scaling > 150)
            {
                scaling = 200;
            }
            string image = Tools.GetFileNameWithoutExtension(imageName);
            return new BitmapImage(new Uri("pack://application:,,,/Steed;component/Resources/Images/" + image + "-" + scaling + ".png"));
        }

        #endregion

        #region "Functions

        /// <summary>
        /// Function to set source from system scaling
        /// </summary>
        private void SetSources()
        {
            int scaling = 100;
            if (!(System.Windows.Application.Current.MainWindow as AeroWindow).IsPerMonitorDpiEnabled)
            {
                scaling = this.scaling;
            }
            else
            {
                scaling = (System.Windows.Application.Current.MainWindow as AeroWindow).Scaling;
            }

            // Values from 175 upward use the 200 asset; other values are kept as they are, so a
            // matching "-NNN" file must exist for each.
            if(scaling >= 175)
            {
                scaling = 200;
            }

            // With empty SourceName or zero scaling the previous _imgSource is kept.
            if (!string.IsNullOrEmpty(SourceName) && scaling != 0)
            {
                string image = Tools.GetFileNameWithoutExtension(SourceName);
                _imgSource = new BitmapImage(new Uri("pack://application:,,,/Steed;component/Resources/Images/" + image + "-" + scaling + ".png"));
            }
        }

        public void UpdateImage()
        {
            Source = _imgSource;
        }
        #endregion
    }
    
}
