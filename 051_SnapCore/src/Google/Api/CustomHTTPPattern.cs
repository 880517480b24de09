/*
 * A protobuf message with two string fields, kind and path, serialized by hand against the
 * Google.Protobuf runtime. The parser creates empty instances and fills them through
 * MergeFrom(CodedInputStream). WriteTo and CalculateSize must agree on which fields are emitted,
 * and both skip a field that holds the empty string, which is also its default. Equality, hashing
 * and message merging follow the same rule that an empty string counts as unset.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace Google.Api
{
    /// <summary>
    /// A custom pattern is used for defining custom HTTP verb.
    /// </summary>
    public sealed class CustomHttpPattern : pb::IMessage<CustomHttpPattern> {
      private static readonly pb::MessageParser<CustomHttpPattern> _parser = new pb::MessageParser<CustomHttpPattern>(() => new CustomHttpPattern());
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pb::MessageParser<CustomHttpPattern> Parser { get { return _parser; } }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public static pbr::MessageDescriptor Descriptor {
        // The descriptor is taken by position from the HttpReflection file descriptor, so the
        // message order there must match.
        get { return HttpReflection.Descriptor.MessageTypes[2]; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      pbr::MessageDescriptor pb::IMessage.Descriptor {
        get { return Descriptor; }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public CustomHttpPattern() {
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public CustomHttpPattern(CustomHttpPattern other) : this() {
        kind_ = other.kind_;
        path_ = other.path_;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public CustomHttpPattern Clone() {
        return new CustomHttpPattern(this);
      }

      /// <summary>Field number for the "kind" field.</summary>
      public const int KindFieldNumber = 1;
      private string kind_ = "";
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public string Kind {
        get { return kind_; }
        set {
          // Null is rejected, so Kind is never null and the Length checks below cannot hit a null.
          kind_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      /// <summary>Field number for the "path" field.</summary>
      public const int PathFieldNumber = 2;
      private string path_ = "";
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public string Path {
        get { return path_; }
        set {
          path_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override bool Equals(object other) {
        return Equals(other as CustomHttpPattern);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public bool Equals(CustomHttpPattern other) {
        if (ReferenceEquals(other, null)) {
          return false;
        }
        if (ReferenceEquals(other, this)) {
          return true;
        }
        if (Kind != other.Kind) return false;
        if (Path != other.Path) return false;
        return true;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override int GetHashCode() {
        // Empty fields leave the hash at 1, so two default instances hash alike, which matches
        // Equals.
        int hash = 1;
        if (Kind.Length != 0) hash ^= Kind.GetHashCode();
        if (Path.Length != 0) hash ^= Path.GetHashCode();
        return hash;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override string ToString() {
        return pb::JsonFormatter.ToDiagnosticString(this);
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void WriteTo(pb::CodedOutputStream output) {
        if (Kind.Length != 0) {
          // Tag 10 is field 1 with wire type 2 (length-delimited), since (1 << 3) | 2 = 10. Field
          // 2 gives 18 in the same way.
          output.WriteRawTag(10);
          output.WriteString(Kind);
        }
        if (Path.Length != 0) {
          output.WriteRawTag(18);
          output.WriteString(Path);
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public int CalculateSize() {
        int size = 0;
        if (Kind.Length != 0) {
          // Adds one byte for the tag plus the length prefix and the UTF-8 bytes. For a Kind of
          // "HEAD" that is 1 + 1 + 4 = 6.
          size += 1 + pb::CodedOutputStream.ComputeStringSize(Kind);
        }
        if (Path.Length != 0) {
          size += 1 + pb::CodedOutputStream.ComputeStringSize(Path);
        }
        return size;
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(CustomHttpPattern other) {
        if (other == null) {
          return;
        }
        // Empty strings in other never overwrite existing values, which is how an unset proto3
        // field behaves.
        if (other.Kind.Length != 0) {
          Kind = other.Kind;
        }
        if (other.Path.Length != 0) {
          Path = other.Path;
        }
      }

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
      public void MergeFrom(pb::CodedInputStream input) {
        uint tag;
        // ReadTag returns 0 at the end of input, which ends the loop. If a field repeats, its last
        // value wins.
        while ((tag = input.ReadTag()) != 0) {
          switch(tag) {
            default:
              // Unknown fields are skipped and not kept, so they are lost when the message is
              // serialized again.
              input.SkipLastField();
              break;
            case 10: {
              Kind = input.ReadString();
              break;
            }
            case 18: {
              Path = input.ReadString();
              break;
            }
          }
        }
      }
    }
}
