namespace jalveFen
{
    using XDOP.Core.Description;

    /// <summary>
    /// Description texts of the MCU6 V4 treadmill device (root, device and the four service
    /// descriptions). InitDescriptions puts them in the description cache (MCU6Treadmill_1 and the
    /// main program at its start call it), and the main program's device side serves them from there.
    /// </summary>
    public static class StaticElvoliaV4Texts
    {
        /// <summary>
        /// The device type the descriptions below are cached under; the main program's device side
        /// reads them back under the same type.
        /// </summary>
        public static string DeviceType = "urn:schemas-galdevia-org:device:MCU6Treadmill:1";

        /// <summary>
        /// One root device, index 0, with the type and UDN of DeviceDescription.
        /// </summary>
        public static string RootDescription = "0:descriptionType=simple\r\n1:majorVersion=1\r\n2:minorVersion=0\r\n3:maxRequestLength=4095\r\n" +
            "4:rootDevice=\r\n 0:X_DeviceIndex=0\r\n 1:deviceType=urn:schemas-galdevia-org:device:MCU6Treadmill:1\r\n" +
            " 2:UDN=uuid:12fbffad-fb3f-4ff5-b160-7d52ea198a9b\r\n";

        /// <summary>
        /// Lists the four services with the indices 0, 1, 10 and 50 that the device side
        /// dispatches on.
        /// </summary>
        public static string DeviceDescription = "0:X_DeviceIndex=0\r\n1:deviceType=urn:schemas-galdevia-org:device:MCU6Treadmill:1\r\n" +
            "2:UDN=uuid:12fbffad-fb3f-4ff5-b160-7d52ea198a9b\r\n3:friendlyName=MCU6Treadmill\r\n4:manufacturer=galnera\r\n" +
            "5:manufacturerURL=https://www.devicemaker.example/\r\n6:modelName=MCU6Treadmill\r\n7:modelNumber=\r\n" +
            "8:modelDescription=\r\n9:modelURL=https://www.devicemaker.example/\r\n10:serialNumber=\r\n11:EPC=\r\n" +
            "12:serviceList=\r\n 0:X_ServiceIndex=0\r\n 1:serviceType=urn:schemas-galdevia-org:service:BasicControl:1\r\n" +
            " 2:serviceId=urn:schemas-galdevia-org:serviceId:BasicControl\r\n" +
            " 3:UTV=uuid:2a4e9f0f-06e1-4e11-98a8-ba26a96cc57b\r\n 0:X_ServiceIndex=1\r\n" +
            " 1:serviceType=urn:schemas-galdevia-org:service:ExtendedRemote:1\r\n" +
            " 2:serviceId=urn:schemas-galdevia-org:serviceId:ExtendedRemote\r\n" +
            " 3:UTV=uuid:e923d18b-23cb-4b33-b9f5-8c679be3e51f\r\n 0:X_ServiceIndex=10\r\n" +
            " 1:serviceType=urn:schemas-galdevia-org:service:HighAccelerationService:1\r\n" +
            " 2:serviceId=urn:schemas-galdevia-org:serviceId:Perturbation\r\n" +
            " 3:UTV=uuid:1ea97521-d4c8-4d25-b73a-cfa8a246dc5c\r\n 0:X_ServiceIndex=50\r\n" +
            " 1:serviceType=urn:schemas-galdevia-org:service:ParaControlService:1\r\n" +
            " 2:serviceId=urn:schemas-galdevia-org:serviceId:ParaControl\r\n" +
            " 3:UTV=uuid:f04e6a83-b40b-47ee-861b-b913c74f82d8\r\n";

