/*
 * Loads a JSON model configuration, from a file or a string, and answers queries about which
 * sound-processing models to use. Each constructor validates its arguments, runs Init to check the
 * models folder and create the download folder, then runs LoadConfig. LoadConfig deserializes the
 * JSON, resolves the best-NC name lists against the outbound models and marks inbound and outbound
 * models whose file is missing as bad. It then fills in the default models, widget model, filters
 * and ringtone model, and ReportConfig logs the counts. The public methods afterwards only filter
 * or return this loaded state and never change it. A missing file, folder or bad JSON surfaces as
 * BrirelorInstallCorruptedException, and content errors such as no usable inbound model surface as
 * plain Exception.
 */
using Brirelor.AppHelper;
using Brirelor.Common.Abstractions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Shared.Interops;

namespace Brirelor.Core.Internals
{
    public class SDKModelReader : ISDKModelProvider
    {
        /// <summary>
        /// When false, the models folder is not required to exist and every model counts as
        /// present, because CheckModelFile returns true before it looks at any file.
        /// </summary>
        public static bool CheckModelsFolder = true;

        /// <summary>
        /// Outbound models with this category count as headset models: GetSPModelsList includes
        /// them alongside category 0, and IsHeadsetVcModel tests for it.
        /// </summary>
        public const int HEADSET_VS_CATEGORY = 3;

        /// <summary>
        /// JSON shape of the "models" object; Required.Always makes deserialization fail if any of
        /// the three lists is absent or null, which LoadConfig turns into
        /// BrirelorInstallCorruptedException.
        /// </summary>
        private class SDKModels
        {
            [JsonProperty(PropertyName = "inbound", Required = Required.Always)]
            public List<SDKModel> inboundModels;

            [JsonProperty(PropertyName = "outbound", Required = Required.Always)]
            public List<SDKModel> outboundModels;

            [JsonProperty(PropertyName = "other", Required = Required.Always)]
            public List<SDKModel> otherModels;
        }

        /// <summary>
        /// One entry of the optional "filters" array; without JsonProperty attributes Newtonsoft
        /// matches these fields by name, ignoring case, and LoadConfig copies each into an
        /// SP_FilterConfigStruct.
        /// </summary>
        private class FilterConfig
        {
            public int buffersize;
            public float alertvalue;
            public string name;
            public int eventmininterval;
        }

        /// <summary>
        /// Comma-separated outbound model names per source band, such as "a, b"; Str2Lst turns each
        /// string into a list of models.
        /// </summary>
        private class BestNC
        {
            public string fullband;
            public string wideband;
            public string narrowband;
        }

        /// <summary>
        /// Optional ringtone settings; LoadConfig deactivates the ringtone model unless its name is
        /// listed under "other", and replaces a threshold outside [0, 1].
        /// </summary>
        private class RingtoneModelStruct
        {
            public string name;
            public float threshold;
        }

        /// <summary>
        /// Root of the config JSON; only "models" is required, and LoadConfig separately rejects a
        /// missing "bestnc".
        /// </summary>
        private class ModelConfig
        {
            [JsonProperty(PropertyName = "models", Required = Required.Always)]
            public SDKModels models;

            public RingtoneModelStruct ringtoneModel;

            public BestNC bestnc;

            public List<FilterConfig> filters;

            public string widgetmodelname;
        }

        /// <summary>
        /// Shared instance returned by GetFilterConfig whenever filtering is off or no filters were
        /// configured, so every such caller receives this same object.
        /// </summary>
        private readonly FrameDurationFilterConfig _filterConfigEmpty = new FrameDurationFilterConfig { NConfig = 0, Configs = new List<SP_FilterConfigStruct>() };
        private List<SDKModel> _inboundModels;
        private List<SDKModel> _outboundModels;
        private List<SDKModel> _otherModels;

