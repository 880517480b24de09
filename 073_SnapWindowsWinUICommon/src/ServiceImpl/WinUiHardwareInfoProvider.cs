/*
 * Provides hardware information through a provider chosen on first use and kept for the life of
 * the instance. On Arm64 processes, the type and serial number come from the adapter service
 * client, and the adapter's hardware enum is mapped to HardwareType. On other architectures a
 * provider from NetHardwareInfoFactory is used. If creating that provider throws, a fallback
 * reports an undefined type with an empty identifier. Both nested providers cache the
 * IHardwareInfo they build.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Windows.Adapter.Client;
using Snap.Windows.Adapter.Contracts.HardwareInfo;
using Briteza.HardwareInfo;
using Briteza.HardwareInfo.Net.HardwareLicensing;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

class WinUiHardwareInfoProvider : IHardwareInfoProvider
{
    private IHardwareInfoProvider _impl;

    /// <summary>
    /// Selection happens on the first GetHardwareInfo call, not at construction.
    /// </summary>
    private IHardwareInfoProvider Impl => this._impl ??= FactoryHardwareInfoProvider();

    public IHardwareInfo GetHardwareInfo()
    {
        return this.Impl.GetHardwareInfo();
    }

    private static IHardwareInfoProvider FactoryHardwareInfoProvider()
    {
        if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
        {
            return new HardwareInfoProviderArm64();
        }

        // The logger is resolved from the global container only on the non-Arm64 path.
        var logger = CoreIoc.Provider.Resolve<ILogger<WinUiHardwareInfoProvider>>();

        try
        {
            // Messages from the factory are forwarded to this class's logger at Information level.
            return NetHardwareInfoFactory.FactoryHardwareInfoProvider(message =>
            {
                logger.LogInformation(message);
            });
        }
        catch (Exception e)
        {


            // A factory failure is logged at Information level and replaced by the fallback, so
            // GetHardwareInfo still returns a result.
            logger.LogInformation(e,
                $"Exception in NetHardwareInfoFactory.FactoryHardwareInfoProvider()");
            
            return new NoHardwareInfoProvider();
        }
    }

    /// <summary>
    /// This fallback builds one NoHardwareInfo on the first request and returns that same object
    /// afterwards.
    /// </summary>
    class NoHardwareInfoProvider : IHardwareInfoProvider
    {
        private IHardwareInfo _info;

        public IHardwareInfo GetHardwareInfo()
        {
            return this._info ??= new NoHardwareInfo();
        }

        class NoHardwareInfo : IHardwareInfo
        {
            public HardwareType HardwareType { get; } = HardwareType.Undefined;
            /// <summary>
            /// The identifier carries an empty value tagged with the ExternalTouch source.
            /// </summary>
            public HardwareIdentifier HardwareIdentifier { get; } = new HardwareIdentifier(HardwareIdentifierSource.ExternalTouch, "");
        }
    }

    class HardwareInfoProviderArm64 : IHardwareInfoProvider
    {
        /// <summary>
        /// The client is resolved when this provider is constructed, which happens on the first
        /// GetHardwareInfo call in an Arm64 process.
        /// </summary>
        private readonly IAdapterServiceClient _adapter = CoreIoc.Provider.Resolve<IAdapterServiceClient>();
        private IHardwareInfo _info;

        public IHardwareInfo GetHardwareInfo()
        {
            // Both adapter calls run only once; later calls return the cached object.
            return this._info ??= FactoryHardwareInfo();
        }

        private IHardwareInfo FactoryHardwareInfo()
        {
            var braretiaHardware = _adapter.HardwareInfo_GetHardwareType();
            var braretiaSerialNumber = _adapter.HardwareInfo_GetSerialNumber();

            
            return new HardwareInfoArm64(ToHardwareType(braretiaHardware), braretiaSerialNumber);
            
        }

        /// <summary>
        /// Fourteen listed adapter values map one-to-one onto HardwareType; any other value becomes
        /// Undefined.
        /// </summary>
        private static HardwareType ToHardwareType(AdapterHardwareType type)
        {

            switch (type)
            {
                case AdapterHardwareType.Tango:
                    return HardwareType.BritezaTango;
                case AdapterHardwareType.TangoAcdc:
                    return HardwareType.BritezaTangoAcDc;
                case AdapterHardwareType.TangoFaaGeo:
                    return HardwareType.BritezaTangoFaaGeo;
                case AdapterHardwareType.TangoFaaNet:
                    return HardwareType.BritezaTangoFaaNet;
                case AdapterHardwareType.TangoLite:
                    return HardwareType.BritezaTangoLite;
                case AdapterHardwareType.TangoWaves:
                    return HardwareType.BritezaTangoWaves;
                case AdapterHardwareType.TangoWavesFaaGeo:
                    return HardwareType.BritezaTangoWavesFaaGeo;
                case AdapterHardwareType.TangoWavesFaaNet:
                    return HardwareType.BritezaTangoWavesFaaNet;
                case AdapterHardwareType.TangoWFG:
                    return HardwareType.BritezaTangoWFG;
                case AdapterHardwareType.TangoWFGLite:
                    return HardwareType.BritezaTangoWFGLite;
                case AdapterHardwareType.TangoWFN:
                    return HardwareType.BritezaTangoWFN;
                case AdapterHardwareType.TangoWFNLite:
                    return HardwareType.BritezaTangoWFNLite;
                case AdapterHardwareType.TangoWLGA:
                    return HardwareType.BritezaTangoWLGA;
                case AdapterHardwareType.TangoWLGALite:
                    return HardwareType.BritezaTangoWLGALite;
                default:
                    return HardwareType.Undefined;
            }
        }

        class HardwareInfoArm64 : IHardwareInfo
        {
            public HardwareInfoArm64(HardwareType type, string serialNumber)
            {
                this.HardwareType = type;
                // The adapter's serial number is tagged with the WmiMobo identifier source.
                this.HardwareIdentifier = new HardwareIdentifier(HardwareIdentifierSource.WmiMobo, serialNumber);
            }

            public HardwareType HardwareType { get; }
            public HardwareIdentifier HardwareIdentifier { get; }
        }
    }
}
