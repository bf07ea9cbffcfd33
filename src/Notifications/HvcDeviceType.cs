/*
 * Declares a protobuf enum for a headset device's allowed state, with the names used in the
 * protobuf schema.
 */
namespace Brirelor.Notifications
{
	public enum HvcDeviceType
	{
		/// <summary>
		/// OriginalName keeps the lowercase schema names; Undefined is 0 and so is the default when
		/// no value is set.
		/// </summary>
		[Google.Protobuf.Reflection.OriginalName("undefined")]
		Undefined = 0,
		[Google.Protobuf.Reflection.OriginalName("allowed")]
		Allowed = 1,
		[Google.Protobuf.Reflection.OriginalName("blocked")]
		Blocked = 2,
	}
}
