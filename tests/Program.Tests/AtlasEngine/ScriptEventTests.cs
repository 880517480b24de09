using System.Collections.Generic;
using System.Drawing;
using Briteza.Atlas.Types;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// The atoms' script events, raised the way the Atlas player raises them: through the
    /// accessibility item of an atom.
    /// </summary>
    public class ScriptEventTests
    {
        private sealed class Host : MainWindowHostBase
        {
            public Host() : base(null)
            {
                MainWindow = new MainWindow(null, this) { BoundingBox = new Rectangle(0, 0, 400, 300) };
            }

            public override void UpdateScreen()
            {
            }
        }

        private readonly MainWindow _window = new Host().MainWindow;

        private static BritezaAtlasAccessHighlightInfo Highlight(BritezaAtlasAccessHighlightState state) =>
            new BritezaAtlasAccessHighlightInfo(state, BritezaAtlasAccessHighlightOptions.None, default, default, 1, false, null);

        [Fact]
        public void AccessibilityHighlight_RunsTheAtomsHighlightHandlerOnlyWhenTheStateChanges()
        {
            var atom = new AtomClosed(_window) { BoundingBox = new Rectangle(10, 20, 100, 40) };
            var calls = new List<EventObjectSetting[]>();
            atom.Events[ScriptEventType.HighlightStateChanged] = settings => calls.Add(settings);
            var item = new BritezaAtlasAccessibilityItem("a", new BritezaAtlasRect(10, 20, 100, 40), atom);

            item.AccessibilityHighlight(Highlight(BritezaAtlasAccessHighlightState.Primary));
            item.AccessibilityHighlight(Highlight(BritezaAtlasAccessHighlightState.Primary));

            var raised = Assert.Single(calls);
            Assert.Same(atom, raised[0].Value);
            Assert.Equal(EventObjectType.IsBuddyChange, raised[2].Type);
            Assert.Equal(true, raised[2].Value);

            item.AccessibilityHighlight(Highlight(BritezaAtlasAccessHighlightState.None));
            Assert.Equal(2, calls.Count);
        }

        [Fact]
        public void HandleEvent_RunsOnlyTheEventsTheAtomSupports()
        {
            var atom = new AtomClosed(_window);
            var video = new Video(_window);
            var raised = new List<Atom>();
            atom.Events[ScriptEventType.Selected] = settings => raised.Add(atom);
            video.Events[ScriptEventType.Selected] = settings => raised.Add(video);

            atom.HandleEvent(ScriptEventType.Selected, new EventObjectSetting[0]);
            video.HandleEvent(ScriptEventType.Selected, new EventObjectSetting[0]);

            Assert.Equal(new Atom[] { video }, raised);
        }
    }
}
