using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Tts;
using Briteza.Tts.Welderia;
using Briteza.Tts.Manifest;
using Microsoft.Extensions.Logging;

namespace Snap.Core.Tts
{
    /// <summary>
    /// Creates the engine instances used by Snap.
    /// </summary>
    public class WelderiaEngineFactory
    {
        private readonly ITtsVoicePathProvider _welderiaPaths;
        private readonly ITtsVoicePathProvider _welderiaMovPaths;
        private readonly AppWelderiaEngine _impl;

        /// <summary>
        /// Initializes a new instance of the <see cref="WelderiaEngineFactory"/> class.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="welderiaPaths">A provider of the paths to .dat files which have Welderia generic voices</param>
        /// <param name="welderiaMovPaths">A provider of the paths to .dat files which have Welderia MOV voices</param>
        /// <param name="audioStreamerFactory">A provider of the audio streamer implementations to use for the audio streams.</param>
        /// <param name="sdk">An abstraction for the Welderia SDK.</param>
        /// <param name="voicePackageManifestReader">A service which reads the manifest data from an installed voice package.</param>
        /// <param name="welderiaEngineLogger">A factory for loggers to use with <see cref="WelderiaEngine"/> instances.</param>
        public WelderiaEngineFactory(
            WelderiaLicense license,
            ITtsVoicePathProvider welderiaPaths,
            ITtsVoicePathProvider welderiaMovPaths,
            ITtsAudioStreamerFactory audioStreamerFactory,
            IWelderiaSdkMethods sdk,
            IVoicePackageManifestReader voicePackageManifestReader,
            ILogger<WelderiaEngine> welderiaEngineLogger)
        {
            _welderiaPaths = welderiaPaths;
            _welderiaMovPaths = welderiaMovPaths;
            // Both filtered engines wrap this one shared engine, which sees the standard paths
            // followed by the MOV paths. Each wrapper then narrows the voice list back to its own
            // folders.
            _impl = new AppWelderiaEngine(welderiaEngineLogger, license, new AggregateWelderiaEngineVoicePathProvider(_welderiaPaths, _welderiaMovPaths), audioStreamerFactory, sdk, voicePackageManifestReader);
        }

        /// <summary>
        /// Create an implementation of <see cref="IWelderiaEngine"/> that will use .dat voice
        /// packages data from .dat files provided by <see cref="_welderiaPaths"/>
        /// </summary>
        public IWelderiaEngine FactoryWelderiaEngine()
        {
            // The standard engine lists only voices whose data lies under a folder from
            // _welderiaPaths, but it shares _impl with the MOV engine.
            return new WelderiaFilteredEngine(_impl, _welderiaPaths);
        }

        /// <summary>
        /// Create an implementation of <see cref="IWelderiaMovEngine"/> that will use .dat voice
        /// packages data from .dat files provided by <see cref="_welderiaMovPaths"/>
        /// </summary>
        public IWelderiaMovEngine FactoryWelderiaMovEngine()
        {
            // The MOV engine shares _impl as well and lists only voices whose data lies under a
            // folder from _welderiaMovPaths.
            return new WelderiaMovFilteredEngine(_impl, _welderiaMovPaths);
        }

        /// <summary>
        /// An implementation of ITtsVoicePathProvider that merges the locations
        /// from multiple ITtsVoicePathProvider instances
        /// </summary>
        private class AggregateWelderiaEngineVoicePathProvider : ITtsVoicePathProvider
        {
            private readonly ITtsVoicePathProvider[] _providers;

            public AggregateWelderiaEngineVoicePathProvider(params ITtsVoicePathProvider[] providers)
            {
                _providers = providers;
            }

            /// <summary>
            /// Enumeration is lazy and walks the providers in constructor order. Each provider is
            /// queried again on every enumeration, with no caching.
            /// </summary>
            public IEnumerable<VoicePath> GetVoicePaths()
            {
                foreach (var pathsProvider in _providers)
                {
                    foreach (var path in pathsProvider.GetVoicePaths())
                    {
                        yield return path;
                    }
                }
            }
        }

