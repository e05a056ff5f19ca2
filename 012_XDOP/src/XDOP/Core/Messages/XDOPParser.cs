using System;
using XDOP.Core.Exception;

namespace XDOP.Core.Messages
{
	public sealed class XDOPParser
	{
		private XDOPParser() { }

		/// <summary>
		/// Parses a message.
		/// </summary>
		/// <param name="message">the complete message as byte array</param>
		/// <param name="errorCode">output parameter for error description</param>
		/// <param name="transportID">the ID of the transportlayer</param>
		/// <returns></returns>
		public static bool parseMessage(ref byte[] message, out string errorCode, int transportID, out bool invalidOrWrongChecksum)
		{
			// Cleared first so a caller sees false unless the checksum step itself rejects the
			// message; every later failure is a syntax error and leaves this flag false.
			invalidOrWrongChecksum = false;
			if (message == null)
				throw new InvalidArgumentException("string 'message' must be present");
			if (message.Length == 0)
			{
				errorCode = "message length was 0!!!";
				return false;
			}

			errorCode = "";

			// The checksum is verified before any syntax check, so a message with a bad checksum
			// is reported through invalidOrWrongChecksum and never reaches the syntax parsers.
			if (!Message.CheckChecksum(ref message, ref errorCode, true, transportID))
			{
				invalidOrWrongChecksum = true;
				return false;
			}

			bool endingFound = false;
			var state = 0;

			// Bytes before the first "*" that is followed by an uppercase letter other than 'X'
			// are skipped. State 1 then dispatches on the very next byte, and the chosen
			// sub-parser scans the whole array again from index 0.
			for (int i = 0; i < message.Length; i++)
			{
				var c = message[i];
				switch (state)
				{
					// A "*" as the last byte also satisfies the look-ahead, because the
					// conditional yields true when there is no next byte. The loop then ends and
					// the "Expected" error below is returned.
					case 0:
						// first character has to be '*' followed by an uppercase character other than 'X'
						if (c == (byte)'*' &&
							((message.Length > (i + 1)) ?
							(Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							state = 1;
						break;
					// Each type letter hands the complete message to its own parser. Their return
					// value is the result, and this loop never advances past this byte.
					case 1:
						if (c == (byte)'E')
						{
							endingFound = parseEvent(message, out errorCode);
							return endingFound;
						}
						if (c == (byte)'U')
						{
							endingFound = parseUpdate(message, out errorCode);
							return endingFound;
						}
						if (c == (byte)'D')
						{
							endingFound = parseDescription(message, out errorCode);
							return endingFound;
						}
						if (c == (byte)'C')
						{
							endingFound = parseAction(message, true, out errorCode);
							return endingFound;
						}
						if (c == (byte)'A')
						{
							endingFound = parseAction(message, false, out errorCode);
							return endingFound;
						}
						if (c == (byte)'P')
						{
							endingFound = parsePhase(message, out errorCode);
							return endingFound;
						}
						if (c == (byte)'Q')
						{
							endingFound = parseQuery(message, out errorCode);
							return endingFound;
						}
						if (c == (byte)'S')
						{
							return parseSubscription(message, out errorCode);
						}
						if (c == (byte)'R')
						{
							return parseGeneral_R_Message(message, out errorCode);
						}
						errorCode = "Expected '*R', 'E', 'A', 'Q','S', 'U' or 'D'";
						return false;
					default:
						break;
				}

			}
			// This is reached only when no "*" plus a valid uppercase letter was found anywhere,
			// or when such a "*" was the final byte.
			errorCode = "Expected '*E', 'A', 'Q','S', 'U' or 'D'";
			return false;
		}

		/// <summary>
		/// Parses an Update-Message and checks for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		static bool parseUpdate(byte[] message, out string errorMessage)
		{
			errorMessage = "";
			if (message == null)
				return false;
			if (message.Length == 0)
				return false;
			var state = 0;
			bool serviceIdentifierExpected = false;

			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = message[i];
				switch (state)
				{
					case 0:
						// first two characters have to be "*U"
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							state = 1;
						break;
					case 1:
						// check second character ('U')
						if (currentChar != 'U')
						{
							errorMessage = "Expected U but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 2;
						break;
					case 2:
						// expect a digit before 's' (service index), '*' or ':' character
						if (((currentChar >= '0') && (currentChar <= '9')) || ((currentChar >= 'A') && (currentChar <= 'F')))
						{
							// the service marker and separator marker must be preceded by a digit
							serviceIdentifierExpected = true;
						}
						else
						{
							// A non-hex byte is only accepted after at least one hex digit. For
							// example, "*U*Z" fails here at position 2, while "*U1A*Z" passes.
							if (serviceIdentifierExpected)
							{
								// after a digit expect a 's' or * or :
								if (currentChar == 's' && !parseServiceIndex(message, ref currentChar, ref i, ref errorMessage))
									return false;
								if (currentChar == '*')
									state = 6;
								else if (currentChar == ':')
									state = 18;
								else
								{
									errorMessage = "Expected uppercase letter, * or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
									return false;
								}
							}
							else
							{
								errorMessage = "Expected digit befor s, * or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}
						}
						break;
					// expect a 'Z' or an 'F'
					case 6:
						if (currentChar == 'Z')
							return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
						else if (currentChar == 'F')
							return parseFailure(Common.GetSubArray(message, i), ref errorMessage);
						else
						{
							errorMessage = "Expected uppercase letter but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false; // return false if another character than 'Z' or 'F' is seen
						}
					case 18:
						// Bytes after ':' are skipped until a "*" followed by an uppercase letter.
						// "*X" and "*T" do not count as an end, so they may appear inside the
						// content.
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(Char.IsUpper((Char)message[i + 1]) && message[i + 1] != 'X' && message[i + 1] != 'T') : true)) // "*XT" xdop 1.0 only
							return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
						break;
					default:
						return false;
				}

			}
			// Reached whenever the bytes run out before any end element was found, including a
			// message that ends inside the digits or the ':' content.
			errorMessage = "Message was to short";
			return false;
		}

		/// <summary>
		/// Reads "s" followed by one or more hex digits. A 'd' after at least one digit starts
		/// another digit group, so "s1d2*" is accepted. The routine must start on the 's'. On
		/// success it returns true with actualPosition and currentChar on the terminating "*" or
		/// ":"; the caller checks which of the two its message allows.
		/// </summary>
		static bool parseServiceIndex(byte[] message, ref byte currentChar, ref int actualPosition, ref string errorMessage)
		{
			if (message == null)
				return false;

			int stateMachine = 0;
			bool isFirstCharacterCorrect = false;


			while (actualPosition < message.Length)
			{
				currentChar = message[actualPosition];
				switch (stateMachine)
				{
					case 0:
						if (currentChar == 's')
							stateMachine = 1;
						else
						{
							errorMessage = "Expected s but was '" + currentChar.ToString() + "', Position: " + actualPosition.ToString();
							return false;
						}
						break;
					case 1: // expect at least one more digit
						if (((currentChar >= '0') && (currentChar <= '9')) || ((currentChar >= 'A') && (currentChar <= 'F')))
						{
							// After the first digit this flag is never reset, so a 'd' straight
							// after a previous 'd' is also accepted.
							isFirstCharacterCorrect = true;
						}
						else
						{
							if (isFirstCharacterCorrect == false)
							{
								errorMessage = "Expected digit before * but was '" + currentChar.ToString() + "', Position: " + actualPosition.ToString();
								return false;
							}
							else if (currentChar == 'd')
							{
								stateMachine = 1;
							}
							else if (currentChar == '*' || currentChar == ':')
							{
								return true;
							}
							else
							{
								errorMessage = "Expected * but was '" + currentChar.ToString() + "', Position: " + actualPosition.ToString();
								return false;
							}

						}
						break;
					default:
						return false;
				}
				actualPosition++;
			}
			errorMessage = "Message was to short";
			return false;
		}

		/// <summary>
		/// Parses a Subscription-Message and checks for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public static bool parseSubscription(byte[] message, out string errorMessage)
		{
			errorMessage = "";
			if (message == null)
				return false;
			if (message.Length == 0)
				return false;
			var state = 0;
			bool serviceIdentifierExpected = false;

			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = message[i];
				switch (state)
				{
					case 0:
						// first two characters have to be "*S"
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							state = 1;
						break;
					case 1:
						// check second character ('S')
						if (currentChar != 'S')
						{
							errorMessage = "Expected S but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 2;
						break;
					case 2:
						// expect a digit before 's' (service index), '*' or ':' character
						if ((currentChar >= '0') && (currentChar <= '4'))
						{
							// the service marker and separator marker must be preceded by a digit
							serviceIdentifierExpected = true;
						}
						else
						{
							if (serviceIdentifierExpected)
							{
								// after a digit expect a 's' or *
								if (currentChar == 's' && !parseServiceIndex(message, ref currentChar, ref i, ref errorMessage))
									return false;
								if (currentChar == '*')
									state = 6;
								else
								{
									errorMessage = "Expected s, d or * but was '" + currentChar.ToString() + "', Position: " + i.ToString();
									return false;
								}
							}
							else
							{
								errorMessage = "Expected 0 or 1 befor s, * or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}
						}
						break;
					// expect a 'Z', an 'F' or a 'V'
					case 6:
						// expect a 'F'
						if (currentChar == 'F')
						{
							return parseFailure(Common.GetSubArray(message, i), ref errorMessage);
						}
						// expect a 'V' (SubscriptionVersion)
						else if (currentChar == 'V')
						{
							// After 'V', everything up to the next "*" plus uppercase letter that
							// is not 'X' or 'T' is skipped, and control returns to state 6. This
							// lets the version be followed by a failure or an end.
							state = 9;
						}
						else
						{
							// expect an 'Z'
							if (Char.IsUpper((Char)currentChar))
							{
								// Any uppercase letter other than 'F' or 'V' is passed on.
								// parseMessageEnd decides whether it is 'Z' or a permitted ending
								// element.
								return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
							}
							errorMessage = "Expected uppercase Letter but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false; // return false if another character than 'Z' or 'F' is seen
						}
						break;
					case 9:
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(Char.IsUpper((Char)message[i + 1]) && message[i + 1] != 'X' && message[i + 1] != 'T') : true)) // "*XT" indicates xdop 1.0 end char and is forbidden for an action with index
							state = 6;
						break;
					default:
						return false;
				}
			}
			errorMessage = "Message was to short";
			return false;
		}


		/// <summary>
		/// Parses a Phase-Message and checks for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public static bool parsePhase(byte[] message, out string errorMessage)
		{
			errorMessage = "";
			if (message == null)
				return false;
			if (message.Length == 0)
				return false;
			var state = 0;
			bool serviceIdentifierExpected = false;

			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = (char)message[i];
				switch (state)
				{
					case 0:
						// first two characters have to be "*P"
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							state = 1;
						break;
					case 1:
						// check second character ('P')
						if (currentChar != 'P')
						{
							errorMessage = "Expected P but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 2;
						break;
					case 2:
						// expect a digit before '*' character
						if ((currentChar >= '0') && (currentChar <= '1'))
						{
							// the separator marker must be preceded by a digit
							serviceIdentifierExpected = true;
						}
						else
						{
							if (serviceIdentifierExpected)
							{
								// after a digit expect a *
								if (currentChar == '*')
									state = 6;
								else
								{
									errorMessage = "Expected * but was '" + currentChar.ToString() + "', Position: " + i.ToString();
									return false;
								}
							}
							else
							{
								errorMessage = "Expected 0 or 1 befor s, * or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}
						}
						break;
					case 6:
						// expect a 'F'
						if (currentChar == 'F')
						{
							return parseFailure(Common.GetSubArray(message, i), ref errorMessage);
						}
						// expect an uppercase letter (message end)
						else if (Char.IsUpper(currentChar))
						{
							return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
						}
						errorMessage = "Expected uppercase Letter but was '" + currentChar.ToString() + "', Position: " + i.ToString();
						return false; // return false if another character than an uppercase letter is seen
					default:
						return false;
				}

			}
			errorMessage = "Message was to short";
			return false;
		}
		/// <summary>
		/// Parses an Event-Message and checks for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public static bool parseEvent(byte[] message, out string errorMessage)
		{
			errorMessage = "";
			if (message == null)
				return false;
			if (message.Length == 0)
				return false;
			var state = 0;
			bool isTimestampGreaterThanZero = false;
			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = message[i];
				switch (state)
				{
					case 0:
						// first two characters have to be "*E"
						if (currentChar == '*' && ((message.Length > (i + 1)) ? (Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							state = 1;
						break;
					case 1:
						// check second character ('E')
						if (currentChar != 'E')
						{
							errorMessage = "Expected E but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						else
							state = 2;
						break;
					// Only one digit is read here. A second digit reaches state 4 and is rejected
					// as "Expected s, d or *".
					case 2:
						// expect a digit ...
						if (currentChar < '0' || currentChar > '9')
						{
							errorMessage = "Expected 0-9 but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						else
							state = 4;
						break;
					case 4:
						// ... optionally followed by a service index
						if (currentChar == 's' && !parseServiceIndex(message, ref currentChar, ref i, ref errorMessage))
							return false;
						// message index? case
						if (currentChar == '*')
							state = 7;
						else
						{
							errorMessage = "Expected s, d or * but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						break;
					// State 7 is entered both right after the first "*" and after each 'V' block,
					// so several version blocks can be chained before the end.
					case 7:
						// check for ending condition, but only if message index case was present
						if (currentChar == 'V')
							state = 9;
						else
						{
							if (Char.IsUpper((Char)currentChar))
								return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
							errorMessage = "Expected uppercase letter but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false; // return false if another character than an uppercase letter is seen
						}
						break;
					case 9:
						if (currentChar >= '0' && currentChar <= '9')
						{
							// This records that at least one digit was seen. "V:" is rejected,
							// while "V12:" moves on to the skip state.
							isTimestampGreaterThanZero = true;
						}
						else
						{
							if (!isTimestampGreaterThanZero)
							{
								errorMessage = "Expected digit before : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}
							if (currentChar != ':')
							{
								errorMessage = "Expected : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}

							// The flag is reset so that a later 'V' block again needs its own
							// digits.
							isTimestampGreaterThanZero = false;
							state = 11;
						}
						break;
					case 11:
						if (currentChar == '*' && ((message.Length > (i + 1)) ? (Char.IsUpper((Char)message[i + 1]) && message[i + 1] != 'X' && message[i + 1] != 'T') : true))
							state = 7;
						break;
					default:
						return false;
				}
			}
			errorMessage = "Message was to short";
			return false;
		}

		/// <summary>
		/// Parses a messagend for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="errorMessage"></param>
		/// <returns></returns>
		internal static bool parseMessageEnd(byte[] message, ref string errorMessage)
		{
			if (message == null)
				return false;
			if (message.Length == 0)
				return false;

			// Success requires ending in state 3, which is reached only through "*Z". Any trailing
			// bytes after it are tolerated unless they form another "*" plus uppercase letter that
			// is not 'X'.
			int messageEndingsExpected = 3;
			var state = 0;
			var isNumberGreaterThanZero = false;

			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = (char)message[i];
				switch (state)
				{
					// Bytes between elements are skipped until a "*" followed by an uppercase
					// letter other than 'X'. As a result, "*X" inside an element does not start a
					// new one.
					case 0:
						if (currentChar == '*' && ((message.Length > (i + 1)) ? (Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							state = 1;
						break;
					case 1:
						// expect only a 'Z', but no more betting is allowed
						if (currentChar == 'Z')
						{
							state = 3;
						}
						// check if the next character is an ending element
						else if (Char.IsUpper(currentChar))
						{
							if (!Enum.IsDefined(typeof(KnownUpperChars), (int)currentChar))
							{
								state = 2;
							}
							else
							{
								errorMessage = "No reserved uppercase character is allowed in messageEnd:";
								return false;
							}
						}
						else
						{
							errorMessage = "Expected uppercase letter, but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						break;
					case 2:
						// expect a number after ending element
						if (currentChar >= '0' && currentChar <= '9')
						{
							isNumberGreaterThanZero = true;
						}
						else
						{
							if (!isNumberGreaterThanZero)
							{
								errorMessage = "Expected digit before next element but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}
							else if (currentChar == ':')
							{
								isNumberGreaterThanZero = false;
								// Going back to state 0 requires the next element to begin with
								// its own "*".
								state = 0;
							}
							else
							{
								errorMessage = "Expected ':' but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}
						}
						break;
					case 3:
						if (currentChar == '*' && ((message.Length > (i + 1)) ? (Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
						{
							errorMessage = "after messageEnd ('*Z') no * followed by an uppercase letter is allowed";
							return false;
						}
						break;
					default:
						return false;
				}
			}
			// message ending must be finished succesfully and there mustn't be more endings in state machine than available in message
			if (messageEndingsExpected == state)
				return true;
			errorMessage = "Message was to short";
			return false;
		}

		/// <summary>
		/// Parses a Query-Message and checks for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public static bool parseQuery(byte[] message, out string errorMessage)
		{
			errorMessage = "";
			if (message == null)
				return false;
			if (message.Length == 0)
				return false;
			var state = 0;
			bool serviceIdentifierExpected = false;

			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = message[i];
				switch (state)
				{
					case 0:
						// first two characters have to be "*Q"
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							state = 1;
						break;
					case 1:
						// check second character ('Q')
						if (currentChar != 'Q')
						{
							errorMessage = "Expected Q but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 2;
						break;
					case 2:
						// expect a digit before 's' (service index), '*' or ':' character
						if (((currentChar >= '0') && (currentChar <= '9')) || ((currentChar >= 'A') && (currentChar <= 'F')))
						{
							// the service marker and separator marker must be preceded by a digit
							serviceIdentifierExpected = true;
						}
						else
						{
							if (serviceIdentifierExpected)
							{
								// after a digit expect a 's' or * or :
								if (currentChar == 's' && !parseServiceIndex(message, ref currentChar, ref i, ref errorMessage))
									return false;

								if (currentChar == '*')
									state = 6;
								else if (currentChar == ':')
									state = 18;
								else
								{
									errorMessage = "Expected uppercase letter, * or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
									return false;
								}
							}
							else
							{
								errorMessage = "Expected digit befor s, * or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}
						}
						break;
					// expect a 'Z' or an 'F'
					case 6:
						if (currentChar == 'Z')
							return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
						else if (currentChar == 'F')
							return parseFailure(Common.GetSubArray(message, i), ref errorMessage);
						else
						{
							errorMessage = "Expected uppercase letter but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false; // return false if another character than 'Z' or 'F' is seen
						}
					case 18:
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(Char.IsUpper((Char)message[i + 1]) && message[i + 1] != 'X' && message[i + 1] != 'T') : true))
							return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
						break;
					default:
						return false;
				}
			}
			errorMessage = "Message was to short";
			return false;
		}

		/// <summary>
		/// Parses a failure and checks for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		internal static bool parseFailure(byte[] message, ref string errorMessage)
		{

			if (message == null)
				return false;
			if (message.Length == 0)
				return false;

			var state = 0;
			var errorCodeLenght = 0;

			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = (char)message[i];
				switch (state)
				{
					case 0:
						// first character has to be an 'F'
						if (currentChar != 'F')
						{
							errorMessage = "Expected Z or F but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 1;
						break;
					// next character must be a '0'
					case 1:
						if (currentChar != '0')
						{
							errorMessage = "Expected 0 but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 2;
						break;
					// next character must be a ':'
					case 2:
						if (currentChar != ':')
						{
							errorMessage = "Expected : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 3;
						break;
					// here comes the error code. Must be 3 characters long
					case 3:
						// The code ends at a "*" followed by an uppercase letter other than 'X'.
						// At that point exactly three bytes must have been counted, so "F0:12*Z"
						// fails.
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(message[i + 1] != 'X' && Char.IsUpper((Char)message[i + 1])) : true)) // an ID_END character not followed by 'X' (old xdop1.0 ending element)
						{
							if (errorCodeLenght != 3)
							{
								errorMessage = "Expected three digit errorcode " + message;
								return false;
							}
							state = 4;
						}
						else
						{
							if (currentChar < '0' || currentChar > '9')
							{
								errorMessage = "Only digits are allowed in errorcode";
								return false;
							}
							if (errorCodeLenght == 0 && currentChar == '0')
							{
								errorMessage = "first error digit mustn't be 0";
								return false;
							}
							else
								errorCodeLenght++;
							// A fourth code byte is rejected here immediately, without waiting for
							// the closing "*".
							if (errorCodeLenght > 3)
							{
								errorMessage = "errorcode must have 3 digits";
								return false;
							}
						}
						break;
					// the message could end here or contains a failure subcode
					case 4:
						// string 'F1' for failure sub code?
						if (currentChar == 'F')
						{
							state = 5;
						}
						// else if the character is uppercase, message end case
						else if (Char.IsUpper(currentChar))
						{
							// i - 1 is the "*" that ended the code, giving parseMessageEnd its
							// leading "*".
							return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
						}
						else
						{
							errorMessage = "Expected uppercase letter but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						break;
					// next character must be a '1'
					case 5:
						if (currentChar != '1')
						{
							errorMessage = "Expected 1 but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 6;
						break;
					// next character must be a ':'
					case 6:
						if (currentChar != ':')
						{
							errorMessage = "Expected : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 7;
						break;

					// The sub-code content is skipped up to a "*" followed by an uppercase letter
					// other than 'X'.
					case 7:
						// check if this is the message end
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(message[i + 1] != 'X' && Char.IsUpper((Char)message[i + 1])) : true))
							state = 8;
						break;
					case 8:
						// look for Z at end
						if (Char.IsUpper(currentChar))
						{
							return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
						}
						else
						{
							errorMessage = "Expected Z but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
					default:
						return false;
				}
			}
			errorMessage = "Message was to short";
			return false;
		}

		/// <summary>
		/// Parses a CreateReceiveQueueMessage and checks for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public static bool parseGeneral_R_Message(byte[] message, out string errorMessage)
		{
			errorMessage = "";
			if (message == null)
				return false;
			if (message.Length == 0)
				return false;

			var state = 0;

			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = (char)message[i];

				switch (state)
				{
					// Expect first 2 Chars "*R"
					case 0:
						if (currentChar == '*' && ((message.Length > (i + 1)) ? (Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
						{
							state = 1;
						}
						break;
					case 1:
						// second Character has to be an 'R'
						if (currentChar != 'R')
						{
							errorMessage = "Expected R, but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 2;
						break;
					case 2:
						// next character specifies the kind of message
						// 0 = create receive queue
						// 1 = failure
						if (currentChar == '0')
						{
							state = 6;
						}
						else if (currentChar == '1')
						{
							state = 3;
						}
						else
						{
							errorMessage = "Expected 0, 1 or 2 but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						break;
					case 3:
						// is the next character an '*' then leave loop, because its a failure
						if (currentChar != '*')
						{
							errorMessage = "Expected * or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						// The slice starts after the "*", so parseFailure begins on the 'F' it
						// requires.
						return parseFailure(Common.GetSubArray(message, i + 1), ref errorMessage);
					case 6:
						// is the next character an '*' expect a 'ending character'
						if (currentChar != '*')
						{
							errorMessage = "Expected * or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						// This slice starts at the "*" itself, because parseMessageEnd expects the
						// leading "*".
						return parseMessageEnd(Common.GetSubArray(message, i), ref errorMessage);
					default:
						return false;
				}
			}
			errorMessage = "Message was to short";
			return false;
		}

		/// <summary>
		/// Parses an Action- or Callback-Message and checks for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public static bool parseAction(byte[] message, bool isCallback, out string errorMessage)
		{
			errorMessage = "";
			if (message == null)
				return false;
			if (message.Length == 0)
				return false;

			var state = 0;

			bool serviceIdentifierExpected = false;
			bool isMessageIndexGreaterThanZero = false;

			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = message[i];
				switch (state)
				{
					case 0:
						// first two characters have to be "*C" or "*A"
						if (currentChar == '*' &&
							((message.Length > (i + 1)) ?
							(Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							state = 1;
						break;
					case 1:
						// check second character ('C' or 'A')
						if (currentChar != (isCallback == true ? 'C' : 'A'))
						{
							errorMessage = "Expected " + (isCallback == true ? "C" : "A") + "but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 2;
						break;
					case 2:
						// expect a digit before 's' (service index) or '*' character
						if (((currentChar >= '0') && (currentChar <= '9')) || ((currentChar >= 'A') && (currentChar <= 'F')))
						{
							// the service marker and separator marker must be preceded by a digit
							serviceIdentifierExpected = true;
						}
						else
						{
							if (serviceIdentifierExpected)
							{
								// after a digit expect a 's' or *
								if (currentChar == 's' && !parseServiceIndex(message, ref currentChar, ref i, ref errorMessage))
									return false;
								if (currentChar == '*')
								{
									state = 6;
								}
								else
								{
									errorMessage = "Expected a digit, s or * but was " + currentChar.ToString() + ", Position: " + i.ToString();
									return false;
								}
							}
							else
							{
								errorMessage = "Expected a digit befor s" + currentChar.ToString() + ", Position: " + i.ToString();
								return false;
							}
						}
						break;
					case 6:
						// expect a 'Z', 'I' or 'O' or 'F'
						if (currentChar == 'I')
							state = 7;
						else if (currentChar == 'O')
							state = 7;
						else if (currentChar == 'F')
							return parseFailure(Common.GetSubArray(message, i), ref errorMessage);
						else
						{
							if (Char.IsUpper((Char)currentChar))
							{
								return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
							}
							errorMessage = "Expected uppercase letter but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false; // return false if another character than 'Z', 'O', 'I' or 'F' is seen
						}
						break;
					case 7:
						// message index is preceded by one or more digits!!!
						if (currentChar >= '0' && currentChar <= '9')
						{
							isMessageIndexGreaterThanZero = true;
						}
						else
						{
							// The block index must be digits closed by ':'. "I:" and "I12*" both
							// fail here.
							if (currentChar == ':')
							{
								if (!isMessageIndexGreaterThanZero)
								{
									errorMessage = "Expected a digit before : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
									return false;
								}
								state = 9;
							}
							else
							{
								errorMessage = "Expected a digit or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}
						}
						break;
					case 9:
						if (currentChar == '*' && ((message.Length > (i + 1)) ? (Char.IsUpper((Char)message[i + 1]) && message[i + 1] != 'X' && message[i + 1] != 'T') : true))
							state = 11;
						break;
					case 11:
						if (currentChar == 'I' || currentChar == 'O')
						{
							// The flag is reset so that every following I/O block needs its own
							// digits.
							isMessageIndexGreaterThanZero = false;
							state = 7;
						}
						else
						{
							if (Char.IsUpper((Char)currentChar))
							{
								return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
							}
							errorMessage = "Expected uppercase letter but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						break;
					default:
						return false;
				}
			}
			errorMessage = "Message was to short";
			return false;
		}

		/// <summary>
		/// Parses a Description-Message and checks for correct syntax.
		/// </summary>
		/// <param name="message"></param>
		public static bool parseDescription(byte[] message, out string errorMessage)
		{
			errorMessage = "";
			if (message == null)
				return false;
			if (message.Length == 0)
				return false;

			// the digit after 'D' specifies which kind of descriptionend is expected
			// 0 = Just Path
			// 1 = Path + DescriptionVersion
			// 2 = Path + ServiceIndex
			var state = 0;
			bool isDescriptionVersion = false;



			for (int i = 0; i < message.Length; i++)
			{
				var currentChar = message[i];
				switch (state)
				{
					case 0:
						// first two characters have to be "*D"
						if (currentChar == '*' && ((message.Length > (i + 1)) ? (Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							state = 1;
						break;
					case 1:
						// check second character ('D')
						if (currentChar != 'D')
						{
							errorMessage = "Expected D, but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						state = 2;
						break;
					case 2:
						if (currentChar == '0') // 'D0...'
							state = 4;
						else if (currentChar == '1') // 'D1...'
							state = 5;
						else if (currentChar == '2') // 'D2...'
							state = 6;
						else
						{
							errorMessage = "Expected 0, 1 or 2 but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						break;
					// '*' is a message end character, ':' is the separator character, so a new identifier follows
					case 4:
						if (currentChar == '*')
							state = 7;
						else if (currentChar == ':')
							state = 19;
						else
						{
							errorMessage = "Expected * or : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						break;
					case 5:
						if (currentChar == '*')
						{
							state = 23;
						}
						else if (currentChar == 'd')
						{
							state = 24;
						}
						else if (currentChar == ':')
						{
							state = 19;
						}
						else
						{
							errorMessage = "Expected d , : or * but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						break;
					case 6:
						if (currentChar == 's')
						{
							state = 24;
						}
						else if (currentChar == ':')
						{
							state = 19;
						}
						else if (currentChar == '*')
						{
							state = 23;
						}
						else
						{
							errorMessage = "Expected s or * but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
						break;
					case 7:
						// expect a 'F' or 'Z'
						if (currentChar == 'F')
							return parseFailure(Common.GetSubArray(message, i), ref errorMessage);
						else if (Char.IsUpper((Char)currentChar))
						{
							return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
						}
						else
						{
							errorMessage = "Expected uppercase letter but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
					case 19:
						if (currentChar == '*' && ((message.Length > (i + 1)) ? (Char.IsUpper((Char)message[i + 1]) && !(message[i + 1] == 'X')) : true))
							return parseMessageEnd(Common.GetSubArray(message, i), ref errorMessage);
						break;
					case 23:
						if (currentChar == 'F')
							return parseFailure(Common.GetSubArray(message, i), ref errorMessage);
						else
						{
							if (Char.IsUpper((Char)currentChar))
							{
								return parseMessageEnd(Common.GetSubArray(message, i - 1), ref errorMessage);
							}
							errorMessage = "Expected F or Z but was '" + currentChar.ToString() + "', Position: " + i.ToString();
							return false;
						}
					// Both "d" and "s" lead here. After the first hex digit, further 'd'
					// separators, a "*" end or ":" content are all accepted.
					case 24: // loop here as long as there are separators
						if ((currentChar >= '0' && currentChar <= '9') || ((currentChar >= 'A') && (currentChar <= 'F')))
						{
							isDescriptionVersion = true;
						}
						else
						{
							if (!isDescriptionVersion)
							{
								errorMessage = "Expected a digit before : but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}
							else if (currentChar == 'd')
							{
								state = 24;
							}
							else if (currentChar == '*')
							{
								state = 23;
							}
							else if (currentChar == ':')
							{
								state = 19;
							}
							else
							{
								errorMessage = "Expected digit or d but was '" + currentChar.ToString() + "', Position: " + i.ToString();
								return false;
							}

						}
						break;
					default:
						return false;
				}
			}
			errorMessage = "Message was to short";
			return false;
		}
	}
}
