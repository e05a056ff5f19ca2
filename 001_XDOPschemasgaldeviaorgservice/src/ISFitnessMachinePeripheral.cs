using System;

namespace XDOP.schemas_galdevia_org.service
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("CodeGenerator", "1")]	public interface ISFitnessMachinePeripheral : CodeGenerator.IServiceObjectBLE
	{
		connectEventCallbackDelegate connectEventCallback { set; get; }
		disconnectEventCallbackDelegate disconnectEventCallback { set; get; }
		controlPointWriteEventCallbackDelegateSpeedCadence controlPointWriteEventCallback { set; get; }
		/// <summary>
		/// Enable or disable the service
		/// </summary>
		/// <param name="Enable">
		/// [-] Enabled
		/// </param>
		void setEnabled(Boolean Enable);
		/// <summary>
		/// Set the fitness machine feature flags
		/// </summary>
		/// <param name="Features">
		/// [8] Fitness machine feature flags
		/// </param>
		void setFeatures(Byte[] Features);
		/// <summary>
		/// Set the machine type
		/// </summary>
		/// <param name="Type">
		/// [-] Machine type
		/// </param>
		void setMachineType(Byte Type);
		/// <summary>
		/// Send control point response
		/// </summary>
		/// <param name="Id">
		/// [-] Connection ID
		/// </param>
		/// <param name="Opcode">
		/// [-] OpCode of Control Point response
		/// </param>
		/// <param name="ResultCode">
		/// [-] Code of Control Point response
		/// </param>
		void sendControlPointResponse(UInt32 Id, Byte Opcode, Byte ResultCode);
		/// <summary>
		/// Send treadmill data
		/// </summary>
		/// <param name="Data">
		/// [17] Treadmill data
		/// </param>
		void sendTreadmillData(Byte[] Data);
		/// <summary>
		/// Send cross trainer data
		/// </summary>
		/// <param name="Data">
		/// [21] Treadmill data
		/// </param>
		void sendCrossTrainerData(Byte[] Data);
		/// <summary>
		/// Send step climber data
		/// </summary>
		/// <param name="Data">
		/// [8] Step climber data
		/// </param>
		void sendStepClimberData(Byte[] Data);
		/// <summary>
		/// Send stair climber data
		/// </summary>
		/// <param name="Data">
		/// [6] Stair climber data
		/// </param>
		void sendStairClimberData(Byte[] Data);
		/// <summary>
		/// Send rower data
		/// </summary>
		/// <param name="Data">
		/// [18] Rower data
		/// </param>
		void sendRowerData(Byte[] Data);
		/// <summary>
		/// Send indoor bike data
		/// </summary>
		/// <param name="Data">
		/// [16] Indoor bike data
		/// </param>
		void sendIndoorBikeData(Byte[] Data);
		/// <summary>
		/// Set supported speed
		/// </summary>
		/// <param name="Data">
		/// [6] Supported speed
		/// </param>
		void setSupportedSpeedRange(Byte[] Data);
		/// <summary>
		/// Set supported inclination range
		/// </summary>
		/// <param name="Data">
		/// [6] Supported inclination range
		/// </param>
		void setSupportedInclinationRange(Byte[] Data);
		/// <summary>
		/// Set supported resistance level
		/// </summary>
		/// <param name="Data">
		/// [6] Supported resistance level
		/// </param>
		void setSupportedResistanceLevel(Byte[] Data);
		/// <summary>
		/// Set supported heart rate range
		/// </summary>
		/// <param name="Data">
		/// [3] Supported heart rate range
		/// </param>
		void setSupportedHeartRateRange(Byte[] Data);
		/// <summary>
		/// Set supported power range
		/// </summary>
		/// <param name="Data">
		/// [6] Supported power range
		/// </param>
		void setSupportedPowerRange(Byte[] Data);
		/// <summary>
		/// Send training status
		/// </summary>
		/// <param name="Status">
		/// [-] Training status
		/// </param>
		/// <param name="Data">
		/// [--] Additional training status information
		/// </param>
		void sendTrainingStatus(Byte Status, Byte[] Data);
		/// <summary>
		/// Send machine status
		/// </summary>
		/// <param name="Data">
		/// [--] Machine status
		/// </param>
		void sendMachineStatus(Byte[] Data);
	}
}
