/*
 * Exercises the driver's profile store through the fixture. Switching profiles should write
 * template values into Render and Capture, and adding, renaming, deleting, exporting, importing,
 * auto-switch entries and the language choice are checked as well. Many tests call Start again
 * before asserting, so they expect the change to be there after the driver starts anew. Get and
 * Set read and write raw device values, and CheckProfileChanged reports whether such a value
 * departs from the active profile.
 */
using System.IO;
using ElmeZa.UI.Driver.Profiles;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class ProfileTests : DriverFixture
    {
        [Fact]
        public void SwitchingProfileWritesItsTemplateToTheDevice()
        {
            driver.ProfileChanged("Gaming");

            Assert.Equal(1, Get(Render, "Enable_RFX_GFX"));
            Assert.Equal(1, Get(Render, "AI_Playback_NR_Enable"));
            Assert.Equal(5, Get(Render, "VIRTUALBASS_Level"));
            // The expected value is the angle shifted by 180, so -45 is expected to reach the
            // device as 135.
            Assert.Equal(-45 + 180, Get(Render, "SS_LF_ANGLE"));
            Assert.Equal(30, Get(Render, "SS_LF_DIST"));
            Assert.Equal(1, Get(Capture, "Enable_MICECHO"));
            Assert.Equal(0, Get(Capture, "AI_NR_Enable"));

            // An unknown name is not taken over, so after a restart Gaming is still the current
            // profile.
            driver.ProfileChanged("Nonexistent");
            Start();
            Assert.Equal("Gaming", driver.CurrentProfileName);
        }

        [Fact]
        public void ADeviceWithoutATemplateIsLeftAlone()
        {
            string devices = temp.File("Devices.json");
            // Swaps one number in a copy of the shipped device list and starts the driver with
            // that copy, after which the test expects no Gaming template values on the device.
            File.WriteAllText(devices, File.ReadAllText("Devices.json").Replace("3468", "4660"));
            Start(devices);

            driver.ProfileChanged("Gaming");

            Assert.Equal(0, Get(Render, "Enable_RFX_GFX"));
            Assert.False(driver.CheckProfileChanged(Render, "Enable_RFX_GFX"));
        }

        [Fact]
        public void AnOutsideChangeLeavesTheProfileAndItsOwnWritesDoNot()
        {
            driver.ProfileChanged("Gaming");
            Assert.False(driver.CheckProfileChanged(Render, "Enable_RFX_GFX"));
            Assert.False(driver.CheckProfileChanged(Render, "SS_LF_DIST"));

            Set(Render, "Enable_RFX_GFX", 0);
            // The test expects the change to MutingState not to count as leaving the profile,
            // while switching off Enable_RFX_GFX does.
            Set(Render, "MutingState", 1);

            Assert.False(driver.CheckProfileChanged(Render, "MutingState"));
            Assert.True(driver.CheckProfileChanged(Render, "Enable_RFX_GFX"));
            Assert.True(driver.isProfileChanged);
        }

        [Fact]
        public void UserProfilesAreAddedRenamedAndDeleted()
        {
            Set(Render, "VIRTUALBASS_Level", 8);
            Set(Render, "SS_LF_DIST", 24);
            driver.AddNewProfile("Mine");

            ProfileTemplate template = driver.ProfileCollection.Find(x => x.profileName == "Mine").templates[0];
            // The new profile takes the current device value under the template's own key, so
            // VIRTUALBASS_Level 8 is expected to appear as XearDynamicBass_Level 8.
            Assert.Equal(8, (int)template.playbackProperties["XearDynamicBass_Level"]);
            Assert.Equal(0, (int)template.playbackProperties["LF_DIST"]);
            Assert.Equal("Mine", driver.CurrentProfileName);

            // Renaming is refused when the new name is already taken, and also when the old name
            // is Default.
            Assert.False(driver.RenameProfile("Mine", "Gaming"));
            Assert.False(driver.RenameProfile("Default", "Other"));
            Assert.True(driver.RenameProfile("Mine", "Ours"));
            driver.ProfileChanged("Ours");

            driver.AddNewAutoSwitchConfig(new AutoSwitchTemplate() { widgetName = "Game", appPath = "game.exe", bindingProfileName = "Ours" });
            Start();
            // Deleting is refused for Music and for Mine, which no longer exists after the rename,
            // and succeeds for Ours.
            Assert.False(driver.DeleteProfile("Music"));
            Assert.False(driver.DeleteProfile("Mine"));
            Assert.True(driver.DeleteProfile("Ours"));
            driver.BindProfileToDefault("Ours");

            // After the restart Ours is gone, the current profile is back to Default, and the
            // auto-switch entry bound to Ours has been removed.
            Start();
            Assert.DoesNotContain(driver.ProfileCollection, x => x.profileName == "Ours");
            Assert.Equal("Default", driver.CurrentProfileName);
            Assert.Empty(driver.AutoSwitchCollection);
        }

        [Fact]
        public void ExportedProfilesImportUnderANewName()
        {
            string file = temp.File("Gaming.json");
            Assert.True(driver.ExportProfile("Gaming", file));
            Assert.False(driver.ExportProfile("Nonexistent", file));
            // Importing the file unchanged fails while Gaming already exists, and renaming the
            // profile to Shared inside the JSON lets the import succeed.
            Assert.False(driver.ImportProfile(file));

            File.WriteAllText(file, File.ReadAllText(file).Replace("\"Gaming\"", "\"Shared\""));
            Assert.True(driver.ImportProfile(file));

            Start();
            ProfileConfig imported = driver.ProfileCollection.Find(x => x.profileName == "Shared");
            Assert.Equal(1, (int)imported.templates[0].playbackProperties["EnvironmentEffects"]);
        }

        [Fact]
        public void AutoSwitchEntriesAreSavedAndReloaded()
        {
            var entry = new AutoSwitchTemplate() { widgetName = "Game", appPath = @"C:\Games\game.exe", bindingProfileName = "Gaming", icon = "game.png" };
            driver.AddNewAutoSwitchConfig(entry);
            driver.SaveAutoSwitchConfig();

            Start();
            AutoSwitchTemplate reloaded = Assert.Single(driver.AutoSwitchCollection);
            Assert.Equal((entry.appPath, "Gaming"), (reloaded.appPath, reloaded.bindingProfileName));
            // The icon name is resolved to a file in the AutoSwitchIcon folder under the fixture's
            // temp folder.
            Assert.Equal(Path.Combine(temp.Path, "AutoSwitchIcon", "game.png"), driver.LoadAutoSwitchIcon(reloaded.icon));

            driver.DeleteAutoSwitchConfig(reloaded);
            Start();
            Assert.Empty(driver.AutoSwitchCollection);
        }

        [Fact]
        public void TheLanguageChoiceIsKeptAndAnUnknownOneShowsEnglish()
        {
            string shown = null;
            driver.LanguageChanged += path => shown = path;

            driver.ChangeLanguage("xx-XX");

            // An unknown language shows the English resource file, yet the chosen code itself is
            // kept across a restart.
            Assert.EndsWith(Path.Combine("Resources", "Language", "en-US.xaml"), shown);
            Start();
            Assert.Equal("xx-XX", driver.GetCurrentLang());
        }
    }
}
