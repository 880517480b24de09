/*
 * Holds one protobuf message with four fields, a display string, an opaque conversation-state byte
 * string, a microphone mode enum and a 32-bit volume percentage, and implements Google.Protobuf's
 * IMessage contract for them. Each field's default (empty, Unspecified or 0) is treated as unset:
 * WriteTo and CalculateSize skip it, MergeFrom(DialogStateOut) does not copy it and GetHashCode
 * leaves it out. WriteTo and CalculateSize must test the same conditions so the predicted size
 * matches the bytes written. The nested Types class holds the enum whose numbers travel on the
 * wire.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// The dialog state resulting from the user's query. Written for this build from embedded_assistant.proto's descriptor in StubFile.cs.
  /// </summary>
  public sealed class DialogStateOut : pb::IMessage<DialogStateOut> {
    private static readonly pb::MessageParser<DialogStateOut> _parser = new pb::MessageParser<DialogStateOut>(() => new DialogStateOut());

    public DialogStateOut() {
    }

    public DialogStateOut(DialogStateOut other) : this() {
      supplementalDisplayText_ = other.supplementalDisplayText_;
      // ByteString is immutable, so the clone can share the same instance.
      conversationState_ = other.conversationState_;
      microphoneMode_ = other.microphoneMode_;
      volumePercentage_ = other.volumePercentage_;
    }

    public static pb::MessageParser<DialogStateOut> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      // Chosen by its position in the file descriptor's message list, so that order must not
      // shift.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[13]; }
    }

    /// <summary>Field number for the "supplemental_display_text" field.</summary>
    public const int SupplementalDisplayTextFieldNumber = 1;
    private string supplementalDisplayText_ = "";
    public string SupplementalDisplayText {
      get { return supplementalDisplayText_; }
      set {
        supplementalDisplayText_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "conversation_state" field.</summary>
    public const int ConversationStateFieldNumber = 2;
    private pb::ByteString conversationState_ = pb::ByteString.Empty;
    public pb::ByteString ConversationState {
      get { return conversationState_; }
      set {
        // Setting null throws; use ByteString.Empty to clear the state.
        conversationState_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "microphone_mode" field.</summary>
    public const int MicrophoneModeFieldNumber = 3;
    private global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut.Types.MicrophoneMode microphoneMode_ = 0;
    public global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut.Types.MicrophoneMode MicrophoneMode {
      get { return microphoneMode_; }
      set {
        // No range check: numbers without a declared enum member are stored as they are.
        microphoneMode_ = value;
      }
    }

    /// <summary>Field number for the "volume_percentage" field.</summary>
    public const int VolumePercentageFieldNumber = 4;
    private int volumePercentage_ = 0;
    public int VolumePercentage {
      get { return volumePercentage_; }
      set {
        // No range check is made; any int is stored and sent unchanged.
        volumePercentage_ = value;
      }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public DialogStateOut Clone() {
      return new DialogStateOut(this);
    }

    public override bool Equals(object other) {
      return Equals(other as DialogStateOut);
    }

    public bool Equals(DialogStateOut other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (SupplementalDisplayText != other.SupplementalDisplayText) return false;
      // ByteString equality compares contents, not references.
      if (ConversationState != other.ConversationState) return false;
      if (MicrophoneMode != other.MicrophoneMode) return false;
      if (VolumePercentage != other.VolumePercentage) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      if (SupplementalDisplayText.Length != 0) hash ^= SupplementalDisplayText.GetHashCode();
      if (ConversationState.Length != 0) hash ^= ConversationState.GetHashCode();
      // Only non-default fields are XORed into the start value of 1, so a default message hashes
      // to 1 and equal messages always hash alike.
      if (MicrophoneMode != global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut.Types.MicrophoneMode.Unspecified) hash ^= MicrophoneMode.GetHashCode();
      if (VolumePercentage != 0) hash ^= VolumePercentage.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      if (SupplementalDisplayText.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(SupplementalDisplayText);
      }
      if (ConversationState.Length != 0) {
        // Tag 18 is (2 << 3) | 2: field 2 with length-delimited wire type.
        output.WriteRawTag(18);
        output.WriteBytes(ConversationState);
      }
      if (MicrophoneMode != global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut.Types.MicrophoneMode.Unspecified) {
        // Tags 24 and 32 are fields 3 and 4 with varint wire type: (3 << 3) | 0 and (4 << 3) | 0.
        output.WriteRawTag(24);
        output.WriteEnum((int) MicrophoneMode);
      }
      if (VolumePercentage != 0) {
        output.WriteRawTag(32);
        output.WriteInt32(VolumePercentage);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (SupplementalDisplayText.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SupplementalDisplayText);
      }
      if (ConversationState.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(ConversationState);
      }
      if (MicrophoneMode != global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut.Types.MicrophoneMode.Unspecified) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) MicrophoneMode);
      }
      if (VolumePercentage != 0) {
        // A varint takes one byte per 7 bits, so a volume of 50 costs 1 + 1 = 2 bytes, while a
        // negative value is sign-extended to 64 bits and costs 1 + 10 = 11.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(VolumePercentage);
      }
      return size;
    }

    public void MergeFrom(DialogStateOut other) {
      if (other == null) {
        return;
      }
      if (other.SupplementalDisplayText.Length != 0) {
        SupplementalDisplayText = other.SupplementalDisplayText;
      }
      // Only non-default source fields overwrite, so a merge can set a field but never reset it to
      // its default.
      if (other.ConversationState.Length != 0) {
        ConversationState = other.ConversationState;
      }
      if (other.MicrophoneMode != global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut.Types.MicrophoneMode.Unspecified) {
        MicrophoneMode = other.MicrophoneMode;
      }
      if (other.VolumePercentage != 0) {
        VolumePercentage = other.VolumePercentage;
      }
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unknown tags, including a known field number sent with another wire type, are
            // skipped and discarded.
            input.SkipLastField();
            break;
          case 10: {
            SupplementalDisplayText = input.ReadString();
            break;
          }
          case 18: {
            ConversationState = input.ReadBytes();
            break;
          }
          case 24: {
            // ReadEnum returns the raw number and the cast keeps values with no named member, so
            // WriteTo sends them back unchanged.
            MicrophoneMode = (global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut.Types.MicrophoneMode) input.ReadEnum();
            break;
          }
          case 32: {
            VolumePercentage = input.ReadInt32();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the DialogStateOut message type.</summary>
    public static class Types {
      /// <summary>
      /// Possible states of the microphone after a response completes.
      /// </summary>
      public enum MicrophoneMode {
        /// <summary>
        /// Zero is the default, so Unspecified is never written and is what a reader sees when the
        /// field is absent.
        /// </summary>
        [pbr::OriginalName("MICROPHONE_MODE_UNSPECIFIED")] Unspecified = 0,
        [pbr::OriginalName("CLOSE_MICROPHONE")] CloseMicrophone = 1,
        [pbr::OriginalName("DIALOG_FOLLOW_ON")] DialogFollowOn = 2,
      }

    }
    #endregion

  }
}

#endregion Designer generated code