        /// <summary>
        /// Service 0: speed, elevation, power and person data; action and variable indices as the
        /// device side numbers them.
        /// </summary>
        public static string BasicControlServiceDescription = "0:X_ServiceIndex=0\r\n1:serviceType=urn:schemas-galdevia-org:service:BasicControl:1\r\n" +
            "2:serviceId=urn:schemas-galdevia-org:serviceId:BasicControl\r\n" +
            "3:UTV=uuid:2a4e9f0f-06e1-4e11-98a8-ba26a96cc57b\r\n4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n" +
            " 0:X_ActionIndex=0\r\n 1:name=GetDeviceInformation\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=DeviceType\r\n  2:direction=out\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=1\r\n" +
            "  1:name=Variant\r\n  2:direction=out\r\n  5:dataType=i4\r\n  0:X_ArgumentIndex=2\r\n  1:name=SerialNumber\r\n" +
            "  2:direction=out\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=3\r\n  1:name=FirmwareVersion\r\n" +
            "  2:direction=out\r\n  5:dataType=string\r\n 0:X_ActionIndex=1\r\n 1:name=SetEventMask\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=EventMask\r\n  2:direction=in\r\n  5:dataType=string\r\n" +
            " 0:X_ActionIndex=2\r\n 1:name=RequestControl\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=Message\r\n  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=3\r\n 1:name=ResetFailsafe\r\n" +
            " 0:X_ActionIndex=4\r\n 1:name=SetSpeed\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Speed\r\n" +
            "  2:direction=in\r\n  5:dataType=r8\r\n  0:X_ArgumentIndex=1\r\n  1:name=Acceleration\r\n  2:direction=in\r\n" +
            "  5:dataType=r8\r\n 0:X_ActionIndex=5\r\n 1:name=GetSpeedRange\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=MinimalSpeed\r\n  2:direction=out\r\n  5:dataType=r8\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=MaximalSpeed\r\n  2:direction=out\r\n  5:dataType=r8\r\n" +
            " 0:X_ActionIndex=6\r\n 1:name=GetAccelDecelRange\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=MinAcceleration\r\n  2:direction=out\r\n  5:dataType=r8\r\n  0:X_ArgumentIndex=1\r\n" +
            "  1:name=MaxAcceleration\r\n  2:direction=out\r\n  5:dataType=r8\r\n 0:X_ActionIndex=7\r\n" +
            " 1:name=HoldSpeed\r\n 0:X_ActionIndex=8\r\n 1:name=SetElevation\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=Elevation\r\n  2:direction=in\r\n  5:dataType=r8\r\n 0:X_ActionIndex=9\r\n" +
            " 1:name=GetElevationRange\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=MinimalElevation\r\n" +
            "  2:direction=out\r\n  5:dataType=r8\r\n  0:X_ArgumentIndex=1\r\n  1:name=MaximalElevation\r\n" +
            "  2:direction=out\r\n  5:dataType=r8\r\n 0:X_ActionIndex=10\r\n 1:name=HoldElevation\r\n" +
            " 0:X_ActionIndex=11\r\n 1:name=SetPower\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Power\r\n" +
            "  2:direction=in\r\n  5:dataType=i4\r\n 0:X_ActionIndex=12\r\n 1:name=Start\r\n 0:X_ActionIndex=13\r\n" +
            " 1:name=Stop\r\n 0:X_ActionIndex=14\r\n 1:name=SetPersonData\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=Gender\r\n  2:direction=in\r\n  5:dataType=char\r\n  0:X_ArgumentIndex=1\r\n  1:name=Age\r\n" +
            "  2:direction=in\r\n  5:dataType=i4\r\n  0:X_ArgumentIndex=2\r\n  1:name=Height\r\n  2:direction=in\r\n" +
            "  5:dataType=i4\r\n  0:X_ArgumentIndex=3\r\n  1:name=Weight\r\n  2:direction=in\r\n  5:dataType=r8\r\n" +
            " 0:X_ActionIndex=15\r\n 1:name=ResetCounterValues\r\n 0:X_ActionIndex=16\r\n 1:name=SetTorque\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Torque\r\n  2:direction=in\r\n  5:dataType=r8\r\n" +
            " 0:X_ActionIndex=17\r\n 1:name=SetCadence\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Cadence\r\n" +
            "  2:direction=in\r\n  5:dataType=i4\r\n 0:X_ActionIndex=18\r\n 1:name=SetElevationWithSpeed\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Elevation\r\n  2:direction=in\r\n  5:dataType=r8\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=ElevationSpeed\r\n  2:direction=in\r\n  5:dataType=r8\r\n" +
            " 0:X_ActionIndex=19\r\n 1:name=Beep\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Duration\r\n" +
            "  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=20\r\n 1:name=GetPersonData\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=Gender\r\n  2:direction=out\r\n  5:dataType=char\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=Age\r\n  2:direction=out\r\n  5:dataType=i4\r\n  0:X_ArgumentIndex=2\r\n" +
            "  1:name=Height\r\n  2:direction=out\r\n  5:dataType=i4\r\n  0:X_ArgumentIndex=3\r\n  1:name=Weight\r\n" +
            "  2:direction=out\r\n  5:dataType=r8\r\n7:variableList=\r\n 0:X_VariableIndex=0\r\n 1:name=ControlStatus\r\n" +
            " 2:dataType=ui1\r\n 4:flags=EQ\r\n 0:X_VariableIndex=1\r\n 1:name=ControlAllowed\r\n 2:dataType=ui1\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=2\r\n 1:name=ActualSpeed\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=3\r\n 1:name=TargetSpeed\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n 0:X_VariableIndex=4\r\n" +
            " 1:name=ActualElevation\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n 0:X_VariableIndex=5\r\n" +
            " 1:name=TargetElevation\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n 0:X_VariableIndex=6\r\n 1:name=ActualPower\r\n" +
            " 2:dataType=i4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=7\r\n 1:name=TargetPower\r\n 2:dataType=i4\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=8\r\n 1:name=EnergyConsumption\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=9\r\n 1:name=MET\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n 0:X_VariableIndex=10\r\n" +
            " 1:name=Time\r\n 2:dataType=i4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=11\r\n 1:name=Distance\r\n" +
            " 2:dataType=r8\r\n 4:flags=EQ\r\n 0:X_VariableIndex=12\r\n 1:name=ActualCadence\r\n 2:dataType=i4\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=13\r\n 1:name=Height\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=14\r\n 1:name=HeartRate\r\n 2:dataType=ui4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=15\r\n" +
            " 1:name=RRInterval\r\n 2:dataType=ui4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=16\r\n 1:name=Errors\r\n" +
            " 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=18\r\n 1:name=ActualTorque\r\n 2:dataType=r8\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=19\r\n 1:name=TargetTorque\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=20\r\n 1:name=StepHeight\r\n 2:dataType=i4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=21\r\n" +
            " 1:name=TargetCadence\r\n 2:dataType=i4\r\n 4:flags=EQ\r\n";

