using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Snap.Core.EntityModel.Migration;
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Snap.Core.DataModel.SearchEngine.Impl;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Sync;
using Snap.Core.Sync.Impl;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;
using static Briteza.LanguageModel.Core.LanguageUtilities;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Holds only static members and nested types, so calls share no state through this class. The
    /// methods that take a SQLiteConnection expect the connection handed out inside
    /// PageSet.Execute, as the review methods do with pageSet.Execute(MethodName). The
    /// PageSet-taking methods open their own Execute scopes.
    /// </summary>
    public class PageSetUtilities
    {
        /// <summary>
        /// Shared cancellation probe for the review and iteration methods. When cancellation has
        /// been requested it writes one log line and returns true, and every caller then returns
        /// false or stops iterating at once. A null logAction is tolerated, so the probe still
        /// works when no logging is wanted.
        /// </summary>
        private static bool CheckIsCancelled(Action<string> logAction, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                logAction?.Invoke("Canceled sanity check due to user request");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Primarily helpful before submitting a page set to be turned into a sym file.
        /// 
        /// Performs sanity checks on the database to make sure there are no broken relationship between database rows
        /// and that there are no unexpected situations, like duplicated page layout settings on a given page.
        /// </summary>
        public static bool ManualReviewAndCheckPageSetPublishability(PageSet pageSet, Action<string> logAction, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Nothing logged by this method affects its result. The findings are advisory, and the
            // returned boolean comes entirely from CheckPageSetPublishability at the end, which in
            // turn runs CheckPageSetSanity. Cancellation noticed at any of the checks below still
            // returns false early.
            logAction?.Invoke("### Manual Review Begin\n");

            // Logs the three button search settings as 'Name = value' lines for the reviewer to
            // read. They are not judged and cannot fail the review.
            logAction?.Invoke($"{nameof(pageSet.ButtonSearchAllowDuplicateMatches)} = {pageSet.ButtonSearchAllowDuplicateMatches}");
            logAction?.Invoke($"{nameof(pageSet.ButtonSearchPathIsAccessible)} = {pageSet.ButtonSearchPathIsAccessible}");
            logAction?.Invoke($"{nameof(pageSet.ButtonSearchShowHiddenPaths)} = {pageSet.ButtonSearchShowHiddenPaths}\n");

            // Reads the first PageSetProperties row. The language settings collection is logged
            // only when both the serialized text and the deserialized collection are present.
            var properties = pageSet.Execute(db => db.Table<PageSetProperties>().FirstOrDefault());

            if (properties.SerializedLanguageSettingsCollection != null && properties.LanguageSettingsCollection != null)
            {
                logAction?.Invoke($"{properties.LanguageSettingsCollection}");
            }

            {
                // UnlinkedPages runs as a raw query on the connection handed in by Execute. The
                // title of each unlinked page is listed, indented, under the header line, followed
                // by a blank line.
                var unlinkedPages = pageSet.Execute(UnlinkedPages);

                if (unlinkedPages.Count != 0)
                {
                    logAction?.Invoke($"Found {unlinkedPages.Count} {nameof(Page)}(s) that is(are) not linked to:");
                    foreach (var page in unlinkedPages)
                    {
                        logAction?.Invoke("\t" + page.Title);
                    }
                    logAction?.Invoke("");
                }
            }

            // Page unique ids are captured once as a list and reused by the page layout loop
            // further down. Each id is then reloaded with LoadPage to get the full object model
            // with its buttons and layouts.
            var pageUniqueIds = pageSet.Execute<List<Guid>>(db => db.Table<Page>().Select(p => p.UniqueId).ToList());

            foreach (var pageUniqueId in pageUniqueIds)
            {
                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                var page = pageSet.LoadPage(pageUniqueId, false);

                foreach (var button in page.Buttons)
                {
                    if (CheckIsCancelled(logAction, cancellationToken))
                    {
                        return false;
                    }

                    // Groups a button's commands by their runtime type. Any type that occurs more
                    // than once, other than AccessItSendKey, is logged. For example, a sequence
                    // holding two Link commands and three AccessItSendKey commands produces a
                    // single line: '... has 2 commands of type ...Link'.
                    var commandGroups = from command in button.CommandSequence.Commands
                                        group command by command.GetType();

                    foreach (var grouping in commandGroups)
                    {
                        if (!grouping.Key.Equals(typeof(AccessItSendKey)) && grouping.Count() > 1)
                        {
                            logAction?.Invoke($"{nameof(Page)} {page.Title} -> {button.Label} has {grouping.Count()} commands of type {grouping.Key}");
                        }
                    }
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // Inflector buttons whose language is missing or differs from the page set's
                // language only produce a warning with their count. The buttons are not listed,
                // and the outcome of the review is unaffected.
                var invalidButtons = InflectorButtonsWithDifferentLanguage(pageSet);

                if (invalidButtons.Count != 0)
                {
                    logAction?.Invoke($"**********WARNING**********\nFound {invalidButtons.Count} inflector {nameof(Button)}(s) that have a different language than the page set\n");
                }
            }

            {
                // ButtonsWithRecording flags a button when it has a message or audio-cue recording
                // id, or when one of its use-recording flags is on. Each flagged button is listed
                // by UniqueId and label for manual confirmation.
                var buttonsWithRecording = pageSet.Execute(ButtonsWithRecording);

                if (buttonsWithRecording.Count > 0)
                {
                    foreach (var button in buttonsWithRecording)
                    {
                        logAction?.Invoke($"Found button with recording. Button UniqueId: {button.UniqueId}, Label: {button.Label}");
                    }
                    logAction?.Invoke("");
                }
            }

            {
                // Reports page-level overrides that the page set's capability flags do not allow.
                // A non-null GridDimension needs both HasDynamicGridCapability and
                // HasPageDynamicGridOverrideCapability, and a non-null MessageBarVisible needs
                // both message bar flags. A page lacking both grid flags is therefore logged
                // twice. foundBadPageLayout only decides whether a trailing blank line is written.
                var foundBadPageLayout = false;

                foreach (var pageId in pageUniqueIds)
                {
                    if (CheckIsCancelled(logAction, cancellationToken))
                    {
                        return false;
                    }

                    var page = pageSet.LoadPage(pageId, false);

                    if (!pageSet.HasDynamicGridCapability)
                    {
                        if (page.GridDimension != null)
                        {
                            logAction?.Invoke($"Page {page.Title} - GridDimension != null, but the Page Set does not have the HasDynamicGridCapability flag set.");
                            foundBadPageLayout = true;
                        }
                    }

                    if (!pageSet.HasPageDynamicGridOverrideCapability)
                    {
                        if (page.GridDimension != null)
                        {
                            logAction?.Invoke($"Page {page.Title} - GridDimension != null, but the Page Set does not have the HasPageDynamicGridOverrideCapability flag set.");
                            foundBadPageLayout = true;
                        }
                    }

                    if (!pageSet.HasMessageBarCapability)
                    {
                        if (page.MessageBarVisible != null)
                        {
                            logAction?.Invoke($"Page {page.Title} - MessageBarVisibile != null, but the Page Set does not have the HasMessageBarCapability flag set.");
                            foundBadPageLayout = true;
                        }
                    }

                    if (!pageSet.HasPageMessageBarToggleOverrideCapability)
                    {
                        if (page.MessageBarVisible != null)
                        {
                            logAction?.Invoke($"Page {page.Title} - MessageBarVisibile != null, but the Page Set does not have the HasPageMessageBarToggleOverrideCapability flag set.");
                            foundBadPageLayout = true;
                        }
                    }
                }

                if (foundBadPageLayout)
                {
                    logAction?.Invoke("");
                }
            }

            // Pages forced visible for the vocab planner are listed by title, and only when the
            // page set has that capability. The list is informational and prompts the reviewer to
            // confirm it.
            if (pageSet.HasVocabPlannerCapability)
            {
                var forcedVisibiles = pageSet.GetVocabPlannerForcedVisiblePages();
                if (forcedVisibiles.Any())
                {
                    logAction?.Invoke("The following Pages have been marked as VocabPlannerForcedVisible. Make sure this is desired.");
                    foreach (var forcedVisiblePageUid in forcedVisibiles)
                    {
                        var page = pageSet.LoadPage(forcedVisiblePageUid, false);
                        logAction?.Invoke($"\t{page.Title}");
                    }
                    logAction?.Invoke("");
                }
            }

            logAction?.Invoke("### Manual Review End\n");

            // Unless cancelled earlier, the manual review ends by delegating, so callers get the
            // combined publishability and sanity verdict.
            return CheckPageSetPublishability(pageSet, logAction, cancellationToken);
        }

        /// <summary>
        /// Checks the publishability, as well as the sanity of the specified page set.
        /// </summary>
        public static bool CheckPageSetPublishability(PageSet pageSet, Action<string> logAction, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Each publishability check below clears isPublishable and logs a reason but lets the
            // remaining checks run, so one call reports every problem it finds. Only cancellation
            // short-circuits, and it returns false.
            logAction?.Invoke("### Publishability Review Begin\n");

            var isPublishable = true;

            // Any non-null PreferNavigationButtons counts as non-default, whether it is true or
            // false.
            if (pageSet.PreferNavigationButtons != null)
            {
                isPublishable = false;
                logAction?.Invoke("PageSet.PreferNavigationButtons is set to a non-default value.\n");
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // Any whiteboard row at all makes the set unpublishable. Only the number of
                // whiteboards is logged.
                var whiteboardUniqueIds = pageSet.Execute(db => db.Table<Whiteboard>().Select(w => w.UniqueId)).ToList();
                if (whiteboardUniqueIds.Count != 0)
                {
                    isPublishable = false;
                    logAction?.Invoke($"Found {whiteboardUniqueIds.Count} {nameof(Whiteboard)}(s) present that should potentially be deleted before publishing the page set.\n");
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            var properties = pageSet.Execute(db => db.Table<PageSetProperties>().FirstOrDefault());

            // A null SerializedLanguageSettingsCollection marks a page set that has not been data
            // migrated. The message explains the single situation in which that is expected.
            if (properties.SerializedLanguageSettingsCollection == null)
            {
                isPublishable = false;
                logAction?.Invoke($"{nameof(properties.SerializedLanguageSettingsCollection)} is null. This should only ever be the case for page sets that have yet to be data migrated (Opened with a valid user).\n");
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // ButtonsWithBrokenLinks loads every page and checks Link and
                // ConditionalNavigation targets against the unique ids of existing pages. It reads
                // the commands themselves, whereas CheckPageSetSanity later checks the
                // ButtonPageLink index table instead.
                var invalidButtons = ButtonsWithBrokenLinks(pageSet);

                if (invalidButtons.Count != 0)
                {
                    isPublishable = false;
                    logAction?.Invoke($"Found {invalidButtons.Count} {nameof(Button)}(s) that link to non-existent {nameof(Page)}s:");
                    // GroupBy on the owning page id, followed by SelectMany, keeps the same
                    // buttons but places those on one page next to each other, in order of each
                    // page's first appearance, so the log reads page by page. GetPageName turns
                    // the page id into the name that is printed.
                    foreach (var button in invalidButtons.GroupBy(button => button.Page.Id).SelectMany(g => g))
                    {
                        var pageName = pageSet.GetPageName(button.Page.Id);
                        logAction?.Invoke("\t" + pageName + " -> " + button.Label);
                    }
                    logAction?.Invoke("\n");
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // Starts true and is cleared only when MessageWindowTextColor equals one of the
                // ColorPalette.Colors entries. Any color outside the palette is treated as custom
                // and fails publishing; with an empty palette, every color would count as custom.
                var foundCustomMsgTextClr = true;
                foreach (var color in ColorPalette.Colors)
                {
                    if (color.Equals(pageSet.MessageWindowTextColor))
                    {
                        foundCustomMsgTextClr = false;
                        break;
                    }
                }

                if (foundCustomMsgTextClr)
                {
                    logAction?.Invoke("Found that Message Window Text Color is set to a custom color value");
                    isPublishable = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // ColorizedSymbols selects the whole SymbolColorData table with no filter, so any
                // row at all makes the set unpublishable.
                var colorized = pageSet.Execute(ColorizedSymbols);

                if (colorized.Count != 0)
                {
                    logAction?.Invoke($"Found {colorized.Count} {nameof(SymbolColorData)}(s). Symbol colors should NOT be set by default. If a symbol needs recolored, it should be done so by the symbol team.");
                    isPublishable = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            // Vocab planner rules checked here: the current list id must be set, must name an
            // existing list, and that list must be empty. In addition, at most one empty list may
            // exist, every entry's text must be a word VocabPlannerService accepts, and
            // VocabPlannerEnabled must be off. For example, lists A (empty, current) and B (empty)
            // fail only the rule against more than one empty list.
            if (pageSet.HasVocabPlannerCapability)
            {
                var vocabLists = pageSet.GetVocabLists();

                // Guid.Empty is treated as meaning no current list has been chosen.
                if (pageSet.VocabPlannerCurrentListUniqueId == Guid.Empty)
                {
                    logAction?.Invoke($"{nameof(pageSet.VocabPlannerCurrentListUniqueId)} is not set to a VocabList. This should be set to a default/empty list.");
                    isPublishable = false;
                }

                var defaultVocabList = vocabLists.FirstOrDefault(vl => vl.UniqueId == pageSet.VocabPlannerCurrentListUniqueId);
                if (defaultVocabList == null)
                {
                    logAction?.Invoke($"The current/default VocabList (according to {nameof(pageSet.VocabPlannerCurrentListUniqueId)}) is not present in the page set.");
                    isPublishable = false;
                }
                else if (defaultVocabList.Entries.Count > 0)
                {
                    logAction?.Invoke($"The current/default VocabList should be an empty list, but it is not empty.");
                    isPublishable = false;
                }

                if (vocabLists.Count(vl => vl.Entries.Count == 0) > 1)
                {
                    logAction?.Invoke($"More than one empty VocabList is present in the page set. There should only be one (default) empty VocabList.");
                    isPublishable = false;
                }

                var vocabPlannerService = new VocabPlannerService(pageSet);
                // Flattens every entry of every list and keeps the entries VocabPlannerService
                // rejects. Each one is logged as 'list name -> text'.
                var invalidVocabPlannerEntries = vocabLists.SelectMany(vl => vl.Entries).Where(vle => !vocabPlannerService.IsWordValid(vle.Text)).ToList();

                if (invalidVocabPlannerEntries.Count > 0)
                {
                    logAction?.Invoke("Found VocabList(s) with words that are not present in the page set.");
                    foreach (var vocabListEntry in invalidVocabPlannerEntries)
                    {
                        logAction?.Invoke("\t" + vocabListEntry.VocabList.Name + " -> " + vocabListEntry.Text);
                    }
                    isPublishable = false;
                }

                // Read from the PageSetProperties row fetched earlier in this method, not from the
                // PageSet object.
                if (properties.VocabPlannerEnabled)
                {
                    logAction?.Invoke("VocabPlannerEnabled is turned on. We should be shipping with VocabPlannerEnabled turned off initially.");
                    isPublishable = false;
                }
            }

            logAction?.Invoke("### Publishability Review End\n");

            // CheckPageSetSanity is evaluated first, so it runs whenever this method was not
            // cancelled, even if a publishability check has already failed. The result is true
            // only when both reviews pass.
            return CheckPageSetSanity(pageSet, logAction, cancellationToken) && isPublishable;
        }

        /// <summary>
        /// Performs sanity checks on the database to make sure there are no broken relationship between database rows
        /// and that there are no unexpected situations, like duplicated page layout settings on a given page.
        /// </summary>
        public static bool CheckPageSetSanity(PageSet pageSet, Action<string> logAction, CancellationToken cancellationToken = default(CancellationToken))
        {
            // isSane follows the same pattern as isPublishable: each failed check clears it and
            // logs a reason, the remaining checks still run, and cancellation returns false at
            // once.
            logAction?.Invoke("### Sanity Review Begin\n");

            var isSane = true;

            var pageSetProperties = pageSet.Execute(db => db.Table<PageSetProperties>().FirstOrDefault());

            {
                // Queries sqlite_master for a table named ButtonPlacement. Its presence alone
                // fails the check, and it is reported as deprecated.
                var hasDeprecatedButtonPlacementTable = pageSet.Execute(db => db.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type='table' AND name='ButtonPlacement'"));

                if (hasDeprecatedButtonPlacementTable != 0)
                {
                    logAction?.Invoke("Found deprecated ButtonPlacement table");
                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // The next six checks are orphan queries, each returning the rows whose foreign
                // key has no match. Only counts are logged, except for pages with elements but no
                // layouts, which are listed by title.
                var elementsWithoutAPage = pageSet.Execute(ElementsWithoutAPage);

                if (elementsWithoutAPage.Count != 0)
                {
                    logAction?.Invoke($"Found {elementsWithoutAPage.Count} {nameof(ElementReference)}(s) without a {nameof(Page)}");
                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                var pageLayoutsWithoutAPage = pageSet.Execute(PageLayoutsWithoutAPage);

                if (pageLayoutsWithoutAPage.Count != 0)
                {
                    logAction?.Invoke($"Found {pageLayoutsWithoutAPage.Count} {nameof(PageLayout)}(s) without a {nameof(Page)}");
                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                var pagesWithElementsButNoPageLayouts = pageSet.Execute(PagesWithElementsButNoPageLayouts);

                if (pagesWithElementsButNoPageLayouts.Count != 0)
                {
                    logAction?.Invoke($"Found {pagesWithElementsButNoPageLayouts.Count} {nameof(Page)}(s) with {nameof(ElementReference)}s but no {nameof(PageLayout)}s:");

                    foreach (var aPage in pagesWithElementsButNoPageLayouts)
                    {
                        logAction?.Invoke("\t" + aPage.Title);
                    }

                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                var elementPlacementsWithoutAPageLayout = pageSet.Execute(ElementPlacementsWithoutAPageLayout);

                if (elementPlacementsWithoutAPageLayout.Count != 0)
                {
                    logAction?.Invoke($"Found {elementPlacementsWithoutAPageLayout.Count} {nameof(ElementPlacement)}(s) without a {nameof(PageLayout)}");
                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                var elementPlacementsWithoutAnElementReference = pageSet.Execute(ElementPlacementsWithoutAnElementReference);

                if (elementPlacementsWithoutAnElementReference.Count != 0)
                {
                    logAction?.Invoke($"Found {elementPlacementsWithoutAnElementReference.Count} {nameof(ElementPlacement)}(s) without an {nameof(ElementReference)}");
                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // Command sequences and buttons are checked in both directions: a sequence whose
                // ButtonId matches no button, and then a button whose Id appears in no sequence's
                // ButtonId.
                var commandSequencessWithoutAButton = pageSet.Execute(CommandSequencessWithoutAButton);

                if (commandSequencessWithoutAButton.Count != 0)
                {
                    logAction?.Invoke($"Found {commandSequencessWithoutAButton.Count} {nameof(CommandSequence)}(s) without a {nameof(Button)}");
                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                var buttonsWithoutACommandSequence = pageSet.Execute(ButtonsWithoutACommandSequence);

                if (buttonsWithoutACommandSequence.Count != 0)
                {
                    logAction?.Invoke($"Found {buttonsWithoutACommandSequence.Count} {nameof(Button)}(s) without a {nameof(CommandSequence)}");
                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // PagesWithMissingElements compares each page's element references against the
                // matching Button and MessageWindowElement rows. The two hint lines are repeated
                // for every page found.
                var pagesWithMissingElements = pageSet.Execute(PagesWithMissingElements);

                if (pagesWithMissingElements.Count != 0)
                {
                    isSane = false;

                    logAction?.Invoke($"Found {pagesWithMissingElements.Count} {nameof(Page)}(s) with missing {nameof(PersistedElement)} elements");

                    foreach (var page in pagesWithMissingElements)
                    {
                        var title = page.Title;
                        logAction?.Invoke("\t" + title + " has ElementReferences that don't have corresponding db table rows for their elementtype.");
                        logAction?.Invoke("\tExamine the ElementReference, Button, and MessageWindowElement tables to determine why");
                    }
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // MissingPreConfiguredPages returns key and Guid pairs from the properties'
                // configuration info whose Guid names no page. Each pair is logged as 'key ->
                // guid'.
                var missingPreConfiguredPages = MissingPreConfiguredPages(pageSet);

                if (missingPreConfiguredPages.Count != 0)
                {
                    isSane = false;

                    logAction?.Invoke($"Found {missingPreConfiguredPages.Count} {nameof(Page)}(s) referenced by {nameof(PageSetProperties)}.{nameof(PageSetProperties.PreConfiguredPages)} that doesn't exist:");

                    foreach (var pair in missingPreConfiguredPages)
                    {
                        logAction?.Invoke($"\t{pair.Key} -> {pair.Value}");
                    }
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // This check reads the ButtonPageLink index table, so it finds index entries that
                // point to missing pages. ButtonsWithBrokenLinks in the publishability review
                // reads the commands themselves instead.
                var buttonsWithBrokenButtonPageLinks = pageSet.Execute(ButtonsWithBrokenButtonPageLinks);

                if (buttonsWithBrokenButtonPageLinks.Count != 0)
                {
                    logAction?.Invoke($"Found {buttonsWithBrokenButtonPageLinks.Count} {nameof(Button)}(s) that link to non-existent {nameof(Page)}s (according to {nameof(ButtonPageLink)} index):");

                    // Perform an additional query to load all references for those buttons, so we can display page names.
                    var references = pageSet.Execute(db => GetElementReferencesForButtons(db, buttonsWithBrokenButtonPageLinks));

                    // Each button should yield exactly one element reference, matched on
                    // ElementReferenceId. If the counts differ, for example 3 buttons but 2
                    // references, only this summary line is written and isSane is cleared. When
                    // the counts match, the buttons are listed but isSane is left unchanged.
                    if (references.Count != buttonsWithBrokenButtonPageLinks.Count)
                    {
                        logAction?.Invoke($"\tMissing references for certain buttons. This represents an error state and should be further examined. referenceCount = {references.Count}, buttonCount = {buttonsWithBrokenButtonPageLinks.Count}");
                        isSane = false;
                    }
                    else
                    {
                        // Grouping references by PageId orders the output page by page. Each
                        // reference is matched back to its button by ElementReferenceId so the
                        // button label can be printed.
                        foreach (var referenceWithBrokenLink in references.GroupBy(reference => reference.PageId).SelectMany(g => g))
                        {
                            var button = buttonsWithBrokenButtonPageLinks.FirstOrDefault(b => b.ElementReferenceId == referenceWithBrokenLink.Id);
                            var pageName = pageSet.GetPageName(referenceWithBrokenLink.PageId);
                            logAction?.Invoke("\t" + pageName + " -> " + button.Label);
                        }
                    }
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // Any layout whose PageLayoutSetting.LanguageLevel is not 0 fails the check. Only
                // the count is logged.
                var nonZeroLanguageLevel = pageSet.Execute(db => db.Table<PageLayout>()).Where(pageLayout => pageLayout.PageLayoutSetting.LanguageLevel != 0).ToList();

                if (nonZeroLanguageLevel.Count != 0)
                {
                    isSane = false;
                    logAction?.Invoke($"Found {nonZeroLanguageLevel.Count} {nameof(PageLayout)}(s) with a {nameof(PageLayoutSetting)}.{nameof(PageLayoutSetting.LanguageLevel)} != 0");
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // PagesWithDuplicatePageLayouts finds pages with two or more layouts that share
                // one PageLayoutSetting. Those pages are listed by title.
                var pagesWithDuplicatePageLayouts = pageSet.Execute(PagesWithDuplicatePageLayouts);

                if (pagesWithDuplicatePageLayouts.Count != 0)
                {
                    logAction?.Invoke($"Found {pagesWithDuplicatePageLayouts.Count} {nameof(Page)}(s) with more than one {nameof(PageLayout)} with a given {nameof(PageLayoutSetting)}:");

                    foreach (var page in pagesWithDuplicatePageLayouts)
                    {
                        logAction?.Invoke("\t" + page.Title);
                    }
                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            // The set of MessageBar page ids must equal the set that PageSetProperties references:
            // MessageBarUniqueId plus any configuration-info entries under the message bar keys.
            // Differences are reported in both directions. For example, pages {A, B} with
            // references {A, C} log C as missing and B as unreferenced.
            var messageBarPages = pageSet.Execute(db => GetPagesOfType(db, PageType.MessageBar));
            var messageBarGuids = new HashSet<Guid>(messageBarPages.Select(p => p.UniqueId));
            var messageBarReferences = new HashSet<Guid>();
            messageBarReferences.Add(pageSetProperties.MessageBarUniqueId);

            var messageBarConfigurationInfo = pageSetProperties.GetConfigurationInfo();

            foreach (var key in PageSetProperties.PreConfiguredPages.MessageBarKeys())
            {
                if (messageBarConfigurationInfo.TryGetValue(key, out var id))
                {
                    // new Guid(string) throws FormatException if the configured value is not a
                    // Guid string.
                    messageBarReferences.Add(new Guid(id));
                }
            }

            foreach (var messageBarReference in messageBarReferences.Where(g => !messageBarGuids.Contains(g)))
            {
                logAction?.Invoke($"{PageType.MessageBar} {nameof(Page)} ({messageBarReference}) referenced by {nameof(PageSetProperties)} is missing fromt the page set");
                isSane = false;
            }

            foreach (var messageBarGuid in messageBarGuids.Where(g => !messageBarReferences.Contains(g)))
            {
                logAction?.Invoke($"{PageType.MessageBar} {nameof(Page)} ({messageBarGuid}) is not referenced by {nameof(PageSetProperties)}");
                isSane = false;
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // Toolbar pages are grouped by Language, and each language must have exactly one.
                // A group produced by GroupBy is never empty, so this flags two or more toolbars
                // sharing a language; a language with no toolbar does not form a group and is not
                // reported here.
                var toolBarsByContentIdentifier = pageSet.Execute(db => GetPagesOfType(db, PageType.ToolBar)).GroupBy(p => p.Language);

                foreach (var toolBarsWithIdentifier in toolBarsByContentIdentifier)
                {
                    var toolBarCount = toolBarsWithIdentifier.Count();
                    if (toolBarCount != 1)
                    {
                        var ci = toolBarsWithIdentifier.Key;
                        logAction?.Invoke($"Found {toolBarCount} '{ci}' {PageType.ToolBar} {nameof(Page)}s  (expected 1)");
                        isSane = false;
                    }
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // The rows from GetPagesOfType are reloaded through LoadPage so their PageLayouts
                // can be read. Any layout of a message bar page with UseButtonNavigation == true
                // fails the check, and the logged number counts layouts, not pages.
                messageBarPages = messageBarPages.Select(p => pageSet.LoadPage(p.UniqueId, false)).ToList();

                var messageBarPagesUsingNavButtons = messageBarPages.SelectMany(p => p.PageLayouts).Select(pl => pl.PageLayoutSetting).Count(pls => pls.UseButtonNavigation == true);

                if (messageBarPagesUsingNavButtons != 0)
                {
                    logAction?.Invoke($"Found {messageBarPagesUsingNavButtons} {nameof(PageLayout)}s for {nameof(Page)}s of type {PageType.MessageBar} that use navigation buttons");
                    isSane = false;
                }
            }

            if (CheckIsCancelled(logAction, cancellationToken))
            {
                return false;
            }

            {
                // The four iterative operations share one traversal in DoIterativeOperations,
                // which passes each page, element, button, behavior data, scan group and
                // whiteboard to every operation. Each operation builds up its own findings, which
                // are read afterwards through Result() or the Embedded...Result() methods.
                var iterativeOperations = new List<PageSetUtility.IterativeOperationBase>();
                var inconsistentRefCountOperation = new PageSetUtility.InconsistentPageSetDataRefCountOperation(pageSet);
                var ambiguousImageReferences = new PageSetUtility.AmbiguousImageReferencesOperation();
                var premiumSymbolRefs = new PageSetUtility.PremiumSymbolReferencesOperation();
                var invalidEmbeddedSymbols = new PageSetUtility.InvalidEmbeddedSymbolsOperation(pageSet);
                iterativeOperations.Add(inconsistentRefCountOperation);
                iterativeOperations.Add(ambiguousImageReferences);
                iterativeOperations.Add(premiumSymbolRefs);
                iterativeOperations.Add(invalidEmbeddedSymbols);

                DoIterativeOperations(pageSet, iterativeOperations, logAction, cancellationToken);

                // DoIterativeOperations returns silently on cancellation and leaves the operations
                // with partial data. Cancellation therefore has to be checked again here, before
                // any result is read.
                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                {
                    // Each entry maps a PageSetData id to a pair holding the actual count (Item1)
                    // and the purported count (Item2). For example, id 17 with (2, 3) prints
                    // 'actual count = 2, purported count = 3'.
                    var incorrectRefCountPageSetDatas = inconsistentRefCountOperation.Result();

                    if (incorrectRefCountPageSetDatas.Count != 0)
                    {
                        logAction?.Invoke($"Found {incorrectRefCountPageSetDatas.Count} {nameof(PageSetData)}(s) that have inconsistent reference counts:");
                        foreach (var pair in incorrectRefCountPageSetDatas)
                        {
                            var pageSetDataId = pair.Key;
                            var actualRefCount = pair.Value.Item1;
                            var purportedRefCount = pair.Value.Item2;
                            logAction?.Invoke($"\t{nameof(PageSetData)}.{nameof(PageSetData.Id)} = {pageSetDataId}, actual count = {actualRefCount}, purported count = {purportedRefCount}");
                        }
                        isSane = false;
                    }
                }

                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                {
                    // The result maps an entity type to the number of instances that had an
                    // ambiguous image reference. Only the type name and that number are logged.
                    var ambiguousTypeRefs = ambiguousImageReferences.Result();

                    if (ambiguousTypeRefs.Count != 0)
                    {
                        logAction?.Invoke($"Found entities with ambiguous image references:");

                        foreach (var pair in ambiguousTypeRefs)
                        {
                            var type = pair.Key.Name;
                            var times = pair.Value;
                            logAction?.Invoke($"\t{times} {type}(s)");
                        }
                        isSane = false;
                    }
                }

                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                {
                    // Maps a library symbol id to the number of times it was referenced.
                    var premiumSymbolReferences = premiumSymbolRefs.Result();

                    if (premiumSymbolReferences.Count != 0)
                    {
                        logAction?.Invoke($"Found entities which reference library symbols which are not guaranteed to be installed:");

                        // Breaking change?: some new page sets created using compositor which have had their page set icons
                        // set to arbitrary library symbols will fail this test (page icons are currently excluded from un-embedding)
                        var skipPremiumMetacomSymbolChecks = pageSet.FriendlyName.ToLower().Contains("metacom");
                        if (skipPremiumMetacomSymbolChecks)
                        {
                            logAction?.Invoke("(Ignoring un-embedded METACOM symbols)");
                        }

                        foreach (var pair in premiumSymbolReferences)
                        {
                            var symbolId = pair.Key;
                            var times = pair.Value;
                            // When skipping is off, every entry fails. When the friendly name
                            // contains the fragment tested above (compared after ToLower), symbols
                            // of that premium set are passed over. A symbol belonging to any other
                            // premium set is still logged with its product association and clears
                            // isSane.
                            if (!skipPremiumMetacomSymbolChecks || !PageSetUtility.SymbolSetExtension.IsPremiumSymbol(symbolId, PageSetUtility.SymbolSetExtension.PremiumSymbols.Metacom))
                            {
                                var productAssociation = PageSetUtility.SymbolSetExtension.GetPremiumProductAssociation(symbolId);
                                isSane = false;
                                logAction?.Invoke($"\tSymbol Id {symbolId}, associated with product '{productAssociation}' was referenced {times} times");
                            }
                        }
                    }
                }
                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                {
                    // Embedded premium symbols, mapped from id to product, and embedded core
                    // symbols are logged as things to remove. These two findings leave isSane
                    // unchanged.
                    var embeddedPremiumSymbols = invalidEmbeddedSymbols.EmbeddedPremiumSymbolsResult();
                    if (embeddedPremiumSymbols.Count > 0)
                    {
                        logAction?.Invoke($"Found embedded premium symbols, which should be removed:");
                        foreach (var symbolId in embeddedPremiumSymbols.Keys)
                        {
                            logAction?.Invoke($"\tSymbol Id {symbolId}, associated with product '{embeddedPremiumSymbols[symbolId]}', is embedded.");
                        }
                    }
                    var embeddedCoreSymbols = invalidEmbeddedSymbols.EmbeddedCoreSymbolsResult();
                    if (embeddedCoreSymbols.Count > 0)
                    {
                        logAction?.Invoke($"Found embedded core symbols, which should be removed:");
                        foreach (var symbolId in embeddedCoreSymbols)
                        {
                            logAction?.Invoke($"\tCore Symbol Id {symbolId}, is embedded.");
                        }
                    }
                }
                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                // Captured once and shared by the next three page loops, each of which reloads
                // pages through LoadPage.
                var pageGuids = pageSet.Execute(db => db.Table<Page>().Select(p => p.UniqueId).ToList());

                {
                    // Only layouts with UseButtonNavigation are probed. Reading
                    // ElementPlacements.Count forces the placements to load, and any exception is
                    // counted as one broken layout instead of propagating.
                    var brokenPageLayoutCount = 0;

                    foreach (var pageGuid in pageGuids)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return false;
                        }

                        var page = pageSet.LoadPage(pageGuid, false);

                        var relevantLayouts = page.PageLayouts.Where(pl => pl.PageLayoutSetting.UseButtonNavigation).ToArray();

                        foreach (var layout in relevantLayouts)
                        {
                            try
                            {
                                var _ = layout.ElementPlacements.Count;
                            }
                            catch (Exception)
                            {
                                brokenPageLayoutCount++;
                            }
                        }
                    }

                    if (brokenPageLayoutCount != 0)
                    {
                        logAction?.Invoke($"Found {brokenPageLayoutCount} {nameof(PageLayout)}(s) which threw an exception when loading {nameof(ElementPlacement)}s");

                        isSane = false;
                    }
                }

                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                {
                    // Two rules hold for each persisted layout (Id != 0) of each page. The number
                    // of placements with a non-transient element must equal the page's count of
                    // non-transient elements, and every ElementReference on the page must have a
                    // placement in the layout. For example, 6 non-transient elements with 5 placed
                    // fails both rules, and the second message names the missing
                    // ElementReferenceId.
                    foreach (var pageGuid in pageGuids)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return false;
                        }

                        var page = pageSet.LoadPage(pageGuid, false);
                        var nonTransientElements = page.Elements.Where(e => e.ElementType != ElementType.Transient).ToList();

                        foreach (var pageLayout in page.PageLayouts.Where(pl => pl.Id != 0))
                        {
                            if (CheckIsCancelled(logAction, cancellationToken))
                            {
                                return false;
                            }

                            try
                            {
                                // Placements with a null Element are dropped before counting, so a
                                // placement that points at nothing shows up as a count mismatch.
                                var pageLayoutElementPlacements = pageLayout.ElementPlacements.Where(ep => ep.Element != null && ep.Element.ElementType != ElementType.Transient).ToList();
                                if (pageLayoutElementPlacements.Count != nonTransientElements.Count)
                                {
                                    logAction?.Invoke($"{nameof(Page)} {page.Title} {nameof(PageLayout)} ({pageLayout.PageLayoutSetting.Serialize()}) has {pageLayoutElementPlacements.Count} {nameof(ElementPlacement)}s but {nonTransientElements.Count} {nameof(ElementReference)}s");
                                    isSane = false;
                                }
                            }
                            catch (Exception)
                            {
                                // A failure to load here clears isSane without writing a message.
                                // If the load fails again in the block below, that block logs it.
                                isSane = false;
                            }

                            HashSet<int> elementPlacementElementReferenceIds = null;
                            try
                            {
                                elementPlacementElementReferenceIds = new HashSet<int>(pageLayout.ElementPlacements.Select(ep => ep.ElementReferenceId));
                            }
                            catch (Exception)
                            {
                                logAction?.Invoke($"{nameof(Page)} {page.Title} failed to load PageLayout ({pageLayout.PageLayoutSetting.Serialize()})");
                                isSane = false;
                                // continue skips the missing-reference check, which needs the id
                                // set that failed to load.
                                continue;
                            }

                            var missingReferences = page.Elements.OfType<ElementReference>().Where(reference => !elementPlacementElementReferenceIds.Contains(reference.Id)).ToList();

                            if (missingReferences.Count != 0)
                            {
                                logAction?.Invoke($"{nameof(Page)} {page.Title} {nameof(PageLayout)} ({pageLayout.PageLayoutSetting.Serialize()}) is missing {nameof(ElementPlacement)}s for {nameof(ElementReference)}s: {string.Join(", ", missingReferences.Select(reference => $"ElementReferenceId({reference.Id}) ElementType({reference.ElementType})"))}");
                                isSane = false;
                            }
                        }
                    }
                }

                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                {
                    foreach (var pageGuid in pageGuids)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return false;
                        }

                        var page = pageSet.LoadPage(pageGuid, false);

                        // A page with an invalid signature is reported once. The content
                        // identifier comparison, an ordinal string.Equals, runs only for pages
                        // whose signature is valid.
                        if (!page.IsSignatureValid)
                        {
                            logAction?.Invoke($"{nameof(Page)} {page.Title} has an invalid signature.");
                            isSane = false;
                        }
                        else if (!string.Equals(page.Metadata.ContentIdentifier, pageSet.ContentIdentifier))
                        {
                            logAction?.Invoke($"{nameof(Page)} {page.Title} Content Identifier of pageset does not match the content identifier in the page metadata.");
                            isSane = false;
                        }
                    }
                }

                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                // Button UniqueIds must be unique across the whole page set. The first page title
                // and label seen for each id are kept, and each later repeat is logged against
                // that first one, so three buttons sharing an id give two messages.
                var buttonUids = ButtonUniqueIds(pageSet);
                var dictionary = new Dictionary<Guid, (string PageTitle, string ButtonLabel)>();

                foreach (var (buttonUid, pageTitle, buttonLabel) in buttonUids)
                {
                    if (CheckIsCancelled(logAction, cancellationToken))
                    {
                        return false;
                    }

                    if (dictionary.TryGetValue(buttonUid, out var value))
                    {
                        logAction?.Invoke(
                            $"{nameof(Button)} Unique Id conflict. UniqueId {buttonUid} for button {buttonLabel} on page {pageTitle} also exists for button {value.ButtonLabel} on page {value.PageTitle}");
                        isSane = false;
                    }
                    else
                    {
                        dictionary[buttonUid] = (pageTitle, buttonLabel);
                    }
                }

                if (CheckIsCancelled(logAction, cancellationToken))
                {
                    return false;
                }

                // Checks that PageSetProperties agrees with the page set's capability flags. A
                // toolbar location other than Off needs HasToolBarCapability, and a visible
                // message bar needs HasMessageBarCapability. PreferNavigationButtons == false
                // needs HasSwipeNavigationCapability, and without HasDynamicGridCapability exactly
                // one preferred grid dimension must be set.
                if (!pageSet.HasToolBarCapability && pageSetProperties.ToolbarLocation != ToolbarLocation.Off)
                {
                    logAction?.Invoke($"{nameof(PageSetProperties.ToolbarLocation)} in {nameof(PageSetProperties)} is non-zero, but the Page Set does not have the HasToolBarCapability flag set.");
                    isSane = false;
                }

                if (!pageSet.HasMessageBarCapability && pageSetProperties.MessageBarVisible)
                {
                    logAction?.Invoke($"{nameof(PageSetProperties.MessageBarVisible)} in {nameof(PageSetProperties)} is true, but the Page Set does not have the HasMessageBarCapability flag set.");
                    isSane = false;
                }

                // Only an explicit false trips this check; null and true both pass.
                if (pageSetProperties.PreferNavigationButtons != null && !pageSet.HasSwipeNavigationCapability && pageSetProperties.PreferNavigationButtons == false)
                {
                    logAction?.Invoke($"{nameof(PageSetProperties.PreferNavigationButtons)} in {nameof(PageSetProperties)} is false, but the Page Set does not have the HasSwipeNavigationCapability flag set.");
                    isSane = false;
                }

                if (!pageSet.HasDynamicGridCapability && pageSet.PreferredGridDimensions.Count != 1)
                {
                    logAction?.Invoke($"PreferredGridDimension count = {pageSet.PreferredGridDimensions.Count}, but the Page Set does not have the HasDynamicGridCapability flag set");
                    isSane = false;
                }

                // The default home page and the default keyboard page must both exist as Page
                // rows, matched on UniqueId.
                if (pageSet.Execute(db => db.Table<Page>().Where(page => page.UniqueId == pageSetProperties.DefaultHomePageUniqueId)).FirstOrDefault() == null)
                {
                    logAction?.Invoke($"Homepage in {nameof(PageSetProperties)} does not have a corresponding page in the {nameof(Page)} table.");
                    isSane = false;
                }

                if (pageSet.Execute(db => db.Table<Page>().Where(page => page.UniqueId == pageSetProperties.DefaultKeyboardPageUniqueId)).FirstOrDefault() == null)
                {
                    logAction?.Invoke($"Keyboard in {nameof(PageSetProperties)} does not have a corresponding page in the {nameof(Page)} table.");
                    isSane = false;
                }

                // A subset of the vocab planner checks in CheckPageSetPublishability. Here only an
                // unset current list id, or one that names no existing list, counts as a sanity
                // failure.
                if (pageSet.HasVocabPlannerCapability)
                {
                    var vocabLists = pageSet.GetVocabLists();

                    if (pageSet.VocabPlannerCurrentListUniqueId == Guid.Empty)
                    {
                        logAction?.Invoke($"{nameof(pageSet.VocabPlannerCurrentListUniqueId)} is not set to a VocabList. This should be set to a default/empty list.");
                        isSane = false;
                    }

                    var defaultVocabList = vocabLists.FirstOrDefault(vl => vl.UniqueId == pageSet.VocabPlannerCurrentListUniqueId);
                    if (defaultVocabList == null)
                    {
                        logAction?.Invoke($"The current/default VocabList (according to {nameof(pageSet.VocabPlannerCurrentListUniqueId)}) is not present in the page set.");
                        isSane = false;
                    }
                }

                logAction?.Invoke("\n### Sanity Review End");
                return isSane;
            }
        }

        /// <summary>
        /// Outcome of a schema version check. Valid covers a readable version no newer than
        /// SnapVersions.PageSetSchemaVersion, NewerVersion means the file's version is higher, and
        /// Invalid covers a missing file, a null version, or any exception.
        /// </summary>
        public enum PageSetVersionValidationResult
        {
            Valid, Invalid, NewerVersion
        }

        /// <summary>
        /// Writes the specified stream to a temporary file, and then opens the file asynchronously,
        /// using the <see cref="PageSetDescriptor"/> class to validate the page set version on the main thread.
        /// </summary>
        public static PageSetVersionValidationResult ValidatePageSetVersion(Func<Stream> streamProvider, out IPageSetDescriptor pageSetDescriptor)
        {
            // Stays Invalid unless the completion callback validates the copied file. The callback
            // assigns it before calling tcs.SetResult, so the read after tcs.Task.Result sees the
            // callback's value.
            var result = PageSetVersionValidationResult.Invalid;

            // The temp file name is a fresh Guid plus the page set extension in the app's temp
            // directory, so separate calls write to separate files.
            var tempFile = Path.Combine(CoreIoc.Provider.Resolve<IAppPaths>().TempDir, Guid.NewGuid() + LocalUserService.PageSetFileExtension);

            // Bridges the callback-based copy to a blocking call: the completion callback
            // completes this source, and the caller waits on its Task.
            var tcs = new TaskCompletionSource<IPageSetDescriptor>();

            // On cancellation or error the callback completes the task with null and leaves the
            // result Invalid. Otherwise it runs the file-path overload on the copied file and
            // completes the task with that overload's descriptor.
            var progressOperationCallback = new ConcreteProgressOperationCallback(1.0f, null, (bool wasCancelled, Exception exception) =>
            {
                if (wasCancelled || exception != null)
                {
                    tcs.SetResult(null);
                    return;
                }

                result = ValidatePageSetVersion(tempFile, out var descriptor);

                tcs.SetResult(descriptor);
            });

            CoreIoc.Provider.Resolve<IFileStore>().CopyStreamToFile(streamProvider, tempFile, CancellationToken.None, progressOperationCallback);

            // Blocks the calling thread until the callback above has set the task source's result.
            pageSetDescriptor = tcs.Task.Result;

            return result;
        }

        /// <summary>
        /// Prior to attempting to selectively deserialize a page set, you'll want to verify that the schema version
        /// of the page set is supported (see method <see cref="PageSetSchemaVersions"/>).
        /// If schema version is supported, we will return an <see cref="IPageSetDescriptor"/> which hosts convenience
        /// methods for performing common descriptor type operations.
        /// </summary>
        public static PageSetVersionValidationResult ValidatePageSetVersion(string filePath, out IPageSetDescriptor pageSetDescriptor)
        {
            pageSetDescriptor = null;

            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();

            // A missing file returns Invalid and leaves the out descriptor null.
            if (!fileStore.Exists(filePath))
            {
                return PageSetVersionValidationResult.Invalid;
            }

            try
            {
                pageSetDescriptor = new LocalPageSetDescriptor(filePath);

                // A descriptor without a schema version is discarded and the file is treated as
                // Invalid.
                if (pageSetDescriptor.SchemaVersion == null)
                {
                    pageSetDescriptor = null;
                    return PageSetVersionValidationResult.Invalid;
                }

                // Only a version strictly greater than the app's supported schema version is
                // NewerVersion; equal and older versions are Valid. Any exception from opening or
                // reading the descriptor is caught and returns Invalid.
                return pageSetDescriptor.SchemaVersion > SnapVersions.PageSetSchemaVersion ? PageSetVersionValidationResult.NewerVersion : PageSetVersionValidationResult.Valid;
            }
            catch
            {
                return PageSetVersionValidationResult.Invalid;
            }
        }

        /// <summary>
        /// Prior to attempting to selectively deserialize a page set, you'll want to verify that the schema version
        /// of the page set is supported (see method <see cref="PageSetSchemaVersions"/>).
        /// If schema version is supported, we will return an <see cref="IPageSetDescriptor"/> which hosts convenience
        /// methods for performing common descriptor type operations.
        /// </summary>
        public static PageSetVersionValidationResult CheckPageSetVersion(string pageSetFilePath, out IPageSetDescriptor pageSetDescriptor)
        {
            // Same steps as ValidatePageSetVersion(string, ...). A missing file or a null schema
            // version gives Invalid with a null descriptor, and a version above
            // SnapVersions.PageSetSchemaVersion gives NewerVersion. Any other version gives Valid,
            // and exceptions give Invalid.
            pageSetDescriptor = null;

            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();

            if (!fileStore.Exists(pageSetFilePath))
            {
                return PageSetVersionValidationResult.Invalid;
            }

            try
            {
                pageSetDescriptor = new LocalPageSetDescriptor(pageSetFilePath);

                if (pageSetDescriptor.SchemaVersion == null)
                {
                    pageSetDescriptor = null;
                    return PageSetVersionValidationResult.Invalid;
                }

                return pageSetDescriptor.SchemaVersion > SnapVersions.PageSetSchemaVersion ? PageSetVersionValidationResult.NewerVersion : PageSetVersionValidationResult.Valid;
            }
            catch
            {
                return PageSetVersionValidationResult.Invalid;
            }
        }

        /// <summary>
        /// Compares in order and stops at the first difference, logging its reason: page set sync
        /// values, syncable item token sets, page counts, then each page matched by UniqueId, then
        /// properties, then button usage blocks. Counts are compared before matching, so an extra
        /// page in the second set is caught even though the loop only looks up pages from the
        /// first.
        /// </summary>
        public static bool PageSetSyncableItemsAreEqual(PageSet pageSet1, PageSet pageSet2, Action<string> logAction = null)
        {
            var syncValue = pageSet1.SyncValue;

            if (!syncValue.Equals(pageSet2.SyncValue))
            {
                logAction?.Invoke("Sync values are not equal");
                return false;
            }

            var pageSet1Tokens = pageSet1.GetSyncableItemTokens();
            var pageSet2Tokens = pageSet2.GetSyncableItemTokens();

            // Token collections are compared as sets, so their order and any duplicates do not
            // matter.
            if (!new HashSet<SyncableItemToken>(pageSet1Tokens).SetEquals(pageSet2Tokens))
            {
                logAction?.Invoke("Syncable item token sets are not equal");
                return false;
            }

            var pageSet1Pages = pageSet1.Execute(db => db.Table<Page>()).ToList();
            var pageSet2Pages = pageSet2.Execute(db => db.Table<Page>()).ToList();

            if (pageSet1Pages.Count != pageSet2Pages.Count)
            {
                logAction?.Invoke("Page counts do not match");
                return false;
            }

            foreach (var page1 in pageSet1Pages)
            {
                // Attaches each raw table row to its own page set before SyncValue and PagesEqual
                // read through it. The page matched from the second set is attached to pageSet2
                // the same way.
                page1.__InternalSetPageSet(pageSet1);

                var page2 = pageSet2Pages.FirstOrDefault(p => p.UniqueId == page1.UniqueId);

                if (page2 == null)
                {
                    logAction?.Invoke("Page does not exist in second page set");
                    return false;
                }

                page2.__InternalSetPageSet(pageSet2);

                syncValue = page1.SyncValue;

                if (!syncValue.Equals(page2.SyncValue))
                {
                    logAction?.Invoke("Page sync values do not match");
                    return false;
                }

                if (!PagesEqual(page1, page2))
                {
                    logAction?.Invoke("Pages are not equal");
                    return false;
                }
            }

            // Properties are compared only after every page has matched.
            if (!PageSetPropertiesEqual(pageSet1, pageSet2))
            {
                logAction?.Invoke("Page Set properties are not equal");
                return false;
            }

            // Usage blocks get the same treatment as pages. The counts must be equal, then each
            // block from the first set is matched in the second by UniqueId, attached to its page
            // set, and compared by sync value and by ButtonUsageBlocksEqual.
            var pageSet1UsageBlocks = pageSet1.Execute(db => db.Table<ButtonUsageBlock>()).ToList();
            var pageSet2UsageBlocks = pageSet2.Execute(db => db.Table<ButtonUsageBlock>()).ToList();

            if (pageSet1UsageBlocks.Count != pageSet2UsageBlocks.Count)
            {
                logAction?.Invoke("Usage block counts do not match");
                return false;
            }

            foreach (var block1 in pageSet1UsageBlocks)
            {
                block1.__InternalSetPageSet(pageSet1);

                var block2 = pageSet2UsageBlocks.FirstOrDefault(block => block.UniqueId == block1.UniqueId);

                if (block2 == null)
                {
                    logAction?.Invoke("Usage block does not exist in second page set");
                    return false;
                }

                block2.__InternalSetPageSet(pageSet2);

                syncValue = block1.SyncValue;

                if (!syncValue.Equals(block2.SyncValue))
                {
                    logAction?.Invoke("Usage block sync values do not match");
                    return false;
                }

                if (!ButtonUsageBlocksEqual(block1, block2))
                {
                    logAction?.Invoke("Usage blocks are not equal");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Generic orphan finder. Given a foreign key on TEntity and the key it should match on
        /// TRelatedEntity, it returns the TEntity rows that have no matching related row.
        /// TableColumn.Factory turns each member expression into the table and column names
        /// concatenated into the SQL. For example, ElementReference.PageId against Page.Id returns
        /// the element references whose PageId matches no Page.Id.
        /// </summary>
        public static IReadOnlyList<TEntity> FindBrokenRelationships<TEntity, TRelatedEntity, TKey>(SQLiteConnection db, Expression<Func<TEntity, TKey>> foreignKeyExpression, Expression<Func<TRelatedEntity, TKey>> linkedKeyExpression)
            where TEntity : class where TRelatedEntity : class
        {
            var foreignKeyInfo = TableColumn.Factory(foreignKeyExpression);
            var linkedKeyInfo = TableColumn.Factory(linkedKeyExpression);

            var queryString =
                // Select all values from the 'base' table (it's the table that expects a foreign key relationship)
                "SELECT " + foreignKeyInfo.TableName + ".* FROM " + foreignKeyInfo.TableName + " " +
                // Perform a LEFT OUTER JOIN against the table which defines that linked key
                // This produces a NULL row when a row in the base table does not have a matching row in the foreign tables
                "LEFT OUTER JOIN " + linkedKeyInfo.TableName + " " +
                // Join on the values of the two keys
                "ON " + foreignKeyInfo.TableName + "." + foreignKeyInfo.ColumnName + " = " + linkedKeyInfo.TableName + "." + linkedKeyInfo.ColumnName + " " +
                // Query for base rows where the foreign row is missing
                "WHERE " + linkedKeyInfo.TableName + "." + linkedKeyInfo.ColumnName + " IS NULL";
            // A row whose foreign key is itself NULL is returned as well, because NULL never
            // satisfies the join condition.
            return db.Query<TEntity>(queryString);
        }

        public static IReadOnlyList<ElementReference> ElementsWithoutAPage(SQLiteConnection db)
        {
            return FindBrokenRelationships<ElementReference, Page, int>(db, reference => reference.PageId, page => page.Id);
        }

        public static IReadOnlyList<PageLayout> PageLayoutsWithoutAPage(SQLiteConnection db)
        {
            return FindBrokenRelationships<PageLayout, Page, int>(db, pageLayout => pageLayout.PageId, page => page.Id);
        }

        public static IReadOnlyList<ElementPlacement> ElementPlacementsWithoutAPageLayout(SQLiteConnection db)
        {
            return FindBrokenRelationships<ElementPlacement, PageLayout, int>(db, elementPlacement => elementPlacement.PageLayoutId, pageLayout => pageLayout.Id);
        }

        public static IReadOnlyList<ElementPlacement> ElementPlacementsWithoutAnElementReference(SQLiteConnection db)
        {
            return FindBrokenRelationships<ElementPlacement, ElementReference, int>(db, elementPlacement => elementPlacement.ElementReferenceId, reference => reference.Id);
        }

        public static IReadOnlyList<CommandSequence> CommandSequencessWithoutAButton(SQLiteConnection db)
        {
            return FindBrokenRelationships<CommandSequence, Button, int>(db, commandSequence => commandSequence.ButtonId, button => button.Id);
        }

        /// <summary>
        /// The key roles are reversed compared with CommandSequencessWithoutAButton: here the
        /// button's own Id is the value looked up in CommandSequence.ButtonId.
        /// </summary>
        public static IReadOnlyList<Button> ButtonsWithoutACommandSequence(SQLiteConnection db)
        {
            return FindBrokenRelationships<Button, CommandSequence, int>(db, button => button.Id, commandSequence => commandSequence.ButtonId);
        }

        /// <summary>
        /// Joins each page to its layouts and element references, counts both per group, and keeps
        /// groups with no layouts but at least one element. COUNT on a column skips the NULLs that
        /// an unmatched LEFT OUTER JOIN produces. A page with 3 references and no layouts therefore
        /// yields PageLayoutCount 0 and ElementCount 3, and it is returned.
        /// </summary>
        public static IReadOnlyList<Page> PagesWithElementsButNoPageLayouts(SQLiteConnection db)
        {
            var pageId = TableColumn.Factory<Page, int>(p => p.Id);
            var pageLayoutId = TableColumn.Factory<PageLayout, int>(pageLayout => pageLayout.Id);
            var pageLayoutPageId = TableColumn.Factory<PageLayout, int>(pageLayout => pageLayout.PageId);
            var elementReferenceId = TableColumn.Factory<ElementReference, int>(reference => reference.Id);
            var elementReferencePageId = TableColumn.Factory<ElementReference, int>(reference => reference.PageId);
            var queryString = (new[]
            {
                "SELECT",
                pageId.TableName + ".*, " + "COUNT(" + pageLayoutId.FullColumnName + ") AS PageLayoutCount, COUNT(" + elementReferenceId.FullColumnName + ") AS ElementCount",
                "FROM " + pageId.TableName,
                "LEFT OUTER JOIN " + pageLayoutPageId.TableName + " ON " + pageLayoutPageId.FullColumnName + " = " + pageId.FullColumnName,
                "LEFT OUTER JOIN " + elementReferencePageId.TableName + " ON " + elementReferencePageId.FullColumnName + " = " + pageId.FullColumnName,
                "GROUP BY " + pageLayoutPageId.FullColumnName + ", " + elementReferencePageId.FullColumnName,
                "HAVING PageLayoutCount == 0 AND ElementCount != 0"
            }).Combine("\n");
            return db.Query<Page>(queryString);
        }

        /// <summary>
        /// Returns every SymbolColorData row without filtering. The publishability review treats
        /// any row as a failure.
        /// </summary>
        public static IReadOnlyList<SymbolColorData> ColorizedSymbols(SQLiteConnection db)
        {
            var symbolColorDataId = TableColumn.Factory<SymbolColorData, int>(symbolColorData => symbolColorData.Id);
            var queryString = (new[]
            {
                "SELECT " + symbolColorDataId.TableName + ".*",
                "FROM " + symbolColorDataId.TableName
            }).Combine("\n");
            return db.Query<SymbolColorData>(queryString);
        }

        /// <summary>
        /// The inner join keeps only buttons that have ButtonPageLink index rows. The left join to
        /// Page on the linked unique id yields NULL where no page has that id. The two searchable
        /// placeholder ids from PageSetSearchEngine are excluded, so links to them are never
        /// reported. A button with several broken links comes back once per broken link.
        /// </summary>
        public static IReadOnlyList<Button> ButtonsWithBrokenButtonPageLinks(SQLiteConnection db)
        {
            var pageUniqueId = TableColumn.Factory<Page, Guid>(page => page.UniqueId);
            var buttonId = TableColumn.Factory<Button, int>(button => button.Id);
            // Both ids are formatted into a quoted SQL list, such as ('<home id>', '<keyboard
            // id>'), which is then compared against the stored page unique id column.
            var inClause = string.Format("('{0}', '{1}')", PageSetSearchEngine.SearchableHomePageUniqueId, PageSetSearchEngine.SearchableKeyboardPageUniqueId);
            var queryString = (new[]
            {
                "SELECT " + buttonId.TableName + ".*",
                "FROM " + buttonId.TableName,
                "INNER JOIN " + ButtonPageLink.TableName + " ON " + ButtonPageLink.TableName + "." + ButtonPageLink.ButtonIdColumn + " = " + buttonId.FullColumnName,
                "LEFT OUTER JOIN " + pageUniqueId.TableName + " ON " + ButtonPageLink.PageUniqueIdFullColumn + " = " + pageUniqueId.FullColumnName,
                "WHERE " + pageUniqueId.FullColumnName + " IS NULL",
                "AND " + ButtonPageLink.PageUniqueIdFullColumn + " NOT IN " + inClause
            }).Combine("\n");
            return db.Query<Button>(queryString);
        }

        /// <summary>
        /// Fetches the ElementReference rows whose Id equals one of the buttons' ElementReferenceId
        /// values by writing the integer ids inline into an IN list. For example, reference ids 4
        /// and 9 give 'IN (4,9)'. The only caller passes a non-empty list.
        /// </summary>
        private static IReadOnlyList<ElementReference> GetElementReferencesForButtons(SQLiteConnection db, IReadOnlyList<Button> buttons)
        {
            var referenceId = TableColumn.Factory<ElementReference, int>(reference => reference.Id);
            var prefixedButtonIds = buttons.Select(b => b.ElementReferenceId.ToString()).Combine(",");
            var queryString = (new[]
            {
                "SELECT *",
                "FROM " + referenceId.TableName,
                "WHERE " + referenceId.ColumnName,
                "IN (" + prefixedButtonIds + ")",
            }).Combine("\n");
            return db.Query<ElementReference>(queryString);
        }

        /// <summary>
        /// Each element reference of a page should correspond to a Button or MessageWindowElement
        /// row. The page is joined to its references, each reference is left-joined to buttons and
        /// message windows by ElementReferenceId, and the counts are compared per page. For
        /// example, 5 references with 3 buttons and 1 message window give 5 != 4, so the page is
        /// returned. References of any other element type also count as missing.
        /// </summary>
        private static IReadOnlyList<Page> PagesWithMissingElements(SQLiteConnection db)
        {
            var pageId = TableColumn.Factory<Page, int>(page => page.Id);
            var referenceId = TableColumn.Factory<ElementReference, int>(reference => reference.Id);
            var referencePageId = TableColumn.Factory<ElementReference, int>(reference => reference.PageId);
            var buttonElemRefId = TableColumn.Factory<Button, int>(button => button.Id);
            var buttonRefId = TableColumn.Factory<Button, int>(button => button.ElementReferenceId);
            var mwElemRefId = TableColumn.Factory<MessageWindowElement, int>(msgWnd => msgWnd.Id);
            var mwRefId = TableColumn.Factory<MessageWindowElement, int>(msgWnd => msgWnd.ElementReferenceId);
            var selectString = (new[]
            {
                "SELECT",
                pageId.TableName + ".*,",
                "COUNT(" + referenceId.FullColumnName + ") AS ElementCount,",
                "COUNT(" + buttonElemRefId.FullColumnName + ") AS ButtonCount,",
                "COUNT(" + mwElemRefId.FullColumnName + ") AS MsgWndCount"
            }).Combine("\n");
            var queryString = (new[]
            {
                selectString,
                "FROM " + pageId.TableName,
                "INNER JOIN " + referencePageId.TableName + " ON " + referencePageId.FullColumnName + " = " + pageId.FullColumnName,
                "LEFT OUTER JOIN " + buttonRefId.TableName + " ON " + buttonRefId.FullColumnName + " = " + referenceId.FullColumnName,
                "LEFT OUTER JOIN " + mwRefId.TableName + " ON " + mwRefId.FullColumnName + " = " + referenceId.FullColumnName,
                "GROUP BY " + pageId.FullColumnName,
                "HAVING ElementCount != ButtonCount + MsgWndCount"
            }).Combine("\n");
            return db.Query<Page>(queryString);
        }

        /// <summary>
        /// Inflector Buttons are supposed to have their <see cref="Button.ContentType"/> property set to <see cref="ButtonContentType.Inflector"/>
        /// They are also expected to have their <see cref="Button.Language"/> property set to the same language as the <see cref="PageSet"/> which contains them.
        /// </summary>
        private static IReadOnlyList<Button> InflectorButtonsWithDifferentLanguage(PageSet pageSet)
        {
            // We can't access a connection object from within a pageSet callback, so we have to iterate over each page using the high-level model:
            var pageGuids = pageSet.Execute(db => new HashSet<Guid>(db.Table<Page>().Select(p => p.UniqueId)));
            // Select is deferred, so pages are loaded one at a time through LoadPage as the loop
            // below enumerates them.
            var pages = pageGuids.Select(guid => pageSet.LoadPage(guid, false));
            var buttons = pages.SelectMany(p => p.Buttons);

            var results = new List<Button>();

            foreach (var button in buttons)
            {
                if (button.ContentType == ButtonContentType.Inflector)
                {
                    // A button is flagged when it is an inflector and its Language is null or
                    // differs from the page set's Language.
                    if (button.Language != pageSet.Language || button.Language == null)
                    {
                        results.Add(button);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// The page set model assumes that navigation links which refer to a page, will use the page's uniqueId.
        /// If a button has a navigation link, but is going to a page which does not exist in the page set, we
        /// have a broken link.
        /// </summary>
        private static IReadOnlyList<Button> ButtonsWithBrokenLinks(PageSet pageSet)
        {
            // We can't access a connection object from within a pageSet callback, so we have to iterate over each page using the high-level model:
            var pageGuids = pageSet.Execute(db => new HashSet<Guid>(db.Table<Page>().Select(p => p.UniqueId)));
            var pages = pageGuids.Select(guid => pageSet.LoadPage(guid, false));
            var buttons = pages.SelectMany(p => p.Buttons);

            var results = new List<Button>();

            // Each button is added at most once: break leaves the command loop at the first Link
            // or ConditionalNavigation with a missing target. A button with no such command is
            // never added.
            foreach (var button in buttons)
            {
                foreach (var command in button.CommandSequence.Commands)
                {
                    if (command is Link link)
                    {
                        if (!pageGuids.Contains(link.LinkedPageId))
                        {
                            results.Add(button);
                            break;
                        }
                    }
                    else if (command is ConditionalNavigation condNavCommand)
                    {
                        // Only Link actions inside a conditional navigation are checked; actions
                        // of any other type are ignored.
                        var linkCommands = condNavCommand.ConditionalActions.Select(ca => ca.Action).OfType<Link>();
                        var linkIds = linkCommands.Select(linkCommand => linkCommand.LinkedPageId);

                        if (linkIds.Any(guid => !pageGuids.Contains(guid)))
                        {
                            results.Add(button);
                            break;
                        }
                    }
                }
            }
            
            return results;
        }

        /// <summary>
        /// Yields every Link a button holds, in command order: direct Link commands and Link
        /// actions nested in ConditionalNavigation commands. Other commands are skipped. The
        /// yielded objects are the ones held by the button's command sequence, which
        /// RegeneratePageUniqueIds relies on when it rewrites LinkedPageId in place before saving
        /// the page.
        /// </summary>
        internal static IEnumerable<Link> Links(Button button)
        {
            foreach (var command in button.CommandSequence.Commands)
            {
                switch (command)
                {
                    case Link link:
                        yield return link;
                        break;
                    case ConditionalNavigation condNavCommand:
                        var links = condNavCommand.ConditionalActions.Select(ca => ca.Action).OfType<Link>();
                        foreach (var link in links)
                        {
                            yield return link;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Similar to <see cref="ButtonsWithBrokenLinks"/>. Finds all pre-configured pages, and their guids,
        /// which do not exist in the page set.
        /// </summary>
        private static IReadOnlyList<KeyValuePair<string, Guid>> MissingPreConfiguredPages(PageSet pageSet)
        {
            // Runs inside one Execute call. It collects the unique id of every page, then for each
            // pre-configured page key present in the configuration info it parses the value as a
            // Guid and reports it if no page has that id. Keys absent from the configuration are
            // not reported, and First() throws if the properties table is empty.
            return pageSet.Execute(db =>
            {
                var pageGuids = new HashSet<Guid>(db.Table<Page>().Select(p => p.UniqueId));
                var results = new List<KeyValuePair<string, Guid>>();
                var props = db.Table<PageSetProperties>().First();
                var config = props.GetConfigurationInfo();
                var preConfiguredPageKeys = PageSetProperties.PreConfiguredPages.AllKeys();

                foreach (var key in preConfiguredPageKeys)
                {
                    if (config.TryGetValue(key, out var value))
                    {
                        var pageGuid = new Guid(value);
                        if (!pageGuids.Contains(pageGuid))
                        {
                            results.Add(new KeyValuePair<string, Guid>(key, pageGuid));
                        }
                    }
                }

                return results;
            });
        }

        /// <summary>
        /// Returns a collection of <see cref="Page"/>s which no <see cref="Link"/> refers to.
        /// This excludes system pages.
        /// </summary>
        public static IReadOnlyList<Page> UnlinkedPages(SQLiteConnection db)
        {
            // Only links stored in ButtonPageLink count, so a page reached only as the home page,
            // keyboard or another properties entry is still returned. MessageBar and
            // ToolBar pages are never returned.
            var uniqueId = TableColumn.Factory<Page, Guid>(page => page.UniqueId);
            var type = TableColumn.Factory<Page, PageType>(page => page.PageType);
            var queryString =
                // Select all values from the 'base' table (it's the table that expects a foreign key relationship)
                "SELECT " + uniqueId.TableName + ".* FROM " + uniqueId.TableName + " " +
                // Perform a LEFT OUTER JOIN against the table which defines that linked key
                // This produces a NULL row when a row in the base table does not have a matching row in the foreign tables
                "LEFT OUTER JOIN " + ButtonPageLink.TableName + " ON " + uniqueId.FullColumnName + " = " + ButtonPageLink.PageUniqueIdFullColumn + " " +
                // Query for base rows where the foreign row is missing, excluding some special pages
                string.Format("WHERE {0} IS NULL AND {1} != {2} AND {3} != {4}",
                    ButtonPageLink.PageUniqueIdColumn,
                    type.FullColumnName, (int)PageType.MessageBar,
                    type.FullColumnName, (int)PageType.ToolBar);
            return db.Query<Page>(queryString);
        }

        /// <summary>
        /// Returns every page whose stored PageType equals the given value. The type is bound to
        /// the ? placeholder as an int instead of being written into the SQL text.
        /// </summary>
        public static IReadOnlyList<Page> GetPagesOfType(SQLiteConnection db, PageType pageType)
        {
            var typeColumn = TableColumn.Factory<Page, PageType>(page => page.PageType);
            var queryString =
                "SELECT * FROM " + typeColumn.TableName + " " +
                "WHERE " + typeColumn.ColumnName + " = ?";
            return db.Query<Page>(queryString, (int)pageType).ToList();
        }

        /// <summary>
        /// Returns the pages whose ContentTag is neither NULL nor the empty string.
        /// </summary>
        public static IReadOnlyList<Page> GetPagesWithContentTag(SQLiteConnection db)
        {
            var remapCol = TableColumn.Factory<Page, string>(page => page.ContentTag);
            var queryString =
                "SELECT * FROM " + remapCol.TableName + " " +
                "WHERE " + remapCol.ColumnName + " IS NOT NULL AND " + remapCol.ColumnName + " !=''";
            return db.Query<Page>(queryString).ToList();
        }

        /// The purpose of this query is to identify any pages that contain ambigious page layout settings.
        /// This condition should never occur within a standard page set.
        public static IReadOnlyList<Page> PagesWithDuplicatePageLayouts(SQLiteConnection db)
        {
            // These table columns are constant, and do not depend upon user input
            var pageIdColumn = TableColumn.Factory<Page, int>(page => page.Id);
            var pageLayoutIdColumn = TableColumn.Factory<PageLayout, int>(pageLayout => pageLayout.Id);
            var pageLayoutSettingColumn = TableColumn.Factory<PageLayout, PageLayoutSetting>(pageLayout => pageLayout.PageLayoutSetting);
            var pageLayoutsByPageId = TableColumn.Factory<PageLayout, int>(pageLayout => pageLayout.PageId);

            // The inner query groups layouts by page id and PageLayoutSetting and counts each
            // group; n > 1 means a page has two layouts with the same setting. DISTINCT collapses
            // pages with several such groups, and the outer query returns those page rows. For
            // example, page 7 with settings S1, S1, S2 has the group (7, S1, 2) and is returned
            // once.
            var queryString =
                "SELECT * " +
                "FROM " + pageIdColumn.TableName + " " +
                "WHERE " + pageIdColumn.ColumnName + " " +
                "IN (" +
                "SELECT DISTINCT(" + pageLayoutsByPageId.ColumnName + ") " +
                "FROM (" +
                "SELECT " + pageLayoutsByPageId.ColumnName + ", " + pageLayoutSettingColumn.ColumnName + ", COUNT(" + pageLayoutIdColumn.ColumnName + ") AS n " +
                "FROM " + pageLayoutsByPageId.TableName + " " +
                "GROUP BY " + pageLayoutsByPageId.ColumnName + ", " + pageLayoutSettingColumn.ColumnName + ") " +
                "WHERE n > 1)";

            var results = db.Query<Page>(queryString);

            return results.ToList();
        }

        /// <summary>
        /// Joins each button to its element reference and returns it when any of four conditions
        /// holds: a MessageRecordingId other than 0, UseMessageRecording == 1, an
        /// AudioCueRecordingId other than 0, or UseAudioCueRecording == 1. A NULL flag never equals
        /// 1, so only an explicit 1 counts.
        /// </summary>
        public static IReadOnlyList<Button> ButtonsWithRecording(SQLiteConnection db)
        {
            var buttonElementReferenceIdColumn = TableColumn.Factory<Button, int>(button => button.ElementReferenceId);
            var messageRecordingIdColumn = TableColumn.Factory<Button, int>(button => button.MessageRecordingId);
            var useMessageRecordingColumn = TableColumn.Factory<Button, bool?>(button => button.UseMessageRecording);

            var elementReferenceIdColumn = TableColumn.Factory<ElementReference, int>(elementReference => elementReference.Id);
            var audioCueRecordingIdColumn = TableColumn.Factory<ElementReference, int>(elementReference => elementReference.AudioCueRecordingId);
            var useAudioCueRecordingColumn = TableColumn.Factory<ElementReference, bool?>(elementReference => elementReference.UseAudioCueRecording);

            var queryString =
                "SELECT * " +
                "FROM " + buttonElementReferenceIdColumn.TableName + " " +
                "JOIN " + elementReferenceIdColumn.TableName + " ON " + buttonElementReferenceIdColumn.FullColumnName + " == " + elementReferenceIdColumn.FullColumnName + " " +
                "WHERE " + messageRecordingIdColumn.ColumnName + " != 0 OR " + useMessageRecordingColumn.ColumnName + " == 1 OR " +
                audioCueRecordingIdColumn.ColumnName + " != 0 OR " + useAudioCueRecordingColumn.ColumnName + " == 1";

            var results = db.Query<Button>(queryString);

            return results.ToList();
        }

        /// <summary>
        /// Replaces embedded page-set copies of library symbols with references to the library
        /// symbol, for pages, buttons and behavior support data, and returns the symbol ids that
        /// were replaced. All changes run in one database transaction. The other entity kinds are
        /// skipped by passing null callbacks, and every callback returns true so the walk never
        /// stops early.
        /// </summary>
        public static IReadOnlyList<int> UnEmbedBuiltInSymbols(PageSet pageSet)
        {
            var symbolService = CoreIoc.Provider.Resolve<ISymbolService>();
            var unEmbeddedSymbolIds = new List<int>();

            pageSet.Execute(db =>
            {
                db.RunInTransaction(() =>
                {
                    IterateDataReferencingEntities(pageSet, page =>
                    {
                        PotentiallyEmbeddedSymbol(page.Image, libraryImage =>
                        {
                            page.Image = null;
                            page.Image = libraryImage;
                            page.Save(false);
                        });

                        return true;
                    }, null, button =>
                    {
                        PotentiallyEmbeddedSymbol(button.Image, libraryImage =>
                        {
                            button.Image = null;
                            button.Image = libraryImage;
                            button.Save(false);
                        });

                        return true;
                    }, behaviorSupportData =>
                    {
                        PotentiallyEmbeddedSymbol(behaviorSupportData.Image, libraryImage =>
                        {
                            behaviorSupportData.Image = null;
                            behaviorSupportData.Image = libraryImage;
                            behaviorSupportData.Save();
                        });

                        return true;
                    }, null, null, null, null, null);

                    void PotentiallyEmbeddedSymbol(IBritezaImage inImage, Action<ILibrarySymbolImage> setNewImageAction)
                    {
                        // Possibly change from embedded symbol to library symbol
                        if (inImage is IColorizedImage colorizedImage)
                        {
                            // A colorized image is unwrapped to its source so the embedded image
                            // underneath can be recognised. The entity receives the plain library
                            // image, not a recolored one.
                            inImage = colorizedImage.Source;
                        }

                        if (inImage is IPageSetImage pageSetImage)
                        {
                            // Embedded symbols have identifiers of the form 'SYM:' followed by the
                            // symbol id. For example, 'SYM:1234' gives Substring(4) = '1234' and
                            // symbolId 1234. A non-numeric suffix is left alone.
                            if (inImage.Identifier.StartsWith("SYM:"))
                            {
                                if (int.TryParse(inImage.Identifier.Substring(4), out var symbolId))
                                {
                                    // Only symbols that the symbol service marks DontEmbed and can
                                    // supply as a library image are swapped. The entity is saved
                                    // through setNewImageAction before the embedded image is
                                    // removed from the page set.
                                    if (symbolService.DontEmbed(symbolId))
                                    {
                                        var libraryImage = symbolService.GetSymbolImage(symbolId);
                                        if (libraryImage != null)
                                        {
                                            setNewImageAction(libraryImage);
                                            unEmbeddedSymbolIds.Add(symbolId);
                                            pageSet.RemoveImage(pageSetImage);
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            });

            return unEmbeddedSymbolIds;
        }

        /// <summary>
        /// Each summary file becomes a zip entry named 'directory/filename' with optimal
        /// compression. Disposing the ZipArchive writes the archive's central directory and also
        /// disposes the stream returned by writeZipStreamProvider.
        /// </summary>
        public static void WriteVocabularySupportSummaryZipFile(PageSet pageSet, Func<Stream> writeZipStreamProvider)
        {
            using (var archive = new System.IO.Compression.ZipArchive(writeZipStreamProvider(), System.IO.Compression.ZipArchiveMode.Create))
            {
                WriteVocabularySupportSummary(pageSet, (directory, filename) =>
                {
                    var entry = archive.CreateEntry(directory + "/" + filename, System.IO.Compression.CompressionLevel.Optimal);
                    return entry.Open();
                });
            }
        }

        /// <summary>
        /// Regenerates the UniqueIds of all pages in a page set and remaps the links and page set properties that refer to them.
        /// </summary>
        public static void RegeneratePageUniqueIds(string pageSetPath, Func<Guid, Guid> mapFunc = null)
        {
            // Member expressions supply the PropertyInfo of Page.UniqueId and Page.Metadata.
            // renameGuidAction uses them to set both values through reflection: the new UniqueId,
            // and a PageMetadata rebuilt from the page set's content identifier and the new id, so
            // the metadata stays keyed to the page's id.
            var uniqueIdPropInfo = (PropertyInfo)(((MemberExpression)((Expression<Func<Page, Guid>>)(page => page.UniqueId)).Body).Member);
            var metadataPropInfo = (PropertyInfo)(((MemberExpression)((Expression<Func<Page, PageMetadata>>)(page => page.Metadata)).Body).Member);

            Action<Page, Guid> renameGuidAction = (page, guid) =>
            {
                uniqueIdPropInfo.SetValue(page, guid);
                var metadata = PageMetadata.Factory(page.PageSet.ContentIdentifier, guid);
                metadataPropInfo.SetValue(page, metadata);
            };

            if (mapFunc == null)
            {
                // By default every page gets a fresh random Guid. A supplied mapFunc can compute
                // the new ids instead, and it is called once per page.
                mapFunc = (originalGuid) => Guid.NewGuid();
            }

            using (var pageSet = new PageSet(pageSetPath, null, null))
            {
                pageSet.Execute(db =>
                {
                    db.RunInTransaction(() =>
                    {
                        // The full old-to-new map is built before any page changes, so a link is
                        // remapped whether its target page comes earlier or later in the loop.
                        // Links to ids not in the map are left unchanged. ToDictionary throws if
                        // two pages share a UniqueId.
                        var map = db.Table<Page>().Select(p => p.UniqueId).ToDictionary(originalGuid => originalGuid, originalGuid => mapFunc(originalGuid));

                        foreach (var pair in map)
                        {
                            var oldGuid = pair.Key;
                            var newGuid = pair.Value;

                            // Each page is fetched by its old id and attached to the page set
                            // before it is renamed, has its links remapped, and is saved with
                            // Save(true).
                            var page = db.Get<Page>(p => p.UniqueId == oldGuid);
                            page.__InternalSetPageSet(pageSet);

                            renameGuidAction(page, newGuid);

                            foreach (var button in page.Buttons)
                            {
                                foreach (var link in Links(button))
                                {
                                    if (map.TryGetValue(link.LinkedPageId, out var linkedPageUniqueId))
                                    {
                                        link.LinkedPageId = linkedPageUniqueId;
                                    }
                                }
                            }

                            page.Save(true);
                        }

                        // The page ids held in PageSetProperties are rewritten through the same
                        // map: home, keyboard, dashboard, message bar, the per-grid-dimension home
                        // and keyboard overrides, and the pre-configured page entries in the
                        // configuration info. Ids not in the map keep their value.
                        var properties = db.Table<PageSetProperties>().First();

                        if (map.TryGetValue(properties.DefaultHomePageUniqueId, out var homePageUniqueId))
                        {
                            properties.DefaultHomePageUniqueId = homePageUniqueId;
                        }

                        if (map.TryGetValue(properties.DefaultKeyboardPageUniqueId, out var keyboardPageUniqueId))
                        {
                            properties.DefaultKeyboardPageUniqueId = keyboardPageUniqueId;
                        }

                        if (map.TryGetValue(properties.DashboardUniqueId, out var dashboardPageUniqueId))
                        {
                            properties.DashboardUniqueId = dashboardPageUniqueId;
                        }

                        if (map.TryGetValue(properties.MessageBarUniqueId, out var messageBarPageUniqueId))
                        {
                            properties.MessageBarUniqueId = messageBarPageUniqueId;
                        }

                        void Remap(IDictionary<GridDimension, Guid> dictionary)
                        {
                            // Iterates over a ToList copy, because assigning entries while
                            // enumerating the dictionary itself would throw.
                            foreach (var pair in dictionary.ToList())
                            {
                                var gridDimension = pair.Key;
                                var guid = pair.Value;
                                if (map.TryGetValue(guid, out var trueUniqueId))
                                {
                                    dictionary[gridDimension] = trueUniqueId;
                                }
                            }
                        }

                        Remap(properties.OverriddenHomePageUniqueIds);
                        Remap(properties.OverriddenKeyboardPageUniqueIds);

                        // ToolBarUniqueId is cleared to Guid.Empty instead of being remapped.
                        properties.ToolBarUniqueId = Guid.Empty;

                        var configurationInfo = properties.GetConfigurationInfo();
                        var remappedConfigurationInfo = new Dictionary<string, string>();
                        var preConfiguredPageKeys = new HashSet<string>(PageSetProperties.PreConfiguredPages.AllKeys());

                        foreach (var entry in configurationInfo)
                        {
                            // Only values under pre-configured page keys are parsed as Guids and
                            // looked up; every other entry is copied unchanged. new Guid throws
                            // FormatException if such a value is not a Guid string.
                            if (preConfiguredPageKeys.Contains(entry.Key) && map.TryGetValue(new Guid(entry.Value), out var remappedUniqueId))
                            {
                                remappedConfigurationInfo[entry.Key] = remappedUniqueId.ToString();
                            }
                            else
                            {
                                remappedConfigurationInfo[entry.Key] = entry.Value;
                            }
                        }

                        // The rebuilt dictionary is stored back as JSON text in
                        // SerializedConfigurationInfo.
                        properties.SerializedConfigurationInfo = JsonConvert.SerializeObject(remappedConfigurationInfo);

                        // The properties row also gets a new UniqueId before the single Update at
                        // the end of the transaction.
                        properties.__InternalSetUniqueId(Guid.NewGuid());

                        db.Update(properties);
                    });
                });
            }

            // Finally, re-open the page set and refresh its cached data
            using (var pageSet = new PageSet(pageSetPath, null, null))
            {
                // RefreshCachedData runs on a fresh PageSet, opened after the first one was
                // disposed, so it reads the renamed data committed by the transaction.
                pageSet.RefreshCachedData();
            }
        }

        /// <summary>
        /// Writes one tab-separated '&lt;class&gt;.tsv' file per language model and part-of-speech
        /// class, in a directory named after the language and prefixed 'NEUT_' for a
        /// NeutralLanguageModel. It also writes an 'unsupported.txt' per language listing words
        /// that have no lexeme. writeStreamProvider receives (directory, filename), and each
        /// returned stream is disposed after writing.
        /// </summary>
        public static void WriteVocabularySupportSummary(PageSet pageSet, Func<string, string, Stream> writeStreamProvider)
        {
            CreateVocabularySupportSummary(pageSet, out var unsupportedWords, out var supportedLexemes);

            // The .tsv files use UTF-8 without a byte-order mark. unsupported.txt below uses
            // Encoding.UTF8, which does write a byte-order mark.
            var utf8NoBom = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

            foreach (var languageToLexemeMapPair in supportedLexemes)
            {
                var languageModel = languageToLexemeMapPair.Key;
                var comparer = new LanguageStringComparer(languageModel.CultureInfo, CompareOptions.None);

                // Group lexems by their POS class
                foreach (var lexemeMap in languageToLexemeMapPair.Value)
                {
                    var posClass = lexemeMap.Key;
                    // Models of the neutral kind get the 'NEUT_' prefix on the directory name; all
                    // others use the model's plain name.
                    var directoryName = languageModel is NeutralLanguageModel ? "NEUT_" + languageModel.Name : languageModel.Name;

                    using (var stream = writeStreamProvider.Invoke(directoryName, posClass.Name + ".tsv"))
                    {
                        using (var writer = new StreamWriter(stream, utf8NoBom))
                        {
                            // Header row
                            var posSubclasses = posClass.Select(posSubclass => posSubclass.Name).ToList();
                            // The header row holds the class name followed by one column per
                            // subclass name, joined by tabs and ended with a newline. A class with
                            // two subclasses therefore gives three header cells.
                            writer.Write(posClass.Name + "\t" + string.Join("\t", posSubclasses) + "\n");

                            // Sort by lemma
                            foreach (var lexeme in lexemeMap.Value.OrderBy(l => l.Lemma, comparer))
                            {
                                // Each row is the lemma followed by the lexeme's form for every
                                // subclass, in header order. The cells are joined by tabs, and the
                                // row ends with a tab, ';' and a newline.
                                var cells = lexeme.Lemma.AsEnumerable().Concat(posClass.Select(posSubclass => lexeme[posSubclass])).ToList();
                                writer.Write(string.Join("\t", cells) + "\t;\n");
                            }
                        }
                    }
                }
            }

            foreach (var unsupportedWordMapPair in unsupportedWords)
            {
                var languageName = unsupportedWordMapPair.Key.Name;

                using (var stream = writeStreamProvider.Invoke(languageName, "unsupported.txt"))
                {
                    using (var writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (var word in unsupportedWordMapPair.Value)
                        {
                            writer.Write(word + "\n");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects distinct (language model, word token) pairs from eligible button labels, then
        /// looks each token up in its language model. Tokens with no lexeme go to unsupportedWords
        /// for that model. For every other token, the first lexeme goes to supportedLexemes,
        /// grouped by model and then by part-of-speech class. Each out dictionary contains only
        /// models that produced at least one entry.
        /// </summary>
        public static void CreateVocabularySupportSummary(PageSet pageSet, out Dictionary<ILanguageModel, List<string>> unsupportedWords, out Dictionary<ILanguageModel, Dictionary<IPosClass, HashSet<ILexeme>>> supportedLexemes)
        {
            var labels = new HashSet<Tuple<ILanguageModel, string>>();

            void RegisterButtonLabel(Button b)
            {
                // A button is eligible when its content type is Regular, Grammar or
                // ImpliedSubject, its label is not empty, and it has a DoMessage command while
                // UseMessageRecording is not true, with null counting as false. The label is split
                // by the button's own language model.
                if (b.ContentType == ButtonContentType.Regular || b.ContentType == ButtonContentType.Grammar || b.ContentType == ButtonContentType.ImpliedSubject)
                {
                    if (!string.IsNullOrEmpty(b.Label))
                    {
                        if (b.CommandSequence.Commands.Any(c => c is DoMessage && !b.UseMessageRecording.GetValueOrDefault(false)))
                        {
                            // Tuple equality is by value, so the same token from the same model on
                            // many buttons is stored only once.
                            labels.UnionWith(b.LanguageModel.WordTokenize(b.Label).Select(t => new Tuple<ILanguageModel, string>(b.LanguageModel, t.Text)));
                        }
                    }
                }
            }

            IterateAllButtons(pageSet, RegisterButtonLabel);

            var allLexemes = new Dictionary<ILanguageModel, Dictionary<IPosClass, HashSet<ILexeme>>>();
            var unsupported = new Dictionary<ILanguageModel, List<string>>();
            // Two lexemes count as equal when their lemma and part-of-speech class name match, so
            // different tokens that resolve to the same lemma and class produce a single row.
            var lexemeComparer = new ConcreteEqualityComparer<ILexeme>((l1, l2) => l1.Lemma == l2.Lemma && l1.PosClass.Name == l2.PosClass.Name, l => l.Lemma.GetHashCode() ^ l.PosClass.Name.GetHashCode());

            foreach (var labelPair in labels)
            {
                var languageModel = labelPair.Item1;
                var label = labelPair.Item2;

                // Only the first lexeme returned for a token is used; any further candidates are
                // ignored.
                var lexeme = languageModel.GetLexemes(label).FirstOrDefault();

                if (lexeme == null)
                {
                    if (!unsupported.TryGetValue(languageModel, out var list))
                    {
                        unsupported[languageModel] = list = new List<string>();
                    }

                    list.Add(label);
                }
                else
                {
                    if (!allLexemes.TryGetValue(languageModel, out var map))
                    {
                        allLexemes[languageModel] = map = new Dictionary<IPosClass, HashSet<ILexeme>>();
                    }

                    if (!map.TryGetValue(lexeme.PosClass, out var table))
                    {
                        map[lexeme.PosClass] = table = new HashSet<ILexeme>(lexemeComparer);
                    }

                    table.Add(lexeme);
                }
            }

            unsupportedWords = unsupported;
            supportedLexemes = allLexemes;
        }

        /// <summary>
        /// Applies the same eligibility rules as CreateVocabularySupportSummary but returns bare
        /// token strings, with all languages merged into one set and no lexicon lookup.
        /// </summary>
        public static HashSet<string> DistinctContentWords(PageSet pageSet)
        {
            var labels = new HashSet<string>();

            void RegisterButtonLabel(Button b)
            {
                if (b.ContentType == ButtonContentType.Regular || b.ContentType == ButtonContentType.Grammar || b.ContentType == ButtonContentType.ImpliedSubject)
                {
                    if (!string.IsNullOrEmpty(b.Label))
                    {
                        if (b.CommandSequence.Commands.Any(c => c is DoMessage && !b.UseMessageRecording.GetValueOrDefault(false)))
                        {
                            labels.UnionWith(b.LanguageModel.WordTokenize(b.Label).Select(t => t.Text));
                        }
                    }
                }
            }

            IterateAllButtons(pageSet, RegisterButtonLabel);

            return labels;
        }

        /// <summary>
        /// Exposes a mechanism for iterating over every button within a page set.
        /// The supplied callback will flow instances of <see cref="Button"/> to the supplied callback.
        /// The button count is returned.
        /// </summary>
        public static int IterateAllButtons(PageSet pageSet, Action<Button> buttonCallback)
        {
            // Loads each page with LoadPage inside one Execute call and passes every button on it
            // to the callback. The return value is the total number of buttons visited.
            return pageSet.Execute(db =>
            {
                var count = 0;

                // We can't access a connection object from within a pageSet callback, so we have to iterate over each page using the high-level model:
                foreach (var button in db.Table<Page>().Select(p => pageSet.LoadPage(p.UniqueId, false)).SelectMany(p => p.Buttons))
                {
                    buttonCallback(button);
                    count++;
                }

                return count;
            });
        }

        /// <summary>
        /// Removes every ToolBar page whose Language differs from the page set's Language, loading
        /// each page through LoadPage and then calling Remove on it.
        /// </summary>
        public static void RemoveNonPrimaryLanguageToolbars(PageSet pageSet)
        {
            var pages = pageSet.Execute(db => db.Table<Page>().Where(p => (p.PageType == PageType.ToolBar && p.Language != pageSet.Language)).Select(p => pageSet.LoadPage(p.UniqueId, false)));
            
            foreach (var p in pages)
            {
                p.Remove();
            }
        }
        
        public static List<string> GetPrioritizedPageSetLanguageCodes(IPageSetDescriptor pageSet)
        {
            // Opens a separate SQLite connection on the descriptor's file path for this one query
            // and disposes it afterwards, so no PageSet has to be open.
            using (var db = new SQLiteConnection(CoreIoc.Provider.Resolve<ISQLitePlatform>(), pageSet.FilePath))
            {
                return GetPrioritizedPageSetLanguageCodes(db, pageSet.IsoLanguageCode);
            }
        }

        public static List<string> GetPrioritizedPageSetLanguageCodes(SQLiteConnection db, string pageSetDefaultLanguage)
        {
            // Counts pages per Language, excluding toolbars, highest count first. The columns are
            // aliased Item1 and Item2 so each row maps onto a MutableTuple.
            var cmd = "SELECT Language as Item1,COUNT(*) as Item2 FROM Page " +
                      $"WHERE {nameof(Page.PageType)} != {(int)PageType.ToolBar} " +
                       "GROUP BY Item1 ORDER BY Item2 DESC";

            var languagePageCounts = db.Query<MutableTuple<string, int>>(cmd);
            MutableTuple<string, int> defaultLanguageEntry = null;
            var languagesList = new List<MutableTuple<string, int>>();

            foreach (var tuple in languagePageCounts) //modifies the count results to be able to better use LINQ by replacing null language entries with the page set's default language entry
            {
                // Rows with a null or empty language, and rows equal to the default language
                // ignoring case, merge into one entry labelled pageSetDefaultLanguage;
                // neutral-language rows are dropped. For example, default 'en' with rows en=10,
                // es=5, null=3 and neutral=2 gives en=13 and es=5, so the result is ['en', 'es'].
                if (string.IsNullOrEmpty(tuple.Item1) || String.Equals(pageSetDefaultLanguage, tuple.Item1, StringComparison.OrdinalIgnoreCase))
                {
                    if (defaultLanguageEntry == null)
                    {
                        tuple.Item1 = pageSetDefaultLanguage;
                        defaultLanguageEntry = tuple;
                        languagesList.Add(defaultLanguageEntry);
                    }
                    else
                    {
                        defaultLanguageEntry.Item2 += tuple.Item2;
                    }
                }
                else if (!String.Equals(tuple.Item1, NeutralLanguageModel.NeutralLanguageModelName, StringComparison.OrdinalIgnoreCase))
                {
                    languagesList.Add(tuple);
                }
            }

            // Sorting again is needed because merging can raise the default entry's count above
            // rows that came before it. For example, es=8, en=6 and null=4 become en=10 and es=8.
            // OrderByDescending is stable, so ties keep their query order.
            var prioritizedLanguageCodes = languagesList.OrderByDescending(pair => pair.Item2).Select(pair => pair.Item1).ToList(); //orders the list by most frequent page use to least

            return prioritizedLanguageCodes;
        }

        /// <summary>
        /// Derives a repeatable Guid for a button from its page's unique id and grid position. The
        /// page id's string form is joined with the position's ToString text, encoded as UTF-8 and
        /// hashed with MD5. The 16-byte digest is exactly the length new Guid(byte[]) requires, so
        /// the same page and position give the same Guid. The caller supplies and owns the MD5
        /// instance.
        /// </summary>
        public static Guid GenerateButtonHashGuid(Guid pageUniqueId, GridPosition gridPosition, MD5 md5Hasher)
        {
            var input = pageUniqueId.ToString() + gridPosition;
            var inputBytes = Encoding.UTF8.GetBytes(input);
            var hashBytes = md5Hasher.ComputeHash(inputBytes);
            return new Guid(hashBytes);
        }

        /// <summary>
        /// Exposes a mechanism for iterating Button-referecing entities.
        /// Each given callback represents and entity type that can refer to images.
        /// 
        /// Iteration stops as soon as a callback returns false.
        /// </summary>
        private static void IterateDataReferencingEntities(
            PageSet pageSet,
            Func<Page, bool> pageCallback,
            Func<ElementReference, bool> referenceCallback,
            Func<Button, bool> buttonCallback,
            Func<BehaviorSupportButtonData, bool> behaviorSupportCallback,
            Func<ScanGroup, bool> scanGroupCallback,
            Func<PageSetScanGroup, bool> pageSetScanGroupCallback,
            Func<Whiteboard, bool> whiteboardCallback,
            Func<WhiteboardImage, bool> whiteboardImageCallback,
            Func<MessageWindowElement, bool> messageWindowCallback)
        {
            // Visits, in order: each page loaded through LoadPage, its element references, the
            // button or message window behind each reference, and BehaviorSupportButtonData found
            // on the button's commands. After that come ScanGroup rows, the three
            // PageSetScanGroups deserialized from each PageSetProperties row, Whiteboard rows and
            // WhiteboardImage rows. A callback returning false ends the whole walk, not just the
            // current kind.
            pageSet.Execute(db =>
            {
                // We can't access a connection object from within a pageSet callback, so we have to iterate over each page using the high-level model:
                foreach (var page in db.Table<Page>().Select(p => p.UniqueId).Select(uid => pageSet.LoadPage(uid, false)))
                {
                    // '?.Invoke(...) == false' is false when the callback is null, so a null
                    // callback skips its kind of entity and never stops iteration.
                    if (pageCallback?.Invoke(page) == false)
                    {
                        return;
                    }

                    foreach (var reference in page.Elements.OfType<ElementReference>())
                    {
                        if (referenceCallback?.Invoke(reference) == false)
                        {
                            return;
                        }

                        if (reference.ElementType == ElementType.Button)
                        {
                            var button = (Button) reference.Element;
                            if (buttonCallback?.Invoke(button) == false)
                            {
                                return;
                            }

                            foreach (var command in button.CommandSequence.Commands)
                            {
                                // Find any properties which return BehaviorSupportButtonData collections
                                foreach (var prop in command.GetType().GetRuntimeProperties())
                                {
                                    // Command properties are found by reflection. A property typed
                                    // as BehaviorSupportButtonData is passed to the callback
                                    // directly, and for one assignable to
                                    // IEnumerable<BehaviorSupportButtonData> each item is passed
                                    // in turn.
                                    if (typeof(BehaviorSupportButtonData).IsAssignableFrom(prop.PropertyType))
                                    {
                                        if (behaviorSupportCallback?.Invoke((BehaviorSupportButtonData) prop.GetValue(command)) == false)
                                        {
                                            return;
                                        }
                                    } else if (typeof(IEnumerable<BehaviorSupportButtonData>).IsAssignableFrom(prop.PropertyType))
                                    {
                                        foreach (var data in (IEnumerable<BehaviorSupportButtonData>) prop.GetValue(command))
                                        {
                                            if (behaviorSupportCallback?.Invoke(data) == false)
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        } 
                        else if (reference.ElementType == ElementType.MessageWindow)
                        {
                            if (messageWindowCallback?.Invoke((MessageWindowElement) reference.Element) == false)
                            {
                                return;
                            }
                        }
                    }
                }

                // For the table-backed kinds, a null callback skips the table entirely, so those
                // rows are not even read.
                if (scanGroupCallback != null)
                {
                    foreach (var scanGroup in db.Table<ScanGroup>())
                    {
                        if (!scanGroupCallback(scanGroup))
                        {
                            return;
                        }
                    }
                }
                
                if (pageSetScanGroupCallback != null)
                {
                    foreach (var properties in db.Table<PageSetProperties>())
                    {
                        // Each properties row holds three serialized scan groups, for page,
                        // toolbar and message bar. They are deserialized with Json.NET and passed
                        // to the callback in that order.
                        var pagePageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(properties.SerializedPagePageSetScanGroup);
                        if (!pageSetScanGroupCallback(pagePageSetScanGroup))
                        {
                            return;
                        }
                        
                        var toolbarPageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(properties.SerializedToolbarPageSetScanGroup);
                        if (!pageSetScanGroupCallback(toolbarPageSetScanGroup))
                        {
                            return;
                        }
                        
                        var messageBarPageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(properties.SerializedMessageBarPageSetScanGroup);
                        if (!pageSetScanGroupCallback(messageBarPageSetScanGroup))
                        {
                            return;
                        }
                    }
                }

                if (whiteboardCallback != null)
                {
                    foreach (var whiteboard in db.Table<Whiteboard>())
                    {
                        if (!whiteboardCallback(whiteboard))
                        {
                            return;
                        }
                    }
                }
                
                if (whiteboardImageCallback != null)
                {
                    foreach (var whiteboardImage in db.Table<WhiteboardImage>())
                    {
                        if (!whiteboardImageCallback(whiteboardImage))
                        {
                            return;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Round-trip test of building a change set from sourcePageSet. The token set is either all
        /// of the page set's tokens or the tokens given. It is then checked through serialization,
        /// written to a change set in a random temp file, and verified by reopening that file. The
        /// file is deleted afterwards, and the verification result is returned.
        /// </summary>
        public static bool ChangeSetTest(PageSet sourcePageSet, IEnumerable<SyncableItemToken> tokens = null)
        {
            HashSet<SyncableItemToken> changeSetTokens;

            if (tokens == null)
            {
                changeSetTokens = new HashSet<SyncableItemToken>(sourcePageSet.GetSyncableItemTokens());
            }
            else
            {
                changeSetTokens = new HashSet<SyncableItemToken>(tokens);
                var pageSetTokens = new HashSet<SyncableItemToken>(sourcePageSet.GetSyncableItemTokens());

                // Deleted tokens are exempt from this membership check; any other given token must
                // exist in the source page set, or the test fails before any work is done.
                if (changeSetTokens.Any(t => !t.Deleted && !pageSetTokens.Contains(t)))
                {
                    // Some new tokens don't map to items in specified page set, stop before we spin our wheels any further
                    return false;
                }
            }

            var serializedChangeSetTokens = SyncableItemTokenSerialization.SerializeTokens(changeSetTokens.ToArray());
            var deflatedChangeSetTokens = SyncableItemTokenSerialization.Deflate(serializedChangeSetTokens, false);

            // The tokens must survive SerializeTokens, Deflate, Inflate and DeserializeTokens and
            // come back set-equal to the input, or the test fails before any file is written.
            if (!changeSetTokens.SetEquals(SyncableItemTokenSerialization.DeserializeTokens(SyncableItemTokenSerialization.Inflate(deflatedChangeSetTokens))))
            {
                return false;
            }

            // Both sync values come from the clock. They are only compared with what the change
            // set stores, so they do not need to differ from each other.
            var fromSyncValue = new SyncValue(DateTime.UtcNow);
            var toSyncValue = new SyncValue(DateTime.UtcNow);

            var filePath = Path.Combine(CoreIoc.Provider.Resolve<IAppPaths>().TempDir, Path.GetRandomFileName());

            // 'title', 'author' and 'device' are fixed strings reused for expectedProps below;
            // both places must use the same values.
            PageSet.ChangeSet.Factory(filePath, sourcePageSet, changeSetTokens, fromSyncValue, toSyncValue, "title", "author", "device");

            bool CheckChangeSet()
            {
                using (var changeSet = PageSet.ChangeSet.Open(filePath))
                {
                    // The change set is opened as a page set and must pass the full sanity review,
                    // run with no logging and no cancellation.
                    if (!CheckPageSetSanity(changeSet, null, CancellationToken.None))
                    {
                        return false;
                    }

                    // SyncData.SyncableItemTokens runs on the change set's own connection. The
                    // stored tokens must be exactly the tokens the change set was built from.
                    var changeSetPageTokens = new HashSet<SyncableItemToken>(changeSet.Execute(SyncData.SyncableItemTokens));

                    if (!changeSetPageTokens.SetEquals(changeSetTokens))
                    {
                        // Uh oh; we didn't store page set tokens
                        return false;
                    }

                    // Tokens are grouped by the type string of their sync identifier so that page
                    // tokens and properties tokens can be checked separately.
                    var itemTokensByType = changeSetTokens.GroupBy(t => t.SyncIdentifier.Type).ToDictionary(g => g.Key, g => g.ToList());

                    if (itemTokensByType.ContainsKey(SyncableItemType.Page.ToString()))
                    {
                        foreach (var token in itemTokensByType[SyncableItemType.Page.ToString()])
                        {
                            var syncIdentifier = token.SyncIdentifier;
                            var uniqueId = Guid.Parse(syncIdentifier.UniqueId);

                            // A deleted page token passes only when the change set cannot load
                            // that page.
                            if (token.Deleted)
                            {
                                if (changeSet.LoadPage(uniqueId, false) != null)
                                {
                                    return false;
                                }
                                continue;
                            }

                            // A token that is not deleted requires the page to load from both the
                            // source and the change set. The two must be equal under PagesEqual
                            // and then also share UniqueId, Timestamp and SyncHash, which
                            // PagesEqual ignores.
                            var sourcePage = sourcePageSet.LoadPage(uniqueId, false);
                            var changeSetPage = changeSet.LoadPage(uniqueId, false);

                            if (sourcePage == null || changeSetPage == null)
                            {
                                return false;
                            }

                            if (!PagesEqual(sourcePage, changeSetPage))
                            {
                                return false;
                            }

                            // Must test primary keys and syncability properties separately
                            if (!sourcePage.UniqueId.Equals(changeSetPage.UniqueId))
                            {
                                return false;
                            }

                            if (!sourcePage.Timestamp.Equals(changeSetPage.Timestamp))
                            {
                                return false;
                            }

                            if (!sourcePage.SyncHash.Equals(changeSetPage.SyncHash))
                            {
                                return false;
                            }
                        }
                    }

                    if (itemTokensByType.ContainsKey(SyncableItemType.PageSetProperties.ToString()))
                    {
                        // When PageSetProperties tokens are present there must be exactly one, and
                        // the properties of both sets must compare equal.
                        if (itemTokensByType[SyncableItemType.PageSetProperties.ToString()].ToList().Count != 1)
                        {
                            return false;
                        }

                        if (!PageSetPropertiesEqual(sourcePageSet, changeSet))
                        {
                            return false;
                        }
                    }

                    // Expected and stored change set properties are both built with
                    // ChangeSetProperties.Factory, so the reflection-based EntityComparer can
                    // compare them field by field. The change set's target unique id string is
                    // parsed back into a Guid for this.
                    var expectedProps = ChangeSetProperties.Factory(sourcePageSet.UniqueId, fromSyncValue, toSyncValue, "title", "author", "device");
                    var changeSetTargetIdentifer = changeSet.TargetIdentifier;
                    var changeSetProps = ChangeSetProperties.Factory(Guid.Parse(changeSetTargetIdentifer.UniqueId), changeSet.FromSyncValue, changeSet.ToSyncValue, changeSet.Title, changeSet.Author, changeSet.Device);
                    var comparer = new EntityComparer<ChangeSetProperties>();

                    return comparer.Equal(expectedProps, changeSetProps);
                }
            }

            var succeeded = CheckChangeSet();

            // The temp file is deleted once the check returns, whatever its result.
            CoreIoc.Provider.Resolve<IFileStore>().DeleteFile(filePath);

            return succeeded;
        }

        /// <summary>
        /// Compares the first PageSetProperties row of each set. Id and the serialized columns are
        /// left out of the reflection comparison and checked below in deserialized form: preferred
        /// grid dimensions in order, home and keyboard overrides as equal key sets with an equal
        /// Guid per key, and the three scan groups through PageSetScanGroup.Equals, which also
        /// receives both page sets.
        /// </summary>
        public static bool PageSetPropertiesEqual(PageSet aPageSet, PageSet bPageSet)
        {
            var aPageSetProperties = aPageSet.Execute(db => db.Table<PageSetProperties>().First());
            var bPageSetProperties = bPageSet.Execute(db => db.Table<PageSetProperties>().First());

            var comparer =
                new EntityComparer<PageSetProperties>(new[]
                {
                    nameof(PageSetProperties.Id),
                    nameof(PageSetProperties.SerializedPreferredGridDimensions),
                    nameof(PageSetProperties.SerializedHomePageUniqueIdOverrides),
                    nameof(PageSetProperties.SerializedKeyboardPageUniqueIdOverrides),
                    nameof(PageSetProperties.SerializedPagePageSetScanGroup),
                    nameof(PageSetProperties.SerializedToolbarPageSetScanGroup),
                    nameof(PageSetProperties.SerializedMessageBarPageSetScanGroup)
                });

            if (!comparer.Equal(aPageSetProperties, bPageSetProperties))
            {
                return false;
            }

            // SequenceEqual makes the order of preferred grid dimensions significant, so [A, B]
            // and [B, A] differ.
            if (!aPageSetProperties.PreferredGridDimensions.SequenceEqual(bPageSetProperties.PreferredGridDimensions))
            {
                return false;
            }
            
            if (!new HashSet<GridDimension>(aPageSetProperties.OverriddenHomePageUniqueIds.Keys).SetEquals(bPageSetProperties.OverriddenHomePageUniqueIds.Keys))
            {
                return false;
            }

            if (!aPageSetProperties.OverriddenHomePageUniqueIds.Keys.All(gd => aPageSetProperties.OverriddenHomePageUniqueIds[gd].Equals(bPageSetProperties.OverriddenHomePageUniqueIds[gd])))
            {
                return false;
            }
            
            if (!new HashSet<GridDimension>(aPageSetProperties.OverriddenKeyboardPageUniqueIds.Keys).SetEquals(bPageSetProperties.OverriddenKeyboardPageUniqueIds.Keys))
            {
                return false;
            }

            if (!aPageSetProperties.OverriddenKeyboardPageUniqueIds.Keys.All(gd => aPageSetProperties.OverriddenKeyboardPageUniqueIds[gd].Equals(bPageSetProperties.OverriddenKeyboardPageUniqueIds[gd])))
            {
                return false;
            }
            
            var aPagePageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(aPageSetProperties.SerializedPagePageSetScanGroup);
            var bPagePageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(bPageSetProperties.SerializedPagePageSetScanGroup);
            if (!PageSetScanGroup.Equals(aPagePageSetScanGroup, bPagePageSetScanGroup, aPageSet, bPageSet))
            {
                return false;
            }
            
            var aToolbarPageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(aPageSetProperties.SerializedToolbarPageSetScanGroup);
            var bToolbarPageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(bPageSetProperties.SerializedToolbarPageSetScanGroup);
            if (!PageSetScanGroup.Equals(aToolbarPageSetScanGroup, bToolbarPageSetScanGroup, aPageSet, bPageSet))
            {
                return false;
            }
            
            var aMessageBarPageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(aPageSetProperties.SerializedMessageBarPageSetScanGroup);
            var bMessageBarPageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(bPageSetProperties.SerializedMessageBarPageSetScanGroup);
            if (!PageSetScanGroup.Equals(aMessageBarPageSetScanGroup, bMessageBarPageSetScanGroup, aPageSet, bPageSet))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Compares pages field by field, ignoring Id, UniqueId, Timestamp, SyncHash and the image
        /// and symbol id columns. It then compares the image identifier, the set of layout
        /// settings, each pair of layouts matched by setting through PageLayoutsEqual, and the
        /// image bytes when both pages are attached to a page set. Callers such as ChangeSetTest
        /// compare UniqueId, Timestamp and SyncHash themselves.
        /// </summary>
        public static bool PagesEqual(Page aPage, Page bPage)
        {
            var comparer =
                new EntityComparer<Page>(new[]
                {
                    nameof(Page.Id),
                    nameof(Page.UniqueId),
                    nameof(Page.Timestamp),
                    nameof(Page.SyncHash),
                    nameof(Page.PageSetImageId),
                    nameof(Page.LibrarySymbolId)
                });

            if (!comparer.Equal(aPage, bPage))
            {
                return false;
            }

            //Prevent NRE is conversion page dealing with page sets that may not have image data
            if (aPage.Image?.Identifier != bPage.Image?.Identifier)
            {
                return false;
            }

            var aLayoutSettings = new HashSet<PageLayoutSetting>(aPage.PageLayouts.Select(pl => pl.PageLayoutSetting));

            if (!aLayoutSettings.SetEquals(bPage.PageLayouts.Select(pl => pl.PageLayoutSetting)))
            {
                return false;
            }

            // Indexes bPage's layouts by setting. ToDictionary throws if bPage has two layouts
            // with the same setting, the state that PagesWithDuplicatePageLayouts reports.
            var aPageLayoutsBySetting = bPage.PageLayouts.ToDictionary(pl => pl.PageLayoutSetting, pl => pl);

            foreach (var aPageLayout in aPage.PageLayouts)
            {
                var aPagePageLayout = aPageLayoutsBySetting[aPageLayout.PageLayoutSetting];

                if (!PageLayoutsEqual(aPageLayout, aPagePageLayout))
                {
                    return false;
                }
            }

            // Image bytes are compared only when both pages are attached to a page set; otherwise
            // the identifier check above is the only image comparison made.
            if (aPage.PageSet != null && bPage.PageSet != null)
            {
                if (!DataEqual(aPage.Image?.Data, bPage.Image?.Data))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The usage lists must both be null, or have equal length with the same ButtonUniqueId,
        /// Modeling and Timestamp at each index. Order matters, so the same usages in a different
        /// order are unequal.
        /// </summary>
        public static bool ButtonUsageBlocksEqual(ButtonUsageBlock aUsageBlock, ButtonUsageBlock bUsageBlock)
        {
            var a = aUsageBlock.ButtonUsages;
            var b = bUsageBlock.ButtonUsages;

            if (a == null && b == null)
            {
                return true;
            }

            if (a == null && b != null || a != null && b == null)
            {
                return false;
            }

            if (a.Count != b.Count)
            {
                return false;
            }

            for (int i = 0; i < a.Count; i++)
            {
                var aUsage = a[i];
                var bUsage = b[i];

                if (aUsage.ButtonUniqueId != bUsage.ButtonUniqueId)
                {
                    return false;
                }

                if (aUsage.Modeling != bUsage.Modeling)
                {
                    return false;
                }

                if (aUsage.Timestamp != bUsage.Timestamp)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reflection-based comparer. InterestingProperties holds T's runtime properties that carry
        /// no IgnoreAttribute, SQLite.Net's marker for columns that are not stored, looked up with
        /// inheritance. Properties whose names appear in ignoreProperties are also left out. The
        /// list is computed once per comparer instance.
        /// </summary>
        private class EntityComparer<T> where T : class
        {
            public IReadOnlyList<PropertyInfo> InterestingProperties { get; }

            public EntityComparer(IEnumerable<string> ignoreProperties = null)
            {
                var filters = new Func<PropertyInfo, bool>(pi => !pi.IsDefined(typeof(IgnoreAttribute), true));

                if (ignoreProperties == null)
                {
                    InterestingProperties = typeof(T).GetRuntimeProperties().Where(filters).ToList();
                }
                else
                {
                    var ignoreSet = new HashSet<string>(ignoreProperties);
                    InterestingProperties = typeof(T).GetRuntimeProperties().Where(filters).Where(pi => !ignoreSet.Contains(pi.Name)).ToList();
                }
            }

            /// <summary>
            /// Two values are equal when both are null or when the first value's Equals accepts the
            /// second; a null on only one side fails. Values without overridden Equals therefore
            /// compare by reference. With no properties left to compare, the result is true.
            /// </summary>
            public bool Equal(T a, T b)
            {
                foreach (var pi in InterestingProperties)
                {
                    var aValue = pi.GetValue(a);
                    var bValue = pi.GetValue(b);

                    if (aValue != null && aValue.Equals(bValue))
                    {
                        continue;
                    }

                    if (aValue == null && bValue == null)
                    {
                        continue;
                    }

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Test helper that fills a page set with grid pages of random buttons laid out with random
        /// spans. One Random instance serves strings, colors and layout, while the alphabet and
        /// color tables are static and shared.
        /// </summary>
        public class RandomPageGenerator
        {
            private readonly PageSet _pageSet;
            private readonly Random RandomGen = new Random();
            private static readonly String Alphabet = "abcdefghijklmnopqrstuvwxyz";
            private static IReadOnlyList<BritezaColor> Colors = ColorPalette.Colors.ToList();

            public RandomPageGenerator(PageSet pageSet)
            {
                _pageSet = pageSet;
            }

            public string RandomString(int len)
            {
                // Picks len characters independently and uniformly from the 26 lowercase letters,
                // so len 5 could give 'qfazk' and len 0 gives an empty string.
                return new string(Enumerable.Repeat(Alphabet, len).Select(s => s[RandomGen.Next(s.Length)]).ToArray());
            }

            public BritezaColor RandomColor()
            {
                return Colors[RandomGen.Next(Colors.Count)];
            }

            /// <summary>
            /// Defaults: 30 to 200 buttons, column and row spans from 1 to 5, an area capped at 10
            /// cells, random palette colors, and a random 5-letter label with no image.
            /// </summary>
            public Config DefaultConfig()
            {
                return new Config
                {
                    MinButtons = 30,
                    MaxButtons = 200,
                    MinColSpan = 1,
                    MaxColSpan = 5,
                    MinRowSpan = 1,
                    MaxRowSpan = 5,
                    MaxArea = 10,
                    ColorGenerator = RandomColor,
                    ImageLabelGenerator = () => new Tuple<string, IBritezaImage>(RandomString(5), null)
                };
            }

            public Page GeneratePage(Config config, string title = "Random", IBritezaImage pageImage = null, string language = null)
            {
                var page = _pageSet.FactoryPage(PageType.Grid, title, pageImage, language);
                var pageLayout = page.CurrentLayout;
                // Random.Next's upper bound is exclusive, hence MaxButtons + 1, so the maximum
                // itself can be drawn. This count uses its own new Random instead of RandomGen.
                var basePageLayoutNumButtons = new Random().Next(config.MinButtons, config.MaxButtons + 1);

                for (var i = 0; i < basePageLayoutNumButtons; i++)
                {
                    var button = page.FactoryButton();
                    
                    button.BackgroundColor = config.ColorGenerator?.Invoke() ?? BritezaColors.White;
                    // The label is white on backgrounds whose Luma is below 92 and black on all
                    // others.
                    button.LabelColor = button.BackgroundColor.Luma() < 92 ? BritezaColors.White : BritezaColors.Black;
                    
                    // A null generator gives an empty label and no image.
                    var (label, image) = config.ImageLabelGenerator?.Invoke() ?? new Tuple<string, IBritezaImage>("", null);
                    button.Label = label;
                    button.Image = image;
                }
                
                // Create a random page layout based off all elements within the original layout
                GeneratePageLayout(pageLayout, config);

                page.Save(true);

                return page;
            }

            private void GeneratePageLayout(PageLayout pageLayout, Config config)
            {
                // Spans are clamped into the grid. The minimum column span lies between 1 and the
                // grid's column count, the maximum between that minimum and the column count, and
                // rows work the same way. For example, a 4x3 grid with the default 1 to 5 spans
                // gives columns 1 to 4 and rows 1 to 3.
                var minColumnSpan = SnapExtensions.Clamp(config.MinColSpan, 1, pageLayout.PageLayoutSetting.GridDimension.Columns);
                var maxColumnSpan= SnapExtensions.Clamp(config.MaxColSpan, minColumnSpan, pageLayout.PageLayoutSetting.GridDimension.Columns);
                var minRowSpan = SnapExtensions.Clamp(config.MinRowSpan, 1, pageLayout.PageLayoutSetting.GridDimension.Rows);
                var maxRowSpan = SnapExtensions.Clamp(config.MaxRowSpan, minRowSpan, pageLayout.PageLayoutSetting.GridDimension.Rows);
                var maxArea = SnapExtensions.Clamp(config.MaxArea, 1, config.MaxArea);

                var elements = pageLayout.Page.Elements.ToList();
                // The elements are shuffled so that the order of placement, and hence the
                // resulting arrangement, differs from one call to the next.
                elements.Shuffle(RandomGen);
                
                foreach (var element in elements)
                {
                    var columns = RandomGen.Next(minColumnSpan, maxColumnSpan + 1);
                    var rows = RandomGen.Next(minRowSpan, maxRowSpan + 1);

                    // take the input max area into account so we ensure we don't get things like 5x5 buttons!
                    if (columns * rows > maxArea)
                    {
                        // When the area exceeds maxArea, a coin flip shrinks either the columns or
                        // the rows by integer division, never below 1. For example, 4 columns by 5
                        // rows is 20 > 10: shrinking columns gives 10 / 5 = 2 (2x5 = 10), while
                        // shrinking rows gives 10 / 4 = 2 (4x2 = 8).
                        if (RandomGen.Next(2) == 0)
                        {
                            columns = maxArea / rows;

                            if (columns < 1)
                            {
                                columns = 1;
                            }
                        }
                        else
                        {
                            rows = maxArea / columns;

                            if (rows < 1)
                            {
                                rows = 1;
                            }
                        }
                    }

                    var gridSpan = new GridSpan(columns, rows);

                    // Each element is requested at position (0, 0) with the chosen span through
                    // FactoryAddElementOperation, and ExecuteAndInvert applies the operation to
                    // the layout.
                    var op = pageLayout.FactoryAddElementOperation(element, new GridPosition(0, 0), gridSpan, true, string.Empty);

                    op.ExecuteAndInvert();
                }
            }

            /// <summary>
            /// Bounds for GeneratePage. The button count and the spans are inclusive ranges, and
            /// MaxArea caps columns times rows for each element. Either generator may be null,
            /// which falls back to a white background or to an empty label with no image.
            /// </summary>
            public struct Config
            {
                public int MinButtons { get; set; }
                public int MaxButtons { get; set; }
                public int MinColSpan { get; set; }
                public int MaxColSpan { get; set; }
                public int MinRowSpan { get; set; }
                public int MaxRowSpan { get; set; }
                public int MaxArea { get; set; }
                public Func<BritezaColor> ColorGenerator { get; set; }
                public Func<Tuple<string, IBritezaImage>> ImageLabelGenerator { get; set; }
            }
        }
        
        private static bool PageLayoutsEqual(PageLayout aPageLayout, PageLayout bPageLayout)
        {
            var comparer =
                new EntityComparer<PageLayout>(new[]
                {
                    // PageLayoutId and PageLayoutSetting are intentionally not filtered here.
                    // Instead we first make sure the spanning properties are equal with the comparer.
                    // Then we also manually make sure the set of PageLayoutSetting objects are in parity later on.
                    // This allows us to differentiate between cases such as mismatched grid spans versus a specific page layout
                    // not being present on b
                    nameof(PageLayout.Id),
                    nameof(PageLayout.PageId)
                });

            if (!comparer.Equal(aPageLayout, bPageLayout))
            {
                return false;
            }

            // Only placements whose element is an ElementReference are compared. They must occupy
            // the same set of grid positions, and placements at the same position must match
            // through ElementPlacementsEqual. ToDictionary throws if two of b's placements share a
            // position.
            var aElements = aPageLayout.ElementPlacements.Where(ep => ep.Element is ElementReference).ToList();
            var bElements = bPageLayout.ElementPlacements.Where(ep => ep.Element is ElementReference).ToList();

            var aPositions = new HashSet<GridPosition>(aElements.Select(ep => ep.GridPosition));

            if (!aPositions.SetEquals(bElements.Select(ep => ep.GridPosition)))
            {
                return false;
            }

            var aElementPlacementsAtPosition = bElements.ToDictionary(ep => ep.GridPosition, ep => ep);

            foreach (var aElement in aElements)
            {
                var aElementPlacementAtPos = aElementPlacementsAtPosition[aElement.GridPosition];

                if (!ElementPlacementsEqual(aElement, aElementPlacementAtPos))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Leaves out the placement's own id and its foreign keys, then compares the referenced
        /// elements through ElementReferencesEqual.
        /// </summary>
        private static bool ElementPlacementsEqual(ElementPlacement aElementPlacement, ElementPlacement bElementPlacement)
        {
            var comparer = new EntityComparer<ElementPlacement>(new[] {nameof(ElementPlacement.Id), nameof(ElementPlacement.ElementReferenceId), nameof(ElementPlacement.PageLayoutId)});

            if (!comparer.Equal(aElementPlacement, bElementPlacement))
            {
                return false;
            }

            var aElementReference = aElementPlacement.Element as ElementReference;
            var bElementReference = bElementPlacement.Element as ElementReference;

            if (!ElementReferencesEqual(aElementReference, bElementReference))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares references field by field, without their ids and the recording id. It then
        /// compares the audio cue recording bytes when both pages have a page set, and dispatches
        /// on aReference.ElementType: buttons go to ButtonsEqual and message windows to
        /// MessageWindowsEqual. Other element types need no further comparison.
        /// </summary>
        private static bool ElementReferencesEqual(ElementReference aReference, ElementReference bReference)
        {
            var comparer =
                new EntityComparer<ElementReference>(new[]
                {
                    nameof(ElementReference.Id),
                    nameof(ElementReference.PageId),
                    nameof(ElementReference.AudioCueRecordingId)
                });

            if (!comparer.Equal(aReference, bReference))
            {
                return false;
            }

            if (aReference.Page.PageSet != null && bReference.Page.PageSet != null)
            {
                if (!DataEqual(aReference.AudioCueRecording?.Data, bReference.AudioCueRecording?.Data))
                {
                    return false;
                }
            }

            switch (aReference.ElementType)
            {
                case ElementType.Button:
                    var aButton = (Button) aReference.Element;
                    var bButton = (Button) bReference.Element;

                    if (!ButtonsEqual(aButton, bButton))
                    {
                        return false;
                    }

                    break;
                case ElementType.MessageWindow:
                    var aMsgWnd = (MessageWindowElement) aReference.Element;
                    var bMsgWnd = (MessageWindowElement) bReference.Element;
                    
                    if (!MessageWindowsEqual(aMsgWnd, bMsgWnd))
                    {
                        return false;
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// Ignores the button's own id and foreign ids, then compares the image identifiers. When
        /// both buttons' pages have a page set, it also compares the image and message recording
        /// bytes. Finally it compares the command sequences.
        /// </summary>
        private static bool ButtonsEqual(Button aButton, Button bButton)
        {
            var comparer = new EntityComparer<Button>(new[]
            {
                nameof(Button.Id),
                nameof(Button.ElementReferenceId),
                nameof(Button.LibrarySymbolId),
                nameof(Button.PageSetImageId),
                nameof(Button.MessageRecordingId),
                nameof(Button.SymbolColorDataId)
            });

            if (!comparer.Equal(aButton, bButton))
            {
                return false;
            }

            //Prevent NRE is conversion page dealing with page sets that may not have image data
            if (aButton.Image?.Identifier != bButton.Image?.Identifier)
            {
                return false;
            }

            if (aButton.ElementReference.Page.PageSet != null && bButton.ElementReference.Page.PageSet != null)
            {
                if (!DataEqual(aButton.Image?.Data, bButton.Image?.Data))
                {
                    return false;
                }

                if (!DataEqual(aButton.MessageRecording?.Data, bButton.MessageRecording?.Data))
                {
                    return false;
                }
            }

            if (!CommandSequencesEqual(aButton.CommandSequence, bButton.CommandSequence))
            {
                return false;
            }

            return true;
        }

        private static bool MessageWindowsEqual(MessageWindowElement aMsgWnd, MessageWindowElement bMsgWnd)
        {
            var comparer = new EntityComparer<MessageWindowElement>(new[] {nameof(MessageWindowElement.Id), nameof(MessageWindowElement.ElementReferenceId)});

            if (!comparer.Equal(aMsgWnd, bMsgWnd))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Byte comparison that allows null: two nulls are equal, a single null is not, and
        /// otherwise the lengths and every byte must match.
        /// </summary>
        public static bool DataEqual(byte[] aData, byte[] bData)
        {
            if (aData == null && bData == null)
            {
                return true;
            }

            if (aData == null || bData == null)
            {
                return false;
            }

            return aData.SequenceEqual(bData);
        }

        /// <summary>
        /// SerializedCommands is left out of the reflection pass and handled below. Two sequences
        /// are equal if their serialized text matches exactly, or failing that, if their
        /// deserialized commands are equal element by element under each command's Equals.
        /// </summary>
        private static bool CommandSequencesEqual(CommandSequence aCommandSequence, CommandSequence bCommandSequence)
        {
            var comparer = new EntityComparer<CommandSequence>(new[] {nameof(CommandSequence.Id), nameof(CommandSequence.ButtonId), nameof(CommandSequence.SerializedCommands)});

            if (!comparer.Equal(aCommandSequence, bCommandSequence))
            {
                return false;
            }

            if (!Equals(aCommandSequence.SerializedCommands, bCommandSequence.SerializedCommands) &&
                !aCommandSequence.Commands.SequenceEqual(bCommandSequence.Commands))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// If power user mode is disabled, this method does not perform any kind of check.
        /// But when power user mode is enabled, this method performs a sanity check over the
        /// persisted layout of the specified page vs. the logical layout of the page.
        /// If there is a mismatch, an <see cref="ArgumentException"/> will be thrown.
        /// </summary>
        public static void CheckPersistedLayoutSanity(Page page, bool powerUserOnly = true)
        {
            // A page whose Id is 0 is treated as not yet persisted, so there is nothing stored to
            // check.
            var pageSet = page.PageSet;

            if (page.Id == 0)
            {
                return;
            }

            if (powerUserOnly)
            {
                // With powerUserOnly, the check runs only when IGlobalSettings resolves and
                // PowerUser is enabled; passing false runs it unconditionally.
                if (!CoreIoc.Provider.TryResolve<IGlobalSettings>(out var globalSettings))
                {
                    return;
                }

                if (!globalSettings.PowerUser.IsEnabled)
                {
                    return;
                }
            }

            // Reloads the page row from the database by UniqueId and attaches it to the page set,
            // so the check reads persisted layouts and not the in-memory page passed in.
            page = ((IConnectionOwner<SQLiteConnection>)pageSet).Execute(db => db.Get<Page>(p => p.UniqueId == page.UniqueId));
            page.__InternalSetPageSet(pageSet);

            // Counts ElementReference placements per layout. All layouts must have the same count,
            // and it must equal page.Elements.Count. For example, layouts with 12, 12 and 11
            // placements on a 12-element page throw. A page with no layouts makes Min throw
            // InvalidOperationException.
            var elementCounts = page.PageLayouts.Select(pl => pl.ElementPlacements.Where(ep => ep.Element is ElementReference).Count()).ToList();
            var minimumElementPlacementCount = elementCounts.Min();
            var maximumElementPlacementCount = elementCounts.Max();

            if (minimumElementPlacementCount != maximumElementPlacementCount || minimumElementPlacementCount != page.Elements.Count)
            {
                throw new ArgumentException($"{nameof(PageSet)} ({pageSet.UniqueId}): {nameof(Page)} {page.Title} ({page.UniqueId}): has inconsistent persisted { nameof(ElementPlacement)} counts");
            }
        }

        /// <summary>
        /// Returns one (button UniqueId, page title, button label) tuple per button by joining
        /// Button to ElementReference on ElementReferenceId and ElementReference to Page on PageId.
        /// The columns are aliased Item1 to Item3 to map onto MutableTuple before conversion to
        /// value tuples.
        /// </summary>
        private static IEnumerable<(Guid, string, string)> ButtonUniqueIds(PageSet pageSet)
        {
            var query = "SELECT Button.UniqueId AS Item1, Page.Title AS Item2, Button.Label AS Item3 " +
                        "FROM (Button " + 
                       $"INNER JOIN ElementReference ON Button.{nameof(Button.ElementReferenceId)} = ElementReference.{nameof(Button.Id)} " +
                       $"INNER JOIN Page ON ElementReference.{nameof(ElementReference.PageId)} = Page.{nameof(Page.Id)})";

            var results =  pageSet.Execute(db => db.Query<MutableTuple<Guid, string, string>>(query));
            return results.Select(t => (t.Item1, t.Item2, t.Item3));
        }

        /// <summary>
        /// One traversal feeds every operation. Each visited entity goes to each operation, in list
        /// order, through the matching On...Iterated method, in the same entity order as
        /// IterateDataReferencingEntities. Scan groups, the properties' scan groups and whiteboards
        /// are always walked here. Cancellation is checked before every callback and ends the walk
        /// silently, and null entries in the list are skipped.
        /// </summary>
        private static void DoIterativeOperations(PageSet pageSet, List<PageSetUtility.IterativeOperationBase> operations, Action<string> logAction, CancellationToken cancellationToken)
        {
            pageSet.Execute(db =>
            {
                // We can't access a connection object from within a pageSet callback, so we have to iterate over each page using the high-level model:
                foreach (var page in db.Table<Page>().Select(p => p.UniqueId).Select(uid => pageSet.LoadPage(uid, false)))
                {
                    if (CheckIsCancelled(logAction, cancellationToken))
                    {
                        return;
                    }

                    foreach (var op in operations)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return;
                        }

                        op?.OnPageIterated(page);
                    }

                    foreach (var reference in page.Elements.OfType<ElementReference>())
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return;
                        }

                        foreach (var op in operations)
                        {
                            if (CheckIsCancelled(logAction, cancellationToken))
                            {
                                return;
                            }

                            op?.OnElementReferenceIterated(reference);
                        }

                        if (reference.ElementType == ElementType.Button)
                        {
                            var button = (Button) reference.Element;
                            foreach (var op in operations)
                            {
                                if (CheckIsCancelled(logAction, cancellationToken))
                                {
                                    return;
                                }

                                op?.OnButtonIterated(button);
                            }

                            foreach (var command in button.CommandSequence.Commands)
                            {
                                if (CheckIsCancelled(logAction, cancellationToken))
                                {
                                    return;
                                }

                                // Find any properties which return BehaviorSupportButtonData collections
                                foreach (var prop in command.GetType().GetRuntimeProperties())
                                {
                                    if (CheckIsCancelled(logAction, cancellationToken))
                                    {
                                        return;
                                    }

                                    if (typeof(BehaviorSupportButtonData).IsAssignableFrom(prop.PropertyType))
                                    {
                                        foreach (var op in operations)
                                        {
                                            if (CheckIsCancelled(logAction, cancellationToken))
                                            {
                                                return;
                                            }

                                            op?.OnBehaviorSupportIterated((BehaviorSupportButtonData)prop.GetValue(command));
                                        }
                                        
                                    } else if (typeof(IEnumerable<BehaviorSupportButtonData>).IsAssignableFrom(prop.PropertyType))
                                    {
                                        foreach (var data in (IEnumerable<BehaviorSupportButtonData>) prop.GetValue(command))
                                        {
                                            if (CheckIsCancelled(logAction, cancellationToken))
                                            {
                                                return;
                                            }

                                            foreach (var op in operations)
                                            {
                                                if (CheckIsCancelled(logAction, cancellationToken))
                                                {
                                                    return;
                                                }

                                                op?.OnBehaviorSupportIterated(data);
                                            }
                                        }
                                    }
                                }
                            }
                        } 
                        else if (reference.ElementType == ElementType.MessageWindow)
                        {
                            foreach (var op in operations)
                            {
                                if (CheckIsCancelled(logAction, cancellationToken))
                                {
                                    return;
                                }

                                op?.OnMessageWindowElementIterated((MessageWindowElement) reference.Element);
                            }
                        }
                    }
                }

                foreach (var scanGroup in db.Table<ScanGroup>())
                {
                    if (CheckIsCancelled(logAction, cancellationToken))
                    {
                        return;
                    }

                    foreach (var op in operations)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return;
                        }

                        op?.OnScanGroupIterated(scanGroup);
                    }
                }
                
                foreach (var properties in db.Table<PageSetProperties>())
                {
                    if (CheckIsCancelled(logAction, cancellationToken))
                    {
                        return;
                    }

                    var pagePageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(properties.SerializedPagePageSetScanGroup);
                    foreach (var op in operations)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return;
                        }

                        op?.OnPageSetScanGroupIterated(pagePageSetScanGroup);
                    }
                    
                    var toolbarPageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(properties.SerializedToolbarPageSetScanGroup);
                    foreach (var op in operations)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return;
                        }

                        op?.OnPageSetScanGroupIterated(toolbarPageSetScanGroup);
                    }
                    
                    var messageBarPageSetScanGroup = JsonConvert.DeserializeObject<PageSetScanGroup>(properties.SerializedMessageBarPageSetScanGroup);
                    foreach (var op in operations)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return;
                        }

                        op?.OnPageSetScanGroupIterated(messageBarPageSetScanGroup);
                    }
                }

                foreach (var whiteboard in db.Table<Whiteboard>())
                {
                    if (CheckIsCancelled(logAction, cancellationToken))
                    {
                        return;
                    }

                    foreach (var op in operations)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return;
                        }

                        op?.OnWhiteboardIterated(whiteboard);
                    }
                }
                
                foreach (var whiteboardImage in db.Table<WhiteboardImage>())
                {
                    if (CheckIsCancelled(logAction, cancellationToken))
                    {
                        return;
                    }

                    foreach (var op in operations)
                    {
                        if (CheckIsCancelled(logAction, cancellationToken))
                        {
                            return;
                        }

                        op?.OnWhiteboardImageIterated(whiteboardImage);
                    }
                }
            });
        }
    }
}
