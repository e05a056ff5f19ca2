/*
 * Implements IHydraulicCommunication with no device behind it; Instance returns it when
 * HydraulicManagement.SimulationOnly is set. Open and GetData always report success. GetData
 * returns STOPPED with zero grade, target, speed and error count. HoldGrade returns 0, and every
 * write method does nothing. HydraulicValuesChanged is declared but never raised here.
 */
using System;
using MCU_VI.Logic.Control;

namespace MCU_VI.Logic.Service.Hydraulic
{
    class HydraulicSimu : IHydraulicCommunication
    {
        public event EventHandler<HydraulicCommunication.HydraulicEventArgs> HydraulicValuesChanged;

        public void Close()
        {
        }


        public bool GetData(out ElevatorStateEnum elevatorState, out double actualElevation, out double targetElevation, out double elevationSpeed, out int countErrorsActive, byte[] existingdata = null)
        {
            actualElevation = 0;
            targetElevation = 0;
            elevationSpeed = 0;
            countErrorsActive = 0;
            elevatorState = ElevatorStateEnum.STOPPED;

            return true;
        }

        public double HoldGrade()
        {
            return 0;
        }

        public bool Open(string ip)
        {
            return true;
        }

        public void SetAccerlation(int newacceleration)
        {
        }

        /// <summary>
        /// Plain stored values that nothing in this class changes. They keep the defaults, false
        /// and null, unless a caller sets them.
        /// </summary>
        public bool HydraulicIsActivePositioning
        {
            get { return MyHydraulicIsActivePositioning; }
            set { MyHydraulicIsActivePositioning = value; }
        }
        private bool MyHydraulicIsActivePositioning;

        /// <summary>
        /// null = not configured
        /// True = connected up
        /// False = Disconnected down
        /// </summary>
        public bool? FeedBackLine
        {
            get { return MyFeedBackLine; }
            set { MyFeedBackLine = value; }
        }
        private bool? MyFeedBackLine;

        public void SetGrade(double newGrade, double newacceleration)
        {
        }

        public void SetKeepAlive()
        {}

        public void WriteOption(HydraulicOption o)
        {
        }
    }
}
