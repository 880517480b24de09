/*
 * Presents the access method types as a picker property, building one AccessMethodTypeInfo for
 * each type the access method service reports. Gaze selection is flagged as not installed, with a
 * short status string, while the eye tracker reports no connection. The whole list is rebuilt
 * whenever the tracker's connection state changes. Picking a value runs the completion callback
 * the caller passed in.
 */
#nullable enable

using System;
using System.Collections.ObjectModel;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.Access;
using Briteza.Device;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access;

public sealed class AccessMethodTypeViewModel : LocalizablePropertyViewModel<AccessMethodType>, IEditorViewModel
{
    private readonly IEyeControlWrapper _eyeTracker;
    private readonly Action _onDone;
    public event EventHandler? AccessMethodsPopulated;
        
    private IPageSetEditor? _editor;
    private readonly Briteza.Device.OperatingSystem _operatingSystem;

    public AccessMethodTypeViewModel(object ownerInstance, string propertyName, string parentTitleKey, Action onDone) : base(ownerInstance, propertyName, nameof(Strings.AccessMethodPickerTitle), parentTitleKey)
    {
        _onDone = onDone;

        AccessMethods = [];
        _eyeTracker = CoreIoc.Provider.Resolve<IEyeControlWrapper>();
        // This subscription is removed in Dispose; until then every connection change rebuilds the
        // list.
        _eyeTracker.OnEyeTrackerConnectionStateChanged += OnConnectionStateChanged;

        _operatingSystem = CoreIoc.Provider.Resolve<IDevice>().GetInfo().OperatingSystem;

        // Runs inside the constructor, so the list is filled before any binding reads it, and
        // handlers attached to AccessMethodsPopulated later miss this first raise.
        PopulateAccessMethods();
    }

    public ObservableCollection<AccessMethodTypeInfo> AccessMethods { get; }

    public IPageSetEditor? Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
            {
                return;
            }

            _editor = value;

            RaisePropertyChanged(nameof(Editor));
        }
    }

    public override void Localize()
    {
        // Each item resolves its own strings again before the base localization runs.
        foreach (var item in AccessMethods)
        {
            item.Localize();
        }

        base.Localize();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            _eyeTracker.OnEyeTrackerConnectionStateChanged -= OnConnectionStateChanged;
        }
    }

    protected override void OnValueChanged()
    {
        base.OnValueChanged();

        // Invoked only after base.OnValueChanged has returned.
        _onDone?.Invoke();
    }

    private void PopulateAccessMethods()
    {
        // Clearing first makes a rebuild replace the entries rather than append duplicates; bound
        // views see a Reset followed by one Add per type.
        AccessMethods.Clear();

        var service = CoreIoc.Provider.Resolve<IAccessMethodTypeService>();

        foreach (AccessMethodType type in service.GetAllAccessMethods())
        {
            string? statusKey = null;
            bool isInstalled = true;

            // Only gaze selection depends on the tracker. For example, with the tracker unplugged,
            // GazeSelection gets isInstalled false and a status key, while every other type stays
            // installed with no status.
            if (type == AccessMethodType.GazeSelection && !_eyeTracker.IsEyeTrackerConnected)
            {
                statusKey = nameof(Strings.EyeTrackerNotConnectedShort);
                isInstalled = false;
            }

            AccessMethods.Add(new AccessMethodTypeInfo(type, statusKey, isInstalled));
        }

        // Localizes the new items and the base text, then tells listeners the list is ready.
        Localize();

        AccessMethodsPopulated?.Invoke(this, EventArgs.Empty);
    }

    private void OnConnectionStateChanged(object? sender, bool e)
    {
        // The reported state is ignored; the rebuild reads IsEyeTrackerConnected again.
        PopulateAccessMethods();
    }
}