        /// <summary>
        /// An implementation of <see cref="WelderiaEngine"/> used to get around the
        /// tight coupling and limited extensibility of the Briteza.Tts.Welderia.WelderiaEngine type.
        ///
        /// This type overrides behaviors that would otherwise return data that works best with
        /// .dat files + platform-specific path discovery.
        /// </summary>
        private class AppWelderiaEngine : WelderiaEngine
        {
            public AppWelderiaEngine(ILogger<WelderiaEngine> logger, WelderiaLicense license, ITtsVoicePathProvider paths, ITtsAudioStreamerFactory audioStreamerFactory, IWelderiaSdkMethods sdk, IVoicePackageManifestReader packageManifestReader) : base(logger, license, paths, audioStreamerFactory, sdk, packageManifestReader)
            {
            }

            /// <summary>
            /// These two delegates are non-null only inside a ScopedUpdater block. Outside one,
            /// Info and GetWritablePath fall back to the base behaviour.
            /// </summary>
            private readonly AsyncLocal<Func<string>> _writeablePathProvider = new AsyncLocal<Func<string>>();
            private readonly AsyncLocal<Func<TtsEngineInfo>> _getInfoProvider = new AsyncLocal<Func<TtsEngineInfo>>();

            // Held per async flow, so overlapping calls from the two wrappers each see their own values.
            public Func<string> WriteablePathProvider { get => _writeablePathProvider.Value; set => _writeablePathProvider.Value = value; }
            public Func<TtsEngineInfo> GetInfoProvider { get => _getInfoProvider.Value; set => _getInfoProvider.Value = value; }
            /// <summary>
            /// GetInfo overrides must build on this, not on Info. Inside a scope, Info calls
            /// GetInfoProvider, which is GetInfo itself, so using Info would recurse without end.
            /// </summary>
            public TtsEngineInfo BaseInfo => base.Info;

            public override TtsEngineInfo Info
            {
                get { return GetInfoProvider?.Invoke() ?? base.Info; }
            }

            protected override string GetWritablePath()
            {
                var path = WriteablePathProvider?.Invoke();
                // An empty path means the current wrapper has no Writeable folder, so the base
                // engine's writable path is used instead.
                return string.IsNullOrEmpty(path)
                    ? base.GetWritablePath()
                    : path;
            }
        }

        private abstract class FilteredEngineBase: ITtsEngine
        {
            /// <summary>
            /// The paths are captured once at construction, so later changes in the provider are
            /// never seen by the filter.
            /// </summary>
            private IReadOnlyList<VoicePath> _filterPaths;

            protected FilteredEngineBase(AppWelderiaEngine impl, ITtsVoicePathProvider filterPaths)
            {
                Impl = impl;
                _filterPaths = filterPaths.GetVoicePaths().ToList();
            }
            protected AppWelderiaEngine Impl { get; }

            public TtsEngineInfo Info => GetInfo();
            public async Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
            {
                // The scope stays open across the awaited call, so any Info or writable-path
                // lookups the engine makes during it use this wrapper's values.
                using (new ScopedUpdater(this))
                {
                    var infos = await Impl.GetVoicesAsync(cancellationToken);
                    // Filtering runs before transforming. Voices without a data path are dropped.
                    return infos
                        .Where(TryIncludeVoice)
                        .Select(TransformVoiceInfo)
                        .ToList();
                }
            }

            public ITtsVoice FactoryVoice(TtsVoiceInfo info)
            {
                using (new ScopedUpdater(this))
                {
                    return Impl.FactoryVoice(info);
                }
            }

            public async Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
            {
                using (new ScopedUpdater(this))
                {
                    var result = await Impl.InstallVoiceAsync(voiceDataLocation, zipFileService, progressCallback, cancellationToken);
                    // The installed voice is transformed but not checked with TryIncludeVoice. It
                    // is returned even if its data falls outside this wrapper's folders.
                    return TransformVoiceInfo(result);
                }
            }

            public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
            {
                using (new ScopedUpdater(this))
                {
                    return Impl.CanUninstallVoice(voiceInfo);
                }
            }

            public async Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
            {
                using (new ScopedUpdater(this))
                {
                    return await Impl.UninstallVoiceAsync(voiceInfo);
                }
            }

            public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
            {
                using (new ScopedUpdater(this))
                {
                    return Impl.GetPreferredPreviewText(voiceInfo);
                }
            }

            /// <summary>
            /// Takes the first Writeable entry in the snapshot. It returns "" when there is none,
            /// which makes AppWelderiaEngine use its base writable path.
            /// </summary>
            private string GetWritablePath()
            {
                return _filterPaths
                    .Where(voicePath => voicePath.Type == VoicePathType.User)
                    .FirstOrDefault()?.Path ?? "";
            }

