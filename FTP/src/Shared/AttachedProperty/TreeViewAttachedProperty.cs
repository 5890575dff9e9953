/*
 * Attached flag that scrolls a TreeView to its end: when it becomes true, the first ScrollViewer
 * inside the tree's visual tree is found and scrolled to the bottom. It acts only on the change,
 * so scrolling again needs the value to go false and back to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FTP.ViewModel;

namespace FTP.Shared.AttachedProperty
{
    public static class TreeViewAttachedProperty
    {
        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(TreeViewAttachedProperty), 
            new PropertyMetadata(false, AutoScrollPropertyChanged));

        public static bool GetAutoScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollProperty);
        }

        public static void SetAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollProperty, value);
        }

        private static void AutoScrollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = FindScrollViewer(d as TreeView);
            // Before the template is applied the tree has no visual children, so no ScrollViewer
            // is found and nothing happens.
            if (scrollViewer != null && (bool)e.NewValue)
                scrollViewer.ScrollToBottom();
        }
        
        /// <summary>
        /// Depth-first search with children in index order; returns the first match or null.
        /// </summary>
        private static ScrollViewer FindScrollViewer(Visual element)
        {
            if (element == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as Visual;
                if (child != null)
                {
                    if (child is ScrollViewer)
                        return (ScrollViewer)child;

                    ScrollViewer sw = FindScrollViewer(child);
                    if (sw != null)
                        return (ScrollViewer)sw;
                }
            }
            return null;
        }
    }
}
