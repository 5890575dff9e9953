/*
 * Attached flag that moves keyboard focus to a control when the flag becomes true.
 */
using System.Windows;
using System.Windows.Controls;

namespace FTP.Shared.AttachedProperty
{
    public static class ControlAttachedProperty
    {
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused",
        typeof(bool), typeof(ControlAttachedProperty), new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(Control obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(Control obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Control control = d as Control;
            // The callback runs only when the value changes, so a binding must go back to false
            // before a later true can focus again; false itself does nothing.
            if ((bool)e.NewValue) control.Focus();
        }
    }
}
