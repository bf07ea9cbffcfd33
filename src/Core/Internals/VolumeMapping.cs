/*
 * Names the two volume mapping directions and the two mapping modes, AsIs and DoNothing.
 */
namespace Brirelor.Core.Internals
{
	internal enum VolumeMapping
	{
		ToBrirelor = 0,
		FromBrirelor = 1
	}

	public enum VolumeMappingMode
	{
		AsIs = 0,
		DoNothing = 1
	}
}
