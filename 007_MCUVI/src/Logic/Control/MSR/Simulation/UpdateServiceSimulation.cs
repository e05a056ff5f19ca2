/*
 * Implements the firmware update and service interfaces with constant answers and no side effects.
 * It reports version 1.1, empty id, type and firmware version, status 0, and always claims to be
 * loaded.
 */
using CodeGenerator;
using System;
using XDOP.schemas_galdevia_org.service;

namespace MCU_VI.Logic.Control.MSR.Simulation
{
  internal class UpdateServiceSimulation : ISFirmwareUpdate, IServiceObjectMSR
 {
    public int MajorVersion
    {
      get
      {
        return 1;
      }
    }

    public int MinorVersion
    {
      get
      {
        return 1;
      }
    }

    public string ServiceId
    {
      get
      {
        return "";
      }
    }

    public bool ServiceLoaded
    {
      get
      {
        return true;
      }
    }

    public string ServiceType
    {
      get
      {
        return "";
      }
    }

    public byte UpdateStatus
    {
      get
      {
        return 0;
      }
    }

    public event OnChangeFirmwareUpdateUpdateStatus UpdateStatusChanged;

    public void EnterFirmwareUpdateMode()
    {
    }

    public void GetFirmwareVersion(ref string FirmwareVersion)
    {
      FirmwareVersion = "";
    }

    public void GetHardwareRevision(ref byte Hardware, ref byte Revision)
    {
      // Both ref values are overwritten with the same fixed pair on every call, whatever the
      // caller passed in.
      Hardware = 65;
      Revision = 68;
    }

    public bool IsServiceOfType(string serviceType)
    {
      // Matches every string, including empty or null, so any lookup by service type accepts this
      // object.
      return true;
    }

    public void LoadService()
    {
    }

    public void StartUpdate()
    {
    }

    /// <summary>
    /// Bytes are discarded and UpdateStatus stays 0, so an update sequence run against this object
    /// writes nothing.
    /// </summary>
    public void WriteFirmwareBytes(uint Index, byte[] Bytes)
    {
    }
  }

}
