/*
 * Turns System.Drawing colors into WinUI solid color brushes for MvvmCross, and registers the
 * MvvmCross color value converters under the names bindings use.
 */
using MvvmCross.Base;
using MvvmCross.Converters;
using MvvmCross.Plugin.Color;

using DrawingColor = System.Drawing.Color;

// The .NET color is not available on WinUI.
namespace Snap.Windows.WinUI.Common;

public class SnapMvvmCrossNativeColor : MvvmCross.UI.IMvxNativeColor
{

    public object ToNative(DrawingColor sysColor)
    {
        return new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(sysColor.A, sysColor.R, sysColor.G, sysColor.B));
    }

    /// <summary>
    /// AddOrOverwrite replaces any converter already registered under the same name, so calling
    /// this again is harmless.
    /// </summary>
    public static void RegisterColorValueConverters(IMvxValueConverterRegistry registry)
    {
        registry.AddOrOverwrite("ARGB", new MvxARGBValueConverter());
        registry.AddOrOverwrite("NativeColor", new MvxNativeColorValueConverter());
        registry.AddOrOverwrite("RGBA", new MvxRGBAValueConverter());
        registry.AddOrOverwrite("RGB", new MvxRGBValueConverter());
        registry.AddOrOverwrite("RGBIntColor", new MvxRGBIntColorValueConverter());
    }
}
