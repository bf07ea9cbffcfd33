/*
 * Holds model selection settings in public mutable fields, and the second constructor copies all
 * six fields from an existing instance.
 */
using Brirelor.Common;

namespace Brirelor.Models
{
    public class ModelSelectionConfig
    {
        public int RecoverySeconds;
        public int MaxRecoverySeconds;
        public ModelSelStrategy Strategy;
        public uint? LastPerformance;

        public bool IsCallCenterOut;
        public bool IsCallCenterIn;

        /// <summary>
        /// Only three values are set here; LastPerformance stays null and both call-center flags
        /// stay false until assigned later.
        /// </summary>
        public ModelSelectionConfig(int recoverySeconds, int maxRecoverySeconds, ModelSelStrategy strategy)
        {
            RecoverySeconds = recoverySeconds;
            MaxRecoverySeconds = maxRecoverySeconds;
            Strategy = strategy;
        }

        public ModelSelectionConfig(ModelSelectionConfig origin)
        {
            RecoverySeconds = origin.RecoverySeconds;
            MaxRecoverySeconds = origin.MaxRecoverySeconds;
            Strategy = origin.Strategy;
            LastPerformance = origin.LastPerformance;
            IsCallCenterOut = origin.IsCallCenterOut;
            IsCallCenterIn = origin.IsCallCenterIn;
        }
    }
}
