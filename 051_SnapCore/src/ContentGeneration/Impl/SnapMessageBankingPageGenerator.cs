/*
 * Builds a page set from grouped recorded messages. Each MessageGroup becomes a grid page of
 * buttons that play a message's recording, and the home page gets one button per group that links
 * to that group's page. PopulateMessageBankingPages drives the whole run inside one database
 * transaction and calls the private helpers to create pages, create buttons and place them. Grid
 * sizes are state shared across calls, so SetGridDimensions must be called first for these methods
 * to add any layouts. A failure on any message is rethrown as BundleException, carrying that
 * message's label and id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using SQLite.Net;
namespace Snap.Core.ContentGeneration.Impl
{
    public class SnapMessageBankingPageGenerator
    {
        /// <summary>
        /// Grid sizes stored by SetGridDimensions and read by CreatePage and ConfigureHomePage,
        /// which add two layouts per entry. The list only grows: repeated calls append, duplicates
        /// included.
        /// </summary>
        private readonly List<GridDimension> _gridDimensions = new List<GridDimension>();

        /// <summary>
        /// Writes every group into the page set file at pageSetFilePath in a single transaction.
        /// callback runs once after each message whose button was created, so 3 groups of 4
        /// messages give 12 calls when nothing fails.
        /// </summary>
        public void PopulateMessageBankingPages(string pageSetFilePath, string pageSetName, IEnumerable<MessageGroup> messageGroups, Action callback)
        {
            using (PageSet pageSet = new PageSet(pageSetFilePath, null, null))
            {
                pageSet.Execute(db =>
                {
                    void RunInTransaction()
                    {
                        pageSet.FriendlyName = pageSetName;
                        pageSet.MessageBarVisible = false;
                        pageSet.ToolbarLocation = ToolbarLocation.Off;

                        // The page set's default home page is reused and titled with the friendly
                        // name just set above.
                        var homePage = ConfigureHomePage(pageSet, pageSet.FriendlyName);

                        foreach (var messageGroup in messageGroups)
                        {
                            var tagPage = CreatePage(pageSet, messageGroup.Key);

                            // Within a group, buttons are created in Label order.
                            foreach (var message in messageGroup.Messages.OrderBy(x => x.Label))
                            {
                                try
                                {
                                    // Missing audio is turned into an exception here so that the
                                    // catch below reports it with the message's label and id.
                                    if (message.Audio == null) { throw new NullReferenceException($"{nameof(message.Audio)} is null"); }

                                    CreateTagButton(tagPage, message.Label, message.Transcription, message.Audio.Open());

                                    callback();
                                }
                                catch (Exception ex)
                                {
                                    // Rethrowing ends the whole run, and because the exception
                                    // leaves RunInTransaction, the transaction's changes are
                                    // rolled back.
                                    throw new BundleException(message.Label, message.Id, ex);
                                }
                            }

                            // The group's page is saved before its link is added to the home page.
                            // The home page itself is saved only once, after every group has its
                            // link button.
                            SaveButtonsToPage(tagPage);

                            CreateLinkButton(homePage, messageGroup.Key, tagPage.UniqueId);
                        }

                        SaveButtonsToPage(homePage);
                    }

                    db.RunInTransaction(RunInTransaction);
                });
            }
        }

        /// <summary>
        /// Each tuple is read as (columns, rows). For example, (4, 3) becomes GridDimension(4, 3),
        /// which later yields two layouts on every page.
        /// </summary>
        public void SetGridDimensions(IEnumerable<Tuple<int, int>> dimensions)
        {
            foreach (var dimension in dimensions)
            {
                var (columns, rows) = dimension;

                _gridDimensions.Add(new GridDimension(columns, rows));
            }
        }

        private Page CreatePage(PageSet pageSet, string title)
        {
            // The new grid page is titled with the group key and gets the same mode and background
            // as the home page.
            var page = pageSet.FactoryPage(PageType.Grid, title);

            page.CurrentLayout.Mode = PageSetMode.Edit;

            page.BackgroundColor = new BritezaColor(197, 199, 202);

            // Adds one layout with the PageLayoutSetting flag false and one with it true for each
            // grid size. If no sizes were set, no layouts are added here.
            foreach (var layout in _gridDimensions)
            {
                page.FactoryPageLayout(new PageLayoutSetting(layout, false));
                page.FactoryPageLayout(new PageLayoutSetting(layout, true));
            }

            return page;
        }

        private Page ConfigureHomePage(PageSet pageSet, string title)
        {
            var page = pageSet.DefaultHomePage;
            page.Title = title;

            page.CurrentLayout.Mode = PageSetMode.Edit;

            page.BackgroundColor = new BritezaColor(197, 199, 202);

            foreach (var layout in _gridDimensions)
            {
                page.FactoryPageLayout(new PageLayoutSetting(layout, false));
                page.FactoryPageLayout(new PageLayoutSetting(layout, true));
            }

            return page;
        }

        private static void SaveButtonsToPage(Page page)
        {
            // Snapshot of the page's buttons, each of which is placed into every layout of the
            // page.
            var buttons = page.Buttons.ToList();

            foreach (var pageLayout in page.PageLayouts)
            {
                pageLayout.Mode = PageSetMode.Edit;

                foreach (var button in buttons)
                {
                    // This query runs again for each button, so it reads the layout as it stands
                    // after the previous addition. First throws InvalidOperationException if the
                    // layout has no GhostButton placement.
                    var gp = pageLayout.ElementPlacements.First(ep => ep.Element is GhostButton).GridPosition;
                    pageLayout.FactoryAddButtonOperation(button, gp, GridSpan.Unit, true, "").ExecuteAndInvert();
                }
            }

            page.Save(true);
        }

        private static void CreateTagButton(Page page, string label, string message, Stream stream)
        {
            // The whole audio stream is copied into memory, and its bytes become the button's
            // recording. The transcription becomes the message text, spoken through a DoMessage
            // command.
            var button = page.FactoryButton();

            button.BackgroundColor = BritezaColors.White;
            button.LabelColor = BritezaColors.Black;
            button.Label = label;
            button.CommandSequence.Commands.Add(new DoMessage());
            button.Message = message;

            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                var bytes = ms.ToArray();

                button.MessageRecording = new UserSound(bytes);
                button.UseMessageRecording = true;
            }
        }

        private static void CreateLinkButton(Page page, string label, Guid tagPageId)
        {
            // The button's Link command targets tagPageId, the UniqueId of the group page created
            // just before.
            var button = page.FactoryButton();

            button.BackgroundColor = BritezaColors.White;
            button.LabelColor = BritezaColors.Black;
            button.Label = label;

            var linkCommand = new Link
            {
                LinkedPageId = tagPageId
            };

            button.CommandSequence.Commands.Add(linkCommand);
        }
    }

    /// <summary>
    /// One message in a group. Audio is a zip entry that is opened only when its button is created,
    /// so its archive must stay open until PopulateMessageBankingPages returns.
    /// </summary>
    public class Message
    {
        public string Id { get; set; }
        public string Filename { get; set; }
        public string Label { get; set; }
        public string Transcription { get; set; }
        public ZipArchiveEntry Audio { get; set; }
    }

    /// <summary>
    /// Key serves as both the group page's title and the label of its link button on the home page.
    /// </summary>
    public class MessageGroup
    {
        public MessageGroup(string key)
        {
            Key = key;
            Messages = new List<Message>();
        }

        public string Key { get; set; }
        public List<Message> Messages { get; set; }

        public void AddMessage(string filename, string id, string label, string transcription, ZipArchiveEntry audio)
        {
            var message = new Message
            {
                Filename = filename,
                Id = id,
                Label = label,
                Transcription = transcription,
                Audio = audio
            };

            AddMessage(message);
        }

        public void AddMessage(Message message)
        {
            Messages.Add(message);
        }
    }

    /// <summary>
    /// Identifies the message whose processing failed, and keeps the original exception as
    /// InnerException.
    /// </summary>
    public class BundleException : Exception
    {
        public string Label { get; }
        public string Id { get; }

        public BundleException(string label, string id, Exception innerException) : base("Bundle exception thrown", innerException)
        {
            Label = label;
            Id = id;
        }
    }
}
