using System.Threading;

using PLCcom;

/// <summary>
/// Parses S7 answer telegrams for one link type. The offsets found by the last call stay in fields
/// for the getters, and a code-enum value that no switch names keeps the previous call's
/// headerOffset.
/// </summary>
internal sealed class ResponseParser{

	private eTypeOfCommunication communicationType;

	private int headerOffset;

	private int dataOffset;

	private int dataLength;

	internal ResponseParser(eTypeOfCommunication communicationType){
		this.communicationType = communicationType;
	}

	internal int GetDataOffset(){
		return dataOffset;
	}

	internal int GetHeaderOffset(){
		return headerOffset;
	}

	internal int GetDataLength(){
		return dataLength;
	}

	private static bool HasBytes(byte[] telegram, int offset, int count){
		// This is written as offset <= Length - count so that offset + count cannot overflow.
		return offset >= 0 && count >= 0 && offset <= telegram.Length - count;
	}

	internal int ParseValue(byte[] telegram, ref byte[] value, bool checkFunctionCode, FunctionCode functionCode){
		int result, byteCount;
		int offsetCorrection = 0;
		int protocolOffset = 0;
		// protocolOffset is where the S7 header starts: 7 on TCP (TPKT plus COTP), 6 on MPI and 3
		// on PPI. offsetCorrection moves the fixed positions one byte earlier on MPI.
		switch (communicationType){
			case eTypeOfCommunication.TCP:
				offsetCorrection = 0;
				protocolOffset = 7;
				break;
			case eTypeOfCommunication.MPI:
				offsetCorrection = -1;
				protocolOffset = 6;
				break;
			case eTypeOfCommunication.PPI:
				offsetCorrection = 0;
				protocolOffset = 3;
				break;
		}
		switch (functionCode){
			case FunctionCode.STOP_ETHERNET_AND_PLC:
			case FunctionCode.READ_VAR:
			case FunctionCode.PLC_STATUS:
			case FunctionCode.ENABLE_LOOPBACK_TELEGGRAM:
			case FunctionCode.LED_CN:
			case FunctionCode.CLOCK_READ:
			case FunctionCode.LED_ACK:
			case FunctionCode.COMMAND_FAILED:
			case FunctionCode.ACK:
				headerOffset = 17 + offsetCorrection;
				break;
			case FunctionCode.PGSTATUS:
			case FunctionCode.WRITE_CLOCK:
			case FunctionCode.NOT_NEED:
			case FunctionCode.READ_VAR_ANSWER:
			case FunctionCode.ERROR_READ_VAR_ANSWER:
				headerOffset = 19 + offsetCorrection;
				break;
		}
		// On PPI the data-length word is read one byte earlier, so it is read at 15 on TCP and at
		// 14 on both MPI and PPI.
		dataLength = ByteReader.ReadWordBigEndian(telegram, 15 + offsetCorrection + ((communicationType == eTypeOfCommunication.PPI) ? -1 : 0));
		// The data part starts after the parameter part, whose length word is at 13. For example,
		// a READ_VAR answer on TCP with 2 parameter bytes gives 17 + 2 = 19.
		dataOffset = headerOffset + ByteReader.ReadWordBigEndian(telegram, 13 + offsetCorrection);
		// -123 means no error word was read. On PPI it stays -123 for every function except
		// READ_VAR, and the test below lets it pass.
		result = -123;
		bool emptyResponse = false;
		if (communicationType == eTypeOfCommunication.TCP || communicationType == eTypeOfCommunication.MPI){
			// The error word sits at 17 on TCP and at 16 on MPI.
			result = ByteReader.ReadWordBigEndian(telegram, protocolOffset + 10);
		}
		else if (communicationType == eTypeOfCommunication.PPI && functionCode == FunctionCode.READ_VAR){
			result = ByteReader.ReadWordBigEndian(telegram, headerOffset);
		}
		// The check passes on 0, on -123, on 1 for the acknowledge-style codes, and on any value
		// for the clock, status and READ_VAR codes. Anything else is returned as the error word
		// itself.
		if (result == 0 || result == -123 || ((functionCode == FunctionCode.ACK || functionCode == FunctionCode.ENABLE_LOOPBACK_TELEGGRAM || functionCode == FunctionCode.COMMAND_FAILED || functionCode == FunctionCode.LED_ACK) && result == 1) || (functionCode == FunctionCode.CLOCK_READ || functionCode == FunctionCode.WRITE_CLOCK || functionCode == FunctionCode.PGSTATUS || functionCode == FunctionCode.PLC_STATUS || functionCode == FunctionCode.READ_VAR)){
			if (checkFunctionCode){
				// The answer's function byte must equal the code requested, or be 0 for the listed
				// codes.
				if (telegram[headerOffset] == (byte)functionCode || ((functionCode == FunctionCode.ACK || functionCode == FunctionCode.ENABLE_LOOPBACK_TELEGGRAM || functionCode == FunctionCode.COMMAND_FAILED || functionCode == FunctionCode.LED_ACK || functionCode == FunctionCode.LED_CN || functionCode == FunctionCode.PLC_STATUS || functionCode == FunctionCode.READ_VAR || functionCode == FunctionCode.STOP_ETHERNET_AND_PLC) && telegram[headerOffset] == 0)){
					switch (functionCode){
						case FunctionCode.STOP_ETHERNET_AND_PLC:
							value = new byte[20];
							// This position is fixed at 25 on every link and does not use
							// headerOffset.
							System.Array.Copy(telegram, 25, value, 0, 20);
							result = 0;
							break;
						case FunctionCode.READ_VAR:
						case FunctionCode.PLC_STATUS:
						case FunctionCode.ENABLE_LOOPBACK_TELEGGRAM:
						case FunctionCode.LED_ACK:
						case FunctionCode.COMMAND_FAILED:
						case FunctionCode.NOT_NEED:
						case FunctionCode.ACK:
							// This flag only counts at the end, for COMMAND_FAILED and LED_CN.
							emptyResponse = telegram[headerOffset + 9] == 0;
							// A return code of 255 with more than 4 data bytes carries a value.
							// The transport size byte decides the unit: 4 means a length in bits,
							// while 9 and 3 mean a length in bytes.
							if (telegram[dataOffset] == 255 && dataLength > 4){
								result = 0;
								int valueStart = dataOffset + 4;
								byteCount = ByteReader.ReadWordBigEndian(telegram, dataOffset + 2);
								if (telegram[dataOffset + 1] == 4){
									// For example, a length of 16 bits gives 2 bytes.
									byteCount >>= 3;
									if (HasBytes(telegram, valueStart, byteCount)){
										value = new byte[byteCount];
										System.Array.Copy(telegram, valueStart, value, 0, byteCount);
									}
									else{
										// -129 marks a declared length that runs past the buffer.
										// value is left as the caller passed it.
										result = -129;
									}
								}
								else if (telegram[dataOffset + 1] == 9){
									if (HasBytes(telegram, valueStart, byteCount)){
										value = new byte[byteCount];
										System.Array.Copy(telegram, valueStart, value, 0, byteCount);
									}
									else{
										result = -129;
									}
								}
								else if (telegram[dataOffset + 1] == 3){
									if (HasBytes(telegram, valueStart, byteCount)){
										value = new byte[byteCount];
										System.Array.Copy(telegram, valueStart, value, 0, byteCount);
									}
									else{
										result = -129;
									}
								}
								else{
									result = -129;
								}
							}
							else if ((functionCode == FunctionCode.ACK || functionCode == FunctionCode.PLC_STATUS) && telegram[dataOffset] == 10){
								if (functionCode == FunctionCode.PLC_STATUS){
									value = new byte[2];
									System.Array.Copy(telegram, dataOffset - 2, value, 0, 2);
								}
								result = 0;
							}
							else if (functionCode == FunctionCode.COMMAND_FAILED && telegram[dataOffset] == 10){
								result = -11049;
							}
							else{
								// Any other return byte becomes the result itself, for example 5
								// gives 5.
								result = telegram[dataOffset];
							}
							break;
						case FunctionCode.LED_CN:
							int blockStart = dataOffset + 4;
							int blockLength = ByteReader.ReadWordBigEndian(telegram, dataOffset + 2);
							// The block length word is at dataOffset + 2, and the copied bytes
							// start 6 bytes past dataOffset. A length of 0 is reported as -129.
							if (blockLength > 0 && HasBytes(telegram, blockStart + 2, blockLength)){
								emptyResponse = telegram[headerOffset + 3] == 0;
								value = new byte[blockLength];
								System.Array.Copy(telegram, blockStart + 2, value, 0, blockLength);
								result = 0;
							}
							else{
								result = -129;
							}
							break;
						case FunctionCode.READ_VAR_ANSWER:
						case FunctionCode.ERROR_READ_VAR_ANSWER:
							result = 0;
							break;
					}
				}
				else if (functionCode == FunctionCode.CLOCK_READ){
					// This is reached only when the function byte did not match. One byte is taken
					// from 9 past the header.
					if (result == 0 || result == -123){
						value = new byte[1];
						System.Array.Copy(telegram, headerOffset + 9, value, 0, 1);
						result = 0;
					}
				}
				else if (functionCode == FunctionCode.WRITE_CLOCK){
					// For this code, 6912 and 7168 are accepted in the same way as 0.
					if (result == 0 || result == 6912 || result == 7168 || result == -123){
						value = new byte[2];
						System.Array.Copy(telegram, protocolOffset + 4, value, 0, 2);
						result = 0;
					}
				}
				else if (functionCode == FunctionCode.PGSTATUS){
					if (result == 0 || result == 6912 || result == 7168 || result == -123){
						value = new byte[2];
						// Here both protocolOffset and dataOffset are added to the start position.
						System.Array.Copy(telegram, protocolOffset + 4 + dataOffset, value, 0, 2);
						result = 0;
					}
				}
				else{
					// A mismatched function byte with any other code is checked against the code
					// texts, and a BAD quality turns it into -128.
					OperationResult codeResult = new OperationResult();
					codeResult.ApplyCodeText(result.ToString());
					if (codeResult.Quality == OperationResult.eQuality.BAD){
						result = -128;
					}
				}
			}
			else if (telegram[headerOffset] == 5){
				if (telegram[dataOffset] == 255){
					result = 0;
				}
				else{
					result = telegram[dataOffset];
				}
			}
			else{
				result = -128;
			}
		}
		// An otherwise successful COMMAND_FAILED or LED_CN with an empty answer becomes -1.
		if ((result == 0 && (functionCode == FunctionCode.COMMAND_FAILED || functionCode == FunctionCode.LED_CN)) & emptyResponse){
			result = -1;
		}
		return result;
	}

