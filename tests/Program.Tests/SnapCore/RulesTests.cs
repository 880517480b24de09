/*
 * Tests in one xUnit collection share a SnapCoreFixture, and most of them ask it for a new current
 * user, then act on that user's page set, message window or home page. Services such as the
 * keyboard, store, dispatcher and app store come from the shared CoreIoc.Provider container.
 * Persistence checks open a second PageSet on the same file path, so they read what reached the
 * file rather than the objects in memory. The private records and classes at the end give fixed
 * hardware, battery, image and eye-tracker values. The eye tracker logs each start, stop, load,
 * persist and configure call in order, so the cancel test can check the sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Briteza.DataStructures;
using Briteza.Device.Battery;
using Briteza.SymbolColoring;
using Briteza.HardwareInfo;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.PronunciationExceptions.Replacement;
using Snap.Core.LanguageModel;
using Snap.Core.Ioc;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Xunit;

namespace Program.Tests.SnapCore
{
    /// <summary>
    /// Rules the jobs rest on: message window editing, edits made with undo turned off, the
    /// purchases an unpaid store gives, the icon flags a button's commands give it, a YouTube
    /// button's video id, the colour replacement in symbol metafiles, and which hardware comes
    /// with the vendor's licences.
    /// </summary>
    [Collection(SnapCoreCollection.Name)]
    public class RulesTests
    {
        /// <summary>
        /// Shared across the collection; each test asks it for its own new user instead of reusing
        /// state from another test.
        /// </summary>
        private readonly SnapCoreFixture _fixture;

        public RulesTests(SnapCoreFixture fixture) => _fixture = fixture;

        [Fact]
        public void DeletingAWordAndClearingTheMessageCanBeUndoneAndRedone()
        {
            // The second argument of InsertText is false everywhere in these tests, so every
            // insertion here runs the same way.
            var messageWindow = _fixture.NewCurrentUser().PageSet.MessageWindow;
            messageWindow.InsertText("I want", false);

            // Assertions after word edits use TrimEnd, so a trailing separator the window may keep
            // does not change the result; Clear is checked exactly, with no trimming.
            messageWindow.DeleteWord();
            Assert.Equal("I", messageWindow.Text.TrimEnd());
            messageWindow.Undo();
            Assert.Equal("I want", messageWindow.Text.TrimEnd());
            messageWindow.Redo();
            Assert.Equal("I", messageWindow.Text.TrimEnd());

            messageWindow.Clear();
            Assert.Equal("", messageWindow.Text);
            messageWindow.Undo();
            Assert.Equal("I", messageWindow.Text.TrimEnd());
        }

        [Fact]
        public void AWordPutInAfterAWordStandsApartWhileATypedLetterJoinsIt()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var messageWindow = pageSet.MessageWindow;

            messageWindow.InsertText("I", false);
            messageWindow.InsertText("want", false);
            Assert.Equal("I want", messageWindow.Text);

            // A single typed character goes through InsertCharacters with the page set's language
            // model and joins the previous word ("want" becomes "wants") instead of standing
            // apart.
            messageWindow.InsertCharacters(new[] { "s" }, pageSet.LanguageModel, false, false);
            Assert.Equal("I wants", messageWindow.Text);
        }

        [Fact]
        public void AWordPutInOverASelectionAfterTheSpaceKeyWithAnImageOrBeforeAWordStandsOneSpaceApart()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            var messageWindow = pageSet.MessageWindow;
            // Each DoMessage button puts its label into the message window when its actions run;
            // the number is the button's place on the home page.
            var i = SnapCoreFixture.AddButton(pageSet, home, "I", 0, new DoMessage());
            var want = SnapCoreFixture.AddButton(pageSet, home, "want", 1, new DoMessage());
            var to = SnapCoreFixture.AddButton(pageSet, home, "to", 2, new DoMessage());

            // Over a selected word, a button's word or an inserted text takes its place.
            messageWindow.InsertText("I want", false);
            messageWindow.SetCaretPosition(new BritezaRange<int>(2, 4));
            to.PerformButtonActions();
            Assert.Equal("I to", messageWindow.Text);
            messageWindow.Clear();
            messageWindow.InsertText("I want", false);
            messageWindow.SetCaretPosition(new BritezaRange<int>(2, 4));
            messageWindow.InsertText("need", false);
            Assert.Equal("I need", messageWindow.Text);

            // The space key (as a keyboard button sends it), then a letter: the separator stands
            // in place of the space.
            messageWindow.Clear();
            messageWindow.InsertCharacters(new[] { "I" }, pageSet.LanguageModel, false, false);
            // The space goes in through the keyboard service resolved from the container, as a
            // keyboard button would send it, not through the message window directly.
            CoreIoc.Provider.Resolve<IKeyboardService>().KeyDown(new InjectedKey { Key = KeyCode.Space });
            messageWindow.InsertCharacters(new[] { "w" }, pageSet.LanguageModel, false, false);
            Assert.Equal("I w", messageWindow.Text);

            // A button with an image after a word.
            messageWindow.Clear();
            // TestImage gives the button a one-byte image, so this case checks spacing for a
            // button that has an image.
            want.CurrentImage = new TestImage();
            i.PerformButtonActions();
            want.PerformButtonActions();
            Assert.Equal("I want", messageWindow.Text);

            // At the start of a later word the word goes in before it. The space InsertText keeps
            // aside goes back afterwards as InsertSpace puts one: on the last word.
            messageWindow.Clear();
            messageWindow.InsertText("I want", false);
            // Caret index 2 is the first letter of "want", so the new word goes in before that
            // word rather than inside it.
            messageWindow.SetCaretPosition(2);
            to.PerformButtonActions();
            Assert.Equal("I to want", messageWindow.Text);
            messageWindow.Clear();
            messageWindow.InsertText("I want", false);
            messageWindow.SetCaretPosition(2);
            messageWindow.InsertText("really", false);
            Assert.Equal("I really want ", messageWindow.Text);

            // Inside a word the space put in before the new word splits it there, so the word
            // goes in between its two parts.
            messageWindow.Clear();
            messageWindow.InsertText("I want", false);
            // Caret index 4 falls between "wa" and "nt", so the word is split at that point.
            messageWindow.SetCaretPosition(4);
            to.PerformButtonActions();
            Assert.Equal("I wa to nt", messageWindow.Text);
            messageWindow.Clear();
            messageWindow.InsertText("I want", false);
            messageWindow.SetCaretPosition(4);
            messageWindow.InsertText("to", false);
            Assert.Equal("I wa to nt ", messageWindow.Text);

            // With the caret on the space key's space, an image button's word (want keeps its
            // image from above) goes in before it and the space goes on after the word.
            messageWindow.Clear();
            messageWindow.InsertCharacters(new[] { "I" }, pageSet.LanguageModel, false, false);
            CoreIoc.Provider.Resolve<IKeyboardService>().KeyDown(new InjectedKey { Key = KeyCode.Space });
            // Index 1 is right after "I", on the space the space key put in.
            messageWindow.SetCaretPosition(1);
            want.PerformButtonActions();
            Assert.Equal("I want ", messageWindow.Text);

            // After a line break the separator stays between the words and the line break goes
            // on to the new word's start; undo takes back only the typed letter.
            messageWindow.Clear();
            messageWindow.InsertCharacters(new[] { "I" }, pageSet.LanguageModel, false, false);
            CoreIoc.Provider.Resolve<IKeyboardService>().KeyDown(new InjectedKey { Key = KeyCode.Enter });
            messageWindow.InsertCharacters(new[] { "w" }, pageSet.LanguageModel, false, false);
            Assert.Equal("I \nw", messageWindow.Text);
            messageWindow.Undo();
            Assert.Equal("I\n", messageWindow.Text);
        }

        [Fact]
        public void AnEditAddedWithUndoTurnedOffIsStillMadeAndSaved()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            var button = SnapCoreFixture.AddButton(pageSet, home, "hello", 0, new DoMessage());
            // CanUndo is still false after the operation is added below, so with this context the
            // change can only be seen in the saved file.
            var editingContext = new EditingContext(0);

            // The true argument and the home page tell the context where to apply the label
            // change; null is passed where no further argument is needed.
            editingContext.AddOperation(button.FactoryChangeLabelOperation("goodbye", null), home, true);

            // A fresh PageSet on the same file reads the label from storage; the using declaration
            // disposes it when the test ends.
            using var reopened = new PageSet(pageSet.FilePath);
            Assert.Equal("goodbye", reopened.LoadPage(home.UniqueId, false).Buttons.Single().Label);
            Assert.False(editingContext.CanUndo);
        }

        [Fact]
        public void DeletingAButtonTakesTheStoredColoursOfItsBehaviourBoardSymbolWithIt()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            // The colours are saved first so they get an Id that the button data can point at.
            var colours = new SymbolColorData("symbol", (new SymbolColor(255, 0, 0), new SymbolColor(0, 0, 255)));
            colours.Save(pageSet);
            // A recoloured symbol of a library that is not installed here.
            var firstThen = new FirstThen();
            // int.MaxValue is used as a symbol id so that no installed library can supply it.
            firstThen.FirstButtonData.LibrarySymbolId = int.MaxValue;
            firstThen.FirstButtonData.SymbolColorDataId = colours.Id;
            SnapCoreFixture.AddButton(pageSet, home, "first then", 0, firstThen);

            // The removal runs on the reopened page set, so the button and its colour link are
            // read back from the file before deletion.
            using var reopened = new PageSet(pageSet.FilePath);
            var page = reopened.LoadPage(home.UniqueId, false);
            // The operation is added through a new context in the same way as in the test above;
            // the colour row must go with the button even when the symbol itself cannot be loaded.
            new EditingContext(0).AddOperation(page.FactoryRemoveButtonOperation(page.Buttons.Single(), null), page, true);

            // TryFind returning null shows the stored colours were deleted along with the button.
            Assert.Null(SymbolColorData.TryFind(reopened, colours.Id));
        }

        [Fact]
        public void AColumnThatCannotBeAddedFailsTheMigrationStepThatAddsIt()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;

            // ThrowsAny passes for any exception type, including derived ones, so the test only
            // requires that the missing table makes the step fail rather than be skipped.
            Assert.ThrowsAny<Exception>(() => Migration.AddColumnIfNotExists(pageSet, "NoSuchTable", "NewColumn", "int", 0));
        }

        [Fact]
        public void AnEmptyWordGoesThroughTheVoicesPronunciationRulesUnchanged()
        {
            var user = _fixture.NewCurrentUser();
            var languageModel = user.PageSet.LanguageModel;
            // The replacement context comes from the user's voice for the page set's language,
            // with the standard origination.
            var context = user.SpeechVoices[languageModel.Name].CreatePronunciationReplacementContext(PronunciationReplacementOrigination.Standard);
            var sentences = languageModel.SentenceTokenize("I want").Select(s => new SentenceToken(languageModel, s, false)).ToList();

            var pronunciation = context.GetPronunciationForWord(new MutableWordReplacerContext
            {
                Word = "",
                Sequence = sentences,
                WordPositionsInSequence = new[] { (0, new BritezaRange<int>(2, 0)) },
            });

            Assert.Equal("", pronunciation);
        }

        [Fact]
        public void AMoveOntoAnOccupiedCellFailsWithEveryItemLeftInPlace()
        {
            // The grid is filled with three items along row 0, leaving (1, 1) empty.
            var grid = new GridCollection<string>(3);
            grid.Add(new[] { "a", "b", "c" }, new[] { new GridPosition(0, 0), new GridPosition(1, 0), new GridPosition(2, 0) });

            // The first move, to (1, 1), is free, but the second targets (2, 0), which still holds
            // "c" because "c" is not among the moved items, so the whole call throws.
            Assert.Throws<InvalidOperationException>(() => grid.Move(new[] { new GridPosition(0, 0), new GridPosition(1, 0) }, new[] { new GridPosition(1, 1), new GridPosition(2, 0) }));

            // Every item is still in its old cell and (1, 1) is still null, so the failed move
            // left no partial change: the free first move was not applied either.
            Assert.Equal(new[] { "a", "b", "c", null }, new[] { grid.Get(new GridPosition(0, 0)), grid.Get(new GridPosition(1, 0)), grid.Get(new GridPosition(2, 0)), grid.Get(new GridPosition(1, 1)) });
        }

        [Fact]
        public async Task AnUnpaidStoreGivesNoPurchases()
        {
            // The store is resolved from the shared container with no purchase made, and the
            // result must be an empty collection, not null.
            Assert.Empty(await CoreIoc.Provider.Resolve<SnapAppStore>().GetPurchasedProductsAsync());
        }

        [Fact]
        public void AButtonsIconFollowsItsLinkCommand()
        {
            var button = ElementReference.Factory(ElementType.Button).GetAs<Button>();
            var link = new Link();
            button.CommandSequence.Commands.Add(link);
            // A link with no page set gives only HasCommands, with no icon flag.
            Assert.Equal(ButtonCommandFlags.HasCommands, button.CommandFlags);

            // The flags are read again after changing the link object in place, so CommandFlags
            // has to follow changes to a command already in the sequence.
            link.LinkedPageId = Guid.NewGuid();
            Assert.Equal(ButtonCommandFlags.HasCommands | ButtonCommandFlags.NavigateIcon, button.CommandFlags);

            link.IsVisit = true;
            // Visit replaces the navigate flag rather than adding to it.
            Assert.Equal(ButtonCommandFlags.HasCommands | ButtonCommandFlags.VisitIcon, button.CommandFlags);
        }

        [Fact]
        public void AYouTubeVideosIdFollowsItsNewUrlWhenTheChangeIsAnnounced()
        {
            var video = new PlayYouTubeVideo { Url = "https://www.youtube.com/watch?v=first" };
            // The id is the value of the v parameter in the URL.
            Assert.Equal("first", video.VideoId);
            string announced = null;
            video.PropertyChanged += (sender, e) =>
            {
                // The handler reads VideoId while the VideoId change is being announced, so the
                // test passes only if the new id is already in place when the event fires; with no
                // event, announced stays null.
                if (e.PropertyName == nameof(PlayYouTubeVideo.VideoId))
                    announced = video.VideoId;
            };

            video.Url = "https://www.youtube.com/watch?v=second";

            Assert.Equal("second", announced);
        }

        [Fact]
        public void AMetafilesColourIsReplacedInPlace()
        {
            // An EMF: its 88-byte header (type 1, " EMF" signature at 40), a SETTEXTCOLOR record
            // (type 24) in red, and the end-of-file record (type 14).
            var emf = new byte[88 + 12 + 20];
            // The first field is the record type and the second is its size; the header size of 88
            // places the next record at offset 88.
            BitConverter.GetBytes(1u).CopyTo(emf, 0);
            BitConverter.GetBytes(88u).CopyTo(emf, 4);
            BitConverter.GetBytes(0x464D4520u).CopyTo(emf, 40);
            // A record of 12 bytes: type at 88, size at 92, and the colour at 96, whose first byte
            // is red, so 255 there with zeros after it is pure red.
            BitConverter.GetBytes(24u).CopyTo(emf, 88);
            BitConverter.GetBytes(12u).CopyTo(emf, 92);
            emf[96] = 255;
            // The end record follows at 88 + 12 = 100, and its size of 20 makes the total 88 + 12
            // + 20 = 120, the length of the array.
            BitConverter.GetBytes(14u).CopyTo(emf, 100);
            BitConverter.GetBytes(20u).CopyTo(emf, 104);
            var redToBlue = new Dictionary<BritezaColor, BritezaColor> { [new BritezaColor(255, 0, 0)] = new BritezaColor(0, 0, 255) };

            // The array itself is passed in, and the bytes are checked in that same array
            // afterwards, so the replacement must write in place.
            var status = MetafileColorReplacer.ReplaceColors(emf, redToBlue);

            Assert.Equal(MetafileColorReplacer.ColorReplacementStatus.Replaced, status);
            // Bytes 96 to 98 must read 0, 0, 255: the red byte cleared and the blue byte set,
            // which is the blue of the map.
            Assert.Equal(new byte[] { 0, 0, 255 }, emf[96..99]);
        }

        [Fact]
        public void HardwareWhoseTypeCouldNotBeReadIsNotTheVendors()
        {
            // What 073's WinUiHardwareInfoProvider reports when the hardware cannot be read.
            Assert.False(new Hardware(HardwareType.Undefined).IsTobiiPeltemexHardware());
        }

        [Fact]
        public void ADeviceTypeIsSentUnderItsOwnName()
        {
            // ISeriesTD16, which no case names, goes to the account server under its own name,
            // not under one of its aliases' (GibbonGazeSlate, TdI16).
            Assert.Equal("ISeriesTD16", new Hardware(HardwareType.ISeriesTD16).GetMyTdDeviceType());
        }

        [Fact]
        public void ALowBatteryIsReportedWhileTheDeviceRunsOnIt()
        {
            // What 073's update service reads before it lets an update start.
            Assert.Equal(5, BritezaDeviceHelper.GetEffectiveBatteryLevel(new Battery(BatteryStatus.Discharging, 5)));
        }

        [Fact]
        public async Task AnEyeGazeCalibrationCancelledWhileRunningStopsAndRevertsTheTracker()
        {
            // One object serves as the calibration service, the native access controller and the
            // runner's delegate, so all calls land in one ordered log.
            var tracker = new EyeTracker();
            var point = new CalibrationPoint(Guid.NewGuid(), new EyeGaze2dPoint(0.5f, 0.5f), true, null, true);
            // The runner starts calibration, waits for a step event and then calibrates a single
            // point in the middle of the screen.
            using var runner = new CalibrationRunner(tracker, CoreIoc.Provider.Resolve<IMainThreadDispatcher>(), tracker,
                new CalibrationRunOp[] { new CalibrationStartOp(), new CalibrationStepEventWaitOp(), new CalibrationPointCalibrateOp(new[] { point }) },
                EnabledEye.Both) { Delegate = tracker };
            // Prepare must succeed before Start.
            Assert.True(runner.Prepare());
            runner.Start();

            // Leaving the calibration screen while it waits for a step, as its view model does.
            await runner.Cancel();

            // Filtering the log down to stop and load shows that calibration was stopped before
            // the saved profile was loaded back.
            Assert.Equal(new[] { "stop", "load" }, tracker.Calls.Where(call => call is "stop" or "load"));
            // The last logged call switches configuration mode off, after the stop and load.
            Assert.Equal("configure off", tracker.Calls.Last());
        }

        /// <summary>
        /// Only HardwareType varies between cases; the identifier is null because these checks do
        /// not need it.
        /// </summary>
        private sealed record Hardware(HardwareType HardwareType) : IHardwareInfo
        {
            public HardwareIdentifier HardwareIdentifier => null;
        }

        /// <summary>
        /// The record is both the provider and its state: CurrentState returns itself, and the
        /// event accessors do nothing, so no state change is ever raised.
        /// </summary>
        private sealed record Battery(BatteryStatus Status, float BatteryPercentage) : IBatteryStateProvider, IBatteryState
        {
            public event EventHandler<IBatteryState> BatteryStateChanged { add { } remove { } }
            public IBatteryState CurrentState => this;
            public int? BatteryRemainingMinutes => null;
            public void Dispose() { }
        }

        /// <summary>
        /// An eye tracker with native access on, whose calibration screen applies every result.
        /// </summary>
        private sealed class EyeTracker : ICalibrationService, INativeAccessController, ICalibrationRunnerDelegate
        {
            /// <summary>
            /// Calls keeps the order in which the runner called the tracker.
            /// </summary>
            public List<string> Calls { get; } = new List<string>();
            public event CalibrationServiceAvailabilityChanged AvailabilityChanged { add { } remove { } }
            public event GazePointAvailable GazePointAvailable { add { } remove { } }
            public event EyePositionAvailable EyePositionAvailable { add { } remove { } }
            public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
            public bool IsAvailable => true;
            public bool IsNativeAccessSupported => true;
            public bool IsNativeAccessEnabled => true;
            public SizeF ScreenSizeMM => new SizeF(300, 200);
            /// <summary>
            /// Start, stop, load and persist go through Record, which logs the call and reports
            /// success.
            /// </summary>
            public bool StartCalibration() => Record("start");
            public bool StopCalibration() => Record("stop");
            public bool CalibratePoint(float x, float y) => true;
            public bool RemoveCalibrationPoint(float x, float y) => true;
            public Task<bool> ComputeAndApplyCalibration() => Task.FromResult(true);
            /// <summary>
            /// No result points and no calibration data are returned, since the cancel test never
            /// gets as far as computing a result.
            /// </summary>
            public Task<List<EyeGazeCalibrationPointData>> ComputeCalibrationResult(EnabledEye enabledEye, byte[] calibrationData) => Task.FromResult<List<EyeGazeCalibrationPointData>>(null);
            public Task<byte[]> RetrieveCalibrationData() => Task.FromResult<byte[]>(null);
            public EyeGazeTrackBox? GetTrackBox() => null;
            public Task<bool> LoadEyeTrackerProfile() => Task.FromResult(Record("load"));
            public Task<bool> PersistEyeTrackerProfile() => Task.FromResult(Record("persist"));
            public void SetConfigurationMode(bool configuring) => Record(configuring ? "configure on" : "configure off");
            public Task<bool> SetNativeAccessEnabled(bool enabled, bool tryStartIfNotRunning = false) => Task.FromResult(true);
            public void CreatePoint(CalibrationRunner calibrationRunner, Guid pointId, EyeGaze2dPoint position) { }
            public void RemovePoint(CalibrationRunner calibrationRunner, Guid pointId) { }
            public Task<bool> MovePoint(CalibrationRunner calibrationRunner, Guid pointId, EyeGaze2dPoint toPosition) => Task.FromResult(true);
            public void FocusPoint(CalibrationRunner calibrationRunner, Guid pointId) { }
            public void UnfocusPoint(CalibrationRunner calibrationRunner, Guid pointId) { }
            public Task<bool> ActivatePoint(CalibrationRunner calibrationRunner, Guid pointId) => Task.FromResult(true);
            public void Computing(CalibrationRunner calibrationRunner, bool computing) { }
            /// <summary>
            /// Returning true accepts every result, which is the behaviour the class summary
            /// describes.
            /// </summary>
            public bool CalibrationFinished(CalibrationRunner calibrationRunner, bool success, HashSet<CalibrationPointResult> results) => true;

            private bool Record(string call)
            {
                Calls.Add(call);
                return true;
            }
        }

        private sealed class TestImage : BritezaImage
        {
            /// <summary>
            /// A single-byte payload is enough to make the button count as having an image.
            /// </summary>
            public TestImage() : base(new byte[] { 1 })
            {
            }

            /// <summary>
            /// A copy is another TestImage holding the same one-byte data.
            /// </summary>
            public override IBritezaData DeepCopy() => new TestImage();
        }
    }
}
