using System.Collections.Generic;

namespace DranoRix.Windows
{
    /// <summary>
    /// Finds voices and creates engines. Static engine settings applied by one enumerator affect
    /// all later ones in the process.
    /// </summary>
    public interface ITtsEnumerator
    {
        /// <summary>
        /// Retrieves an indicator of whether the initialization was successful.
        /// </summary>
        bool IsOk { get; }

        /// <summary>
        /// Gets or sets the folders that are scanned to discover voices.
        /// </summary>
        IReadOnlyList<string> DataFolders { get; set; }

        /// <summary>
        /// Retrieves the collection of discovered voices.
        /// </summary>
        IReadOnlyList<string> Voices { get; }

        /// <summary>
        /// Sets the license used in the demonstration mode.
        /// </summary>
        /// <param name="userId">
        /// The identifier of the licensed user.
        /// </param>
        /// <param name="password">
        /// The password of the license.
        /// </param>
        /// <param name="key">
        /// The license key.
        /// </param>
        void SetLicense(uint userId, uint password, string key);

        /// <summary>
        /// Scans the specified data folders for voices.
        /// </summary>
        void Enumerate();
        
        /// <summary>
        /// Retrieves the properties of the voice at the specified index.
        /// </summary>
        /// <param name="index">
        /// The index of the voice to retrieve.
        /// </param>
        /// <returns>
        /// An object holding the parameters of the voice.
        /// </returns>
        VoiceInfo GetVoiceDetail(uint index);

        /// <summary>
        /// Retrieves the properties of the voice with the specified name.
        /// </summary>
        /// <param name="voice">
        /// The name of the voice to search.
        /// </param>
        /// <returns>
        /// An object holding the parameters of the voice.
        /// </returns>
        VoiceInfo GetVoiceDetail(string voice);

        /// <summary>
        /// Retrieves the version of the Welderia SDK.
        /// </summary>
        /// <returns>
        /// A string identifying the version of the SDK.
        /// </returns>
        string GetSdkVersion();

        /// <summary>
        /// Retrieves the version of the engine.
        /// </summary>
        string GetEngineVersion();

        /// <summary>
        /// Create a TTS engine.
        /// </summary>
        ITts CreateEngine();
    }
}
