/*
 * Records and reports hardware details of the microphone each time a capture stream starts. Init
 * supplies the microphone and speaker collections, and the constructor subscribes to stream events
 * on the message hub. OnStreamStart finds the microphone that was used and collects speakers that
 * share its container; for an HD Audio jack, it falls back to speakers on the same enumerator.
 * CheckHashAndReport logs and reports a microphone only the first time its data is seen.
 * Device-tree lookups go through CfgMgr32 using the endpoint's "SWD\MMDEVAPI\" instance id.
 * Dispose removes the subscription.
 */
using System.Collections.Generic;
using System;
using Shared.Helpers;
using Brirelor.Models;
using Brirelor.Common.Abstractions;
using Shared.Analytics.Models;
using Brirelor.Core.Internals;
using System.Linq;
using System.Text;
using Brirelor.Native.Common;
using Brirelor.Native.PInvoke;
using Newtonsoft.Json;
using Brirelor.Analytics;
using Shared.Analytics;

namespace Brirelor.AppHelper
{
    public class DeviceCollectionCache : Shared.Helpers.DisposableBase, IDeviceCollectionCache
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Both collections stay null until Init is called. A stream event before then throws
        /// inside OnStreamStart, where the catch reports it.
        /// </summary>
        private IAudioDeviceCollection _speakerCollection;
        private IAudioDeviceCollection _microphoneCollection;
        private bool _handlersAttached = false;
        private bool _disposed;
        /// <summary>
        /// Keyed by the string hash of the microphone's JSON. Each distinct microphone is reported
        /// only once per instance.
        /// </summary>
        public readonly Dictionary<int, DeviceData> DeviceDatas;

        /// <summary>
        /// null means not searched yet, and an empty string means searched and not found. Either
        /// way the lookup happens at most once.
        /// </summary>
        private string _hdAudioEnumeratorName;

        public DeviceCollectionCache()
        {
            _logger = LogWrapper.GetLogger("DeviceCollectionCache");
            DeviceDatas = new Dictionary<int, DeviceData>();
            // The subscription starts in the constructor, so Init has to run before the first
            // microphone stream starts.
            AttachHandlers();
        }

        private void AttachHandlers()
        {
            if (_handlersAttached)
            {
                return;
            }

            DataModelFactory.MessageHub.Register<DeviceCollectionCache, Brirelor.Models.StreamInfoEventArgs>(this, (r, e) => OnStreamStart(e));
            _handlersAttached = true;
        }
        private void OnStreamStart(Brirelor.Models.StreamInfoEventArgs e)
        {
            try
            {
                // Only stream starts are handled, and streams of the Speaker kind are ignored.
                if (!e.IsStarted) return;
                if (e.Kind == Brirelor.Models.AudioDeviceKind.Speaker) return;
                string reportDetail = "";
                DeviceData mic_data;
                List<DeviceData> speaker_data = new();
                var devId = e.UsedDeviceId;
                if (string.IsNullOrEmpty(devId))
                {
                    _logger.LogError("OnStreamStart: Empty deviceId");
                    // Even an empty id is reported, using a placeholder DisplayName, so that the
                    // failure shows up in analytics.
                    mic_data = new DeviceData() { DisplayName = "Empty deviceId" };
                    CheckHashAndReport(e.StreamID, mic_data, speaker_data, "Empty deviceId");
                    return;
                }

                // Looks up the device in the microphone collection only, taking the first one
                // whose Id matches.
                var device = _microphoneCollection.Where(x => x.Id == devId).FirstOrDefault();
                if (null == device)
                {
                    _logger.LogError("OnStreamStart: " + devId + " not found");
                    mic_data = new DeviceData() { DisplayName = "Used device not found" };
                    CheckHashAndReport(e.StreamID, mic_data, speaker_data, "Used device not found");
                    return;
                }

                mic_data = Device2Data(device);
                // Speakers are paired by container only when the container is neither Guid.Empty
                // nor the root container.
                if (device.ContainerId != Guid.Empty &&
                    device.ContainerId != AudioDevice.RootContainerGUID)
                {
                    bool speakerWasFound = false;
                    foreach (var d in _speakerCollection.Where(x => x.ContainerId == device.ContainerId))
                    {
                        speaker_data.Add(Device2Data(d));
                        speakerWasFound = true;
                    }

                    // On the first failed search this fills reportDetail. Later calls get the
                    // cached empty name and leave reportDetail empty.
                    var hdEnumerator = HDAudioEnumerator(ref reportDetail);
                    if (string.Empty != hdEnumerator &&
                        device.EnumeratorName == hdEnumerator)
                    {
                        // A microphone on the HD Audio enumerator is marked as a jack.
                        mic_data.IsJack = 1;

                        if (!speakerWasFound)
                        {
                            // With no speaker in the same container, every speaker on the same
                            // enumerator outside the root container is added and marked as a jack.
                            foreach (var d in _speakerCollection.Where(x => x.EnumeratorName == device.EnumeratorName))
                            {
                                if (d.ContainerId != AudioDevice.RootContainerGUID)
                                {
                                    speaker_data.Add(Device2Data(d, true));
                                }
                            }
                        }
                    }
                }

                CheckHashAndReport(e.StreamID, mic_data, speaker_data, reportDetail);
            }
            catch (Exception ex)
            {
                SentryHelper.SendWarning(ex, "OnStreamStart", _logger);
            }
        }

