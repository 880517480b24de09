/*
 * Works out the hardware type and a serial-number identifier for the current machine by trying
 * three providers in a fixed order. The factory first tries a provider backed by a licensing
 * service client, which needs the service to be installed, connectable within ten seconds and able
 * to answer a version query. Next it tries a provider that classifies OEM devices from WMI product
 * data, with registry and file checks for one device family. Both of these signal that they cannot
 * be used by throwing NotSupportedException, and the factory then moves on;
 * NetHardwareInfoProvider is the last fallback. The first two providers build their result once in
 * the constructor and hand back that same object on every GetHardwareInfo call.
 */
using System;
using Briteza.HardwareInfo;
using ZalreRia.HardwareLicensing.Client.NetTcp;
using ZalreRia.HardwareLicensing.DataTypes;

namespace Briteza.HardwareInfo.Net.HardwareLicensing
{
    /// <summary>
    /// Immutable pair of a hardware type and its identifier, both fixed by the constructor.
    /// </summary>
    internal class NetHardwareInfo : IHardwareInfo
    {
        public NetHardwareInfo(HardwareType hardwareType, HardwareIdentifier hardwareIdentifier)
        {
            HardwareType = hardwareType;
            HardwareIdentifier = hardwareIdentifier;
        }

        public HardwareType HardwareType { get; }

        public HardwareIdentifier HardwareIdentifier { get; }
    }

    public static class NetHardwareInfoFactory
    {
        /// <summary>
        /// Returns the provider from the first constructor that succeeds. Only
        /// NotSupportedException is caught, so any other exception from the first two constructors
        /// propagates out of this method. The logger may be null because every call goes through
        /// ?.Invoke.
        /// </summary>
        public static IHardwareInfoProvider FactoryHardwareInfoProvider(Action<string> logger)
        {
            IHardwareInfoProvider provider = null;

            try
            {
                provider = new NetHardwareLicensingHardwareInfoProvider(logger);
            }
            catch (NotSupportedException nseException)
            {
                logger?.Invoke("Got NotSupportedException from NetHardwareLicensingHardwareInfoProvider, message=" +
                               nseException.Message);
            }

            // Provider is still null here only when the service-backed constructor threw
            // NotSupportedException.
            if (provider == null)
            {
                try
                {
                    provider = new NetHardwareLicensingLegacyHardwareInfo(logger);
                }
                catch (NotSupportedException nseException)
                {
                    logger?.Invoke(
                        "Got NotSupportedException from NetHardwareLicensingLegacyHardwareInfo, message=" +
                        nseException.Message);
                }
            }

            // The last fallback is not wrapped in try, so an exception from it reaches the caller;
            // when it succeeds the method never returns null.
            if (provider == null)
            {
                provider = new NetHardwareInfoProvider(logger);
                logger?.Invoke("returning NetHardwareInfoProvider");
            }

            return provider;
        }
    }

    /// <summary>
    /// Reads the device type and product serial number from the licensing service once, at
    /// construction, and fails with NotSupportedException when the service cannot be used.
    /// </summary>
    public class NetHardwareLicensingHardwareInfoProvider : IHardwareInfoProvider
    {
        private readonly IHardwareInfo _info;

        public NetHardwareLicensingHardwareInfoProvider(Action<string> logger)
        {
            // The client is disposed when the using block ends, so every value needed later is
            // read inside it and stored in _info.
            using (var client = new LicensingServiceClient())
            {
                if (!client.ServiceIsInstalled)
                {
                    throw new NotSupportedException("hardware license service not installed");
                }

                // The connection attempt is cancelled after ten seconds; any state other than
                // Connectable rejects this provider.
                var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(10));
                var state = client.TryConnect(cts.Token);

                if (state != ZalreRia.HardwareLicensing.Client.LicensingServiceState.Connectable)
                {
                    throw new NotSupportedException("hardware license service not connectable");
                }

                try
                {
                    // The value is discarded; the read only acts as a probe, and
                    // ActionNotSupportedException turns into NotSupportedException so the factory
                    // tries the next provider.
                    var version = client.ServiceVersion;
                }
                catch (System.ServiceModel.ActionNotSupportedException)
                {
                    //client doesn't support ServiceVersion
                    throw new NotSupportedException("hardware license service v2 not installed");
                }

                logger?.Invoke($"client.DeviceType: {client.DeviceType.ToString()}");
                logger?.Invoke($"client.ProductSerialNumber: {client.ProductSerialNumber}");
                _info = new NetHardwareInfo(ToHardwareType(client.DeviceType),
                    new HardwareIdentifier(
                        HardwareIdentifierSource.SerialNumber, client.ProductSerialNumber));
            }
        }

