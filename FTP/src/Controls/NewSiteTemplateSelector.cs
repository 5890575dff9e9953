/*
 * Picks the data template for a new-site item from the protocol on a ProtocolViewModel. Azure and
 * S3 each get their own template. Any other protocol, and any item that is not a
 * ProtocolViewModel, falls back to StandardTemplate. The three templates are settable properties
 * that must be assigned before selection, or null is returned.
 */
#region

using System.Windows;
using System.Windows.Controls;
using FTP.ViewModel.SiteManager;

#endregion

namespace FTP.Controls
{
    public class NewSiteTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StandardTemplate { get; set; }
        public DataTemplate AzureTemplate { get; set; }
        public DataTemplate S3Template { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The as-cast gives null for a null item or another type rather than throwing, so
            // those cases reach the fallback.
            var protocol = item as ProtocolViewModel;

            if (protocol == null)
            {
                return StandardTemplate;
            }

            if (protocol.Protocol.Equals(Data.Protocol.Azure))
            {
                return AzureTemplate;
            }

            if (protocol.Protocol.Equals(Data.Protocol.S3))
            {
                return S3Template;
            }

            return StandardTemplate;
        }
    }
}
