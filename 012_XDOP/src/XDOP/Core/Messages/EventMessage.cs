/*
 * Turns an event frame from a device into a list of changed variables with a service index and an
 * update count, and writes such a message back out as bytes. makeMessage takes the service index
 * from Message.getServiceIndex and reads the count after "*E". It then walks the
 * "*V<index>:<value>" parts, cutting each consumed part off the front of the buffer so the next
 * search starts after it. GetBytes writes the same layout, so "*E1s3*V5:12*Z" parses into one
 * update for variable 5 with value "12" and is written back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;


using XDOP.Core.Exception;
using XDOP.Level1;

namespace XDOP.Core.Messages
{
	
	/// <summary>
	/// the message is initially send from the device to client
	/// </summary>
    public class EventMessage : Message
    {
       private  List<UpdatedVariable> MyUpdates;
        public List<UpdatedVariable> UpdatedVariables
        {
            get { return MyUpdates; }
        }

        private  int MyServiceIndex;
        public int ServiceIndex
        {
            get { return MyServiceIndex; }
        }

        private int MyMessageCountIndex;
        public int MessageCountIndex
        {
            get { return MyMessageCountIndex; }
        }

        internal EventMessage(List<UpdatedVariable> updatedVariables, Int32 serviceIndex, Int32 messageCount)
		{
			if (updatedVariables == null || serviceIndex < 0)
				throw new InvalidArgumentException();

            MyUpdates = updatedVariables;

            MyServiceIndex = serviceIndex;
			MyMessageCountIndex = messageCount;
		}

		public static IMessage makeMessage(byte[] message)
		{
			try
			{
				Int32 serviceIndex = -1;
				Message.getServiceIndex(message, ref serviceIndex);

				List<UpdatedVariable> ud = new List<UpdatedVariable>(2);
				
				// Starts as "*" only so the loop runs once. Each pass resets it to "", so the loop
				// ends on the first pass that finds no further "*V", no ':' after it, or no
				// closing '*'.
				string variabelNumber = "*";
				
				byte[] variable = null;

				// search *E
				int indexstart = Common.GetIndex(message, "*E");
				// message count (number of updates)
				int updates = Int32.Parse(Common.GetSubString(message, indexstart + 2, 1));

				while (!string.IsNullOrEmpty(variabelNumber))
				{
					// search *V
                    variabelNumber = "";
					// A "*V" right after an 'X' is a subscription with no value. The buffer is cut
					// to start just after that '*' and the search repeats. The index > 0 test
					// keeps message[index - 1] in range.
					int index = Common.GetIndex(message, "*V");

					//	special case, null variable but subscription
				    if (index > 0 && message[index - 1] == 'X')
				    {
				        variabelNumber = "*";
				        message = Common.GetSubArray(message, index + 1);
				        continue;
				    }

					if (index < 0)	//	*V not found
					    continue;

					// search *V...:...*
					int indexsep = Common.GetIndex(message, ":", index);
					if (indexsep < 0)	//	no : but no *V, so nothing found?
					    continue;

					variabelNumber = Common.GetSubString(message, index + 2, indexsep - (index + 2));
					message = Common.GetSubArray(message, indexsep + 1);

					// O.K. *V...:x* must be here, where x may include numbers
					int indexend = Common.GetIndex(message, "*");
					// A '*' followed by 'X' or 'T' is taken as part of the value, so the value
					// runs on to the next '*' that starts anything else; if no later '*' exists,
					// an XDOPException is thrown.
					while (indexend > 0 && (message.Length > indexend + 1 && (message[indexend + 1] == 'X' || message[indexend + 1] == 'T')))
					{
						int nextindexend = Common.GetIndex(message, "*", indexend + 1);
						if (nextindexend == -1)
						{
							throw new XDOPException(ErrorCodeEnum.MessageStringError,
								System.Text.Encoding.UTF8.GetString(message));
						}
						indexend = nextindexend;
					}
                    if (indexend < 0)
                    {
                        //	no closing * found, stop parsing.
                        variabelNumber = "";
                        continue;
                    }

				    variable = Common.GetSubArray(message, 0, indexend);
				    message = Common.GetSubArray(message, indexend);
				
                    if (string.IsNullOrEmpty(variabelNumber))
				       continue;

                    // The variable index is parsed as decimal. A non-numeric index makes
                    // Int32.Parse throw, and the catch below turns that into an InternalError.
                    ud.Add(new UpdatedVariable(new Level1Argument(Int32.Parse(variabelNumber), new XDOPValue(variable))));
				}
				return new EventMessage(ud, serviceIndex, updates);
			}
			catch (System.Exception e)
			{
				// Every other exception type is rewrapped as InternalError carrying the original
				// text. XDOPExceptions, such as the unterminated-value error above, are rethrown
				// unchanged.
				if (!(e is XDOPException)) throw new XDOPException(ErrorCodeEnum.InternalError, e.Message);
				throw;
			}
		}

		public override byte[] GetBytes(bool sendDefaultIndices)
		{
 			List<byte> res = new List<byte>() { (byte) '*' };

			res.AddRange(Encoding.UTF8.GetBytes("E" + MyMessageCountIndex));
			res.AddRange(Encoding.UTF8.GetBytes("s" + MyServiceIndex));

			// nun alle updates hinzufuegen
			foreach (UpdatedVariable ud in MyUpdates)
			{
				res.Add((byte) '*');
                res.Add((byte)'V');
				res.AddRange(Encoding.UTF8.GetBytes(ud.NewValue.Index.ToString()));
				res.Add((byte) ':');
                res.AddRange(ud.NewValue.Value.RawValue);
            }

			res.Add((byte) '*');
			res.Add((byte) 'Z');

			return res.ToArray();
		}
	}
}
