/*
 * Attached flags that select text in a TextBox when SelectText becomes true: the whole text if
 * SelectExtension is set, otherwise only the part before the extension. SelectExtension has no
 * change callback, so it is read only at the moment SelectText changes and must be set first to
 * take effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace FTP.Shared.AttachedProperty
{
    public static class TextBoxAttachedProperty
    {
        public static readonly DependencyProperty SelectTextProperty =
            DependencyProperty.RegisterAttached("SelectText", typeof(bool), typeof(TextBoxAttachedProperty), 
            new UIPropertyMetadata(false, OnSelectTextPropertyChanged));

        public static readonly DependencyProperty SelectExtensionProperty =
            DependencyProperty.RegisterAttached("SelectExtension", typeof(bool), typeof(TextBoxAttachedProperty),
            new UIPropertyMetadata(false));

        
        public static bool GetSelectText(TextBox obj)
        {
            return (bool)obj.GetValue(SelectTextProperty);
        }

        public static void SetSelectText(TextBox obj, bool value)
        {
            obj.SetValue(SelectTextProperty, value);
        }

        public static bool GetSelectExtension(DependencyObject obj)
        {
            return (bool)obj.GetValue(SelectExtensionProperty);
        }

        public static void SetSelectExtension(DependencyObject obj, bool value)
        {
            obj.SetValue(SelectExtensionProperty, value);
        }

        private static void OnSelectTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = d as TextBox;
            // Setting false leaves the current selection as it is.
            if ((bool)e.NewValue) 
            {
                if (GetSelectExtension(textBox))
                {
                    textBox.SelectAll();
                }
                else
                {
                    // The selection starts at 0 and spans the length returned by
                    // Tools.GetFileNameWithoutExtension; if that gives "report" for "report.txt",
                    // the first 6 characters are selected.
                    string fileName = Tools.GetFileNameWithoutExtension(textBox.Text);
                    textBox.Select(0, fileName.Length);
                }
            }
        }                
    }
}