        private void CheckHashAndReport(string streamID, DeviceData micData, List<DeviceData> speakerDataList, string reportDetail)
        {
            var micJson = JsonConvert.SerializeObject(micData);
            // Only the microphone JSON forms the key, so the same microphone with a different
            // speaker list is not reported again. String hash codes differ between runs on .NET,
            // so this dedupe holds only within one process.
            var hash = micJson.GetHashCode();
            if (DeviceDatas.ContainsKey(hash)) return;
            // The microphone is recorded before reporting, so if the report throws it is not
            // attempted again.
            DeviceDatas[hash] = micData;

            var speakersJson = JsonConvert.SerializeObject(speakerDataList);
            // The log shows the microphone first, then each speaker on its own line.
            StringBuilder sb = new("Device Data: ");
            sb.Append(Data2String(micData));
            foreach (var v in speakerDataList)
            {
                sb.AppendLine();
                sb.Append(Data2String(v));
            }
            _logger.LogInfo(sb.ToString());
            AnalyticsFactory.Instance.Report(AnalyticEventComposer.MicDeviceStats(streamID, micJson, speakersJson, reportDetail));
        }

        /// <summary>
        /// Produces "DisplayName:&lt;v&gt;,DeviceDescription:&lt;v&gt;,...,HardwareId:&lt;v&gt;",
        /// with no comma after the last field.
        /// </summary>
        private string Data2String(DeviceData data)
        {
            StringBuilder sb = new();
            sb.Append(nameof(DeviceData.DisplayName));
            sb.Append(':');
            sb.Append(data.DisplayName);
            sb.Append(',');

            sb.Append(nameof(DeviceData.DeviceDescription));
            sb.Append(':');
            sb.Append(data.DeviceDescription);
            sb.Append(',');

            sb.Append(nameof(DeviceData.EndpointFormFactor));
            sb.Append(':');
            sb.Append(data.EndpointFormFactor);
            sb.Append(',');

            sb.Append(nameof(DeviceData.EnumeratorName));
            sb.Append(':');
            sb.Append(data.EnumeratorName);
            sb.Append(',');

            sb.Append(nameof(DeviceData.InterfaceName));
            sb.Append(':');
            sb.Append(data.InterfaceName);
            sb.Append(',');

            sb.Append(nameof(DeviceData.SamplesPerSec));
            sb.Append(':');
            sb.Append(data.SamplesPerSec);
            sb.Append(',');

            sb.Append(nameof(DeviceData.IsJack));
            sb.Append(':');
            sb.Append(data.IsJack);
            sb.Append(',');

            sb.Append(nameof(DeviceData.HardwareId));
            sb.Append(':');
            sb.Append(data.HardwareId);

            return sb.ToString();
        }
        private DeviceData Device2Data(IAudioDevice device, bool isJack = false)
        {
            return new DeviceData
            {
                DisplayName = device.DisplayName,
                DeviceDescription = device.DeviceDescription,
                EndpointFormFactor = device.EndpointFormFactor.ToString(),
                EnumeratorName = device.EnumeratorName,
                InterfaceName = device.InterfaceName,
                SamplesPerSec = (int)device.DefaultWaveFormat.nSamplesPerSec,
                IsJack = isJack ? 1 : 0,
                HardwareId = GetEndpointParentHardwareId(device.Id),
            };
        }

        /// <summary>
        /// Any kind other than Microphone is stored as the speaker collection. Calling Init again
        /// for the same kind replaces the earlier collection.
        /// </summary>
        public void Init(AudioDeviceKind kind, Brirelor.Models.IAudioDeviceCollection audioDeviceCollection)
        {
            if (kind == AudioDeviceKind.Microphone)
            {
                _microphoneCollection = audioDeviceCollection;
            }
            else
            {
                _speakerCollection = audioDeviceCollection;
            }
        }

        private void DetachHandlers()
        {
            if (!_handlersAttached)
            {
                return;
            }

            DataModelFactory.MessageHub.UnRegister<Brirelor.Models.StreamInfoEventArgs>(this);
            _handlersAttached = false;
        }

