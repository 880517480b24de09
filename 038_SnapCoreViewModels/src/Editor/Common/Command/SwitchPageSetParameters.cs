/*
 * Lets the user pick which other page set a switch-page-set command opens, or create one through a
 * wizard dialog. Options are the user's page sets except the user's current one, sorted by
 * friendly name. Selecting an option writes its id into the command and calls the completion
 * callback. A new editor rebuilds the list and is passed to any open wizard. When the wizard
 * closes with Ok, the page set is installed, background setup starts, and the new option is
 * inserted in name order and selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.PageSet;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class SwitchPageSetParametersViewModel : SnapViewModelBase, ICommandParametersEditorViewModel, ILocalizable
    {
        readonly SwitchPageSet                 _command;
        readonly IDialogPresenter              _dialogPresenter;
        readonly Action                        _onDone;
        readonly ILogger                       _logger                = Ioc.CoreIoc.Provider.Resolve<ILogger<SwitchPageSetParametersViewModel>>();
        /// <summary>
        /// Backs PageSetOptions; it changes only through the Editor rebuild and the sorted insert
        /// after the wizard.
        /// </summary>
        readonly ObservableCollection<SwitchPageSetOption> _pageSetOptions;
        readonly string _parentTitleKey;
        /// <summary>
        /// Non-null only while the create wizard dialog is open; it is cleared when the dialog
        /// closes.
        /// </summary>
        CreatePageSetWizardViewModel _createPageSetWizardViewModel;
        IPageSetEditor _editor;
        SwitchPageSetOption _selectedPageSet;

        public SwitchPageSetParametersViewModel(SwitchPageSet command, IPageSetEditor editor, string parentTitleKey, Action onDone)
        {
            _dialogPresenter                  = Ioc.CoreIoc.Provider.Resolve<IDialogPresenter>();
            _command                          = command;
            _editor                           = editor;
            _parentTitleKey                   = parentTitleKey;
            _onDone                           = onDone;
            _pageSetOptions                   = new ObservableCollection<SwitchPageSetOption>(GetPageSetOptions());
            PageSetOptions                    = new ReadOnlyObservableCollection<SwitchPageSetOption>(_pageSetOptions);
            CreatePageSetCommand              = new MvxCommand(ShowCreatePageSetWizard);
            // Sets the field directly so the initial selection neither calls the callback nor
            // rewrites the command; with no matching id, such as Guid.Empty, nothing is
            // preselected.
            _selectedPageSet                  = _pageSetOptions.FirstOrDefault(ps => ps.PageSet.UniqueId == command.PageSetId);
            if (_selectedPageSet is not null)
            {
                _selectedPageSet.IsSelected = true;
            }
            PageSetsAvailable                 = _pageSetOptions.Count > 0;
            Localize();
        }

        /// <summary>
        /// Gets the list of page sets which can be swapped to from the current page set.
        /// </summary>
        public ReadOnlyObservableCollection<SwitchPageSetOption> PageSetOptions { get; }

        public SwitchPageSetOption SelectedPageSet
        {
            get => _selectedPageSet;
            set
            {
                if (Equals(_selectedPageSet, value))
                    return;
                // Clears the old option and the command's id first, so selecting null leaves the
                // command at Guid.Empty without calling the callback.
                if (_selectedPageSet is not null)
                {
                    _selectedPageSet.IsSelected = false;
                    _command.PageSetId = Guid.Empty;
                }
                _selectedPageSet = value;
                RaisePropertyChanged(()=> SelectedPageSet);
                // Only a non-null selection stores its id and calls _onDone, which has no null
                // check here, so callers must supply it.
                if (_selectedPageSet is not null)
                {
                    _selectedPageSet.IsSelected = true;
                    _command.PageSetId = _selectedPageSet.PageSet.UniqueId;
                    _onDone();
                }
            }
        }

        public bool PageSetsAvailable { get; private set; }

        public string CreatePageSetText { get; private set; }

        public IMvxCommand CreatePageSetCommand { get; }

        public string ParentTitle { get; private set; }

        public CommandHandler Command => _command;

        public string PageTitleText { get; private set; }

        public Type ActualViewModelType => GetType();

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                    return;

                _editor = value;
                RaisePropertyChanged(()=>Editor);
                // Rebuilds the options from the new editor's user; _selectedPageSet and
                // PageSetsAvailable are not reset here.
                _pageSetOptions.Clear();
                foreach (var option in GetPageSetOptions())
                {
                    _pageSetOptions.Add(option);
                }
                if (_createPageSetWizardViewModel is not null)
                {
                    _createPageSetWizardViewModel.Editor = _editor;
                }
            }
        }

        public void Localize()
        {
            PageTitleText = Strings.SwitchPageSetPromptTitle;
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            CreatePageSetText = Strings.CreatePageSet;
        }

        /// <summary>
        /// The query is lazy and reads _editor when it is enumerated; OrderBy uses the default
        /// string comparer, not the ignore-case comparison used for inserts.
        /// </summary>
        IEnumerable<SwitchPageSetOption> GetPageSetOptions()
        {
            var user = _editor.PageSet.User;
            return user
                .PageSets
                .Where(ps => ps.UniqueId != user.PageSet.UniqueId)
                .OrderBy(info => info.FriendlyName)
                .Select(ps => new SwitchPageSetOption(ps));
        }

        void ShowCreatePageSetWizard()
        {
            // Keeps the wizard so Editor changes can be forwarded to it and its choices read when
            // it closes.
            _createPageSetWizardViewModel = new CreatePageSetWizardViewModel(_editor, OnCreatePageSetWizardClosed);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_createPageSetWizardViewModel, null));
        }

        void OnCreatePageSetWizardClosed(ModalResult result)
        {
            // Captures the wizard before the field is cleared, because its selections are still
            // read after the dialog closes.
            var pageVm = _createPageSetWizardViewModel;
            _dialogPresenter.CloseDialog(_createPageSetWizardViewModel);
            _createPageSetWizardViewModel = null;
          
            if (result == ModalResult.Ok)
            {
                var isBundledPageSet = Ioc.CoreIoc.Provider.Resolve<IBundledPageSetService>().IsBundledPageSet(pageVm!.SelectedPageSet);
                // Installs the wizard's chosen page set under the typed name, passing the bundled
                // flag and the negated temp-file flag.
                var newPageSet = _editor.PageSet.User.InstallPageSet(pageVm.SelectedPageSet, pageVm.NewPageSetName, isBundledPageSet, !pageVm.PageSetIsTempFile);
                // Voice assignment and symbol set downloads are started without awaiting, with
                // _logger handed to FireAndForget.
                Ioc.CoreIoc.Provider.Resolve<ISnapSas>().AssignLanguageSpecificVoicesAsync(newPageSet, _editor.PageSet.User).FireAndForget(_logger);
                
                SymbolSetHelper.DownloadRelevantSymbolSetsAsync(newPageSet).FireAndForget(_logger);
                var pageSetOption = new SwitchPageSetOption(newPageSet);
                InsertIntoSortedCollection(pageSetOption);
                // Uses the setter so the new id reaches the command and the completion callback
                // runs.
                SelectedPageSet = pageSetOption;
            }
        }

        /// <summary>
        /// Scans for the first option whose name is greater than or equal to the new one, ignoring
        /// case in the current culture. For example, with Alpha and Delta and a new Charlie, the
        /// loop stops at index 1. An equal name inserts before the existing one, and with no larger
        /// name i ends at Count, so the option is appended.
        /// </summary>
        void InsertIntoSortedCollection(SwitchPageSetOption pageSetOption)
        {
            var i = 0;
            for (; i < _pageSetOptions.Count; ++i)
            {
                if (string.Compare(_pageSetOptions[i].PageSet.FriendlyName, pageSetOption.PageSet.FriendlyName, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    break;
                }
            }

            _pageSetOptions.Insert(i, pageSetOption);
            // The list is now non-empty even if it started empty, so this flag can be raised here.
            PageSetsAvailable = true;
        }
    }

    /// <summary>
    /// A single selectable row that wraps a page set descriptor and raises PropertyChanged only
    /// when IsSelected actually changes.
    /// </summary>
    public class SwitchPageSetOption : INotifyPropertyChanged
    {
        bool _isSelected;

        public SwitchPageSetOption(IPageSetDescriptor pageSet)
        {
            PageSet = pageSet;
            // Text is copied once here, so later changes to the descriptor's name are not
            // reflected.
            Text = pageSet.FriendlyName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IPageSetDescriptor PageSet { get; }

        public string Text { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