        /// <summary>
        /// Service 1: user messages, profiles, permissions and RFID.
        /// </summary>
        public static string ExtendedRemoteServiceDescription = "0:X_ServiceIndex=1\r\n1:serviceType=urn:schemas-galdevia-org:service:ExtendedRemote:1\r\n" +
            "2:serviceId=urn:schemas-galdevia-org:serviceId:ExtendedRemote\r\n" +
            "3:UTV=uuid:e923d18b-23cb-4b33-b9f5-8c679be3e51f\r\n4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n" +
            " 0:X_ActionIndex=0\r\n 1:name=SetEventMask\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=EventMask\r\n  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=1\r\n" +
            " 1:name=ShowUserMessage\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=message\r\n" +
            "  2:direction=in\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=1\r\n  1:name=displayTime\r\n" +
            "  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=2\r\n 1:name=ShowUserImage\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=imageToShow\r\n  2:direction=in\r\n  5:dataType=bin.base64\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=displayTime\r\n  2:direction=in\r\n  5:dataType=ui1\r\n" +
            " 0:X_ActionIndex=3\r\n 1:name=StartProfile\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=profileXML\r\n  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=4\r\n" +
            " 1:name=RequestPermissions\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=extSoftwareName\r\n" +
            "  2:direction=in\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=1\r\n  1:name=requestedPermissions\r\n" +
            "  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=5\r\n 1:name=SetPersonData\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=Name\r\n  2:direction=in\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=1\r\n" +
            "  1:name=PatientID\r\n  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=6\r\n" +
            " 1:name=ResetInterval\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=type\r\n  2:direction=in\r\n" +
            "  5:dataType=ui1\r\n7:variableList=\r\n 0:X_VariableIndex=0\r\n 1:name=RFID\r\n 2:dataType=string\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=1\r\n 1:name=TerminalLanguage\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=2\r\n 1:name=Permissions\r\n 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=3\r\n" +
            " 1:name=RequestedProfileResult\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n";