        public IHardwareInfo GetHardwareInfo()
        {
            return _info;
        }

        /// <summary>
        /// Tem1_2 and TemTabletOnly both map to TdEmSurfacePro6, Tm2 maps to TdTw7, and Unknown or
        /// any value not listed gives HardwareType.Unknown.
        /// </summary>
        private static HardwareType ToHardwareType(DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.Tdi1_2:
                    return HardwareType.TdI12;
                case DeviceType.Tdi1_5:
                    return HardwareType.TdI15;
                case DeviceType.Tdh1_0:
                    return HardwareType.TdH10;
                case DeviceType.Tdg1_0:
                    return HardwareType.TdG10;
                case DeviceType.Tdg1_5:
                    return HardwareType.TdG15;
                case DeviceType.Tm2:
                    return HardwareType.TdTw7;
                case DeviceType.Tdg1_3:
                    return HardwareType.TdG13;
                case DeviceType.Tdg1_6:
                    return HardwareType.TdG16;
                case DeviceType.Indi7:
                    return HardwareType.TdIndi7;
                case DeviceType.Indi10:
                    return HardwareType.TdIndi10;
                case DeviceType.Tem1_2:
                case DeviceType.TemTabletOnly:
                    return HardwareType.TdEmSurfacePro6;
                case DeviceType.Tis1_2:
                    return HardwareType.TisI12;
                case DeviceType.Tis1_5:
                    return HardwareType.TisI15;
                case DeviceType.Generic:
                    return HardwareType.TdOem;
                case DeviceType.Unknown:
                default:
                    return HardwareType.Unknown;
            }
        }
    }

    /// <summary>
    /// Classifies the machine from WMI product data and accepts it only when the resulting type is
    /// not Unknown.
    /// </summary>
    public class NetHardwareLicensingLegacyHardwareInfo : IHardwareInfoProvider
    {
        private readonly IHardwareInfo _info;

        public NetHardwareLicensingLegacyHardwareInfo(Action<string> logger)
        {
            var helper = new OemHardwareHelper();

            // a NotSupportedException means the OEM device could not be verified, the constructor will
            // exit, and the caller will go on to test other options.
            if (!helper.IsOemDevice())
            {
                logger?.Invoke("OemHardwareHelper IsOemDevice returns false");
                throw new NotSupportedException();
            }

            // HardwareType and SerialNumber are computed properties, so each access here queries
            // WMI again instead of reusing the result from IsOemDevice.
            _info = new NetHardwareInfo(helper.HardwareType,
                          new HardwareIdentifier(
                          HardwareIdentifierSource.SerialNumber, helper.SerialNumber));
        }
        
        public IHardwareInfo GetHardwareInfo()
        {
            return _info;
        }

        /// <summary>
        /// Caches nothing: each property access or method call repeats its WMI queries and, for
        /// TEM12 serials, the registry and file checks.
        /// </summary>
        private class OemHardwareHelper
        {
            public string SerialNumber => GetDeviceSerialNumber();
            public HardwareType HardwareType => GetDeviceType();

            private string Model => GetWmiCsProductValue("Name");

            public bool IsOemDevice()
            {
                return (GetDeviceType() != HardwareType.Unknown);
            }

            private string GetDeviceSerialNumber()
            {
                return TransformOemSerialNumber(GetWmiCsProductValue("IdentifyingNumber"));
            }

            /// <summary>
            /// Requires T or R, four uppercase letters or digits, a hyphen and twelve digits, 18
            /// characters in all; for example "TDI12-000000000001" matches and "TDI12-1" does not.
            /// </summary>
            private bool IsValidTdSerialNumber(string sn)
            {
                System.Text.RegularExpressions.Regex pattern =
                    new System.Text.RegularExpressions.Regex(@"^[TR]{1}[A-Z0-9]{4}-[0-9]{12}$");

                if (!string.IsNullOrEmpty(sn) && pattern.IsMatch(sn))
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Reads the transformed serial number and the model, then classifies only serials that
            /// pass the pattern, using their first five characters; anything else stays Unknown.
            /// </summary>
            private HardwareType GetDeviceType()
            {
                string sn = SerialNumber;
                string model = Model;
                HardwareType hw = HardwareType.Unknown;

                if (IsValidTdSerialNumber(sn))
                {
                    // The pattern check guarantees at least 18 characters, so taking the first
                    // five cannot throw.
                    string prodcode = sn.Substring(0, 5);

                    // A prefix not listed leaves hw Unknown; TEM12 is handled below and never in
                    // this switch.
                    switch (prodcode)
                    {
                        case "TDI12":
                            hw = HardwareType.TdI12;
                            break;
                        case "TDI15":
                            hw = HardwareType.TdI15;
                            break;
                        case "TDH10":
                            hw = HardwareType.TdH10;
                            break;
                        case "TDG10":
                            hw = HardwareType.TdG10;
                            break;
                        case "TDTW7":
                            hw = HardwareType.TdTw7;
                            break;
                        case "TDG13":
                            hw = HardwareType.TdG13;
                            break;
                        case "TDG16":
                            hw = HardwareType.TdG16;
                            break;
                        case "TIS12":
                            hw = HardwareType.TisI12;
                            break;
                        case "TIS15":
                            hw = HardwareType.TisI15;
                            break;
                    }

                    // a SurfacePro serial number alone does not prove this is one of our own devices and must NOT be
                    // used for licensing features. If the serial number suggests our SurfacePro hardware, look for other
                    // info that confirms it is not just some random SurfacePro.
                    if (prodcode == "TEM12")
                    {
                        // device serial number will exist in registry, look for device serial number there
                        if (GetBritezaDeviceKeyValue("Serial Number") == sn
                          || System.IO.File.Exists(@"C:\Recovery\OEM\ZalreRia_Default.pow")
                           )
                        {
                            // The model must be exactly "Surface Pro" after trimming, or contain
                            // "Surface Pro 6" or "Surface Pro 7"; otherwise hw stays Unknown even
                            // when the registry or file check passed.
                            if ((model.Trim() == "Surface Pro") || (model.Contains("Surface Pro 6")) || (model.Contains("Surface Pro 7")))
                            {
                                hw = HardwareType.TdEmSurfacePro6;
                            }

                        }
                    }
                }

                return hw;
            }

            private string TransformOemSerialNumber(string sn)
            {
                // serial numbers on SurfacePro may lack the TEM prefix
                if (Model.Contains("Surface Pro") && sn.Length == 12)
                {
                    // With model "Surface Pro 7" and WMI serial "012345678901", this yields
                    // "TEM12-012345678901", which matches the pattern and takes the TEM12 branch.
                    // An empty serial has length 0 and is returned unchanged.
                    return "TEM12-" + sn;
                }
                
                return sn;
            }

            /// <summary>
            /// Queries Win32_ComputerSystemProduct and returns the first non-empty value of the
            /// named property. Any exception, including the one from calling ToString on a null
            /// property value, ends the loop, writes a console message and returns an empty string.
            /// </summary>
            private string GetWmiCsProductValue(string name)
            {
                try
                {
                    using (System.Management.ManagementObjectSearcher mbs = new System.Management.ManagementObjectSearcher(new System.Management.SelectQuery("Win32_ComputerSystemProduct")))
                    {
                        foreach (System.Management.ManagementBaseObject o in mbs.Get())
                        {
                            string res = o[name].ToString();
                            if (!string.IsNullOrEmpty(res))
                            {
                                return res;
                            }
                        }
                    }
                }
                catch
                {
                    Console.WriteLine("Unable to access Win32_ComputerSystemProduct value {0}", name);
                }

                // An empty string here makes the serial fail the pattern, so the device type stays
                // Unknown.
                return string.Empty;
            }

            /// <summary>
            /// Opens SOFTWARE\ZalreRia\Device read-only and returns the named value trimmed, or an
            /// empty string when the key or value is absent or reading fails.
            /// </summary>
            private string GetBritezaDeviceKeyValue(string name)
            {
                // look for the device info stored in the 32-bit view of the local machine registry
                try
                {
                    Microsoft.Win32.RegistryKey skey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);

                    if (skey is not null)
                    {
                        Microsoft.Win32.RegistryKey key = skey.OpenSubKey(@"SOFTWARE\ZalreRia\Device", false);

                        if (key is not null)
                        {
                            // The value is fetched a second time on the next line for conversion;
                            // the keys are closed only on this success path.
                            if (key.GetValue(name) is not null)
                            {
                                string ret = key.GetValue(name).ToString().Trim();
                                key.Close();
                                skey.Close();
                                return ret;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unable to read device key value {0} :: {1}", name, e.Message);
                }

                return string.Empty;
            }
        }
    }
}
