/*
 * Event kinds are serialized as their names, such as "Register", through the string enum
 * converter; the web client sends only Register and Refresh.
 */
using System;
using System.Text.Json.Serialization;

namespace Briteza.Shared.RoyaltyRegistry.Models.WebClient.Data
{
    /// <summary>
    ///     Event types enumerator.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    internal enum EventType
    {
        [Obsolete("Not used in this package.")]
        Download,
        Register,
        Refresh
    }
}
