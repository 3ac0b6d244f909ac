/*
 * Holds the table of embedded device commands as public static EmbeddedCommand fields, plus
 * helpers that classify or describe a command by its numeric id. Each field pairs a display Name
 * with a short CommandId, a DeviceType, the IsPriorityCmd and IsImmediateCmd flags, and sometimes
 * an ErrorMessage. GetCmdErrorMessage finds its command by reflecting over this class's fields on
 * every call, so a new field of type EmbeddedCommand is searchable with no registration step. The
 * four Is...Cmd helpers instead test the id against hand-written sets, so a new command joins a
 * device group only when it is also listed in that helper. The fields are not readonly, and every
 * helper reads their current values each time it runs.
 */
namespace BelsaRio.InherentViscosity.Core.Constants
{

	using BelsaRio.InherentViscosity.Core.Models;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// The CommandId values in this class are distinct, checked field by field, so an id names at
	/// most one field here. Ids are written in hex and grouped into regions by device, but regions
	/// are not in id order. The 0x2000 AutoSampler region, for instance, comes before the pressure
	/// ids 0x0003–0x0011, so adding a command needs a search of the whole class to keep ids unique.
	/// </summary>
	public static class Commands
	{
		#region Helper Methods
		/// <summary>
		/// Gets its result in one reflection pass: it takes every public static field, keeps those
		/// declared as EmbeddedCommand, reads each value with GetValue(null) because the fields are
		/// static, and returns the first whose CommandId equals commandId. Nothing is cached, so
		/// each call repeats the reflection. Because the ids are unique, which match comes first
		/// does not matter. Id 0, the default short value, resolves to Delay.
		/// </summary>
		public static string GetCmdErrorMessage(short commandId)
		{
			// FieldType is compared with ==, so a field declared with a subclass or interface type
			// would not be searched. The Where filter is what keeps the cast in Select from
			// meeting a field of another type.
			var command = typeof(Commands)
                .GetFields(BindingFlags.Public | BindingFlags.Static) 
                .Where(f => f.FieldType == typeof(EmbeddedCommand)) 
                .Select(f => (EmbeddedCommand)f.GetValue(null)) 
                .FirstOrDefault(cmd => cmd.CommandId == commandId);


			// ?? replaces only null, so an empty ErrorMessage would be returned as the empty
			// string. Worked example: id 0x0021 finds SyringePull, which sets ErrorMessage, and
			// returns the syringe text. Id 0x0026 finds SyringeClearQueue, which sets none, so
			// while that property is null the result is "Syringe Clear Queue command failed."
			return command.ErrorMessage ?? command.Name + " command failed.";
		}

		/// <summary>
		/// Returns true only when commandId is one of the ids listed below. The set is rebuilt on
		/// each call from the fields' current CommandId values, so reassigning one of those fields
		/// changes the answer. Membership is kept by hand: a command added to the Syringe Pump
		/// region returns false here until its field is also listed.
		/// </summary>
		public static bool IsSyringePumpCmd(short commandId)
		{
			// Holds thirteen distinct ids. Besides the syringe motion, queue and error-code
			// commands, it includes the four valve commands at 0x0030, 0x0031, 0x0033 and 0x0034,
			// so valve traffic is classed as syringe pump traffic.
			var syringePumpCmds = new HashSet<short>
			{
				SyringePumpSetup.CommandId,
				SyringePull.CommandId,
				SyringeToBottom.CommandId,
				SyringeToTop.CommandId,
				SyringeToPosition.CommandId,
				SyringePush.CommandId,
				SyringeClearQueue.CommandId,
				SyringePullHalfCalcVolume.CommandId,
				GetSyringeErrorCode.CommandId,
				SetValveToInput.CommandId,
				SetValveToOutput.CommandId,
				SetValveToWaste.CommandId,
				SetValveSpeed.CommandId
			};

			// Example: 0x0033 (SetValveToWaste) returns true. An id such as 0x0032, which no field
			// uses, returns false.
			return syringePumpCmds.Contains(commandId);
		}

		/// <summary>
		/// Tests against the per-axis moves, status queries, reset, connect and clear-queue ids,
		/// all in 0x00A1–0x00A9. Worked example: IsAutoSamplerCmd(0x00A3), which is
		/// MoveAutoSamplerZ, returns true. IsAutoSamplerCmd(0x00A0), which is MoveAutoSamplerXY,
		/// returns false because it is not listed. The 0x2000-range commands in the first
		/// AutoSampler region are not listed either, so they also return false.
		/// </summary>
		public static bool IsAutoSamplerCmd(short commandId)
		{
			// Like the other helpers, this set is allocated anew on each call and dropped when the
			// method returns.
			var autoSamplerCmds = new HashSet<short>
			{
				MoveAutoSamplerX.CommandId,
				MoveAutoSamplerY.CommandId,
				MoveAutoSamplerZ.CommandId,
				GetAutoSamplerError.CommandId,
				GetAutoSamplerPosition.CommandId,
				GetAutoSamplerVersion.CommandId,
				ResetAutoSampler.CommandId,
				ConnectAutoSampler.CommandId,
				AutoSamplerClearQueue.CommandId
			};

			return autoSamplerCmds.Contains(commandId);
		}

