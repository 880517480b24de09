/*
 * Wraps a composition-drawn button in a XAML Control so that it can take a frame and pointer
 * input. Every look and behaviour property is kept in a field and, once an
 * AccessibleCompositionButtonVisual exists, also pushed to it, so values may be set before or
 * after CreateVisuals. CreateVisuals builds that visual once from the stored values and puts its
 * main visual at the top of a parent container. Pointer events are captured on press, turned into
 * control-local points and passed to the visual, which decides highlighting and tapping. Dispose
 * lets go of the visual.
 */
using MvvmCross;
using MvvmCross.Commands;
using Snap.Core;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using System;
using System.Windows.Input;
using Briteza.DataStructures;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ContainerVisual = Microsoft.UI.Composition.ContainerVisual;
using Point = global::Windows.Foundation.Point;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Briteza.Atlas;
using ButtonVisibilityState = Snap.Core.ViewModels.Common.ButtonVisibilityState;

namespace Snap.Windows.WinUI.Common.Views.Common
{


    /// <summary>
    /// XAML-side host for AccessibleCompositionButtonVisual; it holds no drawing of its own beyond
    /// the template style and the frame.
    /// </summary>
    public class AccessibleCompositionButton : Control, IFrameView, IDisposable
    {
        /// <summary>
        /// Default highlight scales match the visual constructor's defaults; writing these
        /// protected fields directly from a subclass does not reach an existing visual, only the
        /// property setters do.
        /// </summary>
        protected float _xHighlightScale = 0.1f;

        protected float _yHighlightScale = 0.1f;

        /// <summary>
        /// Backing stores for the public properties; they keep their values while no visual exists
        /// so CreateVisuals can copy them across, and those without initializers hand over null,
        /// zero or false.
        /// </summary>
        SnapHighlightInfo _accessHighlightInfo;
        BritezaColor _backgroundColor;
        BritezaColor _borderColor;
        float _borderWidth;
        ButtonStyle _buttonStyle;
        ButtonVisibilityState _buttonVisibilityState;
        float _cornerRadius;
        BritezaFontStyle _fontStyle;
        BritezaRect _frame;
        bool _grammarIsRightToLeft;
        bool _highlighted;
        IBritezaImage _image;
        float _imagePadding;
        BritezaSize? _maxSmartSymSize;

        /// <summary>
        /// Initialized defaults here are what the visual receives from CreateVisuals when the
        /// matching setter has never run.
        /// </summary>
        string _fontKey = "Cambridge";
        float _fontPointSize = 14;
        BritezaHorizontalAlignment _horizontalAlignment = BritezaHorizontalAlignment.Center;
        float _imageRatio = 0.5f;
        RelativeElementPlacement _relativeElementPlacement = RelativeElementPlacement.End;
        ICommand _singleTappedCommand;
        SmartSymLayout _smartSymLayout;
        float _spacing = -1;
        BritezaColor _textColor = SmartSymDefaults.DefaultTextColor;
        string _text;
        BritezaVerticalAlignment _verticalAlignment = BritezaVerticalAlignment.Center;
        AccessibleCompositionButtonVisual _visual;


        public AccessibleCompositionButton()
        {
            // The template comes from an application-level resource looked up by key; the as-cast
            // leaves Style null if that entry is not a Style.
            Style = Application.Current.Resources["CompositionButtonControlStyle"] as Style;
        }



        /// <summary>
        /// Each property below follows one pattern: store the value, then forward it to the visual
        /// if it has been created, so the control and visual agree whichever comes first.
        /// </summary>
        public ICommand SingleTappedCommand
        {
            get => _singleTappedCommand;
            set
            {
                _singleTappedCommand = value;
                // Before CreateVisuals only the field changes; CreateVisuals later copies it in.
                if (_visual != null)
                {
                    _visual.SingleTappedCommand = value;
                }
            }
        }


        public float CornerRadius
        {
            get => _cornerRadius;
            set
            {
                _cornerRadius = value;
                if (_visual != null)
                {
                    _visual.CornerRadius = value;
                }
            }
        }

