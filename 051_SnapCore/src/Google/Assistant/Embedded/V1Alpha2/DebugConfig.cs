/*
 * Holds one protobuf message whose only field, return_debug_info, is a bool with field number 6,
 * and implements Google.Protobuf's IMessage contract for it. MergeFrom(CodedInputStream) reads the
 * wire form and WriteTo writes it, while CalculateSize predicts the byte count WriteTo will
 * produce. False is the default and is never written, so a default message encodes to zero bytes
 * and hashes to 1.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// Debugging parameters for the current request. Written for this build from embedded_assistant.proto's descriptor in StubFile.cs.
  /// </summary>
  public sealed class DebugConfig : pb::IMessage<DebugConfig> {
    private static readonly pb::MessageParser<DebugConfig> _parser = new pb::MessageParser<DebugConfig>(() => new DebugConfig());

    public DebugConfig() {
    }

    public DebugConfig(DebugConfig other) : this() {
      returnDebugInfo_ = other.returnDebugInfo_;
    }

    public static pb::MessageParser<DebugConfig> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Selects the message by its position in the file descriptor's message list, so it depends
      // on that list's order.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[14]; }
    }

    /// <summary>Field number for the "return_debug_info" field.</summary>
    public const int ReturnDebugInfoFieldNumber = 6;
    private bool returnDebugInfo_ = false;
    public bool ReturnDebugInfo {
      get { return returnDebugInfo_; }
      set {
        returnDebugInfo_ = value;
      }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public DebugConfig Clone() {
      return new DebugConfig(this);
    }

    public override bool Equals(object other) {
      return Equals(other as DebugConfig);
    }

    public bool Equals(DebugConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ReturnDebugInfo != other.ReturnDebugInfo) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      // Only a true value changes the hash, so every default message hashes to 1, matching Equals.
      if (ReturnDebugInfo != false) hash ^= ReturnDebugInfo.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      if (ReturnDebugInfo != false) {
        // Tag 48 is (6 << 3) | 0: field 6 with varint wire type.
        output.WriteRawTag(48);
        output.WriteBool(ReturnDebugInfo);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (ReturnDebugInfo != false) {
        // One tag byte plus one value byte, since true encodes as the varint 1.
        size += 1 + 1;
      }
      return size;
    }

    public void MergeFrom(DebugConfig other) {
      if (other == null) {
        return;
      }
      if (other.ReturnDebugInfo != false) {
        ReturnDebugInfo = other.ReturnDebugInfo;
      }
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unknown fields are skipped and not kept, so writing the message again drops them.
            input.SkipLastField();
            break;
          case 48: {
            ReturnDebugInfo = input.ReadBool();
            break;
          }
        }
      }
    }
  }
}

#endregion Designer generated code
