/*
 * Defines named numeric codes for heart-rate, user and language settings, control-point operations
 * and responses, firmware-update and BLE status, address kinds, log levels and fitness machine
 * types. Most enums are byte-backed, so each value fits in one byte. ProductId, VendorId and
 * FitnessMachineType use ushort, and LogSeverity keeps the default int. A member with no explicit
 * value is one above the member before it.
 */
using System.Runtime.CompilerServices;

namespace BrareRa
{
	public enum WHrType : byte
	{
		whrFast,
		whrRenridor
	}

	/// <summary>
	/// legacy5kHr, bleHr and contactHr are 0, 1 and 2, and unknown is pinned at 255, the top of the
	/// byte range, which leaves 3 to 254 unnamed.
	/// </summary>
	public enum HrSource : byte
	{
		legacy5kHr,
		bleHr,
		contactHr,
		unknown = 255
	}

	/// <summary>
	/// Members count up from english = 0 to russian = 14, so list order is the numeric value, and
	/// inserting a language would shift every value after it.
	/// </summary>
	public enum Language : byte
	{
		english,
		german,
		french,
		spanish,
		italian,
		portuguese,
		finnish,
		swedish,
		norwegian,
		danish,
		dutch,
		japanese,
		chinese,
		polish,
		russian
	}

	public enum UserGender : byte
	{
		undefined,
		female,
		male
	}

	public enum Re07Range : byte
	{
		maxRange,
		midHighRange,
		midLowRange,
		minRange
	}

	public enum Re07FilterSettings : byte
	{
		wideBand,
		narrowBand
	}

	public enum EnergyPointerTypeOfDetermination : byte
	{
		unknown,
		userSetting,
		ageBased,
		estimated,
		measured,
		max
	}

	public enum ChrConfigurationFlag : byte
	{
		disabled4secondsSignalRelease,
		enabled4secondsSignalRelease
	}

	/// <summary>
	/// Each explicit value opens a new range that later members count on from. The ranges are 1 to
	/// 5 (reset to requestProductionLotNumber), 16 to 23 (notificationControl to
	/// trainingBenefitControl), 64 to 77 (resetUserSettings to feedTrainingBenefitFeature), 127 and
	/// 128 (startFirmwareUpdate, response), and 224 to 226 (the request group), then 240 and 255.
	/// </summary>
	public enum OperationCode : byte
	{
		reset = 1,
		requestSupportedFeatures,
		requestHardwareRevisionNumber,
		requestFirmwareRevisionNumber,
		requestProductionLotNumber,
		notificationControl = 16,
		re07Configuration,
		chrConfiguration,
		requestChrSamplingRate,
		ownCalControl,
		energyPointerControl,
		runningIndexControl,
		trainingBenefitControl,
		resetUserSettings = 64,
		setUserWeight,
		setUserHeight,
		setUserAge,
		setUserGender,
		setUserHrMax,
		setUserHrRest,
		setUserVo2Max,
		setOwnCal,
		setEnergyPointer,
		feedOwnCalFeature,
		feedEnergyPointerFeature,
		feedRunningIndexFeature,
		feedTrainingBenefitFeature,
		startFirmwareUpdate = 127,
		response,
		requestUserSettings = 224,
		requestRe07Configuration,
		requestChrConfiguration,
		bleNetworkCPUControl = 240,
		/// <summary>
		/// The @ prefix lets the C# keyword event be used as a member name. Its value is 255.
		/// </summary>
		@event = 255
	}

	/// <summary>
	/// success starts at 1, so a zero byte cast to this type has no named member.
	/// bleNetworkCPUResponse = 240 stands apart from the 1 to 5 run.
	/// </summary>
	public enum ResponseCode : byte
	{
		success = 1,
		opCodeNotSupported,
		invalidParameter,
		operationFailed,
		procedureAlreadyInProgress,
		bleNetworkCPUResponse = 240
	}

	public enum FeaturesActivationStatus : byte
	{
		success = 1,
		notDone,
		timeout,
		operationFailed,
		procedureAlreadyInProgress
	}

	public enum SportType : byte
	{
		unspecified = 0,
		running = 1,
		cycling = 2,
		rowing = 3,
		cross_training = 4,
		climbing = 5,
		skiing = 6,
		skating = 7,
		arm_exercising = 8,
		lower_body_exercising = 9,
		upper_body_exercising = 10,
		whole_body_exercising = 11
	}

	public enum ProductId : ushort
	{
		fermion = 10,
		renridor_2R = 12,
		hwtool = 13,
		unknown = 255
	}

	public enum VendorId : ushort
	{
		renridorElectro = 3492
	}

	public enum WirelessCodeType : byte
	{
		undefined,
		nonCoded,
		coded
	}

	public enum RunningPerformanceLevel : byte
	{
		notFound,
		veryLow,
		low,
		fair,
		moderate,
		good,
		veryGood,
		elite
	}

	/// <summary>
	/// Unlike ResponseCode, this enum names 0 (reservedForFutureUse), yet success is 1 in both.
	/// </summary>
	public enum UserControlPointResponseValue : byte
	{
		reservedForFutureUse,
		success,
		opCodeNotSupported,
		invalidParameter,
		operationFailed,
		userNotAuthorized
	}