        public BritezaColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                if (_visual != null)
                {
                    _visual.BackgroundColor = value;
                }
            }
        }

        public float BorderWidth
        {
            get => _borderWidth;
            set
            {
                _borderWidth = value;
                if (_visual != null)
                {
                    _visual.BorderWidth = value;
                }
            }
        }

        public BritezaColor BorderColor
        {
            get => _borderColor;
            set
            {
                _borderColor = value;
                if (_visual != null)
                {
                    _visual.BorderColor = value;
                }
            }
        }

        public ButtonStyle ButtonStyle
        {
            get => _buttonStyle;
            set
            {
                _buttonStyle = value;
                if (_visual != null)
                {
                    _visual.ButtonStyle = value;
                }
            }
        }

        /// <summary>
        /// The visual also sets its own Highlighted from pointer events, and that does not flow
        /// back here, so this getter reports the last value set on the control, not what is
        /// currently drawn.
        /// </summary>
        public bool Highlighted
        {
            get => _highlighted;
            set
            {
                _highlighted = value;
                if (_visual != null)
                {
                    _visual.Highlighted = value;
                }
            }
        }


        public float XHighlightScale
        {
            get => _xHighlightScale;
            set
            {
                _xHighlightScale = value;
                if (_visual != null)
                {
                    _visual.XHighlightScale = value;
                }
            }
        }

        public float YHighlightScale
        {
            get => _yHighlightScale;
            set
            {
                _yHighlightScale = value;
                if (_visual != null)
                {
                    _visual.YHighlightScale = value;
                }
            }
        }


        public ButtonVisibilityState ButtonVisibilityState
        {
            get => _buttonVisibilityState;
            set
            {
                _buttonVisibilityState = value;
                if (_visual != null)
                {
                    _visual.ButtonVisibilityState = value;
                }
            }
        }
        /// <summary>
        /// Unlike the other values, CreateVisuals applies this one after the main visual has joined
        /// the parent container, not in the object initializer.
        /// </summary>
        public SnapHighlightInfo AccessHighlightInfo
        {
            get => _accessHighlightInfo;
            set
            {
                _accessHighlightInfo = value;
                if (_visual != null)
                {
                    _visual.AccessHighlightInfo = value;
                }
            }
        }

        public BritezaColor TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                if (_visual != null)
                {
                    _visual.TextColor = value;
                }
            }
        }

        /// <summary>
        /// Named to match the Briteza type; it feeds the visual's FontStyle.
        /// </summary>
        public BritezaFontStyle BritezaFontStyle
        {
            get => _fontStyle;
            set
            {
                _fontStyle = value;
                if (_visual != null)
                {
                    _visual.FontStyle = value;
                }
            }
        }
        public string FontKey
        {
            get => _fontKey;
            set
            {
                _fontKey = value;
                if (_visual != null)
                {
                    _visual.FontKey = value;
                }
            }
        }

        public float FontPointSize
        {
            get => _fontPointSize;
            set
            {
                _fontPointSize = value;
                if (_visual != null)
                {
                    _visual.FontPointSize = value;
                }
            }
        }

        /// <summary>
        /// Kept apart from FrameworkElement.HorizontalAlignment, which positions the control
        /// itself; this value goes to the visual's HorizontalAlignment for its content.
        /// </summary>
        public BritezaHorizontalAlignment SmartSymHorizontalAlignment
        {
            get => _horizontalAlignment;
            set
            {
                _horizontalAlignment = value;
                if (_visual != null)
                {
                    _visual.HorizontalAlignment = value;
                }
            }
        }

        /// <summary>
        /// Same split as the horizontal case: FrameworkElement.VerticalAlignment stays for layout,
        /// this feeds the visual's VerticalAlignment.
        /// </summary>
        public BritezaVerticalAlignment SmartSymVerticalAlignment
        {
            get => _verticalAlignment;
            set
            {
                _verticalAlignment = value;
                if (_visual != null)
                {
                    _visual.VerticalAlignment = value;
                }
            }
        }

        public SmartSymLayout SmartSymLayout
        {
            get => _smartSymLayout;
            set
            {
                _smartSymLayout = value;
                if (_visual != null)
                {
                    _visual.SmartSymLayout = value;
                }
            }
        }

        public bool GrammarIsRightToLeft
        {
            get => _grammarIsRightToLeft;
            set
            {
                _grammarIsRightToLeft = value;
                if (_visual != null)
                {
                    _visual.GrammarIsRightToLeft = value;
                }
            }
        }

        public RelativeElementPlacement RelativeElementPlacement
        {
            get => _relativeElementPlacement;
            set
            {
                _relativeElementPlacement = value;
                if (_visual != null)
                {
                    _visual.RelativeElementPlacement = value;
                }
            }
        }

        public float Spacing
        {
            get => _spacing;
            set
            {
                _spacing = value;
                if (_visual != null)
                {
                    _visual.Spacing = value;
                }
            }
        }

        public float ImageRatio
        {
            get => _imageRatio;
            set
            {
                _imageRatio = value;
                if (_visual != null)
                {
                    _visual.ImageRatio = value;
                }
            }
        }

        public float ImagePadding
        {
            get => _imagePadding;
            set
            {
                _imagePadding = value;
                if (_visual != null)
                {
                    _visual.ImagePadding = value;
                }
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                if (_visual != null)
                {
                    _visual.Text = value;
                }
            }
        }

        public IBritezaImage Image
        {
            get => _image;
            set
            {
                _image = value;
                if (_visual != null)
                {
                    _visual.Image = value;
                }
            }
        }

        public BritezaSize? MaxSmartSymSize
        {
            get => _maxSmartSymSize;
            set
            {
                _maxSmartSymSize = value;
                if (_visual != null)
                {
                    _visual.MaxSmartSymSize = value;
                }
            }
        }

        /// <summary>
        /// The null-conditional makes a null capture collection compare as false, so a missing
        /// collection counts as no capture.
        /// </summary>
        public bool HasCapture => PointerCaptures?.Count > 0;


        /// <summary>
        /// Standard dispose pattern: managed cleanup happens in Dispose(bool) with disposing set to
        /// true.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region IFrameView

        /// <summary>
        /// Frame drives both the control's own placement and the visual's frame, keeping the two
        /// aligned.
        /// </summary>
        public BritezaRect Frame
        {
            get => _frame;

            set
            {
                // An equal frame returns early, so neither SetFrame nor the visual is touched for
                // a no-op assignment.
                if (_frame.IsEqual(value)) return;
                _frame = value;

                // The control is updated first, then the visual receives the same stored
                // rectangle.
                this.SetFrame(_frame);
                if (_visual != null)
                {
                    _visual.Frame = _frame;
                }
            }
        }

        #endregion

        #region AccessibleCompositionButton

        /// <summary>
        /// Builds the visual at most once per lifetime of _visual: a second call, even with another
        /// parent, is ignored, while a call after Dispose builds a new one because _visual is null
        /// again.
        /// </summary>
        public void CreateVisuals(ContainerVisual parentVisual, ICompositionFactory composition, IAccessZoomHandler accessZoomHandler)
        {
            if (_visual != null)
            {
                return;
            }

            // Frame, shape, colours and highlight scales go through the constructor; everything
            // else is set through the initializer from the cached property values.
            _visual = new AccessibleCompositionButtonVisual(composition, accessZoomHandler,
                _frame, CornerRadius, BackgroundColor, ButtonStyle, BorderWidth, BorderColor, XHighlightScale, YHighlightScale)
            {
                SingleTappedCommand = SingleTappedCommand,
                Highlighted = Highlighted,
                ButtonVisibilityState = ButtonVisibilityState,
                TextColor = TextColor,
                FontStyle = BritezaFontStyle,
                FontKey = FontKey,
                FontPointSize = FontPointSize,
                HorizontalAlignment = SmartSymHorizontalAlignment,
                VerticalAlignment = SmartSymVerticalAlignment,
                SmartSymLayout = SmartSymLayout,
                GrammarIsRightToLeft = GrammarIsRightToLeft,
                RelativeElementPlacement = RelativeElementPlacement,
                Spacing = Spacing,
                ImageRatio = ImageRatio,
                ImagePadding = ImagePadding,
                Text = Text,
                Image = Image,
                MaxSmartSymSize = MaxSmartSymSize,
                Frame = Frame,
            };
            // InsertAtTop places the button above any siblings already in the parent container.
            parentVisual.Children.InsertAtTop(_visual.MainVisual);

            // Applied only after the main visual is in the parent's children; keep this step after
            // the insertion when reordering.
            _visual.AccessHighlightInfo = AccessHighlightInfo;
        }

        /// <summary>
        /// Only the managed path does work; a call with disposing false leaves the visual alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Nulling the field after disposing stops the property setters and pointer
                // handlers from touching a disposed visual.
                _visual?.Dispose();
                _visual = null;
            }
        }

        /// <summary>
        /// Press always captures the pointer, so later move, release and cancel events still arrive
        /// here even after the pointer leaves the control's bounds.
        /// </summary>
        protected override void OnPointerPressed(PointerRoutedEventArgs e)
        {
            base.OnPointerPressed(e);

            CapturePointer(e.Pointer);

            // The position is relative to this control, which matches the visual's HitTest
            // rectangle starting at 0,0; before CreateVisuals the press is still captured and
            // handled but nothing highlights.
            var point = e.GetCurrentPoint(this).Position;
            _visual?.OnPointerPressed(point);

            // Marking the event handled stops it from bubbling to ancestor elements.
            e.Handled = true;
        }

        protected override void OnPointerReleased(PointerRoutedEventArgs e)
        {
            base.OnPointerReleased(e);

            // A release without a capture from this control's press is ignored.
            if (!HasCapture) return;

            var point = e.GetCurrentPoint(this).Position;
            // The visual clears its highlight and may run the tap command before the capture is
            // dropped.
            _visual?.OnPointerReleased(point);

            ReleasePointerCapture(e.Pointer);

            e.Handled = true;
        }

        protected override void OnPointerMoved(PointerRoutedEventArgs e)
        {
            base.OnPointerMoved(e);

            // Moves only matter during a captured press; the visual uses them to switch the
            // highlight on or off as the pointer leaves or re-enters the bounds.
            if (!HasCapture) return;

            var point = e.GetCurrentPoint(this).Position;
            _visual?.OnPointerMoved(point);

            e.Handled = true;
        }

        protected override void OnPointerCanceled(PointerRoutedEventArgs e)
        {
            base.OnPointerCanceled(e);

            if (!HasCapture) return;

            // Cancellation clears the highlight without running the command, then drops the
            // capture.
            _visual?.OnPointerCancelled();
            ReleasePointerCapture(e.Pointer);

            e.Handled = true;
        }

        /// <summary>
        /// Protected hook for subclasses; it does nothing until CreateVisuals has run or after
        /// Dispose.
        /// </summary>
        protected void PerformAccessSelectionSharpen(BritezaColor color)
        {
            _visual?.PerformAccessSelectionSharpen(color);
        }

        #endregion
    }
}
