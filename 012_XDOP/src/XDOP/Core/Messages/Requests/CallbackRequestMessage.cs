/*
 * Parses and builds the callback request frame, which carries a callback index, a service index
 * and indexed argument values. makeMessage gets the service index from Message.getServiceIndex and
 * runs a byte-by-byte state machine for the 'C' index and the '*I' arguments. GetBytes writes the
 * same layout back, ending in '*Z'. Parse errors raised here carry
 * ErrorCodeEnum.MessageStringError, and the argument list is stored as MyInArgs and exposed as
 * InArgs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Level1;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages.Requests
{
    internal class CallbackRequestMessage : Message
    {
        private int MyCallbackIndex;
        private int MyServiceIndex;
        /// <summary>
        /// Holds the list passed to the constructor as is; a null list is not replaced, and
        /// GetBytes iterates it.
        /// </summary>
        private List<Level1Argument> MyInArgs;

        public int CallbackIndex { get { return MyCallbackIndex; } }
        public List<Level1Argument> InArgs { get { return MyInArgs; } }
        public int ServiceIndex { get { return MyServiceIndex; } }

        /// <summary>
        /// actionIndex is stored as the callback index and outArgs as MyInArgs; both indices must
        /// be 0 or more.
        /// </summary>
        internal CallbackRequestMessage(int serviceIndex, int actionIndex, List<Level1Argument> outArgs)
        {
            if (serviceIndex < 0 || actionIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");

            MyServiceIndex = serviceIndex;
            MyInArgs = outArgs;
            MyCallbackIndex = actionIndex;
        }

        /// <summary>
        /// For '*C7s2*I1:xy*Z' the result has callback index 7, the service index reported by
        /// getServiceIndex, and one argument with index 1 and value 'xy'.
        /// </summary>
        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                int serviceIndex = -1;

                List<Level1Argument> outArgs = new List<Level1Argument>();

                Message.getServiceIndex(message, ref serviceIndex);


                StringBuilder sbArgIndex = new StringBuilder();
                int argIndex = 0;
                List<byte> argArray = new List<byte>();

                StringBuilder sbCallbackIndex = new StringBuilder();

                // 0 waits for an opening '*' not followed by 'X', 1 needs 'C', 2 reads the index,
                // 4 steps over the service part, 6 follows each '*', 7 reads an argument index and
                // 8 its bytes.
                int state = 0;
                for (int i = 0; i < message.Length; i++)
                {
                    byte c = message[i];
                    switch (state)
                    {
                        case 0: //START

                            if (c == (int)'*' && message.Length > i + 1 && message[i + 1] != (int)'X')
                                state = 1;

                            break;
                        case 1: // *
                            if (c == (int)'C')
                            {
                                state = 2;
                            }
                            else
                            {
                                throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));

                            }
                            break;
                        case 2: // C

                            // 'A'-'F' are accepted here, but the text is read later by int.Parse
                            // as a decimal number; a failed parse becomes MessageStringError in
                            // the catch.
                            if (c >= 0x30 && c <= 0x39 || c >= 0x41 && c <= 0x46)
                            {
                                sbCallbackIndex.Append((char)c);
                            }
                            else
                            {
                                // An empty callback index, as in '*Cs2*Z', throws at the first
                                // byte that is not an index character.
                                if (sbCallbackIndex.Length < 1)
                                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));

                                if (c == (int)'s')
                                {
                                    state = 4;
                                }
                                else if (c == (int)'*') // end
                                {
                                    state = 6;
                                }
                                else
                                {
                                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                                }
                            }
                            break;
                        case 4:

                            // The service index characters and 'd' are skipped because
                            // getServiceIndex already supplied the value; only '*' moves on to the
                            // tail.
                            if (c >= 0x30 && c <= 0x39 || c >= 0x41 && c <= 0x46)
                            { }
                            else if (c == (int)'*') // end
                            {
                                state = 6;
                            }
                            else if (c == (int)'d')
                            { }
                            else
                            {
                                throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                            }
                            break;
                        case 6:

                            // 'Z' ends the frame and 'I' opens an argument; another upper-case
                            // letter ends parsing early, keeping the arguments already read, and
                            // anything else throws.
                            if (c == (int)'Z') // end
                                return new CallbackRequestMessage(serviceIndex, int.Parse(sbCallbackIndex.ToString()), outArgs);
                            else if (c == (int)'I')
                            {
                                state = 7;
                            }
                            else if (char.IsUpper((char)c))
                            {
                                return new CallbackRequestMessage(serviceIndex, int.Parse(sbCallbackIndex.ToString()), outArgs);
                            }
                            else
                                throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                            break;
                        case 7: // In Index
                            if (c >= 0x30 && c <= 0x39)
                            {
                                sbArgIndex.Append((char)c);
                            }
                            else if (c == (int)':')
                            {
                                state = 8;
                            }
                            else
                            {
                                throw new XDOPException(ErrorCodeEnum.MessageStringError);
                            }
                            break;
                        case 8:

                            // An argument ends at a '*' whose next byte is neither 'X' nor 'T';
                            // the pairs '*X' and '*T' stay inside the value, and the index buffer
                            // and byte list are reset before the next argument.
                            if (c == (int)'*' && message.Length > i + 1 && message[i + 1] != (int)'X' && message[i + 1] != (int)'T')
                            {
                                argIndex = int.Parse(sbArgIndex.ToString());
                                outArgs.Add(new Level1Argument(argIndex, new XDOPValue(argArray.ToArray())));
                                sbArgIndex.Remove(0, sbArgIndex.Length);
                                argArray.Clear();
                                state = 6;
                            }
                            else
                                argArray.Add(c);

                            break;
                        default:
                            throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                    }
                }
                // Running out of bytes still yields a message, but any argument left unfinished in
                // state 8 is dropped.
                return new CallbackRequestMessage(serviceIndex, int.Parse(sbCallbackIndex.ToString()), outArgs);
            }
            catch (System.Exception ex)
            {
                // XDOPException is rethrown; other exceptions are rewrapped with
                // MessageStringError and their own message text.
                if (ex is XDOPException)
                    throw;
                else
                    throw new XDOPException(ErrorCodeEnum.MessageStringError, ex.Message);
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            // Each argument is written as "*I<index>:" followed by its raw bytes (73 is 'I'), the
            // form makeMessage reads.
            List<byte> ret = new List<byte>() { 42 };
            // Callback 7, service 2 and one argument 1 with value 'xy' give '*C7s2*I1:xy*Z', with
            // indices in decimal.
            ret.AddRange(System.Text.Encoding.UTF8.GetBytes("C" + CallbackIndex + "s" + MyServiceIndex));
            foreach (Level1Argument arg in MyInArgs)
            {
                ret.Add(42);
                ret.Add(73);
                ret.AddRange(Encoding.UTF8.GetBytes(arg.Index + ":"));
                ret.AddRange(arg.Value.RawValue);
            }
            ret.Add(42);
            ret.Add(90);

            return ret.ToArray();
            //Request is "*C#s#*I#:...*Z"
        }
    }
}
