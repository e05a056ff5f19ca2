/*
 * Turns a raw byte buffer from a transport into a typed message object, with one entry point for
 * responses and one for requests. Both first hand the buffer to XDOPParser.parseMessage, which may
 * replace it through ref. They then look for an error marker. Otherwise they run a small state
 * machine that finds the first '*' not followed by 'X' and picks the message class from the next
 * one or two bytes. The two methods share no state, and each byte is read as a char by a plain
 * cast, so only single-byte characters are matched.
 */
using XDOP.Core.Exception;
using XDOP.Core.Messages.Requests;
using XDOP.Core.Messages.Responses;

namespace XDOP.Core.Messages
{
    public sealed class MessageFactory
    {
        private MessageFactory()  // don't allow an instance to be created, since all members are static
        {
        }

        /**
        * Helper method to easy programming. Will parse a string and 
        * will return a response Message object.
        *
        * @param text the text that should parsed to an message object
        * @return an XDOP-Message 
        * @tag XDDP.exclude
        */
        public static IMessage createResponseMessage(byte[] text, int transportIdentifier)
        {
            string returnstring;
            bool isRequest;

            // text is passed by ref, so every later check and every makeMessage call sees the
            // buffer as parseMessage left it. On failure, returnstring carries the parser's reason
            // into the invalid message.
            if (!XDOPParser.parseMessage(ref text, out returnstring, transportIdentifier, out isRequest))
                return InvalidMessageMessage.makeMessage(text, returnstring);
            else if (Common.GetIndex(text, "*F") > 0)       // only check error start withoit header.start_error because we dont know which version we have
            {
                // Any "*F" after the first byte makes this an error reply; a match at index 0 is
                // not taken, since GetIndex must return more than 0. Within that branch, "*R0"
                // anywhere in the buffer makes it a rejection instead.
                if (Common.GetIndex(text, "*R0") > -1)
                    return RejectedResponseMessage.makeMessage(text);
                else
                    return ErrorResponseMessage.makeMessage(text);
            }
            else
            {
                // State 0 scans for the delimiter, state 1 reads the type byte right after it, and
                // states 3 and 4 read the digit after 'D' or 'S'. For example, "*S2" goes from 0
                // to 1 at '*' and from 1 to 4 at 'S', then returns GetSubscriptionResponseMessage
                // at '2'.
                int state = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    char tmp = (char)text[i];

                    switch (state)
                    {
                        // read until you see a XDOPDeliminator
                        case 0:
                            // A '*' followed by 'X' is skipped and scanning goes on. A '*' in the
                            // last byte still moves to state 1, but the loop then ends and the
                            // exception below is thrown.
                            if (tmp == '*' && (text.Length > i + 1 ? !(text[i + 1] == 'X') : true))
                                state = 1;
                            break;
                        // the next char decide which messages
                        case 1:
                            // Only the byte right after the delimiter is checked. 'E', 'R', 'A',
                            // 'C', 'Q' and 'U' finish at once, while 'D' and 'S' need one more
                            // byte.
                            if (tmp == 'E')
                            {
                                return EventMessage.makeMessage(text);
                            }
                            else if (tmp == 'R')
                            {
                                return RejectedResponseMessage.makeMessage(text);
                            }
                            else if (tmp == 'D')
                            {
                                state = 3;
                            }
                            else if (tmp == 'A')
                            {
                                return ActionResponseMessage.makeMessage(text);
                            }
                            else if (tmp == 'C')
                            {
                                return CallbackRequestMessage.makeMessage(text);
                            }
                            else if (tmp == 'Q')
                            {
                                return QueryResponseMessage.makeMessage(text);
                            }
                            else if (tmp == 'S')
                            {
                                state = 4;
                            }
                            else if (tmp == 'U')
                            {
                                return UpdateResponseMessage.makeMessage(text);
                            }
                            else
                            {
                                // An unknown type byte yields an invalid-message object rather
                                // than an exception, unlike a bad digit in states 3 and 4.
                                return InvalidMessageMessage.makeMessage(text, "Create Message: no valid char after XDOPCore.XDOPDeliminator found");
                            }
                            break;
                        // create a description subtype
                        case 3:
                            // Cases 3 and 4 end every branch with return or throw, so they need no
                            // break.
                            if (tmp == '0')
                                return RootDescriptionResponseMessage.makeMessage(text);
                            else if (tmp == '1')
                                return DeviceDescriptionResponseMessage.makeMessage(text);
                            else if (tmp == '2')
                                return ServiceDescriptionResponseMessage.makeMessage(text);
                            else
                                throw new XDOPException(ErrorCodeEnum.MessageStringError);
                        // case subscription
                        case 4:
                            if (tmp == '0')
                                return UnsubscribeResponseMessage.makeMessage(text);
                            else if (tmp == '1')
                                return SubscribeResponseMessage.makeMessage(text);
                            else if (tmp == '2')
                                return GetSubscriptionResponseMessage.makeMessage(text);
                            else
                                throw new XDOPException(ErrorCodeEnum.MessageStringError);  // something went wrong
                    }
                }

                // Reached when no usable delimiter is found, or when the buffer ends right after
                // "*", "*D" or "*S".
                throw new XDOPException(ErrorCodeEnum.MessageStringError);      // xdop_parser_msg not found
            }

        }

