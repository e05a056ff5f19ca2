/*
 * Starts and updates the application, and falls back to a text console when that fails. TryStart
 * unpacks a pending App.zip into the program folder, launches the program through its shortcut and
 * waits in CheckIfRunning for its process and window. If the shortcut is missing or the launch
 * fails, DoFailureConsole raises HideMain, opens a console and reads commands to reboot, copy logs
 * or reinstall from a USB stick. FileDecrypt turns an encrypted .upd file into an in-memory zip,
 * which EmergencyUpdateUSB and TryStartPC6 read. The static events HideMain and UpdateMustBeDone
 * let the window react to these steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UpdateMCU
{
    class Updater
    {
        /// <summary>
        /// Printed by the VERSION console command.
        /// </summary>
        private static string VersionInfo = "1.1";

        #region Console

        /// <summary>
        /// Raised by DoFailureConsole, with a null sender, before the console is shown.
        /// </summary>
        public static event EventHandler HideMain;

        /// <summary>
        /// Raised by TryStart, with a null sender, just before a pending App.zip is unpacked.
        /// </summary>
        public static event EventHandler UpdateMustBeDone;

        /// <summary>
        /// Gives this windowed process a new console; CreateConsole ignores the return value.
        /// </summary>
        [DllImport("kernel32.dll",
            EntryPoint = "AllocConsole",
            CharSet = CharSet.Auto,
            SetLastError = true,
            CallingConvention =
            CallingConvention.StdCall)]
        private static extern int AllocConsole();

        // P/Invoke required:
        private const UInt32 GENERIC_WRITE = 0x40000000;
        private const UInt32 FILE_SHARE_WRITE = 0x2;
        private const UInt32 OPEN_EXISTING = 0x00000003;

        /// <summary>
        /// Code page 437 is the OEM console code page used to encode the console output.
        /// </summary>
        private const int MY_CODE_PAGE = 437;

        /// <summary>
        /// Security attributes and template are declared as UInt32, so CreateConsole passes 0 for
        /// both as null pointers.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFile(
            string lpFileName,
            UInt32 dwDesiredAccess,
            UInt32 dwShareMode,
            UInt32 lpSecurityAttributes,
            UInt32 dwCreationDisposition,
            UInt32 dwFlagsAndAttributes,
            UInt32 hTemplateFile
            );

        /// <summary>
        /// Console.Out is replaced with a writer on the console's output buffer CONOUT$, so writes
        /// reach the new console whatever Console.Out pointed to before. AllocConsole must run
        /// first, because CONOUT$ only exists once the process has a console.
        /// </summary>
        public static void CreateConsole()
        {
            AllocConsole();

            Microsoft.Win32.SafeHandles.SafeFileHandle hTerminal;
            // ownsHandle is true, so the SafeFileHandle closes the native handle when it is
            // released.
            hTerminal = new Microsoft.Win32.SafeHandles.SafeFileHandle(
                    CreateFile("CONOUT$", GENERIC_WRITE, FILE_SHARE_WRITE,
                    0, OPEN_EXISTING, 0, 0), true);

            // Create stream # using the native handle

            FileStream fileStream = new FileStream(
                    hTerminal, FileAccess.Write);

            // Code page 437 comes from the code-pages provider on this runtime.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding encoding = Encoding.GetEncoding(MY_CODE_PAGE);

            StreamWriter standardOutput = new StreamWriter(
               fileStream, encoding);

            // AutoFlush makes each write appear at once; nothing here flushes or closes this
            // writer.
            standardOutput.AutoFlush = true;

            Console.SetOut(standardOutput);
        }

        #region import

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// nCmdShow values passed to ShowWindow.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOWMAXIMIZED = 3;
        const int SW_SHOW = 5;

        #endregion import

        /// <summary>
        /// Creates the console only when the process has none, meaning GetConsoleWindow returns
        /// zero. Both branches then make the same two ShowWindow calls, show and then maximize.
        /// </summary>
        public static void ShowConsoleWindow()
        {
            if (GetConsoleWindow() == IntPtr.Zero)
            {
                CreateConsole();
                ShowWindow(GetConsoleWindow(), SW_SHOW);
                ShowWindow(GetConsoleWindow(), SW_SHOWMAXIMIZED);
            }
            else
            {
                ShowWindow(GetConsoleWindow(), SW_SHOW);
                ShowWindow(GetConsoleWindow(), SW_SHOWMAXIMIZED);
            }
        }

        /// <summary>
        /// Only hides the window. The console stays allocated, so a later ShowConsoleWindow reuses
        /// it instead of creating another.
        /// </summary>
        public static void HideConsoleWindow()
        {
            ShowWindow(GetConsoleWindow(), SW_HIDE);
        }

        #endregion Console

        /// <summary>
        /// Blocks the calling thread and polls once per second by process name until at least one
        /// instance exists. On the 25th empty poll, about 25 s, it calls DoFailureConsole, which
        /// blocks for operator input; if that returns, polling goes on. With exactly one instance,
        /// it then waits until that process reports a main window handle.
        /// </summary>
        private static void CheckIfRunning()
        {
            int count = 0;
            Process[] processes = Process.GetProcessesByName("MCU_VI");
            while (processes.Length == 0)
            {
                Thread.Sleep(1000);
                processes = Process.GetProcessesByName("MCU_VI");
                count++;
                if(count == 25)
                {
                    DoFailureConsole();
                }
            }

            if (processes.Length > 1)
            {
                //mehrere mcu starts laufen irgendwie.. sollte nicht vorkommen.
            }
            else
            {
                var proc = processes[0];
                while (proc.MainWindowHandle == IntPtr.Zero)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Loops over console lines until a command ends it. R or S runs shutdown with /r or /s and
        /// no delay. The explorer command opens explorer in the install root. UPDATEUSB and
        /// UPDATEUSBCLEAN reinstall from a stick and then call TryStart. Each command is compared
        /// after ToUpper, so case does not matter. COPYLOG, VERSION, unknown input and a failed USB
        /// update all keep the loop running.
        /// </summary>
        private static void DoFailureConsole()
        {
            // The delegate is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot null it.
            EventHandler temp = HideMain;
            if (temp != null)
                temp(null, new EventArgs());

            ShowConsoleWindow();
            ShowWindow(GetConsoleWindow(), SW_SHOWMAXIMIZED);
            Console.WriteLine("There was an error starting the system. Please contact h/p/cosmos service for assistance.");
            Console.WriteLine("Please type 'R' and ENTER for restarting or 'S' and ENTER for shutting down the machine.");
            Console.WriteLine("'CopyLog' and ENTER copies the log files to an memory stick.");
            while (true)
            {
                string input = Console.ReadLine();

                if (input.ToUpper() == "VERSION")
                {
                    Console.WriteLine("Current Version of this software: " + VersionInfo);
                }
                else if (input.ToUpper() == "R" || input.ToUpper() == "S")
                {
                    bool restart = input.ToUpper() == "R";
                    Process.Start(new ProcessStartInfo("shutdown", (restart ? "/r" : "/s") + " /t 0")
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false
                    });
                    return;
                }
                else if (input.ToUpper() == "0702EMERGENCYEXPLORER")
                {
                    Process proc = new Process();

                    proc.StartInfo = new ProcessStartInfo("explorer.exe", "");

                    proc.StartInfo.WorkingDirectory = "c:\\quasano";

                    proc.Start();
                    return;
                }
                else if (input.ToUpper() == "UPDATEUSB")
                {
                    // EmergencyUpdateUSB has already printed why it failed, so the operator can
                    // simply try again.
                    if (!EmergencyUpdateUSB())
                    {
                        continue;
                    }
                    // TryStart contains no await, so the whole install-and-launch sequence runs
                    // synchronously here. That includes a nested DoFailureConsole if startup fails
                    // again.
                    TryStart();
                    return;
                }
                else if (input.ToUpper() == "COPYLOG")
                {
                    TryCopyLog();
                    continue;
                }
                else if (input.ToUpper() == "UPDATEUSBCLEAN")
                {
                    // Removes the installed program folder first, so files missing from the new
                    // package do not survive. If the delete fails, it is reported and the update
                    // still goes ahead.
                    try
                    {
                        //delete old file contents
                        if (Directory.Exists("c:\\quasano\\mcuvi"))
                        {
                            Directory.Delete("c:\\quasano\\mcuvi", true);
                        }
                    }
                    catch(Exception ex)
                    {
                        Console.WriteLine("Deleting old files failed: " + ex.Message);
                    }

                    if (!EmergencyUpdateUSB())
                    {
                        continue;
                    }
                    TryStart();
                    return;
                }
                else
                {
                    Console.WriteLine("unknown command");
                }
            }
        }

        /// <summary>
        /// Uses only the first stick that GetStickPaths returns, and zips the whole log folder into
        /// Log.zip at the stick's root. An existing Log.zip is deleted only after the operator
        /// answers Y.
        /// </summary>
        private static void TryCopyLog()
        {
            Console.WriteLine("Try copy logs. Please wait...");

            var paths = GetStickPaths();

            if (paths.Count == 0)
            {
                Console.WriteLine("No memory stick found.");
                return; // no memorystick available.
            }

            DirectoryInfo stick = paths[0];

            try
            {
                var target = Path.Combine(stick.FullName, "Log.zip");
                if (File.Exists(target))
                {
                    Console.WriteLine("Log file already exists on memory stick. Is it ok to delete this file? Y/N");
                    if (Console.ReadLine().ToUpper() == "Y")
                    {
                        Console.WriteLine("Deleting file. ");
                        File.Delete(target);
                    }
                    else
                    {
                        Console.WriteLine("Copying logs aborted. ");
                        return;
                    }
                }
                // CreateFromDirectory throws if the target file already exists, which is why the
                // old file is deleted first.
                ZipFile.CreateFromDirectory("C:\\quasano\\data\\mcu6\\Log", target);

                Console.WriteLine("Logs copied.");
            }
            catch(Exception ex)
            {
                Console.WriteLine("A error occured while copying log files: " + ex.Message);
            }
        }

        /// <summary>
        /// On success, returns an empty string and sets decrypted to a stream holding the
        /// plaintext. On failure, returns an error text in the language chosen by
        /// MainWindow.CurrentLanguage and leaves decrypted null. The file holds a 32-byte salt
        /// followed by AES ciphertext. Key and IV both come from one Rfc2898DeriveBytes sequence
        /// with 50000 iterations.
        /// </summary>
        public static string FileDecrypt(string inputFile, out MemoryStream decrypted)
        {
            decrypted = null;
            try
            {
                //Create the file streams to handle the input and output files.
                byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
                byte[] saltBytes = new byte[32];

                FileStream fsCrypt = new FileStream(inputFile, FileMode.Open, FileAccess.Read);
                // The first 32 bytes are the salt. This read leaves the file stream at the start
                // of the ciphertext for the CryptoStream.
                fsCrypt.Read(saltBytes, 0, saltBytes.Length);

                RijndaelManaged RMCrypto = new RijndaelManaged();
                RMCrypto.KeySize = 256;
                RMCrypto.BlockSize = 128;
                var key = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 50000);
                RMCrypto.Key = key.GetBytes(RMCrypto.KeySize / 8);
                // GetBytes continues the same derived sequence: 256/8 = 32 bytes become the key,
                // then the next 128/8 = 16 bytes become the IV.
                RMCrypto.IV = key.GetBytes(RMCrypto.BlockSize / 8);
                RMCrypto.Padding = PaddingMode.PKCS7;
                // CFB mode, the 128-bit block and PKCS7 padding have to match the settings used to
                // encrypt the file, or the output is garbage.
                RMCrypto.Mode = CipherMode.CFB;

                CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(), CryptoStreamMode.Read);
                MemoryStream fsWrite = new MemoryStream();

                int data;
                byte[] buffer = new byte[1048576];
                try
                {
                    // Reads in 1 MiB chunks. A wrong password typically fails the PKCS7 padding
                    // check at the end of the stream and lands in the first catch.
                    while ((data = cs.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fsWrite.Write(buffer, 0, data);
                    }
                }
                catch (CryptographicException ex_Cryptographic)
                {
                    return MainWindow.CurrentLanguage == MainWindow.Language.en ? "cryptografic: " + ex_Cryptographic.Message : "Verschlüsselung: " + ex_Cryptographic.Message;
                }
                catch (Exception ex)
                {
                    return MainWindow.CurrentLanguage == MainWindow.Language.en ? "general error: " + ex.Message : "allgemeiner Fehler: " + ex.Message;
                }
                try
                {
                    try
                    {
                        cs.Close();
                    }
                    catch(Exception ex)
                    {
                        return MainWindow.CurrentLanguage == MainWindow.Language.en ? "unknown error: " + ex.Message : "unbekannter Fehler: " + ex.Message;
                    }
                }
                finally
                {
                    fsCrypt.Close();
                }
                // The stream is handed over positioned at its end. ZipArchive seeks on its own in
                // read mode, so callers need not rewind it.
                decrypted = fsWrite;

                return "";
            }
            catch(Exception exe)
            {
                return MainWindow.CurrentLanguage == MainWindow.Language.en ? "unknown error: " + exe.Message : "unbekannter Fehler: " + exe.Message;
            }
        }

        private static string password = @"<update-password>";

        /// <summary>
        /// Lists the root folders of ready removable drives larger than 5 MiB (5 * 1024 * 1024 =
        /// 5,242,880 bytes). A drive whose size query throws is skipped.
        /// </summary>
        public static List<DirectoryInfo> GetStickPaths()
        {
            List<DirectoryInfo> ret = new List<DirectoryInfo>();

            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                if (d.DriveType == DriveType.Removable && d.IsReady)
                {
                    // an sich: unsauber.
                    try
                    {
                        // more than 5 mb capacity. ( for extra small usb devices)
                        if (d.TotalSize > 1024 * 1024 * 5)
                        {
                            ret.Add(d.RootDirectory);
                        }
                    }
                    catch (Exception ex)
                    {
                        // passiert manchmal bei gerätemanager stick..
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks at the top level of each stick for a file whose name ends with update.upd. The
        /// break only leaves the inner loop, so when several sticks have one, the last stick listed
        /// wins. It then decrypts the file and copies its App.zip entry, still packed, into the
        /// install root, where TryStart picks it up. Returns false if no file is found, decryption
        /// fails or there is no App.zip entry.
        /// </summary>
        private static bool EmergencyUpdateUSB()
        {
            string result = "";
            foreach (DirectoryInfo d in GetStickPaths())
            {
                foreach (FileInfo fi in d.GetFiles())
                {
                    if (fi.Name.EndsWith("update.upd"))
                    {
                        // it is ok .. here we can check the file to see if correct ( not needed, would take longer..)
                        result = Path.Combine(d.FullName, fi.Name);
                        break;
                    }
                }
            }

            if (result == "")
            {
                Console.WriteLine("No update file found.");
                return false;
            }

            MemoryStream out_upd;
            if (FileDecrypt(result, out out_upd) != "")
            {
                Console.WriteLine("Invalid file: " + result);
                return false;
            }

            ZipArchive archive = new ZipArchive(out_upd, ZipArchiveMode.Read);
            var entries = archive.Entries;

            foreach (ZipArchiveEntry entry in entries)
            {
                if (entry.FullName.Equals("App.zip"))
                {
                    if (!Directory.Exists("C:\\quasano"))
                    {
                        Directory.CreateDirectory("C:\\quasano");
                    }
                    // overwrite is true, so an older pending App.zip is replaced.
                    entry.ExtractToFile(Path.Combine("C:\\quasano", entry.FullName), true);
                    Console.WriteLine("New update file copied. Please press any key in ordert to try startup again.");
                    // Waits for a key so the operator sees the message before the program is
                    // started again.
                    Console.ReadKey();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Waits up to about 10 seconds (10 polls of 1 s) for any running instance to exit. It then
        /// decrypts the given update, unpacks the nested App.zip straight into this program's own
        /// base directory and starts the executable found there. Returns an empty string on
        /// success, a localized message for an empty path or a bad file, and the full exception
        /// text for any other failure.
        /// </summary>
        public static async Task<string> TryStartPC6(string updateFilePath)
        {
            try
            {
                //sometimes even with connection to instance .. pc6 wont close. do it to prevent problems.
                int count = 0;
                while (Process.GetProcessesByName("MCU_VI").Length != 0)
                {
                    if (count == 10)
                        break;
                    count++;
                    await Task.Delay(1000);
                }

                // The empty path is checked only after the wait, so the wait still happens when
                // there is nothing to install.
                if (updateFilePath == "")
                {
                    return MainWindow.CurrentLanguage == MainWindow.Language.en ? "No update file found." : "Keine Update-Datei gefunden.";
                }

                MemoryStream out_upd;
                string res = FileDecrypt(updateFilePath, out out_upd);
                if (res != "")
                {
                    return MainWindow.CurrentLanguage == MainWindow.Language.en ? "Invalid file: " + res : "Dateifehler: " + res;
                }

                ZipArchive archive = new ZipArchive(out_upd, ZipArchiveMode.Read);

                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.FullName.Equals("App.zip"))
                    {
                        // Open the source app emtries
                        var archive2 = new ZipArchive(entry.Open(), ZipArchiveMode.Read);
                        foreach (var entry2 in archive2.Entries)
                        {
                            // BasicUserFolder.txt is never extracted.
                            if (entry2.FullName.Equals("BasicUserFolder.txt"))
                            {
                                //ignore
                            }
                            else if (!IsInsideFolder(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, entry2.FullName)))
                            {
                                // Entries whose resolved path leaves the base directory, such as
                                // ../x, are skipped.
                                continue;
                            }
                            else if (entry2.FullName.EndsWith("/"))
                            {
                                // Zip directory entries end in a slash, so they only create the
                                // folder.
                                Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, entry2.FullName));
                            }
                            else
                            {
                                // Parent folders are created first, because ExtractToFile does not
                                // create them.
                                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, entry2.FullName)));
                                entry2.ExtractToFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, entry2.FullName), true);
                            }
                        }
                    }
                }

                Process proc2 = new Process();

                proc2.StartInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MCU_VI.exe"), "");

                proc2.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;

                proc2.Start();

                return "";
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Normalizes both paths with GetFullPath, which resolves .. segments. A separator is
        /// appended to the root so a sibling such as C:\appX does not count as inside C:\app.
        /// Example: with base C:\app, the path C:\app\..\x resolves to C:\x and gives false, while
        /// C:\app\sub\f gives true. The comparison ignores case, as Windows paths do.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// If a packed App.zip waits in the install root, empties the program folder, unpacks the
        /// archive into it and deletes the zip; any failure in this install step is ignored. It
        /// then starts the program through its shortcut and blocks in CheckIfRunning. A missing
        /// shortcut or an exception during the launch leads to DoFailureConsole. There is no await,
        /// so everything runs synchronously on the caller's thread.
        /// </summary>
        public static async Task TryStart()
        {
            string progPath = "c:\\quasano\\mcuvi\\MCU_VI_lk.lnk";
            string targetPath = "c:\\quasano\\mcuvi";

            try
            {
                //try to install zip
                string zipPath = "c:\\quasano\\App.zip";
                if (File.Exists(zipPath))
                {
                    // notify main to write "do not pull out the stick"
                    EventHandler temp = UpdateMustBeDone;
                    if (temp != null)
                        temp(null, EventArgs.Empty);

                    // we have a new update file to install.
                    try
                    {
                        DirectoryInfo mainDir = new DirectoryInfo(targetPath);
                        foreach (System.IO.FileInfo file in mainDir.GetFiles())
                        {
                            try
                            {
                                // Attributes are reset to Normal first for these files, since a
                                // read-only file cannot be deleted.
                                if (file.Name.Contains("MCU4-5 Options Map"))
                                {
                                    File.SetAttributes(file.FullName, FileAttributes.Normal);
                                }
                            }
                            catch (Exception ex)
                            {
                                // do nothing, try to delete it
                            }
                            // If one file fails to delete, the outer catch ends the whole
                            // clean-up; extraction then writes over what remains.
                            file.Delete();
                        } // end foreach main files
                        foreach (System.IO.DirectoryInfo subDirectory in mainDir.GetDirectories())
                        {
                            subDirectory.Delete(true);
                        }
                    }
                    catch (Exception e)
                    {
                        // could not remove maybe in use. we try to continue 
                    }

                    ZipArchive zipfile = ZipFile.OpenRead(zipPath);
                    foreach (var entry in zipfile.Entries)
                    {
                        // Zip entry names use forward slashes, so they are turned into backslashes
                        // before combining.
                        string finalPath = Path.Combine(targetPath, entry.FullName.Replace("/", "\\"));
                        if (!IsInsideFolder(targetPath, finalPath))
                        {
                            continue;
                        }
                        // An entry with an empty Name is a directory entry whose full name ends in
                        // a slash.
                        if (entry.Name == "")
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(finalPath));
                        }
                        else
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(finalPath);
                            if (!fi.Directory.Exists)
                            {
                                fi.Directory.Create();
                            }
                            // overwrite is true, so files left behind by a failed clean-up are
                            // replaced.
                            entry.ExtractToFile(finalPath, true);
                        }
                    }
                    // The archive is disposed before the delete, because its open handle would
                    // make File.Delete fail.
                    zipfile.Dispose();
                    File.Delete(zipPath);
                }
            }
            catch (Exception ex)
            {
            }
            // end install zip

            if (File.Exists(progPath))
            {
                try
                {
                    Process proc = new Process();

                    proc.StartInfo = new ProcessStartInfo(progPath, "");

                    proc.StartInfo.WorkingDirectory = targetPath;

                    // A shortcut starts only through the shell.
                    proc.StartInfo.UseShellExecute = true;

                    // UT is passed to the shortcut's target as its launch argument.
                    proc.StartInfo.Arguments = "UT";

                    proc.Start();

                    // Blocks until the program has a main window, or until the failure console
                    // takes over.
                    CheckIfRunning();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occured: ");
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    DoFailureConsole();
                }
            }
            else
            {
                Console.WriteLine("exe not found: " + progPath);
                // Try update from USB.
                DoFailureConsole();
            }
        }
    }
}
