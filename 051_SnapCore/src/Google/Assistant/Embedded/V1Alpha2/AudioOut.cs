/*
 * Holds one protobuf message with a single bytes field, audio_data, and implements
 * Google.Protobuf's IMessage contract for it. The static parser builds empty instances and fills
 * them through MergeFrom(CodedInputStream). WriteTo and CalculateSize must agree on which fields
 * are emitted; both skip an empty field, so a default message encodes to zero bytes. Equals,
 * GetHashCode and both merge methods treat an empty ByteString as the unset value.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// The audio containing the Assistant's response to the query. Written for this build from embedded_assistant.proto's descriptor in StubFile.cs.
  /// </summary>
  public sealed class AudioOut : pb::IMessage<AudioOut> {
    private static readonly pb::MessageParser<AudioOut> _parser = new pb::MessageParser<AudioOut>(() => new AudioOut());

    public AudioOut() {
    }

    public AudioOut(AudioOut other) : this() {
      // ByteString is immutable, so sharing the reference still gives an independent clone.
      audioData_ = other.audioData_;
    }

    public static pb::MessageParser<AudioOut> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Picks this message by its position in the file descriptor's message list, so the index
      // must follow the declaration order there.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[9]; }
    }

    /// <summary>Field number for the "audio_data" field.</summary>
    public const int AudioDataFieldNumber = 1;
    private pb::ByteString audioData_ = pb::ByteString.Empty;
    public pb::ByteString AudioData {
      get { return audioData_; }
      set {
        // Null throws ArgumentNullException; assign ByteString.Empty to clear the field.
        audioData_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public AudioOut Clone() {
      return new AudioOut(this);
    }

    public override bool Equals(object other) {
      return Equals(other as AudioOut);
    }

    public bool Equals(AudioOut other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (AudioData != other.AudioData) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      if (AudioData.Length != 0) hash ^= AudioData.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      if (AudioData.Length != 0) {
        // Tag 10 is field 1 with wire type 2, length-delimited: (1 << 3) | 2.
        output.WriteRawTag(10);
        output.WriteBytes(AudioData);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (AudioData.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(AudioData);
      }
      return size;
    }

    public void MergeFrom(AudioOut other) {
      if (other == null) {
        return;
      }
      // An empty source field never overwrites, so merging cannot clear audio already held.
      if (other.AudioData.Length != 0) {
        AudioData = other.AudioData;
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
            AudioData = input.ReadBytes();
            break;
          }
        }
      }
    }
  }
}

#endregion Designer generated code
