/*
 * Gives the editor its view of a message-window cursor-movement command. CanEdit marks the command
 * editable. CreateParameterViewModel builds a grouped enum picker bound to the Option property of
 * the object from GetCommandCopy, using the static option table as its choices and passing onDone
 * through. GetDescriptionText turns the held Command's Option into display text with
 * MoveCursorOptionValueConverter. Because the picker is given that separate object, it does not
 * modify Command itself.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Commands.MessageWindow;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// Command view model for <see cref="MoveCursor"/> commands.
    /// </summary>
    public class MoveCursorCommandViewModel : CommandViewModel<MoveCursor>
    {
        #region Fields

        /// <summary>
        /// Fourteen options in four untitled groups, since every key is null. The groups are: up,
        /// down, backward and forward; previous and next word with line start and end; previous and
        /// next sentence with message-window start and end; and page up and page down. Array order
        /// is the order handed to the picker, and only these values are offered. The list is
        /// static, so one instance serves every MoveCursorCommandViewModel, and a change to it
        /// would show in each picker built afterward.
        /// </summary>
        private static readonly List<KeyValuePair<string, IEnumerable<Enum>>> GroupedParameterOptions = new()
                                                                                                        {
                                                                                                            new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                new Enum[]
                                                                                                                {
                                                                                                                    MoveCursorOption.Up,
                                                                                                                    MoveCursorOption.Down,
                                                                                                                    MoveCursorOption.Backward,
                                                                                                                    MoveCursorOption.Forward,
                                                                                                                }),
                                                                                                            new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                new Enum[]
                                                                                                                {
                                                                                                                    MoveCursorOption.PrevWord,
                                                                                                                    MoveCursorOption.NextWord,
                                                                                                                    MoveCursorOption.BeginningOfLine,
                                                                                                                    MoveCursorOption.EndOfLine,
                                                                                                                }),
                                                                                                            new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                new Enum[]
                                                                                                                {
                                                                                                                    MoveCursorOption.PrevSentence,
                                                                                                                    MoveCursorOption.NextSentence,
                                                                                                                    MoveCursorOption.BeginningOfMessageWindow,
                                                                                                                    MoveCursorOption.EndOfMessageWindow,
                                                                                                                }),
                                                                                                            new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                new Enum[]
                                                                                                                {
                                                                                                                    MoveCursorOption.PageUp,
                                                                                                                    MoveCursorOption.PageDown,
                                                                                                                }),
                                                                                                        };

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance of the <see cref="MoveCursorCommandViewModel"/> type.
        /// </summary>
        /// <param name="command">The <see cref="MoveCursor"/> command.</param>
        /// <param name="editor">The page set editor.</param>
        public MoveCursorCommandViewModel(MoveCursor command, IPageSetEditor editor)
            : base(command, editor)
        {
        }

        #endregion

        #region Properties

        /// <inheritdoc/>
        public override bool CanEdit => true;

        #endregion

        #region Methods

        /// <inheritdoc/>
        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // The arguments are, in order: the object to edit, the property name, the title key,
            // the parent's title key, the option groups and the completion callback.
            // nameof(MoveCursor.Option) follows a rename of Option where a string literal would
            // not. The same static list object goes to every picker. languageModel is accepted for
            // the override but not forwarded.
            return new GroupedEnumPickerCommandParametersEditorViewModel(GetCommandCopy(),
                                                                         nameof(MoveCursor.Option),
                                                                         "MoveCursorCmdNameKey",
                                                                         parentTitleKey,
                                                                         GroupedParameterOptions,
                                                                         onDone);
        }

        /// <inheritdoc/>
        protected override string GetDescriptionText()
        {
            // A new converter is built on each call and given string as the target type, with no
            // parameter or culture. The "as" cast makes any non-string result a null description
            // rather than an exception. The text reflects the held Command.Option, not the value
            // in a picker still being edited.
            return new MoveCursorOptionValueConverter().Convert(Command.Option, typeof(string), null, null) as string;
        }

        #endregion
    }
}
