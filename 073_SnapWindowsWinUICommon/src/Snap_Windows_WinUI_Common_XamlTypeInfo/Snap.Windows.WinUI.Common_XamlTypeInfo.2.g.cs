#pragma warning disable 1591

namespace Snap.Windows.WinUI.Common.Snap_Windows_WinUI_Common_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private object Activate_1051_TreeViewNode()
        {
            return new global::Windows.UI.Xaml.Controls.TreeViewNode();
        }

        private object Activate_1055_TreeViewNode()
        {
            return new global::Microsoft.UI.Xaml.Controls.TreeViewNode();
        }

        private void StaticInitializer_0_PrintablePageWithImage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Printing.PrintablePageWithImage).TypeHandle);
        }

        private void StaticInitializer_2_DataContextControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.DataContextControl).TypeHandle);
        }

        private void StaticInitializer_4_DataContextHandler()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.DataContextHandler).TypeHandle);
        }

        private void StaticInitializer_6_CompositionImage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.CompositionImage).TypeHandle);
        }

        private void StaticInitializer_8_IBritezaImage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.Common.IBritezaImage).TypeHandle);
        }

        private void StaticInitializer_9_SnapPrintPageView()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Printing.SnapPrintPageView).TypeHandle);
        }

        private void StaticInitializer_10_SnapPrintPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Printing.SnapPrintPageViewModel).TypeHandle);
        }

        private void StaticInitializer_11_SnapViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.SnapViewModelBase).TypeHandle);
        }

        private void StaticInitializer_12_MvxViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MvvmCross.ViewModels.MvxViewModel).TypeHandle);
        }

        private void StaticInitializer_13_MvxNotifyPropertyChanged()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MvvmCross.ViewModels.MvxNotifyPropertyChanged).TypeHandle);
        }

        private void StaticInitializer_14_MvxMainThreadDispatchingObject()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MvvmCross.Base.MvxMainThreadDispatchingObject).TypeHandle);
        }

        private void StaticInitializer_16_PageSetViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Core.ViewModels.Content.PageSetViewModel).TypeHandle);
        }

        private void StaticInitializer_17_ProgressRing()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle);
        }

        private void StaticInitializer_20_ProgressRingTemplateSettings()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle);
        }

        private void StaticInitializer_22_SplashWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.SplashWindow).TypeHandle);
        }

        private void StaticInitializer_24_Color()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);
        }

        private void StaticInitializer_25_ValueType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);
        }

        private void StaticInitializer_26_Byte()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Byte).TypeHandle);
        }

        private void StaticInitializer_27_CornerRadius()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.CornerRadius).TypeHandle);
        }

        private void StaticInitializer_28_Thickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        }

        private void StaticInitializer_29_GridLength()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.GridLength).TypeHandle);
        }

        private void StaticInitializer_30_GridUnitType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.GridUnitType).TypeHandle);
        }

        private void StaticInitializer_31_Enum()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);
        }

        private void StaticInitializer_32_BritezaColorToStringConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BritezaColorToStringConverter).TypeHandle);
        }

        private void StaticInitializer_33_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.BritezaColorToStringValueConverter>).TypeHandle);
        }

        private void StaticInitializer_34_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter).TypeHandle);
        }

        private void StaticInitializer_35_SwitchHotKeyConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.SwitchHotKeyConverter).TypeHandle);
        }

        private void StaticInitializer_36_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.SwitchHotKeyValueConverter>).TypeHandle);
        }

        private void StaticInitializer_37_HighlightTypeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.HighlightTypeConverter).TypeHandle);
        }

        private void StaticInitializer_38_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.AccessMethodHighlightTypeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_39_WindowsControlModeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WindowsControlModeConverter).TypeHandle);
        }

        private void StaticInitializer_40_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.WindowsControlModeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_41_DwellFeedbackConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.DwellFeedbackConverter).TypeHandle);
        }

        private void StaticInitializer_42_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.DwellFeedbackValueConverter>).TypeHandle);
        }

        private void StaticInitializer_43_StaticFeedbackConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.StaticFeedbackConverter).TypeHandle);
        }

        private void StaticInitializer_44_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.StaticFeedbackValueConverter>).TypeHandle);
        }

        private void StaticInitializer_45_ActivationMethodConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.ActivationMethodConverter).TypeHandle);
        }

        private void StaticInitializer_46_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.ActivationMethodValueConverter>).TypeHandle);
        }

        private void StaticInitializer_47_AccessMethodTypeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.AccessMethodTypeConverter).TypeHandle);
        }

        private void StaticInitializer_48_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.AccessMethodTypeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_49_NavigationTypeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.NavigationTypeConverter).TypeHandle);
        }

        private void StaticInitializer_50_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.NavigationTypeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_51_SystemSettingsCategoryConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.SystemSettingsCategoryConverter).TypeHandle);
        }

        private void StaticInitializer_52_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.SystemSettingsCategoryValueConverter>).TypeHandle);
        }

        private void StaticInitializer_53_UserSettingsCategoryConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.UserSettingsCategoryConverter).TypeHandle);
        }

        private void StaticInitializer_54_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.UserSettingsCategoryValueConverter>).TypeHandle);
        }

        private void StaticInitializer_55_PageSetSettingsCategoryConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.PageSetSettingsCategoryConverter).TypeHandle);
        }

        private void StaticInitializer_56_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.PageSetSettingsCategoryValueConverter>).TypeHandle);
        }

        private void StaticInitializer_57_PageEditorCategoryConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.PageEditorCategoryConverter).TypeHandle);
        }

        private void StaticInitializer_58_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.PageEditorCategoryValueConverter>).TypeHandle);
        }

        private void StaticInitializer_59_ButtonEditorCategoryConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.ButtonEditorCategoryConverter).TypeHandle);
        }

        private void StaticInitializer_60_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.ButtonEditorCategoryValueConverter>).TypeHandle);
        }

        private void StaticInitializer_61_ButtonVisibilityStateToOpacityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.ButtonVisibilityStateToOpacityConverter).TypeHandle);
        }

        private void StaticInitializer_62_ButtonMarginConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.ButtonMarginConverter).TypeHandle);
        }

        private void StaticInitializer_63_BoolToNullableBoolConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BoolToNullableBoolConverter).TypeHandle);
        }

        private void StaticInitializer_64_BoolToOpacityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BoolToOpacityConverter).TypeHandle);
        }

        private void StaticInitializer_65_InvertedBoolConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.InvertedBoolConverter).TypeHandle);
        }

        private void StaticInitializer_66_BoolToVisibleConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BoolToVisibleConverter).TypeHandle);
        }

        private void StaticInitializer_67_InvertedBoolToVisibleConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.InvertedBoolToVisibleConverter).TypeHandle);
        }

        private void StaticInitializer_68_StringKeyToValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.StringKeyToValueConverter).TypeHandle);
        }

        private void StaticInitializer_69_CommandAutoPushVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.CommandAutoPushVisibilityConverter).TypeHandle);
        }

        private void StaticInitializer_70_ObjectToBoolConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.ObjectToBoolConverter).TypeHandle);
        }

        private void StaticInitializer_71_PageSortToIndexConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.PageSortToIndexConverter).TypeHandle);
        }

        private void StaticInitializer_72_PageSetSourceToIndexConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.PageSetSourceToIndexConverter).TypeHandle);
        }

        private void StaticInitializer_73_ScanTypeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.ScanTypeConverter).TypeHandle);
        }

        private void StaticInitializer_74_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.ScanTypeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_75_ScanPatternConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.ScanPatternConverter).TypeHandle);
        }

        private void StaticInitializer_76_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.ScanPatternValueConverter>).TypeHandle);
        }

        private void StaticInitializer_77_AutoScanAfterSpeakingConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.AutoScanAfterSpeakingConverter).TypeHandle);
        }

        private void StaticInitializer_78_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.AutoScanAfterSpeakingValueConverter>).TypeHandle);
        }

        private void StaticInitializer_79_BehaviorSupportEditorButtonLabelConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BehaviorSupportEditorButtonLabelConverter).TypeHandle);
        }

        private void StaticInitializer_80_BorderThicknessTypeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BorderThicknessTypeConverter).TypeHandle);
        }

        private void StaticInitializer_81_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.Button.BorderThicknessTypeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_82_SmartSymLayoutConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.SmartSymLayoutConverter).TypeHandle);
        }

        private void StaticInitializer_83_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.Button.SmartSymLayoutValueConverter>).TypeHandle);
        }

        private void StaticInitializer_84_BritezaColorToNativeColorBrushConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BritezaColorToNativeColorBrushConverter).TypeHandle);
        }

        private void StaticInitializer_85_FloatToThicknessConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.FloatToThicknessConverter).TypeHandle);
        }

        private void StaticInitializer_86_BritezaFontStyleToFontWeightConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BritezaFontStyleToFontWeightConverter).TypeHandle);
        }

        private void StaticInitializer_87_StringToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.StringToVisibilityConverter).TypeHandle);
        }

        private void StaticInitializer_88_NullObjectToVisibleConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.NullObjectToVisibleConverter).TypeHandle);
        }

        private void StaticInitializer_89_NonNullObjectToVisibleConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.NonNullObjectToVisibleConverter).TypeHandle);
        }

        private void StaticInitializer_90_IrDeviceTypeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.IrDeviceTypeConverter).TypeHandle);
        }

        private void StaticInitializer_91_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.Common.Command.IR.IrDeviceTypeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_92_FontNameToFontFamilyConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.FontNameToFontFamilyConverter).TypeHandle);
        }

        private void StaticInitializer_93_ModeToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.ModeToVisibilityConverter).TypeHandle);
        }

        private void StaticInitializer_94_InflectionModeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.InflectionModeConverter).TypeHandle);
        }

        private void StaticInitializer_95_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.Button.Content.InflectionTargetValueConverter>).TypeHandle);
        }

        private void StaticInitializer_96_PredictorTypeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.PredictorTypeConverter).TypeHandle);
        }

        private void StaticInitializer_97_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.PredictorButtonTypeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_98_AccessMethodHighlightThicknessConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.AccessMethodHighlightThicknessConverter).TypeHandle);
        }

        private void StaticInitializer_99_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.UserSettings.Access.AccessMethodHighlightThicknessValueConverter>).TypeHandle);
        }

        private void StaticInitializer_100_ToolbarLocationConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.ToolbarLocationConverter).TypeHandle);
        }

        private void StaticInitializer_101_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Editor.PageSet.ToolbarLocationValueConverter>).TypeHandle);
        }

        private void StaticInitializer_102_KeyTypeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.KeyTypeConverter).TypeHandle);
        }

        private void StaticInitializer_103_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.KeyTypeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_104_DateTimeToDateTimeOffsetConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.DateTimeToDateTimeOffsetConverter).TypeHandle);
        }

        private void StaticInitializer_105_SystemDayOfWeekToWindowsDayOfWeekConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.SystemDayOfWeekToWindowsDayOfWeekConverter).TypeHandle);
        }

        private void StaticInitializer_106_BoolToTimePickerClockIdentifierConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BoolToTimePickerClockIdentifierConverter).TypeHandle);
        }

        private void StaticInitializer_107_PageSetScanGroupTypeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.PageSetScanGroupTypeConverter).TypeHandle);
        }

        private void StaticInitializer_108_WinUiNativeValueConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.WinUiNativeValueConverter<global::Snap.Core.ViewModels.Converters.PageSetScanGroupTypeValueConverter>).TypeHandle);
        }

        private void StaticInitializer_109_HorizontalAlignmentConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.HorizontalAlignmentConverter).TypeHandle);
        }

        private void StaticInitializer_110_HorizontalTextAlignmentConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.HorizontalTextAlignmentConverter).TypeHandle);
        }

        private void StaticInitializer_111_VerticalAlignmentConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.VerticalAlignmentConverter).TypeHandle);
        }

        private void StaticInitializer_112_UriToMediaPlaybackSourceConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.UriToMediaPlaybackSourceConverter).TypeHandle);
        }

        private void StaticInitializer_113_UriToImageSourceConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.UriToImageSourceConverter).TypeHandle);
        }

        private void StaticInitializer_114_BritezaColorToUIColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.BritezaColorToUIColorConverter).TypeHandle);
        }

        private void StaticInitializer_115_IBritezaImageToImageSourceConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.IBritezaImageToImageSourceConverter).TypeHandle);
        }

        private void StaticInitializer_116_NavigationBarBackButtonDirectionConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.NavigationBarBackButtonDirectionConverter).TypeHandle);
        }

        private void StaticInitializer_117_LayoutDirectionToFlowDirectionConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.LayoutDirectionToFlowDirectionConverter).TypeHandle);
        }

        private void StaticInitializer_118_SymbolSearchModeToIntConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.SymbolSearchModeToIntConverter).TypeHandle);
        }

        private void StaticInitializer_119_InvertedBoolToScrollModeConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Converters.InvertedBoolToScrollModeConverter).TypeHandle);
        }

        private void StaticInitializer_120_SnapDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Snap.Windows.WinUI.Common.Views.Common.SnapDialog).TypeHandle);
        }
    }
}

#pragma warning restore 1591
