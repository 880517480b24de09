using System;
using Windows.Foundation.Metadata;
using Microsoft.UI.Xaml.Markup;

namespace Snap.Windows.WinUI.OEM.Snap_Windows_WinUI_OEM_XamlTypeInfo
{
    /// <summary>
    /// XamlMetaDataProvider
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2503")]
    [System.Diagnostics.DebuggerNonUserCode()]
#pragma warning disable 0169 // The field is never used
    [global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.Markup.IXamlMetadataProvider")]
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.Snap_Windows_WinUI_OEMVtableClasses.Snap_Windows_WinUI_OEM_Snap_Windows_WinUI_OEM_XamlTypeInfo_XamlMetaDataProviderWinRTTypeDetails))]
    public sealed class XamlMetaDataProvider : IXamlMetadataProvider
#pragma warning restore 0169 // The field is never used
    {
        private XamlTypeInfoProvider _provider;

        private XamlTypeInfoProvider Provider
        {
            get
            {
                if(_provider is null)
                {
                    _provider = new XamlTypeInfoProvider();
                }
                return _provider;
            }
        }
        [DefaultOverload]
        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(global::System.Type type)
        {
            return Provider.GetXamlTypeByType(type);
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlType(string fullName)
        {
            return Provider.GetXamlTypeByName(fullName);
        }

        public XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return new XmlnsDefinition[0];
        }
    }
}
