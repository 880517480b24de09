/*
 * Presents a script command as a dialog. The constructor builds one button view model per script
 * line, exposes them through ScriptButtons, and prepares the navigation type and scroll images for
 * the view. The view reports which buttons are on screen through SetVisibleButtons, and
 * BuildAccessibilityModel then adds only those after the base entries. Localize fills the two
 * scroll audio cues. A page-set change recomputes the navigation type and rebuilds every button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.Access;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Content
{
    public sealed class ScriptDialogViewModel : BehaviorSupportDialogViewModelBase
    {
        #region Fields

        /// <summary>
        /// Source of the title and of the lines that InitializeButtons turns into buttons; it is
        /// read again on every rebuild.
        /// </summary>
        private readonly Script _scriptCommand;
        /// <summary>
        /// Replaced with a new list on each rebuild rather than cleared, so wrappers already handed
        /// out by ScriptButtons keep the old list.
        /// </summary>
        private List<AccessibilitySelectableViewModel> _buttons;
        /// <summary>
        /// Set only by SetVisibleButtons. It stays null until the view calls it, and while null no
        /// script buttons reach the accessibility model.
        /// </summary>
        private IEnumerable<AccessibilitySelectableViewModel> _visibleButtons;
        private string _scrollUpAudioCue;
        private string _scrollDownAudioCue;
        private NavigationType _navigationType;

        #endregion

        #region Initialization

        public ScriptDialogViewModel(Script scriptCommand, PageSet pageSet, ILanguageModel languageModel,
                                     Action<ModalResult> resultAction)
            : base(pageSet, languageModel, resultAction)
        {
            // Must be assigned before InitializeButtons runs at the end of the constructor,
            // because the button list is built from its lines.
            _scriptCommand = scriptCommand;
            IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            ScrollUpImage = resourceService.GetImage("ScrollUpWhite.emf");
            ScrollDownImage = resourceService.GetImage("ScrollDownWhite.emf");
            NavigationType = AccessMethodHelper.GetActiveNavigationType(pageSet);

            TitleText = _scriptCommand.Title;

            InitializeButtons();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each read wraps the current list in a fresh read-only view without copying it. Callers
        /// cannot add or remove buttons, and a read after a rebuild sees the new list.
        /// </summary>
        public ReadOnlyCollection<AccessibilitySelectableViewModel> ScriptButtons =>
            new ReadOnlyCollection<AccessibilitySelectableViewModel>(_buttons);

        public IBritezaImage ScrollUpImage { get; }

        public string ScrollUpAudioCue
        {
            get { return _scrollUpAudioCue; }
            // Ordinal comparison skips the notification when Localize produces the same text
            // again.
            private set
            {
                if (string.Equals(_scrollUpAudioCue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _scrollUpAudioCue = value;
                RaisePropertyChanged();
            }
        }

        public IBritezaImage ScrollDownImage { get; }

        public string ScrollDownAudioCue
        {
            get { return _scrollDownAudioCue; }
            private set
            {
                if (string.Equals(_scrollDownAudioCue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _scrollDownAudioCue = value;
                RaisePropertyChanged();
            }
        }

        public NavigationType NavigationType
        {
            get { return _navigationType; }
            private set
            {
                if (_navigationType == value)
                {
                    return;
                }

                _navigationType = value;
                RaisePropertyChanged();
            }
        }

        public BritezaColor ScrollButtonBackgroundColor => BritezaColors.Dove;

        #endregion

        #region Methods

        /// <summary>
        /// Stores the reference as given, not a copy. A later call replaces it, and passing null
        /// removes the script buttons from the accessibility model.
        /// </summary>
        public void SetVisibleButtons(IEnumerable<AccessibilitySelectableViewModel> visibleButtons)
        {
            _visibleButtons = visibleButtons;
        }

        #endregion

        #region SnapDialogViewModelBase Members

        public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            base.BuildAccessibilityModel(model, grouped);

            // Base entries come first, then the visible buttons in the order the view supplied. A
            // button is added only if AddToModelIfActive finds it active.
            if (_visibleButtons != null)
            {
                foreach (var vm in _visibleButtons)
                {
                    AccessibleDialogViewModelBase.AddToModelIfActive(vm, model);
                }
            }
        }

        public override void Localize()
        {
            base.Localize();

            // Until this runs, both cues are null. It uses the language model's culture, so
            // calling it again after a culture change updates both cues.
            ScrollUpAudioCue = Localizer.Instance.Localize("ScrollUpCue", LanguageModel.CultureInfo);
            ScrollDownAudioCue = Localizer.Instance.Localize("ScrollDownCue", LanguageModel.CultureInfo);
        }

        public override void RefreshPremiumSymbolStatus(SnapProduct associatedProduct, bool enabled)
        {
            // Walks every script button, not just the visible ones, so the status is refreshed for
            // buttons that are currently off screen too.
            foreach (AccessibilitySelectableViewModel viewModel in ScriptButtons)
            {
                viewModel.RefreshPremiumSymbolStatus(associatedProduct, enabled);
            }
        }

        #endregion

        #region Helpers

        protected override void OnPageSetChanged(PageSet newPageSet)
        {
            NavigationType = AccessMethodHelper.GetActiveNavigationType(newPageSet);
            // Rebuilding creates new button view models from the same script lines and raises a
            // ScriptButtons change so the view re-reads them.
            InitializeButtons();
        }

        /// <summary>
        /// Initialize Buttons collection
        /// </summary>
        private void InitializeButtons()
        {
            // Capacity matches the line count, giving one button per line in script order.
            _buttons = new List<AccessibilitySelectableViewModel>(_scriptCommand.ScriptLines.Count);

            foreach (BehaviorSupportButtonData command in _scriptCommand.ScriptLines)
            {
                _buttons.Add(InitializeButton(command));
            }

            RaisePropertyChanged(() => ScriptButtons);
        }

        #endregion
    }
}
