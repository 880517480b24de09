/*
 * Sets a handler's InnerHandler and returns the same handler, still typed as its own class, so a
 * handler chain can be built in one expression.
 */
using System.Net.Http;
namespace Briteza.Tts.ElevenLabs.Internal.Extensions
{
  internal static class DelegatingHandlerExtensions
  {
    public static THandler WithInnerHandler<THandler, TInner>(
      this THandler handler, TInner innerHandler)
      where THandler : DelegatingHandler
      where TInner : HttpMessageHandler
    {
      handler.InnerHandler = innerHandler;
      return handler;
    }
  }
}
