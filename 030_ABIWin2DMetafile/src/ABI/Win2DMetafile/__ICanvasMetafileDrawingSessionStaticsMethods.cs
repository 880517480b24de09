/*
 * Draws a Win2D metafile onto a drawing session through the native statics interface, with one
 * method per overload. Each method turns the drawing session and the metafile into native
 * references, calls the vtable slot that matches its extra arguments, and releases both references
 * in a finally block. The overloads map in reverse slot order. The plain draw uses DrawMetafile5,
 * and the destination-and-source draw uses DrawMetafile1, matching the order of the vtable struct.
 * Point, float and Rect arguments go to native code by value.
 */
using WinRT;

namespace ABI.Win2DMetafile
{
    internal static partial class __ICanvasMetafileDrawingSessionStaticsMethods
    {
        /// <summary>
        /// Draws the metafile with no position arguments, through the DrawMetafile5 slot.
        /// </summary>
        public static unsafe void DrawMetafile(IObjectReference _obj, global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession,
            global::Win2DMetafile.CanvasMetafile metafile)
        {
            var thisPtr = _obj.ThisPtr;
            // Both marshalers are declared before the try so the finally can dispose whichever
            // were created, even when the second CreateMarshaler2 throws after the first one
            // succeeded.
            ObjectReferenceValue __drawingSession = default;
            ObjectReferenceValue __metafile = default;
            try
            {
                // The drawing session goes through the generic inspectable marshaler, while the
                // metafile uses the CanvasMetafile ABI helper. GetAbi then reads both back as raw
                // pointers.
                __drawingSession = MarshalInspectable<object>.CreateMarshaler2(drawingSession, true);
                __metafile = global::ABI.Win2DMetafile.CanvasMetafile.CreateMarshaler2(metafile);
                // Reads the vtable from the object's first field and calls the slot. A failing
                // HRESULT throws, and the finally still releases both marshaled references.
                ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafileDrawingSessionStatics**)thisPtr)->DrawMetafile5(thisPtr,
                    MarshalInspectable<object>.GetAbi(__drawingSession), MarshalInspectable<object>.GetAbi(__metafile)));
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__drawingSession);
                MarshalInspectable<object>.DisposeMarshaler(__metafile);
            }
        }

        /// <summary>
        /// Draws at a Point offset through DrawMetafile4, and the Point struct is passed by value.
        /// </summary>
        public static unsafe void DrawMetafile(IObjectReference _obj, global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession,
            global::Win2DMetafile.CanvasMetafile metafile, global::Windows.Foundation.Point offset)
        {
            var thisPtr = _obj.ThisPtr;
            ObjectReferenceValue __drawingSession = default;
            ObjectReferenceValue __metafile = default;
            try
            {
                __drawingSession = MarshalInspectable<object>.CreateMarshaler2(drawingSession, true);
                __metafile = global::ABI.Win2DMetafile.CanvasMetafile.CreateMarshaler2(metafile);
                // This follows the same pattern as the plain overload. Only the slot and the
                // trailing offset argument differ.
                ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafileDrawingSessionStatics**)thisPtr)->DrawMetafile4(thisPtr,
                    MarshalInspectable<object>.GetAbi(__drawingSession), MarshalInspectable<object>.GetAbi(__metafile), offset));
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__drawingSession);
                MarshalInspectable<object>.DisposeMarshaler(__metafile);
            }
        }

        /// <summary>
        /// Draws at x and y given as two floats, through DrawMetafile3.
        /// </summary>
        public static unsafe void DrawMetafile(IObjectReference _obj, global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession,
            global::Win2DMetafile.CanvasMetafile metafile, float x, float y)
        {
            var thisPtr = _obj.ThisPtr;
            ObjectReferenceValue __drawingSession = default;
            ObjectReferenceValue __metafile = default;
            try
            {
                __drawingSession = MarshalInspectable<object>.CreateMarshaler2(drawingSession, true);
                __metafile = global::ABI.Win2DMetafile.CanvasMetafile.CreateMarshaler2(metafile);
                // x and y follow the metafile as two separate float arguments.
                ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafileDrawingSessionStatics**)thisPtr)->DrawMetafile3(thisPtr,
                    MarshalInspectable<object>.GetAbi(__drawingSession), MarshalInspectable<object>.GetAbi(__metafile), x, y));
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__drawingSession);
                MarshalInspectable<object>.DisposeMarshaler(__metafile);
            }
        }

        /// <summary>
        /// Draws into a destination rectangle through DrawMetafile2, and the Rect is passed by
        /// value.
        /// </summary>
        public static unsafe void DrawMetafile(IObjectReference _obj, global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession,
            global::Win2DMetafile.CanvasMetafile metafile, global::Windows.Foundation.Rect destinationRect)
        {
            var thisPtr = _obj.ThisPtr;
            ObjectReferenceValue __drawingSession = default;
            ObjectReferenceValue __metafile = default;
            try
            {
                __drawingSession = MarshalInspectable<object>.CreateMarshaler2(drawingSession, true);
                __metafile = global::ABI.Win2DMetafile.CanvasMetafile.CreateMarshaler2(metafile);
                ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafileDrawingSessionStatics**)thisPtr)->DrawMetafile2(thisPtr,
                    MarshalInspectable<object>.GetAbi(__drawingSession), MarshalInspectable<object>.GetAbi(__metafile), destinationRect));
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__drawingSession);
                MarshalInspectable<object>.DisposeMarshaler(__metafile);
            }
        }

        /// <summary>
        /// Calls DrawMetafile1 with destinationRect before sourceRect, the order in which the slot
        /// declares its two Rect parameters.
        /// </summary>
        public static unsafe void DrawMetafile(IObjectReference _obj, global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession,
            global::Win2DMetafile.CanvasMetafile metafile, global::Windows.Foundation.Rect destinationRect, global::Windows.Foundation.Rect sourceRect)
        {
            var thisPtr = _obj.ThisPtr;
            ObjectReferenceValue __drawingSession = default;
            ObjectReferenceValue __metafile = default;
            try
            {
                __drawingSession = MarshalInspectable<object>.CreateMarshaler2(drawingSession, true);
                __metafile = global::ABI.Win2DMetafile.CanvasMetafile.CreateMarshaler2(metafile);
                ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafileDrawingSessionStatics**)thisPtr)->DrawMetafile1(thisPtr,
                    MarshalInspectable<object>.GetAbi(__drawingSession), MarshalInspectable<object>.GetAbi(__metafile), destinationRect, sourceRect));
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__drawingSession);
                MarshalInspectable<object>.DisposeMarshaler(__metafile);
            }
        }
    }
}
