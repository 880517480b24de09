/*
 * Runs whole user jobs on Snap.Core: each test asks the shared fixture for a fresh current user
 * whose page set is open on its home page, adds buttons with SnapCoreFixture.AddButton, then acts
 * as the program would, by pressing buttons, injecting keys through the keyboard service, or
 * calling services resolved from CoreIoc.Provider. Being in the xUnit collection keeps these tests
 * from running in parallel with the others that share the fixture. Predictions, downloads and
 * speech finish on background threads, so several assertions wait with SpinWait, polling loops or
 * awaited tasks, each capped at about 10 s or less. The private classes at the end stand in for a
 * device picker and a settings store.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Access;
using Briteza.AccessIt;
using Briteza.DataStructures;
using Briteza.Sas;
using Briteza.Tts;
using Briteza.Tts.TheVoiceKeeper;
using Snap.Core;
using Snap.Core.Atlas;
using Snap.Core.Atlas.Models;
using Snap.Core.Commands;
using Snap.Core.Commands.MessageWindow;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Tts;
using Program.Tests.Tts;
using Xunit;

namespace Program.Tests.SnapCore
{
    /// <summary>
    /// One test per job a user does with Snap.Core, on a user made and opened as the program makes
    /// and opens one.
    /// </summary>
    [Collection(SnapCoreCollection.Name)]
    public class JobTests
    {
        /// <summary>
        /// Shared across the collection; it makes users, owns the temporary Root folder and keeps
        /// the speeds the voice engine was asked for.
        /// </summary>
        private readonly SnapCoreFixture _fixture;

        public JobTests(SnapCoreFixture fixture) => _fixture = fixture;

        [Fact]
        public void PressingALinkButtonOnTheHomePageOpensTheLinkedPage()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            var food = pageSet.FactoryPage(PageType.Grid, "Food");
            var link = SnapCoreFixture.AddButton(pageSet, home, "Food", 0, new Link { LinkedPageId = food.UniqueId });

            // Runs the button's actions as a tap would; the Link action makes the navigator switch
            // to the page with the matching UniqueId.
            link.PerformButtonActions();

            Assert.Equal(food.UniqueId, pageSet.Navigator.CurrentPage.UniqueId);
        }

        [Fact]
        public void TwoButtonsWordsGoToTheMessageWindowAndSpeakingItAsksForTheSpeakingLicence()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            var i = SnapCoreFixture.AddButton(pageSet, home, "I", 0, new DoMessage());
            var want = SnapCoreFixture.AddButton(pageSet, home, "want", 1, new DoMessage());
            var speak = SnapCoreFixture.AddButton(pageSet, home, "Speak", 2, new SpeakMessageWindow());
            var refused = new List<SnapProduct>();
            // Each attempt to use a product the new user lacks is added here, so the list shows
            // which actions asked for speaking.
            CoreIoc.Provider.Resolve<ISnapProductManager>().DisabledSnapProductTried += refused.Add;

            i.PerformButtonActions();
            want.PerformButtonActions();
            speak.PerformButtonActions();

            // A new user's words are spoken as they go in, then the message.
            Assert.Equal("I want", pageSet.MessageWindow.Text);
            // Three entries: one for each of the two word presses and one for the Speak press,
            // while the words still reach the message window.
            Assert.Equal(new[] { SnapProduct.Speaking, SnapProduct.Speaking, SnapProduct.Speaking }, refused);
        }

        [Fact]
        public void AButtonsWordGoesIntoTheMessageWindowWithItsRecordingToBeSpoken()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var hello = SnapCoreFixture.AddButton(pageSet, pageSet.Navigator.CurrentPage, "hello", 0, new DoMessage());
            hello.MessageRecording = new UserSound(new byte[] { 1, 2 });
            // With UseMessageRecording set, the word put in the message window carries this
            // recording as its audio attachment.
            hello.UseMessageRecording = true;
            var refused = new List<SnapProduct>();
            CoreIoc.Provider.Resolve<ISnapProductManager>().DisabledSnapProductTried += refused.Add;

            hello.PerformButtonActions();

            // Single throws unless the window holds exactly one SymbolToken with exactly one word
            // in it.
            var word = pageSet.MessageWindow.SymbolTokens.OfType<SymbolToken>().Single().Single();
            Assert.Same(hello.MessageRecording, word.GetAudioAttachment().Value);
            // One press speaks one word, so speaking is asked for once.
            Assert.Equal(new[] { SnapProduct.Speaking }, refused);
        }

        [Fact]
        public void BackspaceInTheMessageWindowIsUndoneByTheUndoButton()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var undo = SnapCoreFixture.AddButton(pageSet, pageSet.Navigator.CurrentPage, "Undo", 0, new UndoMessageWindow());
            pageSet.MessageWindow.InsertText("Red kite", false);

            // The key goes through the keyboard service as a real press, and the Undo button must
            // bring back the removed "e".
            CoreIoc.Provider.Resolve<IKeyboardService>().KeyDown(new InjectedKey { Key = KeyCode.Backspace });
            Assert.Equal("Red kit", pageSet.MessageWindow.Text);
            undo.PerformButtonActions();

            Assert.Equal("Red kite", pageSet.MessageWindow.Text);
        }

        [Fact]
        public async Task ATheVoiceKeeperVoiceInItsFolderIsListedNeedsItsLicenceAndSpeaksToTheEnd()
        {
            // The voice is made on disk under Root: a folder per voice holding a JSON file with
            // its name, locale and gender, and a data file.
            var folder = Path.Combine(_fixture.Root, "Voices", "TheVoiceKeeper", "Anna");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "anna.json"), "{ \"name\": \"Anna\", \"locale\": \"en-US\", \"gender\": \"Female\" }");
            File.WriteAllBytes(Path.Combine(folder, "anna.dat"), new byte[] { 0 });
            var sas = CoreIoc.Provider.Resolve<ISnapSas>();

            // Listed with the JSON's name and locale when the flag is false, and left out when it
            // is true.
            Assert.Contains(await sas.GetInstalledVoicesAsync(false), voice => voice.DisplayName == "Anna" && voice.Language == "en-US");
            Assert.DoesNotContain(await sas.GetInstalledVoicesAsync(true), voice => voice.DisplayName == "Anna");

            // Behind the licence check, the speech audio service speaks with it: each item ends, so the next one plays.
            var anna = (await sas.GetInstalledVoicesAsync(false)).Single(voice => voice.DisplayName == "Anna");
            // Concurrent because the playback-ended callbacks come from other threads.
            var ended = new ConcurrentQueue<string>();
            // Two items are queued back to back; "two" can end only after "one" has ended and let
            // it play, so the order of entries checks both.
            foreach (var text in new[] { "one", "two" })
                ((SnapSas)sas).Sas.Play(state => new PlaybackContext
                {
                    Token = new SpeechToken { Speakable = new SpeakableText(text, "en-US", null).ToSasSpeakable(), Voice = anna.ToSasVoiceInfo() },
                    PlaybackDelegate = (trigger, tag) => { if (trigger == PlaybackTrigger.PlaybackEnded) ended.Enqueue(text); },
                });
            // Polls every 100 ms up to 50 times, about 5 s, stopping as soon as both ends have
            // arrived.
            for (var tries = 0; tries < 50 && ended.Count < 2; tries++)
                await Task.Delay(100);
            Assert.Equal(new[] { "one", "two" }, ended);

            // Set a little slower than neutral, it asks its SDK for a speed a little below neutral.
            var engine = CoreIoc.Provider.Resolve<ITheVoiceKeeperEngine>();
            // A voice made straight from the engine, so its Rate can be set; using disposes it
            // when the test ends.
            using var voice = engine.FactoryVoice((await engine.GetVoicesAsync(CancellationToken.None)).Single(info => info.DisplayName == "Anna"));
            // Rate -0.1 is a little under neutral; the single speed the fixture saw must then lie
            // in 0.9 to 0.99, just under 1.
            voice.Rate = -0.1f;
            var recorder = new SpeechRecorder();
            voice.Speak(new SpeakableText("three", "en-US", null), new FakeTtsAudioStreamer(), recorder.OnSpeech, null);
            // Waits for the speech to end, so the speed has been requested before it is read.
            await recorder.WaitForEndAsync();
            Assert.InRange(_fixture.TheVoiceKeeperSpeeds.Single(), 0.9f, 0.99f);
        }

        [Fact]
        public void SearchingForAWordFindsTheButtonAndThePathToIt()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            var food = pageSet.FactoryPage(PageType.Grid, "Food");
            var link = SnapCoreFixture.AddButton(pageSet, home, "Food", 0, new Link { LinkedPageId = food.UniqueId });
            var apple = SnapCoreFixture.AddButton(pageSet, food, "apple", 0, new DoMessage());

            // The only path is home, then the Food link, then apple: the target is the apple
            // button and the first highlighted button is the link.
            var result = pageSet.SearchEngine.ShortestButtonPathsByLabel(new() { home.Id }, "apple", false, false).Single();

            Assert.Equal(apple.Id, result.TargetButtonId);
            Assert.Equal(link.Id, result.Highlights.GetButtonIdAt(0));
        }

        [Fact]
        public void AnEditedButtonLabelIsThereWhenThePageSetIsOpenedAgain()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            var button = SnapCoreFixture.AddButton(pageSet, home, "hello", 0, new DoMessage());

            // The reopened page set below reads the file, so the label change added as an edit
            // operation must already be on disk.
            pageSet.Editor.EditingContext.AddOperation(button.FactoryChangeLabelOperation("goodbye", null), home);

            // A second PageSet on the same file, apart from the one still open.
            using var reopened = new PageSet(pageSet.FilePath);
            Assert.Equal("goodbye", reopened.LoadPage(home.UniqueId, false).Buttons.Single().Label);
        }

        [Fact]
        public void AnExportedPageSetImportsWithItsButtons()
        {
            var user = _fixture.NewCurrentUser();
            var pageSet = user.PageSet;
            SnapCoreFixture.AddButton(pageSet, pageSet.Navigator.CurrentPage, "hello", 0, new DoMessage());
            // A random name with the page set extension under Root, so tests do not write to the
            // same file.
            var exported = Path.Combine(_fixture.Root, Path.GetRandomFileName() + LocalUserService.PageSetFileExtension);

            Exception failure = null;
            // The callback's error argument is kept in failure, which must stay null for a good
            // export.
            CoreIoc.Provider.Resolve<IPackageImportExportService>().ExportPageSetToStream(pageSet.GetDescriptor(), "Shared", "",
                false, () => File.Create(exported), CancellationToken.None,
                new ConcreteProgressOperationCallback(1, null, (_, error) => failure = error));
            Assert.Null(failure);
            // Installed under the name "Imported"; the installed file is then opened as a new
            // PageSet to check the button came through.
            var imported = user.InstallPageSet(new LocalPageSetDescriptor(exported), "Imported", false, true);

            using var opened = new PageSet(imported.FilePath);
            Assert.Equal("Imported", imported.FriendlyName);
            Assert.Equal("hello", opened.ActiveHomePage.Buttons.Single().Label);
        }

        [Fact]
        public void ASyncChangeSetGivesTheDayEachPageWasChanged()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            SnapCoreFixture.AddButton(pageSet, pageSet.Navigator.CurrentPage, "hello", 0, new DoMessage());
            var path = Path.Combine(_fixture.Root, Path.GetRandomFileName() + ".scs");

            // As a sync push makes the change set, and as the sync history reads it.
            PageSet.ChangeSet.Factory(path, pageSet, pageSet.GetSyncableItemTokens(), default, pageSet.SyncValue, pageSet.FriendlyName, "", "");
            // Reads the written change set back, as the sync history does.
            using var changeSet = PageSet.ChangeSet.Open(path);
            var metadata = changeSet.GetFormattedMetadata();

            // Takes the line after "Description: Home Page"; it must read "Modified On: " and a
            // date, which must fall within a day of now either side, so the exact time of day and
            // zone do not matter.
            var modified = metadata.Split("Description: Home Page\n")[1].Split('\n')[0];
            Assert.StartsWith("Modified On: ", modified);
            Assert.InRange(DateTime.Parse(modified.Substring("Modified On: ".Length)), DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
        }

        [Fact]
        public void AButtonSelectedInTheEditorStaysSelectedWhenAnotherButtonIsAdded()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            pageSet.Mode = PageSetMode.Edit;
            var hello = SnapCoreFixture.AddButton(pageSet, home, "hello", 0, new DoMessage());
            // Selection works on the layout placement that references the button, so the placement
            // pointing at hello is found first.
            var placement = home.CurrentLayout.ElementPlacements.Single(ep => (ep.Element as ElementReference)?.Element == hello);
            pageSet.Editor.Select(placement);

            SnapCoreFixture.AddButton(pageSet, home, "goodbye", 1, new DoMessage());

            // After goodbye is added at index 1, the selection must still be that one placement
            // instance and nothing else.
            Assert.Equal(new ISelectable[] { placement }, pageSet.Editor.Selection);
        }

        [Fact]
        public void AnExportCancelledBeforeItIsWrittenLeavesNoCopySoTheSameExportThenWorks()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var name = "Cancelled " + Path.GetRandomFileName();
            var export = CoreIoc.Provider.Resolve<IPackageImportExportService>();
            var exported = Path.Combine(_fixture.Root, Path.GetRandomFileName() + LocalUserService.PageSetFileExtension);

            // A token cancelled before the call; this export's outcome is not checked, only that
            // the same export run again succeeds.
            export.ExportPageSetToStream(pageSet.GetDescriptor(), name, "", false, () => File.Create(exported),
                new CancellationToken(true), new ConcreteProgressOperationCallback(1, null, (_, _) => { }));
            Exception failure = null;
            export.ExportPageSetToStream(pageSet.GetDescriptor(), name, "", false, () => File.Create(exported),
                CancellationToken.None, new ConcreteProgressOperationCallback(1, null, (_, error) => failure = error));

            Assert.Null(failure);
            // A non-empty file shows the second export wrote the page set despite the cancelled
            // attempt.
            Assert.True(new FileInfo(exported).Length > 0);
        }

        [Fact]
        public void UsageCountsTurnedOnAfterPressesShowThePressesOfAnEarlierSessionToo()
        {
            var user = _fixture.NewCurrentUser();
            // Tracking is on, but the counts are shown only after both presses.
            user.Settings.TrackButtonUsage = true;
            var descriptor = user.PageSet.GetDescriptor();
            var hello = SnapCoreFixture.AddButton(user.PageSet, user.PageSet.Navigator.CurrentPage, "hello", 0, new DoMessage());
            user.PageSet.TrackButtonActivation(hello, AccessMethodType.Touch);

            // The next session opens the page set again, and the button is pressed while counts are hidden.
            Assert.True(user.CloseCurrentPageSet());
            Assert.True(user.SetCurrentPageSet(descriptor));
            hello = user.PageSet.Navigator.CurrentPage.Buttons.Single();
            user.PageSet.TrackButtonActivation(hello, AccessMethodType.Touch);
            user.Settings.ShowButtonUsageCounts = true;

            // Both presses, one per session, must be in the count once it is shown: 2.
            Assert.Equal(2, hello.CachedUsageCount.Count);
        }

        [Fact]
        public void TypedLettersArePredictedFromTheLanguagesWordsAndAWordWrittenBeforeComesFirst()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            pageSet.Mode = PageSetMode.Edit;
            var predictor = SnapCoreFixture.AddButton(pageSet, home, "", 0, new DoMessage());
            // Each button is changed by an edit operation in Edit mode: this one to a predictor,
            // the next to a grammar button labelled "go", the third to an inflector.
            pageSet.Editor.EditingContext.AddOperation(predictor.FactoryChangeButtonContentTypeOperation(ButtonContentType.Predictor, null), home);
            var go = SnapCoreFixture.AddButton(pageSet, home, "go", 1, new DoMessage());
            pageSet.Editor.EditingContext.AddOperation(go.FactoryChangeButtonContentTypeOperation(ButtonContentType.Grammar, null), home);
            var plural = SnapCoreFixture.AddButton(pageSet, home, "", 2, new DoMessage());
            pageSet.Editor.EditingContext.AddOperation(plural.FactoryChangeButtonContentTypeOperation(ButtonContentType.Inflector, null), home);
            ((Button.InflectorButtonHandler)plural.ContentTypeHandler).Inflector = pageSet.LanguageModel.InflectorCollection.SelectMany(g => g).Single(i => i.Name == "NOUN:PLU");
            pageSet.Mode = PageSetMode.Use;
            var messageWindow = pageSet.MessageWindow;

            // The English model's most frequent word starting "ki" (a sentence starts with a capital).
            Assert.Equal("Kick", PredictionForTyping(pageSet, predictor, "ki", "Kick"));

            // A spoken message goes to the user's model (as Speak hands it on), and its word then comes first.
            messageWindow.Clear();
            // Typed and spoken with InsertText; OnUtterance hands the message on as Speak does, so
            // "Kiwis" then comes before "Kick" for "ki".
            messageWindow.InsertText("kiwis are green", false);
            messageWindow.OnUtterance(new Utterance(messageWindow.Text, UtteranceType.SpeakMessageWindow));
            Assert.Equal("Kiwis", PredictionForTyping(pageSet, predictor, "ki", "Kiwis"));

            // A tap on the predictor completes the typed letters (undo brings them back).
            Assert.Equal("Her", PredictionForTyping(pageSet, predictor, "he", "Her"));
            // The tap turns the typed "He" into "Her"; Undo must bring "He" back.
            predictor.PerformButtonActions();
            Assert.Equal("Her", messageWindow.Text);
            messageWindow.Undo();
            Assert.Equal("He", messageWindow.Text);

            // With the caret moved back to the start of the last word, the predictor offers the next word and puts it before that word.
            messageWindow.Clear();
            // One character at a time, as keyboard buttons type; the first letter is capitalised,
            // giving "He is".
            messageWindow.InsertCharacters("he is".Select(c => c.ToString()), pageSet.LanguageModel, false, false);
            // Ctrl+Left moves the caret to the start of "is"; the predictor's label is worked out
            // in the background, so the wait below allows up to 10 s.
            CoreIoc.Provider.Resolve<IKeyboardService>().KeyDown(new InjectedKey { Key = KeyCode.Left, Modifiers = KeyModifier.Control });
            Assert.True(SpinWait.SpinUntil(() => predictor.CurrentLabel != "", TimeSpan.FromSeconds(10)));
            var next = predictor.CurrentLabel;
            predictor.PerformButtonActions();
            // If the label were "really", the text would become "He really is".
            Assert.Equal($"He {next} is", messageWindow.Text);

            // With the caret put inside a word (as a tap in the text does), the predictor completes the letters before the caret and replaces that word,
            // before the punctuation after it and with the spaces typed before and after it kept.
            foreach (var (typed, caret, letters, replaced) in new[] { ("oh hello, ", 6, "hel", "Oh {0}, "), ("hello ", 3, "Hel", "{0} "), ("oh  hello, ", 7, "hel", "Oh  {0}, ") })
            {
                messageWindow.Clear();
                foreach (var character in typed.Select(c => c.ToString()))
                {
                    // Spaces go in as Space key presses through the keyboard service and letters
                    // through InsertCharacters, as typing arrives.
                    if (character == " ")
                    {
                        CoreIoc.Provider.Resolve<IKeyboardService>().KeyDown(new InjectedKey { Key = KeyCode.Space });
                    }
                    else
                    {
                        messageWindow.InsertCharacters(new[] { character }, pageSet.LanguageModel, false, false);
                    }
                }
                var text = messageWindow.Text;
                // In "Oh hello, " caret 6 sits after "hel" (O0 h1 space2 h3 e4 l5), so "hel" are
                // the letters to complete.
                messageWindow.SetCaretPosition(caret);
                // The label must start with those letters and not be in the text already, so the
                // old label or "hello" itself does not end the wait; a completion "help" would
                // give "Oh help, ".
                Assert.True(SpinWait.SpinUntil(() => predictor.CurrentLabel.StartsWith(letters) && !text.Contains(predictor.CurrentLabel), TimeSpan.FromSeconds(10)));
                var completion = predictor.CurrentLabel;
                predictor.PerformButtonActions();
                Assert.Equal(string.Format(replaced, completion), messageWindow.Text);
                messageWindow.Undo();
                Assert.Equal(text, messageWindow.Text);
            }

            // The last word selected backwards (as Shift+Left does) is replaced as one selected forwards is.
            messageWindow.Clear();
            messageWindow.InsertCharacters("hello world".Select(c => c.ToString()), pageSet.LanguageModel, false, false);
            // Location 11 with length -5 selects "world" backwards from the end of the
            // 11-character "hello world".
            messageWindow.SetCaretPosition(new BritezaRange<int>(11, -5));
            Assert.True(SpinWait.SpinUntil(() => predictor.CurrentLabel != "", TimeSpan.FromSeconds(10)));
            var replacement = predictor.CurrentLabel;
            predictor.PerformButtonActions();
            Assert.Equal($"Hello {replacement}", messageWindow.Text);
            messageWindow.Undo();
            Assert.Equal("Hello world", messageWindow.Text);

            // After a typed space the grammar button inflects to the typed word, and the inflector button is enabled for it.
            foreach (var (typed, button, message) in new[] { ("she", go, "She goes"), ("dog", plural, "Dogs ") })
            {
                messageWindow.Clear();
                messageWindow.InsertCharacters(typed.Select(c => c.ToString()), pageSet.LanguageModel, false, false);
                CoreIoc.Provider.Resolve<IKeyboardService>().KeyDown(new InjectedKey { Key = KeyCode.Space });
                // Once the word and a space are typed, the button must be enabled for the press to
                // act.
                Assert.False(button.Disabled);
                button.PerformButtonActions();
                // The grammar case ends with no space after "goes"; the inflector case keeps the
                // typed space after "Dogs".
                Assert.Equal(message, messageWindow.Text);
            }

            // With the caret at a word's start (as a tap in the text puts it) the inflector inflects the word before it, in its place.
            messageWindow.Clear();
            messageWindow.InsertCharacters("dog cat".Select(c => c.ToString()), pageSet.LanguageModel, false, false);
            // Caret 4 is the start of "cat" in "Dog cat"; the inflector changes the word before
            // it, giving "Dogs cat".
            messageWindow.SetCaretPosition(4);
            plural.PerformButtonActions();
            Assert.Equal("Dogs cat", messageWindow.Text);

            // The grammar button tapped inside a word whose new form ends where the caret stood leaves the caret after the new word.
            messageWindow.Clear();
            messageWindow.InsertCharacters("they said".Select(c => c.ToString()), pageSet.LanguageModel, false, false);
            // Caret 7 is inside "said" ("They " is 0 to 4, s5 a6 i7); after "They", "go" stays
            // "go", ending at 7, so the "i" typed next lands right after it.
            messageWindow.SetCaretPosition(7);
            go.PerformButtonActions();
            messageWindow.InsertCharacters(new[] { "i" }, pageSet.LanguageModel, false, false);
            Assert.Equal("They goi", messageWindow.Text);
        }

        [Fact]
        public void AnAccessTimeButtonSetsTheGazeDwellTimeAndItIsSaved()
        {
            var user = _fixture.NewCurrentUser();
            user.Settings.AccessMethodType = AccessMethodType.GazeSelection;
            var button = SnapCoreFixture.AddButton(user.PageSet, user.PageSet.Navigator.CurrentPage, "", 0, new SetAccessTime { AccessTimeMs = 2500 });

            button.PerformButtonActions();

            // Reads the stored settings row by Id, so the check is on what was saved, not just the
            // value in memory.
            Assert.Equal(2500, user.Settings.ConnectionOwner.Execute(db => db.Find<UserSettings>(user.Settings.Id)).GazeSelectionDwellTime);
        }

        [Fact]
        public void TheVocabPlannerTurnedOnAgainAfterItsCurrentListWasDeletedStartsWithANewList()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            pageSet.VocabPlannerEnabled = true;
            var planner = (VocabPlannerService)pageSet.VocabPlannerService;
            planner.AddVocabList("Animals", new[] { "cat" });
            planner.RemoveVocabList(planner.CurrentVocabList);
            // The current list is deleted, then the planner is turned off and on again.
            pageSet.VocabPlannerEnabled = false;

            pageSet.VocabPlannerEnabled = true;

            var current = ((VocabPlannerService)pageSet.VocabPlannerService).CurrentVocabList;
            Assert.NotNull(current);
            // A new current list must exist, and its UniqueId must be the one the page set keeps
            // as current.
            Assert.Equal(pageSet.VocabPlannerCurrentListUniqueId, current.UniqueId);
        }

        [Fact]
        public void ShowingAPageWithTheSameWordOnTwoButtonsPutsTheWordOnTheVocabListOnce()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            SnapCoreFixture.AddButton(pageSet, home, "cat", 0, new DoMessage());
            SnapCoreFixture.AddButton(pageSet, home, "cat", 1, new DoMessage());
            pageSet.VocabPlannerEnabled = true;
            var planner = (VocabPlannerService)pageSet.VocabPlannerService;

            // Two buttons labelled "cat" are on the shown page; the list must hold one "cat".
            planner.ShowCurrentPage();

            Assert.Equal(new[] { "cat" }, planner.CurrentVocabList.Entries.Select(entry => entry.Text));
        }

        [Fact]
        public void AnAtlasDownloadThatCannotStartEndsAndCanBeTriedAgain()
        {
            // Offline, the symbol set the library needs cannot be fetched.
            var library = _fixture.NewCurrentUser().AtlasLibraryService;
            var ended = new List<bool>();
            // Keeps, for each completion, whether it came with an error.
            library.ActivityDownloaded += (activity, error, cancelled) => ended.Add(error != null);
            var activity = new AtlasLibraryActivity(7, 0, "Farm", new Uri("https://atlas.example/7.png"), "", DateTime.UtcNow);

            library.DownloadActivity(activity, CancellationToken.None);

            // Up to 10 s for exactly one completion; it must carry an error and leave the activity
            // in New, so it can be downloaded again.
            Assert.True(SpinWait.SpinUntil(() => ended.Count == 1, TimeSpan.FromSeconds(10)));
            Assert.True(ended[0]);
            Assert.Equal(AtlasLibraryActivityState.New, activity.State);
        }

        [Fact]
        public async Task AccessItAsksForADeviceAgainAfterBluetoothWasOff()
        {
            var picker = new BluetoothOffPicker();
            // One object is device factory, scanner and UI delegate, and the store has no
            // preferred device, so each connect attempt asks the picker.
            using var accessIt = new AccessItService(null, picker, new NoPreferredDevice()) { Delegate = picker };

            await accessIt.TryConnectDevice();
            await accessIt.TryConnectDevice();

            // Two queries: the failure of the first attempt does not stop the second from asking
            // again.
            Assert.Equal(2, picker.Queries);
        }

        private sealed class BluetoothOffPicker : IAccessItDeviceFactory, IAccessItDeviceScanner, IAccessItUiDelegate
        {
            public int Queries { get; private set; }
            public Task<IAccessItDevice> FactoryDeviceFromIdAsync(string id) => Task.FromResult<IAccessItDevice>(null);
            public Task<IAccessItDeviceScanner> FactoryDeviceScannerAsync() => Task.FromResult<IAccessItDeviceScanner>(this);
            public System.Collections.ObjectModel.ReadOnlyObservableCollection<IAccessItDevice> Devices => null;
            public void Start() { }
            public void Stop() { }
            public void Notify(AccessItNotification notification) { }

            public Task<IAccessItDevice> QueryForDevice(IAccessItDeviceScanner deviceScanner)
            {
                Queries++;
                // Each query throws the Bluetooth-unavailable exception, as when Bluetooth is off.
                throw new AccessItBluetoothLeUnavailbleException();
            }
        }

        private sealed class NoPreferredDevice : IAccessItPropertyStore
        {
            public string PreferredAccessItDeviceId { get; set; }
            /// <summary>
            /// Empty accessors, so no change notifications are ever raised.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        }

        /// <summary>
        /// Types the letters into an empty message window as keyboard buttons do, and gives the predictor button's
        /// label once it shows the expected word (predictions and learning come in the background) or after 10 s.
        /// </summary>
        private static string PredictionForTyping(PageSet pageSet, Button predictor, string letters, string expected)
        {
            // Clears and retypes up to 100 times with 100 ms pauses, about 10 s, while the label
            // is updated in the background; the last label is returned even without a match, so
            // the caller's assertion shows what was offered.
            for (var tries = 0; tries < 100 && predictor.CurrentLabel != expected; tries++)
            {
                pageSet.MessageWindow.Clear();
                pageSet.MessageWindow.InsertCharacters(letters.Select(c => c.ToString()), pageSet.LanguageModel, false, false);
                Thread.Sleep(100);
            }

            return predictor.CurrentLabel;
        }
    }
}