        /// <summary>
        /// Best-NC lists per band; they hold references to entries of _outboundModels, so IsBad and
        /// isDefault changes made during loading show through them.
        /// </summary>
        private List<SDKModel> _nc_fullband;
        private List<SDKModel> _nc_wideband;
        private List<SDKModel> _nc_narrowband;

        /// <summary>
        /// Stays null when the config has no "filters" array.
        /// </summary>
        private FrameDurationFilterConfig _filterConfig;
        private ILogger _logger = LogWrapper.GetLogger("SDKModelReader");

        // local path for the models
        private readonly string _modelsFolder;
        public string ModelsFolder => _modelsFolder;

        //The path where the models will be download locally in case they are not preinstalled
        private readonly string _modelsFolderForDownload;
        public string DownloadFolder => _modelsFolderForDownload;

        public string WidgetModelName { get; private set; } = null;
        public RingtoneModel RingtoneModel { get; private set; }

        public SDKModelReader(FileInfo modelsCfgFileInfo, string modelsFolder, string modelsDownloadFolder)
        {
            if (modelsCfgFileInfo == null)
                throw new ArgumentNullException(nameof(modelsCfgFileInfo));

            if (string.IsNullOrWhiteSpace(modelsFolder))
                throw new ArgumentException("Empty folder name", nameof(modelsFolder));

            _modelsFolder = modelsFolder;

            // A blank download folder becomes null; downloaded models then have no path and are
            // marked bad when file checks are on.
            if (string.IsNullOrWhiteSpace(modelsDownloadFolder))
                _modelsFolderForDownload = null;
            else
                _modelsFolderForDownload = modelsDownloadFolder;


            // Init runs before the config is read, so a missing models folder is reported ahead of
            // any config error.
            Init();

            string jsonString = null;
            // Only FileNotFoundException is wrapped; other I/O errors propagate unchanged.
            try
            {
                using (StreamReader sr = modelsCfgFileInfo.OpenText())
                {
                    jsonString = sr.ReadToEnd();
                }
            }
            catch (FileNotFoundException e)
            {
                throw new BrirelorInstallCorruptedException($"{modelsCfgFileInfo.Name} not found", e);
            }

            LoadConfig(jsonString);
            ReportConfig();
        }

        /// <summary>
        /// Same sequence as the file constructor but takes the JSON text itself; blank text is
        /// rejected with ArgumentException.
        /// </summary>
        public SDKModelReader(string modelsCfg, string modelsFolder, string modelsDownloadFolder)
        {
            if (string.IsNullOrWhiteSpace(modelsCfg))
                throw new ArgumentException("Empty config", nameof(modelsCfg));

            if (string.IsNullOrWhiteSpace(modelsFolder))
                throw new ArgumentException("Empty folder name", nameof(modelsFolder));

            _modelsFolder = modelsFolder;

            if (string.IsNullOrWhiteSpace(modelsDownloadFolder))
                _modelsFolderForDownload = null;
            else
                _modelsFolderForDownload = modelsDownloadFolder;

            Init();

            LoadConfig(modelsCfg);
            ReportConfig();
        }

        private void Init()
        {
            // The folder check is skipped when CheckModelsFolder is false, but a configured
            // download folder is still created if absent.
            if (!Directory.Exists(_modelsFolder) && CheckModelsFolder)
                throw new BrirelorInstallCorruptedException($"directory {_modelsFolder} not found.");

            if (_modelsFolderForDownload != null && !Directory.Exists(_modelsFolderForDownload))
                Directory.CreateDirectory(_modelsFolderForDownload);
        }

        /// <summary>
        /// With the default true the empty config is returned even if filters were loaded; only
        /// GetFilterConfig(false) exposes the configured filters.
        /// </summary>
        public FrameDurationFilterConfig GetFilterConfig(bool emptyfilter = true)
        {
            if (emptyfilter)
                return _filterConfigEmpty;

            if (_filterConfig == null)
            {
                _logger.LogWarning("No filter config. Using empty one.");
                return _filterConfigEmpty;
            }

            return _filterConfig;
        }

