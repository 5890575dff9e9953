/*
 * Pairs an S3 connector with an S3 client for pooled use: the given connector goes to the base
 * class, then the result of its Duplicate() replaces it and supplies Client.
 */
using System.Linq;
using Amazon.S3;

namespace FTP.Data.Connectors
{
    // ======================================================================================================================
    // CLASS: PooledS3Connection
    // ======================================================================================================================
    /// <summary>
    /// Amazon S3 connector taken from the pool.
    /// </summary>
    /// ======================================================================================================================
    public class PooledS3Connection : PooledConnection
    {
       private AmazonS3Client _client ;

       public AmazonS3Client Client
       {
           get { return _client; }
       }

        // ------------------------------------------------------------------------------------------------------------------
        public PooledS3Connection(S3Connector connector)   
            : base(connector)
        {
            // Runs after the base constructor stored the original connector; both _connector and
            // _client come from this one duplicate, so they stay matched.
            var ccon = connector.Duplicate() ;
            _connector = ccon ;
            _client = ccon.S3Client ;
        } // PooledS3Connection
    } // PooledS3Connection
}
