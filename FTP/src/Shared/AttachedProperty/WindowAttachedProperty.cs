using System.Windows;
using System.Windows.Interop;

namespace FTP.Shared.AttachedProperty
{
    public static class WindowAttachedProperty
    {
        public static readonly DependencyProperty CloseWindowProperty =
            DependencyProperty.RegisterAttached("CloseWindow", typeof(bool?), typeof(WindowAttachedProperty),
            new PropertyMetadata(CloseWindowChanged));

        public static void SetCloseWindow(Window target, bool? value)
        {
            target.SetValue(CloseWindowProperty, value);
        }

        /// <summary>
        /// When the window itself was shown with ShowDialog, setting DialogResult closes the window and
        /// hands the value to ShowDialog. Otherwise the window is closed and the value is ignored.
        /// </summary>
        private static void CloseWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Window target = d as Window;
            
            bool dialogOpened = ComponentDispatcher.IsThreadModal;
            if (target != null)
            {
                if (dialogOpened)
                {
                    try
                    {
                        target.DialogResult = e.NewValue as bool?;
                    }
                    catch (System.InvalidOperationException)
                    {
                        // The modal window on this thread is another one; this window was not shown
                        // as a dialog.
                        target.Close();
                    }
                }
                else 
                    target.Close();
            }
        }
    }
}
