/*
 * Supplies fixed description texts for an MSR device as public static strings. Each is a series of
 * CRLF-terminated lines of the form index:name=value. Leading spaces give the nesting depth: an
 * entry with an empty value followed by deeper-indented lines opens a list, and each list item
 * starts again with its own X_…Index entry at index 0. The root text points to one device, the
 * device text lists service entries, and three service texts give actions, arguments and
 * variables. The names and data types follow the UPnP device-description vocabulary.
 */
using System;

namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Holds only static fields, and none is readonly, so an assignment from any code changes the
    /// text that every later reader gets. Key numbers inside an item are not always consecutive:
    /// argument entries use keys 0, 1, 2 and 5, and variable entries use 0, 1, 2 and 4. A reader
    /// must therefore match entries by number and name, not by position. Some text, such as the
    /// device type and the UDN, is repeated across fields, and each copy is a separate literal.
    /// </summary>
    public class StaticMSRTexts
    {
        /// <summary>
        /// Empty; an instance carries no state because every member is static.
        /// </summary>
        public StaticMSRTexts()
        {

        }

        /// <summary>
        /// The same URN appears literally in RootDescriptionText and DeviceDescriptionText. Those
        /// strings are not built from this field, so changing it leaves them unchanged, and all
        /// copies must be edited together to stay consistent.
        /// </summary>
        public static string DeviceType = "urn:schemas-galdevia-org:device:MCU6-MSR:1";

        /// <summary>
        /// Top level of the description: a descriptionType of simple, major and minor version
        /// numbers, a maxRequestLength value and a rootDevice entry. rootDevice has an empty value
        /// and is followed by lines with one leading space, which form its single item: device
        /// index 0, the device type and the UDN. Example of the nesting: "4:rootDevice=" sits at
        /// depth 0, then " 0:X_DeviceIndex=0" at depth 1 begins the item. The text ends after the
        /// UDN line with a trailing CRLF.
        /// </summary>
        public static string RootDescriptionText = "0:descriptionType=simple\r\n1:majorVersion=1\r\n2:minorVersion=0\r\n3:maxRequestLength=4095" +
                                                    "\r\n4:rootDevice=\r\n 0:X_DeviceIndex=0\r\n 1:deviceType=urn:schemas-galdevia-org:device:MCU6-MSR:1\r\n 2:UDN=uuid:2d71c8ef-f90e-4481-aa2d-e86049c0a84f\r\n";

        /// <summary>
        /// Describes device index 0 with the same type and UDN as RootDescriptionText, followed by
        /// name, manufacturer, model and serial fields. modelNumber, modelDescription and EPC have
        /// empty values but stay leaf entries, because no deeper-indented lines follow them.
        /// serviceList is also empty-valued, but it opens a list because indented lines follow it.
        /// Its two items, X_ServiceIndex 0 and 1, give serviceType, serviceId and UTV for
        /// InternalControl and FirmwareUpdate. These match, by serviceType and serviceId,
        /// ServiceDescriptionTextBasicControlService and ServiceDescriptionTextUpdateService.
        /// </summary>
        public static string DeviceDescriptionText = "0:X_DeviceIndex=0\r\n1:deviceType=urn:schemas-galdevia-org:device:MCU6-MSR:1\r\n2:UDN=uuid:2d71c8ef-f90e-4481-aa2d-e86049c0a84f\r\n3:friendlyName=MCU6-MSR" +
                                                    "\r\n4:manufacturer=galnera\r\n5:manufacturerURL=https://www.devicemaker.example/\r\n6:modelName=MCU6-MSR\r\n7:modelNumber=\r\n8:modelDescription=\r\n9:modelURL=https://www.devicemaker.example/\r\n10:serialNumber=123" +
                                                    "\r\n11:EPC=\r\n12:serviceList=\r\n 0:X_ServiceIndex=0\r\n 1:serviceType=urn:schemas-galdevia-org:service:InternalControl:1\r\n 2:serviceId=urn:schemas-galdevia-org:serviceId:Control" +
                                                    "\r\n 3:UTV=uuid:254ae94d-b3ba-417f-bcbe-b434df5a6975\r\n 0:X_ServiceIndex=1\r\n 1:serviceType=urn:schemas-galdevia-org:service:FirmwareUpdate:2\r\n 2:serviceId=urn:schemas-galdevia-org:serviceId:FirmwareUpdate" +
                                                    "\r\n 3:UTV=uuid:25c977e7-ef58-4adc-97fa-133717316279\r\n";

        /// <summary>
        /// Describes the Diagnose service as X_ServiceIndex 2, version 1.1. Its actionList has two
        /// actions: Status, with one out argument of type string, and SetEventMask, with one in
        /// argument EventMask of type string. Its variableList holds variables 0 to 12, each with a
        /// name, a dataType of ui1, ui2 or r4, and the flags EQ. Each argument item is
        /// X_ArgumentIndex, name, direction and dataType under keys 0, 1, 2 and 5. Each variable
        /// item is X_VariableIndex, name, dataType and flags under keys 0, 1, 2 and 4.
        /// </summary>
        public static string ServiceDescriptionTextDiagService = "0:X_ServiceIndex=2\r\n1:serviceType=urn:schemas-galdevia-org:service:Diagnose:1\r\n2:serviceId=urn:schemas-galdevia-org:serviceId:Diagnose\r\n3:UTV=uuid:63e33fc4-dc24-47cd-acc4-a7e421aaf73a" +
                                              "\r\n4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n 0:X_ActionIndex=0\r\n 1:name=Status\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Status\r\n  2:direction=out" +
                                              "\r\n  5:dataType=string\r\n 0:X_ActionIndex=1\r\n 1:name=SetEventMask\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=EventMask\r\n  2:direction=in\r\n  5:dataType=string" +
                                              "\r\n7:variableList=\r\n 0:X_VariableIndex=0\r\n 1:name=PBconnected\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n 0:X_VariableIndex=1\r\n 1:name=PBvin\r\n 2:dataType=r4\r\n 4:flags=EQ" +
                                              "\r\n 0:X_VariableIndex=2\r\n 1:name=PBVcap\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=3\r\n 1:name=PBVcap1\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=4\r\n 1:name=PBVcap2" +
                                              "\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=5\r\n 1:name=PBVcap3\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=6\r\n 1:name=PBVcap4\r\n 2:dataType=r4" +
                                              "\r\n 4:flags=EQ\r\n 0:X_VariableIndex=7\r\n 1:name=PBIchargemA\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=8\r\n 1:name=PBchargeState\r\n 2:dataType=ui2\r\n 4:flags=EQ" +
                                              "\r\n 0:X_VariableIndex=9\r\n 1:name=PBrevision\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n 0:X_VariableIndex=10\r\n 1:name=PBVcapTarget\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=11" +
                                              "\r\n 1:name=DPconnected\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n 0:X_VariableIndex=12\r\n 1:name=FRAMconnected\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n";


        /// <summary>
        /// Describes the FirmwareUpdate service as X_ServiceIndex 1, version 1.1, with the same
        /// serviceType, serviceId and UTV as its entry in DeviceDescriptionText. Actions 0 to 4 are
        /// GetFirmwareVersion (out string), EnterFirmwareUpdateMode, WriteFirmwareBytes (in Index
        /// as ui4 and in Bytes as bin.base64), StartUpdate, and GetHardwareRevision (out Hardware
        /// and Revision, both ui1). An action without arguments, such as EnterFirmwareUpdateMode,
        /// has no argumentList key: its name line is followed directly by the next X_ActionIndex
        /// line. One variable, UpdateStatus, is ui1 with flags EQ.
        /// </summary>
        public static string ServiceDescriptionTextUpdateService = "0:X_ServiceIndex=1\r\n1:serviceType=urn:schemas-galdevia-org:service:FirmwareUpdate:2\r\n2:serviceId=urn:schemas-galdevia-org:serviceId:FirmwareUpdate\r\n3:UTV=uuid:25c977e7-ef58-4adc-97fa-133717316279" +
                                                   "\r\n4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n 0:X_ActionIndex=0\r\n 1:name=GetFirmwareVersion\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=FirmwareVersion" +
                                                   "\r\n  2:direction=out\r\n  5:dataType=string\r\n 0:X_ActionIndex=1\r\n 1:name=EnterFirmwareUpdateMode\r\n 0:X_ActionIndex=2\r\n 1:name=WriteFirmwareBytes\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0" +
                                                   "\r\n  1:name=Index\r\n  2:direction=in\r\n  5:dataType=ui4\r\n  0:X_ArgumentIndex=1\r\n  1:name=Bytes\r\n  2:direction=in\r\n  5:dataType=bin.base64\r\n 0:X_ActionIndex=3\r\n 1:name=StartUpdate" +
                                                   "\r\n 0:X_ActionIndex=4\r\n 1:name=GetHardwareRevision\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Hardware\r\n  2:direction=out\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=1" +
                                                   "\r\n  1:name=Revision\r\n  2:direction=out\r\n  5:dataType=ui1\r\n7:variableList=\r\n 0:X_VariableIndex=0\r\n 1:name=UpdateStatus\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n";

        /// <summary>
        /// Describes the InternalControl service as X_ServiceIndex 0, version 1.1, with actions
        /// indexed 0 to 36 and variables indexed 0 to 35. The actions cover motion (SetSpeed,
        /// SetElevation, Stop), sessions, stored totals, logging, and the exchange of Fi, HBS and
        /// RS232 data. Nine of them, including HoldSpeed, StartSession and WakeUp, have no
        /// argumentList. Some actions mix directions, such as ResetSystemErrors with errorFlags in
        /// and resultFlags out, and every binary payload here uses bin.hex. Variable flags are
        /// combinations of E, Q and U, written in varying order: E, EQ, QE, QUE and EUQ.
        /// </summary>
        public static string ServiceDescriptionTextBasicControlService = "0:X_ServiceIndex=0\r\n1:serviceType=urn:schemas-galdevia-org:service:InternalControl:1\r\n2:serviceId=urn:schemas-galdevia-org:serviceId:Control" +
                                                           "\r\n3:UTV=uuid:254ae94d-b3ba-417f-bcbe-b134df5a5975\r\n4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n 0:X_ActionIndex=0" +
                                                           "\r\n 1:name=SetSpeed\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=speed\r\n  2:direction=in\r\n  5:dataType=r4\r\n  0:X_ArgumentIndex=1" +
                                                           "\r\n  1:name=acceleration\r\n  2:direction=in\r\n  5:dataType=r4\r\n 0:X_ActionIndex=1\r\n 1:name=SetElevation\r\n 2:argumentList=" +
                                                           "\r\n  0:X_ArgumentIndex=0\r\n  1:name=elevation\r\n  2:direction=in\r\n  5:dataType=r4\r\n 0:X_ActionIndex=2\r\n 1:name=HoldSpeed" +
                                                           "\r\n 0:X_ActionIndex=3\r\n 1:name=HoldElevation\r\n 0:X_ActionIndex=4\r\n 1:name=Stop\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0" +
                                                           "\r\n  1:name=acceleration\r\n  2:direction=in\r\n  5:dataType=r4\r\n 0:X_ActionIndex=5\r\n 1:name=Beep\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0" +
                                                           "\r\n  1:name=length\r\n  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=6\r\n 1:name=SetOptionParameter\r\n 2:argumentList=" +
                                                           "\r\n  0:X_ArgumentIndex=0\r\n  1:name=parameterName\r\n  2:direction=in\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=1" +
                                                           "\r\n  1:name=parameterValue\r\n  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=7\r\n 1:name=StartElevationReference" +
                                                           "\r\n 0:X_ActionIndex=8\r\n 1:name=AbortElevationReference\r\n 0:X_ActionIndex=9\r\n 1:name=StartSession\r\n 0:X_ActionIndex=10" +
                                                           "\r\n 1:name=ContinueSession\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=timeLeft\r\n  2:direction=out\r\n  5:dataType=ui2" +
                                                           "\r\n 0:X_ActionIndex=11\r\n 1:name=StopSession\r\n 0:X_ActionIndex=12\r\n 1:name=SetSystemDateTime\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0" +
                                                           "\r\n  1:name=year\r\n  2:direction=in\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=1\r\n  1:name=month\r\n  2:direction=in\r\n  5:dataType=ui1" +
                                                           "\r\n  0:X_ArgumentIndex=2\r\n  1:name=day\r\n  2:direction=in\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=3\r\n  1:name=hour" +
                                                           "\r\n  2:direction=in\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=4\r\n  1:name=minute\r\n  2:direction=in\r\n  5:dataType=ui1" +
                                                           "\r\n  0:X_ArgumentIndex=5\r\n  1:name=second\r\n  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=13\r\n 1:name=GetTotalUpTime" +
                                                           "\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=totalUpTime\r\n  2:direction=out\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=14" +
                                                           "\r\n 1:name=GetTotalRunTime\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=totalRunTime\r\n  2:direction=out\r\n  5:dataType=ui4" +
                                                           "\r\n 0:X_ActionIndex=15\r\n 1:name=GetTotalDistance\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=totalDistance\r\n  2:direction=out" +
                                                           "\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=16\r\n 1:name=SetTotalUpTime\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=totalUpTime" +
                                                           "\r\n  2:direction=in\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=17\r\n 1:name=SetTotalRunTime\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0" +
                                                           "\r\n  1:name=totalRunTime\r\n  2:direction=in\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=18\r\n 1:name=SetTotalDistance\r\n 2:argumentList=" +
                                                           "\r\n  0:X_ArgumentIndex=0\r\n  1:name=totalDistance\r\n  2:direction=in\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=19\r\n 1:name=RequestShutdown" +
                                                           "\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=restart\r\n  2:direction=in\r\n  5:dataType=boolean\r\n 0:X_ActionIndex=20" +
                                                           "\r\n 1:name=ResetSystemErrors\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=errorFlags\r\n  2:direction=in\r\n  5:dataType=ui4" +
                                                           "\r\n  0:X_ArgumentIndex=1\r\n  1:name=resultFlags\r\n  2:direction=out\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=21\r\n 1:name=GetLogString" +
                                                           "\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=level\r\n  2:direction=out\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=1" +
                                                           "\r\n  1:name=message\r\n  2:direction=out\r\n  5:dataType=string\r\n 0:X_ActionIndex=22\r\n 1:name=SetTotalElevationTime" +
                                                           "\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=totalElevatorTime\r\n  2:direction=in\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=23" +
                                                           "\r\n 1:name=GetTotalElevationTime\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=totalElevationTime\r\n  2:direction=out" +
                                                           "\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=24\r\n 1:name=SendAndReceiveFiData\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=FiDataIn" +
                                                           "\r\n  2:direction=in\r\n  5:dataType=bin.hex\r\n  0:X_ArgumentIndex=1\r\n  1:name=FiDataOut\r\n  2:direction=out\r\n  5:dataType=bin.hex" +
                                                           "\r\n 0:X_ActionIndex=25\r\n 1:name=SetFiPassThrough\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=activatePassThrough" +
                                                           "\r\n  2:direction=in\r\n  5:dataType=boolean\r\n 0:X_ActionIndex=26\r\n 1:name=GetFiVersion\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0" +
                                                           "\r\n  1:name=version\r\n  2:direction=out\r\n  5:dataType=ui2\r\n 0:X_ActionIndex=27\r\n 1:name=WakeUp\r\n 0:X_ActionIndex=28" +
                                                           "\r\n 1:name=SetFeedBackLines\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Line1High\r\n  2:direction=in\r\n  5:dataType=boolean" +
                                                           "\r\n  0:X_ArgumentIndex=1\r\n  1:name=Line2High\r\n  2:direction=in\r\n  5:dataType=boolean\r\n 0:X_ActionIndex=29\r\n 1:name=GetSpeedLog" +
                                                           "\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Log\r\n  2:direction=out\r\n  5:dataType=bin.hex\r\n 0:X_ActionIndex=30" +
                                                           "\r\n 1:name=ElevationUp\r\n 0:X_ActionIndex=31\r\n 1:name=ElevationDown\r\n 0:X_ActionIndex=32\r\n 1:name=GetOptionParameter" +
                                                           "\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=parameterName\r\n  2:direction=in\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=1" +
                                                           "\r\n  1:name=parameterValue\r\n  2:direction=out\r\n  5:dataType=string\r\n 0:X_ActionIndex=33\r\n 1:name=SetElevationIncrements" +
                                                           "\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=elevationIncrements\r\n  2:direction=in\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=34" +
                                                           "\r\n 1:name=SendHBS\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=HBSTX\r\n  2:direction=in\r\n  5:dataType=bin.hex" +
                                                           "\r\n 0:X_ActionIndex=35\r\n 1:name=SetRS232Parameter\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=baudrate\r\n  2:direction=in" +
                                                           "\r\n  5:dataType=ui4\r\n  0:X_ArgumentIndex=1\r\n  1:name=wordlength_incl_parity\r\n  2:direction=in\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=2" +
                                                           "\r\n  1:name=stopbits\r\n  2:direction=in\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=3\r\n  1:name=parity\r\n  2:direction=in\r\n  5:dataType=string" +
                                                           "\r\n 0:X_ActionIndex=36\r\n 1:name=SendRS232\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=RS232TX\r\n  2:direction=in\r\n  5:dataType=bin.hex" +
                                                           "\r\n7:variableList=\r\n 0:X_VariableIndex=0\r\n 1:name=ActualSpeed\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=1\r\n 1:name=TargetSpeed" +
                                                           "\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=2\r\n 1:name=ActualElevation\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=3" +
                                                           "\r\n 1:name=TargetElevation\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=4\r\n 1:name=ElevatorStatus\r\n 2:dataType=ui1\r\n 4:flags=EQ" +
                                                           "\r\n 0:X_VariableIndex=5\r\n 1:name=HeartRateBeat\r\n 2:dataType=ui4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=6\r\n 1:name=KeyState\r\n 2:dataType=ui4" +
                                                           "\r\n 4:flags=E\r\n 0:X_VariableIndex=7\r\n 1:name=EmergencyStop\r\n 2:dataType=boolean\r\n 4:flags=EQ\r\n 0:X_VariableIndex=8" +
                                                           "\r\n 1:name=QuickStop\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n 0:X_VariableIndex=9\r\n 1:name=SystemErrors\r\n 2:dataType=ui4\r\n 4:flags=EQ" +
                                                           "\r\n 0:X_VariableIndex=10\r\n 1:name=LogString\r\n 2:dataType=string\r\n 4:flags=E\r\n 0:X_VariableIndex=11\r\n 1:name=Shutdown" +
                                                           "\r\n 2:dataType=boolean\r\n 4:flags=EQ\r\n 0:X_VariableIndex=12\r\n 1:name=ElevationReferenceState\r\n 2:dataType=ui1\r\n 4:flags=EQ" +
                                                           "\r\n 0:X_VariableIndex=13\r\n 1:name=HeartRate\r\n 2:dataType=ui4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=14\r\n 1:name=DisplayBrightness" +
                                                           "\r\n 2:dataType=ui1\r\n 4:flags=EUQ\r\n 0:X_VariableIndex=15\r\n 1:name=PowerState\r\n 2:dataType=ui4\r\n 4:flags=E\r\n 0:X_VariableIndex=16" +
                                                           "\r\n 1:name=RRInterval\r\n 2:dataType=ui4\r\n 4:flags=E\r\n 0:X_VariableIndex=17\r\n 1:name=RealElevation\r\n 2:dataType=i4\r\n 4:flags=EQ" +
                                                           "\r\n 0:X_VariableIndex=18\r\n 1:name=MeasuredSpeed1\r\n 2:dataType=r4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=19\r\n 1:name=FiError\r\n 2:dataType=i2" +
                                                           "\r\n 4:flags=EQ\r\n 0:X_VariableIndex=20\r\n 1:name=QuickStopFrozen\r\n 2:dataType=boolean\r\n 4:flags=QUE\r\n 0:X_VariableIndex=21\r\n 1:name=FiState" +
                                                           "\r\n 2:dataType=ui1\r\n 4:flags=QE\r\n 0:X_VariableIndex=22\r\n 1:name=Step\r\n 2:dataType=ui4\r\n 4:flags=E\r\n 0:X_VariableIndex=23\r\n 1:name=SpeedLog" +
                                                           "\r\n 2:dataType=boolean\r\n 4:flags=QUE\r\n 0:X_VariableIndex=24\r\n 1:name=MotorBrakeCountDown\r\n 2:dataType=ui4\r\n 4:flags=E" +
                                                           "\r\n 0:X_VariableIndex=25\r\n 1:name=DisplayMeasuredSpeed\r\n 2:dataType=r4\r\n 4:flags=QE\r\n 0:X_VariableIndex=26\r\n 1:name=ControlStatus" +
                                                           "\r\n 2:dataType=ui1\r\n 4:flags=QE\r\n 0:X_VariableIndex=27\r\n 1:name=ActualPower\r\n 2:dataType=i4\r\n 4:flags=QUE\r\n 0:X_VariableIndex=28" +
                                                           "\r\n 1:name=EnergyConsumption\r\n 2:dataType=r4\r\n 4:flags=QUE\r\n 0:X_VariableIndex=29\r\n 1:name=MET\r\n 2:dataType=r4\r\n 4:flags=QE" +
                                                           "\r\n 0:X_VariableIndex=30\r\n 1:name=Time\r\n 2:dataType=i4\r\n 4:flags=QUE\r\n 0:X_VariableIndex=31\r\n 1:name=Distance\r\n 2:dataType=r4" +
                                                           "\r\n 4:flags=QUE\r\n 0:X_VariableIndex=32\r\n 1:name=Height\r\n 2:dataType=r4\r\n 4:flags=QUE\r\n 0:X_VariableIndex=33\r\n 1:name=Weight" +
                                                           "\r\n 2:dataType=r4\r\n 4:flags=QUE\r\n 0:X_VariableIndex=34\r\n 1:name=HBSRX\r\n 2:dataType=bin.hex\r\n 4:flags=E\r\n 0:X_VariableIndex=35" +
                                                           "\r\n 1:name=RS232RX\r\n 2:dataType=bin.hex\r\n 4:flags=E\r\n";
    }
}
