/*
 * Declares a scanner that exposes found devices as a read-only observable collection, with Start
 * and Stop calls, plus the reasons a connection can fail.
 */
using System.Collections.ObjectModel;
namespace Briteza.AccessIt
{
    public interface IAccessItDeviceScanner
    {
        ReadOnlyObservableCollection<IAccessItDevice> Devices { get; }
        void Start();
        void Stop();
    }

    public enum ConnectionFailureReason
    {
        ConnectionTimeout,
        RequiredServiceMissing,
        CommunicationCharacteristicMisingOrUnavailable,
        CommunicationCharacteristicConfigurationFailed
    }
}
