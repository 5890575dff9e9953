/*
 * The contract for a cloud store holding one file. A service names itself, offers a sign-in
 * address, holds a token pair, and reads or writes the file as bytes.
 */
namespace FTP.Managers
{
    public abstract class Service
    {
        public abstract string DisplayName { get; }

        public abstract string Identifier { get; }

        public abstract string ServiceTokenUrl { get; }

        public abstract string AccessToken { get; set; }

        public abstract string AccessSecret { get; set; }

        public abstract void Connect(string token, string secret);

        public abstract void RequestToken();

        public abstract void RequestAccessToken();

        public abstract void SetFile(byte[] fileData);

        public abstract byte[] GetFile();
    }
}
