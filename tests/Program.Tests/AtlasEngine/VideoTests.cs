/*
 * Exercises the Video atom inside a window whose host has an empty UpdateScreen. One test saves a
 * video with embedded media to XML and loads it back. Another registers a recording player with
 * MediaPlayerFactory, creates the video's player, and raises its completion to see which commands
 * the video sends. A third changes the window's mode and checks that the video on the current page
 * is stopped and rewound. Every test that creates a player calls SetCreator first, so it gets its
 * own RecordingPlayer.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using ProjectSys;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// The video atom with its project media and the player the host registers with
    /// MediaPlayerFactory, as the Atlas player does.
    /// </summary>
    public class VideoTests
    {
        private sealed class Host : MainWindowHostBase
        {
            public Host() : base(null)
            {
                // Each window gets a new, unopened MpsManager as its project context.
                MainWindow = new MainWindow(null, this) { ProjectContext = new MpsContext(new MpsManager()) };
            }

            /// <summary>
            /// Overridden with an empty body, so no screen update runs here.
            /// </summary>
            public override void UpdateScreen()
            {
            }
        }

        private sealed class RecordingPlayer : IVideoPlayerCommander
        {
            /// <summary>
            /// Stores the name of each command in call order, and SetPosition adds its argument.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public event MediaPlayerEventHandler ItemLoaded;
            public event MediaPlayerEventHandler ItemCompleted;
            /// <summary>
            /// ItemCompleted reports this URI, so the completion tests expect "mediaFile/clip.mp4".
            /// </summary>
            public string CurrentUri { get; set; } = "mediaFile/clip.mp4";
            public bool Repeat { get; set; }
            public bool Muted => false;
            public bool Preload(string mediaFileUri, bool repeat) => Record("Preload");
            public bool Unload() => Record("Unload");
            public bool Play() => Record("Play");
            public bool Pause() => Record("Pause");
            public bool Stop() => Record("Stop");
            public bool Restart() => Record("Restart");
            public bool JumpForward() => Record("JumpForward");
            public bool JumpReverse() => Record("JumpReverse");
            public long GetPosition() => 0;
            public long GetDuration() => 0;
            public bool SetPosition(long pos) => Record("SetPosition " + pos);
            public PlayerState GetState() => PlayerState.Playing;
            public IPlayerStatus GetPlayerStatus() => null;
            public bool AudioMute(bool bMute) => true;
            public bool VolumeUp() => true;
            public bool VolumeDown() => true;
            public bool AudioVol(int vol) => true;
            public int GetVolume() => 100;
            /// <summary>
            /// Raises ItemCompleted with this player and CurrentUri, which starts the video's
            /// completion handling.
            /// </summary>
            public void Complete() => ItemCompleted?.Invoke(this, CurrentUri);
            /// <summary>
            /// Every recorded command reports success.
            /// </summary>
            private bool Record(string call) { Calls.Add(call); return true; }
        }

        private readonly MainWindow _window = new Host().MainWindow;

        [Fact]
        public void SaveAndLoad_KeepTheVideosSettingsItsMediaAndTheAtomsOwnData()
        {
            string file = Path.Combine(Path.GetTempPath(), "atlas engine clip.mp4");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            var video = new Video(_window) { Name = "clip", UniqueId = "v1", BoundingBox = new Rectangle(5, 6, 70, 80), TouchVideo = true };
            // FileId holds the reference name that CreateEmbeddedLink returns for the media file.
            video.FileId = _window.MediaManager.CreateEmbeddedLink(file, null, EmbeddingLinkCreateOptions.None);
            video.RepeatVideo = true;

            var text = new StringWriter();
            // The writer is disposed before its text is read, which flushes all of the XML into
            // the StringWriter.
            using (var writer = XmlWriter.Create(text))
                video.Save(writer);
            var node = new XPathDocument(new StringReader(text.ToString())).CreateNavigator();
            // This moves from the document root to the video's element, which the loading
            // constructor reads.
            node.MoveToFirstChild();
            var loaded = new Video(_window, node, true);

            // After loading, Filename is the media file's name without its temp directory.
            Assert.Equal("atlas engine clip.mp4", loaded.Filename);
            Assert.True(loaded.RepeatVideo);
            Assert.True(loaded.TouchVideo);
            Assert.Equal(new Rectangle(5, 6, 70, 80), loaded.BoundingBox);
            Assert.Equal("v1", loaded.UniqueId);
        }

        /// <summary>
        /// A video that does not repeat gets Stop and then SetPosition 0 when it completes; a
        /// repeating video gets no command.
        /// </summary>
        [Theory]
        [InlineData(false, new[] { "Stop", "SetPosition 0" })]
        [InlineData(true, new string[0])]
        public void CompletedVideo_IsStoppedAndRewoundUnlessItRepeats(bool repeat, string[] expectedCalls)
        {
            var player = new RecordingPlayer();
            // The factory returns this player for any host and atom.
            MediaPlayerFactory.SetCreator((host, atom) => player);
            var video = new Video(_window) { RepeatVideo = repeat };
            string completed = null;
            // The video passes the player's completion on to its own ItemCompleted, together with
            // the URI.
            video.ItemCompleted += (p, uri) => completed = uri;
            video.CreateMediaPlayer();

            player.Complete();

            Assert.Equal("mediaFile/clip.mp4", completed);
            Assert.Equal(expectedCalls, player.Calls);
        }

        [Fact]
        public void ModeChange_ReachesTheVideosOnTheWindowsPageAndStopsThem()
        {
            var player = new RecordingPlayer();
            MediaPlayerFactory.SetCreator((host, atom) => player);
            var video = new Video(_window);
            var page = new Page(_window);
            page.AddChild(video);
            _window.ChangePage(page);
            video.CreateMediaPlayer();

            // With Use and then Design as arguments, the window ends in Design mode.
            _window.OnModeChanged(ApplicationMode.Use, ApplicationMode.Design);

            Assert.Equal(ApplicationMode.Design, _window.Mode);
            // The mode change sends the same stop and rewind as a completed video that does not
            // repeat.
            Assert.Equal(new[] { "Stop", "SetPosition 0" }, player.Calls);
        }
    }
}
