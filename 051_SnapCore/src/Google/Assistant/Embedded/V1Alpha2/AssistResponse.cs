/*
 * Defines two protocol-buffers messages. AssistResponse holds an event-type enum, a repeated list
 * of speech recognition results and five optional nested sub-messages, one of which is the
 * DebugInfo declared here. DebugInfo wraps a single string. Both follow the same cycle: Parser
 * creates an empty instance that MergeFrom(CodedInputStream) fills tag by tag, WriteTo serializes
 * only fields that differ from their defaults, CalculateSize predicts that byte count, and
 * MergeFrom of another instance folds its set fields in.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Google.Assistant.Embedded.V1Alpha2 {

#region Messages
/// <summary>
/// The top-level message received by the client. A series of one or more of
/// these messages provide the recognized text of the user query and the
/// Google Assistant's response.
/// </summary>
public sealed class AssistResponse : pb::IMessage<AssistResponse>, global::System.IEquatable<AssistResponse>, pb::IDeepCloneable<AssistResponse> {
  /// <summary>
  /// Each parse starts from a fresh, empty instance that MergeFrom(CodedInputStream) fills.
  /// </summary>
  private static readonly pb::MessageParser<AssistResponse> _parser = new pb::MessageParser<AssistResponse>(() => new AssistResponse());
  /// <summary>
  /// Tag 18 is field 2 shifted left three bits plus wire type 2. RepeatedField uses this codec to
  /// write each element under its own tag, to size the elements and to read them back.
  /// </summary>
  private static readonly pb::FieldCodec<global::Google.Assistant.Embedded.V1Alpha2.SpeechRecognitionResult> _repeated_speechResults_codec
      = pb::FieldCodec.ForMessage(18, global::Google.Assistant.Embedded.V1Alpha2.SpeechRecognitionResult.Parser);

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<AssistResponse> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // Looks up the descriptor by position 1 in the reflection descriptor's message list.
    get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[1]; }
  }

  /// <summary>
  /// Readonly and exposed without a setter, so callers change its contents in place. No results are
  /// represented by an empty list, not by null.
  /// </summary>
  private readonly pbc::RepeatedField<global::Google.Assistant.Embedded.V1Alpha2.SpeechRecognitionResult> speechResults_ = new pbc::RepeatedField<global::Google.Assistant.Embedded.V1Alpha2.SpeechRecognitionResult>();
  private global::Google.Assistant.Embedded.V1Alpha2.AudioOut audioOut_;
  private global::Google.Assistant.Embedded.V1Alpha2.DebugInfo debugInfo_;
  private global::Google.Assistant.Embedded.V1Alpha2.DeviceAction deviceAction_;
  private global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut dialogStateOut_;
  /// <summary>
  /// Defaults to Unspecified (0), which counts as unset: WriteTo, CalculateSize, GetHashCode and
  /// MergeFrom(AssistResponse) all skip that value.
  /// </summary>
  private global::Google.Assistant.Embedded.V1Alpha2.AssistResponse.Types.EventType eventType_;
  private global::Google.Assistant.Embedded.V1Alpha2.ScreenOut screenOut_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public AssistResponse() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public AssistResponse(AssistResponse other) : this() {
    // The enum is copied by value, present sub-messages are cloned, and the speech list is
    // replaced by its own clone, so the two instances never share a list object.
    eventType_ = other.eventType_;
    AudioOut = other.audioOut_ != null ? other.AudioOut.Clone() : null;
    ScreenOut = other.screenOut_ != null ? other.ScreenOut.Clone() : null;
    DeviceAction = other.deviceAction_ != null ? other.DeviceAction.Clone() : null;
    speechResults_ = other.speechResults_.Clone();
    DialogStateOut = other.dialogStateOut_ != null ? other.DialogStateOut.Clone() : null;
    DebugInfo = other.debugInfo_ != null ? other.DebugInfo.Clone() : null;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public AssistResponse Clone() {
    return new AssistResponse(this);
  }

  /// <summary>
  /// Field number for the "event_type" field.
  /// </summary>
  public const int EventTypeFieldNumber = 1;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.AssistResponse.Types.EventType EventType {
    get { return eventType_; }
    set {
      eventType_ = value;
    }
  }

  /// <summary>
  /// Output-only. Audio response returned by the Assistant to be
  /// played back to the user.
  /// </summary>
  /// <summary>Field number for the "audio_out" field.</summary>
  public const int AudioOutFieldNumber = 3;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.AudioOut AudioOut {
    get { return audioOut_; }
    set {
      audioOut_ = value;
    }
  }

  /// <summary>
  /// Output-only. Screen response returned by the Assistant.
  /// </summary>
  /// <summary>Field number for the "screen_out" field.</summary>
  public const int ScreenOutFieldNumber = 4;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.ScreenOut ScreenOut {
    get { return screenOut_; }
    set {
      screenOut_ = value;
    }
  }

  /// <summary>
  /// Output-only. Device execution request returned from the Assistant.
  /// </summary>
  /// <summary>Field number for the "device_action" field.</summary>
  public const int DeviceActionFieldNumber = 6;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.DeviceAction DeviceAction {
    get { return deviceAction_; }
    set {
      deviceAction_ = value;
    }
  }

  /// <summary>
  /// Output-only. Speech recognition result based on what the user said.
  /// </summary>
  /// <summary>Field number for the "speech_results" field.</summary>
  public const int SpeechResultsFieldNumber = 2;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::Google.Assistant.Embedded.V1Alpha2.SpeechRecognitionResult> SpeechResults {
    get { return speechResults_; }
  }

  /// <summary>
  /// Output-only. Dialog state resulting from the user query.
  /// </summary>
  /// <summary>Field number for the "dialog_state_out" field.</summary>
  public const int DialogStateOutFieldNumber = 5;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut DialogStateOut {
    get { return dialogStateOut_; }
    set {
      dialogStateOut_ = value;
    }
  }

  /// <summary>
  /// DebugInfo from the Google Assistant
  /// </summary>
  /// <summary>Field number for the "debug_info" field.</summary>
  public const int DebugInfoFieldNumber = 8;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.DebugInfo DebugInfo {
    get { return debugInfo_; }
    set {
      debugInfo_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as AssistResponse);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(AssistResponse other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Fields are compared one by one. The speech results are compared as lists, so a different
    // count or order of equal elements makes the messages unequal.
    if (EventType != other.EventType) return false;
    if (!object.Equals(AudioOut, other.AudioOut)) return false;
    if (!object.Equals(ScreenOut, other.ScreenOut)) return false;
    if (!object.Equals(DeviceAction, other.DeviceAction)) return false;
    if(!speechResults_.Equals(other.speechResults_)) return false;
    if (!object.Equals(DialogStateOut, other.DialogStateOut)) return false;
    if (!object.Equals(DebugInfo, other.DebugInfo)) return false;
    return true;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // XOR-combines present fields onto a seed of 1. The list's hash is mixed in unconditionally,
    // whether the list is empty or not.
    int hash = 1;
    if (EventType != global::Google.Assistant.Embedded.V1Alpha2.AssistResponse.Types.EventType.Unspecified) hash ^= EventType.GetHashCode();
    if (audioOut_ != null) hash ^= AudioOut.GetHashCode();
    if (screenOut_ != null) hash ^= ScreenOut.GetHashCode();
    if (deviceAction_ != null) hash ^= DeviceAction.GetHashCode();
    hash ^= speechResults_.GetHashCode();
    if (dialogStateOut_ != null) hash ^= DialogStateOut.GetHashCode();
    if (debugInfo_ != null) hash ^= DebugInfo.GetHashCode();
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    // Unspecified is the enum's zero default and is not written. Any other value goes out as tag 8
    // (field 1, wire type 0 for a varint), followed by the enum's integer value.
    if (EventType != global::Google.Assistant.Embedded.V1Alpha2.AssistResponse.Types.EventType.Unspecified) {
      output.WriteRawTag(8);
      output.WriteEnum((int) EventType);
    }
    // Writes one tag-18 entry per result through the codec, and nothing when the list is empty.
    // The later tags follow the same field << 3 | 2 rule: 26 is field 3, 34 is field 4, 42 is
    // field 5, 50 is field 6 and 66 is field 8.
    speechResults_.WriteTo(output, _repeated_speechResults_codec);
    if (audioOut_ != null) {
      output.WriteRawTag(26);
      output.WriteMessage(AudioOut);
    }
    if (screenOut_ != null) {
      output.WriteRawTag(34);
      output.WriteMessage(ScreenOut);
    }
    if (dialogStateOut_ != null) {
      output.WriteRawTag(42);
      output.WriteMessage(DialogStateOut);
    }
    if (deviceAction_ != null) {
      output.WriteRawTag(50);
      output.WriteMessage(DeviceAction);
    }
    if (debugInfo_ != null) {
      output.WriteRawTag(66);
      output.WriteMessage(DebugInfo);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    // Must match WriteTo byte for byte. For example, EndOfUtterance adds 1 tag byte plus 1 byte
    // for the varint 1, two bytes in all. The list's CalculateSize already counts one tag per
    // element.
    if (EventType != global::Google.Assistant.Embedded.V1Alpha2.AssistResponse.Types.EventType.Unspecified) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) EventType);
    }
    if (audioOut_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(AudioOut);
    }
    if (screenOut_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ScreenOut);
    }
    if (deviceAction_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(DeviceAction);
    }
    size += speechResults_.CalculateSize(_repeated_speechResults_codec);
    if (dialogStateOut_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(DialogStateOut);
    }
    if (debugInfo_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(DebugInfo);
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(AssistResponse other) {
    if (other == null) {
      return;
    }
    // Only a non-default event type overrides, so merging in a message that has Unspecified cannot
    // reset this instance's value.
    if (other.EventType != global::Google.Assistant.Embedded.V1Alpha2.AssistResponse.Types.EventType.Unspecified) {
      EventType = other.EventType;
    }
    if (other.audioOut_ != null) {
      if (audioOut_ == null) {
        audioOut_ = new global::Google.Assistant.Embedded.V1Alpha2.AudioOut();
      }
      AudioOut.MergeFrom(other.AudioOut);
    }
    if (other.screenOut_ != null) {
      if (screenOut_ == null) {
        screenOut_ = new global::Google.Assistant.Embedded.V1Alpha2.ScreenOut();
      }
      ScreenOut.MergeFrom(other.ScreenOut);
    }
    if (other.deviceAction_ != null) {
      if (deviceAction_ == null) {
        deviceAction_ = new global::Google.Assistant.Embedded.V1Alpha2.DeviceAction();
      }
      DeviceAction.MergeFrom(other.DeviceAction);
    }
    // Speech results are appended, not replaced: merging a message with two results into one that
    // holds three leaves five.
    speechResults_.Add(other.speechResults_);
    if (other.dialogStateOut_ != null) {
      if (dialogStateOut_ == null) {
        dialogStateOut_ = new global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut();
      }
      DialogStateOut.MergeFrom(other.DialogStateOut);
    }
    if (other.debugInfo_ != null) {
      if (debugInfo_ == null) {
        debugInfo_ = new global::Google.Assistant.Embedded.V1Alpha2.DebugInfo();
      }
      DebugInfo.MergeFrom(other.DebugInfo);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        // Unknown tags are skipped and not stored.
        default:
          input.SkipLastField();
          break;
        case 8: {
          // The integer is cast without a range check, so a number outside the declared members is
          // kept as an unnamed enum value and is written back unchanged.
          eventType_ = (global::Google.Assistant.Embedded.V1Alpha2.AssistResponse.Types.EventType) input.ReadEnum();
          break;
        }
        case 18: {
          // Each tag-18 occurrence appends to the existing list, so results spread across the
          // stream accumulate in arrival order.
          speechResults_.AddEntriesFrom(input, _repeated_speechResults_codec);
          break;
        }
        case 26: {
          // Sub-messages are read into the existing instance when one is present, so a field that
          // repeats merges instead of replacing.
          if (audioOut_ == null) {
            audioOut_ = new global::Google.Assistant.Embedded.V1Alpha2.AudioOut();
          }
          input.ReadMessage(audioOut_);
          break;
        }
        case 34: {
          if (screenOut_ == null) {
            screenOut_ = new global::Google.Assistant.Embedded.V1Alpha2.ScreenOut();
          }
          input.ReadMessage(screenOut_);
          break;
        }
        case 42: {
          if (dialogStateOut_ == null) {
            dialogStateOut_ = new global::Google.Assistant.Embedded.V1Alpha2.DialogStateOut();
          }
          input.ReadMessage(dialogStateOut_);
          break;
        }
        case 50: {
          if (deviceAction_ == null) {
            deviceAction_ = new global::Google.Assistant.Embedded.V1Alpha2.DeviceAction();
          }
          input.ReadMessage(deviceAction_);
          break;
        }
        case 66: {
          if (debugInfo_ == null) {
            debugInfo_ = new global::Google.Assistant.Embedded.V1Alpha2.DebugInfo();
          }
          input.ReadMessage(debugInfo_);
          break;
        }
      }
    }
  }

  #region Nested types
  /// <summary>Container for nested types declared in the AssistResponse message type.</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static class Types {
    /// <summary>
    /// Indicates the type of event.
    /// </summary>
    public enum EventType {
      /// <summary>
      /// No event specified.
      /// </summary>
      [pbr::OriginalName("EVENT_TYPE_UNSPECIFIED")] Unspecified = 0,
      /// <summary>
      /// This event indicates that the server has detected the end of the user's
      /// speech utterance and expects no additional speech. Therefore, the server
      /// will not process additional audio (although it may subsequently return
      /// additional results). The client should stop sending additional audio
      /// data, half-close the gRPC connection, and wait for any additional results
      /// until the server closes the gRPC connection.
      /// </summary>
      [pbr::OriginalName("END_OF_UTTERANCE")] EndOfUtterance = 1,
    }

  }
  #endregion

}

/// <summary>
/// Google Assistant debug info.
/// </summary>
public sealed class DebugInfo : pb::IMessage<DebugInfo>, global::System.IEquatable<DebugInfo>, pb::IDeepCloneable<DebugInfo> {
  private static readonly pb::MessageParser<DebugInfo> _parser = new pb::MessageParser<DebugInfo>(() => new DebugInfo());

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<DebugInfo> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // Looks up the descriptor by position 2 in the reflection descriptor's message list.
    get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[2]; }
  }

  /// <summary>
  /// The empty string is both the default and the marker for an unset field. The setter rejects
  /// null, so the Length checks below never meet null.
  /// </summary>
  private string aogAgentToAssistantJson_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DebugInfo() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DebugInfo(DebugInfo other) : this() {
    // Strings are immutable, so copying the reference is a complete copy.
    aogAgentToAssistantJson_ = other.aogAgentToAssistantJson_;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public DebugInfo Clone() {
    return new DebugInfo(this);
  }

  /// <summary>
  /// Field number for the "aog_agent_to_assistant_json" field.
  /// </summary>
  public const int AogAgentToAssistantJsonFieldNumber = 1;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string AogAgentToAssistantJson {
    get { return aogAgentToAssistantJson_; }
    set {
      // Rejecting null keeps the never-null rule that every Length check in this class depends on.
      aogAgentToAssistantJson_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as DebugInfo);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(DebugInfo other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // The string != operator compares ordinally, character by character.
    if (AogAgentToAssistantJson != other.AogAgentToAssistantJson) return false;
    return true;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    int hash = 1;
    // An empty string adds nothing, so a default instance hashes to 1.
    if (AogAgentToAssistantJson.Length != 0) hash ^= AogAgentToAssistantJson.GetHashCode();
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    // Written as tag 10 (field 1, wire type 2) only when the string is non-empty, so a default
    // instance serializes to zero bytes.
    if (AogAgentToAssistantJson.Length != 0) {
      output.WriteRawTag(10);
      output.WriteString(AogAgentToAssistantJson);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    // One tag byte plus the length-prefixed UTF-8 size; for example, a five-character ASCII string
    // costs 1 + 1 + 5 = 7 bytes.
    if (AogAgentToAssistantJson.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(AogAgentToAssistantJson);
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(DebugInfo other) {
    if (other == null) {
      return;
    }
    // The other string is copied only when it is non-empty, so merging an empty source never
    // clears an existing value.
    if (other.AogAgentToAssistantJson.Length != 0) {
      AogAgentToAssistantJson = other.AogAgentToAssistantJson;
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
        case 10: {
          // A repeated tag 10 overwrites the earlier string, so the last occurrence wins.
          AogAgentToAssistantJson = input.ReadString();
          break;
        }
      }
    }
  }

}

#endregion

}

#endregion Designer generated code
