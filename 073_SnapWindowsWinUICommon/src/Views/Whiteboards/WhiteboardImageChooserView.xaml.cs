/*
 * Dialog for choosing a whiteboard image. A one-way binding copies the view model's Source into
 * the view's Source property. Each assignment starts an unawaited check that may raise a camera
 * permission dialog, or else passes the source, parent window and allowed extensions to
 * ImageChooserViewHelper. The binding context is released when the dialog is disposed.
 */
using System.Collections.Generic;
using Snap.Core.Ioc;
using Microsoft.Extensions.Logging;
using Snap.Core.ViewModels.Whiteboards;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Common;
using Snap.Core.Common;
using Windows.Media.Capture;
using System;
using System.Threading.Tasks;
using Snap.Core.Utilities;

namespace Snap.Windows.WinUI.Common.Views.Whiteboards;

public sealed partial class WhiteboardImageChooserView: SnapDialog
{
    /// <summary>
    /// Accepted photo file types, passed to the helper on every source change.
    /// </summary>
    private static readonly IReadOnlyList<string> SupportedPhotoFileExtensions = new List<string> 
        { ".jpg", ".jpeg", ".png", ".emf", ".wmf", ".bmp", ".heic" };

    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WhiteboardImageChooserView>>();

    private static readonly SimpleOneWayBindingDescription<WhiteboardImageChooserView, WhiteboardImageChooserViewModel> BindingDescription = new()
    {
        { v => v.Source, vm => vm.Source }
    };

    private SimpleOneWayBindingContext<WhiteboardImageChooserView, WhiteboardImageChooserViewModel> _bindingContext;
    
    public WhiteboardImageChooserView(WhiteboardImageChooserViewModel viewModel): base(null)
    {
        InitializeComponent();
        DataContextHandler.DataContext = viewModel;

        // ViewModel reads DataContextHandler.DataContext, so this must follow the assignment
        // above.
        _bindingContext = new(this, ViewModel, BindingDescription, true);
    }

    public WhiteboardImageChooserViewModel ViewModel => (WhiteboardImageChooserViewModel)DataContextHandler.DataContext;

    private ImageChooserSource _source;

    public ImageChooserSource Source
    {
        get => _source;
        set
        {
            _source = value;
            
            // The check is not awaited, so the setter returns before it finishes; FireAndForget
            // gets the logger.
            CheckCameraPermissionAsync().FireAndForget(_logger);
        }
    }

    private async Task CheckCameraPermissionAsync()
    {
        // Only PictureLibrary goes through the capture attempt; every other source goes straight
        // to the helper.
        if (Source == ImageChooserSource.PictureLibrary)
        {
            try
            {
                using var mediaCapture = new MediaCapture();
                await mediaCapture.InitializeAsync(new MediaCaptureInitializationSettings
                {
                    StreamingCaptureMode = StreamingCaptureMode.Video,
                });
            }
            catch (UnauthorizedAccessException)
            {
                // Access denied during initialization sets the flag and returns, so the helper is
                // not called.
                ViewModel.ShowCameraPermissionDialog = true;
                return;
            }
        }
        
        ImageChooserViewHelper.HandleImageSourceSet(ViewModel, this.GetParentWindow(), _source, SupportedPhotoFileExtensions);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Clearing the field after disposing makes a repeated Dispose skip this call.
            _bindingContext?.Dispose();
            _bindingContext = null;
        }

        base.Dispose(disposing);
    }
}
