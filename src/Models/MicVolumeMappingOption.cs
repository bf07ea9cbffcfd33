/*
 * Pairs a volume mapping type with its display name, taken from a fixed English text for each
 * type.
 */
namespace Brirelor.Models
{
    public class MicVolumeMappingOption
    {
        public MicVolumeMappingType Type { get; }
        public string Name { get; }
        /// <summary>
        /// This parameterless form gives OptimalLevel with an empty name, whereas the typed
        /// constructor names OptimalLevel.
        /// </summary>
        public MicVolumeMappingOption()
        {
            Type = MicVolumeMappingType.OptimalLevel;
            Name = string.Empty;
        }

        public MicVolumeMappingOption(MicVolumeMappingType micVolumeMappingType)
        {
            Type = micVolumeMappingType;
            Name = GetOptionNameByState(micVolumeMappingType);
        }

        /// <summary>
        /// Types without a case, such as Proxy, get an empty name.
        /// </summary>
        private string GetOptionNameByState(MicVolumeMappingType micVolumeMappingType)
        {
            switch (micVolumeMappingType)
            {
                case MicVolumeMappingType.OptimalLevel:
                    return "Lock at optimal level";
                case MicVolumeMappingType.Manual:
                    return "Manual control (not recommended)";
                default:
                    return string.Empty;
            }
        }
    }
}
