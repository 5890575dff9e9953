using System;

namespace FTP.Data
{
    /// <summary>
    /// A connection lent by a connector's pool; it is handed back through ReleasePooledConnection.
    /// </summary>
    public abstract class PooledConnection
    {
        protected Connector _connector;

        protected PooledConnection(Connector connector)
        {
            _connector = connector;
            Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }

        public bool IsInUse { get; set; }

        public Connector Connector
        {
            get { return _connector; }
            protected set { _connector = value; }
        }
    }
}
