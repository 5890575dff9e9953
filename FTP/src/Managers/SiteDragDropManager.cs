/*
 * Lets the user drag a site from a ListView onto the tab items of a group panel, showing a
 * floating adorner and publishing a MoveSiteMessage on drop. Attached properties wire elements to
 * one shared instance: drag sources get preview mouse handlers, drop-target panels get drag
 * handlers, and one marked element hosts the adorner built from its DragDropTemplate. A press
 * records the source item, and a move past the system drag distance stores the site in a private
 * DataObject and starts DoDragDrop. Entering a panel hooks per-child handlers that pick Copy, Move
 * or None and highlight the group under the cursor. When DoDragDrop returns, the adorner, all drag
 * state and the window's temporary drop handlers are removed.
 */
using System;
using SybeTra.Mvvm.Messenger;
using FTP.Messages;
using FTP.ViewModel.SiteManager;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace FTP.Managers
{
    public class SiteDragDropManager
    {
        #region Variables

        /// <summary>
        /// Press point in the top window's coordinates; the adorner moves by the cursor's distance
        /// from it.
        /// </summary>
        private Point _initialMousePosition;
        /// <summary>
        /// Press point measured from the source ListView's top-left corner; ShowDraggedAdorner adds
        /// it to the cursor's movement.
        /// </summary>
        private Vector _initialMouseOffset;
        private Window _topWindow;
        private SiteDraggedAdorner _draggedAdorner;

        /// <summary>
        /// Effect shared by the per-item handlers: ItemDragEnter and ItemDragOver report the value
        /// left by the previous event, then recompute it.
        /// </summary>
        private DragDropEffects _currentEffect = DragDropEffects.None;

        // These three hold information about the drag drop operation.
        private ListView _source;          // ListView where drag drop operations initiated
        private ListViewItem _sourceItem;         // ListViewItem that is being dragged
        private UIElement _target;          // Where the mouse cursor is when item is dropped

        /// <summary>
        /// Named format used as the key into _buffer; the site is always read back from _buffer,
        /// not from the event's data, so only drags started here carry a site.
        /// </summary>
        private DataFormat _format = DataFormats.GetDataFormat("SiteDragDropData");
        /// <summary>
        /// One DataObject reused for every drag; StartDrag overwrites the entry under the same key.
        /// </summary>
        private DataObject _buffer = new DataObject();
        /// <summary>
        /// Tab item currently highlighted as the drop target; ItemDrop publishes only while it is
        /// set.
        /// </summary>
        private TabItem _targetItem;

        private static SiteDragDropManager _instance;

        /// <summary>
        /// Created on first use; every attached element subscribes handlers of this one instance,
        /// so it tracks at most one drag at a time.
        /// </summary>
        private static SiteDragDropManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SiteDragDropManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Element whose adorner layer and DragDropTemplate are used for the floating site; set
        /// through the DragDropAdornerElement attached property, where the last element set to true
        /// wins.
        /// </summary>
        public FrameworkElement AdornerElement { get; set; }

        #endregion

        #region IsDragSource

        // Using a DependencyProperty as the backing store for IsDragSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(SiteDragDropManager), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static bool GetIsDragSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragSourceProperty, value);
        }

        #endregion

        #region IsDropTarget

        // Using a DependencyProperty as the backing store for IsDropTarget.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(SiteDragDropManager), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static bool GetIsDropTarget(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDropTargetProperty, value);
        }

        #endregion

        #region AdornerElement

        /// <summary>
        /// Template applied to the site shown in the drag adorner; it is read from AdornerElement.
        /// </summary>
        public static readonly DependencyProperty DragDropTemplateProperty =
            DependencyProperty.RegisterAttached("DragDropTemplate", typeof(DataTemplate), typeof(SiteDragDropManager));

        public static DataTemplate GetDragDropTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(DragDropTemplateProperty);
        }

        public static void SetDragDropTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(DragDropTemplateProperty, value);
        }

        // Using a DependencyProperty as the backing store for AdornerElement.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DragDropAdornerElementProperty =
            DependencyProperty.RegisterAttached("DragDropAdornerElement", typeof(bool), typeof(SiteDragDropManager), new UIPropertyMetadata(false, IsDragDropAdornerElementChanged));

        public static bool GetDragDropAdornerElement(DependencyObject obj)
        {
            return (bool)obj.GetValue(DragDropAdornerElementProperty);
        }

        public static void SetDragDropAdornerElement(DependencyObject obj, bool value)
        {
            obj.SetValue(DragDropAdornerElementProperty, value);
        }

        #endregion

        #region Changed Callbacks

        private static void IsDragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only ItemsControls are wired, and the handlers later cast the sender to ListView.
            ItemsControl itemsControl = obj as ItemsControl;
            if (itemsControl != null)
            {
                // Setting the property to false removes the same handlers of the shared instance.
                if (Object.Equals(e.NewValue, true))
                {
                    itemsControl.PreviewMouseLeftButtonDown += Instance.PreviewMouseLeftButtonDown;
                    itemsControl.PreviewMouseLeftButtonUp += Instance.PreviewMouseLeftButtonUp;
                    itemsControl.PreviewMouseMove += Instance.PreviewMouseMove;
                    itemsControl.PreviewQueryContinueDrag += Instance.PreviewQueryContinueDrag;
                }
                else
                {
                    itemsControl.PreviewMouseLeftButtonDown -= Instance.PreviewMouseLeftButtonDown;
                    itemsControl.PreviewMouseLeftButtonUp -= Instance.PreviewMouseLeftButtonUp;
                    itemsControl.PreviewMouseMove -= Instance.PreviewMouseMove;
                    itemsControl.PreviewQueryContinueDrag -= Instance.PreviewQueryContinueDrag;
                }
            }
        }

        private static void IsDropTargetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only StackPanels become drop targets; their children get item handlers once a drag
            // enters the panel.
            var lTarget = obj as StackPanel;

            if (lTarget != null)
            {
                if (Object.Equals(e.NewValue, true))
                {
                    lTarget.AllowDrop = true;
                    lTarget.DragEnter += Instance.DragEnter;
                    lTarget.DragOver += Instance.DragOver;
                    lTarget.DragLeave += Instance.DragLeave;
                }
                else
                {
                    lTarget.AllowDrop = false;
                    lTarget.DragEnter -= Instance.DragEnter;
                    lTarget.DragOver -= Instance.DragOver;
                    lTarget.DragLeave -= Instance.DragLeave;
                }
            }
        }

        private static void IsDragDropAdornerElementChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (Object.Equals(e.NewValue, true))
            {
                Instance.AdornerElement = obj as FrameworkElement;
            }
            else
            {
                // Clearing the property on any element drops the adorner host, even if another
                // element had set it.
                Instance.AdornerElement = null;
            }
        }

        #endregion

        #region Event Handlers

        private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press is recorded even when it is not on an item; _sourceItem then stays null
            // and StartDrag does nothing.
            _source = sender as ListView;
            var visual = e.OriginalSource as Visual;
            _sourceItem = _source.ContainerFromElement(visual) as ListViewItem;
            _topWindow = Window.GetWindow(_source);
            _initialMousePosition = e.GetPosition(_topWindow);

            if (_sourceItem == null) return;

            // Don't drag if we started from a button
            if (visual.IsDescendantOf(_source) && visual != _source)
            {
                DependencyObject element = visual;
                while ((element != _source) && (element != null))
                {
                    if (element is ButtonBase)
                        return;

                    element = VisualTreeHelper.GetParent(element);
                }
            }
        }

        private void PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Nothing happens until a press was recorded and the list holds mouse capture.
            if (_source == null) return;

            if (_source != null && !_source.IsMouseCaptured) return;
            // Marked handled so the list does not react to the move while a drag may be starting.
            e.Handled = true;
            if (_topWindow != null)
            {
                RegisterItems();

                Point currentPosition = e.GetPosition(_topWindow);
                // Both axes must reach the system minimum. Example: with a minimum of 4 on each
                // axis, moving 10 right and 2 down starts no drag.
                if (Math.Abs(currentPosition.X - _initialMousePosition.X) >= SystemParameters.MinimumHorizontalDragDistance &&
                    Math.Abs(currentPosition.Y - _initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance)
                {
                    _source.ReleaseMouseCapture();

                    _initialMouseOffset = _initialMousePosition - _source.TranslatePoint(new Point(0, 0), _topWindow);
                    // The window's AllowDrop is saved and restored after the drag, so its handlers
                    // only track the adorner for this drag.
                    var temp = _topWindow.AllowDrop;
                    _topWindow.AllowDrop = true;
                    _topWindow.DragEnter += TopWindowDragEnter;
                    _topWindow.DragOver += TopWindowDragOver;
                    _topWindow.DragLeave += TopWindowDragLeave;

                    // DoDragDrop blocks until the drop or cancel, so the cleanup below runs after
                    // the drag has ended.
                    StartDrag();

                    RemoveDraggedAdorner();
                    ClearDroppable();
                    ClearDragAndDrop();
                    _topWindow.AllowDrop = temp;
                    _topWindow.DragEnter -= TopWindowDragEnter;
                    _topWindow.DragOver -= TopWindowDragOver;
                    _topWindow.DragLeave -= TopWindowDragLeave;
                }
            }
        }

        /// <summary>
        /// Forgets source and target; callers clear the highlight first with ClearDroppable, which
        /// needs _targetItem.
        /// </summary>
        private void ClearDragAndDrop()
        {
            _source = null;
            _sourceItem = null;
            _target = null;
            _targetItem = null;
        }

        private void PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click without a drag: capture is released, focus goes back to the list and the
            // recorded press is dropped.
            if (_sourceItem == null) return;
            if (!_source.IsMouseCaptured) return;

            _source.ReleaseMouseCapture();
            if (_source.IsKeyboardFocused == false)
            {
                _source.Focus();
            }

            UnregisterItems();
            ClearDragAndDrop();
        }

        private void PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Escape cancels the drag and clears state here; DoDragDrop then returns and the
            // cleanup in PreviewMouseMove runs as well.
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                e.Handled = true;

                UnregisterItems();
                ClearDroppable();
                ClearDragAndDrop();
            }
        }

        private void DragEnter(object sender, DragEventArgs e)
        {
            // The panel itself never accepts a drop; effects come from its child tab items.
            _currentEffect = DragDropEffects.None;
            e.Effects = _currentEffect;

           
            // The target is set before RegisterItems, which hooks handlers on this panel's
            // children.
            _target = sender as UIElement;

            RegisterItems();
            ClearDroppable();

            var lDataObj = _buffer.GetData(_format.Name) as SiteViewModel;
            if (lDataObj != null)
            {
                // Positions from here on are taken relative to the window that holds the target.
                _topWindow = Window.GetWindow(_target);
                Point currentPosition = e.GetPosition(_topWindow);

                ShowDraggedAdorner(currentPosition);
            }
        }

        private void DragOver(object sender, DragEventArgs e)
        {
            _currentEffect = DragDropEffects.None;
            e.Effects = _currentEffect;
            // Handled keeps the window-level DragOver handler from running for this event.
            e.Handled = true;
            var lDataObj = _buffer.GetData(_format.Name) as SiteViewModel;

            if (lDataObj != null)
            {
                Point currentPosition = e.GetPosition(_topWindow);
                ShowDraggedAdorner(currentPosition);
            }
        }

        private void DragLeave(object sender, DragEventArgs e)
        {
            _currentEffect = DragDropEffects.None;
            e.Effects = _currentEffect;

            // Leaving the panel removes the highlight and the child handlers; DragEnter hooks them
            // again.
            ClearDroppable();
            UnregisterItems();
            e.Handled = true;
        }

        private void ItemDrop(object sender, DragEventArgs e)
        {
            // The group comes from the sender's DataContext, while _targetItem only tells that
            // ItemDragOver selected a tab.
            var lTargetItem = sender as TabItem;

            if (_target != null)
            {
                if (_targetItem != null)
                {
                    SiteViewModel droppedData = _buffer.GetData(_format.Name) as SiteViewModel;
                    GroupViewModel target = lTargetItem.DataContext as GroupViewModel;

                    // The move itself is left to subscribers of MoveSiteMessage; this class only
                    // publishes it.
                    var msg = new MoveSiteMessage(this, target.MasterViewModel, droppedData, target);
                    MessageAggregator.Default.Publish(msg);

                }

                // State is cleared only when a panel was entered; otherwise the drop is just
                // marked handled.
                ClearDroppable();
                UnregisterItems();
                ClearDragAndDrop();
            }

            e.Handled = true;

        }

        /// <summary>
        /// Effects receives the value left by earlier events, and the value computed below applies
        /// from the next DragOver. History groups, and data that is no site, are refused; history
        /// sites are copied and other sites are moved.
        /// </summary>
        private void ItemDragEnter(object sender, DragEventArgs e)
        {
            var droppedData = _buffer.GetData(_format.Name) as SiteViewModel;

            if (droppedData != null)
            {
                Point currentPosition = e.GetPosition(_topWindow);

                ShowDraggedAdorner(currentPosition);
            }

            e.Effects = _currentEffect;

            var lTargetItem = sender as TabItem;
            var lTargetObj = lTargetItem.DataContext as GroupViewModel;

            if (lTargetObj.IsHistoryGroup || droppedData == null)
            {
                _currentEffect = DragDropEffects.None;
            }
            else
            {
                if (droppedData.IsHistory)
                {
                    _currentEffect = DragDropEffects.Copy;
                }
                else
                {
                    _currentEffect = DragDropEffects.Move;
                }
            }

            e.Handled = true;
        }

        private void ItemDragOver(object sender, DragEventArgs e)
        {
            var droppedData = _buffer.GetData(_format.Name) as SiteViewModel;

            if (droppedData != null)
            {
                Point currentPosition = e.GetPosition(_topWindow);

                ShowDraggedAdorner(currentPosition);
            }

            // Without a dragged item from this manager the effect is left as it is.
            if (_sourceItem == null) return;

            e.Effects = _currentEffect;

            var lTargetItem = sender as TabItem;
            var lGroupVM = lTargetItem.DataContext as GroupViewModel;

            if (_target != null)
            {
                // On a new tab the old highlight is cleared and this group is highlighted; the
                // effect is None for a history group or a group that already holds the site, Copy
                // for a history site, and Move otherwise.
                if (lTargetItem != _targetItem)
                {
                    ClearDroppable();

                    _targetItem = lTargetItem;

                    lGroupVM.IsOver = true;

                    if (IsValidDataType(_sourceItem.DataContext))
                    {
                        /*this will determine the style of the drag adorner*/
                        var lSiteVM = _sourceItem.DataContext as SiteViewModel;

                        if (lGroupVM.IsHistoryGroup || lGroupVM.AllSites.Contains(lSiteVM))
                        {
                            _currentEffect = DragDropEffects.None;
                        }
                        else
                        {
                            if (lSiteVM.IsHistory)
                            {
                                _currentEffect = DragDropEffects.Copy;
                            }
                            else
                            {
                                _currentEffect = DragDropEffects.Move;
                            }
                        }
                    }
                }
                else
                {
                    // Staying on the same tab can only lower the effect to None when the group
                    // holds the site; it never raises it.
                    if (IsValidDataType(_sourceItem.DataContext))
                    {
                        var lSiteVM = _sourceItem.DataContext as SiteViewModel;
                        if (lGroupVM.AllSites.Contains(lSiteVM))
                        {
                            _currentEffect = DragDropEffects.None;
                        }
                    }
                }
            }

            e.Handled = true;
        }


        private void ItemDragLeave(object sender, DragEventArgs e)
        {
            // Reset so the next tab starts from None.
            _currentEffect = DragDropEffects.None;
            e.Effects = _currentEffect;
            e.Handled = true;
        }

        /// <summary>
        /// During a drag the window shows the adorner everywhere and refuses drops; panels and tabs
        /// mark their DragOver handled, so this does not override their effects.
        /// </summary>
        private void TopWindowDragEnter(object sender, DragEventArgs e)
        {
            Point currentPosition = e.GetPosition(_topWindow);

            ShowDraggedAdorner(currentPosition);

            e.Effects = DragDropEffects.None;

            e.Handled = true;
        }

        private void TopWindowDragOver(object sender, DragEventArgs e)
        {
            Point currentPosition = e.GetPosition(_topWindow);

            ShowDraggedAdorner(currentPosition);

            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void TopWindowDragLeave(object sender, DragEventArgs e)
        {
            // Only marked handled; the adorner stays until the drag ends.
            e.Handled = true;
        }

        #endregion

        #region Utility Methods

        public void ShowDraggedAdorner(Point currentPosition)
        {
            // The adorner is built on the first call of a drag with the site from _buffer; later
            // calls only move it. Example: press at (120,80), list corner at (100,50), cursor at
            // (150,100) gives (150-120+20, 100-80+30) = (50,50).
            if (_draggedAdorner == null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(AdornerElement);
                var lDataObj = _buffer.GetData(_format.Name) as SiteViewModel;
                _draggedAdorner = new SiteDraggedAdorner(lDataObj, GetDragDropTemplate(AdornerElement), AdornerElement, adornerLayer);
            }

            _draggedAdorner.SetPosition(currentPosition.X - _initialMousePosition.X + _initialMouseOffset.X,
                                        currentPosition.Y - _initialMousePosition.Y + _initialMouseOffset.Y);
        }

        public void RemoveDraggedAdorner()
        {
            if (_draggedAdorner != null)
            {
                _draggedAdorner.Detach();
                // Nulling the field lets the next drag build an adorner with its own site.
                _draggedAdorner = null;
            }
        }

        private void StartDrag()
        {
            if (_sourceItem != null)
            {
                // The site is stored under the named format before the blocking DoDragDrop, which
                // allows only Move and Copy.
                _buffer.SetData(_format.Name, _sourceItem.DataContext);
                DragDrop.DoDragDrop(_source, _buffer, DragDropEffects.Move | DragDropEffects.Copy);
            }
        }

        /// <summary>
        /// Turns off the highlight of the current tab's group and forgets the tab.
        /// </summary>
        private void ClearDroppable()
        {
            if (_targetItem != null)
            {
                var lGrVM = _targetItem.DataContext as GroupViewModel;

                if (lGrVM != null)
                {
                    lGrVM.IsOver = false;
                }

                _targetItem = null;
            }
        }

        private void RegisterItems()
        {

            // Hooks each child of the entered panel; only StackPanel targets are handled, matching
            // IsDropTargetChanged.
            if (_target != null)
            {
                var lTarget = _target as StackPanel;
                if (lTarget != null)
                {
                    foreach (UIElement uiElem in lTarget.Children)
                    {
                        uiElem.Drop += ItemDrop;
                        uiElem.DragEnter += ItemDragEnter;
                        uiElem.DragOver += ItemDragOver;
                        uiElem.DragLeave += ItemDragLeave;
                    }
                }
            }
        }

        private void UnregisterItems()
        {

            // Removes the same handlers; called on panel leave, drop, Escape and mouse up.
            if (_target != null)
            {
                var lTarget = _target as StackPanel;
                if (lTarget != null)
                {
                    foreach (UIElement uiElem in lTarget.Children)
                    {
                        uiElem.Drop -= ItemDrop;
                        uiElem.DragEnter -= ItemDragEnter;
                        uiElem.DragOver -= ItemDragOver;
                        uiElem.DragLeave -= ItemDragLeave;
                    }
                }
            }
        }


        private bool IsValidDataType(object data)
        {
            return ((data is SiteViewModel));
        }

        #endregion
    }
}
