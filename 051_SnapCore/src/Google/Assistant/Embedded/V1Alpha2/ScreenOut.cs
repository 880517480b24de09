#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// The visual response to the query, when screen output is enabled. Written for this build from embedded_assistant.proto's descriptor in StubFile.cs.
  /// </summary>
  public sealed class ScreenOut : pb::IMessage<ScreenOut> {
    private static readonly pb::MessageParser<ScreenOut> _parser = new pb::MessageParser<ScreenOut>(() => new ScreenOut());

    public ScreenOut() {
    }

    public ScreenOut(ScreenOut other) : this() {
      format_ = other.format_;
      data_ = other.data_;
    }

    public static pb::MessageParser<ScreenOut> Parser { get { return _parser; } }

    public static pbr::MessageDescriptor Descriptor {
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[10]; }
    }

    /// <summary>Field number for the "format" field.</summary>
    public const int FormatFieldNumber = 1;
    private global::Google.Assistant.Embedded.V1Alpha2.ScreenOut.Types.Format format_ = 0;
    public global::Google.Assistant.Embedded.V1Alpha2.ScreenOut.Types.Format Format {
      get { return format_; }
      set {
        format_ = value;
      }
    }

    /// <summary>Field number for the "data" field.</summary>
    public const int DataFieldNumber = 2;
    private pb::ByteString data_ = pb::ByteString.Empty;
    public pb::ByteString Data {
      get { return data_; }
      set {
        data_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public ScreenOut Clone() {
      return new ScreenOut(this);
    }

    public override bool Equals(object other) {
      return Equals(other as ScreenOut);
    }

    public bool Equals(ScreenOut other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Format != other.Format) return false;
      if (Data != other.Data) return false;
      return true;
    }

    public override int GetHashCode() {
      int hash = 1;
      if (Format != global::Google.Assistant.Embedded.V1Alpha2.ScreenOut.Types.Format.Unspecified) hash ^= Format.GetHashCode();
      if (Data.Length != 0) hash ^= Data.GetHashCode();
      return hash;
    }

    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(pb::CodedOutputStream output) {
      if (Format != global::Google.Assistant.Embedded.V1Alpha2.ScreenOut.Types.Format.Unspecified) {
        output.WriteRawTag(8);
        output.WriteEnum((int) Format);
      }
      if (Data.Length != 0) {
        output.WriteRawTag(18);
        output.WriteBytes(Data);
      }
    }

    public int CalculateSize() {
      int size = 0;
      if (Format != global::Google.Assistant.Embedded.V1Alpha2.ScreenOut.Types.Format.Unspecified) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Format);
      }
      if (Data.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(Data);
      }
      return size;
    }

    public void MergeFrom(ScreenOut other) {
      if (other == null) {
        return;
      }
      if (other.Format != global::Google.Assistant.Embedded.V1Alpha2.ScreenOut.Types.Format.Unspecified) {
        Format = other.Format;
      }
      if (other.Data.Length != 0) {
        Data = other.Data;
      }
    }

    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 8: {
            Format = (global::Google.Assistant.Embedded.V1Alpha2.ScreenOut.Types.Format) input.ReadEnum();
            break;
          }
          case 18: {
            Data = input.ReadBytes();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the ScreenOut message type.</summary>
    public static class Types {
      /// <summary>
      /// Possible formats of the screen data.
      /// </summary>
      public enum Format {
        [pbr::OriginalName("FORMAT_UNSPECIFIED")] Unspecified = 0,
        [pbr::OriginalName("HTML")] Html = 1,
      }

    }
    #endregion

  }
}

#endregion Designer generated code