	/// <summary>
	/// success and started are 0 and 1. Every named failure lies in 16 to 29, from parseFileFailed
	/// through errorFromBoard.
	/// </summary>
	public enum FirmwareUpdateStatus : byte
	{
		success,
		started,
		parseFileFailed = 16,
		initLayerFailed,
		openDeviceFailed,
		numberOfImagesFailed,
		signatureVerificationFailed,
		programmingImageFailed,
		writeDeviceMemoryFailed,
		readDeviceMemoryFailed,
		eraseDeviceMemoryFailed,
		leaveDfuFailed,
		dfufileNotFound,
		installWinUsbDriverFailed,
		firmwareUpdateIsAlreadyRunning,
		errorFromBoard
	}

	public enum BleResponseCode : byte
	{
		success,
		error,
		errorAlreadyDone,
		errorProcedureInProgress,
		errorInvalidParameter,
		errorNotAllowed,
		errorNotConnected,
		errorNotSupported,
		errorNotAccepted,
		errorBusy,
		errorRequestTimeout,
		errorNotSupportedByPeer,
		errorCanceled,
		errorEncryptionKeyMissing,
		errorInsufficientResources,
		errorNotFound,
		errorL2cap_noCredits,
		errorL2cap_mtuExceeded,
		errorInsufficientBandwidth
	}

	public enum BleGapPeerAddressType : byte
	{
		publicAddress,
		privateAddress
	}

	public enum BleGapOwnAddressType : byte
	{
		publicStatic,
		privateStatic,
		privateRandomResolvable,
		privateRandomNonResolvable
	}

	public enum BleAddressByteOrder : byte
	{
		msbToLsb,
		lsbToMsb
	}

	/// <summary>
	/// Values run 0 to 42 without gaps, then jump to 44, 50 and 52. A raw byte of 43, 49 or 51 cast
	/// to this type gives an unnamed value, and the last member, operationCancelledByHost, is 68.
	/// </summary>
	public enum BleGapErrorCode : byte
	{
		success,
		unknownHciCommand,
		unknownConnectionIdentifier,
		hardwareFailure,
		pageTimeout,
		authenticationFailure,
		pinOrKeyMissing,
		memoryCapacityExceeded,
		connectionTimeout,
		connectionLimitExceeded,
		synchronousConnectionLimitToADeviceExceeded,
		connectionAlreadyExists,
		commandDisallowed,
		connectionRejectedDueToLimitedResources,
		connectionRejectedDueToSecurityReasons,
		connectionRejectedDueToUnacceptableBdAddr,
		connectionAcceptTimeoutExceeded,
		unsupportedFeatureOrParameterValue,
		invalidHciCommandParameters,
		remoteUserTerminatedConnection,
		remoteDeviceTerminatedConnectionDueToLowResources,
		remoteDeviceTerminatedConnectionDueToPowerOff,
		connectionTerminatedByLocalHost,
		repeatedAttempts,
		pairingNotAllowed,
		unknownLpmPdu,
		unsupportedRemoteFeatureUnsupportedLmpFeature,
		scoOffsetRejected,
		scoIntervalRejected,
		scoAirModeRejected,
		invalidLmpParametersInvalidLlParameters,
		unspecifiedError,
		unsupportedLmpParameterValueUnsupportedLlParameterValue,
		roleChangeNotAllowed,
		lmpResponseTimeoutLlResponseTimeout,
		lmpErrorTransactionCollisionLlProcedureCollision,
		LmpPduNotAllowed,
		encryptionModeNotAcceptable,
		linkKeyCannotBeChanged,
		requestedQosNotSupported,
		instantPassed,
		pairingWithUnitKeyNotSupported,
		differentTransactionCollision,
		qosUnacceptableParameter = 44,
		qosRejected,
		channelAssessmentNotSupported,
		insufficientSecurity,
		parameterOutOfMandatoryRange,
		roleSwitchPending = 50,
		reservedSlotViolation = 52,
		roleSwitchFailed,
		extendedInquiryResponseTooLarge,
		secureSimplePairingNotSupportedByHost,
		hostBusyPairing,
		connectionRejectedDueToNoSuitableChannelFound,
		controllerBusy,
		unacceptableConnectionParameter,
		advertisingTimeout,
		connectionTerminatedDueToMicFailure,
		connectionFailedToBeEstablished,
		macConnectionFailed,
		coarseClockAdjustmentRejectedButWillTryToAdjustUsingClockDragging,
		type0SubmapNotDefined,
		unknownAdvertisingIdentifier,
		limitReached,
		operationCancelledByHost
	}

	/// <summary>
	/// This enum has no base type, so it is int-sized. Its values are ordered from none = 0 and
	/// fatal = 1 up to verbose = 6.
	/// </summary>
	public enum LogSeverity
	{
		none,
		fatal,
		error,
		warning,
		info,
		debug,
		verbose
	}

	/// <summary>
	/// Each member is a distinct power of two (1, 2, 4, 8, 16, 32), and crossTrainer gets 2 by
	/// counting on from treadmill.
	/// </summary>
	public enum FitnessMachineType : ushort
	{
		treadmill = 1,
		crossTrainer,
		stepClimber = 4,
		stairClimber = 8,
		rower = 16,
		indoorBike = 32
	}
}
