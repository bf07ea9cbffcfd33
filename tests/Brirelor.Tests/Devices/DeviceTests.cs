/*
 * Exercises device handling without Core Audio. TestDevice objects carry given ids, names,
 * enumerators, form factors and container ids, and are fed to the controller, the device
 * collection, the selector, the profile collection and a session. DeviceTests keeps one database
 * file in a temp folder for each test and reopens it through OpenDB, so a second Run reads what
 * the first stored, as after a restart. DeviceFactoryTests instead installs a container as
 * ServiceContainer.Instance whose IKLiteDB points at a temp folder, and puts the previous
 * container back in Dispose.
 */
using Brirelor.AppHelper;
using Brirelor.Core.Internals;
using Brirelor.Models;
using Brirelor.Services;
using DryIoc;
using Shared.Interops;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Brirelor.Tests.Devices
{
    /// <summary>
    /// An endpoint without Core Audio: the properties are given, not read.
    /// </summary>
    internal class TestDevice : AudioDevice
    {
        /// <summary>
        /// Only kind goes to the base constructor; every other property is assigned directly.
        /// DisplayName, RawDisplayName and InterfaceName all get the same name, and containerId
        /// defaults to Guid.Empty.
        /// </summary>
        public TestDevice(string id, string name, string enumerator, EndpointFormFactor formFactor = EndpointFormFactor.Speakers,
            AudioDeviceKind kind = AudioDeviceKind.Speaker, Guid containerId = default)
            : base(kind)
        {
            Id = id;
            DisplayName = RawDisplayName = InterfaceName = name;
            EnumeratorName = enumerator;
            EndpointFormFactor = formFactor;
            ContainerId = containerId;
        }
    }

    /// <summary>
    /// The device list, ranking and working-device choice of the per-kind controller, on a database
    /// in a temp folder of each test. Each "run" is a new controller with new device objects on the
    /// same database, as after a restart of the program.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-devices-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every handle ever opened is kept here so that Dispose closes them all before the folder
        /// is deleted.
        /// </summary>
        private readonly List<IKLiteDB> _dbs = new List<IKLiteDB>();

        public DeviceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _dbs.ForEach(db => db.Dispose());
            Directory.Delete(_folder, true);
        }

        private IKLiteDB OpenDB()
        {
            // Disposing the earlier handles first keeps only one handle open on Brirelor.db at a
            // time; controllers from earlier runs are left holding disposed handles.
            _dbs.ForEach(db => db.Dispose());
            var liteDB = new LiteDBWrapper(Path.Combine(_folder, "Brirelor.db"));
            _dbs.Add(liteDB);
            return liteDB;
        }

        /// <summary>
        /// Each call makes a new object with the same fixed id, so a later run can use fresh
        /// objects that the database still knows by id.
        /// </summary>
        private static TestDevice BuiltIn() => new TestDevice("{0.0.0.00000000}.builtin", "Speakers (Realtek Audio)", "HDAUDIO");
        private static TestDevice Usb() => new TestDevice("{0.0.0.00000000}.usb", "Headset (USB Audio)", "USB", EndpointFormFactor.Headset);
        private static TestDevice Monitor() => new TestDevice("{0.0.0.00000000}.hdmi", "Monitor (HDMI)", "HDAUDIO", EndpointFormFactor.DigitalAudioDisplayDevice);

        /// <summary>
        /// One program start: a new controller on the reopened database, loaded with the devices
        /// and the system default id, which may be null.
        /// </summary>
        private BrirelorController Run(string defaultId, params AudioDevice[] devices)
        {
            var controller = new BrirelorController(AudioDeviceKind.Speaker, OpenDB());
            controller.Load(devices, defaultId);
            return controller;
        }

        [Fact]
        public void Controller_WorksOnTheBestRankedDevice_AndTheUsersPickStaysChosenInTheNextRun()
        {
            var controller = new BrirelorController(AudioDeviceKind.Speaker, OpenDB());
            var changes = new List<IAudioDevice>();
            controller.WorkingDeviceChanged += (s, d) => changes.Add(d);
            var builtIn = BuiltIn();
            controller.Load(new AudioDevice[] { builtIn, Usb(), Monitor() }, builtIn.Id);

            // The USB headset becomes the working device even though the built-in speakers are the
            // system default, and the HDMI monitor is passed over.
            Assert.Equal(Usb().Id, controller.WorkingDevice.Id);
            // WorkingDeviceChanged must fire exactly once during Load, carrying the chosen device.
            Assert.Equal(new[] { controller.WorkingDevice }, changes);
            // Four entries: the three devices plus the one default entry that points at the system
            // default.
            Assert.Equal(4, controller.AllDevices.Count());
            var defaultEntry = (IAudioDefaultDevice)controller.AllDevices.Single(d => d.TreatAsSystemDefault);
            Assert.Equal(builtIn.Id, defaultEntry.ReferencedDeviceId);
            // The entry's name is "Default - " followed by the display name of the device it
            // points at.
            Assert.Equal("Default - Speakers (Realtek Audio)", defaultEntry.DisplayName);

            controller.ChangeSelectedDevice(builtIn.Id);
            // ChangeSelectedDevice switches the working device, and StoreSelectedDeviceID writes
            // the pick to the database, where the next Run reads it.
            controller.StoreSelectedDeviceID(builtIn.Id);
            Assert.Same(builtIn, controller.WorkingDevice);

            // The devices come in a different order and as new objects, yet the stored pick still
            // beats the USB headset's rank.
            var next = Run(builtIn.Id, Usb(), BuiltIn(), Monitor());
            Assert.Equal(builtIn.Id, next.WorkingDevice.Id);
        }

        [Fact]
        public void Controller_APluggedNewDeviceTakesOver_AndItsUnplugFallsBackToTheNextRanked()
        {
            // With no system default id, the built-in speakers still rank above the display
            // endpoint.
            var controller = Run(null, BuiltIn(), Monitor());
            Assert.Equal(BuiltIn().Id, controller.WorkingDevice.Id);

            var usb = Usb();
            // A device plugged in during the run takes over from the current working device.
            controller.AddDevice(usb);
            Assert.Same(usb, controller.WorkingDevice);

            // Unplugging it falls back to the built-in device and drops its id from AllDevices.
            controller.RemoveDevice(usb.Id);
            Assert.Equal(BuiltIn().Id, controller.WorkingDevice.Id);
            Assert.False(controller.AllDevices.TryFind(usb.Id, out _));

            // Plugged again, it keeps its top rank.
            controller.AddDevice(Usb());
            // A new object with the same id is recognised and keeps the rank stored for it.
            Assert.Equal(usb.Id, controller.WorkingDevice.Id);
        }

        [Fact]
        public void Controller_DefaultEntryPicked_FollowsTheSystemDefault_UntilItsDeviceGoes()
        {
            var builtIn = BuiltIn();
            var usb = Usb();
            var controller = Run(builtIn.Id, builtIn, usb);
            var defaultEntry = (IAudioDefaultDevice)controller.AllDevices.Single(d => d.TreatAsSystemDefault);
            var changed = new List<string>();
            defaultEntry.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Picking the default entry makes the entry itself the working device, not the device
            // it points at.
            controller.ChangeSelectedDevice(defaultEntry.Id);
            Assert.Same(defaultEntry, controller.WorkingDevice);

            controller.ChangeDefaultDevice(usb.Id);
            // When the system default moves, the working device stays the same entry, while
            // ReferencedDeviceId and DisplayName change and each change is announced through
            // PropertyChanged.
            Assert.Same(defaultEntry, controller.WorkingDevice);
            Assert.Equal(usb.Id, defaultEntry.ReferencedDeviceId);
            Assert.Equal("Default - Headset (USB Audio)", defaultEntry.DisplayName);
            Assert.Contains("DisplayName", changed);
            Assert.Contains("ReferencedDeviceId", changed);

            // An id that is not listed (the virtual endpoint) leaves the entry as it is.
            controller.ChangeDefaultDevice("{0.0.0.00000000}.virtual");
            Assert.Equal(usb.Id, defaultEntry.ReferencedDeviceId);

            // Once its referenced device is removed, the entry leaves AllDevices and the
            // controller falls back to the built-in device.
            controller.RemoveDevice(usb.Id);
            Assert.DoesNotContain(defaultEntry, controller.AllDevices);
            Assert.Same(builtIn, controller.WorkingDevice);
        }

        [Fact]
        public void Collection_FindsAndAnnouncesEachChange_AndListsTheDefaultEntryOnce()
        {
            var collection = new AudioDeviceCollection(AudioDeviceKind.Speaker);
            var events = new List<NotifyCollectionChangedEventArgs>();
            collection.CollectionChanged += (s, e) => events.Add(e);
            var builtIn = BuiltIn();
            var usb = Usb();

            Assert.True(collection.IsEmpty);
            collection.Add(builtIn);
            // A second Add of the same object returns false and raises no event.
            Assert.False(collection.Add(builtIn));
            collection.Add(usb);
            collection.SetDefault(builtIn);
            // The second SetDefault points the existing entry at the USB headset instead of adding
            // another entry, so the entry is announced only once.
            collection.SetDefault(usb);
            Assert.True(collection.TryFind(usb.Id, out var found));
            Assert.Same(usb, found);
            Assert.True(collection.TryFind(collection.DefaultDevice.Id, out var entry));
            Assert.Equal(usb.Id, ((IAudioDefaultDevice)entry).ReferencedDeviceId);

            // The default entry is removed, and announced, before the built-in device, which fixes
            // the order of the Remove events.
            collection.RemoveDefault(this);
            collection.Remove(builtIn);
            Assert.False(collection.TryFind(builtIn.Id, out _));

            // The events come to three adds (the two devices, then the entry) and two removes (the
            // entry, then the built-in device).
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Add,
                NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Remove }, events.Select(e => e.Action));
            Assert.Equal(new object[] { builtIn, usb, entry }, events.Take(3).Select(e => e.NewItems[0]));
            Assert.Equal(new object[] { entry, builtIn }, events.Skip(3).Select(e => e.OldItems[0]));
        }

        [Fact]
        public void Selector_IgnoresDisplayOnlyEndpoints_AndARenumberedDeviceKeepsItsNamesakesRank()
        {
            var selector = new AudioDeviceSelector(AudioDeviceKind.Speaker, LogWrapper.GetLogger("test"), OpenDB());
            var collection = new AudioDeviceCollection(AudioDeviceKind.Speaker);
            var builtIn = BuiltIn();
            var usb = Usb();
            collection.Add(builtIn);
            collection.Add(usb);
            selector.SetConcurrentPriority(collection);
            // After the built-in device is made highest, its PreferenceIndex exceeds the USB
            // headset's, so a higher index means a higher priority.
            selector.SetDevicePriorityToHighest(collection, builtIn);

            var monitor = Monitor();
            // A display endpoint is given priority 0, below every ranked device.
            Assert.Equal(0, selector.CheckAndAssignPriority(collection, monitor));

            // Windows numbers a second connection of the same adapter "2- <name>".
            var usbAgain = new TestDevice("{0.0.0.00000000}.usb2", "2- Headset (USB Audio)", "USB", EndpointFormFactor.Headset);
            var usbRank = usb.PreferenceIndex;
            // The renumbered endpoint gets exactly the rank of the USB headset whose name it
            // repeats.
            Assert.Equal(usbRank, selector.CheckAndAssignPriority(collection, usbAgain));
            Assert.True(usbRank < builtIn.PreferenceIndex);

            collection.Add(monitor);
            collection.Add(usbAgain);
            collection.Remove(builtIn);
            // With the built-in device gone, the first filtered device is one of the two USB
            // endpoints and never the monitor; the test does not fix which of the two.
            Assert.Contains(selector.getFilteredFirstDevice(collection), new IAudioDevice[] { usb, usbAgain });
        }

        [Fact]
        public void Selector_StoresANewDeviceUnderThePriorityAction()
        {
            // Each test has its own database folder, so the USB record is new here and the call
            // reports an insert.
            var selector = new AudioDeviceSelector(AudioDeviceKind.Speaker, LogWrapper.GetLogger("test"), OpenDB());

            // True: the record was inserted.
            Assert.True(selector.StoreDeviceAndActions(Usb(), StoreDeviceProperties.SelectionPriority));
        }

        [Fact]
        public void Profiles_AnnounceAndRemoveOnlyHeadsetsWithAllThreeEndpoints()
        {
            var profiles = new DeviceProfileCollection();
            var events = new List<NotifyCollectionChangedAction>();
            profiles.CollectionChanged += (s, e) => events.Add(e.Action);
            var speakers = new AudioDeviceCollection(AudioDeviceKind.Speaker);
            var microphones = new AudioDeviceCollection(AudioDeviceKind.Microphone);
            profiles.RegisterDeviceCollection(speakers);
            // The profile collection watches both the speaker and the microphone collection, and
            // it groups endpoints that share a ContainerId.
            profiles.RegisterDeviceCollection(microphones);
            var container = Guid.NewGuid();
            var headphones = new TestDevice("{0.0.0.00000000}.hp", "Headphones (USB Audio)", "USB", EndpointFormFactor.Headphones, containerId: container);
            var headsetSpeaker = new TestDevice("{0.0.0.00000000}.hs", "Headset (USB Audio)", "USB", EndpointFormFactor.Headset, containerId: container);
            var headsetMic = new TestDevice("{0.0.1.00000000}.hs", "Headset (USB Audio)", "USB", EndpointFormFactor.Headset, AudioDeviceKind.Microphone, container);

            // Headphones without the headset microphone: never announced, so never removed.
            speakers.Add(headphones);
            speakers.Add(headsetSpeaker);
            speakers.Remove(headphones);
            // Headphones and the headset speaker share a container but lack the headset
            // microphone, so no group is announced, and removing the headphones announces nothing
            // either.
            Assert.Empty(events);

            speakers.Add(headphones);
            microphones.Add(headsetMic);
            speakers.Remove(headsetSpeaker);
            // The group is announced once the headphones and the headset microphone are both back
            // with the headset speaker, and it is removed when the headset speaker leaves.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove }, events);
            // FindGroup still returns the group after the removal, with RenderHeadset cleared.
            Assert.Null(profiles.FindGroup(headsetSpeaker).RenderHeadset);
        }

        [Fact]
        public void Session_TimesNoiseCancellationOnlyWhileOn_AndStopsAtTheEnd()
        {
            var session = new AudioDeviceSession(null, false, 7, null);
            Thread.Sleep(20);
            // NC starts off, so the first 20 ms are not timed; only the time between switching NC
            // on and End counts.
            session.OnNcStateChanged(true);
            Thread.Sleep(20);
            session.End();
            var nc = session.NCDuration;
            // Switching NC on after End adds no time, so NCDuration stays where End left it.
            session.OnNcStateChanged(true);
            Thread.Sleep(20);

            // CallDuration includes the first 20 ms without NC, so the NC time must be strictly
            // below it; no mute was reported, so MuteDuration stays zero.
            Assert.True(nc > TimeSpan.Zero && nc < session.CallDuration);
            Assert.Equal(nc, session.NCDuration);
            Assert.Equal(TimeSpan.Zero, session.MuteDuration);
        }
    }

    /// <summary>
    /// The factory's controllers, made on the program's container.
    /// </summary>
    [Collection("Static services")]
    public class DeviceFactoryTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirelor-devfactory-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured at construction so that Dispose can put back the container that other classes
        /// use.
        /// </summary>
        private readonly IContainer _previous = ServiceContainer.Instance;

        public DeviceFactoryTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Disposes whatever container is installed at that point, which is the test's own,
            // before the previous one is restored.
            ServiceContainer.Instance.Dispose();
            ServiceContainer.Instance = _previous;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void Factory_GivesOneControllerPerKind_WithItsStatus()
        {
            var container = ServiceContainer.CreateContainer();
            var path = Path.Combine(_folder, "Brirelor.db");
            // Gives the container a singleton IKLiteDB on a file in the test's folder.
            container.RegisterDelegate<IKLiteDB>(r => new LiteDBWrapper(path), Reuse.Singleton);
            // Installed before the factory is used, so the controllers come from this container,
            // which Dispose later disposes.
            ServiceContainer.Instance = container;

            var mic = DataModelFactory.BrirelorController(AudioDeviceKind.Microphone);
            Assert.Same(mic, DataModelFactory.BrirelorController(AudioDeviceKind.Microphone));
            Assert.NotSame(mic, DataModelFactory.BrirelorController(AudioDeviceKind.Speaker));
            // The same kind twice gives the same controller and another kind a different one.
            // CreateBrirelorControlStatus returns the controller's own Status object.
            Assert.Same(((BrirelorController)mic).Status, DataModelFactory.CreateBrirelorControlStatus(AudioDeviceKind.Microphone));
            Assert.NotNull(container.Resolve<Core.Internals.IBrirelorFDevice>());
            Assert.NotNull(container.Resolve<IDeviceProfileCollection>());
        }
    }
}
