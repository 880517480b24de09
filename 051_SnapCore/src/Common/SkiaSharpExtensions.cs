using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Snap.Core.Ioc;
using Snap.Core.Services;
using SkiaSharp;
using Svg.Skia;
using Briteza.DataStructures;

namespace Snap.Core.Common
{
  /// <summary>
  /// Conversions between SkiaSharp types and the app's Briteza types, plus SVG rasterising and a
  /// checkerboard fill. Methods that return a new bitmap or image hand ownership to the caller.
  /// </summary>
  public static class SkiaSharpExtensions
  {
    /// <summary>
    /// 將 IBritezaImage（包含向量圖與點陣圖）轉成 SKBitmap。
    /// 若資料為向量格式，會先呼叫 IVgRender 光柵化為指定像素大小。
    /// 呼叫端負責 Dispose 回傳的 SKBitmap。
    /// </summary>
    public static SKBitmap ToSkBitmap(this IBritezaImage image, int width = 100, int height = 100)
    {
      // Raster data (anything the renderer does not treat as vector) is decoded at its own size,
      // so width and height have no effect, and the result is null when SkiaSharp cannot decode
      // the bytes.
      var vgRender = CoreIoc.Provider.Resolve<IVgRender>();
      if (!vgRender.IsVgData(image.Data))
        return SKBitmap.Decode(image.Data);

      // Four bytes per pixel, so 100 px wide gives a 400-byte row.
      int stride = width * 4;
      byte[] pixelData = vgRender.RenderPixels(image.Data, width, height, stride, aspectFit: false);

      var bitmap = new SKBitmap();
      // The buffer stays pinned for as long as the bitmap uses it. The release callback given to
      // InstallPixels frees the handle, so it must not be freed here.
      GCHandle pData = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
      var imageInfo = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
      bitmap.InstallPixels(imageInfo, pData.AddrOfPinnedObject(), imageInfo.RowBytes, (addr, context) => pData.Free());
      return bitmap;
    }

    /// <summary>
    /// Converts an SKImage to a SKBitmap with the specified color type.
    /// Converted bitmap is still backwards compatible so it can be used like a regular SKBitmap but with the given color type.
    /// Caller should still call Dispose on the resulting object when not needed anymore.
    /// </summary>
    public static SKBitmap ToSkBitmap(this SKImage image, SKColorType colorType)
    {
      if (image == null)
      {
        throw new ArgumentNullException(nameof(image));
      }

      var imageInfo = new SKImageInfo(image.Width, image.Height, colorType, image.AlphaType);
      var bitmap = new SKBitmap(imageInfo);

      // Reading with a different colour type converts the pixels. When that fails the bitmap is
      // disposed and null is returned, so callers must check for null.
      if (!image.ReadPixels(imageInfo, bitmap.GetPixels(), imageInfo.RowBytes, 0, 0))
      {
        bitmap.Dispose();
        bitmap = null;
      }

      return bitmap;
    }

    public static IBritezaImage ToBritezaImage(this SKImage image)
    {
      if (image == null)
      {
        return null;
      }

      SKData data = image?.EncodedData;

      // Reusing the bytes the image was decoded from avoids a second lossy encode.
      if (data == null)
      {
        // Opaque images become JPEG since they need no alpha channel; anything with transparency
        // becomes PNG to keep it.
        data = image.Encode(image.AlphaType == SKAlphaType.Opaque ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100);
        if (data == null)
        {
          return null;
        }
      }

      return new UserImage(data.ToArray());
    }

    /// <summary>
    /// Makes sure the image is encoded as JPEG or PNG. If it is already JPEG, PNG or BMP the same reference is returned.
    /// If it's not an image will be encoded based on its alpha type (Opaque = JPEG, other = PNG).
    /// Null will be returned in case the image has already disposed.
    /// </summary>
    /// <returns>The valid image.</returns>
    /// <param name="image">Image.</param>
    public static SKImage EnsureValidFormat(this SKImage image)
    {
      if (image == null)
      {
        return null;
      }

      var codec = image.EncodedData != null ? SKCodec.Create(image.EncodedData) : null;

      // Only these three formats are kept as they are; anything else, or an image with no encoded
      // data, is re-encoded.
      if (codec != null && new[] { SKEncodedImageFormat.Jpeg, SKEncodedImageFormat.Png, SKEncodedImageFormat.Bmp }.Contains(codec.EncodedFormat))
      {
        return image;
      }

      var data = image.Encode(image.AlphaType == SKAlphaType.Opaque ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, 100);

      if (data == null)
      {
        return null;
      }

      return SKImage.FromEncodedData(data);
    }

    public static SKImage AspectFit(this SKImage srcImage, int targetWidth, int targetHeight)
    {
      if (srcImage == null || targetWidth <= 0 || targetHeight <= 0)
        return null;

      var aspectSize = AspectHelper.CalcAspectSize(new BritezaSize(targetWidth, targetHeight), new BritezaSize(srcImage.Width, srcImage.Height));
      int width = (int)aspectSize.Width;
      int height = (int)aspectSize.Height;

      // When no scaling is needed the source itself is returned, so callers must not dispose the
      // input and the result as if they were separate objects.
      if (width == srcImage.Width && height == srcImage.Height)
        return srcImage;

      var info = new SKImageInfo
      {
        Width = width,
        Height = height,
        ColorType = SKImageInfo.PlatformColorType,
        AlphaType = srcImage.AlphaType
      };

      using SKSurface contextSurface = SKSurface.Create(info);

      if (contextSurface == null)
      {
        return null;
      }

      using var paint = new SKPaint
      {
        IsAntialias = true,
        FilterQuality = SKFilterQuality.High
      };

      // Drawing into the full target rectangle scales the whole source to width by height.
      contextSurface.Canvas.DrawImage(srcImage, new SKRectI(0, 0, width, height), paint);
      contextSurface.Canvas.Flush();

      // The snapshot stays valid after the surface is disposed at the end of this method.
      return contextSurface.Snapshot();
    }

