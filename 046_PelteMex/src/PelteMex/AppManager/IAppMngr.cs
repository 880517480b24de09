using System;
using System.Collections.Generic;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.AtlasCore.NetStandard.Hardware;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Interfaces;
using PelteMex.Themes;
using ProjectSys;

namespace PelteMex.AppManager
{
    /// <summary>
    /// The app as the engine sees it: its UI, settings, script engine, prediction, sound, themes,
    /// hot keys and host details. Speech and sound calls go on to the sound manager.
    /// </summary>
    public interface IAppMngr
    {
        IAppManagerUI AppUI { get; }
        ISettingsCache SettingsCache { get; }
        AseAtom.AseAtomEngine ScriptEngine { get; }
        Predictor Predictor { get; }
        ISoundManager SoundManager { get; }
        IHardwareInformationService HardwareInformationService { get; }
        IPerfEventMngr PerfEventMngr { get; }

        ITheme DefaultTheme { get; }
        Dictionary<Guid, ITheme> Themes { get; }

        /// <summary>
        /// Never null: an unknown id gives DefaultTheme.
        /// </summary>
        ITheme GetTheme(Guid themeID);

        ProductType HostProduct { get; }
        ProductType Product { get; }
        string BasePath { get; }
        bool IsDebuggerAttached { get; }
        string MediaHostServiceURL { get; }
        float DPI { get; }
        string CorrelationId { get; set; }
        string ProjectDisplayName { get; set; }

        void SpeakAudioCue(string text);
        void SpeakText(MpsMediaCacheManager mngr, string text);
        void SpeakText(MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback);
        bool PlaySound(MpsMediaCacheManager mngr, string soundId);
        bool PlaySound(MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback);
        void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots);
        void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback);

        HotKeyList HotKeyList { get; }
        bool RemoveHotKey(HotKey hotKey);
        HotKey FindHotKey(SysButton btn);

        /// <summary>
        /// False, with hotKey holding the existing binding, when the keys are taken and overwrite
        /// is false.
        /// </summary>
        bool SetHotKey(Keys keyCode, Keys modifiers, SysButton sysBtn, bool overwrite, out HotKey hotKey);

        T GetSystemDialog<T>(MainWindow mainWindow) where T : IAtomSystemDialog;
    }
}
