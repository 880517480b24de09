/*
 * HTTP pipeline handler that times how long the inner handler takes to return each response. It
 * logs the method, address and elapsed milliseconds at trace level.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Briteza.Tts.ElevenLabs.Internal
{
  internal sealed class TimingHandler : DelegatingHandler
  {
    private readonly ILogger<TimingHandler> _logger;

    public TimingHandler(ILogger<TimingHandler> logger)
    {
      _logger = logger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      var sw = Stopwatch.StartNew();
      try
      {
        return await base.SendAsync(request, cancellationToken);
      }
      finally
      {
        // Runs in finally, so requests that fail or are canceled are logged with their elapsed
        // time too.
        sw.Stop();
        _logger.LogTrace(
          "HTTP {Method} {Url} responded in {Elapsed} ms",
          request.Method, request.RequestUri, sw.ElapsedMilliseconds);
      }
    }
  }
}
