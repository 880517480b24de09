#pragma warning disable 1591

using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload
{
    /// <summary>
    /// Class VoicePickerItemStyleSelector.
    /// Implements the <see cref="Microsoft.UI.Xaml.Controls.StyleSelector" />
    /// </summary>
    /// <seealso cref="Microsoft.UI.Xaml.Controls.StyleSelector" />
    public class VoicePickerItemStyleSelector : Microsoft.UI.Xaml.Controls.StyleSelector
    {

        #region Public Properties
        /// <summary>
        /// Gets or sets the selectable style.
        /// />
        /// </summary>
        /// <value>The selectable style.</value>
        public Microsoft.UI.Xaml.Style SelectableStyle { get; set; }

        /// <summary>
        /// Gets or sets the non selectable style.
        /// />
        /// </summary>
        /// <value>The non selectable style.</value>
        public Microsoft.UI.Xaml.Style NonSelectableStyle { get; set; }
        #endregion

        #region Protected Methods

        /// <summary>
        /// When implemented in a derived class, returns style based on custom logic.
        /// />
        /// </summary>
        /// <param name="item">The content.</param>
        /// <param name="container">The element to which the style will be applied.</param>
        /// <returns>Returns the style to apply.</returns>
        protected override Microsoft.UI.Xaml.Style SelectStyleCore(object item, Microsoft.UI.Xaml.DependencyObject container)
        {
            // Items that do not derive from VoicePickerItemInfoBase, including null, go to the
            // base selector.
            if (item is VoicePickerItemInfoBase voice)
            {
                // Only these four types are non-selectable. Installed, Link and any type not
                // listed here get SelectableStyle, so a new type is selectable unless it is added
                // to this check.
                if(voice.Type == VoicePickerItemType.Downloadable ||
                    voice.Type == VoicePickerItemType.Message ||
                    voice.Type == VoicePickerItemType.Purchasable ||
                    voice.Type == VoicePickerItemType.WelderiaMov)
                {
                    return NonSelectableStyle;
                }
                else
                {
                    return SelectableStyle;
                }
            }
            // Only non-voice items reach this point, since every voice item returns above.
            return base.SelectStyleCore(item, container);
        }
        #endregion
    }
}