        /**
        * Helper method to easy programming. Will parse a string and 
        * will return a request Message object.
        *
        * @param text the text that should parsed to an message object
        * @return an XDOP-Message 
        * @tag XDDP.exclude
        */
        public static IMessage createRequestMessage(byte[] text, int transportID)
        {
            string returnstring;
            bool isRequest;

            // Same parse step as for responses, but a failed parse that parseMessage marked as a
            // request is answered with a RejectedResponseMessage built from code "950" and the
            // parser's reason, so the sender gets a reply. Any other failure becomes an invalid
            // message.
            if (!XDOPParser.parseMessage(ref text, out returnstring, transportID, out isRequest))
            {
                if (isRequest)
                    return new RejectedResponseMessage("950", returnstring);

                return InvalidMessageMessage.makeMessage(text, returnstring);
            }
            else if (Common.GetIndex(text, "*F") > 0)
            {
                // Error and rejection detection is the same as in createResponseMessage, including
                // the rule that "*F" must sit after index 0.
                if (Common.GetIndex(text, "*R0") > -1)
                    return RejectedResponseMessage.makeMessage(text);
                else
                    return ErrorResponseMessage.makeMessage(text);
            }
            else
            {
                int state = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    char tmp = (char)text[i];


                    switch (state)
                    {
                        case 0:
                            if (tmp == '*' && (text.Length > i + 1 ? !(text[i + 1] == 'X') : true))
                                state = 1;
                            break;

                        case 1:
                            // Request letters differ from responses: 'R' means a reset here, 'C'
                            // produces a callback response, and 'E' has no request form, so it
                            // falls into the invalid branch below.
                            if (tmp == 'R')
                            {
                                return ResetRequestMessage.makeMessage(text);
                            }
                            else if (tmp == 'D')
                            {
                                state = 3;
                            }
                            else if (tmp == 'A')
                            {
                                return ActionRequestMessage.makeMessage(text);
                            }
                            else if (tmp == 'C')
                            {
                                return CallbackResponseMessage.makeMessage(text);
                            }
                            else if (tmp == 'Q')
                            {
                                return QueryRequestMessage.makeMessage(text);
                            }
                            else if (tmp == 'S')
                            {
                                state = 4;
                            }
                            else if (tmp == 'U')
                            {
                                return UpdateRequestMessage.makeMessage(text);
                            }
                            else
                            {
                                return InvalidMessageMessage.makeMessage(text, "Create Message: no valid char after XDOPCore.XDOPDeliminator found");
                            }
                            break;

                        case 3:
                            // Root and device description requests are built without the buffer,
                            // so nothing after "*D0" or "*D1" is read; the service description
                            // request still gets the text.
                            if (tmp == '0')
                                return RootDescriptionRequestMessage.makeMessage();
                            else if (tmp == '1')
                                return DeviceDescriptionRequestMessage.makeMessage();
                            else if (tmp == '2')
                                return ServiceDescriptionRequestMessage.makeMessage(text);
                            else
                                throw new XDOPException(ErrorCodeEnum.MessageStringError);

                        case 4:
                            // Subscription digits map the same way as for responses: 0
                            // unsubscribes, 1 subscribes, 2 reads the subscription, and any other
                            // byte throws.
                            if (tmp == '0')
                                return UnsubscribeRequestMessage.makeMessage(text);
                            else if (tmp == '1')
                                return SubscribeRequestMessage.makeMessage(text);
                            else if (tmp == '2')
                                return GetSubscriptionRequestMessage.makeMessage(text);
                            else
                                throw new XDOPException(ErrorCodeEnum.MessageStringError);  // something went wrong
                    }
                }

                // Same end-of-buffer failure as in createResponseMessage, reached when no type
                // byte or digit follows the delimiter.
                throw new XDOPException(ErrorCodeEnum.MessageStringError);      // xdop_parser_msg not found
            }
        }



    }
}
