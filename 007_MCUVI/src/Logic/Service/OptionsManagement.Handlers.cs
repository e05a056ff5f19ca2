using System;
using MCU_VI.GUI.Common;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Communication;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Reactions to option changes that Init wires up: values the MSR keeps itself are written to it
    /// in the same form ConnectionChanged reads them back.
    /// </summary>
    public partial class OptionsManagement
    {
        /// <summary>
        /// Protocol names by selection index of the LT connection type options 500 and 501.
        /// </summary>
        private static string[] LTProtocolNames => new[] { PROTOCOL_off, PROTOCOL_coscomv4, PROTOCOL_paracontrol, PROTOCOL_TMX, PROTOCOL_MAX1, PROTOCOL_TMX_KMH };

        /// <summary>
        /// The option with its expected type; see GetOption(AvailableOptions, Type).
        /// </summary>
        internal T GetOption<T>(AvailableOptions op) where T : Option
        {
            return (T)GetOption(op, typeof(T));
        }

        /// <summary>
        /// Writes an MSR option when the MSR is connected directly (not remote, simulated or MCU5)
        /// and holds another value. Returns true when it was written.
        /// </summary>
        private bool WriteChangedMSROption(string name, string value)
        {
            IMSRInterface msr = MSRInterface.GetInstance;
            if (!msr.IsOnline || msr is MSRRemote || msr is MSRSimulation || msr is MSRMCU5)
            {
                return false;
            }
            try
            {
                string current;
                msr.GetMSROption(name, out current, false);
                if (current == value)
                {
                    return false;
                }
                msr.SetMSROption(name, value);
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Set MSR option " + name + ": " + value);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Set MSR option " + name + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The device type or the model name changed: the options that exist only for some device
        /// types are added or removed for the selected type.
        /// </summary>
        private void UpdateActiveSettingDependingOptions(Option changedOption)
        {
            int deviceType = GetOptionSelectionValue(AvailableOptions.Basic_DeviceType_987);
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Device type options for type " + deviceType + " after change of " + changedOption.OptionNumber);
            AddDeviceTypeOptions(deviceType);
        }

        /// <summary>
        /// Another elevation system has another range: it is read again from the MSR.
        /// </summary>
        private void O123_ValueChanged(object sender, EventArgs e)
        {
            if (MSRInterface.GetInstance.IsOnline)
            {
                _ = SyncElevationOptionsAsync();
            }
        }

        /// <summary>
        /// A new oil interval (km, kept in m by the MSR) restarts the oil interval warning.
        /// </summary>
        private void O130_ValueChanged(object sender, EventArgs e)
        {
            if (WriteChangedMSROption("OilInterval", (((OptionInt)sender).Value * 1000).ToString("N0", GuiHelper.ifo)))
            {
                uint flags;
                MSRInterface.GetInstance.ResetSystemErrors(256, out flags);
            }
        }

        /// <summary>
        /// A new service interval (months, kept in days by the MSR) restarts the service warning.
        /// </summary>
        private void O131_ValueChanged(object sender, EventArgs e)
        {
            if (WriteChangedMSROption("ServiceInterval", (((OptionInt)sender).Value * 30).ToString("N0", GuiHelper.ifo)))
            {
                uint flags;
                MSRInterface.GetInstance.ResetSystemErrors(512, out flags);
            }
        }

        /// <summary>
        /// The maximum acceleration level goes to the MSR in m/s².
        /// </summary>
        private void O143_ValueChanged(object sender, EventArgs e)
        {
            WriteChangedMSROption("AccelerationMax", AccelerationValue.GetValue(((OptionInt)sender).Value, AccelerationValue.AccelerationUnitEnum.Level, AccelerationValue.AccelerationUnitEnum.Exact).ToString("N2", GuiHelper.ifo));
        }

        /// <summary>
        /// While the running direction change is locked, the belt runs forward.
        /// </summary>
        private void Option_0150_ValueChanged(object sender, EventArgs e)
        {
            if (((OptionBool)sender).Value && !RunningDirectionIsForward)
            {
                RunningDirectionIsForward = true;
            }
        }

        /// <summary>
        /// The internal RS232 port is listed among the interfaces only while it is not hidden.
        /// </summary>
        private void Option_0216_ValueChanged(object sender, EventArgs e)
        {
            ProtocolManagement.Instance.RefreshRS232Interfaces();
        }

        private void Option_0312_ValueChanged(object sender, EventArgs e)
        {
            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Display brightness: " + ((OptionMSR)sender).ValueToString());
        }

        private void Option_LT_rs232ConnectionType_500_ValueChanged(object sender, EventArgs e)
        {
            WriteLTConnectionType(RS232CONNECTIONTYPE, ((OptionSelection)sender).SelectedIndex);
        }

        private void Option_LT_usbConnectionType_501_ValueChanged(object sender, EventArgs e)
        {
            WriteLTConnectionType(USBCONNECTIONTYPE, ((OptionSelection)sender).SelectedIndex);
        }

        private void WriteLTConnectionType(string msrOption, int index)
        {
            if (index >= 0 && index < LTProtocolNames.Length)
            {
                WriteChangedMSROption(msrOption, LTProtocolNames[index]);
            }
        }

        /// <summary>
        /// The MSR simulates in operation mode 2; mode 3 leaves it as it is (as on connecting).
        /// </summary>
        private void option_0997_OperationMode_ValueChanged(object sender, EventArgs e)
        {
            int mode = ((OptionSelection)sender).SelectedIndex;
            if (mode != 3)
            {
                WriteChangedMSROption("Simulation", mode == 2 ? "1" : "0");
            }
        }
    }
}
