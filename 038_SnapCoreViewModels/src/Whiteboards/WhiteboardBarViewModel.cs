using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.Locale;
using Snap.Core.WhiteBoard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Snap.Core.ViewModels.Whiteboards
{
    /// <summary>
    /// WhiteboardBarViewModel is in charge of the behaviors of the Whiteboard bar.
    /// It can update whats selected, adds/deletes Whiteboards, etc.
    /// </summary>
    public class WhiteboardBarViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        private readonly CommandDictionary _commands;
        private readonly IWhiteboardEditor _editor;
        private WhiteboardItem _selectedWhiteboardItem;
        private string _backButtonText;
        private string _newWhiteboardText;

        /// <summary>
        /// Constructs a Whiteboard Bar for viewing the current set of whiteboards, as well as
        /// allowing the user to switch between them or create/delete Whiteboards.
        /// </summary>
        /// <param name="editor">The WhiteboardEditor instance containing the Whiteboards that should be displayed.</param>
        public WhiteboardBarViewModel(IWhiteboardEditor editor)
        {
            _editor = editor;
            _commands = new CommandDictionary();
            Whiteboards = new ObservableCollection<WhiteboardItem>();
            // Both editor subscriptions are removed in Dispose.
            _editor.CurrentWhiteboardUpdated += OnSelectedWhiteboardEdited;
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            // In right-to-left layouts the next-arrow image serves as the back image.
            BackImage = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft
                ? resourceService.GetImage("next_arrow_white.emf")
                : resourceService.GetImage("back_arrow_white.emf");
            NewWhiteboardImage = resourceService.GetImage("whiteboard_new.emf");
            // Filled before subscribing to CollectionChanged. This also sets the editor's current
            // whiteboard through the SelectedWhiteboardItem setter.
            PopulateWhiteboardItems();
            ((INotifyCollectionChanged)_editor.Whiteboards).CollectionChanged += OnWhiteboardsCollectionChanged;
            Localize();
        }

        /// <summary>
        /// A command to call the WhiteboardEditor AddNewWhiteboard command.
        /// </summary>
        public IMvxCommand AddNewWhiteboardCommand =>
            _commands.Get(() =>
            {
                _editor.AddNewWhiteboard();
            });

        /// <summary>
        /// A command to call the WhiteboardEditor Exit command.
        /// </summary>
        public IMvxCommand ExitWhiteboardCommand =>
            _commands.Get(() =>
            {
                _editor.OnExit();
            });

        /// <summary>
        /// A readonly, observable collection of WhiteboardItems to display in the WhiteBoard bar.
        /// </summary>
        public ObservableCollection<WhiteboardItem> Whiteboards { get; }

        /// <summary>
        /// A readonly WhiteboardItem representing what item has been selected by the user.
        /// This can be changed to update what Whiteboard is being displayed to the user.
        /// </summary>
        public WhiteboardItem SelectedWhiteboardItem
        {
            get => _selectedWhiteboardItem;
            set
            {
                // Reselecting the same item is a no-op and does not call the editor.
                if (Equals(_selectedWhiteboardItem, value))
                {
                    return;
                }

                // Detaches from the old board first, so edits to a deselected board no longer
                // regenerate the selected thumbnail.
                if (_selectedWhiteboardItem != null)
                {
                    _selectedWhiteboardItem.Whiteboard.DoodlePaths.CollectionChanged -= OnSelectedWhiteboardEdited;
                    _selectedWhiteboardItem.Whiteboard.Images.CollectionChanged -= OnSelectedWhiteboardEdited;
                }

                // The editor is switched before the field changes and before the view is notified.
                _editor.SetCurrentWhiteboard(value?.Whiteboard);
                _selectedWhiteboardItem = value;
                RaisePropertyChanged(() => SelectedWhiteboardItem);

                // A null selection leaves no board subscriptions attached.
                if (value == null)
                {
                    return;
                }

                _selectedWhiteboardItem.Whiteboard.DoodlePaths.CollectionChanged += OnSelectedWhiteboardEdited;
                _selectedWhiteboardItem.Whiteboard.Images.CollectionChanged += OnSelectedWhiteboardEdited;
            }
        }

        public readonly BritezaColor BackButtonColor = BritezaColors.Dusk;

        public readonly BritezaColor BackgroundColor = BritezaColors.Mist;

        public readonly BritezaColor BackTextColor = BritezaColors.White;

        public readonly BritezaColor NewButtonColor = BritezaColors.WhiteboardBarNewGreen;

        public readonly BritezaColor NewTextColor = BritezaColors.Space;

        public string BackButtonText
        {
            get => _backButtonText;
            private set
            {
                if (string.Equals(_backButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _backButtonText = value;
                RaisePropertyChanged(nameof(BackButtonText));
            }
        }

        public string NewWhiteboardText
        {
            get => _newWhiteboardText;
            private set
            {
                if (string.Equals(_newWhiteboardText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _newWhiteboardText = value;
                RaisePropertyChanged(nameof(NewWhiteboardText));
            }
        }

        public IBritezaImage BackImage { get; }

        public IBritezaImage NewWhiteboardImage { get; }

        /// <summary>
        /// Detaches from the editor and the selected board. The Whiteboards collection is left as
        /// is.
        /// </summary>
        public void Dispose()
        {
            _editor.CurrentWhiteboardUpdated -= OnSelectedWhiteboardEdited;
            ((INotifyCollectionChanged)_editor.Whiteboards).CollectionChanged -= OnWhiteboardsCollectionChanged;
            if (_selectedWhiteboardItem != null)
            {
                _selectedWhiteboardItem.Whiteboard.DoodlePaths.CollectionChanged -= OnSelectedWhiteboardEdited;
                _selectedWhiteboardItem.Whiteboard.Images.CollectionChanged -= OnSelectedWhiteboardEdited;
            }
            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            BackButtonText = Strings.BackTitle;
            NewWhiteboardText = Strings.NewWhiteboardTitle;
        }

        /// <summary>
        /// itemIndex is the position in Whiteboards, which is ordered newest first, not the
        /// editor's index.
        /// </summary>
        public delegate void SelectedWhiteboardUpdatedHandler(WhiteboardItem item, int itemIndex);

        public event SelectedWhiteboardUpdatedHandler SelectedWhiteboardUpdated;

        /// <summary>
        /// Determines if one of the WhiteboardItems with the specified UniqueId is currently in the
        /// Whiteboards collecion. If it is, it is set to SelectedWhiteboardItem
        /// </summary>
        /// <param name="whiteboardUniqueId">The UniqueId of the Whiteboard to select.</param>
        public void SelectWhiteboard(Guid whiteboardUniqueId)
        {
            WhiteboardItem itemToSelect = Whiteboards.FirstOrDefault(wi => wi.Whiteboard.UniqueId.Equals(whiteboardUniqueId));

            if (itemToSelect != null)
            {
                SelectedWhiteboardItem = itemToSelect;
            }
        }

        /// <summary>
        /// Requires a non-null selection. It is reached from the editor's update event and from
        /// changes to the selected board's DoodlePaths or Images.
        /// </summary>
        public void OnSelectedWhiteboardEdited()
        {
            SelectedWhiteboardItem.UpdateItemBitmap(_editor);
            SelectedWhiteboardUpdated?.Invoke(_selectedWhiteboardItem, Whiteboards.IndexOf(_selectedWhiteboardItem));
        }

        private void OnSelectedWhiteboardEdited(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnSelectedWhiteboardEdited();
        }

        private void PopulateWhiteboardItems()
        {
            // Reversed so the editor's last board appears first. For example, editor [A, B, C]
            // becomes bar [C, B, A], and C is selected.
            for (int i = _editor.Whiteboards.Count - 1; i >= 0; i--)
            {
                Whiteboards.Add(new WhiteboardItem(_editor.Whiteboards[i]));
            }

            // Throws when the editor has no whiteboards, so at least one must exist here.
            SelectedWhiteboardItem = Whiteboards[0];
        }

        /// <summary>
        /// Called when the Whiteboard collection on the WhiteboardEditor is updated.
        /// This covers the initial creation of the whiteboard(s), as well as subsequent
        /// additions or deletions by the user.
        /// The new/current whiteboard is always set as the current item.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">Whiteboard collection arguments.</param>
        private void OnWhiteboardsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            WhiteboardItem newItem;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the first added item is handled. It goes to the front to keep
                    // newest-first order and becomes the selection.
                    newItem = new WhiteboardItem(e.NewItems[0] as Whiteboard);
                    Whiteboards.Insert(0, newItem);
                    SelectedWhiteboardItem = newItem;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < Whiteboards.Count; i++)
                    {
                        // Matched by Equals on the Whiteboard. Only the first removed item is
                        // handled.
                        if (Whiteboards[i].Whiteboard.Equals(e.OldItems[0] as Whiteboard))
                        {
                            WhiteboardItem whiteboardToRemove = Whiteboards[i];
                            int itemRemovedIndex = Whiteboards.IndexOf(whiteboardToRemove);
                            Whiteboards.Remove(whiteboardToRemove);

                            if (Whiteboards.Any())
                            {
                                // Selects the neighbour toward the front. For example, in [C, B,
                                // A] removing B at index 1 leaves [C, A] and selects C. Removing
                                // index 0 selects the new index 0. Selection moves even if the
                                // removed item was not selected, and stays unchanged when none
                                // remain.
                                SelectedWhiteboardItem = Whiteboards[Math.Max(itemRemovedIndex - 1, 0)];
                            }

                            return;
                        }
                    }
                    // No matching item means nothing to remove.
                    return;
                case NotifyCollectionChangedAction.Reset:
                    // Rebuilt from the editor. The new selection replaces the old one, detaching
                    // the old board's handlers.
                    Whiteboards.Clear();
                    if (_editor.Whiteboards.Count > 0)
                    {
                        PopulateWhiteboardItems();
                    }
                    break;
            }
        }
    }
}
