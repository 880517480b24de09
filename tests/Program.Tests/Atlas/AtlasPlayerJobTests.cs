using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Briteza.Access;
using Briteza.Atlas;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Skia;
using Briteza.Atlas.Types;
using Briteza.Atlas.Internal.DataModel;
using Common.Base.DataTypes;
using Microsoft.Extensions.Logging.Abstractions;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Input;
using PelteMex.Themes;
using Program.Tests.SnapCore;
using ProjectSys;
using SkiaSharp;
using Snap.Core.Atlas.Models;
using Snap.Core.Atlas.Services.Impl;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Xunit;

namespace Program.Tests.Atlas
{
    /// <summary>
    /// The Atlas player as the program runs an activity: a project saved by the engine opens from a
    /// stream in a player built with the program's services and the Skia renderer, and the view's
    /// draw call puts the page on a bitmap. The player registers the engine's factories and settings
    /// for the whole process, so these tests run in the Snap.Core collection, which runs alone.
    /// </summary>
    [Collection(SnapCoreCollection.Name)]
    public class AtlasPlayerJobTests
    {
        private readonly SnapCoreFixture _fixture;

        public AtlasPlayerJobTests(SnapCoreFixture fixture) => _fixture = fixture;

        #region Platform services
        private sealed class PlayerHost : IBritezaAtlasPlayerDelegate
        {
            public List<bool> Invalidations { get; } = new List<bool>();

            public void InvalidateDrawing(bool drawNow, BritezaAtlasRect rect) => Invalidations.Add(drawNow);
            public void ScreenModelChanged() { }
            public void SuspendInputMethod(bool suspend, bool rebuild) { }
            public void ItemSelected() { }
            public IBritezaAtlasImage FactoryBitmap(byte[] data) => new BritezaAtlasSkiaBitmap(data);
        }

        private sealed class NoVideos : BritezaAtlasVideoPlayerService
        {
            protected override IBritezaAtlasVideoPlayer FactoryVideoPlayer(object owner, Action disposingAction) => throw new NotSupportedException("This activity has no videos");
            protected override void PreparePlayerForForeground(IBritezaAtlasVideoPlayer player, object owner) { }
            protected override void PreparePlayerForBackground(IBritezaAtlasVideoPlayer player) { }
        }

        private sealed class Caret : IBritezaAtlasTextCaretService
        {
            public event CaretUpdatedEvent CaretUpdated;
            public bool Visible { get; private set; }
            public BritezaAtlasRect Rect { get; private set; }

            public void ShowTextCaret(BritezaAtlasRect caretRect, BritezaAtlasColor color)
            {
                Visible = true;
                Rect = caretRect;
                CaretUpdated?.Invoke(true, caretRect);
            }

            public void HideTextCaret()
            {
                Visible = false;
                CaretUpdated?.Invoke(false, Rect);
            }
        }

        private sealed class Pointer : IBritezaAtlasMousePointerService
        {
            public BritezaAtlasMousePointer Current { get; private set; }
            public void OnMousePointerChanged(BritezaAtlasMousePointer mousePointer) => Current = mousePointer;
        }

        /// <summary>
        /// SnapAtlasLauncherService needs the app's service container, which these tests don't build.
        /// </summary>
        private sealed class NoLaunches : IBritezaAtlasLauncherService
        {
            public void LaunchApplication(string name, string arguments) { }
            public void LaunchUrl(string url) { }
        }

        private sealed class NoFonts : IFontService
        {
            public IEnumerable<string> AppFontFamilies => Enumerable.Empty<string>();
            public IEnumerable<string> SystemFontFamilies => Enumerable.Empty<string>();
            public IEnumerable<string> DistinctSystemFontFamilies => Enumerable.Empty<string>();
            public string GetBestMatchingFontId(string familyName, bool bold) => null;
            public string GetAppFamilyFontPath(string familyName) => null;
        }
        #endregion

        /// <summary>
        /// One page of the given size holding the atoms, saved through the page into a project
        /// store kept in memory.
        /// </summary>
        private static MemoryStream SaveActivity(Size pageSize, params Atom[] atoms)
        {
            var stream = new MemoryStream();
            var manager = new MpsManager();
            Assert.True(manager.Open(stream, FileAccess.ReadWrite));
            int pageId = manager.AddRecord(manager.RootProject, new MpsPage("Home"));

            var window = new MainWindow(null, null) { ProjectContext = new MpsContext(manager) };
            var page = window.PageOpen(pageId);
            page.BoundingBox = new Rectangle(Point.Empty, pageSize);
            foreach (var atom in atoms)
                page.AddChild(atom);
            Assert.True(page.Save());
            manager.Close();
            return stream;
        }

