using System;


namespace PLCcom.ExternalLogging
{
    /// <summary>
    /// Diese Klasse stellt einen Datenpunkt bzw. Wertepaar zur Verfügung. Ein Value besteht dabei aus einem Zeitstempel, dem Sender, dem Variablennamen, dem Wert, dem Datentyp und der Qualität. Diese Klasse ist unveränderlich. 
    /// </summary>
    public class Value
    {

        private DateTime timeStamp;
        private string value;
        private string varName;
        private string dataType;
        private string sender;
        private string quality;
        /// <summary>
        /// The only field that can change after construction. All others are set once in the
        /// constructor.
        /// </summary>
        private bool flagged = false;

        /// <summary>
        /// Prevents creating a Value without its fields.
        /// </summary>
        private Value()
        {
        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="TimeStamp">Zeistempel des Wertes</param>
        /// <param name="Sender">Sender des Wertes</param>
        /// <param name="VarName">Variablenname</param>
        /// <param name="Value">Wert der Variable</param>
        /// <param name="DataType">Datentyp</param>
        /// <param name="Quality">Qualität</param>
        public Value(DateTime TimeStamp, string Sender, string VarName, string Value, string DataType, string Quality)
        {
            timeStamp = TimeStamp;
            sender = Sender;
            // The variable name is the key in LoggingConnector.latestValues, so it must not be
            // null there. A later Value with the same name replaces an earlier one.
            varName = VarName;
            value = Value;
            dataType = DataType;
            quality = Quality;
        }
        /// <summary>
        /// Diese Methode gibt die Wertedaten als string zurück
        /// </summary>
        public override string ToString()
        {
            // Quality and the flag are not part of this text.
            return timeStamp + "  " + sender + "  " + varName + "  " + value + "  " + dataType;
        }
        /// <summary>
        /// Diese Methode liefert die TimeStamp zurück
        /// </summary>
        public DateTime getTimeStamp()
        {
            return timeStamp;
        }
        /// <summary>
        /// Diese Methode liefert den Sender des Wertes
        /// </summary>
        public string getSender()
        {
            return sender;
        }
        /// <summary>
        /// Diese Methode liefert den Variablennamen
        /// </summary>
        public string getVarName()
        {
            return varName;
        }
        /// <summary>
        /// Diese Methode liefert den Wert
        /// </summary>
        public string getValue()
        {
            return value;
        }
        /// <summary>
        /// Diese Methode liest den Datentype
        /// </summary>
        public string getDataType()
        {
            return dataType;
        }
        /// <summary>
        /// Diese Methode liefert die Quality
        /// </summary>
        public string getQuality()
        {
            return quality;
        }

        internal bool GetFlagged()
        {
            return flagged;
        }

        internal void SetFlagged(bool e)
        {
            flagged = e;
        }
    }
}
