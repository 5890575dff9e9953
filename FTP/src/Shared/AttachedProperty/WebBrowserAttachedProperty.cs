/*
 * Attached Source string for a WebBrowser, which turns each non-empty value into a Uri and
 * navigates the browser to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace FTP.Shared.AttachedProperty
{
    public static class WebBrowserAttachedProperty
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source",
           typeof(string), typeof(WebBrowserAttachedProperty), new UIPropertyMetadata(string.Empty, OnSourcePropertyChanged));

        public static string GetSource(WebBrowser obj)
        {
            return (string)obj.GetValue(SourceProperty);
        }

        public static void SetSource(WebBrowser obj, string value)
        {
            obj.SetValue(SourceProperty, value);
        }

        public static void OnSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser browser = o as WebBrowser;
            if (browser != null)
            {
                string url = e.NewValue as string;

                // Null or empty values are skipped, so clearing the binding leaves the current
                // page shown.
                if (!string.IsNullOrEmpty(url))
                {
                    // A string that is not an absolute URI makes the Uri constructor throw.
                    browser.Source = url != null ? new System.Uri(url) : null;
                }
            }
        }
    }
}
