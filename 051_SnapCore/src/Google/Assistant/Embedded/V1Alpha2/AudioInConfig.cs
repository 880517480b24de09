#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// Settings for the audio the client sends up. Proto3 rules apply to every field: a value equal
  /// to its default (Unspecified, 0) is never written. After a round trip, "unset" and "default"
  /// cannot be told apart.
  /// </summary>
  public sealed class AudioInConfig : pb::IMessage<AudioInConfig> {
    private static readonly pb::MessageParser<AudioInConfig> _parser = new pb::MessageParser<AudioInConfig>(() => new AudioInConfig());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public AudioInConfig() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public AudioInConfig(AudioInConfig other) : this() {
      encoding_ = other.encoding_;
      sampleRateHertz_ = other.sampleRateHertz_;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<AudioInConfig> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 4 is this message's position in the file descriptor's message list. It must match
      // the declaration order in the schema, or reflection and JSON output will describe the wrong
      // type.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[4]; }
    }

    /// <summary>Field number for the "encoding" field.</summary>
    public const int EncodingFieldNumber = 1;
    private global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig.Types.Encoding encoding_ = 0;
    /// <summary>
    /// *Required* Encoding of audio data sent in all `audio_in` messages.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig.Types.Encoding Encoding {
      get { return encoding_; }
      set {
        encoding_ = value;
      }
    }

    /// <summary>Field number for the "sample_rate_hertz" field.</summary>
    public const int SampleRateHertzFieldNumber = 2;
    private int sampleRateHertz_;
    /// <summary>
    /// *Required* Sample rate (in Hertz) of the audio data sent in all
    /// `audio_in` messages. Valid values are: 16000-24000 for Linear16
    /// and FLAC.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int SampleRateHertz {
      get { return sampleRateHertz_; }
      set {
        // No range check is done here. Any int is stored and sent as it is.
        sampleRateHertz_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public AudioInConfig Clone() {
      return new AudioInConfig(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as AudioInConfig);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(AudioInConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Encoding != other.Encoding) return false;
      if (SampleRateHertz != other.SampleRateHertz) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Fields at their default are left out of the hash, just as WriteTo leaves them out. Two
      // messages that compare equal therefore always hash alike.
      if (Encoding != global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig.Types.Encoding.Unspecified) hash ^= Encoding.GetHashCode();
      if (SampleRateHertz != 0) hash ^= SampleRateHertz.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      if (Encoding != global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig.Types.Encoding.Unspecified) {
        // Tag 8 is field 1 with wire type 0 (varint): (1 << 3) | 0.
        output.WriteRawTag(8);
        output.WriteEnum((int) Encoding);
      }
      if (SampleRateHertz != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(SampleRateHertz);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (Encoding != global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig.Types.Encoding.Unspecified) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Encoding);
      }
      if (SampleRateHertz != 0) {
        // One tag byte is enough because the field number is below 16. Example: 16000 needs a
        // 2-byte varint, so it costs 3 bytes. 24000 is at least 16384, so it needs 3 varint bytes
        // and costs 4.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SampleRateHertz);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(AudioInConfig other) {
      if (other == null) {
        return;
      }
      // Only non-default values overwrite the current ones, so a merge can never reset a field
      // back to Unspecified or 0.
      if (other.Encoding != global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig.Types.Encoding.Unspecified) {
        Encoding = other.Encoding;
      }
      if (other.SampleRateHertz != 0) {
        SampleRateHertz = other.SampleRateHertz;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unknown fields are skipped and not kept, so writing the message out again drops
            // them.
            input.SkipLastField();
            break;
          case 8: {
            // The raw number is cast without a check. An enum value not listed below is kept as
            // that number, not rejected.
            encoding_ = (global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig.Types.Encoding) input.ReadEnum();
            break;
          }
          case 16: {
            // If the field appears more than once in the stream, the last value wins.
            SampleRateHertz = input.ReadInt32();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the AudioInConfig message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static class Types {
      /// <summary>
      /// Audio encoding of the data sent in the audio message.
      /// All encodings support only 1 channel (mono) audio. Only
      /// `FLAC` includes a header that describes the bytes of audio
      /// that follow the header. The other encodings are raw
      /// audio bytes with no header.
      /// 
      /// For best results, the audio source should be captured and transmitted using
      /// a lossless encoding (`FLAC` or `LINEAR16`). Recognition accuracy may be
      /// reduced if lossy codecs (such as AMR, AMR_WB and MULAW) are used to capture
      /// or transmit the audio, particularly if background noise is present.
      /// </summary>
      public enum Encoding {
        [pbr::OriginalName("ENCODING_UNSPECIFIED")] Unspecified = 0,
        [pbr::OriginalName("LINEAR16")] Linear16 = 1,
        [pbr::OriginalName("FLAC")] Flac = 2,
      }

    }
    #endregion

  }
}

#endregion Designer generated code
