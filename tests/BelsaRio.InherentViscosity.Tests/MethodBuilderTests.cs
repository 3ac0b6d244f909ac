/*
 * Builds embedded-command methods through the same services the method builder calls, then checks
 * what each step holds. AddStep appends a step numbered after the existing ones, gives it a
 * command by matching CommandId, and writes its parameter values by position. Describe flattens a
 * method into one line per step so results can be compared. The tests cover renaming, moving a
 * step, duplicating and deleting methods and steps, and changing a step's command.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Core.Models;
using BelsaRio.InherentViscosity.Data.Contexts;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>Build methods, as MethodBuilderViewModel and its bindable steps call the services.</summary>
    public class MethodBuilderTests
    {
        /// <summary>Adds a step at the end and gives it a command, as the view does; returns the step with its blank values.</summary>
        internal static async Task<EmbeddedCommandStep> AddStep(ProgramServices services, int methodId, EmbeddedCommand command, params string[] values)
        {
            // Numbering continues from the current step count: the first step of an empty method
            // gets 0 + 1 = 1, and the third step gets 3.
            var sequenceValue = services.EmbeddedCommandMethodService.GetEmbeddedCommandMethod(methodId).EmbeddedCommandSteps.Count + 1;
            var step = await services.EmbeddedCommandStepService.CreateEmbeddedCommandStep(methodId, sequenceValue);
            // The step stores the database Id of the command row found by its CommandId; Single
            // fails unless exactly one row matches.
            var commandId = (await services.EmbeddedCommandService.GetEmbeddedCommands()).Single(x => x.CommandId == command.CommandId).Id;
            step.EmbeddedCommandId = commandId;
            // The values indexed below come from the step that this update returns, so the local
            // variable is replaced. Values go to the parameters by position, so SyringePull's 1, 5
            // and 2.5 land in device, speed and volume.
            step = await services.EmbeddedCommandStepService.UpdateEmbeddedCommandStep(step);
            for (var i = 0; i < values.Length; i++)
            {
                step.EmbeddedCommandStepParameterValues[i].Value = values[i];
                // Each value is saved on its own; the step is not updated again after its values
                // change.
                await services.EmbeddedCommandStepParameterValueService.UpdateEmbeddedCommandStepParamValue(step.EmbeddedCommandStepParameterValues[i]);
            }
            return step;
        }

        /// <summary>
        /// Gives one string per step: sequence, command name, a colon, then the values joined by
        /// spaces. A null value contributes nothing, so a step whose single value is null ends in a
        /// colon and a space.
        /// </summary>
        internal static string[] Describe(EmbeddedCommandMethod method) =>
            method.EmbeddedCommandSteps.Select(x => $"{x.SequenceValue} {x.EmbeddedCommand?.Name}: {string.Join(" ", x.EmbeddedCommandStepParameterValues.Select(y => y.Value))}").ToArray();

        [Fact]
        public async Task Method_IsBuiltReorderedAndDuplicated_AndDeletingItLeavesNoSteps()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var methods = services.EmbeddedCommandMethodService;

            var method = await methods.CreateEmbeddedCommandMethod("(new)");
            method.Name = "Prime";
            await methods.UpdateEmbeddedCommandMethod(method);
            var pull = await AddStep(services, method.Id, Commands.SyringePull, "1", "5", "2.5");
            Assert.Equal(new[] { "Syringe Device", "Syringe Speed", "Syringe Volume (mL)" }, pull.EmbeddedCommandStepParameterValues.Select(x => x.EmbeddedCommandParameter.Name));
            await AddStep(services, method.Id, Commands.Delay, "3");
            var move = await AddStep(services, method.Id, Commands.MoveAutoSamplerToPosition, "4");

            // Moving the step from position 3 to 1 shifts the other two down by one, so the pull
            // goes from 1 to 2 and the delay from 2 to 3. The call returns the method with its
            // steps in the new order.
            var reordered = await services.EmbeddedCommandStepService.UpdateSequenceOrder(move, 3, 1);
            var expected = new[] { $"1 {Commands.MoveAutoSamplerToPosition.Name}: 4", $"2 {Commands.SyringePull.Name}: 1 5 2.5", $"3 {Commands.Delay.Name}: 3" };
            Assert.Equal(expected, Describe(methods.GetEmbeddedCommandMethod("Prime")));
            // Only the text before the colon is compared, since the returned steps are checked
            // here for sequence and command name alone.
            Assert.Equal(expected.Select(x => x.Split(':')[0]), reordered.EmbeddedCommandSteps.Select(x => $"{x.SequenceValue} {x.EmbeddedCommand.Name}"));

            var copy = await methods.DuplicateEmbeddedCommandMethod(method.Id);
            Assert.Equal("Prime(copy)", copy.Name);
            Assert.Equal(expected, Describe(copy));
            Assert.Equal(expected, Describe(methods.GetEmbeddedCommandMethod(method.Id)));

            // Deleting the step at position 2 renumbers the rest, leaving 1 and 2 instead of 1 and
            // 3.
            var remaining = await services.EmbeddedCommandStepService.DeleteEmbeddedCommandStep(pull.Id);
            Assert.Equal(new[] { 1, 2 }, remaining.Select(x => x.SequenceValue));

            await methods.DeleteEmbeddedCommandMethod(method.Id);
            Assert.Equal(new[] { "Prime(copy)" }, methods.GetEmbeddedCommandMethods().Select(x => x.Name));
            Assert.Equal(expected, Describe(methods.GetEmbeddedCommandMethod(copy.Id)));
            using var db = new DataContext();
            // Only the copy's rows remain: 3 steps, and 1 + 3 + 1 = 5 values for its move, pull
            // and delay steps; the original's two remaining steps went with the original method.
            Assert.Equal(3, db.EmbeddedCommandSteps.Count());
            Assert.Equal(5, db.EmbeddedCommandStepParameterValues.Count());
        }

        [Fact]
        public async Task GivingAStepAnotherCommand_ReplacesItsValuesWithBlankOnesOfTheNewCommand()
        {
            using var database = TestDatabase.Fresh();
            var services = new ProgramServices();
            var method = await services.EmbeddedCommandMethodService.CreateEmbeddedCommandMethod("Wait");
            var step = await AddStep(services, method.Id, Commands.SyringePull, "1", "5", "2.5");

            step.EmbeddedCommandId = (await services.EmbeddedCommandService.GetEmbeddedCommands()).Single(x => x.CommandId == Commands.Delay.CommandId).Id;
            var changed = await services.EmbeddedCommandStepService.UpdateEmbeddedCommandStep(step);

            // The pull step's three values are replaced by the single blank value of the new
            // command.
            Assert.Equal(new string[] { null }, changed.EmbeddedCommandStepParameterValues.Select(x => x.Value));
            Assert.Equal(new[] { $"1 {Commands.Delay.Name}: " }, Describe(services.EmbeddedCommandMethodService.GetEmbeddedCommandMethod(method.Id)));
        }
    }
}
