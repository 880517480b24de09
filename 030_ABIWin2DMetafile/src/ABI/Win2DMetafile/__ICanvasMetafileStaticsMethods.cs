/*
 * Calls the two statics of the native CanvasMetafile class: one loads a metafile from a stream and
 * the other tests whether a stream holds one. Both marshal the resource creator and the stream to
 * native references, call their vtable slot, convert the native byte result to bool, and release
 * the references in a finally block.
 */
using System;
using WinRT;

namespace ABI.Win2DMetafile
{
    internal static partial class __ICanvasMetafileStaticsMethods
    {
        /// <summary>
        /// Calls TryLoad on the statics interface. The metafile comes back as an owned pointer that
        /// is wrapped and then released.
        /// </summary>
        public static unsafe bool TryLoad(IObjectReference _obj, global::Microsoft.Graphics.Canvas.ICanvasResourceCreator resourceCreator,
            global::Windows.Storage.Streams.IRandomAccessStream stream, out global::Win2DMetafile.CanvasMetafile metafile)
        {
            var thisPtr = _obj.ThisPtr;
            ObjectReferenceValue __resourceCreator = default;
            ObjectReferenceValue __stream = default;
            IntPtr __metafile = default;
            // Native booleans come back as a byte, and any nonzero value maps to true, so 1 gives
            // true and 0 gives false.
            byte __retval = default;
            try
            {
                __resourceCreator = MarshalInspectable<object>.CreateMarshaler2(resourceCreator, true);
                __stream = MarshalInspectable<object>.CreateMarshaler2(stream, true);
                ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafileStatics**)thisPtr)->TryLoad(thisPtr,
                    MarshalInspectable<object>.GetAbi(__resourceCreator), MarshalInspectable<object>.GetAbi(__stream), &__metafile, &__retval));
                // metafile is set from the returned pointer before the result is read, so it
                // reflects the native output whether TryLoad reports true or false.
                metafile = global::Win2DMetafile.CanvasMetafile.FromAbi(__metafile);
                return __retval != 0;
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__resourceCreator);
                MarshalInspectable<object>.DisposeMarshaler(__stream);
                // Releases the pointer the call handed back after FromAbi has wrapped it, and this
                // also runs on the exception path.
                MarshalInspectable<object>.DisposeAbi(__metafile);
            }
        }

        /// <summary>
        /// Asks the native statics whether the stream holds a metafile, without producing one.
        /// </summary>
        public static unsafe bool IsMetafile(IObjectReference _obj, global::Microsoft.Graphics.Canvas.ICanvasResourceCreator resourceCreator,
            global::Windows.Storage.Streams.IRandomAccessStream stream)
        {
            var thisPtr = _obj.ThisPtr;
            ObjectReferenceValue __resourceCreator = default;
            ObjectReferenceValue __stream = default;
            byte __retval = default;
            try
            {
                __resourceCreator = MarshalInspectable<object>.CreateMarshaler2(resourceCreator, true);
                __stream = MarshalInspectable<object>.CreateMarshaler2(stream, true);
                ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafileStatics**)thisPtr)->IsMetafile(thisPtr,
                    MarshalInspectable<object>.GetAbi(__resourceCreator), MarshalInspectable<object>.GetAbi(__stream), &__retval));
                return __retval != 0;
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__resourceCreator);
                MarshalInspectable<object>.DisposeMarshaler(__stream);
            }
        }
    }
}
