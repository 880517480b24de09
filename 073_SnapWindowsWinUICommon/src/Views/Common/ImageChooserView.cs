/*
 * A WinUI menu flyout offers camera, library and cancel entries, each wired to a view model label
 * and command. A one-way binding copies the view model's Source into the view's Source. Each time
 * Source is set, an asynchronous check runs: for the camera it probes video capture and raises a
 * permission flag if access is denied, otherwise it hands the source and window to a helper.
 * Closing while the view model's Source is still None reports Cancel.
 */
using global::Windows.Media.Capture;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Base;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using System;
using System.Threading.Tasks;
using static Snap.Core.Ioc.CoreIoc;
using System.Runtime.InteropServices.WindowsRuntime;
using Snap.Core.Utilities;

namespace Snap.Windows.WinUI.Common.Views.Common;

public class ImageChooserView : MenuFlyout, IUnconventionalDisposable
{
    private readonly ILogger<ImageChooserView> _logger = Provider.Resolve<ILogger<ImageChooserView>>();
    
    /// <summary>
    /// Static and shared by every instance, so only the per-instance binding context needs
    /// disposing.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<ImageChooserView, ImageChooserViewModel> BindingDescription = new SimpleOneWayBindingDescription<ImageChooserView, ImageChooserViewModel>()
        .Add(v => v.Source, vm => vm.Source);
    
    protected readonly Window _window;
    private SimpleOneWayBindingContext<ImageChooserView, ImageChooserViewModel> _bindingContext;
    protected ImageChooserSource _source;

    public ImageChooserView(ImageChooserViewModel viewModel, Window window)
    {
        ViewModel = viewModel;
        _window = window;
        
        Items.Add(new MenuFlyoutItem
        {
            Text = ViewModel.PickCameraLabel,
            Command = ViewModel.OpenCameraCmd
        });
        Items.Add(new MenuFlyoutItem
        {
            Text = ViewModel.PickLibraryLabel,
            Command = ViewModel.OpenLibraryCmd
        });
        Items.Add(new MenuFlyoutSeparator());
        Items.Add(new MenuFlyoutItem
        {
            Text = ViewModel.CancelLabel,
            Command = ViewModel.CancelCmd
        });

        Closed += OnClosed;

        _bindingContext = new SimpleOneWayBindingContext<ImageChooserView, ImageChooserViewModel>(this, ViewModel, BindingDescription);
    }

    public virtual ImageChooserViewModel ViewModel { get; set; }

    public virtual ImageChooserSource Source
    {
        get => _source;
        set
        {
            _source = value;
            // The setter returns before the check finishes, so anything that reads its effects
            // cannot assume they are already applied.
            CheckCameraPermissionAsync().FireAndForget(_logger);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void UnconventionalDispose()
    {
        Dispose(true, true);
    }

    protected async Task CheckCameraPermissionAsync()
    {
        if (Source == ImageChooserSource.Camera)
        {
            // the only way theoretically to check if the user is
            // authorised to use the camera, is to initialize the 
            // camera or try to take a picture
            try
            {
                // The capture object is only a probe. Disposing it right after initialization
                // releases the camera instead of keeping it open.
                using var capture = new MediaCapture();
                var settings = new MediaCaptureInitializationSettings();
                settings.StreamingCaptureMode = StreamingCaptureMode.Video; // video only
                await capture.InitializeAsync(settings);
            }
            catch (UnauthorizedAccessException)
            {
                // Returning here skips the helper, so a denied camera never goes on to image
                // handling. Any other exception still leaves the task.
                ViewModel.ShowCameraPermissionDialog = true;
                return;
            }
        }
        // Reached for every non-camera source, None included, and for the camera once the probe
        // succeeds.
        ImageChooserViewHelper.HandleImageSourceSet(ViewModel, _window, _source);
    }

    private void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        // Only explicit disposal does work, since this class declares no finalizer.
        if (!disposing)
        {
            return;
        }

        Closed -= OnClosed;
        
        _bindingContext?.Dispose();
        _bindingContext = null;

        // UnconventionalDispose takes the other branch, leaving the view model undisposed and
        // still assigned.
        if (!unconventionalDispose)
        {
            ViewModel?.DisposeIfDisposable();
            ViewModel = null;
        }
    }

    private void OnClosed(object sender, object e)
    {
        // Since the picture chooser flyout may be closed without selecting anything (e.g. by just clicking outside of it),
        // we need to make sure to write the cancel/close result if no action was taken (sometimes pickers are shown)
        if (ViewModel is not null && ViewModel.Source == ImageChooserSource.None)
        {
            ViewModel.Close(ModalResult.Cancel);
        }
    }
}
