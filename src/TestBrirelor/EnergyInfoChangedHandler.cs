/*
 * Declares the callback signature for reporting an audio level as a float.
 */
namespace Brirelor.TestBrirelor
{
	public delegate void EnergyInfoChangedHandler(object sender, float level);
}
