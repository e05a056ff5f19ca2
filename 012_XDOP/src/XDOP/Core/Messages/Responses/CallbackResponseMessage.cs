/*
 * Parses and builds the response to a callback invocation, which carries a callback index, a
 * service index and out arguments. makeMessage scans the bytes once with a state machine. It
 * checks the header tag, reads the callback index and skips the service part, then collects
 * "*O<index>:<bytes>" arguments until 'Z' or another uppercase tag. The service index comes from
 * Message.getServiceIndex. GetBytes writes the same framing back, and makeMessage reports every
 * parse failure as an XDOPException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Responses
{
    /// <summary>
    /// Response to a callback invocation. It is parsed like ActionResponseMessage, with a 'C'
    /// header and "O" argument tags, the form GetBytes writes.
    /// </summary>
    public class CallbackResponseMessage : Message
    {
        int MyCallbackIndex;
        int MyServiceIndex;
        /// <summary>
        /// Kept as the sequence passed in, not copied; GetBytes enumerates it on each call, so it
        /// writes whatever the sequence yields at that time.
        /// </summary>
        IEnumerable<Level1Argument> MyOutArgs;

        /// <summary>
        /// Gets the callback index
        /// </summary>
        /// <value>the callback index</value>
        public int CallbackIndex
        {
            get { return MyCallbackIndex; }
        }

        /// <summary>
        /// Gets all out args of the callback invocation
        /// </summary>
        /// <value>all out args of the callback invocation</value>
        public IEnumerable<Level1Argument> OutArgs
        {
            get { return MyOutArgs; }
        }

        /// <summary>
        /// Gets the service index
        /// </summary>
        /// <value>the service index</value>
        public int ServiceIndex
        {
            get { return MyServiceIndex; }
        }

        /// <summary>
        /// Only the two indices are checked; outArgs is stored without any check.
        /// </summary>
        internal CallbackResponseMessage(int serviceIndex, int callbackIndex, IEnumerable<Level1Argument> outArgs)
        {
            if (serviceIndex < 0 || callbackIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");
            MyServiceIndex = serviceIndex;
            MyOutArgs = outArgs;
            MyCallbackIndex = callbackIndex;
        }

        /// <summary>
        /// Same state machine as ActionResponseMessage, with 'C' as the header. Its errors carry
        /// the message text but no error code, except the argument index error in state 7.
        /// </summary>
        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                // Stays -1 if getServiceIndex does not set it, and the constructor then rejects
                // the message.
                int serviceIndex = -1;
                List<Level1Argument> arglist = new List<Level1Argument>();

                Message.getServiceIndex(message, ref serviceIndex);

                #region getArgAndValue


                StringBuilder argindex = new StringBuilder();
                int index = 0;
                List<byte> arg = new List<byte>();
                // Despite its name, this buffer collects the callback index digits.
                StringBuilder actionindex = new StringBuilder();
                // States used are 0 header search, 1 tag check, 2 index digits, 4 service part, 6
                // tag after '*', 7 argument index and 8 argument bytes; 3 and 5 are never set.
                int state = 0;
                for (int i = 0; i < message.Length; i++)
                {
                    byte b = message[i];
                    switch (state)
                    {
                        case 0:
                            // Any '*' followed by 'X' is passed over; the first other '*', or a
                            // '*' as the last byte, marks the header.
                            if (b == '*' && (message.Length <= i + 1 || message[i + 1] != 'X')) state = 1;
                            break;
                        case 1:
                            if (b != 'C')
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }
                            state = 2;
                            break;
                        case 2:
                            // Collects '0'-'9' and 'A'-'F'; when the first other byte comes, at
                            // least one digit must have been seen, or the message is rejected.
                            if ((b >= 48 && b <= 57) || (b >= 65 && b <= 70))
                            {
                                actionindex.Append((char)b);
                                continue;
                            }
                            else
                            {
                                if (actionindex.Length < 1)
                                    throw new XDOPException(Encoding.UTF8.GetString(message));
                            }
                            if (b == 's')
                            {
                                state = 4;
                                continue;
                            }
                            if (b == '*')
                            {
                                //*
                                state = 6;
                                continue;
                            }
                            throw new XDOPException(Encoding.UTF8.GetString(message));
                        case 4:
                            // The service bytes (hex digits and 'd') are only skipped here,
                            // because their value is not taken from this walk.
                            if ((b >= 48 && b <= 57) || (b >= 65 && b <= 70))
                            {
                                continue;
                            }
                            if (b == 'd')
                            {
                                continue;
                            }
                            if (b == '*')
                            {
                                //*
                                state = 6;
                            }
                            else
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }
                            break;
                        case 6:
                            // Both 'Z' and any other uppercase tag return what has been parsed so
                            // far and leave remaining bytes unread; lowercase or other bytes
                            // throw.
                            if (b == 'Z')
                            {
                                return new CallbackResponseMessage(serviceIndex, int.Parse(actionindex.ToString()), arglist);
                            }
                            if (b == 'O')
                            {
                                state = 7;
                                continue;
                            }
                            else
                            {
                                if (char.IsUpper((char)b))
                                {
                                    return new CallbackResponseMessage(serviceIndex, int.Parse(actionindex.ToString()), arglist);
                                }
                                else
                                {
                                    throw new XDOPException(Encoding.UTF8.GetString(message));
                                }
                            }
                        // Only decimal digits make up the argument index, and ':' ends it; an
                        // empty index passes this state but fails later in int.Parse.
                        case 7:
                            //Ziffern sind an index angehängt
                            if (b >= 48 && b <= 57)
                            {
                                argindex.Append((char)b);
                                continue;
                            }
                            else if (b == ':')
                            {
                                state = 8;
                                continue;
                            }
                            else
                            {
                                throw new XDOPException(ErrorCodeEnum.MessageStringError);
                            }
                        // Example: in "*C2s0*O1:x*Ty*Z" the '*' before 'T' is kept with the value,
                        // so argument 1 gets "x*Ty", and the '*' before 'Z' closes it.
                        case 8:
                            //einlesen der einzelnen Inhalte
                            if (b == '*' && (message.Length <= i + 1 || (message[i + 1] != 'X' && message[i + 1] != 'T')))
                            {
                                index = int.Parse(argindex.ToString());
                                arglist.Add(new Level1Argument(index, new XDOPValue(arg.ToArray())));
                                // Clearing both buffers keeps the bytes of one argument out of the
                                // next one.
                                argindex.Remove(0, argindex.Length);
                                arg.Clear();
                                state = 6;
                                continue;
                            }
                            else
                            {
                                arg.Add(b);
                            }

                            break;
                        default:
                            throw new XDOPException(Encoding.UTF8.GetString(message));
                    }
                }
                // Reached only when no tag ended the loop: a trailing argument without a closing
                // '*' is lost, and an empty callback index makes int.Parse fail.
                return new CallbackResponseMessage(serviceIndex, int.Parse(actionindex.ToString()), arglist);
                #endregion getArgAndValue
            }
            catch (System.Exception exception)
            {
                // Non-XDOP errors, such as a FormatException from int.Parse, are rewrapped with
                // only their text kept; XDOPExceptions pass through with their stack by throw;.
                if (!(exception is XDOPException))
                    throw new XDOPException(exception.Message);
                throw;
            }
        }

        /// <summary>
        /// Each out argument is written as "*O&lt;index&gt;:" followed by its raw bytes. For
        /// example, callback 2, service 0 with argument 0 "v" gives "*C2s0*O0:v*Z".
        /// </summary>
        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            // sendDefaultIndices is not used; raw argument bytes are written unchanged, so a value
            // containing a '*' not followed by 'X' or 'T' would be split when parsed back.
            List<byte> result = new List<byte>() { (byte)'*' };
            result.AddRange(Encoding.UTF8.GetBytes("C" + CallbackIndex + "s" + MyServiceIndex));
            foreach (Level1Argument outarg in MyOutArgs)
            {
                result.Add((byte)'*');
                result.Add((byte)'O');
                result.AddRange(Encoding.UTF8.GetBytes(outarg.Index + ":"));
                result.AddRange(outarg.Value.RawValue);
            }
            result.Add((byte)'*');
            result.Add((byte)'Z');
            return result.ToArray();
        }
    }
}
