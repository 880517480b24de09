/*
 * Exception that carries a device identifier beside its message and that Json.NET can rebuild
 * through the marked constructor.
 */
using System;
using Newtonsoft.Json;

namespace Snap.Core.ProductManagement
{
[JsonObject]
public class DeviceNotAttachedException : Exception
{
    [JsonConstructor]
    public DeviceNotAttachedException(string deviceId, string message) : base(message)
    {
        DeviceId = deviceId;
    }
    public string DeviceId { get; }
}
}
