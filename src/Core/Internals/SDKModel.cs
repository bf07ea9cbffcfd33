using Newtonsoft.Json;
using Shared.Interops;
using System.Collections.Generic;

namespace Brirelor.Core.Internals
{
    /// <summary>
    /// One noise-cancellation model of the model configuration (the JSON keys are the field names;
    /// donwloadAlias is spelled as the key). category 0 is generic, 3 is headset voice
    /// cancellation; performance ranks the models of a direction (higher is heavier);
    /// iscallcenter &gt; 0 is for call centres, &lt; 0 not, 0 either. IsBad is not read from the
    /// configuration: the reader sets it when the model's file is missing.
    /// </summary>
    public class SDKModel
    {
        public string modelName;
        public string modelConf;
        public bool download;
        public string donwloadAlias;
        public int category;
        public bool isDefault;
        public uint workRate;
        public uint performance;
        public int iscallcenter;
        public bool isfullband;
        public bool iseco;

        [JsonIgnore]
        public bool IsBad;

        public override string ToString() => modelName;
    }

    /// <summary>
    /// A model as the engine loads it: FilePath is the bare file name of a preinstalled model
    /// (relative to the models folder) or the full path of a downloaded one.
    /// </summary>
    public class SPSDKModel
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
        public uint WorkRate { get; set; }
    }

    /// <summary>
    /// The frame-duration filters handed to the engine; NConfig is the number of Configs.
    /// </summary>
    public class FrameDurationFilterConfig
    {
        public int NConfig { get; set; }
        public List<SP_FilterConfigStruct> Configs { get; set; }
    }

    /// <summary>
    /// The ringtone detection model: off (IsActivated false) when the configuration names none.
    /// </summary>
    public class RingtoneModel
    {
        public string Name { get; set; }
        public float Threshold { get; set; }
        public bool IsActivated { get; set; }
    }
}
