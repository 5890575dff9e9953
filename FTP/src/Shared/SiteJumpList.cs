/*
 * Builds the taskbar jump list. InitJumpList attaches a new list to the running application that
 * holds only the new-tab task. LoadFavoritesSitesToJumpList later reads that attached list back,
 * clears it and refills it with the new-tab task plus one task per site in the local favorites
 * group. Each task relaunches this assembly with command-line arguments and takes its icon from a
 * resource library next to it.
 */
using FTP.Data;
using FTP.Resources.Local;
using System.Reflection;
using System.Windows;
using System.Windows.Shell;
using FTP.Managers;
using Group = FTP.Managers.Group;
using Site = FTP.Managers.Site;


namespace FTP.Shared
{
    public class SiteJumpList
    {
        /// <summary>
        ///     Load favorites sites on the jumplist menu for the Steed_WPF task bar button
        /// </summary>
        public static void LoadFavoritesSitesToJumpList()
        {
            // Reads the list attached by InitJumpList, so that method must run first. Clearing and
            // then re-adding means repeated calls replace items instead of duplicating them.
            var jumpList = JumpList.GetJumpList(Application.Current);
            jumpList.JumpItems.Clear();
            jumpList.JumpItems.Add(AddTabTask());

            Group group = LocalRepository.Instance.FavoritesGroup;

            #region Sites
            foreach (Site site in group.Sites)
            {
                var executingPath = Assembly.GetExecutingAssembly().Location;
                // Arguments take the form /OpenSite:groupId:siteId so the launched instance can
                // find the site; every site task shares the favorites group name as its custom
                // category.
                var task = new JumpTask
                {
                    Title = site.Name,
                    ApplicationPath = executingPath,
                    Arguments = "/OpenSite:" + group.Identifier + ":" + site.Identifier,
                    IconResourcePath = executingPath.Substring(0, executingPath.LastIndexOf("\\") + 1) +
                                       "\\Resources\\IconLibrary.dll"
                };

                // The icon index follows the protocol: Azure 1, FTP 2, S3 3, SFTP 4. Index 0
                // belongs to the new-tab task, and a site with any other protocol keeps the
                // default index.
                if (site.Protocol.Equals(Protocol.Azure.Identifier))
                {
                    task.IconResourceIndex = 1;
                }
                if (site.Protocol.Equals(Protocol.Ftp.Identifier))
                {
                    task.IconResourceIndex = 2;
                }
                if (site.Protocol.Equals(Protocol.S3.Identifier))
                {
                    task.IconResourceIndex = 3;
                }
                if (site.Protocol.Equals(Protocol.Sftp.Identifier))
                {
                    task.IconResourceIndex = 4;
                }

                task.CustomCategory = group.Name;
                jumpList.JumpItems.Add(task);
            }
            #endregion
            // Nothing reaches the taskbar until Apply commits the changes.
            jumpList.Apply();
        }

        /// <summary>
        ///     Initialise the Steed_WPF jumplist on taskbar.
        /// </summary>
        public static void InitJumpList()
        {
            string executingPath = Assembly.GetExecutingAssembly().Location;

            var jumpList = new JumpList();
            JumpList.SetJumpList(Application.Current, jumpList);

            // add jump items
            jumpList.JumpItems.Add(AddTabTask());

            jumpList.Apply();
        }
        /// <summary>
        /// Create a jumptask to open a tab
        /// </summary>
        /// <returns>A new jumptask</returns>
        private static JumpTask AddTabTask()
        {
            string executingPath = Assembly.GetExecutingAssembly().Location;

            return new JumpTask
            {
                Title = Strings.jumplist_newTab,
                ApplicationPath = Assembly.GetExecutingAssembly().Location,
                Arguments = "/NewTab",
                IconResourcePath = executingPath.Substring(0, executingPath.LastIndexOf("\\") + 1) +
                                   "\\Resources\\IconLibrary.dll",
                IconResourceIndex = 0
            };
        }
    }
}
