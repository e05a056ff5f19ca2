/*
 * Holds one logged reading of a variable: time stamp, sender, variable name, value text, data type
 * and quality, all set once by the public constructor and read back through getter methods. A
 * separate internal mark flag is written by SetMarked and read by IsMarked; no constructor sets
 * it, so it starts false.
 */
using System;

namespace PLCcom.ExternalLogging
{
    public class Value
    {
        private DateTime timeStamp;
        private string value;
        private string varName;
        private string dataType;
        private string sender;
        private string quality;
        private bool isDataPackage;
        /// <summary>
        /// Being private, this leaves code outside the class only the six-argument constructor.
        /// </summary>
        private Value()
        {
        }


        public Value(DateTime TimeStamp, string Sender, string VarName, string Value, string DataType, string Quality)
        {
            this.timeStamp = TimeStamp;
            this.sender = Sender;
            this.varName = VarName;
            this.value = Value;
            this.dataType = DataType;
            this.quality = Quality;
        }


        /// <summary>
        /// Joins the fields with "; " in the order time stamp, sender, name, value, type; quality
        /// and the mark flag are left out.
        /// </summary>
        public override string ToString()
        {
            return this.timeStamp.ToString() + "; " + this.sender + "; " + this.varName + "; " + this.value + "; " + this.dataType;
        }


        public DateTime getTimeStamp()
        {
            return timeStamp;
        }

        public string getSender()
        {
            return this.sender;
        }

        public string getVarName()
        {
            return this.varName;
        }

        public string getValue()
        {
            return this.value;
        }

        public string getDataType()
        {
            return this.dataType;
        }

        public string getQuality()
        {
            return this.quality;
        }


        internal bool IsMarked()
        {
            return this.isDataPackage;
        }

        internal void SetMarked(bool isPackage)
        {
            this.isDataPackage = isPackage;
        }
    }

}
