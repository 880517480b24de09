#pragma warning disable 1591

namespace Snap.Windows.WinUI.Common.Snap_Windows_WinUI_Common_XamlTypeInfo
{
    using global::System;
    using global::System.Collections.Generic;

    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_271_ParentEditorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage).TypeHandle);
        }

        private void StaticInitializer_272_IParentEditorViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Editor.IParentEditorViewModel).TypeHandle);
        }

        private void StaticInitializer_273_IMvxViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MvvmCross.ViewModels.IMvxViewModel).TypeHandle);
        }

        private void StaticInitializer_274_GridDimensionCanvasControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.GridDimensionCanvasControl).TypeHandle);
        }

        private void StaticInitializer_275_DisclosureListViewItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.DisclosureListViewItem).TypeHandle);
        }

        private void StaticInitializer_276_GridDimensionPickerSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.GridDimensionPickerSubEditorType).TypeHandle);
        }

        private void StaticInitializer_277_GridDimensionPickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.GridDimensionPickerView).TypeHandle);
        }

        private void StaticInitializer_278_GridDimensionPickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.GridDimensionPickerViewModel).TypeHandle);
        }

        private void StaticInitializer_279_LocalizablePropertyViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.LocalizablePropertyViewModel<global::System.Nullable<global::Snap.Core.Common.GridDimension>>).TypeHandle);
        }

        private void StaticInitializer_280_PropertyViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.PropertyViewModel<global::System.Nullable<global::Snap.Core.Common.GridDimension>>).TypeHandle);
        }

        private void StaticInitializer_281_GridDimension()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.Common.GridDimension).TypeHandle);
        }

        private void StaticInitializer_282_GroupedEnumPickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.GroupedEnumPickerView).TypeHandle);
        }

        private void StaticInitializer_283_GroupedEnumPickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.GroupedEnumPickerViewModel).TypeHandle);
        }

        private void StaticInitializer_284_ImportSoundDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.ImportSoundDialogView).TypeHandle);
        }

        private void StaticInitializer_285_ImportSoundDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.ImportSoundDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_286_LanguagePickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.LanguagePickerView).TypeHandle);
        }

        private void StaticInitializer_287_LanguagePickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.LanguagePickerViewModel).TypeHandle);
        }

        private void StaticInitializer_288_LanguageVoiceEditorSubEditorType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.LanguageVoiceEditorSubEditorType).TypeHandle);
        }

        private void StaticInitializer_289_LanguageVoiceEditorView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.LanguageVoiceEditorView).TypeHandle);
        }

        private void StaticInitializer_290_LanguageVoiceEditorViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.LanguageVoiceEditorViewModel).TypeHandle);
        }

        private void StaticInitializer_292_VoicePreviewState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.Services.VoicePreviewState).TypeHandle);
        }

        private void StaticInitializer_293_DeletableListViewItemContent()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.DeletableListViewItemContent).TypeHandle);
        }

        private void StaticInitializer_294_PreviewStateTrigger()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.PreviewStateTrigger).TypeHandle);
        }

        private void StaticInitializer_295_LanguageVoicesView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.LanguageVoicesView).TypeHandle);
        }

        private void StaticInitializer_296_LanguageVoicesViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.LanguageVoicesViewModel).TypeHandle);
        }

        private void StaticInitializer_297_NewPageDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.NewPageDialogView).TypeHandle);
        }

        private void StaticInitializer_298_NewPageDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.NewPageDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_299_PagePickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.PagePickerView).TypeHandle);
        }

        private void StaticInitializer_300_UnconventionalEditorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.UnconventionalEditorPage).TypeHandle);
        }

        private void StaticInitializer_301_PagePickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.PagePickerViewModel).TypeHandle);
        }

        private void StaticInitializer_302_PagePickerDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.PagePickerDialogView).TypeHandle);
        }

        private void StaticInitializer_303_PagePickerDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.PagePickerDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_304_PageInfoDataTemplateSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.PageInfoDataTemplateSelector).TypeHandle);
        }

        private void StaticInitializer_305_PageInfoStyleSelector()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.PageInfoStyleSelector).TypeHandle);
        }

        private void StaticInitializer_307_PagePickerStyles()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.PagePickerStyles).TypeHandle);
        }

        private void StaticInitializer_309_PagesPickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.PagesPickerView).TypeHandle);
        }

        private void StaticInitializer_310_PagesPickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.PagesPickerViewModel).TypeHandle);
        }

        private void StaticInitializer_311_PasscodeView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.PasscodeView).TypeHandle);
        }

        private void StaticInitializer_312_PasscodeViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.PasscodeViewModel).TypeHandle);
        }

        private void StaticInitializer_313_OrientationStateTrigger()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.OrientationStateTrigger).TypeHandle);
        }

        private void StaticInitializer_314_RadioButtonGroup()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.RadioButtonGroup).TypeHandle);
        }

        private void StaticInitializer_315_RadioButtonGroupViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.RadioButtonGroupViewModel).TypeHandle);
        }

        private void StaticInitializer_317_WizardNavigationStackView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.WizardNavigationStackView).TypeHandle);
        }

        private void StaticInitializer_319_WizardNavigationStackViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.WizardNavigationStackViewModel).TypeHandle);
        }

        private void StaticInitializer_320_WizardNavigationItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.WizardNavigationItem).TypeHandle);
        }

        private void StaticInitializer_321_RandomAccessWizardDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.RandomAccessWizardDialogView).TypeHandle);
        }

        private void StaticInitializer_322_RandomAccessWizardViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.RandomAccessWizardViewModelBase).TypeHandle);
        }

        private void StaticInitializer_323_WizardViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.WizardViewModelBase).TypeHandle);
        }

        private void StaticInitializer_324_RecordSoundDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.RecordSoundDialogView).TypeHandle);
        }

        private void StaticInitializer_325_RecordSoundMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.RecordSoundMode).TypeHandle);
        }

        private void StaticInitializer_326_RecordSoundDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.RecordSoundDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_327_ScrollableGridPageView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.ScrollableGridPageView).TypeHandle);
        }

        private void StaticInitializer_328_ScrollableGridPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.ScrollableGridPageViewModel).TypeHandle);
        }

        private void StaticInitializer_329_IEnumerable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IEnumerable<global::Snap.Core.ViewModels.Common.IGridItem>).TypeHandle);
        }

        private void StaticInitializer_330_NavigationType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.NavigationType).TypeHandle);
        }

        private void StaticInitializer_337_SimpleLanguagePickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.SimpleLanguagePickerView).TypeHandle);
        }

        private void StaticInitializer_338_SimpleLanguagePickerViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.SimpleLanguagePickerViewModel).TypeHandle);
        }

        private void StaticInitializer_339_StoreProductView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.StoreProductView).TypeHandle);
        }

        private void StaticInitializer_340_StoreProductViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.StoreProductViewModel).TypeHandle);
        }

        private void StaticInitializer_341_StoreProductState()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.StoreProductState).TypeHandle);
        }

        private void StaticInitializer_342_SymbolPickerDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.SymbolPickerDialogView).TypeHandle);
        }

        private void StaticInitializer_343_SymbolPickerDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.SymbolPickerDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_344_SymbolPickerView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.SymbolPickerView).TypeHandle);
        }

        private void StaticInitializer_345_TextEntryDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.TextEntryDialogView).TypeHandle);
        }

        private void StaticInitializer_346_TextEntryDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.TextEntryDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_347_TextInputView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.TextInputView).TypeHandle);
        }

        private void StaticInitializer_348_TextInputViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.TextInputViewModel).TypeHandle);
        }

        private void StaticInitializer_349_TextOrSoundView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.TextOrSoundView).TypeHandle);
        }

        private void StaticInitializer_350_TimePickerDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.TimePickerDialogView).TypeHandle);
        }

        private void StaticInitializer_352_Array()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Array).TypeHandle);
        }

        private void StaticInitializer_353_TimePickerDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.TimePickerDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_354_UserLoginView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserLoginView).TypeHandle);
        }

        private void StaticInitializer_355_UserLoginViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.UserLoginViewModel).TypeHandle);
        }

        private void StaticInitializer_356_LoginMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.LoginMode).TypeHandle);
        }

        private void StaticInitializer_357_UserLoginDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.UserLoginDialogView).TypeHandle);
        }

        private void StaticInitializer_358_UserLoginDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.UserLoginDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_359_WizardPageBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Editor.WizardPageBase).TypeHandle);
        }

        private void StaticInitializer_360_UserLoginWizardPageView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.UserLoginWizardPageView).TypeHandle);
        }

        private void StaticInitializer_361_UserLoginWizardPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.UserLoginWizardPageViewModel).TypeHandle);
        }

        private void StaticInitializer_362_WizardPageViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.WizardPageViewModelBase).TypeHandle);
        }

        private void StaticInitializer_363_WebView2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.WebView2).TypeHandle);
        }

        private void StaticInitializer_364_CoreWebView2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.Web.WebView2.Core.CoreWebView2).TypeHandle);
        }

        private void StaticInitializer_365_Uri()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Uri).TypeHandle);
        }

        private void StaticInitializer_366_WebDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.WebDialogView).TypeHandle);
        }

        private void StaticInitializer_367_WebDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.WebDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_368_WizardDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.WizardDialogView).TypeHandle);
        }

        private void StaticInitializer_369_YouTubeVideoPlayerDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.YouTubeVideoPlayerDialogView).TypeHandle);
        }

        private void StaticInitializer_370_YouTubeVideoPlayerDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.YouTubeVideoPlayerDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_371_BaseBehaviorSupportDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.BaseBehaviorSupportDialogView).TypeHandle);
        }

        private void StaticInitializer_372_FirstThenDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.FirstThenDialogView).TypeHandle);
        }

        private void StaticInitializer_373_FirstThenDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.FirstThenDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_374_BehaviorSupportDialogViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.BehaviorSupportDialogViewModelBase).TypeHandle);
        }

        private void StaticInitializer_375_InvalidPageDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.InvalidPageDialogView).TypeHandle);
        }

        private void StaticInitializer_376_InvalidPageDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.InvalidPageDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_377_MiniScheduleDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.MiniScheduleDialogView).TypeHandle);
        }

        private void StaticInitializer_378_MiniScheduleDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.MiniScheduleDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_379_NavigationTypeConflictDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.NavigationTypeConflictDialogView).TypeHandle);
        }

        private void StaticInitializer_380_NavigationTypeConflictDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.NavigationTypeConflictDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_381_NotificationView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.NotificationView).TypeHandle);
        }

        private void StaticInitializer_382_NotificationViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.NotificationViewModel).TypeHandle);
        }

        private void StaticInitializer_383_PageSetProductDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.PageSetProductDialogView).TypeHandle);
        }

        private void StaticInitializer_384_PageSetProductDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.PageSetProductDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_385_ModalStoreViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.ModalStoreViewModel).TypeHandle);
        }

        private void StaticInitializer_386_PremiumSymbolProductDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.PremiumSymbolProductDialogView).TypeHandle);
        }

        private void StaticInitializer_387_PremiumSymbolProductDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.PremiumSymbolProductDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_388_ReadOnlyShareTargetView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.ReadOnlyShareTargetView).TypeHandle);
        }

        private void StaticInitializer_389_ReadOnlyShareTargetViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.ReadOnlyShareTargetViewModel).TypeHandle);
        }

        private void StaticInitializer_390_GridAlignedButtonViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Common.GridAlignedButtonViewModel).TypeHandle);
        }

        private void StaticInitializer_391_RegisteredActivationKeyDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.RegisteredActivationKeyDialogView).TypeHandle);
        }

        private void StaticInitializer_392_RegisteredActivationKeyDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.RegisteredActivationKeyDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_393_ScriptDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.ScriptDialogView).TypeHandle);
        }

        private void StaticInitializer_394_ScriptDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.ScriptDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_395_IEnumerable()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IEnumerable<global::Snap.Core.ViewModels.Common.AccessibilitySelectableViewModel>).TypeHandle);
        }

        private void StaticInitializer_396_SecondaryDisplayView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.SecondaryDisplayView).TypeHandle);
        }

        private void StaticInitializer_397_SecondaryDisplayViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.SecondaryDisplayViewModel).TypeHandle);
        }

        private void StaticInitializer_398_IReadOnlyList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IReadOnlyList<string>).TypeHandle);
        }

        private void StaticInitializer_399_SecondaryDisplayIndicatorStyle()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.Services.SecondaryDisplayIndicatorStyle).TypeHandle);
        }

        private void StaticInitializer_400_DisplayInfo()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Briteza.SecondaryDisplay.DisplayInfo).TypeHandle);
        }

        private void StaticInitializer_401_ShareDialogView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.ShareDialogView).TypeHandle);
        }

        private void StaticInitializer_402_ShareDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.ShareDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_403_NativeShareDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.NativeShareDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_404_ShareOtherButtonView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Content.ShareOtherButtonView).TypeHandle);
        }

        private void StaticInitializer_405_ShareOtherButtonViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.ShareOtherButtonViewModel).TypeHandle);
        }
    }
}
#pragma warning restore 1591
