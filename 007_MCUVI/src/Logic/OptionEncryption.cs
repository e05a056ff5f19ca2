using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace MCU_VI.Logic;

/// <summary>
/// RSA Verschlüsselung für Lizenzverwaltung.
/// Nötig, da alle Optionen in den Settings-Files als Klartext auf der Platte liegen.
/// </summary>
internal class OptionEncryption
{
	private static byte[] q;

	private static byte[] p;

	private static byte[] D;

	private static byte[] DP;

	private static byte[] DQ;

	private static byte[] InverQ;

	private static byte[] exponent;

	private static byte[] modulus;

	private static RSA rsa;

	private OptionEncryption()
	{
	}

	static OptionEncryption()
	{
		// Placeholder key material; insert the real RSA key parameters here.
		q = new byte[64];
		p = new byte[64];
		D = new byte[128];
		DP = new byte[64];
		DQ = new byte[64];
		InverQ = new byte[64];
		exponent = new byte[3] { 1, 0, 1 };
		modulus = new byte[128];
		rsa = RSA.Create();
		RSAParameters parameters = default(RSAParameters);
		parameters.Q = q;
		parameters.P = p;
		parameters.D = D;
		parameters.DP = DP;
		parameters.DQ = DQ;
		parameters.Exponent = exponent;
		parameters.InverseQ = InverQ;
		parameters.Modulus = modulus;
		try
		{
			rsa.ImportParameters(parameters);
		}
		catch (CryptographicException)
		{
			// The placeholder is no key: nothing is signed and no signature verifies.
			rsa = null;
		}
	}

	/// <summary>
	/// Nothing is encrypted here. The output is a two-byte big-endian signature length, then the
	/// SHA-512 PKCS#1 signature, then the data in clear. With the 128-byte modulus the signature is
	/// 128 bytes, so the prefix is 0x00 0x80.
	/// </summary>
	public static byte[] DoEncrypt(byte[] toEncrypt)
	{
		byte[] sourceArray = (rsa ?? throw new CryptographicException("no signing key")).SignData(toEncrypt, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
		List<byte> list = new List<byte> { (byte)(sourceArray.Length / 256), (byte)(sourceArray.Length % 256) };
		list.AddRange(sourceArray);
		list.AddRange(toEncrypt);
		return list.ToArray();
	}

	/// <summary>
	/// Reverses DoEncrypt. It returns the trailing data only when the signature over it verifies,
	/// otherwise an empty array. A length prefix larger than the whole input also gives an empty
	/// array.
	/// </summary>
	public static byte[] DoDecrypt(byte[] toDecrypt)
	{
		int num = toDecrypt[0] * 256 + toDecrypt[1];
		if (num > toDecrypt.Length)
		{
			return new byte[0];
		}
		byte[] array = new byte[toDecrypt.Length - 2 - num];
		byte[] array2 = new byte[num];
		Array.Copy(toDecrypt, 2 + num, array, 0, array.Length);
		Array.Copy(toDecrypt, 2, array2, 0, num);
		if (rsa != null && rsa.VerifyData(array, array2, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1))
		{
			return array;
		}
		return new byte[0];
	}
}
