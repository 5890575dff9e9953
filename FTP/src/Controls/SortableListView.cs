using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using FTP.Resources;
using FTP.ViewModel;

namespace FTP.Controls
{
    /// <summary>
    /// The Sortable ListView allows for arbitrary sorting
    /// </summary>
    public class SortableListView : ListView
    {
        #region Private Members

        /// <summary>
        /// Header that currently shows the arrow, kept so its plain template can be restored when
        /// another column is sorted. Null until the first sort.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        /// <summary>
        /// Only read when the same header is clicked again, to flip the direction.
        /// </summary>
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Attached to a GridViewColumn to name the property passed to Sort. When it is null or
        /// empty, the header text is used instead.
        /// </summary>
        public static readonly DependencyProperty SortPropertyNameProperty =
            DependencyProperty.RegisterAttached("SortPropertyName", typeof(string), typeof(SortableListView));

        // Gets a value from the attached dependency property
        // Note: the method name should be the name of the dependency
        // property minus the "Property" part.
        public static string GetSortPropertyName(GridViewColumn obj)
        {
            return (string)obj.GetValue(SortPropertyNameProperty);
        }

        // Sets a value to the attached dependency property
        // Note: the method name should be the name of the dependency
        // property minus the "Property" part.
        public static void SetSortPropertyName(GridViewColumn obj, string value)
        {
            obj.SetValue(SortPropertyNameProperty, value);
        }

        #endregion Dependency Properties

        #region Constructor

        static SortableListView()
        {
            // Override the Style for the ListView so its templates
            // are associated with the object.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SortableListView),
                                                     new FrameworkPropertyMetadata(typeof(SortableListView)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SortableListView()
        {
            // Capture the column headers...
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeaderClickedHandler));
        }

        #endregion Constructor

        #region Event Registration

        /// <summary>
        /// Sorts the items when a column header is clicked.
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // The handler sees every button click bubbling up from inside the list. Only header
            // clicks have a GridViewColumnHeader as the original source.
            GridViewColumnHeader column = e.OriginalSource as GridViewColumnHeader;

            // Ignore clicks that are not on a real column header
            if (column == null || column.Role == GridViewColumnHeaderRole.Padding)
            {
                // The padding header fills the space right of the last column and has no column to
                // sort.
                return;
            }

            // Determine the sort direction
            ListSortDirection direction;
            // A newly clicked column always starts ascending. A repeat click on the same column
            // toggles the direction.
            if (column != _lastHeaderClicked)
            {
                direction = ListSortDirection.Ascending;
            }
            else
            {
                if (_lastDirection == ListSortDirection.Ascending)
                {
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    direction = ListSortDirection.Ascending;
                }
            }

            // Sort based on the sort property name of the column header 
            string sortProperty = GetSortPropertyName(column.Column);
            // The fallback only works for a plain string header; any other header content leaves
            // sortProperty null.
            if (String.IsNullOrEmpty(sortProperty))
            {
                // If the sort property name wasn't set, use the header text
                sortProperty = column.Column.Header as String;
            }

            // Sort the items ourselves since we lose the view when we rebuild the columns
            (this.DataContext as FileBrowserViewModel).Sort(sortProperty, direction);

            // Rebuild the headers
            DetailView gridView = View as DetailView;

            // Set the new header
            if (direction == ListSortDirection.Ascending)
            {
                // The first column has its own set of header templates, so its index decides which
                // arrow template applies.
                if (gridView.Columns.IndexOf(column.Column) == 0)
                {
                    column.Column.HeaderTemplate = DetailView.GetFirstColumnArrowUpHeaderTemplate(gridView);
                }
                else
                {
                    column.Column.HeaderTemplate = DetailView.GetOtherColumnArrowUpHeaderTemplate(gridView);
                }
            }
            else
            {
                if (gridView.Columns.IndexOf(column.Column) == 0)
                {
                    column.Column.HeaderTemplate = DetailView.GetFirstColumnArrowDownHeaderTemplate(gridView);
                }
                else
                {
                    column.Column.HeaderTemplate = DetailView.GetOtherColumnArrowDownHeaderTemplate(gridView);
                }
            }

            // Remove arrow from previously sorted header
            if (_lastHeaderClicked != null && _lastHeaderClicked != column)
            {
                // The previous header gets back the plain template matching its position.
                if (gridView.Columns.IndexOf(_lastHeaderClicked.Column) == 0)
                {
                    _lastHeaderClicked.Column.HeaderTemplate = DetailView.GetFirstColumnHeaderTemplate(gridView);
                }
                else
                {
                    _lastHeaderClicked.Column.HeaderTemplate = DetailView.GetOtherColumnHeaderTemplate(gridView);
                }
            }

            // Stored only after the templates are swapped, because the block above still needs the
            // previous header.
            _lastHeaderClicked = column;
            _lastDirection = direction;
        }

        #endregion Event Registration
    }
}