        /// <summary>
        /// The message-hub subscription is removed only when disposing is true. Further calls after
        /// the first do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                DetachHandlers();
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The HD Audio enumerator is taken from the first root-container microphone whose device
        /// sits on PCI. If none is found, root-container speakers are tried next. The result is
        /// cached in _hdAudioEnumeratorName.
        /// </summary>
        private string HDAudioEnumerator(ref string failureDetail)
        {
            if (_hdAudioEnumeratorName != null)
            {
                return _hdAudioEnumeratorName;
            }
            _logger.LogTrace("Obtaining HDAudio enumerator from Capture devices");
            foreach (var device in _microphoneCollection.Where(x => x.ContainerId == AudioDevice.RootContainerGUID))
            {
                if (IsLocatedOnPCI(device.Id))
                {
                    _hdAudioEnumeratorName = device.EnumeratorName;
                    break;
                }
            }
            if (_hdAudioEnumeratorName == null)
            {
                _logger.LogWarning("Failed to get HD Audio enumerator name from built-in microphone, trying to obtain from Render devices");
                foreach (var device in _speakerCollection.Where(x => x.ContainerId == AudioDevice.RootContainerGUID))
                {
                    if (IsLocatedOnPCI(device.Id))
                    {
                        _hdAudioEnumeratorName = device.EnumeratorName;
                        break;
                    }
                }
                if (_hdAudioEnumeratorName == null)
                {
                    _hdAudioEnumeratorName = string.Empty;
                    _logger.LogError($"Failed to get HD Audio enumerator name from built-in speaker");
                    // This failure detail is written only on the call that performs the search.
                    failureDetail = "No built device in the System";
                }
            }
            return _hdAudioEnumeratorName;
        }

        private string GetEndpointParentHardwareId(string strId)
        {
            string endpointId, deviceId;
            uint devinst;
            CONFIGRET r;
            DEVPROPTYPE propType = default;
            string jackId;
            try
            {
                endpointId = @"SWD\MMDEVAPI\" + strId;
                devinst = 0;
                r = CfgMgr32.CM_Locate_DevNode(out devinst, endpointId, CM_LOCATE_DEVNODE.NORMAL);
                if (r != CONFIGRET.CR_SUCCESS)
                {
                    _logger.LogError("CM_Locate_DevNode (id = {0}) Failed {1}", strId, r);
                    return "";
                }
                // The endpoint's parent instance id has its last backslash segment removed. For
                // example, "A\B\C" becomes "A\B".
                jackId = (string)CfgMgr32.CM_Get_DevNode_Property(devinst, PropertyKeys.DEVPKEY_Device_Parent, out propType);
                var lastIndex = jackId.LastIndexOf('\\');
                // If there is no backslash, LastIndexOf gives -1 and Substring throws. A null
                // property throws at LastIndexOf. In both cases the catch below makes the method
                // return "".
                return jackId.Substring(0, lastIndex);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex);
            }

            return "";
        }

        /// <summary>
        /// Walks from the endpoint node to its parent. It then reads that parent's own parent id
        /// and tests whether that id starts with "PCI\".
        /// </summary>
        private bool IsLocatedOnPCI(string strId)
        {
            var endpointId = @"SWD\MMDEVAPI\" + strId;
            uint devinst = 0;
            CONFIGRET r = CfgMgr32.CM_Locate_DevNode(out devinst, endpointId, CM_LOCATE_DEVNODE.NORMAL);
            if (r != CONFIGRET.CR_SUCCESS)
            {
                _logger.LogError("CM_Locate_DevNode (id = {0}) Failed {1}", strId, r);
                return false;
            }
            uint parentId;
            try
            {
                r = CfgMgr32.CM_Get_Parent(out parentId, devinst, 0);
                if (r != CONFIGRET.CR_SUCCESS)
                {
                    _logger.LogError("CM_Get_Parent (id = {0}) Failed {1}", strId, r);
                    return false;
                }
                // DEVPKEY_Device_Parent read on the parent node yields the instance id one level
                // higher still.
                var prop = CfgMgr32.CM_Get_DevNode_Property(parentId, PropertyKeys.DEVPKEY_Device_Parent, out DEVPROPTYPE propType);
                var jackId = (string)prop;
                if (propType == DEVPROPTYPE.DEVPROP_TYPE_STRING)
                    if ('P' == jackId[0] && 'C' == jackId[1] && 'I' == jackId[2] && '\\' == jackId[3])
                    {
                        return true;
                    }

                _logger.LogTrace("DevNode (id = {0}) is not located on PCI bus", strId);
            }
            catch(Exception ex)
            {
                _logger.LogError(ex);
            }
            return false;
        }
    }
}
