/*
 * Defines a fixed catalogue of user setting groups, their settings and each setting's selectable
 * option values, and merges that catalogue into the database through an Entity Framework context.
 * GetUserSettingGroups builds new in-memory entities on every call, and GetUserSetting turns each
 * typed default into the strings stored on a UserSetting. ReconcileSeededUserSettingGroups
 * compares those entities with the stored rows, matching groups by Name, settings within a group
 * by Key, and option values within a setting by Key. It adds what is missing, removes what the
 * catalogue no longer lists, and overwrites the descriptive fields of matching settings while
 * leaving their stored Value alone. Nothing here saves; the changes are only staged on the
 * context.
 */
using BelsaRio.InherentViscosity.Core.Constants;
using BelsaRio.InherentViscosity.Data.Contexts;
using BelsaRio.InherentViscosity.Data.Entities;
using System;
using System.Linq;

namespace BelsaRio.InherentViscosity.Data.Seeding
{
    /// <summary>
    /// Holds no state of its own. Every call to GetUserSettingGroups creates new objects, so one
    /// reconcile pass and a later call never share entity instances, and the catalogue can be
    /// rebuilt as often as needed without side effects.
    /// </summary>
    public static class UserSettingSeeding
    {
        /// <summary>
        /// Brings the stored user setting tables in line with the catalogue in three steps: insert
        /// catalogue groups that are not stored, delete stored groups the catalogue no longer names
        /// together with everything under them, then merge settings and option values inside groups
        /// present on both sides. Identity is by text alone, so a group renamed in the catalogue is
        /// deleted and inserted again, and its settings fall back to catalogue defaults. The
        /// comparisons run on materialized lists with C# string equality, so they are
        /// case-sensitive whatever collation the database uses.
        /// </summary>
        public static void ReconcileSeededUserSettingGroups(DataContext context)
        {
            // Set before any stored entity is read, so that the UserSettings and
            // UserSettingOptionValues navigation collections used below can be fetched from the
            // database when first accessed, provided the entity classes support lazy loading. The
            // assignment is not undone when the method returns, so the context keeps lazy loading
            // on afterwards.
            context.Configuration.LazyLoadingEnabled = true;

            // A fresh catalogue; none of these objects is tracked by the context yet. Only the
            // ones handed to AddRange, or added to a tracked collection further down, become
            // inserts; the rest are just read for comparison and then dropped.
            var seedUserSettingGroups = GetUserSettingGroups();
            // ToList loads every stored group in one query, and all later lookups run in memory
            // against this snapshot. Groups added by AddRange on the next lines are not in it,
            // which is how the merge loop below tells new groups apart from existing ones.
            var storedUserSettingGroups = context.UserSettingGroups.ToList();

            // Catalogue groups whose Name matches no stored group. Example: stored {"System
            // Settings"} against the catalogue's 13 groups yields the other 12. The check is a
            // nested scan, quadratic in the number of groups, which stays small with a catalogue
            // of this size.
            var userSettingGroupsToAdd = seedUserSettingGroups.Where(x => !storedUserSettingGroups.Any(y => y.Name == x.Name)).ToList();
            // Adding a group to the DbSet also puts its untracked UserSettings and their option
            // values into the Added state, so a new group is inserted whole, with every setting
            // carrying the default Value produced by GetUserSetting.
            context.UserSettingGroups.AddRange(userSettingGroupsToAdd);

            // Stored groups whose Name is no longer in the catalogue. Everything these groups
            // hold, including values a user has changed, is deleted with them, so a group rename
            // in the catalogue discards stored choices.
            var userSettingGroupsToRemove = storedUserSettingGroups.Where(x => !seedUserSettingGroups.Any(y => y.Name == x.Name)).ToList();
            // Reading x.UserSettings relies on the lazy loading turned on above. The result is
            // copied into a list before any removal, so the set of rows to delete is fixed before
            // entity states start changing.
            var userSettingsToRemove = userSettingGroupsToRemove.SelectMany(x => x.UserSettings).ToList();
            // Flattens one level further, so three lists now describe the full tree of every
            // dropped group. For example, one dropped group with 2 settings, one of which has 2
            // option values, gives lists of 1 group, 2 settings and 2 option values.
            var userSettingOptionValuesToRemove = userSettingsToRemove.SelectMany(x => x.UserSettingOptionValues).ToList();

            // Deletes are staged from the leaves upwards: option values, then settings, then
            // groups. Marking each level explicitly means the dependent rows are deleted too,
            // instead of depending on whatever cascade behaviour the model configures for these
            // relationships.
            context.UserSettingOptionValues.RemoveRange(userSettingOptionValuesToRemove);
            // None of these settings is visited again, because the merge loop below reaches stored
            // settings only through catalogue groups found in the snapshot.
            context.UserSettings.RemoveRange(userSettingsToRemove);
            // The removed groups stay in storedUserSettingGroups, now marked Deleted, but the
            // merge loop never matches them because their names are absent from the catalogue it
            // walks.
            context.UserSettingGroups.RemoveRange(userSettingGroupsToRemove);

            // Merge step. It walks the catalogue rather than the stored list, so groups being
            // deleted are never visited and each catalogue group is handled once.
            foreach (var seedUserSettingGroup in seedUserSettingGroups)
            {
                // Looks the group up in the snapshot by Name. If two stored groups shared a name,
                // only the first would be merged; the other would be kept, since the removal above
                // only selects names the catalogue lacks.
                var storedUserSettingGroup = storedUserSettingGroups.FirstOrDefault(x => x.Name == seedUserSettingGroup.Name);

                // A null result means the group was new and has already been added whole by
                // AddRange, so it needs no merging of settings or option values.
                if(storedUserSettingGroup != null)
                {
                    // The null-coalesce turns a catalogue group without a UserSettings array into
                    // an empty loop rather than a null dereference at this point.
                    foreach (var seedUserSetting in seedUserSettingGroup.UserSettings ?? Enumerable.Empty<UserSetting>())
                    {
                        // Settings are matched by Key within this group only. A key moved to
                        // another group in the catalogue is therefore new there and removed here,
                        // losing its stored Value. Key is the UserSettingKey member name written
                        // by GetUserSetting, so renaming an enum member has the same effect.
                        var storedUserSetting = storedUserSettingGroup.UserSettings.FirstOrDefault(x => x.Key == seedUserSetting.Key);
                        
                        // This branch is the only place a catalogue setting object itself is
                        // handed to the context; in the other branch the catalogue setting is only
                        // read, and its default Value is thrown away.
                        if(storedUserSetting == null)
                        {
                            // Adding the catalogue entity to a tracked collection lets change
                            // detection insert it, with any option values it carries, under this
                            // group. It keeps the catalogue's default Value, as no stored row
                            // existed for this Key.
                            storedUserSettingGroup.UserSettings.Add(seedUserSetting);
                        }
                        else
                        {
                            // Only descriptive fields are copied from the catalogue. Value is not
                            // among them, so whatever is stored, a user's choice or an older
                            // default, survives every reconcile, and changing a default in
                            // GetUserSettingGroups only affects settings inserted after the
                            // change.
                            storedUserSetting.DisplayName = seedUserSetting.DisplayName;
                            // HasOptionValues follows the catalogue, but stored option rows are
                            // only pruned further down when the catalogue list is non-null. A
                            // setting switched to hasOptionValues false in the catalogue thus
                            // reads false here while its existing option rows remain stored.
                            storedUserSetting.HasOptionValues = seedUserSetting.HasOptionValues;
                            // Type holds the full name of the generic argument given to
                            // GetUserSetting, for example System.Double. Changing T for a setting
                            // updates this name but not the stored Value text, which stays in the
                            // format of the earlier type.
                            storedUserSetting.Type = seedUserSetting.Type;
                            // Flags such as IsRestricted and IsHidden are taken from the catalogue
                            // on every reconcile, so a change made to them directly in the
                            // database is overwritten the next time this method runs.
                            storedUserSetting.IsRestricted = seedUserSetting.IsRestricted;
                            storedUserSetting.IsHidden = seedUserSetting.IsHidden;
                            // DeviceType is the int cast of the DeviceType enum made in
                            // GetUserSetting, so renumbering that enum changes the value written
                            // here for every existing setting on the next run.
                            storedUserSetting.DeviceType = seedUserSetting.DeviceType;

                            // Option values are merged only for settings already stored; new
                            // settings brought theirs along when added. The null-coalesce covers
                            // catalogue settings built with hasOptionValues false, whose list
                            // GetUserSetting sets to null.
                            foreach (var seedUserSettingOptionValue in (seedUserSetting.UserSettingOptionValues ?? Enumerable.Empty<UserSettingOptionValue>()))
                            {
                                // Matching is by Key, which is the label text. Rewording a label,
                                // such as "80 mm/s", is seen as one new option plus one removed
                                // option rather than as an update of the existing row.
                                var storedUserSettingOptionValue = storedUserSetting.UserSettingOptionValues.FirstOrDefault(x => x.Key == seedUserSettingOptionValue.Key);

                                // Lookup takes the first stored option with this Key; if the
                                // stored collection held duplicates, only that first one would be
                                // refreshed and the rest left as they are.
                                if (storedUserSettingOptionValue == null)
                                {
                                    // The missing option is attached to the stored setting's
                                    // collection and inserted on save. It is added before the
                                    // removal filter below runs, but its Key comes from the
                                    // catalogue, so that filter keeps it.
                                    storedUserSetting.UserSettingOptionValues.Add(seedUserSettingOptionValue);
                                }
                                else
                                {
                                    storedUserSettingOptionValue.Key = seedUserSettingOptionValue.Key;
                                    // Value is refreshed from the catalogue under an unchanged
                                    // Key, so renumbering an enum behind an option list, such as
                                    // LogLevel, rewrites the stored option Value in place. The
                                    // setting's own stored Value is not translated along with it.
                                    storedUserSettingOptionValue.Value = seedUserSettingOptionValue.Value;
                                }
                            }

                            // Stored option values whose Key has left the catalogue. A null
                            // catalogue list removes nothing. An empty list, which GetUserSetting
                            // creates for settings like FirstLoadingMethod that pass
                            // hasOptionValues true without a list, makes every stored option value
                            // of that setting match, so all are deleted. Example: stored keys
                            // {"kPa", "psi", "bar"} against catalogue {"kPa", "psi"} selects only
                            // "bar". ToList fixes the selection before any removal.
                            var optionValuesToRemove = storedUserSetting.UserSettingOptionValues.Where(x => seedUserSetting.UserSettingOptionValues != null && !seedUserSetting.UserSettingOptionValues.Any(y => y.Key == x.Key)).ToList();
                            // Removal goes through the DbSet, which marks the selected rows
                            // Deleted; the catalogue objects are not touched.
                            context.UserSettingOptionValues.RemoveRange(optionValuesToRemove);
                        }
                    }

                    // Runs after the inner loop, so settings just added from the catalogue are in
                    // the collection as well, but their keys are in the catalogue and they are
                    // kept. A stored setting whose Key this catalogue group no longer lists is
                    // selected together with whatever Value it held. ToList fixes the selection
                    // before removal.
                    var removedUserSettings = storedUserSettingGroup.UserSettings.Where(x => !seedUserSettingGroup.UserSettings.Any(y => y.Key == x.Key)).ToList();
                    // Each selected setting's option values are marked for deletion before the
                    // setting itself, the same leaf-first order used for dropped groups.
                    removedUserSettings.ForEach(x => context.UserSettingOptionValues.RemoveRange(x.UserSettingOptionValues));
                    context.UserSettings.RemoveRange(removedUserSettings);
                }
            }
        }

