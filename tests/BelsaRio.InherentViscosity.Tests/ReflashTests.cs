using BelsaRio.InherentViscosity.Core.Constants;
using System.Diagnostics;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>Reflash: avrdude is started on the chosen board's port and its outcome reported.</summary>
    public class ReflashTests
    {
        [Fact]
        public void Reflash_StartsAvrdudeOnThePumpsPortOrTheMainOne_AndReportsAFailedStart()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            services.UserSettingService.UpdateMainComPort("COM7").Wait();
            var process = new Process();

            // The flashing tool is where Windows' Arduino install puts it; here it cannot start.
            var response = services.ReflashService.Reflash(DeviceType.SolventPump, "C:/firmware \"pump\".hex", ref process);

            Assert.Contains("-PCOM7", process.StartInfo.Arguments);
            Assert.Contains("\"-Uflash:w:C:/firmware pump.hex:i\"", process.StartInfo.Arguments);
            Assert.Equal("COM7", services.UserSettingService.GetSolventPumpComPort());
            Assert.False(response.Success);
            Assert.Equal(int.MaxValue, response.ExitCode);
            Assert.NotNull(response.Exception);
        }
    }
}
