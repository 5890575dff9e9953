using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Tools.Utilities.Logging;
using GalaSoft.MvvmLight;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// A class that represents the attachment of an Ebs volume to an instance.
    /// </summary>
    public class VolumeAttachment : ObservableObject, IVolumeAttachment
    {
        private ILogger _log;
        private IEC2Region _region;
        private bool _deleteOnTermination;
        private VolumeAttachmentState _attachmentState;
        private Lazy<IEC2Instance> _instance;
        private Lazy<IEbsVolume> _volume;
        private string _instanceId;
        private string _volumeId;

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeAttachment"/> class.
        /// </summary>
        /// <param name="log">a <see cref="ILogger"/>implementation.</param>
        /// <param name="region">The region in which we're located.</param>
        /// <param name="attachment">The model object referencing the attachment.</param>
        public VolumeAttachment(ILogger log, IEC2Region region, Amazon.EC2.Model.VolumeAttachment attachment)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            if (region == null)
            {
                throw new ArgumentNullException("region");
            }

            if (attachment == null)
            {
                throw new ArgumentNullException("attachment");
            }

            this._log = log;
            this._region = region;

            // AttachTime is fixed at construction. UpdateWith does not change it, even if a later
            // attachment has a different time.
            this.AttachTime = CallHelper.SDKDateTimeToOffset(attachment.AttachTime);
            this._volumeId = attachment.VolumeId;
            this._instanceId = attachment.InstanceId;
            // The instance is looked up only on first access to Instance. Wait blocks the calling
            // thread until the lookup finishes. If this runs on a UI thread where the async call
            // needs that same thread to continue, it deadlocks.
            this._instance = new Lazy<IEC2Instance>(() =>
                {
                    try
                    {
                        var fetchInstancesTask = this._region.EC2InstanceOperations.GetEC2InstanceAsync(
                            this._instanceId, 
                            CancellationToken.None);
                        fetchInstancesTask.Wait();
                        return fetchInstancesTask.Result;
                    }
                    catch (AggregateException ae)
                    {
                        // An Ec2AddInException inside the aggregate is treated as "instance not
                        // found". It is logged at debug level, and the lazy value becomes null.
                        var e = ae.InnerException as Ec2AddInException;
                        if (e != null)
                        {
                            this._log.Debug(
                                string.Format(
                                    "Volume {0} tried to fetch instance {1}, did not find it.",
                                    this._volumeId,
                                    this._instanceId),
                                e);
                        }
                        else
                        {
                            this._log.Error(
                                string.Format(
                                    "Volume {0} tried to fetch instance {1} and failed.",
                                    this._volumeId,
                                    this._instanceId),
                                ae);
                            // Any other failure is rethrown. Lazy caches the exception, so every
                            // later read of Instance throws it again without a new lookup.
                            throw ae;
                        }
                    }

                    return null;
                });
            // The volume lookup is deferred and blocking in the same way as the instance lookup.
            // An empty result is cached as null, so the volume is not looked up again.
            this._volume = new Lazy<IEbsVolume>(() =>
                {
                    var volumeIdList = new List<string>(1) { this._volumeId };
                    var fetchVolumsTask = this._region.EbsVolumeOperations.GetEbsVolumesAsync(
                            volumeIdList,
                            CancellationToken.None);
                    fetchVolumsTask.Wait();
                    var volume = fetchVolumsTask.Result.FirstOrDefault(v => true);  // FirstOrDefault - there should only be one.
                    if (volume == null)
                    {
                        this._log.Warn(
                            string.Format("Could not find the volume {0}.", attachment.VolumeId));
                    }

                    return volume;
                });

            // This runs last, so the observable properties get their first values after all fields
            // are set. The Set calls can raise PropertyChanged during construction.
            this.UpdateWith(attachment);
        }

        /// <summary>
        /// Updates the object state with the underlying EC2 model object.
        /// </summary>
        /// <param name="attachment">The underlying attachment to update with.</param>
        internal void UpdateWith(Amazon.EC2.Model.VolumeAttachment attachment)
        {
            if (attachment == null)
            {
                throw new ArgumentNullException("attachment");
            }

            // Device is assigned directly without change notification, while DeleteOnTermination
            // and State raise PropertyChanged only when their values change.
            this.DeleteOnTermination = attachment.DeleteOnTermination;
            this.Device = attachment.Device;
            this.State = attachment.State;
        }

        /// <summary>
        /// Gets the time the attachment was attempted.
        /// </summary>
        /// <value>A <see cref="DateTimeOffset"/> for the attachment time.</value>
        public DateTimeOffset AttachTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="IEbsVolume"/> should be deleted with its attached 
        /// <see cref="IEC2Instance"/>.
        /// </summary>
        /// <value><code>true</code> if should delete volume with instance; otherwise, <code>false</code>.</value>
        public bool DeleteOnTermination
        {
            get
            {
                return this._deleteOnTermination;
            }

            set
            {
                this.Set(() => this.DeleteOnTermination, ref this._deleteOnTermination, value);
            }
        }

        /// <summary>
        /// Gets the underlying device name.
        /// </summary>
        /// <value>The name of the device.</value>
        public string Device
        {
            get;
            private set; 
        }

        /// <summary>
        /// Gets or sets the current state of the attachment.
        /// </summary>
        /// <value>The <see cref="VolumeAttachmentState"/>.</value>
        public VolumeAttachmentState State
        {
            get
            {
                return this._attachmentState;
            }

            set
            {
                this.Set(() => this.State, ref this._attachmentState, value);
            }
        }

        /// <summary>
        /// Gets the instance the volume is attached to.
        /// </summary>
        /// <value>The instance.</value>
        public IEC2Instance Instance
        {
            get
            {
                return this._instance.Value;
            }
        }

        /// <summary>
        /// Gets the volume that is attached to the instance.
        /// </summary>
        /// <value>The volume.</value>
        public IEbsVolume Volume
        {
            get
            {
                return this._volume.Value;
            }
        }
    }
}
