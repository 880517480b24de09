/*
 * Acts as a toggle for the page set's search engine. If a search result exists, it clears it.
 * Otherwise it searches for the message window text as a button label, starting from the current
 * page and, when the toolbar is shown, the current toolbar. The first result found is used: the
 * message window is cleared and the search is seeded from this button. Empty text or no match
 * queues a short "no matches" notification, which is skipped when the same text is already
 * showing.
 */
using Snap.Core.Common;
using Snap.Core.DataModel.SearchEngine;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.LanguageModel;
using Snap.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    /// <summary>
    /// A command that search for words.
    /// </summary>
    [Command(nameof(Strings.VocabularyFinderCmdNameKey), nameof(Strings.VocabularyFinderCmdDescKey), CommandCategoryType.MessageWindow)]
    public sealed class VocabularyFinder : CommandHandler<Button>, IButtonAutoPopulator
    {
        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return false; } }

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return false; } }

        /// <inheritdoc/>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("VocabularyFinderCmdNameKey", languageModel.CultureInfo);
        }

        /// <inheritdoc/>
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The resource image is fetched now. The factory receives a lambda that reads its Data
            // only when invoked.
            var resourceDisplayImage = CoreIoc.Provider.Resolve<IResourceService>().GetImage("vocabulary_finder_297628.emf");
            return SymbolLibrary.FactoryLibrarySymbolImage(VocabularyFinderSymbolId, () => resourceDisplayImage.Data);
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc/>
        public override void Execute(Button button)
        {
            IPageSet pageSet = button.Page.PageSet;
            IPageSetSearchEngine pageSetSearchEngine = pageSet.SearchEngine;

            // If there is a search, clear the search and return.
            if (pageSet.SearchEngine.SearchResult != null)
            {
                pageSet.SearchEngine.ClearSearchResult();
                return;
            }

            // Otherwise it is a new search, so seed the starting buttons their page or toolbar.
            List<int> startingPageOrToolbarIDs = new List<Int32> { pageSet.Navigator.CurrentPage.Id };
            // The toolbar id is added only when the toolbar location is not Off.
            if (pageSetSearchEngine.PageSet.ActiveToolBarLocation != ToolbarLocation.Off)
            {
                startingPageOrToolbarIDs.Add(pageSetSearchEngine.PageSet.CurrentToolBar.Id);
            }

            // First we will search for an exact match
            string messageWindowText = pageSet.MessageWindow.Text;

            // Null, empty or whitespace-only text skips the search and shows the notification.
            if (String.IsNullOrWhiteSpace(messageWindowText))
            {
                ShowNoResultsNotification();
                return;
            }

            // Only the first of the shortest-path results is used. An empty result set gives null
            // and leads to the notification.
            ButtonSearchResult buttonSearchResult = pageSet.SearchEngine.ShortestButtonPathsByLabel(startingPageOrToolbarIDs, messageWindowText, false, false, false).FirstOrDefault();
            if (buttonSearchResult != null)
            {
                // There was an exact match so navigate to the button.
                pageSet.MessageWindow.Clear();
                // The message window is cleared before the search is seeded from this button's id
                // and the chosen result.
                pageSet.SearchEngine.SeedSearchFromButtonCommand(button.Id, buttonSearchResult);
                return;
            }

            ShowNoResultsNotification();
        }

        /// <summary>
        /// Used with the embedded resource image as the library symbol id in GetAutoPopulateImage.
        /// </summary>
        private static int VocabularyFinderSymbolId = 297628;

        private static void ShowNoResultsNotification()
        {
            // Show a notification
            IUINotificationPublishingService uiNotificationPublishingService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
            UINotification notification = uiNotificationPublishingService.CurrentNotification;
            // Comparing by message text keeps repeated presses from queuing duplicate "no matches"
            // notifications while one is current.
            if (notification == null || notification.MessageText != Strings.NoVocabularyMatches)
            {
                uiNotificationPublishingService.QueueNotification(UINotification.CreateShort(Strings.NoVocabularyMatches));
            }
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is VocabularyFinder;
        }
    }
}
