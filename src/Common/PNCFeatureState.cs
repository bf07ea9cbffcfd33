/*
 * State of the PNC feature: not set up, inactive or active.
 */
namespace Brirelor.Common
{
    public enum PNCFeatureState
    {
        NotSetup,
        Inactive,
        Active
    }
}
