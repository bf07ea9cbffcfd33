/*
 * Builds the protobuf reflection descriptor for the SysInfo message once, when the class is first
 * used, and caches it for the Descriptor property. The static constructor decodes an embedded
 * serialized descriptor. It links that descriptor to the well-known wrappers descriptor. It then
 * maps the SysInfo CLR type to its parser, three property names and two nested enum types.
 */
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
      // Returns the cached instance, which the static constructor has already filled by the time
      // any access runs.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static SysInfoReflection() {
      // An invalid base64 string would throw here and make the type unusable.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg5zeXNfaW5mby5wcm90bxIWQnJpcmVsb3IuTm90aWZpY2F0aW9ucxoeZ29v",
            "Z2xlL3Byb3RvYnVmL3dyYXBwZXJzLnByb3RvIoACCgdTeXNJbmZvEjoKCHBs",
            "YXRmb3JtGAEgASgOMiguQnJpcmVsb3IuTm90aWZpY2F0aW9ucy5TeXNJbmZv",
            "LlBsYXRmb3JtEj4KCmFwcGVhcmFuY2UYAiABKA4yKi5CcmlyZWxvci5Ob3Rp",
            "ZmljYXRpb25zLlN5c0luZm8uQXBwZWFyYW5jZRItCgd2ZXJzaW9uGAMgASgL",
            "MhwuZ29vZ2xlLnByb3RvYnVmLlN0cmluZ1ZhbHVlIicKCFBsYXRmb3JtEgcK",
            "A3dpbhAAEgcKA21hYxABEgkKBWxpbnV4EAIiIQoKQXBwZWFyYW5jZRIICgRk",
            "YXJrEAASCQoFbGlnaHQQAWIGcHJvdG8z"));
      // Referencing WrappersReflection.Descriptor initializes that dependency first; the
      // property-name array follows the message's field order.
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
