/*
 * Adapts an IAudioOutputDeviceCollection to the media-framework collection interface. Devices are
 * wrapped in AppAudioOutputDevice, and listeners are wrapped in a relay. The relay subscribes to
 * the inner listener's Added and Removed events only while it has outer subscribers, and re-raises
 * each inner device as a wrapper. Start, stop and dispose calls pass straight through to the inner
 * listener.
 */
using System;
using System.Threading.Tasks;
using Briteza.AudioOutputDevices;
using Briteza.MediaFramework;

namespace Snap.Core.Tts
{
    public class SnapMediaFrameworkAudioOutputDeviceCollection : IBritezaMediaFrameworkAudioOutputDeviceCollection
    {
        private readonly IAudioOutputDeviceCollection _impl;

        public SnapMediaFrameworkAudioOutputDeviceCollection(IAudioOutputDeviceCollection impl)
        {
            _impl = impl;
        }

        /// <inheritdoc />
        async Task<IBritezaMediaFrameworkAudioOutputDevice> IBritezaMediaFrameworkAudioOutputDeviceCollection.TryGetDevice(string identifier)
        {
            // The result is wrapped even when the inner lookup finds nothing. In that case the
            // wrapper reports an empty Identifier and IsConnected false instead of a null device.
            var device = await _impl.TryGetDevice(identifier);
            return new AppAudioOutputDevice(device);
        }

        /// <inheritdoc />
        IBritezaMediaFrameworkAudioOutputDeviceListener IBritezaMediaFrameworkAudioOutputDeviceCollection.GetDeviceListener()
        {
            return new AppMediaFrameworkAudioOutputDeviceListener(_impl.GetDeviceListener());
        }

        /// <summary>
        /// The relay converts each inner IAudioOutputDevice with the supplied delegate, so
        /// subclasses choose only the wrapper type they expose.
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
                    // The inner event is hooked only when the first outer handler arrives, so one
                    // inner subscription serves any number of outer handlers.
                    if (_added is null)
                    {
                        _impl.Added += OnAudioDeviceAdded;
                    }

                    _added += value;
                }
                remove
                {
                    // The count is read before the handler is removed, so a length of one means
                    // this removal empties the list and the inner event can be unhooked.
                    if (_added != null && _added.GetInvocationList().Length == 1)
                    {
                        _impl.Added -= OnAudioDeviceAdded;
                    }

                    _added -= value;
                }
            }

            public event System.EventHandler<TDevice> Removed
            {
                add
                {
                    if (_removed is null)
                    {
                        _impl.Removed += OnAudioDeviceRemoved;
                    }

                    _removed += value;
                }
                remove
                {
                    if (_removed != null && _removed.GetInvocationList().Length == 1)
                    {
                        _impl.Removed -= OnAudioDeviceRemoved;
                    }

                    _removed -= value;
                }
            }

            /// <summary>
            /// Dispose, StartListening and StopListening forward directly to the inner listener and
            /// keep no state of their own.
            /// </summary>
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

            /// <summary>
            /// These private events hold the outer subscribers that the public add and remove
            /// accessors manage.
            /// </summary>
            private event EventHandler<TDevice> _added;
            private event EventHandler<TDevice> _removed;

            private void OnAudioDeviceAdded(object sender, IAudioOutputDevice device)
            {
                // The relayed event's sender is this relay, not the inner listener. A new device
                // wrapper is created for every raise, so handlers get a fresh object each time.
                _added?.Invoke(this, _createWrapperFunc(device));
            }

            private void OnAudioDeviceRemoved(object sender, IAudioOutputDevice device)
            {
                _removed?.Invoke(this, _createWrapperFunc(device));
            }
        }

        private class AppMediaFrameworkAudioOutputDeviceListener : AppAudioOutputDeviceListener<IBritezaMediaFrameworkAudioOutputDevice>,
                                                                   IBritezaMediaFrameworkAudioOutputDeviceListener
        {
            /// <summary>
            /// Supplies the conversion delegate that wraps each device in AppAudioOutputDevice.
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
            /// Both properties tolerate a null inner device, falling back to an empty string and
            /// false.
            /// </summary>
            private string Identifier => _impl?.Identifier ?? "";

            private bool IsConnected => _impl?.IsConnected ?? false;

            /// <inheritdoc />
            string IBritezaMediaFrameworkAudioOutputDevice.Identifier => Identifier;

            /// <inheritdoc />
            bool IBritezaMediaFrameworkAudioOutputDevice.IsConnected => IsConnected;
        }
    }
}
