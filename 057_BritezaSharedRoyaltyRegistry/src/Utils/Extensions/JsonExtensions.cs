/*
 * Offers a ToJson extension that serializes any object with shared options. It returns null
 * instead of throwing when the value is null or serialization fails, and logs the failure as a
 * warning when a logger is given.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Briteza.Shared.Common.Logging;

namespace Briteza.Shared.RoyaltyRegistry.Utils.Extensions
{
    /// <summary>
    /// Extension methods for Json.
    /// </summary>
    internal static class JsonExtensions
    {
        private const string ClassId = "JsonExtensions";
        
        /// <summary>
        /// Enums are written as names; the case-insensitive flag affects only reading, so it does
        /// not change ToJson output.
        /// </summary>
        private static readonly JsonSerializerOptions DefaultJsonSerializerSettings = new()
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Serialize an object into Json.
        /// </summary>
        /// <param name="value">Object to be serialized.</param>
        /// <param name="logger">Logger</param>
        /// <returns>Serialized Json string.</returns>
        internal static string? ToJson(this object value, ILogger? logger = null)
        {
            if (value == null) return null;

            try
            {
                return JsonSerializer.Serialize(value, DefaultJsonSerializerSettings);
            }
            catch (Exception ex)
            {
                // The warning includes the value's ToString text and attaches the exception for
                // detail.
                logger?.WarnCallerData(
                    ClassId,
                    $"Error occurred during serialization to json. Value=[{value}].",
                    ex);

                return null;
            }
        }
    }
}