	/// <summary>
	/// Hands a multi-item read answer to the results in request order. The finally block marks
	/// every result still undefined with -123, even when an exception escapes.
	/// </summary>
	internal void ApplyReadResults(byte[] telegram, ReadWriteRequestSet requestSet, ref ReadWriteResultSet resultSet){
		int byteCount;
		ReadDataResult readResult;
		int offsetCorrection, index;
		bool fillByte;
		int valueStart, itemOffset;
		try{
			offsetCorrection = 0;
			itemOffset = 0;
			switch (communicationType){
				case eTypeOfCommunication.TCP:
					offsetCorrection = 0;
					break;
				case eTypeOfCommunication.MPI:
					offsetCorrection = -1;
					break;
				case eTypeOfCommunication.PPI:
					offsetCorrection = 0;
					break;
			}
			headerOffset = 19 + offsetCorrection;
			dataLength = ByteReader.ReadWordBigEndian(telegram, 15 + offsetCorrection + ((communicationType == eTypeOfCommunication.PPI) ? -1 : 0));
			ushort errorCode = ByteReader.ReadWordBigEndian(telegram, 17 + offsetCorrection);
			valueStart = 0;
			byteCount = 0;
			fillByte = false;
			if (errorCode.Equals((ushort)0)){
				// The item count byte (20 on TCP, 19 on MPI) must equal the number of requests;
				// otherwise every result gets 34048.
				int itemCount = telegram[20 + offsetCorrection];
				if (itemCount.Equals(requestSet.GetReadDataRequests().Count)){
					for (index = 0; index < requestSet.GetReadDataRequests().Count; index++){
						readResult = null;
						valueStart = 0;
						byteCount = 0;
						fillByte = false;
						// A result is matched by position first and by guid otherwise. A request
						// with no result at all is skipped.
						if (requestSet.GetReadDataRequests()[index].GetRequestGuid().Equals(resultSet.GetReadDataResults()[index].GetRequestGuid())){
							readResult = resultSet.GetReadDataResults()[index];
						}
						else{
							resultSet.TryGetReadDataResult(requestSet.GetReadDataRequests()[index].GetRequestGuid(), out readResult);
							if (readResult == null){
								continue;
							}
						}
						headerOffset = 19 + offsetCorrection + itemOffset;
						dataOffset = headerOffset + ByteReader.ReadWordBigEndian(telegram, 13 + offsetCorrection);
						// The loop stops at the first item whose header lies outside the buffer.
						// The later results stay undefined and get -123 in the finally block.
						if (!HasBytes(telegram, dataOffset, 4)){
							break;
						}
						if (communicationType == eTypeOfCommunication.TCP || communicationType == eTypeOfCommunication.MPI){
							readResult.ApplyStatusCode(telegram[dataOffset]);
						}
						OperationResult.eQuality quality = readResult.Quality;
						if (quality.Equals(OperationResult.eQuality.GOOD) && telegram[dataOffset] == 255 && dataLength > 4){
							readResult.ApplyStatusCode(0);
							valueStart = dataOffset + 4;
							byteCount = ByteReader.ReadWordBigEndian(telegram, dataOffset + 2);
							// An item with an odd byte count is followed by a fill byte, so the
							// next item starts on an even offset. The last item has no fill byte.
							// For example, 24 bits gives 3 bytes plus 1 fill byte, so the next
							// item starts 8 bytes further.
							fillByte = byteCount % 2 != 0;
							if (telegram[dataOffset + 1] == 4){
								byteCount >>= 3;
								fillByte = byteCount % 2 != 0;
								if (HasBytes(telegram, valueStart, byteCount)){
									readResult.amk(new byte[byteCount]);
									System.Array.Copy(telegram, valueStart, (byte[])readResult.Buffer, 0, byteCount);
								}
								else{
									readResult.SetMessage((-129).ToString());
								}
							}
							else if (telegram[dataOffset + 1] == 9){
								if (HasBytes(telegram, valueStart, byteCount)){
									readResult.amk(new byte[byteCount]);
									System.Array.Copy(telegram, valueStart, (byte[])readResult.Buffer, 0, byteCount);
								}
								else{
									readResult.SetMessage((-129).ToString());
								}
							}
							else if (telegram[dataOffset + 1] == 3){
								if (HasBytes(telegram, valueStart, byteCount)){
									readResult.amk(new byte[byteCount]);
									System.Array.Copy(telegram, valueStart, (byte[])readResult.Buffer, 0, byteCount);
								}
								else{
									readResult.SetMessage((-129).ToString());
								}
							}
							else{
								readResult.SetMessage((-129).ToString());
							}
							if (index == requestSet.GetReadDataRequests().Count - 1 & fillByte){
								fillByte = false;
							}
						}
						// An item that is not GOOD keeps byteCount at 0, so the next item is taken
						// to start 4 bytes further.
						itemOffset += byteCount + 4 + (fillByte ? 1 : 0);
					}
					return;
				}
				for (int resultIndex = 0; resultIndex < resultSet.GetReadDataResults().Count; resultIndex++){
					resultSet.GetReadDataResults()[resultIndex].ApplyStatusCode(34048);
				}
				return;
			}
			// A nonzero error word applies to every result, as given.
			for (int resultIndex = 0; resultIndex < resultSet.GetReadDataResults().Count; resultIndex++){
				resultSet.GetReadDataResults()[resultIndex].ApplyStatusCode(errorCode);
			}
		}
		finally{
			foreach (ReadDataRequest request in requestSet.GetReadDataRequests()){
				ReadDataResult pendingResult = resultSet.GetReadDataResult(request.GetRequestGuid());
				if (pendingResult != null){
					OperationResult.eQuality quality = pendingResult.Quality;
					if (quality.Equals(OperationResult.eQuality.undefined)){
						pendingResult.ApplyStatusCode(-123);
					}
				}
			}
		}
	}

