/*
 * Holds one enum choosing the visual response mode and moves it to and from protobuf wire format.
 * The zero value Unspecified is the default and counts as unset, so WriteTo, CalculateSize,
 * GetHashCode and the message MergeFrom all treat it as absent. A message left at Unspecified
 * therefore serializes to zero bytes and hashes to 1.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// Specifies how to format the visual Assistant response.
  /// </summary>
  public sealed class ScreenOutConfig : pb::IMessage<ScreenOutConfig> {
    /// <summary>
    /// Shared parser that builds an empty instance for each parse and then runs the stream
    /// MergeFrom on it.
    /// </summary>
    private static readonly pb::MessageParser<ScreenOutConfig> _parser = new pb::MessageParser<ScreenOutConfig>(() => new ScreenOutConfig());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ScreenOutConfig() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ScreenOutConfig(ScreenOutConfig other) : this() {
      // Enums are value types, so this one assignment makes Clone fully independent of the source.
      screenMode_ = other.screenMode_;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<ScreenOutConfig> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Index 6 must match this message's slot among the message types in the
      // EmbeddedAssistantReflection descriptor.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[6]; }
    }

    /// <summary>Field number for the "screen_mode" field.</summary>
    public const int ScreenModeFieldNumber = 1;
    /// <summary>
    /// Starts at 0, which is Unspecified, the unset state.
    /// </summary>
    private global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig.Types.ScreenMode screenMode_ = 0;
    /// <summary>
    /// The mode to use for visual responses.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig.Types.ScreenMode ScreenMode {
      get { return screenMode_; }
      set {
        screenMode_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public ScreenOutConfig Clone() {
      return new ScreenOutConfig(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as ScreenOutConfig);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(ScreenOutConfig other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Enum values compare by their underlying number, so unnamed numbers read from the wire
      // still compare correctly.
      if (ScreenMode != other.ScreenMode) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // Only a set mode contributes, so every instance left at Unspecified gets the same hash.
      if (ScreenMode != global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig.Types.ScreenMode.Unspecified) hash ^= ScreenMode.GetHashCode();
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      if (ScreenMode != global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig.Types.ScreenMode.Unspecified) {
        // Tag 8 is field 1 with wire type 0; the enum goes out as its int value in varint form.
        output.WriteRawTag(8);
        output.WriteEnum((int) ScreenMode);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (ScreenMode != global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig.Types.ScreenMode.Unspecified) {
        // One tag byte plus the varint size; Off (1) and Playing (3) each fit in one varint byte,
        // so a set mode costs 2 bytes.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ScreenMode);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(ScreenOutConfig other) {
      if (other == null) {
        return;
      }
      // Unspecified never overwrites, so merging cannot clear a mode that is already set.
      if (other.ScreenMode != global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig.Types.ScreenMode.Unspecified) {
        ScreenMode = other.ScreenMode;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Tags other than 8 are skipped and not stored, so writing the message again drops
            // them.
            input.SkipLastField();
            break;
          case 8: {
            // The int read is cast without a check and assigned straight to the field, so a number
            // with no named member, such as 2, is kept and written out again unchanged.
            screenMode_ = (global::Google.Assistant.Embedded.V1Alpha2.ScreenOutConfig.Types.ScreenMode) input.ReadEnum();
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the ScreenOutConfig message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static class Types {
      /// <summary>
      /// Possible modes for visual Assistant responses.
      /// </summary>
      public enum ScreenMode {
        /// <summary>
        /// Zero is the default and the value every method above treats as unset.
        /// </summary>
        [pbr::OriginalName("SCREEN_MODE_UNSPECIFIED")] Unspecified = 0,
        [pbr::OriginalName("OFF")] Off = 1,
        /// <summary>
        /// No member has the value 2; the numbers are what travel on the wire, so renumbering a
        /// member would change how existing data is read.
        /// </summary>
        [pbr::OriginalName("PLAYING")] Playing = 3,
      }

    }
    #endregion

  }
}

#endregion Designer generated code
