using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Markup;

namespace Snap.Windows.WinUI.OEM.Snap_Windows_WinUI_OEM_XamlTypeInfo
{
    /// <summary>
    /// Looks up XAML types for <see cref="XamlMetaDataProvider"/>. The app declares no XAML types
    /// of its own, so each lookup goes to the providers of the libraries whose types the XAML uses:
    /// the WinUI controls (XamlControlsResources in App.xaml) and Snap.Windows.WinUI.Common (the
    /// pages). A constructible type wins over a return-type stub, as in the XAML compiler's
    /// provider; this is that provider's lookup in its plainest form, as Snap.csproj turns off the
    /// compiler's own.
    /// </summary>
    internal class XamlTypeInfoProvider
    {
        private List<IXamlMetadataProvider> _otherProviders;

        private List<IXamlMetadataProvider> OtherProviders
        {
            get
            {
                if (_otherProviders is null)
                {
                    _otherProviders = new List<IXamlMetadataProvider>
                    {
                        new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider(),
                        new global::Snap.Windows.WinUI.Common.Snap_Windows_WinUI_Common_XamlTypeInfo.XamlMetaDataProvider()
                    };
                }
                return _otherProviders;
            }
        }

        public IXamlType GetXamlTypeByType(Type type)
        {
            IXamlType foundXamlType = null;
            foreach (var provider in OtherProviders)
            {
                var xamlType = provider.GetXamlType(type);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    foundXamlType = xamlType;
                }
            }
            return foundXamlType;
        }

        public IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            IXamlType foundXamlType = null;
            foreach (var provider in OtherProviders)
            {
                var xamlType = provider.GetXamlType(typeName);
                if (xamlType != null)
                {
                    if (xamlType.IsConstructible)
                    {
                        return xamlType;
                    }
                    foundXamlType = xamlType;
                }
            }
            return foundXamlType;
        }
    }
}
