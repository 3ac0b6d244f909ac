/*
 * Runs SolventService and AutoSamplerVialPositionService on a fresh seeded database, making
 * changes through the services and reading them back through getters. It also checks that the
 * stored vial positions feed the "Auto Sampler Position" embedded command parameter. That
 * parameter holds the options of the MoveAutoSamplerToPosition command.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>Manage solvents and manage auto sampler vial positions.</summary>
    public class SolventAndPositionTests
    {
        [Fact]
        public async Task Solvents_AreCreatedUnderOneFreeName_UpdatedSelectedAndDeleted()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            // The seeded count is taken so that the final count can be checked relative to it.
            var seeded = services.SolventService.GetSolvents().Count;

            var solvent = await services.SolventService.CreateSolvent();
            Assert.Equal("New Solvent", solvent.Name);
            // While a solvent named "New Solvent" exists, a second create returns null instead of
            // a duplicate.
            Assert.Null(await services.SolventService.CreateSolvent());

            solvent.Name = "Cresol";
            solvent.DensityAt25C = 1.03;
            solvent.TemperatureCoefficient = 0.0008;
            await services.SolventService.UpdateSolvent(solvent);
            // After the rename, the default name is free and creating works again.
            Assert.NotNull(await services.SolventService.CreateSolvent());
            // The setting holds the solvent's Id as text, and GetSolventBeingUsed resolves it to
            // the stored solvent.
            await services.UserSettingService.UpdateUserSettingValue(UserSettingKey.SolventBeingUsed, solvent.Id.ToString());
            var used = services.UserSettingService.GetSolventBeingUsed();
            Assert.Equal(("Cresol", 1.03, 0.0008), (used.Name, used.DensityAt25C, used.TemperatureCoefficient));

            await services.SolventService.DeleteSolvent(solvent);
            Assert.Null(services.SolventService.GetSolvent(solvent.Id));
            // Seeded + 1: of the two solvents created, only the second "New Solvent" remains.
            Assert.Equal(seeded + 1, services.SolventService.GetSolvents().Count);
            // Updating a solvent that no longer exists returns null.
            Assert.Null(await services.SolventService.UpdateSolvent(solvent));
        }

        [Fact]
        public async Task Positions_AreCreatedUpdatedAndDeleted_AndTheAutoSamplerPositionOptionsFollowThem()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var positions = services.AutoSamplerVialPositionService;
            var sample = await services.SampleService.CreateSample("A");

            var created = await positions.CreateAutoSamplerPosition();
            // The seeded positions run 1 to 20, so the first new one is 21.
            Assert.Equal(21, created.Position);
            created.X = 1200;
            created.Y = 340;
            await positions.UpdateAutoSamplerPosition(created);
            var read = positions.GetAutoSamplerPosition(21);
            Assert.Equal((created.Id, 1200, 340), (read.Id, read.X, read.Y));

            // Index 1 is the second stored position. Deleting it clears the sample's link to it
            // instead of blocking the delete.
            var second = (await positions.GetAutoSamplerPositions())[1];
            sample.AutoSamplerPositionId = second.Id;
            await services.SampleService.UpdateSample(sample);
            await positions.DeleteAutoSamplerPosition(second.Id);
            Assert.Null(services.SampleService.GetSample(sample.Id).AutoSamplerPositionId);

            // As UserSettingsViewModel does after adding or removing a position.
            var stored = await positions.GetAutoSamplerPositions();
            // Rebuilds the parameter's option values from the given positions.
            await services.EmbeddedCommandParameterService.UpdateAutoSamplerPositionParameter(stored);

            var options = services.EmbeddedCommandParameterService.GetEmbeddedCommandParameter("Auto Sampler Position").EmbeddedCommandParameterOptionValues;
            // 20 positions remain: the 20 seeded plus 21, minus the deleted one.
            Assert.Equal(20, stored.Count);
            // One option per stored position: Name the number, Value the row's Id. (Compared as a set:
            // the rewritten options come back out of order, a fault reported separately.)
            Assert.Equal(stored.Select(x => (x.Position.ToString(), x.Id.ToString())), options.Select(x => (x.Name, x.Value)).OrderBy(x => int.Parse(x.Name)));
            var moveCommand = (await services.EmbeddedCommandService.GetEmbeddedCommands()).Single(x => x.CommandId == Commands.MoveAutoSamplerToPosition.CommandId);
            // The command has exactly one parameter, and it carries the same 20 options.
            Assert.Equal(20, moveCommand.EmbeddedCommandParameters.Single().EmbeddedCommandParameterOptionValues.Count);
            // Position 2 was deleted and 21 is the highest: the next is 22, no number twice.
            Assert.Equal(22, (await positions.CreateAutoSamplerPosition()).Position);
        }
    }
}
