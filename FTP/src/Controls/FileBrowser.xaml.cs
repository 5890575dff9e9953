/*
 * Code-behind for a file list: it swaps the ListView among six view objects loaded once from
 * resources, copies ListView selection changes into the view model's SelectedItems list, and
 * handles rubber-band selection with auto-scroll. A left press on the grid captures the mouse,
 * finds the scroll viewer and the selection Border in the templates, and resets the per-drag
 * scroll counters. Mouse moves set four direction flags whose setters start or stop 25 ms timers.
 * Each move or timer tick scrolls as needed, redraws the box and selects the realized items it
 * overlaps. Rename and create events from the view model scroll the list so the selected item or
 * the top is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using FTP.ViewModel;


namespace FTP.Controls
{
    public partial class FileBrowser : UserControl
    {
        /// <summary>
        /// Attached bool, default false. When it changes on a ListView, OnIsActiveChanged copies
        /// the new value into that ListView's FileBrowserViewModel.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.RegisterAttached("IsActive", typeof(bool), typeof(FileBrowser), new UIPropertyMetadata(false, OnIsActiveChanged));

        private DetailView _detailView;
        private TilesView _tilesView;
        private SmallIconsView _smallView;
        private MediumIconsView _mediumView;
        private LargeIconsView _largeView;
        private ExtraLargeIconsView _extraLargeView;
        /// <summary>
        /// Row height in pixels used for Details, where scrolling counts rows: MoveSelectionBox
        /// multiplies _verticalScrollCount by it, so 3 rows scrolled move the box's top up by 66.
        /// </summary>
        private double _itemHeight = 22d;


        private bool _scrollUp;
        /// <summary>
        /// The setter starts or stops the up/down timer only when the value actually changes, so
        /// the repeated true assignments from mouse moves do not restart it.
        /// </summary>
        public bool ScrollUp
        {
            get { return _scrollUp; }
            set 
            {
                if (_scrollUp != value)
                {
                    if (value) StartUDTimer();
                    else StopUDTimer();
                }
                _scrollUp = value; 
            }
        }

        private bool _scrollDown;
        /// <summary>
        /// Shares _scrollUDTimer with ScrollUp.
        /// </summary>
        public bool ScrollDown
        {
            get { return _scrollDown; }
            set
            {
                if (_scrollDown != value)
                {
                    // The distance scrolled since the mouse went down is kept, so the box stays
                    // anchored when the pointer leaves the edge again.
                    if (value) StartUDTimer();
                    else StopUDTimer();

                }
                _scrollDown = value;
            }
        }

        private bool _scrollLeft;
        /// <summary>
        /// ScrollLeft and ScrollRight share _scrollLRTimer in the same way the vertical pair shares
        /// theirs.
        /// </summary>
        public bool ScrollLeft
        {
            get { return _scrollLeft; }
            set
            {
                if (_scrollLeft != value)
                {
                    if (value) StartLRTimer();
                    else StopLRTimer();
                }
                _scrollLeft = value;
            }
        }

        private bool _scrollRight;
        public bool ScrollRight
        {
            get { return _scrollRight; }
            set
            {
                if (_scrollRight != value)
                {
                    if (value) StartLRTimer();
                    else StopLRTimer();
                }
                _scrollRight = value;
            }
        }

        /// <summary>
        /// Created on first start, then reused; both timers raise EachTick.
        /// </summary>
        private DispatcherTimer _scrollUDTimer;
        private DispatcherTimer _scrollLRTimer;

        /// <summary>
        /// Rows scrolled vertically in Details since mouse down, one per tick.
        /// </summary>
        private int _verticalScrollCount;
        /// <summary>
        /// Pixels scrolled sideways since mouse down, 5 per horizontal step.
        /// </summary>
        private int _horizontalScrollCount;
        /// <summary>
        /// Pixels scrolled vertically since mouse down in the non-Details views, 50 per tick.
        /// Grid_MouseDown resets all three counters.
        /// </summary>
        private double _scrollOffset;

        /// <summary>
        /// Looked up again on view change, mouse down, rename and creation, because a new view
        /// template can hold a different scroll viewer.
        /// </summary>
        private ScrollViewer _scrollViewer;

        /// <summary>
        /// Lives on a Canvas in the scroll viewer's template. Its Left, Top, Width and Height are
        /// in that canvas's coordinates.
        /// </summary>
        private Border _selectionBox;

        /// <summary>
        /// Set at mouse down and cleared once a drag selects anything. If it is still set at mouse
        /// up, the press counts as a click on empty space and the selection is cleared.
        /// </summary>
        private bool _shouldClearSelection;
        
        /// <summary>
        /// True from grid mouse down until mouse up. Grid_MouseMove does nothing while it is false.
        /// </summary>
        private bool _mouseDown;

        /// <summary>
        /// Fixed at mouse down from the current view. It decides between pixel counting and row
        /// counting for the whole drag.
        /// </summary>
        private bool _pixelScroll;

        /// <summary>
        /// Both positions are relative to the selection box's parent canvas, so they can be
        /// negative or exceed the viewer's size once the pointer leaves it.
        /// </summary>
        private Point _mouseDownPos;

        private Point _lastMousePosition;

        public static bool GetIsActive(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsActiveProperty);
        }

        public static void SetIsActive(DependencyObject obj, bool value)
        {
            obj.SetValue(IsActiveProperty, value);
        }

        /// <summary>
        /// Passing true to AddHandler makes Thumb_DragDelta run even after a column header's thumb
        /// has already handled the drag. The six views are resolved once here and reused on every
        /// switch.
        /// </summary>
        public FileBrowser()
        {
            InitializeComponent();
            mainList.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
            ViewSelector.PropertyChanged += ViewSelector_PropertyChanged;
            this.DataContextChanged += FileBrowser_DataContextChanged;
            _detailView = FindResource("DetailView") as DetailView;
            _tilesView = FindResource("TilesView") as TilesView;
            _smallView = FindResource("SmallView") as SmallIconsView;
            _mediumView = FindResource("MediumView") as MediumIconsView;
            _largeView = FindResource("LargeView") as LargeIconsView;
            _extraLargeView = FindResource("ExtraLargeView") as ExtraLargeIconsView;
        }

        /// <summary>
        /// Expects obj to be a ListView whose DataContext is a FileBrowserViewModel. Any change of
        /// the flag, to true or to false, cancels a rename in progress.
        /// </summary>
        private static void OnIsActiveChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            FileBrowserViewModel vm = ((obj as ListView).DataContext as FileBrowserViewModel);
            vm.IsActive = (bool)e.NewValue;
            if (vm.HasRenamingItem)
            {
                vm.CancelRenaming();
            }
        }

        /// <summary>
        /// Keeps grid columns at least 80 pixels wide. After any header drag leaves a column
        /// narrower than that, its width is set back to 80.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var column = ((e.OriginalSource as Thumb).TemplatedParent as GridViewColumnHeader);
            if (column != null && column.Column.ActualWidth < 80)
                column.Column.Width = 80;
        }

        /// <summary>
        /// Reacts only to CurrentView changes. A view type with no case leaves mainList.View as it
        /// was. The scroll viewer is then searched for again and reset to the top.
        /// </summary>
        private void ViewSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentView")
            {
                switch (ViewSelector.CurrentView)
                {
                    case ViewType.Tiles: mainList.View = _tilesView; break;
                    case ViewType.Details: mainList.View = _detailView; break;
                    case ViewType.SmallIcons: mainList.View = _smallView; break;
                    case ViewType.MediumIcons: mainList.View = _mediumView; break;
                    case ViewType.LargeIcons: mainList.View = _largeView; break;
                    case ViewType.ExtraLargeIcons: mainList.View = _extraLargeView; break;
                }
                _scrollViewer = GetScrollViewer(mainList) as ScrollViewer;

                if (_scrollViewer != null)
                    _scrollViewer.ScrollToTop();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree, obj itself included, in child order. It returns
        /// the first ScrollViewer found, or null when the subtree has none.
        /// </summary>
        private static DependencyObject GetScrollViewer(DependencyObject obj)
        {
            if (obj is ScrollViewer) return obj;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                var result = GetScrollViewer(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Keeps IsSelected flags and viewModel.SelectedItems in step with the ListView, with
        /// removals applied first. The order of SelectedItems matters: FocusOnSelectedItem scrolls
        /// to its first entry.
        /// </summary>
        private void MainList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as FileBrowserViewModel;
            foreach (ElementViewModel itemRemoved in e.RemovedItems)
            {
                itemRemoved.IsSelected = false;
                viewModel.SelectedItems.Remove(itemRemoved);
            }

            ElementViewModel addedItem = null;
            int addedItemsCount = e.AddedItems.Count;
            if (addedItemsCount > 0)
            {
                // Only the last added item is compared: its index in Elements against that of the
                // last item still in SelectedItems.
                addedItem = e.AddedItems[addedItemsCount - 1] as ElementViewModel;
            }
            // With nothing added this is -1. Either branch then loops over an empty AddedItems and
            // adds nothing.
            int addedItemIndex = addedItem != null ? viewModel.Elements.IndexOf(addedItem) : -1;
            
            ElementViewModel lastSelectedItem = viewModel.SelectedItems.LastOrDefault();
            int lastSelectedItemIndex = lastSelectedItem != null ? viewModel.Elements.IndexOf(lastSelectedItem) : -1;

            // Example: the last selected item is at index 5 and AddedItems holds items at 2, 3 and
            // 4. Because 4 < 5, they are appended in reverse, as 4, 3, 2; otherwise they are
            // appended in AddedItems order.
            if (addedItemIndex < lastSelectedItemIndex)
            {
                for (int i = e.AddedItems.Count - 1; i >=0; i--)
                {
                    var item = e.AddedItems[i] as ElementViewModel;
                    item.IsSelected = true;
                    viewModel.SelectedItems.Add(item);
                }
            }
            else
            {
                foreach (ElementViewModel itemAdded in e.AddedItems)
                {
                    itemAdded.IsSelected = true;
                    viewModel.SelectedItems.Add(itemAdded);
                }
            }

            // Distinct keeps the first occurrence of each item, so duplicates added above
            // collapse. The view model receives a new list instance.
            viewModel.SelectedItems = viewModel.SelectedItems.Distinct().ToList();

            // With exactly one item selected, its container takes focus and its focus rectangle is
            // removed. ContainerFromItem gives null when the item has no generated container, and
            // then nothing is focused.
            if (this.mainList.SelectedItems.Count == 1)
            {
                ListViewItem item = (ListViewItem)mainList.ItemContainerGenerator.ContainerFromItem(mainList.SelectedItems[0]);
                if (item != null)
                {
                    item.GotFocus += ListViewItem_GotFocus;
                    item.Focus();
                }
            }

            // Any selection change ends a rename in progress.
            if (viewModel.HasRenamingItem)
            {
                viewModel.CancelRenaming();
            }
        }

        private void ListViewItem_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as ListViewItem).FocusVisualStyle = null;
        }

        #region ScrollViewer Methods

        /// <summary>
        /// EachTick is attached on every start and detached on stop. The 25 ms interval gives about
        /// 40 ticks per second while a direction flag is set.
        /// </summary>
        private void StartLRTimer()
        {
            if (_scrollLRTimer == null)
            {
                _scrollLRTimer = new DispatcherTimer();
                _scrollLRTimer.Interval = TimeSpan.FromMilliseconds(25);
            }
            _scrollLRTimer.Tick += EachTick;
            _scrollLRTimer.Start();
        }

        private void StopLRTimer()
        {
            if (_scrollLRTimer != null)
            {
                _scrollLRTimer.Stop();
                _scrollLRTimer.Tick -= EachTick;
            }
        }

        private void StartUDTimer()
        {
            if (_scrollUDTimer == null)
            {
                _scrollUDTimer = new DispatcherTimer();
                _scrollUDTimer.Interval = TimeSpan.FromMilliseconds(25);
            }
            _scrollUDTimer.Tick += EachTick;
            _scrollUDTimer.Start();
        }

        private void StopUDTimer()
        {
            if (_scrollUDTimer != null)
            {
                _scrollUDTimer.Stop();
                _scrollUDTimer.Tick -= EachTick;
            }
        }

        /// <summary>
        /// Steps are 5 pixels sideways. Vertical steps are 50 pixels in pixel-scroll views and 1
        /// unit in Details, where a unit is one row. When a direction hits its limit, its flag is
        /// set to false, and the setter stops the timer. The box and selection are then refreshed
        /// for the new offsets.
        /// </summary>
        private void EachTick(object sender, EventArgs e)
        {
            if (ScrollRight)
            {
                // Reaching ScrollableWidth ends rightward scrolling.
                if (_scrollViewer.HorizontalOffset == _scrollViewer.ScrollableWidth)
                    ScrollRight = false;
                else
                {
                    _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset + 5);
                    _horizontalScrollCount += 5;
                }
            }

            if (ScrollLeft)
            {
                if (_scrollViewer.HorizontalOffset == 0)
                    ScrollLeft = false;
                else
                {
                    _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.HorizontalOffset - 5);
                    _horizontalScrollCount += 5;
                }
            }

            if (ScrollUp)
            {
                // Upward scrolling ends at offset 0.
                if (_scrollViewer.VerticalOffset == 0)
                    ScrollUp = false;
                else
                {
                    // The pixel distance goes into _scrollOffset and the row count into
                    // _verticalScrollCount, so MoveSelectionBox can widen the box by the right
                    // amount in either mode.
                    if (_pixelScroll)
                    {
                        _scrollOffset += 50;
                        _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - 50);
                    }
                    else
                    {
                        _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset - 1);
                        _verticalScrollCount++;
                    }
                }
            }

            if (ScrollDown)
            {
                // Downward scrolling continues only while the offset is below ScrollableHeight.
                if (_scrollViewer.VerticalOffset < _scrollViewer.ScrollableHeight)
                {
                    if (_pixelScroll)
                    {
                        _scrollOffset += 50;
                        _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset + 50);
                    }
                    else
                    {
                        _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset + 1);
                        _verticalScrollCount++;
                    }
                }
                else
                    ScrollDown = false;
            }
            MoveSelectionBox();
            SelectItems();
        }

        /// <summary>
        /// Spans the rectangle from the mouse-down point to the pointer and grows it by the
        /// distance scrolled since mouse down, so the corner where the drag began stays on the same
        /// content. Example for Details: down at y=100, pointer at y=300, 4 rows scrolled, so top =
        /// 100 - 88 = 12 and height = 200 + 88 = 288. In a pixel view with _scrollOffset 100, top =
        /// 0 and height = 300. The top can go negative.
        /// </summary>
        private void MoveSelectionBox()
        {
            if (_mouseDownPos.X < _lastMousePosition.X)
            {
                Canvas.SetLeft(_selectionBox, _mouseDownPos.X - _horizontalScrollCount);
                _selectionBox.Width = _lastMousePosition.X - _mouseDownPos.X + _horizontalScrollCount;
            }
            else 
            {
                Canvas.SetLeft(_selectionBox, _lastMousePosition.X);
                _selectionBox.Width = _mouseDownPos.X - _lastMousePosition.X + _horizontalScrollCount;
            }

            if (_mouseDownPos.Y < _lastMousePosition.Y)
            {
                double top = _mouseDownPos.Y;
                double height = _lastMousePosition.Y - _mouseDownPos.Y;
                if (_pixelScroll)
                {
                    top -= _scrollOffset;
                    height += _scrollOffset;
                }
                else
                {
                    top -= _verticalScrollCount * _itemHeight;
                    height += _verticalScrollCount * _itemHeight;
                }
                Canvas.SetTop(_selectionBox, top);
                _selectionBox.Height = height;
            }
            else
            {
                double top = _lastMousePosition.Y;
                double height = _mouseDownPos.Y - _lastMousePosition.Y;
                if (_pixelScroll)
                {
                    height += _scrollOffset;
                }
                else
                {
                    height += _verticalScrollCount * _itemHeight;
                }
                Canvas.SetTop(_selectionBox, top);
                _selectionBox.Height = height;
            }
        }

        /// <summary>
        /// Changing lvItem.IsSelected raises the ListView's SelectionChanged, so
        /// MainList_SelectionChanged carries each change into the view model.
        /// </summary>
        private void SelectItems()
        {
            // In the pixel-scrolled views the box's top is shifted by the current vertical offset
            // before it is tested against layout slots. Details scrolls by item, and its panel
            // already places the first visible item at the top. Items without a realized container
            // are skipped and keep their selection state.
            var selectionBox = new Rect(Canvas.GetLeft(_selectionBox), Canvas.GetTop(_selectionBox) + (_pixelScroll ? _scrollViewer.VerticalOffset : 0d), _selectionBox.Width, _selectionBox.Height);
            foreach (ElementViewModel elem in mainList.Items)
            {
                var lvItem = mainList.ItemContainerGenerator.ContainerFromItem(elem) as ListViewItem;
                if (lvItem == null) continue;

                if (LayoutInformation.GetLayoutSlot(lvItem).IntersectsWith(selectionBox))
                {
                    lvItem.IsSelected = true;
                }
                else
                {
                    lvItem.IsSelected = false;
                }
            }
            // Once the drag has selected anything, mouse up will not clear the selection.
            if (mainList.SelectedItems.Count > 0)
                _shouldClearSelection = false;
        }

        /// <summary>
        /// Details is the only view using row-based scrolling. Every other view type scrolls by
        /// pixels.
        /// </summary>
        private bool GetIsPixelScroll()
        {
            bool result;
            if (ViewSelector.CurrentView == ViewType.Details)
                result = false;
            else
                result = true;

            return result;
        }
       
        #endregion

        /// <summary>
        /// UnselectAll raises SelectionChanged, which also empties viewModel.SelectedItems.
        /// </summary>
        private void ClearSelectedItems()
        {
            mainList.UnselectAll();
            _shouldClearSelection = false;
        }

        #region Grid Events

        /// <summary>
        /// The counters and last position are reset before anything else so a new drag does not
        /// inherit the previous drag's scroll distance. If the template has no part named
        /// "scrollViewer", the press is ignored.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _verticalScrollCount = 0;
            _horizontalScrollCount = 0;
            _scrollOffset = 0d;
            _lastMousePosition = new Point(0, 0);
            _scrollViewer = mainList.Template.FindName("scrollViewer", mainList) as ScrollViewer;
            if (_scrollViewer != null)
            {
                _pixelScroll = GetIsPixelScroll();
                var element = sender as Grid;
                _selectionBox = _scrollViewer.Template.FindName("selectionBox", _scrollViewer) as Border;
                _shouldClearSelection = true;
                _mouseDown = true;
                // Measured against the same canvas as later mouse moves, so MoveSelectionBox
                // compares like with like.
                _mouseDownPos = e.GetPosition((Canvas)_selectionBox.Parent);
                // Capture keeps MouseMove and MouseUp coming to this grid when the pointer leaves
                // it. That is what lets positions outside the viewer start auto-scrolling.
                element.CaptureMouse();
                _selectionBox.Width = 0;
                _selectionBox.Height = 0;
                _selectionBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Setting all four flags to false stops both timers through the property setters.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_scrollViewer != null && _selectionBox != null)
            {
                var element = sender as Grid;

                _mouseDown = false;
                element.ReleaseMouseCapture();
                _selectionBox.Visibility = Visibility.Collapsed;
                if (_shouldClearSelection)
                {
                    ClearSelectedItems();
                }
                ScrollRight = ScrollLeft = ScrollUp = ScrollDown = false;
            }
        }

        /// <summary>
        /// Direction rules relative to the canvas: above 0 scrolls up and left of 0 scrolls left.
        /// Below ActualHeight or right of ActualWidth scrolls down or right, but only while more
        /// content remains that way. The box is redrawn on every move, not only on timer ticks.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseDown && _scrollViewer != null)
            {
                var element = sender as Grid;
                element.Focus();

                _lastMousePosition = e.GetPosition((Canvas)_selectionBox.Parent);

                if (_lastMousePosition.Y < 0)
                    ScrollUp = true;
                else if (ScrollUp)
                    ScrollUp = false;

                if (_lastMousePosition.Y > _scrollViewer.ActualHeight && _scrollViewer.VerticalOffset < _scrollViewer.ScrollableHeight)
                    ScrollDown = true;
                else if (ScrollDown)
                    ScrollDown = false;

                if (_lastMousePosition.X > _scrollViewer.ActualWidth && _scrollViewer.HorizontalOffset < _scrollViewer.ScrollableWidth)
                    ScrollRight = true;
                else if (ScrollRight)
                    ScrollRight = false;

                if (_lastMousePosition.X < 0)
                    ScrollLeft = true;
                else if (ScrollLeft)
                    ScrollLeft = false;
 
                MoveSelectionBox();
                SelectItems();
            }
        }
        #endregion

        /// <summary>
        /// Walks parents from visual up to, but not including, descendant, which must be an
        /// ancestor of visual. The type must match exactly; subclasses do not count. Returns false
        /// when visual is null or not under descendant.
        /// </summary>
        private bool HasParentOfSpecificType(Visual visual, DependencyObject descendant, Type parentType)
        {
            bool result = false;
            if (visual != null && visual.IsDescendantOf(descendant))
            {
                for (DependencyObject depObj = visual; depObj != descendant; depObj = VisualTreeHelper.GetParent(depObj))
                {
                    if (depObj.GetType() == parentType)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same walk as HasParentOfSpecificType, but returns the first exactly matching element, or
        /// null.
        /// </summary>
        private object GetParentOfType(Visual visual, DependencyObject descendant, Type parentType)
        {
            object result = null;
            if (visual != null && visual.IsDescendantOf(descendant))
            {
                for (DependencyObject depObj = visual; depObj != descendant; depObj = VisualTreeHelper.GetParent(depObj))
                {
                    if (depObj.GetType() == parentType)
                    {
                        result = depObj;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A right click outside any ContentPresenter between the original source and the event
        /// source is marked handled. That keeps the list's own mouse-down handling from running, so
        /// the click does not change the selection. The context menu is opened here only when the
        /// clicked item is not among the selected items' containers.
        /// </summary>
        private void MainList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Right)
            {
                var visual = e.OriginalSource as Visual;
                var source = e.Source as DependencyObject;

                if (!HasParentOfSpecificType(visual, source, typeof(ContentPresenter)))
                {
                    e.Handled = true;

                    var currentItem = GetParentOfType(visual, source, typeof(ListViewItem)) as ListViewItem;
                    var listViewItems = new List<ListViewItem>();

                    foreach (var item in this.mainList.SelectedItems)
                    {
                        listViewItems.Add((ListViewItem)mainList.ItemContainerGenerator.ContainerFromItem(item));
                    }

                    if (currentItem != null && !listViewItems.Contains(currentItem))
                        this.mainList.ContextMenu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// Breadcrumb navigation passes the chosen folder to the view model.
        /// </summary>
        private void BreadCrumb_FolderSelected(object sender, BreadCrumbEventArgs e)
        {
            (this.DataContext as FileBrowserViewModel).SetDirectory(e.SelectedFolder);
        }

        /// <summary>
        /// Hooks rename and creation events on each new FileBrowserViewModel data context.
        /// </summary>
        private void FileBrowser_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is FileBrowserViewModel)
            {
                (this.DataContext as FileBrowserViewModel).RenameStarted += FileBrowser_RenameStarted;
                (this.DataContext as FileBrowserViewModel).CreationStarted += FileBrowser_CreationStarted;
            }
        }

        /// <summary>
        /// Creating a new item scrolls the list back to the top.
        /// </summary>
        private void FileBrowser_CreationStarted(object sender, EventArgs e)
        {
            _scrollViewer = GetScrollViewer(mainList) as ScrollViewer;

            if (_scrollViewer != null)
                _scrollViewer.ScrollToTop();
        }

        private void FileBrowser_RenameStarted(object sender, EventArgs e)
        {
            FocusOnSelectedItem();
        }

        /// <summary>
        /// Scrolls just enough to bring the first entry of SelectedItems into view; with nothing
        /// selected, position is 0. Pixel views work in pixels, Details works in rows.
        /// </summary>
        private void FocusOnSelectedItem(bool newItem = false)
        {
            _scrollViewer = GetScrollViewer(mainList) as ScrollViewer;

            if (_scrollViewer != null)
            {
                var viewModel = DataContext as FileBrowserViewModel;

                double scrollableHeight = _scrollViewer.ScrollableHeight;

                int position = 0;
                if (viewModel.SelectedItems.Count > 0)
                {
                    position = viewModel.Elements.IndexOf(viewModel.SelectedItems[0]);
                }

                if (GetIsPixelScroll())
                {
                    //Grid scrollview
                    ListViewItem item = null;
                    // The first realized container's layout slot stands for the size of every
                    // item.
                    for (int i = 0; i < mainList.Items.Count && item == null; i++)
                    {
                        item = mainList.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    }

                    if (item != null)
                    {
                        var itemSize = LayoutInformation.GetLayoutSlot(item);

                        int rowCount = (int)(_scrollViewer.ExtentHeight / itemSize.Height);
                        // Columns are how many whole items fit across the extent. For example, a
                        // width of 430 with 100-pixel items gives 4.
                        int columnCount = (int)(_scrollViewer.ExtentWidth / itemSize.Width);

                        // The row of the item: with 4 columns, position 4 is on row 1. A view narrower
                        // than one item counts as one column.
                        int offsetIndex = position / Math.Max(1, columnCount);
                        double offset = itemSize.Height * offsetIndex;

                        // Example: items 100 high, viewport 300, offset 0, item on row 4. The row
                        // spans 400 to 500, past 300, so the view scrolls to 200 and rows 2 to 4
                        // are shown. A row above the viewport is scrolled to its top instead.
                        if (offset + itemSize.Height > _scrollViewer.VerticalOffset + _scrollViewer.ViewportHeight)
                        {
                            _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset + (offset + itemSize.Height) - (_scrollViewer.VerticalOffset + _scrollViewer.ViewportHeight));
                        }
                        else if (offset < _scrollViewer.VerticalOffset)
                        {
                            _scrollViewer.ScrollToVerticalOffset(offset);
                        }
                    }
                }
                else
                {
                    //Details scrollview
                    if (position >= _scrollViewer.VerticalOffset + _scrollViewer.ViewportHeight)
                    {
                        _scrollViewer.ScrollToVerticalOffset(_scrollViewer.VerticalOffset + (position + 1 - (_scrollViewer.VerticalOffset + _scrollViewer.ViewportHeight)));
                    }
                    else if (position < _scrollViewer.VerticalOffset)
                    {
                        _scrollViewer.ScrollToVerticalOffset(position);
                    }
                }
            }
        }
    }
}
