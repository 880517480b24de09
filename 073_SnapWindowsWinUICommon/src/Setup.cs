/*
 * Bootstraps the WinUI app on top of MvvmCross's setup pipeline. InitializeSingleton creates the
 * one Setup instance, and Initialize then runs MvvmCross's primary and secondary phases, seals
 * CoreIoc registration and traces how long each step took. During those phases the overrides
 * supply the application, view dispatcher, view naming, views container and logging. InitializeIoC
 * brings up CoreIoc before the base container, InitializeFirstChance fills CoreIoc with the window
 * and platform services, and InitializeLastChance wires bindings and value converters. The view
 * dispatcher is published into CoreIoc once under several dispatcher interfaces, and a flag makes
 * repeated calls no-ops.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MvvmCross.Base;
using MvvmCross.Binding.Binders;
using MvvmCross.Binding.ValueConverters;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.WinUi.Binding;
using MvvmCross.UI;
using MvvmCross.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Snap.Windows.Adapter.Client;
using Snap.Core;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Services.RoyaltyRegistry;
using Snap.Core.Tts;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Printing;
using Snap.Core.ViewModels.Utilities;
using Snap.Core.Locale;
using Snap.Windows.Adapter.Contracts;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.EyeTracking;
using Snap.Windows.WinUI.Common.GibbonGaze;
using Snap.Windows.WinUI.Common.Locale;
using Snap.Windows.WinUI.Common.MixPanel;
using Snap.Windows.WinUI.Common.Printing;
using Snap.Windows.WinUI.Common.ServiceImpl;
using Snap.Windows.WinUI.Common.Utilities;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.AudioOutputDevices;
using Briteza.Device;
using Briteza.Device.Battery;
using Briteza.Device.Net;
using Briteza.Device.Net.Battery;
using Briteza.HardwareInfo;
using Briteza.AccessIt;
using Briteza.MediaFramework;
using Briteza.MediaFramework.WindowsCommon;
using Briteza.Prediction.SwiftKey;
using Briteza.Tts;
using Briteza.Tts.Welderia;
using Briteza.Tts.TheVoiceKeeper;
using Briteza.Tts.Nuance;
using Briteza.Tts.Uwp;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Net.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities;
using Snap.Core.MixPanel;
using Briteza.Prediction;

namespace Snap.Windows.WinUI.Common
{
	/// <summary>
	/// Sealed and built only through InitializeSingleton, so each process gets one instance,
	/// reachable through Instance.
	/// </summary>
	public sealed class Setup: MvxSetup
	{
		/// <summary>
		/// Handed to the adapter service client factory in InitializeFirstChance.
		/// </summary>
		readonly bool _isPrimaryInstance;
		readonly ISnapAppIdentitiesDelegate _snapAppIdentitiesDelegate;
		readonly SnapWindow _snapWindow;
		/// <summary>
		/// Set once InitializeViewDispatcher has registered the dispatcher, so later calls return
		/// early.
		/// </summary>
		bool _dispatcherInitialized;
		/// <summary>
		/// Private, so InitializeSingleton is the only way to create a Setup.
		/// </summary>
		Setup(SnapWindow window, ISnapAppIdentitiesDelegate snapAppIdentitiesDelegate, bool isPrimaryInstance)
		{
			_snapWindow = window;
			_snapAppIdentitiesDelegate = snapAppIdentitiesDelegate;
			_isPrimaryInstance = isPrimaryInstance;
		}
		public static Setup Instance { get; private set; }
		/// <summary>
		/// A second call throws InvalidOperationException rather than replacing Instance, and
		/// isPrimaryInstance defaults to true when omitted.
		/// </summary>
		public static void InitializeSingleton(SnapWindow snapWindow, ISnapAppIdentitiesDelegate snapAppIdentitiesDelegate, bool isPrimaryInstance = true)
		{
			if (Instance != null) throw new InvalidOperationException("Setup  is already initialized");
			Instance = new Setup(snapWindow, snapAppIdentitiesDelegate, isPrimaryInstance);
		}
		/// <summary>
		/// Must run after InitializeSingleton, through Instance. Registration is sealed only after
		/// both phases, so every service registered in them is in place first. Each trace line
		/// reports one step's share of the elapsed time. For example, if the primary phase ends at
		/// 120ms and the secondary at 300ms, the second line prints 180ms.
		/// </summary>
		public void Initialize()
		{
			var sw = System.Diagnostics.Stopwatch.StartNew();
			InitializePrimary();
			long afterPrimary = sw.ElapsedMilliseconds;
			InitializeSecondary();
			long afterSecondary = sw.ElapsedMilliseconds;
			CoreIoc.SetTypeRegistrationCompleted();
			long afterRegistration = sw.ElapsedMilliseconds;
			System.Diagnostics.Trace.WriteLine($"[STARTUP_TIMING] Setup.InitializePrimary: {afterPrimary}ms");
			System.Diagnostics.Trace.WriteLine($"[STARTUP_TIMING] Setup.InitializeSecondary: {afterSecondary - afterPrimary}ms");
			System.Diagnostics.Trace.WriteLine($"[STARTUP_TIMING] Setup.SetTypeRegistrationCompleted (build DI): {afterRegistration - afterSecondary}ms");
		}
		protected override MvvmCross.ViewModels.IMvxApplication CreateApp(IMvxIoCProvider iocProvider)
		{
			// The identities delegate passed to InitializeSingleton reaches the app object here.
			return new SnapApplication(_snapAppIdentitiesDelegate);
		}
		protected override IMvxViewDispatcher CreateViewDispatcher()
		{
			return new MainThreadDispatcher();
		}
		protected override MvvmCross.ViewModels.IMvxNameMapping CreateViewToViewModelNaming()
		{
			// Both postfixes are given, so views whose names end in either View or Page take part
			// in view-to-view-model name mapping.
			return new MvvmCross.ViewModels.MvxPostfixAwareViewToViewModelNameMapping("View", "Page");
		}
		protected override MvvmCross.Views.IMvxViewsContainer CreateViewsContainer(IMvxIoCProvider iocProvider)
		{
			return new StubMvxViewsContainer();
		}
		protected override ILoggerFactory CreateLogFactory()
		{
			// The same factory is returned to MvvmCross and also registered in CoreIoc, so
			// services resolved from either container log through NLog.
			var loggerFactory = new NLogLoggerFactory();
			CoreIoc.Provider.RegisterSingleton<ILoggerFactory>(loggerFactory);
			return loggerFactory;
		}
		protected override ILoggerProvider CreateLogProvider()
		{
			// No separate logger provider is supplied, and logging relies on the factory above.
			return null;
		}
		protected override IMvxIoCProvider InitializeIoC()
		{
			// CoreIoc must be initialized before the base container is built, because later
			// overrides register into CoreIoc.Provider.
			CoreIoc.Initialize();
			return base.InitializeIoC();
		}
		protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
		{
			// The base first-chance step runs before any Snap registrations.
			base.InitializeFirstChance(iocProvider);
			// The same window object is registered as its own type, as Window and as
			// ICompositionOwner, and also as IFullScreenService further down, so all of these
			// resolve to one instance.
			CoreIoc.Provider.RegisterSingleton(_snapWindow);
			CoreIoc.Provider.RegisterSingleton<Window>(_snapWindow);
			CoreIoc.Provider.RegisterSingleton<ICompositionOwner>(_snapWindow);
			CoreIoc.Provider.RegisterSingleton(_snapWindow.DispatcherQueue);
			CoreIoc.Provider.RegisterSingleton<IHardwareInfoProvider, WinUiHardwareInfoProvider>();
			// The factory runs only when the client is first resolved. That is why
			// IApplicationEventService, which is registered further down, is available to it then.
			// It also passes along whether this process is the primary instance.
			CoreIoc.Provider.RegisterSingleton<IAdapterServiceClient>(p => new WinUIAdapterService(p.GetRequiredService<SnapApplication>(), p.GetRequiredService<IApplicationEventService>(), _isPrimaryInstance));
			CoreIoc.Provider.RegisterSingleton<ILocaleProvider, LocaleProvider>();
			CoreIoc.Provider.RegisterSingleton<IScopedDispatcher, WinUiScopedDispatcher>();
			CoreIoc.Provider.RegisterSingleton<IApplicationVisibilityService, WinUiApplicationVisibilityService>();
			CoreIoc.Provider.RegisterSingleton<IVgRender, WinUiVgRender>();
			// One device collection object backs the next three interfaces. Each factory forwards
			// to the concrete singleton, so they all share its state.
			CoreIoc.Provider.RegisterSingleton<WinUiAudioOutputDeviceCollection>();
			CoreIoc.Provider.RegisterSingleton<IAudioOutputDeviceCollection>(p => p.GetRequiredService<WinUiAudioOutputDeviceCollection>());
			CoreIoc.Provider.RegisterSingleton<IAudioJackStateHandler>(p => p.GetRequiredService<WinUiAudioOutputDeviceCollection>());
			CoreIoc.Provider.RegisterSingleton<ISnapAudioJackProviderAsync>(p => p.GetRequiredService<WinUiAudioOutputDeviceCollection>());
			CoreIoc.Provider.RegisterSingleton<IBritezaMediaFrameworkAudioOutputDeviceCollection, SnapMediaFrameworkAudioOutputDeviceCollection>();
			// One mixer instance is created up front and registered as mixer, player factory and
			// streamer factory, so audio playback and streaming go through the same mixer.
			IAudioMixer mixer = new SnapWinUiAudioMixer();
			CoreIoc.Provider.RegisterSingleton<IAudioMixer>(mixer);
			CoreIoc.Provider.RegisterSingleton<IAudioPlayerFactory>((IAudioPlayerFactory)mixer);
			CoreIoc.Provider.RegisterSingleton<IAudioStreamerFactory>((IAudioStreamerFactory)mixer);
			// Transient, so every resolution gets a new recorder rather than a shared one.
			CoreIoc.Provider.RegisterTransient<IAudioRecorder, WrtAudioRecorder>();
			CoreIoc.Provider.RegisterSingleton<IWelderiaSdkMethods, WinUiWelderiaSdkMethods>();
			CoreIoc.Provider.RegisterSingleton<ITheVoiceKeeperEngine, WinUiTheVoiceKeeperEngine>();
			CoreIoc.Provider.RegisterSingleton<INativeEngine, UwpNativeEngine>();
			CoreIoc.Provider.RegisterSingleton<INativeEngine, WinUiNativeEngine>();
			CoreIoc.Provider.RegisterSingleton<INuanceEngine, WinUiNuanceEngine>();
			CoreIoc.Provider.RegisterSingleton<IDevice, WinUiDevice>();
			CoreIoc.Provider.RegisterSingleton<IBatteryStateProvider, WinUiBatteryStateProvider>();
			CoreIoc.Provider.RegisterSingleton<IAppUpdateService, SnapWinUiAppInstallerUpdateService>();
			CoreIoc.Provider.RegisterSingleton<IAccessItDeviceFactory, WinUiAccessItDeviceFactory>();
			CoreIoc.Provider.RegisterSingleton<IAccessItKeyCodeProvider, WinUiAccessItVirtualKeyMap>();
			CoreIoc.Provider.RegisterSingleton<ICultureFontProvider, WinUiCultureFontProvider>();
			CoreIoc.Provider.RegisterSingleton<IAppPaths, WinUiAppPaths>();
			BundleUnpacker.UnpackBundleFilesIfNecessary();
			CoreIoc.Provider.RegisterSingleton<IApplicationEventService, WinUiApplicationEventService>();
			CoreIoc.Provider.RegisterSingleton<IApplicationInfo, WinUiApplicationInfo>();
			CoreIoc.Provider.RegisterSingleton<IFullScreenService>(_snapWindow);
			CoreIoc.Provider.RegisterSingleton<IAudioFileService, WinUiAudioFileService>();
			CoreIoc.Provider.RegisterSingleton<IAudioTranscodingService, WinUiAudioTranscodingService>();
			CoreIoc.Provider.RegisterSingleton<IWebConnectionStatusService, WinUiWebConnectionStatusService>();
			CoreIoc.Provider.RegisterSingleton<IClipboard, WinUiClipboard>();
			CoreIoc.Provider.RegisterSingleton<IZipFileService, ZipFileService>();
			CoreIoc.Provider.RegisterSingleton<IWebFileDownloadService, WebFileDownloadService>();
			CoreIoc.Provider.RegisterSingleton<IFontService, WinUiFontService>();
			CoreIoc.Provider.RegisterSingleton<IMvxNativeColor, SnapMvvmCrossNativeColor>();
			CoreIoc.Provider.RegisterSingleton<IAppStore, WinUiAppStore>();
			// The application id is read from the identities delegate when the launcher is first
			// resolved, not at registration time.
			CoreIoc.Provider.RegisterSingleton<IPlatformAppLauncher>(_ => new WinUiAppLauncher(_snapAppIdentitiesDelegate.ApplicationId));
			CoreIoc.Provider.RegisterSingleton<IEyeTrackingProvider, WinUiEyeTrackingProvider>();
			CoreIoc.Provider.RegisterSingleton<ICalibrationService, WinUiCalibrationServiceWrapper>();
			// The controller is a single singleton exposed both as INativeAccessController and as
			// an IAsyncStartupAction, so startup work and later access checks use the same object.
			CoreIoc.Provider.RegisterSingleton<WinUiNativeAccessController>();
			CoreIoc.Provider.RegisterSingleton<INativeAccessController>(p => p.GetRequiredService<WinUiNativeAccessController>());
			CoreIoc.Provider.RegisterSingleton<IAsyncStartupAction>(p => p.GetRequiredService<WinUiNativeAccessController>());
			CoreIoc.Provider.RegisterSingleton<ISerialPortWrapper, NetSerialPortWrapper>();
			CoreIoc.Provider.RegisterSingleton<IInvokeHelper, WinUiInvokeHelper>();
			CoreIoc.Provider.RegisterSingleton<ISwiftKeySdk, WinUiSwiftKey>();
			CoreIoc.Provider.RegisterSingleton<IVolumeService, WinUiVolumeService>();
			CoreIoc.Provider.RegisterSingleton<IPowerService, WinUiPowerService>();
			CoreIoc.Provider.RegisterSingleton<IWindowingService, WinUiWindowingService>();
			CoreIoc.Provider.RegisterSingleton<IApplicationService, WinUiApplicationService>();
			CoreIoc.Provider.RegisterSingleton<ISecondaryDisplayService, WinUiSecondaryDisplayService>();
			CoreIoc.Provider.RegisterSingleton<ISnapGibbonGazeAsync, WinUiGibbonGaze>();
			CoreIoc.Provider.RegisterSingleton<ISnapI110FirstGenerationAsync, WinUiI110FirstGeneration>();
			CoreIoc.Provider.RegisterSingleton<ISnapI110SecondGenerationAsync, WinUiI110SecondGeneration>();
			CoreIoc.Provider.RegisterSingleton<HardwareLock>();
			CoreIoc.Provider.RegisterSingleton<IHardwareLicensingServiceClient, WinUiHardwareLicensingServiceClient>();
			CoreIoc.Provider.RegisterSingleton<IOffscreenViewModel, WinUiOffscreenViewModel>();
			CoreIoc.Provider.RegisterSingleton<IAppInfoProvider, WinUiAppInfoProvider>();
			CoreIoc.Provider.RegisterSingleton<ISharedAnalyticsIdProvider, WinUiAnalyticsAnonymousIdProvider>();
			CoreIoc.Provider.RegisterSingleton<IRoyaltyDeviceIdProvider, WinUiRoyaltyDeviceIdProvider>();
			CoreIoc.Provider.RegisterSingleton<IPagePrintingService, WinUiPagePrintingService>();
			// Called here so the dispatcher interfaces are in CoreIoc by the end of the
			// first-chance step. The flag then makes any later call do nothing.
			InitializeViewDispatcher(iocProvider);
		}
		protected override void InitializeLastChance(IMvxIoCProvider iocProvider)
		{
			// Registers the MvvmCross-style binding engine for WinUI into the MvvmCross container.
			new MvxWindowsBindingBuilder(bindingType: MvxWindowsBindingBuilder.BindingType.MvvmCross).DoRegistration(iocProvider);
			var converterRegistry = new MvxValueConverterRegistry();
			var assemblies = new List<Assembly>();
			assemblies.AddRange(GetViewModelAssemblies());
			assemblies.AddRange(GetViewAssemblies());
			// Converters are discovered by scanning both the view model and the view assemblies.
			converterRegistry.Fill(assemblies);
			// These entries are added after Fill, so AddOrOverwrite makes them win over any
			// discovered converter registered under the same name.
			converterRegistry.AddOrOverwrite("CommandParameter", new MvxCommandParameterValueConverter());
			converterRegistry.AddOrOverwrite("Language", new MvvmCross.Localization.MvxLanguageConverter());
			// The color converters are added to the registry before it is published, so bindings
			// can resolve them by name.
			SnapMvvmCrossNativeColor.RegisterColorValueConverters(converterRegistry);
			// The registry goes into the MvvmCross container, not CoreIoc, because MvvmCross
			// bindings look converters up there.
			iocProvider.RegisterSingleton<MvvmCross.Converters.IMvxValueConverterRegistry>(converterRegistry);
		}
		protected override void InitializeViewDispatcher(IMvxIoCProvider iocProvider)
		{
			// Without this guard, a second call would register the dispatcher in CoreIoc again.
			if (_dispatcherInitialized)
				return;

			base.InitializeViewDispatcher(iocProvider);
			// Resolves the dispatcher produced by CreateViewDispatcher once the base call has set
			// it up, so CoreIoc receives that same object.
			var mvxViewDispatcher = iocProvider.Resolve<IMvxViewDispatcher>();
			CoreIoc.Provider.RegisterSingleton<IMvxViewDispatcher>(mvxViewDispatcher);
			CoreIoc.Provider.RegisterSingleton<IMvxMainThreadDispatcher>(mvxViewDispatcher);
			CoreIoc.Provider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(mvxViewDispatcher);
			// The same object is also registered under the two Snap dispatcher interfaces, so Snap
			// code and MvvmCross code marshal onto the same main thread dispatcher.
			CoreIoc.Provider.RegisterSingleton<IMainThreadDispatcher>(mvxViewDispatcher as IMainThreadDispatcher);
			CoreIoc.Provider.RegisterSingleton<IMainThreadAsyncDispatcher>(mvxViewDispatcher as IMainThreadAsyncDispatcher);
			_dispatcherInitialized = true;
		}
	}
}
