using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace FTP.Controls
{
    /// <summary>
    /// Scales the window content to the monitor's DPI when the process is per-monitor aware, and
    /// raises DpiChanged whenever the scale is worked out again.
    /// </summary>
    public class DpiAwareWindow : Window
    {
        /// <summary>
        /// The object for scale factor
        /// </summary>
        private Point _scaleFactor;

        /// <summary>
        /// The object for current DPI
        /// </summary>
        private Point _currentDpi;

        /// <summary>
        /// The object for Wpf Dpi
        /// </summary>
        private Point _wpfDpi;

        /// <summary>
        /// The object for source of window
        /// </summary>
        private HwndSource _source;

        /// <summary>
        /// DpiChanged event handler to register event
        /// </summary>
        public event EventHandler DpiChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DpiAwareWindow"/> class
        /// </summary>
        public DpiAwareWindow()
        {
            if (SOLTENIX.Shared.DpiAware.GetPerMonitorDpiAware() == NativeMethods.ProcessDpiAwareness.ProcessPerMonitorDpiAware)
                IsPerMonitorDpiEnabled = true;
            else
                IsPerMonitorDpiEnabled = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is per monitor DPI enabled]
        /// </summary>
        public bool IsPerMonitorDpiEnabled { get; set; } 

        /// <summary>
        /// Gets the Scaling value for dpi
        /// </summary>
        public int Scaling
        {
            get
            {
                if (_source == null)
                {
                    // Before the HWND exists there is no monitor to ask, so 100 percent is
                    // assumed.
                    return 100;
                }
                else
                {
                    if (!IsPerMonitorDpiEnabled)
                    {
                        _currentDpi = SOLTENIX.Shared.DpiAware.GetSystemDPI();
                        // The result is a whole percentage of 96 DPI; 144 DPI gives 150, and 120
                        // DPI gives 125.
                        return (int)(_currentDpi.X / 96 * 100);
                    }
                    else
                    {
                        _currentDpi = SOLTENIX.Shared.DpiAware.GetDpiForHwnd(_source.Handle);
                        return (int)(_currentDpi.X / 96 * 100);
                    }
                }
            }
        }

        public double ScaleFactor
        {
            get
            {
                return _scaleFactor.X;
            }
        }

        /// <summary>
        /// Fire when source is initialized for register DPI setting
        /// </summary>
        /// <param name="e"> Restriction of EventArgs</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The hook is added here because an HWND source only exists once the window's source
            // is initialized.
            _source = PresentationSource.FromVisual(this) as HwndSource;
            _source.AddHook(new HwndSourceHook(WndProc));
            // This is the DPI WPF already renders at; dividing the monitor DPI by it gives the
            // extra scale WPF doesn't apply by itself.
            _wpfDpi = new Point(96.0 * _source.CompositionTarget.TransformToDevice.M11, 96.0 * _source.CompositionTarget.TransformToDevice.M22);

            if (IsPerMonitorDpiEnabled)
            {
                _currentDpi = SOLTENIX.Shared.DpiAware.GetDpiForHwnd(_source.Handle);
                // For example, a 144 DPI monitor with WPF at 96 DPI gives a factor of 1.5, so the
                // window size and the content transform both grow by half.
                _scaleFactor = new Point(_currentDpi.X / _wpfDpi.X, _currentDpi.Y / _wpfDpi.Y);
                Width = Width * _scaleFactor.X;
                Height = Height * _scaleFactor.Y;
                UpdateLayoutTransform(_scaleFactor);
            }
            else
            {
                // Without per-monitor awareness WPF already scales to system DPI, so only the
                // factor is stored and no transform is added.
                _currentDpi = SOLTENIX.Shared.DpiAware.GetSystemDPI();
                _scaleFactor = new Point(_currentDpi.X / _wpfDpi.X, _currentDpi.Y / _wpfDpi.Y);
            }
                
            if (this.DpiChanged != null)
            {
                this.DpiChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Function to change layout if scale factor is not 1.00 or changes
        /// </summary>
        /// <param name="scaleFactor">DPI Value if scale factor is not 1.00</param>
        private void UpdateLayoutTransform(Point scaleFactor)
        {
            if (IsPerMonitorDpiEnabled)
            {
                Visual child = this.GetVisualChild(0) as Visual;
                // A factor of exactly 1 clears the transform instead of adding an identity scale.
                if (_scaleFactor.X != 1.0d || _scaleFactor.Y != 1.0d)
                {
                    child.SetValue(FrameworkElement.LayoutTransformProperty, new ScaleTransform(scaleFactor.X, scaleFactor.Y));
                }
                else
                {
                    child.SetValue(FrameworkElement.LayoutTransformProperty, null);
                }
            }
        }

        /// <summary>
        /// Function for Dpi change event handler
        /// </summary>
        public void OnDpiChanged()
        {
            // This uses _currentDpi, so the caller must update it first, as WndProc does.
            _scaleFactor = new Point(_currentDpi.X / _wpfDpi.X, _currentDpi.Y / _wpfDpi.Y);
            UpdateLayoutTransform(_scaleFactor);
            if (this.DpiChanged != null)
            {
                this.DpiChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Window Procedure to change DPI on WM_DPICHANGED = 736
        /// </summary>
        /// <param name="hwnd">Handle of main window</param>
        /// <param name="msg">Meesage value colleced from Window</param>
        /// <param name="wParam">Message parameter</param>
        /// <param name="lParam">Message parameter</param>
        /// <param name="handled">Bool to which handle messages</param>
        /// <returns>Return the value as per message</returns>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_DPICHANGED)
            {
                // The low word of wParam is the X DPI and the high word is the Y DPI.
                _currentDpi = new Point(wParam.ToInt32() & 0xFFFF, (wParam.ToInt32() >> 16) & 0xFFFF);
                OnDpiChanged();

                var rect = (NativeMethods.RECT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.RECT));
                double w = rect.right - rect.left;
                double h = rect.bottom - rect.top;
                // lParam points to the size and position Windows suggests for the new DPI;
                // applying it keeps the window the right size on the new monitor.
                NativeMethods.SetWindowPos(_source.Handle, new IntPtr(0), rect.left, rect.top, (int)w, (int)h, NativeMethods.SetWindowPosFlags.SWP_NOACTIVATE | NativeMethods.SetWindowPosFlags.SWP_NOOWNERZORDER | NativeMethods.SetWindowPosFlags.SWP_NOZORDER);

                handled = true;
                return IntPtr.Zero;
            }
            return IntPtr.Zero;
        }
    }
}
