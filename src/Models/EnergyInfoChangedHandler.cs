/*
 * Callback signature that reports a noise level together with an overall level.
 */
namespace Brirelor.Models
{
	public delegate void EnergyInfoChangedHandler(object sender, int noiseLevel, int overallLevel);
}
