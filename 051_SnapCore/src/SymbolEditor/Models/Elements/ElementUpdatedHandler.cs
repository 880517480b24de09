using System;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Elements
{
    /// <summary>
    /// Delegate raised when an Element is updated.
    /// </summary>
    /// <param name="sender">the element that has been updated</param>
    /// <param name="prevSize">the previous size of the element</param>
    /// <param name="newSize">the new size of the element</param>
    /// <param name="prevTransform">the previous element transform</param>
    /// <param name="newTransform">the new transformation of the element</param>
    public delegate void ElementUpdatedHandler(Element sender, SKSize prevSize, SKSize newSize, SKMatrix prevTransform, SKMatrix newTransform);
}
