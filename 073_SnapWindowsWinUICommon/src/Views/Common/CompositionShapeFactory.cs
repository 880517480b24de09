/*
 * Contracts for vector shape visuals: the factory builds rounded-rectangle and folder-shaped
 * visuals from a frame, corner radius and colours, with or without a border, and each visual
 * exposes its client rect and lets callers change colours, border width and corner radius later.
 */
using Microsoft.UI.Composition;
using Briteza.DataStructures;
using Microsoft.Graphics.Canvas.Geometry;
using Windows.Foundation;
using System.Numerics;
using System;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Composition;
using Microsoft.Graphics.Canvas.Effects;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public interface ICompositionShapeFactory
    {
        ICompositionShapeVisual CreateRoundRectVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor);

        /// <summary>
        /// Overload without border width or border colour.
        /// </summary>
        ICompositionShapeVisual CreateRoundRectVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor);

        ICompositionShapeVisual CreateFolderVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor);

        ICompositionShapeVisual CreateFolderVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor);
    }

    public interface ICompositionShapeVisual : ICompositionVisual, IDisposable
    {
        /// <summary>
        /// Read-only, unlike the Frame inherited from ICompositionVisual, which callers can set.
        /// </summary>
        BritezaRect ClientRect { get; }

        BritezaColor BackgroundColor { get; set; }

        BritezaColor BorderColor { get; set; }

        float BorderWidth { get; set; }

        float CornerRadius { get; set; }
    }
}
