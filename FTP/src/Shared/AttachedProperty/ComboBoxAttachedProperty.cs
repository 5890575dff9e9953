/*
 * Attached flag that sizes a ComboBox to its widest item: turning it on subscribes to the box's
 * Loaded event, and each Loaded run calls the SetWidthFromItems extension. Turning it off removes
 * that handler again.
 */
using System.Windows;
using System.Windows.Controls;
using FTP.Shared.Extensions;
using FTP.ViewModel;

namespace FTP.Shared.AttachedProperty
{
    public static class ComboBoxAttachedProperty
    {
        public static readonly DependencyProperty WidthFromItemsProperty =
            DependencyProperty.RegisterAttached("WidthFromItems", typeof(bool), typeof(ComboBoxAttachedProperty),
            new UIPropertyMetadata(false, OnWidthFromItemsPropertyChanged));

        public static bool GetWidthFromItems(ComboBox obj)
        {
            return (bool)obj.GetValue(WidthFromItemsProperty);
        }

        public static void SetWidthFromItems(ComboBox obj, bool value)
        {
            obj.SetValue(WidthFromItemsProperty, value);
        }

        private static void OnWidthFromItemsPropertyChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            ComboBox comboBox = dpo as ComboBox;
            if (comboBox != null)
            {
                if ((bool)e.NewValue)
                {
                    comboBox.Loaded += new RoutedEventHandler(OnComboBoxLoaded);
                }
                else
                {
                    // Removing a newly built delegate works because delegates to the same static
                    // method compare equal.
                    comboBox.Loaded -= new RoutedEventHandler(OnComboBoxLoaded);
                }
            }
        }

        /// <summary>
        /// Loaded can fire again when the box re-enters the visual tree, so the width is measured
        /// again each time.
        /// </summary>
        private static void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).SetWidthFromItems();
        }
    }
}
