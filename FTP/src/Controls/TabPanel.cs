/*
 * Gives every tab one shared width: the available width split evenly, clamped to the owning
 * TabControl's limits, or 50 and 200 without one. MeasureOverride stores that width and the
 * visible count in _tabWidth and MaxVisibleItems. ArrangeOverride only reads them, so it relies on
 * a measure pass coming first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FTP.Controls
{
    /// <summary>
    /// Lays the tabs of a TabControl out in one row, each between its TabItemMinWidth and
    /// TabItemMaxWidth; the tabs that don't fit are hidden, and MaxVisibleItems tells how many fit.
    /// </summary>
    public class TabPanel : Panel
    {
        private double _tabWidth;

        public event EventHandler<EventArgs> UpdatedNumberOfVisibleItem;

        public int MaxVisibleItems { get; private set; }

        protected override Size MeasureOverride(Size availableSize)
        {
            var tabControl = ItemsControl.GetItemsOwner(this) as TabControl;
            double min = tabControl != null ? tabControl.TabItemMinWidth : 50.0;
            double max = tabControl != null ? tabControl.TabItemMaxWidth : 200.0;
            int count = InternalChildren.Count;
            double width = double.IsInfinity(availableSize.Width) ? max * count : availableSize.Width;

            // With min 50, max 200 and a width of 500, 4 tabs get 125 each; 12 tabs give 41.7,
            // which is raised to 50, so 10 fit and 2 are hidden.
            _tabWidth = count == 0 ? max : Math.Max(min, Math.Min(max, width / count));
            // At least one tab counts as visible, even with no tabs or a width below min.
            int visible = Math.Max(1, Math.Min(count, (int)(width / _tabWidth)));
            if (visible != MaxVisibleItems)
            {
                MaxVisibleItems = visible;
                // Raised only when the count changes, during measure.
                if (UpdatedNumberOfVisibleItem != null)
                {
                    UpdatedNumberOfVisibleItem(this, EventArgs.Empty);
                }
            }

            double height = 0;
            for (int i = 0; i < count; i++)
            {
                // Hidden tabs are measured at width 0 and later arranged into an empty rect, so
                // they take no space.
                InternalChildren[i].Measure(new Size(i < MaxVisibleItems ? _tabWidth : 0, availableSize.Height));
                height = Math.Max(height, InternalChildren[i].DesiredSize.Height);
            }
            return new Size(Math.Min(width, _tabWidth * Math.Min(count, MaxVisibleItems)), height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                InternalChildren[i].Arrange(i < MaxVisibleItems ? new Rect(i * _tabWidth, 0, _tabWidth, finalSize.Height) : new Rect());
            }
            return finalSize;
        }
    }
}
