/*
 * Builds a sample page set in a SQLite-backed database and measures how fast pages, buttons,
 * images and primary-key lookups load. Run fills a new database inside one transaction with a tree
 * of grid pages holding random symbol buttons, a layout reference page, and fixed toolbar,
 * dashboard and message bar pages; each page is saved after its buttons are placed. The timing
 * methods read back an existing PageSet or two scratch SQLite files and add up elapsed time in
 * Stopwatch instances. The nested command classes are the actions the dashboard buttons run, and
 * each one compares and copies only its own parameters.
 */
using SQLite.Net;
using SQLite.Net.Interop;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SQLite.Net.Attributes;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Holds the population and timing routines together with the command handlers and row types
    /// they use, so all of them resolve their services from CoreIoc.Provider.
    /// </summary>
    public class EntityModelTest
    {
        /// <summary>
        /// Resolved once when the instance is built and then reused for every random button that
        /// PopulatePages creates, across the whole recursion.
        /// </summary>
        private readonly ISymbolService _symbolService = CoreIoc.Provider.Resolve<ISymbolService>();

        /// <summary>
        /// Existence is checked before the PageSet is built over the same path, and population runs
        /// only when the file was absent, so an existing database is opened and left as it is. All
        /// four populate calls share one transaction, so an exception in any of them rolls back the
        /// rows written by the others.
        /// </summary>
        public void Run(string destDbPath, IUser user)
        {
            var hasFile = CoreIoc.Provider.Resolve<IO.IFileStore>().Exists(destDbPath);

            var pageSet_test = new PageSet(destDbPath, null, null);
            if (!hasFile)
            {
                pageSet_test.Execute(db =>
                {
                    db.RunInTransaction(() =>
                    {

                        PopulatePages(pageSet_test.DefaultHomePage, 4);
                        PopulateToolBar(pageSet_test.GetOrCreateToolbarForLanguage(pageSet_test.Language));
                        PopulateDashboard(pageSet_test.Dashboard);
                        PopulateMessageBar(pageSet_test.MessageBar);
                    });
                });
            }
            return;



        }

        private static Random _random = new Random();
        /// <summary>
        /// Picks length characters independently from the 36 upper-case letters and digits using
        /// the shared static generator; a length of 0 gives an empty string.
        /// </summary>
        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[_random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Fills every cell of the page's current grid with a button, then recurses so that the
        /// first maxChildren buttons each link to a new child page populated with maxChildren - 1.
        /// With 4 the home page gets 4 children, each child gets 3, and so on, down to pages at
        /// depth 4 that get none. Because columns form the outer loop, the linked cells run down
        /// column 0 first.
        /// </summary>
        public void PopulatePages(Page page, int maxChildren)
        {
            page.BackgroundColor = new BritezaColor(197, 199, 202);

            var n = 0;

            var pageLayout = page.CurrentLayout;

            for (var col = 0; col < pageLayout.PageLayoutSetting.GridDimension.Columns; col++)            
            {
                for (var row = 0; row < pageLayout.PageLayoutSetting.GridDimension.Rows; row++)
                {
                    // Only the home page reserves its top-right cell, which is row 0 in the last
                    // column, for the layout reference link.
                    if (page == page.PageSet.DefaultHomePage && row == 0)
                    {
                        if (col == pageLayout.PageLayoutSetting.GridDimension.Columns - 1)
                        {

                            var layoutRef = CreateLayoutReferencePage(page.PageSet);

                            var layoutRefButton = page.FactoryButton();
                            layoutRefButton.Label = layoutRef.Title;
                            layoutRefButton.CommandSequence.Commands.Add(new Link { LinkedPageId = layoutRef.UniqueId });
                            pageLayout.FactoryElementPlacement(layoutRefButton, new GridPosition(col, row));

                            // Skips the random button for this cell and leaves n unchanged, so the
                            // reference link does not use up one of the child slots.
                            continue;
                        }
                    }

                    _symbolService.GetRandom(out var symbolImage, out var buttonWord);
                    // Falls back to a random 10-character label whenever the symbol service gives
                    // no word.
                    if (string.IsNullOrEmpty(buttonWord)) { buttonWord = RandomString(10); }

                    var button = page.FactoryButton();
                    button.Label = buttonWord;
                    button.LabelOwnership = ButtonPropertyOwnership.User;
                    button.LabelColor = new BritezaColor(28,29,30);
                    button.BackgroundColor = new BritezaColor(253, 251, 250);
                    button.Image = symbolImage;
                    button.ImageOwnership = ButtonPropertyOwnership.User;
                    pageLayout.FactoryElementPlacement(button, new GridPosition(col, row));                    

                    // n counts the children made on this page only; every button after the first
                    // maxChildren just shows a message.
                    if (n < maxChildren)
                    {
                        var nextPage = page.PageSet.FactoryPage(PageType.Grid);
                        nextPage.Title = button.Label;
                        nextPage.Image = symbolImage;
                        // The child is populated and saved by the recursive call before its link
                        // is added here, so its UniqueId already belongs to a saved page.
                        PopulatePages(nextPage, maxChildren - 1);
                        n++;

                        // Odd rows make visit links. For example, a button in row 1 gets a
                        // DoMessage followed by a Link with IsVisit true, while row 0 or row 2
                        // gets only a plain Link.
                        bool isVisit = (row & 1) != 0;
                        if (isVisit) {
                            button.CommandSequence.Commands.Add(new DoMessage());
                        }
                        button.CommandSequence.Commands.Add(new Link { IsVisit = isVisit, LinkedPageId = nextPage.UniqueId });
                    }
                    else
                    {
                        button.CommandSequence.Commands.Add(new DoMessage());
                    }
                }
            }

            // Saves after all placements. Because the recursion saves each child first,
            // descendants are always written before the page that links to them.
            page.Save(true);

            return;
        }

        /// <summary>
        /// Builds a page that repeats the grid range (4) times vertically. Each button is placed at
        /// row rowMultiplier and labelled with its running cell number, so the page spans four
        /// times the grid's row count.
        /// </summary>
        private static Page CreateLayoutReferencePage(IPageSet pageSet) {
            var layoutRefPage = pageSet.FactoryPage(PageType.Grid);
            layoutRefPage.Title = "Layout Reference";
            var pageLayout = layoutRefPage.CurrentLayout;

            int range = 4;
            // Positions are (column, row), matching how GridPosition is built elsewhere. The check
            // below compares them against the row within each repeat, so column 3 rows 1 and 3 are
            // left empty in all four blocks.
            List<GridPosition> blockedPositions = new List<GridPosition>() { new GridPosition(3,1), new GridPosition(3,3) };
            for (int i = 0; i < range; i++) {
                for (var row = 0; row < pageLayout.PageLayoutSetting.GridDimension.Rows; row++) {
                    for (var col = 0; col < pageLayout.PageLayoutSetting.GridDimension.Columns; col++) {
                        var blocked = false;
                        foreach (var pos in blockedPositions) {
                            if (row == pos.Row && pos.Column == col) {
                                blocked = true;
                                break;
                            }
                        }
                        if (blocked) continue;
                        // Shifts each repeat block below the last one. For example, with 4 rows, i
                        // = 1 and row = 2 give rowMultiplier 6.
                        int rowMultiplier = row + (i * pageLayout.PageLayoutSetting.GridDimension.Rows);
                        var colKey = layoutRefPage.FactoryButton();
                        colKey.LabelColor = new BritezaColor(0, 0, 0, 255);
                        // Numbers the cells row by row across all blocks. For example, with 4
                        // columns, col 1 at rowMultiplier 6 gets the label 25.
                        colKey.Label = $"{col + (rowMultiplier * pageLayout.PageLayoutSetting.GridDimension.Columns)}";
                        // Each 255 is shifted by 0, 8 or 16 bits and the two results are ORed,
                        // giving a value that repeats every 6 rows. rowMultiplier 0 gives 255 |
                        // 255 = 255, 1 gives 255 | 65280 = 65535, 2 gives 65280, and 3 gives 65280
                        // | 16711680 = 16776960. The second argument, 255, is passed through
                        // unchanged.
                        colKey.BackgroundColor = new BritezaColor(255 << ((rowMultiplier >> 1) % 3) * 8 | 255 << (((rowMultiplier + 1) >> 1) % 3) * 8, 255);
                        colKey.CommandSequence.Commands.Add(new DoMessage());
                        pageLayout.FactoryElementPlacement(colKey, new GridPosition(col, rowMultiplier));
                    }
                }
                
            }
            
            layoutRefPage.Save(true);
            return layoutRefPage;
        }

        /// <summary>
        /// images, labels and commands are parallel lists read by the same index, so they must stay
        /// the same length and order, because the loop is bounded by imageList.Count only.
        /// </summary>
        public void PopulateToolBar(Page toolBarPage)
        {
            toolBarPage.BackgroundColor = new BritezaColor(73, 76, 79);

            var pageLayout = toolBarPage.CurrentLayout;

            var irService = CoreIoc.Provider.Resolve<IResourceService>();

            var imageList = new List<IBritezaImage>
            {
                irService.GetImage("Back.emf"),
                irService.GetImage("Dashboard.emf"),
                irService.GetImage("CoreWords_Light.emf"),
                irService.GetImage("Home.emf"),                
            };

            var labels = new List<string>
            {
                "Back",
                "Dashboard",
                "Core Words",
                "Home",
                
            };

            var commands = new List<CommandHandler>
            {
                new GoBack(),
                new OpenDashboard(),
                new DebugCommand("Core Words"),
                new GoHome()                
            };

            for (var col = 0; col < imageList.Count; col++)
            {
                var label = labels[col];
                var image = imageList[col];
                var button = toolBarPage.FactoryButton();
                button.Label = label;
                button.LabelColor = new BritezaColor(253, 251, 250);
                button.BackgroundColor = BritezaColors.Salmon;
                button.Image = image;
                button.CommandSequence.Commands.Add(commands[col]);
                // Uses column 0 and steps the row, which stacks the four toolbar buttons
                // vertically in the order the lists give.
                pageLayout.FactoryElementPlacement(button, new GridPosition(0, col));
            }

            toolBarPage.Save(true);
        }

        /// <summary>
        /// Places 15 buttons row by row, wrapping at the current grid's column count, then adds a
        /// message window on the row after them. Its images, labels and commands are parallel lists
        /// matched by index.
        /// </summary>
        private void PopulateDashboard(Page dashBoardPage)
        {
            dashBoardPage.BackgroundColor = new BritezaColor(197, 199, 202);

            var pageLayout = dashBoardPage.CurrentLayout;

            var symbolService = CoreIoc.Provider.Resolve<ISymbolService>();

            var imageList = new List<IBritezaImage>
            {
                (IBritezaImage)symbolService.GetSymbolImage(627),
                (IBritezaImage)symbolService.GetSymbolImage(643),
                (IBritezaImage)symbolService.GetSymbolImage(662),
                (IBritezaImage)symbolService.GetSymbolImage(611),

                (IBritezaImage)symbolService.GetSymbolImage(8152),
                (IBritezaImage)symbolService.GetSymbolImage(8152),
                (IBritezaImage)symbolService.GetSymbolImage(8152),
                (IBritezaImage)symbolService.GetSymbolImage(8152),
                (IBritezaImage)symbolService.GetSymbolImage(8152),
                (IBritezaImage)symbolService.GetSymbolImage(8152),
                (IBritezaImage)symbolService.GetSymbolImage(8152),

                (IBritezaImage)symbolService.GetSymbolImage(11171),
                (IBritezaImage)symbolService.GetSymbolImage(8196),
                (IBritezaImage)symbolService.GetSymbolImage(1960),
                (IBritezaImage)symbolService.GetSymbolImage(61166),
            
            };

            var labels = new List<string> {
                "Columns++",
                "Columns--",
                "Rows++",
                "Rows--",

                "3 x 3",
                "3 x 4",
                "4 x 3",
                "4 x 4",
                "4 x 5",
                "5 x 5",
                "6 x 6",

                "Collect Garbage",
                "Toggle Navigation Buttons",
                "Toggle Tool Bar",
                "Toggle Message Bar",
            };

            var commands = new List<CommandHandler> {
                new ChangeGridCommand(1,0),
                new ChangeGridCommand(-1,0),
                new ChangeGridCommand(0,1),
                new ChangeGridCommand(0,-1),

                new SetGridCommand(3,3),
                new SetGridCommand(3,4),
                new SetGridCommand(4,3),
                new SetGridCommand(4,4),
                new SetGridCommand(4,5),
                new SetGridCommand(5,5),
                new SetGridCommand(6,6),

                new CollectGarbageCommand(),
                new ToggleNavigationButtonsCommand(),
                new ToggleToolBarCommand(),
                new ToggleMessageBarCommand(),
            };

            int row = 0, col = 0;

            for (var i = 0; i < imageList.Count; i++)
            {
                var label = labels[i];
                var image = imageList[i];
                var button = dashBoardPage.FactoryButton();
                button.Label = label;
                button.LabelColor = new BritezaColor(253, 251, 250);
                button.BackgroundColor = new BritezaColor(228, 146, 112);
                button.Image = image;
                button.CommandSequence.Commands.Add(commands[i]);
                pageLayout.FactoryElementPlacement(button, new GridPosition(col, row));

                // Wraps to the next row once col reaches the column count. For example, with 4
                // columns the 15 buttons fill rows 0 to 3 and end at col 3 in row 3.
                if (++col >= pageLayout.PageLayoutSetting.GridDimension.Columns)
                {
                    col = 0;
                    row++;
                }
            }

            // Always advances one more row. With 4 columns the window therefore lands in row 4.
            // With 5 columns the 15 buttons fill rows 0 to 2 exactly, the wrap has already moved
            // to row 3, and this step leaves row 3 empty and puts the window in row 4.
            row++;
            col = 0;
            var messageWindow = dashBoardPage.FactoryMessageWindow();
            messageWindow.UseSymbols = false;

            pageLayout.FactoryElementPlacement(messageWindow, new GridPosition(col, row));

            dashBoardPage.Save(true);

            return;
        }

        private void PopulateMessageBar(Page messageBarPage)
        {
            var iResourceService = CoreIoc.Provider.Resolve<IResourceService>();

            var pageLayout = messageBarPage.CurrentLayout;
            messageBarPage.BackgroundColor = new BritezaColor(141, 143, 146);
            var imageList = new List<IBritezaImage>
            {
                iResourceService.GetImage("Speak_Light.emf"), 
                iResourceService.GetImage("DeleteWord_Light.emf"),
                iResourceService.GetImage("ClearAll_Light.emf"),
                iResourceService.GetImage("Share_Light.emf"),                
            };

            var labels = new List<string>
            {
                "Speak",
                "Delete",
                "Clear",
                "Share",               
            };

            var commands = new List<CommandHandler>
            {
                new SpeakMessageWindow(),
                new DeleteText(),
                new ClearMessageWindow(),
                new Share(),                
            };

            // Maps each button index to a column in row 0. Speak lands in column 0 and Delete,
            // Clear and Share in columns 4, 5 and 6, which leaves columns 1 to 3 empty.
            var cols = new List<int> { 0, 4, 5, 6, 7 };

            for (var col = 0; col < imageList.Count; col++)
            {
                var label = labels[col];
                var image = imageList[col];
                var button = messageBarPage.FactoryButton();
                button.Label = label;
                button.LabelColor = new BritezaColor(253, 251, 250);
                button.BackgroundColor = new BritezaColor(72, 72, 72);
                button.Image = image;
                button.CommandSequence.Commands.Add(commands[col]);
                pageLayout.FactoryElementPlacement(button, new GridPosition(cols[col], 0));
            }

            messageBarPage.Save(true);
        }

        /// <summary>
        /// Loads every page row in the database and times only the reads of button.Image.Data.
        /// Start and Stop resume the same Stopwatch each time, so the watch holds the total across
        /// all buttons, with nBytes and count as the matching totals.
        /// </summary>
        public void TimeImageLookupTest(PageSet pageSet)
        {
            var count = 0;
            var nBytes = 0L;
            var watch = new Stopwatch();

            pageSet.Execute(db =>
            {
                var pageIds = db.Table<Page>();
                foreach (var pageId in pageIds)
                {
                    var page = pageSet.LoadPage(pageId.UniqueId, false);
                    foreach (var button in page.Buttons)
                    {                        
                        watch.Start();
                        var data = button.Image.Data;
                        watch.Stop();
                        nBytes += data.Length;
                        count++;
                    }
                }
            });
        }

        /// <summary>
        /// Times each stage of loading one page as a separate step in this order. Each later lambda
        /// captures page, so the load step must run first, or the others would act on null.
        /// </summary>
        public static void TimePageLoadTest(PageSet pageSet, Guid uniquePageId)
        {
            Page page = null;

            TimeIt(() => { page = pageSet.LoadPage(uniquePageId, false); }, $"Load Page");            

            TimeIt(() => { var buttons = page.Buttons; }, $"Load Buttons");

            TimeIt(() => { var pageLayouts = page.PageLayouts; }, $"Load PageLayouts");

            TimeIt(() => { var buttonPlacements = page.PageLayouts.First().ElementPlacements; }, $"Load ElementPlacements");

            TimeIt(() => { foreach (var button in page.Buttons)
                    {
                        var commands = button.CommandSequence.Commands;
                    }}, 
                    $"Load Button Commands");

            TimeIt(() => { foreach (var button in page.Buttons) {
                    var data = button.Image.Data;
                } }, $"Load Button Images");
            // Any exception while resolving the renderer or rendering is caught here, so a failure
            // in this last step does not escape the method.
            try {
                var renderer = CoreIoc.Provider.Resolve<IVgRender>();
                TimeIt(() => {
                    foreach (var button in page.Buttons) {
                        renderer.RenderPixels(button.Image.Data, 100, 100, 400, true);
                    }
                }, "Render Images");
            } catch (Exception) {
            }


    }

    /// <summary>
    /// Measures one call of f with its own Stopwatch. An exception from f leaves the method before
    /// Stop runs.
    /// </summary>
    public static void TimeIt(Action f, string message = "")
        {
            var watch = Stopwatch.StartNew();
            f();
            watch.Stop();
        }

        /// <summary>
        /// Copies the string's UTF-16 code units as raw memory, two bytes per char in the machine's
        /// byte order, with no encoding object or byte-order mark. For example, "12" becomes 4
        /// bytes.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static string ByteArrayToHexString(byte[] ba)
        {
            // Writes each byte as two lower-case hex digits. For example, 10 becomes "0a", so a
            // 20-byte hash gives 40 characters and an empty array gives an empty string.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Hashes the decimal text of i with SHA-1 and returns 40 hex characters. The result
        /// depends only on i, which is why the lookup test can rebuild any stored key from its
        /// number.
        /// </summary>
        public static string IntToHashString(int i)
        {
            string input = $"{i}";
            using (var sha1 = SHA1.Create()) {
                var hash = sha1.ComputeHash(GetBytes(input));
                return ByteArrayToHexString(hash);
            }
        }

        [RuntimeCommand]
        public class ToggleNavigationButtonsCommand : CommandHandler<IPageSet>
        {
            public override bool ParticipatesInVisitMode => true;

            public override bool ExtendsVisitMode => false;

            public override void Execute(IPageSet pageSet)
            {
                pageSet.User.Settings.UseButtonNavigation = !pageSet.User.Settings.UseButtonNavigation;
            }

            public override bool Equals(CommandHandler other)
            {
                return other is ToggleNavigationButtonsCommand;
            }

            public override void DeepCopyParameters(CommandHandler dstCommandHandler)
            {
            }
        }

        [RuntimeCommand]
        public class CollectGarbageCommand : CommandHandlerGeneric
        {
            public override bool ParticipatesInVisitMode => true;

            public override bool ExtendsVisitMode => false;

            public override void Execute()
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            public override bool Equals(CommandHandler other)
            {
                return other is CollectGarbageCommand;
            }

            public override void DeepCopyParameters(CommandHandler dstCommandHandler)
            {
            }
        }



        [RuntimeCommand]
        public class ToggleToolBarCommand : CommandHandler<IPageSet>
        {
            public override bool ParticipatesInVisitMode => true;

            public override bool ExtendsVisitMode => false;

            public override void Execute(IPageSet pageSet)
            {
                // Any value other than Left, not only Right, switches to Left.
                pageSet.ToolbarLocation = pageSet.ToolbarLocation == ToolbarLocation.Left
                    ? ToolbarLocation.Right
                    : ToolbarLocation.Left;
            }

            public override bool Equals(CommandHandler other)
            {
                return other is ToggleToolBarCommand;
            }

            public override void DeepCopyParameters(CommandHandler dstCommandHandler)
            {
            }
        }

        [RuntimeCommand]
        public class ToggleMessageBarCommand : CommandHandler<IPageSet>
        {
            public override bool ParticipatesInVisitMode => true;

            public override bool ExtendsVisitMode => false;

            public override void Execute(IPageSet pageSet)
            {
                pageSet.MessageBarVisible = !pageSet.MessageBarVisible;
            }

            public override bool Equals(CommandHandler other)
            {
                return other is ToggleMessageBarCommand;
            }

            public override void DeepCopyParameters(CommandHandler dstCommandHandler)
            {
            }
        }


        [RuntimeCommand]
        public class ChangeGridCommand : CommandHandler<IPageSet>
        {
            private int _deltaCols;
            private int _deltaRows;
            public ChangeGridCommand()
            {
            }

            public ChangeGridCommand(int deltaCols, int deltaRows)
            {
                DeltaCols = deltaCols;
                DeltaRows = deltaRows;
            }

            public int DeltaCols
            {
                get => _deltaCols;
                set
                {
                    // Returns before assigning when the value is unchanged, so OnPropertyChanged
                    // is raised only for a real change; the same guard is used in DeltaRows.
                    if (_deltaCols == value) return;
                    _deltaCols = value;
                    OnPropertyChanged(nameof(DeltaCols));
                }
            }

            public int DeltaRows
            {
                get => _deltaRows;
                set
                {
                    if (_deltaRows == value) return;
                    _deltaRows = value;
                    OnPropertyChanged(nameof(DeltaRows));
                }
            }

            public override bool ParticipatesInVisitMode => true;

            public override bool ExtendsVisitMode => false;

            public override void Execute(IPageSet pageSet)
            {
                var gridDimension = pageSet.GridDimension;
                var columns = gridDimension.Columns;
                var rows = gridDimension.Rows;

                columns += DeltaCols;
                rows += DeltaRows;

                // Each dimension is kept at 1 or more and has no upper bound. For example, (-1, 0)
                // on a 3 x 3 grid gives 2 x 3, and on a 1 x 3 grid it stays 1 x 3.
                columns = columns < 1 ? 1 : columns;
                rows = rows < 1 ? 1 : rows;

                pageSet.GridDimension = new GridDimension(columns, rows);
            }

            public override bool Equals(CommandHandler other)
            {
                // Two instances are equal only when both are ChangeGridCommand and both deltas
                // match.
                if (!(other is ChangeGridCommand command)) return false;
                return DeltaCols == command.DeltaCols && DeltaRows == command.DeltaRows;
            }

            public override void DeepCopyParameters(CommandHandler dstCommandHandler)
            {
                // A target of any other type is left untouched and no error is raised.
                if (!(dstCommandHandler is ChangeGridCommand command)) return;
                command.DeltaCols = DeltaCols;
                command.DeltaRows = DeltaRows;
            }
        }

        [RuntimeCommand]
        public class SetGridCommand : CommandHandler<IPageSet>
        {
            private int _columns;
            private int _rows;

            public SetGridCommand(int cols, int rows)
            {
                Columns = cols;
                Rows = rows;
            }

            public SetGridCommand()
            {
            }

            public int Columns
            {
                get => _columns;
                set
                {
                    if (_columns == value) return;
                    _columns = value;
                    OnPropertyChanged(nameof(Columns));
                }
            }

            public int Rows
            {
                get => _rows;
                set
                {
                    if (_rows == value) return;
                    _rows = value;
                    OnPropertyChanged(nameof(Rows));
                }
            }

            public override bool ParticipatesInVisitMode => true;

            public override bool ExtendsVisitMode => false;

            public override void Execute(IPageSet pageSet)
            {
                pageSet.GridDimension = new GridDimension(Columns,Rows);
            }

            public override bool Equals(CommandHandler other)
            {
                // Equal only to another SetGridCommand with the same Columns and Rows.
                if (!(other is SetGridCommand command)) return false;
                return Columns == command.Columns && Rows == command.Rows;
            }

            public override void DeepCopyParameters(CommandHandler dstCommandHandler)
            {
                // Copies only onto a SetGridCommand, and returns without changes for any other
                // type.
                if (!(dstCommandHandler is SetGridCommand command)) return;
                command.Columns = Columns;
                command.Rows = Rows;
            }
        }

        /// <summary>
        /// Row keyed by an auto-incremented integer. On an empty table the keys start at 1, so row
        /// k holds the hash of k, matching HashLookupTestData.
        /// </summary>
        public class IdLookupTestData
        {
            [PrimaryKey][AutoIncrement]
            public int Id { get; set; }
            public string HashString { get; set; }
        }

        /// <summary>
        /// Same data as IdLookupTestData, but keyed by the 40-character hash string, so lookups
        /// here compare string keys rather than integers.
        /// </summary>
        public class HashLookupTestData
        {
            public int Id { get; set; }
            [PrimaryKey]
            public string HashString { get; set; }
        }

        /// <summary>
        /// Compares the cost of a primary-key Get by integer against a Get by hash string, each run
        /// 100000 times on its own database in the user data directory. Each file is created and
        /// filled in one transaction only when it does not exist yet, so later runs reuse the
        /// stored rows.
        /// </summary>
        public void PrimaryKeyLookupTest()
        {
            var fileStore = CoreIoc.Provider.Resolve<IO.IFileStore>();
            var sqLitePlatform = CoreIoc.Provider.Resolve<ISQLitePlatform>();
            
            var idFilePath = Path.Combine(CoreIoc.Provider.Resolve<IAppPaths>().UserDataDir, "IdLookupTest.db3");
            var hasIdFile = fileStore.Exists(idFilePath);
            using (var iddb = new SQLiteConnection(sqLitePlatform, idFilePath)) {
                
                if (!hasIdFile) {
                    iddb.CreateTable<IdLookupTestData>();
                    iddb.RunInTransaction(() => {
                        for (var i = 0; i < 100000; ++i) {
                            iddb.Insert(new IdLookupTestData { HashString = IntToHashString(i + 1) });
                        }
                    });
                }


                var hashFilePath = Path.Combine(CoreIoc.Provider.Resolve<IAppPaths>().UserDataDir, "HashLookupTest.db3");

                var hasHashFile = fileStore.Exists(hashFilePath);
                // The hash connection is opened inside the id connection's using block, so both
                // stay open for the timing loops and are disposed in reverse order.
                using (var hashdb = new SQLiteConnection(sqLitePlatform, hashFilePath)) {
                    
                    if (!hasHashFile) {
                        hashdb.CreateTable<HashLookupTestData>();
                        hashdb.RunInTransaction(() => {
                            for (var i = 0; i < 100000; ++i) {
                                hashdb.Insert(new HashLookupTestData { Id = i+1, HashString = IntToHashString(i + 1) });
                            }
                        });
                    }

                    var rand = new Random();
                    var watch = new Stopwatch();
                    for (var i = 0; i < 100000; ++i) {
                        // Draws keys in the range 1 to 100000, which is exactly the range both
                        // tables were filled with.
                        var id = rand.Next() % 100000 + 1;
                        watch.Start();
                        var result = iddb.Get<IdLookupTestData>(id);
                        watch.Stop();
                    }
                    var watch2 = new Stopwatch();
                    for (var i = 0; i < 100000; ++i) {
                        // The hash is computed before Start, so watch2 covers only the Get and,
                        // like watch, adds up time over all iterations.
                        var hash = IntToHashString(rand.Next() % 100000 + 1);
                        watch2.Start();
                        var result = hashdb.Get<HashLookupTestData>(hash);
                        watch2.Stop();
                    }
                }
            }
        }
    }


}
