/*
 * Gives the editor its view of a command that changes the access method. The command is marked
 * editable and auto-pushed to its parameter editor, which is built from GetCommandCopy. The
 * command is described by the display names of its primary access method and its optional
 * secondary one.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;
using Briteza.Access;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// Command view model for ChangeAccessMethod commands.
    /// </summary>
    public class ChangeAccessMethodCommandViewModel : CommandViewModel<ChangeAccessMethod>
    {
        /// <summary>
        /// Create an instance of this type.
        /// </summary>
        public ChangeAccessMethodCommandViewModel(ChangeAccessMethod changeAccessMethodCommand, IPageSetEditor editor)
            : base(changeAccessMethodCommand, editor)
        {
        }

        /// <inheritdoc/>
        public override bool CanEdit => true;

        /// <inheritdoc/>
        public override bool AutoPushToParameterViewModel => true;

        /// <inheritdoc/>
        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // The editor gets the object from GetCommandCopy rather than Command. languageModel
            // and onDone are not forwarded.
            return new ChangeAccessMethodParametersViewModel(GetCommandCopy(), _editor, parentTitleKey);
        }

        /// <inheritdoc/>
        protected override string GetDescriptionText()
        {
            AccessMethodTypeValueConverter converter = new();
            string primaryName = GetName(converter, Command.PrimaryAccessMethod);
            // With no secondary method, the description is just the primary name and the format
            // string is not used.
            if (!Command.SecondaryAccessMethod.HasValue)
            {
                return primaryName;
            }

            string secondaryName = GetName(converter, Command.SecondaryAccessMethod.Value);
            // Value is read only after HasValue was confirmed. The primary and secondary names are
            // passed in that order as the format arguments.
            return string.Format(Strings.ChangeAccessMethodCommandDescriptionFormat, primaryName, secondaryName);
        }

        private static string GetName(AccessMethodTypeValueConverter converter, AccessMethodType accessMethod)
        {
            // The converter is asked for the Name form. The "as" cast turns any non-string result
            // into null.
            return converter.Convert(accessMethod, null, ValueConverterOption.Name, null) as string;
        }
    }
}
