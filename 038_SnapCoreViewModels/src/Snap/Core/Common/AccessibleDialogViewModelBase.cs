using System;
using System.Collections.Generic;
using System.Globalization;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.Access;
using BritezaDataStructures = Briteza.DataStructures;

namespace Snap.Core.Common
{
    /// <summary>
    /// Provides a base class for <see cref="MvxViewModel"/>s that require accessibility support and 
    /// show an <see cref="ExitButtonData"/> button.
    /// </summary>
    public abstract class AccessibleDialogViewModelBase
        : ModalViewModel,
          IAccessibilityGroup,
          IAccessibilityItem
    {
        /// <summary>
        /// Resolved once in the constructor and shared with subclasses for their own images.
        /// </summary>
        protected readonly IResourceService _resourceService;

        /// <summary>
        /// Initializes an instance of the <see cref="AccessibleDialogViewModelBase"/> class.
        /// </summary>
        /// <param name="pageSet">
        /// The <see cref="PageSet"/> in which the view model's associated view will appear.
        /// </param>
        /// <param name="resultAction">
        /// An <see cref="Action{T}"/> to be invoked on dismissal of the view of the view model of 
        /// this class.
        /// </param>
        /// <param name="localizationCulture">
        /// The <see cref="CultureInfo"/> to use when localizing strings.  Leaving it <c>null</c>
        /// will cause the underlying <see cref="Localizer"/> to provide a default culture.
        /// </param>
        protected AccessibleDialogViewModelBase(PageSet pageSet,
                                                Action<ModalResult> resultAction,
                                                CultureInfo localizationCulture = null)
            : base(resultAction)
        {
            PageSet = pageSet;
            // The null fallback is read at construction, so a later locale change does not alter
            // this dialog's culture.
            LocalizationCulture = localizationCulture ?? Localizer.Instance.CurrentLocale;
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // The exit button always closes with Cancel. Its audio cue uses the culture resolved
            // above, not the current locale.
            ExitButtonData = new GridAlignedButtonViewModel
            {
                Image = _resourceService.GetImage("exit_black.emf"),
                BackgroundColor = new BritezaColor(0xFFFDFDFD),
                AudioCueKey = "CloseCue",
                PageSet = pageSet,
                SingleTappedCommand = new BritezaCommand(() => Close(ModalResult.Cancel)),
                AudioCueLanguage = LocalizationCulture.Name,
                MaxSmartSymSize = new BritezaDataStructures.BritezaSize(36, 36),
                WillChangeScreen = true
            };
        }

        /// <summary>
        /// Gets the <see cref="PageSet"/> in which the view model's associated view will appear.
        /// </summary>
        public PageSet PageSet { get; }

        /// <summary>
        /// Gets the <see cref="GridAlignedButtonViewModel"/> that MUST be displayed in the view
        /// associated with this view model.
        /// </summary>
        public GridAlignedButtonViewModel ExitButtonData { get; }

        /// <summary>
        /// Gets the culture to use in localization.
        /// </summary>
        public CultureInfo LocalizationCulture { get; }

        /// <summary>
        /// Adds the item only when it is active, has non-empty bounds and is not already present.
        /// This keeps the model free of duplicates when several class layers add the same item.
        /// </summary>
        protected static void AddToModelIfActive(AccessibilitySelectableViewModel viewModel,
                                                 List<IAccessibilityItem> model)
        {
            // Inactive items are skipped even when they have bounds.
            if (viewModel.AccessibilityState != AccessibilityState.Active)
            {
                return;
            }

            if (!viewModel.AccessibilityBounds.IsEmpty && !model.Contains(viewModel))
            {
                model.Add(viewModel);
            }
        }

        /// <inheritdoc/>
        public virtual BritezaAccessRect AccessibilityBounds { get; }

        /// <inheritdoc/>
        public virtual AccessibilityState AccessibilityState => AccessibilityState.Active;

        /// <inheritdoc/>
        public virtual void AccessibilityHighlight(HighlightInfo highlightInfo)
        {
        }

        /// <inheritdoc/>
        public virtual void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped) =>
            model.Add(ExitButtonData);

        /// <inheritdoc/>
        public virtual void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished) => finished?.Invoke();
    }
}
