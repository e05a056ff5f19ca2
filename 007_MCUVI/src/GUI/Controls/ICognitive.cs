/*
 * Contract with a single start and stop pair for a switchable control.
 */
namespace MCU_VI.GUI.Controls
{
    interface ICognitive
    {
        void Start();
        void Stop();
    }
}