	internal void ApplyWriteResults(byte[] telegram, ReadWriteRequestSet requestSet, ref ReadWriteResultSet resultSet){
		int offsetCorrection, index;
		WriteDataResult writeResult;
		int itemIndex;
		try{
			offsetCorrection = 0;
			itemIndex = 0;
			switch (communicationType){
				case eTypeOfCommunication.TCP:
					offsetCorrection = 0;
					break;
				case eTypeOfCommunication.MPI:
					offsetCorrection = -1;
					break;
				case eTypeOfCommunication.PPI:
					offsetCorrection = 0;
					break;
			}
			headerOffset = 19 + offsetCorrection;
			ByteReader.ReadWordBigEndian(telegram, 13 + offsetCorrection);
			dataLength = ByteReader.ReadWordBigEndian(telegram, 15 + offsetCorrection + ((communicationType == eTypeOfCommunication.PPI) ? -1 : 0));
			ushort errorCode = ByteReader.ReadWordBigEndian(telegram, 17 + offsetCorrection);
			if (errorCode.Equals((ushort)0)){
				int itemCount = telegram[20 + offsetCorrection];
				if (itemCount.Equals(requestSet.GetWriteDataRequests().Count)){
					for (index = 0; index < requestSet.GetWriteDataRequests().Count; index++){
						writeResult = null;
						System.Guid requestGuid = requestSet.GetWriteDataRequests()[index].GetRequestGuid();
						if (requestGuid.Equals(resultSet.GetWriteDataResults()[index].GetRequestGuid())){
							writeResult = resultSet.GetWriteDataResults()[index];
						}
						else{
							foreach (WriteDataResult candidate in resultSet.GetWriteDataResults()){
								requestGuid = requestSet.GetWriteDataRequests()[index].GetRequestGuid();
								if (requestGuid.Equals(candidate.GetRequestGuid())){
									writeResult = candidate;
								}
							}
						}
						// Each item of a write answer is one return byte, so the item index steps
						// one byte at a time.
						headerOffset = 19 + offsetCorrection + itemIndex;
						dataOffset = headerOffset + ByteReader.ReadWordBigEndian(telegram, 13 + offsetCorrection);
						if (communicationType == eTypeOfCommunication.TCP || communicationType == eTypeOfCommunication.MPI){
							writeResult.ApplyStatusCode(telegram[dataOffset]);
						}
						OperationResult.eQuality quality = writeResult.Quality;
						if (quality.Equals(OperationResult.eQuality.GOOD) && telegram[dataOffset] == 255 && dataLength > 4){
							writeResult.ApplyStatusCode(0);
						}
						itemIndex++;
					}
					return;
				}
				for (int resultIndex = 0; resultIndex < resultSet.GetWriteDataResults().Count; resultIndex++){
					resultSet.GetWriteDataResults()[resultIndex].ApplyStatusCode(34048);
				}
				return;
			}
			for (int resultIndex = 0; resultIndex < resultSet.GetWriteDataResults().Count; resultIndex++){
				resultSet.GetWriteDataResults()[resultIndex].ApplyStatusCode(errorCode);
			}
		}
		finally{
			foreach (WriteDataRequest request in requestSet.GetWriteDataRequests()){
				WriteDataResult pendingResult = resultSet.GetWriteDataResult(request.GetRequestGuid());
				if (pendingResult != null){
					OperationResult.eQuality quality = pendingResult.Quality;
					if (quality.Equals(OperationResult.eQuality.undefined)){
						pendingResult.ApplyStatusCode(-123);
					}
				}
			}
		}
	}
}

