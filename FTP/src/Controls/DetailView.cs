/*
 * A GridView that marks which column comes first and gives it a different header template from the
 * other columns. The header templates are attached properties set on the view itself. Each time
 * Columns changes, every column is flagged again and has its HeaderTemplate replaced from those
 * properties. ItemTemplate and ItemsPanel reuse the ItemsControl properties through AddOwner.
 * Arrow-up and arrow-down header templates are stored here the same way.
 */
namespace FTP.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class DetailView : GridView
    {
        /// <summary>
        /// Attached to each GridViewColumn and false by default; only the column at index 0 is set
        /// to true, each time the collection changes.
        /// </summary>
        public static readonly DependencyProperty
            IsFirstProperty = DependencyProperty.RegisterAttached
            ("IsFirst", typeof(bool), typeof(DetailView),
                new UIPropertyMetadata(false));

        public static bool GetIsFirst(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFirstProperty);
        }

        public static void SetIsFirst(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFirstProperty, value);
        }

        /// <summary>
        /// AddOwner shares ItemsControl's property identifier, so this ItemTemplate is the same
        /// dependency property a ListView uses.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty =
            ItemsControl.ItemTemplateProperty.AddOwner(typeof(DetailView));

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Shares ItemsControl's ItemsPanel property in the same way.
        /// </summary>
        public static readonly DependencyProperty ItemsPanelProperty =
            ItemsControl.ItemsPanelProperty.AddOwner(typeof(DetailView));

        public ItemsPanelTemplate ItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); }
            set { SetValue(ItemsPanelProperty, value); }
        }

        /// <summary>
        /// Registered as attached but read from the DetailView instance itself. It is copied into a
        /// column only when Columns changes, so it must be set before columns are added, or it
        /// takes effect at the next change.
        /// </summary>
        public static readonly DependencyProperty FirstColumnHeaderTemplateProperty =
            DependencyProperty.RegisterAttached("FirstColumnHeaderTemplate", typeof(DataTemplate), typeof(DetailView),
            new UIPropertyMetadata());

        public static DataTemplate GetFirstColumnHeaderTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(FirstColumnHeaderTemplateProperty);
        }

        public static void SetFirstColumnHeaderTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(FirstColumnHeaderTemplateProperty, value);
        }

        /// <summary>
        /// Header template for every column after the first, copied under the same rule as the
        /// first-column template.
        /// </summary>
        public static readonly DependencyProperty OtherColumnHeaderTemplateProperty =
            DependencyProperty.RegisterAttached("OtherColumnHeaderTemplate", typeof(DataTemplate), typeof(DetailView),
            new UIPropertyMetadata());

        public static DataTemplate GetOtherColumnHeaderTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(OtherColumnHeaderTemplateProperty);
        }

        public static void SetOtherColumnHeaderTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(OtherColumnHeaderTemplateProperty, value);
        }

        /// <summary>
        /// Arrow-down header template for the first column, stored on the view.
        /// </summary>
        public static readonly DependencyProperty FirstColumnArrowDownHeaderTemplateProperty =
            DependencyProperty.RegisterAttached("FirstColumnArrowDownHeaderTemplate", typeof(DataTemplate), typeof(DetailView),
            new UIPropertyMetadata());

        public static DataTemplate GetFirstColumnArrowDownHeaderTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(FirstColumnArrowDownHeaderTemplateProperty);
        }

        public static void SetFirstColumnArrowDownHeaderTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(FirstColumnArrowDownHeaderTemplateProperty, value);
        }

        /// <summary>
        /// Arrow-down header template for the other columns.
        /// </summary>
        public static readonly DependencyProperty OtherColumnArrowDownHeaderTemplateProperty =
            DependencyProperty.RegisterAttached("OtherColumnArrowDownHeaderTemplate", typeof(DataTemplate), typeof(DetailView),
            new UIPropertyMetadata());

        public static DataTemplate GetOtherColumnArrowDownHeaderTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(OtherColumnArrowDownHeaderTemplateProperty);
        }

        public static void SetOtherColumnArrowDownHeaderTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(OtherColumnArrowDownHeaderTemplateProperty, value);
        }

        /// <summary>
        /// Arrow-up header template for the first column.
        /// </summary>
        public static readonly DependencyProperty FirstColumnArrowUpHeaderTemplateProperty =
            DependencyProperty.RegisterAttached("FirstColumnArrowUpHeaderTemplate", typeof(DataTemplate), typeof(DetailView),
            new UIPropertyMetadata());

        public static DataTemplate GetFirstColumnArrowUpHeaderTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(FirstColumnArrowUpHeaderTemplateProperty);
        }

        public static void SetFirstColumnArrowUpHeaderTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(FirstColumnArrowUpHeaderTemplateProperty, value);
        }

        /// <summary>
        /// Arrow-up header template for the other columns.
        /// </summary>
        public static readonly DependencyProperty OtherColumnArrowUpHeaderTemplateProperty =
            DependencyProperty.RegisterAttached("OtherColumnArrowUpHeaderTemplate", typeof(DataTemplate), typeof(DetailView),
            new UIPropertyMetadata());

        public static DataTemplate GetOtherColumnArrowUpHeaderTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(OtherColumnArrowUpHeaderTemplateProperty);
        }

        public static void SetOtherColumnArrowUpHeaderTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(OtherColumnArrowUpHeaderTemplateProperty, value);
        }

        public DetailView()
        {
            // Every column is re-flagged and its HeaderTemplate is overwritten, replacing any
            // template set directly on a column. Example: with Name, Size and Date, removing Name
            // makes Size first, so it gets the first-column template.
            this.Columns.CollectionChanged += (s, e) =>
                {
                    int i = 0;

                    foreach (var item in this.Columns)
                    {
                        if (i == 0)
                        {
                            SetIsFirst(item, true);
                            item.HeaderTemplate = GetFirstColumnHeaderTemplate(this);
                        }
                        else
                        {
                            SetIsFirst(item, false);
                            item.HeaderTemplate = GetOtherColumnHeaderTemplate(this);
                        }

                        i++;
                    }
                };
        }
    }
}
