#pragma warning disable 1591

namespace Snap.Windows.WinUI.Common.Snap_Windows_WinUI_Common_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal partial class XamlTypeInfoProvider
    {
        private object Activate_528_SendMouseMovementParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt.SendMouseMovementParametersView();
        }
        private object Activate_531_SendTextParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt.SendTextParametersView();
        }
        private object Activate_533_BehaviorSupportButtonEditorView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.BehaviorSupportButtonEditorView();
        }
        private object Activate_536_ChangeAccessMethodParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.ChangeAccessMethodParametersView();
        }
        private object Activate_540_BehaviorSupportButtonContentListViewItem()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.BehaviorSupportButtonContentListViewItem();
        }
        private object Activate_541_CommandPickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.CommandPickerView();
        }
        private object Activate_542_FirstThenParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.FirstThenParametersView();
        }
        private object Activate_547_RemoteButtonPickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemoteButtonPickerView();
        }
        private object Activate_550_RemoteButton()
        {
            return new global::Snap.Core.EntityModel.RemoteButton();
        }
        private object Activate_551_RemoteEditorView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemoteEditorView();
        }
        private object Activate_553_RemotePickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemotePickerView();
        }
        private object Activate_556_RemoteWizardBrandView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemoteWizard.RemoteWizardBrandView();
        }
        private object Activate_560_RemoteWizardDeviceTypeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemoteWizard.RemoteWizardDeviceTypeView();
        }
        private object Activate_563_RemoteWizardRunView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.RemoteWizard.RemoteWizardRunView();
        }
        private object Activate_568_ItemFooterListViewItem()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.ItemFooterListViewItem();
        }
        private object Activate_569_SendIrSignalParametersEditorView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IR.SendIrSignalParametersEditorView();
        }
        private object Activate_571_LaunchApplicationParameterEditorView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.LaunchApplicationParameterEditorView();
        }
        private object Activate_573_LaunchStudentCenterEditorViewModel()
        {
            return new global::Snap.Core.ViewModels.Editor.Common.Command.LaunchStudentCenterEditorViewModel();
        }
        private object Activate_575_LaunchStudentCenterParameterEditorView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.LaunchStudentCenterParameterEditorView();
        }
        private object Activate_577_LinkParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.LinkParametersView();
        }
        private object Activate_579_MiniScheduleParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.MiniScheduleParametersView();
        }
        private object Activate_581_ItemTypeIsActivityToVisibilityConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.ItemTypeIsActivityToVisibilityConverter();
        }
        private object Activate_582_ItemTypeIsFolderToVisibilityConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.ItemTypeIsFolderToVisibilityConverter();
        }
        private object Activate_586_OpenDashboardParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.OpenDashboardParametersView();
        }
        private object Activate_588_OpenKeyboardParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.OpenKeyboardParametersView();
        }
        private object Activate_590_SwitchListWithButtonViewItem()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListWithButtonViewItem();
        }
        private object Activate_592_PlayYouTubeVideoParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.PlayYouTubeVideoParametersView();
        }
        private object Activate_595_ScriptParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.ScriptParametersView();
        }
        private object Activate_597_SetVolumeParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.SetVolumeParametersView();
        }
        private object Activate_599_SwitchPageSetParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.SwitchPageSetParametersView();
        }
        private object Activate_601_IntToMinutesStringConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.IntToMinutesStringConverter();
        }
        private object Activate_602_VisualTimerParametersView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.VisualTimerParametersView();
        }
        private object Activate_604_EditorCommandView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.EditorCommandView();
        }
        private object Activate_608_EditorPanelModeToIndexConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.EditorPanelModeToIndexConverter();
        }
        private object Activate_617_EditorDisclosureSymbolDirectionConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.EditorDisclosureSymbolDirectionConverter();
        }
        private object Activate_618_SwitchInfoListViewItem()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SwitchInfoListViewItem();
        }
        private object Activate_619_NegativeDoubleConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.NegativeDoubleConverter();
        }
        private object Activate_620_VisibilityToggleMenuFlyoutItem()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.VisibilityToggleMenuFlyoutItem();
        }
        private object Activate_622_ImageMenuFlyoutItem()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Common.ImageMenuFlyoutItem();
        }
        private object Activate_623_EditorPanelButton()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.EditorPanelButton();
        }
        private object Activate_626_ExportPackageDescriptionView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.ImportExport.ExportPackageDescriptionView();
        }
        private object Activate_628_ExportPackageInProgressView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.ImportExport.ExportPackageInProgressView();
        }
        private object Activate_631_ExportPackageLocalView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.ImportExport.ExportPackageLocalView();
        }
        private object Activate_633_ExportPackageShareView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.ImportExport.ExportPackageShareView();
        }
        private object Activate_635_ImportPackageDownloadView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.ImportExport.ImportPackageDownloadView();
        }
        private object Activate_637_PackageInfoItemDataTemplateSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.ImportExport.PackageInfoItemDataTemplateSelector();
        }
        private object Activate_638_PackageInfoItemStyleSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.ImportExport.PackageInfoItemStyleSelector();
        }
        private object Activate_639_ImportPackagePickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.ImportExport.ImportPackagePickerView();
        }
        private object Activate_641_CreatePageSetPickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.CreatePageSetPickerView();
        }
        private object Activate_642_CreatePageSetPickerViewModel()
        {
            return new global::Snap.Core.ViewModels.Editor.PageSet.CreatePageSetPickerViewModel();
        }
        private object Activate_644_GenericFontSizePickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.GenericFontSizePickerView();
        }
        private object Activate_648_GenericGridMarginFactorPickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.GenericGridMarginFactorPickerView();
        }
        private object Activate_650_GhostGridDimensionView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.GhostGridDimensionView();
        }
        private object Activate_652_NavigationButtonEditorView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.NavigationButtonEditorView();
        }
        private object Activate_654_NewPageSetNameView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.NewPageSetNameView();
        }
        private object Activate_657_PageSetAboutView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetAboutView();
        }
        private object Activate_660_PageSetAdaptiveButtonsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetAdaptiveButtonsView();
        }
        private object Activate_663_PageSetContentDeveloperView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetContentDeveloperView();
        }
        private object Activate_667_LanguageSettingsTemplateSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.LanguageSettingsTemplateSelector();
        }
        private object Activate_668_PageSetLanguageSettingsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetLanguageSettingsView();
        }
        private object Activate_674_PageSetLinkIndicatorStyleView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetLinkIndicatorStyleView();
        }
        private object Activate_677_PageSetPickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetPickerView();
        }
        private object Activate_688_PageSetPreferencesView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetPreferencesView();
        }
        private object Activate_692_GridDimensionPickerDataTemplateSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.GridDimensionPickerDataTemplateSelector();
        }
        private object Activate_693_PageSetPreferredGridDimensionView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetPreferredGridDimensionView();
        }
        private object Activate_695_PageSetScanGroupAudioCueControl()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetScanGroupAudioCueControl();
        }
        private object Activate_697_PageSetScanGroupSettingsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetScanGroupSettingsView();
        }
        private object Activate_704_PageSetSettingsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetSettingsView();
        }
        private object Activate_706_ColorInfoToSolidColorBrushConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Common.ColorInfoToSolidColorBrushConverter();
        }
        private object Activate_708_PageSetStyleView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetStyleView();
        }
        private object Activate_710_ExportPagesPickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.ExportPagesPickerView();
        }
        private object Activate_714_ImportPagesInProgressView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.ImportPagesInProgressView();
        }
        private object Activate_715_ImportPagesInProgressViewModel()
        {
            return new global::Snap.Core.ViewModels.Editor.Page.ImportPagesInProgressViewModel();
        }
        private object Activate_716_ImportPagesLocalView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.ImportPagesLocalView();
        }
        private object Activate_718_AllowSelectionToSelectionModeValueConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.AllowSelectionToSelectionModeValueConverter();
        }
        private object Activate_719_ImportPagesPickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.ImportPagesPickerView();
        }
        private object Activate_723_PageEditorAppearanceView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorAppearanceView();
        }
        private object Activate_725_PageEditorGridSizeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorGridSizeView();
        }
        private object Activate_727_PageEditorMessageBarView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorMessageBarView();
        }
        private object Activate_729_PageEditorNameView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorNameView();
        }
        private object Activate_735_PageEditorPowerUserView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorPowerUserView();
        }
        private object Activate_737_PageEditorPrintingView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorPrintingView();
        }
        private object Activate_739_PageImportExportView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.PageImportExportView();
        }
        private object Activate_741_PagePrintingOptionsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.PagePrintingOptionsView();
        }
        private object Activate_743_PagePrintingProgressView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.Page.PagePrintingProgressView();
        }
        private object Activate_747_SystemSettingsAboutView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsAboutView();
        }
        private object Activate_751_VideoLinkControl()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.VideoLinkControl();
        }
        private object Activate_753_SystemSettingsHelpAndTutorialsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsHelpAndTutorialsView();
        }
        private object Activate_759_SystemSettingsPasscodeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsPasscodeView();
        }
        private object Activate_762_SystemSettingsPowerUserView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsPowerUserView();
        }
        private object Activate_765_SystemSettingsPreferencesView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsPreferencesView();
        }
        private object Activate_767_SystemSettingsSecondaryDisplayView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsSecondaryDisplayView();
        }
        private object Activate_770_SystemSettingsStoreView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsStoreView();
        }
        private object Activate_772_SymbolSetPickerDataTemplateSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SymbolSetPickerDataTemplateSelector();
        }
        private object Activate_773_SymbolSetInstallStateTrigger()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SymbolSetInstallStateTrigger();
        }
        private object Activate_775_SystemSettingsSymbolSetsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.SystemSettings.SystemSettingsSymbolSetsView();
        }
        private object Activate_778_AccessMethodSettingFeedbackVoiceView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingFeedbackVoiceView();
        }
        private object Activate_781_AccessMethodSettingHighlightView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingHighlightView();
        }
        private object Activate_784_AccessMethodSettingHoldReleaseTimeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingHoldReleaseTimeView();
        }
        private object Activate_787_AccessMethodSettingScanningAutoscanAfterView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningAutoscanAfterView();
        }
        private object Activate_789_AccessMethodSettingScanningPassesView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningPassesView();
        }
        private object Activate_794_AccessMethodSettingScanningPatternView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningPatternView();
        }
        private object Activate_797_AccessMethodSettingScanningTypeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingScanningTypeView();
        }
        private object Activate_801_AccessMethodSettingsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodSettingsView();
        }
        private object Activate_804_IsInstalledToForegroundColorConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.IsInstalledToForegroundColorConverter();
        }
        private object Activate_805_AccessMethodTypeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.AccessMethodTypeView();
        }
        private object Activate_810_GazeSelectionActivationTypeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GazeSelectionActivationTypeView();
        }
        private object Activate_814_GazeSelectionFeedbackView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GazeSelectionFeedbackView();
        }
        private object Activate_818_GazeSelectionOffscreenMenuView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GazeSelectionOffscreenMenuView();
        }
        private object Activate_820_IsAvailableToForegroundColorConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.IsAvailableToForegroundColorConverter();
        }
        private object Activate_821_GazeSelectionWindowsControlTypeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GazeSelectionWindowsControlTypeView();
        }
        private object Activate_823_GenericAccessTimeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.GenericAccessTimeView();
        }
        private object Activate_826_MouseDwellSelectionTypeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access.MouseDwellSelectionTypeView();
        }
        private object Activate_829_BackupUserLoginConflictView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.BackupUserLoginConflictView();
        }
        private object Activate_831_BackupUserToQuadaDorNameView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.BackupUserToQuadaDorNameView();
        }
        private object Activate_833_NewUserWizardAccessMethodView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardAccessMethodView();
        }
        private object Activate_837_NewUserWizardActivationKeyView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardActivationKeyView();
        }
        private object Activate_839_NewUserWizardLoginSubView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardLoginSubView();
        }
        private object Activate_841_NewUserWizardClaimLoginView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardClaimLoginView();
        }
        private object Activate_844_NewUserWizardCommunicationTypeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardCommunicationTypeView();
        }
        private object Activate_846_NewUserWizardDownloadInProgressView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardDownloadInProgressView();
        }
        private object Activate_848_NewUserWizardEulaView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardEulaView();
        }
        private object Activate_850_NewUserWizardFinalizeStateTrigger()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardFinalizeStateTrigger();
        }
        private object Activate_852_NewUserWizardFinalizeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardFinalizeView();
        }
        private object Activate_854_GridSizeItemDataTemplateSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.GridSizeItemDataTemplateSelector();
        }
        private object Activate_855_NewUserWizardGridSizeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardGridSizeView();
        }
        private object Activate_858_NewUserWizardInitializeView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardInitializeView();
        }
        private object Activate_862_NewUserWizardLoginView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardLoginView();
        }
        private object Activate_864_NewUserWizardPageSetCategoryView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardPageSetCategoryView();
        }
        private object Activate_867_NewUserWizardPageSetView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardPageSetView();
        }
        private object Activate_869_NewUserWizardOptionCardControl()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardOptionCardControl();
        }
        private object Activate_870_NewUserWizardPurchaseOptionsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardPurchaseOptionsView();
        }
        private object Activate_872_NewUserWizardRestorePackagePickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardRestorePackagePickerView();
        }
        private object Activate_874_NewUserWizardRestorePageSetErrorView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardRestorePageSetErrorView();
        }
        private object Activate_876_NewUserWizardRestoreView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardRestoreView();
        }
        private object Activate_878_NewUserWizardSplashView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardSplashView();
        }
        private object Activate_880_TabListViewItemSelectedToBackgroundConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.TabListViewItemSelectedToBackgroundConverter();
        }
        private object Activate_881_TabListViewItemSelectedToForegroundConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.TabListViewItemSelectedToForegroundConverter();
        }
        private object Activate_882_ItemIsSelectedToBorderBrushConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.ItemIsSelectedToBorderBrushConverter();
        }
        private object Activate_885_NewUserWizardUserProfileView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardUserProfileView();
        }
        private object Activate_889_DownloadableItemStateTrigger()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.DownloadableItemStateTrigger();
        }
        private object Activate_891_NewUserWizardVoiceView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser.NewUserWizardVoiceView();
        }
        private object Activate_894_PlayStateToSymbolIcon()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PlayStateToSymbolIcon();
        }
        private object Activate_897_PronunciationExceptionImportDataTemplateSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionImportDataTemplateSelector();
        }
        private object Activate_898_PronunciationExceptionImportStyleSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionImportStyleSelector();
        }
        private object Activate_901_TtsVoiceInfo()
        {
            return new global::Briteza.Tts.TtsVoiceInfo();
        }
        private object Activate_902_PronunciationExceptionsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions.PronunciationExceptionsView();
        }
        private object Activate_907_UserPickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserPickerView();
        }
        private object Activate_910_UserSettingsDataTrackingResetOptionsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsDataTrackingResetOptionsView();
        }
        private object Activate_911_UserSettingsDataTrackingView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsDataTrackingView();
        }
        private object Activate_920_UserSettingsPreferencesView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsPreferencesView();
        }
        private object Activate_922_UserSettingsResetPredictionsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsResetPredictionsView();
        }
        private object Activate_925_UserSettingsView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserSettingsView();
        }
        private object Activate_931_VoicePickerFilterChipStrip()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoicePickerFilterChipStrip();
        }
        private object Activate_932_SubVoicePickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.SubVoicePickerView();
        }
        private object Activate_936_VoiceAccountView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoiceAccountView();
        }
        private object Activate_938_VoicePickerDataTemplateSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoicePickerDataTemplateSelector();
        }
        private object Activate_939_VoicePickerItemStyleSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoicePickerItemStyleSelector();
        }
        private object Activate_940_InstallStateTrigger()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.InstallStateTrigger();
        }
        private object Activate_941_VoiceDownloadStyles()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoiceDownloadStyles();
        }
        private object Activate_944_VoicePickerView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.VoicePickerView();
        }
        private object Activate_945_GuidedWalkthroughOverlayControl()
        {
            return new global::Snap.Windows.WinUI.Common.Views.GuidedWalkthrough.GuidedWalkthroughOverlayControl();
        }
        private object Activate_948_GuidedWalkthroughPageView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.GuidedWalkthrough.GuidedWalkthroughPageView();
        }
        private object Activate_950_GuidedWalkthroughPathwaysView()
        {
            return new global::Snap.Windows.WinUI.Common.Views.GuidedWalkthrough.GuidedWalkthroughPathwaysView();
        }
        private object Activate_952_CanvasControl()
        {
            return new global::Microsoft.Graphics.Canvas.UI.Xaml.CanvasControl();
        }
        private object Activate_953_CanvasDevice()
        {
            return new global::Microsoft.Graphics.Canvas.CanvasDevice();
        }
        private object Activate_962_ScanGroup()
        {
            return new global::Snap.Core.EntityModel.ScanGroup();
        }
        private object Activate_971_ButtonSearchDataTemplateSelector()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Search.ButtonSearchDataTemplateSelector();
        }
        private object Activate_991_SyncActionButton()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Sync.SyncActionButton();
        }
        private object Activate_992_SyncInfoButton()
        {
            return new global::Snap.Windows.WinUI.Common.Views.Sync.SyncInfoButton();
        }
        private object Activate_998_ValidWordToForegroundColorConverter()
        {
            return new global::Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor.ValidWordToForegroundColorConverter();
        }
        private object Activate_999_VocabularyPlannerSearchAndShowAttachedProperties()
        {
            return new global::Snap.Windows.WinUI.Common.Views.VocabPlanner.VocabularyPlannerSearchAndShowAttachedProperties();
        }
        private object Activate_1005_VocabList()
        {
            return new global::Snap.Core.EntityModel.VocabList();
        }
        private object Activate_1019_VocabPlannerOffObfuscatorViewModel()
        {
            return new global::Snap.Core.ViewModels.VocabPlanner.VocabPlannerOffObfuscatorViewModel();
        }
    }
}
