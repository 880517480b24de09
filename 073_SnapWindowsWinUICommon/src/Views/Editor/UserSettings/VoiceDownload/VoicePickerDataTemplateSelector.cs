#pragma warning disable 1591

using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// Class VoicePickerDataTemplateSelector.
    /// Implements the <see cref="Microsoft.UI.Xaml.Controls.DataTemplateSelector" />
    /// </summary>
    /// <seealso cref="Microsoft.UI.Xaml.Controls.DataTemplateSelector" />
    public class VoicePickerDataTemplateSelector : Microsoft.UI.Xaml.Controls.DataTemplateSelector
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the installed data template.
        /// />
        /// </summary>
        /// <value>The installed data template.</value>
        public Microsoft.UI.Xaml.DataTemplate InstalledDataTemplate { get; set; }
        /// <summary>
        /// Gets or sets the downloadable data template.
        /// />
        /// </summary>
        /// <value>The downloadable data template.</value>
        public Microsoft.UI.Xaml.DataTemplate DownloadableDataTemplate { get; set; }
        /// <summary>
        /// Gets or sets the link data template.
        /// />
        /// </summary>
        /// <value>The link data template.</value>
        public Microsoft.UI.Xaml.DataTemplate LinkDataTemplate { get; set; }
        /// <summary>
        /// Gets or sets the message data template.
        /// />
        /// </summary>
        /// <value>The message data template.</value>
        public Microsoft.UI.Xaml.DataTemplate MessageDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the purchasable data template.
        /// />
        /// </summary>
        /// <value>The purchasable data template.</value>
        public Microsoft.UI.Xaml.DataTemplate PurchasableDataTemplate { get; set; }

        /// <summary>
        /// Gets or sets the welderia mov data template.
        /// />
        /// </summary>
        /// <value>The welderia mov data template.</value>
        public Microsoft.UI.Xaml.DataTemplate WelderiaMovDataTemplate { get; set; }

        #endregion
        #region Protected Methods

        /// <summary>
        /// When implemented in a derived class, returns a <see cref="T:Microsoft.UI.Xaml.DataTemplate"></see> based on custom logic.
        /// />
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>The <see cref="T:Microsoft.UI.Xaml.DataTemplate"></see> to use.</returns>
        protected override Microsoft.UI.Xaml.DataTemplate SelectTemplateCore(object item, Microsoft.UI.Xaml.DependencyObject container)
        {
            // Items that do not derive from VoicePickerItemInfoBase, including null, skip the
            // switch and get the base selector's result.
            if(item is VoicePickerItemInfoBase voice)
            {
                // Each item type maps to its own template property. A property that was never
                // assigned is still null, and that null is returned for its type. A new
                // VoicePickerItemType value needs its own case and template property here;
                // otherwise it falls through to the base call below.
                switch(voice.Type)
                {
                    case VoicePickerItemType.Installed:
                        return InstalledDataTemplate;
                    case VoicePickerItemType.Downloadable:
                        return DownloadableDataTemplate;
                    case VoicePickerItemType.Link:
                        return LinkDataTemplate;
                    case VoicePickerItemType.Message:
                        return MessageDataTemplate;
                    case VoicePickerItemType.Purchasable:
                        return PurchasableDataTemplate;
                    case VoicePickerItemType.WelderiaMov:
                        return WelderiaMovDataTemplate;
                }
            }
            // Reached for non-voice items and for any Type value without a case above.
            return base.SelectTemplateCore(item, container);
        }
        #endregion
    }
}
