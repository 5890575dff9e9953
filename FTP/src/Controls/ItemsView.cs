/*
 * A ListView ViewBase that holds an item template, an items panel and a fixed item width and
 * height for its styles to use. It does no layout of its own.
 */
namespace FTP.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class ItemsView : ViewBase
    {
        /// <summary>
        /// AddOwner shares ItemsControl's ItemTemplate property identifier, and ItemsPanel below
        /// does the same.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty =
            ItemsControl.ItemTemplateProperty.AddOwner(typeof(ItemsView));

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public static readonly DependencyProperty ItemsPanelProperty =
            ItemsControl.ItemsPanelProperty.AddOwner(typeof(ItemsView));

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); }
            set { SetValue(ItemsPanelProperty, value); }
        }

        /// <summary>
        /// Registered as attached but used as an ordinary property of the view; both sizes default
        /// to 0 until a subclass sets them.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.RegisterAttached("ItemWidth", typeof(double), typeof(ItemsView),
            new UIPropertyMetadata(0.0));

        public double ItemWidth
        {
            get
            {
                return (double)GetValue(ItemWidthProperty);
            }
            set
            {
                SetValue(ItemWidthProperty, value);
            }
        }

        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.RegisterAttached("ItemHeight", typeof(double), typeof(ItemsView),
            new UIPropertyMetadata(0.0));

        public double ItemHeight
        {
            get
            {
                return (double)GetValue(ItemHeightProperty);
            }
            set
            {
                SetValue(ItemHeightProperty, value);
            }
        }
    }
}
