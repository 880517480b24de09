// Stand-in for the hardware licence service client (not served): it always refuses, so no device
// licence is ever read from it.
using System;
using System.Threading;
using ZalreRia.HardwareLicensing.DataTypes;

namespace ZalreRia.HardwareLicensing.Client.NetTcp
{
    /// <summary>
    /// Client of the hardware licence service. Here the service is never installed and never
    /// connectable; the device data cannot be read.
    /// </summary>
    public sealed class LicensingServiceClient : IDisposable
    {
        /// <summary>
        /// Always false: no licence service is present.
        /// </summary>
        public bool ServiceIsInstalled => false;

        /// <summary>
        /// Always <see cref="LicensingServiceState.NotConnectable" />.
        /// </summary>
        public LicensingServiceState TryConnect(CancellationToken cancellationToken)
        {
            return LicensingServiceState.NotConnectable;
        }

        /// <summary>
        /// Throws: there is no service to ask.
        /// </summary>
        public string ServiceVersion => throw NotConnected();

        /// <summary>
        /// Throws: there is no service to ask.
        /// </summary>
        public DeviceType DeviceType => throw NotConnected();

        /// <summary>
        /// Throws: there is no service to ask.
        /// </summary>
        public string ProductSerialNumber => throw NotConnected();

        public void Dispose()
        {
        }

        private static InvalidOperationException NotConnected()
        {
            return new InvalidOperationException("The hardware licence service is not available.");
        }
    }
}
