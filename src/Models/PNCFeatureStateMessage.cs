/*
 * Message carrying the current PNC feature state value.
 */
using Brirelor.Common;

namespace Brirelor.Models
{
    public class PNCFeatureStateMessage
    {
        public PNCFeatureState PNCFeatureState { get; set; }
    }
}
