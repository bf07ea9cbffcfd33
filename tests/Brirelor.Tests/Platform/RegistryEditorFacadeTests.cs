/*
 * Tests that the registry facade from the program's container marks the program's tray icon
 * entries as promoted, using an in-memory fake registry. The fake lists subkeys only under the
 * NotifyIconSettings root. It answers opens and ExecutablePath reads from an Entry per subkey
 * name, and it records every uint write so a test can compare the exact writes made. Only
 * IRegistryEditor is supplied by the test; the facade itself is resolved from the composition
 * root, so the subkey search under test is the program's own.
 */
using Brirelor.AppHelper;
using Brirelor.Services;
using DryIoc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using Xunit;

namespace Brirelor.Tests.Platform
{
    /// <summary>
    /// The tray icon promotion of the composition root's facade, against a fake registry of
    /// NotifyIconSettings subkeys.
    /// </summary>
    public class RegistryEditorFacadeTests
    {
        /// <summary>
        /// A verbatim string, so both backslashes are part of the value. GetSubKeyNames answers
        /// only for this exact text, and Sub requires every subkey path to start with it plus one
        /// backslash, so the facade must build subkey paths from the root it listed.
        /// </summary>
        private const string Root = @"Control Panel\\NotifyIconSettings";

        /// <summary>
        /// One subkey: whether it opens, its ExecutablePath (null: not readable) and whether writes succeed.
        /// </summary>
        private sealed record Entry(bool Opens, string ExecutablePath, bool Writable = true);

        /// <summary>
        /// The uint read and the string write throw NotSupportedException, so the test fails at
        /// once if the facade uses them.
        /// </summary>
        private sealed class FakeRegistryEditor : IRegistryEditor
        {
            public readonly Dictionary<string, Entry> Keys = new Dictionary<string, Entry>();
            /// <summary>
            /// Each uint write in call order, including writes the entry refuses, so a test sees
            /// every subkey that was attempted and not only the one that succeeded.
            /// </summary>
            public readonly List<(string Path, string Name, uint Value)> Writes = new List<(string, string, uint)>();

            public string[] GetSubKeyNames(string keyPath) =>
                keyPath == Root ? Keys.Keys.ToArray() : Array.Empty<string>();

            /// <summary>
            /// Looks the subkey name up in Keys, so a path for a subkey that was never added throws
            /// KeyNotFoundException instead of answering false.
            /// </summary>
            public bool OpenKey(string keyPath, RegistryRights accessRights) => Keys[Sub(keyPath)].Opens;

            public bool ReadValue(string keyPath, string valueName, out string value)
            {
                // Only ExecutablePath has a value. A null path makes the read report failure,
                // which is how entry "2" stands for an unreadable path.
                value = valueName == "ExecutablePath" ? Keys[Sub(keyPath)].ExecutablePath : null;
                return value != null;
            }

            public bool ReadValue(string keyPath, string valueName, out uint value) => throw new NotSupportedException();

            public bool WriteValue(string keyPath, string valueName, string value) => throw new NotSupportedException();

            public bool WriteValue(string keyPath, string valueName, uint value)
            {
                Writes.Add((keyPath, valueName, value));
                // The write is recorded before the result is returned, so a refused write
                // (Writable false) still appears in Writes.
                return Keys[Sub(keyPath)].Writable;
            }

            private static string Sub(string keyPath)
            {
                Assert.StartsWith(Root + @"\", keyPath);
                return keyPath.Substring(Root.Length + 1);
            }
        }

        /// <summary>
        /// Builds the program's container and registers the fake as IRegistryEditor before
        /// resolving, so the facade and its dependencies come from the composition root and only
        /// the registry is the test's.
        /// </summary>
        private static IRegistryEditorFacade Facade(FakeRegistryEditor registry)
        {
            var container = ServiceContainer.CreateContainer();
            container.RegisterInstance<IRegistryEditor>(registry);
            return container.Resolve<IRegistryEditorFacade>();
        }

        [Fact]
        public void SetPromoted_WritesIsPromotedOnTheFirstWritableBrirelorEntry()
        {
            var registry = new FakeRegistryEditor();
            registry.Keys["1"] = new Entry(false, @"C:\Brirelor\Brirelor.exe");
            registry.Keys["2"] = new Entry(true, null);
            registry.Keys["3"] = new Entry(true, @"C:\Other\Other.exe");
            registry.Keys["4"] = new Entry(true, @"C:\Brirelor\Brirelor.exe", Writable: false);
            registry.Keys["5"] = new Entry(true, @"C:\Brirelor\Brirelor.exe");
            registry.Keys["6"] = new Entry(true, @"D:\Brirelor\Brirelor.exe");

            // Trace: "1" does not open and is skipped, "2" has no readable path, "3" belongs to
            // another program, "4" matches but refuses the write, and "5" matches and takes it.
            // "6" is never written, so the facade stops after the first write that succeeds.
            Assert.Equal(RegistryEditorResult.Success, Facade(registry).SetBrirelorIsPromotedValue(true));

            Assert.Equal(new[] { (Root + @"\4", "IsPromoted", 1u), (Root + @"\5", "IsPromoted", 1u) }, registry.Writes);
        }

        [Fact]
        public void SetPromoted_WithoutAnOpenableBrirelorEntry_IsPathNotFound()
        {
            // A subkey that does not open is skipped: KeyOpenFailed is never returned.
            var registry = new FakeRegistryEditor();
            registry.Keys["1"] = new Entry(false, @"C:\Brirelor\Brirelor.exe");
            registry.Keys["2"] = new Entry(true, @"C:\Other\Other.exe");
            registry.Keys["3"] = new Entry(true, @"C:\Brirelor\Brirelor.exe", Writable: false);

            // Only "3" both opens and matches. Its write of 0 (false) is attempted and refused,
            // and the facade reports PathNotFound.
            Assert.Equal(RegistryEditorResult.PathNotFound, Facade(registry).SetBrirelorIsPromotedValue(false));

            Assert.Equal(new[] { (Root + @"\3", "IsPromoted", 0u) }, registry.Writes);
        }
    }
}