        /// <summary>
        /// Returns the stored list itself rather than a copy, without filtering out bad models; a
        /// band value outside the three cases throws.
        /// </summary>
        public List<SDKModel> GetModelsForBestNC(SDKStateMachine.SourceBand sourceBand)
        {
            switch (sourceBand)
            {
                case SDKStateMachine.SourceBand.FullBand:
                    return _nc_fullband;
                case SDKStateMachine.SourceBand.WideBand:
                    return _nc_wideband;
                case SDKStateMachine.SourceBand.NarrowBand:
                    return _nc_narrowband;
                default:
                    throw new Exception($"Unexpected SourceBand:{sourceBand}.");
            }
        }

        /// <summary>
        /// Maps each downloadable model's alias to its config file name across all three groups,
        /// bad models included; on a repeated alias the later write wins, so other overrides
        /// outbound, which overrides inbound.
        /// </summary>
        public Dictionary<string, string> GetDownloadableModelNames()
        {
            var ret = new Dictionary<string, string>();

            foreach (var x in _inboundModels.Where(x => x.download))
            {
                ret[x.donwloadAlias] = x.modelConf;
            }
            foreach (var x in _outboundModels.Where(x => x.download))
            {
                ret[x.donwloadAlias] = x.modelConf;
            }
            foreach (var x in _otherModels.Where(x => x.download))
            {
                ret[x.donwloadAlias] = x.modelConf;
            }
            return ret;
        }

        /// <summary>
        /// Builds the list handed to the processing layer: good inbound models, good outbound
        /// models of category 0 or HEADSET_VS_CATEGORY, and the ringtone model when it is
        /// activated.
        /// </summary>
        public List<SPSDKModel> GetSPModelsList()
        {
            var lst = new List<SDKModel>();
            lst.AddRange(_inboundModels.Where(x => !x.IsBad));
            lst.AddRange(_outboundModels.Where(x => !x.IsBad && (x.category == 0 || x.category == HEADSET_VS_CATEGORY)));
            // A downloaded ringtone model has no path without a download folder (it is never checked).
            if (RingtoneModel.IsActivated)
                lst.AddRange(_otherModels.Where(x => x.modelName == RingtoneModel.Name && (!x.download || _modelsFolderForDownload != null)));

            var lstout = new List<SPSDKModel>();
            foreach (var model in lst)
            {
                // Downloaded models are located under the download folder; other models keep
                // modelConf unchanged, without ModelsFolder prefixed as CheckModelFile does.
                string modelPath;
                if (model.download)
                    modelPath = Path.Combine(_modelsFolderForDownload, model.modelConf);
                else
                    modelPath = model.modelConf;

                lstout.Add(new SPSDKModel
                {
                    Name = model.modelName,
                    FilePath = modelPath,
                    WorkRate = model.workRate
                });
            }
            return lstout;
        }

        /// <summary>
        /// With no direction, returns good inbound models, good outbound models of category 0 or
        /// the given category, plus the ringtone model if active; for example category 3 adds
        /// headset models. With a direction, category is ignored and any value other than Inbound
        /// yields the good outbound models.
        /// </summary>
        public List<SDKModel> GetModelsList(EnStreamDirection? streamDirection = null, int category = 0)
        {
            if (streamDirection == null)
            {
                List<SDKModel> lst2 = new List<SDKModel>();
                lst2.AddRange(_inboundModels.Where(x => !x.IsBad));
                lst2.AddRange(_outboundModels.Where(x => !x.IsBad && (x.category == 0 || x.category == category)));
                if (RingtoneModel.IsActivated)
                    lst2.AddRange(_otherModels.Where(x => x.modelName == RingtoneModel.Name));
                return lst2;
            }

            if (streamDirection == EnStreamDirection.Inbound)
                return _inboundModels.Where(x => !x.IsBad).ToList();
            return _outboundModels.Where(x => !x.IsBad).ToList();
        }

