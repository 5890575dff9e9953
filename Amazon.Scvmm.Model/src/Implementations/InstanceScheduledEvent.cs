/*
 * Wraps an EC2 SDK instance status event as an IInstanceScheduledEvent, copying its code,
 * description and time window once at construction and converting both times through
 * CallHelper.SDKDateTimeToOffset. Both Equals overloads turn null into false and then defer to
 * CompareWith, which compares all four values. GetHashCode mixes the same four values, so events
 * equal under CompareWith also hash alike.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// See <see cref="Amazon.Scvmm.Model.Interfaces.IInstanceScheduledEvent"/> for more information
    /// </summary>
    public class InstanceScheduledEvent : Interfaces.IInstanceScheduledEvent
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceScheduledEvent"/> class.
        /// </summary>
        /// <param name="sdkEvent">The SDK event.</param>
        /// <exception cref="System.ArgumentNullException">sdkEvent</exception>
        public InstanceScheduledEvent(EC2.Model.InstanceStatusEvent sdkEvent)
        {
            if (sdkEvent == null)
            {
                throw new ArgumentNullException("sdkEvent");
            }
            EventCode = sdkEvent.Code;
            Description = sdkEvent.Description;
            NotBefore = CallHelper.SDKDateTimeToOffset(sdkEvent.NotBefore);
            NotAfter = CallHelper.SDKDateTimeToOffset(sdkEvent.NotAfter);
        }
        #endregion

        #region IInstanceScheduledEvent Members

        /// <inheritdoc />
        public EC2.EventCode EventCode { get; private set; }

        /// <inheritdoc />
        public string Description { get; private set; }

        /// <inheritdoc />
        public DateTimeOffset NotBefore { get; private set; }

        /// <inheritdoc />
        public DateTimeOffset NotAfter { get; private set; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // The cast accepts any IInstanceScheduledEvent implementation, not only this class;
            // objects of other types become null here and compare unequal.
            Interfaces.IInstanceScheduledEvent e = obj as Interfaces.IInstanceScheduledEvent;
            if (e == null)
            {
                return false;
            }
            return CompareWith(e);
        }

        /// <inheritdoc />
        public bool Equals(Interfaces.IInstanceScheduledEvent other)
        {
            if (other == null)
            {
                return false;
            }
            return CompareWith(other);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Compares the specified scheduled event.
        /// </summary>
        /// <param name="other">The other scheduled event.</param>
        /// <returns></returns>
        private bool CompareWith(Interfaces.IInstanceScheduledEvent other)
        {
            // Description uses string value equality; all four values must match for the events to
            // count as equal.
            return other.Description == Description &&
                   other.EventCode == EventCode &&
                   other.NotAfter == NotAfter &&
                   other.NotBefore == NotBefore;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply-and-add wrap around instead of throwing
            // OverflowException when the project is built with overflow checking.
            unchecked
            {
                var result = 23;
                // A null Description or EventCode adds nothing to the hash instead of throwing, so
                // events without them can still be hashed.
                if (Description != null)
                {
                    result = (result * 31) + Description.GetHashCode();
                }
                if (EventCode != null)
                {
                    result = (result * 31) + EventCode.GetHashCode();
                }
                // Example: with Description and EventCode both null, result stays 23, becomes 713
                // plus the NotAfter hash here, then that sum times 31 plus the NotBefore hash.
                result = (result * 31) + NotAfter.GetHashCode();
                result = (result * 31) + NotBefore.GetHashCode();
                return result;
            }
        }

        #endregion
    }
}
