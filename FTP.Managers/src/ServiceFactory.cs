/*
 * Maps a stored identifier to a new service instance. An unknown or null identifier gives null, so
 * callers must check. The onedrive key matches OneDriveService.Identifier.
 */
namespace FTP.Managers
{
    public static class ServiceFactory
    {
        public static Service ForIdentifier(string identifier)
        {
            switch (identifier)
            {
                case "onedrive":
                    return new OneDriveService();
                case "skydrive":
                    return new SkyDriveService();
                case "dropbox":
                    return new DropboxService();
                default:
                    return null;
            }
        }
    }
}
