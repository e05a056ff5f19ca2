/*
 * Stores a perturbation profile string under a byte index, then starts a profile by a short index.
 */
using XDOP.schemas_galdevia_org.service;

namespace MCU_VI.Logic.Control.MSR.Remote
{
    public interface IMSRPerturbation
    {
        void PerturbationService_SetProfile(byte ProfileIndex, string Profile);

        void PerturbationService_StartProfile(short ProfileIndex);
    }
}
