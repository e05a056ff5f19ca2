/*
 * Carries the outcome of a PLC operation: a quality value, a success flag, a localized message,
 * the first recorded exception and a diagnostic log. Code in the same assembly fills it in, most
 * often through ApplyStatusCode. That method translates a raw numeric status into an eQuality
 * member, looks up the message text under that member's name in the class resources, sets the
 * success flag from whether the result is GOOD, and logs any change of quality. ApplyCodeText
 * feeds ApplyStatusCode from text, and ApplyQuality sets a quality directly. Callers read Quality,
 * Message and InnerException, and can read the log as entries, as one string or as a file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.ComponentModel;

namespace PLCcom
{
    /// <summary>
    /// Base result type; PLCClockTimeResult derives from it and adds its own payload while reusing
    /// this quality, message and log handling.
    /// </summary>
    public class OperationResult
    {

        /// <summary>
        /// Members are numbered in declaration order from zero, so their numeric values are not the
        /// PLC status codes; those are translated one by one in ApplyStatusCode. Each member's name
        /// is also the resource key for its message text.
        /// </summary>
        public enum eQuality
        {
            /// <summary>
            /// Default for a new result; ApplyQuality writes no log entry when asked to set this
            /// value, though it still stores it.
            /// </summary>
            undefined = 0,   //nicht definiert
            GOOD,            //OK
            BAD,             //Da ist was schief gelaufen
            BAD_WRONG_SLOT_OR_RACK,
            BAD_MULTIPLE_BITS_NOT_SUPPORTED,
            BAD_ITEM_NOT_EXISTS,
            BAD_ITEM_NOT_EXISTS200_LOGO,
            BAD_ITEM_NOT_EXISTS_IN_CURRENT_CPU,
            BAD_ADDRESS_OUT_OF_RANGE,
            BAD_NO_DATA_FROM_CPU,
            BAD_UNKNOWN_ERROR,
            BAD_EMPTY_RESULT,
            BAD_EMPTY_RESULT_SET,
            BAD_CANNOT_EVALUATE_PDU,
            BAD_WRITE_DATA_SIZE_MISMATCH,
            BAD_NO_PERIPHERAL_AT_THIS_ADDRESS,
            BAD_UNEXPECTED_FUNCTION_CODE,
            BAD_UNKNOWN_DATA_TYPE,
            BAD_SHORT_PACKET,
            BAD_TIMEOUT,
            BAD_CANNOT_CONNECT_TO_PLC,
            BAD_CANNOT_OPEN_SERIAL_PORT,
            BAD_NOBUFFER,
            BAD_INVALID_MESSAGE_LENGTH,
            BAD_FUNCTION_ALREADY_ENGAGED,
            BAD_NOT_ALLOWED_IN_CURRENT_OPERATING_STATUS,
            BAD_HARDWARE_FAULT,
            BAD_NOT_ALLOWED_TO_ACCESS_THE_OBJECT,
            BAD_NO_PERMISSION_TO_ACCESS_THE_OBJECT,
            BAD_NOT_SUPPORTED_CONTEXT,
            BAD_INVALID_ADDRESS,
            BAD_NOT_SUPPORTED_DATA_TYPE,
            BAD_DATA_TYPE_IS_NOT_CONSISTENT,
            BAD_OBJECT_DOES_NOT_EXIST,
            BAD_WRONG_MESSAGE_SIZE,
            BAD_INCORRECT_ADDRESS,
            BAD_BLOCK_NAME_SYNTAX_ERROR,
            BAD_FUNCTION_PARAMETER_SYNTAX_ERROR,
            BAD_BLOCK_TYPE_SYNTAX_ERROR,
            BAD_NO_LINKED_BLOCK_ON_THE_STORAGE_MEDIUM,
            BAD_OBJECT_ALREADY_EXISTS,
            BAD_OBJECT_ALREADY_EXIST,
            BAD_BLOCK_EXISTS_IN_EPROM,
            BAD_BLOCK_DOES_NOT_EXIST,
            BAD_ACTUAL_BLOCK_DOES_NOT_EXIST,
            BAD_NO_BLOCK_DOES_NOT_EXIST,
            BAD_BLOCK_NUMBER_IS_TOO_BIG,
            BAD_TRANSFER_IN_PROGRESS_UNFINISHED_BLOCK,
            BAD_PLC_PROTECTED,
            BAD_INCORRECT_PASSWORD_OR_CONNECTION_ALREADY_RELEASED,
            BAD_ANOTHER_SESSION_WITH_PASSWORD_IN_PROGRESS,
            BAD_NO_REQUEST_DATA_AVAILABLE,
            BAD_NO_ARRAY_DATA_AVAILABLE,
            BAD_WRONG_OBJECT_TYPE,
            BAD_OPERATION_FROM_PLC_REJECTED,
            BAD_FUNCTION_IS_NOT_SUPPORTED_FOR_SPECIFIED_PLC_TYPE,
            BAD_DEVICE_IS_NOT_CONNECTED,
            BAD_NO_INITIAL_SERIALPORT_DEFINED,
            BAD_NO_INITIAL_LOCAL_MPI_DEFINED,
            BAD_NO_INITIAL_PLC_MPI_DEFINED,
            BAD_NO_INITIAL_LOCAL_PPI_DEFINED,
            BAD_NO_INITIAL_PLC_PPI_DEFINED,
            BAD_NO_INITIAL_IP_ADDRESS_DEFINED,
            BAD_NO_INITIAL_RACK_DEFINED,
            BAD_NO_INITIAL_SLOT_DEFINED,
            BAD_WRONG_BLOCKTYPE,
            BAD_LICENSE_ERROR,
            BAD_1200_OPERATION_ERROR,
            BAD_OPERATION_NOT_ALLOWED_WITH_THE_CURRENT_LICENSE,
            BAD_RESULT_GETBLOCKLIST_DOWNLOAD_ERROR,
            BAD_AUTO_OPTIMIZATION_NOT_ALLOWED_WITH_THE_CURRENT_LICENSE,        
        }

        /// <summary>
        /// Holds the first non-null exception passed to RecordException; later ones are ignored, so
        /// it keeps the earliest cause.
        /// </summary>
        private Exception ex = null;
        /// <summary>
        /// Current quality, written by SetQuality, ApplyQuality and ApplyStatusCode.
        /// </summary>
        private eQuality qua = eQuality.undefined;
        /// <summary>
        /// Only ApplyStatusCode and SetSuccess change this. ApplyQuality and SetQuality leave it as
        /// it was, so a quality set through them does not by itself mark the result successful.
        /// </summary>
        private bool _success = false;
        /// <summary>
        /// Resolves message text by the name of an eQuality member, plus the key "unknown" that is
        /// appended for unmapped status codes.
        /// </summary>
        private ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(OperationResult));
        /// <summary>
        /// Collects entries for quality changes and recorded exceptions; being internal, other code
        /// in the assembly can add its own entries too.
        /// </summary>
        internal DiagnosticLog diagnosticLog = new DiagnosticLog();
        /// <summary>
        /// Starts empty and stays empty until a quality is applied or SetMessage is called.
        /// </summary>
        private string myMessage = string.Empty;

        public OperationResult()
        {

        }

        /// <summary>
        /// Text of the last applied quality, or whatever SetMessage stored last; the two overwrite
        /// each other.
        /// </summary>
        public string Message
        {
            get
            {
                return myMessage;
            }
        }

        internal void SetMessage(string message)
        {
            myMessage = message;
        }

        /// <summary>
        /// Reflects the last SetSuccess call, including the one ApplyStatusCode makes after every
        /// status code.
        /// </summary>
        internal bool IsSuccessful()
        {
            return this._success;
        }

        internal void SetSuccess(bool value)
        {
            this._success = value;
        }

        /// <summary>
        /// Stores the quality only: unlike ApplyQuality it neither refreshes Message nor writes a
        /// log entry.
        /// </summary>
        internal void SetQuality(eQuality quality) // internal, because it shouldnt be changed from user aplication but from other this arrembly
        {
            this.qua = quality;
        }

        public eQuality Quality
        {
            get
            {
                return this.qua;
            }
        }

        /// <summary>
        /// Null until RecordException has been given a non-null exception.
        /// </summary>
        public Exception InnerException
        {
            get
            {
                return this.ex;
            }
        }

        /// <summary>
        /// Keeps only the first non-null exception and logs its message once as an error; a null
        /// argument or any later exception leaves both state and log unchanged.
        /// </summary>
        internal void RecordException(Exception exception)
        {
            if (this.ex == null && exception != null)
            {
                this.ex = exception;
                // The source text is the runtime class name plus this method's name, for example
                // "PLCClockTimeResult/RecordException" when called on a clock time result, because
                // GetType returns the derived type.
                diagnosticLog.addEntry(new LogEntry(DateTime.Now, this.GetType().Name + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name, "an exception occured: " + this.ex.Message, eLogLevel.Error));
            }
        }

        /// <summary>
        /// Sets the quality from an eQuality value and reloads Message from the resource with that
        /// member's name, without touching the success flag. A change is logged first, as
        /// Information for GOOD and Error for anything else; setting undefined, or the value
        /// already held, writes no entry. If the lookup throws, the message for BAD is used
        /// instead.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        internal void ApplyQuality(eQuality quality)
        {
            if (this.qua != quality && !quality.Equals(eQuality.undefined))
                diagnosticLog.addEntry(new LogEntry(DateTime.Now, this.GetType().Name + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name, "new quality = " + quality.ToString(), (quality == eQuality.GOOD ? eLogLevel.Information : eLogLevel.Error)));
            this.qua = quality;
            try
            {
                this.myMessage = componentResourceManager.GetString(this.qua.ToString());
            }
            catch
            {
                this.myMessage = componentResourceManager.GetString(eQuality.BAD.ToString());
            }
        }

        /// <summary>
        /// Accepts a status code as decimal text and passes it to ApplyStatusCode. Int32.Parse with
        /// its default style takes digits with an optional sign and surrounding whitespace, so
        /// "194" becomes 0xC2 and yields BAD_WRONG_SLOT_OR_RACK, while "0xC2", "abc" or null throw
        /// inside the try and leave quality, message and success unchanged.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        internal void ApplyCodeText(string qua)
        {
            bool parseOK = false;
            Int32 iQuality = -999;
            try
            {
                iQuality = Int32.Parse(qua);
            }
            catch
            {
                parseOK = true; // if this happens, the quality return was not an int (as expected)
            }
            // The flag is set only when parsing threw, so this branch runs only for text that
            // parsed.
            if (!parseOK)
            {
                ApplyStatusCode(iQuality);
            }
        }

        /// <summary>
        /// Maps a numeric status to an eQuality member, sets Message and the success flag from it,
        /// and logs when the quality differs from the one held before the call. Each listed code is
        /// matched exactly to one member, with a few codes sharing a member; any other code becomes
        /// BAD.
        /// </summary>
        internal void ApplyStatusCode(Int32 qua)
        {
            // Saved before the switch so the finally block can compare it with the new quality,
            // even if a message lookup throws.
            eQuality tmpQua = this.qua;
            try
            {
                switch (qua)
                {
                    // Both 0x00 and 0xFF count as success; they are the only codes that map to
                    // GOOD and so the only ones that make IsSuccessful true here.
                    case 0x00:
                    case 0xFF:
                        this.qua = eQuality.GOOD;
                        break;
                    case 0xC2:
                        this.qua = eQuality.BAD_WRONG_SLOT_OR_RACK;
                        break;
                    case 0x06:
                        this.qua = eQuality.BAD_MULTIPLE_BITS_NOT_SUPPORTED;
                        break;
                    case 0x0A:
                        this.qua = eQuality.BAD_ITEM_NOT_EXISTS;
                        break;
                    case 0x03:
                        this.qua = eQuality.BAD_ITEM_NOT_EXISTS200_LOGO;
                        break;
                    // 11003 is decimal and positive, unlike the other five-digit codes in this
                    // switch, which are negative.
                    case 11003:
                        this.qua = eQuality.BAD_ITEM_NOT_EXISTS_IN_CURRENT_CPU;
                        break;
                    case 0x05:
                        this.qua = eQuality.BAD_ADDRESS_OUT_OF_RANGE;
                        break;
                    case -124:
                        this.qua = eQuality.BAD_NO_DATA_FROM_CPU;
                        break;
                    case -125:
                        this.qua = eQuality.BAD_UNKNOWN_ERROR;
                        break;
                    case -126:
                        this.qua = eQuality.BAD_EMPTY_RESULT;
                        break;
                    case -127:
                        this.qua = eQuality.BAD_EMPTY_RESULT_SET;
                        break;
                    case -123:
                        this.qua = eQuality.BAD_CANNOT_EVALUATE_PDU;
                        break;
                    case 0x07:
                        this.qua = eQuality.BAD_WRITE_DATA_SIZE_MISMATCH;
                        break;
                    case 0x01:
                        this.qua = eQuality.BAD_NO_PERIPHERAL_AT_THIS_ADDRESS;
                        break;
                    case -128:
                        this.qua = eQuality.BAD_UNEXPECTED_FUNCTION_CODE;
                        break;
                    case -129:
                        this.qua = eQuality.BAD_UNKNOWN_DATA_TYPE;
                        break;
                    case -1024:
                        this.qua = eQuality.BAD_SHORT_PACKET;
                        break;
                    case -1025:
                        this.qua = eQuality.BAD_TIMEOUT;
                        break;
                    case -11026:
                        this.qua = eQuality.BAD_CANNOT_CONNECT_TO_PLC;
                        break;
                    case -11027:
                        this.qua = eQuality.BAD_CANNOT_OPEN_SERIAL_PORT;
                        break;
                    case -130:
                        this.qua = eQuality.BAD_NOBUFFER;
                        break; //kein Buffer
                    case -132:
                        this.qua = eQuality.BAD_INVALID_MESSAGE_LENGTH;
                        break;
                    case -11028:
                        this.qua = eQuality.BAD_NO_REQUEST_DATA_AVAILABLE;
                        break;
                    case -11029:
                        this.qua = eQuality.BAD_NO_ARRAY_DATA_AVAILABLE;
                        break;
                    case -11031:
                        this.qua = eQuality.BAD_WRONG_OBJECT_TYPE;
                        break;
                    case -11032:
                        this.qua = eQuality.BAD_FUNCTION_IS_NOT_SUPPORTED_FOR_SPECIFIED_PLC_TYPE;
                        break;
                    case -11033:
                        this.qua = eQuality.BAD_DEVICE_IS_NOT_CONNECTED;
                        break;
                    case -11034:
                        this.qua = eQuality.BAD_NO_INITIAL_SERIALPORT_DEFINED;
                        break;
                    case -11035:
                        this.qua = eQuality.BAD_NO_INITIAL_LOCAL_MPI_DEFINED;
                        break;
                    case -11036:
                        this.qua = eQuality.BAD_NO_INITIAL_PLC_MPI_DEFINED;
                        break;
                    case -11037:
                        this.qua = eQuality.BAD_NO_INITIAL_LOCAL_PPI_DEFINED;
                        break;
                    case -11038:
                        this.qua = eQuality.BAD_NO_INITIAL_PLC_PPI_DEFINED;
                        break;
                    case -11039:
                        this.qua = eQuality.BAD_NO_INITIAL_IP_ADDRESS_DEFINED;
                        break;
                    case -11040:
                        this.qua = eQuality.BAD_NO_INITIAL_RACK_DEFINED;
                        break;
                    case -11041:
                        this.qua = eQuality.BAD_NO_INITIAL_SLOT_DEFINED;
                        break;
                    case -11042:
                        this.qua = eQuality.BAD_WRONG_BLOCKTYPE;
                        break;
                    case -11043:
                        this.qua = eQuality.BAD_LICENSE_ERROR;
                        break;
                    case -11047:
                        this.qua = eQuality.BAD_1200_OPERATION_ERROR;
                        break;
                    case -11048:
                        this.qua = eQuality.BAD_OPERATION_NOT_ALLOWED_WITH_THE_CURRENT_LICENSE;
                        break;
                    case -11049:
                        this.qua = eQuality.BAD_RESULT_GETBLOCKLIST_DOWNLOAD_ERROR;
                        break;
                    case -11050:
                        this.qua = eQuality.BAD_AUTO_OPTIMIZATION_NOT_ALLOWED_WITH_THE_CURRENT_LICENSE;
                        break;
                    case 0x8000:
                        this.qua = eQuality.BAD_FUNCTION_ALREADY_ENGAGED;
                        break; //0x80 00,Funktion belegt; z. B. nicht mehr genügend Kommunikationsressourcen
                    case 0x8001:
                        this.qua = eQuality.BAD_NOT_ALLOWED_IN_CURRENT_OPERATING_STATUS;
                        break; //0x80 01,nicht zugelässig im aktuellen Betriebszustand
                    case 0x8101:
                        this.qua = eQuality.BAD_HARDWARE_FAULT;
                        break; //0x81 01,Hardwarefehler
                    case 0x8103:
                        this.qua = eQuality.BAD_NOT_ALLOWED_TO_ACCESS_THE_OBJECT;
                        break; //0x81 03,Zugriff auf das Objekt nicht zugelässig
                    case 0x8301:
                        this.qua = eQuality.BAD_NO_PERMISSION_TO_ACCESS_THE_OBJECT;
                        break; //0x83 01,Zugriff auf das Objekt verweigert
                    case 0x8104:
                        this.qua = eQuality.BAD_NOT_SUPPORTED_CONTEXT;
                        break; //0x81 04,Kontext nicht unterstützt
                    case 0x8105:
                        this.qua = eQuality.BAD_INVALID_ADDRESS;
                        break; //0x81 05,ungültige Adresse
                    case 0x8106:
                        this.qua = eQuality.BAD_NOT_SUPPORTED_DATA_TYPE;
                        break; //0x81 06,Datentyp wird nicht unterstützt
                    case 0x8107:
                        this.qua = eQuality.BAD_DATA_TYPE_IS_NOT_CONSISTENT;
                        break; //0x81 07,Datentyp ist nicht konsistent
                    case 0x810A:
                        this.qua = eQuality.BAD_OBJECT_DOES_NOT_EXIST;
                        break; //0x81 0A,Objekt ist nicht vorhanden
                    case 0x8500:
                        this.qua = eQuality.BAD_WRONG_MESSAGE_SIZE;
                        break; //0x85 00,nicht zulässige Nachrichtenlänge
                    case 0x8702:
                        this.qua = eQuality.BAD_INCORRECT_ADDRESS;
                        break; //0x87 02,nicht zulässige Adresse
                    case 0xD201:
                        this.qua = eQuality.BAD_BLOCK_NAME_SYNTAX_ERROR;
                        break; //0xD2 01,Bausteinkennung: Syntaxfehler
                    case 0xD202:
                        this.qua = eQuality.BAD_FUNCTION_PARAMETER_SYNTAX_ERROR;
                        break; //0xD2 02,Funktionsparameter: Syntaxfehler
                    case 0xD203:
                        this.qua = eQuality.BAD_BLOCK_TYPE_SYNTAX_ERROR;
                        break; //0xD2 03,Bausteintyp: Syntaxfehler
                    case 0xD204:
                        this.qua = eQuality.BAD_NO_LINKED_BLOCK_ON_THE_STORAGE_MEDIUM;
                        break; //0xD2 04,Kein verlinkter Baustein auf dem Speichermedium
                    case 0xD205:
                        this.qua = eQuality.BAD_OBJECT_ALREADY_EXISTS;
                        break; //0xD2 05,Objekt ist bereits vorhanden
                    case 0xD206:
                        this.qua = eQuality.BAD_OBJECT_ALREADY_EXIST;
                        break; //0xD2 06,Objekt ist bereits vorhanden
                    case 0xD207:
                        this.qua = eQuality.BAD_BLOCK_EXISTS_IN_EPROM;
                        break; //0xD2 07,Baustein ist im EPROM bereits vorhanden
                    case 0xD209:
                        this.qua = eQuality.BAD_BLOCK_DOES_NOT_EXIST;
                        break; //0xD2 09,Baustein ist nicht vorhanden
                    case 0xD224:
                        this.qua = eQuality.BAD_ACTUAL_BLOCK_DOES_NOT_EXIST;
                        break; //0xD2 24,der aktuelle Baustein ist nicht vorhanden
                    case 0xD20E:
                        this.qua = eQuality.BAD_NO_BLOCK_DOES_NOT_EXIST;
                        break; //0xD2 0E,kein Baustein vorhanden
                    case 0xD210:
                        this.qua = eQuality.BAD_BLOCK_NUMBER_IS_TOO_BIG;
                        break; //0xD2 10,Bausteinnummer zu groß
                    case 0xD240:
                        this.qua = eQuality.BAD_TRANSFER_IN_PROGRESS_UNFINISHED_BLOCK;
                        break; //0xD2 40,Baustein noch nicht vollständig übertragen
                    // Two different codes share BAD_PLC_PROTECTED, so the quality alone does not
                    // tell which one the PLC sent.
                    case 0xD241:
                    case 0xD605:
                        this.qua = eQuality.BAD_PLC_PROTECTED;
                        break; //Operation PLC-geschützt, vorher entsperren
                    case 0xD602:
                        this.qua = eQuality.BAD_INCORRECT_PASSWORD_OR_CONNECTION_ALREADY_RELEASED;
                        break; //0xD6 02,falsches Paßwort oder Verbindung bereits freigegeben
                    case 0xD603:
                        this.qua = eQuality.BAD_ANOTHER_SESSION_WITH_PASSWORD_IN_PROGRESS;
                        break; //0xD6 03,Operation PLC-geschützt, eine Sitzung mit Paßwort ist bereits offen
                    case 0x8402:
                        this.qua = eQuality.BAD_OPERATION_FROM_PLC_REJECTED;
                        break; //0x84 02,Operation von der PLC abgelehnt
                    // Unmapped codes, for example 42, end up as BAD; the number itself then
                    // survives only inside Message.
                    default:
                        this.qua = eQuality.BAD;
                        break;
                }
                // For BAD the message is the BAD text, the raw code and the "unknown" text: code
                // 42 gives the BAD text followed directly by "42", a space, and the unknown text.
                // If a lookup throws, that same BAD form is used whatever the quality, so the raw
                // code still reaches the caller.
                try
                {
                    if (this.qua == eQuality.BAD)
                        this.myMessage = componentResourceManager.GetString(this.qua.ToString()) + qua.ToString() + " " + componentResourceManager.GetString("unknown");
                    else
                        this.myMessage = componentResourceManager.GetString(this.qua.ToString());
                }
                catch
                {
                    this.myMessage = componentResourceManager.GetString(eQuality.BAD.ToString()) + qua.ToString() + " " + componentResourceManager.GetString("unknown");
                }
                // Success is derived from the final quality, so a later status code can turn a
                // successful result into a failed one and back again.
                this.SetSuccess(this.Quality.Equals(eQuality.GOOD));
            }
            finally
            {
                // Runs even if a message lookup throws. The entry source here is only the class
                // name, unlike ApplyQuality and RecordException, and an unchanged quality adds no
                // entry.
                if (!this.qua.Equals(tmpQua))
                    diagnosticLog.addEntry(new LogEntry(DateTime.Now, this.GetType().Name, "new quality = " + this.Quality.ToString(), (this.Quality == eQuality.GOOD ? eLogLevel.Information : eLogLevel.Error)));
            }
        }

        /// <summary>
        /// Returns whatever DiagnosticLog.getEntries gives, in its order.
        /// </summary>
        public List<LogEntry> GetDiagnosticLog()
        {
            return this.diagnosticLog.getEntries();
        }

        /// <summary>
        /// Writes every log entry as one line to the given path, creating the file or overwriting
        /// an existing one.
        /// </summary>
        public void GetDiagnosticLog(string FileNameWithPath)
        {
            StringBuilder sb;
            FileStream file = File.Create(FileNameWithPath);
            BinaryWriter writer = new BinaryWriter(file);
            sb = new StringBuilder();
            // The text is built in full before writing; NUL characters and any "\r\r\n" sequences
            // are then removed, and the rest is encoded as ASCII, where characters outside ASCII
            // become question marks. BinaryWriter writes the raw bytes with no length prefix.
            foreach (LogEntry entry in this.diagnosticLog.getEntries())
            {

                sb.Append(entry.ToString());
                sb.Append(Environment.NewLine);
            }
            //Write and close
            writer.Write(System.Text.Encoding.ASCII.GetBytes(sb.ToString().Replace("\0", string.Empty).Replace("\r\r\n", string.Empty)));
            writer.Close();
            file.Close();
        }

        /// <summary>
        /// Builds the same lines as the file export, each entry followed by Environment.NewLine
        /// including the last, but without the NUL and "\r\r\n" removal or the ASCII encoding.
        /// </summary>
        public string GetDiagnosticLogString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (LogEntry entry in this.diagnosticLog.getEntries())
            {

                sb.Append(entry.ToString());
                sb.Append(Environment.NewLine);
            }
            return sb.ToString();
        }
    }
}