        /// <summary>
        /// Service 10: perturbation and high acceleration profiles.
        /// </summary>
        public static string PerturbationServiceDescription = "0:X_ServiceIndex=10\r\n1:serviceType=urn:schemas-galdevia-org:service:HighAccelerationService:1\r\n" +
            "2:serviceId=urn:schemas-galdevia-org:serviceId:Perturbation\r\n" +
            "3:UTV=uuid:1ea97521-d4c8-4d25-b73a-cfa8a246dc5c\r\n4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n" +
            " 0:X_ActionIndex=0\r\n 1:name=SetProfile\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=ProfileIndex\r\n  2:direction=in\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=1\r\n  1:name=Profile\r\n" +
            "  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=1\r\n 1:name=StartProfile\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=ProfileIndex\r\n  2:direction=in\r\n  5:dataType=i2\r\n" +
            " 0:X_ActionIndex=2\r\n 1:name=StopProfile\r\n 0:X_ActionIndex=3\r\n 1:name=GetProfle\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=ProfileIndex\r\n  2:direction=in\r\n  5:dataType=ui1\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=Profile\r\n  2:direction=out\r\n  5:dataType=string\r\n" +
            " 0:X_ActionIndex=4\r\n 1:name=EnablePerturbation\r\n 0:X_ActionIndex=5\r\n 1:name=DisableMode\r\n" +
            " 0:X_ActionIndex=6\r\n 1:name=EnableHighAcceleration\r\n 0:X_ActionIndex=7\r\n 1:name=SetSpeed\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Speed\r\n  2:direction=in\r\n  5:dataType=r8\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=Acceleration\r\n  2:direction=in\r\n  5:dataType=r8\r\n7:variableList=\r\n" +
            " 0:X_VariableIndex=0\r\n 1:name=ProfileRunning\r\n 2:dataType=boolean\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=1\r\n 1:name=PerturbationState\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=2\r\n 1:name=HighAccelerationState\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n";

