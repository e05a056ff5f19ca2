/*
 * Builds ready-made speed profiles: a multi-hour burn-in run, a cached ramp dummy profile and a
 * ramp to a given target speed. Each method fills localized name and description dictionaries by
 * looping over the language enum and asking GuiHelper for a resource string. It then wraps a list
 * of RMProfileStepStandard steps in a BasicProfile. The ramp dummy is kept in a static field and
 * rebuilt whenever the sign of its first step's speed no longer matches the configured running
 * direction.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace MCU_VI.Logic.Control
{
    public partial class RMStandardProfiles
    {
		/// <summary>
		/// Cache for the ramp dummy; stays null until GetRampDummyProfile first builds it, and is
		/// cleared there when the running direction changes.
		/// </summary>
		private static BasicProfile MyRampDummyProfile;

		/// <summary>
		/// Private constructor, so the class is not instantiated from outside and is used through
		/// its static methods.
		/// </summary>
		private RMStandardProfiles() { }

		/// <summary>
		/// Produces hours * 6 steps of 600 s each; for example, hours = 2 gives 12 steps, and zero
		/// or negative hours give an empty step list.
		/// </summary>
		public static BasicProfile GetBurnInProfile(int hours)
		{
			ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();

			int iterations = hours * 6; // 10 Min Steps
			// Incline alternates per step: even-indexed steps run flat, odd-indexed steps use the
			// configured maximum elevation in percent.
			bool showIncline = false;
			SpeedValue currentSpeed = new SpeedValue(3, SpeedValue.UnitType.kmh);
			for (int i = 0; i < iterations; i++)
			{
				// Speed rises by elapsed time: steps 0–11 (first two hours) run at 3 km/h, steps
				// 12–29 (up to hour five) at 5 km/h, and every later step at 8 km/h.
				if (i < 12)
				{
					currentSpeed = new SpeedValue(3, SpeedValue.UnitType.kmh);
				}
				else if (i < 30)
				{
					currentSpeed = new SpeedValue(5, SpeedValue.UnitType.kmh);
				}
				else
				{
					currentSpeed = new SpeedValue(8, SpeedValue.UnitType.kmh);
				}
				steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 600), BasicProfileStep.PhaseEnum.Main, false, currentSpeed, new ElevationValue(showIncline ? OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent) : 0), new AccelerationValue(2, AccelerationValue.AccelerationUnitEnum.Level), null, false));

				// Toggled after the step is added, so step 0 is always flat.
				showIncline = !showIncline;
			}
			Dictionary<string, string> languageDictionary = new Dictionary<string, string>();
			Dictionary<string, string> languageDescriptionDictionary = new Dictionary<string, string>();
			// A language gets an entry only when its lookup is non-empty, so untranslated
			// languages are simply missing from the dictionary.
			foreach (DisplayOptionsManagement.Language language in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
			{
				if (GuiHelper.GetString("Burn-In", language) != "")
				{
					languageDictionary.Add(language.ToString(), GuiHelper.GetString("Burn-In", language));
				}
			}
			foreach (DisplayOptionsManagement.Language language in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
			{
				if (GuiHelper.GetString("BurnInDescription", language) != "")
				{
					languageDescriptionDictionary.Add(language.ToString(), GuiHelper.GetString("BurnInDescription", language));
				}
			}
			return new BasicProfile(languageDictionary, languageDescriptionDictionary, steps, "Example Treadmills", "2017", BasicProfile.SpecialProfile.None);
		}

		private static BasicProfile RampDummyProfile
		{
			get { return MyRampDummyProfile; }
			set { MyRampDummyProfile = value; }
		}

		/// <summary>
		/// Reuses the cached profile unless its first speed points the wrong way. Zero speed counts
		/// as wrong in both directions, so it is always rebuilt. The rebuilt step is +10 km/h
		/// forward or −5 km/h backward, so it passes this check until the direction flips.
		/// </summary>
		public static BasicProfile GetRampDummyProfile()
		{
			if (RampDummyProfile != null)
			{
				// The cast assumes step 0 is an RMProfileStepStandard, which holds for every
				// profile this method stores.
				if (((RMProfileStepStandard)RampDummyProfile.ProfileSteps[0]).SpeedValue.GetValue(Logic.BaseUnits.SpeedValue.UnitType.kmh) <= 0 && OptionsManagement.GetInstance.RunningDirectionIsForward)
				{
					RampDummyProfile = null;
				}
				else if (((RMProfileStepStandard)RampDummyProfile.ProfileSteps[0]).SpeedValue.GetValue(Logic.BaseUnits.SpeedValue.UnitType.kmh) >= 0 && !OptionsManagement.GetInstance.RunningDirectionIsForward)
				{
					RampDummyProfile = null;
				}
			}

			if (RampDummyProfile == null)
			{
				double acceleration = Math.Abs(0.611);
				Dictionary<string, string> languageDictionary = new Dictionary<string, string>();
				Dictionary<string, string> languageDescriptionDictionary = new Dictionary<string, string>();
				ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();
				foreach (DisplayOptionsManagement.Language language in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
				{
					if (GuiHelper.GetString("Rampprofile", language) != "")
					{
						languageDictionary.Add(language.ToString(), GuiHelper.GetString("Rampprofile", language));
					}
				}
				foreach (DisplayOptionsManagement.Language language in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
				{
					if (GuiHelper.GetString("RampprofileDescription", language) != "")
					{
						languageDescriptionDictionary.Add(language.ToString(), GuiHelper.GetString("RampprofileDescription", language));
					}
				}
				// Running direction sets the sign and size of the 10 s ramp step's target speed.
				if (OptionsManagement.GetInstance.RunningDirectionIsForward)
				{
					steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 10), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(acceleration, AccelerationValue.AccelerationUnitEnum.Exact), null, false));
				}
				else
				{
					steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 10), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(-5, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(acceleration, AccelerationValue.AccelerationUnitEnum.Exact), null, false));
				}
				// Trailing 600 s step leaves speed, elevation and acceleration null.
				steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 600), BasicProfileStep.PhaseEnum.Main, false, null, null, null, null, false));
				// Flagged as SpecialProfile.Ramp, whereas GetRampProfile returns
				// SpecialProfile.None.
				RampDummyProfile = new BasicProfile(languageDictionary, languageDescriptionDictionary, steps, "Example Treadmills", "2017", BasicProfile.SpecialProfile.Ramp);
			}
			return RampDummyProfile;
		}

		/// <summary>
		/// Acceleration is |target in m/s| divided by the duration. For example, 10 km/h ≈ 2.78 m/s
		/// over 10 s gives ≈ 0.278. The division is in floating point, so a zero duration yields
		/// infinity, or NaN for zero speed, rather than an exception.
		/// </summary>
		public static BasicProfile GetRampProfile(SpeedValue targetSpeed, int durationInSeconds, bool addLongStep)
		{
			double acceleration = Math.Abs(targetSpeed.GetValue(SpeedValue.UnitType.ms)) / durationInSeconds;
			Dictionary<string, string> languageDictionary = new Dictionary<string, string>();
			Dictionary<string, string> languageDescriptionDictionary = new Dictionary<string, string>();
			ObservableCollection<BasicProfileStep> steps = new ObservableCollection<BasicProfileStep>();
			foreach (DisplayOptionsManagement.Language language in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
			{
				if (GuiHelper.GetString("Rampprofile", language) != "")
				{
					languageDictionary.Add(language.ToString(), GuiHelper.GetString("Rampprofile", language));
				}
			}
			foreach (DisplayOptionsManagement.Language language in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
			{
				if (GuiHelper.GetString("RampprofileDescription", language) != "")
				{
					languageDescriptionDictionary.Add(language.ToString(), GuiHelper.GetString("RampprofileDescription", language));
				}
			}
			steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, durationInSeconds), BasicProfileStep.PhaseEnum.Main, false, targetSpeed, new ElevationValue(0), new AccelerationValue(acceleration, AccelerationValue.AccelerationUnitEnum.Exact), null, false));
			// Optionally appends the same null-valued 600 s step used by the ramp dummy after the
			// ramp step.
			if (addLongStep)
			{
				steps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 600), BasicProfileStep.PhaseEnum.Main, false, null, null, null, null, false));
			}
			return new BasicProfile(languageDictionary, languageDescriptionDictionary, steps, "Example Treadmills", "2017", BasicProfile.SpecialProfile.None);
		}
	}
}
