/*
 * Defines DeviceLocation, a protobuf message whose only content is a one-case oneof holding a
 * LatLng coordinates message. The oneof is stored as an object plus a case enum, and assigning
 * null to Coordinates returns the case to None. Serialization, size calculation, parsing, equality
 * and hashing all check the case before touching the value. Its descriptor is the entry at
 * position 15 of EmbeddedAssistantReflection's file descriptor.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Google.Assistant.Embedded.V1Alpha2 {

  /// <summary>
  /// Information about the device's location.
  /// </summary>
  public sealed class DeviceLocation : pb::IMessage<DeviceLocation> {
    /// <summary>Field number for the "coordinates" field.</summary>
    public const int CoordinatesFieldNumber = 1;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DeviceLocation() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DeviceLocation(DeviceLocation other) : this() {
      // When coordinates are present, they are cloned so that the copy does not share the LatLng
      // instance. Otherwise the copy keeps the case None.
      switch (other.TypeCase) {
        case TypeOneofCase.Coordinates:
          Coordinates = other.Coordinates.Clone();
          break;
      }
    }

    private static readonly pb::MessageParser<DeviceLocation> _parser = new pb::MessageParser<DeviceLocation>(() => new DeviceLocation());

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pb::MessageParser<DeviceLocation> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public static pbr::MessageDescriptor Descriptor {
      // Position 15 in that file descriptor's message list is the entry for this type.
      get { return global::Google.Assistant.Embedded.V1Alpha2.EmbeddedAssistantReflection.Descriptor.MessageTypes[15]; }
    }

    /// <summary>
    /// Latitude and longitude of the device.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public global::Google.Type.LatLng Coordinates {
      // Returns null unless the case is Coordinates.
      get { return typeCase_ == TypeOneofCase.Coordinates ? (global::Google.Type.LatLng) type_ : null; }
      set {
        type_ = value;
        // Assigning null clears the oneof rather than throwing.
        typeCase_ = value == null ? TypeOneofCase.None : TypeOneofCase.Coordinates;
      }
    }

    /// <summary>
    /// Holds the LatLng when the case is Coordinates, and null otherwise.
    /// </summary>
    private object type_;
    /// <summary>Enum of possible cases for the "type" oneof.</summary>
    public enum TypeOneofCase {
      None = 0,
      Coordinates = 1,
    }
    private TypeOneofCase typeCase_ = TypeOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public TypeOneofCase TypeCase {
      get { return typeCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public DeviceLocation Clone() {
      return new DeviceLocation(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(DeviceLocation other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(Coordinates, other.Coordinates)) return false;
      // Checked after Coordinates, which also separates a set-but-empty value from no value.
      if (TypeCase != other.TypeCase) return false;
      return true;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // Tag 10 is field 1 with wire type 2. An empty LatLng is still written, with length 0,
      // whenever the case is set.
      if (typeCase_ == TypeOneofCase.Coordinates) {
        output.WriteRawTag(10);
        output.WriteMessage(Coordinates);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      int size = 0;
      if (typeCase_ == TypeOneofCase.Coordinates) {
        // One tag byte plus the length prefix and the message bytes.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Coordinates);
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(DeviceLocation other) {
      // Merging null does nothing.
      if (other == null) {
        return;
      }
      switch (other.TypeCase) {
        case TypeOneofCase.Coordinates:
          // Merges field by field into the existing coordinates, or into a new LatLng when none
          // are set.
          if (Coordinates == null) {
            Coordinates = new global::Google.Type.LatLng();
          }
          Coordinates.MergeFrom(other.Coordinates);
          break;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      uint tag;
      // Stops when ReadTag returns 0. Unknown tags are skipped.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            input.SkipLastField();
            break;
          case 10: {
            global::Google.Type.LatLng subBuilder = new global::Google.Type.LatLng();
            // A repeated occurrence of field 1 is merged on top of the coordinates already read,
            // rather than replacing them outright.
            if (typeCase_ == TypeOneofCase.Coordinates) {
              subBuilder.MergeFrom(Coordinates);
            }
            input.ReadMessage(subBuilder);
            Coordinates = subBuilder;
            break;
          }
        }
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void ClearType() {
      // Resets the case and drops the value together.
      typeCase_ = TypeOneofCase.None;
      type_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      return Equals(other as DeviceLocation);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      int hash = 1;
      // XOR-ing in the case number keeps a set-but-empty value from hashing like no value.
      if (typeCase_ == TypeOneofCase.Coordinates) hash ^= Coordinates.GetHashCode();
      hash ^= (int) typeCase_;
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }
  }

}

#endregion Designer generated code
