/*
 * A grouped enum picker for the option of a MoveCursor command, which hands its base class a fixed
 * set of four unlabeled groups of MoveCursorOption values. When the base class reports a value
 * change, the optional onDone callback runs afterwards so the caller can react to the new choice.
 * Toward the hosting editor it reports the base picker type instead of its own.
 */
using Snap.Core.Commands;
using Snap.Core.Commands.MessageWindow;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using System;
using System.Collections.Generic;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class MoveCursorParameterEditorViewModel : GroupedEnumPickerViewModel, ICommandParametersEditorViewModel
    {
        #region private variables

        private readonly Action _onDone;
        #endregion   
        #region constructor
        public MoveCursorParameterEditorViewModel(MoveCursor command, string propertyName, string titleKey, string parentTitleKey, Action onDone) : 
           base(command, propertyName, titleKey, parentTitleKey, GroupedOptions, null, true)
           
        {
            _onDone = onDone;
            Localize();
        }
        #endregion

        #region ICommandParametersEditorViewModel members
        /// <summary>
        /// _propertyOwner is the MoveCursor command passed to the base constructor, cast back here.
        /// </summary>
        public CommandHandler Command => (CommandHandler)_propertyOwner;

        public string PageTitleText => Title;

        /// <summary>
        /// Returns the base picker type rather than GetType().
        /// </summary>
        public Type ActualViewModelType => typeof(GroupedEnumPickerViewModel);
        #endregion

        #region protected methods
        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            // Runs after the base handling, and only when a callback was supplied.
            _onDone?.Invoke();
        }
        #endregion

        /// <summary>
        /// Static and shared by all instances. Every group key is null, so no heading text is
        /// given; the groups hold up/page moves, message-window and sentence moves, character and
        /// word moves, and line start/end moves.
        /// </summary>
        private static readonly List<KeyValuePair<string, IEnumerable<Enum>>> GroupedOptions = new List<KeyValuePair<string, IEnumerable<Enum>>>()
        {
            new (null, new Enum[] {
                    MoveCursorOption.Up, MoveCursorOption.PageUp, MoveCursorOption.PageDown , MoveCursorOption.Down
                }
            ),
            new (null, new Enum[] {
                    MoveCursorOption.BeginningOfMessageWindow, MoveCursorOption.NextSentence, MoveCursorOption.PrevSentence , MoveCursorOption.EndOfMessageWindow
                }
            ),
            new (null, new Enum[] {
                 MoveCursorOption.Backward, MoveCursorOption.Forward, MoveCursorOption.PrevWord, MoveCursorOption.NextWord
                }
            ),
            new (null, new Enum[] {
                MoveCursorOption.BeginningOfLine, MoveCursorOption.EndOfLine
                }
            ),
        };
    }
}