    public static BritezaColor ToBritezaColor(this SKColor color)
    {
      return new BritezaColor(color.Red, color.Green, color.Blue, color.Alpha);
    }

    public static SKColor ToSkColor(this BritezaColor color)
    {
      // Relies on ARGB holding the colour as 0xAARRGGBB, the layout SKColor expects.
      return new SKColor((uint)color.ARGB);
    }

    public static BritezaSize ToBritezaSize(this SKSize skSize)
    {
      return new BritezaSize(skSize.Width, skSize.Height);
    }

    public static BritezaSize ToBritezaSize(this SKSizeI skSize)
    {
      return new BritezaSize(skSize.Width, skSize.Height);
    }

    public static SKSize ToSkSize(this BritezaSize size)
    {
      return new SKSize(size.Width, size.Height);
    }

    public static SKSizeI ToSkSizeI(this BritezaSize size)
    {
      return new SKSizeI((int) size.Width, (int) size.Height);
    }

    public static SKRect ToSkRect(this BritezaRect rect)
    {
      return new SKRect(rect.Left, rect.Top, rect.Right, rect.Bottom);
    }

    public static bool TryLoadSkSvg(this Stream stream, out SKSvg svgFile)
    {
      svgFile = null;
      try
      {
        svgFile = new SKSvg();
        svgFile.Load(stream);
        return true;
      }
      catch
      {
        // Load fails and leaves the SKSvg in a half initialized state in which it will throw invalid SvgException in the destructor which is invalid.
        // Dispose the SKSvg to seal the issue.
        svgFile?.Dispose();
        // Reset so the caller never receives a disposed instance.
        svgFile = null;
        return false;
      }
    }

    public static byte[] GetSkSvgPixelData(int width, int height, SKSvg svgFile)
    {
      var imageInfo = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
      // RowBytes already includes the bytes per pixel, so this is the full frame size.
      byte[] pixelData = new byte[height * imageInfo.RowBytes];

      // Pinned because the surface writes straight into the managed array. The handle is freed
      // only after the surface is disposed.
      GCHandle pData = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
      IntPtr pixelPtr = pData.AddrOfPinnedObject();

      using (SKSurface surface = SKSurface.Create(imageInfo, pixelPtr, imageInfo.RowBytes))
      {
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.Transparent);

        var nativeSvgSize = svgFile.Picture.CullRect;
        // Centres the picture and scales it uniformly by the smaller ratio. Example: a 200×200
        // picture in 100×50 gives ratios 0.5 and 0.25, so it is drawn 50×50 in the middle.
        canvas.Translate(width / 2f, height / 2f);
        var yRatio = height / nativeSvgSize.Height;
        var xRatio = Math.Min(width / nativeSvgSize.Width, yRatio);
        canvas.Scale(xRatio);
        canvas.Translate(-nativeSvgSize.MidX, -nativeSvgSize.MidY);

        canvas.DrawPicture(svgFile.Picture);
      }
      pData.Free();

      return pixelData;
    }

    public static BritezaSize GetSkSvgNativeSize(this SKSvg svgFile)
    {
      try
      {
        var size = svgFile.Picture.CullRect;
        return new BritezaSize(size.Width, size.Height);
      }
      catch
      {
        // Fallback size when the picture is missing or its bounds cannot be read.
        return new BritezaSize(300, 150);
      }
    }

    public static uint ToUint(this SKColor color)
    {
      // Packs as 0xAARRGGBB, so opaque red becomes 0xFFFF0000.
      return ((uint)color.Alpha << 24)
        | ((uint)color.Red << 16)
        | ((uint)color.Green << 8)
        | color.Blue;
    }

    public static SKBitmap CreateTilePattern(int cellSize)
    {
      // One tile is 2×2 cells, white on one diagonal and light gray on the other, both half
      // transparent. The caller owns the returned bitmap.
      var bitmap = new SKBitmap(cellSize * 2, cellSize * 2, false);

      using (var canvas = new SKCanvas(bitmap))
      {
        var paintWhite = new SKPaint()
        {
          Color = SKColors.White.WithAlpha(0x7f),
          Style = SKPaintStyle.Fill
        };

        var paintLightGray = new SKPaint()
        {
          Color = SKColors.LightGray.WithAlpha(0x7f),
          Style = SKPaintStyle.Fill
        };
        canvas.DrawRect(0, 0, cellSize, cellSize, paintWhite);
        canvas.DrawRect(cellSize, cellSize, cellSize, cellSize, paintWhite);
        canvas.DrawRect(cellSize, 0, cellSize, cellSize, paintLightGray);
        canvas.DrawRect(0, cellSize, cellSize, cellSize, paintLightGray);
      }

      return bitmap;
    }

    public static void ApplyCheckerboardPattern(this SKCanvas canvas, SKRect bounds, int cellSize)
    {
      using (var pattern = CreateTilePattern(cellSize))
      using (var shader = SKShader.CreateBitmap(pattern, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat))
      using (var paint = new SKPaint { Shader = shader })
      {
        // Repeat tiling covers bounds of any size. The pattern lines up with the canvas origin,
        // not with the bounds.
        canvas.DrawRect(bounds, paint);
      }
    }
  }
}
