namespace Snap.Core.Common {
  using System;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Timers;
  using Microsoft.Extensions.Logging;
  using Snap.Core.Ioc;
  using Snap.Core.LanguageModel.Impl;
  using Snap.Core.Services;
  using Snap.Core.Services.Impl;
  using Snap.Core.Utilities;

  /// <summary>
  /// Updates symbols sets if updated frequently.
  /// </summary>
  public class SymbolSetAutoUpdater : IDisposable {
    /// <summary>
    /// Default amount of time to wait between updates.
    /// </summary>
    private static readonly TimeSpan DefaultUpdateInterval = new TimeSpan(1, 0, 0, 0);

    /// <summary>
    /// The logger to log messages to.
    /// </summary>
    private readonly ILogger _logger;

    /// <summary>
    /// The <see cref="QuadaDorApi"/> instance used to get the downloadable symbol sets.
    /// </summary>
    private readonly QuadaDorApi _quadaDorApi;

    /// <summary>
    /// <see cref="ISymbolService"/> used to access installed symbol libraries.
    /// </summary>
    private readonly ISymbolService _symbolService;

    /// <summary>
    /// How often to update.
    /// </summary>
    private TimeSpan _updateInterval;

    /// <summary>
    /// Timer to control update frequency.
    /// </summary>
    private Timer _updateTimer;

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SymbolSetAutoUpdater"/> class.
    /// </summary>
    /// <remarks>This constructor will use the default update frequency.</remarks>
    /// <param name="quadaDorApi">The <see cref="QuadaDorApi"/> instance to use.</param>
    /// <param name="symbolService">The <see cref="ISymbolService"/> used to retrieve installed symbol set data.</param>
    public SymbolSetAutoUpdater(QuadaDorApi quadaDorApi, ISymbolService symbolService) : this(quadaDorApi, symbolService, DefaultUpdateInterval) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SymbolSetAutoUpdater"/> class.
    /// </summary>
    /// <param name="quadaDorApi">The <see cref="QuadaDorApi"/> instance to use.</param>
    /// <param name="symbolService">The <see cref="ISymbolService"/> used to retrieve installed symbol set data.</param>
    /// <param name="updateInterval">Frequency in which to update symbol sets.</param>
    public SymbolSetAutoUpdater(QuadaDorApi quadaDorApi, ISymbolService symbolService, TimeSpan updateInterval) {
      _logger = CoreIoc.Provider.Resolve<ILogger<SymbolSetAutoUpdater>>();
      _quadaDorApi = quadaDorApi;
      _symbolService = symbolService;

      // The first update starts before the timer exists, so a check happens at construction rather
      // than a full interval later. The task is not awaited, so the constructor returns at once.
      UpdateAllInstalledSymbolSetsAsync().FireAndForget(_logger); // start an update immediately
      // Setting the property creates and starts the timer; the default interval is one day.
      UpdateInterval = updateInterval; // starts the auto update
    }

    #endregion

    #region IDisposable

    /// <inheritdoc/>
    public void Dispose() {
      // Stops future ticks only; an update already running keeps going.
      _updateTimer?.Dispose();
      _updateTimer = null;
    }

    #endregion

    /// <summary>
    /// Gets or sets the update interval for auto-updating symbol sets.
    /// </summary>
    public TimeSpan UpdateInterval {
      get => _updateInterval;
      set {
        // Every set replaces the timer and restarts the countdown. System.Timers.Timer needs an
        // interval above zero and at most int.MaxValue milliseconds, about 24.8 days, or it
        // throws.
        _updateTimer?.Stop();

        _updateInterval = value;

        _updateTimer = new Timer(value.TotalMilliseconds);
        // AutoReset defaults to true, so Elapsed repeats each interval and is raised on a thread
        // pool thread.
        _updateTimer.Elapsed += OnUpdateTimerElapsed;
        _updateTimer.Start();
      }
    }

    /// <summary>
    /// Gets the available updates and installs them if there are installed symbol sets.
    /// </summary>
    /// <returns>The <see cref="Task"/> the operations is running on.</returns>
    public async Task UpdateAllInstalledSymbolSetsAsync() {
      // Grab the latest symbol list.
      var operationResult = await QuadaDor.TryOperation(() => _quadaDorApi.GetSymbolSetsAsync());

      // A failed request skips this run without installing anything; the next tick tries again.
      if (operationResult.Success) {
        // compare to installed versions
        var downloadableSymbolSets = operationResult.Value;
        foreach (var installedSymbolSet in _symbolService.LibrariesInstalled()) {
          // Matching is by Guid; installed libraries missing from the downloadable list are left
          // alone.
          var updatedSymbolSet = downloadableSymbolSets.FirstOrDefault(x => x.Guid.Equals(installedSymbolSet.Guid));
          // Only strictly newer versions install; equal or older ones are skipped.
          if (updatedSymbolSet != null && CompareVersions(updatedSymbolSet.Version, installedSymbolSet.Version) > 0) {
            // update
            SymbolSetHelper.DownloadAndInstallSymbolSet(updatedSymbolSet);
          }
        }
      }
    }

    /// <summary>
    /// Fires when the configured <see cref="UpdateInterval"/> elapses.
    /// </summary>
    /// <param name="sender">Object that raised the event.</param>
    /// <param name="e">Event arguments.</param>
    private void OnUpdateTimerElapsed(object sender, ElapsedEventArgs e) {
      UpdateAllInstalledSymbolSetsAsync().FireAndForget(_logger);
    }

    /// <summary>
    /// Compares two version strings.
    /// </summary>
    /// <remarks>This method uses the .NET <see cref="Version"/> class to compare if possible, otherwise it will
    /// fall back to a string comparison.</remarks>
    /// <param name="versionString1">The first version to compare.</param>
    /// <param name="versionString2">The version to compare against.</param>
    /// <returns>
    /// <para>A 32-bit signed integer that indicates the relative order of <paramref name="versionString1"/>
    /// compared to <paramref name="versionString2"/>, as shown in the following table:</para>
    /// <para>-----------------------------------------------</para>
    /// <para>Value: Meaning</para>
    /// <para>Less than zero: <paramref name="versionString1"/> is earlier than <paramref name="versionString2"/>.</para>
    /// <para>Zero: <paramref name="versionString1"/> is the same as <paramref name="versionString2"/>.</para>
    /// <para>Greater than zero: <paramref name="versionString1"/> is later than <paramref name="versionString2"/>.</para>
    /// </returns>
    private static int CompareVersions(string versionString1, string versionString2) {
      // Version.TryParse needs at least major.minor, so "2" against "10" falls back to string
      // order, where "2" sorts after "10". If either string fails to parse, both take the
      // culture-sensitive string path. "1.10" against "1.9" parses, and 1.10 is newer.
      if (!Version.TryParse(versionString1, out var version1) || !Version.TryParse(versionString2, out var version2)) {
        return string.Compare(versionString1, versionString2);
      }

      return version1.CompareTo(version2);
    }
  }
}
