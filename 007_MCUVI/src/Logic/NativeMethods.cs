/*
 * Declares Win32 and COM entry points for exiting Windows, setting the system clock and
 * initialising COM security. It also defines enums that match COM's authentication capability,
 * authentication level and impersonation level constants. Separately, it asks WMI whether a port
 * name belongs to a Bluetooth device.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using MCU_VI.Logic.Service;

namespace MCU_VI.Logic;

internal class NativeMethods
{
	public enum EoAuthnCap
	{
		None = 0,
		MutualAuth = 1,
		StaticCloaking = 0x20,
		DynamicCloaking = 0x40,
		AnyAuthority = 0x80,
		MakeFullSIC = 0x100,
		Default = 0x800,
		SecureRefs = 2,
		AccessControl = 4,
		AppID = 8,
		Dynamic = 0x10,
		RequireFullSIC = 0x200,
		AutoImpersonate = 0x400,
		NoCustomMarshal = 0x2000,
		DisableAAA = 0x1000
	}

	public enum RpcAuthnLevel
	{
		Default = 0,
		None = 1,
		Connect = 2,
		Call = 3,
		Pkt = 4,
		PktIntegrity = 5,
		PktPrivacy = 6
	}

	public enum RpcImpLevel
	{
		Default = 0,
		Anonymous = 1,
		Identify = 2,
		Impersonate = 3,
		Delegate = 4
	}

	[DllImport("user32.dll")]
	internal static extern int ExitWindowsEx(int operationFlag, int operationReason);

	/// <summary>
	/// With SetLastError set, a false return can be explained through Marshal.GetLastWin32Error.
	/// </summary>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern bool SetSystemTime(ref CommonFunctions.SYSTEMTIME st);

	/// <summary>
	/// Because PreserveSig is false, a failing HRESULT is thrown as an exception, which is why the
	/// signature returns void.
	/// </summary>
	[DllImport("Ole32.dll", ExactSpelling = true, PreserveSig = false)]
	internal static extern void CoInitializeSecurity(nint pVoid, int cAuthSvc, nint asAuthSvc, nint pReserved1, uint dwAuthnLevel, uint dwImpLevel, nint pAuthList, uint dwCapabilities, nint pReserved3);

	internal static bool IsBluetoothPort(string portName)
	{
		try
		{
			// The LIKE pattern matches substrings, so "COM1" also matches an entity named "COM10".
			using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%" + EscapeWqlValue(portName) + "%'"))
			{
				foreach (ManagementBaseObject item in managementObjectSearcher.Get())
				{
					string description = ((ManagementObject)item)["Description"]?.ToString();
					// The check ignores case, and the first matching entity ends the search.
					if (description != null && description.ToLower().Contains("bluetooth"))
					{
						return true;
					}
				}
			}
		}
		catch (Exception ex)
		{
			// A WMI failure is logged and the method falls through to false.
			Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Fehler beim Überprüfen des Ports" + portName + ": " + ex.Message);
		}
		return false;
	}

	private static string EscapeWqlValue(string value)
	{
		// Backslashes are doubled before quotes are escaped, so the backslash added before each
		// quote is not doubled again. Null becomes empty, giving the pattern '%%', which matches
		// every name.
		return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
	}
}
