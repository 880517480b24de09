/*
 * Lets a user pick an image for an ImageChooserViewModel, either from a Camera app capture or from
 * a file in the Pictures library, and turns it into encoded bytes stored as the model's
 * SelectedImage. HandleImageSourceSet queues all of the work on the window's dispatcher queue,
 * loads the source into a Win2D ICanvasImage, scales it down to fit DesiredImageSize while keeping
 * the aspect ratio, and hands it to EncodeBitmap. EMF and WMF files skip Win2D and are passed
 * through as raw bytes. A listener on the editing context service sets a flag when the context is
 * about to change, and that flag stops the result from being applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX;
using Windows.Media.Capture;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;

using Microsoft.Extensions.Logging;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;
using Microsoft.UI.Xaml;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Svg;

using Briteza.DataStructures;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Common;
using Snap.Core.Services;
using Snap.Windows.WinUI.Common.Common;
using Snap.Core.Utilities;


namespace Snap.Windows.WinUI.Common.Views.Common
{
    public static class ImageChooserViewHelper
    {
        /// <summary>
        /// Default file-type filter for the picker, used unless the caller passes its own list to
        /// HandleImageSourceSet.
        /// </summary>
        private static readonly IReadOnlyList<string> SupportedPhotoFileExtensions = new List<string>()
        {
            ".jpg", ".jpeg", ".png", ".emf", ".wmf", ".gif", ".tiff", ".tif", ".bmp", ".ico", ".svg", ".heic"
        };

        /// <summary>
        /// Extensions that are re-encoded in their own format after resizing; every other source,
        /// including camera captures, SVG and HEIC, is encoded as PNG.
        /// </summary>
        private static readonly IReadOnlyList<string> EncodeWhiteList = new List<string>()
        {
            ".jpg", ".jpeg", ".png", ".gif", ".tiff", ".tif", ".bmp"
        };

        /// <summary>
        /// Microsoft Store product page that is opened when the user accepts the offer shown after
        /// a HEIC file fails to load.
        /// </summary>
        private static readonly string codecUri = @"ms-windows-store://pdp/?ProductId=9NMZLZ57R3T7";

        /// <summary>
        /// Photo capture through the Windows Camera app's picker URI, returning the captured image
        /// as a temporary file; disposing it deletes every temporary file it created.
        /// </summary>
        private class CameraCaptureUI : IDisposable
        {
            private readonly LauncherOptions _launcherOptions;
            private readonly List<StorageFile> _tempFiles;

            public CameraCaptureUI(Window window)
            {
                this._tempFiles = new List<StorageFile>();
                this._launcherOptions = new LauncherOptions();
                // Ties the launch to the given window and targets the Camera app package directly,
                // so no app chooser is shown.
                this._launcherOptions.InitializeForWindow(window);
                this._launcherOptions.TreatAsUntrusted = false;
                this._launcherOptions.DisplayApplicationPicker = false;
                this._launcherOptions.TargetApplicationPackageFamilyName = @"Microsoft.WindowsCamera_8wekyb3d8bbwe";
            }

            public void Dispose()
            {
                // Runs when the using block in the camera branch ends, after the capture has
                // already been loaded into a bitmap and copied to the Pictures library.
                foreach (var tempFile in this._tempFiles)
                {
                    File.Delete(tempFile.Path);
                }
            }

            public async Task<StorageFile> CaptureFileAsync(CameraCaptureUIMode mode)
            {
                if (mode != CameraCaptureUIMode.Photo)
                {
                    // Only photo capture is supported.
                    throw new NotSupportedException();
                }

                // GenerateUniqueName gives each capture its own file, so repeated captures never
                // overwrite one another.
                var tempFile = await ApplicationData.Current.TemporaryFolder.CreateFileAsync("tmp.jpg", CreationCollisionOption.GenerateUniqueName);
                this._tempFiles.Add(tempFile);
                // The Camera app writes into this file through the shared-storage token rather
                // than through a path.
                string photoFileToken = SharedStorageAccessManager.AddFile(tempFile);

                ValueSet inputParameters = new ValueSet();
                {
                    inputParameters.Add("MediaType", "photo");
                    inputParameters.Add("PhotoFileToken", photoFileToken);
                }

                var result = await Launcher.LaunchUriForResultsAsync(new Uri("microsoft.windows.camera.picker:"), this._launcherOptions, inputParameters);
                // Any status other than Success, such as the user closing the camera, yields null;
                // the caller treats that as a cancel.
                return (result.Status == LaunchUriStatus.Success) ? tempFile : null;
            }
        }

        /// <summary>
        /// Returns at once; the selection runs later on the window's dispatcher and ends either
        /// with viewModel.SelectedImage set or with viewModel.Close(ModalResult.Cancel). If window
        /// is null nothing is queued. The optional list replaces the default picker filter and has
        /// no other effect.
        /// </summary>
        public static void HandleImageSourceSet(ImageChooserViewModel viewModel, Window window, ImageChooserSource source, IReadOnlyList<string> supportedPhotoFileExtensions = null)
        {
            // We need to rasterize here.
            // Other stuff ends up with in a smudged image.
            ICanvasImage selectedBitmap = null;
            // Every load, drawing and encode call in this method uses the same shared device, so
            // the bitmaps it creates can be drawn together.
            var canvasDevice = CanvasDevice.GetSharedDevice();

            IReadOnlyList<string> supportedExtensions = SupportedPhotoFileExtensions;
            if (supportedPhotoFileExtensions != null)
            {
                supportedExtensions = supportedPhotoFileExtensions;
            }

            window?.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, async () =>
            {
                // Bail if the context changes
                bool contextAboutToChange = false;
                // The flag is written by the listener and read after each await, so a selection
                // that finishes after the editing context has begun to change is dropped rather
                // than applied to the wrong context.
                var editingContextService = CoreIoc.Provider.Resolve<IEditingContextService>();
                OnEditingContextAboutToChange contextListener = (_, args) =>
                {
                    if (args.Type == EditingContextChangeType.AboutToChange)
                    {
                        contextAboutToChange = true;
                    }
                };
                editingContextService.EditingContextAboutToChange += contextListener;

                try
                {
                    string supportedFileExtension = null;

                    switch (source)
                    {
                        case ImageChooserSource.Camera:
                            {
                                // If null indicates that the user canceled.
                                using (var cameraCaptureUI = new CameraCaptureUI(window))
                                {
                                    // Camera captures leave supportedFileExtension null, so they
                                    // are later encoded as PNG.
                                    var selectedFile = await cameraCaptureUI.CaptureFileAsync(CameraCaptureUIMode.Photo);

                                    if (selectedFile == null)
                                    {
                                        viewModel.Close(ModalResult.Cancel);
                                        break;
                                    }
                                    // load the image and bail if it is bad.
                                    IRandomAccessStream captureStream = await selectedFile.OpenAsync(FileAccessMode.Read);
                                    // An empty capture is treated as a cancel rather than handed
                                    // to the loader.
                                    if (captureStream is null || captureStream.Size <= 0)
                                    {
                                        viewModel.Close(ModalResult.Cancel);
                                        break;
                                    }

                                    // The stream is released right after loading, and the temp
                                    // file is deleted once the using block ends.
                                    selectedBitmap = await CanvasVirtualBitmap.LoadAsync(
                                        canvasDevice,
                                        captureStream,
                                        CanvasVirtualBitmapOptions.CacheOnFirstAccess
                                    );
                                    captureStream.Dispose();
                                    captureStream = null;

                                    var picturesLibrary = await StorageLibrary.GetLibraryAsync(KnownLibraryId.Pictures);
                                    // A copy of each capture is written as JPEG into the Pictures
                                    // library's default save folder; the timestamp name uses a
                                    // 12-hour clock with AM/PM, and GenerateUniqueName handles two
                                    // captures in the same second.
                                    var saveFile = await picturesLibrary.SaveFolder.CreateFileAsync($"Snap_{DateTime.Now:yyyyMMdd_hhmmsstt}.jpg", CreationCollisionOption.GenerateUniqueName);
                                    using var saveStream = await saveFile.OpenAsync(FileAccessMode.ReadWrite);

                                    // Always write a jpg.
                                    await CanvasImage.SaveAsync(
                                        selectedBitmap,
                                        selectedBitmap.GetBounds(canvasDevice),
                                        96.0f,
                                        canvasDevice,
                                        saveStream,
                                        CanvasBitmapFileFormat.Jpeg
                                    );
                                } // using CameraCaptureUI
                                break;
                            }

                        case ImageChooserSource.PictureLibrary:
                            {
                                var picker = new FileOpenPicker
                                {
                                    SuggestedStartLocation = PickerLocationId.PicturesLibrary,
                                };
                                // Extensions come from the caller's list when one was given,
                                // otherwise from SupportedPhotoFileExtensions.
                                foreach (string extension in supportedExtensions)
                                {
                                    picker.FileTypeFilter.Add(extension);
                                }
                                picker.InitializeForWindow(window);

                                var selectedFile = await picker.PickSingleFileAsync();
                                // If the context began to change while the picker was open, the
                                // method leaves without closing the view model.
                                if (contextAboutToChange)
                                {
                                    break;
                                }
                                // user canceled
                                if (selectedFile == null)
                                {
                                    viewModel.Close(ModalResult.Cancel);
                                    break;
                                }

                                if (!SnapUtils.CheckExtension(selectedFile.Name, [".emf", ".wmf"]))
                                {
                                    // Keeps the original extension (for example ".JPG" or ".svg")
                                    // so the final encode can try to reuse the source format.
                                    supportedFileExtension = Path.GetExtension(selectedFile.Name);
                                    IRandomAccessStream loadStream = await selectedFile.OpenAsync(FileAccessMode.Read);
                                    try
                                    {
                                        // unfortunately we need to take an extra trip on svg because I hate doing the xml parsing
                                        if (SnapUtils.CheckExtension(selectedFile.Name, [".svg"]))
                                        {
                                            // SVG is drawn into a command list sized to
                                            // DesiredImageSize, which gives a vector source that
                                            // the resize and encode steps treat like any other
                                            // ICanvasImage.
                                            var svgDocument = await CanvasSvgDocument.LoadAsync(canvasDevice, loadStream);
                                            var cmd = new CanvasCommandList(canvasDevice);
                                            using (var ds = cmd.CreateDrawingSession())
                                            {
                                                ds.DrawSvg(svgDocument, new global::Windows.Foundation.Size(viewModel.DesiredImageSize.Width, viewModel.DesiredImageSize.Height));
                                            }
                                            svgDocument.Dispose();
                                            selectedBitmap = cmd;
                                            // This break leaves the switch statement, not just the
                                            // try block, so the SVG path carries on to the resize
                                            // and encode steps.
                                            break;
                                        }
                                        selectedBitmap = await CanvasVirtualBitmap.LoadAsync(canvasDevice, loadStream, CanvasVirtualBitmapOptions.CacheOnFirstAccess);
                                    }
                                    catch (Exception exc)
                                    {
                                        // explain the supported photo files
                                        {
                                            // Any load failure ends here: the error is logged, the
                                            // chooser is closed as cancelled and an alert is shown
                                            // instead of an image.
                                            var logger = CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger("ImageChooserViewHelper");
                                            logger.LogError(exc, "Error when loading image: ");
                                            // For HEIC files the alert shows a codec message with
                                            // OK and Cancel, and OK opens codecUri; for other
                                            // files it shows the exception message with only OK.
                                            bool tryHeic = SnapUtils.CheckExtension(selectedFile.Name, [".heic"]);
                                            viewModel.Close(ModalResult.Cancel);
                                            var dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
                                            AlertDialogViewModel imageLoadErrorAlert = null;
                                            imageLoadErrorAlert = new AlertDialogViewModel("GenericError", tryHeic ? "CodecMessage" : exc.Message, "GenericOK", tryHeic ? "GenericCancel" : null, (result) =>
                                            {
                                                if (result == ModalResult.Ok && tryHeic)
                                                {
                                                    Launcher.LaunchUriAsync(new Uri(codecUri)).AsTask().FireAndForget(logger);
                                                }
                                                dialogPresenter.CloseDialog(imageLoadErrorAlert);
                                                // Clearing the captured reference after closing lets
                                                // the dialog view model be released.
                                                imageLoadErrorAlert = null;
                                            });
                                            dialogPresenter.ShowDialog(new StandardDialogInfo(imageLoadErrorAlert));
                                        }

                                        break; // skip setting the image
                                    } // catch

                                } // Not metafile
                                else if (SnapUtils.CheckExtension(selectedFile.Name, [".emf", ".wmf"]))
                                {
                                    // meta files don't have real system support.
                                    // on other platforms we have something here that loads the byte into memory.
                                    // we'll just get the raw stream for the image.
                                    var stream = await selectedFile.OpenStreamForReadAsync();
                                    // Metafiles are read whole into memory and stored unchanged,
                                    // skipping resizing and re-encoding.
                                    if (stream is null)
                                    {
                                        viewModel.Close(ModalResult.Cancel);
                                        break;
                                    }
                                    var buffer = new byte[stream.Length];
                                    await stream.ReadAsync(buffer, 0, buffer.Length);
                                    if (!(viewModel is null || contextAboutToChange))
                                    {
                                        // Set only while the context is still stable, the same
                                        // check as at the end of the method.
                                        viewModel.SelectedImage = new UserImage(buffer);
                                    }
                                    break; // skip loading
                                } // meta file
                                break;
                            } // filesystem

                        // No loading is done for web images; selectedBitmap stays null and the
                        // method returns at the next check.
                        case ImageChooserSource.WebImage:
                            {
                                break;
                            }

                        default:
                            break;

                    }

                    // Reached with a null bitmap after a cancel, a load error, a metafile or the
                    // web-image case; none of them go on to encoding.
                    if (selectedBitmap is null || contextAboutToChange) return; // Something went wrong
                    var sourceRect = new global::Windows.Foundation.Rect(0, 0, 0, 0);
                    var picBounds = selectedBitmap.GetBounds(canvasDevice);
                    var desiredSize = viewModel.DesiredImageSize;
                    // resize here
                    if (picBounds.Width > desiredSize.Width || picBounds.Height > desiredSize.Height)
                    {
                        // attempt to fit what we can keep the aspect ratio
                        var picWidthf = (float)picBounds.Width;
                        var picHeightf = (float)picBounds.Height;
                        // ratio compares the image's aspect ratio with the target's. With a
                        // 2000x1000 picture and a 500x500 target, ratio = (500*2000)/(1000*500) =
                        // 2, so the else branch gives 500x250. With a 1000x2000 picture, ratio =
                        // 0.5, so the first branch gives 250x500.
                        var ratio = (desiredSize.Height * picWidthf) / (picHeightf * desiredSize.Width);
                        float dw, dh;
                        // we're wider than the rect we want to put it in
                        if (ratio < 1.0f)
                        {
                            dw = ratio * desiredSize.Width;
                            dh = desiredSize.Height;
                        }
                        // we're taller
                        else
                        {
                            dw = desiredSize.Width;
                            dh = (float)(1 / ratio) * desiredSize.Height;
                        }
                        // round everything to keep it simple
                        dw = (float)Math.Round(dw);
                        dh = (float)Math.Round(dh);
                        // At 96 DPI the render target's size in pixels equals dw by dh.
                        var resizedImage = new CanvasRenderTarget(canvasDevice, dw, dh, 96, DirectXPixelFormat.B8G8R8A8UIntNormalized, CanvasAlphaMode.Premultiplied);
                        using (var ds = resizedImage.CreateDrawingSession())
                        {
                            ds.Clear(Colors.Transparent);
                            // Scales the whole source (picBounds) into the target rectangle on a
                            // transparent background, so formats with alpha keep clear edges.
                            ds.DrawImage(selectedBitmap, new global::Windows.Foundation.Rect(0, 0, dw, dh), picBounds);
                        }
                        sourceRect = new global::Windows.Foundation.Rect(0, 0, dw, dh);
                        selectedBitmap = resizedImage;
                    } // resize
                    else
                    {
                        sourceRect = picBounds;
                    }

                    // adapt the format to avoid generation loss for formats that don't need it.
                    if (supportedFileExtension != null)
                    {
                        // Maps the short forms to the spelling of the CanvasBitmapFileFormat
                        // member names (Tiff, Jpeg), so the Enum.Parse below can find them; other
                        // extensions pass through unchanged.
                        supportedFileExtension = supportedFileExtension.ToLower() switch
                        {
                            ".tif" => ".tiff",
                            ".jpg" => ".jpeg",
                            _ => supportedFileExtension,
                        };
                    }
                    // Enum.Parse gets the extension without its dot and ignores case, so ".PNG"
                    // becomes CanvasBitmapFileFormat.Png. Anything outside EncodeWhiteList, or no
                    // extension at all, is encoded as PNG.
                    byte[] data = supportedFileExtension is not null && SnapUtils.CheckExtension(supportedFileExtension, EncodeWhiteList.ToArray()) ?
                        await EncodeBitmap(selectedBitmap, sourceRect, (CanvasBitmapFileFormat)Enum.Parse(typeof(CanvasBitmapFileFormat), supportedFileExtension.Substring(1), true)):
                        await EncodeBitmap(selectedBitmap, sourceRect, CanvasBitmapFileFormat.Png);
                    // Checked again here because the context may have started to change during the
                    // encode await.
                    if (!(viewModel is null || contextAboutToChange))
                    {
                        viewModel.SelectedImage = new UserImage(data);
                    }
                    supportedFileExtension = null;
                }
                finally
                {
                    // Always unsubscribed, whichever way the queued work ends, so the listener
                    // does not outlive this selection.
                    editingContextService.EditingContextAboutToChange -= contextListener;
                }
            });
        }

        /// <summary>
        /// Encodes the part of the image inside sourceRect into a byte array in the given format at
        /// 96 DPI, returning null when there is nothing to encode or the encoder fails.
        /// </summary>
        private static async Task<byte[]> EncodeBitmap(ICanvasImage bitmap, global::Windows.Foundation.Rect sourceRect, CanvasBitmapFileFormat format)
        {
            // A null bitmap or an empty rectangle returns null without calling the encoder.
            if (bitmap == null || sourceRect.IsEmpty)
            {
                return null;
            }
            // An encoder failure, for example a format the codec cannot write, is turned into a
            // null result instead of being passed on to the caller.
            try
            {
                using var ms = new InMemoryRandomAccessStream();
                await CanvasImage.SaveAsync(
                    bitmap,
                    sourceRect,
                    96.0f,
                    CanvasDevice.GetSharedDevice(),
                    ms,
                    format
                );
                // SaveAsync leaves the stream position at the end of the data, so it is moved back
                // to the start before the bytes are read out.
                ms.Seek(0);
                var buffer = new byte[ms.Size];
                // The buffer is sized from the stream length, so one read of ms.Size bytes copies
                // the whole encoded image.
                await ms.ReadAsync(buffer.AsBuffer(), (uint)ms.Size, InputStreamOptions.None);
                return buffer;
            }
            catch (Exception)
            {
                // thrown if we can't encode
                return null;
            }
        }
    }
}
