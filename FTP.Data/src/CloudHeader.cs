using System;

namespace FTP.Data
{
    /// <summary>
    /// An HTTP header sent with cloud uploads of files with the given extension.
    /// </summary>
    [Serializable]
    public class CloudHeader
    {
        public CloudHeader()
        {
            Extension = string.Empty;
        }

        public string Extension { get; set; }

        public CloudType Type { get; set; }

        public HttpHeader Name { get; set; }

        public string Value { get; set; }
    }
}
