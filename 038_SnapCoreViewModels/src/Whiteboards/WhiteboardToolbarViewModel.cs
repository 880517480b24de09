/*
 * Keeps a whiteboard toolbar in step with an IWhiteboardEditor and lets the toolbar drive it: pen
 * colours, thickness, eraser, clear, and adding or editing images. The tool properties have no
 * backing fields; getters read the editor, and setters call the editor's Set methods and raise
 * change notifications. A binding description, built once in the static constructor, pairs these
 * properties with the matching editor properties. The binding context created in the constructor
 * uses it. The current whiteboard's doodle and image collections are watched so that the Erase,
 * Clear and Edit Images commands can be enabled, and so the toolbar can fall back to the default
 * pen when the active tool's content disappears. Choosing an image or a thickness opens a
 * positioned dialog through the dialog presenter, and its close callback restores or sets the
 * tools.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.WhiteBoard;
using MvvmCross.Commands;
using SkiaSharp;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Whiteboards
{
    /// <summary>
    /// Also serves as an IImageTarget, reporting the size of the editor's current canvas through
    /// GetTargetSize.
    /// </summary>
    public sealed class WhiteboardToolbarViewModel : SnapViewModelBase, ILocalizable, IDisposable, IImageTarget
    {
        /// <summary>
        /// Shared by every instance and filled only by the static constructor, so the property
        /// pairs are described once rather than per toolbar.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<WhiteboardToolbarViewModel, IWhiteboardEditor> _bindingDescription;
        /// <summary>
        /// Command properties fetch their commands from here, keyed by the property's own name.
        /// </summary>
        private readonly CommandDictionary _commands;
        private readonly IDialogPresenter _dialogPresenter;
        private readonly IWhiteboardEditor _editor;
        private readonly CultureInfo _localizationCulture;

        /// <summary>
        /// Released and set to null in Dispose, so a second Dispose call skips it.
        /// </summary>
        private SimpleOneWayBindingContext<WhiteboardToolbarViewModel, IWhiteboardEditor> _bindingContext;
        private CameraPermissionDialogViewModel _cameraPermissionDialogViewModel;
        private Whiteboard _currentWhiteboard;
        private bool _hasDoodles;
        private bool _hasImages;
        private bool _showCameraPermissionDialog;

        /// <summary>
        /// Fixed colours exposed for the view to draw the toolbar and its pen swatches.
        /// </summary>
        public readonly BritezaColor BackgroundColor = BritezaColors.Frost;
        public readonly BritezaColor BlackColor = PenColors.Black.ToBritezaColor();
        public readonly BritezaColor BlueColor = PenColors.Blue.ToBritezaColor();
        public readonly BritezaColor GreenColor = PenColors.Green.ToBritezaColor();
        public readonly BritezaColor RedColor = PenColors.Red.ToBritezaColor();
        public readonly BritezaColor SelectedBlackColor = BritezaColors.Heron;
        public readonly BritezaColor SelectedNonBlackColor = BritezaColors.Dusk;
        public readonly BritezaColor SelectedToolColor = BritezaColors.Mist;
        public readonly BritezaColor TextColor = BritezaColors.Space;
        public readonly BritezaColor WhiteColor = PenColors.White.ToBritezaColor();
        public readonly BritezaColor YellowColor = PenColors.Yellow.ToBritezaColor();

        /// <summary>
        /// Snapshot of the pen state taken by AddImage just before it switches to the image tool.
        /// OnWhiteboardImageChooserClosed reads it back when the chooser does not end with Ok.
        /// </summary>
        private SKColor _preAddImageDoodleColor;

        private DoodleTool _preAddImageDoodleTool;

        private WhiteboardTool _preAddImageWhiteboardTool;

        public WhiteboardToolbarViewModel(IWhiteboardEditor editor, PageSetViewModel pageSetViewModel, CultureInfo localizationCulture)
        {
            _editor = editor;
            PageSetViewModel = pageSetViewModel;
            // The dialog presenter is resolved once here and used for every dialog this toolbar
            // opens or closes.
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            _localizationCulture = localizationCulture;
            _commands = new CommandDictionary();

            IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            EraseImage = resourceService.GetImage("whiteboard_erase.emf");
            ClearImage = resourceService.GetImage("whiteboard_clear.emf");
            EditImagesImage = resourceService.GetImage("whiteboard_edit_image.emf");
            AddImageImage = resourceService.GetImage("whiteboard_add_image.emf");

            _bindingContext = new SimpleOneWayBindingContext<WhiteboardToolbarViewModel, IWhiteboardEditor>(this, _editor, _bindingDescription, true);
            // Fills the five text properties for the culture given here, which stays fixed for the
            // object's lifetime.
            Localize();
        }

        public PageSetViewModel PageSetViewModel { get; }

        public Whiteboard CurrentWhiteboard
        {
            get { return _currentWhiteboard; }
            set
            {
                // Assigning the same whiteboard again returns early, so its handlers are never
                // attached twice.
                if (Equals(_currentWhiteboard, value))
                    return;

                // Handlers are detached from the previous board so that its later changes no
                // longer toggle HasDoodles or HasImages.
                if (_currentWhiteboard != null)
                {
                    // Unsubscribe
                    _currentWhiteboard.DoodlePaths.CollectionChanged -= OnDoodlePathsChanged;
                    _currentWhiteboard.Images.CollectionChanged -= OnImagesChanged;
                }

                _currentWhiteboard = value;
                RaisePropertyChanged(nameof(CurrentWhiteboard));

                // When set to null, no handlers stay attached and HasDoodles and HasImages keep
                // their last values.
                if (_currentWhiteboard == null)
                    return;

                _currentWhiteboard.DoodlePaths.CollectionChanged += OnDoodlePathsChanged;
                _currentWhiteboard.Images.CollectionChanged += OnImagesChanged;

                // No collection event has fired yet for the new board, so both flags are computed
                // from its present contents.
                HasDoodles = _currentWhiteboard.DoodlePaths.Any();
                HasImages = _currentWhiteboard.Images.Any();
            }
        }

        public bool HasDoodles
        {
            get { return _hasDoodles; }
            private set
            {
                if (_hasDoodles == value)
                    return;

                _hasDoodles = value;
                // The Erase and Clear commands use HasDoodles as their can-execute test, so their
                // notifications are raised with it.
                RaisePropertyChanged(nameof(EraseCommand));
                RaisePropertyChanged(nameof(ClearCommand));
                RaisePropertyChanged(nameof(HasDoodles));

                // If the last doodle is removed while the eraser is active, the toolbar switches
                // back to the default pen at medium width. With a pen or thickness tool selected,
                // nothing changes.
                if (!_hasDoodles && WhiteboardTool == WhiteboardTool.Doodle && DoodleTool == DoodleTool.Eraser)
                    ResetTool();
            }
        }

        public bool HasImages
        {
            get { return _hasImages; }
            private set
            {
                if (_hasImages == value)
                    return;

                _hasImages = value;
                RaisePropertyChanged(nameof(EditImagesCommand));
                RaisePropertyChanged(nameof(HasImages));

                // Same fallback for images: losing the last image while Edit Images is active
                // resets to the default pen.
                if (!_hasImages && WhiteboardTool == WhiteboardTool.Image && ImageTool == ImageTool.EditImages)
                    ResetTool();
            }
        }

        public WhiteboardTool WhiteboardTool
        {
            get { return _editor.WhiteboardTool; }
            // There is no equality check, so every assignment calls the editor and raises both
            // notifications, even when the tool is unchanged.
            set
            {
                _editor.SetWhiteboardTool(value);
                RaisePropertyChanged(nameof(AddImageCommand));
                RaisePropertyChanged(nameof(WhiteboardTool));
            }
        }

        public DoodleTool DoodleTool
        {
            get { return _editor.DoodleTool; }
            set
            {
                // Setters chain downward: DoodleColor sets DoodleTool to Pen, and DoodleTool
                // sets WhiteboardTool to Doodle. Picking a colour therefore always leaves the
                // eraser, thickness and image tools.
                WhiteboardTool = WhiteboardTool.Doodle;
                _editor.SetDoodleTool(value);
                RaisePropertyChanged(nameof(AddImageCommand));
                RaisePropertyChanged(nameof(DoodleTool));
            }
        }

        public SKColor DoodleColor
        {
            get { return _editor.DoodleColor; }
            set
            {
                DoodleTool = DoodleTool.Pen;
                _editor.SetDoodleColor(value);
                RaisePropertyChanged(nameof(AddImageCommand));
                RaisePropertyChanged(nameof(DoodleColor));
            }
        }

        public float DoodleWidth
        {
            get { return _editor.DoodleWidth; }
            set
            {
                // While the eraser is active, the new width is not passed to the editor. Only the
                // change notification is raised.
                if (DoodleTool != DoodleTool.Eraser)
                {
                    DoodleTool = DoodleTool.Pen;
                    _editor.SetDoodleWidth(value);
                }

                RaisePropertyChanged(nameof(DoodleWidth));
            }
        }

        public ImageTool ImageTool
        {
            get { return _editor.ImageTool; }
            set
            {
                // Choosing any image tool first switches the whiteboard tool to Image, in the same
                // way the doodle setters switch it to Doodle.
                WhiteboardTool = WhiteboardTool.Image;
                _editor.SetImageTool(value);
                RaisePropertyChanged(nameof(ImageTool));
            }
        }

        /// <summary>
        /// Supplied by the view. It is handed to the thickness dialog so that the presenter can ask
        /// where to place the menu.
        /// </summary>
        private Func<BritezaPoint> _getThicknessMenuPosition;

        public Func<BritezaPoint> GetThicknessMenuPosition
        {
            get
            {
                return _getThicknessMenuPosition;
            }
            set
            {
                if (Equals(_getThicknessMenuPosition, value))
                    return;

                _getThicknessMenuPosition = value;
                RaisePropertyChanged(nameof(ChangeThicknessCommand));
                RaisePropertyChanged(nameof(GetThicknessMenuPosition));
            }
        }

        /// <summary>
        /// Backing field for GetImageMenuPosition, which is handed to the image chooser dialog in
        /// the same way.
        /// </summary>
        private Func<BritezaPoint> _getAddImageMenuPosition;

        public Func<BritezaPoint> GetImageMenuPosition
        {
            get
            {
                return _getAddImageMenuPosition;
            }
            set
            {
                if (Equals(_getAddImageMenuPosition, value))
                    return;

                _getAddImageMenuPosition = value;
                RaisePropertyChanged(nameof(AddImageCommand));
                RaisePropertyChanged(nameof(GetImageMenuPosition));
            }
        }

        private WhiteboardImageChooserViewModel _whiteboardImageChooserViewModel;

        /// <summary>
        /// Non-null only while the image chooser is open: AddImage creates it and
        /// OnWhiteboardImageChooserClosed clears it.
        /// </summary>
        public WhiteboardImageChooserViewModel WhiteboardImageChooserViewModel
        {
            get { return _whiteboardImageChooserViewModel; }
            private set
            {
                if (Equals(_whiteboardImageChooserViewModel, value))
                    return;

                _whiteboardImageChooserViewModel = value;
                RaisePropertyChanged(nameof(AddImageCommand));
                RaisePropertyChanged(nameof(WhiteboardImageChooserViewModel));
            }
        }

        private WhiteboardThicknessPickerViewModel _whiteboardThicknessPickerViewModel;

        /// <summary>
        /// Non-null only while the thickness picker is open: OpenThicknessPicker creates it and
        /// OnThicknessPickerClosed clears it.
        /// </summary>
        public WhiteboardThicknessPickerViewModel WhiteboardThicknessPickerViewModel
        {
            get { return _whiteboardThicknessPickerViewModel; }
            private set
            {
                if (Equals(_whiteboardThicknessPickerViewModel, value))
                    return;

                _whiteboardThicknessPickerViewModel = value;
                RaisePropertyChanged(nameof(ChangeThicknessCommand));
                RaisePropertyChanged(nameof(WhiteboardThicknessPickerViewModel));
            }
        }

        private string _thicknessText;

        public string ThicknessText
        {
            get { return _thicknessText; }
            private set
            {
                // Ordinal comparison means that relocalizing to identical text raises no
                // notification. The four text properties below follow the same pattern.
                if (String.Equals(_thicknessText, value, StringComparison.Ordinal))
                    return;

                _thicknessText = value;
                RaisePropertyChanged(nameof(ThicknessText));
            }
        }

        private string _eraseText;

        public string EraseText
        {
            get { return _eraseText; }
            private set
            {
                if (String.Equals(_eraseText, value, StringComparison.Ordinal))
                    return;

                _eraseText = value;
                RaisePropertyChanged(nameof(EraseText));
            }
        }

        private string _clearText;

        public string ClearText
        {
            get { return _clearText; }
            private set
            {
                if (String.Equals(_clearText, value, StringComparison.Ordinal))
                    return;

                _clearText = value;
                RaisePropertyChanged(nameof(ClearText));
            }
        }

        private string _editImagesText;

        public string EditImagesText
        {
            get { return _editImagesText; }
            private set
            {
                if (String.Equals(_editImagesText, value, StringComparison.Ordinal))
                    return;

                _editImagesText = value;
                RaisePropertyChanged(nameof(EditImagesText));
            }
        }

        private string _addImageText;

        public string AddImageText
        {
            get { return _addImageText; }
            private set
            {
                if (String.Equals(_addImageText, value, StringComparison.Ordinal))
                    return;

                _addImageText = value;
                RaisePropertyChanged(nameof(AddImageText));
            }
        }

        public IMvxCommand RedCommand
        {
            get
            {
                // Each colour command goes through the DoodleColor setter. Tapping red while
                // erasing therefore switches to the pen, with the Doodle tool and red.
                return _commands.Get(() =>
                {
                    DoodleColor = PenColors.Red;
                }, nameof(RedCommand));
            }
        }

        public IMvxCommand YellowCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    DoodleColor = PenColors.Yellow;
                }, nameof(YellowCommand));
            }
        }

        public IMvxCommand BlueCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    DoodleColor = PenColors.Blue;
                }, nameof(BlueCommand));
            }
        }

        public IMvxCommand GreenCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    DoodleColor = PenColors.Green;
                }, nameof(GreenCommand));
            }
        }

        public IMvxCommand WhiteCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    DoodleColor = PenColors.White;
                }, nameof(WhiteCommand));
            }
        }

        public IMvxCommand BlackCommand
        {
            get
            {
                return _commands.Get(() =>
                {
                    DoodleColor = PenColors.Black;
                }, nameof(BlackCommand));
            }
        }

        public IMvxCommand ChangeThicknessCommand
        {
            get
            {
                // There is no can-execute test, so the thickness picker can be opened at any time.
                return _commands.Get(OpenThicknessPicker, nameof(ChangeThicknessCommand));
            }
        }

        public IMvxCommand EraseCommand
        {
            get
            {
                // Enabled only while the current whiteboard has at least one doodle path.
                return _commands.Get(Eraser, () => HasDoodles, nameof(EraseCommand));
            }
        }

        public IMvxCommand ClearCommand
        {
            get
            {
                return _commands.Get(Clear, () => HasDoodles, nameof(ClearCommand));
            }
        }

        public IMvxCommand EditImagesCommand
        {
            // Enabled only while the current whiteboard has at least one image.
            get { return _commands.Get(EditImages, () => HasImages, nameof(EditImagesCommand)); }
        }

        public IMvxCommand AddImageCommand
        {
            // There is no can-execute test here, although several setters raise this command's
            // notification.
            get { return _commands.Get(AddImage, nameof(AddImageCommand)); }
        }

        public IBritezaImage EraseImage { get; }

        public IBritezaImage ClearImage { get; }

        public IBritezaImage EditImagesImage { get; }

        public IBritezaImage AddImageImage { get; }

        public bool ShowCameraPermissionDialog
        {
            get { return _showCameraPermissionDialog; }
            set
            {
                // Assigning the same value again does nothing, including the close step below.
                if (_showCameraPermissionDialog == value)
                    return;

                _showCameraPermissionDialog = value;
                RaisePropertyChanged(nameof(AddImageCommand));
                RaisePropertyChanged(nameof(ShowCameraPermissionDialog));

                // Turning the flag on cancels the open image chooser. The flag is turned off
                // later, in OnWhiteboardImageChooserClosed, by writing the field directly, so that
                // change raises no notification.
                if (_showCameraPermissionDialog)
                    WhiteboardImageChooserViewModel.Close(ModalResult.Cancel);
            }
        }

        public void Dispose()
        {
            // The dialog view model is disposed here as well as forgotten, unlike in
            // OnCameraPermissionDialogClosed, which only drops the reference.
            _bindingContext?.Dispose();
            _bindingContext = null;

            _cameraPermissionDialogViewModel?.Dispose();
            _cameraPermissionDialogViewModel = null;

            // The handlers are detached, but the whiteboard reference itself is kept.
            if (_currentWhiteboard != null)
            {
                // Unsubscribe
                _currentWhiteboard.DoodlePaths.CollectionChanged -= OnDoodlePathsChanged;
                _currentWhiteboard.Images.CollectionChanged -= OnImagesChanged;
            }
        }

        public BritezaSize GetTargetSize()
        {
            // The cast throws InvalidCastException if the editor's current canvas is not a
            // WhiteboardAtom.
            SKSize size = ((WhiteboardAtom)_editor.CurrentWhiteboardCanvas).GetSize();
            return new BritezaSize(size.Width, size.Height);
        }

        public void Localize()
        {
            // Each text comes from a fixed resource key. This method can run again later, through
            // ILocalizable, using the culture captured in the constructor.
            ThicknessText = Localizer.Instance.Localize("ThicknessTitle", _localizationCulture);
            EraseText = Localizer.Instance.Localize("EraseTitle", _localizationCulture);
            ClearText = Localizer.Instance.Localize("ClearTitle", _localizationCulture);
            EditImagesText = Localizer.Instance.Localize("EditImagesTitle", _localizationCulture);
            AddImageText = Localizer.Instance.Localize("AddImageTitle", _localizationCulture);
        }

        public void Clear()
        {
            _editor.ClearDoodles();
        }

        public void AddImage()
        {
            // The snapshot must come before the next line, because setting ImageTool also changes
            // WhiteboardTool to Image and the old state would be lost.
            _preAddImageWhiteboardTool = WhiteboardTool;
            _preAddImageDoodleTool = DoodleTool;
            _preAddImageDoodleColor = DoodleColor;
            ImageTool = ImageTool.AddImage;

            BritezaSize toolbarSize = this.GetTargetSize();

            // The chooser's size limit is derived from the canvas size that GetTargetSize returns.
            // The chooser is given the close callback that restores or applies the tools.
            WhiteboardImageChooserViewModel = new WhiteboardImageChooserViewModel(OnWhiteboardImageChooserClosed, CustomImageSizeHelper.CalcMaxSize(toolbarSize, true), _localizationCulture);
            // The last lambda returns true only while the chooser is not busy. It reads the
            // property each time, so the current chooser instance is used.
            _dialogPresenter.ShowDialog(new Common.PositionedDialogInfo(WhiteboardImageChooserViewModel, GetImageMenuPosition, () => !this.WhiteboardImageChooserViewModel.IsBusy, false));
        }

        public void OpenThicknessPicker()
        {
            // Through the setter chain, this also sets WhiteboardTool to Doodle before the picker
            // opens.
            DoodleTool = DoodleTool.Thickness;

            BritezaSize toolbarSize = this.GetTargetSize();

            // The picker receives the editor directly, so it can change the width itself. Closing
            // it runs OnThicknessPickerClosed.
            WhiteboardThicknessPickerViewModel = new WhiteboardThicknessPickerViewModel(_editor, OnThicknessPickerClosed, CustomImageSizeHelper.CalcMaxSize(toolbarSize, true));
            _dialogPresenter.ShowDialog(new Common.PositionedDialogInfo(WhiteboardThicknessPickerViewModel, GetThicknessMenuPosition, () => !this.WhiteboardThicknessPickerViewModel.IsBusy, false));
        }

        public void AddImage(IBritezaImage image)
        {
            // After an image is added, the toolbar is left in Edit Images mode so the new image
            // can be adjusted at once.
            ImageTool = ImageTool.EditImages;
            _editor.AddImage(image);
        }

        public void EditImages()
        {
            ImageTool = ImageTool.EditImages;
            // Switches tools before asking the editor to start editing, so the toolbar already
            // shows the edit tool.
            _editor.EditImages();
        }

        public void Eraser()
        {
            // Selecting the eraser also switches WhiteboardTool to Doodle through the setter
            // chain.
            DoodleTool = DoodleTool.Eraser;
            DoodleWidth = PenWidths.PenWidthThickest;
        }

        private void OnWhiteboardImageChooserClosed(ModalResult modalResult)
        {
            // The dialog is closed first, whatever the result, using the chooser instance that is
            // still stored.
            if (WhiteboardImageChooserViewModel != null)
            {
                _dialogPresenter.CloseDialog(WhiteboardImageChooserViewModel);
            }

            // Only an Ok result with a live chooser adds its selected image. Any other result, or
            // a missing chooser, restores the pre-add tools.
            if (modalResult == ModalResult.Ok && WhiteboardImageChooserViewModel != null)
            {
                AddImage(WhiteboardImageChooserViewModel.SelectedImage);
            }
            else
            {
                // For example, with a red pen active, Add Image and then Cancel gives Doodle, then
                // Pen, then red again.
                WhiteboardTool = _preAddImageWhiteboardTool;

                if (WhiteboardTool == WhiteboardTool.Doodle)
                {
                    DoodleTool = _preAddImageDoodleTool;

                    // The colour is restored only for the plain pen. The DoodleColor setter forces
                    // DoodleTool back to Pen, so restoring it after Eraser or Thickness would
                    // undo that tool.
                    if (DoodleTool == DoodleTool.Pen)
                        DoodleColor = _preAddImageDoodleColor;
                }
                else
                {
                    // A board that was on an image tool comes back as Edit Images, even if another
                    // image tool was active before Add Image.
                    ImageTool = ImageTool.EditImages;
                }
            }

            // The chooser's own permission flag is read before the reference is cleared on the
            // next line.
            bool showCameraPermissionDialog = WhiteboardImageChooserViewModel?.ShowCameraPermissionDialog ?? false;

            WhiteboardImageChooserViewModel = null;

            // Either this toolbar's flag or the chooser's flag opens the camera permission dialog.
            // The toolbar's flag is reset first so the request is handled only once.
            if (_showCameraPermissionDialog || showCameraPermissionDialog)
            {
                _showCameraPermissionDialog = false;

                _cameraPermissionDialogViewModel = new CameraPermissionDialogViewModel(OnCameraPermissionDialogClosed);
                // Closing this dialog runs OnCameraPermissionDialogClosed, which closes it through
                // the presenter and drops the reference.
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_cameraPermissionDialogViewModel, null));
            }
        }

        private void OnThicknessPickerClosed(ModalResult modalResult)
        {
            if (WhiteboardThicknessPickerViewModel != null)
            {
                _dialogPresenter.CloseDialog(WhiteboardThicknessPickerViewModel);
            }

            // Whatever the result, closing the picker leaves the pen selected, so the Thickness
            // tool never stays active.
            DoodleTool = DoodleTool.Pen;
            WhiteboardThicknessPickerViewModel = null;
        }

        private void OnCameraPermissionDialogClosed(ModalResult modalResult)
        {
            _dialogPresenter.CloseDialog(_cameraPermissionDialogViewModel);
            _cameraPermissionDialogViewModel = null;
        }

        private void OnDoodlePathsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Events from a sender that is not an enumerable of doodle paths are ignored and leave
            // HasDoodles unchanged.
            if (!(sender is IEnumerable<WhiteboardDoodlePath> paths))
                return;

            HasDoodles = paths.Any();
        }

        private void OnImagesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same guard for images: an unexpected sender leaves HasImages unchanged.
            if (!(sender is IEnumerable<WhiteboardImage> images))
                return;

            HasImages = images.Any();
        }

        private void ResetTool()
        {
            // The colour must be set first. Its setter makes DoodleTool Pen, so the width on
            // the next line is applied rather than ignored as it is for the eraser.
            DoodleColor = _editor.DefaultDoodleColor;
            DoodleWidth = PenWidths.PenWidthMedium;
        }

        static WhiteboardToolbarViewModel()
        {
            // Each pair names a toolbar property and its editor counterpart. All six toolbar
            // properties in these pairs have public setters that call the editor, so the binding
            // context can assign them.
            SimpleOneWayBindingDescription<WhiteboardToolbarViewModel, IWhiteboardEditor> bindingDescription = new SimpleOneWayBindingDescription<WhiteboardToolbarViewModel, IWhiteboardEditor>();
            bindingDescription.Add(vm => vm.CurrentWhiteboard, e => e.CurrentWhiteboard);
            bindingDescription.Add(vm => vm.WhiteboardTool, e => e.WhiteboardTool);
            bindingDescription.Add(vm => vm.DoodleTool, e => e.DoodleTool);
            bindingDescription.Add(vm => vm.ImageTool, e => e.ImageTool);
            bindingDescription.Add(vm => vm.DoodleColor, e => e.DoodleColor);
            bindingDescription.Add(vm => vm.DoodleWidth, e => e.DoodleWidth);

            _bindingDescription = bindingDescription;
        }
    }
}