        /// <summary>
        /// Searches all outbound models, bad ones included; SingleOrDefault throws
        /// InvalidOperationException if two outbound models share the name.
        /// </summary>
        public bool IsHeadsetVcModel(string modelName)
        {
            var m = _outboundModels.SingleOrDefault(x => x.modelName == modelName);

            if (m == null)
            {
                _logger.LogDebug("Model name not found: {0}", modelName);
                return false;
            }

            return m.category == HEADSET_VS_CATEGORY;
        }

        /// <summary>
        /// Logs the total and usable count per group in one line, for example "Inbound Models:4(3)"
        /// when one of four inbound models is bad.
        /// </summary>
        private void ReportConfig()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("Inbound Models:");
            sb.Append(_inboundModels.Count);
            sb.Append($"({_inboundModels.Count(x => !x.IsBad)})");

            sb.Append("Outbound Models:");
            sb.Append(_outboundModels.Count);
            sb.Append($"({_outboundModels.Count(x => !x.IsBad)})");

            sb.Append("Other Models:");
            sb.Append(_otherModels.Count);
            sb.Append($"({_otherModels.Count(x => !x.IsBad)})");

            _logger.LogInfo($"{sb}");
        }

        /// <summary>
        /// Order matters here: the model lists must be assigned before Str2Lst resolves names
        /// against them, and CheckConfig must mark bad models before the usable counts and defaults
        /// are chosen.
        /// </summary>
        private void LoadConfig(string jsonString)
        {
            ModelConfig modelConfig = null;

            try
            {
                // Malformed JSON or a missing required key throws here and is logged and wrapped.
                modelConfig = JsonConvert.DeserializeObject<ModelConfig>(jsonString);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
                throw new BrirelorInstallCorruptedException($"Syntax error in {nameof(ModelConfig)}", ex);
            }

            _inboundModels = modelConfig.models.inboundModels;
            _outboundModels = modelConfig.models.outboundModels;
            _otherModels = modelConfig.models.otherModels;

            if (modelConfig.bestnc == null)
                throw new Exception("Missing bestnc in config");

            // An unknown name in any band list aborts loading with an exception.
            _nc_fullband = Str2Lst(modelConfig.bestnc.fullband);
            _nc_wideband = Str2Lst(modelConfig.bestnc.wideband);
            _nc_narrowband = Str2Lst(modelConfig.bestnc.narrowband);

            // Marks models whose file is missing; the checks below count only the models that
            // survive it.
            CheckConfig();

            if (_inboundModels.Count(x => !x.IsBad) == 0)
                throw new Exception("No inbound model in config");
            if (_outboundModels.Count(x => !x.IsBad) == 0)
                throw new Exception("No outbound model in config");

            if (_inboundModels.Find(itm => itm.isDefault) == null)
            {
                _logger.LogError("Missing default inbound model. Setting first as default.");
                // Models whose file is missing are skipped; one good model is always there.
                _inboundModels.First(x => !x.IsBad).isDefault = true;
            }

            if (_outboundModels.Find(itm => itm.isDefault) == null)
            {
                _logger.LogError("Missing default outbound model. Setting first as default.");
                _outboundModels.First(x => !x.IsBad).isDefault = true;
            }

            var filters = modelConfig.filters;
            // NConfig mirrors the number of entries; an empty array gives NConfig 0 and an empty
            // list, matching the empty config but as a distinct object.
            if (filters != null)
            {
                _filterConfig = new FrameDurationFilterConfig();
                _filterConfig.NConfig = filters.Count;
                _filterConfig.Configs = new List<SP_FilterConfigStruct>();
                foreach (var x in filters)
                {
                    SP_FilterConfigStruct fs = new SP_FilterConfigStruct
                    {
                        AlertValue = x.alertvalue,
                        BufferSize = x.buffersize,
                        Name = x.name,
                        EventMinInterval = x.eventmininterval
                    };
                    _filterConfig.Configs.Add(fs);
                }
            }

            WidgetModelName = modelConfig.widgetmodelname;
            // Falls back to the first outbound model in config order when the name is absent or
            // names no outbound model.
            if (WidgetModelName == null || _outboundModels.Find(itm => itm.modelName == WidgetModelName) == null)
            {
                _logger.LogError("Missing widget model name or there is no model with specified name. Setting first as widget model.");
                WidgetModelName = _outboundModels.First().modelName;
            }

            // Starts activated and is then turned off or corrected: a missing ringtoneModel
            // section leaves Name null and deactivates it, a missing threshold becomes 0, and a
            // threshold of 1.5 is replaced by 0.97 while 0 and 1 are kept.
            RingtoneModel = new RingtoneModel
            {
                Name = modelConfig.ringtoneModel?.name,
                Threshold = modelConfig.ringtoneModel?.threshold ?? 0f,
                IsActivated = true
            };

            if (RingtoneModel.Name == null || _otherModels.Find(itm => itm.modelName == RingtoneModel.Name) == null)
            {
                _logger.LogError("Missing ringtone model name or there is no model with specified name. Ringtone detection will not be activated.");
                RingtoneModel = new RingtoneModel
                {
                    Name = null,
                    Threshold = 0,
                    IsActivated = false
                };
            }
            else
            {
                // hardcode RingtoneModel.Threshold in case the config provides something wrong
                if (RingtoneModel.Threshold < 0 || RingtoneModel.Threshold > 1)
                {
                    _logger.LogError($"Ringtone model threshold is invalid. Hardcoding to 0.97");
                    RingtoneModel = new RingtoneModel
                    {
                        Name = RingtoneModel.Name,
                        Threshold = 0.97f,
                        IsActivated = RingtoneModel.IsActivated
                    };
                }
            }
        }

