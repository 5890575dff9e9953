/*
 * Defines the icon view variants of ItemsView, which share one container style and differ only in
 * item size. The extra-large view derives its size from the render scale and recomputes it when
 * the main window reports a DPI change.
 */
using System;
using FTP.Shared;
using StackPanel = System.Windows.Controls.StackPanel;
using System.Windows;

namespace FTP.Controls
{
    public class IconsView : ItemsView
    {
        protected override object ItemContainerDefaultStyleKey
        {
            // The key uses the runtime type, so each subclass looks up its own "IconsItem"
            // resource, such as one keyed on SmallIconsView.
            get { return new System.Windows.ComponentResourceKey(this.GetType(), "IconsItem"); }
        }
        public IconsView()
        {
        }
    }

    public class SmallIconsView : IconsView
    {
        public SmallIconsView() 
        {            
            ItemWidth = 240;
            ItemHeight = 22;
        }
    }

    public class MediumIconsView : IconsView
    {
        public MediumIconsView()
        {
            ItemWidth = 84;
            ItemHeight = 84;
        }
    }

    public class LargeIconsView : IconsView
    {
        public LargeIconsView()
        {
            ItemHeight = 130;
            ItemWidth = 115;
        }
    }

    public class ExtraLargeIconsView : IconsView
    {
        public ExtraLargeIconsView()
        {
            // The weak event manager keeps the main window's event from holding this view alive.
            WeakEventManager<AeroWindow, EventArgs>.AddHandler((Application.Current.MainWindow as AeroWindow), "DpiChanged",
                new EventHandler<EventArgs>(this.ExtraLargeIconsView_DpiChanged));

            // Dividing by the render scale keeps the size fixed in device pixels; at a scale of
            // 1.25 the items are 236 by 248.
            ItemWidth = 295d / FTP.Shared.Tools.RenderScale;
            ItemHeight = 310d / FTP.Shared.Tools.RenderScale;
        }

        private void ExtraLargeIconsView_DpiChanged(object sender, System.EventArgs e)
        {
            ItemWidth = 295d / FTP.Shared.Tools.RenderScale;
            ItemHeight = 310d / FTP.Shared.Tools.RenderScale;
        }
    }
}