            private bool TryIncludeVoice(TtsVoiceInfo info)
            {
                var path = Impl.GetVoiceDataPath(info);
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                // Both sides are made absolute and end in a separator, so a prefix match means
                // folder containment. For example, filter "/data/mov" becomes "/data/mov/" and
                // does not match "/data/mov2/a.dat/".
                var fullPath = FullyQualifyPath(path);
                foreach (var filterPath in _filterPaths)
                {
                    // An empty filter path qualifies to "", and every path starts with "", so such
                    // an entry admits every voice.
                    var fullFilterPath = FullyQualifyPath(filterPath.Path);

                    // The comparison ignores case on every platform.
                    if (fullPath.StartsWith(fullFilterPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns "" for null or empty input. Otherwise it returns an absolute path with
            /// exactly one trailing separator, after trimming surrounding whitespace.
            /// </summary>
            private static string FullyQualifyPath(string path)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return "";
                }

                var result = Path.GetFullPath(path.Trim());
                if (result.EndsWith(Path.DirectorySeparatorChar.ToString()) || result.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    return result;
                }

                // Appends the separator style the path already uses. The alternate separator is
                // used only when no primary separator occurs.
                if (result.Contains(Path.DirectorySeparatorChar))
                {
                    return result + Path.DirectorySeparatorChar;
                }

                return result + Path.AltDirectorySeparatorChar;
            }

            protected abstract TtsEngineInfo GetInfo();
            protected abstract TtsVoiceInfo TransformVoiceInfo(TtsVoiceInfo source);

            /// <summary>
            /// Points the shared engine at the owner's writable path and info while alive. Dispose
            /// clears both delegates to null rather than restoring earlier values.
            /// </summary>
            private class ScopedUpdater: IDisposable
            {
                private readonly FilteredEngineBase _owner;

                public ScopedUpdater(FilteredEngineBase owner)
                {
                    _owner = owner;
                    _owner.Impl.WriteablePathProvider = _owner.GetWritablePath;
                    _owner.Impl.GetInfoProvider = _owner.GetInfo;
                }

                public void Dispose()
                {
                    _owner.Impl.WriteablePathProvider = null;
                    _owner.Impl.GetInfoProvider = null;
                }
            }
        }

        private class WelderiaFilteredEngine : FilteredEngineBase, IWelderiaEngine
        {
            public WelderiaFilteredEngine(AppWelderiaEngine impl, ITtsVoicePathProvider welderiaPaths) : base(impl, welderiaPaths)
            {
            }

            /// <summary>
            /// The standard engine reports the base engine info unchanged.
            /// </summary>
            protected override TtsEngineInfo GetInfo()
            {
                return Impl.BaseInfo;
            }

            protected override TtsVoiceInfo TransformVoiceInfo(TtsVoiceInfo source)
            {
                return source;
            }
        }

        private class WelderiaMovFilteredEngine : FilteredEngineBase, IWelderiaMovEngine
        {
            public WelderiaMovFilteredEngine(AppWelderiaEngine impl, ITtsVoicePathProvider welderiaPaths) : base(impl, welderiaPaths)
            {
            }

            /// <summary>
            /// This copies the base info but swaps the Uid. The same Uid string is used by
            /// WelderiaMovHelper and by WelderiaMovClient's EngineId, so all three must stay equal.
            /// </summary>
            protected override TtsEngineInfo GetInfo()
            {
                return new TtsEngineInfo
                {
                    DisplayName = Impl.BaseInfo.DisplayName,
                    Manufacturer = Impl.BaseInfo.Manufacturer,
                    Name = Impl.BaseInfo.Name,
                    Version = Impl.BaseInfo.Version,
                    Tag = Impl.BaseInfo.Tag,
                    Uid = "5CB8F477-2A91-4FBF-92E3-D59C4AD7CE42"
                };
            }

            /// <summary>
            /// A null source passes through as null. This matters for InstallVoiceAsync results.
            /// </summary>
            protected override TtsVoiceInfo TransformVoiceInfo(TtsVoiceInfo source)
            {
                if (source == null)
                {
                    return null;
                }

                // MOV voices always report Neutral gender and no age, in line with the client,
                // which sends empty Age and Gender.
                return new TtsVoiceInfo(source)
                {
                    Gender = VoiceGender.Neutral,
                    Age = VoiceAge.Unknown
                };
            }
        }
    }
}
