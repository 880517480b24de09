/*
 * Lists installed voices by recursively scanning the install path for JSON metadata files. The
 * first .dat file beside each JSON file becomes that voice's Tag. The SDK is initialized on the
 * first FactoryVoice call, and every later voice is built from the same SDK object. Install and
 * uninstall share one semaphore, so only one runs at a time. Install finds the new voice by
 * comparing the voice list before and after extracting the zip. Dispose only cancels the token
 * source used by uninstall waits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.TheVoiceKeeper
{
   public partial class TheVoiceKeeperEngine : ITheVoiceKeeperEngine
   {
      #region Constants

      /// <summary>
      /// Passed unchanged to the SDK's Initialize as its maximum cache size.
      /// </summary>
      private const Int32 MaxCacheSize = 20480000;

      #endregion

      #region Instance Fields

      private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
      private readonly ITheVoiceKeeperMetadataProvider _metadataProvider;
      private readonly ITheVoiceKeeperSdkMethods _sdk;

      private readonly String _readonlyDataPath;
      private readonly String _installDataPath;
      private readonly String _cacheDataPath;

      private readonly SemaphoreSlim _asyncLock;
      /// <summary>
      /// Created on the first UninstallVoiceAsync call and cancelled in Dispose. An uninstall still
      /// waiting for the lock then gets false, which is default(Boolean).
      /// </summary>
      private CancellationTokenSource _asyncLockCts;

      /// <summary>
      /// Set only after Initialize returns, so an SDK initialization that throws leaves it false
      /// and the next FactoryVoice call tries again.
      /// </summary>
      private volatile Boolean _sdkInitialized;

      #endregion

      #region Construction

      public TheVoiceKeeperEngine(
         ITtsVoicePathProvider voicePathProvider,
         ITtsAudioStreamerFactory audioStreamerFactory,
         ITheVoiceKeeperMetadataProvider metadataProvider,
         ITheVoiceKeeperSdkMethods sdk)
      {
         if (voicePathProvider == null)
         {
            throw new ArgumentNullException(nameof(voicePathProvider));
         }

         _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));
         _metadataProvider = metadataProvider ?? throw new ArgumentNullException(nameof(metadataProvider));
         _sdk = sdk ?? throw new ArgumentNullException(nameof(sdk));

         _asyncLock = new SemaphoreSlim(1, 1);

         // This Uid must match the EngineUid that ToVoiceInfo writes, because the voice factory
         // returns null for any other engine UID.
         Info = new TtsEngineInfo
         {
            DisplayName = "The Voice Keeper",
            Manufacturer = "Almagu",
            Name = "The Voice Keeper TTS",
            Version = _sdk.Version,
            Uid = "3EDEDF15-9E97-40A2-8EDD-ED4F2C0305D2"
         };

         var vps = voicePathProvider.GetVoicePaths().ToList();

         // The read-only path is the first entry typed InstallReadOnly or ReadOnly, and the
         // install path is the first entry typed Install. Either is null when no entry matches.
         _readonlyDataPath = vps.Where(vp => vp.Type == VoicePathType.InstallReadOnly || vp.Type == VoicePathType.ReadOnly).FirstOrDefault()?.Path;
         _installDataPath = vps.Where(vp => vp.Type == VoicePathType.Install).FirstOrDefault()?.Path;
         // Only the path is built here. FactoryVoice creates the folder before the SDK is
         // initialized.
         _cacheDataPath = Path.Combine(_installDataPath, "CacheData");
      }

      ~TheVoiceKeeperEngine()
      {
         Dispose(false);
      }

      public void Dispose()
      {
         Dispose(true);

         GC.SuppressFinalize(this);
      }

      #endregion

      #region ITtsEngine Implementation

      public TtsEngineInfo Info { get; }

      public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
      {
         var voices = new List<TtsVoiceInfo>();

         // Runs synchronously and ignores the token. A missing install folder gives an empty list,
         // and files that ToVoiceInfo rejects are dropped.
         if (Directory.Exists(_installDataPath))
         {
            foreach (var voiceFile in Directory.GetFiles(_installDataPath, "*.json", SearchOption.AllDirectories))
            {
               var vi = ToVoiceInfo(voiceFile);
               if (vi != null)
               {
                  voices.Add(vi);
               }
            }
         }

         return Task.FromResult<IReadOnlyList<TtsVoiceInfo>>(voices);
      }

      public ITtsVoice FactoryVoice(TtsVoiceInfo info)
      {
         // On the first call only, this creates the cache folder, requires the resource file in
         // the read-only path, and initializes the SDK.
         if (!_sdkInitialized)
         {
            Directory.CreateDirectory(_cacheDataPath);

            var filePath = Path.Combine(_readonlyDataPath, "almagu_resources.dat");
            if (!File.Exists(filePath))
            {
               throw new FileNotFoundException("The engine resource file was not found", filePath);
            }

            const String licenseKey = "YOUR-LICENSE-KEY";
            _sdk.Initialize(filePath, _cacheDataPath, TheVoiceKeeperEngine.MaxCacheSize, licenseKey);
            _sdkInitialized = true;
         }

         // Returns null when info.EngineUid is not this engine's UID.
         return TheVoiceKeeperVoice.Factory(info, _sdk, _audioStreamerFactory);
      }

      public Task<TtsVoiceInfo> InstallVoiceAsync(String voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<Boolean> progressCallback, CancellationToken cancellationToken)
      {
         // If the caller's token is cancelled while waiting for the lock or during the install,
         // the result is null.
         return _asyncLock.DoLockedOperation((ct) => InstallVoiceAsyncLocked(voiceDataLocation, zipFileService, progressCallback, ct), cancellationToken);
      }

      public Boolean CanUninstallVoice(TtsVoiceInfo voiceInfo)
      {
         // The Tag holds the .dat path set by ToVoiceInfo. A non-string or empty Tag, or a path
         // containing the read-only folder path as a substring, cannot be uninstalled.
         var dataPath = voiceInfo.Tag as String;
         if (String.IsNullOrEmpty(dataPath))
         {
            return false;
         }

         // read-only voices cannot be uninstalled
         if (dataPath.Contains(_readonlyDataPath))
         {
            return false;
         }

         return true;
      }

      public Task<Boolean> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
      {
         if (_asyncLockCts == null)
         {
            _asyncLockCts = new CancellationTokenSource();
         }

         return _asyncLock.DoLockedOperation((ct) => UninstallVoiceAsyncLocked(voiceInfo, ct), _asyncLockCts.Token);
      }

      public String GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
      {
         return null; // use engine default, which matches the language of the engine
      }

      #endregion

      #region Private functional methods

      private void Dispose(Boolean disposing)
      {
         // The field is nulled after cancelling, so repeated calls, including one from the
         // finalizer, do nothing.
         if (_asyncLockCts != null)
         {
            _asyncLockCts.Cancel();
            _asyncLockCts.Dispose();
            _asyncLockCts = null;
         }
      }

      private TtsVoiceInfo ToVoiceInfo(String jsonFile)
      {
         // The age parse is case-sensitive, so a differently cased name fails and falls back to
         // Adult, while gender parsing ignores case.
         VoiceAge ToVoiceAge(String ageString)
         {
            // Engine uses a string for the age

            if (Enum.TryParse(ageString, out VoiceAge age))
            {
               return age;
            }
            return VoiceAge.Adult;
         }

         VoiceGender ToGender(String genderString)
         {
            if (Enum.TryParse(genderString, true, out VoiceGender gender))
            {
               return gender;
            }
            return VoiceGender.Neutral;
         }

         try
         {
            // Can be null when the folder has no .dat file. The voice constructor then throws
            // FileNotFoundException for that voice.
            var dataFile = Directory.GetFiles(Path.GetDirectoryName(jsonFile), "*.dat").FirstOrDefault();
            var metadata = _metadataProvider.GetMetadata(jsonFile);

            // A null from the metadata provider leaves the voice out, and so does any exception
            // thrown in this block.
            if (metadata == null)
            {
               return null;
            }

            return new TtsVoiceInfo
            {
               DisplayName = metadata.Name ?? String.Empty,
               Language = metadata.Locale ?? String.Empty,
               Version = Info.Version,
               Age = ToVoiceAge(metadata.Age),
               Gender = ToGender(metadata.Gender),
               EngineUid = "3EDEDF15-9E97-40A2-8EDD-ED4F2C0305D2",
               Quality = VoiceQuality.AutomaticWithCorpusRules,
               Tag = dataFile
            };
         }
         catch (Exception)
         {
            // for now, exclude the voice from the loaded list on any error
            return null;
         }
      }

      private async Task<TtsVoiceInfo> InstallVoiceAsyncLocked(String voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<Boolean> progressCallback, CancellationToken cancellationToken)
      {
         if (String.IsNullOrEmpty(_installDataPath))
         {
            return null;
         }

         try
         {
            // Snapshot taken before extraction, used later to find the added voice.
            var preInstallVoices = await GetVoicesAsync(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            ITtsOperationProgressCallback callbackWrapper = null;
            if (progressCallback != null)
            {
               // The wrapper reports success to the caller only when the operation was neither
               // cancelled nor failed.
               callbackWrapper = new TtsConcreteProgressOperationCallback(progressCallback.ProgressFrequencyRatio,
                  (received, total) => progressCallback.OnProgressChanged(received, total),
                  (cancelled, error) => progressCallback.OnOperationCompleted(cancelled, error, !cancelled && error == null));
            }

            // Extraction runs on the thread pool with the same token. An
            // OperationCanceledException raised after it is not caught below, so DoLockedOperation
            // turns it into a null result.
            await Task.Run(() => zipFileService.ExtractZipFile(voiceDataLocation, _installDataPath, cancellationToken, callbackWrapper));
            cancellationToken.ThrowIfCancellationRequested();

            var postInstallVoices = await GetVoicesAsync(cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();

            // Equal counts are treated as nothing installed, even if the extraction replaced files
            // of an existing voice.
            if (preInstallVoices.Count == postInstallVoices.Count)
            {
               return null;
            }
            // Returns the first voice in the new list that Except's default equality does not find
            // in the old list.
            return postInstallVoices.Except(preInstallVoices).FirstOrDefault();
         }
         catch (TaskCanceledException)
         {
            return null;
         }
      }

      private Task<Boolean> UninstallVoiceAsyncLocked(TtsVoiceInfo voiceInfo, CancellationToken cancellationToken)
      {
         if (!CanUninstallVoice(voiceInfo))
         {
            return Task.FromResult(false);
         }

         // Deletes, recursively, the whole folder containing the .dat file, including its JSON
         // metadata.
         Directory.Delete(Path.GetDirectoryName(voiceInfo.Tag as String), true);
         return Task.FromResult(true);
      }

      #endregion
   }
}
