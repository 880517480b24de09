/*
 * Carries the dialog state sent with a query: an opaque conversation token, a language code, an
 * optional nested location message and a new-conversation flag, all in protobuf wire format. The
 * byte and string fields start empty and reject null, while the location stays null until it is
 * set, read from a stream or merged in, and each method branches on that null. WriteTo and
 * CalculateSize skip default values with the same tests, so the computed size matches the bytes
 * written. Both MergeFrom overloads merge the location into an existing instance instead of
 * replacing it.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// Provides information about the current dialog state.
  /// </summary>
  public sealed class DialogStateIn : pb::IMessage<DialogStateIn> {
    /// <summary>
    /// Shared parser that creates an empty message per parse before the stream MergeFrom fills it.
    /// </summary>
    private static readonly pb::MessageParser<DialogStateIn> _parser = new pb::MessageParser<DialogStateIn>(() => new DialogStateIn());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DialogStateIn() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DialogStateIn(DialogStateIn other) : this() {
      conversationState_ = other.conversationState_;
      languageCode_ = other.languageCode_;
      // The location is cloned rather than shared, so changing the copy's nested message leaves
      // the source untouched; a null location stays null.
      DeviceLocation = other.deviceLocation_ != null ? other.DeviceLocation.Clone() : null;
      isNewConversation_ = other.isNewConversation_;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<DialogStateIn> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 7 ties this class to its entry in the EmbeddedAssistantReflection descriptor and
      // must match that position.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[7]; }
    }

    /// <summary>Field number for the "conversation_state" field.</summary>
    public const int ConversationStateFieldNumber = 1;
    /// <summary>
    /// ByteString is immutable, so one shared Empty instance can serve as the default for every
    /// message.
    /// </summary>
    private pb::ByteString conversationState_ = pb::ByteString.Empty;
    /// <summary>
    /// Token which represents the state of the conversation returned by the
    /// `conversation_state` field of a previous
    /// `DialogStateOut` messasge. Omit (do not set the field) if there was
    /// no previous `DialogStateOut` message.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pb::ByteString ConversationState {
      get { return conversationState_; }
      set {
        conversationState_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "language_code" field.</summary>
    public const int LanguageCodeFieldNumber = 2;
    private string languageCode_ = "";
    /// <summary>
    /// *Required* language code in
    /// [BCP-47](https://www.rfc-editor.org/rfc/bcp/bcp47.txt) format.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string LanguageCode {
      get { return languageCode_; }
      set {
        languageCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "device_location" field.</summary>
    public const int DeviceLocationFieldNumber = 5;
    /// <summary>
    /// Null means the location is absent; unlike the other fields it has no empty default, and its
    /// setter accepts null.
    /// </summary>
    private global::Google.Assistant.Embedded.V1Alpha2.DeviceLocation deviceLocation_;
    /// <summary>
    /// *Optional* Device location coordinates
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Google.Assistant.Embedded.V1Alpha2.DeviceLocation DeviceLocation {
      get { return deviceLocation_; }
      set {
        deviceLocation_ = value;
      }
    }

    /// <summary>Field number for the "is_new_conversation" field.</summary>
    public const int IsNewConversationFieldNumber = 7;
    private bool isNewConversation_;
    /// <summary>
    /// If true, indicate that the host does not want to continue the
    /// conversation.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool IsNewConversation {
      get { return isNewConversation_; }
      set {
        isNewConversation_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DialogStateIn Clone() {
      return new DialogStateIn(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as DialogStateIn);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(DialogStateIn other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // ByteString's inequality operator compares contents, so equal byte sequences held in
      // distinct instances count as equal.
      if (ConversationState != other.ConversationState) return false;
      if (LanguageCode != other.LanguageCode) return false;
      // object.Equals treats two null locations as equal and one null as unequal before it calls
      // the nested Equals.
      if (!object.Equals(DeviceLocation, other.DeviceLocation)) return false;
      if (IsNewConversation != other.IsNewConversation) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Each field is XORed in only when it differs from its default, so a message with all
      // defaults hashes to 1.
      if (ConversationState.Length != 0) hash ^= ConversationState.GetHashCode();
      if (LanguageCode.Length != 0) hash ^= LanguageCode.GetHashCode();
      if (deviceLocation_ != null) hash ^= DeviceLocation.GetHashCode();
      if (IsNewConversation != false) hash ^= IsNewConversation.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      if (ConversationState.Length != 0) {
        // Tag 10 is field 1 with wire type 2; the token's bytes follow a length varint.
        output.WriteRawTag(10);
        output.WriteBytes(ConversationState);
      }
      if (LanguageCode.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(LanguageCode);
      }
      if (deviceLocation_ != null) {
        // Tag 42 is (5 << 3) | 2, so the nested location is written as a length-delimited
        // submessage.
        output.WriteRawTag(42);
        output.WriteMessage(DeviceLocation);
      }
      if (IsNewConversation != false) {
        // Tag 56 is (7 << 3) | 0, a varint; only true is ever written, since false is the default.
        output.WriteRawTag(56);
        output.WriteBool(IsNewConversation);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (ConversationState.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(ConversationState);
      }
      if (LanguageCode.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(LanguageCode);
      }
      if (deviceLocation_ != null) {
        // ComputeMessageSize takes the nested message's own size and adds its length prefix, so
        // the location should not change between sizing and writing.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DeviceLocation);
      }
      if (IsNewConversation != false) {
        // One tag byte plus one byte for the bool varint, so a true flag adds 2 bytes.
        size += 1 + 1;
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(DialogStateIn other) {
      if (other == null) {
        return;
      }
      if (other.ConversationState.Length != 0) {
        // An empty token never overwrites, so a merge cannot clear an existing conversation state.
        ConversationState = other.ConversationState;
      }
      if (other.LanguageCode.Length != 0) {
        LanguageCode = other.LanguageCode;
      }
      if (other.deviceLocation_ != null) {
        // Creating an empty location first lets the nested merge copy only the fields the source
        // sets and keep the rest of an existing location.
        if (deviceLocation_ == null) {
          deviceLocation_ = new global::Google.Assistant.Embedded.V1Alpha2.DeviceLocation();
        }
        DeviceLocation.MergeFrom(other.DeviceLocation);
      }
      if (other.IsNewConversation != false) {
        // Only true is copied, so merging never resets the flag to false.
        IsNewConversation = other.IsNewConversation;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unknown tags are skipped and not kept.
            input.SkipLastField();
            break;
          case 10: {
            ConversationState = input.ReadBytes();
            break;
          }
          case 18: {
            LanguageCode = input.ReadString();
            break;
          }
          case 42: {
            // If tag 42 appears more than once, each occurrence merges into the same location
            // instead of replacing it.
            if (deviceLocation_ == null) {
              deviceLocation_ = new global::Google.Assistant.Embedded.V1Alpha2.DeviceLocation();
            }
            // ReadMessage reads the length prefix and limits the nested parse to that many bytes.
            input.ReadMessage(deviceLocation_);
            break;
          }
          case 56: {
            IsNewConversation = input.ReadBool();
            break;
          }
        }
      }
    }

  }
}

#endregion Designer generated code
