/*
 * Checks that an input handler forwards events to its latest target, that the keyboard tracker
 * replaces modifiers on each event, that the typed data store is keyed by generic argument, and
 * how drag events are converted. The test that replaces the static modifier getter in KeyState
 * resets it in finally.
 */
using System;
using System.Collections.Generic;
using AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Input;
using Xunit;

namespace Program.Tests.PelteMex
{
    public class InputHandlingTests
    {
        /// <summary>
        /// Overrides nothing, so every event goes through the base forwarding.
        /// </summary>
        private sealed class PassOn : InputHandler
        {
        }

        /// <summary>
        /// Records only the two overridden events, each as text that the assertions compare.
        /// </summary>
        private sealed class Recorder : InputHandler
        {
            public readonly List<string> Events = new List<string>();
            public override void OnMouseDown(MouseEventArgs e) => Events.Add("down " + e.X + "," + e.Y);
            public override void OnSysButtonUp(SysButton eBtn) => Events.Add("sys " + eBtn);
        }

        [Fact]
        public void Chain_ForwardsEventsToTheCurrentTargetAndDropsThemWithoutOne()
        {
            var first = new PassOn();
            var old = new Recorder();
            var current = new Recorder();

            first.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));   // no target: dropped

            // The second SetTarget replaces the first, so the earlier target receives nothing.
            first.SetTarget(old, null);
            first.SetTarget(current, null);
            first.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 7, 0));
            first.OnSysButtonUp(SysButton.ScanSelect1);

            Assert.Empty(old.Events);
            Assert.Equal(new[] { "down 5,7", "sys ScanSelect1" }, current.Events);
        }

        [Fact]
        public void KeyboardStateTracker_KeepsOnlyTheLatestModifiers()
        {
            var tracker = new KeyboardStateTracker();

            tracker.Update(new KeyboardEvent { CtrlKey = true, AltKey = true });
            tracker.Update(new MouseEvent { ShiftKey = true });

            // Ctrl and Alt from the keyboard event are dropped once the mouse event carries only
            // Shift.
            Assert.Equal(Keys.Shift, tracker.ModifierKeys);
        }

        [Fact]
        public void DataObjectHelper_StoresByTheStaticTypeAndThrowsOnDuplicatesOrMissingTypes()
        {
            var data = new DataObjectHelper();
            // Stored under object, the type argument, not under string, the runtime type of the
            // value.
            data.AddData<object>("a");

            Assert.True(data.HasType(typeof(object)));
            Assert.False(data.HasType(typeof(string)));
            Assert.Equal("a", data.GetData<object>());
            // Adding a second value of the same type throws ArgumentException, and reading a type
            // that was never added throws KeyNotFoundException.
            Assert.Throws<ArgumentException>(() => data.AddData<object>("b"));
            Assert.Throws<KeyNotFoundException>(() => data.GetData<string>());
        }

        [Fact]
        public void DragEventConverter_TakesModifiersFromTheKeyStateAtConversion()
        {
            // The conversion reads modifiers from this getter, so the event's ShiftKey is ignored
            // and KeyState comes out as Control.
            KeyState.SetModiferKeysGetting(() => Keys.Control);
            try
            {
                var data = new DataObjectHelper();
                var e = DragEventConverter.ToEventArgs(new MouseEvent { X = 3, Y = 4, ShiftKey = true }, data);

                Assert.Equal((int)Keys.Control, e.KeyState);
                Assert.Equal(3, e.X);
                Assert.Same(data, e.Data);
                // The allowed effects are expected to be Move, Copy and Scroll together.
                Assert.Equal(DragDropEffects.Move | DragDropEffects.Copy | DragDropEffects.Scroll, e.AllowedEffect);
            }
            finally
            {
                // Resetting the getter keeps Control from leaking into other tests.
                KeyState.SetModiferKeysGetting(null);
            }
        }
    }
}
