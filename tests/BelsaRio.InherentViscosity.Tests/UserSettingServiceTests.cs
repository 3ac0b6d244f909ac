/*
 * Checks UserSettingService: reading a setting by key, converting it with TryGetValue, and
 * updating a value. An update raises UserSettingChanged on UserSettingNotifier once and is read
 * back with the new value. The test also covers the helpers that store each board's COM port.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>Edit settings: reading by key, updating, the notifier, the COM-port helpers.</summary>
    public class UserSettingServiceTests
    {
        [Fact]
        public async Task Settings_AreReadByKeyAsTheirType_AndAnUpdateIsStoredAndAnnounced()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var settings = services.UserSettingService;

            // LogLevel is stored as the text of the enum's integer value.
            Assert.Equal(((int)LogLevel.Info).ToString(), settings.GetUserSetting(UserSettingKey.LogLevel).Value);
            Assert.True(settings.TryGetValue(UserSettingKey.LogLevel, out LogLevel logLevel));
            Assert.Equal(LogLevel.Info, logLevel);
            // The seeded dissolution time reads as the number 10.
            Assert.True(settings.TryGetValue(UserSettingKey.DissolutionTime, out int dissolutionTime));
            Assert.Equal(10, dissolutionTime);
            // TryGetValue returns false when the stored text does not parse as the requested type.
            Assert.False(settings.TryGetValue(UserSettingKey.SampleCSVResultsPath, out int notANumber));

            var announced = new List<UserSetting>();
            services.UserSettingNotifier.UserSettingChanged += (sender, setting) => announced.Add(setting);
            await settings.UpdateUserSettingValue(UserSettingKey.DissolutionTime, "25");

            // Assert.Single requires exactly one event for the update, carrying the key's name and
            // the new text.
            var changed = Assert.Single(announced);
            Assert.Equal((nameof(UserSettingKey.DissolutionTime), "25"), (changed.Key, changed.Value));
            Assert.True(services.UserSettingService.TryGetValue(UserSettingKey.DissolutionTime, out dissolutionTime));
            Assert.Equal(25, dissolutionTime);
        }

        [Fact]
        public async Task ComPortHelpers_StoreAndReadEachBoardsPort()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var settings = services.UserSettingService;
            // An unset main port reads as an empty string.
            Assert.Equal("", settings.GetMainComPort());

            await settings.UpdateMainComPort("COM3");
            await settings.UpdateStirrerComPort("COM4");
            await settings.UpdateSolventPumpComPort("COM5");

            var reread = services.UserSettingService;
            Assert.Equal(("COM3", "COM4", "COM5"), (reread.GetMainComPort(), reread.GetStirrerComPort(), reread.GetSolventPumpComPort()));
            // The stirrer helper stores its port under the StirrerComPort key.
            Assert.Equal("COM4", reread.GetUserSetting(UserSettingKey.StirrerComPort).Value);
        }
    }
}
