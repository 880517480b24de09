/*
 * Reads and changes the mute state and master volume of Windows audio render endpoints through
 * NAudio, and relays endpoint volume notifications to registered handlers on a UI dispatcher.
 * Every call resolves the endpoint afresh. Get and set calls open the endpoint's volume interface,
 * run one action on it and dispose it again. Notification listeners are cached per device key, so
 * handlers for the same device share one endpoint subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

public class WinUiVolumeService : IVolumeService
{
    private readonly DispatcherQueue _dispatcher;

    /// <summary>
    /// Keyed by device id, with a null or empty id stored under "default". An entry is added on the
    /// first registration and is not removed by unregistering.
    /// </summary>
    private readonly Dictionary<string, AudioEndpointVolumeListener>
        _volumeChangeNotificationListeners;

    public WinUiVolumeService(DispatcherQueue dispatcher)
    {
        _dispatcher = dispatcher;
        _volumeChangeNotificationListeners = new Dictionary<string, AudioEndpointVolumeListener>();
    }

    public void RegisterForVolumeChangeNotifications(string deviceId,
        IVolumeChangedHandler volumeChangedHandler)
    {
        // If no endpoint resolves, the handler is not registered and no error is raised.
        if (TryGetDevice(deviceId, out var device))
        {
            var deviceKey = string.IsNullOrEmpty(deviceId) ? "default" : deviceId;
            if (!_volumeChangeNotificationListeners.TryGetValue(deviceKey, out var nlistener))
            {
                // The listener keeps the caller's original id, so a default-device handler is
                // called back with null or empty rather than "default".
                nlistener = new AudioEndpointVolumeListener(deviceId, device, _dispatcher);
                _volumeChangeNotificationListeners.Add(deviceKey, nlistener);
            }

            // Registering the same handler twice subscribes it twice, so it then runs twice per
            // change.
            nlistener.VolumeChanged += volumeChangedHandler.HandleVolumeChanged;
        }
    }

    public void UnregisterForVolumeChangeNotifications(string deviceId,
        IVolumeChangedHandler volumeChangedHandler)
    {
        var deviceKey = string.IsNullOrEmpty(deviceId) ? "default" : deviceId;

        if (_volumeChangeNotificationListeners.TryGetValue(deviceKey, out var nlistener))
        {
            nlistener.VolumeChanged -= volumeChangedHandler.HandleVolumeChanged;
        }
    }

    public bool GetDeviceMute(string deviceId)
    {
        return ExecuteOnAudioEndpointVolume(deviceId, x => x.Mute);
    }

    public void SetDeviceMute(string deviceId, bool mute)
    {
        // The assignment expression yields the new value, so T is bool here and the result is
        // discarded.
        ExecuteOnAudioEndpointVolume(deviceId, x => x.Mute = mute);
    }

    public float GetDeviceVolume(string deviceId)
    {
        return ExecuteOnAudioEndpointVolume(deviceId, x => x.MasterVolumeLevelScalar);
    }

    public void SetDeviceVolume(string deviceId, float volume)
    {
        ExecuteOnAudioEndpointVolume(deviceId, x => x.MasterVolumeLevelScalar = volume);
    }

    /// <summary>
    /// A non-empty id matches when it contains an active render endpoint's ID as a substring. An id
    /// with no match, or a null or empty id, falls back to the default multimedia render endpoint,
    /// so an unknown id addresses the default device.
    /// </summary>
    private static bool TryGetDevice(string deviceId,
        out MMDevice device)
    {
        var deviceEnumerator = new MMDeviceEnumerator();
        if (!string.IsNullOrEmpty(deviceId))
        {
            var devices
                = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
            foreach (var testDevice in devices)
            {
                if (deviceId.Contains(testDevice.ID))
                {
                    device = testDevice;
                    return true;
                }
            }
        }

        MMDevice defaultDevice = null;
        try
        {
            defaultDevice = deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
        }
        catch (COMException)
        {
            // No default render endpoint is present.
        }
        if (defaultDevice != null)
        {
            device = defaultDevice;
            return true;
        }

        device = null;
        return false;
    }

    /// <summary>
    /// When no device resolves, the action is not run and default(T) is returned, so the getters
    /// report false and 0 and the setters do nothing.
    /// </summary>
    private static T ExecuteOnAudioEndpointVolume<T>(string deviceId,
        Func<AudioEndpointVolume, T> audioEndpointVolumeAction)
    {
        if (TryGetDevice(deviceId, out var device))
        {
            var volume = device.AudioEndpointVolume;
            var result = audioEndpointVolumeAction(volume);
            // The result is captured before the volume interface is disposed, and each call gets
            // that interface anew.
            volume.Dispose();
            return result;
        }

        return default;
    }

    private class AudioEndpointVolumeListener
    {
        private readonly MMDevice _device;
        private readonly string _deviceId;
        private readonly DispatcherQueue _dispatcher;

        public AudioEndpointVolumeListener(string deviceId,
            MMDevice device,
            DispatcherQueue dispatcher)
        {
            _deviceId = deviceId;
            _device = device;
            _dispatcher = dispatcher;
            _device.AudioEndpointVolume.OnVolumeNotification
                += OnAudioEndpointVolumeVolumeNotification;
        }

        public event VolumeChangedDelegate VolumeChanged;

        /// <summary>
        /// When the notification already arrives on the dispatcher's thread, handlers run at once;
        /// otherwise they are queued at normal priority to run on that thread.
        /// </summary>
        private void OnAudioEndpointVolumeVolumeNotification(AudioVolumeNotificationData data)
        {
            if (_dispatcher.HasThreadAccess)
            {
                OnVolumeChanged();
                return;
            }

            _dispatcher.TryEnqueue(DispatcherQueuePriority.Normal, OnVolumeChanged);
        }

        private void OnVolumeChanged()
        {
            // Handlers receive only the device id and not the notification data, so they must read
            // the new level themselves, for example through GetDeviceVolume.
            VolumeChanged?.Invoke(_deviceId);
        }

        public void Dispose()
        {
            _device.AudioEndpointVolume.OnVolumeNotification
                -= OnAudioEndpointVolumeVolumeNotification;
            _device.Dispose();
        }
    }

    private delegate void VolumeChangedDelegate(string deviceId);
}