/// <summary>
/// Builds one request telegram. Each BuildFrame makes a new buffer, so a caller holding the
/// previous array keeps its bytes.
/// </summary>
internal sealed class RequestFrameBuilder{

	private int sequenceNumber;

	private byte requestCounter;

	private int payloadOffset;

	private int parameterHeaderLength;

	private int frameLength;

	private eTypeOfCommunication communicationType;

	private int sourceAddress;

	private int destinationAddress;

	private int headerOffset = 7;

	private byte[] buffer = new byte[ByteReader.TelegramBufferSize];

	/// <summary>
	/// The defaults 3 and 20 go into MPI frames unless they are set.
	/// </summary>
	private byte busAddress = 3;

	private byte stationAddress = 20;

	internal RequestFrameBuilder(eTypeOfCommunication communicationType){
		this.communicationType = communicationType;
		switch (communicationType){
			default:
				return;
			case eTypeOfCommunication.TCP:
				headerOffset = 7;
				return;
			case eTypeOfCommunication.MPI:
				headerOffset = 6;
				return;
			case eTypeOfCommunication.PPI:
				headerOffset = 3;
				return;
		}
	}

	internal int GetDestinationAddress(){
		return destinationAddress;
	}

	internal void SetDestinationAddress(int address){
		destinationAddress = address;
	}

	internal int GetSourceAddress(){
		return sourceAddress;
	}

	internal void SetSourceAddress(int address){
		sourceAddress = address;
	}

	internal byte GetBusAddress(){
		return busAddress;
	}

	internal void SetBusAddress(byte address){
		busAddress = address;
	}

	internal byte GetStationAddress(){
		return stationAddress;
	}

	internal void SetStationAddress(byte address){
		stationAddress = address;
	}

	internal byte[] GetBuffer(){
		return buffer;
	}

	internal void SetBuffer(byte[] frame){
		buffer = frame;
	}

