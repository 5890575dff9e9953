/*
 * A breadcrumb bar that shows the current folder as a menu of crumbs and can switch to a typed,
 * auto-completed path. Clicking a crumb or a drop-down entry raises FolderSelected for that item's
 * directory. ResizeBreadCrumb fits the crumbs to the width of the parent DockPanel. It runs when
 * item containers are generated and when the control is resized: it collapses middle crumbs that
 * overflow, and restores one collapsed crumb when widening leaves room. Typed text and clicked
 * suggestions go through ValidateSelectedPath. That method builds a directory object, checks that
 * it exists through the view model's connector, and either raises FolderSelected or shows an
 * error.
 */
namespace FTP.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Linq;
    using FTP.Data;
    using FTP.ViewModel;
    using FTP.Shared;
    using FTP.Resources.Local;

    public partial class BreadCrumb : UserControl
    {
        /// <summary>
        /// Raised with the clicked element as sender for crumb and drop-down clicks, and with a
        /// null sender for typed or suggested paths.
        /// </summary>
        public event BreadCrumEventHandler FolderSelected;

        /// <summary>
        /// Hands out GetPlaces as a delegate through a static property, so it can be assigned
        /// wherever a CustomPopupPlacementCallback is expected.
        /// </summary>
        public static CustomPopupPlacementCallback PlacementCallback
        {
            get { return GetPlaces; }
        }

        /// <summary>
        /// Ignores all three arguments and offers a single placement, 16 units left of and 21 units
        /// below the target's top-left corner, so there is no alternative position to fall back on.
        /// </summary>
        public static CustomPopupPlacement[] GetPlaces(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placement1 = new CustomPopupPlacement(new Point(-16, 21), PopupPrimaryAxis.None);
            return new CustomPopupPlacement[] { placement1 };
        }

        public BreadCrumb()
        {
            this.InitializeComponent();

            // Once the crumb containers exist, the crumbs are fitted again, collapsing only.
            this.Breadcrumb.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            // Loaded can fire more than once for the same control, so the handler is removed
            // before it is added to avoid duplicate subscriptions.
            this.Loaded += (s, e) =>
                {
                    AutoComplete.SelectionAdapter.SelectorControl.PreviewMouseDown -= SelectorControl_PreviewMouseDown;
                    AutoComplete.SelectionAdapter.SelectorControl.PreviewMouseDown += SelectorControl_PreviewMouseDown;
                };
        }

        ~BreadCrumb()
        {
            this.Breadcrumb.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
            AutoComplete.SelectionAdapter.SelectorControl.PreviewMouseDown -= SelectorControl_PreviewMouseDown;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Before ContainersGenerated, ContainerFromIndex in ResizeBreadCrumb has no containers
            // to return.
            if ((sender as ItemContainerGenerator).Status == GeneratorStatus.ContainersGenerated)
            {
                ResizeBreadCrumb(Breadcrumb, false);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (sender as MenuItem);

            // Only leaf entries inside a crumb's drop-down navigate; clicks on other roles are
            // left unhandled and keep bubbling.
            if (item.Role == MenuItemRole.SubmenuItem)
            {
                var child = item.DataContext as BreadCrumbItemViewModel;
                // An item with an empty FullPath is skipped unless it is virtual.
                if ((!String.IsNullOrEmpty(child.Item.FullPath)) || (child.Item.IsVirtual == true))
                {
                    FolderSelected(sender, new BreadCrumbEventArgs(child.Item));
                }

                // Click bubbles, so marking it handled stops the parent menu items from reacting
                // to the same click.
                e.Handled = true;
            }
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a single click navigates; the second press of a double click does nothing, but
            // it is still marked handled below.
            if (e.ClickCount == 1)
            {
                var a = ((sender as Grid).DataContext) as BreadCrumbItemViewModel;

                // The Grid's DataContext may not be a crumb view model, which leaves a null here.
                if (a != null)
                {
                    if ((!String.IsNullOrEmpty(a.Item.FullPath)) || (a.Item.IsVirtual == true))
                    {
                        FolderSelected(sender, new BreadCrumbEventArgs(a.Item));
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Sums the widths of all crumb containers and compares the sum with the width of the
        /// parent DockPanel, so the menu must sit directly in one. When expanding, it restores at
        /// most one collapsed crumb. Otherwise it collapses crumbs from the left until the crumbs
        /// fit. The first crumb and the last two are never collapsed or restored.
        /// </summary>
        private void ResizeBreadCrumb(Menu menu, bool expanding)
        {
            // A menu that has not been laid out yet has no width to fit.
            if (menu.ActualWidth == 0) return;

            double containerWidth = 0;
            double totalWidth = ((menu.Parent as DockPanel).ActualWidth);

            for (int i = 0; i < menu.Items.Count; i++)
            {
                var item = menu.ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;

                // A container that has not been rendered yet is measured with unlimited space, and
                // its desired width is used instead.
                if (item.ActualWidth == 0)
                {
                    item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    containerWidth += item.DesiredSize.Width;
                }
                else
                {
                    containerWidth += item.ActualWidth;
                }
            }

            if (expanding)
            {
                if(containerWidth < totalWidth)
                {
                    // Walks from the third-to-last crumb back to the second, so the collapsed
                    // crumb nearest the end is restored first.
                    for (int i = menu.Items.Count - 3; i >= 1; i--)
                    {
                        var item = menu.Items[i] as BreadCrumbItemViewModel;

                        if (item.IsCollapsed == true)
                        {
                            MenuItem visualItem = menu.ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;

                            // Example: totalWidth 500 and containerWidth 380; a crumb remembered
                            // at 100 gives 380 + 100 + 10 = 490 < 500, so it is restored. At 115
                            // the sum is 505, so it stays collapsed.
                            if (containerWidth + item.VisualWidth + 10 < totalWidth)
                            {
                                (menu.DataContext as BreadCrumbViewModel).UncollapseItem(item);
                                visualItem.Width = item.VisualWidth;
                                return;
                            }
                            else
                            {
                                // Stops at the first collapsed crumb even when it doesn't fit, so
                                // no crumb further left is restored out of order.
                                return;
                            }
                        }
                    }
                }

                return;
            }

            // A margin of 20 is kept free. Example: totalWidth 400 and crumbs summing to 470;
            // collapsing a crumb of width 60 leaves 410, still over, and one of width 50 leaves
            // 360. Then 380 <= 400 ends the loop.
            if ((containerWidth + 20) > (totalWidth))
            {
                for (int i = 1; i < menu.Items.Count - 2; i++)
                {
                    // Checked before each crumb, so collapsing stops as soon as the crumbs fit.
                    if ((containerWidth + 20) <= (totalWidth))
                    {
                        return;
                    }

                    var item = menu.Items[i] as BreadCrumbItemViewModel;

                    if (item.IsCollapsed == false)
                    {
                        MenuItem visualItem = menu.ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;

                        (menu.DataContext as BreadCrumbViewModel).CollapseItem(item);

                        // The width is read before Width is zeroed and stored in VisualWidth; the
                        // expanding branch restores the crumb to that width.
                        double w = visualItem.ActualWidth != 0 ? visualItem.ActualWidth : visualItem.DesiredSize.Width;

                        item.VisualWidth = w;
                        containerWidth -= w;
                        // A width of zero hides the crumb while it stays in Items, so its index
                        // and view model remain available for restoring.
                        visualItem.Width = 0;
                    }
                }
            }
        }

        private void BreadCrumb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e != null)
            {
                // Growth tries to restore a crumb; shrinking, an unchanged width or a null
                // argument collapses crumbs instead.
                if (e.NewSize.Width > e.PreviousSize.Width)
                {
                    ResizeBreadCrumb(Breadcrumb, true);
                    return;
                }
            }

            ResizeBreadCrumb(Breadcrumb, false);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as BreadCrumbViewModel).IsTextInputMode = true;
            AutoComplete.Text = (this.DataContext as BreadCrumbViewModel).GetCurrentPath();
            AutoComplete.Editor.Focus();
            // With the caret at the end, typing continues the current path rather than replacing
            // it.
            AutoComplete.Editor.CaretIndex = AutoComplete.Editor.Text.Length;
        }

        void SelectorControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a suggestion navigates to the clicked string at once, before the selection
            // follows the click; clicks beside the suggestions are ignored.
            var listBox = sender as ListBox;
            // Walks up from the clicked visual to the ListBoxItem that holds it; the result is
            // null when the press lands outside any item.
            var container = ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            // Only string suggestions are used; any other item type also yields null.
            var path = container != null ? listBox.ItemContainerGenerator.ItemFromContainer(container) as string : null;

            if (path != null)
                ValidateSelectedPath(path);
        }

        private void AutoComplete_KeyDown(object sender, KeyEventArgs e)
        {
            var dc = (this.DataContext as BreadCrumbViewModel);

            // Escape leaves text mode without navigating, Enter validates the typed text, and
            // other keys pass through.
            if (e.Key == Key.Escape)
            {
                dc.IsTextInputMode = false;
            }
            else if (e.Key == Key.Enter)
            {
                ValidateSelectedPath(AutoComplete.Editor.Text);
            }
        }

        /// <summary>
        /// Turns typed text into an FSDirectory using the connector's separator. Local connectors
        /// yield a network node, a computer or a folder. Other connectors yield a folder with a
        /// chain of parents. Any exception inside, from parsing or from the connector, just leaves
        /// text mode.
        /// </summary>
        private void ValidateSelectedPath(string path)
        {
            try
            {
                string p = path;
                var dc = (this.DataContext as BreadCrumbViewModel);
                string delimiter = dc.GetConnector().PathSeparator;
                FSDirectory goTo = null;
                bool isRoot = false;

                bool isLocal = (dc.GetConnector() is LocalDriveConnector);

                // On a non-local connector, text of at most one character, including empty text,
                // is taken as the root "/", and the existence check below is skipped.
                if (p.Length > 1 || isLocal)
                {
                    // Trailing separators are trimmed with the separator's first character.
                    // RemoveEmptyEntries keeps leading or doubled separators from producing empty
                    // steps.
                    p = p.TrimEnd(delimiter[0]);

                    string[] steps = p.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);

                    if (isLocal)
                    {
                        // With a separator of "\", the text "\\" means the connector's network
                        // node, and "\\server" gives the single step "server" and becomes a
                        // computer. Any other text becomes a folder named after its last step.
                        // Text that leaves no steps throws when indexing steps, and the catch
                        // below leaves text mode.
                        if (path.Equals(@"\\"))
                        {
                            goTo = (dc.GetConnector() as LocalDriveConnector).Network;
                        }
                        else if (path.StartsWith(@"\") && steps.Count() == 1)
                        {
                            goTo = new FSComputer(steps[steps.Length - 1], p);
                        }
                        else
                        {
                            goTo = new FSFolder(steps[steps.Length - 1], p);
                        }
                    }
                    else
                    {
                        FSDirectory parent = null;

                        // Example with separator "/": "/pub/files/" gives the steps pub and files.
                        // The loop builds "/pub" with the root as its parent, then "/pub/files"
                        // with "/pub" as its parent, and returns the last one.
                        for (int i = 1; i <= steps.Length; i++)
                        {
                            var newDir = new FSFolder(steps[i - 1], delimiter + string.Join(delimiter, steps, 0, i));

                            if (parent != null)
                            {
                                newDir.Parent = parent;
                            }
                            else
                            {
                                // The top level's parent is always the root "/", whatever the
                                // separator.
                                newDir.Parent = new FSFolder("", "/");
                            }

                            parent = newDir;

                            if (i == steps.Length)
                                goTo = newDir;
                        }
                    }
                }
                else
                {
                    goTo = new FSFolder("", "/");
                    isRoot = true;
                }

                // On failure the box is reset to the current path, the raw input is shown in the
                // error, and the text is selected for retyping while text mode stays on.
                if (isRoot || dc.GetConnector().DirectoryExists(goTo))
                {
                    FolderSelected(null, new BreadCrumbEventArgs(goTo));
                    (this.DataContext as BreadCrumbViewModel).IsTextInputMode = false;
                }
                else
                {
                    AutoComplete.Text = (this.DataContext as BreadCrumbViewModel).GetCurrentPath();
                    new DialogService().ShowErrorMessage(string.Format(Strings.breadcrumb_cantFindPath, path), null);
                    AutoComplete.Editor.Focus();
                    AutoComplete.Editor.SelectAll();
                }
            }
            catch (Exception)
            {
                (this.DataContext as BreadCrumbViewModel).IsTextInputMode = false;
            }
        }

        /// <summary>
        /// Losing focus cancels text mode without navigating.
        /// </summary>
        private void AutoComplete_LostFocus(object sender, RoutedEventArgs e)
        {
            (this.DataContext as BreadCrumbViewModel).IsTextInputMode = false;
        }
    }

    /// <summary>
    /// Carries the chosen directory, which for typed local paths may be a computer or the network
    /// node rather than a folder.
    /// </summary>
    public class BreadCrumbEventArgs : EventArgs
    {
        public BreadCrumbEventArgs(FSDirectory f)
        {
            this.SelectedFolder = f;
        }

        public FSDirectory SelectedFolder { get; set; }
    }
}
