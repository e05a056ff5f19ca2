/*
 * Gives access to the training-server implementation through one static property.
 */
namespace MCU_VI.Logic.Communication.Protocols.TrainingsServer
{
    public class TrainingsServerManagement
    {
        public static ITrainingsServer GetInstance
        {
            get
            {
                // Always the single shared TrainingsServerIXTEVIK instance.
                return TrainingsServerIXTEVIK.Instance;
            }
        }
    }
}
