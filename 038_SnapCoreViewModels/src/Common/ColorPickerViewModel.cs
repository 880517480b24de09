/*
 * Backs a colour picker for one colour property of an object. Two ColorCollectionViewModel lists,
 * standard and custom, are built over the same object and property, and this class adds the flow
 * for editing and deleting custom colours. Editing opens a CustomColorDialogViewModel whose close
 * callback stores the chosen colour in the custom palette, unless it is a standard colour, and
 * assigns it to Value. Deleting opens a confirmation alert whose close callback removes the
 * current Value from the custom palette. Each open dialog is held in a field until its callback
 * closes it and clears the field, and the derived flags are re-announced after every change that
 * can alter them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Models;
using Snap.Core.Services;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Common
{
    public class ColorPickerViewModel : LocalizablePropertyViewModel<BritezaColor>
    {
        /// <summary>
        /// Resolved on first use rather than in the constructor, so the presenter is looked up only
        /// when a dialog is actually shown.
        /// </summary>
        private readonly Lazy<IDialogPresenter> _dialogPresenter;

        /// <summary>
        /// Both dialog fields are non-null only while their dialog is open; the close callbacks
        /// reset them to null.
        /// </summary>
        private AlertDialogViewModel _customColorDeleteConfirmationDialog;
        private CustomColorDialogViewModel _customColorDialog;
        private IWritableColorPalette _customColorPalette;

        private string _currentColorTitle;
        private string _customColorsTitle;
        private string _standardColorsTitle;

        private IBritezaImage _deleteImage;
        private IBritezaImage _editImage;

        public ColorPickerViewModel(object propertyObject, string colorProperty, string titleKey, string parentTitleKey,
            IEnumerable<BritezaColor> standardColors = null, IWritableColorPalette customColorPalette = null) :
            base(propertyObject, colorProperty, titleKey, parentTitleKey)
        {
            _dialogPresenter = new Lazy<IDialogPresenter>(() => CoreIoc.Provider.Resolve<IDialogPresenter>());

            // A null list falls back to ColorPalette.Colors, so callers pass colours only when
            // they want a different standard set.
            if (standardColors == null)
                standardColors = ColorPalette.Colors;

            StandardColorsViewModel = new ColorCollectionViewModel(propertyObject, colorProperty, standardColors);

            // Without an injected palette, custom colours persist in the global settings under the
            // "SerializedCustomColors" key, so every picker created without one reads and writes
            // that same key.
            _customColorPalette = customColorPalette ?? new
                PersistedCustomColorPalette((IPersistable)CoreIoc.Provider.Resolve<IGlobalSettings>(),
                "SerializedCustomColors");

            CustomColorsViewModel = new ColorCollectionViewModel(propertyObject, colorProperty,
                _customColorPalette.Colors);

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            DeleteImage = resourceService.GetImage("delete.emf");
            EditImage = resourceService.GetImage("edit.emf");

            EditColorCommand = new MvxCommand(() =>
            {
                // A second Edit while the dialog is still open is ignored;
                // OnCustomColorDialogClosed clears the field, which lets the command open a dialog
                // again.
                if (_customColorDialog != null)
                    return;

                // With no current value, the dialog starts from BritezaColors.Clear.
                _customColorDialog = new CustomColorDialogViewModel((Value ?? BritezaColors.Clear), OnCustomColorDialogClosed);

                var standardDialogInfo = new StandardDialogInfo(_customColorDialog);
                _dialogPresenter.Value.ShowDialog(standardDialogInfo);
            });

            // The command's can-execute is CanDeleteColor, which OnValueChanged refreshes whenever
            // the selection changes.
            DeleteColorCommand = new MvxCommand(() =>
                {
                    _customColorDeleteConfirmationDialog = new AlertDialogViewModel("DeleteColorConfirmationTitle",
                        "DeleteColorPrompt", "GenericDelete", "GenericCancel", OnDeleteColorDialogClosed);
                    _dialogPresenter.Value.ShowDialog(new StandardDialogInfo(_customColorDeleteConfirmationDialog));
                },
                () => CanDeleteColor);
            
            // Runs last because Localize also localizes both collection view models, which must
            // exist by this point.
            Localize();
        }

        public string CurrentColorTitle
        {
            get => _currentColorTitle;
            private set
            {
                if (_currentColorTitle == value)
                    return;
                _currentColorTitle = value;
                RaisePropertyChanged(() => CurrentColorTitle);
            }
        }

        public string CustomColorsTitle
        {
            get => _customColorsTitle;
            private set
            {
                if (_customColorsTitle == value)
                    return;
                _customColorsTitle = value;
                RaisePropertyChanged(() => CustomColorsTitle);
            }
        }

        public string StandardColorsTitle
        {
            get => _standardColorsTitle;
            private set
            {
                if (_standardColorsTitle == value)
                    return;
                _standardColorsTitle = value;
                RaisePropertyChanged(() => StandardColorsTitle);
            }
        }

        /// <summary>
        /// Counts the custom list; the dialog callbacks raise this after adding or removing a
        /// palette colour.
        /// </summary>
        public bool ShowCustomColors => CustomColorsViewModel.Colors.Count() > 0;

        /// <summary>
        /// True only when the selected colour is held in the custom palette, so standard colours
        /// can never be deleted. For example, a null Value or a colour found only in the standard
        /// list gives false.
        /// </summary>
        public bool CanDeleteColor => Value != null && _customColorPalette.Colors.Contains(Value);

        public ColorCollectionViewModel CustomColorsViewModel { get; }

        public ColorCollectionViewModel StandardColorsViewModel { get; }

        public IBritezaImage DeleteImage
        {
            get => _deleteImage;
            set
            {
                if (Equals(_deleteImage, value))
                    return;
                _deleteImage = value;
                RaisePropertyChanged(() => DeleteImage);
            }
        }

        public IBritezaImage EditImage
        {
            get => _editImage;
            set
            {
                if (Equals(_editImage, value))
                    return;
                _editImage = value;
                RaisePropertyChanged(() => EditImage);
            }
        }

        public IMvxCommand EditColorCommand { get; }

        public IMvxCommand DeleteColorCommand { get; }

        /// <summary>
        /// A null Value counts as transparent, as does any colour with an alpha of 0, whatever its
        /// other channels.
        /// </summary>
        public bool CurrentColorIsTransparent => Value == null || Value.A == 0;

        public override void Localize()
        {
            base.Localize();

            CurrentColorTitle = Strings.CurrentColorTitle;
            CustomColorsTitle = Strings.CustomColorsTitle;
            StandardColorsTitle = Strings.StandardColorsTitle;

            StandardColorsViewModel.Localize();
            CustomColorsViewModel.Localize();

            // Also refreshes the text of an open custom-colour dialog; the null check covers the
            // usual case where no dialog is open.
            _customColorDialog?.Localize();
        }

        /// <summary>
        /// After the base handling, refreshes the transparency flag and the delete state;
        /// RaiseCanExecuteChanged makes a bound Delete control query CanDeleteColor again.
        /// </summary>
        protected override void OnValueChanged()
        {
            base.OnValueChanged();
            RaisePropertyChanged(() => CurrentColorIsTransparent);
            
            RaisePropertyChanged(() => CanDeleteColor);
            DeleteColorCommand.RaiseCanExecuteChanged();
        }

        private void OnCustomColorDialogClosed(ModalResult result)
        {
            if ((result == ModalResult.Ok))
            {
                // Only colours missing from the standard list enter the custom palette, and
                // AddOrMoveToFront puts a new or existing custom colour first. For example,
                // picking a colour that is already a standard swatch just selects it and leaves
                // the palette untouched.
                if (StandardColorsViewModel.Colors.Contains(_customColorDialog.CurrentColor) == false)
                {
                    _customColorPalette
                        .AddOrMoveToFront(_customColorDialog.CurrentColor);
                    RaisePropertyChanged(() => ShowCustomColors);
                    RaisePropertyChanged(() => CanDeleteColor);
                }

                // Set after the palette update, so OnValueChanged already sees the new palette
                // when it recomputes CanDeleteColor.
                Value = _customColorDialog.CurrentColor;
            }

            // Runs for every result, so cancelling also closes the dialog. Clearing the field
            // afterwards lets EditColorCommand open another dialog.
            _dialogPresenter.Value.CloseDialog(_customColorDialog);
            _customColorDialog = null;
        }
       
        private void OnDeleteColorDialogClosed(ModalResult result)
        {
            if ((result == ModalResult.Ok))
            {
                // Removes the selected colour from the palette but leaves Value unchanged. Because
                // the colour is no longer in the palette, CanDeleteColor turns false.
                _customColorPalette.RemoveColor(Value);
                RaisePropertyChanged(() => ShowCustomColors);
                RaisePropertyChanged(() => CanDeleteColor);
            }

            // The confirmation dialog is closed and released whatever the result.
            _dialogPresenter.Value.CloseDialog(_customColorDeleteConfirmationDialog);
            _customColorDeleteConfirmationDialog = null;
        }
    }
}
