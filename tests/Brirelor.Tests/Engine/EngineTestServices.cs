using Brirelor.Analytics;
using Brirelor.AppHelper;
using Brirelor.BackEnd;
using Brirelor.CallSummary;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.Services;
using Brirelor.Tests.Storage;
using Brirelor.UI.Models;
using Brirelor.UI.ViewModels;
using DryIoc;
using Shared.Analytics.Models;
using Shared.Interops;
using System;
using System.Collections.Generic;
using System.IO;

namespace Brirelor.Tests.Engine
{
    /// <summary>
    /// The program's services as the composition root joins them, on a database in the test's
    /// folder, for user 7, with the engine stand-in and the model configuration shipped beside the
    /// program. The parts that need Windows are replaced: the assert window, the device lists (WPF
    /// view models: the monitors get empty lists) and the analytics sending (events are kept).
    /// </summary>
    internal static class EngineTestServices
    {
        public static IContainer Program(string folder, RecordingAnalytics analytics, RecordingAsserts asserts)
        {
            var container = ServiceContainer.CreateContainer();
            string path = Path.Combine(folder, "Brirelor.db");
            container.RegisterDelegate<IKLiteDB>(r => new LiteDBWrapper(path), Reuse.Singleton);
            container.RegisterInstance<IAccountManager>(new FakeAccountManager(7));
            container.RegisterInstance<IAssertHelper>(asserts);
            container.RegisterInstance<IBrirelorAnalytics>(analytics);
            container.RegisterDelegate(r => new MicCallMonior(new List<DeviceViewModel>()), Reuse.Singleton);
            container.RegisterDelegate(r => new SpeakerCallMonior(new List<DeviceViewModel>()), Reuse.Singleton);
            return container;
        }
    }

    internal class RecordingAnalytics : IBrirelorAnalytics
    {
        public List<AnalyticEvent2> Reported { get; } = new List<AnalyticEvent2>();
        public bool Report(AnalyticEvent2 aEvent)
        {
            lock (Reported) Reported.Add(aEvent);
            return true;
        }
        public bool SubmitCachedEvents(bool force) => true;
        public void Dispose() { }
    }

    internal class RecordingAsserts : IAssertHelper
    {
        public List<string> Failed { get; } = new List<string>();
        public void Assert(bool condition, string message)
        {
            if (!condition) lock (Failed) Failed.Add(message);
        }
    }

    /// <summary>
    /// A microphone endpoint without Core Audio.
    /// </summary>
    internal class TestMicrophone : AudioDevice
    {
        public TestMicrophone(uint samplesPerSec) : base(AudioDeviceKind.Microphone)
        {
            Id = "{0.0.1.00000000}.mic";
            DisplayName = RawDisplayName = InterfaceName = "Microphone (USB Audio)";
            DefaultWaveFormat = new WaveFormatExtensible { nSamplesPerSec = samplesPerSec };
        }
    }

    internal class TestApp : IAppInfo
    {
        public string ExeName => "meet.exe";
        public string DisplayName => "Meet";
        public uint PID => 42;
        public bool IsFiltered => false;
    }

    /// <summary>
    /// The selected device of a device list, as the call monitors read it.
    /// </summary>
    internal class TestDeviceModel : IAudioDeviceModel
    {
        private readonly IAudioDevice _device;
        public TestDeviceModel(IAudioDevice device) { _device = device; }
        public string Id => _device.Id;
        public string DisplayName => _device.DisplayName;
        public string RawDisplayName => _device.RawDisplayName;
        public string InterfaceName => _device.InterfaceName;
        public bool TreatAsSystemDefault => false;
        public bool IsDefaultWrapper => false;
        public AudioDeviceKind Kind => _device.Kind;
        public WaveFormatExtensible DefaultWaveFormat => _device.DefaultWaveFormat;
        public bool IsSelected { get; set; } = true;
        public HeadsetVcDeviceType HeadsetVcDeviceType => HeadsetVcDeviceType.Undefined;
        public bool IsHeadset => false;
        public bool IsBlocked => false;
        public string ReferencedDeviceId => null;
        public int PreferenceIndex => 0;
        public void RegisterSessionStateChanged() { }
        public void UnregisterSessionStateChanged() { }
        public event EventHandler<Brirelor.Models.SessionStateChangedEventArgs> SessionStateChanged { add { } remove { } }
        public event EventHandler<string> PropertyChanged { add { } remove { } }
    }
}
