/*
 * Adds tap handling to the shared button visual: positions from the owning control drive
 * Highlighted and, on release inside the bounds, run SingleTappedCommand. HitTest succeeds only
 * while the command exists and can execute, so a disabled or commandless button neither highlights
 * nor taps.
 */
using Snap.Core;
using Snap.Core.Common;
using System;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Microsoft.UI.Composition;
using Point = global::Windows.Foundation.Point;
using Snap.Core.ViewModels.Common;
using System.Windows.Input;
using Snap.Core.ViewModels.Content;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class AccessibleCompositionButtonVisual : AccessibleSmartSymButtonVisual
    {
        #region Constructors

        public AccessibleCompositionButtonVisual(ICompositionFactory composition, IAccessZoomHandler zoomHandler, BritezaRect frame = default, float cornerRadius = 0,
            BritezaColor backgroundColor = default, ButtonStyle style = default, float borderWidth = 0, BritezaColor borderColor = default,
            float xHighlightScale = 0.1f, float yHighlightScale = 0.1f)
            : base(composition, zoomHandler, frame, cornerRadius, backgroundColor, style, borderWidth, borderColor, xHighlightScale, yHighlightScale)
        {
        }
        #endregion

        #region Properties

        public ICommand SingleTappedCommand { get; set; }

        #endregion

        #region public methods

        public void OnPointerPressed(Point position)
        {
            Highlighted = HitTest(position);
        }

        /// <summary>
        /// Highlight is cleared first so that it ends off whatever the command does; the tap fires
        /// only if the release lands inside.
        /// </summary>
        public void OnPointerReleased(Point position)
        {
            Highlighted = false;

            if (HitTest(position))
            {
                OnSingleTapped();
            }
        }

        public void OnPointerMoved(Point position)
        {
            Highlighted = HitTest(position);
        }

        public void OnPointerCancelled()
        {
            Highlighted = false;
        }

        /// <summary>
        /// CanExecute is checked again here because the command state may change between press and
        /// release.
        /// </summary>
        public virtual void OnSingleTapped()
        {
            if (SingleTappedCommand != null && SingleTappedCommand.CanExecute(null))
            {
                SingleTappedCommand.Execute(null);
            }
        }

        #endregion

        #region hit testing

        /// <summary>
        /// Example: with a 100 by 40 frame, point (120, 10) lies outside the local rectangle, so a
        /// release there clears the highlight and runs nothing.
        /// </summary>
        public bool HitTest(Point localPoint)
        {
            if (SingleTappedCommand == null || !SingleTappedCommand.CanExecute(null))
                return false;

            return (new BritezaRect(0, 0, Frame.Width, Frame.Height).Contains(localPoint));
        }

        #endregion
    }
}
