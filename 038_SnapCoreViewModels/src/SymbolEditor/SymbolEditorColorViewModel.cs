/*
 * Runs the symbol editor's color picker modal. It offers a fixed palette of 24 colors followed by
 * at most one row of recently used custom colors, which persist in the global settings. Picking a
 * palette color sets CurrentColor, which immediately completes the modal through its callback with
 * Ok. The edit command instead opens a custom color dialog. When that dialog returns, its color is
 * adopted and recorded as recent while the setter's close is suppressed, and the callback is then
 * invoked once with the dialog's result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Models;
using Snap.Core.Services;
using Snap.Core.SymbolEditor;
using Snap.Core.SymbolEditor.Models;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.SymbolEditor
{
    public class SymbolEditorColorViewModel : ModalViewModel
    {
        #region Private Member Variables

        /// <summary>
        /// Row width of the palette and also the cap on recent colors; 24 static colors fill 4 rows
        /// of 6, and recents add at most one more row.
        /// </summary>
        private readonly int _colorsPerRow = 6;

        private static readonly List<BritezaColor> _staticColors = new()
        {
            BritezaColors.Black,
            BritezaColors.White,
            BritezaColors.BasicGray,
            BritezaColors.Red,
            BritezaColors.BasicOrange,
            BritezaColors.Yellow,
            BritezaColors.Grass,
            BritezaColors.LightBlue,
            BritezaColors.Blue,
            BritezaColors.Purple,
            BritezaColors.Violet,
            BritezaColors.Pink,
            BritezaColors.SkinColor1,
            BritezaColors.SkinColor2,
            BritezaColors.SkinColor3,
            BritezaColors.SkinColor4,
            BritezaColors.SkinColor5,
            BritezaColors.SkinColor6,
            BritezaColors.HairColor1,
            BritezaColors.HairColor2,
            BritezaColors.HairColor3,
            BritezaColors.HairColor4,
            BritezaColors.HairColor5,
            BritezaColors.HairColor6
        };

	    /// <summary>
	    /// Normally true, so a palette pick closes the modal. OnColorEdited clears it briefly so
	    /// copying the custom color doesn't fire the callback a second time.
	    /// </summary>
	    private bool _shouldCloseOnEditColor = true;

	    private readonly Action<ModalResult> _callback;
        private readonly IDialogPresenter _dialogPresenter;
        private readonly Snap.Core.SymbolEditor.Editor _editor;
        private readonly IGlobalSettings _globalSettings;
        private readonly IResourceService _resourceService;

        private readonly string _addButtonImageKey = "add.emf";

        private ObservableCollection<BritezaColor> _allColors;
        private BritezaColor _currentColor;
        private CustomColorDialogViewModel? _customColorDialogViewModel;
        private IWritableColorPalette? _recentColors;

        private IBritezaImage? _editColorImage;
        private BritezaCommand? _editColorCommand;
        private ReadOnlyObservableCollection<BritezaColor>? _colorPalette;

        #endregion Private Member Variables

        #region Constructors

        public SymbolEditorColorViewModel(Snap.Core.SymbolEditor.Editor editor, Action<ModalResult>? callback)
            : base(callback)
        {
            _editor = editor;
            _callback = callback;
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
            // Seeded from the editor; only the setter or the custom dialog change it afterwards.
            _currentColor = _editor.CurrentColor;

            EditColorImage = _resourceService?.GetImage(_addButtonImageKey);
            // Always executable; each execution opens a fresh custom color dialog.
            EditColorCommand =
                new BritezaCommand(EditColor, () => true);
            InitColorPalettes();
        }

        #endregion Constructors

        #region Properties

	    public IBritezaImage? EditColorImage
	    {
	        get => _editColorImage;
	        private set
	        {
	            if (Equals(_editColorImage, value))
	            {
	                return;
	            }

	            _editColorImage = value;
	            RaisePropertyChanged(() => EditColorImage);
	        }
	    }

	    public BritezaCommand? EditColorCommand
	    {
	        get => _editColorCommand;
	        private set
	        {
	            if (Equals(_editColorCommand, value))
	            {
	                return;
	            }

	            _editColorCommand = value;
	            RaisePropertyChanged(() => EditColorCommand);
	        }
	    }

	    public ReadOnlyObservableCollection<BritezaColor>? ColorPalette
	    {
	        get => _colorPalette;
	        private set
	        {
	            if (Equals(_colorPalette, value))
	            {
	                return;
	            }

	            _colorPalette = value;
	            RaisePropertyChanged(() => ColorPalette);
	        }
	    }

        public BritezaColor CurrentColor
        {
            get => _currentColor;
            set
            {
                if (_currentColor != value)
                {
                    _currentColor = value;
                    RaisePropertyChanged(() => CurrentColor);

	                // Invokes the callback only on an actual color change; selecting the current
	                // color again does not close the modal.
	                if (_shouldCloseOnEditColor)
	                {
	                    _callback!.Invoke(ModalResult.Ok);
	                }
                }
            }
        }

        #endregion Properties
        
        #region Methods

        /// <summary>
        /// On Ok the flag is lowered around the assignment, so the final callback call below is the
        /// only one made. On any other result the color stays unchanged. The custom dialog is
        /// closed and forgotten either way.
        /// </summary>
        private void OnColorEdited(ModalResult result)
        {
            if  (result == ModalResult.Ok)
            {
	            _shouldCloseOnEditColor = false;
                CurrentColor = _customColorDialogViewModel!.CurrentColor;
                _shouldCloseOnEditColor = true;
                AddRecentColor(CurrentColor);
            }

	        _dialogPresenter!.CloseDialog(_customColorDialogViewModel);
	        _customColorDialogViewModel = null;
	        _callback!.Invoke(result);
        }

        private void EditColor()
        {
            _customColorDialogViewModel = new CustomColorDialogViewModel(CurrentColor, OnColorEdited);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_customColorDialogViewModel, null));
        }

        /// <summary>
        /// Rebuilt from persisted settings on every call. Recent colors already in the static list
        /// are dropped, the rest are capped at 6, and the result replaces ColorPalette with a new
        /// collection, which raises PropertyChanged.
        /// </summary>
        private void InitColorPalettes()
        {
            _recentColors =
                new PersistedCustomColorPalette((IPersistable)_globalSettings, "SerializedSymbolReplacementColors");
            _allColors = new ObservableCollection<BritezaColor>(_staticColors.Concat(_recentColors.Colors.Except(_staticColors).Take(_colorsPerRow)));
            ColorPalette = new ReadOnlyObservableCollection<BritezaColor>(_allColors);
        }

        /// <summary>
        /// Colors already recent or shown in the palette are not added again. When 6 recents exist,
        /// the last one is removed first, so adding a seventh still leaves 6. The palette is
        /// rebuilt even when nothing was added.
        /// </summary>
        public void AddRecentColor(BritezaColor color)
        {
            if (!_recentColors!.Colors.Contains(color) && !_allColors.Contains(color))
            {
                if (_recentColors.Colors.Count >= _colorsPerRow)
                {
                    var colorToMakeRoom = _recentColors.Colors[^1];
                    _recentColors.RemoveColor(colorToMakeRoom);
                }

                _recentColors.AddOrMoveToFront(color);
            }

            InitColorPalettes();
        }

        #endregion Methods
    }
}
