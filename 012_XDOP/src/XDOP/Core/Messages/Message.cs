/*
 * Serves as the shared base for protocol messages: each subclass produces its bytes through
 * GetBytes, and the static helpers read the framing common to all. A frame starts at a '*'
 * followed by a main character and ends with "*Z"; parts starting with "*X" are passed over when
 * looking for the main character. AddChecksum inserts a "*Y0:hh" part before "*Z" when sending.
 * CheckChecksum uses the same byte sum modulo 256 to verify that part on receipt and can strip it.
 * getMainChar, getMainIndex and getServiceIndex each scan from the front and throw XDOPException
 * when the layout does not fit.
 */
using System;
using System.Text;

using XDOP.Core.Messages;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages
{
    public abstract class Message : IMessage
    {
        internal static byte[] MessageEnd = {42, 90};

        public int CountTrySendAndReceive
        {
            get { return countTrySendAndReceive; }
            set { countTrySendAndReceive = value; }
        }

        int countTrySendAndReceive = 0;

        /// <summary>
        /// returns the message as byte array
        /// </summary>
        /// <param name="sendDefaultIndices">for debug purposes</param>
        /// <returns>byte array of the request or response</returns>
        public abstract byte[] GetBytes(bool sendDefaultIndices);

        /// <summary>
        /// Sums every byte from the first '*' whose next byte is not 'X' up to, but not including,
        /// the first "*Z". The sum is taken modulo 256, and "*Y0:" plus two upper-case hex digits
        /// is written in front of "*Z". Example: "*S1*Z" sums to 42+83+49 = 174 = 0xAE and becomes
        /// "*S1*Y0:AE*Z". Returns false and leaves the array untouched when there is no "*Z".
        /// </summary>
        public static bool AddChecksum(ref byte[] message)
        {
            int lastPos = -1;
            int checksum = 0;

            for (int i = 0; i < message.Length - 1; i++)
            {
                if (message[i] == '*' && message[i + 1] != 'X')
                    lastPos = i;

                // The '*' of "*Z" sets lastPos just above, so this test always passes once "*Z" is
                // reached. The check runs before the current byte is added, which keeps '*' and
                // 'Z' out of the sum.
                if (lastPos != -1 && message[i] == '*' && message[i + 1] == 'Z')
                {
                    checksum %= 256;

                    // The array grows by six bytes because the two bytes "*Z" are rewritten in
                    // place as the eight bytes "*Y0:hh*Z". Bytes after the original "*Z" are not
                    // copied.
                    byte[] newArray = new byte[message.Length + 6];
                    Array.Copy(message, 0, newArray, 0, i + 1);
                    newArray[i] = (byte)'*';
                    newArray[i+1] = (byte)'Y';
                    newArray[i+2] = (byte)'0';
                    newArray[i+3] = (byte)':';
                    newArray[i+4] = (byte)checksum.ToString("X2")[0];
                    newArray[i+5] = (byte)checksum.ToString("X2")[1];
                    newArray[i+6] = (byte)'*';
                    newArray[i+7] = (byte)'Z';
                    message = newArray;
                    return true;
                }

                if (lastPos != -1)
                    checksum += message[i];
            }
            return false;
        }

        /// <summary>
        /// Verifies a "*Y0:hh" part. The sum starts at the first '*' followed by a known upper-case
        /// letter other than 'X', as in AddChecksum, and covers all bytes up to the "*Y0:".
        /// Example: "*A1*Y0:9C*Z" checks against 0x9C. With removeChecksum set, the six bytes
        /// "*Y0:hh" are cut out.
        /// </summary>
        public static bool CheckChecksum(ref byte[] bmessage, ref string errorCode, bool removeChecksum,int transportID)
        {
            int checkSum = 0;
            bool lastCharAsterisk = false;

            int mainCharPos = -1;
            bool YPos = false;
            bool DPos = false;
            bool DataPos = false;
            byte firstByteHex = 0;
            byte secondByteHex = 0;

            int positionOfYInChecksumCmd = -1;

            for (int i = 0; i < bmessage.Length; i++)
            {
                // The '*' before the main character was not summed on its own pass, because
                // mainCharPos was still -1, so it is added here. The main character itself is
                // added further down in the same pass.
                if (lastCharAsterisk
                    && mainCharPos == -1
                    && bmessage[i] != 'X'
                    && Enum.IsDefined(typeof(KnownUpperChars), (int) bmessage[i]))
                {
                    mainCharPos = i;
                    checkSum += '*';
                }

                if (DataPos)
                {
                    firstByteHex = bmessage[i];
                    secondByteHex = bmessage[i + 1];
                    int receivedchecksum = Int32.Parse(((char) firstByteHex).ToString() + ((char) secondByteHex).ToString(),
                                                        System.Globalization.NumberStyles.HexNumber);
                
                    // The '*' in front of "Y0:" was summed before the 'Y' was recognised, so it is
                    // taken back out. The state flags keep 'Y', '0' and ':' out of the sum on
                    // their own passes.
                    checkSum -= '*';    //begin or *Y:...
                    checkSum %= 256;

                    if (receivedchecksum != checkSum)
                    {
                        errorCode = "Checksum is invalid, expected: " + checkSum.ToString("X2") + ", but was: " + receivedchecksum.ToString("X2");
                        return false;
                    }

                    if (removeChecksum)
                    {
                        byte[] newarray = new byte[bmessage.Length - 6];
                        // Keeps everything up to the byte before "*Y", then appends the two bytes
                        // that follow the hex digits. In a frame ending "*Y0:hh*Z", those two
                        // bytes are the closing "*Z".
                        Array.Copy(bmessage, 0, newarray, 0, positionOfYInChecksumCmd + 1); // +1 length!
                        Array.Copy(bmessage, positionOfYInChecksumCmd + 7, newarray, positionOfYInChecksumCmd + 1, 2);
                        bmessage = newarray;
                        return true;
                    }
                }

                if (DPos)
                {
                    if (bmessage[i] != (byte)':')
                    {
                        errorCode = "invalid checksum implementation.";
                        return false;
                    }
                    DPos = false;
                    DataPos = true;
                }

                if (YPos)
                {
                    if (bmessage[i] != (byte)'0')
                    {
                        errorCode = "invalid checksum implementation.";
                        return false;
                    }
                    YPos = false;
                    DPos = true;
                }

                if (mainCharPos != -1 && lastCharAsterisk && bmessage[i] == 'Y')
                {
                    // Points two bytes before the 'Y', at the last byte ahead of the "*Y" part.
                    // The cut above uses it as an inclusive end.
                    positionOfYInChecksumCmd = i - 2;
                    YPos = true;
                }
               
                if (mainCharPos != -1 && !DPos && !DataPos && !YPos)
                    checkSum += bmessage[i];
                

                if (bmessage[i] == '*') lastCharAsterisk = true;
                else lastCharAsterisk = false;
            }

			// Reached when the loop finishes without returning. Because && binds tighter than ||,
			// the test is: (a real transport id and that transport requires a checksum) or a
			// checksum is forced for all. A transportID of -1 leaves only the global flag. Even
			// when a checksum is required, the incoming-optional setting still accepts the
			// message.
			if (transportID != -1 && Core.GetInstance.IsCheckSumMandatroy(transportID)
                || Core.GetInstance.ChecksumIsMandatoryForceAll)
            {
                if (!Core.GetInstance.ChecksumIncomingMessagesIsOptional)
                {
                    errorCode = "no valid checksum found.";
                    return false;
                }
                else
				{
	                return true;
				}
            }
            else { return true; }
        }

        #region static methods
        /// <summary>
        /// Walks the frame as a small state machine. It skips to the first '*' not followed by 'X',
        /// requires one of S, D, C, U, E, A or Q, skips the main index, and then reads digits after
        /// an 's'. "*S5s12*Z" gives 12; "*S5*Z" has no 's' part and gives 0. A frame that ends
        /// inside any step, such as "*S5s12" with nothing after the digits, leaves the loop and
        /// throws.
        /// </summary>
        public static void getServiceIndex(byte[] message, ref Int32 serviceIndex)
        {
            if (message == null)
                throw new XDOPException(ErrorCodeEnum.MessageStringError,
                                        "Message must be present getting service and device index");

            if (message.Length == 0)
                throw new XDOPException(ErrorCodeEnum.MessageStringError,
                                        "Message must be present getting service and device index");

            int phase = 0;
            StringBuilder temp = new StringBuilder();
            for (int i = 0; i < message.Length; i++)
            {
                char charact = (char) message[i];

                switch (phase)
                {
                    case 0:

						// ignore the *is_b64_encoded_offline, feel free to provide any structure with a *X inside.
						if (charact == '*' && (message.Length > i+1 ? message[i + 1] != 'X':true)) phase = 1;
                        break;

                    case 1:
                        if (!(charact == 'S' || charact == 'D' || charact == 'C' || charact == 'U' || charact == 'E' || charact == 'A' || charact == 'Q'))
                           throw new XDOPException(ErrorCodeEnum.MessageStringError,
                                                    "but was '" + message + "'");
                        phase = 2;
                        break;

                    case 2:

                        // search for a index
                        if ((charact >= '0' && charact <= '9') ||
                            (charact >= 'A' && charact <= 'F'))
                            break;

                        if (charact == 's')
                            phase = 4;
                        else
                        {
                            serviceIndex = 0;
                            return;
                        }
                        break;

                    case 4:

                        // search for a index
                        if ((charact >= '0' && charact <= '9') ||
                            (charact >= 'A' && charact <= 'F'))
                        {
                            temp.Append(charact);
                            break;
                        }

                        // The collected characters are parsed as decimal. The first character that
                        // is neither a digit nor A–F ends the index.
                        serviceIndex = Int32.Parse(temp.ToString());
                        return;

                    default:
                        throw new XDOPException(ErrorCodeEnum.MessageStringError,
                                                System.Text.Encoding.Unicode.GetString(message));
                }
            }

            // something like *ABC
            throw new XDOPException(ErrorCodeEnum.MessageStringError, System.Text.Encoding.Unicode.GetString(message));
        }

        /// <summary>
        /// Tries each '*' from the left and returns the byte after it when that byte is a
        /// KnownUpperChars value other than 'X'. For "*X1*S5*Z" the first '*' is passed over and
        /// 'S' is returned. Throws when the frame has no '*' or no '*' is followed by a qualifying
        /// letter; a '*' in the last position ends the search.
        /// </summary>
        public static char getMainChar(byte[] message)
        {
            if (message == null)
                throw new XDOPException(ErrorCodeEnum.MessageStringError, "");

            if (message.Length == 0)
                throw new XDOPException(ErrorCodeEnum.MessageStringError, "");

            int i =  Common.GetIndex(message, "*");
            if (i == -1)
                throw new XDOPException(ErrorCodeEnum.MessageStringError, "");

			// has been introduced to find the actual main char
			// can be run in a while loop to try all parts which 
			// start with *X
			while (i >= 0 && message.Length > i+1)
			{
				if (Enum.IsDefined(typeof(KnownUpperChars), (Int32) message[i + 1]) && message[i + 1] != 'X')
				{
					return (char) message[i + 1];
				}
				i = Common.GetIndex(message, "*", i+1);
			}
			throw new XDOPException(ErrorCodeEnum.MessageStringError, "");
        }

        /// <summary>
        /// Uses the same scan as getServiceIndex, but also accepts 'P' as the main character, and
        /// returns the index written right after it: "*S5s12*Z" gives 5. With no digits after the
        /// main character, Int32.Parse gets an empty string and throws FormatException. Running out
        /// of bytes while reading the index throws XDOPException.
        /// </summary>
        public static Int32 getMainIndex(byte[] message)
        {
            if (message == null)
                throw new XDOPException(ErrorCodeEnum.MessageStringError, "");

            if (message.Length == 0)
                throw new XDOPException(ErrorCodeEnum.MessageStringError, "");

            int phase = 0;
            StringBuilder temp = new StringBuilder();

            for (int i = 0; i < message.Length; i++)
            {
                char charact = (char) message[i];

                switch (phase)
                {
                    case 0:
						// ignore the *is_b64_encoded_offline, feel free to provide any structure with a *X inside.
						if (charact == '*' && (message.Length > i + 1 ? message[i + 1] != 'X' : true)) phase = 1;
                        break;

                    case 1:
                        if (!(charact == 'S' || charact == 'P' || charact == 'D' || charact == 'C' || charact == 'U' || charact == 'E' || charact == 'A' || charact == 'Q'))
                            throw new XDOPException(ErrorCodeEnum.MessageStringError,
                                                    "but was '" + message + "'");
                        phase = 2;
                        break;

                    case 2:

                        // search for a index
                        if ((charact >= '0' && charact <= '9') ||
                            (charact >= 'A' && charact <= 'F'))
                        {
                            temp.Append(charact);
                            break;
                        }

                        return Int32.Parse(temp.ToString());

                    default:
                        throw new XDOPException(ErrorCodeEnum.MessageStringError,
                                                System.Text.Encoding.UTF8.GetString(message));
                }
            }
            throw new XDOPException(ErrorCodeEnum.MessageStringError, System.Text.Encoding.UTF8.GetString(message));
        }

        #endregion
    }
}
