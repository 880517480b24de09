/*
 * Gives the editor its view of a message-window text-selection command. CanEdit marks the command
 * editable, so the editor can ask CreateParameterViewModel for a parameter editor. That editor is
 * a grouped enum picker bound by name to the Option property of the object from GetCommandCopy. It
 * is titled by "SelectTextCmdNameKey", lists the choices from the shared static group table and is
 * handed onDone. GetDescriptionText converts the held Command's Option to text with
 * SelectTextOptionValueConverter. Because the picker gets that separate object, Command is not
 * changed by the picker directly. languageModel is not used anywhere in this class.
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
    /// Command view model for <see cref="SelectText"/> commands.
    /// </summary>
    public class SelectTextCommandViewModel : CommandViewModel<SelectText>
    {
        #region Fields

        /// <summary>
        /// Seven groups, each keyed by null so none carries a heading, holding twenty-four values
        /// in all. In order they are: four directional extends; four word and line extends; four
        /// page and message-window extends; move up and down with cancel and select all; four
        /// sentence extends and moves; move backward and forward; and move to the previous and next
        /// word. Array order is the order handed to the picker, and no other option is offered.
        /// Being static, the one list instance is shared by every SelectTextCommandViewModel, so a
        /// change to it would reach each picker created afterward.
        /// </summary>
        private static readonly List<KeyValuePair<string, IEnumerable<Enum>>> GroupedParameterOptions = new()
                                                                                 {
                                                                                     new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                                 new Enum[]
                                                                                                                                 {
                                                                                                                                     SelectTextOption.ExtendUp,
                                                                                                                                     SelectTextOption.ExtendDown,
                                                                                                                                     SelectTextOption.ExtendBackward,
                                                                                                                                     SelectTextOption.ExtendForward,
                                                                                                                                 }),
                                                                                     new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                                 new Enum[]
                                                                                                                                 {
                                                                                                                                     SelectTextOption.ExtendPrevWord,
                                                                                                                                     SelectTextOption.ExtendNextWord,
                                                                                                                                     SelectTextOption.ExtendBeginningOfLine,
                                                                                                                                     SelectTextOption.ExtendEndOfLine,
                                                                                                                                 }),
                                                                                     new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                                 new Enum[]
                                                                                                                                 {
                                                                                                                                     SelectTextOption.ExtendPageUp,
                                                                                                                                     SelectTextOption.ExtendPageDown,
                                                                                                                                     SelectTextOption.ExtendBeginningOfMessageWindow,
                                                                                                                                     SelectTextOption.ExtendEndOfMessageWindow,
                                                                                                                                 }),
                                                                                     new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                                 new Enum[]
                                                                                                                                 {
                                                                                                                                     SelectTextOption.MoveUp,
                                                                                                                                     SelectTextOption.MoveDown,
                                                                                                                                     SelectTextOption.Cancel,
                                                                                                                                     SelectTextOption.SelectAll,
                                                                                                                                 }),
                                                                                     new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                                 new Enum[]
                                                                                                                                 {
                                                                                                                                     SelectTextOption.ExtendPrevSentence,
                                                                                                                                     SelectTextOption.ExtendNextSentence,
                                                                                                                                     SelectTextOption.MovePrevSentence,
                                                                                                                                     SelectTextOption.MoveNextSentence,
                                                                                                                                 }),
                                                                                     new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                                 new Enum[]
                                                                                                                                 {
                                                                                                                                     SelectTextOption.MoveBackward,
                                                                                                                                     SelectTextOption.MoveForward,
                                                                                                                                 }),
                                                                                     new KeyValuePair<string, IEnumerable<Enum>>(null,
                                                                                                                                 new Enum[]
                                                                                                                                 {
                                                                                                                                     SelectTextOption.MovePrevWord,
                                                                                                                                     SelectTextOption.MoveNextWord,
                                                                                                                                 }),
                                                                                 };

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance of the <see cref="SelectTextCommandViewModel"/> type.
        /// </summary>
        /// <param name="command">The <see cref="SelectText"/> command.</param>
        /// <param name="editor">The page set editor.</param>
        public SelectTextCommandViewModel(SelectText command, IPageSetEditor editor)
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
            // The arguments match the picker constructor's order: the object to edit, the property
            // name, the title key, the parent's title key, the option groups and the completion
            // callback. nameof(SelectText.Option) keeps the property name in step with a rename of
            // Option, where a string literal could go stale unnoticed. The same static
            // GroupedParameterOptions object is passed to each picker this method builds. Each
            // call starts from a fresh GetCommandCopy result, so an abandoned picker leaves
            // Command as it was.
            return new GroupedEnumPickerCommandParametersEditorViewModel(GetCommandCopy(),
                                                                         nameof(SelectText.Option),
                                                                         "SelectTextCmdNameKey",
                                                                         parentTitleKey,
                                                                         GroupedParameterOptions,
                                                                         onDone);
        }

        /// <inheritdoc/>
        protected override string GetDescriptionText()
        {
            // A new converter is created on every call and asked to turn the current Option into
            // text, with string as the target type and no parameter or culture. The "as" cast
            // means any non-string result becomes a null description instead of throwing. The
            // description always follows the held Command.Option, so it shows the committed value,
            // not one still being chosen in an open picker built from a copy.
            return new SelectTextOptionValueConverter().Convert(Command.Option, typeof(string), null, null) as string;
        }

        #endregion
    }
}
