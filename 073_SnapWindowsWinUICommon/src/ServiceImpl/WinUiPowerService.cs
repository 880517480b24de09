using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

/// <summary>
/// Shuts down, restarts or suspends Windows once the delegate, when one is set, allows it.
/// </summary>
public class WinUiPowerService : IPowerService
{
    public IPowerUiDelegate Delegate { get; set; }

    public async Task RequestShutdown()
    {
        if (await CanDoOperation(PowerOperation.Shutdown))
            RunShutdownTool("/s /t 0");
    }

    public async Task RequestRestart()
    {
        if (await CanDoOperation(PowerOperation.Restart))
            RunShutdownTool("/r /t 0");
    }

    public async Task RequestSleep()
    {
        if (await CanDoOperation(PowerOperation.Sleep))
            SetSuspendState(false, false, false);
    }

    private Task<bool> CanDoOperation(PowerOperation operation)
    {
        return Delegate?.CanDoOperation(operation) ?? Task.FromResult(true);
    }

    private static void RunShutdownTool(string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo("shutdown.exe", arguments)
        {
            CreateNoWindow = true,
            UseShellExecute = false,
        });
    }

    /// <summary>
    /// Sleep rather than hibernate, with wake events left enabled.
    /// </summary>
    [DllImport("powrprof.dll", SetLastError = true)]
    private static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);
}
