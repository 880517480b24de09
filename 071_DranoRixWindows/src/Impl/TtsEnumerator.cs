/*
 * Adapts the native BriteNia TTSEnumerator to ITtsEnumerator and hands out Tts wrappers from
 * CreateEngine. The static LibraryPath and ThrowIfNotFound settings must be assigned before the
 * native enumerator is constructed, and because they are static they apply to every later
 * construction in the process. The parameterless constructor limits use to Windows on x64 or Arm64
 * and takes the library folder from this assembly's location. The other constructor skips those
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BriteNia.MobilityNetComponent;

namespace DranoRix.Windows.Impl
{
    internal class TtsEnumerator : DranoRix.Windows.ITtsEnumerator
    {
        public TtsEnumerator()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                throw new PlatformNotSupportedException();
            }
            
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.Arm64:
                case Architecture.X64:
                {
                    var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    BriteNia.MobilityNetComponent.TTSEnumerator.ThrowIfNotFound = true;
                    BriteNia.MobilityNetComponent.TTSEnumerator.LibraryPath = folder;
                    Impl = new BriteNia.MobilityNetComponent.TTSEnumerator();
                }

                break;
                default:
                    throw new PlatformNotSupportedException();
            }
        }

        public TtsEnumerator(string libraryPath, bool throwIfNotFound)
        {
            BriteNia.MobilityNetComponent.TTSEnumerator.LibraryPath = libraryPath;
            BriteNia.MobilityNetComponent.TTSEnumerator.ThrowIfNotFound = throwIfNotFound;

            Impl = new BriteNia.MobilityNetComponent.TTSEnumerator();
        }
        
        internal BriteNia.MobilityNetComponent.TTSEnumerator Impl { get; }
        
        public bool IsOk => Impl.IsOK;
        
        /// <summary>
        /// The setter copies the incoming list; a null value throws from ToList.
        /// </summary>
        public IReadOnlyList<string> DataFolders { get => Impl.DataFolders; set => Impl.DataFolders = value.ToList(); }
        
        /// <summary>
        /// Copies the native list on every read, so callers get a snapshot.
        /// </summary>
        public IReadOnlyList<string> Voices => Impl.Voices.ToList();

        public void SetLicense(uint userId, uint password, string key)
        {
            Impl.oemUID = userId;
            Impl.oemPassword = password;
            Impl.oemLicense = key;
        }

        public void Enumerate()
        {
            Impl.Enumerate();
        }

        public VoiceInfo GetVoiceDetail(uint index)
        {
            // The uint index is cast to int; in an unchecked context, values above int.MaxValue
            // become negative.
            return TtsTypes.FactoryVoiceInfo(Impl.GetVoiceDetail((int)index));
        }

        public VoiceInfo GetVoiceDetail(string voice)
        {
            return TtsTypes.FactoryVoiceInfo(Impl.GetVoiceDetail(voice));
        }

        public string GetSdkVersion()
        {
            return Impl.GetSDKVersion();
        }

        public string GetEngineVersion()
        {
            return Impl.GetEngineVersion();
        }

        public DranoRix.Windows.ITts CreateEngine()
        {
            // Each call wraps a new native engine in a Tts, whose Dispose unloads it.
            return new Tts(Impl.CreateEngine());
        }
    }
}
