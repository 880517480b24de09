using System;
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Linq.Expressions;
using WinUIRect = Windows.Foundation.Rect;

using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Whiteboards;
using Microsoft.UI.Xaml.Input;
using PEN_WIDTHS = Snap.Core.Common.PenWidths;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Common;
using NATIVE_COLORS = Microsoft.UI.Colors;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Text;
using Briteza.Tts;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Whiteboards
{
	/// <summary>
	/// This class represents the WhiteboardToolbarView.
	/// </summary>
	public sealed partial class WhiteboardToolbarView : Grid, IDisposable, IDataContextHandlerOwner
	{
		public DataContextHandler DataContextHandler { get; }

		/// <summary>
		/// This field holds the binding context for this class.
		/// </summary>
		private SimpleOneWayBindingContext<WhiteboardToolbarView, WhiteboardToolbarViewModel> _bindingContext;

		public WhiteboardToolbarView(WhiteboardToolbarViewModel viewModel) : base()
		{
			this.InitializeComponent();
			this.Loaded += OnLoaded;
			this.SizeChanged += OnSizeChanged;
			// The named buttons exist only after InitializeComponent, so these lists must be built
			// after it.
			_colorButtons = new List<SnapButton> { WhiteButton, BlackButton, RedButton, YellowButton, GreenButton, BlueButton };
			_nonColorButtons = new List<SnapButton> { SelectThicknessButton, EraseButton, ClearButton, EditImagesButton, AddImageButton };
			DataContextHandler = new DataContextHandler(this, viewModel);
		}

		/// <summary>
		/// This property returns the WhiteboardToolbarViewModel loaded from the data context.
		/// </summary>
		public WhiteboardToolbarViewModel ViewModel => (WhiteboardToolbarViewModel)DataContext;

		public WhiteboardTool WhiteboardTool
		{
			get { return _whiteboardTool; }
			set
			{
				_whiteboardTool = value;
				UpdateSelectedToolView();
			}
		}


		public DoodleTool DoodleTool
		{
			get { return _doodleTool; }
			set
			{
				_doodleTool = value;
				UpdateSelectedToolView();
			}
		}


		public ImageTool ImageTool
		{
			get { return _imageTool; }
			set
			{
				_imageTool = value;
				UpdateSelectedToolView();
			}
		}


		public SkiaSharp.SKColor DoodleColor
		{
			get { return _doodleColor; }
			set
			{
				_doodleColor = value;
				UpdateSelectedToolView();
			}
		}


		public float DoodleWidth
		{
			get { return _doodleWidth; }
			set
			{
				_doodleWidth = value;
				UpdateSelectedToolView();

				// Only the five PenWidths values resize the preview, to diameters from 10 to 50.
				// Any other width leaves the current size in place, which starts at 30 from the
				// XAML.
				if(_doodleWidth == PEN_WIDTHS.PenWidthThinnest)
				{
					ThicknessImage.Width = 10;
					ThicknessImage.Height = 10;
				}
				if(_doodleWidth == PEN_WIDTHS.PenWidthThin)
				{
					ThicknessImage.Width = 20;
					ThicknessImage.Height = 20;
				}

				if(_doodleWidth == PEN_WIDTHS.PenWidthMedium)
				{
					ThicknessImage.Width = 30;
					ThicknessImage.Height = 30;
				}

				if(_doodleWidth == PEN_WIDTHS.PenWidthThick)
				{
					ThicknessImage.Width = 40;
					ThicknessImage.Height = 40;
				}
				if(_doodleWidth == PEN_WIDTHS.PenWidthThickest)
				{
					ThicknessImage.Width = 50;
					ThicknessImage.Height = 50;
				}

			}
		}

		public void HandleNewDataContext()
		{
			_selectedDarkColor = new SolidColorBrush(ViewModel.SelectedNonBlackColor.ToNativeColor());
			_selectedLightColor = new SolidColorBrush(ViewModel.SelectedBlackColor.ToNativeColor());
			_selectedToolColor = new SolidColorBrush(ViewModel.SelectedToolColor.ToNativeColor());
			// The previous context is disposed first so that two contexts never drive this view at
			// once.
			_bindingContext?.Dispose();
			_bindingContext = null;

			// The brushes are built before this context because updateImmediate pushes values
			// straight into the setters. Those setters call UpdateSelectedToolView, which assigns
			// these brushes to buttons.
			_bindingContext = new SimpleOneWayBindingContext<WhiteboardToolbarView, WhiteboardToolbarViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);

			// These lambdas return the field at call time, so the view model gets the location
			// from the latest load or resize rather than a copy taken now.
			ViewModel.GetThicknessMenuPosition = () => _thicknessMenuLocation;
			ViewModel.GetImageMenuPosition = () => _imageMenuLocation;

		}
		/// <summary>
		/// Dispose all resources
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// This method releases all resources.
		/// </summary>
		/// <param name="disposing">True to release managed and unmanaged resources; false to release only unmanaged resources.</param>
		private void Dispose(bool disposing)
		{
			if(!disposing)
				return;

			// Both handlers are removed so that a disposed view no longer recomputes menu
			// locations.
			this.SizeChanged -= OnSizeChanged;
			this.Loaded -= OnLoaded;
			_bindingContext?.Dispose();
			_bindingContext = null;
			((IDataContextHandlerOwner)this).DataContextHandler?.Dispose();
		}

		/// <summary>
		/// Called to update the color and tool selected
		/// </summary>
		private void UpdateSelectedToolView()
		{
			// Every button is cleared first so that only one colour border and one tool background
			// stay highlighted. Each bound setter calls this, and it reads state from ViewModel
			// rather than from the backing fields.
			foreach(var button in _colorButtons)
			{
				button.BorderThickness = new Thickness(0);
			}

			foreach(var button in _nonColorButtons)
			{
				button.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(NATIVE_COLORS.Transparent);
			}

			// The image tool takes precedence, so the doodle colour and thickness highlights are
			// not shown while it is active.
			if(ViewModel.WhiteboardTool == WhiteboardTool.Image)
			{
				var button = ViewModel.ImageTool == ImageTool.AddImage ? AddImageButton : EditImagesButton;
				button.Background = _selectedToolColor;
				return;
			}

			//Doodle tool
			if(ViewModel.DoodleTool == DoodleTool.Eraser)
			{
				var button = EraseButton;
				button.Background = _selectedToolColor;
				return;
			}

			else
			{

				SnapButton button;
				// Colours are compared with exact equality to PenColors values. Any colour that
				// matches none of them falls through to highlighting BlackButton.
				if(ViewModel.DoodleColor.Equals(PenColors.Red))
				{
					button = RedButton;
				}
				else if(ViewModel.DoodleColor.Equals(PenColors.Yellow))
				{
					button = YellowButton;
				}
				else if(ViewModel.DoodleColor.Equals(PenColors.Blue))
				{
					button = BlueButton;
				}
				else if(ViewModel.DoodleColor.Equals(PenColors.Green))
				{
					button = GreenButton;
				}
				else if(ViewModel.DoodleColor.Equals(PenColors.White))
				{
					button = WhiteButton;
				}
				else
				{
					button = BlackButton;
				}

				button.BorderThickness = new Thickness(4);
				// The black button gets the light brush so that its border contrasts with its own
				// fill. All other colour buttons use the dark brush.
				button.BorderBrush = button == BlackButton ? _selectedLightColor : _selectedDarkColor;

				// The thickness button is highlighted only for drawing, not erasing.
				if(ViewModel.DoodleTool == DoodleTool.Pen)
				{
					SelectThicknessButton.Background = _selectedToolColor;
				}
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			UpdateMenuLocation();
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateMenuLocation();

			// If there is enough room, we want the toolbar buttons to stay left justified with the spacer at the end
			// If there is not enough room, we want the spacer to get smaller so the buttons can stay centered
			if(e.NewSize.Width >= 1080)
			{
				ScrollViewerColumn.Width = GridLength.Auto;
				SpacerColumn.Width = new GridLength(1, GridUnitType.Star);
			}
			else
			{
				ScrollViewerColumn.Width = new GridLength(1, GridUnitType.Star);
				SpacerColumn.Width = GridLength.Auto;
			}
		}

		private void UpdateMenuLocation()
		{
			var thicknessRect = SelectThicknessButton.ToApplicationRect();
			// The menu opens left-aligned with the button and 500 units above its top. For
			// example, a button top at 700 puts the menu at 200.
			_thicknessMenuLocation = new(thicknessRect.Left, thicknessRect.Top - 500);

			var imageRect = AddImageButton.ToApplicationRect();
			// The image menu opens 300 units above the add-image button.
			_imageMenuLocation = new(imageRect.Left, imageRect.Top - 300);
		}

		/// <summary>
		/// Backing variable for the selected dark brush color.
		/// </summary>
		private SolidColorBrush _selectedDarkColor;

		/// <summary>
		/// Backing variable for the selected light brush color.
		/// </summary>
		private SolidColorBrush _selectedLightColor;

		/// <summary>
		/// Backing variable for the selected tool button brush color.
		/// </summary>
		private SolidColorBrush _selectedToolColor;

		/// <summary>
		/// Backing variable for the color buttons to handle showing which color is being clicked on.
		/// </summary>
		private readonly List<SnapButton> _colorButtons;

		/// <summary>
		/// Backing variable for the non-color buttons to handle showing which tool is being clicked on.
		/// </summary>
		private readonly List<SnapButton> _nonColorButtons;

		/// <summary>
		/// Backing variable for the location of the thickness menu.
		/// </summary>
		private BritezaPoint _thicknessMenuLocation;


		/// <summary>
		/// Backing variable for the location of the image menu.
		/// </summary>
		private BritezaPoint _imageMenuLocation;


		private DoodleTool _doodleTool;

		private WhiteboardTool _whiteboardTool;

		private SkiaSharp.SKColor _doodleColor;

		private float _doodleWidth;

		private ImageTool _imageTool;

		/// <summary>
		/// Description for the WhiteboardToolbarView used when the data context changes.
		/// </summary>
		private static readonly SimpleOneWayBindingDescription<WhiteboardToolbarView, WhiteboardToolbarViewModel> BindingDescription =
			new SimpleOneWayBindingDescription<WhiteboardToolbarView, WhiteboardToolbarViewModel>
			{
				{ v => v.WhiteboardTool , vm => vm.WhiteboardTool },
				{ v => v.DoodleTool , vm => vm.DoodleTool },
				{ v => v.ImageTool , vm => vm.ImageTool },
				{ v => v.DoodleColor , vm => vm.DoodleColor },
				{ v => v.DoodleWidth, vm => vm.DoodleWidth },
			};
	}
}
