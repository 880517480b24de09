/*
 * Builds an output page set from a template page set by walking a content provider's node tree.
 * Template pages, buttons and layouts are copied onto output pages. Each tagged template button is
 * repeated once per matching content node, at grid positions from a position provider. Linked
 * template pages are generated recursively through PopulatePage and PopulateTemplateButton.
 * Instance dictionaries remember which output page was made for each template and node id, and
 * which content id each output button carries. A set of static SQLite helpers, which run against a
 * page set's connection, merges tables, deletes tagged pages and buttons, and reports layout
 * statistics.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using SQLite.Net;
using Snap.Core.Locale;
using GridDimension = Snap.Core.Common.GridDimension;
using MiniSchedule = Snap.Core.Commands.MiniSchedule;

namespace Snap.Core.ContentGeneration.Impl
{
    /// <summary>
    /// Holds run state in instance dictionaries that nothing in this class clears, so they carry
    /// over if GenerateContent is called again on the same instance.
    /// </summary>
    public class SnapContentGenerator : IContentGenerator<XElement>
    {
        /// <summary>
        /// Maps a template page's UniqueId to the single output page made for it when the template
        /// carries the CreateOnce attribute, so every link to that template points at one page.
        /// </summary>
        private Dictionary<Guid, Guid> CreateOncePages { get; } = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Maps a content node's DataSourceId paired with a template page UniqueId to the output
        /// page generated for that pair, so repeated links reuse the page instead of generating
        /// another.
        /// </summary>
        private Dictionary<Tuple<int, Guid>, Guid> PageCollectionForGivenLclIdAndTemplate { get; } = new Dictionary<Tuple<int, Guid>, Guid>();

        /// <summary>
        /// Maps an LclId value paired with a language code (hyphens turned into underscores, empty
        /// when the page has no language) to the template page tagged with that LclId. It is filled
        /// by PageSetGetIdTaggedPages at the start of GenerateContent.
        /// </summary>
        private Dictionary<Tuple<int, string>, Page> TemplatesForLclIds { get; } = new Dictionary<Tuple<int, string>, Page>();

        /// <summary>
        /// Passed to every TemplatePageButtonTranslator, which records nodes in it. It is written
        /// to the debug action once generation ends.
        /// </summary>
        private Dictionary<int, IContentNode<XElement>> UnfoundSymbolCollection { get; } = new Dictionary<int, IContentNode<XElement>>();

        /// <summary>
        /// Output button to the DataSourceId of the node it was made from. It is only filled for
        /// buttons whose template reports ShouldSaveLclId, and is applied to each button's
        /// ContentTag at the end of PopulatePage.
        /// </summary>
        private Dictionary<Button, int> ButtonLclIdCollection { get; } = new Dictionary<Button, int>();

        private readonly IContentTagHelper _tagHelper = new SnapContentTagHelper();

        /// <summary>
        /// Set by GenerateContent before any page is populated. FactoryPage and the
        /// command-populating calls for behavior-support nodes read it.
        /// </summary>
        private IContentProvider<XElement> Provider { get; set; }

        private Action<string> DebugAction { get; set; }

        /// <summary>
        /// Fills the dashboard, the default home page and each toolbar, one per language. Each is
        /// filled from its template counterpart, starting at the provider's root node. Linked pages
        /// are generated recursively from those three entry points.
        /// </summary>
        public void GenerateContent(PageSet pageSetTemplate, PageSet pageSetOut, IContentProvider<XElement> provider, 
            Action<string> debugAction)
        {
            // Any exception stops generation and is reported through the debug action instead of
            // being thrown to the caller.
            try
            {
                DebugAction = debugAction;
                Provider = provider;

                var pageInTemplateHomePage = pageSetTemplate.DefaultHomePage;
                var pageOutHomePage = pageSetOut.DefaultHomePage;

                // Must run before any page is populated so that PopulateTemplateButton can swap in
                // the LclId-specific template pages.
                pageSetTemplate.Execute(dbTemplate => PageSetGetIdTaggedPages(pageSetTemplate, _tagHelper, TemplatesForLclIds, dbTemplate));

                // This is a substring test on the raw tag text. When it matches, a link to the
                // template home page resolves to the existing output home page rather than
                // generating a new one.
                if (pageInTemplateHomePage.ContentTag?.Contains(PageAttribute.CreateOnce.ToString()) ?? false)
                {
                    CreateOncePages[pageInTemplateHomePage.UniqueId] = pageOutHomePage.UniqueId;
                }

                // A null provider gives a null root node, which makes PopulatePage return without
                // touching the page.
                SafePopulatePage(Provider?.RootNode, pageSetTemplate.Dashboard, pageSetOut.Dashboard);

                SafePopulatePage(Provider?.RootNode, pageInTemplateHomePage, pageOutHomePage);

                var templateMessageBars = pageSetTemplate.GetAllToolBars();
                foreach (var toolBar in templateMessageBars)
                {
                    // Toolbars are matched by language; the output toolbar for a language is
                    // created if it does not yet exist.
                    var outputPage = pageSetOut.GetOrCreateToolbarForLanguage(toolBar.Language);
                    SafePopulatePage(Provider?.RootNode, toolBar, outputPage);
                }
            }
            catch (Exception e)
            {
                debugAction("Failed to Generate Content:\n" + e);
            }

            // Runs whether or not generation failed, so partial results are still reported.
            DebugActionUnfoundSymbols(DebugAction, UnfoundSymbolCollection);
        }

        /// <summary>
        /// Rebuilds pageOut from pageIn for one content node. First its layouts are cleared.
        /// Untagged template buttons are copied at their own positions, and tagged buttons are
        /// replicated once per content node. Remaining page buttons fill the gaps. Button tags are
        /// replaced with content ids, and the page's tag becomes the node's DataSourceId. The page
        /// can also become the new home page or dashboard. The method recurses through
        /// PopulateTemplateButton for every linked page.
        /// </summary>
        private void PopulatePage<TContent>(IContentNode<TContent> parentNode, Page pageIn, Page pageOut) where TContent : XElement
        {
            if (parentNode == null)
                return;

            // The page tag is passed to every position provider and decides the
            // DoNotGenerateLayouts clean-up at the end.
            var tag = _tagHelper.DeserializeContentTag(pageIn.ContentTag);

            // Iterates over a copy because the loop body removes layouts from the collection being
            // enumerated.
            foreach (var layout in new List<PageLayout>(pageOut.PageLayouts))
            {
                layout.Remove();
                pageOut.__InternalRemovePageLayout(layout);
            }

            pageOut.Save();

            // One translator per output page; it tracks which output button was made for each
            // template button and node, and which template buttons had their links removed.
            var templateBtnTranslator = new TemplatePageButtonTranslator(UnfoundSymbolCollection, pageOut);

            // Output layout to the template layout it was copied from, used by the placeholder
            // pass below to find the template's hidden placements.
            var replicatedLayoutToTemplateLayoutDictionary = new Dictionary<PageLayout, PageLayout>();

            foreach (var layoutIn in pageIn.PageLayouts)
            {
                // Layouts with an Id of 0 are not replicated.
                if (layoutIn.Id == default(int))
                    continue;

                // Serialized tags of Next and Autofill buttons already handled in this layout; a
                // later button with an identical tag is skipped because the first one already
                // consumed its positions.
                var buttonPositionsSeen = new List<string>();
                // Content-node enumerators keyed by a tag with its last attributes removed, so
                // several buttons whose tags differ only in those attributes walk one shared node
                // sequence.
                var buttonPositionEnumeratorPerTag = new Dictionary<string, PeekableEnumerator<IContentNode<TContent>>>();
                // Holds the one grid position enumerator shared by every AutofillPage button in
                // this layout, so they fill one running sequence of cells.
                var singularFillEnumeratorPerEquals = new Dictionary<BtnAttribute, PeekableEnumerator<GridPosition>>();

                var layoutOut = pageOut.FactoryPageLayout(layoutIn.PageLayoutSetting);

                // Only visible placements are replicated; hidden ones are used later only to order
                // the placeholder buttons.
                var inOrderedElementPlacements = layoutIn.ElementPlacements
                    .Where(ep => ep.Visible)
                    .ToList();

                replicatedLayoutToTemplateLayoutDictionary[layoutOut] = layoutIn;

                // Buttons with no content tag are copied once, with a null node, at exactly their
                // template position.
                var inNormalButtonPlacementsInOrder = inOrderedElementPlacements
                    .Where(ep => ep.Element is ElementReference reference
                                 && reference.Element is Button btn
                                 && string.IsNullOrEmpty(btn.ContentTag))
                    .ToList();

                foreach (var elementPlacement in inNormalButtonPlacementsInOrder)
                {
                    var reference = elementPlacement.Element as ElementReference;
                    if (reference != null)
                    {
                        var btnIn = (Button)reference.Element;
                        var pageInTemplateButton = templateBtnTranslator.GetButton<TContent>(btnIn, null);
                        var btnInGridPosition = elementPlacement.GridPosition;
                        // When two untagged template buttons share a cell, only the first is
                        // placed and the clash is logged.
                        if (layoutOut.ElementPlacements.Get(btnInGridPosition) == null)
                            layoutOut.FactoryElementPlacement(pageInTemplateButton, btnInGridPosition, true);
                        else
                        {
                            DebugAction("###### ERROR ##### : Attempted to factory a TAGLESS button at an occupied location");
                            DebugAction("\tTemplate Page: " + pageIn.Title);
                            DebugAction($"\tTemplate Layout: {layoutIn.PageLayoutSetting.GridDimension}");
                            DebugAction($"\tTemplate Position: Col[{btnInGridPosition.Column}] , Row[{btnInGridPosition.Row}]");
                            DebugAction("\tTemplate Button: Label(" + btnIn.Label + "), Tag(" + btnIn.ContentTag + ")");
                            var occupyingButton = layoutOut.ElementPlacements.Get(btnInGridPosition).Element as IButton ??
                                (layoutOut.ElementPlacements.Get(btnInGridPosition).Element as ElementReference)
                                ?.Element as IButton;
                            DebugAction($"\tOccupying Button: Label({occupyingButton?.Label})");
                        }
                    }
                }

                // Everything else, in template order, except that placements whose button has a
                // Link command come first (true sorts above false in a descending order).
                var inLinkButtonPlacementsInOrder = inOrderedElementPlacements
                    .Except(inNormalButtonPlacementsInOrder)
                    .OrderByDescending(ep => GetLink(ep.Element as ElementReference) != null)
                    .ToList();

                foreach (var elementPlacement in inLinkButtonPlacementsInOrder)
                {
                    var reference = elementPlacement.Element as ElementReference;
                    if (reference != null)
                    {
                        var btnIn = reference.Element as Button;
                        if (btnIn == null)
                            continue;
                        // The enumerated attributes drive every decision below: which node
                        // sequence to use, which position provider to use, and whether to skip.
                        var templateButtonTagInfo = _tagHelper.DeserializeContentTag(btnIn.ContentTag);
                        var templateButtonAttributesEnumsSeen = SnapTagBase.GetContentAttributeEnums(templateButtonTagInfo.TagAttributes, typeof(BtnAttribute)).ToList();

                        if (templateButtonTagInfo is SnapTagEmpty)
                            continue;

                        // The full serialized tag identifies duplicates; the flattened key groups
                        // buttons that share a node sequence.
                        var key = templateButtonTagInfo.SerializedTag;
                        var provideFlattenedKey = SnapContentTagUtils.PopLastTagAttributes(key);
                        bool bShouldReusePositionEnumerator = false;

                        // Next and the three Autofill attributes mean one template button expands
                        // into many cells, so it is handled once per tag per layout and its node
                        // sequence is kept for buttons sharing the flattened key.
                        if (templateButtonAttributesEnumsSeen.Contains(BtnAttribute.Next) ||
                            templateButtonAttributesEnumsSeen.Contains(BtnAttribute.AutofillRow) ||
                            templateButtonAttributesEnumsSeen.Contains(BtnAttribute.AutofillCol) ||
                            templateButtonAttributesEnumsSeen.Contains(BtnAttribute.AutofillPage))
                        {
                            bShouldReusePositionEnumerator = true;

                            if (buttonPositionsSeen.Contains(key))
                                continue;

                            buttonPositionsSeen.Add(key);
                        }

                        //get the enumerator for the content nodes
                        if (!templateButtonAttributesEnumsSeen.Contains(BtnAttribute.CollectionLink)
                           && !templateButtonAttributesEnumsSeen.Contains(BtnAttribute.LclId)
                           && buttonPositionEnumeratorPerTag.TryGetValue(provideFlattenedKey, out var buttonPositionEnumerator))
                        {
                            // reuse the old enumerator
                        }
                        else
                        {
                            //create a new enumerator
                            buttonPositionEnumerator = new PeekableEnumerator<IContentNode<TContent>>(
                                new SnapContentNodeProvider<TContent>(parentNode, btnIn, _tagHelper, Provider as IContentProvider<TContent>));
                        }

                        // Storing the enumerator lets the next button with the same flattened key
                        // continue where this one stopped. For example, with five nodes and a
                        // first button that fills three cells, the second button starts at node
                        // four.
                        if (bShouldReusePositionEnumerator)
                            buttonPositionEnumeratorPerTag[provideFlattenedKey] = buttonPositionEnumerator;

                        PeekableEnumerator<GridPosition> gridPositionEnumerator;

                        // True only for AutofillPage buttons. It is passed on as
                        // bReusePositionEnumerator, which stops ReplicateTemplateButton from
                        // taking another template button's styling at the shared positions.
                        bool bShouldUseOldPosition = true;
                        // Every button that is not AutofillPage gets its own fresh position
                        // sequence.
                        if (!templateButtonAttributesEnumsSeen.Contains(BtnAttribute.AutofillPage))
                        {
                            bShouldUseOldPosition = false;
                            gridPositionEnumerator = new PeekableEnumerator<GridPosition>(
                                FactoryGridPositionProvider(layoutIn, tag, btnIn, templateButtonTagInfo, layoutOut).GetEnumerator());
                        }
                        else if (!singularFillEnumeratorPerEquals.TryGetValue(BtnAttribute.AutofillPage, out gridPositionEnumerator))
                        {
                            // The first AutofillPage button in this layout creates the shared
                            // position sequence; later ones take it from the dictionary and
                            // continue after the cells already used.
                            gridPositionEnumerator = new PeekableEnumerator<GridPosition>(
                                FactoryGridPositionProvider(layoutIn, tag, btnIn, templateButtonTagInfo, layoutOut).GetEnumerator());
                            singularFillEnumeratorPerEquals[BtnAttribute.AutofillPage] = gridPositionEnumerator;
                        }

                        // Places one output button for each node and position pair until either
                        // enumerator runs out.
                        ReplicateTemplateButton(bShouldUseOldPosition, buttonPositionEnumerator, gridPositionEnumerator, btnIn,
                            layoutIn, pageOut, layoutOut, templateBtnTranslator);
                    }
                }
            }

            // Sort keys for intent-tagged buttons in the placeholder pass: Personal gets 0,
            // through Word, which gets 5.
            var intentTypeOrder = new List<IntentType>
            {
                IntentType.Personal,
                IntentType.Question,
                IntentType.Comment,
                IntentType.Positive,
                IntentType.Negative,
                IntentType.Word
            };

            // All generated buttons are saved before the placeholder pass and the tag rewrite
            // below.
            foreach (var generatedButton in pageOut.Buttons)
                generatedButton.Save();

            //FIX ALL MISSING PLACEHOLDERS FROM TEMPLATE GENERATION
            foreach (var layout in pageOut.PageLayouts)
            {
                var layoutIn = replicatedLayoutToTemplateLayoutDictionary[layout];
                // Hidden button placements of the matching template layout supply the intended
                // cell order for buttons that were not placed.
                var layoutInHiddenElementPlacements = layoutIn.ElementPlacements.Where(ep =>
                    {
                        if (ep.Visible == false && ep.Element is ElementReference reference)
                        {
                            return reference.ElementType == ElementType.Button;
                        }

                        return false;
                    })
                    .ToList();

                // Buttons belonging to the output page that have no placement in this particular
                // layout, for example because another layout's pass created them.
                var templateButtonsNotInLayout =
                    layout.Page.Buttons
                        .Where(
                            btn => !layout.ElementPlacements.Any(ep => ep?.Element is ElementReference reference
                                                                       && reference != null
                                                                       && reference.ElementType == ElementType.Button
                                                                       && reference.Element == btn))
                        .ToList();

                if (templateButtonsNotInLayout.Any())
                {
                    // The keys are computed once while ToList runs, so each Remove side effect in
                    // the key selector happens once per button, in source order.
                    var buttonPositionEnumerator = new PeekableEnumerator<Button>(
                        templateButtonsNotInLayout
                            .OrderBy(btn =>
                            {
                                // Intent buttons sort by their position in intentTypeOrder, ahead
                                // of buttons matched to a hidden template cell.
                                if (_tagHelper.DeserializeContentTag(btn.ContentTag) is SnapTagIntent intentTag)
                                {
                                    var intentInd = intentTypeOrder.IndexOf(intentTag.CurrentType);
                                    if (intentTag != null && intentInd >= 0)
                                        return intentInd;
                                }

                                // Buttons with no matching hidden placement sort last. Removing a
                                // match stops two identical buttons from claiming the same hidden
                                // cell.
                                if (!FindPlacementForBtn(layoutInHiddenElementPlacements, btn, out var result))
                                    return int.MaxValue;

                                layoutInHiddenElementPlacements.Remove(result);
                                var pos = result.GridPosition;
                                // A row-major cell index. In a 4-column template, a hidden cell at
                                // row 2, column 1 gives 2 * 4 + 1 = 9.
                                return pos.Row * layoutIn.PageLayoutSetting.GridDimension.Columns + pos.Column;
                            })
                            .ToList()
                            .GetEnumerator()
                        );
                    // HasNext peeks ahead, so the last button is known before it is placed and may
                    // use the down navigation cell.
                    while (buttonPositionEnumerator.HasNext)
                    {
                        buttonPositionEnumerator.MoveNext();
                        var pageInTemplateButton = buttonPositionEnumerator.Current;
                        // The search starts from the last placement's position, or from (0,0) in
                        // an empty layout. With no position enumerator, it steps forward through
                        // the layout until a free cell is found.
                        var btnPositionOut = EnsureValidOutputPosition(
                            layout.ElementPlacements?.LastOrDefault()?.GridPosition ??
                            new GridPosition(0, 0),
                            layout, layout, !buttonPositionEnumerator.HasNext);
                        layout.FactoryElementPlacement(pageInTemplateButton, btnPositionOut, false);
                    }
                }
            }

            // Clean up the page
            if (tag != null && tag.HasAttribute(PageAttribute.DoNotGenerateLayouts))
            {
                // Multiple layouts are collapsed into one built from the layout with the most
                // cells. OrderBy is ascending, so LastOrDefault returns the largest rows times
                // columns.
                if (pageOut.PageLayouts?.Count > 1)
                {
                    PageLayout compactLayout = pageOut.PageLayouts?.OrderBy(
                        (layout) => (layout.PageLayoutSetting.GridDimension.Columns * layout.PageLayoutSetting.GridDimension.Rows))?.LastOrDefault();

                    PageLayout newLayout = PageLayout.Synthesize(new PageLayoutSetting(new GridDimension(1, 1)), compactLayout);

                    foreach (var layout in pageOut.PageLayouts.ToList())
                    {
                        pageOut.__InternalRemovePageLayout(layout);
                        layout.Remove();
                    }

                    // this needs to happen twice in order for the row/columns to actually be properly changed.
                    pageOut.__InternalAddPageLayout(newLayout);
                    pageOut.__InternalAddPageLayout(newLayout);
                }
            }

            // This needs to happen *after* the generation of the pages, as they are pluralistic
            foreach (var button in pageOut.Buttons)
            {
                // Template tags are replaced with the content id, or cleared; this runs only after
                // the linked pages have been generated.
                button.ContentTag = ButtonLclIdCollection.ContainsKey(button) ? ButtonLclIdCollection[button].ToString() : null;
            }

            // FINISH UP PAGE SETUP
            pageOut.ContentTag = parentNode.DataSourceId.ToString();

            // The page tag now holds the node's DataSourceId rather than the template tag.
            pageOut.Save();

            // These calls can make this output page the page set's home page or dashboard in place
            // of the template page it was built from.
            pageOut.PageSet.MaybeReplaceHomePage(pageIn.UniqueId, pageOut.UniqueId, DebugAction);
            pageOut.PageSet.MaybeReplaceDashboard(pageIn, pageOut, DebugAction);

            DebugAction("Populate Page: " + pageOut.Title);
        }

        /// <summary>
        /// Finds the first placement whose button matches on label, colors, border thickness,
        /// message, audio cue and image, with two nulls counting as equal. Result is null and false
        /// when nothing matches.
        /// </summary>
        private static bool FindPlacementForBtn(List<ElementPlacement> elementPlacements, Button button, out ElementPlacement result)
        {
            var buttonLookups = elementPlacements
                .Where(ep => ep.Element is ElementReference reference && reference.ElementType == ElementType.Button)
                .Where(
                    (ep) =>
                    {
                        var epButton = ((ElementReference)ep.Element).GetAs<Button>();
                        return Compare(epButton.Label, button.Label) &&
                               Compare(epButton.BackgroundColor, button.BackgroundColor) &&
                               Compare(epButton.BorderColor, button.BorderColor) &&
                               Compare(epButton.LabelColor, button.LabelColor) &&
                               Compare(epButton.BorderThickness, button.BorderThickness) &&
                               Compare(epButton.Message, button.Message) &&
                               Compare(epButton.AudioCue, button.AudioCue) &&
                               Compare(epButton.Image, button.Image);
                    })
                .ToList();
            var hasLookups = buttonLookups.Any();
            result = hasLookups ? buttonLookups.First() : null;
            return hasLookups;
        }

        /// <summary>
        /// Null-aware equality: two nulls match, one null never matches, otherwise the first
        /// value's Equals decides.
        /// </summary>
        private static bool Compare(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null)
                return true;
            if (obj1 == null || obj2 == null)
                return false;
            return obj1.Equals(obj2);
        }

        /// <summary>
        /// Consumes nodes and positions in lockstep. With five nodes and three positions, three
        /// buttons are made and two nodes stay in the enumerator for a later button that shares it.
        /// </summary>
        private void ReplicateTemplateButton<TContent>(bool bReusePositionEnumerator,
            PeekableEnumerator<IContentNode<TContent>> nodeEnumerator,
            PeekableEnumerator<GridPosition> positionEnumerator, Button btnIn, PageLayout layoutIn, Page pageOut,
            PageLayout layoutOut, TemplatePageButtonTranslator templatePageButtonMap) where TContent : XElement
        {
            if (nodeEnumerator == null || positionEnumerator == null)
                return;

            var pageInTemplateButton = btnIn;
            // HasNext on both is checked before moving, so neither is advanced past a pair that
            // cannot be completed.
            while (nodeEnumerator.HasNext && positionEnumerator.HasNext)
            {
                nodeEnumerator.MoveNext();
                positionEnumerator.MoveNext();

                var btnPositionOut = positionEnumerator.Current;
                var node = nodeEnumerator.Current;

                // The output position is looked up in the template layout, so a position provider
                // landing on another visible template button takes that button as the template for
                // this copy.
                var oldElementPlacement = layoutIn.ElementPlacements.Get(btnPositionOut);

                // Once swapped, the template button stays swapped for the following iterations
                // until another visible button is found. Shared AutofillPage sequences never swap.
                if (oldElementPlacement != null
                    && oldElementPlacement.Visible
                    && !bReusePositionEnumerator
                    && oldElementPlacement.Element is ElementReference oldReference
                    && oldReference.Element is Button oldButton)
                    pageInTemplateButton = oldButton;

                // The cell is final when either enumerator has no more items. Passing the position
                // enumerator lets collisions skip forward along the provider's own sequence.
                btnPositionOut = EnsureValidOutputPosition(btnPositionOut, layoutOut, layoutIn,
                    !nodeEnumerator.HasNext || !positionEnumerator.HasNext, positionEnumerator);
                PopulateTemplateButton(pageInTemplateButton, pageOut, layoutOut, btnPositionOut, node,
                    templatePageButtonMap);
            }
        }

        /// <summary>
        /// Moves position forward until it is free in both layouts and, unless this is the final
        /// button, is not the down navigation cell. Each skip first draws the next cell from the
        /// enumerator, which also consumes it for the caller. Only when no enumerator remains, or
        /// it yields the same cell, does it step to the next cell in the layout.
        /// </summary>
        private static GridPosition EnsureValidOutputPosition(GridPosition position,
            PageLayout layoutOut, PageLayout layoutTemplate, bool isFinalPosition,
            PeekableEnumerator<GridPosition>
                positionEnumerator = null)
        {
            while (SnapContentTagUtils.IsPositionTaken(position, layoutOut, layoutTemplate) ||
                   (SnapContentTagUtils.IsDownNavButtonPosition(position, layoutOut) && !isFinalPosition))
            {
                // An exhausted or absent enumerator falls back to stepping through the layout.
                var hasNext = positionEnumerator?.HasNext ?? false;
                if (hasNext)
                    positionEnumerator.MoveNext();
                var tempPosition = hasNext ? positionEnumerator.Current : position;

                // Comparing row and column stops the loop from repeating a cell forever when the
                // enumerator returns the position just rejected.
                position = tempPosition.Column == position.Column && tempPosition.Row == position.Row
                    ? SnapContentTagUtils.NextPositionInLayout(position, layoutOut)
                    : tempPosition;
            }

            return position;
        }

        /// <summary>
        /// Places the output button for one template button and node. On the first copy only, it
        /// then either resolves or generates the linked page and adds a Link command, or copies and
        /// extends the template's commands.
        /// </summary>
        private void PopulateTemplateButton<TContent>(Button btnIn, Page pageOut, PageLayout layoutOut,
            GridPosition btnPositionOut, IContentNode<TContent> node,
            TemplatePageButtonTranslator templateBtnTranslator) where TContent : XElement
        {
            // Asked before GetButton so it reflects whether this template and node pair existed
            // before this call.
            bool bWasAlreadyMade = templateBtnTranslator.AlreadyMadeButton(btnIn, node.DataSourceId);
            // Template buttons whose generated link was deleted for lack of content are not copied
            // again.
            if (templateBtnTranslator.ButtonsPerNodeRemoved.Contains(btnIn))
                return;

            // Create new button and set location
            var btnOut = templateBtnTranslator.GetButton(btnIn, node);

            // The stored id becomes the button's ContentTag at the end of PopulatePage.
            if (btnIn.ShouldSaveLclId(_tagHelper))
                ButtonLclIdCollection[btnOut] = node.DataSourceId;

            // If the cell is occupied, this unsaved placement remains and is what
            // RemoveLinkAndPage would save.
            var placement = new ElementPlacement();
            if (layoutOut.ElementPlacements.Get(btnPositionOut) == null)
                placement = layoutOut.FactoryElementPlacement(btnOut, btnPositionOut, true);
            else
            {
                DebugAction("###### ERROR ##### : Attempted to factory a template button at an occupied location");
                DebugAction("\tTemplate Page: Title(" + btnIn.Page.Title + ")");
                DebugAction("\tTemplate Button: Label(" + btnIn.Label + "), Tag(" + btnIn.ContentTag + ")");
                DebugAction("\tOutput Page: Title(" + pageOut.Title + ")");
                DebugAction($"\tOutput Layout: {layoutOut.PageLayoutSetting.GridDimension}");
                DebugAction($"\tOutput Position: Col[{btnPositionOut.Column}] , Row[{btnPositionOut.Row}]");
                DebugAction("\tOutput Button: Label(" + btnOut.Label + ")");

                var occupyingButton = layoutOut.ElementPlacements.Get(btnPositionOut).Element as IButton ??
                       (layoutOut.ElementPlacements.Get(btnPositionOut).Element as ElementReference)?.Element as IButton;
                DebugAction($"\tOccupying Button: Label({occupyingButton?.Label})");
            }

            // A repeat copy only needs placing; its links or commands were set up when it was
            // first made.
            if (bWasAlreadyMade)
                return;

            // GetLink is read from the template button, so the linked page id is a template page
            // id.
            var link = GetLink(btnIn.ElementReference);
            if (link != null)
            {
                // 1) Get the target output page to replicate

                var btnOutLinkedPageId = link.LinkedPageId;
                // Language keys use underscores, matching the keys PageSetGetIdTaggedPages stores.
                var pageInTemplateLink = btnIn.Page.PageSet.LoadPage(btnOutLinkedPageId);

                // Get the lclId stuff
                var pageTemplateCollectionKey = new Tuple<int, string>(node.DataSourceId, node.CultureCode.Replace("-", "_"));
                var tag = _tagHelper.DeserializeContentTag(btnIn.ContentTag);
                // An LclId-tagged template replaces the linked template unless the button is a
                // CollectionLink or its tag is the current-node kind.
                if (TemplatesForLclIds.ContainsKey(pageTemplateCollectionKey)
                    && (tag?.HasAttribute(BtnAttribute.CollectionLink) ?? false) == false
                    && !(tag is SnapTagCurrentNode))
                    pageInTemplateLink = TemplatesForLclIds[pageTemplateCollectionKey];

                // 2) Duplicate or clone page

                var tagTemplateLink = _tagHelper.DeserializeContentTag(pageInTemplateLink.ContentTag) ?? new SnapTagRoot();
                // Create-once templates yield one output page for the whole run, whatever the
                // node.
                var isCreateOncePage = tagTemplateLink.HasAttribute(PageAttribute.CreateOnce);

                var templatePageExists =
                    PageCollectionForGivenLclIdAndTemplate.TryGetValue(
                        new Tuple<int, Guid>(node.DataSourceId, pageInTemplateLink.UniqueId),
                        out var pageOutGuid);

                // A create-once page is populated with the node that first reached it, and later
                // links to that template reuse it.
                if (isCreateOncePage)
                {
                    // get the old page if it exists
                    if (!CreateOncePages.TryGetValue(pageInTemplateLink.UniqueId, out var uniqueId))
                    {
                        var newPage = FactoryPage<XElement>(pageOut.PageSet, node, pageInTemplateLink, btnIn, Provider, _tagHelper);
                        newPage.Save();
                        uniqueId = newPage.UniqueId;
                        CreateOncePages[pageInTemplateLink.UniqueId] = uniqueId;

                        // A failed population is reported only by saving the partial page, and the
                        // link below is still added.
                        try
                        {
                            SafePopulatePage(node, pageInTemplateLink, newPage);
                        }
                        catch (Exception)
                        {
                            newPage.Save();
                        }
                    }

                    AddButtonLink(btnOut, link.IsVisit, uniqueId);

                    return;
                }

                // The same node id and template already produced a page, so only a link to it is
                // added.
                if (templatePageExists)
                {
                    AddButtonLink(btnOut, link.IsVisit, pageOutGuid);
                    return;
                }

                // The pair is registered before population so a nested link back to the same
                // template with the same node id links to this page instead of generating it
                // again.
                var pageOutTemplateLink = FactoryPage<XElement>(pageOut.PageSet, node, pageInTemplateLink, btnIn, Provider, _tagHelper);
                pageOutTemplateLink.Save();

                pageOutGuid = pageOutTemplateLink.UniqueId;

                var key = new Tuple<int, Guid>(node.DataSourceId, pageInTemplateLink.UniqueId);
                PageCollectionForGivenLclIdAndTemplate[key] = pageOutGuid;

                SafePopulatePage(node, pageInTemplateLink, pageOutTemplateLink);

                // Remove or add the paging

                AddButtonLink(btnOut, link.IsVisit, pageOutGuid);

                // A linked page that ended up empty is removed along with the button. The
                // translator is updated so later copies of the template button are skipped.
                if (ShouldDeleteLink(btnIn, pageOutTemplateLink))
                {
                    RemoveLinkAndPage(btnOut, placement);

                    PageCollectionForGivenLclIdAndTemplate.Remove(key);
                    templateBtnTranslator.ButtonsPerTag.Remove(btnIn.ContentTag);
                    templateBtnTranslator.ButtonsPerNodeRemoved.Add(btnIn);
                }
            }
            else
            {
                // Grammar buttons end with an empty command list.
                if (btnOut?.ContentType == ButtonContentType.Grammar)
                {
                    btnOut.CommandSequence.Commands.Clear();
                    return;
                }

                // Template commands are deep-copied, and the behavior-support node kinds then add
                // one generated command at the end.
                if (btnIn?.CommandSequence?.Commands != null && btnOut != null)
                {
                    if (btnOut.CommandSequence != null)
                        btnOut.CommandSequence.Commands = btnIn.CommandSequence?.DeepCopy()?.Commands;

                    btnOut.CommandSequence.__InternalSetButton(btnOut);

                    CommandHandler command = null;
                    // The node's tag picks the provider call. Social narrative and script commands
                    // also give their title as a fallback label.
                    if (node.ContentTag is SnapTagBehaviorSupportFirstThen)
                    {
                        Provider.PopulateFirstThenFromNode(
                            node, btnOut.CommandSequence,
                            out var snapTagBehaviorSupportFirstThen
                        );

                        command = snapTagBehaviorSupportFirstThen;
                    }
                    else if (node.ContentTag is SnapTagBehaviorSupportMiniSchedule)
                    {
                        Provider.PopulateMiniScheduleFromNode(
                            node, btnOut.CommandSequence,
                            out var snapTagBehaviorSupportMiniSchedule
                        );
                        command = snapTagBehaviorSupportMiniSchedule;
                    }
                    else if (node.ContentTag is SnapTagBehaviorSupportSocialNarrative)
                    {
                        Provider.PopulateSocialNarrativeFromNode(
                            node, btnOut.CommandSequence,
                            out var snapTagBehaviorSupportSocialNarrative
                        );
                        command = snapTagBehaviorSupportSocialNarrative;
                        btnOut.Label = string.IsNullOrEmpty(btnOut.Label)
                            ? snapTagBehaviorSupportSocialNarrative.Title
                            : btnOut.Label;
                    }
                    else if (node.ContentTag is SnapTagBehaviorSupportScriptBase)
                    {
                        Provider.PopulateScriptFromNode(
                            node, btnOut.CommandSequence,
                            out var script
                        );
                        command = script;
                        btnOut.Label = string.IsNullOrEmpty(btnOut.Label)
                            ? script.Title
                            : btnOut.Label;
                    }

                    // Nodes of any other kind keep only the copied commands.
                    if (command == null)
                        return;

                    // Inserting at the current count appends the command after the copied ones.
                    // With three commands, it is inserted at index 3.
                    var scriptCommandSequenceIndex = btnOut.CommandSequence?.Commands?.Count ?? 0;
                    btnOut.CommandSequence.FactoryCommandSequenceEditOperation(
                            CommandEditOperation.Insert,
                            command,
                            scriptCommandSequenceIndex,
                            scriptCommandSequenceIndex,
                            Strings.ChangeActionsOperationDescription)
                        .ExecuteAndInvert();
                }
                // generate a place holder message, just so they know it is a button
                else
                {
                    // Buttons whose template has no command list get a single DoMessage command.
                    btnOut?.CommandSequence.Commands.Add(new DoMessage());
                }
            }
        }

        /// <summary>
        /// Returns true when the generated linked page should be removed. That happens for a
        /// missing page, or a page with no buttons unless the button is tagged LinkToEmptyPage. It
        /// also happens under DeleteLinkIfNoContent when every button on the page has an empty
        /// content tag.
        /// </summary>
        private bool ShouldDeleteLink(Button linkButton, Page linkedPage)
        {
            if (linkedPage == null)
                return true;

            var tag = _tagHelper.DeserializeContentTag(linkButton.ContentTag);
            if (tag != null && tag.HasAttribute(BtnAttribute.LinkToEmptyPage))
                return false;

            var pageInButtons = linkedPage.Buttons.ToList();
            if (pageInButtons.Count == 0)
                return true;

            if (tag.HasAttribute(BtnAttribute.DeleteLinkIfNoContent))
            {
                if (pageInButtons.All(btn => string.IsNullOrEmpty(btn.ContentTag)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Saves whatever pageOut holds before rethrowing, so a partly populated page is persisted
        /// and the caller still sees the failure.
        /// </summary>
        private void SafePopulatePage<TContent>(IContentNode<TContent> node, Page pageIn, Page pageOut) where TContent : XElement
        {
            try
            {
                PopulatePage(node, pageIn, pageOut);
            }
            catch (Exception)
            {
                pageOut.Save();
                throw;
            }
        }

        /// <summary>
        /// Adds a Link to the given page unless an equal one, by IsVisit and page id, is already in
        /// the command list.
        /// </summary>
        private static void AddButtonLink(Button button, bool isVisit, Guid guid)
        {
            var newLink = new Link
            {
                IsVisit = isVisit,
                LinkedPageId = guid
            };

            if (button.CommandSequence.Commands.ToList().Contains(newLink, new LinkComparer()))
                return;

            button.CommandSequence.Commands.Add(new Link
            {
                IsVisit = isVisit,
                LinkedPageId = guid
            });
        }

        /// <summary>
        /// Only two Link commands can be equal; any other command type compares unequal, even to
        /// itself.
        /// </summary>
        private class LinkComparer : IEqualityComparer<CommandHandler>
        {
            public bool Equals(CommandHandler x, CommandHandler y)
            {
                var xCommand = x as Link;
                var yCommand = y as Link;

                if (xCommand == null || yCommand == null)
                    return false;

                return xCommand.IsVisit == yCommand.IsVisit && xCommand.LinkedPageId == yCommand.LinkedPageId;
            }

            public int GetHashCode(CommandHandler obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// Picks the position sequence for a template button from its attributes. Autofill
        /// attributes take precedence over Next, and a button with no attributes or no recognized
        /// one gets a single position. Returns null when the button has no placement in the
        /// template layout.
        /// </summary>
        private static IEnumerable<GridPosition> FactoryGridPositionProvider(PageLayout pageLayoutIn,
            IContentTag pageInTag, Button btnIn, IContentTag btnInTag,
            PageLayout pageLayoutOut)
        {
            var gridPositionInContainingButtonOrNull = pageLayoutIn.ElementPlacements.FirstOrDefault(
                placement =>
                    placement.Element is ElementReference reference
                    && reference.Element == btnIn)?.GridPosition;

            if (gridPositionInContainingButtonOrNull == null)
                return null;

            if (btnInTag?.TagAttributes?.Any() != true)
                return new GridPositionProviderSingle((GridPosition)gridPositionInContainingButtonOrNull, 
                    pageInTag, btnInTag, pageLayoutIn, pageLayoutOut);

            if (btnInTag.TagAttributes.Contains(BtnAttribute.AutofillPage.ToString())
                || btnInTag.TagAttributes.Contains(BtnAttribute.AutofillRow.ToString())
                || btnInTag.TagAttributes.Contains(BtnAttribute.AutofillCol.ToString()))
                return new GridPositionProviderAutofill((GridPosition)gridPositionInContainingButtonOrNull, 
                    pageInTag, btnInTag, pageLayoutIn, pageLayoutOut);

            if (btnInTag.TagAttributes.Contains(BtnAttribute.Next.ToString()))
                return new GridPositionProviderIterate((GridPosition)gridPositionInContainingButtonOrNull, 
                    pageInTag, btnInTag, pageLayoutIn, pageLayoutOut);

            return new GridPositionProviderSingle((GridPosition)gridPositionInContainingButtonOrNull, 
                pageInTag, btnInTag, pageLayoutIn, pageLayoutOut);
        }

        /// <summary>
        /// Creates a grid page that copies the template's background, timestamp, message bar flag,
        /// grid size and language. The title is built as prefix plus node label plus suffix; for
        /// example, Prefix "P-", label "L" and Suffix "-S" give "P-L-S". The image is the node's
        /// image, falling back to the button's image.
        /// </summary>
        private static Page FactoryPage<TContent>(IPageSet pageSet, IContentNode<TContent> node, Page pageTemplate, Button buttonTemplate, IContentProvider<TContent> contentProvider, IContentTagHelper tagHelper)
        {
            var page = pageSet.FactoryPage(PageType.Grid);
            page.BackgroundColor = pageTemplate.BackgroundColor;
            page.Timestamp = pageTemplate.Timestamp;
            page.MessageBarVisible = pageTemplate.MessageBarVisible;
            page.GridDimension = pageTemplate.GridDimension;
            page.Image = node.Image ?? buttonTemplate.Image;
            page.Language = pageTemplate.Language; 

            var pageTag = tagHelper.DeserializeContentTag(pageTemplate.ContentTag);

            var pageTitlePrefixAttribute = pageTag?.TryGetAttribute(PageAttribute.Prefix);
            if (pageTitlePrefixAttribute != null && pageTitlePrefixAttribute.AttributeParams.Any())
                page.Title = pageTitlePrefixAttribute.AttributeParams.ElementAt(0);
            else
                page.Title = string.Empty;

            //String to replace page name with when page is generated
            var pageTitleAltPrefixAttribute = pageTag?.TryGetAttribute(PageAttribute.AltPrefix);
            // AltPrefix replaces the prefix only for nodes under a word list or nodes that are
            // sub-contexts.
            if (pageTitleAltPrefixAttribute != null && pageTitleAltPrefixAttribute.AttributeParams.Any() &&
                ((node.ParentNode?.ContentTag is SnapTagWordList) || (node.ContentTag is SnapTagSubContext)))
            {
                page.Title = pageTitleAltPrefixAttribute.AttributeParams.ElementAt(0);
            }

            string pageTitlePostfix = node.Label;

            // Labels in another culture are fetched again in the provider's culture so the title
            // matches it.
            if (!node.CultureCode.Equals(contentProvider.CultureCode))
            {
                pageTitlePostfix = contentProvider.RequeryNodeContents(node, contentProvider.CultureCode).Label;
            }

            page.Title += pageTitlePostfix;

            var pageSuffixAttribute = pageTag?.TryGetAttribute(PageAttribute.Suffix);
            if (pageSuffixAttribute != null && pageSuffixAttribute.AttributeParams.Any())
                page.Title += pageSuffixAttribute.AttributeParams.ElementAt(0);

            // KeepTemplateTitle discards the prefix, label and suffix built above.
            if(pageTag != null && pageTag.HasAttribute(PageAttribute.KeepTemplateTitle))
            {
                page.Title = pageTemplate.Title;
            }

            //Use the page's image we loaded this template with
            if (pageTag != null && pageTag.HasAttribute(PageAttribute.KeepTemplatePageImage))
            {
                page.Image = pageTemplate.Image;
            }

            return page;
        }

        /// <summary>
        /// Deletes the linked output page and then the button itself, through a remove operation
        /// that is executed and persisted.
        /// </summary>
        private static void RemoveLinkAndPage(Button button, ElementPlacement placement)
        {
            // Both are saved first so they exist in storage before the removal steps below.
            button.Save();
            placement.Save();

            // Get the Page to remove
            var link = GetLink(button.ElementReference);
            if (link != null)
                button.Page.PageSet.LoadPage(link.LinkedPageId).Remove();

            // this needs to be done afterwads so the index can still be found when replicating
            button.CommandSequence?.Commands.Clear();

            var buttonRemoveOp = button.Page.FactoryRemoveButtonOperation(button, "RemoveButtonOperationDescription");
            buttonRemoveOp.ExecuteAndInvert();
            buttonRemoveOp.Persist();
        }

        /// <summary>
        /// Writes every recorded node twice: first with its chain of parent nodes, then as a flat
        /// list.
        /// </summary>
        private static void DebugActionUnfoundSymbols<TType>(Action<string> debugAction, Dictionary<int, IContentNode<TType>> unfoundSymbolCollection) where TType : XElement
        {
            debugAction("\n\nUnfound Symbols: with parent detail");
            foreach (var unfoundSymbol in unfoundSymbolCollection)
            {
                debugAction($"\tLCLID({unfoundSymbol.Key})\t, SymbolId({unfoundSymbol.Value?.Image?.Identifier ?? unfoundSymbol.Value?.SymbolId.ToString()})\t, Label({unfoundSymbol.Value?.Label})\t");

                var parentNode = unfoundSymbol.Value?.ParentNode;
                while (parentNode!=null)
                {
                    debugAction($"\t\tPARENT: LCLID({parentNode.DataSourceId})\t, SymbolId({parentNode.Image?.Identifier})\t, Label({parentNode.Label})\t");
                    parentNode = parentNode.ParentNode;
                }
            }

            debugAction("\n\nUnfound Symbols: flattened list");
            foreach (var unfoundSymbol in unfoundSymbolCollection)
            {
                debugAction($"\tLCLID({unfoundSymbol.Key})\t, SymbolId({unfoundSymbol.Value?.Image?.Identifier ?? unfoundSymbol.Value?.SymbolId.ToString()})\t, Label({unfoundSymbol.Value?.Label})\t");
            }
        }

        /// <summary>
        /// Returns the button's first command whose exact runtime type is Link; a subclass of Link
        /// does not match.
        /// </summary>
        private static Link GetLink(ElementReference reference)
        {
            return reference.GetAs<Button>()?.CommandSequence?.Commands
                ?.FirstOrDefault((handler) => handler.GetType() == typeof(Link)) as Link;
        }

        /// <summary>
        /// Attaches the other page set's database file under the given alias and copies every row
        /// of the named table into the same table here. INSERT OR IGNORE skips rows that conflict
        /// with existing ones. The table name is the expression's return type name.
        /// </summary>
        public static void SqLiteMergeTableFromExternalDb<TType, TProperty>(PageSet pageSetToAttach,
            string attachedAlias, Expression<Func<TType, TProperty>> tableName, SQLiteConnection db)
            where TType : class
        {
            //attach
            var pageSetPath = pageSetToAttach.Execute(db2 => db2.DatabasePath);
            // Embedded double quotes are doubled so the alias stays a single quoted SQL
            // identifier.
            var quotedAlias = "\"" + attachedAlias.Replace("\"", "\"\"") + "\"";
            db.Execute("ATTACH ? AS " + quotedAlias, pageSetPath);

            //merge
            db.Execute("INSERT OR IGNORE INTO " + tableName.ReturnType.Name + " SELECT * FROM " + quotedAlias +
                       "." + tableName.ReturnType.Name);
        }

        /// <summary>
        /// Deletes every row of the table whose column equals the bound parameter.
        /// </summary>
        public static void SqLiteRemoveManyToOneForCondition(PageSet pageSet, string tableName, string colName,
            IFormattable condition, SQLiteConnection db)
        {
            db.Execute(
                $"DELETE FROM {tableName} WHERE {colName} = ?", condition);
        }

        /// <summary>
        /// Resolves the table and column names from the property expression, then deletes as above.
        /// </summary>
        public static void SqLiteRemoveManyToOneForCondition<TType, TProperty>(PageSet pageSet, Expression<Func<TType,
            TProperty>> expression, IFormattable condition, SQLiteConnection db) where TType : class, IPersistable
        {
            var tableColumn = TableColumn.Factory(expression);
            SqLiteRemoveManyToOneForCondition(pageSet, tableColumn.TableName, tableColumn.ColumnName, condition, db);
        }

        /// <summary>
        /// Collects template pages tagged with a positive LclId into the dictionary keyed by LclId
        /// and language. A later page with the same key replaces an earlier one.
        /// </summary>
        public static void PageSetGetIdTaggedPages(PageSet pageSet, IContentTagHelper tagHelper, Dictionary<Tuple<int, string>,
            Page> templateForLclIdDictionary, SQLiteConnection db)
        {
            var pageColumn = TableColumn.Factory((Page page) => page.ContentTag);
            // The LIKE test is a coarse text pre-filter; the deserialized tag below decides.
            var query = "SELECT * FROM " + pageColumn.TableName + " WHERE " + pageColumn.ColumnName +
                        " LIKE '%' || 'LclId' || '%' ESCAPE '\\'";
            var pages = db.Query<Page>(query);
            foreach (var page in pages)
            {
                page.__InternalSetPageSet(pageSet);
                var tag = tagHelper.DeserializeContentTag(page.ContentTag);

                //is this page specific to a language or not?
                var language = page.Language?.Replace("-", "_") ?? string.Empty;
                // An unparsable or missing parameter leaves 0, and such pages are not registered.
                var lclIdValue = 0;

                if (tag != null && tag.HasAttribute(PageAttribute.LclId))
                {
                    var lclIdAttribute = tag.TryGetAttribute(PageAttribute.LclId);
                    if (lclIdAttribute != null)
                        int.TryParse(lclIdAttribute.AttributeParams.ElementAt(0), out lclIdValue);
                }

                if (lclIdValue > 0)
                    templateForLclIdDictionary[new Tuple<int, string>(lclIdValue, language)] = page;
            }
        }

        /// <summary>
        /// Deletes every page with a non-blank content tag, except the default home page and
        /// dashboard, with its buttons and layouts. It then deletes every remaining button with a
        /// non-blank tag along with its link rows, placements and command sequence.
        /// </summary>
        public static void PageSetRemoveTaggedContent(PageSet pageSet, SQLiteConnection db)
        {
            var pageColumn = TableColumn.Factory((Page page) => page.ContentTag);
            var pageUniqueCol = TableColumn.Factory((Page page) => page.UniqueId);
            var query = "SELECT * FROM " + pageColumn.TableName + " WHERE " + pageColumn.ColumnName +
                        " IS NOT NULL AND " +
                        $"{pageUniqueCol.ColumnName} != ? AND " +
                        $"{pageUniqueCol.ColumnName} != ? AND " +
                        "trim(" + pageColumn.ColumnName + ") != ''";
            // The two unique ids are bound to the two parameters, in the order home page then
            // dashboard.
            var pages = db.Query<Page>(query, pageSet.DefaultHomePage.UniqueId.ToString(), pageSet.Dashboard.UniqueId.ToString());
            foreach (var page in pages)
            {
                page.__InternalSetPageSet(pageSet);
                PageSetRemoveButtonsFromPage(page);

                foreach (var layout in new List<PageLayout>(page.PageLayouts ?? Enumerable.Empty<PageLayout>()))
                {
                    layout.Remove();
                    page.__InternalRemovePageLayout(layout);
                }

                page.Remove();
            }

            var buttonColumn = TableColumn.Factory((Button button) => button.ContentTag);
            query = "SELECT * FROM " + buttonColumn.TableName + " WHERE " + buttonColumn.ColumnName + " IS NOT NULL AND " +
                    "trim(" + buttonColumn.ColumnName + ") != ''";
            var buttons = db.Query<Button>(query);
            foreach (var button in buttons)
            {
                // Rows that refer to the button are deleted before the button row itself.
                SqLiteRemoveManyToOneForCondition(pageSet, ButtonPageLink.TableName, ButtonPageLink.ButtonIdColumn, button.Id, db);
                SqLiteRemoveManyToOneForCondition(pageSet, (ElementPlacement ep) => ep.ElementReferenceId, button.ElementReference.Id, db);
                SqLiteRemoveManyToOneForCondition(pageSet, (CommandSequence cs) => cs.ButtonId, button.Id, db);
                db.Delete(button);
            }
        }

        /// <summary>
        /// Removes every button placement from each layout, then deletes each button with its
        /// command sequence.
        /// </summary>
        public static void PageSetRemoveButtonsFromPage(Page page)
        {
            // Placements are removed from a copy of each list because removal changes the
            // collection being enumerated.
            foreach (var buttonLayout in page.PageLayouts)
            {
                foreach (ElementPlacement pageLayoutElement in new List<ElementPlacement>(buttonLayout.ElementPlacements)
                    .Where(ep => ep.Element is IButton
                                 || ep.Element is ElementReference reference
                                 && reference.ElementType == ElementType.Button))
                    pageLayoutElement.Remove();
            }

            foreach (var button in new List<Button>(page.Buttons ?? Enumerable.Empty<Button>()))
            {
                // If there is no ID assigned, we probably already removed it, but then tried to remove it again.
                if (button.Id == 0)
                    button.Save();

                button.CommandSequence?.Remove();
                button.CommandSequence?.Commands.Clear();

                // The remove operation is executed before the button is removed itself.
                button.Page.FactoryRemoveButtonOperation(button, "RemoveButtonOperationDescription").ExecuteAndInvert();
                button.Remove();
            }
        }

        /// <summary>
        /// Writes layout and count statistics for a page set: the distinct layout settings of
        /// non-toolbar pages, the layouts of each tagged page, and the total page and button
        /// counts.
        /// </summary>
        public static void PageSetPrintInfo(PageSet pageSet, string header, SQLiteConnection db, Action<string> debugAction)
        {
            debugAction("========== PageSet Info: " + header);

            var layoutSettingCol = TableColumn.Factory((PageLayout pageLayout) => pageLayout.PageLayoutSetting);
            var pageIdCol = TableColumn.Factory((PageLayout pl) => pl.PageId);
            var toolbarIds = pageSet.GetAllToolBars().Select(p => p.Id.ToString());
            // Builds a SQL list of the message bar id and toolbar ids. For example, message bar 7
            // and toolbars 8 and 9 give "(7,8,9)".
            var allToolbarIdsExpr = $"({pageSet.MessageBar.Id},{string.Join(",", toolbarIds)})";
            var startQuery = "SELECT " + layoutSettingCol.ColumnName + " FROM " + layoutSettingCol.TableName + " WHERE " + 
                             pageIdCol.ColumnName + " NOT IN " + allToolbarIdsExpr + " ORDER BY " + layoutSettingCol.ColumnName + " ASC";
            // Distinct keeps the first layout for each combination of rows, columns and navigation
            // flag, after sorting by column count.
            var layoutSettings = db.Query<PageLayout>(startQuery)
                .OrderBy(layout => layout.PageLayoutSetting.GridDimension.Columns)
                .Distinct(new LayoutSettingsEqualityComparer()).ToList();
            debugAction("\n##### Unique Page Layouts Found: #####");
            foreach (var layout in layoutSettings)
            {
                debugAction("\t" + layout.PageLayoutSetting.GridDimension.Serialize());
            }

            debugAction("\n##### Additional Layout Details: #####");
            foreach (var layout in layoutSettings)
            {
                debugAction("Dimension: " + layout.PageLayoutSetting.GridDimension.Serialize());
                debugAction("\t" + "Nav Buttons: " + layout.PageLayoutSetting.UseButtonNavigation);
            }

            // Pages count as tagged when their content tag is not null and not blank after
            // trimming.
            var pageColIn = TableColumn.Factory((Page page) => page.ContentTag);
            startQuery = "SELECT * FROM " + pageColIn.TableName + " WHERE " + pageColIn.ColumnName + " IS NOT NULL AND " +
                         "trim(" + pageColIn.ColumnName + ") != ''";
            var pages = db.Query<Page>(startQuery);
            debugAction("\n##### Layouts for TAGGED Pages: #####");
            foreach (var page in pages)
            {
                debugAction("Page: " + page.Title);
                var layouts = pageSet.LoadPage(page.UniqueId).PageLayouts
                    .OrderBy(pl => pl.PageLayoutSetting.GridDimension).ToList();
                foreach (var layout in layouts)
                {
                    debugAction($"\tDimension: {layout.PageLayoutSetting.GridDimension.Serialize()}, NavBtns({layout.PageLayoutSetting.UseButtonNavigation})");
                }
            }

            debugAction("\n##### Page/Button Counts #####");
            pageIdCol = TableColumn.Factory((Page page) => page.Id);
            startQuery = "SELECT " + pageIdCol.ColumnName + " FROM " + pageIdCol.TableName;
            var pageCount = db.Query<Page>(startQuery)?.Count();

            debugAction($"\tPage Count: {pageCount}");

            var buttonIdCol = TableColumn.Factory((Button btn) => btn.Id);
            startQuery = "SELECT " + buttonIdCol.ColumnName + " FROM " + buttonIdCol.TableName;
            var btnCount = db.Query<Button>(startQuery)?.Count();

            debugAction($"\tButton Count: {btnCount}");
        }

        private class LayoutSettingsEqualityComparer : IEqualityComparer<PageLayout>
        {
            public bool Equals(PageLayout x, PageLayout y)
            {
                // Two layouts are equal only when rows, columns and the button navigation flag all
                // match.
                if (x.PageLayoutSetting.GridDimension.Rows == y.PageLayoutSetting.GridDimension.Rows 
                    && x.PageLayoutSetting.GridDimension.Columns == y.PageLayoutSetting.GridDimension.Columns)
                    return x.PageLayoutSetting.UseButtonNavigation == y.PageLayoutSetting.UseButtonNavigation;

                return false;
            }

            public int GetHashCode(PageLayout obj)
            {
                // Layout settings are unique if these are diff so lets let C# use string.GetHashCode
                return (obj.PageLayoutSetting.Serialize() ?? "").GetHashCode();
            }
        }

        /// <summary>
        /// Wraps an enumerator so HasNext and Peek can look one item ahead without changing what
        /// Current returns until MoveNext is called.
        /// </summary>
        private class PeekableEnumerator<T> : IEnumerator<T>
        {
            public PeekableEnumerator(IEnumerator<T> enumerator)
            {
                if (enumerator == null)
                    throw new ArgumentNullException("Cannot create a PeekableEnumerator from a numm IEnumerator<T>");

                _enumerator = enumerator;
            }

            /// <summary>
            /// Returns the next item, or the default value when none is left.
            /// </summary>
            public T Peek
            {
                get
                {
                    TryPeek();
                    return _didTryPeek ? _peek : default(T);
                }
            }

            /// <summary>
            /// Checking HasNext advances the inner enumerator once; repeated checks reuse that
            /// result.
            /// </summary>
            public bool HasNext
            {
                get
                {
                    TryPeek();
                    return _didTryPeek;
                }
            }


            /// <summary>
            /// After a successful peek the inner enumerator already stands on the next item, so
            /// this only clears the flag and Current then reads it directly.
            /// </summary>
            public bool MoveNext()
            {
                var didMove = _didTryPeek || _enumerator.MoveNext();

                _didTryPeek = false;
                return didMove;
            }

            /// <summary>
            /// Clears the pending peek together with the inner reset so no stale item is returned.
            /// </summary>
            public void Reset()
            {
                _enumerator.Reset();
                _didTryPeek = false;
            }

            object System.Collections.IEnumerator.Current => Current;

            public void Dispose()
            {
                _enumerator.Dispose();
            }

            /// <summary>
            /// While a peek is pending, the item from before the peek is returned, so peeking never
            /// changes Current.
            /// </summary>
            public T Current
            {
                get
                {
                    if (_didTryPeek)
                        return _currentBeforeLastTryPeek;

                    return _enumerator.Current;
                }
            }

            /// <summary>
            /// Remembers the current item, then advances the inner enumerator and keeps the new
            /// item as the peeked value.
            /// </summary>
            private void TryPeek()
            {
                if (_didTryPeek)
                    return;

                _currentBeforeLastTryPeek = _enumerator.Current;
                _didTryPeek = _enumerator.MoveNext();
                if (_didTryPeek)
                    _peek = _enumerator.Current;
            }

            private readonly IEnumerator<T> _enumerator;

            /// <summary>
            /// The item the caller is still on while the inner enumerator has moved ahead.
            /// </summary>
            private T _currentBeforeLastTryPeek;

            /// <summary>
            /// True while the inner enumerator is one item ahead of what Current reports.
            /// </summary>
            private bool _didTryPeek;

            private T _peek;
        }
    }
}
