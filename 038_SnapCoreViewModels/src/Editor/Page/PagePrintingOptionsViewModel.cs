/*
 * Shows the print options step of the page printing wizard and keeps a preview up to date. Each
 * option property reads and writes its flag directly on the shared PagePrintingContext, and every
 * change raises PreviewInvalidated so the view can redraw. Subscriptions to the context keep the
 * page count text, the preview spinner and the Next button in step with it: Next stays disabled
 * while the page manifest is still being built. A preview snapshot of the first page is requested
 * at construction without awaiting it. Disposal releases the three subscriptions and the preview
 * page set view model.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Printing;
using Snap.Core.ViewModels.Utilities;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Editor.Page;

public class PagePrintingOptionsViewModel : WizardPageViewModelBase
{
    #region Constructor
    
    /// <summary>
    /// The base receives a title key and a flag. The context is shared with other wizard steps, so
    /// the option setters write into it rather than keeping local copies.
    /// </summary>
    public PagePrintingOptionsViewModel(PagePrintingContext printingContext)
        : base("SelectPrintOptionsTitle", false)
    {
        _printingContext = printingContext;
        ShowPreviewSpinner = _printingContext.BuildingPageManifest;

        // A change to the set of pages to print only signals that the preview is stale; this class
        // does not rebuild the preview itself.
        _printPageSubscription = _printingContext.SafeWeakSubscribe<IReadOnlyList<Guid>>(
            nameof(PagePrintingContext.PagesToPrint),
            (_, _) => PreviewInvalidated?.Invoke(this, EventArgs.Empty));

        _pageCountSubscription = _printingContext.SafeWeakSubscribe<uint>(
            nameof(PagePrintingContext.TotalPrintPageCount),
            (_, _) => UpdatePageCountText());

        // Next is kept disabled and the spinner shown for as long as BuildingPageManifest is true,
        // so the user cannot move on to print before the manifest is ready.
        _buildingManifestSubscription = _printingContext.SafeWeakSubscribe<bool>(
            nameof(PagePrintingContext.BuildingPageManifest),
            (_, _) =>
            {
                NextEnabled = !_printingContext.BuildingPageManifest;
                ShowPreviewSpinner = _printingContext.BuildingPageManifest;
            });
        
        // Sets Next directly from the context's current value, matching what the
        // BuildingPageManifest handler does on each later change.
        NextEnabled = !_printingContext.BuildingPageManifest;

        Localize();
        
        // Runs after Localize, without awaiting; the logger is handed to FireAndForget along with
        // the task.
        Snap.Core.Utilities.TaskExtensions.FireAndForget(PreparePreviewSnapshotAsync(), _logger);
    }

    #endregion
    
    /// <summary>
    /// Object owner to allow for building and visualization of SNAP content
    /// </summary>
    public ISnapPrintPageOwner PrintPageOwner => _printingContext.SnapPrintPageOwner;

    public bool ShowPreviewSpinner
    {
        get => _showPreviewSpinner;
        private set
        {
            if (_showPreviewSpinner == value)
            {
                return;
            }

            _showPreviewSpinner = value;
            RaisePropertyChanged(nameof(ShowPreviewSpinner));
        }
    }

    public string ShowMessageBarText
    {
        get => _showMessageBarText;
        private set
        {
            if (String.Equals(_showMessageBarText, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _showMessageBarText = value;
            RaisePropertyChanged(nameof(ShowMessageBarText));
        }
    }

    public string ShowToolbarText
    {
        get => _showToolbarText;
        private set
        {
            if (String.Equals(_showToolbarText, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _showToolbarText = value;
            RaisePropertyChanged(nameof(ShowToolbarText));
        }
    }

    public string ShowLinkVisualizationsText
    {
        get => _showLinkVisualizationsText;
        private set
        {
            if (String.Equals(_showLinkVisualizationsText, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _showLinkVisualizationsText = value;
            RaisePropertyChanged(nameof(ShowLinkVisualizationsText));
        }
    }

    public string ShowButtonUsageCountText
    {
        get => _showButtonUsageCountText;
        private set
        {
            if (String.Equals(_showButtonUsageCountText, value, StringComparison.Ordinal))
            {
                return;
            }
            
            _showButtonUsageCountText = value;
            RaisePropertyChanged(nameof(ShowButtonUsageCountText));
        }
    }

    /// <summary>
    /// Uses null-conditional access, so with no context or no printable page set the option is
    /// hidden (false) rather than throwing.
    /// </summary>
    public bool ShowMessageBarOptionVisible => _printingContext?.PrintablePageSet?.HasMessageBarCapability ?? false;

    public bool ShowMessageBar
    {
        get => _printingContext.ShowMessageBar;
        set
        {
            if (ShowMessageBar == value)
            {
                return;
            }
                
            // The context is updated first, then PreviewInvalidated is raised, then the property
            // change is announced, so a preview handler already reads the new flag. Setting the
            // current value again does nothing. The other three option setters follow the same
            // order.
            _printingContext.ShowMessageBar = value;
            PreviewInvalidated?.Invoke(this, EventArgs.Empty);
                
            RaisePropertyChanged(nameof(ShowMessageBar));
        }
    }
        
    public bool ShowToolbarOptionVisible => _printingContext?.PrintablePageSet?.HasToolBarCapability ?? false;

    public bool ShowToolbar
    {
        get => _printingContext.ShowToolbar;
        set
        {
            if (ShowToolbar == value)
            {
                return;
            }
                
            _printingContext.ShowToolbar = value;
            PreviewInvalidated?.Invoke(this, EventArgs.Empty);
                
            RaisePropertyChanged(nameof(ShowToolbar));
        }
    }
        
    public bool ShowLinkVisualizations
    {
        get => _printingContext.ShowLinkVisualizations;
        set
        {
            if (ShowLinkVisualizations == value)
            {
                return;
            }
                
            _printingContext.ShowLinkVisualizations = value;
            PreviewInvalidated?.Invoke(this, EventArgs.Empty);
                
            RaisePropertyChanged(nameof(ShowLinkVisualizations));
        }
    }
        
    public bool ShowUsageCounts
    {
        get => _printingContext.ShowUsageCounts;
        set
        {
            if (ShowUsageCounts == value)
            {
                return;
            }
                
            _printingContext.ShowUsageCounts = value;
            PreviewInvalidated?.Invoke(this, EventArgs.Empty);
                
            RaisePropertyChanged(nameof(ShowUsageCounts));
        }
    }

    public string PageCountText 
    { 
        get => _pageCountText; 
        private set
        {
            if (String.Equals(_pageCountText, value, StringComparison.Ordinal))
            {
                return;
            }
                
            _pageCountText = value; 
            RaisePropertyChanged(nameof(PageCountText));
        }
    }
        
    public PageSetViewModel PreviewPageSetViewModel 
    { 
        get => _previewPageSetViewModel; 
        private set
        {
            if (Equals(_previewPageSetViewModel, value))
            {
                return;
            }
                
            _previewPageSetViewModel = value; 
            RaisePropertyChanged(nameof(PreviewPageSetViewModel));
        }
    }

    public async Task PreparePreviewSnapshotAsync()
    {
        // Only page index 0 is prepared. If the context returns no metadata, no snapshot is
        // prepared and the method just returns; otherwise the snapshot is sized to
        // PreviewRenderWidth by PreviewRenderHeight.
        var printPageMetadata = await _printingContext.GetPageMetadataAsync(0);

        if (printPageMetadata == null)
        {
            return;
        }

        _printingContext.SnapPrintPageViewModel.PreparePrintPageForSnapshot(
            printPageMetadata,
            new BritezaSize(PreviewRenderWidth, PreviewRenderHeight));
    }

    public override void Localize()
    {
        base.Localize();
        
        ShowMessageBarText = Strings.MessageBarTitle;
        ShowToolbarText = Strings.ToolbarTitle;
        ShowLinkVisualizationsText = Strings.LinkVisualization;
        ShowButtonUsageCountText = Strings.ButtonUsageCounts;

        // The wizard's Next button reads "Print" here, since this options step leads straight into
        // printing.
        NextButtonLabel = Strings.Print;
        
        // The page count text is rebuilt here too, because it includes localized words.
        UpdatePageCountText();
    }
    
    /// <summary>
    /// Performs standard dispose of the subscriptions and the preview view model.
    /// </summary>
    protected override void UnconventionalDispose(bool disposing)
    {
        // Subscriptions and the preview are released only on an explicit dispose, and always
        // before the base class runs its own dispose.
        if (disposing)
        {
            _printPageSubscription?.Dispose();
            _printPageSubscription = null;
            
            _pageCountSubscription?.Dispose();
            _pageCountSubscription = null;
            
            _buildingManifestSubscription?.Dispose();
            _buildingManifestSubscription = null;
            
            PreviewPageSetViewModel?.Dispose();
            PreviewPageSetViewModel = null;
        }

        base.UnconventionalDispose(disposing);
    }

    /// <summary>
    /// Raised when pages to print change or when any of the four display options changes.
    /// </summary>
    public event EventHandler PreviewInvalidated;

    private void UpdatePageCountText()
    {
        // Uses Strings.Page only when the count is exactly 1: a count of 1 gives "1 " followed by
        // Strings.Page, while 0 or 3 give "0 " or "3 " followed by Strings.Pages.
        PageCountText = $"{_printingContext.TotalPrintPageCount} {(_printingContext.TotalPrintPageCount == 1 ? Strings.Page : Strings.Pages)}";
    }

    #region Private Fields

    public static readonly float PreviewRenderWidth = 1000;
    /// <summary>
    /// Works out to 1000 × 0.77272725 ≈ 772.73 preview units high.
    /// </summary>
    public static readonly float PreviewRenderHeight = PreviewRenderWidth * 0.77272725f;

    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PagePrintingOptionsViewModel>>();

    private readonly PagePrintingContext _printingContext;
    private IDisposable _printPageSubscription;
    private IDisposable _pageCountSubscription;
    private IDisposable _buildingManifestSubscription;

    private bool _showPreviewSpinner;
    private string _showMessageBarText;
    private string _showToolbarText;
    private string _showLinkVisualizationsText;
    private string _showButtonUsageCountText;
    private string _pageCountText;
    private PageSetViewModel _previewPageSetViewModel;

    #endregion
}
