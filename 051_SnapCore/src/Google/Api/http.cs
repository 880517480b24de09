/*
 * Defines the protobuf message HttpRule and HttpReflection, which builds the file descriptor that
 * HttpRule reports. HttpRule ties a method selector to at most one HTTP pattern (GET, PUT, POST,
 * DELETE, PATCH or a custom kind), plus request and response body mappings and a list of nested
 * rules. HttpReflection's static constructor decodes an embedded serialized descriptor and
 * registers CLR types in a fixed order, and HttpRule.Descriptor picks its entry by position in
 * that order. The pattern oneof is stored as one object field plus a case enum, so setting any
 * pattern property replaces the previous one. WriteTo, CalculateSize and the stream MergeFrom
 * share the same tag values and conditions, and must stay in step.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Google.Api {

  /// <summary>Holder for reflection information generated from google/api/http.proto</summary>
  public static class HttpReflection {
    #region Descriptor
    /// <summary>File descriptor for google/api/http.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Non-null once the static constructor has run, which the runtime guarantees before the
      // first access to this property.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once, before the first use of HttpReflection, so the descriptor is built before
    /// Descriptor can be read.
    /// </summary>
    static HttpReflection() {
      // The concatenated Base64 text is the serialized file descriptor, and it is decoded to raw
      // bytes here.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChVnb29nbGUvYXBpL2h0dHAucHJvdG8SCmdvb2dsZS5hcGkiVAoESHR0cBIj",
            "CgVydWxlcxgBIAMoCzIULmdvb2dsZS5hcGkuSHR0cFJ1bGUSJwofZnVsbHlf",
            "ZGVjb2RlX3Jlc2VydmVkX2V4cGFuc2lvbhgCIAEoCCKBAgoISHR0cFJ1bGUS",
            "EAoIc2VsZWN0b3IYASABKAkSDQoDZ2V0GAIgASgJSAASDQoDcHV0GAMgASgJ",
            "SAASDgoEcG9zdBgEIAEoCUgAEhAKBmRlbGV0ZRgFIAEoCUgAEg8KBXBhdGNo",
            "GAYgASgJSAASLwoGY3VzdG9tGAggASgLMh0uZ29vZ2xlLmFwaS5DdXN0b21I",
            "dHRwUGF0dGVybkgAEgwKBGJvZHkYByABKAkSFQoNcmVzcG9uc2VfYm9keRgM",
            "IAEoCRIxChNhZGRpdGlvbmFsX2JpbmRpbmdzGAsgAygLMhQuZ29vZ2xlLmFw",
            "aS5IdHRwUnVsZUIJCgdwYXR0ZXJuIi8KEUN1c3RvbUh0dHBQYXR0ZXJuEgwK",
            "BGtpbmQYASABKAkSDAoEcGF0aBgCIAEoCUJqCg5jb20uZ29vZ2xlLmFwaUIJ",
            "SHR0cFByb3RvUAFaQWdvb2dsZS5nb2xhbmcub3JnL2dlbnByb3RvL2dvb2ds",
            "ZWFwaXMvYXBpL2Fubm90YXRpb25zO2Fubm90YXRpb25z+AEBogIER0FQSWIG",
            "cHJvdG8z"));
      // The empty array means this descriptor depends on no other files. The order of the entries
      // fixes the MessageTypes indices, and each entry lists its property names in field order;
      // HttpRule also names its oneof, "Pattern".
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Api.Http), global::Google.Api.Http.Parser, new[]{ "Rules", "FullyDecodeReservedExpansion" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Api.HttpRule), global::Google.Api.HttpRule.Parser, new[]{ "Selector", "Get", "Put", "Post", "Delete", "Patch", "Custom", "Body", "ResponseBody", "AdditionalBindings" }, new[]{ "Pattern" }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Google.Api.CustomHttpPattern), global::Google.Api.CustomHttpPattern.Parser, new[]{ "Kind", "Path" }, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  /// <summary>
  /// Maps an RPC method to one or more HTTP REST API methods.
  /// </summary>
  public sealed class HttpRule : pb::IMessage<HttpRule> {
    /// <summary>Field number for the "selector" field.</summary>
    public const int SelectorFieldNumber = 1;
    /// <summary>Field number for the "get" field.</summary>
    public const int GetFieldNumber = 2;
    /// <summary>Field number for the "put" field.</summary>
    public const int PutFieldNumber = 3;
    /// <summary>Field number for the "post" field.</summary>
    public const int PostFieldNumber = 4;
    /// <summary>Field number for the "delete" field.</summary>
    public const int DeleteFieldNumber = 5;
    /// <summary>Field number for the "patch" field.</summary>
    public const int PatchFieldNumber = 6;
    /// <summary>Field number for the "custom" field.</summary>
    public const int CustomFieldNumber = 8;
    /// <summary>Field number for the "body" field.</summary>
    public const int BodyFieldNumber = 7;
    /// <summary>Field number for the "response_body" field.</summary>
    public const int ResponseBodyFieldNumber = 12;
    /// <summary>Field number for the "additional_bindings" field.</summary>
    public const int AdditionalBindingsFieldNumber = 11;

    /// <summary>
    /// A new rule has empty strings, no pattern (PatternCase None) and an empty bindings list.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public HttpRule() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public HttpRule(HttpRule other) : this() {
      // Strings are immutable, so assigning them is enough. The bindings list is cloned so that
      // the new rule gets its own list.
      selector_ = other.selector_;
      body_ = other.body_;
      responseBody_ = other.responseBody_;
      additionalBindings_ = other.additionalBindings_.Clone();
      // Only the active oneof case is copied, and each setter also sets patternCase_. When the
      // case is None, the copy keeps the default of None.
      switch (other.PatternCase) {
        case PatternOneofCase.Get:
          Get = other.Get;
          break;
        case PatternOneofCase.Put:
          Put = other.Put;
          break;
        case PatternOneofCase.Post:
          Post = other.Post;
          break;
        case PatternOneofCase.Delete:
          Delete = other.Delete;
          break;
        case PatternOneofCase.Patch:
          Patch = other.Patch;
          break;
        case PatternOneofCase.Custom:
          // Custom is cloned so that the two rules do not share the nested message.
          Custom = other.Custom.Clone();
          break;
      }

    }

    /// <summary>
    /// The factory gives each parse a fresh, empty HttpRule to fill.
    /// </summary>
    private static readonly pb::MessageParser<HttpRule> _parser = new pb::MessageParser<HttpRule>(() => new HttpRule());
    /// <summary>
    /// 90 is the tag for field 11 with wire type 2 (11 &lt;&lt; 3 | 2 = 90), so each nested rule is
    /// written and read as a length-prefixed message.
    /// </summary>
    private static readonly pb::FieldCodec<global::Google.Api.HttpRule> _repeated_additionalBindings_codec
        = pb::FieldCodec.ForMessage(90, global::Google.Api.HttpRule.Parser);
    /// <summary>
    /// Readonly, so the list is never replaced. Callers and the merge methods change it in place
    /// through AdditionalBindings.
    /// </summary>
    private readonly pbc::RepeatedField<global::Google.Api.HttpRule> additionalBindings_ = new pbc::RepeatedField<global::Google.Api.HttpRule>();
    /// <summary>
    /// These fields start as empty strings, and their setters reject null, so the Length checks in
    /// WriteTo, CalculateSize and GetHashCode never see null.
    /// </summary>
    private string body_ = "";
    private string responseBody_ = "";
    private string selector_ = "";

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<HttpRule> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 is the second type registered in HttpReflection's constructor, the HttpRule entry.
      get { return global::Google.Api.HttpReflection.Descriptor.MessageTypes[1]; }
    }

    /// <summary>
    /// Selects a method to which this rule applies.
    /// 
    /// Refer to [selector][google.api.DocumentationRule.selector] for syntax details.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Selector {
      get { return selector_; }
      set {
        // CheckNotNull throws on null, so clearing the selector means assigning "".
        selector_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// Maps to HTTP GET. Used for listing and getting information about
    /// resources.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Get {
      // Returns "" whenever another case is active. For example, after Post = "/v1/x", Get yields
      // "" rather than the POST path.
      get { return patternCase_ == PatternOneofCase.Get ? (string) pattern_ : ""; }
      set {
        // Replaces whatever the oneof held, even a Custom pattern. Assigning "" still sets the
        // case to Get, so WriteTo then writes an empty GET path.
        pattern_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        patternCase_ = PatternOneofCase.Get;
      }
    }

    /// <summary>
    /// Maps to HTTP PUT. Used for replacing a resource.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Put {
      get { return patternCase_ == PatternOneofCase.Put ? (string) pattern_ : ""; }
      set {
        pattern_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        patternCase_ = PatternOneofCase.Put;
      }
    }

    /// <summary>
    /// Maps to HTTP POST. Used for creating a resource or performing an action.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Post {
      get { return patternCase_ == PatternOneofCase.Post ? (string) pattern_ : ""; }
      set {
        pattern_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        patternCase_ = PatternOneofCase.Post;
      }
    }

    /// <summary>
    /// Maps to HTTP DELETE. Used for deleting a resource.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Delete {
      get { return patternCase_ == PatternOneofCase.Delete ? (string) pattern_ : ""; }
      set {
        pattern_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        patternCase_ = PatternOneofCase.Delete;
      }
    }

    /// <summary>
    /// Maps to HTTP PATCH. Used for updating a resource.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Patch {
      get { return patternCase_ == PatternOneofCase.Patch ? (string) pattern_ : ""; }
      set {
        pattern_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        patternCase_ = PatternOneofCase.Patch;
      }
    }

    /// <summary>
    /// The custom pattern is used for specifying an HTTP method that is not
    /// included in the `pattern` field, such as HEAD, or "*" to leave the
    /// HTTP method unspecified for this rule. The wild-card rule is useful
    /// for services that provide content to Web (HTML) clients.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Google.Api.CustomHttpPattern Custom {
      // Returns null unless the active case is Custom.
      get { return patternCase_ == PatternOneofCase.Custom ? (global::Google.Api.CustomHttpPattern) pattern_ : null; }
      set {
        pattern_ = value;
        // Unlike the string cases, this setter accepts null; null clears the oneof to None instead
        // of throwing.
        patternCase_ = value == null ? PatternOneofCase.None : PatternOneofCase.Custom;
      }
    }

    /// <summary>
    /// The name of the request field whose value is mapped to the HTTP body, or
    /// `*` for mapping all fields not captured by the path pattern to the HTTP
    /// body. NOTE: the referred field must not be a repeated field and must be
    /// present at the top-level of request message type.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string Body {
      get { return body_; }
      set {
        body_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// The name of the response field whose value is mapped to the HTTP body of
    /// response. Other response fields are ignored. When
    /// not set, the response message will be used as HTTP body of response.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public string ResponseBody {
      get { return responseBody_; }
      set {
        responseBody_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>
    /// Additional HTTP bindings for the selector. Nested bindings must
    /// not contain an `additional_bindings` field themselves (that is,
    /// the nesting may only be one level deep).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public pbc::RepeatedField<global::Google.Api.HttpRule> AdditionalBindings {
      // Has no setter; callers add and remove entries on the returned list itself.
      get { return additionalBindings_; }
    }

    /// <summary>
    /// Holds a string for the Get, Put, Post, Delete and Patch cases, a CustomHttpPattern for
    /// Custom, and null for None. patternCase_ says which one applies.
    /// </summary>
    private object pattern_;
    /// <summary>Enum of possible cases for the "pattern" oneof.</summary>
    public enum PatternOneofCase {
      /// <summary>
      /// Each value other than None equals the field number of its case, which lets GetHashCode mix
      /// the case in directly.
      /// </summary>
      None = 0,
      Get = 2,
      Put = 3,
      Post = 4,
      Delete = 5,
      Patch = 6,
      Custom = 8,
    }
    private PatternOneofCase patternCase_ = PatternOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public PatternOneofCase PatternCase {
      get { return patternCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public HttpRule Clone() {
      return new HttpRule(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(HttpRule other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // The inactive pattern getters all return "", so these string checks alone cannot tell Get =
      // "" apart from no pattern at all. The PatternCase check at the end settles that case.
      if (Selector != other.Selector) return false;
      if (Get != other.Get) return false;
      if (Put != other.Put) return false;
      if (Post != other.Post) return false;
      if (Delete != other.Delete) return false;
      if (Patch != other.Patch) return false;
      if (!object.Equals(Custom, other.Custom)) return false;
      if (Body != other.Body) return false;
      if (ResponseBody != other.ResponseBody) return false;
      // RepeatedField equality compares the lists element by element, in order.
      if(!additionalBindings_.Equals(other.additionalBindings_)) return false;
      if (PatternCase != other.PatternCase) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Fields are written in ascending field-number order, and empty strings are skipped. Tag 10
      // is field 1 with wire type 2 (1 << 3 | 2).
      if (Selector.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Selector);
      }
      // A oneof case is written whenever it is active, even if its string is empty. Only one of
      // these six branches can match.
      if (patternCase_ == PatternOneofCase.Get) {
        output.WriteRawTag(18);
        output.WriteString(Get);
      }
      if (patternCase_ == PatternOneofCase.Put) {
        output.WriteRawTag(26);
        output.WriteString(Put);
      }
      if (patternCase_ == PatternOneofCase.Post) {
        output.WriteRawTag(34);
        output.WriteString(Post);
      }
      if (patternCase_ == PatternOneofCase.Delete) {
        output.WriteRawTag(42);
        output.WriteString(Delete);
      }
      if (patternCase_ == PatternOneofCase.Patch) {
        output.WriteRawTag(50);
        output.WriteString(Patch);
      }
      // Body (field 7, tag 58) comes before Custom (field 8, tag 66) to keep the ascending order.
      if (Body.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(Body);
      }
      if (patternCase_ == PatternOneofCase.Custom) {
        output.WriteRawTag(66);
        output.WriteMessage(Custom);
      }
      // Writes each nested rule under tag 90 with a length prefix. Writes nothing if the list is
      // empty.
      additionalBindings_.WriteTo(output, _repeated_additionalBindings_codec);
      // Tag 98 is field 12 with wire type 2 (12 << 3 | 2).
      if (ResponseBody.Length != 0) {
        output.WriteRawTag(98);
        output.WriteString(ResponseBody);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Must match the conditions in WriteTo exactly. Each "1 +" counts the one-byte tag, since
      // every tag value here is below 128.
      int size = 0;
      if (Selector.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Selector);
      }
      if (patternCase_ == PatternOneofCase.Get) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Get);
      }
      if (patternCase_ == PatternOneofCase.Put) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Put);
      }
      if (patternCase_ == PatternOneofCase.Post) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Post);
      }
      if (patternCase_ == PatternOneofCase.Delete) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Delete);
      }
      if (patternCase_ == PatternOneofCase.Patch) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Patch);
      }
      if (patternCase_ == PatternOneofCase.Custom) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Custom);
      }
      if (Body.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Body);
      }
      if (ResponseBody.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ResponseBody);
      }
      // Adds each nested rule's tag, length prefix and body.
      size += additionalBindings_.CalculateSize(_repeated_additionalBindings_codec);
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(HttpRule other) {
      // Merging null does nothing.
      if (other == null) {
        return;
      }
      // Only non-empty strings overwrite, so an empty value in other never erases a value that is
      // already set.
      if (other.Selector.Length != 0) {
        Selector = other.Selector;
      }
      if (other.Body.Length != 0) {
        Body = other.Body;
      }
      if (other.ResponseBody.Length != 0) {
        ResponseBody = other.ResponseBody;
      }
      // Appends other's bindings after the existing ones; it never replaces or removes any.
      additionalBindings_.Add(other.additionalBindings_);
      // A string case in other overwrites any pattern held here. For Custom, the existing Custom
      // is merged into only if this rule already holds Custom. Otherwise the getter returns null,
      // a new empty pattern replaces the current one, and other's fields are merged into it.
      switch (other.PatternCase) {
        case PatternOneofCase.Get:
          Get = other.Get;
          break;
        case PatternOneofCase.Put:
          Put = other.Put;
          break;
        case PatternOneofCase.Post:
          Post = other.Post;
          break;
        case PatternOneofCase.Delete:
          Delete = other.Delete;
          break;
        case PatternOneofCase.Patch:
          Patch = other.Patch;
          break;
        case PatternOneofCase.Custom:
          if (Custom == null) {
            Custom = new global::Google.Api.CustomHttpPattern();
          }
          Custom.MergeFrom(other.Custom);
          break;
      }
    }

    /// <summary>
    /// Reads tags until ReadTag returns 0 at the end of the input. Unrecognized tags are skipped
    /// and not kept.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          // If a scalar or string field appears more than once, the last value read wins. The same
          // holds across the pattern cases, since each setter replaces the oneof.
          case 10: {
            Selector = input.ReadString();
            break;
          }
          case 18: {
            Get = input.ReadString();
            break;
          }
          case 26: {
            Put = input.ReadString();
            break;
          }
          case 34: {
            Post = input.ReadString();
            break;
          }
          case 42: {
            Delete = input.ReadString();
            break;
          }
          case 50: {
            Patch = input.ReadString();
            break;
          }
          case 58: {
            Body = input.ReadString();
            break;
          }
          // If Custom is already active, for example from an earlier occurrence, its fields are
          // copied in first and the new ones laid over them. Otherwise parsing starts from an
          // empty pattern, which replaces any string case.
          case 66: {
            global::Google.Api.CustomHttpPattern subBuilder = new global::Google.Api.CustomHttpPattern();
            if (patternCase_ == PatternOneofCase.Custom) {
              subBuilder.MergeFrom(Custom);
            }
            input.ReadMessage(subBuilder);
            Custom = subBuilder;
            break;
          }
          case 90: {
            // Each occurrence of tag 90 appends the nested rules read there to the list.
            additionalBindings_.AddEntriesFrom(input, _repeated_additionalBindings_codec);
            break;
          }
          case 98: {
            ResponseBody = input.ReadString();
            break;
          }
        }
      }
    }

    /// <summary>
    /// Resets the case and drops the held value together, so every pattern getter then returns ""
    /// or null.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearPattern() {
      patternCase_ = PatternOneofCase.None;
      pattern_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as HttpRule);
    }

    /// <summary>
    /// Uses the same inputs as Equals, so equal rules hash alike. XOR-ing in the case number
    /// separates Get = "" (hash ^ 2) from no pattern (hash ^ 0).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      if (Selector.Length != 0) hash ^= Selector.GetHashCode();
      if (patternCase_ == PatternOneofCase.Get) hash ^= Get.GetHashCode();
      if (patternCase_ == PatternOneofCase.Put) hash ^= Put.GetHashCode();
      if (patternCase_ == PatternOneofCase.Post) hash ^= Post.GetHashCode();
      if (patternCase_ == PatternOneofCase.Delete) hash ^= Delete.GetHashCode();
      if (patternCase_ == PatternOneofCase.Patch) hash ^= Patch.GetHashCode();
      if (patternCase_ == PatternOneofCase.Custom) hash ^= Custom.GetHashCode();
      if (Body.Length != 0) hash ^= Body.GetHashCode();
      if (ResponseBody.Length != 0) hash ^= ResponseBody.GetHashCode();
      hash ^= additionalBindings_.GetHashCode();
      hash ^= (int) patternCase_;
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Gives a JSON rendering of the message, which makes it useful for logging and debugging.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }
  }
  #endregion

}

#endregion Designer generated code
