namespace PLCcom
{
	/// <summary>
	/// LED states of a controller; LEDInfo is a public field and may be null until filled.
	/// </summary>
	public class LEDInfoResult : OperationResult
	{
		public LEDInfoResult.sLEDInfo[] LEDInfo;
		public enum eLEDFlashing
		{
			not_flashing,
			flashing_normally_2Hz,
			flashing_slowly_05Hz
		}
		public enum eLEDIdentifier
		{
			/// <summary>
			/// Identifiers start at 1, so a zero identifier matches no named LED.
			/// </summary>
			SF = 1,
			INTF,
			EXTF,
			RUN,
			STOP,
			FRCE,
			CRST,
			BAF,
			USR,
			USR1,
			BUS1F,
			BUS2F,
			REDF,
			MSTR,
			RACK0,
			RACK1,
			RACK2,
			IFM1F,
			IFM2F
		}
		public struct sLEDInfo
		{
			public LEDInfoResult.eLEDIdentifier identifier;
			public bool state;
			public LEDInfoResult.eLEDFlashing flashing;
		}
		public LEDInfoResult()
		{
		}
	}
}
