/*
 * Adapts a Briteza audio output device collection to the media-framework collection interface.
 * Device lookups are passed to the wrapped collection and their result is wrapped in
 * AppAudioOutputDevice, which turns a null device into an empty identifier and a disconnected
 * state. Listeners are wrapped as well: the wrapper attaches to the underlying Added and Removed
 * events only while it has subscribers of its own, and turns each reported device into a new
 * wrapper before raising its own event.
 */
using System;
using System.Threading.Tasks;
using Briteza.AudioOutputDevices;
using Briteza.MediaFramework;

namespace Snap.Windows.Adapter.Server.Utilities
{
    public class AppAudioOutputDeviceCollection : IBritezaMediaFrameworkAudioOutputDeviceCollection
    {
        public AppAudioOutputDeviceCollection(IAudioOutputDeviceCollection impl)
        {
            // A null collection is rejected here, so later calls use Impl without a null check.
            Impl = impl ?? throw new ArgumentNullException(nameof(impl));
        }

        private IAudioOutputDeviceCollection Impl { get; }

        async Task<IBritezaMediaFrameworkAudioOutputDevice> IBritezaMediaFrameworkAudioOutputDeviceCollection.TryGetDevice(string identifier)
        {
            // The lookup result is wrapped even when it is null, so callers always get a non-null
            // device that reports "" and false in that case.
            return new AppAudioOutputDevice(await Impl.TryGetDevice(identifier));
        }

        IBritezaMediaFrameworkAudioOutputDeviceListener IBritezaMediaFrameworkAudioOutputDeviceCollection.GetDeviceListener()
        {
            // Each call wraps a fresh listener from Impl; nothing is cached or shared between
            // calls.
            return new AppMediaFrameworkAudioOutputDeviceListener(Impl.GetDeviceListener());
        }

        /// <summary>
        /// The subclass supplies createWrapperFunc, which fixes the device type the public events
        /// carry.
        /// </summary>
        private abstract class AppAudioOutputDeviceListener<TDevice>
        {
            private readonly Func<IAudioOutputDevice, TDevice> _createWrapperFunc;

            private readonly IAudioOutputDeviceListener _impl;

            protected AppAudioOutputDeviceListener(IAudioOutputDeviceListener impl, Func<IAudioOutputDevice, TDevice> createWrapperFunc)
            {
                _impl = impl;
                _createWrapperFunc = createWrapperFunc;
            }

            public event EventHandler<TDevice> Added
            {
                add
                {
                    // Only the first local subscriber attaches OnAudioDeviceAdded to the
                    // underlying listener, so it is attached at most once however many handlers
                    // are added.
                    if (_added == null)
                        _impl.Added += OnAudioDeviceAdded;
                    _added += value;
                }
                remove
                {
                    // When the one remaining handler is removed, the underlying subscription is
                    // dropped too; _added then becomes null and the next add attaches it again.
                    if (_added?.GetInvocationList().Length == 1)
                        _impl.Added -= OnAudioDeviceAdded;
                    _added -= value;
                }
            }

            public event EventHandler<TDevice> Removed
            {
                add
                {
                    // Same first-subscriber rule as Added, for removals.
                    if (_removed == null)
                        _impl.Removed += OnAudioDeviceRemoved;
                    _removed += value;
                }
                remove
                {
                    // Same last-subscriber rule as Added, for removals.
                    if (_removed?.GetInvocationList().Length == 1)
                        _impl.Removed -= OnAudioDeviceRemoved;
                    _removed -= value;
                }
            }

            private event EventHandler<TDevice> _added;

            private event EventHandler<TDevice> _removed;

            public void Dispose()
            {
                _impl.Dispose();
            }

            public void StartListening()
            {
                _impl.StartListening();
            }

            public void StopListening()
            {
                _impl.StopListening();
            }

            private void OnAudioDeviceAdded(object sender, IAudioOutputDevice device)
            {
                // A new wrapper is built for every event, and the sender passed on is this
                // listener, not the underlying one.
                _added?.Invoke(this, _createWrapperFunc(device));
            }

            private void OnAudioDeviceRemoved(object sender, IAudioOutputDevice device)
            {
                _removed?.Invoke(this, _createWrapperFunc(device));
            }
        }

        private class AppMediaFrameworkAudioOutputDeviceListener
            : AppAudioOutputDeviceListener<IBritezaMediaFrameworkAudioOutputDevice>,
              IBritezaMediaFrameworkAudioOutputDeviceListener
        {
            /// <summary>
            /// Supplies the wrapper factory that turns each raw device into an
            /// AppAudioOutputDevice.
            /// </summary>
            public AppMediaFrameworkAudioOutputDeviceListener(IAudioOutputDeviceListener impl)
                : base(impl, idevice => new AppAudioOutputDevice(idevice))
            {
            }
        }

        private class AppAudioOutputDevice : IBritezaMediaFrameworkAudioOutputDevice
        {
            private readonly IAudioOutputDevice _impl;

            public AppAudioOutputDevice(IAudioOutputDevice impl)
            {
                _impl = impl;
            }

            /// <summary>
            /// Both properties tolerate a null wrapped device and report "" and false instead of
            /// throwing.
            /// </summary>
            private string Identifier => _impl?.Identifier ?? "";

            private bool IsConnected => _impl?.IsConnected ?? false;

            string IBritezaMediaFrameworkAudioOutputDevice.Identifier => Identifier;
            bool IBritezaMediaFrameworkAudioOutputDevice.IsConnected => IsConnected;
        }
    }
}