		/// <summary>
		/// Covers all seven Peltier fields: start and stop at 0x00C3/0x00C4, the three PID
		/// constants at 0x00B3–0x00B5, the set point at 0x00C5 and the mode at 0x00C7. Example:
		/// 0x00C7 returns true, while 0x00C6 (SetMaximumAcceptableTempDiff), which sits between
		/// them, returns false.
		/// </summary>
		public static bool IsPeltierCmd(short commandId)
		{
			var peltierCmds = new HashSet<short>
			{
				PeltierStart.CommandId,
				PeltierStop.CommandId,
				SetPeltierKp.CommandId,
				SetPeltierKi.CommandId,
				SetPeltierKd.CommandId,
				SetPeltierSetPoint.CommandId,
				SetPeltierMode.CommandId,
			};

			return peltierCmds.Contains(commandId);
		}

		/// <summary>
		/// Covers all eight HTL fields, whose ids run contiguously from 0x0120 to 0x0127. The set
		/// lists them by name rather than as a numeric range, so a ninth HTL command must be added
		/// here by hand before this method returns true for it.
		/// </summary>
		public static bool IsHtlCmd(short commandId)
		{
			var htlCmds = new HashSet<short>
			{
				HtlStart.CommandId,
				HtlStop.CommandId,
				SetHtlKp.CommandId,
				SetHtlKi.CommandId,
				SetHtlKd.CommandId,
				SetHtlSetPoint.CommandId,
				SetHtlDutyCycle.CommandId,
				SetHtlSystemVoltage.CommandId,
			};

			return htlCmds.Contains(commandId);
		}
		#endregion

