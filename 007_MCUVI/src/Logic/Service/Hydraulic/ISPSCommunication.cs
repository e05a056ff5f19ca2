namespace MCU_VI.Logic.Service.Hydraulic
{
    /// <summary>
    /// Every call reports success as bool. WriteShort, WriteByte and WriteBit take byte addresses,
    /// so they reach only 0..255, while GetData takes an int start and count. WriteShort covers two
    /// bytes starting at startAddress. GetData passes data by ref, so the implementation may
    /// replace the caller's array.
    /// </summary>
    public interface ISPSCommunication
    {
        /// <summary>
        /// Schreibt einen Wert 2 Bytes in den Speicher der SPS an die durch startAddress
        /// angegebeneStelle.
        /// </summary>
        /// <param name="startAddress">Anfangsadresse.</param>
        /// <param name="data">Wert, welcher in den SPSSpeicher geschrieben wird.</param>
        /// <returns></returns>
        bool WriteShort(byte startAddress, short data);

        /// <summary>
        /// Schreibt einen Wert 1 Byte in den Speicher der SPS an der durch startAddress
        /// angegebenen Stelle.
        /// </summary>
        /// <param name="startAddress">Adresse im Speicher der Steuerung.</param>
        /// <param name="data">Wert, der in den Steuerungsspeicher geschrieben wird.</param>
        /// <returns></returns>
        bool WriteByte(byte startAddress, byte data);

        /// <summary>
        /// Schreibt ein einzelnes Bit (Input, Output, Flag oder Timer) in den
        /// Steuerungsspeicher ab der Adresse address an die entsprechende Bitstelle.
        /// Für andere Bereiche als Merker -> Niemals anwenden
        /// </summary>
        /// <param name="address">Adresse im Speicher der Steuerung.</param>
        /// <param name="bit">Bitstelle im Byte.</param>
        /// <param name="val">Wert 0 oder 1, der an die Bitstelle gesetzt werden soll.</param>
        /// <returns></returns>
        bool WriteBit(byte address, byte bit, bool val);

        /// <summary>
        /// Reads the data.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="count">The count.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        bool GetData(int start, int count, ref byte[] data);

        /// <summary>
        /// Opens the specified ip.
        /// </summary>
        /// <param name="ip">The ip.</param>
        bool Open(string ip);

        /// <summary>
        /// Closes the connection
        /// </summary>
        void Close();
    }
}
