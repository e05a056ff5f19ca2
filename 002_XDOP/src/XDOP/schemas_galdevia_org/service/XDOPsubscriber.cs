using System;

namespace XDOP.schemas_galdevia_org.service {
    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServicePDFCreated events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServicePDFCreated(string created);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceWorkoutInfo events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceWorkoutInfo(string newValue);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServicePerturbationState events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServicePerturbationState(byte state);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceMotorBrake events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceMotorBrake(UInt32 newValue);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceHydraulicOptions events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceHydraulicOptions(byte[] newValue);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceMeasuredSpeed1 events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceMeasuredSpeed1(double newValue); 

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlService_ProfileAdded events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlService_ProfileAdded(string profile);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceShutdown events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceShutdown(bool noOfBytes);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceUpdate events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceUpdate(string noOfBytes);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceRatingScaleValue events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceRatingScaleValue(string newvalue);

    /// <summary>
    /// Handler for updating MCU6coscomv4ParaControlSerivceElevatorState events
    /// </summary>
    public delegate void OnChangeMCU6coscomv4ParaControlSerivceElevatorState(byte newvalue);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceNFCAvailable events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceNFCAvailable(Boolean available);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceSummaryTimeoutRunning events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceSummaryTimeoutRunning(bool isRunning);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceUKKResult events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceUKKResult(string uKKResult);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceWorkoutRecord events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceWorkoutRecord(string newValue);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServiceUserData events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServiceUserData(string userData);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServicePositionControlPosition events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServicePositionControlPosition(double newValue);

    /// <summary>
    /// Handler for updating MCU6coscomV4ParaControlServicePositionControlSettings events
    /// </summary>
    public delegate void OnChangeMCU6coscomV4ParaControlServicePositionControlSettings(string newValue);

    /// <summary>
    /// Handler for updating ChangePerturbationServiceState events
    /// </summary>
    public delegate void OnChangePerturbationServiceState(byte newValue);
    /// <summary>
    /// Handler for updating OnChangePerturbationServiceProfileRunning events
    /// </summary>
    public delegate void OnChangePerturbationServiceProfileRunning(bool newValue);
}
