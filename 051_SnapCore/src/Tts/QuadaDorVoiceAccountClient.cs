/*
 * Lists downloadable voices from QuadaDorApi as VoiceAccountData, and installs a voice by
 * downloading its zip and passing it to the matching TTS engine. Both public GetVoicesAsync
 * overloads lead into a private one that takes a nullable flag. A null flag selects the API call
 * that has no release filter. Installation downloads to a temp folder, looks up the engine by the
 * voice's EngineId, runs that engine's install with a progress wrapper, and deletes the zip on
 * every return path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Services;
using Briteza.Tts;

namespace Snap.Core.Tts;

public class QuadaDorVoiceAccountClient : IVoiceAccountClient
{
    private readonly ILogger<QuadaDorVoiceAccountClient> _logger;
    private readonly IAppPaths _paths;
    private readonly IWebFileDownloadService _downloader;
    private readonly ITtsZipFileService _ttsZipFileService;
    private readonly ITtsMngr _ttsManager;
    private readonly QuadaDorApi _quadaDorApi;

    public string Identifier { get; } = "quadador-voices";

    public QuadaDorVoiceAccountClient(ILogger<QuadaDorVoiceAccountClient> logger, IAppPaths appPaths,
        IWebFileDownloadService downloader, ITtsZipFileService ttsZipFileService, ITtsMngr ttsMngr, QuadaDorApi quadaDorApi)
    {
        _logger = logger;
        _paths = appPaths;
        _downloader = downloader;
        _ttsZipFileService = ttsZipFileService;
        _ttsManager = ttsMngr;
        _quadaDorApi = quadaDorApi;
    }

    /// <summary>
    /// No sign-in happens here; any username and password report success.
    /// </summary>
    public Task<bool> LoginAsync(string username, string password)
    {
        return Task.FromResult(true);
    }

    public Task<IReadOnlyCollection<VoiceAccountData>> GetVoicesAsync(CancellationToken ct)
    {
        return GetVoicesAsync(null, ct);
    }

    public async Task<bool> InstallVoiceAsync(VoiceAccountData data, IOperationProgressCallback progressHandler)
    {
        // Downloads go into a fixed subfolder of the app temp directory. CreateDirectory does
        // nothing if the folder already exists.
        var tempFolder = Path.Combine(_paths.TempDir, "mytd-voices");
        Directory.CreateDirectory(tempFolder);
        var result = true;
        // The display name is used as the file name with invalid characters replaced. For example,
        // "A/B" becomes "A_B.zip".
        var dataPath = Path.Combine(tempFolder, ToFileName(data.DisplayName) + ".zip");
        // Only the first file's URL is downloaded, and First throws if Files is empty. The
        // download runs with CancellationToken.None and reports progress to the caller's handler.
        result &= await _downloader.DownloadFile(data.Files.First().Url.AbsoluteUri, dataPath,
            CancellationToken.None, true, progressHandler, _logger);
        if (!result)
        {
            File.Delete(dataPath);
            return false;
        }

        // If no engine matches EngineId, the zip is removed and the install returns false.
        var engine = _ttsManager.GetEngine(data.EngineId);
        result &= engine != null;
        if (!result)
        {
            File.Delete(dataPath);
            return false;
        }

        // The wrapper adapts the caller's progress handler to the callback type the engine's
        // install expects.
        var wrapper = new SnapTtsOperationProgressCallbackWrapper<bool>(progressHandler);
        // The engine signals success by returning voice info, so a null result makes the install
        // false. The zip is deleted afterwards in either case.
        result &= await engine.InstallVoiceAsync(dataPath, _ttsZipFileService, wrapper, CancellationToken.None) != null;
        File.Delete(dataPath);
        return result;
    }

    public Task<IReadOnlyCollection<VoiceAccountData>> GetVoicesAsync(bool includeNonReleasedVoices, CancellationToken ct)
    {
        return GetVoicesAsync((bool?)includeNonReleasedVoices, ct);
    }

    /// <summary>
    /// A null name gives an empty base name, so the file is just ".zip".
    /// </summary>
    private static string ToFileName(string? name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var chars = (name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray();
        return new string(chars);
    }

    private async Task<IReadOnlyCollection<VoiceAccountData>> GetVoicesAsync(bool? includeNonReleasedVoices, CancellationToken ct)
    {
        // A null flag calls the API overload without the release filter; otherwise the flag is
        // passed through. The call is wrapped in a result with Success and Value.
        var result = await QuadaDor.TryOperation(() => includeNonReleasedVoices == null ? _quadaDorApi.GetVoicesAsync(ct) : _quadaDorApi.GetVoicesAsync(includeNonReleasedVoices.Value, ct));
        // A failed call, a null list and an empty list all return an empty list instead of raising
        // an error.
        if (!result.Success || result.Value == null || result.Value.Count == 0)
        {
            return new List<VoiceAccountData>();
        }

        static DownloadableFile ToDownloadableFile(string url)
        {
            // new Uri throws on a malformed URL, which ends the whole listing call.
            return new DownloadableFile(new Uri(url), "");
        }

        // Each metadata entry maps to one VoiceAccountData tagged with this client's Identifier.
        // Age and gender become strings, Expiry stays empty, and the voice binary is the only
        // download file.
        return result.Value.Select(metadata => new VoiceAccountData
        {
            Identifier = Identifier,
            EngineId = metadata.EngineId,
            DisplayName = metadata.DisplayName,
            Age = metadata.Age.ToString(),
            Gender = metadata.Gender.ToString(),
            Locale = metadata.LanguageCode,
            VoiceVersion = metadata.VersionId,
            Expiry = "",
            Files = new[] { ToDownloadableFile(metadata.VoiceBinaryUrl) },
            Sample = ToDownloadableFile(metadata.PreviewBinaryUrl)
        }).ToList();
    }
}
