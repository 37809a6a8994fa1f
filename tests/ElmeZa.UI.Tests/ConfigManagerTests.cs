/*
 * Checks that ConfigManager writes the endpoint order and the temp settings into the temp folder
 * and records the temp folder in Path.json in the config folder. Each test uses fresh folders, so
 * it starts with no saved files.
 */
using System.Collections.Generic;
using System.IO;
using ElmeZa.UI.Driver.Settings;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class ConfigManagerTests
    {
        [Fact]
        public void EndpointOrderIsKeptAndStopsAtAGap()
        {
            using var config = new TestFolder();
            using var temp = new TestFolder();
            var manager = new ConfigManager(config.Path, temp.Path);

            Assert.Empty(manager.LoadEndpointListOrder());

            manager.SaveEndpointListOrder(new List<string> { "A", "B", "C" });
            Assert.Equal(new[] { "A", "B", "C" }, manager.LoadEndpointListOrder());
            // The order is saved as one entry per position, with keys numbered from Device00, so
            // the third item is under Device02.
            Assert.Contains("\"Device02\": \"C\"", File.ReadAllText(temp.File("EndpointListOrder.json")));

            File.WriteAllText(temp.File("EndpointListOrder.json"), "{\"Device00\":\"A\",\"Device02\":\"C\"}");
            // With Device01 missing, loading stops at the gap, and the Device02 entry is ignored.
            Assert.Equal(new[] { "A" }, manager.LoadEndpointListOrder());
        }

        [Fact]
        public void TempSettingsAreSavedAndReloaded()
        {
            using var config = new TestFolder();
            using var temp = new TestFolder();
            var manager = new ConfigManager(config.Path, temp.Path);
            Assert.Equal("Default", manager.jsonTempConfig.CurrentProfileName);

            // The assignment alone writes the settings, since a second manager reads them back.
            manager.jsonTempConfig = new JsonTempConfig { Language = "en-US", DisableMainGuide = 1, CurrentProfileName = "Music" };

            var reloaded = new ConfigManager(config.Path, temp.Path).jsonTempConfig;
            Assert.Equal("en-US", reloaded.Language);
            Assert.Equal(1, reloaded.DisableMainGuide);
            Assert.Equal("Music", reloaded.CurrentProfileName);
        }

        [Fact]
        public void PathFileRecordsTheFirstTempPathOnly()
        {
            using var config = new TestFolder();
            using var first = new TestFolder();
            using var second = new TestFolder();

            new ConfigManager(config.Path, first.Path);
            // The second manager's temp path is not written over the first one's.
            new ConfigManager(config.Path, second.Path);

            Assert.Equal(first.Path, new JsonConfigHelper().Load<JsonTempPathConfig>(config.File("Path.json")).Path);
        }
    }
}
