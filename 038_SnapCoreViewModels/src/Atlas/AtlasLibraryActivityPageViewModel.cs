/*
 * Hosts a single Atlas library activity player page inside a page set, with a menu button and a
 * back button. The constructor wraps the page's AtlasActivityModel in an AtlasActivityViewModel
 * and two one-way binding contexts. The model's Activity flows into Activity, and that activity's
 * State flows into ActivityState, which decides whether each button is visible. The menu button
 * opens an AtlasPlayerMenuViewModel dialog, whose result can go back, open the library's root
 * folder or restart the activity; its move callback rotates the menu's dock corner and saves it to
 * user settings. The page also builds the switch-scanning accessibility model and navigates back
 * on Atlas errors or when the cached player activity is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Snap.Core.ViewModels.Common;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Atlas;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.Services;
using Snap.Core.ViewModels.Content;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Atlas
{
    public sealed class AtlasLibraryActivityPageViewModel : 
        SnapViewModelBase,
        IPageViewModel,
        Briteza.Access.IAccessibilityGroup,
        Briteza.Access.IAccessibilityItem,
        IDisposable,
        ILocalizable
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance; each instance pairs
        /// one with a source object through its own binding context.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AtlasLibraryActivityPageViewModel, AtlasActivityModel> AtlasActivityModelBindingDescription;
        private static readonly SimpleOneWayBindingDescription<AtlasLibraryActivityPageViewModel, IAtlasLibraryActivity> AtlasLibraryActivityBindingDescription;

        private readonly IAtlasLibraryService _atlasLibraryService;
        private readonly IDialogPresenter _dialogPresenter;
        
        private AtlasLibraryActivityState _activityState;
        /// <summary>
        /// Links page.Model to this view model for the page's lifetime; it is disposed in
        /// Dispose(bool).
        /// </summary>
        private SimpleOneWayBindingContext<AtlasLibraryActivityPageViewModel, AtlasActivityModel> _atlasActivityModelBindingContext;
        private IAtlasLibraryActivity _atlasLibraryActivity;
        /// <summary>
        /// Rebuilt each time Activity changes, so ActivityState follows only the current activity's
        /// State.
        /// </summary>
        private SimpleOneWayBindingContext<AtlasLibraryActivityPageViewModel, IAtlasLibraryActivity> _atlasLibraryActivityBindingContext;
        /// <summary>
        /// Set only while the menu dialog is open; OnMenuResult reads its command and then clears
        /// it.
        /// </summary>
        private AtlasPlayerMenuViewModel _menuViewModel;



       /// <summary>
       /// The constructor stores an AtlasLibraryActivityPage in Page, so this cast holds for
       /// instances built by it.
       /// </summary>
       public EntityModel.Atlas.AtlasLibraryActivityPage AtlasLibraryActivityPage => (EntityModel.Atlas.AtlasLibraryActivityPage)Page;


        public AtlasActivityViewModel ActivityViewModel { get; }


        public AccessibilitySelectableViewModel MenuButtonViewModel { get; }


        public AccessibilitySelectableViewModel BackButtonViewModel { get; }


        /// <summary>
        /// True when the location is anything but Off, and also when the page or page set is
        /// missing, because a null location is not equal to Off.
        /// </summary>
        public bool HasToolbar => this.Page?.PageSet?.ToolbarLocation != ToolbarLocation.Off;


        public IAtlasLibraryActivity Activity
        {
            get => this._atlasLibraryActivity;
            // The page title changes first. The old binding context is disposed before the field
            // is replaced, so the old activity stops pushing its State. A new context is made only
            // for a non-null activity, so setting null leaves ActivityState at its last value.
            private set
            {
                if (Equals( this._atlasLibraryActivity, value ))
                    return;

                this.Page.Title = value?.Name;

                this._atlasLibraryActivityBindingContext?.Dispose();
                this._atlasLibraryActivityBindingContext = null;

                this._atlasLibraryActivity = value;
                this.RaisePropertyChanged( () => this.Activity );

                if (this._atlasLibraryActivity == null)
                    return;

                this._atlasLibraryActivityBindingContext = new SimpleOneWayBindingContext<AtlasLibraryActivityPageViewModel, IAtlasLibraryActivity>( this, this._atlasLibraryActivity, AtlasLibraryActivityBindingDescription, true );
            }
        }


        public AtlasLibraryActivityState ActivityState
        {
            get => this._activityState;
            // Normally driven by the activity binding. The menu button shows only in the Local
            // state, and the back button shows only in Local with no toolbar. For example, Local
            // with the toolbar Off shows both buttons, and any other state hides both.
            set
            {
                if (this._activityState == value)
                    return;
                this._activityState = value;
                this.RaisePropertyChanged( () => this.ActivityState );

                this.MenuButtonVisible = this._activityState == AtlasLibraryActivityState.Local;
                this.BackButtonVisible = !this.HasToolbar && this._activityState == AtlasLibraryActivityState.Local;
            }
        }


        // MenuButtonDockLocation
        private AtlasPlayerMenuButtonDock _menuButtonDockLocation;
        public AtlasPlayerMenuButtonDock MenuButtonDockLocation
        {
            get => this._menuButtonDockLocation;
            private set
            {
                if (this._menuButtonDockLocation == value)
                    return;
                this._menuButtonDockLocation = value;
                this.RaisePropertyChanged( () => this.MenuButtonDockLocation );
            }
        }

        // MenuButtonVisible
        private bool _menuButtonVisible;
        public bool MenuButtonVisible
        {
            get => this._menuButtonVisible;
            private set
            {
                if (this._menuButtonVisible == value)
                    return;
                this._menuButtonVisible = value;
                this.RaisePropertyChanged( () => this.MenuButtonVisible );
            }
        }

        // BackButtonVisible
        private bool _backButtonVisible;
        public bool BackButtonVisible
        {
            get => this._backButtonVisible;
            private set
            {
                if (this._backButtonVisible == value)
                    return;
                this._backButtonVisible = value;
                this.RaisePropertyChanged( () => this.BackButtonVisible );
            }
        }

        /// <summary>
        /// Falls back to Ash when the page or page set is missing or has no background color.
        /// </summary>
        public BritezaColor BackgroundColor => this.Page?.PageSet?.PageBackgroundColor ?? BritezaColors.Ash;

        public PageSetViewModel PageSetViewModel { get; }

        /// <summary>
        /// Each Add pairs a target property on the view model with a source property. Activity is
        /// fed from the model, and ActivityState from the activity.
        /// </summary>
        static AtlasLibraryActivityPageViewModel()
        {
            var activityModelBindings = new SimpleOneWayBindingDescription<AtlasLibraryActivityPageViewModel, AtlasActivityModel>();
            activityModelBindings.Add( vm => vm.Activity, m => m.Activity );
            AtlasActivityModelBindingDescription = activityModelBindings;

            var activityBindings = new SimpleOneWayBindingDescription<AtlasLibraryActivityPageViewModel, IAtlasLibraryActivity>();
            activityBindings.Add( vm => vm.ActivityState, m => m.State );
            AtlasLibraryActivityBindingDescription = activityBindings;
        }

        public AtlasLibraryActivityPageViewModel(
            IDialogPresenter dialogPresenter,
            IResourceService resourceService,
            EntityModel.Atlas.AtlasLibraryActivityPage page,
            PageSetViewModel pageSetViewModel)
        {
            this._dialogPresenter = dialogPresenter;
            this.Page = page;
            // The library service comes through the page's user and may be null; the subscription
            // is then skipped, and Dispose(bool) checks for null again.
            this._atlasLibraryService = page?.PageSet?.User?.AtlasLibraryService;

            if (this._atlasLibraryService != null)
            {
                this._atlasLibraryService.CachedPlayerActivityUpdated += this.OnCachedPlayerActivityUpdated;
            }

            this.PageSetViewModel = pageSetViewModel;
            this.ActivityViewModel = new AtlasActivityViewModel( page.Model, pageSetViewModel, null, this.OnAtlasError );
            // Binds page.Model's Activity to this.Activity, whose setter in turn binds that
            // activity's State to ActivityState.
            this._atlasActivityModelBindingContext = new SimpleOneWayBindingContext<AtlasLibraryActivityPageViewModel, AtlasActivityModel>( this, page.Model, AtlasActivityModelBindingDescription, true );

            // Falls back to BottomRight when the page, page set or user is missing.
            this.MenuButtonDockLocation = page?.PageSet?.User?.Settings.AtlasPlayerMenuButtonDock ?? AtlasPlayerMenuButtonDock.BottomRight;
            
            this.MenuButtonViewModel = new AccessibilitySelectableViewModel()
            {
                PageSet = pageSetViewModel.PageSet,
                Image = resourceService.GetImage( "atlas_menu_button.emf" ),
                AudioCueLanguage = page.Model.LanguageModel.Name,
                AudioCueKey = "MenuTitle",
                WillChangeScreen = true,
                SingleTappedCommand = new BritezaCommand(
                    () =>
                    {
                        // A new menu view model is made on each tap and kept in _menuViewModel so
                        // Localize and OnMenuResult can reach it.
                        this._menuViewModel = new AtlasPlayerMenuViewModel( this.PageSetViewModel, this.OnMenuResult, this.OnMoveMenu, page.LanguageModel.CultureInfo );
                        this._dialogPresenter.ShowDialog( new StandardDialogInfo( dialog: this._menuViewModel ) );
                    },
                    () => true )
            };

            this.BackButtonViewModel = new AccessibilitySelectableViewModel()
            {
                PageSet = pageSetViewModel.PageSet,
                Image = page.LanguageModel.CultureInfo.TextInfo.IsRightToLeft ? resourceService.GetImage( "next_arrow_dark.emf" ) : resourceService.GetImage( "back_arrow_dark.emf" ),
                AudioCueLanguage = page.LanguageModel.CultureInfo.Name,
                AudioCueKey = "BackTitle",
                WillChangeScreen = true,
                SingleTappedCommand = new BritezaCommand(
                    () => this.PageSetViewModel.PageSet.Navigator.GoBack(),
                    () => true )
            };

            // Handled only once: OnPageUiStateChanged removes itself the first time the page
            // becomes visible.
            this.PageSetViewModel.PageUiStateChanged += this.OnPageUiStateChanged;
            this.Localize();
        }

        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        public void Localize()
        {
            this.ActivityViewModel?.Localize();
            // The menu is localized only while it is open.
            this._menuViewModel?.Localize();
            this.BackButtonViewModel.Label = Localizer.Instance.Localize( "BackTitle", this.Page.LanguageModel.CultureInfo );
        }

        public Snap.Core.EntityModel.Page Page { get; }

        public PageLayout PageLayout => this.Page?.CurrentLayout;

        /// <summary>
        /// The activity view model adds its own items to the model. The menu button is handed to it
        /// as an extra item so it is scanned together with the activity. The back button goes into
        /// a separate scan group, added afterwards with the Grid page type's settings. When the
        /// activity is not Active, the menu button is left out altogether.
        /// </summary>
        public void BuildAccessibilityModel( List<Briteza.Access.IAccessibilityItem> model, bool grouped )
        {
            var mainItems = new List<Briteza.Access.IAccessibilityItem>();
            if (this.ActivityViewModel != null && this.ActivityViewModel.AccessibilityState == Briteza.Access.AccessibilityState.Active)
            {
                var additionalAccessibilityItems = new List<Briteza.Access.IAccessibilityItem>();
                if (this.MenuButtonViewModel != null && this.MenuButtonViewModel.AccessibilityState == Briteza.Access.AccessibilityState.Active)
                {
                    additionalAccessibilityItems.Add( this.MenuButtonViewModel );

                }
                this.ActivityViewModel.AdditionalAccessibilityItems = additionalAccessibilityItems;
                this.ActivityViewModel.BuildAccessibilityModel( model, grouped );
            }

            if (this.BackButtonViewModel is { AccessibilityState: Briteza.Access.AccessibilityState.Active })
            {
                mainItems.Add( this.BackButtonViewModel );
            }
            
            
            // No scan group is added when there is no back button to scan. Its settings come from
            // the Grid page type.
            if (mainItems.Count > 0)
            {
                model.Add( new GridElementScanGroup( 
                   items: mainItems, 
                   customScanOrder: this.PageSetViewModel.PageSet.GetCustomScanOrder( PageType.Grid ),
                   stayInside: this.PageSetViewModel.PageSet.GetScanGroupStayInside( PageType.Grid ),
                   audioCueText: this.PageSetViewModel.PageSet.GetScanGroupAudioCueText( PageType.Grid ),
                   audioCueRecording: this.PageSetViewModel.PageSet.GetScanGroupAudioCueRecording( PageType.Grid ),
                   useAudioCueRecording: this.PageSetViewModel.PageSet.GetScanGroupUseAudioCueRecording( PageType.Grid ),
                   passthrough: this.PageLayout.GetPageSetScanGroupPassthrough()) );
            }
        }

        /// <summary>
        /// The page has a default, empty rect and is always Active; it adds its items through
        /// BuildAccessibilityModel.
        /// </summary>
        public Briteza.Access.BritezaAccessRect AccessibilityBounds => new Briteza.Access.BritezaAccessRect();

        public Briteza.Access.AccessibilityState AccessibilityState => Briteza.Access.AccessibilityState.Active;

        /// <summary>
        /// No cue is played; finished is called at once so a caller waiting on it moves on.
        /// </summary>
        public void PlayAccessibilityCue( Briteza.Access.AccessibilityCueOptions options, Action finished )
        {
            if (finished!=null) finished();
        }

        /// <summary>
        /// The page itself has nothing to highlight.
        /// </summary>
        public void AccessibilityHighlight( Briteza.Access.HighlightInfo highlightInfo )
        {
        }
        
        /// <summary>
        /// Detaches both event handlers and disposes both binding contexts, setting the contexts to
        /// null so later code sees them as gone.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._atlasLibraryService != null)
                {
                    this._atlasLibraryService.CachedPlayerActivityUpdated -= this.OnCachedPlayerActivityUpdated;
                }

                // This handler may already have been removed by OnPageUiStateChanged.
                this.PageSetViewModel.PageUiStateChanged -= this.OnPageUiStateChanged;

                this._atlasLibraryActivityBindingContext?.Dispose();
                this._atlasLibraryActivityBindingContext = null;

                this._atlasActivityModelBindingContext?.Dispose();
                this._atlasActivityModelBindingContext = null;
            }
        }

        /// <summary>
        /// Waits for the first Visible state of any page type, then unsubscribes and tells the
        /// activity view model the page has loaded; later visibility changes are ignored.
        /// </summary>
        private void OnPageUiStateChanged( PageUiState state, PageType pageType )
        {
            if (state != PageUiState.Visible)
                return;

            this.PageSetViewModel.PageUiStateChanged -= this.OnPageUiStateChanged;
            this.ActivityViewModel?.PageLoadCompleted();
        }

        /// <summary>
        /// A null update sends the page back; a non-null update is ignored here.
        /// </summary>
        private void OnCachedPlayerActivityUpdated( IAtlasLibraryActivity activity )
        {
            if (activity == null)
                this.PageSetViewModel.PageSet.Navigator.GoBack();
        }

        /// <summary>
        /// Every Atlas error from the activity view model navigates back; the error itself is not
        /// shown here.
        /// </summary>
        private void OnAtlasError( BritezaError error )
        {
            this.PageSetViewModel.PageSet.Navigator.GoBack();
        }

        /// <summary>
        /// The command is read before _menuViewModel is cleared. The dialog closes on every result,
        /// but only Ok acts. Library opens folder 0L in the page's language model, with false
        /// passed to GotoPage.
        /// </summary>
        private void OnMenuResult( ModalResult result )
        {
            var command = this._menuViewModel.MenuCommand;
            this._dialogPresenter.CloseDialog( this._menuViewModel );
            this._menuViewModel = null;

            if (result != ModalResult.Ok)
                return;

            if (command == AtlasPlayerMenuCommand.Back)
                this.PageSetViewModel.PageSet.Navigator.GoBack();
            else if (command == AtlasPlayerMenuCommand.Library)
                this.PageSetViewModel.PageSet.Navigator.GotoPage( new AtlasLibraryFolderPage( this.PageSetViewModel.PageSet, 0L, this.AtlasLibraryActivityPage.LanguageModel ), false );
            else if (command == AtlasPlayerMenuCommand.Restart)
                this.ActivityViewModel.RestartActivity();
        }

        /// <summary>
        /// Moves the button clockwise: TopLeft, TopRight, BottomRight, BottomLeft, then back to
        /// TopLeft. For example, BottomRight becomes BottomLeft. Any other dock value stays as it
        /// is but is still saved.
        /// </summary>
        private void OnMoveMenu()
        {
            if (this.MenuButtonDockLocation == AtlasPlayerMenuButtonDock.TopLeft)
                this.MenuButtonDockLocation = AtlasPlayerMenuButtonDock.TopRight;
            else if (this.MenuButtonDockLocation == AtlasPlayerMenuButtonDock.TopRight)
                this.MenuButtonDockLocation = AtlasPlayerMenuButtonDock.BottomRight;
            else if (this.MenuButtonDockLocation == AtlasPlayerMenuButtonDock.BottomRight)
                this.MenuButtonDockLocation = AtlasPlayerMenuButtonDock.BottomLeft;
            else if (this.MenuButtonDockLocation == AtlasPlayerMenuButtonDock.BottomLeft)
                this.MenuButtonDockLocation = AtlasPlayerMenuButtonDock.TopLeft;

            // Without a user, the new position applies only to this page and is not saved.
            var user = this.Page?.PageSet?.User;

            if (user == null)
                return;

            user.Settings.AtlasPlayerMenuButtonDock = this.MenuButtonDockLocation;
            user.Settings.Save();
        }

    }
}
