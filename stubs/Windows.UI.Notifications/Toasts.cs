// Stand-in for the Windows toast notification API, which a .NET Framework 4.8 program can't reference
// here: toast notifiers can't be created, so the client turns its toasts off.
using System;

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument
    {
        private readonly System.Xml.XmlDocument _document = new System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            _document.LoadXml(xml);
        }
    }
}

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        public ToastNotification(Windows.Data.Xml.Dom.XmlDocument content)
        {
            Content = content;
        }

        public Windows.Data.Xml.Dom.XmlDocument Content { get; private set; }
    }

    public class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
            throw new PlatformNotSupportedException();
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            throw new PlatformNotSupportedException("Toast notifications are not available.");
        }
    }
}