	internal int GetFrameLength(){
		return frameLength;
	}

	internal void SetFrameLength(int length){
		frameLength = length;
	}

	internal int GetPayloadOffset(){
		return payloadOffset;
	}

	internal void ResetSequenceNumber(){
		SetSequenceNumber(0);
	}

	internal void SetSequenceNumber(byte number){
		sequenceNumber = number;
	}

	internal void ResetRequestCounter(){
		SetRequestCounter(0);
	}

	internal void SetRequestCounter(byte counter){
		requestCounter = counter;
	}

	internal void WrapSequenceNumber(){
		AdvanceSequenceNumber(0, 255);
	}

	internal void AdvanceSequenceNumber(byte step, int maximum){
		// At or above the maximum the number restarts at 1, so 0 only appears after a reset; on
		// TCP, 4095 is followed by 1. With step 0 (WrapSequenceNumber) the value only changes once
		// it reaches 255.
		if (sequenceNumber >= maximum){
			sequenceNumber = 1;
			return;
		}
		sequenceNumber += step;
	}

	internal int GetSequenceNumber(){
		return sequenceNumber;
	}
	
	internal void BuildFrame(byte[] parameters, byte[] data, int function, bool wordData, bool bitAccess, bool singleBit){
		BuildFrame(parameters, data, function, wordData, bitAccess, singleBit, true);
	}

	internal void BuildFrame(byte[] parameters, byte[] data, int function, bool wordData, bool bitAccess, bool singleBit, bool advanceSequence){
		// Any other function keeps the header length from the previous call.
		switch (function){
			case 1:
			case 7:
			case 0:
			case -1:
				// Codes 2 and 3 use a 12-byte header, which leaves room for the error word after
				// the 10 bytes.
				parameterHeaderLength = 10;
				break;
			case 2:
			case 3:
				parameterHeaderLength = 12;
				break;
		}
		// For example, a TCP job gives 7 + 10 = 17.
		payloadOffset = headerOffset + parameterHeaderLength;
		buffer = new byte[ByteReader.TelegramBufferSize];
		frameLength = 0;
		int itemCount = 0;
		byte itemSize = 1;
		if (wordData){
			itemSize = 2;
		}
		if (data == null){
			frameLength = 0;
		}
		else{
			// With word data an odd trailing byte is dropped: 5 bytes give 2 items, so 4 bytes are
			// sent.
			itemCount = data.Length / itemSize;
		}
		frameLength += itemCount * itemSize + payloadOffset + parameters.Length;
		buffer[headerOffset] = 50;
		// Functions 0 and -1 are sent as a job (1).
		if (function == 0 || function == -1){
			buffer[headerOffset + 1] = 1;
		}
		else{
			buffer[headerOffset + 1] = (byte)function;
		}
		if (communicationType == eTypeOfCommunication.MPI){
			if (function == 0 || function == -1 || function == 1){
				buffer[headerOffset + 5] = 0;
			}
			else if (function == 7){
				buffer[headerOffset + 5] = 1;
			}
		}
		System.Array.Copy(parameters, 0, buffer, payloadOffset, parameters.Length);
		if (function == 0 || function == -1 || function == 1 || function == 2 || function == 7 || function == 3){
			// The parameter length word sits at headerOffset + 6.
			ByteReader.WriteWordBigEndian(buffer, headerOffset + 6, parameters.Length);
		}
		if (itemCount > 0){
			// The data header is return code 0, transport size 4, and a length in bits. For
			// example, 3 bytes give 24, written as 0 and 24.
			byte[] dataHeader = new byte[]{
				0,
				4,
				(byte)(itemCount * itemSize * 8 / 256),
				(byte)(itemCount * itemSize * 8 % 256)
			};
			// A single bit is sent with transport size 3 and a length in bytes.
			if (bitAccess & singleBit){
				dataHeader[1] = 3;
				dataHeader[2] = (byte)(itemCount * itemSize / 256);
				dataHeader[3] = (byte)(itemCount * itemSize % 256);
			}
			if (function == 7){
				dataHeader[0] = byte.MaxValue;
				dataHeader[1] = 9;
				dataHeader[2] = (byte)(itemCount * itemSize / 256);
				dataHeader[3] = (byte)(itemCount * itemSize % 256);
			}
			else if (function == 3 || function == -1){
				// Functions 3 and -1 send the data with no data header.
				dataHeader = new byte[0];
			}
			if (communicationType == eTypeOfCommunication.TCP){
				ByteReader.WriteWordBigEndian(buffer, 15, itemCount * itemSize + dataHeader.Length);
			}
			System.Array.Copy(dataHeader, 0, buffer, payloadOffset + parameters.Length, dataHeader.Length);
			System.Array.Copy(data, 0, buffer, payloadOffset + parameters.Length + dataHeader.Length, itemCount * itemSize);
			ByteReader.WriteWordBigEndian(buffer, headerOffset + 8, itemCount * itemSize + dataHeader.Length);
			frameLength += dataHeader.Length;
		}
		else if (function == 1){
			ByteReader.WriteWordBigEndian(buffer, headerOffset + 8, 0);
		}
		else if (function == 7){
			if (communicationType == eTypeOfCommunication.TCP){
				frameLength += 4;
			}
			ByteReader.WriteWordBigEndian(buffer, headerOffset + 8, 4);
			// This word sets the last parameter byte to 0 and the next byte to 10.
			ByteReader.WriteWordBigEndian(buffer, payloadOffset + parameters.Length - 1, 10);
		}
		// The mapping comes after the S7 header was written, so it only affects the PPI function
		// byte and the checks below.
		if (function == 0){
			function = 1;
		}
		switch (communicationType){
			default:
				return;
			case eTypeOfCommunication.TCP:
				// The TPKT length counts the whole frame. For example, a job with 14 parameter
				// bytes and no data is 17 + 14 = 31.
				buffer[0] = 3;
				buffer[1] = 0;
				buffer[2] = (byte)(frameLength / 256);
				buffer[3] = (byte)(frameLength % 256);
				buffer[4] = 2;
				buffer[5] = 240;
				buffer[6] = 128;
				// The reference number is written before it advances, so this frame carries the
				// old number.
				ByteReader.WriteWordBigEndian(buffer, 11, sequenceNumber);
				if (advanceSequence){
					AdvanceSequenceNumber(1, 4095);
				}
				if (function == 1 && itemCount > 0){
					// When a job carries data, its first parameter byte is raised by one.
					buffer[payloadOffset + 1] += 1;
					return;
				}
				break;
			case eTypeOfCommunication.MPI:
				buffer[0] = 0;
				buffer[1] = 12;
				buffer[headerOffset + 4] = 0;
				buffer[2] = busAddress;
				buffer[3] = stationAddress;
				buffer[4] = 241;
				// On MPI the sequence number goes to byte 5, in front of the S7 header.
				buffer[5] = (byte)sequenceNumber;
				if (advanceSequence){
					AdvanceSequenceNumber(1, 255);
				}
				// Userdata without data adds 4 bytes, matching the 4 that TCP adds further up.
				if (function == 7 && itemCount == 0){
					frameLength += 4;
				}
				if (function == 1 && itemCount > 0){
					buffer[payloadOffset + 1] += 1;
					return;
				}
				break;
			case eTypeOfCommunication.PPI:
				buffer[0] = (byte)destinationAddress;
				buffer[1] = (byte)sourceAddress;
				buffer[2] = 108;
				buffer[headerOffset] = 50;
				buffer[headerOffset + 1] = (byte)function;
				buffer[headerOffset + 4] = 0;
				buffer[headerOffset + 5] = (byte)sequenceNumber;
				// PPI always advances the sequence number, whatever advanceSequence says.
				AdvanceSequenceNumber(1, 255);
				if (function == 7 && itemCount == 0){
					frameLength += 4;
				}
				if (function == 1 && itemCount > 0){
					buffer[payloadOffset + 1]++;
				}
				break;
		}
	}

