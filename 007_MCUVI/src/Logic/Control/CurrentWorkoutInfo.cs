/*
 * Holds a snapshot of a running workout (times, distance, altitude, energy, power, mode and state,
 * and the active profile) and turns it into a line-based text message and back. GetInfo writes one
 * "key;value" line per field, separated by CRLF, and SetInfo reads the same keys back into the
 * fields. SetProfile, GetInfo and CalcTimeLeftInProfile share a lock so that the profile and its
 * cached text are read and written together. CalcTimeLeftInProfile derives the remaining time from
 * the profile's timed steps and the seconds already spent in the current step.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using System;
using System.Linq;

namespace MCU_VI.Logic.Control
{
    public class CurrentWorkoutInfo
    {
        /// <summary>
        ///  For steps of type timer, this is the time, measured in this step.
        /// Befor first step it is 0
        /// </summary>
        public int CurrentProfileTime= 0;

        /// <summary>
        /// For steps of type timer, this is the time, measured in this step.
        /// Time of a step of type distance is not measured and not changed.
        /// Before first step it is the time before first step
        /// </summary>
        public int CurrentTimeinMainSteps = 0;

        /// <summary>
        /// For all steps, this includes the time in the first start step and time left in profile, after last step
        /// </summary>
        public int CurrentProfileTimeInThisRun = 0;
        /// <summary>
        /// Seconds until the next profile step; GetInfo sends it as cTTNS and SetInfo reads it
        /// back.
        /// </summary>
        public int TimeToNextProfileStep = 0;


        /// <summary>
        /// Starts at -1 and is sent as cRPM using plain integer text.
        /// </summary>
        public int RPMDisplayTarget = -1;

        /// <summary>
        /// Sent and read in metres under the key cATD. SetInfo writes into the existing object's
        /// Value rather than replacing the object.
        /// </summary>
        public MCU_VI.Logic.BaseUnits.DistanceValue CurrentAltitudeDifference = new DistanceValue(0);
        public MCU_VI.Logic.BaseUnits.DistanceValue CurrentAltitude = new DistanceValue(0);



        /// <summary>
        /// Sent as "1" or "0" under aPS. SetInfo treats only the integer 1 as true.
        /// </summary>
        public bool DoAutomaticPositionControl = false;

        /// <summary>
        /// Sent as cBG in decimal form and parsed back with byte.Parse, so values above 255 cannot
        /// arrive.
        /// </summary>
        public byte BE_CurrentGear = 0x00;
        /// <summary>
        /// Speed in metres per second, formatted with GuiHelper.ifo so the decimal separator
        /// matches between sender and receiver.
        /// </summary>
        public Double BE_CurrentSpeed_ms = 0.0;

        /// <summary>
        /// Starts at -1. CalcTimeLeftInProfile also sets -1 when there is no profile or the profile
        /// is of a kind with no fixed length.
        /// </summary>
        private int MyTimeLeftInProfile = -1;

        public int TimeLeftInProfile
        {
            get
            {
                return MyTimeLeftInProfile;
            }
            set
            {
                MyTimeLeftInProfile = value;
            }
        }



        /// <summary>
        /// Guards CurrentProfile and CurrentProfileAsString in SetProfile. It also guards the
        /// changed-profile comparison in GetInfo and the step walk in CalcTimeLeftInProfile.
        /// </summary>
        object LockChangedProfileToSend = new object();

        /// <summary>
        /// Sent and read under cDNS with GuiHelper.ifo formatting.
        /// </summary>
        public double DistanceToNextProfileStep = 0;
        /// <summary>
        /// Ladder Mode in step via CP
        /// </summary>
        public int CurrentLadderSteps = 0;
        /// <summary>
        /// Sent and read under cTSLM as a plain integer.
        /// </summary>
        public int CurrentProfileTimeSinceLastMainMenu = 0;

        /// <summary>
        /// -1 if there is no profile, 0 for the first
        /// </summary>
        public int CurrentProfileStepIndex = 0;

        /// <summary>
        /// Profile second at which the current step began. CalcTimeLeftInProfile subtracts it from
        /// CurrentProfileTime to get the time already spent in the step.
        /// </summary>
        public int StartSecondOfCurrentStep = 0;
        public double StartDistanceOfCurrentStep = 0;
        /// <summary>
        /// Sent under cDLP and set only by SetInfo among the members here.
        /// </summary>
        internal double DistanceLeftInRemainingProfileSteps;
        public double StartAltitudeOfCurrentStep = 0;
        public double StartEnergyConsumptionOfCurrentStep = 0;

        public BasicProfile CurrentProfile=null;
        /// <summary>
        /// A null start is sent as "0", and SetInfo turns "0" back into null. Any other value is
        /// sent as an OLE Automation date.
        /// </summary>
        public DateTime? StartOfCurrentProfile = null;
        public DateTime? StartOfRun = null;
        public string StartMode;
        public bool IsInCooldown=false;

        

        /// <summary>
        /// Invalid if CurrentMode != ProfileMode.Profile
        /// </summary>
        public MCU_VI.Logic.BaseUnits.DistanceValue CurrentDistance = new MCU_VI.Logic.BaseUnits.DistanceValue(0);
        /// <summary>
        /// Starts as Stopped, so a new instance reports Stopped until a state is assigned.
        /// </summary>
        private ProfileState MyCurrentProfileState = ProfileState.Stopped;
        
        /// <summary>
        /// Sent and read under cMET with GuiHelper.ifo formatting.
        /// </summary>
        public double MET = 0;
        /// <summary>
        /// Sent and read under cEC in kilocalories. SetInfo replaces the object.
        /// </summary>
        public MCU_VI.Logic.BaseUnits.EnergyValue EnergyConsumption = new EnergyValue(0);

        /// <summary>
        /// null if cannot be calculated
        /// </summary>
        public MCU_VI.Logic.BaseUnits.PowerValue Power = new PowerValue(0);

        /// <summary>
        /// Plain wrapper around MyCurrentProfileState. Copy and SetInfo assign through this setter.
        /// </summary>
        public ProfileState CurrentProfileState
        {
            get
            {
                return MyCurrentProfileState;
            }
            set
            {
                MyCurrentProfileState = value;
            }
        }

        /// <summary>
        /// Sent with bool.ToString, which gives "True" or "False", and read back with bool.Parse.
        /// </summary>
        public bool ProfileIsFinished = false;

        /// <summary>
        /// Set to Idle by the constructor through SetMode. Sent by enum name under cMo.
        /// </summary>
        public ProfileMode CurrentMode;

        /// <summary>
        /// invalid if CurrentMode != ProfileMode.StartingProfile;
        /// </summary>
        string CurrentProfileAsString="";

        /// <summary>
        /// Stores the profile and rebuilds its text form under the lock, so GetInfo never sees a
        /// new profile paired with the old text. A null profile yields an empty string, which
        /// GetInfo treats like any other change.
        /// </summary>
        public void SetProfile(BasicProfile p)
        {
            lock (LockChangedProfileToSend)
            {
                CurrentProfile = p;
                if (p == null) CurrentProfileAsString = "";
                else CurrentProfileAsString = p.GetProfileAsString(true);
            }
        }

        /// <summary>
        /// A fresh instance starts in Idle mode with every other field at its initializer value.
        /// </summary>
        public CurrentWorkoutInfo()
        {
            SetMode(ProfileMode.Idle);
        }

        /// <summary>
        /// Builds a new instance and assigns the listed fields one by one. The copy's CurrentMode
        /// starts as Idle from the constructor and is then overwritten. The profile object is
        /// shared with the source, not duplicated.
        /// </summary>
        public CurrentWorkoutInfo Copy()
        {
            CurrentWorkoutInfo result = new CurrentWorkoutInfo();

            result.RPMDisplayTarget = this.RPMDisplayTarget;
            result.BE_CurrentSpeed_ms = this.BE_CurrentSpeed_ms;
            result.BE_CurrentGear = this.BE_CurrentGear;
            result.CurrentMode = this.CurrentMode;
            result.CurrentProfileState = this.CurrentProfileState;
            result.CurrentAltitude = this.CurrentAltitude;
            result.CurrentAltitudeDifference = this.CurrentAltitudeDifference;
            result.CurrentDistance = this.CurrentDistance;
            result.CurrentLadderSteps = this.CurrentLadderSteps;
            result.CurrentProfile = this.CurrentProfile;
            result.IsInCooldown = this.IsInCooldown;
            result.CurrentProfileStepIndex = this.CurrentProfileStepIndex;
            result.CurrentProfileTime = this.CurrentProfileTime;
            result.CurrentProfileTimeInThisRun = this.CurrentProfileTimeInThisRun;
            result.CurrentProfileTimeSinceLastMainMenu = this.CurrentProfileTimeSinceLastMainMenu;
            result.CurrentTimeinMainSteps = this.CurrentTimeinMainSteps;
            result.DistanceToNextProfileStep = this.DistanceToNextProfileStep;
            result.EnergyConsumption = this.EnergyConsumption;
            result.MET = this.MET;
            result.Power = this.Power;
            result.StartMode = this.StartMode;
            result.ProfileIsFinished = this.ProfileIsFinished;
            result.StartDistanceOfCurrentStep = this.StartDistanceOfCurrentStep;
            result.StartAltitudeOfCurrentStep = this.StartAltitudeOfCurrentStep;
            result.StartEnergyConsumptionOfCurrentStep = this.StartEnergyConsumptionOfCurrentStep;
            result.StartOfCurrentProfile = this.StartOfCurrentProfile;
            result.StartOfRun = this.StartOfRun;
            result.StartSecondOfCurrentStep = this.StartSecondOfCurrentStep;
            result.TimeToNextProfileStep = this.TimeToNextProfileStep;
            result.CurrentProfile = this.CurrentProfile;
            result.TimeLeftInProfile = this.TimeLeftInProfile;
            result.DistanceLeftInRemainingProfileSteps = this.DistanceLeftInRemainingProfileSteps;
            
            return result;
        }

        /// <summary>
        /// Only assigns CurrentMode; the constructor uses it to set the Idle default.
        /// </summary>
        public void SetMode(ProfileMode mode)
        {
            CurrentMode = mode;
        }

        /// <summary>
        /// Get current Workout Info from actual Profile status
        /// </summary>
        /// <param name="forceProfile"></param>
        /// <returns></returns>
        public string GetInfo(bool forceProfile, ref string LastChangedProfileToSend)
        {

            // Each field becomes "key;value" plus CRLF, and SetInfo reads the same keys back.
            // Decimal values use GuiHelper.ifo so both sides agree on the separator. A null Power
            // adds no cP line at all. Null start dates are sent as "0", and ProfileIsFinished is
            // sent as "True" or "False".
            string result = "" +
                "cT;" + CurrentProfileTime.ToString() + "\r\n"
                + "bG;" + BE_CurrentGear + "\r\n"
                + "bS;" + BE_CurrentSpeed_ms.ToString(GuiHelper.ifo) + "\r\n"
                + "cD;" + CurrentDistance.GetValue(DistanceValue.DistanceUnitEnum.m).ToString(GuiHelper.ifo) + "\r\n"
                + "cSI;" + CurrentProfileStepIndex.ToString() + "\r\n"
                + "cTR;" + CurrentProfileTimeInThisRun.ToString() + "\r\n"
                + "aPS;" + (DoAutomaticPositionControl?"1":"0") + "\r\n"
                + "cTSLM;" + CurrentProfileTimeSinceLastMainMenu + "\r\n"
                + "cAT;"+ CurrentAltitude.GetValue(DistanceValue.DistanceUnitEnum.m).ToString(GuiHelper.ifo) + "\r\n"
                + "cATD;" + CurrentAltitudeDifference.GetValue(DistanceValue.DistanceUnitEnum.m).ToString(GuiHelper.ifo) + "\r\n"
                + "cTMS;" + CurrentTimeinMainSteps + "\r\n"
                + "cDNS;" + DistanceToNextProfileStep.ToString(GuiHelper.ifo) + "\r\n"
                + "cEC;" + EnergyConsumption.GetValue(EnergyValue.EnergyUnitEnum.kcal).ToString(GuiHelper.ifo) + "\r\n"
                + "cMET;" + MET.ToString(GuiHelper.ifo) + "\r\n"
                +(Power==null?"":"cP;"+Power.GetValue(PowerValue.PowerUnitEnum.W).ToString(GuiHelper.ifo) +"\r\n" )
                + "cPIF;"+ProfileIsFinished.ToString()+"\r\n"
                + "cSDCT;"+ StartDistanceOfCurrentStep.ToString(GuiHelper.ifo)+ "\r\n"
                + "cSACT;"+ StartAltitudeOfCurrentStep.ToString(GuiHelper.ifo)+ "\r\n"
                + "cSECT;"+ StartEnergyConsumptionOfCurrentStep.ToString(GuiHelper.ifo)+ "\r\n"
                + "cSOCP;"+ (StartOfCurrentProfile==null?"0": StartOfCurrentProfile.Value.ToOADate().ToString(GuiHelper.ifo))+ "\r\n"
                + "cSOF;"+ (StartOfRun == null ? "0" : StartOfRun.Value.ToOADate().ToString(GuiHelper.ifo)) + "\r\n"
                + "cSSOCS;"+ StartSecondOfCurrentStep.ToString()+ "\r\n"
                + "cMo;"+ CurrentMode.ToString() + "\r\n"
                + "cPS;"+ CurrentProfileState.ToString() + "\r\n"
                + "cRPM;"+RPMDisplayTarget.ToString()+"\r\n"
                + "cSM;"+StartMode+"\r\n"
                + "cTL;"+this.TimeLeftInProfile.ToString()+ "\r\n"
                + "cDLP;"+this.DistanceLeftInRemainingProfileSteps.ToString(GuiHelper.ifo)+ "\r\n"
                + "";

            // The profile text is compared with the caller's copy in LastChangedProfileToSend. If
            // they differ, the profile is sent and the caller's copy is updated, so later calls
            // skip it. If they match and forceProfile is false, no cPTR line is added. Example:
            // the first call with an empty caller copy and a loaded profile sends cPTR, and a
            // second identical call omits it.
            lock (LockChangedProfileToSend)
            {
                //send profile, if there is a new one or change is forced. Otherwise, an empty field is sent. The Old Field is stored in LastChangeProfileToSend
                if (this.CurrentProfileAsString != LastChangedProfileToSend)
                {
                    LastChangedProfileToSend = this.CurrentProfileAsString;
                    // Line breaks inside the profile text are replaced with "<newL>" because CRLF
                    // separates the entries. SetInfo reverses this before loading the profile.
                    result += "cPTR;" + CurrentProfileAsString.Replace("\r\n", "<newL>") + "\r\n";
                }
                else if (forceProfile)
                {
                    // Forced resend; the caller's copy already matches, so it is left as it is.
                    result += "cPTR;" + CurrentProfileAsString.Replace("\r\n", "<newL>") + "\r\n";
                }
            }

            result += "cTTNS;" + TimeToNextProfileStep.ToString() + "\r\n";                    
            result += "cIIC;"+IsInCooldown.ToString()+"\r\n";

            return result;
        }

        /// <summary>
        /// Called in emulator
        /// </summary>
        /// <param name="values"></param>
        public void SetInfo(string values)
        {
            // Splits on CRLF with StringSplitOptions.None, so the trailing CRLF leaves one empty
            // entry. That entry matches no key and is skipped.
            string[] allValues = values.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            foreach (string entry in allValues)
            {
                // Only the first two parts are read. A key whose line is missing from the message
                // leaves its field unchanged, so an absent cP keeps the previous Power.
                string[] splits = entry.Split(';');

                #region SetValues
                if (splits[0] == "cT")
                {
                    CurrentProfileTime = int.Parse(splits[1]);
                }

                // This test is a separate if; the else-if chain that follows starts at bS.
                if (splits[0] == "bG")
                {
                    BE_CurrentGear = byte.Parse(splits[1]);
                }
                if (splits[0] == "bS")
                {
                    BE_CurrentSpeed_ms = double.Parse(splits[1], GuiHelper.ifo);
                }
                else if (splits[0] == "aPS")
                {
                    DoAutomaticPositionControl = (int.Parse(splits[1]) == 1);
                }
                else if (splits[0] == "cMo")
                {
                    CurrentMode = (ProfileMode)Enum.Parse(typeof(ProfileMode), splits[1]);
                }
                else if (splits[0] == "cD")
                {
                    // Replaces the object, unlike cAT and cATD, which write into the existing
                    // altitude objects.
                    CurrentDistance = new DistanceValue(float.Parse(splits[1], GuiHelper.ifo));
                }
                else if (splits[0] == "cAT")
                {
                    CurrentAltitude.Value = float.Parse(splits[1], GuiHelper.ifo);
                }
                else if (splits[0] == "cRPM")
                {
                    RPMDisplayTarget = int.Parse(splits[1], GuiHelper.ifo);
                }
                else if (splits[0] == "cSM")
                {
                    StartMode = splits[1];
                }
                else if (splits[0] == "cDLP")
                {
                    DistanceLeftInRemainingProfileSteps = double.Parse(splits[1], GuiHelper.ifo);
                }

                else if (splits[0] == "cATD")
                {
                    CurrentAltitudeDifference.Value = float.Parse(splits[1], GuiHelper.ifo);
                }
                else if (splits[0] == "cTL")
                {
                    TimeLeftInProfile = int.Parse(splits[1]);
                }
                else if (splits[0] == "cPTR")
                {
                    // An empty value clears the profile; otherwise the text is loaded after
                    // "<newL>" is turned back into CRLF. CurrentProfile is assigned directly, not
                    // through SetProfile, so CurrentProfileAsString on this instance is not
                    // rebuilt.
                    if (splits[1] == "")
                    {
                        CurrentProfile = null;
                    }
                    else
                    {
                        CurrentProfile = BasicProfile.LoadFromText(splits[1].Replace("<newL>", "\r\n"), true, true, false);
                    }
                }
                else if (splits[0] == "cSI")
                {
                    CurrentProfileStepIndex = int.Parse(splits[1]);

                }
                else if (splits[0] == "cIIC")
                {
                    IsInCooldown= bool.Parse(splits[1]);
                }
                else if (splits[0] == "cTR")
                {
                    CurrentProfileTimeInThisRun= int.Parse(splits[1]);
                }
                else if (splits[0] == "cPS")
                {
                    // Enum.Parse expects the enum name as written by ToString in GetInfo and
                    // throws on an unknown name.
                    CurrentProfileState = (ProfileState)Enum.Parse(typeof(ProfileState), splits[1]);
                }
                
                else if (splits[0] == "cTSLM")
                {
                    CurrentProfileTimeSinceLastMainMenu = int.Parse(splits[1]);
                }
                else if (splits[0] == "cTMS")
                {
                    CurrentTimeinMainSteps = int.Parse(splits[1]);
                }
                else if (splits[0] == "cDNS")
                {
                    DistanceToNextProfileStep = double.Parse(splits[1], GuiHelper.ifo);
                }
                else if (splits[0] == "cEC")
                {
                    EnergyConsumption =new EnergyValue( double.Parse(splits[1], GuiHelper.ifo));
                }
                else if (splits[0] == "cMET")
                {
                    MET = double.Parse(splits[1], GuiHelper.ifo);
                }
                else if (splits[0] == "cP")
                {
                    Power = new PowerValue(double.Parse(splits[1], GuiHelper.ifo));
                }
                else if (splits[0] == "cPIF")
                {
                    ProfileIsFinished = bool.Parse(splits[1]);
                }
                else if (splits[0] == "cSDCT")
                {
                    StartDistanceOfCurrentStep = double.Parse(splits[1], GuiHelper.ifo);
                }
                else if (splits[0] == "cSACT")
                {
                    StartAltitudeOfCurrentStep = double.Parse(splits[1], GuiHelper.ifo);
                }
                else if (splits[0] == "cSECT")
                {
                    StartEnergyConsumptionOfCurrentStep = double.Parse(splits[1], GuiHelper.ifo);
                }
                else if (splits[0] == "cSOCP")
                {
                    // "0" is the marker GetInfo writes for a null start, so it maps back to null.
                    // Any other value is read as an OLE Automation date.
                    if (splits[1] == "0") StartOfCurrentProfile = null;
                    else StartOfCurrentProfile = DateTime.FromOADate(double.Parse(splits[1], GuiHelper.ifo));
                }
                else if (splits[0] == "cSOF")
                {
                    if (splits[1] == "0") StartOfRun = null;
                    else StartOfRun = DateTime.FromOADate(double.Parse(splits[1], GuiHelper.ifo));
                }
                else if (splits[0] == "cSSOCS")
                {
                    StartSecondOfCurrentStep = int.Parse( splits[1]);
                }
                
                else if (splits[0] == "cTTNS")
                {
                    TimeToNextProfileStep = int.Parse(splits[1]);
                }
                #endregion
            }
        }

        /// <summary>
        /// Only called from mcu to calculate what is missing here
        /// </summary>
        internal void CalcTimeLeftInProfile()
        {
            // No profile means no remaining time can be computed, so -1 is reported.
            if (CurrentProfile == null)
            {
                TimeLeftInProfile = -1;
                return;
            }

            // Extern mode and the listed special profiles are given -1. The step walk below
            // applies only to the other profiles.
            if (CurrentMode == ProfileMode.Extern || CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Perturbation
                || CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.QuickStart
                || CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.Cardio
                || CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.BikePower 
                || CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.BikeTorque
                || CurrentProfile.SpecialProfileIndicator == BasicProfile.SpecialProfile.BikeIso)
            {
                TimeLeftInProfile = -1;
                return;
            }


            // Holding the lock keeps SetProfile from replacing the profile while its steps are
            // walked.
            lock (LockChangedProfileToSend)
            {
                //add Duration of every existent step to the time left, left unchanged if there is a distance step
                int TimeLeftComputed=0;
                // Sums the interval values from the current step through the last one. If any step
                // has no interval or a distance interval, the method returns and leaves
                // TimeLeftInProfile at its previous value.
                for (int i = this.CurrentProfileStepIndex; i < CurrentProfile.ProfileSteps.Count; i++)
                {
                    if (CurrentProfile.ProfileSteps[i].Interval == null || CurrentProfile.ProfileSteps[i].Interval.Type == IntervalType.TypeEnum.Distance)
                    {
                        return;
                    }
                    TimeLeftComputed += CurrentProfile.ProfileSteps[i].Interval.Value;
                }

                // Seconds already spent in the current step. Example: steps of 60, 120 and 90
                // seconds at index 1 give 210. With CurrentProfileTime 100 and
                // StartSecondOfCurrentStep 70 the spent time is 30, so 180 is stored.
                int TimeFromMyStep = this.CurrentProfileTime - this.StartSecondOfCurrentStep;

                // Zero or negative elapsed time, such as before the step's start second, subtracts
                // nothing.
                if (TimeFromMyStep > 0)
                {
                    TimeLeftComputed -= TimeFromMyStep;
                }

                TimeLeftInProfile= TimeLeftComputed;                                
            }

        }
    }

    /// <summary>
    /// Pairs a count of missing heart-rate readings with the current heart-rate control delay. Both
    /// values come straight from the constructor arguments.
    /// </summary>
    internal struct HeartRateControlSettings
    {
        public HeartRateControlSettings(int countMissingHR, int heartRateControlDelay)
        {
            this.CountMissingHeartRate = countMissingHR;
            this.CurrentHeartRateControlDelay = heartRateControlDelay;
        }


        public int CountMissingHeartRate;


        public int CurrentHeartRateControlDelay;
    }
}
