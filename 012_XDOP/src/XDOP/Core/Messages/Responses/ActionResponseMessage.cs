/*
 * Parses and builds the response to an action invocation, which holds an action index, a service
 * index and a list of out arguments. makeMessage walks the input bytes once with a small state
 * machine. It finds the header '*', checks the 'A' tag, collects the action index and skips the
 * service part. It then reads each "*O<index>:<bytes>" argument until 'Z' or another uppercase
 * tag. The service index does not come from that walk but from Message.getServiceIndex, and
 * GetBytes writes the same layout back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages.Responses
{
    public class ActionResponseMessage : Message
    {
        int MyActionIndex;
        int MyServiceIndex;
        List<Level1Argument> MyOutArgs;

        /// <summary>
        /// Gets the action index
        /// </summary>
        /// <value>the action index</value>
        public int ActionIndex
        {
            get { return MyActionIndex; }
        }

        /// <summary>
        /// Gets all out args of the action invocation
        /// </summary>
        /// <value>all out args of the action invocation</value>
        public List<Level1Argument> OutArgs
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

        internal ActionResponseMessage(int serviceIndex, int actionIndex, List<Level1Argument> outArgs)
        {
            if (serviceIndex < 0 || actionIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");
            MyServiceIndex = serviceIndex;
            // The list is stored as given and not copied, so later changes the caller makes to it
            // show up in OutArgs and in GetBytes.
            MyOutArgs = outArgs;
            MyActionIndex = actionIndex;
        }

        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                // Starts at -1, so if getServiceIndex leaves it unset, the constructor's negative
                // check rejects the message.
                int serviceIndex = -1;
                List<Level1Argument> arglist = new List<Level1Argument>();
                Message.getServiceIndex(message, ref serviceIndex);
                StringBuilder argindex = new StringBuilder();
                int index = 0;
                List<byte> arg = new List<byte>();
                StringBuilder actionindex = new StringBuilder();
                // State 0 seeks the header, 1 checks 'A', 2 reads the action index, 4 skips the
                // service part, 6 reads the tag after a '*', 7 reads an argument index and 8
                // collects argument bytes; states 3 and 5 are never set.
                int state = 0;
                for (int i = 0; i < message.Length; i++)
                {
                    byte b = message[i];
                    switch (state)
                    {
                        case 0:
                            // A '*' directly followed by 'X' is passed over, so the header is the
                            // first '*' not followed by 'X'; a '*' as the very last byte also
                            // counts.
                            if (b == '*' && (message.Length <= i + 1 || message[i + 1] != 'X')) state = 1;
                            break;
                        case 1:
                            if (b != 'A')
                            {
                                throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                            }
                            state = 2;
                            break;
                        case 2:
                            // Collects '0'-'9' and 'A'-'F' for the action index; when the first
                            // other byte arrives, at least one of them must already have been
                            // seen.
                            if ((b >= 48 && b <= 57) || (b >= 65 && b <= 70))
                            {
                                actionindex.Append((char)b);
                                continue;
                            }
                            else
                            {
                                if (actionindex.Length < 1)
                                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                            }
                            // 's' opens the service part, while a '*' straight after the index
                            // means there is no service part.
                            if (b == 's')
                            {
                                state = 4;
                                continue;
                            }
                            if (b == '*')
                            {
                                state = 6;
                                continue;
                            }
                            throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                        case 4:
                            // Hex digits and 'd' of the service part are only checked, not stored,
                            // because the service index itself comes from getServiceIndex.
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
                                state = 6;
                            }
                            else
                            {
                                throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                            }
                            break;
                        case 6:
                            // 'Z' ends the message and 'O' starts an out argument; any other
                            // uppercase byte also returns what was parsed and leaves later bytes
                            // unread, and anything else throws.
                            if (b == 'Z')
                            {
                                return new ActionResponseMessage(serviceIndex, int.Parse(actionindex.ToString()), arglist);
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
                                    return new ActionResponseMessage(serviceIndex, int.Parse(actionindex.ToString()), arglist);
                                }
                                else
                                {
                                    throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                                }
                            }
                        case 7:
                            // The argument index accepts decimal digits only, unlike the action
                            // index, and ':' ends it.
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
                        case 8:
                            // A '*' followed by 'X' or 'T' stays part of the value; any other '*',
                            // or a '*' as the last byte, closes the argument. Example:
                            // "*A3s0*O0:ab*Z" collects 'a','b', adds argument 0 with value "ab" at
                            // the '*' before 'Z', then returns action index 3 in state 6.
                            if (b == '*' && (message.Length <= i + 1 || (message[i + 1] != 'X' && message[i + 1] != 'T')))
                            {
                                index = int.Parse(argindex.ToString());
                                arglist.Add(new Level1Argument(index, new XDOPValue(arg.ToArray())));
                                // Both buffers are cleared so that the next argument starts empty.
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
                            throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
                    }
                }
                // Reached only if no tag returned earlier: completed arguments are kept, an
                // argument still in state 8 is dropped, and an empty action index makes int.Parse
                // throw.
                return new ActionResponseMessage(serviceIndex, int.Parse(actionindex.ToString()), arglist);
            }
            catch (System.Exception exception)
            {
                // Errors other than XDOPException, such as a FormatException from int.Parse,
                // become an XDOPException with MessageStringError; XDOPExceptions are rethrown
                // unchanged by throw;.
                if (!(exception is XDOPException))
                    throw new XDOPException(ErrorCodeEnum.MessageStringError, exception.Message);
                throw;
            }
        }

        /// <summary>
        /// sendDefaultIndices is not used, and indices are written in decimal. Example: action 3,
        /// service 1 and argument 0 with raw bytes "ab" give "*A3s1*O0:ab*Z".
        /// </summary>
        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>() { (byte)'*' };
            result.AddRange(Encoding.UTF8.GetBytes("A" + ActionIndex));
            result.AddRange(Encoding.UTF8.GetBytes("s" + MyServiceIndex));
            foreach (Level1Argument outarg in MyOutArgs)
            {
                result.Add((byte)'*');
                result.Add((byte)'O');
                result.AddRange(Encoding.UTF8.GetBytes(outarg.Index + ":"));
                // Raw bytes go out unchanged; makeMessage ends a value at any '*' not followed by
                // 'X' or 'T', so only values without such a '*' read back whole.
                result.AddRange(outarg.Value.RawValue);
            }
            result.Add((byte)'*');
            result.Add((byte)'Z');
            return result.ToArray();
        }
    }
}
