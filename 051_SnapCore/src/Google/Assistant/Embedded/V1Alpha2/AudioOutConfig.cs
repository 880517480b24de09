#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// Settings for the audio the service sends back. As with the input config, fields at their
  /// default are never written, so 0 and "not set" look the same on the wire.
  /// </summary>
  public sealed class AudioOutConfig : pb::IMessage<AudioOutConfig> {
    private static readonly pb::MessageParser<AudioOutConfig> _parser = new pb::MessageParser<AudioOutConfig>(() => new AudioOutConfig());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public AudioOutConfig() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public AudioOutConfig(AudioOutConfig other) : this() {
      encoding_ = other.encoding_;
      sampleRateHertz_ = other.sampleRateHertz_;
      volumePercentage_ = other.volumePercentage_;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<AudioOutConfig> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 5 must match this message's declaration order in the schema.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[5]; }
    }

    /// <summary>Field number for the "encoding" field.</summary>
    public const int EncodingFieldNumber = 1;
    private global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig.Types.Encoding encoding_ = 0;
    /// <summary>
    /// *Required* The encoding of the audio output.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig.Types.Encoding Encoding {
      get { return encoding_; }
      set {
        encoding_ = value;
      }
    }

    /// <summary>Field number for the "sample_rate_hertz" field.</summary>
    public const int SampleRateHertzFieldNumber = 2;
    private int sampleRateHertz_;
    /// <summary>
    /// *Required* Sample rate in Hertz of the audio output. Valid values are:
    /// 16000-24000 for Linear16, FLAC and MP3
    /// 8000-24000 for OPUS_IN_OGG
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int SampleRateHertz {
      get { return sampleRateHertz_; }
      set {
        sampleRateHertz_ = value;
      }
    }

    /// <summary>Field number for the "volume_percentage" field.</summary>
    public const int VolumePercentageFieldNumber = 3;
    private int volumePercentage_;
    /// <summary>
    /// Current volume setting of the device (0-100%) at start of response.
    /// Applies to all encodings, and output types.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int VolumePercentage {
      get { return volumePercentage_; }
      set {
        // Any int is stored. The 0-100 range is not enforced here. A volume of 0 is never sent,
        // because 0 is the default and gets left out.
        volumePercentage_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public AudioOutConfig Clone() {
      return new AudioOutConfig(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as AudioOutConfig);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(AudioOutConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Encoding != other.Encoding) return false;
      if (SampleRateHertz != other.SampleRateHertz) return false;
      if (VolumePercentage != other.VolumePercentage) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Default fields are skipped so that the hash agrees with Equals and with what is written.
      if (Encoding != global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig.Types.Encoding.Unspecified) hash ^= Encoding.GetHashCode();
      if (SampleRateHertz != 0) hash ^= SampleRateHertz.GetHashCode();
      if (VolumePercentage != 0) hash ^= VolumePercentage.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      if (Encoding != global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig.Types.Encoding.Unspecified) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Encoding);
      }
      if (SampleRateHertz != 0) {
        output.WriteRawTag(16);
        output.WriteInt32(SampleRateHertz);
      }
      if (VolumePercentage != 0) {
        // Tag 24 is field 3, varint: (3 << 3) | 0.
        output.WriteRawTag(24);
        output.WriteInt32(VolumePercentage);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (Encoding != global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig.Types.Encoding.Unspecified) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Encoding);
      }
      if (SampleRateHertz != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(SampleRateHertz);
      }
      if (VolumePercentage != 0) {
        // Example: a volume of 100 costs 1 tag byte plus 1 varint byte, 2 in all. A negative int32
        // is sign-extended to a 10-byte varint, 11 in all.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(VolumePercentage);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(AudioOutConfig other) {
      if (other == null) {
        return;
      }
      if (other.Encoding != global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig.Types.Encoding.Unspecified) {
        Encoding = other.Encoding;
      }
      if (other.SampleRateHertz != 0) {
        SampleRateHertz = other.SampleRateHertz;
      }
      if (other.VolumePercentage != 0) {
        // Merging a source whose volume is 0 leaves the current volume unchanged.
        VolumePercentage = other.VolumePercentage;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 8: {
            // An unlisted encoding number is kept as a bare cast value and not rejected.
            encoding_ = (global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig.Types.Encoding) input.ReadEnum();
            break;
          }
          case 16: {
            SampleRateHertz = input.ReadInt32();
            break;
          }
          case 24: {
            // If field 3 repeats in the stream, the last value wins.
            VolumePercentage = input.ReadInt32();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the AudioOutConfig message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static class Types {
      /// <summary>
      /// Audio encoding of the data returned in the audio message.
      /// All encodings are raw audio bytes with no header, except as indicated below.
      /// </summary>
      public enum Encoding {
        [pbr::OriginalName("ENCODING_UNSPECIFIED")] Unspecified = 0,
        [pbr::OriginalName("LINEAR16")] Linear16 = 1,
        [pbr::OriginalName("MP3")] Mp3 = 2,
        /// <summary>
        ///  Opus-encoded audio wrapped in an ogg container. The result will be a
        /// file which can be played natively on Android and in some browsers (such
        /// as Chrome). The quality of the encoding is considerably higher than MP3
        /// while using approximately the same bitrate.
        /// </summary>
        [pbr::OriginalName("OPUS_IN_OGG")] OpusInOgg = 3,
      }

    }
    #endregion

  }
}

#endregion Designer generated code