        /// <summary>
        /// Builds one UserSetting from a typed default. Value is value.ToString(): bool gives
        /// "True" or "False", an enum gives its member name, TimeSpan(6, 0, 0) gives "06:00:00",
        /// and double uses the current culture's number format, so 0.05 may be written as "0.05" or
        /// "0,05". Key is the UserSettingKey member name, Type is the full name of T such as
        /// System.Int32, and DeviceType is the enum cast to int.
        /// </summary>
        private static UserSetting GetUserSetting<T>(UserSettingKey userSettingKey, T value, string displayName, DeviceType deviceType, bool hasOptionValues = false, bool isRestricted = false, bool isHidden = false, System.Collections.Generic.ICollection<UserSettingOptionValue> userSettingOptionValues = null)
        {
            // The conditional on UserSettingOptionValues has three outcomes: hasOptionValues false
            // gives null even when a list was passed; true with a list keeps that list; true
            // without one, as for WashMethod or QuickPrepMethod, gives an empty list. The
            // reconcile pass treats null and empty differently when pruning stored option values,
            // so the choice matters for settings already in the database.
            return new UserSetting
            {
                Value = value.ToString(),
                Key = userSettingKey.ToString(),
                DisplayName = displayName,
                Type = typeof(T).ToString(),
                HasOptionValues = hasOptionValues,
                UserSettingOptionValues = hasOptionValues ? (userSettingOptionValues ?? new System.Collections.Generic.List<UserSettingOptionValue>()) : null,
                IsRestricted = isRestricted,
                IsHidden = isHidden,
                DeviceType = (int)deviceType
            };
        }

