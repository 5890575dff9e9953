/*
 * An icon view whose item size, 295 by 310, is divided by Tools.RenderScale and recomputed when
 * the main window raises DpiChanged. A weak event is used, so the window does not keep the view
 * alive. The main window must be an AeroWindow.
 */
namespace FTP.Controls
{
    using System;
    using System.Windows;
    using FTP.Shared;

    public class ExtraLargeIconsView : IconsView
    {

        public ExtraLargeIconsView()
        {
            WeakEventManager<AeroWindow, EventArgs>.AddHandler(Application.Current.MainWindow as AeroWindow, "DpiChanged", ExtraLargeIconsView_DpiChanged);
            // Example: a RenderScale of 1.25 gives items 236 wide and 248 high.
            ItemWidth = 295 / Tools.RenderScale;
            ItemHeight = 310 / Tools.RenderScale;
        }

        private void ExtraLargeIconsView_DpiChanged(object sender, EventArgs e)
        {
            ItemWidth = 295 / Tools.RenderScale;
            ItemHeight = 310 / Tools.RenderScale;
        }
    }
}
