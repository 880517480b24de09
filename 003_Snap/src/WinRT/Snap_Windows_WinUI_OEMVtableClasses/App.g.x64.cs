/*
 * Sets up the XAML application object and the WinRT plumbing around it. A module initializer puts
 * the app's base directory into an environment variable and then asks the Windows App runtime to
 * load, before other code in the module runs. App loads App.xaml, registers itself as the
 * identities delegate and answers XAML type lookups by forwarding them to a lazily created
 * metadata provider. Each type-details class returns the COM interface entries, an IID paired with
 * a vtable pointer, that ComWrappers exposes when that managed type crosses into WinRT.
 */
#pragma warning disable 1591
namespace WinRT.Snap_Windows_WinUI_OEMVtableClasses
{
    /// <summary>
    /// Exposes a single interface, IXamlType, for the base-type class that carries this details
    /// type in its WinRTExposedType attribute.
    /// </summary>
    internal sealed class Snap_Windows_WinUI_OEM_Snap_Windows_WinUI_OEM_XamlTypeInfo_XamlSystemBaseTypeWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry()
                {
                    // The IID and the vtable must come from the same ABI methods class, because a
                    // native caller that queries this IID is handed exactly this function table.
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlTypeMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlTypeMethods.AbiToProjectionVftablePtr
                }
            };
        }
    }
}
namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    /// <summary>
    /// Ensure that the Windows App SDK starts safely.
    /// This class is automatically included when you include Microsoft.WindowsAppSDK in your project.
    /// </summary>
    internal class AutoInitialize
    {
        /// <summary>
        /// ModuleInitializer makes the runtime call this once, when the module loads and before any
        /// other code in it runs, so the runtime is present before Main starts ComWrappers or the
        /// application.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    /// <summary>
    /// Ensure that the Windows App SDK starts safely.
    /// This class is automatically included when you include Microsoft.WindowsAppSDK.Foundation in your project.
    /// </summary>
    internal class AutoInitialize
    {
        internal static void AccessWindowsAppSDK()
        {
            // The variable is written first, ahead of the load call, so it is already in the
            // process environment when that call runs.
            global::System.Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", global::System.AppContext.BaseDirectory);
            NativeMethods.WindowsAppRuntime_EnsureIsLoaded();
        }
    }
}
namespace Snap.Windows.WinUI.OEM
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IApplicationOverrides")]
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.Snap_Windows_WinUI_OEMVtableClasses.Snap_Windows_WinUI_OEM_AppWinRTTypeDetails))]
    public sealed class App : global::Snap.Windows.WinUI.Common.SnapApplicationCore, global::Snap.Core.ISnapAppIdentitiesDelegate, global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider
    {
        /// <summary>
        /// Keeps InitializeComponent from loading App.xaml more than once for the same instance; it
        /// flips to true before the load begins.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private bool _contentLoaded;

        /// <summary>
        /// These values are required for production builds and should be populated before compilation.
        /// If these values are invalid or missing in a production build, then certain functionality in the app will not be operational.
        /// </summary>
        public string AppStoreAppUrl { get; } = "https://www.maker.example/products/aac-app";
        public string AppStoreDeveloperUrl { get; } = "https://www.maker.example/products/";
        public string QuadaDorAppName { get; } = "SnapCoreFirst";
        public string ApplicationId { get; } = "YOUR_STORE_APPLICATION_ID";
        public string AppCenterSecret { get; } = "YOUR_APP_CENTER_SECRET";

        /// <summary>
        /// Store product ids come in two groups, one-time perpetual purchases and monthly
        /// subscriptions; all are read-only and fixed when the instance is created.
        /// </summary>
        public string SpeakingUpgradePerpetualStoreProductId { get; } = "YOUR_SPEAKING_UPGRADE_PERPETUAL_PRODUCT_ID";
        public string WelderiaPerpetualStoreProductId { get; } = "YOUR_WELDERIA_PERPETUAL_PRODUCT_ID";
        public string NuancePerpetualStoreProductId { get; } = "YOUR_NUANCE_PERPETUAL_PRODUCT_ID";
        public string PODDPerpetualStoreProductId { get; } = "YOUR_PODD_PERPETUAL_PRODUCT_ID";
        public string GatewayPerpetualStoreProductId { get; } = "YOUR_GATEWAY_PERPETUAL_PRODUCT_ID";
        public string MetacomPerpetualStoreProductId { get; } = "YOUR_METACOM_PERPETUAL_PRODUCT_ID";
        public string WidgitPerpetualStoreProductId { get; } = "YOUR_WIDGIT_PERPETUAL_PRODUCT_ID";
        public string TheVoiceKeeperPerpetualStoreProductId { get; } = "ffffffff-ffff-ffff-ffff-ffffffffffff";

        public string SpeakingUpgradeSubscriptionMonthlyStoreProductId { get; } = "YOUR_SPEAKING_UPGRADE_MONTHLY_PRODUCT_ID";
        public string PODDSubscriptionMonthlyStoreProductId { get; } = "YOUR_PODD_MONTHLY_PRODUCT_ID";
        public string GatewaySubscriptionMonthlyStoreProductId { get; } = "YOUR_GATEWAY_MONTHLY_PRODUCT_ID";
        public string MetacomSubscriptionMonthlyStoreProductId { get; } = "YOUR_METACOM_MONTHLY_PRODUCT_ID";

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App(bool isPrimaryInstance = true) : base(isPrimaryInstance)
        {
            // Runs only after the base constructor has received isPrimaryInstance, so App.xaml
            // loads into an already constructed SnapApplicationCore.
            InitializeComponent();

            // App implements ISnapAppIdentitiesDelegate itself, so it registers itself here as the
            // object that supplies the identity and store-id properties declared above.
            AppIdentitiesDelegate = this;

            /*
             * NOTE: it's too soon to perform initialization here that requires low-level control
             * over how the Application is started.
             */
        }

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///App.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator);
        }

        /// <summary>
        /// The provider is created on the first type lookup and reused afterwards, so every later
        /// lookup shares one XamlMetaDataProvider and, through it, one XamlTypeInfoProvider.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        private global::Snap.Windows.WinUI.OEM.Snap_Windows_WinUI_OEM_XamlTypeInfo.XamlMetaDataProvider _AppProvider
        {
            get
            {
                if (__appProvider == null)
                {
                    __appProvider = new global::Snap.Windows.WinUI.OEM.Snap_Windows_WinUI_OEM_XamlTypeInfo.XamlMetaDataProvider();
                }
                return __appProvider;    
            }
        }
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        private global::Snap.Windows.WinUI.OEM.Snap_Windows_WinUI_OEM_XamlTypeInfo.XamlMetaDataProvider __appProvider;

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type)
        {
            // The Type overload resolves through XamlTypeInfoProvider.GetXamlTypeByType inside the
            // shared provider.
            return _AppProvider.GetXamlType(type);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            // The string overload takes a full type name and resolves it through GetXamlTypeByName
            // on the same provider.
            return _AppProvider.GetXamlType(fullName);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public global::Microsoft.UI.Xaml.Markup.XmlnsDefinition[] GetXmlnsDefinitions()
        {
            // The provider always returns a new empty array, so this app declares no XML namespace
            // definitions.
            return _AppProvider.GetXmlnsDefinitions();
        }

    }
}

