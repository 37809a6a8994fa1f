/*
 * Clears the loader's cache first, then expects InvalidOperationException when no plugin sits
 * beside the test program.
 */
using System;
using ElmeZa.UI.Driver;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class PluginLoaderTests
    {
        [Fact]
        public void NoPluginBesideTheProgramThrows()
        {
            PluginLoader.ResetCacheForTests();

            Assert.Throws<InvalidOperationException>(() => PluginLoader.LoadGuidProvider());
        }
    }
}
