/*
 * Reports use of Microsoft neural voices to a royalty registry, skipping the report while the last
 * successful one is no more than fifteen days old, and keeps the resulting state in a JSON file
 * under the user data directory. The constructor restores that file and, when no royalty type was
 * stored, takes the serial number of an accessory that is or later becomes connected. The first
 * report that is not skipped builds a registry provider from either a hardware serial number
 * (perpetual royalty) or a device identifier (subscription royalty). A change of the current
 * server rebuilds the provider for the matching environment, and each change to type, identifiers
 * or report time is written back through WritePersistentData.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.IO;
using Snap.Core.Logging;
using Snap.Core.Utilities;
using Snap.Core.WeakSubscription;
using Briteza.Device;
using Briteza.HardwareInfo;
using Briteza.Shared.RoyaltyRegistry;
using Briteza.Shared.RoyaltyRegistry.Models;

namespace Snap.Core.Services.RoyaltyRegistry;

internal sealed class RoyaltyRegistryService : IRoyaltyRegistryService
{
    private const int MicrosoftNeuralGracePeriodInDays = 30;
    private const string PersistentFileName = "RoyaltyState.json";

    private readonly IApplicationInfo _applicationInfo;
    private readonly IDevice _device;
    private readonly IFileStore _fileStore;
    private readonly IGlobalSettings _globalSettings;
    private readonly IHardwareAccessoryService? _hardwareAccessoryService;
    private readonly IHardwareInfoProvider _hardwareInfoProvider;
    private readonly ILogger _logger;
    private readonly string _microsoftSpeechVersion;
    private readonly IRoyaltyDeviceIdProvider _deviceIdProvider;
    private readonly string _royaltiesPersistentFilePath;

    /// <summary>
    /// Each path of InitializeProvider assigns one of these two and sets the other to null; both
    /// are also persisted and restored with the state file.
    /// </summary>
    private string? _deviceIdentifier;
    private string? _hardwareSerialNumber;
    /// <summary>
    /// UTC time of the last successful report; null until one succeeds, which also makes the expiry
    /// date null.
    /// </summary>
    private DateTime? _lastSuccessfulMicrosoftNeuralReport;
    private IDisposable? _powerUserServerChangedEventSubscription;
    /// <summary>
    /// Created on the first report that is not skipped and rebuilt on every server change.
    /// </summary>
    private IRoyaltyRegistryProvider? _royaltyRegistryProvider;

    public RoyaltyRegistryService(
        ILogger<RoyaltyRegistryService> logger,
        IDevice device,
        IHardwareInfoProvider hardwareInfoProvider,
        IRoyaltyDeviceIdProvider deviceIdProvider,
        IAppPaths appPaths,
        IFileStore fileStore,
        IApplicationInfo applicationInfo,
        IGlobalSettings globalSettings)
    {
        _device = device;
        _hardwareInfoProvider = hardwareInfoProvider;
        _deviceIdProvider = deviceIdProvider;
        _logger = logger;
        _fileStore = fileStore;
        _applicationInfo = applicationInfo;
        _globalSettings = globalSettings;

        _royaltiesPersistentFilePath = Path.Combine(appPaths.UserDataDir, PersistentFileName);
        // Version of the assembly that holds the speech synthesizer type, sent with each report;
        // "0.0" when no version can be read.
        _microsoftSpeechVersion = Assembly.GetAssembly(typeof(Microsoft.CognitiveServices.Speech.SpeechSynthesizer))?.GetName().Version?.ToString() ?? "0.0";
        _powerUserServerChangedEventSubscription = globalSettings.PowerUser.SafeWeakSubscribe<SnapServer>(
            nameof(PowerUserSettings.CurrentServer), OnCurrentServerChanged);

        // Has to run before the accessory check below, because that check depends on whether a
        // royalty type was restored from the file.
        ReadPersistentData();

        // If no royalty state was persisted yet, pick up the serial number of a connected hardware accessory
        if (!MicrosoftNeuralVoiceRoyaltyType.HasValue &&
            CoreIoc.Provider.TryResolve<IHardwareAccessoryService>(out _hardwareAccessoryService))
        {
            // Already connected accessories go through the same handler as later connections. If a
            // type was restored, TryResolve is never reached and _hardwareAccessoryService stays
            // null, so InitializeProvider skips its accessory branch and Dispose removes no
            // handler.
            foreach (var info in _hardwareAccessoryService.ConnectedHardwareAccessories)
            {
                OnHardwareAccessoryConnected(info);
            }

            _hardwareAccessoryService.HardwareAccessoryConnected += OnHardwareAccessoryConnected;
        }
    }

    public void Dispose()
    {
        _powerUserServerChangedEventSubscription?.Dispose();
        _powerUserServerChangedEventSubscription = null;

        if (_hardwareAccessoryService != null)
        {
            _hardwareAccessoryService.HardwareAccessoryConnected -= OnHardwareAccessoryConnected;
        }
    }

    public RoyaltyType? MicrosoftNeuralVoiceRoyaltyType { get; private set; }

    /// <summary>
    /// Thirty days after the last successful report, so a report made 10 days ago expires in 20
    /// days; null if none was recorded.
    /// </summary>
    public DateTime? MicrosoftNeuralVoiceRoyaltyExpiryDate
        => _lastSuccessfulMicrosoftNeuralReport?.AddDays(MicrosoftNeuralGracePeriodInDays);

    public async Task<bool> RegisterMicrosoftNeuralVoiceUsageAsync(string voiceModelName)
    {
        // Trigger this only if we are beyond our half-reported point (or in cases where we don't have a reported point)
        if ((MicrosoftNeuralVoiceRoyaltyExpiryDate - DateTime.UtcNow) >= TimeSpan.FromDays(MicrosoftNeuralGracePeriodInDays / 2))
        {
            return true;
        }

        if (_royaltyRegistryProvider == null)
        {
            InitializeProvider();
        }

        // InitializeProvider always assigns the provider, so it is not null here.
        var success = await _royaltyRegistryProvider!
            .ReportMicrosoftNeuralVoiceActivation(_microsoftSpeechVersion, voiceModelName)
            .ConfigureAwait(false);

        // Only a success stamps and persists the time; a failed report keeps the old time, so the
        // skip check above lets the next call try again.
        if (success)
        {
            _lastSuccessfulMicrosoftNeuralReport = DateTime.UtcNow;
            WritePersistentData();
        }

        // Report if the operation succeeded, OR if a perpetual royalty has been reported before
        return success || (MicrosoftNeuralVoiceRoyaltyType == RoyaltyType.Perpetual && _lastSuccessfulMicrosoftNeuralReport != null);
    }

    /// <summary>
    /// Chooses which identity to report with, persists it, then creates the provider for the
    /// current environment. Because &amp;&amp; binds tighter than ||, the choice is remade only
    /// when the type is null or both identifiers are null; otherwise a restored or earlier choice
    /// is reused and only the provider is rebuilt.
    /// </summary>
    private void InitializeProvider()
    {
        // Determine the royalty state if none was set up, or if neither a device ID nor a serial number is known.
        if (MicrosoftNeuralVoiceRoyaltyType == null || _deviceIdentifier == null && _hardwareSerialNumber == null)
        {
            // Force generating local device id
            MicrosoftNeuralVoiceRoyaltyType = null;

            // Order of precedence: the device's own hardware identifier, then the first connected
            // accessory's serial number, then a local device ID.
            var hardwareInfo = _hardwareInfoProvider.GetHardwareInfo();

            // First, try and determine if this is a Communicator/LiNK device
            if (hardwareInfo.IsTobiiPeltemexHardware())
            {
                _hardwareSerialNumber = hardwareInfo.HardwareIdentifier.Identifier;
                MicrosoftNeuralVoiceRoyaltyType = RoyaltyType.Perpetual;
                _deviceIdentifier = null;
            }
            else if (_hardwareAccessoryService != null)
            {
                // A missing or blank serial leaves the type null, so the fallback below replaces
                // this serial with a device ID.
                _hardwareSerialNumber = _hardwareAccessoryService.ConnectedHardwareAccessories.FirstOrDefault()?.SerialNumber;

                if (!string.IsNullOrWhiteSpace(_hardwareSerialNumber))
                {
                    MicrosoftNeuralVoiceRoyaltyType = RoyaltyType.Perpetual;
                }
                _deviceIdentifier = null;
            }

            // If we can't determine what to report, use the local device ID
            if (MicrosoftNeuralVoiceRoyaltyType == null)
            {
                // The provider's local ID is preferred, then an ID kept from earlier, then a newly
                // generated GUID.
                _deviceIdentifier = _deviceIdProvider.LocalDeviceId ?? _deviceIdentifier ?? Guid.NewGuid().ToString();
                MicrosoftNeuralVoiceRoyaltyType = RoyaltyType.Subscription;
                _hardwareSerialNumber = null;
            }

            // Write to update persistent data
            WritePersistentData();
        }

        // Map the device operating system to the registry's operating system type
        var os = _device.GetInfo().OperatingSystem == Briteza.Device.OperatingSystem.Windows ? OperatingSystemType.Windows : OperatingSystemType.Android;
        // The environment is read at every rebuild, which is how a server change reaches the new
        // provider.
        var environment = ResolveTargetEnvironment(_globalSettings);
        _royaltyRegistryProvider = new RoyaltyRegistryProvider(
            "snap",
            _applicationInfo.GetVersion().ToString(),
            os,
            _hardwareSerialNumber,
            _deviceIdentifier,
            new BritezaSharedLogger(_logger),
            environment);

        _logger.LogDebug($"Initialized targeting {environment}.");
    }

    /// <summary>
    /// Determines what <see cref="TargetEnvironment" /> is in use by the Snap instance (i.e. whether to use test
    /// endpoints).
    /// </summary>
    /// <param name="globalSettings">The <see cref="IGlobalSettings" /> instance.</param>
    /// <returns>
    /// <c>TargetEnvironment.Test</c> if the current server is not set or set to old production,
    /// otherwise <c>TargetEnvironment.Production</c>.
    /// </returns>
    public static TargetEnvironment ResolveTargetEnvironment(IGlobalSettings globalSettings)
    {
        var currentServer = globalSettings.GetCurrentSnapServer();
        return currentServer == SnapServer.None || currentServer == SnapServer.Old_Production ?
            TargetEnvironment.Test : TargetEnvironment.Production;
    }

    private void ReadPersistentData()
    {
        // A missing or unreadable file leaves all state at its defaults, so InitializeProvider
        // decides the identity on first use.
        if (!_fileStore.TryReadTextFile(_royaltiesPersistentFilePath, out var text) || text == null)
        {
            return;
        }

        // Properties absent from the JSON come back as null and are copied as such.
        var data = JsonSerializer.Deserialize<RoyaltyPersistenceData>(text)!;
        _lastSuccessfulMicrosoftNeuralReport = data.LastSuccessfulMicrosoftNeuralReport;
        MicrosoftNeuralVoiceRoyaltyType = data.MicrosoftNeuralRoyaltyType;
        _deviceIdentifier = data.DeviceIdentifier;
        _hardwareSerialNumber = data.HardwareSerialNumber;
    }

    private void WritePersistentData()
    {
        var data = new RoyaltyPersistenceData
        {
            LastSuccessfulMicrosoftNeuralReport = _lastSuccessfulMicrosoftNeuralReport,
            MicrosoftNeuralRoyaltyType = MicrosoftNeuralVoiceRoyaltyType,
            DeviceIdentifier = _deviceIdentifier,
            HardwareSerialNumber = _hardwareSerialNumber
        };

        // The royalty type is written as its enum name because of the converter on
        // RoyaltyPersistenceData.
        var text = JsonSerializer.Serialize(data);
        _fileStore.WriteFile(_royaltiesPersistentFilePath, text);
    }

    private void OnCurrentServerChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Rebuilds the provider so it targets the environment of the new server; the identity
        // choice is kept unless it is still incomplete.
        InitializeProvider();
    }

    private void OnHardwareAccessoryConnected(HardwareAccessoryInfo? hardwareAccessoryInfo)
    {
        // Acts only while no type is known and the accessory has a serial number; after setting
        // the type the handler removes itself, so later accessories do not change the stored
        // serial.
        if (MicrosoftNeuralVoiceRoyaltyType == null && hardwareAccessoryInfo?.SerialNumber != null)
        {
            _logger.LogDebug("Updating Royalty Registry state due to hardware accessory connection.");
            _hardwareSerialNumber = hardwareAccessoryInfo.SerialNumber;
            MicrosoftNeuralVoiceRoyaltyType = RoyaltyType.Perpetual;
            WritePersistentData();

            // No longer of value, kill this event binding
            _hardwareAccessoryService!.HardwareAccessoryConnected -= OnHardwareAccessoryConnected;
        }
    }
}