	internal void BuildSetupRequest(){
		buffer = new byte[ByteReader.TelegramBufferSize];
		WriteSetupHeader();
	}

	/// <summary>
	/// A 7-byte MPI frame. The counter is sent before it advances, and it restarts at 1 after 255,
	/// so 0 only appears after a reset.
	/// </summary>
	private void WriteSetupHeader(){
		buffer[0] = 0;
		buffer[1] = 12;
		buffer[2] = busAddress;
		buffer[3] = stationAddress;
		buffer[4] = 176;
		buffer[5] = 1;
		buffer[6] = requestCounter;
		if (requestCounter == byte.MaxValue){
			requestCounter = 1;
		}
		else{
			requestCounter++;
		}
		frameLength = 7;
	}
}

internal sealed class TraceWriter{

	private bool enabled;

	private TraceBuffer buffer = new TraceBuffer();

	public TraceWriter(){
		Initialize();
	}

	internal void SetHeader(string title){
		buffer.SetHeader(title);
	}

	private void Initialize(){
		buffer.SetUseTimestamps(true);
		buffer.SetMinLevel(TraceBuffer.LogLevel.DEBUG);
		// enabled is still false here, so recording starts switched off.
		buffer.SetRecording(enabled);
	}

	internal void WriteEntry(string prefix, string suffix, byte[] bytes, int offset, int count, TraceBuffer.LogLevel level){
		buffer.AddHexEntry(prefix, suffix, bytes, offset, count, level);
	}

	internal void WriteEntry(string message, TraceBuffer.LogLevel level){
		buffer.AddEntry(message, level);
	}

	internal bool IsEnabled(){
		return enabled;
	}

	internal void SetEnabled(bool value){
		enabled = value;
		buffer.SetRecording(value);
	}

	internal string GetText(){
		try{
			// Any failure gives an empty string.
			return buffer.ToText().ToString();
		}
		catch{
			return string.Empty;
		}
	}

	internal bool SaveToFile(string path){
		System.IO.FileStream stream = System.IO.File.Create(path);
		System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
		System.Text.StringBuilder text = buffer.ToText();
		// BinaryWriter writes a length prefix before the UTF-8 bytes, so the file does not start
		// with the text.
		writer.Write(text.ToString());
		writer.Close();
		stream.Close();
		return true;
	}
}

internal sealed partial class TraceBuffer{

	private bool recording;

	private TraceHeader header;

	private bool useTimestamps = true;

	private LogLevel minLevel = LogLevel.DEBUG;

	private System.Collections.ArrayList entries = new System.Collections.ArrayList();

	private int maxEntries = 500;

	public TraceBuffer(){
	}

	internal void AddEntry(string message, LogLevel level){
		try{
			if (recording){
				TraceEntry entry;
				entry = default(TraceEntry);
				entry.message = message;
				entry.level = level;
				entry.timestamp = System.DateTime.Now;
				// Entries can be added from any thread, and ToText enumerates the list under this
				// same lock.
				lock (entries.SyncRoot){
					entries.Add(entry);
					// Only the newest maxEntries entries are kept. A lowered limit takes effect at
					// the next add.
					if (entries.Count > maxEntries){
						entries.RemoveRange(0, entries.Count - maxEntries);
					}
				}
			}
		}
		catch (System.Exception){
		}
	}

