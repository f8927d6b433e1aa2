/*
 * Builds the protobuf file descriptor for the Protocol message types once per process and exposes
 * it through a static property. The static constructor decodes an embedded base64 blob and links
 * it to the descriptor from ModelReflection as a dependency. It then registers each generated
 * message class with its parser, its property names and its oneof names, so that reflection can
 * map descriptor fields to CLR members. All of this runs in the type initializer, so the first
 * read of Descriptor triggers it.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Protocol {

  /// <summary>Holder for reflection information generated from protocol.proto</summary>
  public static class ProtocolReflection {
    #region Descriptor
    /// <summary>
    /// Set only by the static constructor and not reassigned in the code shown, so every caller
    /// sees the same descriptor instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;
    public static pbr::FileDescriptor Descriptor {
      // C# runs the static constructor before this getter is first used. If building the
      // descriptor throws, callers get a TypeInitializationException rather than a null.
      get => descriptor;
    }
    static ProtocolReflection() {
      // The literal pieces are joined into one base64 string holding the serialized descriptor;
      // the $ prefixes have no placeholders, so nothing is substituted. Convert.FromBase64String
      // throws FormatException if any piece is edited into invalid base64.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          $"Cg5wcm90b2NvbC5wcm90bxIIcHJvdG9jb2waC21vZGVsLnByb3RvIrwCCgdS" +
          $"ZXF1ZXN0EjoKDGNhcGFiaWxpdGllcxgBIAEoCzIiLnByb3RvY29sLkJvYXJk" +
          $"Q2FwYWJpbGl0aWVzUmVxdWVzdEgAEjYKBmNvbmZpZxgCIAEoCzIkLnByb3Rv" +
          $"Y29sLkRldmljZUNvbmZpZ3VyYXRpb25SZXF1ZXN0SAASJwoFc3RhcnQYAyAB" +
          $"KAsyFi5wcm90b2NvbC5TdGFydFJlcXVlc3RIABIlCgRzdG9wGAQgASgLMhUu" +
          $"cHJvdG9jb2wuU3RvcFJlcXVlc3RIABI4Cg53YXRjaGRvZ19yZXNldBgFIAEo" +
          $"CzIeLnByb3RvY29sLldhdGNoZG9nUmVzZXRSZXF1ZXN0SAASIwoEZGF0YRgG" +
          $"IAEoCzITLnByb3RvY29sLkRhdGFDaHVua0gAQg4KDHJlcXVlc3RfdHlwZSKP" +
          $"AgoIUmVzcG9uc2USOwoMY2FwYWJpbGl0aWVzGAEgASgLMiMucHJvdG9jb2wu" +
          $"Qm9hcmRDYXBhYmlsaXRpZXNSZXNwb25zZUgAEjcKBmNvbmZpZxgCIAEoCzIl" +
          $"LnByb3RvY29sLkRldmljZUNvbmZpZ3VyYXRpb25SZXNwb25zZUgAEigKBWVy" +
          $"cm9yGAMgASgLMhcucHJvdG9jb2wuRXJyb3JSZXNwb25zZUgAEiMKBGRhdGEY" +
          $"BCABKAsyEy5wcm90b2NvbC5EYXRhQ2h1bmtIABItCgxkYXRhX2lucXVpcmUY" +
          $"BSABKAsyFS5wcm90b2NvbC5EYXRhSW5xdWlyZUgAQg8KDXJlc3BvbnNlX3R5" +
          $"cGUiKgoYQm9hcmRDYXBhYmlsaXRpZXNSZXF1ZXN0Eg4KBmRldmljZRgBIAEo" +
          $"ESI7ChlCb2FyZENhcGFiaWxpdGllc1Jlc3BvbnNlEh4KBWJvYXJkGAEgASgL" +
          $"Mg8ucHJvdG9jb2wuQm9hcmQiggEKC09wdGlvblZhbHVlEhEKCW9wdGlvbl9p" +
          $"ZBgBIAEoBRITCglpbnRfdmFsdWUYAiABKAVIABIVCgtmbG9hdF92YWx1ZRgD" +
          $"IAEoAkgAEhQKCmJvb2xfdmFsdWUYBCABKAhIABIVCgtvbmVvZl92YWx1ZRgF" +
          $"IAEoBUgAQgcKBXZhbHVlIlQKGkRldmljZUNvbmZpZ3VyYXRpb25SZXF1ZXN0" +
          $"Eg4KBmRldmljZRgBIAEoBRImCgdvcHRpb25zGAIgAygLMhUucHJvdG9jb2wu" +
          $"T3B0aW9uVmFsdWUivgEKG0RldmljZUNvbmZpZ3VyYXRpb25SZXNwb25zZRIO" +
          $"CgZkZXZpY2UYASABKAUSJgoHb3B0aW9ucxgCIAMoCzIVLnByb3RvY29sLk9w" +
          $"dGlvblZhbHVlEicKB3N0cmVhbXMYAyADKAsyFi5wcm90b2NvbC5TdHJlYW1D" +
          $"b25maWcSJgoGc3RhdHVzGAQgASgOMhYucHJvdG9jb2wuRGV2aWNlU3RhdHVz" +
          $"EhYKDnN0YXR1c19tZXNzYWdlGAUgASgJIh4KDFN0YXJ0UmVxdWVzdBIOCgZk" +
          $"ZXZpY2UYASABKAUiHQoLU3RvcFJlcXVlc3QSDgoGZGV2aWNlGAEgASgRImcK" +
          $"CURhdGFDaHVuaxIOCgZkZXZpY2UYASABKAUSDgoGc3RyZWFtGAIgASgFEhMK" +
          $"C2ZyYW1lX2NvdW50GAMgASgFEhQKDGZyYW1lX251bWJlchgEIAEoBRIPCgdw" +
          $"YXlsb2FkGAUgASgMIkIKC0RhdGFJbnF1aXJlEg4KBmRldmljZRgBIAEoBRIO" +
          $"CgZzdHJlYW0YAiABKAUSEwoLZnJhbWVfY291bnQYAyABKAUiOgoNRXJyb3JS" +
          $"ZXNwb25zZRIVCg1lcnJvcl9tZXNzYWdlGAEgASgJEhIKCmVycm9yX2NvZGUY" +
          $"AiABKAUiFgoUV2F0Y2hkb2dSZXNldFJlcXVlc3RiBnByb3RvMw==");
      // Reading ModelReflection.Descriptor here runs that class's initializer first, so its types
      // resolve before this file's. The two leading nulls register no file-level enums or
      // extensions. Each inner entry lines up by position with a message in the descriptor, and
      // its first name array lists property names in field order. For example, OptionValue maps
      // five fields to OptionId, IntValue, FloatValue, BoolValue and OneofValue, and its second
      // array names the single oneof "Value". Request and Response each name one oneof as well,
      // while WatchdogResetRequest passes null because it has no fields.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Protocol.ModelReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.Request), global::Protocol.Request.Parser, new[]{ "Capabilities", "Config", "Start", "Stop", "WatchdogReset", "Data" }, new[]{ "RequestType" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.Response), global::Protocol.Response.Parser, new[]{ "Capabilities", "Config", "Error", "Data", "DataInquire" }, new[]{ "ResponseType" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.BoardCapabilitiesRequest), global::Protocol.BoardCapabilitiesRequest.Parser, new[]{ "Device" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.BoardCapabilitiesResponse), global::Protocol.BoardCapabilitiesResponse.Parser, new[]{ "Board" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.OptionValue), global::Protocol.OptionValue.Parser, new[]{ "OptionId", "IntValue", "FloatValue", "BoolValue", "OneofValue" }, new[]{ "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.DeviceConfigurationRequest), global::Protocol.DeviceConfigurationRequest.Parser, new[]{ "Device", "Options" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.DeviceConfigurationResponse), global::Protocol.DeviceConfigurationResponse.Parser, new[]{ "Device", "Options", "Streams", "Status", "StatusMessage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.StartRequest), global::Protocol.StartRequest.Parser, new[]{ "Device" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.StopRequest), global::Protocol.StopRequest.Parser, new[]{ "Device" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.DataChunk), global::Protocol.DataChunk.Parser, new[]{ "Device", "Stream", "FrameCount", "FrameNumber", "Payload" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.DataInquire), global::Protocol.DataInquire.Parser, new[]{ "Device", "Stream", "FrameCount" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.ErrorResponse), global::Protocol.ErrorResponse.Parser, new[]{ "ErrorMessage", "ErrorCode" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Protocol.WatchdogResetRequest), global::Protocol.WatchdogResetRequest.Parser, null, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion
