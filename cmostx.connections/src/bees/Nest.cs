/*
 * Registers a descriptor for six message types and implements one of them, AddJobRequest, a
 * six-field message that can be copied, compared, hashed, sized, merged and read from or written
 * to the binary wire format. NestReflection's static constructor builds the descriptor once, and
 * AddJobRequest.Descriptor reads its own entry from it by position. Writing goes WriteTo →
 * InternalWriteTo, and reading goes MergeFrom(CodedInputStream) → InternalMergeFrom. CalculateSize
 * must count exactly the bytes InternalWriteTo emits, and both skip any field left at its default
 * value, so the read, write, size and hash paths stay in step.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace cmostx.connections.bees {

  /// <summary>Holder for reflection information generated from nest.proto</summary>
  public static partial class NestReflection {

    #region Descriptor
    /// <summary>File descriptor for nest.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only by the static constructor, which the runtime runs before the first read of
    /// Descriptor, so callers never see it unset.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Decodes the embedded descriptor bytes and links them to the Timestamp descriptor, which must
    /// be passed as a dependency before FromGeneratedCode can resolve the fields that use that
    /// type.
    /// </summary>
    static NestReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CgpuZXN0LnByb3RvGh9nb29nbGUvcHJvdG9idWYvdGltZXN0YW1wLnByb3RvIpkBCg1BZGRKb2JSZXF1",
            "ZXN0EhMKC0V4ZUZ1bGxQYXRoGAEgASgJEhMKC0RhdEZ1bGxQYXRoGAIgASgJEg4KBlBhcmVudBgDIAEo",
            "CRIWCg5QYXJlbnRGdWxsUGF0aBgEIAEoCRIaChJQcm9jZXNzb3JzUmVxdWlyZWQYBSABKAUSGgoSQWRk",
            "aXRpb25hbFN3aXRjaGVzGAYgASgJIh4KDUpvYklkZW50aWZpZXISDQoFSm9iSUQYASABKAUiuAEKEUpv",
            "YlN0YXR1c1Jlc3BvbnNlEhkKEUV4ZWN1dGluZ0NvbXB1dGVyGAEgASgJEg4KBlN0YXR1cxgCIAEoBRIV",
            "Cg1TdGF0dXNNZXNzYWdlGAMgASgJEi8KC1RpbWVTdGFydGVkGAQgASgLMhouZ29vZ2xlLnByb3RvYnVm",
            "LlRpbWVzdGFtcBIwCgxUaW1lRmluaXNoZWQYBSABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1w",
            "IiEKDkFjdGlvblJlc3BvbnNlEg8KB1N1Y2Nlc3MYASABKAgiKgoVT3ZlcndyaXRlQ29yZXNSZXF1ZXN0",
            "EhEKCU5Db3Jlc05ldxgBIAEoBSIrChZPdmVyd3JpdGVDb3Jlc1Jlc3BvbnNlEhEKCU5Db3Jlc09sZBgB",
            "IAEoBTKWAgoETmVzdBIoCgZBZGRKb2ISDi5BZGRKb2JSZXF1ZXN0Gg4uSm9iSWRlbnRpZmllchIyCgxH",
            "ZXRKb2JTdGF0dXMSDi5Kb2JJZGVudGlmaWVyGhIuSm9iU3RhdHVzUmVzcG9uc2USMgoPS2lsbEltbWVk",
            "aWF0ZWx5Eg4uSm9iSWRlbnRpZmllchoPLkFjdGlvblJlc3BvbnNlEjEKDkNsZWFySm9iUmVjb3JkEg4u",
            "Sm9iSWRlbnRpZmllchoPLkFjdGlvblJlc3BvbnNlEkkKFk92ZXJ3cml0ZVBoeXNpY2FsQ29yZXMSFi5P",
            "dmVyd3JpdGVDb3Jlc1JlcXVlc3QaFy5PdmVyd3JpdGVDb3Jlc1Jlc3BvbnNlQhqqAhdjbW9zdHguY29u",
            "bmVjdGlvbnMuYmVlc2IGcHJvdG8z"));
      // The type-info entries must appear in the same order as the messages in the descriptor, and
      // each name array must follow its message's field order, because lookups such as
      // MessageTypes[0] and property binding go by position.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::cmostx.connections.bees.AddJobRequest), global::cmostx.connections.bees.AddJobRequest.Parser, new[]{ "ExeFullPath", "DatFullPath", "Parent", "ParentFullPath", "ProcessorsRequired", "AdditionalSwitches" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::cmostx.connections.bees.JobIdentifier), global::cmostx.connections.bees.JobIdentifier.Parser, new[]{ "JobID" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::cmostx.connections.bees.JobStatusResponse), global::cmostx.connections.bees.JobStatusResponse.Parser, new[]{ "ExecutingComputer", "Status", "StatusMessage", "TimeStarted", "TimeFinished" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::cmostx.connections.bees.ActionResponse), global::cmostx.connections.bees.ActionResponse.Parser, new[]{ "Success" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::cmostx.connections.bees.OverwriteCoresRequest), global::cmostx.connections.bees.OverwriteCoresRequest.Parser, new[]{ "NCoresNew" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::cmostx.connections.bees.OverwriteCoresResponse), global::cmostx.connections.bees.OverwriteCoresResponse.Parser, new[]{ "NCoresOld" }, null, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  public sealed partial class AddJobRequest : pb::IMessage<AddJobRequest>, pb::IBufferMessage {
    /// <summary>
    /// The factory hands the parser a fresh, empty instance for each parse, so parsed messages
    /// never share state.
    /// </summary>
    private static readonly pb::MessageParser<AddJobRequest> _parser = new pb::MessageParser<AddJobRequest>(() => new AddJobRequest());
    /// <summary>
    /// Stays null until a tag with no matching case is read; the kept bytes are written back out on
    /// serialization, so unrecognised data survives a round trip.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AddJobRequest> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // AddJobRequest is entry 0, matching its first place in the type-info list above.
      get { return global::cmostx.connections.bees.NestReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AddJobRequest() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AddJobRequest(AddJobRequest other) : this() {
      // Sharing string references is harmless because strings are immutable.
      exeFullPath_ = other.exeFullPath_;
      datFullPath_ = other.datFullPath_;
      parent_ = other.parent_;
      parentFullPath_ = other.parentFullPath_;
      processorsRequired_ = other.processorsRequired_;
      additionalSwitches_ = other.additionalSwitches_;
      // The unknown-field set is mutable, so it is cloned, and changes to the copy cannot reach
      // the original.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AddJobRequest Clone() {
      return new AddJobRequest(this);
    }

    /// <summary>Field number for the "ExeFullPath" field.</summary>
    public const int ExeFullPathFieldNumber = 1;
    /// <summary>
    /// An empty string means the field is absent: it is not written and does not change the hash,
    /// and the setter's null check keeps it from ever being null.
    /// </summary>
    private string exeFullPath_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ExeFullPath {
      get { return exeFullPath_; }
      set {
        // A null value throws ArgumentNullException instead of being stored, so the Length checks
        // elsewhere never meet null.
        exeFullPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "DatFullPath" field.</summary>
    public const int DatFullPathFieldNumber = 2;
    private string datFullPath_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string DatFullPath {
      get { return datFullPath_; }
      set {
        datFullPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "Parent" field.</summary>
    public const int ParentFieldNumber = 3;
    private string parent_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Parent {
      get { return parent_; }
      set {
        parent_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "ParentFullPath" field.</summary>
    public const int ParentFullPathFieldNumber = 4;
    private string parentFullPath_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ParentFullPath {
      get { return parentFullPath_; }
      set {
        parentFullPath_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "ProcessorsRequired" field.</summary>
    public const int ProcessorsRequiredFieldNumber = 5;
    /// <summary>
    /// Zero doubles as "absent", so a request for 0 processors cannot be told apart from one with
    /// no value set.
    /// </summary>
    private int processorsRequired_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int ProcessorsRequired {
      get { return processorsRequired_; }
      set {
        // Any int is accepted, including negatives, which the int32 varint encoding writes as ten
        // bytes.
        processorsRequired_ = value;
      }
    }

    /// <summary>Field number for the "AdditionalSwitches" field.</summary>
    public const int AdditionalSwitchesFieldNumber = 6;
    private string additionalSwitches_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string AdditionalSwitches {
      get { return additionalSwitches_; }
      set {
        additionalSwitches_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as AddJobRequest);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AddJobRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String != compares by ordinal value, so paths differing only in letter case are unequal.
      if (ExeFullPath != other.ExeFullPath) return false;
      if (DatFullPath != other.DatFullPath) return false;
      if (Parent != other.Parent) return false;
      if (ParentFullPath != other.ParentFullPath) return false;
      if (ProcessorsRequired != other.ProcessorsRequired) return false;
      if (AdditionalSwitches != other.AdditionalSwitches) return false;
      // The static Equals treats two null unknown-field sets as equal and one null set as unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in only non-default fields, so two equal messages always hash alike,
      // while an all-default message hashes to 1.
      int hash = 1;
      if (ExeFullPath.Length != 0) hash ^= ExeFullPath.GetHashCode();
      if (DatFullPath.Length != 0) hash ^= DatFullPath.GetHashCode();
      if (Parent.Length != 0) hash ^= Parent.GetHashCode();
      if (ParentFullPath.Length != 0) hash ^= ParentFullPath.GetHashCode();
      if (ProcessorsRequired != 0) hash ^= ProcessorsRequired.GetHashCode();
      if (AdditionalSwitches.Length != 0) hash ^= AdditionalSwitches.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes back into InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each tag is the field number shifted left three bits, ORed with the wire type; for field
      // 1, a length-delimited string: (1 << 3) | 2 = 10.
      if (ExeFullPath.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ExeFullPath);
      }
      if (DatFullPath.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(DatFullPath);
      }
      if (Parent.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(Parent);
      }
      if (ParentFullPath.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(ParentFullPath);
      }
      if (ProcessorsRequired != 0) {
        // Field 5 is a varint, wire type 0: (5 << 3) | 0 = 40.
        output.WriteRawTag(40);
        output.WriteInt32(ProcessorsRequired);
      }
      if (AdditionalSwitches.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(AdditionalSwitches);
      }
      // Unknown fields go after every known field, whatever their original position in the input.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must agree byte for byte with InternalWriteTo. Every tag here fits in one byte, hence each
      // "1 +". For ExeFullPath "ab": 1 tag byte + 1 length byte + 2 UTF-8 bytes = 4.
      int size = 0;
      if (ExeFullPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ExeFullPath);
      }
      if (DatFullPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DatFullPath);
      }
      if (Parent.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Parent);
      }
      if (ParentFullPath.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ParentFullPath);
      }
      if (ProcessorsRequired != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(ProcessorsRequired);
      }
      if (AdditionalSwitches.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(AdditionalSwitches);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AddJobRequest other) {
      // Merging from null is a no-op, not an error.
      if (other == null) {
        return;
      }
      // Only non-default values overwrite, so a merge can set a field but never clear it back to
      // empty or zero.
      if (other.ExeFullPath.Length != 0) {
        ExeFullPath = other.ExeFullPath;
      }
      if (other.DatFullPath.Length != 0) {
        DatFullPath = other.DatFullPath;
      }
      if (other.Parent.Length != 0) {
        Parent = other.Parent;
      }
      if (other.ParentFullPath.Length != 0) {
        ParentFullPath = other.ParentFullPath;
      }
      if (other.ProcessorsRequired != 0) {
        ProcessorsRequired = other.ProcessorsRequired;
      }
      if (other.AdditionalSwitches.Length != 0) {
        AdditionalSwitches = other.AdditionalSwitches;
      }
      // Unknown fields from both messages are combined, not replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage routes into InternalMergeFrom below, which updates this instance in place
      // rather than resetting it.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Runtime.CompilerServices.CompilerGenerated, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 once the input is used up, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
          // Catches both unknown field numbers and known fields with an unexpected wire type;
          // field 1 sent as a varint arrives as tag (1 << 3) | 0 = 8 and is kept as unknown data.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If a field appears more than once, the last value read wins.
            ExeFullPath = input.ReadString();
            break;
          }
          case 18: {
            DatFullPath = input.ReadString();
            break;
          }
          case 26: {
            Parent = input.ReadString();
            break;
          }
          case 34: {
            ParentFullPath = input.ReadString();
            break;
          }
          case 40: {
            // A value sent with more bits than fit is cut down to 32 bits by ReadInt32.
            ProcessorsRequired = input.ReadInt32();
            break;
          }
          case 50: {
            AdditionalSwitches = input.ReadString();
            break;
          }
        }
      }
    }

  }
  #endregion
}

#endregion Designer generated code
