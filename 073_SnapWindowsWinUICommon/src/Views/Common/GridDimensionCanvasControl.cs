/*
 * Draws a grid of rounded cells onto a Win2D canvas, for example as a preview of a row and column
 * count. The canvas is created when the control loads and released when it unloads. Each property
 * setter stores its value and asks the canvas to redraw. Drawing fills a rounded background, then
 * fills each cell rectangle that GridDimensionPickerViewModel.GetGridInfo computes from the row
 * count, column count, canvas size and margin fraction.
 */
using System.Drawing;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class GridDimensionCanvasControl : UserControl
    {
        public static readonly DependencyProperty NumRowsProperty = DependencyPropertyHelper.CreateDependencyProperty<GridDimensionCanvasControl>(nameof(NumRows));
        public static readonly DependencyProperty NumColumnsProperty = DependencyPropertyHelper.CreateDependencyProperty<GridDimensionCanvasControl>(nameof(NumColumns));
        /// <summary>
        /// Default cell colour used until Color is set; the margin defaults to 25 percent.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyPropertyHelper.CreateDependencyProperty<GridDimensionCanvasControl>(nameof(Color), new Snap.Core.Common.BritezaColor(
            4291611852u).ToWColor());
        public static readonly DependencyProperty MarginPercentageProperty = DependencyPropertyHelper.CreateDependencyProperty<GridDimensionCanvasControl>(nameof(MarginPercentage), 25);

        /// <summary>
        /// Exists only while the control is loaded, so every use below is null-checked.
        /// </summary>
        private CanvasControl _canvas;

        public GridDimensionCanvasControl()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public int NumRows
        {
            get => (int)GetValue(NumRowsProperty);
            set
            {
                SetValue(NumRowsProperty, value);
                // A redraw is requested only when the value is assigned through this property, not
                // through SetValue on NumRowsProperty.
                _canvas?.Invalidate();
            }
        }

        public int NumColumns
        {
            get => (int)GetValue(NumColumnsProperty);
            set
            {
                SetValue(NumColumnsProperty, value);
                _canvas?.Invalidate();
            }
        }
        
        public global::Windows.UI.Color Color
        {
            get => (global::Windows.UI.Color)GetValue(ColorProperty);
            set
            {
                SetValue(ColorProperty, value);
                _canvas?.Invalidate();
            }
        }

        public int MarginPercentage
        {
            get => (int)GetValue(MarginPercentageProperty);
            set
            {
                // Values outside 0 to 100 are silently ignored and the previous margin stays.
                if(value < 0 || value > 100)
                    return;
                
                SetValue(MarginPercentageProperty, value);
                _canvas?.Invalidate();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Transparent clear colour lets the rounded corners of the background show what lies
            // behind the control.
            _canvas = new CanvasControl()
            {
                ClearColor = Colors.Transparent
            };
            
            _canvas.Draw += OnDraw;
            Content = _canvas;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Guards against an unload with no matching load.
            if(_canvas == null)
                return;
            
            _canvas.RemoveFromVisualTree();
            // Detaching and dropping the canvas means the next Loaded builds a fresh one instead
            // of reusing this one.
            _canvas.Draw -= OnDraw;
            _canvas = null;
        }

        private void OnDraw(CanvasControl sender, CanvasDrawEventArgs args)
        {
            // White is used unless Background is a solid brush; other brush types fall back to
            // white.
            var bgColor = Colors.White;
            if(Background is Microsoft.UI.Xaml.Media.SolidColorBrush solidColor)
                bgColor = solidColor.Color;
            
            // Corner radius is 5 on both axes.
            args.DrawingSession.FillRoundedRectangle(new global::Windows.Foundation.Rect(0, 0, ActualWidth, ActualHeight), 5, 5, bgColor);
            
            // The integer percentage becomes a fraction here, so 25 is passed as 0.25.
            foreach (var info in GridDimensionPickerViewModel.GetGridInfo(NumRows, NumColumns,
                         new BritezaSize((float)sender.Size.Width, (float)sender.Size.Height), MarginPercentage / 100f))
            {
                args.DrawingSession.FillRoundedRectangle(info.X, info.Y, info.Width, info.Height, info.CornerRadius,info.CornerRadius, Color);
            }
        }
    }
}
