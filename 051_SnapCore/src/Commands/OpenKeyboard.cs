/*
 * Defines a navigation command that opens the page set's keyboard, either as a normal navigation
 * or in visit mode, and describes itself to the button editor. The IsVisit parameter drives three
 * things: the icon flag shown on the button, the argument passed to the navigator when the command
 * runs, and whether two instances compare equal. Auto-populate supplies a localized label and a
 * symbol fetched from the page set by a fixed id. The linked-page lookup always answers with the
 * search engine's keyboard page id.
 */
using System;
using Snap.Core.Common;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;
using Newtonsoft.Json;
using Snap.Core.EntityModel;
using Snap.Core.DataModel.SearchEngine.Impl;

namespace Snap.Core.Commands
{
    /// <summary>
    /// Navigate to the system keyboard.
    /// </summary>
    [Command(
        "OpenKeyboardCmdNameKey",
        "OpenKeyboardCmdDescKey",
        CommandCategoryType.Navigation,
        false,
        CommandScope.System)]
    public class OpenKeyboard : CommandHandler<IPageSet>,
                                ISearchableLinkingCommand,
                                IButtonAutoPopulator,
                                ICommandFlagsProvider
    {
        private const int KeyboardSymbolId = 43608;
        /// <summary>
        /// Backing field for IsVisit; it starts false, so a new command navigates normally unless
        /// the parameter is set.
        /// </summary>
        private bool _isVisit;

        /// <inheritdoc />
        public override bool ParticipatesInVisitMode { get { return true; } }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return true; } }

        #region Command Properties

        /// <summary>
        /// Gets or sets whether to navigate to the system keyboard into visit mode.
        /// </summary>
        [CommandParameter(
            "OpenKeyboardCmdParamIsVisitNameKey",
            "OpenKeyboardCmdParamIsVisitDescKey",
            CommandParameterEditorType.Bool)]
        public bool IsVisit
        {
            get { return _isVisit; }
            set
            {
                // Returning early on an equal value keeps the setter from raising change events
                // when nothing changed, for example when DeepCopyParameters copies an identical
                // setting.
                if (_isVisit == value) return;
                _isVisit = value;
                // CommandFlags is computed from IsVisit, so its change is raised as well for
                // anything bound to the button's icon.
                OnPropertyChanged(ButtonDataproperty.CommandFlags);
                OnPropertyChanged(ButtonDataproperty.IsVisit);
            }
        }

        #endregion

        #region IButtonAutoPopulator

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("OpenKeyboardCmdNameKey", languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return pageSet.GetImage(0, KeyboardSymbolId);
        }

        #endregion

        #region Command Flags

        /// <inheritdoc />
        [JsonIgnore]
        public ButtonCommandFlags CommandFlags
        {
            get
            {
                // True gives the visit icon and false gives the plain navigate icon.
                if (IsVisit)
                    return ButtonCommandFlags.VisitIcon;
                return ButtonCommandFlags.NavigateIcon;
            }
        }

        /// This command links to the Keyboard page.
        public Guid GetLinkedPageUniqueId(IPageSet pageSet)
        {
            // The page set argument is not consulted; every instance links to the same keyboard
            // page id.
            return PageSetSearchEngine.SearchableKeyboardPageUniqueId;
        }

        #endregion

        /// <inheritdoc/>
        public override bool WillChangeScreen(Button button)
        {
            // Pressing the button while already on the page set keyboard is reported as no screen
            // change.
            return !button.Page.PageSet.Navigator.IsOnPageSetKeyboard;
        }

        /// <inheritdoc/>
        public override void Execute(IPageSet pageSet)
        {
            pageSet.Navigator.OpenKeyboard(IsVisit);
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            if (!(other is OpenKeyboard otherTyped)) return false;
            // IsVisit is the only parameter, so two keyboard commands with the same setting
            // compare equal.
            return IsVisit == otherTyped.IsVisit;
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (!(dstCommandHandler is OpenKeyboard cmd)) return;
            // Assigning through the setter lets the copy raise its own change notifications for
            // IsVisit and CommandFlags.
            cmd.IsVisit = IsVisit;
        }
    }
}
