/*
 * Holds developer and power-user switches and keeps them in an indented JSON file named
 * Settings.power in the user data folder. Factory resolves the file store and path through CoreIoc
 * and tries to read and deserialize that file. It falls back to a default instance when the file
 * is absent, empty, unreadable, or throws while loading. Every property setter follows the same
 * steps: return if the value is unchanged, store it, raise PropertyChanged, then rewrite the whole
 * file through Save. The _isFullyLoaded flag stops Save from writing while the deserializer is
 * still filling properties through those same setters.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.EntityModel;

namespace Snap.Core
{
    public class PowerUserSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Only the file name; Factory joins it with the user data directory.
        /// </summary>
        private static readonly string PowerUserSettingsFileName = "Settings.power";

        /// <summary>
        /// Indented output; Save serializes the public properties, so each one becomes a key in the
        /// file.
        /// </summary>
        private readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions { WriteIndented = true };

        private SnapServer? _currentServer;
        private bool _enableContentDeveloperPresets;
        /// <summary>
        /// Starts true, so a file without this key leaves tracking enabled.
        /// </summary>
        private bool _enableMixpanelTracking = true;
        /// <summary>
        /// Left null by the deserializing constructor; Factory assigns it before any save can run.
        /// </summary>
        private IFileStore _fileStore;
        private string _globalPath;
        private bool _isEnabled;
        /// <summary>
        /// False while the deserializer calls the setters; Save does nothing until it becomes true.
        /// </summary>
        private bool _isFullyLoaded;
        private bool _overrideAllowPreReleaseContent;
        private ScanGroupVisualizationType _scanGroupVisualizationType;

        private bool _showAllVoices;
        private bool _showSymbolIds;
        private bool _useInflectorKeysAsLabels;
        private bool _useShortOfflineTokenTimeout;
        private bool _useShortReviewPromptTime;
        private bool _useShortTokenRefreshInterval;

        /// <summary>
        /// Leaves _fileStore, _globalPath and _isFullyLoaded unset, so setter calls made during
        /// deserialization do not write.
        /// </summary>
        [JsonConstructor]
        private PowerUserSettings()
        {
            // Used only by Json deserializer.
        }

        /// <summary>
        /// Private Ctor.
        /// </summary>
        private PowerUserSettings(IFileStore fileStore, string filePath)
        {
            _fileStore = fileStore;
            _globalPath = filePath;
            // A new instance has nothing left to load, so saves are allowed at once.
            _isFullyLoaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                // Skipping an equal value avoids both the change event and a file write; every
                // setter below opens with the same check.
                if (_isEnabled == value) return;
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
                // Writes the full settings object, not only this property.
                Save();
            }
        }

        public SnapServer? CurrentServer
        {
            get => _currentServer;
            set
            {
                // Equality here is the == of the nullable SnapServer type.
                if (_currentServer == value) return;
                _currentServer = value;
                OnPropertyChanged(nameof(CurrentServer));
                Save();
            }
        }

        public bool UseShortOfflineTokenTimeout
        {
            get => _useShortOfflineTokenTimeout;
            set
            {
                if (_useShortOfflineTokenTimeout == value) return;
                _useShortOfflineTokenTimeout = value;
                OnPropertyChanged(nameof(UseShortOfflineTokenTimeout));
                Save();
            }
        }

        public bool UseShortTokenRefreshInterval
        {
            get => _useShortTokenRefreshInterval;
            set
            {
                if (_useShortTokenRefreshInterval == value) return;
                _useShortTokenRefreshInterval = value;
                OnPropertyChanged(nameof(UseShortTokenRefreshInterval));
                Save();
            }
        }

        public bool ShowAllVoices
        {
            get => _showAllVoices;
            set
            {
                if (_showAllVoices == value) return;
                _showAllVoices = value;
                OnPropertyChanged(nameof(ShowAllVoices));
                Save();
            }
        }

        public bool UseShortReviewPromptTime
        {
            get => _useShortReviewPromptTime;
            set
            {
                if (_useShortReviewPromptTime == value) return;
                _useShortReviewPromptTime = value;
                OnPropertyChanged(nameof(UseShortReviewPromptTime));
                Save();
            }
        }

        public bool ShowSymbolIds
        {
            get => _showSymbolIds;
            set
            {
                if (_showSymbolIds == value) return;
                _showSymbolIds = value;
                OnPropertyChanged(nameof(ShowSymbolIds));
                Save();
            }
        }

        public ScanGroupVisualizationType ScanningScanGroupVisualizationType
        {
            get => _scanGroupVisualizationType;
            set
            {
                if (_scanGroupVisualizationType == value) return;
                _scanGroupVisualizationType = value;
                OnPropertyChanged(nameof(ScanningScanGroupVisualizationType));
                Save();
            }
        }

        public bool OverrideAllowPreReleaseContent
        {
            get => _overrideAllowPreReleaseContent;
            set
            {
                if (_overrideAllowPreReleaseContent == value) return;
                _overrideAllowPreReleaseContent = value;
                OnPropertyChanged(nameof(OverrideAllowPreReleaseContent));
                Save();
            }
        }

        public bool UseInflectorKeysAsLabels
        {
            get => _useInflectorKeysAsLabels;
            set
            {
                if (_useInflectorKeysAsLabels == value) return;
                _useInflectorKeysAsLabels = value;
                OnPropertyChanged(nameof(UseInflectorKeysAsLabels));
                Save();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [enable content developer presets].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable developer presets]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableContentDeveloperPresets
        {
            get => _enableContentDeveloperPresets;
            set
            {
                if (_enableContentDeveloperPresets == value) return;
                _enableContentDeveloperPresets = value;

                OnPropertyChanged(nameof(EnableContentDeveloperPresets));
                Save();
            }
        }

        public bool EnableMixpanelTracking
        {
            get => _enableMixpanelTracking;
            set
            {
                if (_enableMixpanelTracking == value)
                {
                    return;
                }

                _enableMixpanelTracking = value;
                OnPropertyChanged(nameof(EnableMixpanelTracking));
                Save();
            }
        }

        /// <summary>
        /// Factory method.
        /// </summary>
        public static PowerUserSettings Factory()
        {
            // Both services come from the CoreIoc provider and must be registered before the first
            // call.
            var fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            var path = Path.Combine(CoreIoc.Provider.Resolve<IAppPaths>().UserDataDir, PowerUserSettingsFileName);
            try
            {
                // A failed read or an empty string skips deserialization and falls through to
                // defaults.
                if (fileStore.TryReadTextFile(path, out var json) && !string.IsNullOrEmpty(json))
                {
                    // Properties absent from the JSON keep their field defaults; for example,
                    // EnableMixpanelTracking stays true.
                    var settings = JsonSerializer.Deserialize<PowerUserSettings>(json);
                    if (settings != null)
                    {
                        settings._fileStore = fileStore;
                        settings._globalPath = path;
                        // Set last, after the store and path are in place, so the first save after
                        // loading has somewhere to write.
                        settings._isFullyLoaded = true;
                        return settings;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached when the file is missing or empty, deserializes to null, or throws. This
            // instance is not written until a setter changes a value.
            return new PowerUserSettings(fileStore, path);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Wraps the name in event args and forwards to the protected overload.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        private void Save()
        {
            // Covers the window in which the deserializer runs the setters before Factory has set
            // the store and path.
            if (!_isFullyLoaded)
            {
                return;
            }

            try
            {
                // Any exception from serializing or writing is swallowed, so the new value stays
                // in memory while the file keeps the old one.
                _fileStore.WriteFile(_globalPath, JsonSerializer.Serialize(this, _jsonSerializerOptions));
            }
            catch (Exception)
            {
            }
        }
    }
}