        /// <summary>
        /// Service 50: profiles, totals, files, heart rate and HBS brake. Action 52 is not
        /// described.
        /// </summary>
        public static string ParaControlServiceDescription = "0:X_ServiceIndex=50\r\n1:serviceType=urn:schemas-galdevia-org:service:ParaControlService:1\r\n" +
            "2:serviceId=urn:schemas-galdevia-org:serviceId:ParaControl\r\n" +
            "3:UTV=uuid:f04e6a83-b40b-47ee-861b-b913c74f82d8\r\n4:majorVersion=1\r\n5:minorVersion=1\r\n6:actionList=\r\n" +
            " 0:X_ActionIndex=0\r\n 1:name=SetProfile\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=ProfileIndex\r\n  2:direction=in\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=1\r\n  1:name=Profile\r\n" +
            "  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=1\r\n 1:name=StartProfile\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=ProfileIndex\r\n  2:direction=in\r\n  5:dataType=ui1\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=CountdownSecs\r\n  2:direction=in\r\n  5:dataType=ui1\r\n" +
            "  0:X_ArgumentIndex=2\r\n  1:name=Mode\r\n  2:direction=in\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=3\r\n" +
            "  1:name=AutomaticPositionControl\r\n  2:direction=in\r\n  5:dataType=boolean\r\n 0:X_ActionIndex=2\r\n" +
            " 1:name=MoveToNextStep\r\n 0:X_ActionIndex=3\r\n 1:name=MoveToPreviousStep\r\n 0:X_ActionIndex=4\r\n" +
            " 1:name=StartCooldown\r\n 0:X_ActionIndex=5\r\n 1:name=QuickStop\r\n 0:X_ActionIndex=6\r\n" +
            " 1:name=FreezeProfile\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=stopBelt\r\n" +
            "  2:direction=in\r\n  5:dataType=boolean\r\n 0:X_ActionIndex=7\r\n 1:name=UnFreezeProfile\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=continueWithLastSpeed\r\n  2:direction=in\r\n" +
            "  5:dataType=boolean\r\n 0:X_ActionIndex=8\r\n 1:name=ResumeProfile\r\n 0:X_ActionIndex=9\r\n" +
            " 1:name=StopProfile\r\n 0:X_ActionIndex=10\r\n 1:name=PauseProfile\r\n 0:X_ActionIndex=11\r\n" +
            " 1:name=SetNewTarget\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Type\r\n  2:direction=in\r\n" +
            "  5:dataType=string\r\n  0:X_ArgumentIndex=1\r\n  1:name=Value\r\n  2:direction=in\r\n  5:dataType=string\r\n" +
            "  0:X_ArgumentIndex=2\r\n  1:name=CountdownSeconds\r\n  2:direction=in\r\n  5:dataType=ui1\r\n" +
            " 0:X_ActionIndex=12\r\n 1:name=CountDownButtonPressed\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=ID\r\n  2:direction=in\r\n  5:dataType=ui4\r\n  0:X_ArgumentIndex=1\r\n  1:name=Button\r\n" +
            "  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=13\r\n 1:name=LegalizeParaControl\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=key1\r\n  2:direction=in\r\n  5:dataType=i4\r\n" +
            " 0:X_ActionIndex=14\r\n 1:name=FilePrepare\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=FileType\r\n  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=15\r\n 1:name=FileGet\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Len\r\n  2:direction=in\r\n  5:dataType=ui4\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=Status\r\n  2:direction=out\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=2\r\n" +
            "  1:name=Data\r\n  2:direction=out\r\n  5:dataType=bin.base64\r\n  0:X_ArgumentIndex=3\r\n" +
            "  1:name=RemainingLen\r\n  2:direction=out\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=16\r\n" +
            " 1:name=TryResetSystemErrors\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=ErrorFlags\r\n" +
            "  2:direction=in\r\n  5:dataType=ui4\r\n  0:X_ArgumentIndex=1\r\n  1:name=IsError\r\n  2:direction=in\r\n" +
            "  5:dataType=boolean\r\n  0:X_ArgumentIndex=2\r\n  1:name=Success\r\n  2:direction=out\r\n" +
            "  5:dataType=boolean\r\n 0:X_ActionIndex=17\r\n 1:name=Update_TransferUpdateFile\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=Data\r\n  2:direction=in\r\n  5:dataType=bin.base64\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=State\r\n  2:direction=in\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=2\r\n" +
            "  1:name=FileEnum\r\n  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=18\r\n 1:name=Update_Start\r\n" +
            " 0:X_ActionIndex=19\r\n 1:name=ResetValue\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=ValueToReset\r\n  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=20\r\n" +
            " 1:name=ResetServiceIntervalls\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=oil\r\n" +
            "  2:direction=in\r\n  5:dataType=boolean\r\n  0:X_ArgumentIndex=1\r\n  1:name=time\r\n  2:direction=in\r\n" +
            "  5:dataType=boolean\r\n 0:X_ActionIndex=21\r\n 1:name=Update_Abort\r\n 0:X_ActionIndex=22\r\n" +
            " 1:name=ConnectDisconnectToBLESender\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=address\r\n" +
            "  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=23\r\n 1:name=Restart\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=restart\r\n  2:direction=in\r\n  5:dataType=boolean\r\n" +
            " 0:X_ActionIndex=24\r\n 1:name=GetTotalTimes\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=distance\r\n  2:direction=out\r\n  5:dataType=ui4\r\n  0:X_ArgumentIndex=1\r\n" +
            "  1:name=elevationTime\r\n  2:direction=out\r\n  5:dataType=ui4\r\n  0:X_ArgumentIndex=2\r\n" +
            "  1:name=runTime\r\n  2:direction=out\r\n  5:dataType=ui4\r\n  0:X_ArgumentIndex=3\r\n  1:name=upTime\r\n" +
            "  2:direction=out\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=25\r\n 1:name=SetTotalUpTime\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=totalUpTime\r\n  2:direction=in\r\n  5:dataType=ui4\r\n" +
            " 0:X_ActionIndex=26\r\n 1:name=SetTotalRunTime\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=totalRunTime\r\n  2:direction=in\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=27\r\n" +
            " 1:name=SetTotalDistance\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=totalDistance\r\n" +
            "  2:direction=in\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=28\r\n 1:name=SetTotalElevationTime\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=totalElevatorTime\r\n  2:direction=in\r\n" +
            "  5:dataType=ui4\r\n 0:X_ActionIndex=29\r\n 1:name=StartElevationReference\r\n 0:X_ActionIndex=30\r\n" +
            " 1:name=AbortElevationReference\r\n 0:X_ActionIndex=31\r\n 1:name=WakeUp\r\n 0:X_ActionIndex=32\r\n" +
            " 1:name=SetHydraulicOption\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=no\r\n  2:direction=in\r\n" +
            "  5:dataType=ui2\r\n  0:X_ArgumentIndex=1\r\n  1:name=value\r\n  2:direction=in\r\n  5:dataType=i4\r\n" +
            " 0:X_ActionIndex=33\r\n 1:name=ConvertProfile\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=mode\r\n  2:direction=in\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=1\r\n  1:name=profile\r\n" +
            "  2:direction=out\r\n  5:dataType=string\r\n 0:X_ActionIndex=34\r\n 1:name=GetChallenge\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=IsParaControl\r\n  2:direction=in\r\n" +
            "  5:dataType=boolean\r\n  0:X_ArgumentIndex=1\r\n  1:name=challenge\r\n  2:direction=out\r\n" +
            "  5:dataType=i4\r\n 0:X_ActionIndex=35\r\n 1:name=SetRMGoal\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=goalSetting\r\n  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=36\r\n" +
            " 1:name=GetSWFWVersion\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=SWversion\r\n" +
            "  2:direction=out\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=1\r\n  1:name=FWversion\r\n" +
            "  2:direction=out\r\n  5:dataType=string\r\n 0:X_ActionIndex=37\r\n 1:name=StartUpdateFI\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=updateData\r\n  2:direction=in\r\n" +
            "  5:dataType=string\r\n 0:X_ActionIndex=38\r\n 1:name=SetManufacturer\r\n 0:X_ActionIndex=39\r\n" +
            " 1:name=ResetManufacturer\r\n 0:X_ActionIndex=40\r\n 1:name=IncreaseAcceleration\r\n 0:X_ActionIndex=41\r\n" +
            " 1:name=GetFile\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=FileEnum\r\n  2:direction=in\r\n" +
            "  5:dataType=ui1\r\n  0:X_ArgumentIndex=1\r\n  1:name=Data\r\n  2:direction=out\r\n  5:dataType=bin.base64\r\n" +
            "  0:X_ArgumentIndex=2\r\n  1:name=State\r\n  2:direction=out\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=42\r\n" +
            " 1:name=GetAllRecords\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Records\r\n" +
            "  2:direction=out\r\n  5:dataType=string\r\n 0:X_ActionIndex=43\r\n 1:name=ParaControlReady\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=ready\r\n  2:direction=in\r\n  5:dataType=boolean\r\n" +
            " 0:X_ActionIndex=44\r\n 1:name=ElevationUp\r\n 0:X_ActionIndex=45\r\n 1:name=ElevationDown\r\n" +
            " 0:X_ActionIndex=46\r\n 1:name=GetErrorLogs\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=logs\r\n" +
            "  2:direction=out\r\n  5:dataType=string\r\n 0:X_ActionIndex=47\r\n 1:name=SetFiPassThrough\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=activatePassThrough\r\n  2:direction=in\r\n" +
            "  5:dataType=boolean\r\n 0:X_ActionIndex=48\r\n 1:name=SendAndReceiveFiData\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=FiDataIn\r\n  2:direction=in\r\n  5:dataType=bin.base64\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=FiDataOut\r\n  2:direction=out\r\n  5:dataType=bin.base64\r\n" +
            " 0:X_ActionIndex=49\r\n 1:name=RFIDChanged\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=newRFID\r\n  2:direction=in\r\n  5:dataType=string\r\n 0:X_ActionIndex=50\r\n 1:name=ChangeSpeed\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=increase\r\n  2:direction=in\r\n  5:dataType=boolean\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=acceleration\r\n  2:direction=in\r\n  5:dataType=r8\r\n" +
            " 0:X_ActionIndex=51\r\n 1:name=SetPerturbationRunState\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=profileIsRunning\r\n  2:direction=in\r\n  5:dataType=boolean\r\n  0:X_ArgumentIndex=1\r\n" +
            "  1:name=ok\r\n  2:direction=out\r\n  5:dataType=boolean\r\n 0:X_ActionIndex=53\r\n 1:name=EndLegalization\r\n" +
            " 0:X_ActionIndex=54\r\n 1:name=InitBleDisconnect\r\n 0:X_ActionIndex=55\r\n 1:name=AddRatingScaleValue\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=time\r\n  2:direction=in\r\n  5:dataType=ui4\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=scale\r\n  2:direction=in\r\n  5:dataType=ui1\r\n  0:X_ArgumentIndex=2\r\n" +
            "  1:name=value\r\n  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=56\r\n" +
            " 1:name=HBS_GetFirmwareVersion\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=version\r\n" +
            "  2:direction=out\r\n  5:dataType=string\r\n 0:X_ActionIndex=57\r\n 1:name=HBS_GetCurrentHBSMode\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=currentMode\r\n  2:direction=out\r\n  5:dataType=ui1\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=param\r\n  2:direction=out\r\n  5:dataType=ui2\r\n 0:X_ActionIndex=58\r\n" +
            " 1:name=HBS_UpdateInit\r\n 0:X_ActionIndex=59\r\n 1:name=HBS_UpdateData\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=update\r\n  2:direction=in\r\n  5:dataType=bin.base64\r\n" +
            " 0:X_ActionIndex=60\r\n 1:name=HBS_Reset\r\n 0:X_ActionIndex=61\r\n 1:name=HBS_UpdateEnd\r\n" +
            " 0:X_ActionIndex=62\r\n 1:name=HBS_DecPower\r\n 0:X_ActionIndex=63\r\n 1:name=HBS_HoldLoad\r\n" +
            " 0:X_ActionIndex=64\r\n 1:name=HBS_IncPower\r\n 0:X_ActionIndex=65\r\n 1:name=HBS_SetPower\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=target\r\n  2:direction=in\r\n  5:dataType=r8\r\n" +
            " 0:X_ActionIndex=66\r\n 1:name=HBS_SetTorque\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=torque\r\n  2:direction=in\r\n  5:dataType=r8\r\n 0:X_ActionIndex=67\r\n 1:name=HBS_SetRev\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=rev\r\n  2:direction=in\r\n  5:dataType=i2\r\n" +
            " 0:X_ActionIndex=68\r\n 1:name=HBS_IncTorque\r\n 0:X_ActionIndex=69\r\n 1:name=HBS_DecTorque\r\n" +
            " 0:X_ActionIndex=70\r\n 1:name=HBS_IncRPM\r\n 0:X_ActionIndex=71\r\n 1:name=HBS_DecRPM\r\n" +
            " 0:X_ActionIndex=72\r\n 1:name=HBS_SetGear\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=gear\r\n" +
            "  2:direction=in\r\n  5:dataType=ui1\r\n 0:X_ActionIndex=73\r\n 1:name=GetOneTotalTime\r\n 2:argumentList=\r\n" +
            "  0:X_ArgumentIndex=0\r\n  1:name=parameterToGet\r\n  2:direction=in\r\n  5:dataType=ui1\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=parameterValue\r\n  2:direction=out\r\n  5:dataType=ui4\r\n" +
            " 0:X_ActionIndex=74\r\n 1:name=AddUserProfile\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=profile\r\n  2:direction=in\r\n  5:dataType=string\r\n  0:X_ArgumentIndex=1\r\n  1:name=success\r\n" +
            "  2:direction=out\r\n  5:dataType=boolean\r\n 0:X_ActionIndex=75\r\n 1:name=GetUserProfile\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=profile\r\n  2:direction=out\r\n  5:dataType=string\r\n" +
            " 0:X_ActionIndex=76\r\n 1:name=DeleteUserProfile\r\n 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n" +
            "  1:name=ID\r\n  2:direction=in\r\n  5:dataType=ui4\r\n 0:X_ActionIndex=77\r\n 1:name=SetPositionControl\r\n" +
            " 2:argumentList=\r\n  0:X_ArgumentIndex=0\r\n  1:name=Setting\r\n  2:direction=in\r\n  5:dataType=ui1\r\n" +
            "  0:X_ArgumentIndex=1\r\n  1:name=ValueToSet\r\n  2:direction=in\r\n  5:dataType=ui1\r\n7:variableList=\r\n" +
            " 0:X_VariableIndex=0\r\n 1:name=WorkoutInfo\r\n 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=1\r\n" +
            " 1:name=WorkoutRecord\r\n 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=2\r\n 1:name=Options\r\n" +
            " 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=3\r\n 1:name=CountdownInfo\r\n 2:dataType=string\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=4\r\n 1:name=Errors\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=5\r\n 1:name=UpdateProgress\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=6\r\n 1:name=EAndQuickStops\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=7\r\n 1:name=HeartRateSenders\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=8\r\n 1:name=HeartRateAvailable\r\n 2:dataType=boolean\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=9\r\n 1:name=NewHeartRateValue\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=10\r\n 1:name=CurrentHRSenderAddress\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=11\r\n 1:name=CurrentDriveState\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=12\r\n 1:name=CurrentElevationState\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=13\r\n 1:name=ElevationSystemState\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=14\r\n 1:name=PowerState\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n 0:X_VariableIndex=15\r\n" +
            " 1:name=HydraulicOptions\r\n 2:dataType=bin.base64\r\n 4:flags=EQ\r\n 0:X_VariableIndex=16\r\n" +
            " 1:name=ChangeableDisplay\r\n 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=17\r\n" +
            " 1:name=Shutdown\r\n 2:dataType=boolean\r\n 4:flags=EQ\r\n 0:X_VariableIndex=18\r\n" +
            " 1:name=SummaryTimeoutRunning\r\n 2:dataType=boolean\r\n 4:flags=EQ\r\n 0:X_VariableIndex=19\r\n" +
            " 1:name=UserData\r\n 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=20\r\n 1:name=FactoryOptions\r\n" +
            " 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=21\r\n 1:name=DeviceLocked\r\n 2:dataType=boolean\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=22\r\n 1:name=UKKResult\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=23\r\n 1:name=QuickStops\r\n 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=24\r\n" +
            " 1:name=FiState\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n 0:X_VariableIndex=25\r\n 1:name=Beep\r\n" +
            " 2:dataType=ui4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=26\r\n 1:name=PDFCreated\r\n 2:dataType=string\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=27\r\n 1:name=PerturbationState\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=28\r\n 1:name=NFCAvailable\r\n 2:dataType=boolean\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=29\r\n 1:name=CurrentRFID\r\n 2:dataType=string\r\n 4:flags=EQ\r\n 0:X_VariableIndex=30\r\n" +
            " 1:name=MeasuredSpeed1\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n 0:X_VariableIndex=31\r\n 1:name=MotorBrake\r\n" +
            " 2:dataType=ui4\r\n 4:flags=EQ\r\n 0:X_VariableIndex=32\r\n 1:name=DisplayMeasuredSpeed\r\n 2:dataType=r8\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=33\r\n 1:name=RatingScaleValue\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=34\r\n 1:name=PositionControlPosition\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=35\r\n 1:name=PositionControlSettings\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=36\r\n 1:name=HBS_IncompatibleHBSVersion\r\n 2:dataType=boolean\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=37\r\n 1:name=HBS_CurrentControlMode\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=38\r\n 1:name=HBS_ActualPower\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n 0:X_VariableIndex=39\r\n" +
            " 1:name=HBS_ActualRPM\r\n 2:dataType=ui2\r\n 4:flags=EQ\r\n 0:X_VariableIndex=40\r\n" +
            " 1:name=HBS_ActualTorque\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n 0:X_VariableIndex=41\r\n" +
            " 1:name=HBS_TargetPower\r\n 2:dataType=r8\r\n 4:flags=EQ\r\n 0:X_VariableIndex=42\r\n 1:name=HBS_TargetRPM\r\n" +
            " 2:dataType=ui2\r\n 4:flags=EQ\r\n 0:X_VariableIndex=43\r\n 1:name=HBS_TargetTorque\r\n 2:dataType=r8\r\n" +
            " 4:flags=EQ\r\n 0:X_VariableIndex=44\r\n 1:name=ProfileAdded\r\n 2:dataType=string\r\n 4:flags=EQ\r\n" +
            " 0:X_VariableIndex=45\r\n 1:name=ElevatorState\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n 0:X_VariableIndex=46\r\n" +
            " 1:name=HighAccelerationState\r\n 2:dataType=ui1\r\n 4:flags=EQ\r\n 0:X_VariableIndex=47\r\n" +
            " 1:name=HRSearchActive\r\n 2:dataType=boolean\r\n 4:flags=EQ\r\n";

