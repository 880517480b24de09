/*
 * Adapts IOptionsMonitor<ElevenLabsOptions> to IElevenLabsOptionsProvider. Value reads
 * CurrentValue on each access, so each speech request sees the latest options, and each monitor
 * change is raised again as OptionsChanged.
 */
using System;
using Microsoft.Extensions.Options;

namespace Briteza.Tts.ElevenLabs.Internal
{
  internal sealed class OptionsMonitorToProviderAdapter : IElevenLabsOptionsProvider, IDisposable
  {
    private readonly IOptionsMonitor<ElevenLabsOptions> _optionsMonitor;
    private readonly IDisposable _optionsMonitorSubscription;

    public OptionsMonitorToProviderAdapter(IOptionsMonitor<ElevenLabsOptions> optionsMonitor)
    {
      _optionsMonitor = optionsMonitor;
      _optionsMonitorSubscription = _optionsMonitor.OnChange(opts => OptionsChanged?.Invoke(this, opts));
    }

    public event EventHandler<ElevenLabsOptions> OptionsChanged;
    public ElevenLabsOptions Value => _optionsMonitor.CurrentValue;

    public void Dispose()
    {
      // Ends the OnChange subscription, so changes stop reaching OptionsChanged through this
      // instance.
      _optionsMonitorSubscription.Dispose();
    }
  }
}
