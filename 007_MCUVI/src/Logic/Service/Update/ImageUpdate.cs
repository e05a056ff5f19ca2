using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

namespace MCU_VI.Logic.Service.Update
{
    /// <summary>
    /// Update of the operating system image from a USB stick (test mode). The stick holds the
    /// folder "image" with image.txt (the image version on its first line), pe.upd (the boot
    /// environment, a zip encrypted as update packages are) and pe.sha256 (the SHA-256 of pe.upd
    /// in hex). The boot environment is unpacked to c:\quasano\update\pe and the data folder is
    /// saved to the stick; the caller then writes the boot marker and restarts, and the boot
    /// environment installs the image.
    /// </summary>
    public class ImageUpdate
    {
        private const string UpdateDirectory = @"c:\quasano\update\pe";

        private static ImageUpdate TheInstance = null;

        private static object LockInstance = new object();

        public class EventArgsProgress : EventArgs
        {
            public int Progress;

            public EventArgsProgress(int progress)
            {
                Progress = progress;
            }
        }

        /// <summary>
        /// Progress in percent of saving the data folder to the stick.
        /// </summary>
        public static event EventHandler<EventArgsProgress> EncryptFileProgressChanged;

        /// <summary>
        /// Progress in percent of decrypting and unpacking the boot environment.
        /// </summary>
        public static event EventHandler<EventArgsProgress> DecryptFileProgressChanged;

        /// <summary>
        /// Set to stop the running update; it is checked between the steps and between the files of
        /// the data backup.
        /// </summary>
        public static bool AbortUpdate;

        public static ImageUpdate Instance
        {
            get
            {
                lock (LockInstance)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new ImageUpdate();
                    }
                    return TheInstance;
                }
            }
        }

        /// <summary>
        /// The image version read from image.txt.
        /// </summary>
        public string ImageVersionFile = "";

        private DirectoryInfo ImageFolder;

        private string InfoFile => Path.Combine(ImageFolder.FullName, "image.txt");

        private string PEFile => Path.Combine(ImageFolder.FullName, "pe.upd");

        private string HashFile => Path.Combine(ImageFolder.FullName, "pe.sha256");

        /// <summary>
        /// Looks for the image folder on the sticks; the first stick holding all three files is
        /// taken.
        /// </summary>
        public bool CheckFilesExists()
        {
            foreach (DirectoryInfo stick in CommonFunctions.GetStickPaths().Values)
            {
                ImageFolder = new DirectoryInfo(Path.Combine(stick.FullName, "image"));
                if (File.Exists(InfoFile) && File.Exists(PEFile) && File.Exists(HashFile))
                {
                    return true;
                }
            }
            ImageFolder = null;
            return false;
        }

        public bool ReadImageInfo()
        {
            try
            {
                ImageVersionFile = File.ReadLines(InfoFile).FirstOrDefault()?.Trim() ?? "";
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Image update found: " + ImageVersionFile);
                return ImageVersionFile != "";
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "image info not read: " + ex.Message);
                return false;
            }
        }

        public bool CheckHashPE()
        {
            try
            {
                string expected = File.ReadAllText(HashFile).Trim().Split(' ', '\t')[0];
                using (FileStream stream = File.OpenRead(PEFile))
                {
                    return Convert.ToHexString(SHA256.HashData(stream)).Equals(expected, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "image hash not checked: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Decrypts the boot environment and unpacks it into the update directory.
        /// </summary>
        public bool UnzippPE()
        {
            if (!Security.FileDecrypt(PEFile, out MemoryStream decrypted))
            {
                return false;
            }
            try
            {
                DecryptFileProgressChanged?.Invoke(this, new EventArgsProgress(50));
                using (decrypted)
                using (ZipArchive archive = new ZipArchive(decrypted, ZipArchiveMode.Read))
                {
                    if (Directory.Exists(UpdateDirectory))
                    {
                        Directory.Delete(UpdateDirectory, true);
                    }
                    if (AbortUpdate)
                    {
                        return false;
                    }
                    archive.ExtractToDirectory(UpdateDirectory, true);
                    DecryptFileProgressChanged?.Invoke(this, new EventArgsProgress(100));
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "boot environment not unpacked: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves the data folder as a zip into the image folder of the stick, so that it survives
        /// the new image.
        /// </summary>
        public bool ZipAndSaveDataFiles()
        {
            string target = Path.Combine(ImageFolder.FullName, "data_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".zip");
            try
            {
                DirectoryInfo data = new DirectoryInfo(CommonFunctions.GetBasicUserDataFolderPath);
                FileInfo[] files = data.GetFiles("*", SearchOption.AllDirectories);
                using (ZipArchive archive = ZipFile.Open(target, ZipArchiveMode.Create))
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        if (AbortUpdate)
                        {
                            break;
                        }
                        archive.CreateEntryFromFile(files[i].FullName, Path.GetRelativePath(data.FullName, files[i].FullName));
                        EncryptFileProgressChanged?.Invoke(this, new EventArgsProgress(100 * (i + 1) / files.Length));
                    }
                }
                if (AbortUpdate)
                {
                    File.Delete(target);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "data files not saved: " + ex.Message);
                return false;
            }
        }
    }
}
