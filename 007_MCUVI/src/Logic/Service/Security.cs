using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Decryption of update packages and the TLS certificates of the MSR and remote connections.
    /// </summary>
    public class Security
    {
        /// <summary>
        /// Placeholder: the real update package password is not part of the sources.
        /// </summary>
        private static string UpdatePassword = "<update-password>";

        private static Security TheInstance = null;

        private static object LockInstance = new object();

        /// <summary>
        /// Client certificate (with private key) for the TLS connections to the MSR.
        /// </summary>
        public X509Certificate2 clientCert;

        /// <summary>
        /// Server certificate (with private key) for the TLS remote listener.
        /// </summary>
        public X509Certificate2 serverCert;

        /// <summary>
        /// Root certificate the other side's certificate must chain to.
        /// </summary>
        public X509Certificate2 rootCert;

        public static Security Instance
        {
            get
            {
                lock (LockInstance)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new Security();
                    }
                    return TheInstance;
                }
            }
        }

        /// <summary>
        /// The certificates are read from the Certificates folder of the user data folder
        /// (client.pfx, server.pfx, root.cer). A missing or unreadable file leaves its field null.
        /// </summary>
        private Security()
        {
            string folder = Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Certificates");
            clientCert = LoadCertificate(Path.Combine(folder, "client.pfx"), true);
            serverCert = LoadCertificate(Path.Combine(folder, "server.pfx"), true);
            rootCert = LoadCertificate(Path.Combine(folder, "root.cer"), false);
        }

        private static X509Certificate2 LoadCertificate(string path, bool withKey)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                return withKey ? X509CertificateLoader.LoadPkcs12FromFile(path, null) : X509CertificateLoader.LoadCertificateFromFile(path);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "certificate " + Path.GetFileName(path) + " not loaded: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Decrypts an update package: 32 bytes of salt, then the AES-256 (CFB, PKCS7) data whose
        /// key and IV come from the password and salt by PBKDF2 (50000 rounds). A null password
        /// takes the update password. Returns false when the file cannot be read or decrypted.
        /// </summary>
        public static bool FileDecrypt(string inputFile, out MemoryStream decrypted, string password = null)
        {
            decrypted = null;
            try
            {
                byte[] passwordBytes = Encoding.UTF8.GetBytes(password ?? UpdatePassword);
                byte[] saltBytes = new byte[32];
                using (FileStream fsCrypt = new FileStream(inputFile, FileMode.Open, FileAccess.Read))
                {
                    fsCrypt.ReadExactly(saltBytes, 0, saltBytes.Length);
                    using (Aes aes = Aes.Create())
                    {
                        aes.KeySize = 256;
                        aes.BlockSize = 128;
                        using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 50000, HashAlgorithmName.SHA1))
                        {
                            aes.Key = key.GetBytes(aes.KeySize / 8);
                            aes.IV = key.GetBytes(aes.BlockSize / 8);
                        }
                        aes.Padding = PaddingMode.PKCS7;
                        aes.Mode = CipherMode.CFB;
                        aes.FeedbackSize = 128;
                        MemoryStream output = new MemoryStream();
                        using (CryptoStream cs = new CryptoStream(fsCrypt, aes.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            cs.CopyTo(output);
                        }
                        output.Position = 0;
                        decrypted = output;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "decrypting " + inputFile + " failed: " + ex.Message);
                return false;
            }
        }
    }
}
