namespace XDOP.Core.Messages
{
    // class for debug purposes ONLY
    // It is a message format which can hold any byte just for KISS
    internal class GeneralMessage : Message
	{
		/// <summary>
		/// The bytes go out exactly as given, with no framing or checksum added.
		/// </summary>
		private byte[] MyBytes = new byte[0];

		public GeneralMessage(byte[] bytes)
		{
			MyBytes = bytes;
		}

		public override byte[] GetBytes(bool sendDefaultIndices)
		{
			return MyBytes;
		}
	}

	internal class GetSubscriptionStatusRequestMessage
	{
		public GetSubscriptionStatusRequestMessage()
		{
		}
	}
}
