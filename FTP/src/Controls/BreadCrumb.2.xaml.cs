/*
 * Hosts a breadcrumb path bar that can switch to a text editor with autocomplete, and reports the
 * chosen folder through FolderSelected. In breadcrumb mode, clicks on crumbs or their dropdown
 * entries raise the event directly, while ResizeBreadCrumb collapses or restores middle crumbs
 * whenever containers are generated or the control resizes. In text mode, Enter or a click on a
 * suggestion sends the typed path to ValidateSelectedPath. That method builds a directory object,
 * checks that it exists through the view model's connector, and either raises the event or shows
 * an error. The view model's IsTextInputMode flag is the shared state that switches between the
 * two modes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using FTP.ViewModel;
using FTP.Data;
using FTP.Shared;
using WpfControls.Editors;
using FTP.Resources.Local;

namespace FTP.Controls
{
	public partial class BreadCrumb
	{
        /// <summary>
        /// Raised with the selected directory. Crumb clicks pass the clicked element as sender;
        /// typed paths pass null.
        /// </summary>
        public event BreadCrumEventHandler FolderSelected;

        public BreadCrumb()
        {
            InitializeComponent();
            
            // Resizing once containers exist lets widths be read from real MenuItem containers.
            Breadcrumb.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            this.Loaded += (s, e) =>
            {
                // Loaded can fire more than once, so the handler is removed before it is added to
                // avoid duplicate subscriptions.
                AutoComplete.SelectionAdapter.SelectorControl.PreviewMouseDown -= this.SelectorControl_PreviewMouseDown;
                AutoComplete.SelectionAdapter.SelectorControl.PreviewMouseDown += this.SelectorControl_PreviewMouseDown;
            };
        }

        /// <summary>
        /// Supplies GetPlaces to popups that use custom placement.
        /// </summary>
        public static CustomPopupPlacementCallback PlacementCallback { get { return new CustomPopupPlacementCallback(GetPlaces); } }

        /// <summary>
        /// Returns a single fixed placement that puts the popup 16 units left of and 21 units below
        /// the target's origin, whatever the sizes passed in.
        /// </summary>
        public static CustomPopupPlacement[] GetPlaces(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement placement1 =
                    new CustomPopupPlacement(new Point(-16, 21), PopupPrimaryAxis.None);

            CustomPopupPlacement[] ttplaces =
                    new CustomPopupPlacement[] { placement1 };
            return ttplaces;
        }

        ~BreadCrumb()
        {
            // Handlers are detached only when the finalizer happens to run on the control's
            // dispatcher thread; otherwise nothing is done.
            if (!Dispatcher.CheckAccess()) return;
            Breadcrumb.ItemContainerGenerator.StatusChanged -= this.ItemContainerGenerator_StatusChanged;
            AutoComplete.SelectionAdapter.SelectorControl.PreviewMouseDown -= this.SelectorControl_PreviewMouseDown;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Only the ContainersGenerated status triggers a collapse pass; other generator states
            // are ignored.
            if ((sender as System.Windows.Controls.ItemContainerGenerator).Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                ResizeBreadCrumb(Breadcrumb, false);
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItems = sender as MenuItem;
            // Only dropdown entries (submenu items) raise the event and stop bubbling; top-level
            // items fall through.
            if (menuItems.Role == MenuItemRole.SubmenuItem)
            {
                var item = menuItems.DataContext as BreadCrumbItemViewModel;

                // Items with no path are skipped unless they are virtual, such as network or
                // computer nodes.
                if (!string.IsNullOrEmpty(item.Item.FullPath) || item.Item.IsVirtual)
                {
                    this.FolderSelected(sender, new BreadCrumbEventArgs(item.Item));
                }
                
                e.Handled = true;
            }
        }

        void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {            
            // Only single clicks select a folder, but every click is marked handled, so double
            // clicks go nowhere.
            if (e.ClickCount == 1)
            {
                var item = (sender as Grid).DataContext as BreadCrumbItemViewModel;
                if (item != null)
                {
                    if (!string.IsNullOrEmpty(item.Item.FullPath) || item.Item.IsVirtual)
                    {
                        this.FolderSelected(sender, new BreadCrumbEventArgs(item.Item));
                    }
                }
            }

            e.Handled = true;
        }
   
        /// <summary>
        /// Collapsa todos los items cuyo ancho es mayor al resto del panel, necesario
        /// para poder mostrar todos sus contenidos.
        /// </summary>
        /// <param name="menu">Menu con los items a redimensionar</param>
        private void ResizeBreadCrumb(Menu menu, bool expanding)
        {
            // Si el control no esta cargado, no hacemos nada
            if (menu.ActualWidth == 0) return;
            
            double sum = 0;
            // The available width is the parent DockPanel's, not the menu's own width.
            double maxWidth = (menu.Parent as DockPanel).ActualWidth;
            
            // Calculamos la suma del ancho de todos los items
            for (int i = 0; i < menu.Items.Count; i++)
            {
                var container = menu.ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;
                // Containers not yet laid out report zero width, so they are measured with
                // unlimited space to use their desired width.
                if (container.ActualWidth == 0)
                {
                    container.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    sum += container.DesiredSize.Width;
                }
                else
                {
                    sum += container.ActualWidth;
                }
            }

            // Expanding restores at most one crumb per call. It scans from the third-last item
            // down to index 1 and stops at the first collapsed crumb that does not fit. For
            // example, with maxWidth 500, sum 400 and a collapsed crumb of VisualWidth 80, 400 +
            // 80 + 10 = 490 < 500, so that crumb is restored.
            if (expanding)
            {
                if (sum < maxWidth)
                {
                    // Ahora restauramos los items que estan colapsados (el resto se estan mostrando ok)
                    for (int i = menu.Items.Count - 3; i >= 1; i--)
                    {
                        var breadcrumbItem = menu.Items[i] as BreadCrumbItemViewModel;
                        if (breadcrumbItem.IsCollapsed)
                        {
                            var container = menu.ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;
                            // The 10-unit margin keeps a restored crumb from immediately tipping
                            // the bar back into collapsing.
                            if (sum + breadcrumbItem.VisualWidth + 10 < maxWidth)
                            {
                                (menu.DataContext as BreadCrumbViewModel).UncollapseItem(breadcrumbItem);
                                // Restores the width saved when the crumb was collapsed.
                                container.Width = breadcrumbItem.VisualWidth;
                                return;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Si esta llegando al limite comenzamos a colapsar
                if (sum + 20 > maxWidth)
                {
                    // Ahora colapsaremos items. 
                    // Tomaremos uno por uno a partir del 1 (evitamos el pathparentbutton) 
                    // hasta el penultimo (que es el item desde el cual estamos visualizando)
                    for (int i = 1; i < menu.Items.Count - 2; i++)
                    {
                        if (sum + 20 <= maxWidth)
                            break;

                        var breadcrumbItem = menu.Items[i] as BreadCrumbItemViewModel;
                        if (breadcrumbItem.IsCollapsed == false)
                        {
                            var container = menu.ItemContainerGenerator.ContainerFromIndex(i) as MenuItem;

                            (menu.DataContext as BreadCrumbViewModel).CollapseItem(breadcrumbItem);
                            
                            // Saves the width before zeroing it so the expand pass can test and
                            // restore it later.
                            double width = container.ActualWidth != 0 ? container.ActualWidth : container.DesiredSize.Width;
                            breadcrumbItem.VisualWidth = width;
                            sum -= width;

                            // Zero width hides the crumb while keeping its container in the menu.
                            container.Width = 0;
                        }
                    }
                }
            }
        }
        
        private void BreadCrumb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Growth tries to restore a crumb; shrinking, no change, or a null argument runs the
            // collapse pass.
            if (e != null && e.NewSize.Width > e.PreviousSize.Width)
            {
                ResizeBreadCrumb(Breadcrumb, true);
            }
            else
            {
                ResizeBreadCrumb(Breadcrumb, false);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (base.DataContext as BreadCrumbViewModel).IsTextInputMode = true;
            // The editor starts with the current path and the caret at its end, ready for editing.
            AutoComplete.Text = (base.DataContext as BreadCrumbViewModel).GetCurrentPath();
            AutoComplete.Editor.Focus();
            AutoComplete.Editor.CaretIndex = AutoComplete.Editor.Text.Length;
        }

        /// <summary>
        /// Preview lets a click on a suggestion be caught before the list handles it. The clicked
        /// element is mapped back to its ListBoxItem and data item, and only string items are
        /// validated.
        /// </summary>
        private void SelectorControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var listBox = sender as ListBox;
            var container = ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            string s = container != null ? listBox.ItemContainerGenerator.ItemFromContainer(container) as string : null;
            if (s != null)
            {
                ValidateSelectedPath(s);
            }
        }

        private void AutoComplete_KeyDown(object sender, KeyEventArgs e)
        {
            var ctx = base.DataContext as BreadCrumbViewModel;
            if (e.Key == Key.Escape)
            {
                // Escape leaves text mode without navigating.
                ctx.IsTextInputMode = false;
                return;
            }
            else if (e.Key == Key.Enter)
            {
                ValidateSelectedPath(AutoComplete.Editor.Text);
            }
        }

        /// <summary>
        /// For a remote connector, builds a chain of FSFolder parents. For example, with "/" as
        /// separator, "/a/b/" trims to "/a/b" with parts ["a","b"], giving folder a ("/a", parent
        /// root "/") and then b ("/a/b", parent a), and b is selected. Remote input of one
        /// character or less becomes the root and skips the existence check. Any exception simply
        /// leaves text mode.
        /// </summary>
        private void ValidateSelectedPath(string path)
        {
            try
            {
                var completePath = path;
                var ctx = base.DataContext as BreadCrumbViewModel;
                
                var separator = ctx.GetConnector().PathSeparator;
                FSDirectory selectedDir = null;
                bool IsRoot = false;
                
                var local = ctx.GetConnector() is LocalDriveConnector;
                
                if (completePath.Length > 1 || local)
                {
                    // Only the first character of the separator is trimmed from the end.
                    completePath = completePath.TrimEnd(separator[0]);
                    var parts = completePath.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);

                    if (local)
                    {                        
                        // A lone double backslash selects the connector's network node.
                        if (path.Equals("\\\\"))
                        {
                            selectedDir = (ctx.GetConnector() as LocalDriveConnector).Network;
                        }
                        else if (path.StartsWith("\\") && parts.Count() == 1)
                        {
                            selectedDir = new FTP.Data.FSComputer(parts[parts.Length - 1], completePath);
                        }
                        else
                        {
                            selectedDir = new FTP.Data.FSFolder(parts[parts.Length - 1], completePath);
                        }
                    }
                    else
                    {
                        FSFolder parent = null;

                        for (int i = 1; i <= parts.Length; i++)
                        {
                            var toAdd = new FSFolder(parts[i - 1], separator + string.Join(separator, parts, 0, i));
                            if (parent != null) toAdd.Parent = parent; else toAdd.Parent = new FSFolder("", "/");
                            parent = toAdd;
                            if (i == parts.Length) selectedDir = toAdd;
                        }
                    }
                }
                else
                {
                    selectedDir = new FSFolder("", "/");
                    IsRoot = true;
                }
                
                if (IsRoot || ctx.GetConnector().DirectoryExists(selectedDir))
                {
                    FolderSelected(null, new BreadCrumbEventArgs(selectedDir));
                    (base.DataContext as BreadCrumbViewModel).IsTextInputMode = false;
                }
                else
                {
                    //Validacion de valor
                    AutoComplete.Text = (base.DataContext as BreadCrumbViewModel).GetCurrentPath();
                    new DialogService().ShowErrorMessage(string.Format(Strings.breadcrumb_cantFindPath, path));

                    AutoComplete.Editor.Focus();
                    AutoComplete.Editor.SelectAll();
                }
            }
            catch (Exception) 
            {
                (base.DataContext as BreadCrumbViewModel).IsTextInputMode = false;
            }
        }

        /// <summary>
        /// Leaving the editor always cancels text mode, discarding what was typed.
        /// </summary>
        private void AutoComplete_LostFocus(object sender, RoutedEventArgs e)
        {
            (base.DataContext as BreadCrumbViewModel).IsTextInputMode = false;
        }
    }

    /// <summary>
    /// Carries the directory chosen by a crumb click or a typed path.
    /// </summary>
    public class BreadCrumbEventArgs: EventArgs
    {
        public FSDirectory SelectedFolder
        {
            get;
            set;
        }

        public BreadCrumbEventArgs(FSDirectory f)
        {
            this.SelectedFolder = f;
        }
    }
}
