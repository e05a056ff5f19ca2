/*
 * Keeps three optional passwords (owner, perturbation, unlock) as salted SHA-384 hashes in Base64
 * text files in the user data folder, caches them in static fields, and manages owner logo, report
 * logo and screensaver image files under a "Personalisation" subfolder. SetCustomPW writes a file
 * and then calls Init to load it into the static field. CheckPersonalPassword and
 * IsPersonalPasswordDefined read only that cached field, so Init must have run for a mode first.
 * While IsParaControl() is true, the password methods return early or report false. Image changes
 * are announced through static events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MCU_VI.Logic.Service;

namespace MCU_VI.Logic;

public class PersonalisationSettings
{
	/// <summary>
	/// ClearPW sets PWHash to null on an existing object instead of dropping the object, and the
	/// checks treat a null or empty hash as no password.
	/// </summary>
	public class CustomPW
	{
		public byte[] Salt;

		public byte[] PWHash;

		public CustomPW(byte[] salt, byte[] hash)
		{
			Salt = salt;
			PWHash = hash;
		}
	}

	/// <summary>
	/// GetFileName maps None to "Owner.txt", the same as Owner.
	/// </summary>
	public enum CustomPWEnum
	{
		Owner,
		Pertrubation,
		Unlock,
		None
	}

	/// <summary>
	/// These stay null until Init finds a file for their mode.
	/// </summary>
	public static PersonalisationSettings.CustomPW PW_Owner = null;

	public static PersonalisationSettings.CustomPW PW_Perturbation = null;

	public static PersonalisationSettings.CustomPW PW_Unlock = null;

	public static string PC6PersonalisationChanged = "pc6PersonalisationChanged";

	public static string OwnerLogoFileName = "OwnerLogo.png";

	/// <summary>
	/// Filled lazily by GetOwnerLogoStream; ClearOwnerLogo closes it and sets it to null so the
	/// next read reloads the file.
	/// </summary>
	private static MemoryStream msLogo = null;

	public static string ReportLogoFileName = "ReportLogo.png";

	public static string OwnerScreensaverFileName = "OwnerScreensaver.png";

	public static event EventHandler LogoChanged;

	public static event EventHandler ScreensaverChanged;

	public static event EventHandler ClearLogo;

	public static event EventHandler Clearsreensaver;

	public static event EventHandler ReportSettingsChanged;

	public static byte[] GenerateSALT()
	{
		// Six bytes matches the fixed salt prefix that Init reads back.
		byte[] array = new byte[6];
		new RNGCryptoServiceProvider().GetBytes(array);
		return array;
	}

	private static string GetFileName(PersonalisationSettings.CustomPWEnum pw)
	{
		if (pw == PersonalisationSettings.CustomPWEnum.Unlock)
		{
			return "Unlock.txt";
		}
		if (pw == PersonalisationSettings.CustomPWEnum.Pertrubation)
		{
			return "Perturbation.txt";
		}
		return "Owner.txt";
	}

	/// <summary>
	/// The decoded file is the 6-byte salt followed by the hash: 6 + 48 SHA-384 bytes = 54 bytes. A
	/// missing file leaves the cached field as it was. Bad Base64 or content shorter than 6 bytes
	/// throws, and the exception is swallowed.
	/// </summary>
	public static void Init(PersonalisationSettings.CustomPWEnum pw)
	{
		try
		{
			if (OptionsManagement.GetInstance.IsParaControl())
			{
				return;
			}
			byte[] salt = new byte[6];
			string path = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, GetFileName(pw));
			if (File.Exists(path))
			{
				byte[] content = Convert.FromBase64String(File.ReadAllText(path));
				for (int i = 0; i < 6; i++)
				{
					salt[i] = content[i];
				}
				byte[] hash = new byte[content.Length - 6];
				Array.Copy(content, 6, hash, 0, content.Length - 6);
				if (pw == PersonalisationSettings.CustomPWEnum.Owner)
				{
					PersonalisationSettings.PW_Owner = new PersonalisationSettings.CustomPW(salt, hash);
				}
				else if (pw == PersonalisationSettings.CustomPWEnum.Unlock)
				{
					PersonalisationSettings.PW_Unlock = new PersonalisationSettings.CustomPW(salt, hash);
				}
				else if (pw == PersonalisationSettings.CustomPWEnum.Pertrubation)
				{
					PersonalisationSettings.PW_Perturbation = new PersonalisationSettings.CustomPW(salt, hash);
				}
			}
			// An unlock password is never left undefined: ClearPW writes the default through
			// SetCustomPW, which calls Init again and loads the new file. For Owner, ClearPW only
			// deletes a file, and Perturbation gets no such fallback.
			if (pw == PersonalisationSettings.CustomPWEnum.Unlock && PersonalisationSettings.PW_Unlock == null)
			{
				ClearPW(PersonalisationSettings.CustomPWEnum.Unlock);
			}
			if (pw == PersonalisationSettings.CustomPWEnum.Owner && PersonalisationSettings.PW_Owner == null)
			{
				ClearPW(PersonalisationSettings.CustomPWEnum.Owner);
			}
		}
		catch (Exception)
		{
		}
	}

	public static void SetCustomPW(PersonalisationSettings.CustomPWEnum pw, string newPW)
	{
		if (OptionsManagement.GetInstance.IsParaControl())
		{
			return;
		}
		List<byte> list = new List<byte>();
		byte[] salt = GenerateSALT();
		list.AddRange(salt);
		// The hash covers salt followed by the UTF-8 password. The file holds Base64 of salt plus
		// hash, 54 bytes, which is 72 characters.
		list.AddRange(Encoding.UTF8.GetBytes(newPW));
		byte[] hash = new SHA384Managed().ComputeHash(list.ToArray());
		list.Clear();
		list.AddRange(salt);
		list.AddRange(hash);
		File.WriteAllText(Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, GetFileName(pw)), Convert.ToBase64String(list.ToArray()));
		// Reloading makes the cached field match what was just written.
		Init(pw);
	}

	public static void ClearPW(PersonalisationSettings.CustomPWEnum pw)
	{
		if (OptionsManagement.GetInstance.IsParaControl())
		{
			return;
		}
		try
		{
			string path = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, GetFileName(pw));
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			// Only the cached hash is cleared; the salt stays on the object.
			if (pw == PersonalisationSettings.CustomPWEnum.Owner && PersonalisationSettings.PW_Owner != null)
			{
				PersonalisationSettings.PW_Owner.PWHash = null;
			}
			if (pw == PersonalisationSettings.CustomPWEnum.Pertrubation && PersonalisationSettings.PW_Perturbation != null)
			{
				PersonalisationSettings.PW_Perturbation.PWHash = null;
			}
			if (pw == PersonalisationSettings.CustomPWEnum.Unlock)
			{
				// Clearing the unlock password resets it to "1234" rather than removing it.
				SetCustomPW(PersonalisationSettings.CustomPWEnum.Unlock, "1234");
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Modes other than Unlock, Owner and Perturbation report false.
	/// </summary>
	public static bool IsPersonalPasswordDefined(OptionsManagement.PasswortMode mode)
	{
		if (mode == OptionsManagement.PasswortMode.Unlock)
		{
			return IsPersonalPasswordDefined(PersonalisationSettings.CustomPWEnum.Unlock);
		}
		if (mode == OptionsManagement.PasswortMode.Owner)
		{
			return IsPersonalPasswordDefined(PersonalisationSettings.CustomPWEnum.Owner);
		}
		if (mode != OptionsManagement.PasswortMode.Perturbation)
		{
			return false;
		}
		return IsPersonalPasswordDefined(PersonalisationSettings.CustomPWEnum.Pertrubation);
	}

	public static bool IsPersonalPasswordDefined(PersonalisationSettings.CustomPWEnum mode)
	{
		if (OptionsManagement.GetInstance.IsParaControl())
		{
			return false;
		}
		PersonalisationSettings.CustomPW customPW;
		if (mode == PersonalisationSettings.CustomPWEnum.Owner)
		{
			customPW = PersonalisationSettings.PW_Owner;
		}
		else if (mode == PersonalisationSettings.CustomPWEnum.Pertrubation)
		{
			customPW = PersonalisationSettings.PW_Perturbation;
		}
		else
		{
			if (mode != PersonalisationSettings.CustomPWEnum.Unlock)
			{
				return false;
			}
			customPW = PersonalisationSettings.PW_Unlock;
		}
		if (customPW == null || customPW.PWHash == null || customPW.PWHash.Length == 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Recomputes SHA-384 over the stored salt plus the UTF-8 candidate and compares it byte by
	/// byte with the cached hash.
	/// </summary>
	public static bool CheckPersonalPassword(PersonalisationSettings.CustomPWEnum mode, string pw)
	{
		if (OptionsManagement.GetInstance.IsParaControl())
		{
			return false;
		}
		PersonalisationSettings.CustomPW customPW;
		if (mode == PersonalisationSettings.CustomPWEnum.Owner)
		{
			customPW = PersonalisationSettings.PW_Owner;
		}
		else if (mode == PersonalisationSettings.CustomPWEnum.Pertrubation)
		{
			customPW = PersonalisationSettings.PW_Perturbation;
		}
		else
		{
			if (mode != PersonalisationSettings.CustomPWEnum.Unlock)
			{
				return false;
			}
			customPW = PersonalisationSettings.PW_Unlock;
		}
		if (customPW == null || customPW.PWHash == null || customPW.PWHash.Length == 0)
		{
			return false;
		}
		List<byte> list = new List<byte>();
		list.AddRange(customPW.Salt);
		list.AddRange(Encoding.UTF8.GetBytes(pw));
		// An empty password never matches, even if one was stored through SetCustomPW with an
		// empty string.
		if (pw == null || pw.Length == 0)
		{
			return false;
		}
		byte[] array = new SHA384Managed().ComputeHash(list.ToArray());
		// The lengths differ only when the stored file held a hash that is not 48 bytes long.
		if (customPW.PWHash.Length != ((Array)array).Length)
		{
			return false;
		}
		for (int i = 0; i < customPW.PWHash.Length; i++)
		{
			if (customPW.PWHash[i] != array[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the full path only when the file exists, otherwise null. The setter ignores its
	/// value.
	/// </summary>
	public static string PathOwnerLogo
	{
		get
		{
			string text = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.OwnerLogoFileName);
			if (File.Exists(text))
			{
				return text;
			}
			return null;
		}
		set
		{
		}
	}

	/// <summary>
	/// Reads the file into memory once and rewinds the shared stream on every get. If the file is
	/// absent, it returns null and tries again on the next call.
	/// </summary>
	public static Stream GetOwnerLogoStream
	{
		get
		{
			if (msLogo == null)
			{
				string text = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.OwnerLogoFileName);
				if (File.Exists(text))
				{
					byte[] buffer = File.ReadAllBytes(text);
					msLogo = new MemoryStream();
					msLogo.Write(buffer, 0, buffer.Length);
					msLogo.Seek(0L, SeekOrigin.Begin);
				}
				return msLogo;
			}
			msLogo.Seek(0L, SeekOrigin.Begin);
			return msLogo;
		}
	}

	public static string PathReportLogo
	{
		get
		{
			string text = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.ReportLogoFileName);
			if (File.Exists(text))
			{
				return text;
			}
			return null;
		}
		set
		{
		}
	}

	/// <summary>
	/// PathReportLogo is evaluated again on each access, so the delete goes to whatever file
	/// currently exists.
	/// </summary>
	public static void ChangeReportLogo(System.Drawing.Image newImage)
	{
		string text = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation");
		if (!Directory.Exists(text))
		{
			Directory.CreateDirectory(text);
		}
		if (PathReportLogo != null && File.Exists(PathReportLogo))
		{
			File.Delete(PathReportLogo);
		}
		newImage.Save(Path.Combine(text, PersonalisationSettings.ReportLogoFileName), System.Drawing.Imaging.ImageFormat.Png);
		// Handlers run after the new PNG has been saved.
		PersonalisationSettings.ReportSettingsChanged?.Invoke(null, new EventArgs());
	}

	public static void ClearReportLogo()
	{
		// Handlers here run while the old file still exists; ClearOwnerReportLogo raises the same
		// event only after deleting. When no logo exists, PathReportLogo is null and File.Exists
		// returns false.
		PersonalisationSettings.ReportSettingsChanged?.Invoke(null, new EventArgs());
		if (File.Exists(PathReportLogo))
		{
			File.Delete(PathReportLogo);
		}
	}

	public static string OwnerReportHeader
	{
		get
		{
			// Stored as option Basic_ReportHeaderLines_188 rather than in a file. The setter saves
			// all options immediately.
			return ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ReportHeaderLines_188, typeof(OptionString))).Value;
		}
		set
		{
			((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_ReportHeaderLines_188, typeof(OptionString))).Value = value;
			OptionsManagement.GetInstance.Save(false);
		}
	}

	public static void ClearOwnerLogo()
	{
		// The path is read before the event is raised and the stream is closed; it is null when no
		// logo file exists.
		string pathOwnerLogo = PersonalisationSettings.PathOwnerLogo;
		PersonalisationSettings.ClearLogo(null, new EventArgs());
		if (msLogo != null)
		{
			msLogo.Close();
			msLogo = null;
		}
		if (File.Exists(pathOwnerLogo))
		{
			File.Delete(pathOwnerLogo);
		}
	}

	public static void ClearOwnerScreenSaver()
	{
		if (File.Exists(PathOwnerScreensaver))
		{
			File.Delete(PathOwnerScreensaver);
		}
		PersonalisationSettings.Clearsreensaver(null, new EventArgs());
	}

	public static void ClearOwnerReportLogo()
	{
		if (File.Exists(PathReportLogo))
		{
			File.Delete(PathReportLogo);
		}
		PersonalisationSettings.ReportSettingsChanged?.Invoke(null, new EventArgs());
	}

	/// <summary>
	/// A missing file is handled like a reset, so listeners get ClearLogo rather than LogoChanged.
	/// </summary>
	public static void SetOwnerLogo(bool reset)
	{
		if (reset)
		{
			ClearOwnerLogo();
		}
		else if (File.Exists(PathOwnerLogo))
		{
			PersonalisationSettings.LogoChanged?.Invoke(null, new EventArgs());
		}
		else
		{
			ClearOwnerLogo();
		}
	}

	/// <summary>
	/// As with the logo, a missing screensaver file leads to the clear path.
	/// </summary>
	public static void SetOwnerScreenSaver(bool clear)
	{
		if (clear)
		{
			ClearOwnerScreenSaver();
		}
		else if (File.Exists(PathOwnerScreensaver))
		{
			PersonalisationSettings.ScreensaverChanged?.Invoke(null, new EventArgs());
		}
		else
		{
			ClearOwnerScreenSaver();
		}
	}

	public static string PathOwnerScreensaver
	{
		get
		{
			string text = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Personalisation\\" + PersonalisationSettings.OwnerScreensaverFileName);
			if (File.Exists(text))
			{
				return text;
			}
			return null;
		}
		set
		{
		}
	}
}
