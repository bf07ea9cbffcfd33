#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Brirelor.Notifications {

  /// <summary>Holder for reflection information generated from sys_info.proto</summary>
  public static partial class SysInfoReflection {

    #region Descriptor
    /// <summary>File descriptor for sys_info.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this once, before Descriptor is first read, so the descriptor is never seen
    /// unset.
    /// </summary>
    static SysInfoReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg5zeXNfaW5mby5wcm90bxITS3Jpc3AuTm90aWZpY2F0aW9ucxoeZ29vZ2xl",
            "L3Byb3RvYnVmL3dyYXBwZXJzLnByb3RvIvoBCgdTeXNJbmZvEjcKCHBsYXRm",
            "b3JtGAEgASgOMiUuS3Jpc3AuTm90aWZpY2F0aW9ucy5TeXNJbmZvLlBsYXRm",
            "b3JtEjsKCmFwcGVhcmFuY2UYAiABKA4yJy5LcmlzcC5Ob3RpZmljYXRpb25z",
            "LlN5c0luZm8uQXBwZWFyYW5jZRItCgd2ZXJzaW9uGAMgASgLMhwuZ29vZ2xl",
            "LnByb3RvYnVmLlN0cmluZ1ZhbHVlIicKCFBsYXRmb3JtEgcKA3dpbhAAEgcK",
            "A21hYxABEgkKBWxpbnV4EAIiIQoKQXBwZWFyYW5jZRIICgRkYXJrEAASCQoF",
            "bGlnaHQQAWIGcHJvdG8z"));
      // The property names and the enum types must appear in the same order as the fields and
      // nested enums in the descriptor bytes, because reflection pairs them by position. The
      // Wrappers descriptor is passed as a dependency so that imported types can resolve.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.WrappersReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Brirelor.Notifications.SysInfo), global::Brirelor.Notifications.SysInfo.Parser, new[]{ "Platform", "Appearance", "Version" }, null, new[]{ typeof(global::Brirelor.Notifications.SysInfo.Types.Platform), typeof(global::Brirelor.Notifications.SysInfo.Types.Appearance) }, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
