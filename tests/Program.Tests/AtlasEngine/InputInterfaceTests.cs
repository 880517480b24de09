/*
 * Checks that InputInterface turns script-side keyboard events and switch presses into engine
 * arguments for a host's input handler. The recorder logs each call it receives as text. The host
 * points its inherited input handler at the recorder, with its main window.
 */
using System.Collections.Generic;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Input;
using PelteMex.Rubicon.Input.DragHandlers;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// How the script side's key and switch events reach the input handler of a window host.
    /// </summary>
    public class InputInterfaceTests
    {
        private sealed class Recorder : InputHandler
        {
            public readonly List<string> Events = new List<string>();
            public override void OnKeyDown(KeyEventArgs e) => Events.Add("down " + e.KeyCode + " " + e.Modifiers);
            public override void OnKeyPress(KeyPressEventArgs e) => Events.Add("press " + e.KeyChar);
            public override void OnSysButtonDown(SysButton eBtn) => Events.Add("sys " + eBtn);
        }

        private sealed class Host : MainWindowHostBase
        {
            public Host(IInputHandler target) : base(null)
            {
                MainWindow = new MainWindow(null, this);
                // _inputHandler comes from the base host; SetTarget routes every input it receives
                // to the given handler for this window.
                _inputHandler.SetTarget(target, MainWindow);
            }
        }

        [Fact]
        public void KeyAndSwitchEvents_ReachTheHostsHandlerAsEngineArguments()
        {
            var recorder = new Recorder();
            var keyboard = new KeyboardStateTracker();
            var input = new InputInterface(new Host(recorder), keyboard, new MouseStateTracker(), new IDragItemHandler[0]);

            input.KeyDown(new KeyboardEvent { Key = "a", Code = "KeyA", ShiftKey = true });
            input.KeyDown(new KeyboardEvent { Key = "ArrowLeft", Code = "ArrowLeft" });
            input.SysButtonDown(SysButton.ScanSelect1);

            // "a" with ShiftKey gives a key-down with code 65 and Shift, then a key press 'a'.
            // ArrowLeft gives only a key-down of Left with no modifiers and no press.
            Assert.Equal(new[] { "down 65 Shift", "press a", "down Left None", "sys ScanSelect1" }, recorder.Events);
            // After these events the tracker reports no modifiers held, even though the first
            // event had Shift.
            Assert.Equal(Keys.None, keyboard.ModifierKeys);
        }
    }
}