        /// <summary>
        /// Splits on commas and trims each name, skipping empties, so "a, b,,c" yields models a, b
        /// and c in that order; a name matching no outbound model throws, and one matching several
        /// makes SingleOrDefault throw.
        /// </summary>
        private List<SDKModel> Str2Lst(string str)
        {
            var lst = new List<SDKModel>();
            foreach (var modelName in str.Split(','))
            {
                var mname = modelName.Trim();
                if (string.IsNullOrEmpty(mname))
                    continue;

                var m = _outboundModels.Where(x => x.modelName == mname).SingleOrDefault();
                if (m == null)
                {
                    throw new Exception("No outboundModel " + modelName + " (from " + str + ")");
                }
                lst.Add(m);
            }
            return lst;
        }

        /// <summary>
        /// Only inbound and outbound models are checked; other models, including the ringtone
        /// model, never get IsBad set here.
        /// </summary>
        private void CheckConfig()
        {
            foreach (var model in _inboundModels)
            {
                if (!CheckModelFile(model))
                    model.IsBad = true;
            }
            foreach (var model in _outboundModels)
            {
                if (!CheckModelFile(model))
                    model.IsBad = true;
            }
        }

        /// <summary>
        /// Returns true when the model's file exists under the models folder, or under the download
        /// folder for downloaded models.
        /// </summary>
        private bool CheckModelFile(SDKModel model)
        {
            if (!CheckModelsFolder)
                return true;

            string fullPath;
            // A downloaded model with no download folder configured has no path, so the model gets
            // marked bad.
            if (model.download)
                fullPath = _modelsFolderForDownload == null ? null : Path.Combine(_modelsFolderForDownload, model.modelConf);
            else
                fullPath = Path.Combine(_modelsFolder, model.modelConf);

            // File.Exists returns false for a null path, which is how a missing download folder
            // leads to rejection.
            if (!File.Exists(fullPath))
            {
                _logger.LogError("No " + model.modelConf + " in models directory. Discarding.");
                return false;
            }

            return true;
        }
    }
}
