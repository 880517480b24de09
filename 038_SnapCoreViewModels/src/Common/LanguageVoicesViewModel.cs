/*
 * Keeps a sorted, observable list of per-voice wrappers in step with a voice collection, and opens
 * a sub-editor to add or edit a voice. The constructor wraps each existing voice, subscribes to
 * the collection's CollectionChanged event and then localizes. Add events insert wrappers at their
 * sorted position, and Remove events dispose the matching wrappers and drop them. The New and Edit
 * commands stop any playing preview before setting SubEditorViewModel. Localize passes on to every
 * wrapper and to the open sub-editor, and Dispose stops speaking, unsubscribes and disposes the
 * wrappers.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using MvvmCross.ViewModels;
using SkiaSharp;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor;
using Briteza.Access;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Common
{
    public class LanguageVoicesViewModel : SnapViewModelBase, IParentEditorViewModel, IDisposable
    {
        /// <summary>
        /// Null when the object is built through the constructor that takes no access method; it is
        /// handed unchanged to every sub-editor.
        /// </summary>
        private readonly AccessMethodType? _accessMethodType;
        private readonly CommandDictionary _commands;
        private readonly IBritezaImage _listenImage;
        private readonly ObservableCollection<VoiceMetaInfo> _metaVoices;
        private readonly string _parentTitleKey;
        private readonly IVoicePreviewService _previewService;
        private readonly IBritezaImage _stopImage;
        private readonly string _titleKey;
        private readonly IVoiceCollection _voices;
        private string title;
        private string parentTitle;
        private string addVoiceLabel;
        private string deleteLabel;
        private IPageSetEditor editor = null!;
        private IMvxViewModel subEditorViewModel;

        public LanguageVoicesViewModel(IPageSetEditor editor, IVoiceCollection voices, string titleKey, string parentTitleKey)
            : this(editor, voices, null, titleKey, parentTitleKey)
        {
        }

        public LanguageVoicesViewModel(IPageSetEditor editor, IVoiceCollection voices, AccessMethodType accessMethod, string titleKey, string parentTitleKey)
            : this(editor, voices, (AccessMethodType?)accessMethod, titleKey, parentTitleKey)
        {
        }

        /// <summary>
        /// Order matters here: the preview service and both images must be resolved before the loop
        /// below, because TryAddMetaVoice passes them to every wrapper, and Localize runs last so
        /// the wrappers already exist.
        /// </summary>
        private LanguageVoicesViewModel(IPageSetEditor editor, IVoiceCollection voices, AccessMethodType? accessMethod, string titleKey, string parentTitleKey)
        {
            _titleKey = titleKey;
            _parentTitleKey = parentTitleKey;
            _accessMethodType = accessMethod;
            Editor = editor;

            _previewService = Ioc.CoreIoc.Provider.Resolve<IVoicePreviewService>();
            var resources = Ioc.CoreIoc.Provider.Resolve<IResourceService>();
            _stopImage = resources.GetImage("pause_thin.emf")!;
            _listenImage = resources.GetImage("listen_teal.emf")!;

            _commands = new CommandDictionary();

            _voices = voices;

            // The wrapper list can be shorter than the voice collection, since TryAddMetaVoice
            // skips voices with no language.
            _metaVoices = new ObservableCollection<VoiceMetaInfo>();
            foreach (var voice in _voices)
            {
                TryAddMetaVoice(voice);
            }

            // Dispose removes this handler, so the collection holds no reference to this view
            // model after disposal.
            _voices.CollectionChanged += OnVoiceCollectionChanged;
            Localize();
        }

        public string Title
        {
            get => title;
            private set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                RaisePropertyChanged();
            }
        }

        public string ParentTitle
        {
            get => parentTitle;
            private set
            {
                if (string.Equals(parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                parentTitle = value;
                RaisePropertyChanged();
            }
        }

        public string AddVoiceLabel
        {
            get => addVoiceLabel;
            private set
            {
                if (string.Equals(addVoiceLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                addVoiceLabel = value;
                RaisePropertyChanged();
            }
        }

        public string DeleteLabel
        {
            get => deleteLabel;
            private set
            {
                if (string.Equals(deleteLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                deleteLabel = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<VoiceMetaInfo> LanguageVoices => _metaVoices;
        /// <summary>
        /// Change notification for this property is raised only from OnVoiceCollectionChanged, not
        /// when voices are added in the constructor.
        /// </summary>
        public bool HasAnyVoices => _metaVoices.Count > 0;

        public System.Windows.Input.ICommand NewCommand =>
            _commands.Get(() =>
                {
                    _previewService.StopSpeaking();
                    // A null voice marks the sub-editor as creating a new voice, and this page's
                    // title key becomes the sub-editor's parent title key.
                    SubEditorViewModel = new LanguageVoiceEditorViewModel(Editor, _voices, null, _accessMethodType, "NewLanguageVoiceHeader", _titleKey);
                },
                nameof(NewCommand));

        public System.Windows.Input.ICommand DeleteCommand =>
            _commands.Get<VoiceMetaInfo>(meta => _voices.Remove(meta!.Voice.Language), nameof(DeleteCommand));

        public System.Windows.Input.ICommand EditCommand =>
            _commands.Get<VoiceMetaInfo>(
                meta =>
                {
                    _previewService.StopSpeaking();
                    // The wrapper's underlying Voice is passed, so the sub-editor edits that
                    // existing voice rather than a copy chosen by language.
                    SubEditorViewModel = new LanguageVoiceEditorViewModel(Editor, _voices, meta!.Voice, _accessMethodType, "EditLanguageVoiceHeader", _titleKey);
                },
                nameof(EditCommand));

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The editor acting on this control panel.
        /// </summary>
        public IPageSetEditor Editor
        {
            get => editor;
            set
            {
                if (Equals(editor, value))
                {
                    return;
                }

                editor = value;
                // NewCommand and EditCommand read Editor when they run, so bound views are told to
                // re-query them along with Editor itself.
                RaisePropertyChanged(nameof(NewCommand));
                RaisePropertyChanged(nameof(EditCommand));
                RaisePropertyChanged(nameof(Editor));
            }
        }

        /// <summary>
        /// The editor view model belonging to this editor.
        /// </summary>
        public IMvxViewModel? SubEditorViewModel
        {
            get => subEditorViewModel;
            set
            {
                if (Equals(subEditorViewModel, value))
                {
                    return;
                }

                subEditorViewModel = value;
                RaisePropertyChanged(nameof(SubEditorViewModel));
            }
        }

        public void Localize()
        {
            Title = Localizer.Instance.Localize(this._titleKey, Strings.Culture);
            ParentTitle = Localizer.Instance.Localize(this._parentTitleKey, Strings.Culture);
            AddVoiceLabel = Strings.AddVoiceLabel;
            DeleteLabel = Strings.GenericDelete;
            foreach (var voice in _metaVoices)
            {
                voice.Localize();
            }

            // Null when no sub-editor is open.
            subEditorViewModel?.TryLocalize();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Nothing is released when called with false, since every step below touches managed
            // objects only.
            if (!disposing)
            {
                return;
            }

            _previewService.StopSpeaking();
            _voices.CollectionChanged -= OnVoiceCollectionChanged;
            foreach (var metaVoice in _metaVoices)
            {
                metaVoice.Dispose();
            }

            // The list is cleared only after each wrapper has been disposed, so none keeps a
            // preview token or binding alive.
            _metaVoices.Clear();
        }

        private void TryAddMetaVoice(Voice voice)
        {
            // A voice with a null or empty language gets no wrapper, so a later Remove for it
            // finds nothing to drop.
            if (string.IsNullOrEmpty(voice.Language))
            {
                return;
            }

            var metaVoice = new VoiceMetaInfo(voice, _previewService, _stopImage, _listenImage);
            _metaVoices.Insert(FindInsertionIndex(metaVoice), metaVoice);
        }

        private void OnVoiceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Voice newVoice in args.NewItems!)
                {
                    TryAddMetaVoice(newVoice);
                }
            }
            else if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                // Wrappers are matched to removed voices by reference, not by language. ToList
                // collects the matches before any removal, because removing from _metaVoices while
                // the query still enumerates it would throw.
                foreach (var removedVoice in (from oldVoice in args.OldItems!.Cast<Voice>()
                                                  from metaVoice in _metaVoices
                                              where ReferenceEquals(metaVoice.Voice, oldVoice)
                                                  select metaVoice).ToList())
                {
                    removedVoice.Dispose();
                    _metaVoices.Remove(removedVoice);
                }
            }

            // Raised for every action; Replace, Move and Reset change no wrapper here but still
            // raise it.
            RaisePropertyChanged(nameof(HasAnyVoices));
        }

        /// <summary>
        /// Linear scan that returns the position after the last wrapper whose text sorts at or
        /// before the new one, so equal names go after existing ones. Example: with "A" and "C"
        /// present, new "B" compares at or after "A" (index 1), then before "C", so the result is
        /// 1.
        /// </summary>
        private int FindInsertionIndex(VoiceMetaInfo newVoiceInfo)
        {
            // An empty list returns 0 at once, because the loop below would otherwise read index 0
            // of an empty collection.
            if (!_metaVoices.Any())
            {
                return 0;
            }

            var index = 0;
            VoiceMetaInfo? meta = _metaVoices[index];
            while (meta != null && newVoiceInfo.CompareTo(meta) >= 0)
            {
                index++;
                meta = index < _metaVoices.Count ? _metaVoices[index] : null;
            }

            return index;
        }
    }
}
