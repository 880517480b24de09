// Stand-in for the hardware licence service client (not served): it always refuses, so no
// hardware option is ever licensed through it.
using System;
using System.Threading;
using TobiiPeltemex.HardwareLicensing.DataTypes;

namespace TobiiPeltemex.HardwareLicensing.Client.NetTcp
{
    /// <summary>
    /// Client of the hardware licence service. Here the service is never installed and never
    /// running; no licensed option can be read.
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
        public LicensedOptions LicensedOptions => throw NotConnected();

        /// <summary>
        /// Throws: there is no service to ask.
        /// </summary>
        public LicensedOptions2 LicensedOptions2 => throw NotConnected();

        public void Dispose()
        {
        }

        private static InvalidOperationException NotConnected()
        {
            return new InvalidOperationException("The hardware licence service is not available.");
        }
    }
}
