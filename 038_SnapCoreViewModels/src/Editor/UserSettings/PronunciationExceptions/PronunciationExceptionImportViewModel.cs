/*
 * Backs a modal that lists voices whose pronunciation exceptions could be imported into the
 * current collection and lets the user pick one of them. The constructor localizes its labels,
 * then starts an asynchronous load that it does not await, and any failure is handed to the logger
 * through FireAndForget. The load queries voices that have exceptions for the device's operating
 * system and drops those already in the collection's group. It then publishes either one item per
 * voice or a single "no results" stub. SaveCommand becomes usable only once SelectedVoice is set,
 * and it closes the dialog with Ok.
 */
namespace Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions
{
    using Microsoft.Extensions.Logging;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using SQLite.Net;
    using Snap.Core.DataModel;
    using Snap.Core.EntityModel.PronunciationExceptions;
    using Snap.Core.Ioc;
    using Snap.Core.Locale;
    using Snap.Core.Utilities;
    using Snap.Core.ViewModels.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Briteza.Device;
    using Briteza.Tts;

    public class PronunciationExceptionImportViewModel : ModalViewModel, IEditorViewModel, IMvxViewModel, ILocalizable
    {
        /// <summary>
        /// The constructor returns before the list is built, so VoicesWithPronunciationExceptions
        /// stays null until the load finishes and assigns it.
        /// </summary>
        public PronunciationExceptionImportViewModel(Action<ModalResult> resultAction, IPageSetEditor editor, IConnectionOwner<SQLiteConnection> connectionOwner, PronunciationExceptionCollection pronunciationExceptionCollection) : base(resultAction)
        {
            this.Editor = editor;
            this.Localize();
            // The operating system name is passed as a string so the query returns only voices
            // with exceptions stored for this OS.
            string osName = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem.ToString();
            InitializeImportVoicesListAsync(connectionOwner, osName, pronunciationExceptionCollection).FireAndForget(this._logger);
        }

        private async Task InitializeImportVoicesListAsync(IConnectionOwner<SQLiteConnection> connectionOwner, string osName, PronunciationExceptionCollection pronunciationExceptionCollection)
        {
            // Voices already included in the target collection's group are filtered out, so only
            // voices that would add something are offered.
            var enabledVoicesWithExceptions = (from voice in await PronunciationExceptionCollection.GetVoicesWithPronunciationExceptionsForOsAsync(connectionOwner, osName)
                                               where !pronunciationExceptionCollection.Group.IncludesVoice(voice)
                                               select voice).ToList();

            var items = new List<PronunciationExceptionImportItemBase>();
            // With nothing to offer, a single stub item is added, so the list shown is never
            // empty.
            if (!enabledVoicesWithExceptions.Any())
            {
                items.Add(new NoPronunciationExceptionVoicesStub());
            }
            else
            {
                foreach (var voice in enabledVoicesWithExceptions)
                {
                    items.Add(new PronunciationExceptionImportVoiceItem(voice));
                }
            }

            // Assigned once, after the whole list is built, so the property changes a single time.
            this.VoicesWithPronunciationExceptions = items;
        }

        #region Constants and Fields
        
        /// <summary>
        /// A field initializer runs before the constructor body, so the logger already exists when
        /// the constructor passes it to FireAndForget.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PronunciationExceptionImportViewModel>>();
        private TtsVoiceInfo _selectedVoice;
        private IReadOnlyList<PronunciationExceptionImportItemBase> _voicesWithPronunciationExceptions;
        private string _title;
        private string _importButtonLabel;
        private string _cancelButtonLabel;
        private IPageSetEditor _editor;

        #endregion Constants and Fields

        #region Properties

        public IReadOnlyList<PronunciationExceptionImportItemBase> VoicesWithPronunciationExceptions
        {
            get => this._voicesWithPronunciationExceptions;
            private set
            {
                if (Equals(this._voicesWithPronunciationExceptions, value))
                {
                    return;
                }
                this._voicesWithPronunciationExceptions = value;
                this.RaisePropertyChanged(nameof(VoicesWithPronunciationExceptions));
            }
        }

        /// <summary>
        /// Changing the selection refreshes SaveCommand, because its can-execute check is
        /// SelectedVoice not being null.
        /// </summary>
        public TtsVoiceInfo SelectedVoice
        {
            get => this._selectedVoice;
            set
            {
                if (Equals(this._selectedVoice, value))
                {
                    return;
                }

                this._selectedVoice = value;
                this.RaisePropertyChanged(nameof(SaveCommand));
                this.RaisePropertyChanged(nameof(SelectedVoice));
                this.SaveCommand.RaiseCanExecuteChanged();

            }
        }
        #endregion Properties

        #region Commands

        public IMvxCommand SaveCommand => this.Commands.Get(
            () => this.Close(ModalResult.Ok),
            () => this.SelectedVoice != null,
            nameof(SaveCommand));

        public IMvxCommand CancelCommand => this.Commands.Get(
            () => this.Close(ModalResult.Cancel),
            nameof(CancelCommand));

        #endregion Commands
        public string Title
        {
            get => this._title;
            private set
            {
                if (string.Equals(this._title, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._title = value;
                this.RaisePropertyChanged(nameof(Title));
            }
        }

        public string ImportButtonLabel
        {
            get => this._importButtonLabel;
            private set
            {
                if (string.Equals(this._importButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._importButtonLabel = value;
                this.RaisePropertyChanged(nameof(ImportButtonLabel));
            }
        }

        public string CancelButtonLabel
        {
            get => this._cancelButtonLabel;
            private set
            {
                if (string.Equals(this._cancelButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._cancelButtonLabel = value;
                this.RaisePropertyChanged(nameof(CancelButtonLabel));
            }
        }
        public IPageSetEditor Editor
        {
            get => this._editor;
            set
            {
                if (Equals(this._editor, value))
                {
                    return;
                }
                this._editor = value;
                this.RaisePropertyChanged(nameof(Editor));
            }
        }
        /// <summary>
        /// Every label is read from Strings on each call, so calling this again refreshes them for
        /// the current culture.
        /// </summary>
        public void Localize()
        {
            this.Title = Strings.ImportPronunciationExceptionsTitle;
            this.ImportButtonLabel = Strings.ImportTitle;
            this.CancelButtonLabel = Strings.GenericCancel;
        }
    }
}
