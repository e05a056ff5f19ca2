/*
 * Parses and builds the action request frame, which names an action index, a service index and a
 * list of indexed input arguments. makeMessage reads the service index through
 * Message.getServiceIndex and walks the bytes with a small state machine for the action index and
 * the arguments. GetBytes writes the same fields back as '*A', 's', one '*I<index>:' block per
 * argument and a closing '*Z'. The argument list given to the constructor is handed out unchanged
 * through InArgs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XDOP.Level1;
using XDOP.Level2;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages.Requests
{
    public class ActionRequestMessage : Message
    {
        private int MyServiceIndex;
        /// <summary>
        /// Never null after construction: a null list passed in is replaced by an empty one;
        /// otherwise the caller's list object is kept and shared.
        /// </summary>
        private List<Level1Argument> MyInArgs;
        private int MyActionIndex;

        public int ActionIndex { get { return MyActionIndex; } }
        public List<Level1Argument> InArgs { get { return MyInArgs; } }
        public int ServiceIndex { get { return MyServiceIndex; } }

        internal ActionRequestMessage(int serviceIndex, int actionIndex, List<Level1.Level1Argument> inArgs)
        {
            if (serviceIndex < 0 || actionIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");

            if (inArgs == null)
                MyInArgs = new List<Level1Argument>();
            else
                MyInArgs = inArgs;


            MyServiceIndex = serviceIndex;
            MyActionIndex = actionIndex;
        }

        /// <summary>
        /// Returns an ActionRequestMessage or throws XDOPException. For '*A3s1*I0:ab*Z' the result
        /// has action 3, the service index that getServiceIndex reports, and one argument with
        /// index 0 and value bytes 'ab'.
        /// </summary>
        public static IMessage makeMessage(byte[] message)
        {
            try
            {


                int serviceIndex = -1;

                List<Level1Argument> argList = new List<Level1Argument>();

                Message.getServiceIndex(message, ref serviceIndex);

                StringBuilder sbArgIndex = new StringBuilder();
                int argIndex = 0;
                List<byte> argArray = new List<byte>();

                StringBuilder SbActIndex = new StringBuilder();


                // States: 0 looks for the opening '*', 1 expects 'A', 2 collects the action index,
                // 4 skips the service part, 6 follows each '*', 7 collects an argument index and 8
                // collects argument bytes; no state 3 or 5 is used.
                int state = 0;
                for (int i = 0; i < message.Length; i++)
                {
                    byte c = message[i];

                    switch (state)
                    {
                        case 0: // START

                            // A '*' followed by 'X' does not open the frame, and a '*' in the last
                            // byte cannot, since the length check fails.
                            if (c == (int)'*' && message.Length > i + 1 && message[i + 1] != (int)'X')
                                state = 1;

                            break;
                        case 1: // *

                            if (c == (int)'A') // Action index
                            {
                                state = 2;
                            }
                            else
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }
                            break;
                        case 2: // A

                            // Collects '0'-'9' and 'A'-'F'; the text is later read by int.Parse as
                            // a decimal number, and a failing parse becomes an XDOPException in
                            // the catch below.
                            if (c >= 0x30 && c <= 0x39 || c >= 0x41 && c <= 0x46)
                            {
                                SbActIndex.Append((char)c);
                            }
                            else
                            {
                                if (SbActIndex.Length < 1)
                                    throw new XDOPException(Encoding.UTF8.GetString(message));

                                if (c == (int)'s') // Action service index
                                {
                                    state = 4;
                                }
                                else if (c == (int)'*') // end
                                {
                                    state = 6; // End; no In Args is declard as * Z
                                }
                                else
                                {
                                    throw new XDOPException(Encoding.UTF8.GetString(message));
                                }
                            }
                            break;
                        case 4: // s, END of Action Index

                            if (c >= 0x30 && c <= 0x39 || c >= 0x41 && c <= 0x46 || c == (int)'d')
                            { }
                            else if (c == (int)'*') // end
                            {
                                state = 6;
                            }
                            else
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }
                            break;
                        case 6: // Tail begin

                            // After a '*': 'Z' ends the frame, 'I' starts an argument, and any
                            // other upper-case letter also ends parsing, keeping only the
                            // arguments read so far; other bytes throw.
                            if (c == (int)'Z') // end
                                return new ActionRequestMessage(serviceIndex, int.Parse(SbActIndex.ToString()), argList);
                            else if (c == (int)'I') // begin In Arg
                            {
                                state = 7;
                            }
                            else if (char.IsUpper((char)c)) // another section begins, no further in args
                            {
                                return new ActionRequestMessage(serviceIndex, int.Parse(SbActIndex.ToString()), argList);
                            }
                            else
                                throw new XDOPException(Encoding.UTF8.GetString(message));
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

                            // A '*' ends the argument only when the next byte is neither 'X' nor
                            // 'T'; those pairs stay in the value, so '*I2:a*Xb*Z' yields the value
                            // 'a*Xb'.
                            if (c == (int)'*' && message.Length > i + 1 && message[i + 1] != (int)'X' && message[i + 1] != (int)'T') // End or Escape 
                            {
                                argIndex = int.Parse(sbArgIndex.ToString());
                                argList.Add(new Level1Argument(argIndex, new XDOPValue(argArray.ToArray())));
                                sbArgIndex.Remove(0, sbArgIndex.Length);
                                argArray.Clear();
                                state = 6;
                            }
                            else
                                argArray.Add(c);

                            break;
                        default:
                            throw new XDOPException(Encoding.UTF8.GetString(message));
                    }
                }
                // Reached when the bytes run out first; an argument still in state 8 is not added,
                // and an empty action index makes int.Parse throw.
                return new ActionRequestMessage(serviceIndex, int.Parse(SbActIndex.ToString()), argList);
            }
            catch(System.Exception ex)
            {
                if (ex is XDOPException)
                    throw;
                else
                    throw new XDOPException(ex.Message);
            }
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            // 42, 73 and 90 are '*', 'I' and 'Z'; action 3, service 1 and argument 0 with value
            // 'ab' give '*A3s1*I0:ab*Z'.
            List<byte> ret = new List<byte>() { 42 };
            ret.AddRange(System.Text.Encoding.UTF8.GetBytes("A" + ActionIndex));
            ret.AddRange(System.Text.Encoding.UTF8.GetBytes("s" + MyServiceIndex));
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
            //Request is "*A#s#*I#:...*Z"
        }
    }
}
