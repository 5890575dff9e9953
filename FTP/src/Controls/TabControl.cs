using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace FTP.Controls {

	/// <summary>
	/// WPF TabControl that imitates the behaviour of a web browser
	/// </summary>
	[TemplatePart(Name = "PART_ItemsHolder", Type = typeof(Panel))]
	[TemplatePart(Name = "PART_DropDown", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "PART_AddTab", Type = typeof(Button))]
	public class TabControl : System.Windows.Controls.TabControl {
		/// <summary>
		/// Register the DependencyProperty, which will Hold the Min-Width,
		/// also Register a Callback, to check the value.
		/// If it's lower then zero, set it to zero.
		/// Now the Value is between 0 and +infinitive.
		/// </summary>
		public static readonly DependencyProperty TabItemMinWidthProperty =
			DependencyProperty.Register("TabItemMinWidth",
			typeof(double),
			typeof(TabControl),
			new FrameworkPropertyMetadata(50.0, null,
				new CoerceValueCallback(CoerceMinWidth)));

		/// <summary>
		/// Register the DependencyProperty, which will Hold the Max-Width,
		/// also Register a Callback, to check the value.
		/// If it's lower then the Min-Width, return the Min-Width.
		/// Now the max value is bounded by the min value.
		/// </summary>
		public static readonly DependencyProperty TabItemMaxWidthProperty =
			DependencyProperty.Register("TabItemMaxWidth",
			typeof(double),
			typeof(TabControl),
			new FrameworkPropertyMetadata(200.0, null,
				new CoerceValueCallback(CoerceMaxWidth)));

		/// <summary>
		/// Register the DependencyProperty for adding command support
		/// allowing the Add button to be data bound to a command.
		/// </summary>
		public static readonly DependencyProperty AddTabCommandProperty =
			DependencyProperty.Register("AddTabCommand",
			typeof(ICommand),
			typeof(TabControl),
			new FrameworkPropertyMetadata());

		/// <summary>
		/// Register the DependencyProperty for adding a text content to the
		/// Add button, allowing it to be data bound like other controls.
		/// </summary>
		public static readonly DependencyProperty AddTabTextProperty =
			DependencyProperty.Register("AddTabText",
			typeof(string),
			typeof(TabControl),
			new FrameworkPropertyMetadata("+"));

		/// <summary>
		/// Read-Only property that indicate if tabs are overflowing.
		/// </summary>
		public static readonly DependencyPropertyKey HasHiddenTabsPropertyKey =
			DependencyProperty.RegisterReadOnly("HasHiddenTabs",
			typeof(bool),
			typeof(TabControl),
			new FrameworkPropertyMetadata(false));
		public static readonly DependencyProperty HasHiddenTabsProperty =
			HasHiddenTabsPropertyKey.DependencyProperty;

		/// <summary>
		/// Register the DependencyProperty indicating if the Add button have
		/// to be hidden when tabs are overflowing.
		/// </summary>
		public static readonly DependencyProperty HideAddButtonOnOverflowProperty =
			DependencyProperty.Register("HideAddButtonOnOverflow",
			typeof(bool), typeof(TabControl),
			new FrameworkPropertyMetadata(false));

		#region members
		private Panel _itemsHolder;
		private ToggleButton _dropDown;
		private Button _addTab;
		/// <summary>
		/// Found by searching the visual tree, not by template part name. It reports how many tabs
		/// fit, which drives the overflow state and menu.
		/// </summary>
		private TabPanel _itemsHost;
		#endregion

		/// <summary>
		/// Initializes a new instance of the TabControl class.
		/// </summary>
		public TabControl() {
			// Catches the first container generation so a data-bound selection gets its content.
			// The handler unsubscribes itself after that one run.
			ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
		}

		#region Properties

		/// <summary>
		/// Gets or sets the tab item MinWidth property value.
		/// </summary>
		public double TabItemMinWidth {
			get { return (double)GetValue(TabItemMinWidthProperty); }
			set { SetValue(TabItemMinWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets the tab item MaxWidth property value.
		/// </summary>
		public double TabItemMaxWidth {
			get { return (double)GetValue(TabItemMaxWidthProperty); }
			set { SetValue(TabItemMaxWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets the ICommand that will be executed when the user
		/// clicks on the Add button.
		/// </summary>
		public ICommand AddTabCommand {
			get { return (ICommand)GetValue(AddTabCommandProperty); }
			set { SetValue(AddTabCommandProperty, value); }
		}

		/// <summary>
		/// Gets or sets the text content of the Add button.
		/// Allowing the text to be bound to a property.
		/// </summary>
		public string AddTabText {
			get { return (string)GetValue(AddTabTextProperty); }
			set { SetValue(AddTabTextProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether there are hidden tabs because of overflow.
		/// </summary>
		public bool HasHiddenTabs {
			get { return (bool)GetValue(HasHiddenTabsProperty); }
			set { SetValue(HasHiddenTabsPropertyKey, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the Add button should be
		/// hidden when tabs are overflowing.
		/// </summary>
		public bool HideAddButtonOnOverflow {
			get { return (bool)GetValue(HideAddButtonOnOverflowProperty); }
			set { SetValue(HideAddButtonOnOverflowProperty, value); }
		}

		#endregion

		/// <summary>
		/// Build a new TabControl, initialize instance variables and events.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			_itemsHolder = Template.FindName("PART_ItemsHolder", this)
				as Panel;
			// This runs only once the holder is known. Calls made before the template is applied
			// return early without doing anything.
			UpdateSelectedItem();

			_dropDown = Template.FindName("PART_DropDown", this)
				as ToggleButton;
			if (_dropDown != null) {
				ContextMenu dropDownMenu = new ContextMenu();
				// A context menu is not part of the visual tree, so it needs an explicit target to
				// place itself under the button.
				dropDownMenu.PlacementTarget = _dropDown;
				dropDownMenu.Placement = PlacementMode.Bottom;

				var binding = new Binding();
				binding.Source = _dropDown;
				binding.Mode = BindingMode.TwoWay;
				binding.Path = new PropertyPath(ToggleButton.IsCheckedProperty);

				// The two-way binding ties the menu to the toggle. Closing the menu unchecks the
				// button, so the next click fires Checked again and rebuilds the list.
				dropDownMenu.SetBinding(ContextMenu.IsOpenProperty, binding);

				_dropDown.ContextMenu = dropDownMenu;
				_dropDown.Checked += new RoutedEventHandler(DropDown_Checked);
			}

			_addTab = Template.FindName("PART_AddTab", this) as Button;
			if (_addTab != null) {
				_addTab.Click += new RoutedEventHandler(AddTab_Click);
			}

			_itemsHost = FindVirtualizingTabPanel(this);
			if (_itemsHost != null) {
				_itemsHost.UpdatedNumberOfVisibleItem
					+= new EventHandler<EventArgs>(ItemsHost_UpdatedNumberOfVisibleItem);
			}
		}

		/// <summary>
		/// Find the first instance of TabPanel from a given visual.
		/// </summary>
		/// <param name="visual">Visual where to find.</param>
		/// <returns>The first instance of TabPanel.</returns>
		public TabPanel FindVirtualizingTabPanel(Visual visual) {
			if (visual == null) {
				return null;
			}

			// The search is depth-first and returns the first TabPanel in child order. It returns
			// null if the template has none.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++) {
				Visual v = (VisualTreeHelper.GetChild(visual, i) as Visual);
				if (v != null) {
					if (v is TabPanel) {
						return (TabPanel)v;
					} else {
						var tmp = FindVirtualizingTabPanel(v);
						if (tmp != null) {
							return (TabPanel)tmp;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Event handler, set the HasHiddenItem property according to
		/// visible items and total.
		/// </summary>
		private void ItemsHost_UpdatedNumberOfVisibleItem(
			object sender, EventArgs e) {
			// For example, with 7 items and room for 5, HasHiddenTabs becomes true.
			HasHiddenTabs = _itemsHost.MaxVisibleItems < Items.Count;
		}

		/// <summary>
		/// Execute the Add command when the user click on the Add Button.
		/// </summary>
		private void AddTab_Click(object sender, RoutedEventArgs e) {
			if (AddTabCommand != null) {
				// The command always receives a null parameter.
				AddTabCommand.Execute(null);
			}
		}

		/// <summary>
		/// Populate the drop down menu.
		/// </summary>
		private void DropDown_Checked(object sender, RoutedEventArgs e) {
			if (_dropDown == null) {
				return;
			}

			// The menu is rebuilt from scratch each time it opens, so it always reflects the
			// current tabs and selection.
			_dropDown.ContextMenu.Items.Clear();

			for (int i = 0; i < Items.Count; i++) {
				TabItem tabItem = null;
				object item = Items[i];
				if (item is TabItem) {
					tabItem = item as TabItem;
				} else {
					tabItem = ItemContainerGenerator.ContainerFromItem(item) as TabItem;
				}

				// The separator goes in front of the first tab that does not fit. With 5 tabs and
				// room for 3, the menu lists tabs 0 to 2, a separator, then tabs 3 and 4.
				if (i == _itemsHost.MaxVisibleItems) {
					_dropDown.ContextMenu.Items.Add(new Separator());
				}

				if (tabItem != null) {
					MenuItem menuItem = new MenuItem();
					menuItem.Header = tabItem.Header;
					if (i == SelectedIndex) {
						menuItem.FontWeight = FontWeights.Bold;
					}

					// The tab's position is stored here and parsed back on click. The index is
					// taken when the menu is built, not when it is clicked.
					menuItem.Tag = i;
					menuItem.Click += new RoutedEventHandler(MenuItem_Click);

					_dropDown.ContextMenu.Items.Add(menuItem);
				}
			}

			_dropDown.ContextMenu.Items.Add(new Separator());

			MenuItem lastItem = new MenuItem();
			lastItem.Header = AddTabText;

			if (AddTabCommand != null) {
				lastItem.Command = AddTabCommand;
			}

			_dropDown.ContextMenu.Items.Add(lastItem);
		}

		/// <summary>
		/// Event handler for click on menu item, this select the corresponding TabItem.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e) {
			MenuItem item = sender as MenuItem;
			if (item == null) {
				return;
			}

			int index;
			if (int.TryParse(item.Tag.ToString(), out index)) {
				SelectedIndex = index;
			}
		}

		/// <summary>
		/// Updates the current selected item whenever ItemSource is modified.
		/// </summary>
		protected override void OnItemsSourceChanged(
			System.Collections.IEnumerable oldValue,
			System.Collections.IEnumerable newValue) {
			base.OnItemsSourceChanged(oldValue, newValue);
			UpdateSelectedItem();
		}

		/// <summary>
		/// Updates the current selected item whenever Item collection is modified.
		/// </summary>
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e) {
			base.OnItemsChanged(e);

			if (_itemsHolder == null) {
				return;
			}

			switch (e.Action) {
				case NotifyCollectionChangedAction.Reset:
					// Reset drops every cached presenter. The selected tab gets a new one on the
					// next update.
					_itemsHolder.Children.Clear();
					break;

				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
					// Add shares this branch but carries no OldItems, so for Add only the
					// selection update below runs.
					if (e.OldItems != null) {
						foreach (var item in e.OldItems) {
							ContentPresenter cp =
								FindChildContentPresenter(item);

							if (cp != null) {
								_itemsHolder.Children.Remove(cp);
							}
						}
					}

					UpdateSelectedItem();
					break;

				case NotifyCollectionChangedAction.Replace:
					throw new NotImplementedException("Replace not implemented yet");

				case NotifyCollectionChangedAction.Move:
					// We don't care
					break;
			}
		}

		/// <summary>
		/// Bypass Event.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
		}

		/// <summary>
		/// Bypass Event.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e) {
		}

		/// <summary>
		/// Updates the current selected item whenever the SelectedIndex is modified.
		/// </summary>
		protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
			base.OnSelectionChanged(e);

			UpdateSelectedItem();
		}

		/// <summary>
		/// Gets the currently selected TabItem.
		/// </summary>
		/// <returns>The currently selected TabItem.</returns>
		protected TabItem GetSelectedTabItem() {
			object selectedItem = SelectedItem;
			if (selectedItem == null) {
				return null;
			}

			TabItem item = selectedItem as TabItem;
			if (item == null) {
				// When items are data objects, the container is looked up by index. The result is
				// null until that container has been generated.
				item = ItemContainerGenerator.ContainerFromIndex(SelectedIndex)
					as TabItem;
			}

			return item;
		}

		/// <summary>
		/// Executes action when the container have been generated or changed.
		/// It removes events and update the selected item to the new container.
		/// </summary>
		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e) {
			if (ItemContainerGenerator.Status ==
				System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) {
				// The handler runs once. Later changes are handled by the selection and collection
				// overrides.
				ItemContainerGenerator.StatusChanged -=
					new EventHandler(ItemContainerGenerator_StatusChanged);

				UpdateSelectedItem();
			}
		}

		/// <summary>
		/// Update the Content of the selected tab.
		/// </summary>
		private void UpdateSelectedItem() {
			if (_itemsHolder == null) {
				return;
			}

			TabItem selectedTabItem = GetSelectedTabItem();

			if (selectedTabItem != null) {
				CreateChildContentPresenter(selectedTabItem);
			}

			// Every child here must carry a TabItem in its Tag. Unselected content is set to
			// Hidden rather than removed, so each tab's visual state survives switching.
			foreach (ContentPresenter contentPresenter in _itemsHolder.Children) {
				contentPresenter.Visibility =
					((contentPresenter.Tag as TabItem).IsSelected
					? Visibility.Visible
					: Visibility.Hidden);
			}
		}

		/// <summary>
		/// Create a new ContentPresenter for the item.
		/// If a ContentPresenter already exist, that one is returned.
		/// Otherwise a new one is created and returned.
		/// </summary>
		private ContentPresenter CreateChildContentPresenter(object item) {
			if (item == null) {
				return null;
			}

			ContentPresenter cp = FindChildContentPresenter(item);
			if (cp != null) {
				// Already instanciate previously
				return cp;
			}

			// Otherwise create a new one
			cp = new ContentPresenter();

			// Data items become the presenter content directly. For a TabItem, its Content is
			// used, which matches how FindChildContentPresenter looks presenters up.
			cp.Content = (item is TabItem) ?
				(item as TabItem).Content :
				item;

			// The templates are copied when the presenter is created. Later changes to the
			// selected-content templates do not reach presenters that already exist.
			cp.ContentTemplate = SelectedContentTemplate;
			cp.ContentTemplateSelector = SelectedContentTemplateSelector;
			cp.ContentStringFormat = SelectedContentStringFormat;
			// The presenter starts collapsed. The visibility loop in UpdateSelectedItem then shows
			// or hides it.
			cp.Visibility = Visibility.Collapsed;
			cp.Tag = (item is TabItem) ?
				item :
				(ItemContainerGenerator.ContainerFromItem(item));

			_itemsHolder.Children.Add(cp);

			return cp;
		}

		/// <summary>
		/// Find the ContentPresenter for a given data.
		/// </summary>
		/// <param name="data">Is the TabItem, or is the Content of a TabItem.</param>
		/// <returns>the ContentPresenter for a given data.</returns>
		private ContentPresenter FindChildContentPresenter(object data) {
			// Matching is by reference on the content object. Two tabs sharing one content object
			// would map to the same presenter.
			if (data is TabItem) {
				data = (data as TabItem).Content;
			}

			if (data == null) {
				return null;
			}

			if (_itemsHolder == null) {
				return null;
			}

			foreach (ContentPresenter cp in _itemsHolder.Children) {
				if (cp.Content == data) {
					return cp;
				}
			}

			return null;
		}

		/// <summary>
		/// CoerceMinWidth call back
		/// </summary>
		private static object CoerceMinWidth(DependencyObject d, object value) {
			TabControl textEditor = (TabControl)d;

			double v = (double)value;

			// Clamps the value to the range 0 to TabItemMaxWidth. With the max at 200, a value of
			// 300 becomes 200 and -5 becomes 0.
			if (v > textEditor.TabItemMaxWidth) {
				return textEditor.TabItemMaxWidth;
			} else if (v > 0) {
				return v;
			} else {
				return 0.0;
			}
		}

		/// <summary>
		/// CoerceMaxWidth call back
		/// </summary>
		private static object CoerceMaxWidth(DependencyObject d, object value) {
			TabControl textEditor = (TabControl)d;

			double v = (double)value;

			// The max cannot fall below the min. With the min at 50, setting 30 gives 50. Neither
			// callback re-coerces the other property.
			if (v < textEditor.TabItemMinWidth) {
				return textEditor.TabItemMinWidth;
			} else {
				return v;
			}
		}
	}
}
