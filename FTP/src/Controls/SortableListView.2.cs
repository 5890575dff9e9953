/*
 * Adds click-to-sort to a ListView whose columns are shown through a DetailView. Clicks from
 * column headers bubble up to one handler. The handler works out the sort direction and reads the
 * sort key from the column's SortPropertyName or, failing that, its header text. It then passes
 * both to the FileBrowserViewModel held in DataContext and swaps header templates so that only the
 * clicked column shows an arrow. Two fields carry the last clicked header and direction from one
 * click to the next.
 */
namespace FTP.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.ComponentModel;

    using FTP.Shared;
    using FTP.ViewModel;

    public class SortableListView : ListView
    {
        /// <summary>
        /// Stays null until the first header click, so the first click has no previous header to
        /// reset.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// Attached to a GridViewColumn to sort by a property other than the header text;
        /// registered with no default value, so unset columns return null.
        /// </summary>
        public static readonly DependencyProperty SortPropertyNameProperty =
            DependencyProperty.RegisterAttached("SortPropertyName"
                                                , typeof (string)
                                                , typeof(SortableListView));

        public static string GetSortPropertyName(GridViewColumn obj)
        {
            return (string)obj.GetValue(SortPropertyNameProperty);
        }

        public static void SetSortPropertyName(GridViewColumn obj, string value)
        {
            obj.SetValue(SortPropertyNameProperty, value);
        }

        static SortableListView()
        {
            // Makes the control look up a theme style keyed by its own type instead of the
            // ListView style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SortableListView)
                                                    , new FrameworkPropertyMetadata(typeof(SortableListView)));
        }

        public SortableListView()
        {
            // GridViewColumnHeader derives from ButtonBase, so header clicks bubble here; clicks
            // from other buttons also arrive and are dropped by the header type check.
            this.AddHandler(ButtonBase.ClickEvent
                        , new RoutedEventHandler(GridViewColumnHeaderClickedHandler));
        }

        private void GridViewColumnHeaderClickedHandler(object sender
                                            , RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            // The padding header fills the space right of the last column and has no column to
            // sort.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // if you're on the same column as before, flip the sort direction
                ListSortDirection direction;
                // Example: Name, then Name again, gives Ascending then Descending; a later click
                // on Size restarts at Ascending.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Descending)
                        direction = ListSortDirection.Ascending;
                    else
                        direction = ListSortDirection.Descending;
                }

                var sortPropertyName = GetSortPropertyName(headerClicked.Column);
                if (string.IsNullOrEmpty(sortPropertyName))
                {
                    // A header that is not a string yields null here, which is passed on as is.
                    sortPropertyName = headerClicked.Column.Header as string;
                }

                var viewModel = (DataContext as FileBrowserViewModel);
                viewModel.Sort(sortPropertyName, direction);

                var view = View as DetailView;
                if (direction == ListSortDirection.Ascending)
                {
                    // The first column uses its own template set, so each template choice checks
                    // the column's position.
                    if (view.Columns.IndexOf(headerClicked.Column) == 0)
                    {
                        headerClicked.Column.HeaderTemplate =
                                DetailView.GetFirstColumnArrowUpHeaderTemplate(view);
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate =
                                DetailView.GetOtherColumnArrowUpHeaderTemplate(view);
                    }
                }
                else
                {
                    if (view.Columns.IndexOf(headerClicked.Column) == 0)
                    {
                        headerClicked.Column.HeaderTemplate =
                                DetailView.GetFirstColumnArrowDownHeaderTemplate(view);
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate =
                                DetailView.GetOtherColumnArrowDownHeaderTemplate(view);
                    }
                }

                // Clears the arrow on the previously sorted column; when the same header is
                // clicked again, its template was just replaced above.
                if (_lastHeaderClicked != null &&
                    _lastHeaderClicked != headerClicked)
                {
                    if (view.Columns.IndexOf(_lastHeaderClicked.Column) == 0)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate =
                                DetailView.GetFirstColumnHeaderTemplate(view);
                    }
                    else
                    {
                        _lastHeaderClicked.Column.HeaderTemplate =
                                DetailView.GetOtherColumnHeaderTemplate(view);
                    }
                }

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }
    }
}