        /// <summary>
        /// Builds the whole catalogue from scratch on each call: first the option value templates,
        /// then 13 groups whose settings each receive copies of those templates. Group Name and
        /// setting Key are what the reconcile pass matches on, so renaming either deletes the
        /// stored item and inserts a fresh one with defaults, while other edits update stored rows
        /// in place, apart from a setting's Value, which is used only when the setting is first
        /// inserted.
        /// </summary>
        public static UserSettingGroup[] GetUserSettingGroups()
        {
            // None of the template lists is attached to a setting directly; every use goes through
            // Select(x => new UserSettingOptionValue(x)).ToList(), which gives each setting its
            // own new instances. That matters because one entity object can belong to only one
            // setting's collection in the context, and the Enabled/Disabled template alone is
            // reused by 20 settings.
            var viscosityCalculationMethodUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Key is the label and Value the stored code. ViscosityCalculationMethod is
                    // seeded through GetUserSetting<int> with 1, which becomes "1" and so equals
                    // the Value of this Inherent Viscosity entry; "2" would match Intrinsic
                    // Viscosity.
                    Key = "Inherent Viscosity",
                    Value = "1",
                },
                new UserSettingOptionValue
                {
                    Key = "Intrinsic Viscosity",
                    Value = "2",
                }
            };

