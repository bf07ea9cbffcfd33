/*
 * Lists how the mic volume is mapped: proxy, optimal level or manual.
 */
namespace Brirelor.Models
{
    public enum MicVolumeMappingType
    {
        Proxy,
        OptimalLevel,
        Manual
    }
}
