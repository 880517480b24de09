#pragma warning disable 436
namespace Snap.Windows.WinUI.Common.Snap_Windows_WinUI_Common_XamlTypeInfo
{
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Automation;
    using global::Microsoft.UI.Xaml.Shapes;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;
    using global::Microsoft.UI.Xaml.Media.Imaging;
    using global::Microsoft.UI.Xaml.Navigation;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Markup;
    using global::Microsoft.UI.Xaml.Resources;
    using global::Windows.UI.Text;
    internal partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(global::System.String typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if(0 == global::System.String.CompareOrdinal(_typeNameTable[i], typeName))
                {
                    return i;
                }
            }
            return -1;
        }

        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i=0; i<_typeTable.Length; i++)
            {
                if(type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }
        private object Activate_0_PrintablePageWithImage() { return new global::Snap.Windows.WinUI.Common.Printing.PrintablePageWithImage(); }
        private object Activate_6_CompositionImage() { return new global::Snap.Windows.WinUI.Common.Views.Common.CompositionImage(); }
        private object Activate_17_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing(); }
        private object Activate_22_SplashWindow() { return new global::Snap.Windows.WinUI.Common.SplashWindow(); }
        private object Activate_32_BritezaColorToStringConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BritezaColorToStringConverter(); }
        private object Activate_33_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.BritezaColorToStringValueConverter>(); }
        private object Activate_35_SwitchHotKeyConverter() { return new global::Snap.Windows.WinUI.Common.Converters.SwitchHotKeyConverter(); }
        private object Activate_36_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.SwitchHotKeyValueConverter>(); }
        private object Activate_37_HighlightTypeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.HighlightTypeConverter(); }
        private object Activate_38_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.AccessMethodHighlightTypeValueConverter>(); }
        private object Activate_39_WindowsControlModeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WindowsControlModeConverter(); }
        private object Activate_40_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.WindowsControlModeValueConverter>(); }
        private object Activate_41_DwellFeedbackConverter() { return new global::Snap.Windows.WinUI.Common.Converters.DwellFeedbackConverter(); }
        private object Activate_42_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.DwellFeedbackValueConverter>(); }
        private object Activate_43_StaticFeedbackConverter() { return new global::Snap.Windows.WinUI.Common.Converters.StaticFeedbackConverter(); }
        private object Activate_44_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.StaticFeedbackValueConverter>(); }
        private object Activate_45_ActivationMethodConverter() { return new global::Snap.Windows.WinUI.Common.Converters.ActivationMethodConverter(); }
        private object Activate_46_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.ActivationMethodValueConverter>(); }
        private object Activate_47_AccessMethodTypeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.AccessMethodTypeConverter(); }
        private object Activate_48_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.AccessMethodTypeValueConverter>(); }
        private object Activate_49_NavigationTypeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.NavigationTypeConverter(); }
        private object Activate_50_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.NavigationTypeValueConverter>(); }
        private object Activate_51_SystemSettingsCategoryConverter() { return new global::Snap.Windows.WinUI.Common.Converters.SystemSettingsCategoryConverter(); }
        private object Activate_52_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.SystemSettingsCategoryValueConverter>(); }
        private object Activate_53_UserSettingsCategoryConverter() { return new global::Snap.Windows.WinUI.Common.Converters.UserSettingsCategoryConverter(); }
        private object Activate_54_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.UserSettingsCategoryValueConverter>(); }
        private object Activate_55_PageSetSettingsCategoryConverter() { return new global::Snap.Windows.WinUI.Common.Converters.PageSetSettingsCategoryConverter(); }
        private object Activate_56_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.PageSetSettingsCategoryValueConverter>(); }
        private object Activate_57_PageEditorCategoryConverter() { return new global::Snap.Windows.WinUI.Common.Converters.PageEditorCategoryConverter(); }
        private object Activate_58_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.PageEditorCategoryValueConverter>(); }
        private object Activate_59_ButtonEditorCategoryConverter() { return new global::Snap.Windows.WinUI.Common.Converters.ButtonEditorCategoryConverter(); }
        private object Activate_60_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.ButtonEditorCategoryValueConverter>(); }
        private object Activate_61_ButtonVisibilityStateToOpacityConverter() { return new global::Snap.Windows.WinUI.Common.Converters.ButtonVisibilityStateToOpacityConverter(); }
        private object Activate_62_ButtonMarginConverter() { return new global::Snap.Windows.WinUI.Common.Converters.ButtonMarginConverter(); }
        private object Activate_63_BoolToNullableBoolConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BoolToNullableBoolConverter(); }
        private object Activate_64_BoolToOpacityConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BoolToOpacityConverter(); }
        private object Activate_65_InvertedBoolConverter() { return new global::Snap.Windows.WinUI.Common.Converters.InvertedBoolConverter(); }
        private object Activate_66_BoolToVisibleConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BoolToVisibleConverter(); }
        private object Activate_67_InvertedBoolToVisibleConverter() { return new global::Snap.Windows.WinUI.Common.Converters.InvertedBoolToVisibleConverter(); }
        private object Activate_68_StringKeyToValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.StringKeyToValueConverter(); }
        private object Activate_69_CommandAutoPushVisibilityConverter() { return new global::Snap.Windows.WinUI.Common.Converters.CommandAutoPushVisibilityConverter(); }
        private object Activate_70_ObjectToBoolConverter() { return new global::Snap.Windows.WinUI.Common.Converters.ObjectToBoolConverter(); }
        private object Activate_71_PageSortToIndexConverter() { return new global::Snap.Windows.WinUI.Common.Converters.PageSortToIndexConverter(); }
        private object Activate_72_PageSetSourceToIndexConverter() { return new global::Snap.Windows.WinUI.Common.Converters.PageSetSourceToIndexConverter(); }
        private object Activate_73_ScanTypeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.ScanTypeConverter(); }
        private object Activate_74_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.ScanTypeValueConverter>(); }
        private object Activate_75_ScanPatternConverter() { return new global::Snap.Windows.WinUI.Common.Converters.ScanPatternConverter(); }
        private object Activate_76_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.ScanPatternValueConverter>(); }
        private object Activate_77_AutoScanAfterSpeakingConverter() { return new global::Snap.Windows.WinUI.Common.Converters.AutoScanAfterSpeakingConverter(); }
        private object Activate_78_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.AutoScanAfterSpeakingValueConverter>(); }
        private object Activate_79_BehaviorSupportEditorButtonLabelConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BehaviorSupportEditorButtonLabelConverter(); }
        private object Activate_80_BorderThicknessTypeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BorderThicknessTypeConverter(); }
        private object Activate_81_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.Button.BorderThicknessTypeValueConverter>(); }
        private object Activate_82_SmartSymLayoutConverter() { return new global::Snap.Windows.WinUI.Common.Converters.SmartSymLayoutConverter(); }
        private object Activate_83_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.Button.SmartSymLayoutValueConverter>(); }
        private object Activate_84_BritezaColorToNativeColorBrushConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BritezaColorToNativeColorBrushConverter(); }
        private object Activate_85_FloatToThicknessConverter() { return new global::Snap.Windows.WinUI.Common.Converters.FloatToThicknessConverter(); }
        private object Activate_86_BritezaFontStyleToFontWeightConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BritezaFontStyleToFontWeightConverter(); }
        private object Activate_87_StringToVisibilityConverter() { return new global::Snap.Windows.WinUI.Common.Converters.StringToVisibilityConverter(); }
        private object Activate_88_NullObjectToVisibleConverter() { return new global::Snap.Windows.WinUI.Common.Converters.NullObjectToVisibleConverter(); }
        private object Activate_89_NonNullObjectToVisibleConverter() { return new global::Snap.Windows.WinUI.Common.Converters.NonNullObjectToVisibleConverter(); }
        private object Activate_90_IrDeviceTypeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.IrDeviceTypeConverter(); }
        private object Activate_91_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.Common.Command.IR.IrDeviceTypeValueConverter>(); }
        private object Activate_92_FontNameToFontFamilyConverter() { return new global::Snap.Windows.WinUI.Common.Converters.FontNameToFontFamilyConverter(); }
        private object Activate_93_ModeToVisibilityConverter() { return new global::Snap.Windows.WinUI.Common.Converters.ModeToVisibilityConverter(); }
        private object Activate_94_InflectionModeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.InflectionModeConverter(); }
        private object Activate_95_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.Button.Content.InflectionTargetValueConverter>(); }
        private object Activate_96_PredictorTypeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.PredictorTypeConverter(); }
        private object Activate_97_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.PredictorButtonTypeValueConverter>(); }
        private object Activate_98_AccessMethodHighlightThicknessConverter() { return new global::Snap.Windows.WinUI.Common.Converters.AccessMethodHighlightThicknessConverter(); }
        private object Activate_99_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodHighlightThicknessValueConverter>(); }
        private object Activate_100_ToolbarLocationConverter() { return new global::Snap.Windows.WinUI.Common.Converters.ToolbarLocationConverter(); }
        private object Activate_101_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.PageSet.ToolbarLocationValueConverter>(); }
        private object Activate_102_KeyTypeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.KeyTypeConverter(); }
        private object Activate_103_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.KeyTypeValueConverter>(); }
        private object Activate_104_DateTimeToDateTimeOffsetConverter() { return new global::Snap.Windows.WinUI.Common.Converters.DateTimeToDateTimeOffsetConverter(); }
        private object Activate_105_SystemDayOfWeekToWindowsDayOfWeekConverter() { return new global::Snap.Windows.WinUI.Common.Converters.SystemDayOfWeekToWindowsDayOfWeekConverter(); }
        private object Activate_106_BoolToTimePickerClockIdentifierConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BoolToTimePickerClockIdentifierConverter(); }
        private object Activate_107_PageSetScanGroupTypeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.PageSetScanGroupTypeConverter(); }
        private object Activate_108_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.PageSetScanGroupTypeValueConverter>(); }
        private object Activate_109_HorizontalAlignmentConverter() { return new global::Snap.Windows.WinUI.Common.Converters.HorizontalAlignmentConverter(); }
        private object Activate_110_HorizontalTextAlignmentConverter() { return new global::Snap.Windows.WinUI.Common.Converters.HorizontalTextAlignmentConverter(); }
        private object Activate_111_VerticalAlignmentConverter() { return new global::Snap.Windows.WinUI.Common.Converters.VerticalAlignmentConverter(); }
        private object Activate_112_UriToMediaPlaybackSourceConverter() { return new global::Snap.Windows.WinUI.Common.Converters.UriToMediaPlaybackSourceConverter(); }
        private object Activate_113_UriToImageSourceConverter() { return new global::Snap.Windows.WinUI.Common.Converters.UriToImageSourceConverter(); }
        private object Activate_114_BritezaColorToUIColorConverter() { return new global::Snap.Windows.WinUI.Common.Converters.BritezaColorToUIColorConverter(); }
        private object Activate_115_IBritezaImageToImageSourceConverter() { return new global::Snap.Windows.WinUI.Common.Converters.IBritezaImageToImageSourceConverter(); }
        private object Activate_116_NavigationBarBackButtonDirectionConverter() { return new global::Snap.Windows.WinUI.Common.Converters.NavigationBarBackButtonDirectionConverter(); }
        private object Activate_117_LayoutDirectionToFlowDirectionConverter() { return new global::Snap.Windows.WinUI.Common.Converters.LayoutDirectionToFlowDirectionConverter(); }
        private object Activate_118_SymbolSearchModeToIntConverter() { return new global::Snap.Windows.WinUI.Common.Converters.SymbolSearchModeToIntConverter(); }
        private object Activate_119_InvertedBoolToScrollModeConverter() { return new global::Snap.Windows.WinUI.Common.Converters.InvertedBoolToScrollModeConverter(); }
        private object Activate_127_AccessibilitySelectableViewModel() { return new global::Snap.Core.ViewModels.Common.AccessibilitySelectableViewModel(); }
        private object Activate_129_AccessibleButton() { return new global::Snap.Windows.WinUI.Common.Views.Common.AccessibleButton(); }
        private object Activate_130_SnapButton() { return new global::Snap.Windows.WinUI.Common.Views.Common.SnapButton(); }
        private object Activate_132_SnapDropShadowButton() { return new global::Snap.Windows.WinUI.Common.Views.Common.SnapDropShadowButton(); }
        private object Activate_136_NavigationBarButton() { return new global::Snap.Windows.WinUI.Common.Views.Common.NavigationBarButton(); }
        private object Activate_137_NavigationBar() { return new global::Snap.Windows.WinUI.Common.Views.Common.NavigationBar(); }
        private object Activate_138_SnapTextBox() { return new global::Snap.Windows.WinUI.Common.Views.Common.SnapTextBox(); }
        private object Activate_142_BadgeAlertIndicator() { return new global::Snap.Windows.WinUI.Common.Views.Common.BadgeAlertIndicator(); }
        private object Activate_145_SnapButtonContentTemplateSelector() { return new global::Snap.Windows.WinUI.Common.Views.Common.SnapButtonContentTemplateSelector(); }
        private object Activate_148_RoundedCornerProgressBar() { return new global::Snap.Windows.WinUI.Common.Views.Common.RoundedCornerProgressBar(); }
        private object Activate_149_ProgressBar() { return new global::Microsoft.UI.Xaml.Controls.ProgressBar(); }
        private object Activate_152_DropShadowPanel() { return new global::Snap.Windows.WinUI.Common.Views.Common.DropShadowPanel(); }
        private object Activate_162_SnapListViewItemPresenter() { return new global::Snap.Windows.WinUI.Common.Views.Common.SnapListViewItemPresenter(); }
        private object Activate_170_SmartSymControl() { return new global::Snap.Windows.WinUI.Common.Views.Common.SmartSymControl(); }
        private object Activate_188_SinglePageGridView() { return new global::Snap.Windows.WinUI.Common.Views.Common.SinglePageGridView(); }
        private object Activate_207_IsPlayingToSymbolConverter() { return new global::Snap.Windows.WinUI.Common.Views.Common.IsPlayingToSymbolConverter(); }
        private object Activate_208_SwitchListViewItem() { return new global::Snap.Windows.WinUI.Common.Views.Editor.SwitchListViewItem(); }
        private object Activate_209_AudioOutputDevicePickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.AudioOutputDevicePickerView(); }
        private object Activate_224_ColorInfoDataTemplateSelector() { return new global::Snap.Windows.WinUI.Common.Views.Common.ColorInfoDataTemplateSelector(); }
        private object Activate_225_SectionHeaderListViewItem() { return new global::Snap.Windows.WinUI.Common.Views.Editor.SectionHeaderListViewItem(); }
        private object Activate_226_StandardListViewItem() { return new global::Snap.Windows.WinUI.Common.Views.Common.StandardListViewItem(); }
        private object Activate_228_ColorInfoPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.ColorInfoPickerView(); }
        private object Activate_234_ColorToTransparentImageVisibilityConverter() { return new global::Snap.Windows.WinUI.Common.Views.Common.ColorToTransparentImageVisibilityConverter(); }
        private object Activate_235_ColorPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.ColorPickerView(); }
        private object Activate_241_BoolStateTrigger() { return new global::Snap.Windows.WinUI.Common.Views.Common.BoolStateTrigger(); }
        private object Activate_247_ColorPicker() { return new global::Microsoft.UI.Xaml.Controls.ColorPicker(); }
        private object Activate_255_EnumPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.EnumPickerView(); }
        private object Activate_261_EyeGazeTrackStatusView() { return new global::Snap.Windows.WinUI.Common.Views.Common.EyeGazeTrackStatusView(); }
        private object Activate_265_GenericFontPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.GenericFontPickerView(); }
        private object Activate_267_GridDimensionCustomPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.GridDimensionCustomPickerView(); }
        private object Activate_274_GridDimensionCanvasControl() { return new global::Snap.Windows.WinUI.Common.Views.Common.GridDimensionCanvasControl(); }
        private object Activate_275_DisclosureListViewItem() { return new global::Snap.Windows.WinUI.Common.Views.Editor.DisclosureListViewItem(); }
        private object Activate_277_GridDimensionPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.GridDimensionPickerView(); }
        private object Activate_282_GroupedEnumPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.GroupedEnumPickerView(); }
        private object Activate_286_LanguagePickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.LanguagePickerView(); }
        private object Activate_289_LanguageVoiceEditorView() { return new global::Snap.Windows.WinUI.Common.Views.Common.LanguageVoiceEditorView(); }
        private object Activate_293_DeletableListViewItemContent() { return new global::Snap.Windows.WinUI.Common.Views.Editor.DeletableListViewItemContent(); }
        private object Activate_294_PreviewStateTrigger() { return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload.PreviewStateTrigger(); }
        private object Activate_295_LanguageVoicesView() { return new global::Snap.Windows.WinUI.Common.Views.Common.LanguageVoicesView(); }
        private object Activate_299_PagePickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.PagePickerView(); }
        private object Activate_304_PageInfoDataTemplateSelector() { return new global::Snap.Windows.WinUI.Common.Views.Common.PageInfoDataTemplateSelector(); }
        private object Activate_305_PageInfoStyleSelector() { return new global::Snap.Windows.WinUI.Common.Views.Common.PageInfoStyleSelector(); }
        private object Activate_307_PagePickerStyles() { return new global::Snap.Windows.WinUI.Common.Views.Common.PagePickerStyles(); }
        private object Activate_313_OrientationStateTrigger() { return new global::Snap.Windows.WinUI.Common.Views.Common.OrientationStateTrigger(); }
        private object Activate_314_RadioButtonGroup() { return new global::Snap.Windows.WinUI.Common.Views.Common.RadioButtonGroup(); }
        private object Activate_317_WizardNavigationStackView() { return new global::Snap.Windows.WinUI.Common.Views.Common.WizardNavigationStackView(); }
        private object Activate_327_ScrollableGridPageView() { return new global::Snap.Windows.WinUI.Common.Views.Common.ScrollableGridPageView(); }
        private object Activate_337_SimpleLanguagePickerView() { return new global::Snap.Windows.WinUI.Common.Views.Common.SimpleLanguagePickerView(); }
        private object Activate_339_StoreProductView() { return new global::Snap.Windows.WinUI.Common.Views.Common.StoreProductView(); }
        private object Activate_347_TextInputView() { return new global::Snap.Windows.WinUI.Common.Views.Common.TextInputView(); }
        private object Activate_354_UserLoginView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.UserSettings.UserLoginView(); }
        private object Activate_359_WizardPageBase() { return new global::Snap.Windows.WinUI.Common.Views.Editor.WizardPageBase(); }
        private object Activate_360_UserLoginWizardPageView() { return new global::Snap.Windows.WinUI.Common.Views.Common.UserLoginWizardPageView(); }
        private object Activate_363_WebView2() { return new global::Microsoft.UI.Xaml.Controls.WebView2(); }
        private object Activate_382_NotificationViewModel() { return new global::Snap.Core.ViewModels.Content.NotificationViewModel(); }
        private object Activate_390_GridAlignedButtonViewModel() { return new global::Snap.Core.ViewModels.Common.GridAlignedButtonViewModel(); }
        private object Activate_405_ShareOtherButtonViewModel() { return new global::Snap.Core.ViewModels.Content.ShareOtherButtonViewModel(); }
        private object Activate_413_EqualsToValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.EqualsToValueConverter(); }
        private object Activate_414_AutomationIdConverter() { return new global::Snap.Windows.WinUI.Common.Converters.AutomationIdConverter(); }
        private object Activate_415_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Windows.WinUI.Common.Converters.AccessibilityIdentifierConverter<object>>(); }
        private object Activate_416_SearchableButton() { return new global::Snap.Windows.WinUI.Common.Views.Common.SearchableButton(); }
        private object Activate_417_SearchableViewModel() { return new global::Snap.Core.ViewModels.Common.SearchableViewModel(); }
        private object Activate_420_ButtonSearchData() { return new global::Snap.Core.EntityModel.ButtonSearchData(); }
        private object Activate_432_DataTrackingFlyoutMainView() { return new global::Snap.Windows.WinUI.Common.Views.DataTracking.DataTrackingFlyoutMainView(); }
        private object Activate_436_DataTrackingFlyoutResetOptionsView() { return new global::Snap.Windows.WinUI.Common.Views.DataTracking.DataTrackingFlyoutResetOptionsView(); }
        private object Activate_440_ButtonEditorAccessSettingsView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorAccessSettingsView(); }
        private object Activate_443_ColorSwatchListViewItem() { return new global::Snap.Windows.WinUI.Common.Views.Editor.ColorSwatchListViewItem(); }
        private object Activate_445_ButtonEditorAppearanceView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorAppearanceView(); }
        private object Activate_447_ButtonEditorBoldFontView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorBoldFontView(); }
        private object Activate_449_CheckListViewItem() { return new global::Snap.Windows.WinUI.Common.Views.Editor.CheckListViewItem(); }
        private object Activate_450_ButtonEditorBorderThicknessView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorBorderThicknessView(); }
        private object Activate_453_ButtonEditorContentView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorContentView(); }
        private object Activate_455_ButtonEditorEyeGazeDwellTimeView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorEyeGazeDwellTimeView(); }
        private object Activate_457_ButtonEditorLinkView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorLinkView(); }
        private object Activate_466_ButtonEditorPowerUserView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorPowerUserView(); }
        private object Activate_469_ButtonEditorPreferencesView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorPreferencesView(); }
        private object Activate_471_LabelTextBoxControl() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.LabelTextBoxControl(); }
        private object Activate_472_ImageAndTextBoxListViewItem() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ImageAndTextBoxListViewItem(); }
        private object Activate_473_TextBoxListViewItem() { return new global::Snap.Windows.WinUI.Common.Views.Editor.TextBoxListViewItem(); }
        private object Activate_474_ButtonEditorTypePickerView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.ButtonEditorTypePickerView(); }
        private object Activate_491_VisitOptionsView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.Content.VisitOptionsView(); }
        private object Activate_496_InflectorTypePickerView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.Content.InflectorTypePickerView(); }
        private object Activate_501_IconDisclosureListViewItem() { return new global::Snap.Windows.WinUI.Common.Views.Editor.IconDisclosureListViewItem(); }
        private object Activate_507_FontPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.FontPickerView(); }
        private object Activate_509_FontSizePickerView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.FontSizePickerView(); }
        private object Activate_511_LinkIndicatorStylePickerView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.LinkIndicatorStylePickerView(); }
        private object Activate_513_SmartSymLayoutPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Button.SmartSymLayoutPickerView(); }
        private object Activate_515_ResetAccessItParametersView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt.ResetAccessItParametersView(); }
        private object Activate_517_SendKeyboardKeyKeyPickerView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt.SendKeyboardKeyKeyPickerView(); }
        private object Activate_520_SendKeyboardKeyParametersView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt.SendKeyboardKeyParametersView(); }
        private object Activate_522_ClickTypeValueConverter() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt.ClickTypeValueConverter(); }
        private object Activate_523_WinUiNativeValueConverter() { return new global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.AccessItClickTypeValueConverter>(); }
        private object Activate_525_SendMouseClicksParametersView() { return new global::Snap.Windows.WinUI.Common.Views.Editor.Common.Command.AccessIt.SendMouseClicksParametersView(); }
    }
}
