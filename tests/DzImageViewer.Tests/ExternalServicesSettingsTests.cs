/*
 * Checks how ExternalServicesSettings filters the services listed in AppSettings: a "_debug" entry
 * turns IsDebug on and is left out of InstalledServices while AppSettings itself keeps it, the
 * enabled services are those named in UserSettings that are also installed, and a null enabled
 * list gives an empty result.
 */
using DORDARIO.DzIMAGE.DzImageViewer;
using DORDARIO.DzIMAGE.DzImageViewer.ExternalServices;
using System.Collections.Generic;
using Xunit;

namespace DzImageViewer.Tests
{
    public class ExternalServicesSettingsTests
    {
        [Fact]
        public void DebugEntryIsTakenOutOfTheInstalledServicesAndOnlyInstalledOnesCanBeEnabled()
        {
            // the settings file lists "Omnidoc"; a "_debug" entry there switches IsDebug on
            AppSettings.Default["ExternalServices"] = new List<string> { "Omnidoc", "_debug" };
            UserSettings.Default.ExternalServicesEnabled = new List<string> { "Omnidoc", "Unknown" };

            Assert.True(ExternalServicesSettings.IsDebug);
            Assert.Equal(new[] { "Omnidoc" }, ExternalServicesSettings.InstalledServices);
            Assert.Equal(new[] { "Omnidoc", "_debug" }, AppSettings.Default.ExternalServices);   // a new list on every read
            Assert.Equal(new[] { "Omnidoc" }, ExternalServicesSettings.EnabledServices);

            UserSettings.Default.ExternalServicesEnabled = null;
            Assert.Empty(ExternalServicesSettings.EnabledServices);
        }
    }
}
