namespace MCU_VI.Logic.Service.Hydraulic
{
    using System;

    using MCU_VI.Logic.Control;

    // Neue Schnittstelle zw. IHydraulicCommunication und GH26XOnline für Heben stoppen f. Kartusche.
    interface IHydraulicCommunication
    {
        event EventHandler<HydraulicCommunication.HydraulicEventArgs> HydraulicValuesChanged;

        /// <summary>
        /// Settable from outside rather than only reported, so callers can switch active
        /// positioning directly.
        /// </summary>
        bool HydraulicIsActivePositioning { get; set; }

        /// <summary>
        /// Nullable, so besides true and false there is a third state that callers must handle.
        /// </summary>
        bool? FeedBackLine { get; set; }

        // Close connection
        void Close();

        // new liest alle Daten vom Hydraulikserver ein
        bool GetData(out ElevatorStateEnum elevatorState, out double actualElevation, out double targetElevation, out double elevationSpeed, out int countErrorsActive, byte[] existingdata = null);

        // Versucht Höhenwert zu halten
        // Return targetElevation or 1000
        double HoldGrade();

        // opend connection
        bool Open(string ip);

        // Setzt die neue Beschleunigung
        void SetAccerlation(int newacceleration);

        // Setzt den neuen Höhenwert und die Beschleunigung (rise)
        void SetGrade(double newGrade, double newacceleration);

        // Signalisiert dem Hydraulik Server, daß noch Betrieb ist
        void SetKeepAlive();

        // writes the passed option to opt file
        void WriteOption(HydraulicOption o);
    }
}
