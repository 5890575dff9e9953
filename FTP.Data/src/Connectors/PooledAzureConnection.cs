/*
 * Pairs an Azure connector with a blob client for pooled use: the given connector goes to the base
 * class, then the result of its Duplicate() replaces it and supplies the cached BlobClient.
 */
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;

namespace FTP.Data.Connectors
{
    // ======================================================================================================================
    // CLASS: PooledAzureConnection
    // ======================================================================================================================
    /// <summary>
    /// Azure connector handled in pool
    /// </summary>
    /// ======================================================================================================================
    public class PooledAzureConnection : PooledConnection
    {
        private CloudBlobClient _client;

        public CloudBlobClient BlobClient
        {
            get { return _client; }
        }

        // ------------------------------------------------------------------------------------------------------------------
        public PooledAzureConnection(AzureConnector connector)
            : base(connector)
        {
            // The base constructor has already run with the original connector, so this overwrites
            // _connector; taking the client from the same duplicate keeps _connector and
            // BlobClient matched.
            var ccon = connector.Duplicate() ;
            _connector = ccon ;
            _client = ccon.BlobClient ;
        } // PooledAzureConnection
    } // PooledAzureConnection
}
