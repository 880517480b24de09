/*
 * Presents a modal picker that lists devices reported by an optional scanner and lets the user
 * choose one. The constructor subscribes to the scanner's device collection and starts the
 * scanner. Dispose unsubscribes and stops it, so scanning continues until Dispose is called. Add
 * and remove notifications are moved onto the main thread, where Devices holds at most one entry
 * per identifier. Tapping an entry sets SelectedDevice, which marks the matching entries and
 * enables OK only while something is selected. The scroll buttons only raise events, and they stay
 * enabled only while CanScrollUp or CanScrollDown is set from outside.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Content;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Common;
using Briteza.AccessIt;
using Briteza.Access;
using System.Collections.Generic;
using Snap.Core.Common;

namespace Snap.Core.ViewModels.Common;


public sealed class AccessItDevicePickerViewModel : AccessibleModalDialogViewModelBase, IDisposable
{
    private readonly IAccessItDeviceScanner? _deviceScanner;
    /// <summary>
    /// Resolved in the field initializer, so it is ready before the constructor body runs.
    /// </summary>
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<AccessItDevicePickerViewModel>>();
    private readonly IMainThreadAsyncDispatcher _dispatcher;

    private bool _canScrollDown;
    private bool _canScrollUp;
    private IAccessItDevice? _selectedDevice;
    private string? _lookingForDevicesText;

    public AccessItDevicePickerViewModel(IAccessItDeviceScanner? deviceScanner, PageSetViewModel pageSetViewModel,
        Action<ModalResult> resultAction)
        : base(pageSetViewModel, resultAction)
    {
        _deviceScanner = deviceScanner;

        _dispatcher = CoreIoc.Provider.Resolve<IMainThreadAsyncDispatcher>();
        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();

        ScrollDownButtonData = new AccessibilitySelectableViewModel
        {
            PageSet = pageSetViewModel.PageSet,
            SingleTappedCommand = new BritezaCommand(() => ScrollDownRequested?.Invoke(this, EventArgs.Empty), () => CanScrollDown),
            Image = resourceService.GetImage("teal_chevron_down.emf"),
            AudioCueLanguage = LocalizationCulture.Name,
            WillChangeScreen = true,
        };

        ScrollUpButtonData = new AccessibilitySelectableViewModel
        {
            PageSet = pageSetViewModel.PageSet,
            SingleTappedCommand = new BritezaCommand(() => ScrollUpRequested?.Invoke(this, EventArgs.Empty), () => CanScrollUp),
            Image = resourceService.GetImage("teal_chevron_up.emf"),
            AudioCueLanguage = LocalizationCulture.Name,
            WillChangeScreen = true,
        };

        // Devices starts empty and is filled only by later Add notifications; devices already in
        // the scanner's collection at this point are not copied in.
        Devices = [];
        if (_deviceScanner != null)
        {
            ((INotifyCollectionChanged)_deviceScanner.Devices).CollectionChanged += OnDeviceScannerDeviceCollectionChanged;
            _deviceScanner.Start();
        }

        // OK stays disabled until SelectedDevice becomes non-null.
        OkButtonCanExecute = false;
    }

    public ObservableCollection<AccessItDeviceInfo> Devices { get; }

    public AccessibilitySelectableViewModel ScrollDownButtonData { get; }


    public AccessibilitySelectableViewModel ScrollUpButtonData { get; }

    public string? LookingForDevicesText
    {
        get => _lookingForDevicesText;
        private set
        {
            if (string.Equals(_lookingForDevicesText, value, StringComparison.Ordinal))
                return;

            _lookingForDevicesText = value;
            RaisePropertyChanged(() => LookingForDevicesText);
        }
    }

    public bool CanScrollUp
    {
        get => _canScrollUp;
        set
        {
            if (_canScrollUp == value) return;
            _canScrollUp = value;
            RaisePropertyChanged(() => CanScrollUp);
            // Lets the scroll-up command re-query its can-execute, which reads CanScrollUp.
            ScrollUpButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
        }
    }

    public bool CanScrollDown
    {
        get => _canScrollDown;
        set
        {
            if (_canScrollDown == value) return;
            _canScrollDown = value;
            RaisePropertyChanged(() => CanScrollDown);
            ScrollDownButtonData.SingleTappedCommand.TryRaiseCanExecuteChanged();
        }
    }

    public IAccessItDevice? SelectedDevice
    {
        get => _selectedDevice;
        set
        {
            if (Equals(_selectedDevice, value)) return;

            _selectedDevice = value;
            RaisePropertyChanged(() => SelectedDevice);

            // Entries are matched by ordinal Identifier, not by reference, so every entry whose
            // device has the same identifier as the selection is marked; with null, all are
            // cleared.
            foreach (var deviceInfo in Devices)
                deviceInfo.IsSelected =
                    _selectedDevice != null && _selectedDevice.Identifier.Equals(deviceInfo.Device.Identifier, StringComparison.Ordinal);

            OkButtonCanExecute = _selectedDevice != null;
        }
    }

    public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
    {
        base.BuildAccessibilityModel(model, grouped);

        // The base items come first, then scroll up, scroll down, and the devices in list order.
        AddToModelIfActive(ScrollUpButtonData, model);
        AddToModelIfActive(ScrollDownButtonData, model);
        foreach (var deviceInfo in Devices)
        {
            AddToModelIfActive(deviceInfo, model);
        }
    }

    public void Dispose()
    {
        if (_deviceScanner != null)
        {
            ((INotifyCollectionChanged)_deviceScanner.Devices).CollectionChanged -= OnDeviceScannerDeviceCollectionChanged;
            // Unsubscribing first means no add or remove work is queued after Stop.
            _deviceScanner.Stop();
        }

        GC.SuppressFinalize(this);
    }

    public event EventHandler? ScrollUpRequested;
    public event EventHandler? ScrollDownRequested;

    public override void Localize()
    {
        base.Localize();
        TitleText = Localizer.Instance.Localize("AccessItDevicePickerTitleLabel", LocalizationCulture);
        OkButtonData.Label = Localizer.Instance.Localize("GenericSelect", LocalizationCulture);
        LookingForDevicesText = Localizer.Instance.Localize("LookingForDevices", LocalizationCulture);
    }

    private void OnDeviceScannerDeviceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        // Only Add and Remove notifications are handled; other actions such as Reset, Replace or
        // Move leave Devices unchanged.
        if (args.Action == NotifyCollectionChangedAction.Add)
        {
            // The items are snapshotted into a list before dispatch, because the lambda runs later
            // on the main thread; OfType drops anything that is not a device.
            var items = args.NewItems!.OfType<IAccessItDevice>().ToList();
            TryAddDevices(items);
        }
        else if (args.Action == NotifyCollectionChangedAction.Remove)
        {
            var oldItems = args.OldItems!.OfType<IAccessItDevice>().ToList();
            TryRemoveDevices(oldItems);
        }
    }

    void TryAddDevices(IReadOnlyList<IAccessItDevice> devices)
    {
        // The queued work is not awaited, so this handler returns before Devices changes.
        _dispatcher.ExecuteOnMainThreadAsync(() =>
        {
            foreach (var device in devices)
            {
                // A device whose identifier is already listed is skipped; for example, two Add
                // events for "A" still leave one entry.
                var existingDevice = Devices.FirstOrDefault(di =>
                    di.Device.Identifier.Equals(device.Identifier, StringComparison.Ordinal));
                if (existingDevice == null)
                    Devices.Add(new AccessItDeviceInfo(device, PageSetViewModel.PageSet, OnDeviceInfoSelected));
            }
        }, true).FireAndForget(_logger);
    }

    void TryRemoveDevices(IReadOnlyList<IAccessItDevice> devices)
    {
        _dispatcher.ExecuteOnMainThreadAsync(() =>
        {
            foreach (var device in devices)
            {
                var existingDevice = Devices.FirstOrDefault(di =>
                    di.Device.Identifier.Equals(device.Identifier, StringComparison.Ordinal));
                if (existingDevice != null)
                    Devices.Remove(existingDevice);

                // This compares object references, unlike the identifier match above, so the
                // selection clears only when the exact selected instance is removed.
                if (device == SelectedDevice)
                    SelectedDevice = null;
            }
        }, true).FireAndForget(_logger);
    }

    /// <summary>
    /// A null entry clears the selection.
    /// </summary>
    void OnDeviceInfoSelected(AccessItDeviceInfo? device)
    {
        SelectedDevice = device?.Device;
    }
}
