/*
 * Wraps bytes that could not be parsed, together with the reason, so the receiver can pass them on
 * instead of dropping them. The constructor is private and copies the bytes into a new list, so
 * makeMessage creates every instance; GetBytes cannot serialize one.
 */
using System;
using System.Collections.Generic;

namespace XDOP.Core.Messages
{
    public class InvalidMessageMessage : Message
    {
        string MyErrorDescription;
        public string ErrorDescription
        {
            get { return MyErrorDescription; }
        }

        List<byte> MyMessage;
        public List<byte> Message
        {
            get { return MyMessage; }
        }

        InvalidMessageMessage(byte[] message, string errorDescription)
        {
            MyMessage = new List<byte>(message);
            MyErrorDescription = errorDescription;
        }

        internal static Message makeMessage(byte[] message, string errorDescription)
        {
            return new InvalidMessageMessage(message,errorDescription);
        }

        public override byte[] GetBytes(bool sendDefaultIndices)
        {
            throw new NotImplementedException();
        }
    }
}
