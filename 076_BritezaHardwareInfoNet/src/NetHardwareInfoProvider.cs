/*
 * Reads the machine's product identifying number from the Win32_ComputerSystemProduct WMI class
 * once, at construction. It wraps that number as a desktop hardware record whose identifier comes
 * from the serial number, and every later GetHardwareInfo call returns that same cached record.
 */
using System;
using System.Management;

namespace Briteza.HardwareInfo.Net;

/// <summary>
///     .NET Managed implementation of Hardware Info Provider for Windows uses WMI to query CsProduct identifiers
/// </summary>
public class NetHardwareInfoProvider : IHardwareInfoProvider
{
    private readonly IHardwareInfo _info;
    private readonly Action<string> _logger;

    public NetHardwareInfoProvider(Action<string> logger)
    {
        _logger = logger;
        // The WMI query runs here, once, and _logger must already be set because the helper
        // receives it.
        _info = FactoryWmiHardwareInfo();
    }

    /// <summary>
    ///     Return the hardware info
    /// </summary>
    /// <returns>The Hardware Info for this device</returns>
    public IHardwareInfo GetHardwareInfo()
    {
        return _info;
    }

    private IHardwareInfo FactoryWmiHardwareInfo()
    {
        var helper = new WmiHelper(_logger);
        // The hardware type is fixed as Desktop whatever the machine is.
        return new WmiHardwareInfo(HardwareType.Desktop, helper.SerialNumber);
    }

    private class WmiHardwareInfo : IHardwareInfo
    {
        public WmiHardwareInfo(HardwareType hardwareType, string serialNumber)
        {
            HardwareType = hardwareType;
            HardwareIdentifier = new HardwareIdentifier(HardwareIdentifierSource.SerialNumber, serialNumber);
        }

        public HardwareType HardwareType { get; }
        public HardwareIdentifier HardwareIdentifier { get; }
    }

    private class WmiHelper
    {
        private readonly Action<string> _logger;

        public WmiHelper(Action<string> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Each read of this property runs a new WMI query.
        /// </summary>
        public string SerialNumber => GetWmiCsProductValue("IdentifyingNumber");

        private string GetWmiCsProductValue(string name)
        {
            using var cs = new ManagementObjectSearcher(new SelectQuery("Win32_ComputerSystemProduct"));

            // The first instance with a non-empty value wins; an instance whose property read or
            // ToString throws is logged and skipped.
            foreach (var baseObject in cs.Get())
                try
                {
                    var value = baseObject[name].ToString();
                    if (!string.IsNullOrEmpty(value)) return value;
                }
                catch (Exception e)
                {
                    _logger?.Invoke($"Unable to access Win32_ComputerSystemProduct value {name}: exception: {e}");
                }

            // Returned when no instance gave a usable value, so the identifier can be empty.
            return string.Empty;
        }
    }
}
