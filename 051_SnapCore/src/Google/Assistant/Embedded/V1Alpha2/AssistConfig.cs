/*
 * Holds the settings for one assist query as a protocol-buffers message: a oneof that chooses
 * between a nested audio-input message and a plain text query, plus five optional nested
 * sub-messages. Data comes in through property setters, through MergeFrom(AssistConfig), which
 * folds another instance in field by field, or through MergeFrom(CodedInputStream), reached via
 * the static Parser. It goes out through WriteTo, whose byte count CalculateSize must match. The
 * two oneof members share the single slot type_, and the marker typeCase_ says which one it holds.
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
/// Configures how to process the Assist query.
/// </summary>
public sealed class AssistConfig : pb::IMessage<AssistConfig>, global::System.IEquatable<AssistConfig>, pb::IDeepCloneable<AssistConfig> {
  /// <summary>
  /// Each parse starts from a fresh, empty instance that MergeFrom(CodedInputStream) then fills, so
  /// fields missing from the input keep their defaults.
  /// </summary>
  private static readonly pb::MessageParser<AssistConfig> _parser = new pb::MessageParser<AssistConfig>(() => new AssistConfig());

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<AssistConfig> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // Looks up this message's descriptor by its position, index 3, in the reflection descriptor's
    // message list; the explicit IMessage.Descriptor below returns the same object.
    get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[3]; }
  }

  /// <summary>
  /// A null sub-message field means the field is absent; WriteTo, CalculateSize, GetHashCode and
  /// MergeFrom all test for null.
  /// </summary>
  private global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig audioOutConfig_;
  private global::Google.Assistant.Embedded.V1Alpha2.DebugConfig debugConfig_;
  private global::Google.Assistant.Embedded.V1Alpha2.DeviceConfig deviceConfig_;
  private global::Google.Assistant.Embedded.V1Alpha2.DialogStateIn dialogStateIn_;
  private global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig screenOutConfig_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public AssistConfig() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public AssistConfig(AssistConfig other) : this() {
    // Each present sub-message is cloned rather than shared, so later edits to the copy leave the
    // source untouched; absent ones stay null.
    AudioOutConfig = other.audioOutConfig_ != null ? other.AudioOutConfig.Clone() : null;
    ScreenOutConfig = other.screenOutConfig_ != null ? other.ScreenOutConfig.Clone() : null;
    DialogStateIn = other.dialogStateIn_ != null ? other.DialogStateIn.Clone() : null;
    DeviceConfig = other.deviceConfig_ != null ? other.DeviceConfig.Clone() : null;
    DebugConfig = other.debugConfig_ != null ? other.DebugConfig.Clone() : null;
    // Only the active oneof member is copied, so the copy ends in the same case, and a source in
    // the None case leaves the copy at None. The text query is an immutable string, so sharing its
    // reference is enough.
    switch (other.TypeCase) {
      case TypeOneofCase.AudioInConfig:
        AudioInConfig = other.AudioInConfig.Clone();
        break;
      case TypeOneofCase.TextQuery:
        TextQuery = other.TextQuery;
        break;
    }

  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public AssistConfig Clone() {
    return new AssistConfig(this);
  }

  /// <summary>
  /// Field number for the "audio_in_config" field.
  /// </summary>
  public const int AudioInConfigFieldNumber = 1;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig AudioInConfig {
    // Returns null unless the oneof is in the AudioInConfig case, so reading it after TextQuery
    // was set yields null even though type_ is not null.
    get { return typeCase_ == TypeOneofCase.AudioInConfig ? (global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig) type_ : null; }
    set {
      // Assigning replaces whatever member the oneof held, including a text query; assigning null
      // clears the oneof to None.
      type_ = value;
      typeCase_ = value == null ? TypeOneofCase.None : TypeOneofCase.AudioInConfig;
    }
  }

  /// <summary>
  /// Field number for the "text_query" field.
  /// </summary>
  public const int TextQueryFieldNumber = 6;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string TextQuery {
    // Outside the TextQuery case this reads as the empty string, never null, which lets Equals
    // compare it directly with !=.
    get { return typeCase_ == TypeOneofCase.TextQuery ? (string) type_ : ""; }
    set {
      // Null is rejected before any state changes. An empty string still selects the TextQuery
      // case and is therefore written: tag 50 plus a zero length, two bytes in all.
      type_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      typeCase_ = TypeOneofCase.TextQuery;
    }
  }

  /// <summary>
  /// One storage slot for both oneof members; its contents only mean something together with
  /// typeCase_.
  /// </summary>
  private object type_;
  /// <summary>Enum of possible cases for the "Type" oneof.</summary>
  public enum TypeOneofCase {
    /// <summary>
    /// The case values equal the members' field numbers, 1 and 6, and 0 means that no member is
    /// set.
    /// </summary>
    None = 0,
    AudioInConfig = 1,
    TextQuery = 6,
  }
  private TypeOneofCase typeCase_ = TypeOneofCase.None;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public TypeOneofCase TypeCase {
    get { return typeCase_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void ClearType() {
    // Resets the marker and the slot together so the two never disagree.
    typeCase_ = TypeOneofCase.None;
    type_ = null;
  }

  /// <summary>Field number for the "audio_out_config" field.</summary>
  public const int AudioOutConfigFieldNumber = 2;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig AudioOutConfig {
    get { return audioOutConfig_; }
    set {
      audioOutConfig_ = value;
    }
  }

  /// <summary>
  /// Specifies the desired format for the server to use when it returns
  /// `screen_out` results. If unspecified, server will not return
  /// `screen_out` results.
  /// </summary>
  /// <summary>Field number for the "screen_out_config" field.</summary>
  public const int ScreenOutConfigFieldNumber = 8;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig ScreenOutConfig {
    get { return screenOutConfig_; }
    set {
      screenOutConfig_ = value;
    }
  }

  /// <summary>Field number for the "dialog_state_in" field.</summary>
  public const int DialogStateInFieldNumber = 3;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.DialogStateIn DialogStateIn {
    get { return dialogStateIn_; }
    set {
      dialogStateIn_ = value;
    }
  }

  /// <summary>Field number for the "device_config" field.</summary>
  public const int DeviceConfigFieldNumber = 4;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.DeviceConfig DeviceConfig {
    get { return deviceConfig_; }
    set {
      deviceConfig_ = value;
    }
  }

  /// <summary>
  /// Debugging parameters for over-riding regular device config.
  /// </summary>
  /// <summary>Field number for the "debug_config" field.</summary>
  public const int DebugConfigFieldNumber = 5;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::Google.Assistant.Embedded.V1Alpha2.DebugConfig DebugConfig {
    get { return debugConfig_; }
    set {
      debugConfig_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as AssistConfig);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(AssistConfig other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // The oneof members are compared through their getters, which return null or the empty string
    // for the inactive member. The final TypeCase check is what separates an empty TextQuery from
    // no member at all, because both read as null and the empty string here.
    if (!object.Equals(AudioInConfig, other.AudioInConfig)) return false;
    if (TextQuery != other.TextQuery) return false;
    if (!object.Equals(AudioOutConfig, other.AudioOutConfig)) return false;
    if (!object.Equals(ScreenOutConfig, other.ScreenOutConfig)) return false;
    if (!object.Equals(DialogStateIn, other.DialogStateIn)) return false;
    if (!object.Equals(DeviceConfig, other.DeviceConfig)) return false;
    if (!object.Equals(DebugConfig, other.DebugConfig)) return false;
    if (TypeCase != other.TypeCase) return false;
    return true;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // XOR-combines the hashes of the present fields onto a seed of 1 and skips absent ones; the
    // case value is mixed in last, so the active case itself contributes.
    int hash = 1;
    if (typeCase_ == TypeOneofCase.AudioInConfig) hash ^= AudioInConfig.GetHashCode();
    if (typeCase_ == TypeOneofCase.TextQuery) hash ^= TextQuery.GetHashCode();
    if (audioOutConfig_ != null) hash ^= AudioOutConfig.GetHashCode();
    if (screenOutConfig_ != null) hash ^= ScreenOutConfig.GetHashCode();
    if (dialogStateIn_ != null) hash ^= DialogStateIn.GetHashCode();
    if (deviceConfig_ != null) hash ^= DeviceConfig.GetHashCode();
    if (debugConfig_ != null) hash ^= DebugConfig.GetHashCode();
    hash ^= (int) typeCase_;
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    // Fields are written in ascending field-number order. Each raw tag is the field number shifted
    // left three bits, plus wire type 2 for length-delimited data: field 1 gives 1*8+2 = 10, field
    // 6 gives 50 and field 8 gives 66.
    if (typeCase_ == TypeOneofCase.AudioInConfig) {
      output.WriteRawTag(10);
      output.WriteMessage(AudioInConfig);
    }
    if (audioOutConfig_ != null) {
      output.WriteRawTag(18);
      output.WriteMessage(AudioOutConfig);
    }
    if (dialogStateIn_ != null) {
      output.WriteRawTag(26);
      output.WriteMessage(DialogStateIn);
    }
    if (deviceConfig_ != null) {
      output.WriteRawTag(34);
      output.WriteMessage(DeviceConfig);
    }
    if (debugConfig_ != null) {
      output.WriteRawTag(42);
      output.WriteMessage(DebugConfig);
    }
    if (typeCase_ == TypeOneofCase.TextQuery) {
      output.WriteRawTag(50);
      output.WriteString(TextQuery);
    }
    if (screenOutConfig_ != null) {
      output.WriteRawTag(66);
      output.WriteMessage(ScreenOutConfig);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    // Must equal the bytes WriteTo emits. Every field number is below 16, so each tag takes one
    // byte, hence the 1 + before each payload size, and that payload size already includes the
    // length prefix.
    int size = 0;
    if (typeCase_ == TypeOneofCase.AudioInConfig) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(AudioInConfig);
    }
    if (typeCase_ == TypeOneofCase.TextQuery) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(TextQuery);
    }
    if (audioOutConfig_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(AudioOutConfig);
    }
    if (screenOutConfig_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ScreenOutConfig);
    }
    if (dialogStateIn_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(DialogStateIn);
    }
    if (deviceConfig_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(DeviceConfig);
    }
    if (debugConfig_ != null) {
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(DebugConfig);
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(AssistConfig other) {
    if (other == null) {
      return;
    }
    // Sub-messages present in other are merged recursively into this instance's own, creating an
    // empty target first, rather than replacing them. Fields absent in other leave this instance's
    // values alone.
    if (other.audioOutConfig_ != null) {
      if (audioOutConfig_ == null) {
        audioOutConfig_ = new global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig();
      }
      AudioOutConfig.MergeFrom(other.AudioOutConfig);
    }
    if (other.screenOutConfig_ != null) {
      if (screenOutConfig_ == null) {
        screenOutConfig_ = new global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig();
      }
      ScreenOutConfig.MergeFrom(other.ScreenOutConfig);
    }
    if (other.dialogStateIn_ != null) {
      if (dialogStateIn_ == null) {
        dialogStateIn_ = new global::Google.Assistant.Embedded.V1Alpha2.DialogStateIn();
      }
      DialogStateIn.MergeFrom(other.DialogStateIn);
    }
    if (other.deviceConfig_ != null) {
      if (deviceConfig_ == null) {
        deviceConfig_ = new global::Google.Assistant.Embedded.V1Alpha2.DeviceConfig();
      }
      DeviceConfig.MergeFrom(other.DeviceConfig);
    }
    if (other.debugConfig_ != null) {
      if (debugConfig_ == null) {
        debugConfig_ = new global::Google.Assistant.Embedded.V1Alpha2.DebugConfig();
      }
      DebugConfig.MergeFrom(other.DebugConfig);
    }
    // The oneof follows other's active member. AudioInConfig is merged into the current audio
    // config only when this instance is already in that case; otherwise the getter returns null, a
    // new one is made and any text query is dropped. TextQuery simply overwrites, and a source in
    // the None case changes nothing.
    switch (other.TypeCase) {
      case TypeOneofCase.AudioInConfig:
        if (AudioInConfig == null) {
          AudioInConfig = new global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig();
        }
        AudioInConfig.MergeFrom(other.AudioInConfig);
        break;
      case TypeOneofCase.TextQuery:
        TextQuery = other.TextQuery;
        break;
    }

  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    // Reads tags until ReadTag returns 0 at the end of the input or of the current length-limited
    // message. Unknown tags are skipped and not stored, so they do not survive re-serialization.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          input.SkipLastField();
          break;
        case 10: {
          // Builds the value in a scratch instance that starts from the current audio config when
          // that case is active, so repeated occurrences on the wire merge together. The
          // assignment afterwards also switches the oneof away from a text query.
          global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig subBuilder = new global::Google.Assistant.Embedded.V1Alpha2.AudioInConfig();
          if (typeCase_ == TypeOneofCase.AudioInConfig) {
            subBuilder.MergeFrom(AudioInConfig);
          }
          input.ReadMessage(subBuilder);
          AudioInConfig = subBuilder;
          break;
        }
        case 18: {
          // Other sub-messages are read into the existing instance, so a field that appears twice
          // merges its contents instead of replacing them.
          if (audioOutConfig_ == null) {
            audioOutConfig_ = new global::Google.Assistant.Embedded.V1Alpha2.AudioOutConfig();
          }
          input.ReadMessage(audioOutConfig_);
          break;
        }
        case 26: {
          if (dialogStateIn_ == null) {
            dialogStateIn_ = new global::Google.Assistant.Embedded.V1Alpha2.DialogStateIn();
          }
          input.ReadMessage(dialogStateIn_);
          break;
        }
        case 34: {
          if (deviceConfig_ == null) {
            deviceConfig_ = new global::Google.Assistant.Embedded.V1Alpha2.DeviceConfig();
          }
          input.ReadMessage(deviceConfig_);
          break;
        }
        case 42: {
          if (debugConfig_ == null) {
            debugConfig_ = new global::Google.Assistant.Embedded.V1Alpha2.DebugConfig();
          }
          input.ReadMessage(debugConfig_);
          break;
        }
        case 50: {
          // Overwrites the oneof and discards any audio config read earlier; whichever of tags 10
          // and 50 comes last decides the final case.
          TextQuery = input.ReadString();
          break;
        }
        case 66: {
          if (screenOutConfig_ == null) {
            screenOutConfig_ = new global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig();
          }
          input.ReadMessage(screenOutConfig_);
          break;
        }
      }
    }
  }

}

#endregion

}

#endregion Designer generated code
