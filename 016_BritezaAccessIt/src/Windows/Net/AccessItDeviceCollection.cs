/*
 * Wraps a read-only observable device list, mirroring it into a dictionary keyed by device
 * identifier and re-raising its changes through two events. The constructor subscribes to the
 * source's collection-change notifications and then builds the mirror; each mirrored device also
 * gets a property-change handler, so per-device changes surface as StateChange events. Adds and
 * removes raise one device event per item followed by one collection event; a reset rebuilds the
 * mirror and raises only the collection event, while replace and move actions are ignored.
 * GetDevices returns a fresh list copied from the mirror rather than the source.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Channels;

namespace Briteza.AccessIt.Windows.Net
{
    public delegate void AccessItDeviceChangeHandler(object sender, AccessItDeviceChangeEventArgs args);

    public class AccessItDeviceCollection
    {
        public System.EventHandler OnCollectionChanged;
        public AccessItDeviceChangeHandler OnDeviceChanged;
        private System.Collections.ObjectModel.ReadOnlyObservableCollection<IAccessItDevice> _Devices;

        /// <summary>
        /// Detaches the handler from every previously mirrored device before clearing, so a rebuild
        /// leaves no stale subscriptions; null entries are skipped, and a duplicate identifier
        /// makes Dictionary.Add throw.
        /// </summary>
        void ResetLocalList()
        {
            foreach (var old in _LocalDevices.Values)
            {
                old.PropertyChanged -= OnDevicePropertyChanged;
            }
            _LocalDevices.Clear();
            foreach (var device in _Devices)
            {
                if (device == null) continue;

                _LocalDevices.Add(device.Identifier, device);
                device.PropertyChanged += OnDevicePropertyChanged;
            }
        }
        private System.Collections.Generic.Dictionary<string, IAccessItDevice> _LocalDevices =
            new System.Collections.Generic.Dictionary<string, IAccessItDevice>();

        public AccessItDeviceCollection(ReadOnlyObservableCollection<IAccessItDevice> devices)
        {
            _Devices = devices;
            ((INotifyCollectionChanged)_Devices).CollectionChanged += AccessItDevices_CollectionChanged;
            ResetLocalList();
        }

        private void AccessItDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (IAccessItDevice d in e.NewItems)
                    {
                        if (d == null) continue;

                        _LocalDevices.Add(d.Identifier, d);
                        d.PropertyChanged += OnDevicePropertyChanged;
                        OnDeviceChanged?.Invoke(this, new AccessItDeviceChangeEventArgs(d, DeviceChangeType.Add));
                    }

                    OnCollectionChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (IAccessItDevice d in e.OldItems)
                    {
                        if (d == null) continue;

                        // Removal is keyed by identifier, so an item that was never mirrored
                        // raises no device event, though the collection event below still fires.
                        if (_LocalDevices.ContainsKey(d.Identifier))
                        {
                            d.PropertyChanged -= OnDevicePropertyChanged;
                            _LocalDevices.Remove(d.Identifier);
                            OnDeviceChanged?.Invoke(this, new AccessItDeviceChangeEventArgs(d, DeviceChangeType.Remove));
                        }
                    }
                    OnCollectionChanged?.Invoke(this, EventArgs.Empty);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    ResetLocalList();
                    OnCollectionChanged?.Invoke(this, EventArgs.Empty);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The sender is cast to IAccessItDevice, so a sender of any other type throws
        /// InvalidCastException.
        /// </summary>
        private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnDeviceChanged?.Invoke(this, new AccessItDeviceChangeEventArgs((IAccessItDevice)sender, DeviceChangeType.StateChange));
        }

        /// <summary>
        /// Private parameterless constructor, so outside code can only create instances from a
        /// source collection.
        /// </summary>
        private AccessItDeviceCollection() { }

        public ReadOnlyCollection<IAccessItDevice> GetDevices()
        {
            return new ReadOnlyCollection<IAccessItDevice>(_LocalDevices.Values.ToList());
        }
    }
}
