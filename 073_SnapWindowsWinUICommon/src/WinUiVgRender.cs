/*
 * Measures, detects and rasterizes vector graphics from byte arrays for WinUI, trying a Win2D
 * metafile first and then an SVG parsed with Svg.Skia. Every public method except the pointer
 * overload of RenderPixels first requires a composition owner. Measuring and detecting both wrap
 * the bytes in a read-only stream and rewind it between the two format attempts. Rasterizing is
 * handed to the composition's canvas device, which is checked first.
 */
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.IO;
using Svg.Skia;
using Briteza.DataStructures;
using Windows.Storage.Streams;

namespace Snap.Windows.WinUI.Common
{
    public class WinUiVgRender : IVgRender
    {
        private readonly ICompositionOwner _compositionOwner;

        public WinUiVgRender(ICompositionOwner compositionOwner)
        {
            _compositionOwner = compositionOwner;
        }

        public bool GetNativeSize(byte[] vgData, out int nativeWidth, out int nativeHeight)
        {
            // The canvas device for metafile loading comes from the owner, so a missing owner
            // throws before any parsing.
            if (_compositionOwner == null)
            {
                throw new InvalidOperationException($"Can't use {nameof(WinUiVgRender)} without setting its CompositionOwner");
            }
            // Empty input is the only case that returns false; both out values are set to zero.
            if (vgData == null || vgData.Length == 0)
            {
                nativeWidth = nativeHeight = 0;
                return false;
            }

            using (var data = new MemoryStream(vgData, 0, vgData.Length, writable: false, publiclyVisible: true))
            using (var stream = data.AsRandomAccessStream())
            {
                // Metafile size comes from its source bounds, rounded to whole pixels, so 99.6 by
                // 40.4 gives 100 by 40.
                if (Win2DMetafile.CanvasMetafile.TryLoad(_compositionOwner.Composition.CanvasDevice, stream, out Win2DMetafile.CanvasMetafile mf))
                {
                    nativeWidth = (int)Math.Round(mf.SourceBounds.Width);
                    nativeHeight = (int)Math.Round(mf.SourceBounds.Height);
                    return true;
                }

                // The metafile attempt may have moved the stream, and the SVG parse needs to read
                // from the start.
                data.Seek(0, SeekOrigin.Begin);

                if (data.TryLoadSkSvg(out var svg))
                {
                    BritezaSize size = svg.GetSkSvgNativeSize();
                    nativeWidth = (int)Math.Round(size.Width);
                    nativeHeight = (int)Math.Round(size.Height);
                    return true;
                }
            }

            // Data that is neither a metafile nor an SVG throws instead of returning false.
            throw new ArgumentException(nameof(vgData));
        }

        public bool IsVgData(byte[] data)
        {
            if (_compositionOwner == null)
            {
                throw new InvalidOperationException($"Can't use {nameof(WinUiVgRender)} without setting its CompositionOwner");
            }
            if (data == null || data.Length == 0)
            {
                return false;
            }

            using (var s = new MemoryStream(data, 0, data.Length, writable: false, publiclyVisible: true))
            using (var stream = s.AsRandomAccessStream())
            {
                // Same two-step detection as GetNativeSize, but here failure of both returns
                // false.
                if (Win2DMetafile.CanvasMetafile.IsMetafile(_compositionOwner.Composition.CanvasDevice, stream))
                {
                    return true;
                }

                s.Seek(0, SeekOrigin.Begin);

                if (s.TryLoadSkSvg(out var svg))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports false for every input and writes nothing to the given buffer.
        /// </summary>
        public bool RenderPixels(byte[] vgData, int width, int height, int rowBytes, bool aspectFit, nint fillPixelDataPtr)
        {
            return false;
        }

        public byte[] RenderPixels(byte[] vgData, int width, int height, int rowBytes, bool aspectFit)
        {
            if (_compositionOwner == null)
            {
                throw new InvalidOperationException($"Can't use {nameof(WinUiVgRender)} without setting its CompositionOwner");
            }

            if (vgData == null || vgData.Length == 0)
            {
                return null;
            }

            // With no canvas device, the result is null, the same as for empty input.
            if (!_compositionOwner.Composition.IsCanvasDeviceAvailable())
            {
                return null;
            }

            // The bitmap is created at the requested width and height, and its pixel bytes are
            // returned.
            return _compositionOwner.Composition.CanvasDevice.CreateBitmapFromVectorData(vgData, new BritezaSize(width, height))
                .GetPixelBytes();
        }
    }
}
