using System.Collections.Generic;
using MCU_VI.GUI.Common;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// The packages a licence unlocks. A package is installed when its lock option is off; the
    /// lock options are manufacturer options that only a licence import changes.
    /// </summary>
    public class Upgrades
    {
        public enum AvailablePackage
        {
            Perturbation,
            CognitiveTests
        }

        public class Upgrade
        {
            private readonly AvailablePackage Package;

            private readonly OptionsManagement.AvailableOptions LockOption;

            internal Upgrade(AvailablePackage package, OptionsManagement.AvailableOptions lockOption)
            {
                Package = package;
                LockOption = lockOption;
            }

            /// <summary>
            /// The option is read on each call, so a licence import counts at once.
            /// </summary>
            public bool IsInstalled()
            {
                return !OptionsManagement.GetInstance.GetOptionBoolValue(LockOption);
            }

            public string GetName()
            {
                // The resource key is built from the enum name, e.g.
                // "Upgrade_Perturbation_Header". Renaming a member needs new resource keys.
                return GuiHelper.GetString("Upgrade_" + Package.ToString() + "_Header");
            }

            public string GetInfoText()
            {
                return GuiHelper.GetString("Upgrade_" + Package.ToString() + "_Info");
            }
        }

        public static Upgrades Instance { get; } = new Upgrades();

        public readonly Dictionary<AvailablePackage, Upgrade> AvailableUpgrades = new Dictionary<AvailablePackage, Upgrade>
        {
            { AvailablePackage.Perturbation, new Upgrade(AvailablePackage.Perturbation, OptionsManagement.AvailableOptions.RM_Pertubation_Locked_209) },
            { AvailablePackage.CognitiveTests, new Upgrade(AvailablePackage.CognitiveTests, OptionsManagement.AvailableOptions.RM_CognitiveTest_Locked_270) },
        };
    }
}
