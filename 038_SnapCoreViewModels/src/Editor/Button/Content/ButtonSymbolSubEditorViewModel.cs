/*
 * Drives the symbol part of a button editor. A one-way binding mirrors LanguageModel, Label, Image
 * and ImageOwnership from the shared ButtonSelections into this view model. User changes to Image
 * and ImageOwnership are written back to ButtonSelections, and image updates become per-button
 * editing operations through the "Image" model updater. A standalone SymbolPickerViewModel uses
 * this object as its delegate, and its reselection event can reset a text-only SmartSym layout.
 * Whether the symbol follows the label search is held in ImageOwnership, and Dispose undoes the
 * registration, binding and subscription made in the constructor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Button.Content
{
    public class ButtonSymbolSubEditorViewModel : BaseButtonEditorViewModel, ISymbolPickerViewModelDelegate, IImageTarget
    {
        /// <summary>
        /// Shared by every instance and filled once in the static constructor with four
        /// view-model/model property pairs.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonSymbolSubEditorViewModel, ButtonSelections>
            ButtonSelectionsBindingDescription;
        private SimpleOneWayBindingContext<ButtonSymbolSubEditorViewModel, ButtonSelections>
            _buttonSelectionsBinding;

        private IBritezaImage _image;
        private ButtonPropertyOwnership _imageOwnership;
        private SymbolPickerViewModel _standaloneSymbolPickerViewModel;
        private string _imageHeadingLabel;
        private string _label;
        private string _symbolSearchTerm;
        private ILanguageModel _languageModel;

        public ButtonSymbolSubEditorViewModel(IPageSetEditor editor, ButtonSelections buttonSelections)
            : base(editor, buttonSelections)
        {
            // A null selection set gets no updater, but the base constructor and the binding
            // context still receive the null.
            if (buttonSelections != null)
                buttonSelections.RegisterModelUpdater("Image", OnUpdateModelImage);

            _buttonSelectionsBinding =
                new SimpleOneWayBindingContext
                    <ButtonSymbolSubEditorViewModel, ButtonSelections>(this, buttonSelections,
                        ButtonSelectionsBindingDescription);

            // The picker gets this object as its delegate, so it reads CanEditSymbol and
            // SelectSymbolAndConfirm from here.
            StandaloneSymbolPickerViewModel =
                new SymbolPickerViewModel(nameof(ButtonSymbolSubEditorViewModel), this, true);

            StandaloneSymbolPickerViewModel.ImageReselectedEvent += OnImageReselected;

            // Seeds the search term from Label after the binding context exists, so it starts from
            // whatever label the binding has supplied by then; later Label changes do not update
            // it.
            SymbolSearchTerm = Label;

            // Must come after the picker is created, because OnLocalize calls TryLocalize on it.
            Localize();
        }

        public SymbolPickerViewModel StandaloneSymbolPickerViewModel
        {
            get => _standaloneSymbolPickerViewModel;
            private set
            {
                if (Equals(_standaloneSymbolPickerViewModel, value))
                    return;
                _standaloneSymbolPickerViewModel = value;
                RaisePropertyChanged(nameof(StandaloneSymbolPickerViewModel));
            }
        }

        /// <summary>
        /// The string label holding the heading for the image picker.
        /// </summary>
        public string ImageHeadingLabel
        {
            get => _imageHeadingLabel;
            private set
            {
                if (string.Equals(_imageHeadingLabel, value, System.StringComparison.Ordinal)) return;
                _imageHeadingLabel = value;
                RaisePropertyChanged(nameof(ImageHeadingLabel));
            }
        }

        /// <summary>
        /// The current label.
        /// </summary>
        public string Label
        {
            get => _label;
            // Unlike Image and ImageOwnership, setting Label only raises the change and is not
            // written to ButtonSelections; OnUpdateModelImage reads it when the symbol was set by
            // search.
            set
            {
                if (string.Equals(_label, value, System.StringComparison.Ordinal)) return;
                _label = value;
                RaisePropertyChanged(nameof(Label));
            }
        }

        /// <summary>
        /// The current ownership state for the symbol; notifies <see cref="SymbolFollowsSearchTerm"/>
        /// </summary>
        public ButtonPropertyOwnership ImageOwnership
        {
            get => _imageOwnership;
            set
            {
                if (_imageOwnership == value) return;
                _imageOwnership = value;
                // SymbolFollowsSearchTerm is derived from ImageOwnership, so its change is raised
                // here too.
                RaisePropertyChanged(nameof(SymbolFollowsSearchTerm));
                RaisePropertyChanged(nameof(ImageOwnership));

                // Pushed to ButtonSelections only after the notifications; a value equal to the
                // current field returns early above and is not written back.
                ButtonSelections.ImageOwnership = _imageOwnership;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Teardown mirrors the constructor: updater first, then the binding, then the
                // picker's event subscription.
                ButtonSelections?.UnRegisterModelUpdater(OnUpdateModelImage);
                _buttonSelectionsBinding?.Dispose();
                _buttonSelectionsBinding = null;

                StandaloneSymbolPickerViewModel.ImageReselectedEvent -= OnImageReselected;
                // Setting null through the property raises the StandaloneSymbolPickerViewModel
                // change notification.
                StandaloneSymbolPickerViewModel = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnLocalize()
        {
            ImageHeadingLabel = Strings.ContentHeader_Image;
            StandaloneSymbolPickerViewModel.TryLocalize();
            base.OnLocalize();
        }

        /// <summary>
        /// Builds one operation per selected button under the "PageContentImageChangeDescription"
        /// key. newValue is cast to IBritezaImage, so a null image passes through as null.
        /// </summary>
        protected void OnUpdateModelImage(List<ButtonSelections.ButtonSelection> source,
            PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            ButtonEditingOperation buttonEditingOperation;
            // When the symbol came from the label search, the operation updates label and image
            // together using the current Label; otherwise only the image changes.
            if (SymbolAutoSetBySearch)
            {
                buttonEditingOperation = ((ButtonEditingOperation)
                                          ((Snap.Core.EntityModel.Button button,
                                              string opDescKey) => button.FactoryChangeLabelAndImageOperation(
                                              Label, (IBritezaImage)newValue, opDescKey)));
            }
            else
            {
                buttonEditingOperation = ((ButtonEditingOperation)
                                          ((Snap.Core.EntityModel.Button button,
                                              string opDescKey) =>
                                          button.FactoryChangeImageOperation((IBritezaImage)newValue,
                                              opDescKey)));
            }

            AddOperationForEachButton(source, buttonEditingOperation,
                "PageContentImageChangeDescription");
        }

        private void OnImageReselected(IBritezaImage image)
        {
            // Null images are ignored, and only a TextOnly layout is cleared; any other SmartSym
            // layout is left in place.
            if (image == null) return;

            /*clear the PSL upon symbol selection so that SmartSym will update
                         necessary if user has selected "No Symbol" (clearing the layout to None) and then
                         picks a symbol from the symbol browser*/
            if (ButtonSelections.SmartSymLayout == SmartSymLayout.TextOnly)
                ButtonSelections.SmartSymLayout = null;
        }

        public IBritezaImage Image
        {
            get => _image;
            set
            {
                if (Equals(_image, value)) return;
                _image = value;
                RaisePropertyChanged(nameof(Image));

                // The field and notification update first, then the value is pushed to
                // ButtonSelections for the selected buttons.
                ButtonSelections.Image = _image;
            }
        }

        /// <summary>
        /// The search term to use when doing a symbol search for automatic label symbolization.
        /// </summary>
        public string SymbolSearchTerm
        {
            get => _symbolSearchTerm;
            set
            {
                if (string.Equals(_symbolSearchTerm, value, System.StringComparison.Ordinal)) return;
                _symbolSearchTerm = value;
                RaisePropertyChanged(nameof(SymbolSearchTerm));
            }
        }

        public ILanguageModel LanguageModel
        {
            get => _languageModel;
            set
            {
                if (Equals(_languageModel, value)) return;
                _languageModel = value;
                RaisePropertyChanged(nameof(LanguageModel));
            }
        }

        /// <summary>
        /// whether or not the symbol should follow the results of the AutoComplete search term.
        /// Controls the state of a "Follow?" switch.
        /// </summary>
        public bool SymbolFollowsSearchTerm
        {
            // Example: NotSet and SymbolSearch both read as true; only User reads as false.
            get => ImageOwnership != ButtonPropertyOwnership.User;
            set
            {
                if (SymbolFollowsSearchTerm == value)
                    return;

                // Turning following on picks NotSet rather than SymbolSearch, which only
                // SymbolAutoSetBySearch sets. The ImageOwnership setter already raises this
                // property's change, so a second notice follows.
                ImageOwnership = value ? ButtonPropertyOwnership.NotSet : ButtonPropertyOwnership.User;
                RaisePropertyChanged(nameof(SymbolFollowsSearchTerm));
            }
        }

        private bool _symbolAutoSetBySearch;

        public bool SymbolAutoSetBySearch
        {
            // The getter is private: within this class it is read only by OnUpdateModelImage, to
            // choose which operation to build.
            private get => _symbolAutoSetBySearch;
            set
            {
                if (_symbolAutoSetBySearch == value) return;

                _symbolAutoSetBySearch = value;

                RaisePropertyChanged(nameof(SymbolAutoSetBySearch));
                // Only true changes ownership, forcing SymbolSearch; setting false leaves
                // ImageOwnership as it was.
                if (value)
                {
                    ImageOwnership = ButtonPropertyOwnership.SymbolSearch;
                }

            }
        }

        /// <summary>
        /// Symbol editing is always allowed from this editor.
        /// </summary>
        bool ISymbolPickerViewModelDelegate.CanEditSymbol => true;

        // Not set: choosing a symbol here does not confirm the editor.
        System.Windows.Input.ICommand ISymbolPickerViewModelDelegate.SelectSymbolAndConfirm => null;

        public BritezaSize GetTargetSize()
        {
            // Only selections that are ElementPlacement instances count toward the size; OfType
            // filters out the rest.
            return CustomImageSizeHelper.GetTargetSize(ButtonSelections.Selections.OfType<ElementPlacement>());
        }

        /// <summary>
        /// Runs once before the first instance is built, so the description is ready when the
        /// constructor creates the binding context. Each pair maps a view-model property to the
        /// ButtonSelections property of the same name.
        /// </summary>
        static ButtonSymbolSubEditorViewModel()
        {
            var description = new SimpleOneWayBindingDescription<ButtonSymbolSubEditorViewModel, ButtonSelections>();
            description.Add(vm => vm.LanguageModel, m => m.LanguageModel);
            description.Add(vm => vm.Label, m => m.Label);
            description.Add(vm => vm.Image, m => m.Image);
            description.Add(vm => vm.ImageOwnership, m => m.ImageOwnership);
            ButtonSelectionsBindingDescription = description;
        }
    }
}
