/*
 * Lazily creates one shared Toaster on the first read of IsToasterAvailable and sends Show calls
 * to it. If construction throws once, the false flag stays set, so later calls never retry and
 * notifications are silently dropped.
 */
using System;

namespace FTP.Shared
{
    public static class Notification
    {
        private static bool _toasterAvailable = true;
        private static Toaster _activeToaster;

        public static bool IsToasterAvailable
        {
            get
            {
                if (_toasterAvailable && _activeToaster == null)
                {
                    try
                    {
                        _activeToaster = new Toaster();
                    }
                    catch (Exception)
                    {
                        _toasterAvailable = false;
                    }
                }
                return _toasterAvailable;
            }
        }

        public static void Show(NotificationContent content)
        {
            if (IsToasterAvailable)
            {
                _activeToaster.ShowToast(content);
            }
        }
    }
}