        /// <summary>
        /// Built with the platform's services but none of the app's prediction, symbol or sound
        /// services; the settings are a new user's.
        /// </summary>
        private static BritezaAtlasPlayer NewPlayer(PlayerHost host, Keyboard keyboard = null, Pointer pointer = null)
        {
            var logger = NullLogger.Instance;
            return new BritezaAtlasPlayer(host,
                new BritezaAtlasSkiaRenderer(null),
                new NoVideos(),
                null,
                null,
                new SnapAtlasTranslationService(null),
                keyboard ?? new Keyboard(),
                new Caret(),
                pointer ?? new Pointer(),
                null,
                new SnapAtlasSettings(Snap.Core.EntityModel.UserSettings.Factory()),
                new SnapAtlasFontService(new NoFonts()),
                new NoLaunches(),
                new SnapAtlasNotificationService(new UINotificationPublishingService()),
                new SnapAtlasLogger(logger));
        }

        private sealed class Keyboard : IBritezaAtlasOnScreenKeyboardController
        {
            public List<BritezaAtlasKeyboardIntent> Shown { get; } = new List<BritezaAtlasKeyboardIntent>();
            public void ShowKeyboard(BritezaAtlasKeyboardIntent keyboardIntent) => Shown.Add(keyboardIntent);
            public void HideKeyboard() { }
            public bool? KeyboardHasFocus => null;
        }

        private static Button RedButton(MainWindow window) => new Button(window)
        {
            Name = "go",
            UniqueId = "b1",
            BoundingBox = new Rectangle(20, 10, 60, 30),
            Capabilities = Capability.Selectable | Capability.Actions,
            BgColor = new ThemeColorRef(Color.Red)
        };

