/*
 * Launches the adapter server executable, found next to the running application, as a hidden child
 * process and keeps its Process handle. IsRunning checks that handle, so Start returns early while
 * the server is alive and relaunches once it has exited. A failed launch is logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Snap.Windows.Adapter.Client.Impl
{
    internal sealed class AdapterServerController : IServerController
    {
        private readonly IAdapterServiceClientLogger _logger;
        private Process _serverProcess;

        public AdapterServerController(IAdapterServiceClientLogger logger)
        {
            _logger = logger;
        }

        public bool IsRunning => _serverProcess != null && !_serverProcess.HasExited;

        public void Start()
        {
            if (IsRunning)
                return;

            try
            {
                var serverPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Snap.Windows.Adapter.Server.exe");

                var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = serverPath,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    }
                };

                process.Start();
                _serverProcess = process;
                _logger?.Info($"Started adapter server process with PID {_serverProcess.Id}");
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "Failed to start adapter server process");
            }
        }
    }
}
