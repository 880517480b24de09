/*
 * Tests four pieces of the data layer: turning a composite part-of-speech string into readable
 * text, copying one project cache record into another, searching a project cache built over a
 * temporary folder, and sending a settings change to subscribers. Two private doubles stand in for
 * the settings store and for a message handler, and the settings test joins them through a
 * provider and a notifier. The cache search writes a real project file, closes it before the cache
 * reads the folder, and deletes the folder in finally, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataManager;
using PelteMex.AtlasCore.NetStandard.LWData;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.Settings;
using ProjectSys;
using Xunit;

namespace Program.Tests.PelteMex
{
    public class LWDataTests
    {
        /// <summary>
        /// Keeps settings in a dictionary, so the provider under test reads and writes memory only;
        /// TryGetSetting gives false for a name that was never set.
        /// </summary>
        private sealed class MemorySettings : ISettingsService
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public bool TryGetSetting(string name, out string value) => Values.TryGetValue(name, out value);
            public void SetSetting(string name, string value) => Values[name] = value;
        }

        /// <summary>
        /// Keeps each message's Changes dictionary by reference, which lets the test check that
        /// both subscribers got the same instance.
        /// </summary>
        private sealed class ChangeRecorder : IWeakMessageHandler<UserSettingsChangedMessage>
        {
            public readonly List<IDictionary<string, string>> Received = new List<IDictionary<string, string>>();
            public void Handle(UserSettingsChangedMessage message) => Received.Add(message.Changes);
        }

        /// <summary>
        /// The cases depend on order: transitive then intransitive folds into one verb label,
        /// intransitive then transitive stays as two labels, and an empty string gives an empty
        /// string.
        /// </summary>
        [Theory]
        [InlineData("Noun|ProperNoun", "Noun & Proper Noun")]
        [InlineData("TransitiveVerb|IntransitiveVerb", "Verb (Transitive & Intransitive)")]
        [InlineData("IntransitiveVerb|TransitiveVerb|PluralNoun", "Verb (Intransitive) & Verb (Transitive) & Plural Noun")]
        [InlineData("", "")]
        public void ReadablePOS_JoinsThePartsInOrder(string composite, string expected)
        {
            Assert.Equal(expected, HeritageParser.GetReadablePOS(composite));
        }

        [Fact]
        public void ProjectCacheRecord_CopiesItsFieldsOnlyFromAnotherCacheRecord()
        {
            var props = new ContentPropertyList();
            var source = new ProjectCacheRecord("c:/p/a.ce", "Apple", props, true) { RecordID = 7 };

            var copy = new ProjectCacheRecord();
            // With the flag true the copy takes the name, friendly name, the same property list
            // instance and the sample flag, but RecordID stays 0; with false, below, the ID 7
            // comes across too.
            Assert.True(copy.CopyOrClone(source, true));
            Assert.Equal("Apple", copy.FriendlyName);
            Assert.Equal("c:/p/a.ce", copy.Name);
            Assert.Same(props, copy.PropertyList);
            Assert.True(copy.IsSample);
            Assert.Equal(0, copy.RecordID);

            var clone = new ProjectCacheRecord();
            clone.CopyOrClone(source, false);
            Assert.Equal(7, clone.RecordID);

            var untouched = new ProjectCacheRecord("b.ce", "B", null);
            // A plain DataRecord as the source makes CopyOrClone return false and leaves the
            // target's name and sample flag as they were.
            Assert.False(untouched.CopyOrClone(new DataRecord("x"), true));
            Assert.Equal("b.ce", untouched.Name);
            Assert.False(untouched.IsSample);
        }

        [Fact]
        public void AProjectInTwoCategoriesIsFoundOnceWhenSearchingFromTheRoot()
        {
            // A GUID in the folder name keeps each run apart from earlier runs; the name also has
            // a space in it.
            string dir = Path.Combine(Path.GetTempPath(), "project cache " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var manager = new MpsManager();
                Assert.True(manager.Open(Path.Combine(dir, "Apple.bpf"), FileAccess.ReadWrite));
                // Two categories in one comma-separated value, and the tag "fruit" that the search
                // below matches.
                manager.RootProject.Properties[ContentPropertyList.Type.Category] = "Games,Math";
                manager.RootProject.Properties[ContentPropertyList.Type.Tags] = "fruit";
                Assert.True(manager.RootProject.Save());
                // The manager is closed before the cache scans the folder, so the saved project
                // file is complete when it is read.
                manager.Close();

                using var cache = new ProjectCache(ProjectFileType.Project, new[] { dir }, false, false);
                var results = new List<SearchResult>();
                cache.GetMatches(results, new SearchEntry { SearchTerm = "fruit", LiteralSearchTerm = "fruit" },
                    SearchHelper.CheckMatch, SearchHelper.ScoreText, SearchHelper.CompareResults);

                // Assert.Single fails on two results, so a project listed once per category would
                // fail here.
                Assert.Equal("Apple", Assert.Single(results).BestString);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SettingChanges_ReachEverySubscriberInOneMessage()
        {
            var service = new MemorySettings();
            var provider = new UserSettingsProvider(service);
            var first = new ChangeRecorder();
            var second = new ChangeRecorder();
            provider.SettingChanged.Subscribe(first);
            provider.SettingChanged.Subscribe(second);

            // Stores the value through the provider; the notifier is then driven on its own with
            // two changed keys.
            provider.SetSetting("HighlightColor", "Red");
            new SettingChangeNotifier(provider).RaiseSettingsChanged(new Dictionary<string, string> { ["HighlightColor"] = "Red", ["HighlightStyle"] = "Outline" });

            Assert.True(provider.TryGetSetting("HighlightColor", out var value));
            Assert.Equal("Red", value);
            // One RaiseSettingsChanged call gives one message that holds both keys, not one
            // message per key.
            Assert.Single(first.Received);
            Assert.Equal(2, first.Received[0].Count);
            Assert.Same(first.Received[0], second.Received[0]);
        }
    }
}
