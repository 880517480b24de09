/*
 * Defines the reflection root for a protobuf schema and the AssistRequest message, which carries
 * either a configuration or a chunk of input audio. The static constructor of
 * EmbeddedAssistantReflection decodes a base64 descriptor into a FileDescriptor and ties each
 * listed CLR message type to its parser and property names. AssistRequest.Descriptor then picks
 * its entry from that shared descriptor by position. AssistRequest keeps its payload in one object
 * field guarded by a case enum, so Config and AudioIn are never both set, and setting one replaces
 * the other. Writing, sizing and stream parsing all key on the wire tags 10 and 18.
 */
using System;
using System.Linq;
using System.Text;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Google.Assistant.Embedded.V1Alpha2
{
    /// <summary>
    /// Owns the one FileDescriptor that every message type listed in the static constructor
    /// resolves against.
    /// </summary>
    public static class EmbeddedAssistantReflection
    {
        /// <summary>
        /// Assigned only in the static constructor, which the runtime runs before the first access
        /// to Descriptor, so readers see it already built.
        /// </summary>
        private static Google.Protobuf.Reflection.FileDescriptor descriptor;
        public static Google.Protobuf.Reflection.FileDescriptor Descriptor {
          get { return descriptor; }
        }

        /// <summary>
        /// Turns the base64 text into raw descriptor bytes, then has FromGeneratedCode resolve them
        /// against the two dependency descriptors, the annotations and LatLng files.
        /// AssistRequest.Descriptor looks up MessageTypes[0] by index, so the order of the type
        /// entries below must stay in step with the message order inside the descriptor data.
        /// </summary>
        static EmbeddedAssistantReflection() {
          byte[] descriptorData = global::System.Convert.FromBase64String(
              string.Concat(
                "Cjtnb29nbGUvYXNzaXN0YW50L2VtYmVkZGVkL3YxYWxwaGEyL2VtYmVkZGVk",
                "X2Fzc2lzdGFudC5wcm90bxIiZ29vZ2xlLmFzc2lzdGFudC5lbWJlZGRlZC52",
                "MWFscGhhMhocZ29vZ2xlL2FwaS9hbm5vdGF0aW9ucy5wcm90bxoYZ29vZ2xl",
                "L3R5cGUvbGF0bG5nLnByb3RvIm8KDUFzc2lzdFJlcXVlc3QSQgoGY29uZmln",
                "GAEgASgLMjAuZ29vZ2xlLmFzc2lzdGFudC5lbWJlZGRlZC52MWFscGhhMi5B",
                "c3Npc3RDb25maWdIABISCghhdWRpb19pbhgCIAEoDEgAQgYKBHR5cGUi1AQK",
                "DkFzc2lzdFJlc3BvbnNlElAKCmV2ZW50X3R5cGUYASABKA4yPC5nb29nbGUu",
                "YXNzaXN0YW50LmVtYmVkZGVkLnYxYWxwaGEyLkFzc2lzdFJlc3BvbnNlLkV2",
                "ZW50VHlwZRI/CglhdWRpb19vdXQYAyABKAsyLC5nb29nbGUuYXNzaXN0YW50",
                "LmVtYmVkZGVkLnYxYWxwaGEyLkF1ZGlvT3V0EkEKCnNjcmVlbl9vdXQYBCAB",
                "KAsyLS5nb29nbGUuYXNzaXN0YW50LmVtYmVkZGVkLnYxYWxwaGEyLlNjcmVl",
                "bk91dBJHCg1kZXZpY2VfYWN0aW9uGAYgASgLMjAuZ29vZ2xlLmFzc2lzdGFu",
                "dC5lbWJlZGRlZC52MWFscGhhMi5EZXZpY2VBY3Rpb24SUwoOc3BlZWNoX3Jl",
                "c3VsdHMYAiADKAsyOy5nb29nbGUuYXNzaXN0YW50LmVtYmVkZGVkLnYxYWxw",
                "aGEyLlNwZWVjaFJlY29nbml0aW9uUmVzdWx0EkwKEGRpYWxvZ19zdGF0ZV9v",
                "dXQYBSABKAsyMi5nb29nbGUuYXNzaXN0YW50LmVtYmVkZGVkLnYxYWxwaGEy",
                "LkRpYWxvZ1N0YXRlT3V0EkEKCmRlYnVnX2luZm8YCCABKAsyLS5nb29nbGUu",
                "YXNzaXN0YW50LmVtYmVkZGVkLnYxYWxwaGEyLkRlYnVnSW5mbyI9CglFdmVu",
                "dFR5cGUSGgoWRVZFTlRfVFlQRV9VTlNQRUNJRklFRBAAEhQKEEVORF9PRl9V",
                "VFRFUkFOQ0UQASIwCglEZWJ1Z0luZm8SIwobYW9nX2FnZW50X3RvX2Fzc2lz",
                "dGFudF9qc29uGAEgASgJIvQDCgxBc3Npc3RDb25maWcSTAoPYXVkaW9faW5f",
                "Y29uZmlnGAEgASgLMjEuZ29vZ2xlLmFzc2lzdGFudC5lbWJlZGRlZC52MWFs",
                "cGhhMi5BdWRpb0luQ29uZmlnSAASFAoKdGV4dF9xdWVyeRgGIAEoCUgAEkwK",
                "EGF1ZGlvX291dF9jb25maWcYAiABKAsyMi5nb29nbGUuYXNzaXN0YW50LmVt",
                "YmVkZGVkLnYxYWxwaGEyLkF1ZGlvT3V0Q29uZmlnEk4KEXNjcmVlbl9vdXRf",
                "Y29uZmlnGAggASgLMjMuZ29vZ2xlLmFzc2lzdGFudC5lbWJlZGRlZC52MWFs",
                "cGhhMi5TY3JlZW5PdXRDb25maWcSSgoPZGlhbG9nX3N0YXRlX2luGAMgASgL",
                "MjEuZ29vZ2xlLmFzc2lzdGFudC5lbWJlZGRlZC52MWFscGhhMi5EaWFsb2dT",
                "dGF0ZUluEkcKDWRldmljZV9jb25maWcYBCABKAsyMC5nb29nbGUuYXNzaXN0",
                "YW50LmVtYmVkZGVkLnYxYWxwaGEyLkRldmljZUNvbmZpZxJFCgxkZWJ1Z19j",
                "b25maWcYBSABKAsyLy5nb29nbGUuYXNzaXN0YW50LmVtYmVkZGVkLnYxYWxw",
                "aGEyLkRlYnVnQ29uZmlnQgYKBHR5cGUitgEKDUF1ZGlvSW5Db25maWcSTAoI",
                "ZW5jb2RpbmcYASABKA4yOi5nb29nbGUuYXNzaXN0YW50LmVtYmVkZGVkLnYx",
                "YWxwaGEyLkF1ZGlvSW5Db25maWcuRW5jb2RpbmcSGQoRc2FtcGxlX3JhdGVf",
                "aGVydHoYAiABKAUiPAoIRW5jb2RpbmcSGAoURU5DT0RJTkdfVU5TUEVDSUZJ",
                "RUQQABIMCghMSU5FQVIxNhABEggKBEZMQUMQAiLjAQoOQXVkaW9PdXRDb25m",
                "aWcSTQoIZW5jb2RpbmcYASABKA4yOy5nb29nbGUuYXNzaXN0YW50LmVtYmVk",
                "ZGVkLnYxYWxwaGEyLkF1ZGlvT3V0Q29uZmlnLkVuY29kaW5nEhkKEXNhbXBs",
                "ZV9yYXRlX2hlcnR6GAIgASgFEhkKEXZvbHVtZV9wZXJjZW50YWdlGAMgASgF",
                "IkwKCEVuY29kaW5nEhgKFEVOQ09ESU5HX1VOU1BFQ0lGSUVEEAASDAoITElO",
                "RUFSMTYQARIHCgNNUDMQAhIPCgtPUFVTX0lOX09HRxADIqcBCg9TY3JlZW5P",
                "dXRDb25maWcSUwoLc2NyZWVuX21vZGUYASABKA4yPi5nb29nbGUuYXNzaXN0",
                "YW50LmVtYmVkZGVkLnYxYWxwaGEyLlNjcmVlbk91dENvbmZpZy5TY3JlZW5N",
                "b2RlIj8KClNjcmVlbk1vZGUSGwoXU0NSRUVOX01PREVfVU5TUEVDSUZJRUQQ",
                "ABIHCgNPRkYQARILCgdQTEFZSU5HEAMirAEKDURpYWxvZ1N0YXRlSW4SGgoS",
                "Y29udmVyc2F0aW9uX3N0YXRlGAEgASgMEhUKDWxhbmd1YWdlX2NvZGUYAiAB",
                "KAkSSwoPZGV2aWNlX2xvY2F0aW9uGAUgASgLMjIuZ29vZ2xlLmFzc2lzdGFu",
                "dC5lbWJlZGRlZC52MWFscGhhMi5EZXZpY2VMb2NhdGlvbhIbChNpc19uZXdf",
                "Y29udmVyc2F0aW9uGAcgASgIIjoKDERldmljZUNvbmZpZxIRCglkZXZpY2Vf",
                "aWQYASABKAkSFwoPZGV2aWNlX21vZGVsX2lkGAMgASgJIh4KCEF1ZGlvT3V0",
                "EhIKCmF1ZGlvX2RhdGEYASABKAwiiwEKCVNjcmVlbk91dBJECgZmb3JtYXQY",
                "ASABKA4yNC5nb29nbGUuYXNzaXN0YW50LmVtYmVkZGVkLnYxYWxwaGEyLlNj",
                "cmVlbk91dC5Gb3JtYXQSDAoEZGF0YRgCIAEoDCIqCgZGb3JtYXQSFgoSRk9S",
                "TUFUX1VOU1BFQ0lGSUVEEAASCAoESFRNTBABIisKDERldmljZUFjdGlvbhIb",
                "ChNkZXZpY2VfcmVxdWVzdF9qc29uGAEgASgJIkAKF1NwZWVjaFJlY29nbml0",
                "aW9uUmVzdWx0EhIKCnRyYW5zY3JpcHQYASABKAkSEQoJc3RhYmlsaXR5GAIg",
                "ASgCIqUCCg5EaWFsb2dTdGF0ZU91dBIhChlzdXBwbGVtZW50YWxfZGlzcGxh",
                "eV90ZXh0GAEgASgJEhoKEmNvbnZlcnNhdGlvbl9zdGF0ZRgCIAEoDBJaCg9t",
                "aWNyb3Bob25lX21vZGUYAyABKA4yQS5nb29nbGUuYXNzaXN0YW50LmVtYmVk",
                "ZGVkLnYxYWxwaGEyLkRpYWxvZ1N0YXRlT3V0Lk1pY3JvcGhvbmVNb2RlEhkK",
                "EXZvbHVtZV9wZXJjZW50YWdlGAQgASgFIl0KDk1pY3JvcGhvbmVNb2RlEh8K",
                "G01JQ1JPUEhPTkVfTU9ERV9VTlNQRUNJRklFRBAAEhQKEENMT1NFX01JQ1JP",
                "UEhPTkUQARIUChBESUFMT0dfRk9MTE9XX09OEAIiKAoLRGVidWdDb25maWcS",
                "GQoRcmV0dXJuX2RlYnVnX2luZm8YBiABKAgiRAoORGV2aWNlTG9jYXRpb24S",
                "KgoLY29vcmRpbmF0ZXMYASABKAsyEy5nb29nbGUudHlwZS5MYXRMbmdIAEIG",
                "CgR0eXBlMogBChFFbWJlZGRlZEFzc2lzdGFudBJzCgZBc3Npc3QSMS5nb29n",
                "bGUuYXNzaXN0YW50LmVtYmVkZGVkLnYxYWxwaGEyLkFzc2lzdFJlcXVlc3Qa",
                "Mi5nb29nbGUuYXNzaXN0YW50LmVtYmVkZGVkLnYxYWxwaGEyLkFzc2lzdFJl",
                "c3BvbnNlKAEwAUKPAQomY29tLmdvb2dsZS5hc3Npc3RhbnQuZW1iZWRkZWQu",
                "djFhbHBoYTJCDkFzc2lzdGFudFByb3RvUAFaSmdvb2dsZS5nb2xhbmcub3Jn",
                "L2dlbnByb3RvL2dvb2dsZWFwaXMvYXNzaXN0YW50L2VtYmVkZGVkL3YxYWxw",
                "aGEyO2VtYmVkZGVkogIGQVNUU0RLYgZwcm90bzM="));
          // Each GeneratedClrTypeInfo takes these arguments in order: the CLR type, its parser,
          // its property names in field order, its oneof names, its nested enum types and its
          // nested message types. For AssistRequest, "Config" and "AudioIn" are the properties and
          // "Type" is the oneof that groups them.
          descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
              new pbr::FileDescriptor[] { global::Google.Api.AnnotationsReflection.Descriptor, global::Google.Type.LatlngReflection.Descriptor, },
              new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
                new pbr::GeneratedClrTypeInfo(typeof(AssistRequest), AssistRequest.Parser, new[]{ "Config", "AudioIn" }, new[]{ "Type" }, null, null),
                new pbr::GeneratedClrTypeInfo(typeof(AssistResponse), AssistResponse.Parser, new[]{ "EventType", "AudioOut", "ScreenOut", "DeviceAction", "SpeechResults", "DialogStateOut", "DebugInfo" }, null, new[]{ typeof(AssistResponse.Types.EventType) }, null),
                new pbr::GeneratedClrTypeInfo(typeof(DebugInfo), DebugInfo.Parser, new[]{ "AogAgentToAssistantJson" }, null, null, null),
                new pbr::GeneratedClrTypeInfo(typeof(AssistConfig), AssistConfig.Parser, new[]{ "AudioInConfig", "TextQuery", "AudioOutConfig", "ScreenOutConfig", "DialogStateIn", "DeviceConfig", "DebugConfig" }, new[]{ "Type" }, null, null),
                new pbr::GeneratedClrTypeInfo(typeof(AudioInConfig), AudioInConfig.Parser, new[]{ "Encoding", "SampleRateHertz" }, null, new[]{ typeof(AudioInConfig.Types.Encoding) }, null),
                new pbr::GeneratedClrTypeInfo(typeof(AudioOutConfig), AudioOutConfig.Parser, new[]{ "Encoding", "SampleRateHertz", "VolumePercentage" }, null, new[]{ typeof(AudioOutConfig.Types.Encoding) }, null),
                new pbr::GeneratedClrTypeInfo(typeof(ScreenOutConfig), ScreenOutConfig.Parser, new[]{ "ScreenMode" }, null, new[]{ typeof(ScreenOutConfig.Types.ScreenMode) }, null),
                new pbr::GeneratedClrTypeInfo(typeof(DialogStateIn), DialogStateIn.Parser, new[]{ "ConversationState", "LanguageCode", "DeviceLocation", "IsNewConversation" }, null, null, null),
                new pbr::GeneratedClrTypeInfo(typeof(DeviceConfig), DeviceConfig.Parser, new[]{ "DeviceId", "DeviceModelId" }, null, null, null),
                new pbr::GeneratedClrTypeInfo(typeof(AudioOut), AudioOut.Parser, new[]{ "AudioData" }, null, null, null),
                new pbr::GeneratedClrTypeInfo(typeof(ScreenOut), ScreenOut.Parser, new[]{ "Format", "Data" }, null, new[]{ typeof(ScreenOut.Types.Format) }, null),
                new pbr::GeneratedClrTypeInfo(typeof(DeviceAction), DeviceAction.Parser, new[]{ "DeviceRequestJson" }, null, null, null),
                new pbr::GeneratedClrTypeInfo(typeof(SpeechRecognitionResult), SpeechRecognitionResult.Parser, new[]{ "Transcript", "Stability" }, null, null, null),
                new pbr::GeneratedClrTypeInfo(typeof(DialogStateOut), DialogStateOut.Parser, new[]{ "SupplementalDisplayText", "ConversationState", "MicrophoneMode", "VolumePercentage" }, null, new[]{ typeof(DialogStateOut.Types.MicrophoneMode) }, null),
                new pbr::GeneratedClrTypeInfo(typeof(DebugConfig), DebugConfig.Parser, new[]{ "ReturnDebugInfo" }, null, null, null),
                new pbr::GeneratedClrTypeInfo(typeof(DeviceLocation), DeviceLocation.Parser, new[]{ "Coordinates" }, new[]{ "Type" }, null, null)
              }));
        }
    }
    /// <summary>
    /// A request message whose only content is the Type oneof: a Config, an AudioIn byte chunk, or
    /// neither.
    /// </summary>
    public sealed class AssistRequest : pb::IMessage<AssistRequest>, global::System.IEquatable<AssistRequest>, pb::IDeepCloneable<AssistRequest> {
    /// <summary>
    /// The factory creates an empty instance, which the parser fills through
    /// MergeFrom(CodedInputStream).
    /// </summary>
    private static readonly pb::MessageParser<AssistRequest> _parser = new pb::MessageParser<AssistRequest>(() => new AssistRequest());
    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pb::MessageParser<AssistRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 is the first message in the descriptor and matches the AssistRequest entry, which
      // comes first in the static constructor's list.
      get { return EmbeddedAssistantReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public AssistRequest() {
    }

    /// <summary>
    /// Copy constructor. Config is deep-cloned so that edits to the copy do not reach the original.
    /// The AudioIn ByteString is shared, which is harmless because ByteString is immutable.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    public AssistRequest(AssistRequest other) : this() {
      // When other has no case set, neither branch runs and the copy stays at None.
      switch (other.TypeCase) {
        case TypeOneofCase.Config:
          Config = other.Config.Clone();
          break;
        case TypeOneofCase.AudioIn:
          AudioIn = other.AudioIn;
          break;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public AssistRequest Clone() {
      return new AssistRequest(this);
    }

    public const int ConfigFieldNumber = 1;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public AssistConfig Config {
      // Returns null, not an empty config, whenever the active case is AudioIn or None.
      get { return typeCase_ == TypeOneofCase.Config ? (AssistConfig) type_ : null; }
      set {
        // Assigning null clears the oneof entirely: the case goes to None and any earlier AudioIn
        // payload is dropped along with the config.
        type_ = value;
        typeCase_ = value == null ? TypeOneofCase.None : TypeOneofCase.Config;
      }
    }

    public const int AudioInFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public pb::ByteString AudioIn {
      // Never returns null. When the active case is not AudioIn, it reports ByteString.Empty.
      get { return typeCase_ == TypeOneofCase.AudioIn ? (pb::ByteString) type_ : pb::ByteString.Empty; }
      set {
        // Null is rejected with an exception. An empty ByteString is still stored and sets the
        // case to AudioIn, so an empty chunk stays distinguishable from "unset" through TypeCase.
        type_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        typeCase_ = TypeOneofCase.AudioIn;
      }
    }

    /// <summary>
    /// Holds either an AssistConfig or a ByteString, and typeCase_ says which. It is null when the
    /// case is None.
    /// </summary>
    private object type_;
    /// <summary>
    /// Each nonzero value equals the protobuf field number of its member.
    /// </summary>
    public enum TypeOneofCase {
      None = 0,
      Config = 1,
      AudioIn = 2,
    }
    private TypeOneofCase typeCase_ = TypeOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCode]
    public TypeOneofCase TypeCase {
      get { return typeCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void ClearType() {
      // Both fields are reset together so that type_ does not keep a stale reference after the
      // case is cleared.
      typeCase_ = TypeOneofCase.None;
      type_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override bool Equals(object other) {
      return Equals(other as AssistRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public bool Equals(AssistRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Config is compared by value through AssistConfig.Equals, and both sides are null when
      // neither is in the Config case. The TypeCase check is needed because a request with AudioIn
      // set to an empty chunk and a request with nothing set give the same Config and AudioIn
      // values and differ only in their case.
      if (!object.Equals(Config, other.Config)) return false;
      if (AudioIn != other.AudioIn) return false;
      if (TypeCase != other.TypeCase) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override int GetHashCode() {
      // Mixes in only the active payload and then the case number. For example, an empty request
      // hashes to 1 ^ 0 = 1.
      int hash = 1;
      if (typeCase_ == TypeOneofCase.Config) hash ^= Config.GetHashCode();
      if (typeCase_ == TypeOneofCase.AudioIn) hash ^= AudioIn.GetHashCode();
      hash ^= (int) typeCase_;
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void WriteTo(pb::CodedOutputStream output) {
      if (typeCase_ == TypeOneofCase.Config) {
        // The tag combines the field number and the wire type as (field << 3) | 2 for
        // length-delimited data: 10 for field 1 here and 18 for field 2 below.
        output.WriteRawTag(10);
        output.WriteMessage(Config);
      }
      if (typeCase_ == TypeOneofCase.AudioIn) {
        output.WriteRawTag(18);
        output.WriteBytes(AudioIn);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public int CalculateSize() {
      int size = 0;
      if (typeCase_ == TypeOneofCase.Config) {
        // Adds one byte for the single-byte tag plus the length-prefixed message size. The AudioIn
        // branch adds the same one-byte tag plus the length-prefixed byte count.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Config);
      }
      if (typeCase_ == TypeOneofCase.AudioIn) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(AudioIn);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(AssistRequest other) {
      if (other == null) {
        return;
      }
      // An incoming Config is merged field by field into the existing one, while an incoming
      // AudioIn overwrites the payload. When other has no case, this message is left unchanged.
      switch (other.TypeCase) {
        case TypeOneofCase.Config:
          // The getter yields null when the current case is AudioIn or None, so a fresh
          // AssistConfig takes over and any audio payload is discarded.
          if (Config == null) {
            Config = new AssistConfig();
          }
          Config.MergeFrom(other.Config);
          break;
        case TypeOneofCase.AudioIn:
          AudioIn = other.AudioIn;
          break;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unknown tags are skipped, and their contents are not kept on the message.
            input.SkipLastField();
            break;
          case 10: {
            // If field 1 has already appeared, whether earlier in this stream or through an
            // earlier merge, the existing config is copied in first so the new bytes merge on top
            // of it. The assignment below then makes Config the active case, which replaces any
            // AudioIn.
            AssistConfig subBuilder = new AssistConfig();
            if (typeCase_ == TypeOneofCase.Config) {
              subBuilder.MergeFrom(Config);
            }
            input.ReadMessage(subBuilder);
            Config = subBuilder;
            break;
          }
          case 18: {
            // A later AudioIn in the stream wins over earlier ones and also replaces any Config
            // read before it.
            AudioIn = input.ReadBytes();
            break;
          }
        }
      }
    }
    }
}
