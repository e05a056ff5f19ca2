/*
 * Parses and builds the response that lists a service's variable subscriptions. The layout is
 * "*S0s<service>", followed by "*V<index>:<0|1>" entries and "*Z". makeMessage walks the bytes
 * with a state machine and fills a dictionary from variable index to the flag after each ':'. The
 * service index comes from Message.getServiceIndex. GetBytes writes the dictionary back in the
 * same layout.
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
    /// Response message for get subscription
    /// </summary>
    internal class GetSubscriptionResponseMessage : Message
    {
        /// <summary>
        /// Maps each variable index to its flag: '1' is read as true and '0' as false.
        /// </summary>
        Dictionary<int, bool> MyVariables;
        int MyServiceIndex;

        /// <summary>
        /// Gets the variable list
        /// </summary>
        /// <value>the variable list</value>
        public Dictionary<int, bool> Variables
        {
            get { return MyVariables; }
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
        /// The dictionary is stored as given and not copied, so later changes to it show up in
        /// Variables and in GetBytes.
        /// </summary>
        public GetSubscriptionResponseMessage(int serviceIndex, Dictionary<int, bool> variables)
        {
            if (serviceIndex < 0)
                throw new InvalidArgumentException("Index must be 0 or positive");
            MyServiceIndex = serviceIndex;
            MyVariables = variables;
        }


        public static IMessage makeMessage(byte[] message)
        {
            try
            {
                int serviceindex = -1;
                // Stays -1 if getServiceIndex does not set it; the constructor then throws, and
                // the catch below turns that into an XDOPException.
                Message.getServiceIndex(message, ref serviceindex);
                Dictionary<int, bool> variables = new Dictionary<int, bool>();
                StringBuilder variable = new StringBuilder();
                // States 0 to 4 check the fixed header "*S0s" and skip the service digits, 6 reads
                // the tag after a '*', 7 reads a variable index, 8 reads its flag and 9 expects
                // the next '*'.
                int state = 0;
                for (int i = 0; i < message.Length; i++)
                {
                    byte _c = message[i];

                    switch (state)
                    {
                        case 0:
                            // A '*' followed by 'X' is passed over; the header starts at the first
                            // '*' not followed by 'X'.
                            if (_c == '*' && (message.Length <= i + 1 || message[i + 1] != 'X')) state = 1;
                            break;
                        case 1:
                            //S
                            if (_c != 'S')
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }
                            state = 2;
                            break;
                        case 2:
                            //0
                            if (_c != '0')
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }
                            state = 3;
                            break;
                        case 3:
                            //s
                            if (_c != 's')
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }
                            state = 4;
                            break;
                        case 4:
                            // The service digits are skipped, not stored, because the index was
                            // taken from getServiceIndex.
                            if ((_c >= 48 && _c <= 57) || (_c >= 65 && _c <= 70))
                            {
                                break;
                            }
                            if (_c == '*')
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
                            // Unlike the action response parser, only 'Z' or 'V' may follow a '*';
                            // any other tag throws.
                            if (_c == 'Z')
                            {//Z
                                return new GetSubscriptionResponseMessage(serviceindex, variables);
                            }
                            if (_c == 'V')
                            {
                                state = 7;
                            }
                            else
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }

                            break;
                        case 7:
                            if ((_c >= 48 && _c <= 57) || (_c >= 65 && _c <= 70))
                            {
                                variable.Append((char)_c);
                            }
                            else if (_c == ':')
                            {//:

                                state = 8;
                            }
                            else
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }

                            break;
                        case 8:
                            // Each flag is exactly one byte, '0' or '1', and state 9 then demands
                            // a '*'. Example: "*S0s2*V1:1*V4:0*Z" yields {1: true, 4: false}.
                            if (_c == '0')
                            {
                                // A variable index that occurs twice makes Dictionary.Add throw,
                                // and an empty index makes int.Parse throw; the catch reports both
                                // as a malformed message.
                                variables.Add(int.Parse(variable.ToString()), false);
                            }
                            else if (_c == '1')
                            {
                                variables.Add(int.Parse(variable.ToString()), true);
                            }
                            else
                            {
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }

                            // Clears the index buffer so the next entry's digits start fresh.
                            variable = variable.Remove(0, variable.Length);
                            state = 9;

                            break;
                        case 9:
                            if (_c != '*')
                            {//*
                                throw new XDOPException(Encoding.UTF8.GetString(message));
                            }
                            state = 6;

                            break;
                        default:
                            throw new XDOPException(Encoding.UTF8.GetString(message));
                    }
                }
                // Reached when the input ends without 'Z'; the entries completed so far are
                // returned.
                return new GetSubscriptionResponseMessage(serviceindex, variables);

            }
            catch (System.Exception)
            {
                // Every failure, including XDOPExceptions thrown above, is replaced by one
                // XDOPException with MessageStringError and the message text; the original
                // exception is not kept.
                throw new XDOPException(ErrorCodeEnum.MessageStringError, Encoding.UTF8.GetString(message));
            }
        }

        /// <summary>
        /// sendDefaultIndices is not used; for example service 2 with {1: true} gives
        /// "*S0s2*V1:1*Z".
        /// </summary>
        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            List<byte> result = new List<byte>() { (byte)'*' };
            result.AddRange(Encoding.UTF8.GetBytes("S0s" + MyServiceIndex.ToString()));
            // Entries are written in the dictionary's enumeration order.
            foreach (int variableindex in MyVariables.Keys)
            {
                result.Add((byte)'*');
                result.Add((byte)'V');
                result.AddRange(Encoding.UTF8.GetBytes(variableindex.ToString()));
                result.Add((byte)':');
                result.Add(MyVariables[variableindex] ? (byte)'1' : (byte)'0');
            }
            result.Add((byte)'*');
            result.Add((byte)'Z');

            return result.ToArray();
        }
    }
}
