/*
 * Forces the type initialisers of a fixed list of types to run, one type per method. The targets
 * are named as views, view models, converters, state triggers, template selectors and settings
 * types. Each private, parameterless method passes the type's handle to
 * RuntimeHelpers.RunClassConstructor. That call runs the type's static constructor and static
 * field initialisers if they have not run yet, and otherwise returns at once. The methods read and
 * write no instance state and share nothing with each other, so calling one again has no further
 * effect. An initialiser that throws surfaces at the call as a TypeInitializationException.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml;
namespace Snap.Windows.WinUI.Common.Snap_Windows_WinUI_Common_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// The number in each method name rises by one per method, from 747 here to 853 at the end.
        /// The text after it is the target type's simple name, without namespace or type arguments.
        /// Since the body touches no field of this class, the only thing that can make it fail is
        /// the target type failing to load or to initialise.
        /// </summary>
        void StaticInitializer_747_SystemSettingsAboutView()
        {
            // RunClassConstructor takes a RuntimeTypeHandle rather than a Type, hence the
            // TypeHandle property. The typeof expression names the type at compile time, so no
            // string lookup or reflection search is involved. The global:: prefix starts name
            // lookup at the root namespace, so the enclosing Snap.Windows.WinUI.Common namespace
            // cannot capture Snap or System.
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsAboutView).TypeHandle);
        }
        /// <summary>
        /// The view model gets its own call, separate from the view whose name matches it in
        /// StaticInitializer_747. Running one type's initialiser does not run another's unless its
        /// static code reads that other type's static members. Each type the list needs ready is
        /// therefore named on its own.
        /// </summary>
        void StaticInitializer_748_SystemSettingsAboutViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsAboutViewModel).TypeHandle);
        }
        /// <summary>
        /// If another thread is running this type's initialiser at the same moment, the runtime
        /// makes this call wait for it to finish rather than running the initialiser a second time.
        /// </summary>
        void StaticInitializer_749_SystemSettingsFeedbackDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsFeedbackDialogView).TypeHandle);
        }
        void StaticInitializer_750_SystemSettingsFeedbackDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsFeedbackDialogViewModel).TypeHandle);
        }
        /// <summary>
        /// VideoLinkControl sits in the same SystemSettings views namespace as the surrounding
        /// views. Whatever its static constructor and field initialisers set up is complete by the
        /// time this call returns.
        /// </summary>
        void StaticInitializer_751_VideoLinkControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.VideoLinkControl).TypeHandle);
        }
        /// <summary>
        /// Not every target is a view or view model: SnapStaticUri lives in Snap.Core.Common. Any
        /// static fields it holds are set once this call returns, so code that reads them later
        /// does not pay the initialisation cost at that point.
        /// </summary>
        void StaticInitializer_752_SnapStaticUri()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.Common.SnapStaticUri).TypeHandle);
        }
        void StaticInitializer_753_SystemSettingsHelpAndTutorialsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsHelpAndTutorialsView).TypeHandle);
        }
        void StaticInitializer_754_SystemSettingsHelpAndTutorialsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsHelpAndTutorialsViewModel).TypeHandle);
        }
        void StaticInitializer_755_SystemSettingsPanelView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsPanelView).TypeHandle);
        }
        void StaticInitializer_756_SystemSettingsPanelViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsPanelViewModel).TypeHandle);
        }
        /// <summary>
        /// Static state of a generic type belongs to each closed construction separately. This call
        /// initialises EditorPanelViewModelBase&lt;SystemSettingsCategory&gt; only. A construction
        /// with a different type argument keeps its own, still uninitialised, statics.
        /// </summary>
        void StaticInitializer_757_EditorPanelViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.EditorPanelViewModelBase<global::Snap.Core.Common.SystemSettingsCategory>).TypeHandle);
        }
        /// <summary>
        /// The name keeps only PropertyViewModel, so this method and
        /// StaticInitializer_808_PropertyViewModel differ only by number. This one targets
        /// PropertyViewModel&lt;EnumItem&lt;SystemSettingsCategory&gt;&gt;, the other
        /// PropertyViewModel&lt;AccessMethodType&gt;, and each prepares only its own construction.
        /// Building the outer type loads EnumItem&lt;SystemSettingsCategory&gt; and
        /// SystemSettingsCategory, but this call does not run their initialisers.
        /// </summary>
        void StaticInitializer_758_PropertyViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.PropertyViewModel<global::Snap.Core.ViewModels.Common.EnumItem<global::Snap.Core.Common.SystemSettingsCategory>>).TypeHandle);
        }
        void StaticInitializer_759_SystemSettingsPasscodeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsPasscodeView).TypeHandle);
        }
        void StaticInitializer_760_SystemSettingsPasscodeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsPasscodeViewModel).TypeHandle);
        }
        /// <summary>
        /// SystemSettingsPowerUserSubEditorType sits in the view models namespace next to the view
        /// and view model sharing its prefix. If a target has no static constructor and no static
        /// field initialisers, the call does nothing beyond making sure the type is loaded.
        /// </summary>
        void StaticInitializer_761_SystemSettingsPowerUserSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsPowerUserSubEditorType).TypeHandle);
        }
        void StaticInitializer_762_SystemSettingsPowerUserView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsPowerUserView).TypeHandle);
        }
        void StaticInitializer_763_SystemSettingsPowerUserViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsPowerUserViewModel).TypeHandle);
        }
        /// <summary>
        /// The Preferences group follows the same three-call pattern as the PowerUser group above
        /// it: the SubEditorType first, then the view, then the view model.
        /// </summary>
        void StaticInitializer_764_SystemSettingsPreferencesSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsPreferencesSubEditorType).TypeHandle);
        }
        void StaticInitializer_765_SystemSettingsPreferencesView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsPreferencesView).TypeHandle);
        }
        void StaticInitializer_766_SystemSettingsPreferencesViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsPreferencesViewModel).TypeHandle);
        }
        void StaticInitializer_767_SystemSettingsSecondaryDisplayView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsSecondaryDisplayView).TypeHandle);
        }
        void StaticInitializer_768_SystemSettingsSecondaryDisplayViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsSecondaryDisplayViewModel).TypeHandle);
        }
        /// <summary>
        /// SecondaryDisplayMode comes from Snap.Core.Services rather than a view models namespace.
        /// It follows the view and view model whose names share its SecondaryDisplay prefix.
        /// </summary>
        void StaticInitializer_769_SecondaryDisplayMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.Services.SecondaryDisplayMode).TypeHandle);
        }
        void StaticInitializer_770_SystemSettingsStoreView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsStoreView).TypeHandle);
        }
        void StaticInitializer_771_SystemSettingsStoreViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsStoreViewModel).TypeHandle);
        }
        /// <summary>
        /// SymbolSetPickerDataTemplateSelector and the trigger after it are classes in the WinUI
        /// views namespace. Their static members, if any, are ready before anything else in the
        /// process first reads them.
        /// </summary>
        void StaticInitializer_772_SymbolSetPickerDataTemplateSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SymbolSetPickerDataTemplateSelector).TypeHandle);
        }
        void StaticInitializer_773_SymbolSetInstallStateTrigger()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SymbolSetInstallStateTrigger).TypeHandle);
        }
        /// <summary>
        /// InstallState, from Snap.Core.Services, is initialised right after
        /// SymbolSetInstallStateTrigger, whose name it shares a part of. The order matters only if
        /// one type's static code reads the other's statics. In that case the first read triggers
        /// the other initialiser anyway, and this call then returns at once.
        /// </summary>
        void StaticInitializer_774_InstallState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.Services.InstallState).TypeHandle);
        }
        void StaticInitializer_775_SystemSettingsSymbolSetsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsSymbolSetsView).TypeHandle);
        }
        void StaticInitializer_776_SystemSettingsSymbolSetsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.SystemSettings.SystemSettingsSymbolSetsViewModel).TypeHandle);
        }
        /// <summary>
        /// From here on the targets move to the UserSettings.Access namespaces for views and view
        /// models. Up to this point the list covered the SystemSettings namespaces.
        /// </summary>
        void StaticInitializer_777_FeedbackVoiceSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.FeedbackVoiceSubEditorType).TypeHandle);
        }
        void StaticInitializer_778_AccessMethodSettingFeedbackVoiceView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingFeedbackVoiceView).TypeHandle);
        }
        void StaticInitializer_779_AccessMethodSettingFeedbackVoiceViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingFeedbackVoiceViewModel).TypeHandle);
        }
        /// <summary>
        /// AmsHighlightSubEditorType is used as it is named. Like the other SubEditorType entries,
        /// it gets a single call placed before the view and view model that share its middle word.
        /// </summary>
        void StaticInitializer_780_AmsHighlightSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AmsHighlightSubEditorType).TypeHandle);
        }
        void StaticInitializer_781_AccessMethodSettingHighlightView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingHighlightView).TypeHandle);
        }
        void StaticInitializer_782_AccessMethodSettingHighlightViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingHighlightViewModel).TypeHandle);
        }
        /// <summary>
        /// AccessMethodHighlightType sits directly in the Snap.Core namespace, unlike the view
        /// model types around it. A distinct namespace makes no difference to the call: the handle
        /// alone identifies the type.
        /// </summary>
        void StaticInitializer_783_AccessMethodHighlightType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.AccessMethodHighlightType).TypeHandle);
        }
        void StaticInitializer_784_AccessMethodSettingHoldReleaseTimeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeView).TypeHandle);
        }
        void StaticInitializer_785_AccessMethodSettingHoldReleaseTimeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeViewModel).TypeHandle);
        }
        /// <summary>
        /// The four scanning groups that follow, AutoscanAfter, Passes, Pattern and Type, each list
        /// a view and a view model. Three of them also list a SubEditorType, and the Briteza.Access
        /// types they mention come after them.
        /// </summary>
        void StaticInitializer_786_AmsAutoscanAfterSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AmsAutoscanAfterSubEditorType).TypeHandle);
        }
        void StaticInitializer_787_AccessMethodSettingScanningAutoscanAfterView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView).TypeHandle);
        }
        void StaticInitializer_788_AccessMethodSettingScanningAutoscanAfterViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterViewModel).TypeHandle);
        }
        void StaticInitializer_789_AccessMethodSettingScanningPassesView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningPassesView).TypeHandle);
        }
        void StaticInitializer_790_AccessMethodSettingScanningPassesViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningPassesViewModel).TypeHandle);
        }
        void StaticInitializer_791_ScanPasses()
        {
            // This type comes from the Briteza.Access namespace. The call makes the runtime load
            // its defining assembly if that has not happened yet, so a missing or mismatched
            // assembly fails here with a load exception rather than when a screen first uses the
            // type.
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Briteza.Access.BasicAccess.ScanPasses).TypeHandle);
        }
        /// <summary>
        /// Initialisation is tracked per type. The ScanPasses call just before does not cover
        /// ScanPostPassAction, even though both sit in Briteza.Access.BasicAccess.
        /// </summary>
        void StaticInitializer_792_ScanPostPassAction()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Briteza.Access.BasicAccess.ScanPostPassAction).TypeHandle);
        }
        void StaticInitializer_793_AmsScanPatternSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AmsScanPatternSubEditorType).TypeHandle);
        }
        void StaticInitializer_794_AccessMethodSettingScanningPatternView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningPatternView).TypeHandle);
        }
        void StaticInitializer_795_AccessMethodSettingScanningPatternViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningPatternViewModel).TypeHandle);
        }
        /// <summary>
        /// AmsScanTypeSubEditorType comes before the scanning type view and view model. Each of the
        /// three calls here stands alone, and a failure in one does not stop the others from being
        /// attempted if their caller goes on after the exception.
        /// </summary>
        void StaticInitializer_796_AmsScanTypeSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AmsScanTypeSubEditorType).TypeHandle);
        }
        void StaticInitializer_797_AccessMethodSettingScanningTypeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningTypeView).TypeHandle);
        }
        void StaticInitializer_798_AccessMethodSettingScanningTypeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingScanningTypeViewModel).TypeHandle);
        }
        void StaticInitializer_799_ScanType()
        {
            // Like the other Briteza.Access types, this one is initialised on its own.
            // Initialising the scanning view models that use it does not do this unless their
            // static code reads it.
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Briteza.Access.BasicAccess.ScanType).TypeHandle);
        }
        /// <summary>
        /// AmsSubEditorType carries no middle word, unlike the SubEditorType entries above. It
        /// precedes the AccessMethodSettings view and view model.
        /// </summary>
        void StaticInitializer_800_AmsSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AmsSubEditorType).TypeHandle);
        }
        void StaticInitializer_801_AccessMethodSettingsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingsView).TypeHandle);
        }
        void StaticInitializer_802_AccessMethodSettingsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodSettingsViewModel).TypeHandle);
        }
        /// <summary>
        /// Initialising AccessMethodType here is independent of the two generic constructions over
        /// it further down. StaticInitializer_807 and StaticInitializer_808 prepare
        /// LocalizablePropertyViewModel&lt;AccessMethodType&gt; and
        /// PropertyViewModel&lt;AccessMethodType&gt;, but they do not run this type's initialiser.
        /// </summary>
        void StaticInitializer_803_AccessMethodType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Briteza.Access.AccessMethodType).TypeHandle);
        }
        /// <summary>
        /// IsInstalledToForegroundColorConverter is a class in the Access views namespace. Its
        /// static members, if any, are ready once this returns.
        /// </summary>
        void StaticInitializer_804_IsInstalledToForegroundColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.IsInstalledToForegroundColorConverter).TypeHandle);
        }
        void StaticInitializer_805_AccessMethodTypeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodTypeView).TypeHandle);
        }
        void StaticInitializer_806_AccessMethodTypeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodTypeViewModel).TypeHandle);
        }
        /// <summary>
        /// This is a closed construction over AccessMethodType, so its statics are separate from
        /// those of any other LocalizablePropertyViewModel construction. Even a construction whose
        /// type argument is related to AccessMethodType shares none of them.
        /// </summary>
        void StaticInitializer_807_LocalizablePropertyViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.LocalizablePropertyViewModel<global::Briteza.Access.AccessMethodType>).TypeHandle);
        }
        void StaticInitializer_808_PropertyViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.PropertyViewModel<global::Briteza.Access.AccessMethodType>).TypeHandle);
        }
        /// <summary>
        /// GazeActivationSubEditorType opens the gaze selection group. The gaze groups that follow
        /// each pair a view with a view model and may add a SubEditorType or a Briteza.Access type.
        /// </summary>
        void StaticInitializer_809_GazeActivationSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.GazeActivationSubEditorType).TypeHandle);
        }
        void StaticInitializer_810_GazeSelectionActivationTypeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GazeSelectionActivationTypeView).TypeHandle);
        }
        void StaticInitializer_811_GazeSelectionActivationTypeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.GazeSelectionActivationTypeViewModel).TypeHandle);
        }
        void StaticInitializer_812_GazeSelectionActivationMethod()
        {
            // The gaze types come from the Briteza.Access namespace, so the same assembly-loading
            // point applies here as for the scanning types.
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Briteza.Access.BasicAccess.GazeSelectionActivationMethod).TypeHandle);
        }
        void StaticInitializer_813_GazeFeedbackSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.GazeFeedbackSubEditorType).TypeHandle);
        }
        void StaticInitializer_814_GazeSelectionFeedbackView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GazeSelectionFeedbackView).TypeHandle);
        }
        void StaticInitializer_815_GazeSelectionFeedbackViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.GazeSelectionFeedbackViewModel).TypeHandle);
        }
        /// <summary>
        /// DwellFeedbackType and StaticFeedbackType both come from Snap.Core.Common. Each gets its
        /// own call because neither is initialised by the other or by the feedback view model
        /// before them.
        /// </summary>
        void StaticInitializer_816_DwellFeedbackType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.Common.DwellFeedbackType).TypeHandle);
        }
        void StaticInitializer_817_StaticFeedbackType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.Common.StaticFeedbackType).TypeHandle);
        }
        void StaticInitializer_818_GazeSelectionOffscreenMenuView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GazeSelectionOffscreenMenuView).TypeHandle);
        }
        void StaticInitializer_819_GazeSelectionOffscreenMenuViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.GazeSelectionOffscreenMenuViewModel).TypeHandle);
        }
        /// <summary>
        /// IsAvailableToForegroundColorConverter is a second converter in the Access views
        /// namespace. It is called separately from IsInstalledToForegroundColorConverter because
        /// each type's static state is initialised on its own.
        /// </summary>
        void StaticInitializer_820_IsAvailableToForegroundColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.IsAvailableToForegroundColorConverter).TypeHandle);
        }
        void StaticInitializer_821_GazeSelectionWindowsControlTypeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GazeSelectionWindowsControlTypeView).TypeHandle);
        }
        void StaticInitializer_822_GazeSelectionWindowsControlTypeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.GazeSelectionWindowsControlTypeViewModel).TypeHandle);
        }
        /// <summary>
        /// GenericAccessTimeView and GenericAccessTimeViewModel have no SubEditorType entry in this
        /// list. Their calls appear alone between the gaze and mouse dwell groups.
        /// </summary>
        void StaticInitializer_823_GenericAccessTimeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GenericAccessTimeView).TypeHandle);
        }
        void StaticInitializer_824_GenericAccessTimeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.GenericAccessTimeViewModel).TypeHandle);
        }
        void StaticInitializer_825_MouseDwellSelectionSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.MouseDwellSelectionSubEditorType).TypeHandle);
        }
        void StaticInitializer_826_MouseDwellSelectionTypeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.MouseDwellSelectionTypeView).TypeHandle);
        }
        void StaticInitializer_827_MouseDwellSelectionTypeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.Access.MouseDwellSelectionTypeViewModel).TypeHandle);
        }
        /// <summary>
        /// MouseDwellSelectType comes from Briteza.Access.BasicAccess. It closes the mouse dwell
        /// group and the UserSettings.Access section of the list.
        /// </summary>
        void StaticInitializer_828_MouseDwellSelectType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Briteza.Access.BasicAccess.MouseDwellSelectType).TypeHandle);
        }
        /// <summary>
        /// The targets now move to the UserSettings namespaces outside Access, starting with the
        /// BackupUser views and view models.
        /// </summary>
        void StaticInitializer_829_BackupUserLoginConflictView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.BackupUserLoginConflictView).TypeHandle);
        }
        void StaticInitializer_830_BackupUserLoginConflictViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.BackupUserLoginConflictViewModel).TypeHandle);
        }
        /// <summary>
        /// The names BackupUserToQuadaDorNameView and BackupUserToQuadaDorNameViewModel are used
        /// exactly as declared.
        /// </summary>
        void StaticInitializer_831_BackupUserToQuadaDorNameView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.BackupUserToQuadaDorNameView).TypeHandle);
        }
        void StaticInitializer_832_BackupUserToQuadaDorNameViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.BackupUserToQuadaDorNameViewModel).TypeHandle);
        }
        /// <summary>
        /// The new-user wizard group starts here, using the UserSettings.NewUser namespaces for
        /// views and view models.
        /// </summary>
        void StaticInitializer_833_NewUserWizardAccessMethodView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardAccessMethodView).TypeHandle);
        }
        void StaticInitializer_834_NewUserWizardAccessMethodViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodViewModel).TypeHandle);
        }
        /// <summary>
        /// NewUserWizardPageViewModelBase gets a call of its own. If a type derives from another,
        /// running the derived type's initialiser does not by itself run the base type's. A base
        /// type's statics are prepared only when something touches them or when the base is named
        /// directly, as here.
        /// </summary>
        void StaticInitializer_835_NewUserWizardPageViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardPageViewModelBase).TypeHandle);
        }
        /// <summary>
        /// NewUserWizardAccessMethodItem is listed after the base type and before the activation
        /// key pages. Its position reflects the listed order only; the runtime imposes no ordering
        /// between unrelated initialisers.
        /// </summary>
        void StaticInitializer_836_NewUserWizardAccessMethodItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardAccessMethodItem).TypeHandle);
        }
        void StaticInitializer_837_NewUserWizardActivationKeyView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardActivationKeyView).TypeHandle);
        }
        void StaticInitializer_838_NewUserWizardActivationKeyViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardActivationKeyViewModel).TypeHandle);
        }
        /// <summary>
        /// NewUserWizardLoginSubView and its view model have their own pair. The claim login pair
        /// and NewUserWizardLoginViewModelBase follow after it.
        /// </summary>
        void StaticInitializer_839_NewUserWizardLoginSubView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardLoginSubView).TypeHandle);
        }
        void StaticInitializer_840_NewUserWizardLoginSubViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardLoginSubViewModel).TypeHandle);
        }
        void StaticInitializer_841_NewUserWizardClaimLoginView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardClaimLoginView).TypeHandle);
        }
        void StaticInitializer_842_NewUserWizardClaimLoginViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardClaimLoginViewModel).TypeHandle);
        }
        /// <summary>
        /// NewUserWizardLoginViewModelBase is initialised after the claim login types rather than
        /// before them. That still works, because each type's initialiser is independent unless its
        /// static code reads the other's statics.
        /// </summary>
        void StaticInitializer_843_NewUserWizardLoginViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardLoginViewModelBase).TypeHandle);
        }
        void StaticInitializer_844_NewUserWizardCommunicationTypeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardCommunicationTypeView).TypeHandle);
        }
        void StaticInitializer_845_NewUserWizardCommunicationTypeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardCommunicationTypeViewModel).TypeHandle);
        }
        void StaticInitializer_846_NewUserWizardDownloadInProgressView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardDownloadInProgressView).TypeHandle);
        }
        void StaticInitializer_847_NewUserWizardDownloadInProgressViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardDownloadInProgressViewModel).TypeHandle);
        }
        void StaticInitializer_848_NewUserWizardEulaView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardEulaView).TypeHandle);
        }
        void StaticInitializer_849_NewUserWizardEulaViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardEulaViewModel).TypeHandle);
        }
        /// <summary>
        /// NewUserWizardFinalizeStateTrigger is a class in the NewUser views namespace. If its
        /// static constructor throws, this call throws TypeInitializationException, and every later
        /// use of the type in the process throws it again.
        /// </summary>
        void StaticInitializer_850_NewUserWizardFinalizeStateTrigger()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardFinalizeStateTrigger).TypeHandle);
        }
        /// <summary>
        /// FinalizeStatus is nested inside NewUserWizardFinalizeViewModel. Running a nested type's
        /// initialiser does not run the enclosing type's, and the reverse is also true. That is why
        /// StaticInitializer_853 makes a separate call for the outer type.
        /// </summary>
        void StaticInitializer_851_FinalizeStatus()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardFinalizeViewModel.FinalizeStatus).TypeHandle);
        }
        /// <summary>
        /// NewUserWizardFinalizeView sits between the nested FinalizeStatus and the outer view
        /// model. The three calls around it each name one type and initialise nothing beyond it.
        /// </summary>
        void StaticInitializer_852_NewUserWizardFinalizeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardFinalizeView).TypeHandle);
        }
        /// <summary>
        /// The last method, numbered 853, closes the run that began at 747. Once this and every
        /// earlier method have returned without an exception, each listed type has finished its
        /// static initialisation.
        /// </summary>
        void StaticInitializer_853_NewUserWizardFinalizeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardFinalizeViewModel).TypeHandle);
        }
    }
}
