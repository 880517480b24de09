/*
 * Shows a secondary display either as an image of rendered text lines (mirror style) or as an icon
 * indicator. The view model pushes IndicatorStyle, DisplayInfo and DisplayLines into the view
 * through a one-way binding, which is described once in the static constructor and rebuilt in
 * HandleNewDataContext. In mirror style, layout sizes the panel to the display's aspect ratio.
 * Arranging or changing the lines calls MaybeRender, which renders the lines to a bitmap on a
 * background task. Only the most recently started render may publish its image, tracked through
 * _currentImageTask.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Content;

using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

using Briteza.SecondaryDisplay;

using Windows.Foundation;
using Windows.Graphics.Imaging;
using Utils = Snap.Windows.WinUI.Common.Common.Utils;

namespace Snap.Windows.WinUI.Common.Views.Content
{
	public sealed partial class SecondaryDisplayView :
		Panel,
		IDataContextHandlerOwner,
		IDisposable
	{
		private static readonly SimpleOneWayBindingDescription<SecondaryDisplayView, SecondaryDisplayViewModel> BindingDescription;

		private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SecondaryDisplayView>>();

		private readonly ISecondaryDisplayRenderer _renderer = CoreIoc.Provider.Resolve<ISecondaryDisplayRenderer>();

		private SimpleOneWayBindingContext<SecondaryDisplayView, SecondaryDisplayViewModel> _bindingContext;

		/// <summary>
		/// Latest render task started. It is compared by reference after each await, so an older
		/// render finishing late cannot overwrite a newer image.
		/// </summary>
		private Task? _currentImageTask;

		private IReadOnlyList<string>? _displayLines;

		private SecondaryDisplayIndicatorStyle _inidicatorStyle;

		public SecondaryDisplayView(SecondaryDisplayViewModel viewModel)
		{
			InitializeComponent();

			DataContextHandler = new DataContextHandler(this, viewModel);
		}

		public SecondaryDisplayViewModel ViewModel => (SecondaryDisplayViewModel)DataContext;

		public IReadOnlyList<string>? DisplayLines
		{
			get => _displayLines;
			set
			{
				// Only a null-to-null assignment is skipped. Any other value, even a list equal to
				// the current one, triggers a forced render.
				if (_displayLines == null && value == null)
				{
					return;
				}
				_displayLines = value;
				MaybeRender(true);
			}
		}

		public SecondaryDisplayIndicatorStyle IndicatorStyle
		{
			get => _inidicatorStyle;
			set
			{
				var oldStyle = _inidicatorStyle;
				_inidicatorStyle = value;
				if (_inidicatorStyle == SecondaryDisplayIndicatorStyle.Mirror)
				{
					PartnerWindowFrame.Visibility = Visibility.Visible;
					IconIndicatorFrame.Visibility = Visibility.Collapsed;
					// Leaving icon mode renders forced, because lines that changed in icon mode
					// were not drawn.
					if (oldStyle == SecondaryDisplayIndicatorStyle.Icon)
					{
						SetImageSource(true, DisplayLines, ViewModel.Mode, ViewModel.FontFamily, ViewModel.GrammarIsRightToLeft, ViewModel.BackgroundColor, ViewModel.ForegroundColor).FireAndForget(_logger);
					}
				}
				else if (_inidicatorStyle == SecondaryDisplayIndicatorStyle.Icon)
				{
					PartnerWindowFrame.Visibility = Visibility.Collapsed;
					IconIndicatorFrame.Visibility = Visibility.Visible;
				}
			}
		}

		public DisplayInfo DisplayInfo { get; set; }

		public DataContextHandler DataContextHandler { get; }

		public void HandleNewDataContext()
		{
			// The old binding is disposed before binding to the new view model, so the previous
			// view model stops pushing values into this view.
			_bindingContext?.Dispose();
			_bindingContext = null;
			_bindingContext = new SimpleOneWayBindingContext<SecondaryDisplayView, SecondaryDisplayViewModel>(this, ViewModel, BindingDescription, true);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				_bindingContext?.Dispose();
				_bindingContext = null;
				DataContextHandler?.Dispose();
			}
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			RootGrid.Measure(availableSize);

			if (IndicatorStyle == SecondaryDisplayIndicatorStyle.Mirror)
			{
				// Example: a 1920x1080 display gives a ratio of about 1.78. With 110 available
				// height and borders of 5 on each side, the inner height is 100 and the inner
				// width about 177.8, so the panel measures about 187.8 by 110. A zero display
				// height falls back to a square.
				var aspectRatio = DisplayInfo.Height > 0 ? (float)DisplayInfo.Width / DisplayInfo.Height : 1;
				var height = Math.Max(0, availableSize.Height - (PartnerWindowFrame.BorderThickness.Top + PartnerWindowFrame.BorderThickness.Bottom));
				var measured = new Size(height * aspectRatio, height);
				measured.Height += PartnerWindowFrame.BorderThickness.Top + PartnerWindowFrame.BorderThickness.Bottom;
				measured.Width += PartnerWindowFrame.BorderThickness.Left + PartnerWindowFrame.BorderThickness.Right;
				return measured;
			}

			// In icon style the size comes from the icon frame's desired size, which the
			// RootGrid.Measure call above has just computed.
			return IconIndicatorFrame.DesiredSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			RootGrid.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
			if (DisplayLines != null)
			{
				// This render is not forced, so repeated arrange passes re-render only when the
				// width has actually changed.
				MaybeRender(false);
			}

			return finalSize;
		}

		private void MaybeRender(bool force = false)
		{
			if (IndicatorStyle != SecondaryDisplayIndicatorStyle.Mirror)
			{
				return;
			}
			// Rendering waits until the partner window has a positive, non-NaN width, since the
			// bitmap is sized from it.
			if (PartnerWindow.ActualWidth <= 0 || ((double)PartnerWindow.ActualWidth).IsNaN())
			{
				return;
			}

			SetImageSource(force, DisplayLines, ViewModel.Mode, ViewModel.FontFamily, ViewModel.GrammarIsRightToLeft, ViewModel.BackgroundColor, ViewModel.ForegroundColor).FireAndForget(_logger);
		}

		private async Task SetImageSource(
			bool force,
			IReadOnlyList<string>? displayLines,
			SecondaryDisplayMode mode,
			string fontFamily,
			bool grammarIsRightToLeft,
			BritezaColor backgroundColor,
			BritezaColor foregroundColor)
		{
			// Falls back to a scale of 1 when no composition scale is available.
			var scale = this.GetComposition()?.RasterizationScale ?? 1;
			var imageWidth = Utils.DipToPixel(PartnerWindow.ActualWidth, scale);
			var imageHeight = Utils.DipToPixel(PartnerWindow.ActualHeight, scale);
			var oldWidth = Utils.DipToPixel(PartnerWindowContents.ActualWidth, scale);

			// Example: if the shown image is 300 px wide and the target is 300.4 px, nothing is
			// rendered; a resize to 320 px re-renders.
			if (!force && Math.Abs(imageWidth - oldWidth) < 1)
			{
				return;
			}

			var renderTask = Task.Run(
				() =>
				{
					// Null or empty lines produce a null bitmap, which still goes through the
					// publishing steps below.
					if (displayLines == null || displayLines.Count == 0)
					{
						return null;
					}
					try
					{
						var imageBytes = _renderer.Render(
							displayLines,
							imageWidth,
							imageHeight,
							SecondaryDisplayColorType.BlueOnWhite,
							mode == SecondaryDisplayMode.WordByWord,
							fontFamily,
							grammarIsRightToLeft,
							backgroundColor,
							foregroundColor);

						// The renderer's bytes are copied into a BGRA8 premultiplied bitmap of the
						// same pixel size. Any exception during rendering or copying yields a null
						// bitmap instead.
						var softwareBitmap = new SoftwareBitmap(BitmapPixelFormat.Bgra8, imageWidth, imageHeight, BitmapAlphaMode.Premultiplied);
						softwareBitmap.CopyFromBuffer(imageBytes.AsBuffer());
						return softwareBitmap;
					}
					catch (Exception)
					{
					}

					return null;
				});

			// This is set before awaiting, so a call that starts later replaces it and marks this
			// render as stale.
			_currentImageTask = renderTask;
			var softwareBitmap = await renderTask;
			// Publish only if no newer render started while this one ran on the background thread.
			if (renderTask == _currentImageTask)
			{
				var source = new SoftwareBitmapSource();
				await source.SetBitmapAsync(softwareBitmap);
				// A render started during the assignment is now the current one; it publishes instead.
				if (renderTask == _currentImageTask)
				{
					_currentImageTask = null;
					PartnerWindowContents.Source = source;
				}
			}
		}

		static SecondaryDisplayView()
		{
			var bd = new SimpleOneWayBindingDescription<SecondaryDisplayView, SecondaryDisplayViewModel>();
			// Each view property is fed from the view model property of the same name.
			bd.Add(v => v.IndicatorStyle, vm => vm.IndicatorStyle);
			bd.Add(v => v.DisplayInfo, vm => vm.DisplayInfo);
			bd.Add(v => v.DisplayLines, vm => vm.DisplayLines);

			BindingDescription = bd;
		}
	}
}
