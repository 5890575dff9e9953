using SybeTra.Mvvm.Messenger;
using FTP.Messages;
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace FTP.Controls
{
    /// <summary>
    /// Provides base class for window with aero effect
    /// </summary>
    public class AeroWindow : DpiAwareWindow
    {
        /// <summary>
        /// The drag zone
        /// </summary>
        private FrameworkElement _dragZone;

        /// <summary>
        /// The last known user culture
        /// </summary>
        private CultureInfo _cultureInfo = new CultureInfo(NativeMethods.GetUserDefaultLCID());

        /// <summary>
        /// Initializes a new instance of the <see cref="AeroWindow" /> class.
        /// </summary>
        public AeroWindow()
        {
        }

		/// <summary>
		/// Determines whether the current session ending..
		/// </summary>
		/// <returns>true if current session is ending; otherwise, false.</returns>
		public bool IsSessionEnding
		{
			// Set true by WndProc when a WM_QUERYENDSESSION arrives with the close-app bit in
			// lParam, and reset to false in OnSourceInitialized.
			get;
			set;
		}

        /// <summary>
        /// Gets a value indicating whether this instance is aero glass composition available.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is aero glass composition available; otherwise, <c>false</c>.
        /// </value>
        public static bool IsAeroGlassCompositionAvailable
        {
            get
            {
                // Only the OS major version is checked here; whether composition is actually on is
                // asked separately in IsAeroGlassCompositionEnabled.
                return Environment.OSVersion.Version.Major >= 6;
            }
        }
       
        /// <summary>
        /// Gets a value indicating whether this instance is aero glass composition enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is aero glass composition enabled; otherwise, <c>false</c>.
        /// </value>
        public static bool IsAeroGlassCompositionEnabled
        {
            get
            {
                // check if we have glass composition
                if (!IsAeroGlassCompositionAvailable)
                    return false;

                // return if it's enabled
                return NativeMethods.DwmIsCompositionEnabled();
            }
        }

        /// <summary>
        /// Gets or sets the drag zone.
        /// </summary>
        /// <value>The drag zone.</value>
        public FrameworkElement DragZone
        {
            get
            {
                return _dragZone;
            }
            set
            {
                _dragZone = value;
            }
        }
        
        /// <summary>
        /// Extends the glass frame of the window.
        /// </summary>
        public bool ExtendGlassFrame()
        {
            // check if Aero Glass is available
            if (!IsAeroGlassCompositionEnabled)
                return false;

            // get the window handle
            IntPtr mainWindowHandle = new WindowInteropHelper(this).Handle;
            // The handle stays zero until the window's HWND exists, so this throws if called
            // before OnSourceInitialized.
            if (mainWindowHandle == IntPtr.Zero)
                throw new InvalidOperationException("The Window must be shown before extending glass.");

            // set the window background brush to transparent
            HwndSource hwndSource = HwndSource.FromHwnd(mainWindowHandle);
            // Both the WPF background and the HWND composition background must be transparent, or
            // the glass drawn by DWM is painted over.
            Background = Brushes.Transparent;
            hwndSource.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;

            // create the margins for the frame
            NativeMethods.MARGINS margins = new NativeMethods.MARGINS();
            // A margin of -1 on every side extends the frame over the whole client area, giving a
            // full glass sheet.
            margins.bottomHeight = margins.topHeight = margins.leftWidth = margins.rightWidth = -1;

            // apply to the window
            NativeMethods.DwmExtendFrameIntoClientArea(mainWindowHandle, ref margins);
            return true;
        }

        /// <summary>
        /// Draws a background depending where we are: Aero or not.
        /// </summary>
        public void DrawAeroBackground()
        {
            if (IsAeroGlassCompositionEnabled)
            {
                ExtendGlassFrame();
            }
            else
            {
                // Without glass the colour follows activation, which is why OnActivated and
                // OnDeactivated both redraw.
                string currentColor;
                if (IsActive)
                    currentColor = "#B9D1EA";
                else
                    currentColor = "#D7E4F2";

                // without aero, use Blue/Gray background
                var source = PresentationSource.FromVisual((System.Windows.Media.Visual)this) as HwndSource;
                // The source is null until the HWND exists, so before then only the WPF Background
                // is set.
                if (source != null)
                    source.CompositionTarget.BackgroundColor = (System.Windows.Media.Color)ColorConverter.ConvertFromString(currentColor);

                BrushConverter bc = new BrushConverter();
                Background = (Brush)bc.ConvertFromString(currentColor);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Activated"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnActivated(EventArgs e)
        {
            DrawAeroBackground();
            base.OnActivated(e);
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Window.Deactivated"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnDeactivated(EventArgs e)
        {
            DrawAeroBackground();
            base.OnDeactivated(e);
        }

        /// <summary>
        /// OnSourceInitialized event handler.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Cleared before the base call, which hooks WndProc, so a flag from a prior session
            // cannot carry over.
            IsSessionEnding = false;
            base.OnSourceInitialized(e);
            // draw Aero Glass or not depending on the current theme and Aero activate state
            DrawAeroBackground();
        }

        /// <summary>
        /// Handles the window procedure messages.
        /// </summary>
        /// <param name="hwnd">The window handle.</param>
        /// <param name="msg">The message.</param>
        /// <param name="wParam">The message parameter.</param>
        /// <param name="lParam">The message parameter.</param>
        /// <param name="handled">Whether the messages was handled.</param>
        /// <returns>The code for the message if handled.</returns>
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Claiming the message and returning 1 agrees to the session ending; IsSessionEnding
            // lets other code see the restart.
            if (msg == NativeMethods.WM_QUERYENDSESSION && IsRestartMessage(hwnd, msg, wParam, lParam))
            {
                handled = true;
				IsSessionEnding = true;
                return new IntPtr(1); 
            }

            // WM_DPICHANGED goes to the base handler, which resizes the window and marks the
            // message handled.
            if (msg == NativeMethods.WM_DPICHANGED)   
                return base.WndProc(hwnd, msg, wParam, lParam, ref handled);

            if (msg == NativeMethods.WM_DWMCOMPOSITIONCHANGED)
            {
                // DWM composition changed! Redraw...
                DrawAeroBackground();
            }


            /*
             * WM_WININICHANGE is sent to all top-level windows when the SystemParametersInfo function changes 
             * a system-wide setting or when Group Policy changes a setting. For more information, 
             * see the SystemParametersInfo function.
             */
            if (msg == NativeMethods.WM_WININICHANGE && lParam != IntPtr.Zero)
            {
                // The user's current locale is read fresh on every "intl" change, because the
                // thread culture is a snapshot.
                CultureInfo infoCurrentSystemCulture = new CultureInfo(NativeMethods.GetUserDefaultLCID());
                string strMessage = Marshal.PtrToStringAuto(lParam);
                if (strMessage == "intl")
                {
                    Thread currentThread = System.Threading.Thread.CurrentThread;
                    // The thread culture is replaced only if it still equals the last known user
                    // culture, so a culture set in code is kept; otherwise only the cached data is
                    // refreshed.
                    if ((currentThread.CurrentCulture.LCID != infoCurrentSystemCulture.LCID || currentThread.CurrentCulture.DateTimeFormat.ShortDatePattern != infoCurrentSystemCulture.DateTimeFormat.ShortDatePattern || currentThread.CurrentCulture.DateTimeFormat.ShortTimePattern != infoCurrentSystemCulture.DateTimeFormat.ShortTimePattern)
                        && currentThread.CurrentCulture.LCID == _cultureInfo.LCID)
                    {
                        currentThread.CurrentCulture = infoCurrentSystemCulture;
                        LocalFormatChangedMessage message = new LocalFormatChangedMessage(currentThread.CurrentCulture.DisplayName);
                        MessageAggregator.Default.Publish<LocalFormatChangedMessage>(message);
                    }
                    else
                        currentThread.CurrentCulture.ClearCachedData();
                    // Recorded in both branches, so the next comparison is against the latest user
                    // setting.
                    _cultureInfo = infoCurrentSystemCulture;
                }
            }

            // Hits on the drag zone report HTCAPTION, so Windows moves the window when the user
            // drags there.
            if (msg == NativeMethods.WM_NCHITTEST)
            {
                // claim all glass areas as caption
                if (IsOnClientArea(hwnd, msg, wParam, lParam) && IsOnGlass(unchecked((int)lParam.ToInt64())))
                {
                    handled = true;
                    return new IntPtr(NativeMethods.HTCAPTION);
                }
                else
                {
                    // Returning zero without setting handled lets WPF and the default procedure
                    // carry on with the hit test.
                    return IntPtr.Zero;
                }
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Bit 0 of lParam on WM_QUERYENDSESSION is ENDSESSION_CLOSEAPP; other end-session queries
        /// return false.
        /// </summary>
        public bool IsRestartMessage(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam)
        {
            // ENDSESSION_CLOSEAPP
            if (uMsg == NativeMethods.WM_QUERYENDSESSION &&
               (lParam.ToInt64() & 1L) == 1L)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// DefWindowProc returning 1 (HTCLIENT) means the point is inside the client area rather
        /// than a border or the caption.
        /// </summary>
        public bool IsOnClientArea(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam)
        {
            if (uMsg == NativeMethods.WM_NCHITTEST)
            {
                // HTCLIENT
                if (NativeMethods.DefWindowProc(hWnd, uMsg, wParam, lParam).ToInt32() == 1)
                    return true;
            }
            return false;
        }

        #region GlassHelpers

        private bool IsOnGlass(Int32 lParam)
        {
            if (DragZone != null)
            {
                // The low and high 16-bit words of lParam hold signed screen coordinates; shifting
                // left and then right keeps the sign, so negative positions on monitors to the
                // left still work.
                int x = (lParam << 16) >> 16;
                int y = lParam >> 16;
                System.Windows.Point mousePosition = PointFromScreen(new System.Windows.Point(x, y));
                Rect descendentBounds = VisualTreeHelper.GetDescendantBounds(DragZone);
                // The bounds are in device-independent units and are scaled to match the point
                // from PointFromScreen; at a ScaleFactor of 1.5 a 100-wide zone counts as 150.
                descendentBounds.Width *= ScaleFactor;
                descendentBounds.Height *= ScaleFactor;
                Vector offset = VisualTreeHelper.GetOffset(DragZone);
                // The offset is taken only from the zone's direct parent, so the zone must sit
                // close to the root for this to hit correctly.
                descendentBounds.X = offset.X * ScaleFactor;
                descendentBounds.Y = offset.Y * ScaleFactor;
                if (descendentBounds.Contains(mousePosition))
                    return true;
            }
            return false;
        }

        #endregion
    }
}
