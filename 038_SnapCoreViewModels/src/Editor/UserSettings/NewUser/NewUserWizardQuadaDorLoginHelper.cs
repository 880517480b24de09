/*
 * Holds the wizard's shared account login state, plus the HTTP provider, API client and
 * import/export service that are built on it. Every request made through HttpClientProvider reads
 * the access token from the current QuadaDorLoginToken at send time. SetLoginToken swaps tokens.
 * It cancels any running fetch and clears Tokens, then starts a new background fetch that attaches
 * this device and loads its product tokens. Dispose tears down that fetch first and then the
 * objects it uses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Fody;
using Snap.Core.Common;
using Snap.Core.Http;
using Snap.Core.Ioc;
using Snap.Core.ProductManagement;
using Snap.Core.Services;
using MvvmCross.Base;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using System.Collections.Generic;
using System.ComponentModel;
using Briteza.Device;
using Briteza.HardwareInfo;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

/// <summary>
/// The ConfigureAwait(false) weaving lets awaits resume on any thread, so Tokens is read and
/// written under _tokensLock.
/// </summary>
[ConfigureAwait(false)]
public class NewUserWizardQuadaDorLoginHelper : INotifyPropertyChanged, IDisposable
{
    private readonly string _appName;
    private readonly string _deviceName;
    private readonly string _deviceType;
    private readonly string _hardwareId;

    private readonly object _tokensLock = new object();

    private CancellationTokenSource _getTokensCts;
    /// <summary>
    /// Only fetches started by SetLoginToken are cached here. A fetch started with a caller's token
    /// is not cached.
    /// </summary>
    private Task<IReadOnlyList<ProductToken>> _getTokensTask;

    public NewUserWizardQuadaDorLoginHelper()
    {
        _appName = CoreIoc.Provider.Resolve<ISnapAppIdentitiesDelegate>().QuadaDorAppName;
        var device = CoreIoc.Provider.Resolve<IDevice>().GetInfo();
        var hardwareInfo = CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo();

        _hardwareId = hardwareInfo.HardwareIdentifier.Identifier;
        _deviceType = hardwareInfo.GetMyTdDeviceType();
        _deviceName = device.Name;

        // Gets GetUserToken instead of a fixed token, so requests use whatever QuadaDorLoginToken
        // holds when it is called.
        HttpClientProvider = SnapModel.FactoryHttpClientProvider(GetUserToken);
        QuadaDorApi = new QuadaDorApi(HttpClientProvider);
        PackageImportService = new PackageImportExportService(QuadaDorApi);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public QuadaDorLoginToken QuadaDorLoginToken { get; private set; }

    public bool IsLoggedIn => QuadaDorLoginToken?.IsLoggedIn ?? false;

    public bool LoggedInFromLoginPage { get; private set; }

    public IHttpClientProvider HttpClientProvider { get; private set; }

    public QuadaDorApi QuadaDorApi { get; private set; }

    public IPackageImportExportService PackageImportService { get; private set; }

    public string UserFirstName { get; private set; }

    public IReadOnlyList<ProductToken> Tokens { get; private set; }

    public void Dispose()
    {
        DestroyCurrentLoginObjects();

        PackageImportService?.DisposeIfDisposable();
        PackageImportService = null;

        QuadaDorApi?.Dispose();
        QuadaDorApi = null;

        HttpClientProvider?.Dispose();
        HttpClientProvider = null;

        GC.SuppressFinalize(this);
    }

    public void SetLoginToken(QuadaDorLoginToken token, bool isFromLoginPage)
    {
        // Re-setting an equal token returns early. That keeps the running fetch and the current
        // Tokens in place.
        if (Equals(QuadaDorLoginToken, token))
        {
            return;
        }

        DestroyCurrentLoginObjects();

        QuadaDorLoginToken = token;
        // Logout passes false, so this flag is reset whenever the token is cleared.
        LoggedInFromLoginPage = isFromLoginPage;

        // User just logged in, get attached device and product tokens
        if (QuadaDorLoginToken != null)
        {
            _getTokensCts = new CancellationTokenSource();
            // This runs without awaiting. GetAccountTokensAsync later hands out this same task.
            _getTokensTask = GetAccountTokensInternalAsync(_getTokensCts.Token);
        }
    }

    public Task<IReadOnlyList<ProductToken>> GetAccountTokensAsync(CancellationToken ct)
    {
        // Returns the cached fetch and ignores ct. Without a cached task, for example while logged
        // out, a new uncached fetch runs under ct.
        if (_getTokensTask != null)
        {
            return _getTokensTask;
        }

        return GetAccountTokensInternalAsync(ct);
    }

    public void Logout()
    {
        SetLoginToken(null, false);
    }

    /// <summary>
    /// Cancel is called before the lock. A fetch that has not yet taken the lock sees cancellation
    /// and returns null. A fetch that already stored Tokens has them cleared here. Either way, no
    /// result from a replaced login stays in Tokens.
    /// </summary>
    private void DestroyCurrentLoginObjects()
    {
        // If still running, stop getting tokens from BRITEZA
        _getTokensCts?.Cancel();
        _getTokensCts?.Dispose();
        _getTokensCts = null;
        _getTokensTask = null;

        lock (_tokensLock)
        {
            Tokens = null;
        }
    }
    private async Task<IReadOnlyList<ProductToken>> GetAccountTokensInternalAsync(CancellationToken ct)
    {
        // After Dispose the provider is null, so the fetch returns null instead of building a
        // server.
        if (HttpClientProvider == null)
        {
            return null;
        }

        var tokenServer = new QuadaDorProductTokenServer(HttpClientProvider);

        // The accessory service is optional. Without it, null is passed as the connected
        // accessories.
        CoreIoc.Provider.TryResolve<IHardwareAccessoryService>(out var hardwareAccessoryService);
        var connectedAccessories = hardwareAccessoryService?.ConnectedHardwareAccessories;

        // The attach result is ignored. A failed attach still goes on to request product tokens.
        await QuadaDor.TryOperation(() => tokenServer.AttachDeviceAsync(_appName, _hardwareId, "", _deviceType, _deviceName, connectedAccessories, ct));

        var getTokensResult = await QuadaDor.TryOperation(() => tokenServer.GetProductTokensAsync(_appName, _hardwareId, ct));
        lock (_tokensLock)
        {
            // Checked inside the lock so that the cancellation and the store cannot interleave
            // with DestroyCurrentLoginObjects.
            if (ct.IsCancellationRequested)
            {
                return null;
            }

            // A failed request leaves Tokens null rather than keeping an older list.
            Tokens = getTokensResult.Success ? getTokensResult.Value : null;

            return Tokens;
        }
    }

    private Task<string> GetUserToken(CancellationToken ct)
    {
        // Returns a null access token when there is no token or no login info yet.
        return Task.FromResult(QuadaDorLoginToken?.LatestLoginInfo?.AccessToken);
    }
}
