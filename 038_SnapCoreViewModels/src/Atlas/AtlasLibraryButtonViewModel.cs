/*
 * Shows a grid button that opens an Atlas library item, styles it by the item type, and, when the
 * button is tagged with a library activity, tracks that activity's offline wish and state. The
 * static constructor builds one binding description that all instances share. It pairs
 * AvailableOfflineDesired and ActivityState with the activity's AvailableOffline and State.
 * OnInitializeBindings builds a binding context for each button from that description, and Dispose
 * releases it.
 */
using System.Linq;
using System.Linq.Expressions;
using Snap.Core.Atlas;
using Snap.Core.Atlas.Models;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.Atlas;

public class AtlasLibraryButtonViewModel : ButtonElementViewModel
{
    /// <summary>
    /// Runs once for the type, so the IoC provider must be able to resolve IResourceService before
    /// this class is first used.
    /// </summary>
    static AtlasLibraryButtonViewModel()
    {
        AvailableOfflineImage = CoreIoc.Provider.Resolve<IResourceService>()
           .GetImage("boardmaker_available_offline.emf");

        SimpleOneWayBindingDescription<AtlasLibraryButtonViewModel, AtlasLibraryActivity> descr = new();
        descr.Add(v => v.AvailableOfflineDesired, vm => vm.AvailableOffline);
        descr.Add(v => v.ActivityState, vm => vm.State);

        ActivityBindingDescription = descr;
    }

    public static readonly IBritezaImage AvailableOfflineImage;

    private static readonly SimpleOneWayBindingDescription<AtlasLibraryButtonViewModel, AtlasLibraryActivity>
        ActivityBindingDescription;

    private SimpleOneWayBindingContext<AtlasLibraryButtonViewModel, AtlasLibraryActivity> _activityBinding;

    public AtlasLibraryButtonViewModel(GridElementViewModel parent, Button model)
        : base(parent, model) { }

    private bool _availableOfflineDesired;

    public bool AvailableOfflineDesired
    {
        get => _availableOfflineDesired;
        private set
        {
            if (_availableOfflineDesired == value)
                return;

            _availableOfflineDesired = value;
            // AvailableOffline is derived from both properties, so each setter raises its change
            // too.
            RaisePropertyChanged(nameof(AvailableOffline));
            RaisePropertyChanged(nameof(AvailableOfflineDesired));
        }
    }

    private AtlasLibraryActivityState _activityState;

    public AtlasLibraryActivityState ActivityState
    {
        get => _activityState;
        private set
        {
            if (_activityState == value)
                return;

            _activityState = value;
            RaisePropertyChanged(nameof(AvailableOffline));
            RaisePropertyChanged(nameof(ActivityState));
        }
    }

    /// <summary>
    /// Hides the base member. Example: desired true with state Local gives true, while desired
    /// false, or any state other than Local, gives false.
    /// </summary>
    public new bool AvailableOffline => AvailableOfflineDesired && ActivityState == AtlasLibraryActivityState.Local;

    public override bool CanMove => false;

    protected override void OnInitializeBindings()
    {
        base.OnInitializeBindings();

        // Only the first OpenAtlasLibraryItem in the command sequence counts. A button without one
        // keeps its base style and indicator and gets no activity binding.
        if (Model.CommandSequence.Commands.FirstOrDefault(cmd => cmd is OpenAtlasLibraryItem) is OpenAtlasLibraryItem
            command)
        {
            SetButtonStyle(command.LibraryItemType == AtlasLibraryItemType.Activity
                // Use Select instead of Light so we show the corner indicators
                ? ButtonStyle.Select
                // Use Light so we don't obscure the folder icon (which is in the SelectionIcon slot)
                : ButtonStyle.Light, true, false);

            if (Page.PageType == PageType.AtlasFolder) // Preserve custom indicator if on activity page
                SetIndicatorImage(null, true, false);

            // Only activity-tagged buttons get a binding. Others leave _activityBinding null,
            // which Dispose allows for.
            if (Model.Tag is AtlasLibraryActivity activity)
                _activityBinding = new(this, activity, ActivityBindingDescription, true);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _activityBinding?.Dispose();
            // Clearing the field makes a later Dispose(true) skip the binding.
            _activityBinding = null;
        }

        base.Dispose(disposing);
    }
}
