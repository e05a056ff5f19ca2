/*
 * Announces an upcoming profile step, together with a seconds count and the index of the step.
 */
using System;

namespace MCU_VI.Logic.Control
{
    public class ProfileStepWillChangedEventArgs : EventArgs
    {
        public BasicProfileStep NewStep;

        public int Seconds;

        public int StepIndex;

        /// <summary>
        /// The arguments map one to one onto the fields.
        /// </summary>
        public ProfileStepWillChangedEventArgs(BasicProfileStep newStep, int seconds, int stepIndex)
        {
            NewStep = newStep;
            Seconds = seconds;
            StepIndex = stepIndex;
        }
    }
}