	internal void AddHexEntry(string prefix, string suffix, byte[] bytes, int offset, int count, LogLevel level){
		try{
			if (recording){
				int index;
				string hexText;
				TraceEntry entry;
				entry = default(TraceEntry);
				hexText = string.Empty;
				// An offset or count outside the array throws, the exception is swallowed, and the
				// entry is lost. Empty bytes give just the prefix and suffix.
				if (bytes.Length != 0){
					for (index = offset; index < offset + count; index++){
						hexText = hexText + MessageResources.abd(459732590) + string.Format(MessageResources.abd(459729390), bytes[index]).ToUpper();
					}
				}
				entry.message = prefix + MessageResources.abd(459733662) + hexText + MessageResources.abd(459733662) + suffix;
				entry.level = level;
				entry.timestamp = System.DateTime.Now;
				lock (entries.SyncRoot){
					entries.Add(entry);
					if (entries.Count > maxEntries){
						entries.RemoveRange(0, entries.Count - maxEntries);
					}
				}
			}
		}
		catch (System.Exception){
		}
	}

	internal System.Text.StringBuilder ToText(){
		System.Text.StringBuilder text = new System.Text.StringBuilder();
		try{
			// Without SetHeader the start time is DateTime.MinValue and the other header line is
			// written.
			if (header.startTime != System.DateTime.MinValue){
				text.Append(EncodeText(header.startTime.ToString(MessageResources.abd(459729371)) + MessageResources.abd(459728953) + header.title + System.Environment.NewLine));
			}
			else{
				text.Append(EncodeText(MessageResources.abd(459728937) + System.Environment.NewLine));
			}
			lock (entries.SyncRoot){
				foreach (TraceEntry entry in entries){
					if (minLevel >= GetMinLevel()){
						string line = entry.message;
						if (useTimestamps){
							System.DateTime timestamp = entry.timestamp;
							line = timestamp.ToString(MessageResources.abd(459729371)) + MessageResources.abd(459733662) + entry.message;
						}
						text.Append(EncodeText(line + System.Environment.NewLine));
					}
				}
			}
		}
		catch (System.Exception){
		}
		return text;
	}

	/// <summary>
	/// Each character is written with its code lowered by 4, so 'E' becomes 'A'. A character below
	/// code 4 throws, and ToText returns what it built up to that point.
	/// </summary>
	private string EncodeText(string text){
		System.Text.StringBuilder encoded = new System.Text.StringBuilder();
		for (int index = 0; index < text.Length; index++){
			int code = char.Parse(text[index].ToString());
			code -= 4;
			encoded.Append(System.Convert.ToChar(code));
		}
		return encoded.ToString();
	}

	internal void SetHeader(string title){
		header = new TraceHeader(title);
	}

	internal bool IsRecording(){
		return recording;
	}

	internal void SetRecording(bool value){
		recording = value;
	}

	internal int GetMaxEntries(){
		return maxEntries;
	}

	internal void SetMaxEntries(int value){
		maxEntries = value;
	}

	internal bool GetUseTimestamps(){
		return useTimestamps;
	}

	internal void SetUseTimestamps(bool value){
		useTimestamps = value;
	}

	internal LogLevel GetMinLevel(){
		return minLevel;
	}

	internal void SetMinLevel(LogLevel level){
		minLevel = level;
	}

	internal struct TraceHeader{

		internal System.DateTime startTime;

		internal string title;

		internal TraceHeader(string title){
			startTime = System.DateTime.Now;
			this.title = title;
		}
	}

	private struct TraceEntry{

		internal string message;

		internal LogLevel level;

		internal System.DateTime timestamp;
	}
}

internal sealed partial class CodeValidator{

	public CodeValidator(){
	}

