/*
 * Wraps a Windows toast notifier, created in the constructor for a fixed application id, and shows
 * one two-line text toast per call.
 */
using System.Security;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace FTP.Shared
{
    public class Toaster
    {
        public Toaster()
        {
            _toastNotifier = ToastNotificationManager.CreateToastNotifier("SybeTra.Steed");
        }

        private ToastNotifier _toastNotifier;
        public void ShowToast(NotificationContent content)
        {
            XmlDocument toastXml = new XmlDocument();
            // SecurityElement.Escape turns characters such as < and & into entities, so any text
            // can go into the toast XML without breaking it.
            toastXml.LoadXml("<toast><visual><binding template=\"ToastText02\"><text id=\"1\">" + SecurityElement.Escape(content.Text1) + "</text><text id=\"2\">" + SecurityElement.Escape(content.Text2) + "</text></binding></visual></toast>");
            ToastNotification toast = new ToastNotification(toastXml);
            _toastNotifier.Show(toast);
        }
    }
}
