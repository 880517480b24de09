/*
 * Lets the user pick an IInflector for a named property of an owner object, listing the current
 * language model's inflector groups as locale-aware wrappers. The base class receives the owner,
 * the property name and the title keys. Localize rebuilds the list from the language model and
 * then runs base localization. Without a language model the constructor stops early and the list
 * stays null.
 */
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Button.Content
{
    /// <summary>
    /// The synonym picker view model for picking the inflection type
    /// </summary>
    public class InflectorTypePickerViewModel : LocalizablePropertyViewModel<IInflector>, IEditorViewModel
    {
        private readonly ILanguageModel _languageModel;

        public InflectorTypePickerViewModel(object ownerInstance, string inflectorPropertyName,
            ILanguageModel curLanguageModel, string parentTitleKey)
            : base(ownerInstance, inflectorPropertyName, "InflectionType", parentTitleKey)
        {
            // A null language model skips Localize, leaving _languageModel and InflectorCollection
            // null, and later Localize calls also return at once.
            if (curLanguageModel == null) return;
            _languageModel = curLanguageModel;

            Localize();
        }

        private IReadOnlyList<LocalizedInflectorGroupWrapper> _inflectorCollection;

        /// <summary>
        /// A collection of localized inflector group wrappers that allows SortOrder capabilities for inflectors
        /// </summary>
        public IReadOnlyList<LocalizedInflectorGroupWrapper> InflectorCollection
        {
            get => _inflectorCollection;
            set
            {
                if (Equals(_inflectorCollection, value)) return;
                _inflectorCollection = value;
                RaisePropertyChanged(nameof(InflectorCollection));
            }
        }

        private IPageSetEditor _editor;

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value)) return;
                _editor = value;
                RaisePropertyChanged(nameof(Editor));
            }
        }

        public override void Localize()
        {
            if (_languageModel == null) return;

            // Each call builds a new list for the current locale, so the reference differs and a
            // change is raised even when the groups are the same.
            InflectorCollection =
                _languageModel.InflectorCollection.Select(
                    inflectorGroup => new LocalizedInflectorGroupWrapper(inflectorGroup, Localizer.Instance.CurrentLocale))
                    .ToList();

            // Base localization runs only after the collection is rebuilt, and is skipped entirely
            // when no language model is set.
            base.Localize();
        }
    }
}
