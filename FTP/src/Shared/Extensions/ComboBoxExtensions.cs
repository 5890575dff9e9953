/*
 * Sets a ComboBox's width to its widest item plus 19 by opening the drop-down through its
 * automation peer, so that item containers are generated and can be measured.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FTP.Shared.Extensions
{
    public static class ComboBoxExtensions
    {
        public static void SetWidthFromItems(this ComboBox comboBox)
        {
            double comboBoxWidth = 19;
            var peer = new ComboBoxAutomationPeer(comboBox);
            var ecp = (IExpandCollapseProvider)peer.GetPattern(PatternInterface.ExpandCollapse);
            EventHandler handler = null;
            // Hooked to both StatusChanged and DropDownOpened because either can happen last; it
            // acts only once the drop-down is open and the containers are generated, then unhooks
            // itself and collapses the list.
            handler = delegate
                {
                    if (comboBox.IsDropDownOpen && comboBox.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                    {
                        double width = 0;
                        foreach (var item in comboBox.Items)
                        {
                            var comboBoxItem = comboBox.ItemContainerGenerator.ContainerFromItem(item) as ComboBoxItem;
                            // Measuring with unlimited space gives each item's natural width; for
                            // a widest item of 120, Width becomes 139.
                            comboBoxItem.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                            if (comboBoxItem.DesiredSize.Width > width)
                                width = comboBoxItem.DesiredSize.Width;
                        }
                        comboBox.Width = comboBoxWidth + width;
                        comboBox.ItemContainerGenerator.StatusChanged -= handler;
                        comboBox.DropDownOpened -= handler;
                        ecp.Collapse();
                    }

                };
            comboBox.ItemContainerGenerator.StatusChanged += handler;
            comboBox.DropDownOpened += handler;
            ecp.Expand();
        }
    }
}
