namespace Snap.Windows.WinUI.Common.Snap_Windows_WinUI_Common_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_854_GridSizeItemDataTemplateSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.GridSizeItemDataTemplateSelector).TypeHandle);
        }
        private void StaticInitializer_855_NewUserWizardGridSizeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardGridSizeView).TypeHandle);
        }

        private void StaticInitializer_856_NewUserWizardGridSizeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardGridSizeViewModel).TypeHandle);
        }

        private void StaticInitializer_857_NewUserWizardGridSizePickerItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardGridSizePickerItem).TypeHandle);
        }

        private void StaticInitializer_858_NewUserWizardInitializeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardInitializeView).TypeHandle);
        }

        private void StaticInitializer_859_NewUserWizardInitializeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardInitializeViewModel).TypeHandle);
        }

        private void StaticInitializer_860_NewUserWizardLanguageView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardLanguageView).TypeHandle);
        }

        private void StaticInitializer_861_NewUserWizardLanguageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardLanguageViewModel).TypeHandle);
        }

        private void StaticInitializer_862_NewUserWizardLoginView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardLoginView).TypeHandle);
        }

        private void StaticInitializer_863_NewUserWizardLoginViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardLoginViewModel).TypeHandle);
        }

        private void StaticInitializer_864_NewUserWizardPageSetCategoryView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardPageSetCategoryView).TypeHandle);
        }

        private void StaticInitializer_865_NewUserWizardPageSetCategoryViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardPageSetCategoryViewModel).TypeHandle);
        }

        private void StaticInitializer_866_NewUserWizardPageSetCategoryItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardPageSetCategoryItem).TypeHandle);
        }

        private void StaticInitializer_867_NewUserWizardPageSetView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardPageSetView).TypeHandle);
        }

        private void StaticInitializer_868_NewUserWizardPageSetViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardPageSetViewModel).TypeHandle);
        }

        private void StaticInitializer_869_NewUserWizardOptionCardControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardOptionCardControl).TypeHandle);
        }

        private void StaticInitializer_870_NewUserWizardPurchaseOptionsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardPurchaseOptionsView).TypeHandle);
        }

        private void StaticInitializer_871_NewUserWizardPurchaseOptionsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardPurchaseOptionsViewModel).TypeHandle);
        }

        private void StaticInitializer_872_NewUserWizardRestorePackagePickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardRestorePackagePickerView).TypeHandle);
        }

        private void StaticInitializer_873_NewUserWizardRestorePackagePickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardRestorePackagePickerViewModel).TypeHandle);
        }

        private void StaticInitializer_874_NewUserWizardRestorePageSetErrorView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardRestorePageSetErrorView).TypeHandle);
        }

        private void StaticInitializer_875_NewUserWizardRestorePageSetErrorViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardRestorePageSetErrorViewModel).TypeHandle);
        }

        private void StaticInitializer_876_NewUserWizardRestoreView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardRestoreView).TypeHandle);
        }

        private void StaticInitializer_877_NewUserWizardRestoreViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardRestoreViewModel).TypeHandle);
        }

        private void StaticInitializer_878_NewUserWizardSplashView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardSplashView).TypeHandle);
        }

        private void StaticInitializer_879_NewUserWizardSplashViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardSplashViewModel).TypeHandle);
        }

        private void StaticInitializer_880_TabListViewItemSelectedToBackgroundConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.TabListViewItemSelectedToBackgroundConverter).TypeHandle);
        }

        private void StaticInitializer_881_TabListViewItemSelectedToForegroundConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.TabListViewItemSelectedToForegroundConverter).TypeHandle);
        }

        private void StaticInitializer_882_ItemIsSelectedToBorderBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.ItemIsSelectedToBorderBrushConverter).TypeHandle);
        }

        private void StaticInitializer_885_NewUserWizardUserProfileView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardUserProfileView).TypeHandle);
        }

        private void StaticInitializer_886_NewUserWizardUserProfileViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardUserProfileViewModel).TypeHandle);
        }

        private void StaticInitializer_887_NewUserWizardView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardView).TypeHandle);
        }

        private void StaticInitializer_888_NewUserWizardViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardViewModel).TypeHandle);
        }

        private void StaticInitializer_889_DownloadableItemStateTrigger()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.DownloadableItemStateTrigger).TypeHandle);
        }

        private void StaticInitializer_890_DownloadableItemFetchState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.DownloadableItemFetchState).TypeHandle);
        }

        private void StaticInitializer_891_NewUserWizardVoiceView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardVoiceView).TypeHandle);
        }

        private void StaticInitializer_892_NewUserWizardVoiceViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardVoiceViewModel).TypeHandle);
        }

        private void StaticInitializer_893_NewUserWizardVoiceItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.NewUser.NewUserWizardVoiceItem).TypeHandle);
        }

        private void StaticInitializer_894_PlayStateToSymbolIcon()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PlayStateToSymbolIcon).TypeHandle);
        }

        private void StaticInitializer_895_PronunciationExceptionEditorView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionEditorView).TypeHandle);
        }

        private void StaticInitializer_896_PronunciationExceptionEditorViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionEditorViewModel).TypeHandle);
        }

        private void StaticInitializer_897_PronunciationExceptionImportDataTemplateSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionImportDataTemplateSelector).TypeHandle);
        }

        private void StaticInitializer_898_PronunciationExceptionImportStyleSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionImportStyleSelector).TypeHandle);
        }

        private void StaticInitializer_899_PronunciationExceptionImportView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionImportView).TypeHandle);
        }

        private void StaticInitializer_900_PronunciationExceptionImportViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionImportViewModel).TypeHandle);
        }

        private void StaticInitializer_901_TtsVoiceInfo()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Briteza.Tts.TtsVoiceInfo).TypeHandle);
        }

        private void StaticInitializer_902_PronunciationExceptionsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsView).TypeHandle);
        }

        private void StaticInitializer_903_PronunciationExceptionsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsViewModel).TypeHandle);
        }

        private void StaticInitializer_904_PronunciationExceptionViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionViewModel).TypeHandle);
        }

        private void StaticInitializer_905_UserDescriptorEditorDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserDescriptorEditorDialogView).TypeHandle);
        }

        private void StaticInitializer_906_UserDescriptorEditorDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserDescriptorEditorDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_907_UserPickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserPickerView).TypeHandle);
        }

        private void StaticInitializer_908_UserPickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserPickerViewModel).TypeHandle);
        }

        private void StaticInitializer_909_UserPickerItemInfo()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserPickerItemInfo).TypeHandle);
        }

        private void StaticInitializer_910_UserSettingsDataTrackingResetOptionsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsDataTrackingResetOptionsView).TypeHandle);
        }

        private void StaticInitializer_911_UserSettingsDataTrackingView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsDataTrackingView).TypeHandle);
        }

        private void StaticInitializer_912_UserSettingsDataTrackingViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsDataTrackingViewModel).TypeHandle);
        }

        private void StaticInitializer_913_UserSettingsGoogleConsentDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsGoogleConsentDialogView).TypeHandle);
        }

        private void StaticInitializer_914_UserSettingsGoogleConsentDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsGoogleConsentDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_915_UserSettingsPanelView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsPanelView).TypeHandle);
        }

        private void StaticInitializer_916_UserSettingsPanelViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsPanelViewModel).TypeHandle);
        }

        private void StaticInitializer_917_EditorPanelViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.EditorPanelViewModelBase<global::Snap.Core.Common.UserSettingsCategory>).TypeHandle);
        }

        private void StaticInitializer_918_PropertyViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.PropertyViewModel<global::Snap.Core.ViewModels.Common.EnumItem<global::Snap.Core.Common.UserSettingsCategory>>).TypeHandle);
        }

        private void StaticInitializer_919_UserSettingsPreferencesSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsPreferencesSubEditorType).TypeHandle);
        }

        private void StaticInitializer_920_UserSettingsPreferencesView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsPreferencesView).TypeHandle);
        }

        private void StaticInitializer_921_UserSettingsPreferencesViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsPreferencesViewModel).TypeHandle);
        }

        private void StaticInitializer_922_UserSettingsResetPredictionsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsResetPredictionsView).TypeHandle);
        }

        private void StaticInitializer_923_UserSettingsResetPredictionsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsResetPredictionsViewModel).TypeHandle);
        }

        private void StaticInitializer_924_UserSettingsSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsSubEditorType).TypeHandle);
        }

        private void StaticInitializer_925_UserSettingsView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsView).TypeHandle);
        }

        private void StaticInitializer_926_UserSettingsViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.UserSettingsViewModel).TypeHandle);
        }

        private void StaticInitializer_927_WelderiaMovAccountLoginDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.WelderiaMovAccountLoginDialogView).TypeHandle);
        }

        private void StaticInitializer_928_WelderiaMovAccountLoginDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload.WelderiaMovAccountLoginDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_929_ElevenLabsApiKeyDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.ElevenLabsApiKeyDialogView).TypeHandle);
        }

        private void StaticInitializer_930_ElevenLabsApiKeyDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload.ElevenLabsApiKeyDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_931_VoicePickerFilterChipStrip()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoicePickerFilterChipStrip).TypeHandle);
        }

        private void StaticInitializer_932_SubVoicePickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.SubVoicePickerView).TypeHandle);
        }

        private void StaticInitializer_933_VoicePickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload.VoicePickerViewModel).TypeHandle);
        }

        private void StaticInitializer_934_LocalizablePropertyViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.LocalizablePropertyViewModel<global::Briteza.Tts.TtsVoiceInfo>).TypeHandle);
        }

        private void StaticInitializer_935_PropertyViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.PropertyViewModel<global::Briteza.Tts.TtsVoiceInfo>).TypeHandle);
        }

        private void StaticInitializer_936_VoiceAccountView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoiceAccountView).TypeHandle);
        }

        private void StaticInitializer_937_VoiceAccountViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload.VoiceAccountViewModel).TypeHandle);
        }

        private void StaticInitializer_938_VoicePickerDataTemplateSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoicePickerDataTemplateSelector).TypeHandle);
        }

        private void StaticInitializer_939_VoicePickerItemStyleSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoicePickerItemStyleSelector).TypeHandle);
        }

        private void StaticInitializer_940_InstallStateTrigger()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.InstallStateTrigger).TypeHandle);
        }

        private void StaticInitializer_941_VoiceDownloadStyles()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoiceDownloadStyles).TypeHandle);
        }

        private void StaticInitializer_942_VoiceEngineStoreView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoiceEngineStoreView).TypeHandle);
        }

        private void StaticInitializer_943_VoiceEngineStoreViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload.VoiceEngineStoreViewModel).TypeHandle);
        }

        private void StaticInitializer_944_VoicePickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoicePickerView).TypeHandle);
        }

        private void StaticInitializer_945_GuidedWalkthroughOverlayControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.GuidedWalkthrough.GuidedWalkthroughOverlayControl).TypeHandle);
        }

        private void StaticInitializer_946_GuideHighlight()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.GuidedWalkthrough.GuideHighlight).TypeHandle);
        }

        private void StaticInitializer_947_DummyTargetViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.GuidedWalkthrough.DummyTargetViewModel).TypeHandle);
        }

        private void StaticInitializer_948_GuidedWalkthroughPageView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.GuidedWalkthrough.GuidedWalkthroughPageView).TypeHandle);
        }

        private void StaticInitializer_949_GuidedWalkthroughPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.GuidedWalkthrough.GuidedWalkthroughPageViewModel).TypeHandle);
        }

        private void StaticInitializer_950_GuidedWalkthroughPathwaysView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.GuidedWalkthrough.GuidedWalkthroughPathwaysView).TypeHandle);
        }

        private void StaticInitializer_951_GuidedWalkthroughPathwaysViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.GuidedWalkthrough.GuidedWalkthroughPathwaysViewModel).TypeHandle);
        }

        private void StaticInitializer_952_CanvasControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl).TypeHandle);
        }

        private void StaticInitializer_953_CanvasDevice()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Graphics.Canvas.CanvasDevice).TypeHandle);
        }

        private void StaticInitializer_955_GuidedWalkthroughView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.GuidedWalkthrough.GuidedWalkthroughView).TypeHandle);
        }

        private void StaticInitializer_956_GuidedWalkthroughViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.GuidedWalkthrough.GuidedWalkthroughViewModel).TypeHandle);
        }

        private void StaticInitializer_957_GuidedWalkthroughPageInfo()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.GuidedWalkthrough.GuidedWalkthroughViewModel.GuidedWalkthroughPageInfo).TypeHandle);
        }

        private void StaticInitializer_958_ScanGroupEditorColorPickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.ScanGroupEditor.ScanGroupEditorColorPickerView).TypeHandle);
        }

        private void StaticInitializer_959_ScanGroupEditorColorPickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.ScanGroupEditor.ScanGroupEditorColorPickerViewModel).TypeHandle);
        }

        private void StaticInitializer_960_ScanGroupEditorPropertiesView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.ScanGroupEditor.ScanGroupEditorPropertiesView).TypeHandle);
        }

        private void StaticInitializer_961_ScanGroupEditorPropertiesViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.ScanGroupEditor.ScanGroupEditorPropertiesViewModel).TypeHandle);
        }
    }
}
