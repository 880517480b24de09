/*
 * Holds two strings, one naming the device instance and one naming the device model, and reads and
 * writes them in protobuf wire format. Both strings start empty and their setters reject null, so
 * every method below can test Length without a null check. WriteTo and CalculateSize leave out
 * empty strings with the same tests, so the computed size matches the bytes written. The stream
 * MergeFrom overwrites fields tag by tag and skips unknown ones.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Google.Assistant.Embedded.V1Alpha2 {

  public sealed class DeviceConfig : pb::IMessage<DeviceConfig> {
    /// <summary>
    /// Shared parser whose factory makes a new empty message for each parse, which
    /// MergeFrom(CodedInputStream) then fills.
    /// </summary>
    private static readonly pb::MessageParser<DeviceConfig> _parser = new pb::MessageParser<DeviceConfig>(() => new DeviceConfig());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DeviceConfig() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DeviceConfig(DeviceConfig other) : this() {
      // Strings are immutable, so copying the references is enough for Clone to return an
      // independent message.
      deviceId_ = other.deviceId_;
      deviceModelId_ = other.deviceModelId_;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<DeviceConfig> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 8 must match this message's position among the message types of the
      // EmbeddedAssistantReflection descriptor; a wrong index would tie reflection and ToString to
      // another message.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[8]; }
    }

    /// <summary>Field number for the "device_id" field.</summary>
    public const int DeviceIdFieldNumber = 1;
    private string deviceId_ = "";
    /// <summary>
    /// Identifies the instance of the client library that is issuing the query,
    /// when multiple that share the same device_model_id instances exist.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string DeviceId {
      get { return deviceId_; }
      set {
        // Null throws ArgumentNullException, so the empty string stays the only unset state.
        deviceId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "device_model_id" field.</summary>
    public const int DeviceModelIdFieldNumber = 3;
    /// <summary>
    /// This is field number 3, not 2; the wire tag 26 used below is (3 &lt;&lt; 3) | 2.
    /// </summary>
    private string deviceModelId_ = "";
    /// <summary>
    /// Unique identifier for the device model this query originated from.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string DeviceModelId {
      get { return deviceModelId_; }
      set {
        deviceModelId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DeviceConfig Clone() {
      return new DeviceConfig(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as DeviceConfig);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(DeviceConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String inequality compares text, so two separate instances with the same values are equal.
      if (DeviceId != other.DeviceId) return false;
      if (DeviceModelId != other.DeviceModelId) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Empty strings are skipped, so a message with both fields empty hashes to 1, as any two
      // such equal messages must.
      if (DeviceId.Length != 0) hash ^= DeviceId.GetHashCode();
      if (DeviceModelId.Length != 0) hash ^= DeviceModelId.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      if (DeviceId.Length != 0) {
        // Tag 10 is field 1 shifted left three bits with wire type 2 (length-delimited); the
        // string follows as a length varint and its UTF-8 bytes.
        output.WriteRawTag(10);
        output.WriteString(DeviceId);
      }
      if (DeviceModelId.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(DeviceModelId);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (DeviceId.Length != 0) {
        // The 1 is the one-byte tag; ComputeStringSize adds the length prefix and the UTF-8 byte
        // count, so DeviceId "abc" costs 1 + 1 + 3 = 5 bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DeviceId);
      }
      if (DeviceModelId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DeviceModelId);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(DeviceConfig other) {
      if (other == null) {
        return;
      }
      // Only non-empty strings overwrite, so a merge can never clear a field back to empty.
      if (other.DeviceId.Length != 0) {
        DeviceId = other.DeviceId;
      }
      if (other.DeviceModelId.Length != 0) {
        DeviceModelId = other.DeviceModelId;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at end of input, which ends the loop; if a tag repeats, the later value
      // overwrites the earlier one.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unknown fields are skipped and not stored, so writing this message again drops them.
            input.SkipLastField();
            break;
          case 10: {
            DeviceId = input.ReadString();
            break;
          }
          case 26: {
            DeviceModelId = input.ReadString();
            break;
          }
        }
      }
    }

  }
}

#endregion Designer generated code
