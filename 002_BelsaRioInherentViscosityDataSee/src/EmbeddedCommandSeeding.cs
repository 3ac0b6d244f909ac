/*
 * Builds the catalogue of device commands with their parameters and option lists, and brings the
 * database's stored commands into line with that catalogue. ReconcileSeededEmbeddedCommands calls
 * GetEmbeddedCommands, passing the stored auto sampler positions when any exist and the caller's
 * positions otherwise. It then matches seed commands to stored commands by Data and Name.
 * Unmatched seeds are added, and unmatched stored commands are deleted along with their steps,
 * step values, parameters and option values. Matched commands get their fields, parameters and
 * option values updated. Nothing is saved here, so every change stays pending on the passed
 * context until the caller saves it.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Data.Contexts;
using BelsaRio.InherentViscosity.Data.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Seeding
{
    /// <summary>
    /// Holds no state; the seed graph is rebuilt on each call, so callers never share entity
    /// instances between calls.
    /// </summary>
    public static class EmbeddedCommandSeeding
    {
        /// <summary>
        /// Stages adds, updates and deletes on the context so its command tables match the
        /// generated seed. The autoSamplerPositions argument is used only when the
        /// AutoSamplerPositions table is empty.
        /// </summary>
        public static void ReconcileSeededEmbeddedCommands(DataContext context, List<AutoSamplerPosition> autoSamplerPositions)
        {
            // The code below reads navigation collections of stored entities, such as
            // EmbeddedCommandParameters and EmbeddedCommandStepParameterValues, without explicit
            // includes, so it relies on lazy loading. The setting is changed on the caller's
            // context and stays changed after this method returns.
            context.Configuration.LazyLoadingEnabled = true;

            // Ordering by Position makes the option values of the Auto Sampler Position parameter
            // come out in position order.
            var storedAutoSamplerPositions = context.AutoSamplerPositions.OrderBy(x => x.Position).ToList();
            // ToList yields an empty list rather than null when the table has no rows, so the
            // Count test decides the branch. Stored rows win so that option Values carry their
            // database Ids.
            var seedEmbeddedCommands      = (storedAutoSamplerPositions != null && storedAutoSamplerPositions.Count > 0) ?
                                             GetEmbeddedCommands(storedAutoSamplerPositions) :
                                             GetEmbeddedCommands(autoSamplerPositions);

            // This snapshot is materialised before the AddRange below, so commands added in this
            // call are not in it and are skipped by the update loop.
            var storedEmbeddedCommands = context.EmbeddedCommands.ToArray();

            // Add new EmbeddedCommands
            var embeddedCommandsToAdd = seedEmbeddedCommands.Where(x => !storedEmbeddedCommands.Any(y => y.Data == x.Data &&
                                                                                                         y.Name == x.Name)).ToList();
            // Adding a seed command also stages its attached parameters and option values for
            // insertion.
            context.EmbeddedCommands.AddRange(embeddedCommandsToAdd);

            // Remove old EmbeddedCommands
            var removedEmbeddedCommands = storedEmbeddedCommands.Where(x => !seedEmbeddedCommands.Any(y => y.Data == x.Data &&
                                                                                                           y.Name == x.Name)).ToList();
            // Steps are pulled into memory with ToList before filtering, so the Any over the
            // in-memory removed list runs in LINQ to Objects rather than in the database query.
            var embeddedCommandSteps                  = context.EmbeddedCommandSteps.ToList().Where(x => removedEmbeddedCommands.Any(y => y.Id == x.EmbeddedCommandId)).ToList();
            // These collections are reached through navigation properties and depend on the lazy
            // loading switched on above.
            var embeddedCommandStepParameterValues    = embeddedCommandSteps.SelectMany(x => x.EmbeddedCommandStepParameterValues).ToList();
            var embeddedCommandParameters             = removedEmbeddedCommands.SelectMany(x => x.EmbeddedCommandParameters).ToList();
            var embeddedCommandParameterOptionValues  = embeddedCommandParameters.SelectMany(x => x.EmbeddedCommandParameterOptionValues).ToList();

            // Each dependent row of a removed command is marked for deletion, listed children
            // before parents, so no step value, step, option value or parameter is left pointing
            // at a deleted row. A stored command whose Data or Name no longer appears in the seed
            // loses all its steps this way.
            context.EmbeddedCommandStepParameterValues.RemoveRange(embeddedCommandStepParameterValues);
            context.EmbeddedCommandSteps.RemoveRange(embeddedCommandSteps);
            context.EmbeddedCommandParameterOptionValues.RemoveRange(embeddedCommandParameterOptionValues);
            context.EmbeddedCommandParameters.RemoveRange(embeddedCommandParameters);
            context.EmbeddedCommands.RemoveRange(removedEmbeddedCommands);

            // Update exsiting EmbeddedCommands, Parameters, and Option Values
            foreach (var seedEmbeddedCommand in seedEmbeddedCommands)
            {
                // Data and Name together form the match key used for adding, removing and
                // updating. For example, a stored command with the same Name but different Data
                // counts as removed, and the seed version is added as new.
                var embeddedCommand = storedEmbeddedCommands.FirstOrDefault(x => x.Data == seedEmbeddedCommand.Data &&
                                                                                 x.Name == seedEmbeddedCommand.Name);

                // A null here means the seed command was just added above, so it has nothing to
                // update.
                if(embeddedCommand != null)
                {
                    // Data and Name are the match key and stay as they are. Only these two scalar
                    // fields are copied from the seed.
                    embeddedCommand.DeviceType    = seedEmbeddedCommand.DeviceType;
                    embeddedCommand.IsPriorityCmd = seedEmbeddedCommand.IsPriorityCmd;

                    // Seed commands built without an initializer, such as StopSolventPump, may
                    // have no parameter list. The fallback treats that case as empty.
                    foreach (var seedEmbeddedCommandParameter in seedEmbeddedCommand.EmbeddedCommandParameters ?? Enumerable.Empty<EmbeddedCommandParameter>())
                    {
                        // Within one command, parameters are matched by Name only. A renamed seed
                        // parameter is therefore added as new, and the old one is removed further
                        // down.
                        var embeddedCommandParameter = embeddedCommand.EmbeddedCommandParameters.FirstOrDefault(x => x.Name == seedEmbeddedCommandParameter.Name);

                        if (embeddedCommandParameter == null)
                        {
                            // The seed parameter is attached to the stored command, so it and its
                            // option values are inserted on save.
                            embeddedCommand.EmbeddedCommandParameters.Add(seedEmbeddedCommandParameter);
                        }
                        else
                        {
                            // Name already equals the match key. Type and HasOptionValues are what
                            // actually take the seed's values.
                            embeddedCommandParameter.Name           = seedEmbeddedCommandParameter.Name;
                            embeddedCommandParameter.Type           = seedEmbeddedCommandParameter.Type;
                            embeddedCommandParameter.HasOptionValues = seedEmbeddedCommandParameter.HasOptionValues;

                            // Option values are matched by Name, and only Value is updated. For
                            // example, a stored "Motor 2" whose Value differs from the seed's "2"
                            // is rewritten to "2", while a seed option with no stored Name is
                            // added.
                            foreach (var seedEmbeddedCommandParameterOptionValue in seedEmbeddedCommandParameter.EmbeddedCommandParameterOptionValues ?? Enumerable.Empty<EmbeddedCommandParameterOptionValue>())
                            {
                                // For the Auto Sampler Position parameter the Name is the position
                                // number. A position whose row Id changed therefore keeps its
                                // option and only gets a new Value.
                                var embeddedCommandParameterOptionValue = embeddedCommandParameter.EmbeddedCommandParameterOptionValues.FirstOrDefault(x => x.Name == seedEmbeddedCommandParameterOptionValue.Name);

                                if(embeddedCommandParameterOptionValue == null)
                                {
                                    // Adds the seed instance itself, so it is inserted together
                                    // with its stored parent parameter.
                                    embeddedCommandParameter.EmbeddedCommandParameterOptionValues.Add(seedEmbeddedCommandParameterOptionValue);
                                }
                                else
                                {
                                    // Name is the match key and stays unchanged, so Value is the
                                    // only field copied for an existing option.
                                    embeddedCommandParameterOptionValue.Value = seedEmbeddedCommandParameterOptionValue.Value;
                                }
                            }

                            // This runs after the additions above. Options just added carry seed
                            // Names and are kept, while stored options whose Name is missing from
                            // the seed are marked for deletion.
                            var removedEmbeddedCommandParameterOptionValues = embeddedCommandParameter.EmbeddedCommandParameterOptionValues.Where(x => !seedEmbeddedCommandParameter.EmbeddedCommandParameterOptionValues.Any(y => y.Name == x.Name)).ToList();
                            // Only option values are deleted in this branch. The parameter itself
                            // is removed further down, and only when its Name is absent from the
                            // seed.
                            context.EmbeddedCommandParameterOptionValues.RemoveRange(removedEmbeddedCommandParameterOptionValues);
                        }
                    }

                    // Like the option values, this list is built after new seed parameters are
                    // attached, so those survive. Only stored parameters whose Name the seed no
                    // longer lists are selected.
                    var removedEmbeddedCommandParameters = embeddedCommand.EmbeddedCommandParameters.Where(x => !seedEmbeddedCommand.EmbeddedCommandParameters.Any(y => y.Name == x.Name)).ToList();
                    // Option values of each dropped parameter are marked for deletion before the
                    // parameter, so none are left pointing at a deleted parameter.
                    removedEmbeddedCommandParameters.ForEach(x => context.EmbeddedCommandParameterOptionValues.RemoveRange(x.EmbeddedCommandParameterOptionValues));

                    context.EmbeddedCommandParameters.RemoveRange(removedEmbeddedCommandParameters);
                }
            }
        }

        /// <summary>
        /// Returns a fresh, unsaved command graph on every call. Parameter templates are defined
        /// once and passed through the EmbeddedCommandParameter constructor for each command
        /// instead of the template object being attached directly. The positions list supplies the
        /// only data-dependent options.
        /// </summary>
        public static EmbeddedCommand[] GetEmbeddedCommands(List<AutoSamplerPosition> autoSamplerPositions)
        {
            // Offers four fixed choices, whose Values "1" to "4" are stored as strings. The
            // template is used by StartStirrerMotor and StopStirrerMotor.
            var motorNumberEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Motor Number",
                Type                            = typeof(int).ToString(),
                HasOptionValues                 = true,
                EmbeddedCommandParameterOptionValues = new List<EmbeddedCommandParameterOptionValue>
                {
                    new EmbeddedCommandParameterOptionValue{ Name = "Motor 1", Value = "1" },
                    new EmbeddedCommandParameterOptionValue{ Name = "Motor 2", Value = "2" },
                    new EmbeddedCommandParameterOptionValue{ Name = "Motor 3", Value = "3" },
                    new EmbeddedCommandParameterOptionValue{ Name = "Motor 4", Value = "4" },
                }
            };

            // Chooses between the two syringe devices. This template appears in every syringe
            // command, the three valve commands, SyringePumpSetup and SyringeClearQueue.
            var syringeDeviceEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Syringe Device",
                Type                            = typeof(int).ToString(),
                HasOptionValues                 = true,
                EmbeddedCommandParameterOptionValues = new List<EmbeddedCommandParameterOptionValue>
                {
                    new EmbeddedCommandParameterOptionValue{ Name = "Injection", Value = "1" },
                    new EmbeddedCommandParameterOptionValue{ Name = "Sample Prep", Value = "2" },
                }
            };

            // Each option pairs a displayed stroke time with the Value listed beside it. The
            // Values are not consecutive and are not derived from the names, so each pair must be
            // edited together.
            var syringeSpeedEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Syringe Speed",
                Type                            = typeof(int).ToString(),
                HasOptionValues                 = true,
                EmbeddedCommandParameterOptionValues = new List<EmbeddedCommandParameterOptionValue>
                {
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "5 seconds/stroke",
                         Value = "12",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "6 seconds/stroke",
                         Value = "13",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "7.5 seconds/stroke",
                         Value = "14",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "10 seconds/stroke",
                         Value = "15",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "15 seconds/stroke",
                         Value = "16",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "30 seconds/stroke",
                         Value = "17",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "46 seconds/stroke",
                         Value = "24",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "60 seconds/stroke",
                         Value = "27",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "75 seconds/stroke",
                         Value = "29",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "86 seconds/stroke",
                         Value = "30",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "120 seconds/stroke",
                         Value = "32",
                     },
                     new EmbeddedCommandParameterOptionValue
                     {
                         Name = "150 seconds/stroke",
                         Value = "33",
                     },
                }
            };

            // The templates from here on have no option list and so take a free value of the named
            // type. HasOptionValues is left unset on them.
            var motorSpeedEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Motor Speed",
                Type                            = typeof(double).ToString()
            };

            // Used only by the Delay command.
            var delayEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Time (seconds)",
                Type                            = typeof(double).ToString()
            };

            // Used only by SyringeToPosition, alongside the device and speed parameters.
            var syringePositionEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Syringe Position",
                Type                            = typeof(int).ToString()
            };

            // Shared by SyringePull and SyringePush. SyringePullHalfCalcVolume takes no volume
            // parameter.
            var syringeVolumeEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Syringe Volume (mL)",
                Type                            = typeof(double).ToString(),
            };

            // Used only by StartPressureMonitor.
            var pressureMonitorIntervalEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Measurement Period (seconds)",
                Type                            = typeof(int).ToString()
            };

            // Used only by StartSolventPump.
            var pumpSpeedEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Pump Speed",
                Type                            = typeof(int).ToString()
            };

            // Starts with an empty option list that is filled from the positions on the next line.
            // If the positions list is empty, the parameter has no options.
            var autoSamplerPositionParameter = new EmbeddedCommandParameter
            {
                Name                            = "Auto Sampler Position",
                Type                            = typeof(int).ToString(),
                HasOptionValues                 = true,
                EmbeddedCommandParameterOptionValues = new List<EmbeddedCommandParameterOptionValue>()
            };
            // Each position becomes one option, with Name taken from the Position number and Value
            // from the row Id. For example, position 3 stored with Id 17 gives Name "3" and Value
            // "17".
            autoSamplerPositions.ForEach(x => autoSamplerPositionParameter.EmbeddedCommandParameterOptionValues.Add(new EmbeddedCommandParameterOptionValue { Name = x.Position.ToString(), Value = x.Id.ToString() }));

            // Shared by SetPeltierSetPoint and SetHtlSetPoint, so both commands carry a parameter
            // named "Set Point °C".
            var peltierSetPointEmbeddedCommandParameter = new EmbeddedCommandParameter
            {
                Name                            = "Set Point °C",
                Type                            = typeof(double).ToString()
            };


            // Each command is built from a Commands constant through the EmbeddedCommand
            // constructor. If the Data or Name a generated command ends up with changes,
            // reconciliation deletes the old stored command with its steps and adds this one as
            // new.
            return new EmbeddedCommand[]
            {
                new EmbeddedCommand(Commands.Delay)
                {
                    // Delay takes a single Time (seconds) value of type double. The commands
                    // without an initializer carry no parameters at all.
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(delayEmbeddedCommandParameter),
                    },
                },

                // Control Flow
                new EmbeddedCommand(Commands.LoopMethodUntilOperationCancelled),

                // Auto Sampler
                new EmbeddedCommand(Commands.MoveAutoSamplerToCurrentSample),
                new EmbeddedCommand(Commands.MoveAutoSamplerToPosition)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(autoSamplerPositionParameter),
                    }
                },
                new EmbeddedCommand(Commands.MoveAutoSamplerToWash),

                new EmbeddedCommand(Commands.AutoSamplerNeedleDown),
                new EmbeddedCommand(Commands.AutoSamplerNeedleUp),

                // Measurement
                new EmbeddedCommand(Commands.StartPressureMonitor)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(pressureMonitorIntervalEmbeddedCommandParameter),
                    }
                },
                new EmbeddedCommand(Commands.StopPressureMonitor),

                new EmbeddedCommand(Commands.SyringePull)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                        new EmbeddedCommandParameter(syringeSpeedEmbeddedCommandParameter),
                        new EmbeddedCommandParameter(syringeVolumeEmbeddedCommandParameter),
                    }
                },
                new EmbeddedCommand(Commands.SyringePullHalfCalcVolume)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                        new EmbeddedCommandParameter(syringeSpeedEmbeddedCommandParameter),
                    }
                },
                new EmbeddedCommand(Commands.SyringeToTop)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                        new EmbeddedCommandParameter(syringeSpeedEmbeddedCommandParameter),
                    }
                },
                new EmbeddedCommand(Commands.SyringeToBottom)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                        new EmbeddedCommandParameter(syringeSpeedEmbeddedCommandParameter),
                    }
                },
                new EmbeddedCommand(Commands.SyringeToPosition)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                        new EmbeddedCommandParameter(syringeSpeedEmbeddedCommandParameter),
                        new EmbeddedCommandParameter(syringePositionEmbeddedCommandParameter),
                    }
                },

                new EmbeddedCommand(Commands.SyringePumpSetup)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                    }
                },
                new EmbeddedCommand(Commands.SyringePush)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                        new EmbeddedCommandParameter(syringeSpeedEmbeddedCommandParameter),
                        new EmbeddedCommandParameter(syringeVolumeEmbeddedCommandParameter)
                    }
                },
                new EmbeddedCommand(Commands.SetValveToInput)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                    }
                },
                new EmbeddedCommand(Commands.SetValveToOutput)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                    }
                },
                new EmbeddedCommand(Commands.SetValveToWaste)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                    }
                },

                new EmbeddedCommand(Commands.StartSolventPump)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(pumpSpeedEmbeddedCommandParameter)
                    }
                },

                new EmbeddedCommand(Commands.StopSolventPump),

                new EmbeddedCommand(Commands.OpenPurgeSolenoidValve),
                new EmbeddedCommand(Commands.ClosePurgeSolenoidValve),

                new EmbeddedCommand(Commands.InjectionValveToPositionA),
                new EmbeddedCommand(Commands.InjectionValveToPositionB),

                new EmbeddedCommand(Commands.BackflushValveToRun),
                new EmbeddedCommand(Commands.BackflushValveToBackflush),

                new EmbeddedCommand(Commands.StopAllStirrerMotors),

                new EmbeddedCommand(Commands.StartStirrerMotor)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(motorNumberEmbeddedCommandParameter)
                    }
                },

                new EmbeddedCommand(Commands.StopStirrerMotor)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(motorNumberEmbeddedCommandParameter)
                    }
                },

                new EmbeddedCommand(Commands.StartMotorsWhereSamplesPresent),
                new EmbeddedCommand(Commands.TurnOffMotorForCurrentSample),

                new EmbeddedCommand(Commands.SetStirrerMotorSpeed)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(motorSpeedEmbeddedCommandParameter)
                    }
                },

                // Clear Queues
                new EmbeddedCommand(Commands.AutoSamplerClearQueue),
                new EmbeddedCommand(Commands.SyringeClearQueue)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(syringeDeviceEmbeddedCommandParameter),
                    }
                },

                // Peltier
                new EmbeddedCommand(Commands.PeltierStart),
                new EmbeddedCommand(Commands.PeltierStop),
                new EmbeddedCommand(Commands.SetPeltierSetPoint)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(peltierSetPointEmbeddedCommandParameter),
                    }
                },

                new EmbeddedCommand(Commands.ResetAutoSampler),

                // Htl
                new EmbeddedCommand(Commands.HtlStart),
                new EmbeddedCommand(Commands.HtlStop),
                new EmbeddedCommand(Commands.SetHtlSetPoint)
                {
                    EmbeddedCommandParameters = new List<EmbeddedCommandParameter>
                    {
                        new EmbeddedCommandParameter(peltierSetPointEmbeddedCommandParameter),
                    }
                }
            };
        }
    }
}
