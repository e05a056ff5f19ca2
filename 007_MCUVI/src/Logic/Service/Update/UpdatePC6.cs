
/*
 * Declares an update class that has only an empty constructor.
 */
namespace MCU_VI.Logic.Service.Update
{
    class UpdatePC6
    {
        public UpdatePC6()
        {
        }
    }
}
