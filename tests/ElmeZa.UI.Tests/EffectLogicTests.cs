/*
 * Drives effect handlers and the EQ view model against the fixture's Capture and Render endpoints,
 * then reads back both the raw device values through Get and what the handlers report. Several
 * checks build a second handler or view model on the same endpoint, so they test what survives a
 * new instance rather than what is held in memory.
 */
using System.Linq;
using ElmeZa.UI.EffectControls;
using ElmeZa.UI.EffectControls.MagicVoice2;
using ElmeZa.UI.EffectControls.RecordingEffect;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class EffectLogicTests : DriverFixture
    {
        [Fact]
        public void ARecordingModeIsSetAndReadBackAndNoneSwitchesItOff()
        {
            var handler = new RecordingEffectHandler(Capture);
            // A fresh handler starts switched off and reports Compressor as its last mode before
            // any mode was set.
            Assert.False(handler.IsEnabled());
            Assert.Equal(RecordingEffectMode.Compressor, handler.GetLastMode());

            handler.SetMode(RecordingEffectMode.LDR);
            Assert.True(handler.IsEnabled());
            // LDR mode turns on the LDR and noise gate values and turns off the compressor and AI
            // noise reduction values.
            Assert.Equal((1, 1, 0, 0), (Get(Capture, "Enable_LDR_GFX"), Get(Capture, "Enable_NOISEGATE_GFX"), Get(Capture, "Enable_COMPRESSOR_GFX"), Get(Capture, "AI_NR_Enable")));

            handler.SetMode(RecordingEffectMode.None);
            Assert.False(handler.IsEnabled());
            // None switches the effect off but keeps LDR as the last mode, even when a new handler
            // reads it.
            Assert.Equal(RecordingEffectMode.LDR, new RecordingEffectHandler(Capture).GetLastMode());
        }

        [Fact]
        public void AClassicVoiceTargetAndItsSwitchReachTheDevicePerProfile()
        {
            driver.ProfileChanged("Music");
            var handler = new MagicVoice2Handler(Capture);

            handler.SetTarget(MagicVoice2Target.Woman);
            handler.SetEnable(true);

            Assert.Equal((int)MagicVoice2Target.Woman, Get(Capture, "MagicVoice_Selection"));
            Assert.True(handler.IsEnabled());
            // The chosen target is stored by name under the section of the current profile, here
            // Music.
            Assert.Equal("Woman", driver.iniMagicVoice2.ReadString("LastTarget", "", "Music"));

            handler.SetEnable(false);
            Assert.Equal(0, Get(Capture, "Enable_MAGICVOICE"));
            Assert.False(handler.IsEnabled());
        }

        [Fact]
        public void WithoutTheAIVoiceInstallationTheAIVoiceIsNotAvailable()
        {
            var aiVoice = new AiMagicVoice(Capture);

            Assert.False(aiVoice.IsAvailable());
            Assert.Equal(-991, aiVoice.GetLastErrorCode());
        }

        [Fact]
        public void APresetSetsTheBandsAndACustomEQIsKept()
        {
            var eq = new EQViewModel(Render);
            eq.ApplyPreset(6);
            Assert.Equal(6, eq[0]);
            Assert.Equal(6, Get(Render, "EQ_BAND1"));

            eq[9] = -3;
            Assert.True(eq.SaveCustom("Mine"));
            // A name made only of whitespace is refused.
            Assert.False(eq.SaveCustom(" "));
            eq.ApplyPreset(0);

            var reloaded = new EQViewModel(Render);
            Assert.Equal(new[] { "Mine" }, reloaded.CustomNames);
            reloaded.SelectedCustom = "Mine";
            reloaded.RefreshAllControls();
            // The saved custom holds the bands of preset 6 plus band ten at -3, not the preset 0
            // that was applied after saving.
            Assert.Equal(new[] { 6, 5, 4, 2, 0, 0, 0, 0, 0, -3 }, Enumerable.Range(0, EQViewModel.BandCount).Select(i => reloaded[i]));
        }
    }
}
