using System;

namespace PLCcom
{
    [System.Diagnostics.DebuggerNonUserCode]
    public partial class LogEntry : EventArgs
	{
		private EntryKind logDataType;
		private DateTime timeStamp;
		private string byteaAsString;
		private string text;
		private string sender;
		private eLogLevel loglevel;
		private LogEntry()
		{
		}
		internal LogEntry(DateTime TimeStamp, string Sender, string Text, eLogLevel LogLevel)
		{
			this.loglevel = LogLevel;
			this.timeStamp = TimeStamp;
			this.text = Text;
			this.sender = Sender;
			this.logDataType = EntryKind.Text;
		}
		/// <summary>
		/// The byte array must not be null; each byte becomes "0xHH " with a trailing space, so {
		/// 1, 255 } gives "0x01 0xFF ".
		/// </summary>
		internal LogEntry(DateTime TimeStamp, string Sender, string Text, byte[] byteAsByte, eLogLevel LogLevel)
		{
			this.loglevel = LogLevel;
			this.timeStamp = TimeStamp;
			this.text = Text;
			this.sender = Sender;
			this.logDataType = EntryKind.ByteArray;
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			byte[] array = byteAsByte;
			for (int i = 0; i < array.Length; i++)
			{
				byte b = array[i];
				stringBuilder.Append("0x");
				stringBuilder.Append(b.ToString("X2"));
				stringBuilder.Append(' ');
			}
			this.byteaAsString = stringBuilder.ToString();
		}


		public override string ToString()
		{
			switch (this.logDataType)
			{
				case EntryKind.Text:
					return this.timeStamp.ToString() + "; " + this.loglevel.ToString() + "; " + this.sender + "; " + this.text;
				case EntryKind.ByteArray:
					return this.timeStamp.ToString() + "; " + this.loglevel.ToString() + "; " + this.sender + "; " + this.text + "; " + this.byteaAsString;
				// Reached only for a kind other than Text or ByteArray; the sender is left out
				// here.
				default:
					return this.timeStamp.ToString() + "; " + this.loglevel.ToString() + "; " + this.text;
			}
		}


		public DateTime getTimeStamp()
		{
			return this.timeStamp;
		}

		public string getSender()
		{
			return this.sender;
		}

		/// <summary>
		/// Always appends "; " and the byte text, so a text-only entry ends in "; " with nothing
		/// after it.
		/// </summary>
		public string getText()
		{
			return this.text + "; " + this.byteaAsString;
		}

		public eLogLevel getLogLevel()
		{
			return this.loglevel;
		}
	}

}
