/*
 * Models a stepwise bicycle PWC test. CreateNewPWCTest builds a profile of constant-load timed
 * steps and clears all test state through ResetTest. Callers fill the heart-rate and power fields
 * of the latest steps and set IsFinished. CalcResult then interpolates the power at the abort
 * heart rate, divides it by the user's weight to get watts per kg, and rates the power at a
 * heart-rate band against the sex-dependent NormPWC value as a percent deviation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using static MCU_VI.Logic.Service.DisplayOptionsManagement;

namespace MCU_VI.Logic.Control.Bicycle
{
   class PWC
   {
      public BasicProfile MyProfile;
      public int AbortHR;

      public int HRPrevPrevStep;
      public int HRPrevStep;
      public int HRlastStep;

      /// <summary>
      /// Watt/ kg Körpergewicht
      /// </summary>
      public double PWCResult;

      /// <summary>
      /// Beurteilung der PWC in %. Zielleistungsanstieg bei der Central-Durchschnittsleistung von 100%. 
      /// 100 + x² -> Central-Durchschnitt +x%
      /// 100 + x/Central -> Central-Durchschnitt +x%
      /// -> Wert >0 -> gut, <0 schlecht
      /// </summary>
      public double PWCAssessment;

      public bool IsFinished;

      public PowerValue LastPower = new PowerValue(0.0);
      public PowerValue PreviousPower = new PowerValue(0.0);
      public PowerValue PrePreviousPower = new PowerValue(0.0);


      public PWC()
      {
         MyProfile = null;
         // Default abort heart rate; CreateNewPWCTest overwrites it with its argument.
         AbortHR = 130;

         var NameLS = new Dictionary<string, string>();
         NameLS.Add("de", "PWC Test");
         NameLS.Add("en", "PWC Test");

         var CommentLS = new Dictionary<string, string>();
         CommentLS.Add("de", "PWC Test");
         CommentLS.Add("en", "PWC Test");
         var steps = new ObservableCollection<BasicProfileStep>();
         // The profile starts with no steps; CreateNewPWCTest swaps in the generated list.
         MyProfile = new BasicProfile(NameLS, CommentLS, steps, "Sample Vendor", "2017", BasicProfile.SpecialProfile.None, -1, null, true, false);
      }

      /// <summary>
      /// Erstellung des PWC-Profils
      /// </summary>
      public void CreateNewPWCTest(int startpower /*W*/, int stepDuration /*s*/, int stepLoad /*W*/, int abortHR)
      {
         var steps = new ObservableCollection<BasicProfileStep>();

         // Loads rise by stepLoad from startpower and stay strictly below the configured maximum
         // power in watts: start 25, step 25 and max 100 give steps at 25, 50 and 75 W. If the
         // maximum is at or below startpower, the profile has no steps.
         for (int i = startpower; i < OptionsManagement.GetInstance.MaxPower.GetValue(PowerValue.PowerUnitEnum.W); i += stepLoad)
         {
            steps.Add(new BEProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, stepDuration), BasicProfileStep.PhaseEnum.Main, new PowerValue(i, PowerValue.PowerUnitEnum.W)));
         }
         AbortHR = abortHR;
         MyProfile.ProfileSteps = steps;

         // Clears heart rates, powers and results left over from an earlier run, so a new profile
         // never inherits them.
         ResetTest();
      }

      /// <summary>
      /// Setzen der aktuellen Variablen auf 0
      /// </summary>
      public void ResetTest()
      {
         HRPrevStep = 0;
         HRlastStep = 0;
         HRPrevPrevStep = 0;
         LastPower = new PowerValue(0.0);
         PreviousPower = new PowerValue(0.0);
         PrePreviousPower = new PowerValue(0.0);
         PWCResult = 0;
         PWCAssessment = 0;
         IsFinished = false;
      }

      /// <summary>
      /// Errechnet die aktuelle PFCAssessment in % ausgehen von der Central-DurchschnittsPFC
      /// </summary>
      private void CalcPWCAssessment()
      {
         double targetHR = 0;

         // Chooses the target band from the last step's heart rate with the same thresholds as
         // NormPWC, so the interpolated power and the norm refer to the same band.
         if (HRlastStep < 140)
         {
            targetHR = 130;
         }
         else if (HRlastStep < 160)
         {
            targetHR = 150;
         }
         else
         {
            targetHR = 170; //  Alter egal
         }

         // Percent above or below the norm: 175 W at the target against a norm of 160 W gives
         // 175*100/160-100 ≈ 9.4; negative values mean below norm.
         PWCAssessment = WattsAtPulse(targetHR) * 100 /NormPWC() -100;
      }

      /// <summary>
      /// Berechnung des PWC-Wertes bei Testabbruch
      /// </summary>
      public void CalcResult()
      {
         // Leaves both results untouched until the caller marks the test finished.
         if (!IsFinished) return;

         // A zero heart rate means that step was never recorded, so interpolation is impossible
         // and both results become 0.
         if (HRlastStep == 0 || HRPrevStep == 0)
         {
            PWCResult = 0;
            PWCAssessment = 0;
            return;
         }

         // interpoliere die HR 130, 150, 170 zwischen dem letzten und vorletzten HRlastStep
         PWCResult = WattsAtPulse(AbortHR);
         // Converts the interpolated watts to watts per kilogram of the current user's body
         // weight.
         PWCResult /= DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg);

         CalcPWCAssessment();
      }


      /// <summary>
      /// Geschlechtsspezifische Sollwertetabelle
      /// </summary>
      public double NormPWC()
      {
         int target = 0;
         if (HRlastStep < 140)
         {
            target = 130;
         }
         else if (HRlastStep < 160)
         {
            target = 150;
         }
         else
         {
            target = 170; // Alter wird nicht erfasst!
         }

         if (DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex == UserData.Sex.Male || 
             DisplayOptionsManagement.GetInstance.CurrentUserData.CurrentSex == UserData.Sex.Diverse)
         {
            // Male and diverse users get 1.5, 2 or 2.5 times body weight in kg for bands 130, 150
            // and 170; others get 1.25, 1.6 or 2 times. An 80 kg male in band 150 gives 160.
            switch (target)
            {
               case 130:
                  return DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) * 3 / 2; 
               case 150:
                  return DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) * 2;
               case 170:
                  return DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) * 5 / 2;
            }
         }
         else
         {
            switch (target)
            {
               case 130:
                  return DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) * 5 / 4;
               case 150:
                  return DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) * 8 / 5;
               case 170:
                  return DisplayOptionsManagement.GetInstance.CurrentUserData.Weight.GetValue(WeightValue.WeightUnitEnum.kg) * 2;
            }
         }

         // Only reached if target were none of the three band values set above.
         throw new Exception();
      }

      private double WattsAtPulse(double target)
      {
         double w = LastPower.GetValue(PowerValue.PowerUnitEnum.W);
         // Linear extrapolation through the last two steps; equal heart rates would divide by
         // zero, so the last power is returned as is. Example: 150 W at HR 140 and 125 W at HR
         // 130, target 150: 150+(150-140)*25/10 = 175 W.
         if (HRlastStep != HRPrevStep)
         {
            w = LastPower.GetValue(PowerValue.PowerUnitEnum.W) +
            (target - HRlastStep) *
                    (LastPower.GetValue(PowerValue.PowerUnitEnum.W) - PreviousPower.GetValue(PowerValue.PowerUnitEnum.W)) / (HRlastStep - HRPrevStep);
         }

         return w;
      }

   }
}
