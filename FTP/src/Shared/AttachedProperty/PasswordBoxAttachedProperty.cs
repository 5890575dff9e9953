/*
 * Lets a PasswordBox's password take part in data binding through an attached Password property,
 * since PasswordBox.Password is not a dependency property. Attach subscribes to the box's
 * PasswordChanged event, which copies typed text into the attached property, while a change
 * arriving through the attached property is written into the box. IsUpdating marks the copy from
 * box to property so the value is not pushed back into the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace FTP.Shared.AttachedProperty
{
    public static class PasswordBoxAttachedProperty
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password",
            typeof(string),
            typeof(PasswordBoxAttachedProperty),
            new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached("Attach",
            typeof(bool),
            typeof(PasswordBoxAttachedProperty), new PropertyMetadata(false, Attach));

        /// <summary>
        /// Private per-box flag, true only while PasswordChanged runs.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool),
                typeof(PasswordBoxAttachedProperty));

        public static void SetAttach(PasswordBox dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(PasswordBox dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(PasswordBox dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(PasswordBox dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(PasswordBox dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(PasswordBox dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            // The handler is removed while Password is assigned so that assignment does not
            // re-enter PasswordChanged, then re-added; removing first also keeps it from being
            // added twice.
            passwordBox.PasswordChanged -= PasswordChanged;

            if (!GetIsUpdating(passwordBox))
                passwordBox.Password = (string)e.NewValue;

            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            if (passwordBox == null)
                return;

            // Dropping the old subscription before adding keeps at most one handler per box.
            if ((bool)e.OldValue)
                passwordBox.PasswordChanged -= PasswordChanged;

            if ((bool)e.NewValue)
                passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Set and cleared around the copy so OnPasswordPropertyChanged skips writing the same
            // text back to the box.
            SetIsUpdating(sender as PasswordBox, true);
            SetPassword(sender as PasswordBox, (sender as PasswordBox).Password);
            SetIsUpdating(sender as PasswordBox, false);
        }
    }
}
