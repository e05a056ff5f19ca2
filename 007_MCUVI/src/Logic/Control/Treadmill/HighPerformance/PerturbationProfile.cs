/*
 * Defines a profile type that passes every constructor argument except the total duration to
 * BasicProfile and keeps that duration in its own public field.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MCU_VI.Logic.Control.Treadmill.HighPerformance {
    public class PerturbationProfile : BasicProfile {
        /// <summary>
        /// Set once from totalMs, which is 0 when the caller does not supply it; nothing in this
        /// class reads or changes it afterwards.
        /// </summary>
        public int TotalMs;

        public PerturbationProfile(Dictionary<string, string> name, Dictionary<string, string> description, ObservableCollection<BasicProfileStep> steps, string creator, string creationDate, SpecialProfile specialProfile, int perturbationIndex = -1, Key? perturbationShortCut = null, bool isOriginalForwardDirection = true,
            bool isFavorite = false, int totalMs = 0) : base(name, description, steps, creator, creationDate, specialProfile, perturbationIndex, perturbationShortCut, isOriginalForwardDirection, isFavorite) {
            TotalMs = totalMs;
        }
    }
}