	internal static bool TryValidateCode(string serialNumber, string code, string userKey, ref int errorCode, ref System.DateTime expiryDate, ref CodeStatus status){
		status = default(CodeStatus);
		errorCode = -1;
		bool valid = false;
		try{
			if (code.Length > 0){
				string[] parts = code.Split(new char[]{
					'-'
				});
				if (parts.Length == 4){
					long checksum = 0L;
					for (int index = 0; index < serialNumber.Length; index++){
						checksum += char.Parse(serialNumber.Substring(index, 1)) * 2;
					}
					do{
						checksum /= 2L;
					} while (checksum > 1000L);
					checksum -= 12L;
					int userKeyLength = userKey.ToString().Length;
					string expectedSecondPart = string.Empty;
					for (int index = 0; index < userKey.ToString().Length; index++){
						if (userKey.ToString().Substring(index, 1) != MessageResources.abd(459731336)){
							int digitValue = System.Convert.ToInt16(userKey.ToString().Substring(index, 1)) * 7;
							if (digitValue < 10){
								digitValue += 12;
							}
							expectedSecondPart += digitValue.ToString();
						}
					}
					expectedSecondPart += userKeyLength.ToString();
					if (parts[1].Length > 3){
						expectedSecondPart += parts[1].Substring(parts[1].Length - 2, 2);
					}
					if (IsDecimal(parts[2]) && IsDecimal(parts[3]) && parts[3].Length == 7 && parts[2].Length == 6){
						int typeCode = System.Convert.ToInt16(parts[2].Substring(0, 3));
						if (typeCode > 700){
							typeCode -= 700;
						}
						int serialDigit = char.Parse(serialNumber.Substring(1, 1));
						if (typeCode - 9 == serialDigit){
							status = CodeStatus.SIMATIC_7_200;
						}
						else if (typeCode - 5 == serialDigit){
							status = CodeStatus.PLC_MODULE;
						}
						else if (typeCode - 4 == serialDigit){
							status = CodeStatus.ET_200_SLAVE;
						}
						else if (typeCode - 3 == serialDigit){
							status = CodeStatus.ET_200_MASTER;
						}
						else if (typeCode - 8 == serialDigit){
							status = CodeStatus.SIMATIC_7_300_400;
						}
						if (status != CodeStatus.PLC_MODULE && status != CodeStatus.ET_200_SLAVE && status != CodeStatus.ET_200_MASTER && status != default(CodeStatus)){
							System.Convert.ToInt16(parts[2].Substring(3, 3));
							int day = System.Convert.ToInt16(parts[3].Substring(5, 2)) - 11;
							int month = System.Convert.ToInt16(parts[3].Substring(0, 2)) - 17;
							int year = System.Convert.ToInt16(parts[3].Substring(2, 3)) + 1344;
							System.DateTime expiry = default(System.DateTime);
							expiry = expiry.AddYears(year - 1);
							expiry = expiry.AddMonths(month - 1);
							expiry = expiry.AddDays((double)(day - 1));
							expiryDate = expiry;
							if (expiry < System.DateTime.Now){
								errorCode = 21;
								expiryDate = expiry;
								return false;
							}
						}
						int digitSum = 0;
						string digitSumText;
						for (int partIndex = 0; partIndex < parts.Length; partIndex++){
							if (partIndex == 0){
								for (int index = 2; index < parts[partIndex].Length; index++){
									digitSum += System.Convert.ToInt16(parts[partIndex].Substring(index, 1));
								}
							}
							else{
								for (int index = 0; index < parts[partIndex].Length; index++){
									digitSum += System.Convert.ToInt16(parts[partIndex].Substring(index, 1));
								}
							}
						}
						if (digitSum >= 100){
							digitSum -= 50;
						}
						if (digitSum.ToString().Length == 1){
							digitSumText = MessageResources.abd(459732783) + digitSum.ToString();
						}
						else{
							digitSumText = digitSum.ToString();
						}
						if (IsDecimal(parts[0]) && IsDecimal(parts[1]) && IsDecimal(parts[2]) && IsDecimal(parts[3]) && parts[0].Length == 5 && parts[2].Length == 6){
							if (parts[0].Substring(2, 3) == checksum.ToString() && parts[1] == expectedSecondPart && digitSumText == parts[0].Substring(0, 2)){
								if (!status.Equals(CodeStatus.SIMATIC_7_200)){
									errorCode = 0;
									valid = true;
								}
							}
						}
					}
				}
			}
		}
		catch (System.Exception){
			errorCode = -1;
			valid = false;
		}
		return valid;
	}

	/// <summary>
	/// decimal.Parse uses the current culture, so a sign, surrounding spaces or separators also
	/// pass, not only digits.
	/// </summary>
	public static bool IsDecimal(string text){
		try{
			decimal.Parse(text);
			return true;
		}
		catch{
			return false;
		}
	}

	internal struct CodeParts{

		internal string firstPart;

		internal string secondPart;

		internal string thirdPart;

		internal string fourthPart;

		internal CodeParts(System.IntPtr reserved){
			firstPart = string.Empty;
			secondPart = string.Empty;
			thirdPart = string.Empty;
			fourthPart = string.Empty;
		}
	}
}

/// <summary>
/// Calls the device's ajw once the ajp stopwatch has run past the device's auto-connect idle time.
/// </summary>
internal sealed class AutoConnectMonitor : System.IDisposable{

	private PLCcom.PLCcomDevice device;

	private Thread monitorThread;

	private bool running;

	internal AutoConnectMonitor(){
		// Only the constructor taking a device is usable; this one always throws.
		throw new System.Exception(MessageResources.abd(459733812));
	}

	internal AutoConnectMonitor(PLCcom.PLCcomDevice device){
		this.device = device;
	}

	/// <summary>
	/// Each call restarts the idle stopwatch, so each call postpones the close. A new thread is
	/// only started while none is running.
	/// </summary>
	internal void StartMonitor(){
		device.ajp.Reset();
		device.ajp.Start();
		if (!running){
			if (monitorThread == null || monitorThread.ThreadState != ThreadState.Running){
				monitorThread = new Thread(MonitorLoop);
				monitorThread.IsBackground = true;
				running = true;
				monitorThread.Start();
			}
		}
	}

	internal void StopMonitor(){
		running = false;
	}

	private void MonitorLoop(){
		while (running){
			lock (device.ajj){
				// The idle check runs under device.ajj. After one ajw call the loop ends.
				if (device.ajp.ElapsedMilliseconds > device.getAutoConnectIdleTimespan()){
					device.ajw();
					running = false;
					break;
				}
			}
			// Polling every 20 ms means the close can come up to about 20 ms after the idle limit.
			Thread.Sleep(20);
		}
		// After any stop, including an idle stop, ajw runs again if the device is still connected
		// and auto-connect is on.
		if (device.IsConnected && device.getAutoConnectState()){
			device.ajw();
		}
	}

	public void Dispose(){
		// This only clears the flag, so the thread can still reach the ajw call below within one
		// poll.
		running = false;
	}
}