namespace WinRT.Snap_Windows_WinUI_OEMVtableClasses
{
    /// <summary>
    /// Class for adapting types to WinRT 'Microsoft.UI.Xaml.IApplicationOverrides'.
    /// </summary>
    internal sealed class Snap_Windows_WinUI_OEM_AppWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        /// <summary>
        /// App is exposed with two interfaces: IApplicationOverrides, which matches its
        /// WinRTRuntimeClassName, and IXamlMetadataProvider, which it implements directly.
        /// </summary>
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry()
                {
                    // This entry lets the XAML framework call App's application overrides through
                    // this vtable.
                    IID = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.AbiToProjectionVftablePtr
                },
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry()
                {
                    // This entry is what lets the framework query App for XAML type metadata.
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr
                }
            };
        }
    }
    /// <summary>
    /// Member metadata objects are exposed through IXamlMember only.
    /// </summary>
    internal sealed class Snap_Windows_WinUI_OEM_Snap_Windows_WinUI_OEM_XamlTypeInfo_XamlMemberWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry()
                {
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMemberMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMemberMethods.AbiToProjectionVftablePtr
                }
            };
        }
    }
    /// <summary>
    /// XamlMetaDataProvider names this class in its WinRTExposedType attribute, so a provider
    /// passed to WinRT shows exactly one interface, IXamlMetadataProvider.
    /// </summary>
    internal sealed class Snap_Windows_WinUI_OEM_Snap_Windows_WinUI_OEM_XamlTypeInfo_XamlMetaDataProviderWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry()
                {
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr
                }
            };
        }
    }
}
#pragma warning restore 1591