            var pressureUnitUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Key and Value are both the unit name, since PressureUnit.kPa.ToString()
                    // gives "kPa". PressureUnits is seeded through GetUserSetting<PressureUnit>
                    // with PressureUnit.psi, whose text is also "psi", so its default equals the
                    // second entry's Value even though it is stored by name rather than by number,
                    // unlike the Peltier and log level lists.
                    Key = "kPa",
                    Value = PressureUnit.kPa.ToString(),
                },
                new UserSettingOptionValue
                {
                    Key = "psi",
                    Value = PressureUnit.psi.ToString(),
                }
            };

            // This template backs every bool setting in the catalogue, 20 in all, each through its
            // own copy, so a change here reaches all of them on the next reconcile.
            var enableUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Value is true.ToString(), "True", and the Disabled entry uses "False"; these
                    // are the same strings GetUserSetting<bool> writes for a bool default, so a
                    // setting seeded with true stores "True" and equals the Enabled entry's Value.
                    Key = "Enabled",
                    Value = true.ToString()
                },
                new UserSettingOptionValue
                {
                    Key = "Disabled",
                    Value = false.ToString()
                }
            };

            var systemVoltageUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Key and Value are the same digits, "120" and "240". The heater, stirrer
                    // heater and HTL voltage settings each default to 120.ToString(), which is
                    // "120", the first entry here.
                    Key = 120.ToString(),
                    Value = 120.ToString()
                },
                new UserSettingOptionValue
                {
                    Key = 240.ToString(),
                    Value = 240.ToString()
                },
            };

            // Key and Value are the same text, from "25" to "100". This list is used by the
            // HeaterDutyCycle, StirrerHeaterDutyCycle and HtlDutyCycle settings, whose default 100.ToString()
            // matches the last entry.
            var dutyCycleUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Because Key equals Value, adding a step such as 90 needs only a new entry in
                    // this list; the reconcile pass then inserts it into each stored duty cycle
                    // setting, since every one of the three settings takes its own copy.
                    Key = 25.ToString(),
                    Value = 25.ToString()
                },
                new UserSettingOptionValue
                {
                    Key = 50.ToString(),
                    Value = 50.ToString()
                },
                new UserSettingOptionValue
                {
                    Key = 75.ToString(),
                    Value = 75.ToString()
                },
                new UserSettingOptionValue
                {
                    Key = 100.ToString(),
                    Value = 100.ToString()
                },
            };

            var peltierModeUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Key is the PeltierModes member name and Value its integer, so the Value
                    // follows the enum's numbering. PeltierMode is seeded as
                    // ((int)PeltierModes.Off).ToString(), the same text as this first entry's
                    // Value. Renaming a member changes the Key, which the reconcile pass sees as a
                    // removed option plus a new one.
                    Key = PeltierModes.Off.ToString(),
                    Value = ((int)PeltierModes.Off).ToString()
                },
                new UserSettingOptionValue
                {
                    Key = PeltierModes.HeatOnly.ToString(),
                    Value = ((int)PeltierModes.HeatOnly).ToString()
                },
                new UserSettingOptionValue
                {
                    Key = PeltierModes.CoolOnly.ToString(),
                    Value = ((int)PeltierModes.CoolOnly).ToString()
                },
            };

            // Built the same way as the Peltier modes: the name is the label and the integer is
            // the stored value. LogLevel defaults to the Info entry.
            var logLevelUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Because Key comes from LogLevel member names, renaming a member replaces
                    // this option in stored data on the next reconcile instead of relabelling it,
                    // while renumbering a member changes only Value, which is updated in place.
                    Key = LogLevel.Off.ToString(),
                    Value = ((int)LogLevel.Off).ToString()
                },
                new UserSettingOptionValue
                {
                    Key = LogLevel.Error.ToString(),
                    Value = ((int)LogLevel.Error).ToString()
                },
                new UserSettingOptionValue
                {
                    Key = LogLevel.Info.ToString(),
                    Value = ((int)LogLevel.Info).ToString()
                },
                new UserSettingOptionValue
                {
                    Key = LogLevel.Trace.ToString(),
                    Value = ((int)LogLevel.Trace).ToString()
                },
            };

            // The Values run "0" to "3" from fastest to slowest. The AutoSamplerXYSpeeds default "3"
            // selects "80 mm/s".
            var xySpeedUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Keys are display text with units. Since the reconcile pass matches options
                    // by Key, rewording a label such as "250 mm/s" deletes that option row and
                    // inserts a new one, whereas changing only a Value updates the existing row.
                    Key = "250 mm/s",
                    Value = "0",
                },
                new UserSettingOptionValue
                {
                    Key = "180 mm/s",
                    Value = "1",
                },
                new UserSettingOptionValue
                {
                    Key = "120 mm/s",
                    Value = "2",
                },
                new UserSettingOptionValue
                {
                    Key = "80 mm/s",
                    Value = "3",
                },
            };

            // The Values run downwards from "5" to "1" as the speed drops. The AutoSamplerZSpeeds
            // default "3" therefore selects "61.8 mm/s", the middle entry.
            var zSpeedUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // A speed added between existing entries needs a Value that is not already
                    // used in this list and a Key that is unique, since the reconcile pass merges
                    // only the first stored option it finds for a Key.
                    Key = "247.3 mm/s",
                    Value = "5",
                },
                new UserSettingOptionValue
                {
                    Key = "126.9 mm/s",
                    Value = "4",
                },
                new UserSettingOptionValue
                {
                    Key = "61.8 mm/s",
                    Value = "3",
                },
                new UserSettingOptionValue
                {
                    Key = "30.2 mm/s",
                    Value = "2",
                },
                new UserSettingOptionValue
                {
                    Key = "19.9 mm/s",
                    Value = "1",
                }
            };

            // The Values "1" to "4" map to 80% to 95% in steps of 5.
            // MaximumPercentageP2OfMaxTransducerValueAtPleateau defaults to int 2, which becomes
            // "2" and selects "85%".
            var percentOfMaxTransducerValueAtPlateau = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Unlike the string-typed speed settings, the setting using this list is built
                    // with GetUserSetting<int>, so its Type is recorded as System.Int32 while the
                    // option Values here are still text.
                    Key = "80%",
                    Value = "1",
                },
                new UserSettingOptionValue
                {
                    Key = "85%",
                    Value = "2",
                },
                new UserSettingOptionValue
                {
                    Key = "90%",
                    Value = "3",
                },
                new UserSettingOptionValue
                {
                    Key = "95%",
                    Value = "4",
                }
            };

            // The member name is the label and the integer is the value. InjectionScheme defaults
            // to Classic.
            var injectionSchemeUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // InjectionScheme is seeded through GetUserSetting<string> with the integer
                    // already converted to text, so its Type is System.String even though these
                    // options hold enum numbers; LogLevel, PeltierOrHtl and PeltierMode are seeded
                    // the same way.
                    Key = InjectionSchemes.Classic.ToString(),
                    Value = ((int)InjectionSchemes.Classic).ToString()
                },
                new UserSettingOptionValue
                {
                    Key = InjectionSchemes.RapidFire.ToString(),
                    Value = ((int)InjectionSchemes.RapidFire).ToString()
                }
            };

            // Range(start: 0, count: 2) yields "0" and "1", each used as both Key and Value. This
            // list is attached to NumberOfWashesBeforeFirstSampleIsRun, whose default is "0".
            var washesBeforeFirstSampleUserSettingOptionValues = Enumerable.Range(start: 0, count: 2).Select(i => new UserSettingOptionValue
            {
                Key = i.ToString(),
                Value = i.ToString(),
            }).ToList();

            // Range(start: 0, count: 3) yields "0" to "2". This list is attached to
            // NumberOfWashesAfterAllSamplesHaveRun, whose default is "0".
            var washesAfterAllSamplesUserSettingOptionValues = Enumerable.Range(start: 0, count: 3).Select(i => new UserSettingOptionValue
            {
                Key = i.ToString(),
                Value = i.ToString(),
            }).ToList();

            // Range(start: 0, count: 11) yields "0" to "10", eleven entries. This list is attached
            // to AdditionalWashesAfterEveryNthSample, whose default is "0".
            var additionalWashesUserSettingOptionValues = Enumerable.Range(start: 0, count: 11).Select(i => new UserSettingOptionValue
            {
                Key = i.ToString(),
                Value = i.ToString(),
            }).ToList();

            // The member name is the label and the integer is the value. PeltierOrHtl defaults
            // to Peltier.
            var htlModeUserSettingOptionValues = new System.Collections.Generic.List<UserSettingOptionValue>
            {
                new UserSettingOptionValue
                {
                    // Key is the PeltierHtl member name and Value its integer. This list is used
                    // only by the PeltierOrHtl setting in System Settings, whose default
                    // ((int)PeltierHtl.Peltier).ToString() equals this first entry's Value.
                    Key = PeltierHtl.Peltier.ToString(),
                    Value = ((int)PeltierHtl.Peltier).ToString()
                },
                new UserSettingOptionValue
                {
                    Key = PeltierHtl.HTL.ToString(),
                    Value = ((int)PeltierHtl.HTL).ToString()
                },
            };

            // The reconcile pass does not depend on the order of groups or settings in this array,
            // since it matches by Name and Key. Several int settings, such as FirstLoadingMethod,
            // WashMethod, SamplePrepMethod and QuickPrepMethod, pass hasOptionValues true with no
            // list and are seeded with empty option lists; on each reconcile any stored option
            // values they have are removed. Keys must stay unique within a group, because only the
            // first stored setting found for a Key is merged.
            return new UserSettingGroup[]
            {
                new UserSettingGroup
                {
                    // Group names are the identity used by the reconcile pass. Renaming "System
                    // Settings" here would delete the stored group and insert it again, replacing
                    // values users had set, such as the three COM ports, with catalogue defaults.
                    // Non-string defaults such as SystemTestsResetTime, seeded as TimeSpan(6, 0,
                    // 0), pass through GetUserSetting and are stored as their ToString text,
                    // "06:00:00".
                    Name = "System Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.MainComPort,
                            value: "",
                            displayName: "Main COM Port",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.StirrerComPort,
                            value: "",
                            displayName: "Stirrer COM Port",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.SolventPumpComPort,
                            value: "",
                            displayName: "Solvent Pump COM Port",
                            deviceType: DeviceType.SolventPump
                        ),
                        GetUserSetting<PressureUnit>(
                            userSettingKey: UserSettingKey.PressureUnits,
                            value: PressureUnit.psi,
                            displayName: "Pressure Units",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: true,
                            userSettingOptionValues: pressureUnitUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.ViscosityCalculationMethod,
                            value: 1,
                            displayName: "Viscosity Calculation Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: viscosityCalculationMethodUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.MaximumPercentageP2OfMaxTransducerValueAtPleateau,
                            value: 2,
                            displayName: "Maximum Percentage P2 of Max Transducer Value at Plateau",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: true,
                            isHidden: false,
                            userSettingOptionValues: percentOfMaxTransducerValueAtPlateau.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.StatusBarFontSize,
                            value: 12,
                            displayName: "Status Bar Font Size",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.LogLevel,
                            value: ((int)LogLevel.Info).ToString(),
                            displayName: "Log Level",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: true,
                            isHidden: false,
                            userSettingOptionValues: logLevelUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.PeltierOrHtl,
                            value: ((int)PeltierHtl.Peltier).ToString(),
                            displayName: "Peltier or HTL",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: true,
                            isHidden: false,
                            userSettingOptionValues: htlModeUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                    }
                },
                new UserSettingGroup
                {
                    Name = "System PreCheck Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.SolventPumpOnThreshold,
                            value: 3,
                            displayName: $"Solvent Pump on Threshold (% of Max psi)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.TransducerMaxPsi,
                            value: 5,
                            displayName: $"Transducer Maximum Psi",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.MaximumPercentDifferenceBetweenLinearitySets,
                            value: 1,
                            displayName: $"Maximum Percent Difference Between Linearity Sets (%)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.NumberOfWindowsToEnsureRatioStability,
                            value: 100,
                            displayName: $"Number of Windows to Ensure Ratio Stability",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.PercentageAdditionalWindowsAreWithinBaselineWindow,
                            value: 0.05,
                            displayName: $"Percentage that Additional Windows are Within Baseline Window (%)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PercentDifferenceBetweenMinAndMaxMeasurements,
                            value: 1,
                            displayName: $"Percent Different Between Min and Max Mean of Measurements to Baseline Average (%)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.AlwaysRunLinearityCheck,
                            value: false,
                            displayName: $"Always Run Linearity Check",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.AlwaysRunRatioStabilityCheck,
                            value: false,
                            displayName: $"Always Run Ratio Stability Check",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<TimeSpan>(
                            userSettingKey: UserSettingKey.SystemTestsResetTime,
                            value: new TimeSpan(hours: 06, minutes: 00, seconds: 00),
                            displayName: "System Tests Reset Time",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.LinearityCSVResultsPath,
                            value: "C:/HaikuFlow/Results/Linearity",
                            displayName: "Linearity CSV Results Path",
                            deviceType: DeviceType.None
                        )
                    }
                },
                new UserSettingGroup
                {
                    Name = "Sample Execution Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.IdleSamplingPeriod,
                            value: 0.1,
                            displayName: $"Idle Sampling Period (seconds)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.AcquisitionSamplingPeriod,
                            value: 0.06,
                            displayName: $"Acquisition Sampling Period (seconds)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.IdleSamplingEnabled,
                            value: true,
                            displayName: $"Idle Sampling",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.NumberOfMeasurementsToEnsureSolventPumpIsRunning,
                            value: 10,
                            displayName: $"Number of Measurements to Ensure Solvent Pump is Running",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.NumberOfTransitionMeasurements,
                            value: 50,
                            displayName: $"Number of Transition Measurements",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.NumberOfPlateauMeasurements,
                            value: 500,
                            displayName: $"Number of Plateau Measurements",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.NumberOfPlateauToBaselineMeasurements,
                            value: 500,
                            displayName: $"Number of Plateau to Baseline Measurements",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PercentOfBaselineUsedInCalculation,
                            value: 50,
                            displayName: $"Percent of Baseline Used in Calculation",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PercentOfPlateauUsedInCalculation,
                            value: 50,
                            displayName: $"Percent of Plateau Used in Calculation",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.NumberOfBaselineMeasurements,
                            value: 25,
                            displayName: $"Number of Baseline Measurements",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.MaximumLengthOfTimeToAchieveAnyState,
                            value: 90,
                            displayName: $"Maximum Length of Time to Achieve Any State (seconds)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.FirstLoadingMethod,
                            value: 0,
                            displayName: $"First Loading Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.SecondLoadingMethod,
                            value: 0,
                            displayName: $"Second Loading Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.NumberOfPointsForAveragingMeasurements,
                            value: 5,
                            displayName: $"Number of Points for Averaging",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PreInjectionMethod,
                            value: 0,
                            displayName: $"Pre-injection Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PostInjectionMethod,
                            value: 0,
                            displayName: $"Post-injection Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.DissolutionTime,
                            value: 10,
                            displayName: $"Dissolution Time (minutes)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.AutomaticallyRunSamplesWhenReady,
                            value: false,
                            displayName: $"Automatically Run Samples When Ready",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.SampleCSVResultsPath,
                            value: "C:/HaikuFlow/Results/Samples",
                            displayName: "Sample CSV Results Path",
                            deviceType: DeviceType.None
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.InjectionScheme,
                            value: ((int)InjectionSchemes.Classic).ToString(),
                            displayName: "Injection Scheme",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: true,
                            isHidden: false,
                            userSettingOptionValues: injectionSchemeUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.WashMethod,
                            value: 0,
                            displayName: $"Wash Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.NumberOfWashesBeforeFirstSampleIsRun,
                            value: "0",
                            displayName: "Number of Washes Before First Sample Run",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: washesBeforeFirstSampleUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.NumberOfWashesAfterAllSamplesHaveRun,
                            value: "0",
                            displayName: "Number of Washes After Sample Run",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: washesAfterAllSamplesUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.AdditionalWashesAfterEveryNthSample,
                            value: "0",
                            displayName: "Additional Washes After Every nth Sample",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: additionalWashesUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        )
                    }
                },
                new UserSettingGroup
                {
                    Name = "Solvent Pump Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PumpSpeedAt20Percent,
                            value: 100,
                            displayName: "Pump Speed at 20% (0 - 500)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PumpSpeedAt40Percent,
                            value: 150,
                            displayName: "Pump Speed at 40% (0 - 500)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PumpSpeedAt60Percent,
                            value: 200,
                            displayName: "Pump Speed at 60% (0 - 500)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PumpSpeedAt80Percent,
                            value: 250,
                            displayName: "Pump Speed at 80% (0 - 500)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.MaxSolventPumpSafetyPressureReading,
                            value: 700,
                            displayName: $"Maximum Solvent Pump Safety Pressure Reading (psi)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.SolventPumpSafetySamplingPeriod,
                            value: 0.1,
                            displayName: $"Solvent Pump Safety Sampling Period (seconds)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.SolventPumpSafetySamplingEnabled,
                            value: true,
                            displayName: $"Solvent Pump Safety Sampling",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.SolventPumpSafetyPressureOffset,
                            value: 0,
                            displayName: $"Solvent Pump Safety Pressure Offset (psi)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.SolventPumpSafetyPressureGain,
                            value: 1,
                            displayName: $"Solvent Pump Safety Pressure Gain",
                            deviceType: DeviceType.Main
                        ),
                    }
                },
                new UserSettingGroup
                {
                    Name = "Peltier Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.PeltierKp,
                            value: 1,
                            displayName: $"Peltier Kp",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.PeltierKi,
                            value: 1,
                            displayName: $"Peltier Ki",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.PeltierKd,
                            value: 1,
                            displayName: $"Peltier Kd",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.PeltierSetPoint,
                            value: 1,
                            displayName: $"Peltier Set Point (°C)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.PeltierEnabled,
                            value: false,
                            displayName: $"Peltier Enabled",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.PeltierMode,
                            value: ((int)PeltierModes.Off).ToString(),
                            displayName: $"Peltier Mode",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: true,
                            isHidden: false,
                            userSettingOptionValues: peltierModeUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        )
                    }
                },
                new UserSettingGroup
                {
                    Name = "Heater Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.HeaterSystemVoltage,
                            value: 120.ToString(),
                            displayName: "Default Heater System Voltage",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: systemVoltageUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.HeaterDutyCycle,
                            value: 100.ToString(),
                            displayName: "Default Heater Duty Cycle",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: dutyCycleUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.HeaterKp,
                            value: 1,
                            displayName: $"Heater Kp",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.HeaterKi,
                            value: 1,
                            displayName: $"Heater Ki",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.HeaterKd,
                            value: 1,
                            displayName: $"Heater Kd",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.HeaterSetPoint,
                            value: 1,
                            displayName: $"Heater Set Point (°C)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.HeaterEnabled,
                            value: false,
                            displayName: $"Heater Enabled",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.MaximumAcceptableTempDiff,
                            value: 5,
                            displayName: $"Maximum Acceptable Temperature Difference (°C)",
                            deviceType: DeviceType.Main
                        ),
                    }
                },
                new UserSettingGroup
                {
                    Name = "Auto Sampler Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.AutoSamplerXYSpeeds,
                            value: "3",
                            displayName: "Default XY Speed",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: xySpeedUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.AutoSamplerZSpeeds,
                            value: "3",
                            displayName: "Default Z Speed",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: zSpeedUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.AutoSamplerNeedleUpPosition,
                            value: 2150,
                            displayName: "Needle Up Position (mm)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.AutoSamplerNeedleDownPosition,
                            value: 1095,
                            displayName: "Needle Down Position (mm)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.AutoSamplerWashNeedleDownPosition,
                            value: 1900,
                            displayName: "Wash Needle Down Position (mm)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.AutoSamplerWashNeedleXPosition,
                            value: 3300,
                            displayName: "Wash Needle X Position (mm)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.AutoSamplerWashNeedleYPosition,
                            value: 40,
                            displayName: "Wash Needle Y Position (mm)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.AutoSamplerNumberOfVials,
                            value: 30,
                            displayName: "Number of Vials",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.AutoIncrementAutoSamplerPositionEnable,
                            value: false,
                            displayName: "Auto Increment Auto Sampler Position",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                    }
                },
                new UserSettingGroup
                {
                    Name = "Calibration Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Temperature1Offset,
                            value: 0,
                            displayName: $"Temperature1 Offset (°C)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Temperature1Gain,
                            value: 1,
                            displayName: $"Temperature1 Gain",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Temperature2Offset,
                            value: 0,
                            displayName: $"Temperature2 Offset (°C)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Temperature2Gain,
                            value: 1,
                            displayName: $"Temperature2 Gain",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Temperature3Offset,
                            value: 0,
                            displayName: $"Temperature3 Offset (°C)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Temperature3Gain,
                            value: 1,
                            displayName: $"Temperature3 Gain",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Temperature4Offset,
                            value: 0,
                            displayName: $"Temperature4 Offset (°C)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Temperature4Gain,
                            value: 1,
                            displayName: $"Temperature4 Gain",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Pressure1Offset,
                            value: 0,
                            displayName: $"Pressure1 Offset (psi)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Pressure1Gain,
                            value: 1,
                            displayName: $"Pressure1 Gain",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Pressure2Offset,
                            value: 0,
                            displayName: $"Pressure2 Offset (psi)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.Pressure2Gain,
                            value: 1,
                            displayName: $"Pressure2 Gain",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.IvOutputOffset,
                            value: 0,
                            displayName: $"IV Output Offset",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.IvOutputGain,
                            value: 1,
                            displayName: $"IV Output Gain",
                            deviceType: DeviceType.Main
                        )
                    }
                },
                new UserSettingGroup
                {
                    Name = "Sample Prep Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.DefaultPrepopulatedNumberOfSamples,
                            value: 20,
                            displayName: $"Default Prepopulated Number of Samples",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.MinimumVialWeight,
                            value: 20,
                            displayName: $"Minimum Vial Weight (g)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.DefaultConcentration,
                            value: 0,
                            displayName: $"Default Concentration (g/dL)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.MinVialVolume,
                            value: 0,
                            displayName: $"Minimum Vial Volume (mL)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.MaxVialVolume,
                            value: 12.5,
                            displayName: $"Maximum Vial Volume (mL)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.SamplePrepEnabled,
                            value: false,
                            displayName: $"Sample Prep",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.GuidedWeighingEnabled,
                            value: false,
                            displayName: $"Guided Weighing",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.AutomaticallyRunSamplePrepWithGuidedWeighingEnabled,
                            value: false,
                            displayName: $"Automatically Run Sample Prep With Guided Weighing",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.SamplePrepInitMethod,
                            value: 0,
                            displayName: $"Sample Prep Initialization Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.SamplePrepCompletedMethod,
                            value: 0,
                            displayName: $"Sample Prep Completed Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.SamplePrepMethod,
                            value: 0,
                            displayName: $"Sample Prep Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.NumberOfBalanceReadingsToEnsureStabilityDuringPrepping,
                            value: 20,
                            displayName: $"Number of Balance Readings to Ensure Stability During Prepping",
                            deviceType: DeviceType.Main,
                            hasOptionValues: false,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.DefaultPercentSolids,
                            value: 0,
                            displayName: $"Default Percent Solids (%)",
                            deviceType: DeviceType.Main,
                            hasOptionValues: false,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.DensityCorrectionEnabled,
                            value: false,
                            displayName: $"Density Correction",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.SolventBeingUsed,
                            value: 0,
                            displayName: "Solvent Being Used",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.PercentSolidsCorrection,
                            value: false,
                            displayName: $"Percent Solids Correction",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),

                    }
                },
                new UserSettingGroup
                {
                    Name = "Temperature Sensor Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.Temperature1SamplingPeriod,
                            value: 10,
                            displayName: $"Temperature1 Sampling Period (seconds)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.Temperature1SamplingEnabled,
                            value: true,
                            displayName: $"Temperature1 Sampling",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.Temperature2SamplingPeriod,
                            value: 10,
                            displayName: $"Temperature2 Sampling Period (seconds)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.Temperature2SamplingEnabled,
                            value: true,
                            displayName: $"Temperature2 Sampling",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.Temperature3SamplingPeriod,
                            value: 10,
                            displayName: $"Temperature3 Sampling Period (seconds)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.Temperature3SamplingEnabled,
                            value: true,
                            displayName: $"Temperature3 Sampling",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.Temperature4SamplingPeriod,
                            value: 10,
                            displayName: $"Temperature4 Sampling Period (seconds)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.Temperature4SamplingEnabled,
                            value: true,
                            displayName: $"Temperature4 Sampling",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                    }
                },
                new UserSettingGroup
                {
                    Name = "Heater Stirrer Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.StirrerHeaterSystemVoltage,
                            value: 120.ToString(),
                            displayName: "Default Stirrer Heater System Voltage",
                            deviceType: DeviceType.Stirrer,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: systemVoltageUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.StirrerHeaterDutyCycle,
                            value: 100.ToString(),
                            displayName: "Default Stirrer Heater Duty Cycle",
                            deviceType: DeviceType.Stirrer,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: dutyCycleUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.StirrerHeaterKp,
                            value: 1,
                            displayName: $"Stirrer Heater Kp",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.StirrerHeaterKi,
                            value: 1,
                            displayName: $"Stirrer Heater Ki",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.StirrerHeaterKd,
                            value: 1,
                            displayName: $"Stirrer Heater Kd",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.StirrerHeaterSetPoint,
                            value: 1,
                            displayName: $"Stirrer Heater Set Point (°C)",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.StirrerHeaterEnabled,
                            value: false,
                            displayName: $"Stirrer Heater Enabled",
                            deviceType: DeviceType.Stirrer,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.StirrerHeaterTempOffset,
                            value: 0,
                            displayName: $"Stirrer Heater Temp Offset (°C)",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.StirrerHeaterTempGain,
                            value: 1,
                            displayName: $"Stirrer Heater Temp Gain",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.StirrerHeaterTempSamplingPeriod,
                            value: 10,
                            displayName: $"Stirrer Heater Temp Sampling Period (seconds)",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.StirrerHeaterTempSamplingEnabled,
                            value: false,
                            displayName: $"Stirrer Heater Temp Sampling",
                            deviceType: DeviceType.Stirrer,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.StirrerDefaultMotorSpeed,
                            value: 7,
                            displayName: "Stirrer Default Motor Speed (4 - 10)",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.StirrerMotor1Offset,
                            value: 0,
                            displayName: "Stirrer Motor1 Offset (-2 - 2)",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.StirrerMotor2Offset,
                            value: 0,
                            displayName: "Stirrer Motor2 Offset (-2 - 2)",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.StirrerMotor3Offset,
                            value: 0,
                            displayName: "Stirrer Motor3 Offset (-2 - 2)",
                            deviceType: DeviceType.Stirrer
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.StirrerMotor4Offset,
                            value: 0,
                            displayName: "Stirrer Motor4 Offset (-2 - 2)",
                            deviceType: DeviceType.Stirrer
                        )
                    }
                },
                new UserSettingGroup
                {
                    Name = "Miscellaneous Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.PrepareSystemForUseMethod,
                            value: 0,
                            displayName: $"Prepare System for Use Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        ),
                        GetUserSetting<int>(
                            userSettingKey: UserSettingKey.QuickPrepMethod,
                            value: 0,
                            displayName: $"Quick Prep Method",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false
                        )
                    }
                },
                new UserSettingGroup
                {
                    Name = "HTL Settings",
                    UserSettings = new[]
                    {
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.HtlSystemVoltage,
                            value: 120.ToString(),
                            displayName: "Default HTL System Voltage",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: true,
                            userSettingOptionValues: systemVoltageUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<string>(
                            userSettingKey: UserSettingKey.HtlDutyCycle,
                            value: 100.ToString(),
                            displayName: "Default HTL Duty Cycle",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: dutyCycleUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.HtlKp,
                            value: 1,
                            displayName: $"HTL Kp",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.HtlKi,
                            value: 1,
                            displayName: $"HTL Ki",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.HtlKd,
                            value: 1,
                            displayName: $"HTL Kd",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<double>(
                            userSettingKey: UserSettingKey.HtlSetPoint,
                            value: 1,
                            displayName: $"HTL Set Point (°C)",
                            deviceType: DeviceType.Main
                        ),
                        GetUserSetting<bool>(
                            userSettingKey: UserSettingKey.HtlEnabled,
                            value: false,
                            displayName: $"HTL Enabled",
                            deviceType: DeviceType.Main,
                            hasOptionValues: true,
                            isRestricted: false,
                            isHidden: false,
                            userSettingOptionValues: enableUserSettingOptionValues.Select(x => new UserSettingOptionValue(x)).ToList()
                        ),
                    }
                }
            };
        }
    }
}