        /// <summary>
        /// Registers the root, device and service descriptions in the description cache under
        /// DeviceType, where the wrapper and the main program's device side read them.
        /// </summary>
        public static void InitDescriptions(bool useCache)
        {
            // for optimized performance, generated code uses a cache for all XML descriptions.
            DescriptionCache.GetInstance.UseCache = useCache;

            // add root description
            DescriptionCache.GetInstance.AddDescription(
                Description.DescriptionTypes.RootDescription,
                0,
                StaticElvoliaV4Texts.DeviceType,
                StaticElvoliaV4Texts.RootDescription);


            // add device description
            DescriptionCache.GetInstance.AddDescription(
                Description.DescriptionTypes.DeviceDescription,
                0,
                StaticElvoliaV4Texts.DeviceType,
                StaticElvoliaV4Texts.DeviceDescription);


            // add service description
            DescriptionCache.GetInstance.AddDescription(
                Description.DescriptionTypes.ServiceDescription,
                0, 
                StaticElvoliaV4Texts.DeviceType,
                StaticElvoliaV4Texts.BasicControlServiceDescription);


            // add service description
            DescriptionCache.GetInstance.AddDescription(
                Description.DescriptionTypes.ServiceDescription,
                1, 
                StaticElvoliaV4Texts.DeviceType,
                StaticElvoliaV4Texts.ExtendedRemoteServiceDescription);


            // add service description
            DescriptionCache.GetInstance.AddDescription(
                Description.DescriptionTypes.ServiceDescription,
                10, 
                StaticElvoliaV4Texts.DeviceType,
                StaticElvoliaV4Texts.PerturbationServiceDescription);


            // add service description
            DescriptionCache.GetInstance.AddDescription(
                Description.DescriptionTypes.ServiceDescription,
                50, 
                StaticElvoliaV4Texts.DeviceType,
                StaticElvoliaV4Texts.ParaControlServiceDescription);
        }
    }
}
