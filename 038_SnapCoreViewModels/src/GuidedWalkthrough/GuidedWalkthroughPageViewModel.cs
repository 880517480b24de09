using System;
using System.Linq;
using MvvmCross.Base;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.GuidedWalkthrough;

/// <summary>
/// Base class for GuidedWalkthroughPageViewModel, contains things common accross all pages
/// </summary>
public class GuidedWalkthroughPageViewModel : SnapViewModelBase, IDisposable, ILocalizable
{
    #region Members and Properties

    private GuidedWalkthroughViewModel _guidedWalkthroughViewModel;
    private DummyTargetViewModel dummyTargetViewModel;
    private GuideHighlight guideHighlight;
    private PageSetMode mode;
    private IBritezaImage exitImage;
    private string title;
    private string description;
    private string backButtonTitle;
    private string nextButtonTitle;

    protected readonly CommandDictionary Commands = new CommandDictionary();
    /// <summary>
    /// The info box shows by default; the welcome page turns it off because its dialog takes the
    /// box's place.
    /// </summary>
    private bool showInfo = true;

    /// <summary>
    /// Null once Dispose has run, as are the three commands below, so callers must null-check them.
    /// </summary>
    protected SnapViewModel SnapViewModel => _guidedWalkthroughViewModel?.SnapViewModel;

    public DummyTargetViewModel DummyTargetViewModel
    {
        get => dummyTargetViewModel;
        protected set
        {
            if (Equals(dummyTargetViewModel, value))
            {
                return;
            }

            dummyTargetViewModel = value;
            RaisePropertyChanged(nameof(DummyTargetViewModel));
        }
    }

    public GuideHighlight GuideHighlight
    {
        get => guideHighlight;
        protected set
        {
            // GuideHighlight does not override Equals, so any new instance raises a change even
            // with identical contents.
            if (Equals(guideHighlight, value))
            {
                return;
            }

            guideHighlight = value;
            RaisePropertyChanged(nameof(GuideHighlight));
        }
    }

    public PageSetMode Mode
    {
        get => mode;
        protected set
        {
            if (mode == value)
            {
                return;
            }

            mode = value;
            RaisePropertyChanged(nameof(Mode));
        }
    }

    public IBritezaImage ExitImage
    {
        get => exitImage;
        private set
        {
            if (Equals(exitImage, value))
            {
                return;
            }

            exitImage = value;
            RaisePropertyChanged(nameof(ExitImage));
        }
    }

    public MvvmCross.Commands.IMvxCommand BackCommand => _guidedWalkthroughViewModel?.PreviousPageCommand;

    public MvvmCross.Commands.IMvxCommand NextCommand => _guidedWalkthroughViewModel?.NextPageCommand;

    public MvvmCross.Commands.IMvxCommand ExitCommand => _guidedWalkthroughViewModel?.ExitCommand;

    /// <summary>
    /// Gets the title, can be localized or not
    /// </summary>
    public virtual string Title
    {
        get => title;
        protected set
        {
            // Ordinal comparison, so any difference in characters counts as a change.
            if (string.Equals(title, value, StringComparison.Ordinal))
            {
                return;
            }

            title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }

    /// <summary>
    /// Gets the description of the page
    /// </summary>
    public virtual string Description
    {
        get => description;
        protected set
        {
            if (string.Equals(description, value, StringComparison.Ordinal))
            {
                return;
            }

            description = value;
            RaisePropertyChanged(nameof(Description));
        }
    }

    /// <summary>
    /// Localized Back Button Title
    /// </summary>
    public string BackButtonTitle
    {
        get => backButtonTitle;
        protected set
        {
            if (string.Equals(backButtonTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            backButtonTitle = value;
            RaisePropertyChanged(nameof(BackButtonTitle));
        }
    }

    /// <summary>
    /// Localized Next Button Title
    /// </summary>
    public string NextButtonTitle
    {
        get => nextButtonTitle;
        protected set
        {
            if (string.Equals(nextButtonTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            nextButtonTitle = value;
            RaisePropertyChanged(nameof(NextButtonTitle));
        }
    }

    /// <summary>
    /// Gets a value indicating whether the backbutton should be shown or not
    /// </summary>
    public bool ShowBackButton => BackCommand?.CanExecute() ?? false;

    public bool ShowInfo
    {
        get => showInfo;
        protected set
        {
            if (showInfo == value)
            {
                return;
            }

            showInfo = value;
            RaisePropertyChanged(nameof(ShowInfo));
        }
    }
    #endregion

    #region Constructors/Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="GuidedWalkthroughPageViewModel" /> class.
    /// </summary>
    /// <param name="guidedWalkthroughViewModel">The parent viewmodel of this page.</param>
    public GuidedWalkthroughPageViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
    {
        // Needs CoreIoc configured before any page is built. Localize is not called here; each
        // subclass calls it from its own constructor once its state is ready.
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        ExitImage = resourceService.GetImage("quick_tour_x.emf");
        // Assigned in the base constructor so subclass constructors can already read SnapViewModel
        // and the commands.
        _guidedWalkthroughViewModel = guidedWalkthroughViewModel;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Localization method for localizable members of the page
    /// </summary>
    public virtual void Localize()
    {
        // Subclasses call this first and then set their own texts.
        NextButtonTitle = Strings.Next;
        BackButtonTitle = Strings.BackTitle;
    }

    #endregion

    #region Methods
    /// <summary>
    /// Checks if the page is valid, ie Highlight is non-null and a view exists to highlight.
    /// </summary>
    /// <returns>True if the page's highlight is valid.</returns>
    public virtual bool IsValid()
    {
        // A page left without a highlight, such as the toolbar page when no toolbar is shown,
        // reports invalid.
        return GuideHighlight != null;
    }

    /// <summary>
    /// On navigated to, only used by GuidedWalkthrough.Welcome currently
    /// </summary>
    public virtual void OnNavigatedTo()
    {
    }

    /// <summary>
    /// On navigating from, only used by GuidedWalkthrough.Welcome currently
    /// </summary>
    public virtual void OnNavigatingFrom()
    {
    }

    /// <summary>
    /// Protected implementation of Dispose pattern.  VMs must release any objects they own (even ones not implementing IDisposable).  VMs can also free managed objects owned by them.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Dropping the parent makes SnapViewModel and the commands return null from here on.
            _guidedWalkthroughViewModel = null;
            DummyTargetViewModel?.DisposeIfDisposable();
            // Goes through the setter, so a change notification is raised during disposal.
            DummyTargetViewModel = null;
        }
    }

    protected static bool CurrentPageSetIsCoreFirst()
    {
        // Check if we are currently on a core-first page set
        var currentPageSet = CoreIoc.Provider.Resolve<IUserService>().CurrentUser?.PageSet?.GetDescriptor();
        // Returns false when there is no current user, page set or descriptor, or when the bundled
        // metadata is missing.
        if (currentPageSet == null)
        {
            return false;
        }
        var pageSetService = CoreIoc.Provider.Resolve<IBundledPageSetService>();
        BundledPageSetMetadata metadata = pageSetService.GetBundledPageSet(currentPageSet.ContentIdentifier).Metadata;
        if (metadata == null)
        {
            return false;
        }
        return metadata.Category == PageSetCategory.CoreFirst;
    }
    #endregion
}
