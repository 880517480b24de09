using Snap.Core.Commands;
using Snap.Core.ViewModels.Common;
using System;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// Implementation of the <see cref="ICommandParametersEditorViewModel"/> interface that uses the <see cref="EnumPickerViewModel"/>.
    /// </summary>
    public class EnumPickerCommandParametersEditorViewModel: EnumPickerViewModel, ICommandParametersEditorViewModel
    {
        /// <summary>
        /// May be null. It is invoked after every value change, not only on a final confirmation.
        /// </summary>
        private readonly Action _onDone;

        /// <summary>
        /// Create a new instance of this type.
        /// </summary>
        /// <param name="command">The command whose parameters will be edited.</param>
        /// <param name="propertyName">The name of the command property that is to be edited.</param>
        /// <param name="titleKey">The key for the view title.</param>
        /// <param name="parentTitleKey">The key of the view title for the parent the view that hosts this view model.</param>
        /// <param name="onDone">Action to perform when the view model has finished editing.</param>
        public EnumPickerCommandParametersEditorViewModel(CommandHandler command, string propertyName, string titleKey, 
                                                          string parentTitleKey, Action onDone)
            : base(command, propertyName, titleKey, parentTitleKey)
        {
            _onDone = onDone;
            // Runs after the base constructor, so the title keys are already in place when the
            // text is localized.
            Localize();
        }

        /// <inheritdoc/>
        public CommandHandler Command => (CommandHandler)_propertyOwner;

        /// <inheritdoc/>
        public string PageTitleText => Title;

        /// <inheritdoc/>
        public Type ActualViewModelType => typeof(EnumPickerViewModel);

        /// <inheritdoc/>
        protected override void OnValueChanged()
        {
            // The base handling runs first, so onDone is only called once the base has processed
            // the new value. Each selection therefore ends editing.
            base.OnValueChanged();
            _onDone?.Invoke();
        }
    }
}
