using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions;


namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions
{

    #region Helper Classes

    /// <summary>
    /// This explains how to handle showing an empty message should there be no voices.
    /// </summary>
    public class PronunciationExceptionImportDataTemplateSelector : DataTemplateSelector
    {

        /// <summary>
        /// Standard template for regular items
        /// </summary>
        public DataTemplate StandardTemplate { get; set; }

        /// <summary>
        /// Template when there are no results to show
        /// </summary>
        public DataTemplate NoResultsTemplate { get; set; }

        /// <summary>
        /// Returns a template per the included item.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        protected override DataTemplate SelectTemplateCore
            (
            object item,
            DependencyObject container
            )
            => item is NoPronunciationExceptionVoicesStub ? NoResultsTemplate : StandardTemplate;
    }

    /// <summary>
    /// Style counterpart of <see cref="PronunciationExceptionImportDataTemplateSelector"/>.
    /// </summary>
    public class PronunciationExceptionImportStyleSelector : StyleSelector
    {

        /// <summary>
        /// Standard style for standard items
        /// </summary>
        public Style StandardStyle { get; set; }

        /// <summary>
        /// Style for results in presence of no data items (stubs)
        /// </summary>
        public Style NoResultsStyle { get; set; }

        /// <summary>
        /// Returns a style according to the passed-in item.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        protected override Style SelectStyleCore
            (
            object item,
            DependencyObject container
            )
            => item is NoPronunciationExceptionVoicesStub ? NoResultsStyle : StandardStyle;

    }
    #endregion
}
