/*
 * Holds one protobuf message carrying a single string field, device_request_json, and implements
 * Google.Protobuf's IMessage contract for it. The parser and MergeFrom read the string from the
 * wire form as UTF-8 and WriteTo writes it back, while CalculateSize gives the exact byte count
 * WriteTo will produce. An empty string counts as unset: it is not written, not merged and leaves
 * the hash at 1.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// The response returned to the device when the user triggered a device action. Written for this build from embedded_assistant.proto's descriptor in StubFile.cs.
  /// </summary>
  public sealed class DeviceAction : pb::IMessage<DeviceAction> {
    private static readonly pb::MessageParser<DeviceAction> _parser = new pb::MessageParser<DeviceAction>(() => new DeviceAction());

    public DeviceAction() {
    }

    public DeviceAction(DeviceAction other) : this() {
      // Strings are immutable, so copying the reference is enough for Clone.
      deviceRequestJson_ = other.deviceRequestJson_;
    }

    public static pb::MessageParser<DeviceAction> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Finds this message by its position in the file descriptor's message list, so that list's
      // order matters.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[11]; }
    }

    /// <summary>Field number for the "device_request_json" field.</summary>
    public const int DeviceRequestJsonFieldNumber = 1;
    private string deviceRequestJson_ = "";
    public string DeviceRequestJson {
      get { return deviceRequestJson_; }
      set {
        // Null throws ArgumentNullException; the empty string is the unset value.
        deviceRequestJson_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public DeviceAction Clone() {
      return new DeviceAction(this);
    }

    public override bool Equals(object other) {
      return Equals(other as DeviceAction);
    }

    public bool Equals(DeviceAction other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Uses ordinal string equality, so JSON that differs only in whitespace or key order counts
      // as different.
      if (DeviceRequestJson != other.DeviceRequestJson) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      if (DeviceRequestJson.Length != 0) hash ^= DeviceRequestJson.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      if (DeviceRequestJson.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(DeviceRequestJson);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (DeviceRequestJson.Length != 0) {
        // Tag byte plus a varint length prefix plus the UTF-8 bytes: for "{}" that is 1 + 1 + 2 =
        // 4.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DeviceRequestJson);
      }
      return size;
    }

    public void MergeFrom(DeviceAction other) {
      if (other == null) {
        return;
      }
      if (other.DeviceRequestJson.Length != 0) {
        DeviceRequestJson = other.DeviceRequestJson;
      }
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 10: {
            // A later occurrence of field 1 replaces any earlier value, so the last one on the
            // wire wins.
            DeviceRequestJson = input.ReadString();
            break;
          }
        }
      }
    }
  }
}

#endregion Designer generated code