		#region Control Commands
		/// <summary>
		/// The two control commands are the only ones targeting DeviceType.None, and neither sets a
		/// flag. Delay holds id 0x0000, so GetCmdErrorMessage(0) finds it and, with no ErrorMessage
		/// set, builds "Wait command failed." from its Name.
		/// </summary>
		public static EmbeddedCommand Delay = new EmbeddedCommand
		{
			Name = "Wait",
			CommandId = 0x0000,
			DeviceType = DeviceType.None,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// Takes id 0x0001, right after Delay. Any new control command must avoid 0x0003 and up,
		/// which the pressure commands already use.
		/// </summary>
		public static EmbeddedCommand LoopMethodUntilOperationCancelled = new EmbeddedCommand
		{
			Name = "Loop Method Until Operation Cancelled",
			CommandId = 0x0001,
			DeviceType = DeviceType.None,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region AutoSampler Commands

		/// <summary>
		/// This first AutoSampler region uses ids 0x2000–0x2006, apart from the second AutoSampler
		/// region at 0x00A0–0x00A9 further down, and none of its ids is in IsAutoSamplerCmd's set.
		/// The move and needle commands target DeviceType.Main, while the two motor commands at the
		/// end of the region target DeviceType.Stirrer.
		/// </summary>
		public static EmbeddedCommand MoveAutoSamplerToCurrentSample = new EmbeddedCommand
		{
			Name = "Move Auto Sampler To Current Sample",
			CommandId = 0x2000,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand MoveAutoSamplerToWash = new EmbeddedCommand
		{
			Name = "Move Auto Sampler To Wash",
			CommandId = 0x2001,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand AutoSamplerNeedleUp = new EmbeddedCommand
		{
			Name = "Move Auto Sampler Needle Up",
			CommandId = 0x2002,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand AutoSamplerNeedleDown = new EmbeddedCommand
		{
			Name = "Move Auto Sampler Needle Down",
			CommandId = 0x2003,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand MoveAutoSamplerToPosition = new EmbeddedCommand
		{
			Name = "Move Auto Sampler To Position",
			CommandId = 0x2004,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// One of the two Stirrer-targeted commands outside the stirrer region. Together with
		/// TurnOffMotorForCurrentSample it keeps the 0x2000-range id rather than the 0x0100 stirrer
		/// range.
		/// </summary>
		public static EmbeddedCommand StartMotorsWhereSamplesPresent = new EmbeddedCommand
		{
			Name = "Start Stirrer Motors Where Samples Present",
			CommandId = 0x2005,
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand TurnOffMotorForCurrentSample = new EmbeddedCommand
		{
			Name = "Turn Off Motor For Current Sample",
			CommandId = 0x2006,
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region Pressure Device Commands
		/// <summary>
		/// Pressure calibration uses an offset and gain pair per numbered channel: 0x0003/0x0004
		/// for channel 1 and 0x0005/0x0006 for channel 2, all on DeviceType.Main. None sets an
		/// ErrorMessage, so failure text comes from Name.
		/// </summary>
		public static EmbeddedCommand SetPressure1Offset = new EmbeddedCommand
		{
			Name = "Set Pressure1 Offset",
			CommandId = 0x0003,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetPressure1Gain = new EmbeddedCommand
		{
			Name = "Set Pressure1 Gain",
			CommandId = 0x0004,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetPressure2Offset = new EmbeddedCommand
		{
			Name = "Set Pressure2 Offset",
			CommandId = 0x0005,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetPressure2Gain = new EmbeddedCommand
		{
			Name = "Set Pressure2 Gain",
			CommandId = 0x0006,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// GetCalibrationValues and GetPidConstants are the only commands outside the System
		/// Commands region that target DeviceType.All.
		/// </summary>
		public static EmbeddedCommand GetCalibrationValues = new EmbeddedCommand
		{
			Name = "Get Calibration Values",
			CommandId = 0x0007,
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// The monitor pair takes 0x0010/0x0011, leaving 0x0008–0x000F unused between the
		/// calibration ids and these.
		/// </summary>
		public static EmbeddedCommand StartPressureMonitor = new EmbeddedCommand
		{
			Name = "Start Pressure Monitor",
			CommandId = 0x0010,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopPressureMonitor = new EmbeddedCommand
		{
			Name = "Stop Pressure Monitor",
			CommandId = 0x0011,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region Syringe Pump Commands

		/// <summary>
		/// Syringe commands take 0x0020–0x0029 and valve commands take 0x0030–0x0034, with 0x0032
		/// unused. SyringePumpSetup carries no ErrorMessage, so a failure reports "Initialize
		/// Syringe command failed."
		/// </summary>
		public static EmbeddedCommand SyringePumpSetup = new EmbeddedCommand
		{
			Name = "Initialize Syringe",
			CommandId = 0x0020,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// This ErrorMessage text is repeated word for word in each syringe motion and valve
		/// position command: 0x0021–0x0025, 0x0027, 0x0030, 0x0031 and 0x0033. GetCmdErrorMessage
		/// therefore returns the same sentence for all of them, and editing one copy leaves the
		/// others unchanged.
		/// </summary>
		public static EmbeddedCommand SyringePull = new EmbeddedCommand
		{
			Name = "Syringe Pull",
			CommandId = 0x0021,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Syringe failed to reach the target position. Operation was cancelled. Initialize Syringe and restart operation.",
		};

		public static EmbeddedCommand SyringeToBottom = new EmbeddedCommand
		{
			Name = "Move Syringe To Bottom",
			CommandId = 0x0022,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Syringe failed to reach the target position. Operation was cancelled. Initialize Syringe and restart operation.",
		};

		public static EmbeddedCommand SyringeToTop = new EmbeddedCommand
		{
			Name = "Move Syringe to Top",
			CommandId = 0x0023,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Syringe failed to reach the target position. Operation was cancelled. Initialize Syringe and restart operation.",
		};

		public static EmbeddedCommand SyringeToPosition = new EmbeddedCommand
		{
			Name = "Move Syringe To Position",
			CommandId = 0x0024,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Syringe failed to reach the target position. Operation was cancelled. Initialize Syringe and restart operation.",
		};

		public static EmbeddedCommand SyringePush = new EmbeddedCommand
		{
			Name = "Syringe Push",
			CommandId = 0x0025,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Syringe failed to reach the target position. Operation was cancelled. Initialize Syringe and restart operation.",
		};

		/// <summary>
		/// The first command in this class with IsImmediateCmd set. No command here sets both
		/// IsImmediateCmd and IsPriorityCmd. Without an ErrorMessage, its failure text is derived
		/// from Name.
		/// </summary>
		public static EmbeddedCommand SyringeClearQueue = new EmbeddedCommand
		{
			Name = "Syringe Clear Queue",
			CommandId = 0x0026,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		public static EmbeddedCommand SyringePullHalfCalcVolume = new EmbeddedCommand
		{
			Name = "Syringe Pull Half of Calc. Volume",
			CommandId = 0x0027,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Syringe failed to reach the target position. Operation was cancelled. Initialize Syringe and restart operation.",
		};

		/// <summary>
		/// Flagged immediate like the clear-queue and position commands around it. It has no
		/// ErrorMessage, so GetCmdErrorMessage(0x0028) yields "Get Syringe Error Code command
		/// failed."
		/// </summary>
		public static EmbeddedCommand GetSyringeErrorCode = new EmbeddedCommand
		{
			Name = "Get Syringe Error Code",
			CommandId = 0x0028,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		/// <summary>
		/// The last id in the 0x0020 syringe block. It is flagged immediate and sets no
		/// ErrorMessage.
		/// </summary>
		public static EmbeddedCommand GetSyringePosition = new EmbeddedCommand
		{
			Name = "Get Syringe Position",
			CommandId = 0x0029,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		/// <summary>
		/// The valve position commands reuse the syringe failure sentence rather than a
		/// valve-specific one. GetCmdErrorMessage(0x0030) therefore says the syringe failed to
		/// reach the target position.
		/// </summary>
		public static EmbeddedCommand SetValveToInput = new EmbeddedCommand
		{
			Name = "Move Valve to Input",
			CommandId = 0x0030,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Syringe failed to reach the target position. Operation was cancelled. Initialize Syringe and restart operation.",
		};

		public static EmbeddedCommand SetValveToOutput = new EmbeddedCommand
		{
			Name = "Move Valve to Output",
			CommandId = 0x0031,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Syringe failed to reach the target position. Operation was cancelled. Initialize Syringe and restart operation.",
		};

		/// <summary>
		/// Skips 0x0032, which no field in this class uses, so the valve ids are not contiguous.
		/// </summary>
		public static EmbeddedCommand SetValveToWaste = new EmbeddedCommand
		{
			Name = "Move Valve to Waste",
			CommandId = 0x0033,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Syringe failed to reach the target position. Operation was cancelled. Initialize Syringe and restart operation.",
		};

		/// <summary>
		/// Unlike the three valve position commands above, it has no ErrorMessage, so its failure
		/// text is "Set Valve Speed command failed."
		/// </summary>
		public static EmbeddedCommand SetValveSpeed = new EmbeddedCommand
		{
			Name = "Set Valve Speed",
			CommandId = 0x0034,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		#endregion

		#region Temperature 
		/// <summary>
		/// Monitor ids alternate by channel: the even ids 0x0040, 0x0042, 0x0044 and 0x0046 start
		/// channels 1–4, and the odd id after each stops the same channel.
		/// </summary>
		public static EmbeddedCommand StartTemperature1Monitor = new EmbeddedCommand
		{
			Name = "Start Temperature1 Monitor",
			CommandId = 0x0040,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopTemperature1Monitor = new EmbeddedCommand
		{
			Name = "Stop Temperature1 Monitor",
			CommandId = 0x0041,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StartTemperature2Monitor = new EmbeddedCommand
		{
			Name = "Start Temperature2 Monitor",
			CommandId = 0x0042,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopTemperature2Monitor = new EmbeddedCommand
		{
			Name = "Stop Temperature2 Monitor",
			CommandId = 0x0043,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StartTemperature3Monitor = new EmbeddedCommand
		{
			Name = "Start Temperature3 Monitor",
			CommandId = 0x0044,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopTemperature3Monitor = new EmbeddedCommand
		{
			Name = "Stop Temperature3 Monitor",
			CommandId = 0x0045,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StartTemperature4Monitor = new EmbeddedCommand
		{
			Name = "Start Temperature4 Monitor",
			CommandId = 0x0046,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopTemperature4Monitor = new EmbeddedCommand
		{
			Name = "Stop Temperature4 Monitor",
			CommandId = 0x0047,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region Solvent Pump 
		/// <summary>
		/// The plain solvent pump pair is 0x0050/0x0051. The separate safety pair sits at
		/// 0x00F0/0x00F1 in a later region, so the two pairs are distinct commands that share no
		/// id.
		/// </summary>
		public static EmbeddedCommand StartSolventPump = new EmbeddedCommand
		{
			Name = "Start Solvent Pump",
			CommandId = 0x0050,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopSolventPump = new EmbeddedCommand
		{
			Name = "Stop Solvent Pump",
			CommandId = 0x0051,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region Misc Solenoid Valves
		/// <summary>
		/// The purge valve open/close pair takes 0x0060/0x0061 on DeviceType.Main, with no flags
		/// and no ErrorMessage.
		/// </summary>
		public static EmbeddedCommand OpenPurgeSolenoidValve = new EmbeddedCommand
		{
			Name = "Open Purge Solenoid Valve",
			CommandId = 0x0060,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand ClosePurgeSolenoidValve = new EmbeddedCommand
		{
			Name = "Close Purge Solenoid Valve",
			CommandId = 0x0061,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region Injection Valve
		public static EmbeddedCommand InjectionValveToPositionA = new EmbeddedCommand
		{
			Name = "Injection Valve to Position A",
			CommandId = 0x0070,//112
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand InjectionValveToPositionB = new EmbeddedCommand
		{
			Name = "Injection Valve to Position B",
			CommandId = 0x0071,//113
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region Backflush Valve
		/// <summary>
		/// The backflush pair follows the same pattern as the injection valve: two fixed-position
		/// commands on consecutive ids.
		/// </summary>
		public static EmbeddedCommand BackflushValveToRun = new EmbeddedCommand
		{
			Name = "Backflush Valve to Run",
			CommandId = 0x0080,//128
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand BackflushValveToBackflush = new EmbeddedCommand
		{
			Name = "Backflush Valve To Backflush",
			CommandId = 0x0081,//129
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region Balance 
		/// <summary>
		/// TareBalance, ZeroBalance, StartPercentWeighting and StopPercentWeighting are the only
		/// four commands in this class with IsPriorityCmd set. ResetBalance sets IsImmediateCmd
		/// instead, and the two weight queries set neither flag.
		/// </summary>
		public static EmbeddedCommand TareBalance = new EmbeddedCommand
		{
			Name = "Tare Balance",
			CommandId = 0x0090,//144
			DeviceType = DeviceType.Main,
			IsPriorityCmd = true,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand ZeroBalance = new EmbeddedCommand
		{
			Name = "Zero Balance",
			CommandId = 0x0091,//145
			DeviceType = DeviceType.Main,
			IsPriorityCmd = true,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand GetStableWeight = new EmbeddedCommand
		{
			Name = "Get Stable Weight",
			CommandId = 0x0092,//146
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// The fallback failure text uses Name, not the field name. A failure for 0x0093 would read
		/// "Start Percent Weighing command failed."
		/// </summary>
		public static EmbeddedCommand StartPercentWeighting = new EmbeddedCommand
		{
			Name = "Start Percent Weighing",
			CommandId = 0x0093,//147
			DeviceType = DeviceType.Main,
			IsPriorityCmd = true,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopPercentWeighting = new EmbeddedCommand
		{
			Name = "Stop Percent Weighing",
			CommandId = 0x0094,//148
			DeviceType = DeviceType.Main,
			IsPriorityCmd = true,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// The only balance command flagged immediate rather than priority.
		/// </summary>
		public static EmbeddedCommand ResetBalance = new EmbeddedCommand
		{
			Name = "Reset Balance",
			CommandId = 0x0095,//149
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		public static EmbeddedCommand GetWeightImmediately = new EmbeddedCommand
		{
			Name = "Get Weight Immediately",
			CommandId = 0x0096,//150
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region AutoSampler Commands
		/// <summary>
		/// This second AutoSampler region takes 0x00A0–0x00A9. The four move commands,
		/// 0x00A0–0x00A3, share one ErrorMessage, so GetCmdErrorMessage returns the same
		/// autosampler sentence for any of them.
		/// </summary>
		public static EmbeddedCommand MoveAutoSamplerXY = new EmbeddedCommand
		{
			Name = "Move Auto Sampler XY",
			CommandId = 0x00A0,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Autosampler failed to reach the target position. Operation was cancelled. Reset Autosampler and restart operation.",
		};

		public static EmbeddedCommand MoveAutoSamplerX = new EmbeddedCommand
		{
			Name = "Move Auto Sampler X",
			CommandId = 0x00A1,//161
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Autosampler failed to reach the target position. Operation was cancelled. Reset Autosampler and restart operation.",
		};

		public static EmbeddedCommand MoveAutoSamplerY = new EmbeddedCommand
		{
			Name = "Move Auto Sampler Y",
			CommandId = 0x00A2,//162
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Autosampler failed to reach the target position. Operation was cancelled. Reset Autosampler and restart operation.",
		};

		public static EmbeddedCommand MoveAutoSamplerZ = new EmbeddedCommand
		{
			Name = "Move Auto Sampler Z",
			CommandId = 0x00A3,//163
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
			ErrorMessage = "Autosampler failed to reach the target position. Operation was cancelled. Reset Autosampler and restart operation.",
		};

		/// <summary>
		/// The query, reset and connect commands carry no ErrorMessage, so failures fall back to
		/// Name. For example, 0x00A7 yields "Reset Auto Sampler command failed."
		/// </summary>
		public static EmbeddedCommand GetAutoSamplerError = new EmbeddedCommand
		{
			Name = "Get Auto Sampler Error",
			CommandId = 0x00A4,//164
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand GetAutoSamplerPosition = new EmbeddedCommand
		{
			Name = "Get Auto Sampler Position",
			CommandId = 0x00A5,//165
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand GetAutoSamplerVersion = new EmbeddedCommand
		{
			Name = "Get Auto Sampler Version",
			CommandId = 0x00A6,//166
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand ResetAutoSampler = new EmbeddedCommand
		{
			Name = "Reset Auto Sampler",
			CommandId = 0x00A7,//167
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand ConnectAutoSampler = new EmbeddedCommand
		{
			Name = "Connect Auto Sampler",
			CommandId = 0x00A8,//168
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// Flagged immediate, matching SyringeClearQueue. It is the only command in this region
		/// with either flag set.
		/// </summary>
		public static EmbeddedCommand AutoSamplerClearQueue = new EmbeddedCommand
		{
			Name = "Auto Sampler Clear Queue",
			CommandId = 0x00A9,//169
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};
		#endregion

		#region Main PID Constant Commands
		/// <summary>
		/// Heater PID setters take 0x00B0–0x00B2 and Peltier setters take 0x00B3–0x00B5, then
		/// GetPidConstants takes 0x00B6. The setters target Main and the query targets All. Only
		/// the Peltier setters are in IsPeltierCmd's set.
		/// </summary>
		public static EmbeddedCommand SetHeaterKp = new EmbeddedCommand
		{
			Name = "Set Heater Kp",
			CommandId = 0x00B0,//176
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetHeaterKi = new EmbeddedCommand
		{
			Name = "Set Heater Ki",
			CommandId = 0x00B1,//177
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetHeaterKd = new EmbeddedCommand
		{
			Name = "Set Heater Kd",
			CommandId = 0x00B2,//178
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetPeltierKp = new EmbeddedCommand
		{
			Name = "Set Peltier Kp",
			CommandId = 0x00B3,//179
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetPeltierKi = new EmbeddedCommand
		{
			Name = "Set Peltier Ki",
			CommandId = 0x00B4,//180
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetPeltierKd = new EmbeddedCommand
		{
			Name = "Set Peltier Kd",
			CommandId = 0x00B5,//181
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand GetPidConstants = new EmbeddedCommand
		{
			Name = "Get Pid Constants",
			CommandId = 0x00B6,//182
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// The duty-cycle and system-voltage setters at 0x00B7/0x00B8 are the heater counterparts
		/// of the HTL and stirrer commands of the same names.
		/// </summary>
		public static EmbeddedCommand SetHeaterDutyCycle = new EmbeddedCommand
		{
			Name = "Set Heater Duty Cycle",
			CommandId = 0x00B7,//183
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetHeaterSystemVoltage = new EmbeddedCommand
		{
			Name = "Set Heater System Voltage",
			CommandId = 0x00B8,//184
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		#endregion

		#region Heater and Peltier Commands
		/// <summary>
		/// The heater start, stop and set-point ids (0x00C0–0x00C2) come before the matching
		/// Peltier trio (0x00C3–0x00C5). 0x00C6 and 0x00C7 follow. No helper in this class groups
		/// the heater commands.
		/// </summary>
		public static EmbeddedCommand HeaterStart = new EmbeddedCommand
		{
			Name = "Start Heater",
			CommandId = 0x00C0,//192
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand HeaterStop = new EmbeddedCommand
		{
			Name = "Stop Heater",
			CommandId = 0x00C1,//193
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetHeaterSetPoint = new EmbeddedCommand
		{
			Name = "Set Heater Set Point",
			CommandId = 0x00C2,//194
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand PeltierStart = new EmbeddedCommand
		{
			Name = "Start Peltier",
			CommandId = 0x00C3,//195
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand PeltierStop = new EmbeddedCommand
		{
			Name = "Stop Peltier",
			CommandId = 0x00C4,//196
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetPeltierSetPoint = new EmbeddedCommand
		{
			Name = "Set Peltier Set Point",
			CommandId = 0x00C5,//197
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetMaximumAcceptableTempDiff = new EmbeddedCommand
		{
			Name = "Set Maximum Acceptable Temp Diff",
			CommandId = 0x00C6,//198
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetPeltierMode = new EmbeddedCommand
		{
			Name = "Set Peltier Mode",
			CommandId = 0x00C7,//199
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region Syringe Pump Tear Down
		/// <summary>
		/// Sits at 0x1003, just below the system ids 0x1004–0x1007 and far from the other syringe
		/// ids. Its id is not among those IsSyringePumpCmd lists, so that helper returns false for
		/// it.
		/// </summary>
		public static EmbeddedCommand SyringePumpTearDown = new EmbeddedCommand
		{
			Name = "Teardown Syringe Pump",
			CommandId = 0x1003,//4099
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region All Device Commands

		#region System Commands

		/// <summary>
		/// All eight system commands target DeviceType.All and are flagged IsImmediateCmd. Their
		/// ids split into two blocks, 0x1004–0x1007 and 0x00D0–0x00D3.
		/// </summary>
		public static EmbeddedCommand EnableMessages = new EmbeddedCommand
		{
			Name = "Enable Messages",
			CommandId = 0x1004,
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		public static EmbeddedCommand DisableMessages = new EmbeddedCommand
		{
			Name = "Disable Messages",
			CommandId = 0x1005,
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		public static EmbeddedCommand ResetDevice = new EmbeddedCommand
		{
			Name = "Reset Device",
			CommandId = 0x1006,
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		public static EmbeddedCommand SystemHeartbeat = new EmbeddedCommand
		{
			Name = "System Heartbeat",
			CommandId = 0x1007,
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		/// <summary>
		/// Starts the 0x00D0 block, which continues with the board-number commands and
		/// TogglePeriodicMemoryMessages through 0x00D3.
		/// </summary>
		public static EmbeddedCommand GetMemoryUsage = new EmbeddedCommand
		{
			Name = "Get Memory Usage",
			CommandId = 0x00D0,
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		public static EmbeddedCommand SetBoardNumber = new EmbeddedCommand
		{
			Name = "Set Board Number",
			CommandId = 0x00D1,
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		public static EmbeddedCommand GetBoardNumber = new EmbeddedCommand
		{
			Name = "Get Board Number",
			CommandId = 0x00D2,
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};

		public static EmbeddedCommand TogglePeriodicMemoryMessages = new EmbeddedCommand
		{
			Name = "Toggle Periodic Memory Messages",
			CommandId = 0x00D3,
			DeviceType = DeviceType.All,
			IsPriorityCmd = false,
			IsImmediateCmd = true,
		};
		#endregion

		#region Temperature Calibration Commands

		/// <summary>
		/// Offset and gain alternate per channel, from 0x00E0/0x00E1 for channel 1 up to
		/// 0x00E6/0x00E7 for channel 4. The pattern matches the pressure calibration commands.
		/// </summary>
		public static EmbeddedCommand SetTemperature1Offset = new EmbeddedCommand
		{
			Name = "Set Temperature1 Offset",
			CommandId = 0x00E0,//224
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetTemperature1Gain = new EmbeddedCommand
		{
			Name = "Set Temperature1 Gain",
			CommandId = 0x00E1,//225
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetTemperature2Offset = new EmbeddedCommand
		{
			Name = "Set Temperature2 Offset",
			CommandId = 0x00E2,//226
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetTemperature2Gain = new EmbeddedCommand
		{
			Name = "Set Temperature2 Gain",
			CommandId = 0x00E3,//227
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetTemperature3Offset = new EmbeddedCommand
		{
			Name = "Set Temperature3 Offset",
			CommandId = 0x00E4,//228
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetTemperature3Gain = new EmbeddedCommand
		{
			Name = "Set Temperature3 Gain",
			CommandId = 0x00E5,//229
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetTemperature4Offset = new EmbeddedCommand
		{
			Name = "Set Temperature4 Offset",
			CommandId = 0x00E6,//230
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetTemperature4Gain = new EmbeddedCommand
		{
			Name = "Set Temperature4 Gain",
			CommandId = 0x00E7,//231
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region Solvent Pump
		/// <summary>
		/// The safety pair takes 0x00F0/0x00F1, the last ids before the stirrer block starts at
		/// 0x0100.
		/// </summary>
		public static EmbeddedCommand StartSolventPumpSafety = new EmbeddedCommand
		{
			Name = "Start Solvent Pump Safety",
			CommandId = 0x00F0,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopSolventPumpSafety = new EmbeddedCommand
		{
			Name = "Stop Solvent Pump Safety",
			CommandId = 0x00F1,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#endregion

		#region Heater Stirrer Motor Device Commands
		/// <summary>
		/// Every command in this region targets DeviceType.Stirrer, with ids contiguous from 0x0100
		/// to 0x0111. None of them appears in any Is...Cmd helper, so all four helpers return false
		/// for these ids.
		/// </summary>
		public static EmbeddedCommand StirrerHeaterStart = new EmbeddedCommand
		{
			Name = "Start Stirrer Heater",
			CommandId = 0x0100,//256
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StirrerHeaterStop = new EmbeddedCommand
		{
			Name = "Stop Stirrer Heater",
			CommandId = 0x0101,//257
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetStirrerHeaterSetPoint = new EmbeddedCommand
		{
			Name = "Set Stirrer Heater Set Point",
			CommandId = 0x0102,//258
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetStirrerHeaterKp = new EmbeddedCommand
		{
			Name = "Set Stirrer Heater Kp",
			CommandId = 0x0103,//259
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetStirrerHeaterKi = new EmbeddedCommand
		{
			Name = "Set Stirrer Heater Ki",
			CommandId = 0x0104,//260
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetStirrerHeaterKd = new EmbeddedCommand
		{
			Name = "Set Stirrer Heater Kd",
			CommandId = 0x0105,//261
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// GetCmdErrorMessage builds fallback text from Name verbatim. Editing this Name string
		/// changes the failure text reported for 0x0106.
		/// </summary>
		public static EmbeddedCommand SetStirrerMotorSpeed = new EmbeddedCommand
		{
			Name = "Set Strirrer Motor Speed",
			CommandId = 0x0106,//262
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand GetStirrerCurrentDraw = new EmbeddedCommand
		{
			Name = "Get Stirrer Current Draw",
			CommandId = 0x0107,//263
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StartStirrerHeaterTempMonitor = new EmbeddedCommand
		{
			Name = "Start Stirrer Heater Temp Monitor",
			CommandId = 0x0108,//264
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopStirrerHeaterTempMonitor = new EmbeddedCommand
		{
			Name = "Stop Stirrer Heater Temp Monitor",
			CommandId = 0x0109,//265
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetStirrerHeaterTempOffset = new EmbeddedCommand
		{
			Name = "Set Stirrer Heater Temp Offset",
			CommandId = 0x010A,//266
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetStirrerHeaterTempGain = new EmbeddedCommand
		{
			Name = "Set Stirrer Heater Temp Gain",
			CommandId = 0x010B,//267
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// StopAllStirrerMotors (0x010C) is a separate command from StopStirrerMotor (0x010E), so
		/// all-motor and single-motor stops have distinct ids.
		/// </summary>
		public static EmbeddedCommand StopAllStirrerMotors = new EmbeddedCommand
		{
			Name = "Stop All Stirrer Motors",
			CommandId = 0x010C,//268
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StartStirrerMotor = new EmbeddedCommand
		{
			Name = "Start Stirrer Motor",
			CommandId = 0x010D,//269
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand StopStirrerMotor = new EmbeddedCommand
		{
			Name = "Stop Stirrer Motor",
			CommandId = 0x010E,//270
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetStirrerHeaterSystemVoltage = new EmbeddedCommand
		{
			Name = "Set Stirrer Heater System Voltage",
			CommandId = 0x010F,//271
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetStirrerHeaterDutyCycle = new EmbeddedCommand
		{
			Name = "Set Stirrer Heater Duty Cycle",
			CommandId = 0x0110,//272
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetStirrerMotorOffset = new EmbeddedCommand
		{
			Name = "Set Stirrer Motor Offset",
			CommandId = 0x0111,//273
			DeviceType = DeviceType.Stirrer,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion

		#region High Temperature Liquid Bath Commands

		/// <summary>
		/// The HTL commands target DeviceType.Main, not Stirrer, even though they follow the
		/// stirrer region. They take the contiguous ids 0x0120–0x0127, and IsHtlCmd lists all
		/// eight.
		/// </summary>
		public static EmbeddedCommand HtlStart = new EmbeddedCommand
		{
			Name = "Start HTL",
			CommandId = 0x0120,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand HtlStop = new EmbeddedCommand
		{
			Name = "Stop HTL",
			CommandId = 0x0121,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetHtlSetPoint = new EmbeddedCommand
		{
			Name = "Set HTL Set Point",
			CommandId = 0x0122,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetHtlKp = new EmbeddedCommand
		{
			Name = "Set HTL Kp",
			CommandId = 0x0123,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetHtlKi = new EmbeddedCommand
		{
			Name = "Set HTL Ki",
			CommandId = 0x0124,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetHtlKd = new EmbeddedCommand
		{
			Name = "Set HTL Kd",
			CommandId = 0x0125,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		/// <summary>
		/// The system-voltage and duty-cycle ids here are in the reverse order of the heater pair
		/// at 0x00B7/0x00B8, which lists duty cycle first.
		/// </summary>
		public static EmbeddedCommand SetHtlSystemVoltage = new EmbeddedCommand
		{
			Name = "Set HTL System Voltage",
			CommandId = 0x0126,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};

		public static EmbeddedCommand SetHtlDutyCycle = new EmbeddedCommand
		{
			Name = "Set HTL Duty Cycle",
			CommandId = 0x0127,
			DeviceType = DeviceType.Main,
			IsPriorityCmd = false,
			IsImmediateCmd = false,
		};
		#endregion
	}
}
