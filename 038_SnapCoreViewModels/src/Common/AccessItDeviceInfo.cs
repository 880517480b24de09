/*
 * Wraps one scanned device as a selectable accessibility item. A tap hands this wrapper to the
 * owner's callback, and the owner then sets IsSelected.
 */
using System;
using Snap.Core.EntityModel;

namespace Snap.Core.ViewModels.Common;

public class AccessItDeviceInfo : AccessibilitySelectableViewModel
{
    private bool _isSelected;
    private Briteza.AccessIt.IAccessItDevice _device;

    public AccessItDeviceInfo(Briteza.AccessIt.IAccessItDevice device, PageSet pageSet, Action<AccessItDeviceInfo> onSelected)
    {
        _device = device;
        PageSet = pageSet;
        // The callback receives this wrapper, not the bare device, so the owner can tell which
        // list entry was tapped.
        SingleTappedCommand = new BritezaCommand(() => onSelected(this));
        Label = device.DisplayName;
        DisableAccessibility = true;
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Equal values return early, so no change notification is raised.
            if (_isSelected == value) return;

            _isSelected = value;
            RaisePropertyChanged(() => IsSelected);
        }
    }

    public Briteza.AccessIt.IAccessItDevice Device
    {
        get => _device;
        set
        {
            if (Equals(_device, value)) return;

            _device = value;
            RaisePropertyChanged(() => Device);
        }
    }
}