        /// <summary>
        /// As AtlasPlayerViewModel.Draw does it: one Skia DC carrying the view's canvas and dpi.
        /// </summary>
        private static SKBitmap Draw(Action<IBritezaAtlasDC> draw)
        {
            var bitmap = new SKBitmap(400, 200);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.White);
                draw(new BritezaAtlasSkiaDC { Canvas = canvas, Dpi = 2 });
            }
            return bitmap;
        }

        /// <summary>
        /// A button saying "yes" and one holding a label saying "no", saved to the user's file and
        /// opened by the user's library service as the activity page opens it.
        /// </summary>
        [Fact]
        public void AnActivityOpenedByTheLibrary_DrawsItsButtonsAndLabelsAndSpeaksThroughTheApp()
        {
            var yes = RedButton(new MainWindow(null, null));
            yes.Text = "yes";
            yes.Font = new FontDescr("DejaVu Sans", 12, AtomFontStyle.Bold);
            yes.SymbolRef = new SymbolReference("SYM:42");
            yes.ButtonType = ButtonType.Sentence;
            var no = new Button(new MainWindow(null, null)) { BoundingBox = new Rectangle(100, 50, 90, 40), BgColor = new ThemeColorRef(Color.Blue) };
            no.AddChild(new Label(new MainWindow(null, null)) { Text = "no", BoundingBox = new Rectangle(0, 0, 90, 40) });
            var path = Path.Combine(_fixture.Root, Path.GetRandomFileName());
            using (var saved = SaveActivity(new Size(200, 100), yes, no))
                File.WriteAllBytes(path, saved.ToArray());

            var user = _fixture.NewCurrentUser();
            var host = new PlayerHost();
            using var player = user.AtlasLibraryService.FactoryPlayer(host, new BritezaAtlasSkiaRenderer(null), null, user.GetLanguageModel("en-US"),
                new AtlasLibraryActivity { LocalUri = new Uri(path) }, false);
            player.SetSize(new BritezaAtlasSize(200, 100));

            Assert.Equal(new BritezaAtlasSize(200, 100), player.GetCurrentPageSize());
            Assert.NotEmpty(host.Invalidations);

            // At dpi 2 the red button covers (40,20)-(160,80), its text in the middle; the blue one
            // (200,100)-(380,180), its label's text in the middle.
            using (var bitmap = Draw(player.Draw))
            {
                Assert.Equal(SKColors.Red, bitmap.GetPixel(42, 22));
                Assert.Equal(SKColors.Red, bitmap.GetPixel(157, 77));
                Assert.NotEqual(SKColors.Red, bitmap.GetPixel(37, 22));
                Assert.NotEqual(SKColors.Red, bitmap.GetPixel(42, 83));
                Assert.Contains(SKColors.Black, Pixels(bitmap, new SKRectI(60, 30, 140, 70)));
                Assert.Equal(SKColors.Blue, bitmap.GetPixel(203, 103));
                Assert.Contains(SKColors.Black, Pixels(bitmap, new SKRectI(220, 110, 360, 170)));
            }

            // The screenshot the library keeps of a cached player is a JPEG of the same page at 1:1.
            using (var screenshot = SKBitmap.Decode(player.GetScreenshot(1)))
            {
                Assert.Equal(200, screenshot.Width);
                var corner = screenshot.GetPixel(23, 13);
                Assert.True(corner.Red > 200 && corner.Green < 60 && corner.Blue < 60, corner.ToString());
            }

            // The screen model holds the selectable button where it was drawn, as it was saved.
            var items = new List<BritezaAtlasAccessibilityItem>();
            player.BuildAccessibilityModel(items, false);
            var item = Assert.Single(items);
            var button = Assert.IsType<Button>(item.Tag);
            Assert.Equal(("go", "yes", "DejaVu Sans", "SYM:42", ButtonType.Sentence), (button.Name, button.Text, button.Font.Name, button.SymbolRef.Identifier, button.ButtonType));
            Assert.Same(item, player.HitTest(new BritezaAtlasPoint(50, 25)));
            Assert.Null(player.HitTest(new BritezaAtlasPoint(150, 80)));

            // What the activity speaks goes to the app's speech, which asks for the Speaking product;
            // refused, the activity is told the speech is over.
            var refused = new List<SnapProduct>();
            CoreIoc.Provider.Resolve<ISnapProductManager>().DisabledSnapProductTried += refused.Add;
            int finished = 0;
            button.AppMngr.SpeakText(null, button.Text, () => finished++);
            Assert.Equal(new[] { SnapProduct.Speaking }, refused);
            Assert.Equal(1, finished);
        }

        private static IEnumerable<SKColor> Pixels(SKBitmap bitmap, SKRectI rect)
        {
            for (int y = rect.Top; y < rect.Bottom; y++)
                for (int x = rect.Left; x < rect.Right; x++)
                    yield return bitmap.GetPixel(x, y);
        }

        /// <summary>
        /// An access method's highlight of the button is drawn over it: an outline inside its
        /// edge, an overlay over all of it, an inverted red; a primed invert outlines in the
        /// inverse of the button's colour.
        /// </summary>
        [Theory]
        [InlineData(BritezaAtlasAccessHighlightState.Primary, BritezaAtlasAccessHighlightType.Outline, 0xFF0000FF, 0xFFFF0000)]
        [InlineData(BritezaAtlasAccessHighlightState.Primary, BritezaAtlasAccessHighlightType.Overlay, 0xFF0000FF, 0xFF0000FF)]
        [InlineData(BritezaAtlasAccessHighlightState.Primary, BritezaAtlasAccessHighlightType.Invert, 0xFF00FFFF, 0xFF00FFFF)]
        [InlineData(BritezaAtlasAccessHighlightState.Primed, BritezaAtlasAccessHighlightType.Invert, 0xFF00FFFF, 0xFFFF0000)]
        public void HighlightStyles_AreDrawnOverTheHighlightedButton(BritezaAtlasAccessHighlightState state, BritezaAtlasAccessHighlightType type, uint edge, uint centre)
        {
            using var activity = SaveActivity(new Size(200, 100), RedButton(new MainWindow(null, null)));
            using var player = NewPlayer(new PlayerHost());
            player.SetSize(new BritezaAtlasSize(200, 100));
            player.OpenProject(activity);
            Draw(player.Draw).Dispose();

            var items = new List<BritezaAtlasAccessibilityItem>();
            player.BuildAccessibilityModel(items, false);
            Assert.Single(items).AccessibilityHighlight(new BritezaAtlasAccessHighlightInfo(state, BritezaAtlasAccessHighlightOptions.None, type,
                new BritezaAtlasColor(0xFF0000FF), 4, false, (BritezaAtlasRect bounds, BritezaAtlasRect item, out float scale) => { scale = 1; return item; }));

            // The outline is 4 wide on the edge, clipped to the button: 2 inside, 4 pixels at dpi 2.
            using var bitmap = Draw(player.Draw);
            Assert.Equal(new SKColor(edge), bitmap.GetPixel(42, 50));
            Assert.Equal(new SKColor(centre), bitmap.GetPixel(100, 50));
            Assert.Equal(SKColors.White, bitmap.GetPixel(37, 50));
        }

        /// <summary>
        /// The pointer the page asks for reaches the platform's pointer service of a player that
        /// has opened its project.
        /// </summary>
        [Fact]
        public void PointerChanges_ReachThePlatformAfterTheProjectOpens()
        {
            using var activity = SaveActivity(new Size(200, 100), RedButton(new MainWindow(null, null)));
            var pointer = new Pointer();
            using var player = NewPlayer(new PlayerHost(), pointer: pointer);
            player.OpenProject(activity);

            var items = new List<BritezaAtlasAccessibilityItem>();
            player.BuildAccessibilityModel(items, false);
            Assert.IsType<Button>(Assert.Single(items).Tag).MainWindow.Cursor = AtlasCore.Base.RubiconRefactorInterfaces.AtomCursors.Hand;

            Assert.Equal(BritezaAtlasMousePointer.Hand, pointer.Current);
        }

        /// <summary>
        /// The keyboard an activity asks for reaches the platform's keyboard as its intent; the
        /// engine's Symbol has no counterpart.
        /// </summary>
        [Theory]
        [InlineData(KeyboardIntent.Number, BritezaAtlasKeyboardIntent.Number)]
        [InlineData(KeyboardIntent.Datetime, BritezaAtlasKeyboardIntent.Datetime)]
        [InlineData(KeyboardIntent.Symbol, BritezaAtlasKeyboardIntent.None)]
        public void KeyboardIntents_ReachThePlatformKeyboard(KeyboardIntent intent, BritezaAtlasKeyboardIntent expected)
        {
            var keyboard = new Keyboard();
            using var player = NewPlayer(new PlayerHost(), keyboard);

            OnScreenKeyboardFactory.Instance.ShowKeyboard(intent);

            Assert.Equal(new[] { expected }, keyboard.Shown);
            Assert.Null(OnScreenKeyboardFactory.Instance.KeyboardHasFocus);
        }

        /// <summary>
        /// The engine reads and writes the user's settings by its own names and values: the scan
        /// pattern as InputMethodScanning reads it, the highlight style as the input methods parse
        /// it; a change the platform makes is published under the engine's name.
        /// </summary>
        [Fact]
        public void ScanPatternsAndHighlightStyles_ReachTheEngineUnderItsOwnNames()
        {
            var user = Snap.Core.EntityModel.UserSettings.Factory();
            user.AccessMethodType = AccessMethodType.Scanning;
            var atlas = new SnapAtlasSettings(user) { ScanningScanPattern = BritezaAtlasScanPattern.ColumnRow, AccessHighlightStyle = BritezaAtlasHighlightStyle.Invert };
            using var provider = new BritezaAtlasSettings(atlas);
            var settings = new UserSettings(provider);

            Assert.Equal(InputMethodScanning.ScanPattern.ColumnRow, settings.GetEnum(InputMethodScanning.SETTING_PATTERN, InputMethodScanning.ScanPattern.RowColumn));
            Assert.Equal(HighlightStyle.Invert, settings.GetEnum("HighlightStyle", HighlightStyle.None));

            settings.SetString(InputMethodScanning.SETTING_PATTERN, "Linear");
            settings.SetString("HighlightStyle", "Overlay");
            Assert.Equal(BritezaAtlasScanPattern.Linear, atlas.ScanningScanPattern);
            Assert.Equal(BritezaAtlasHighlightStyle.Overlay, atlas.AccessHighlightStyle);

            var changes = new Changes();
            provider.SettingChanged.Subscribe(changes);
            atlas.ScanningScanPattern = BritezaAtlasScanPattern.RowColumn;
            var change = Assert.Single(Assert.Single(changes.Received));
            Assert.Equal(new KeyValuePair<string, string>("ScanningPattern", "RowColumn"), change);
        }

        private sealed class Changes : IWeakMessageHandler<UserSettingsChangedMessage>
        {
            public List<IDictionary<string, string>> Received { get; } = new List<IDictionary<string, string>>();
            public void Handle(UserSettingsChangedMessage message) => Received.Add(message.Changes);
        }
    }
}
