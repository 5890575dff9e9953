/*
 * Wraps a FileTransmissionManager so a test can queue a transfer, block until the manager has
 * handled it, and then inspect the recorded events. Add waits on added and WaitComplete waits on
 * complete; both are set from manager events. A pending failure sets both, so neither wait hangs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FTP.Data;
using Xunit;

namespace FTP.Tests
{
    /// <summary>Queues transfers on a FileTransmissionManager as the panes do and waits for the queue to end.</summary>
    public sealed class TransferRun
    {
        public readonly FileTransmissionManager Manager = new FileTransmissionManager();
        public readonly List<string> Events = new List<string>();
        public List<FileTransmission> Conflicts;
        /// <summary>
        /// Set only by the conflict and pending-failure events, so Add returns once one of those
        /// has been raised.
        /// </summary>
        private readonly ManualResetEventSlim added = new ManualResetEventSlim();
        private readonly ManualResetEventSlim complete = new ManualResetEventSlim();

        public TransferRun()
        {
            Manager.TransfersAdded += (s, e) =>
            {
                // Events is locked on every read and write, since manager and transfer events may
                // arrive on other threads.
                lock (Events) Events.Add("added");
                foreach (var transfer in e.Transmissions)
                    Watch(transfer);
            };
            Manager.TransfersConflicted += (s, e) => { Conflicts = e.Transmissions; added.Set(); };
            // Conflicts holds the last conflicting list and stays null if no conflict is raised.
            Manager.TransfersPendingFailed += (s, e) => { lock (Events) Events.Add("failed: " + e.Error); added.Set(); complete.Set(); };
            Manager.TransfersComplete += (s, e) => { lock (Events) Events.Add("complete"); complete.Set(); };
        }

        private void Watch(FileTransmission transfer)
        {
            transfer.TransferStarted += (s, e) => { lock (Events) Events.Add("started"); };
            transfer.DataTransferred += (s, e) => { lock (Events) Events.Add("data"); };
            transfer.TransferFinished += (s, e) => { lock (Events) Events.Add("finished"); };
            // Recurses into Children, so each nested transfer of a folder records its events too.
            transfer.Children.ForEach(Watch);
        }

        public TransferRun Add(Connector source, FSElement element, Connector destination, FSDirectory target)
        {
            Manager.AddTransfers(new List<NewTransferData> { new NewTransferData(source, element, destination, target) });
            Assert.True(added.Wait(30000), "the transfer tree was not built");
            return this;
        }

        public void WaitComplete()
        {
            // A pending failure also sets complete, so WaitComplete returning does not mean the
            // transfers succeeded; check Events for that.
            Assert.True(complete.Wait(60000), "the transfers did not complete");
            Thread.Sleep(200);
        }

        public bool Saw(string name)
        {
            lock (Events) return Events.Contains(name);
        }
    }
}
