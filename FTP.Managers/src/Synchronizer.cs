/*
 * Keeps the local bookmark store in step with an online copy fetched through a Service, one
 * service at a time. Sync queues a service, and StartSync, guarded by synclock and the
 * Synchronizing flag, starts a background download. GetFileCompleted merges the result into
 * LocalRepository.Instance and saves it locally, then a second background job uploads the local
 * groups. The current service and the downloaded repository live in fields shared by these steps,
 * and the queue head stays the service in progress until SaveCompleted or a failed download
 * removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Net.NetworkInformation;

namespace FTP.Managers
{
    public class Synchronizer
    {
        private static readonly object padlock = new object();
        private static readonly object synclock = new object();
        /// <summary>
        /// Online copy from the last download; null means the service returned no file.
        /// </summary>
        OnlineRepository repository;
        Service service;
        private static Synchronizer synchronizer;
        /// <summary>
        /// Pending services; index 0 is the one being synchronized, and it leaves the queue only
        /// when its run finishes or fails.
        /// </summary>
        private List<Service> _syncQueue = new List<Service>();
        bool synchronizing;
        /// <summary>
        /// Occurs when synchronization with third party has begun.
        /// </summary>
        public event EventHandler SynchronizationStarted;

        /// <summary>
        /// Occurs when synchronization with third party is complete.
        /// </summary>
        public event EventHandler Synchronized;

        /// <summary>
        /// Occurs when synchronization with third party has failed.
        /// </summary>
        public event EventHandler SynchronizationFailed;

        /// <summary>
        /// Occurs when the online repository has been retreived.
        /// </summary>
        public event EventHandler RetrievedOnlineRepository;

        public Synchronizer()
        {
            Synchronizing = false;
        }

        public static Synchronizer Instance
        {
            get
            {
                //Support multithreaded applications vs thread-safe
                lock (padlock)
                {
                    if (synchronizer == null)
                    {
                        synchronizer = new Synchronizer(); 
                    }                   
                    return synchronizer;
                }              
            }
        }

        public bool Synchronizing
        {
            get
            {
                return synchronizing;
            }
            set
            {
                synchronizing = value;
            }
        }

        public bool IsInSync
        {
            get;
            set;
        }

        /// <summary>
        /// Returns at once; the work runs on background workers and the outcome is reported through
        /// the events.
        /// </summary>
        public void Sync(Service service)
        {
            _syncQueue.Add(service);
            StartSync();
        }

        private void StartSync()
        {
            lock (synclock)
            {
                if(Synchronizing == false && _syncQueue.Count > 0)
                {
                    Synchronizing = true;
                    service = _syncQueue[0];
                    // Without a network the service stays at the head of the queue and no event
                    // fires, so it is retried when the next Sync call runs StartSync.
                    if (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        Synchronizing = false;
                        return;
                    }
                    if (SynchronizationStarted != null)
                        SynchronizationStarted(this,new EventArgs());
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new DoWorkEventHandler(GetFile);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(GetFileCompleted);
                    bw.RunWorkerAsync();
                }
            }
        }

        private void SyncNext()
        {
            // Drops the finished service; callers clear Synchronizing first, because StartSync
            // starts nothing while the flag is set.
            _syncQueue.RemoveAt(0);
            StartSync();
        }

        private void SaveCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Synchronizing = false;
            SyncNext();
            // The next queued run may already be starting when these events fire.
            if (e.Error == null)
            {
                if (Synchronized != null)
                    Synchronized(this, new EventArgs());
            }
            else if (SynchronizationFailed != null)
                SynchronizationFailed(this, new EventArgs());
        }

        /// <summary>
        /// Runs on a worker thread; an exception from serialization or SetFile reaches
        /// SaveCompleted as e.Error and raises SynchronizationFailed.
        /// </summary>
        private void StartSave(object sender, DoWorkEventArgs e)
        {
            OnlineRepository finalRepo = FinalRepository();
            var serializer = new SerializerXml<OnlineRepository>();
            finalRepo.LastSavedDate = DateTime.UtcNow;
            MemoryStream bookmarksData = serializer.SerializeObject(finalRepo);
            service.SetFile(bookmarksData.ToArray());                        
        }

        private void Save()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(StartSave);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SaveCompleted);
            bw.RunWorkerAsync();
        }

        private void GetFileCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                if (RetrievedOnlineRepository != null)
                    RetrievedOnlineRepository(this, new EventArgs());

                ContinueSyncProcess();
            }
            else
            {
                Synchronizing = false;
                SyncNext();
                if (SynchronizationFailed != null)
                    SynchronizationFailed(this, new EventArgs());
            }
        }

        private void GetFile(object sender, DoWorkEventArgs e)
        {
            //get the repository
            // With no online file, nothing fetched by an earlier sync may be merged.
            repository = null;
            // A null result means there is no online file yet; the run then only uploads the local
            // groups.
            byte[] bookmarksData = service.GetFile();
            if (bookmarksData != null)
            {
                var serializer = new SerializerXml<OnlineRepository>();
                MemoryStream stream = new MemoryStream(bookmarksData);
                repository = serializer.DeserializeObject(stream);
                stream.Close();
            }
        }

        private OnlineRepository FinalRepository()
        {
            // Leaves out the history group, so history stays local and is never uploaded.
            List<Group> groups = LocalRepository.Instance.GetGroups().Where(grp => grp != LocalRepository.Instance.HistoryGroup).ToList();
            OnlineRepository repo = new OnlineRepository();
            foreach (Group group in groups)
            {
                repo.AddGroup(group);
            }
            return repo;
        }

        private void ContinueSyncProcess()
        {
            // Nothing to merge, so the local groups are uploaded as they are.
            if (repository == null)
            {
                Save();
                return;
            }
            // IsInSync is set by callers; when it is false, online content is only merged in and
            // nothing local is removed.
            if (IsInSync)
                SyncGroups();
            else
                InitialSync();
            // Runs after the merge, which compares the earlier save stamps, and before the upload,
            // which sends the merged groups.
            LocalRepository.Instance.Save();
            Save();
        }

        /// <summary>
        /// Adds groups that are missing locally as whole groups; for groups present on both sides,
        /// each online site goes to AddSite, and no local group or site is removed.
        /// </summary>
        private void InitialSync()
        {
            List<Group> onlineRepositoryGroups = repository.Groups.Select(g => g).ToList();
            foreach(Group onlineGroup in onlineRepositoryGroups)
            {
                Group localGroup = LocalRepository.Instance.GetGroups().Where(grp => grp.Identifier.Equals(onlineGroup.Identifier)).FirstOrDefault();
                if(localGroup == null)
                {
                    LocalRepository.Instance.AddGroup(onlineGroup);
                    continue;
                }
                foreach(Site site in onlineGroup.Sites)
                {
                    LocalRepository.Instance.AddSite(site,localGroup); 
                }
            }
        }

        private void SyncGroups()
        {
            // History is excluded here, so it is never removed for being absent online.
            List<Group> localGroups = LocalRepository.Instance.GetGroups().Where(grp=>grp!= LocalRepository.Instance.HistoryGroup).ToList();
            // Negative when the local store was last saved before the online copy, and only then
            // does the online side win. Example: local 10:00 and online 10:05 give a negative
            // value, so groups missing online are removed locally, names take the online value and
            // online-only groups are added; with local at 10:10 none of this happens, and the
            // later upload overwrites the online copy.
            int lastWriteTime = DateTime.Compare(LocalRepository.Instance.LastSavedDate, repository.LastSavedDate);
            List<Tuple<Group, Group>> commonGroups = new List<Tuple<Group, Group>>();
            // Changes are gathered in lists and applied after the loops, so no collection is
            // modified while it is being enumerated.
            List<Group> localGroupsToRemove = new List<Group>();
            foreach (Group localGroup in localGroups)
            {

                Group onlineGroup = repository.GetGroups().Where(grp => grp.Identifier.Equals(localGroup.Identifier)).FirstOrDefault();
                if (onlineGroup == null)
                {
                    if (lastWriteTime < 0)
                        localGroupsToRemove.Add(localGroup);
                }
                else                                   
                {
                    if (lastWriteTime < 0 && localGroup.Name != onlineGroup.Name)
                    {
                        localGroup.Name = onlineGroup.Name;
                    }
                    commonGroups.Add(new Tuple<Group, Group>(localGroup, onlineGroup));
                }                
            }


            List<Group> onlineRepositoryGroups = repository.Groups.Select(g => g).ToList();
            List<Group> groupsToAdd = new List<Group>();
            foreach (Group onlineGroup in onlineRepositoryGroups)
            {
                // Matched against all local groups, history included.
                Group localGroup = LocalRepository.Instance.GetGroups().Where(grp => grp.Identifier.Equals(onlineGroup.Identifier)).FirstOrDefault();
                if (localGroup == null && lastWriteTime < 0)
                {
                    groupsToAdd.Add(onlineGroup);
                }
            }

            //sync sites
            foreach (Tuple<Group, Group> groupTuple in commonGroups)
            {
                // Sites are reconciled only in groups found on both sides.
                SyncSites(groupTuple.Item1, groupTuple.Item2);
            }

            //remove groups
            foreach (Group group in localGroupsToRemove)
            {
                LocalRepository.Instance.RemoveGroup(group);
            }

            //add online groups
            foreach (Group group in groupsToAdd)
            {
                LocalRepository.Instance.AddGroup(group);
              
            }
        }

        /// <summary>
        /// Applies the same rule as SyncGroups to the same timestamps: when the online copy is
        /// newer, local sites missing online are removed and online-only sites are added; otherwise
        /// the group's sites are left as they are. Sites present on both sides stay unchanged,
        /// because matching is by Identifier only.
        /// </summary>
        private void SyncSites(Group localGroup,Group onlineGroup)
        {
            int lastWriteTime = DateTime.Compare(LocalRepository.Instance.LastSavedDate, repository.LastSavedDate);
            List<Site> sitesToRemove = new List<Site>();
            foreach (Site localSite in localGroup.Sites)
            {
                Site onlineSite = onlineGroup.Sites.Where(s => s.Identifier.Equals(localSite.Identifier)).FirstOrDefault();
                if (onlineSite == null && lastWriteTime < 0)
                {
                    sitesToRemove.Add(localSite);
                }                
            }
            //sync update site
            List<Site> sitesToAdd = new List<Site>();
            foreach (Site onlineSite in onlineGroup.Sites)
            {
                Site localSite = localGroup.Sites.Where(s => s.Identifier.Equals(onlineSite.Identifier)).FirstOrDefault();
                if (localSite == null && lastWriteTime < 0)
                {
                    sitesToAdd.Add(onlineSite);                    
                }
            }
            foreach (Site site in sitesToRemove)
            {
                LocalRepository.Instance.RemoveSite(site, localGroup);                
            }
            foreach (Site site in sitesToAdd)
            {
                LocalRepository.Instance.AddSite(site, localGroup);               
            }
        }

    }
}
