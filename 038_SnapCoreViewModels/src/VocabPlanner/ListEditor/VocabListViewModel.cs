/*
 * Presents one vocabulary list to an owner that holds several of them. It exposes the list's name,
 * its images, localized menu texts, and whether the list may be deleted. Two static binding
 * descriptions pair view-model properties with source properties: Name with the list's Name, and
 * OwnerCurrentList with the owner's CurrentList. The constructor creates one binding context per
 * pair for this instance. Dispose releases both contexts. CanDeleteVocabList is false only while
 * this instance is the owner's current list. The More command hands the instance back to the owner
 * to show options. The menu texts are filled by Localize, which the constructor calls and which
 * can be called again.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.VocabPlanner.ListEditor
{
    public class VocabListViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        /// <summary>
        /// Built once in the static constructor and shared by all instances; each instance only
        /// creates contexts from them.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<VocabListViewModel, IVocabListViewModelOwner> OwnerBindingDescription;
        private static readonly SimpleOneWayBindingDescription<VocabListViewModel, VocabList> VocabListBindingDescription;

        private readonly IVocabListViewModelOwner _owner;
        private SimpleOneWayBindingContext<VocabListViewModel, IVocabListViewModelOwner> _ownerBindingContext;
        private SimpleOneWayBindingContext<VocabListViewModel, VocabList> _vocabListBindingContext;
        private string _name;
        private VocabListViewModel _ownerCurrentList;

        private string _renameText;
        private string _duplicateText;
        private string _shareText;
        private string _exportToFileText;
        private string _copyToClipboardText;
        private string _otherText;
        private string _deleteText;
        private string _cancelText;

        static VocabListViewModel()
        {
            OwnerBindingDescription = new SimpleOneWayBindingDescription<VocabListViewModel, IVocabListViewModelOwner>();
            OwnerBindingDescription.Add(vm => vm.OwnerCurrentList,
                                        m => m.CurrentList);

            VocabListBindingDescription = new SimpleOneWayBindingDescription<VocabListViewModel, VocabList>();
            VocabListBindingDescription.Add(vm => vm.Name,
                                            m => m.Name);
        }

        /// <summary>
        /// VocabList must be assigned before the list binding context is created, because that
        /// context is given the VocabList property value.
        /// </summary>
        public VocabListViewModel(IVocabListViewModelOwner owner, VocabList vocabList)
        {
            _owner = owner;
            VocabList = vocabList;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            MoreImage = resourceService.GetImage("more_circle.emf");
            // The checkmark image is passed to TryColorize with a source colour and
            // BritezaColors.Teal before it is stored.
            CheckImage = resourceService.GetImage("checkmark_black_padding.emf")
                                          .TryColorize(new BritezaColor(0xFF202E39),
                                                       BritezaColors.Teal);

            // Passes this instance, so the owner knows which list the options menu belongs to.
            MoreCommand = new MvxCommand(() => _owner.ShowOptions(this));

            _ownerBindingContext = new SimpleOneWayBindingContext<VocabListViewModel, IVocabListViewModelOwner>(this,
                                                                                                                _owner,
                                                                                                                OwnerBindingDescription);

            _vocabListBindingContext = new SimpleOneWayBindingContext<VocabListViewModel, VocabList>(this,
                                                                                                     VocabList,
                                                                                                     VocabListBindingDescription);

            // Runs last so every menu text is filled before the object is handed out.
            Localize();
        }

        public VocabList VocabList { get; }

        public string Name
        {
            get => _name;
            private set
            {
                // Ordinal comparison, so a change only in case, e.g. "verbs" to "Verbs", still
                // raises PropertyChanged, while setting the same string again raises nothing.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// Read straight from the wrapped list on every access and not bound, so it needs no
        /// notification.
        /// </summary>
        public Guid UniqueId => VocabList.UniqueId;

        public VocabListViewModel OwnerCurrentList
        {
            get => _ownerCurrentList;
            private set
            {
                // Skips notification when the owner reports the same current list again.
                if (Equals(_ownerCurrentList, value))
                {
                    return;
                }

                _ownerCurrentList = value;
                // Raised because CanDeleteVocabList is derived from OwnerCurrentList and has no
                // setter of its own to notify.
                RaisePropertyChanged(() => CanDeleteVocabList);
                RaisePropertyChanged(() => OwnerCurrentList);
            }
        }

        /// <summary>
        /// Compares by reference: with lists A and B where A is the owner's current list, A reports
        /// false and B true; if the owner has no current list, every list reports true.
        /// </summary>
        public bool CanDeleteVocabList => !ReferenceEquals(OwnerCurrentList,
                                                           this);

        public IBritezaImage MoreImage { get; }
        public IBritezaImage CheckImage { get; }
        public IMvxCommand MoreCommand { get; }

        /// <summary>
        /// Each menu text below follows the same pattern: a private setter that skips unchanged
        /// values by ordinal comparison, so only Localize changes them.
        /// </summary>
        public string RenameText
        {
            get => _renameText;
            private set
            {
                if (string.Equals(_renameText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _renameText = value;
                RaisePropertyChanged(() => RenameText);
            }
        }

        public string DuplicateText
        {
            get => _duplicateText;
            private set
            {
                if (string.Equals(_duplicateText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _duplicateText = value;
                RaisePropertyChanged(() => DuplicateText);
            }
        }

        public string ShareText
        {
            get => _shareText;
            private set
            {
                if (string.Equals(_shareText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _shareText = value;
                RaisePropertyChanged(() => ShareText);
            }
        }

        public string ExportToFileText
        {
            get => _exportToFileText;
            private set
            {
                if (string.Equals(_exportToFileText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _exportToFileText = value;
                RaisePropertyChanged(() => ExportToFileText);
            }
        }

        public string CopyToClipboardText
        {
            get => _copyToClipboardText;
            private set
            {
                if (string.Equals(_copyToClipboardText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _copyToClipboardText = value;
                RaisePropertyChanged(() => CopyToClipboardText);
            }
        }

        public string OtherText
        {
            get => _otherText;
            private set
            {
                if (string.Equals(_otherText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _otherText = value;
                RaisePropertyChanged(() => OtherText);
            }
        }

        public string DeleteText
        {
            get => _deleteText;
            private set
            {
                if (string.Equals(_deleteText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deleteText = value;
                RaisePropertyChanged(() => DeleteText);
            }
        }

        public string CancelText
        {
            get => _cancelText;
            private set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelText = value;
                RaisePropertyChanged(() => CancelText);
            }
        }

        public void Dispose()
        {
            // Both contexts are nulled after disposal, so a second Dispose call does nothing.
            _ownerBindingContext?.Dispose();
            _ownerBindingContext = null;
            _vocabListBindingContext?.Dispose();
            _vocabListBindingContext = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When it is run again after the strings change, only texts that actually differ raise
        /// PropertyChanged, because the setters ignore equal values.
        /// </summary>
        public void Localize()
        {
            RenameText = Strings.GenericRename;
            DuplicateText = Strings.GenericDuplicate;
            ShareText = Strings.Share;
            ExportToFileText = Strings.ExportToFile;
            CopyToClipboardText = Strings.CopyToClipboard;
            OtherText = Strings.ShareOther;
            DeleteText = Strings.GenericDelete;
            CancelText = Strings.GenericCancel;
        }
    }
}
