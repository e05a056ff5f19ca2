/*
 * Checks, unpacks and applies encrypted update packages: application archives, MSR firmware
 * (direct, remote or MSR-mini), HBS firmware, an NRF image and FI parameter words. CheckForUpdate
 * finds a package (a given file, the saved copy, or a file on a stick path), decrypts it, confirms
 * the required entries and records the version strings and path that StartUpdateMSR and
 * StartUpdateHBS later check and use. The start methods claim the shared IsRunning flag under
 * lock(this), do the work on a background task and report the outcome only through UpdateProgress
 * events, so a true return only means the work has started. The FI methods read or write words
 * through MSR pass-through, and the transfer, firmware-write and FI loops poll the Abort flag that
 * AbortUpdate sets. A separate online path fetches the version file and the package over HTTP and
 * hands the downloaded file to an external updater before shutting the application down.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Control.MSR.Simulation;
using MCU_VI.Logic.HeartRate.NRF;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Windows.Storage;

namespace MCU_VI.Logic.Service.Update
{
    /// <summary>
    /// Used as a single shared instance through Instance. Every update kind shares one IsRunning
    /// flag, so only one can run at a time; the exception is StartUpdateFi called with
    /// checkIsRunning false.
    /// </summary>
    public class Update
    {
        #region Members
        /// <summary>
        /// Base address for the online check and the download. Version.txt and MCU6_Update.upd are
        /// appended to it directly, so it has to end with a slash.
        /// </summary>
        public static readonly string ServerIP = "https://www.updates.example/software/pc6/";
        /// <summary>
        /// Set only by AbortUpdate and cleared at the start of each run. The loops read it between
        /// chunks or words, so an abort takes effect at the next step and not in the middle of a
        /// write.
        /// </summary>
        private bool Abort;
        /// <summary>
        /// Guard shared by every update kind. The start methods set it under lock(this), and
        /// whichever path ends the work clears it, including the error and abort paths on the
        /// background task.
        /// </summary>
        private bool IsRunning;
        /// <summary>
        /// Package path found by CheckForUpdate, used by StartUpdateMSR and StartUpdateHBS when
        /// they get a null file. It is null when no package was found and an empty string after a
        /// failed check; both are refused because File.Exists is false for them.
        /// </summary>
        private string UpdateFilePath;
        /// <summary>
        /// Holds the MSR firmware image copied out of the package by a start method. DoUpdateMSR
        /// writes it in 256-byte blocks; whether it comes from msr.bin or new_msr.bin depends on
        /// the installed MSR version.
        /// </summary>
        private byte[] MyBufferMSR;
        /// <summary>
        /// HBS image filled from hbs.bin by StartUpdateHBS and sent to the HBS in 160-byte chunks.
        /// </summary>
        private byte[] MyBufferHBS;
        /// <summary>
        /// Contents of nrf_ble.bin. StartUpdateMSR resets it to null on each run, so the NRF update
        /// is skipped when a package has no such entry.
        /// </summary>
        private byte[] MyBufferNRF;
        /// <summary>
        /// Static lock held while a package is decrypted and its entries extracted. AbortUpdate
        /// takes the same lock before deleting the extracted archives, so it waits until extraction
        /// has finished.
        /// </summary>
        private static object LockUpdateFiles = new object();
        /// <summary>
        /// Records the updateParaControl argument of the last StartUpdateMSR or StartUpdateHBS
        /// call. It is set even when that call then refuses to start.
        /// </summary>
        public bool LastUpdateWasParaControl;
        private static Update TheInstance = null;
        /// <summary>
        /// Guards only the lazy creation in Instance. Update state uses lock(this) instead.
        /// </summary>
        private static object lockMe = new object();
        /// <summary>
        /// First line of Version.txt from the last check. StartUpdateHBS compares the package
        /// against it, and StartUpdateMSR overwrites it with the package's value. A value starting
        /// with "99." makes both start methods stop after copying the package, without flashing
        /// anything.
        /// </summary>
        internal string FirmwareVersionMSRFile { get; set; } = "";
        /// <summary>
        /// Stays empty unless the machine is a bicycle ergometer, because only then is the second
        /// Version.txt line kept. StartUpdateHBS relies on this and compares against an empty
        /// string in all other cases.
        /// </summary>
        internal string FirmwareVersionHBSFile { get; set; } = "";
        /// <summary>
        /// Third line of Version.txt; this class uses it only in log messages.
        /// </summary>
        internal string MainSWVersionFile { get; set; } = "";
        /// <summary>
        /// Fixed location of the last accepted package. Both start methods copy the package there
        /// unless it already is that file, and CheckForUpdate reads it when asked to use the saved
        /// internal file.
        /// </summary>
        private static string LatestUpdateFilePath = @"c:\quasano\LatestUpdate.zip";
        private static string FirstStartFile = @"c:\quasano\update.ifo";
        public static bool FirstAppStartAfterUpdateToNewMSR
        {
            get { return Update.MyFirstAppStartAfterUpdateToNewMSR; }
            set { Update.MyFirstAppStartAfterUpdateToNewMSR = value; }
        }
        private static bool MyFirstAppStartAfterUpdateToNewMSR = false;

        /// <summary>
        /// Name returned by the FI package check for the first matching FU_Bau entry of the last
        /// checked package. An empty value means there is no FI part, and FI_UpdateAvailable then
        /// reports false.
        /// </summary>
        private string FI_Baustein_Update_Version = "";
        #endregion

        #region constructor
        /// <summary>
        /// Subscribes to the remote MSR's progress messages only if the machine is ParaControl when
        /// the singleton is first created. A later change of that option neither adds nor removes
        /// the subscription.
        /// </summary>
        private Update()
        {
            if (OptionsManagement.GetInstance.IsParaControl(false))
            {
                MSRRemote.Instance.UpdateProgressChanged += MyParaControl_UpdateProgressChanged;
            }
        }

        /// <summary>
        /// Turns a semicolon-separated progress message from the remote side into an UpdateProgress
        /// event. The fields are mode, progress and count, so "0;45;1" raises progress 45 in mode 0
        /// with count 1. RemoveEmptyEntries drops empty fields, so a message with fewer than three
        /// fields, or a non-numeric field, throws here.
        /// </summary>
        private void MyParaControl_UpdateProgressChanged(string update)
        {
            string[] ups = update.Split(new string[]
            {
                ";",
            }, StringSplitOptions.RemoveEmptyEntries);

            uint progress = uint.Parse(ups[1]);
            UpdateProgressEventArgs.UpdateMode mode = (UpdateProgressEventArgs.UpdateMode)int.Parse(ups[0]);
            int updateCount = int.Parse(ups[2]);
            // The remote side signals failure with any progress above 100. It is passed on as 99
            // with the error flag set.
            if (progress > 100) //Error!
            {
                if (UpdateProgress != null)
                {
                    UpdateProgress(this, new UpdateProgressEventArgs(99, "Error!", mode, updateCount, true));
                }
            }
            else
            {
                if (UpdateProgress != null)
                {
                    UpdateProgress(this, new UpdateProgressEventArgs(progress, "", mode, updateCount));
                }
            }
        }
        #endregion

        #region events
        /// <summary>
        /// The only channel for the outcome of the background work: a progress-100 event closes
        /// most runs, and the error flag marks a failure. It is raised from worker threads, so WPF
        /// handlers that touch the UI must dispatch to it themselves.
        /// </summary>
        internal event EventHandler<UpdateProgressEventArgs> UpdateProgress;

        /// <summary>
        /// Raised by AbortUpdate, and also when the online download is cancelled.
        /// </summary>
        public event EventHandler UpdateAborted;
        #endregion

        #region properties
        public bool IsUpdateRunning
        {
            get
            {
                return IsRunning;
            }
        }

        /// <summary>
        /// Creates the instance on first use under lockMe, so the constructor's subscription
        /// happens once per process.
        /// </summary>
        public static Update Instance
        {
            get
            {
                lock (lockMe)
                {
                    if (TheInstance == null)
                    {
                        TheInstance = new Update();

                    }
                }
                return TheInstance;
            }
        }

        /// <summary>
        /// True only when the last check found an FI part whose name differs from the version
        /// stored in option RM_FiBausteinVersion_160. An MSRMCU5 interface never reports one.
        /// </summary>
        public bool FI_UpdateAvailable
        {
            get
            {
                if (MSRInterface.GetInstance is MSRMCU5)
                {
                    return false;
                }
                if (FI_Baustein_Update_Version == "")
                {
                    return false;
                }
                return this.FI_Baustein_Update_Version != ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiBausteinVersion_160)).Value;
            }
        }
        #endregion

        #region Update Download/Extract
        /// <summary>
        /// Finds and validates an update package and fills the out values from its Version.txt.
        /// With a file, or with savedInternalFileForStartup set, it checks only that one file, and
        /// a given file takes precedence over the saved copy. Otherwise it scans each path from
        /// CommonFunctions.GetStickPaths and stops at the first one whose package file exists. A
        /// valid package is also matched against the connected controller's hardware and revision.
        /// error gets a localized message only for hardware problems.
        /// </summary>
        public bool CheckForUpdate(string file, out string firmwareVersionMSR, out string firmwareversionHBS, out string mainSWVersion, bool savedInternalFileForStartup, out string error, out byte hardwareBrake, out string fi_Baustein)
        {
            // Every result is reset first, so a failed check leaves no values from an earlier
            // package behind. hardwareBrake defaults to 1, the same default DoCheckForUpdate uses.
            FI_Baustein_Update_Version = "";
            firmwareVersionMSR = MainSWVersionFile = FirmwareVersionHBSFile = FirmwareVersionMSRFile = firmwareversionHBS = mainSWVersion = "";
            byte hardware = 0;
            byte revision = 0;

            hardwareBrake = 1;
            fi_Baustein = "";
            error = "";
            UpdateFilePath = null;
            MyBufferMSR = null;

            try
            {
                // With neither a file nor the saved-copy flag, the method falls through to the
                // stick search in the else branch.
                if (savedInternalFileForStartup || file != null)
                {
                    // A null file here can only mean savedInternalFileForStartup was set, so the
                    // saved copy at LatestUpdateFilePath is checked.
                    if (File.Exists(file != null ? file : LatestUpdateFilePath))
                    {
                        bool result = DoCheckForUpdate(file != null ? file : LatestUpdateFilePath, out firmwareVersionMSR, out firmwareversionHBS, out mainSWVersion, out hardware, out revision, out hardwareBrake, out fi_Baustein);
                        if (result)
                        {
                            FI_Baustein_Update_Version = fi_Baustein;
                            // The FI name and the path are kept even if the hardware check below
                            // rejects the package, so callers must act on the return value.
                            UpdateFilePath = (file != null ? file : LatestUpdateFilePath);
                            // Without a firmware update service the hardware check is skipped and
                            // the package is accepted.
                            if (MSRInterface.GetInstance.FirmwareUpdateService != null)
                            {
                                try
                                {
                                    byte hw = 0;
                                    byte rev = 0;
                                    try
                                    {
                                        // Reads the controller's hardware and revision. A device
                                        // exception here means no hardware answered, which rejects
                                        // the package.
                                        MSRInterface.GetInstance.FirmwareUpdateService.GetHardwareRevision(ref hw, ref rev);
                                    }
                                    catch (XDOP.Core.Exception.XDOPDeviceException)
                                    {
                                        error = GUI.Common.GuiHelper.GetString("InvalidHardwareOrRevision") + " (" + GUI.Common.GuiHelper.GetString("HardwareNotAvailable") + ")";
                                        return false;
                                    }
                                    // The package's hardware byte must equal the device's, and the
                                    // device revision must not be newer than the package's. The
                                    // package values are character codes, so a Version.txt line
                                    // "3" gives 51, and the device must report that same number.
                                    if (hardware != hw || rev > revision)
                                    {
                                        error = GUI.Common.GuiHelper.GetString("InvalidHardwareOrRevision") + "HW: " + hw + " (" + hardware + "), Rev: " + rev + " (" + revision + ")";
                                        return false;
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                        // The decrypt and entry check alone decide the result when no hardware
                        // check ran or it passed.
                        return result;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    //search for update stick
                    List<DirectoryInfo> sticks = CommonFunctions.GetStickPaths().Values.ToList<DirectoryInfo>();
                    // Sticks are tried in the dictionary's order. The first stick whose package
                    // file exists decides the result, even if that package turns out to be
                    // invalid.
                    foreach (DirectoryInfo stick in sticks)
                    {
                        IEnumerable<FileInfo> enumerable = stick.GetFiles();
                        foreach (FileInfo infob in enumerable)
                        {
                            // Matches any file name ending in update.upd, so a name such as
                            // new_update.upd is taken too; the first match in the listing wins.
                            if (infob.Name.EndsWith("update.upd"))
                            {
                                UpdateFilePath = Path.Combine(stick.FullName, infob.Name);
                                break;
                            }
                        }

                        // When nothing matched, the plain name is tried so the File.Exists test
                        // below still runs.
                        if (UpdateFilePath == null)
                        {
                            UpdateFilePath = Path.Combine(stick.FullName, "update.upd");
                        }

                        // A stick without the file does not end the search; the loop moves on to
                        // the next stick.
                        if (File.Exists(UpdateFilePath))
                        {
                            bool result = DoCheckForUpdate(UpdateFilePath, out firmwareVersionMSR, out firmwareversionHBS, out mainSWVersion, out hardware, out revision, out hardwareBrake, out fi_Baustein);
                            if (result)
                            {
                                if (MSRInterface.GetInstance.FirmwareUpdateService != null)
                                {
                                    try
                                    {
                                        // Unlike the explicit-file branch, the FI name is stored
                                        // here only when a firmware update service exists.
                                        FI_Baustein_Update_Version = fi_Baustein;

                                        byte hw = 0;
                                        byte rev = 0;
                                        try
                                        {
                                            MSRInterface.GetInstance.FirmwareUpdateService.GetHardwareRevision(ref hw, ref rev);
                                        }
                                        catch (XDOP.Core.Exception.XDOPDeviceException)
                                        {
                                            error = GUI.Common.GuiHelper.GetString("InvalidHardwareOrRevision") + " (" + GUI.Common.GuiHelper.GetString("HardwareNotAvailable") + ")";
                                            return false;
                                        }
                                        if (hardware != hw || rev > revision)
                                        {
                                            error = GUI.Common.GuiHelper.GetString("InvalidHardwareOrRevision") + " HW: " + hw + " (" + hardware + "), Rev: " + rev + " (" + revision + ")";
                                            return false;
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                            return result;
                        }
                        else
                        {
                            // The path is reset so the next stick is searched from scratch, and so
                            // a search that finds nothing leaves no path behind.
                            UpdateFilePath = null;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure clears all results. UpdateFilePath becomes an empty string rather
                // than null, which the start methods still refuse because no such file exists.
                firmwareVersionMSR = FirmwareVersionMSRFile = firmwareversionHBS = FirmwareVersionHBSFile = MainSWVersionFile = fi_Baustein = UpdateFilePath = "";
                MyBufferMSR = null;
            }
            // Reached when no stick held a package, or after an exception.
            return false;
        }

        private bool DoCheckForUpdate(string fileLocation, out string firmwareVersionMSR, out string firmwareVersionHBS, out string mainSWVersion, out byte hardware, out byte revision, out byte hardwareBrake, out string fi_Baustein)
        {
            firmwareVersionMSR = firmwareVersionHBS = mainSWVersion = "";
            hardware = revision = 0;
            hardwareBrake = 1;
            fi_Baustein = "";
            bool versionCorrect = false;
            bool appZipCorrect = false;
            bool msrBinCorrect = false;
            bool newMsrBinCorrect = false;
            bool hbsBinCorrect = false;

            MemoryStream ms;
            // A file that fails to decrypt is rejected outright, and nothing else is read.
            if (!Security.FileDecrypt(fileLocation, out ms, null))
            {
                return false;
            }

            // The archive reads from the in-memory decrypted stream, not from the file on disk.
            ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Read);
            bool fi_update_available_set = false;
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Version.txt and App.zip must match as exact, case-sensitive names at the archive
                // root. The firmware binaries below are matched case-insensitively.
                if (entry.FullName.Equals("Version.txt"))
                {
                    StreamReader r = new StreamReader(entry.Open());
                    FirmwareVersionMSRFile = firmwareVersionMSR = r.ReadLine();

                    // The second line is always consumed, so the lines after it keep their
                    // positions on every machine.
                    if (OptionsManagement.IsBicycleErgometer)
                    {
                        FirmwareVersionHBSFile = firmwareVersionHBS = r.ReadLine();
                    }
                    else
                    {
                        r.ReadLine();
                    }
                    MainSWVersionFile = mainSWVersion = r.ReadLine();
                    // Takes the code of the first character, so "3" yields 51 and any further
                    // characters are ignored. An empty or missing line throws, which
                    // CheckForUpdate treats as an invalid package.
                    hardware = (byte)r.ReadLine()[0];
                    revision = (byte)r.ReadLine()[0];
                    string res = r.ReadLine();
                    if (res != null)
                    {
                        // A missing sixth line keeps the default of 1, while a non-numeric one
                        // throws like the lines above.
                        hardwareBrake = byte.Parse(res);
                    }
                    versionCorrect = true;
                }
                else if (entry.Name.StartsWith("FU_Bau") && !fi_update_available_set)
                {
                    string fileNameOfUpdateFile = "";
                    string ds_type = "";
                    string fi_bausteinst = "";
                    string FI_Bau_FullName = entry.FullName;
                    var entryStream = entry.Open();
                    // FU_Bau entries are matched by name without folders and offered to the FI
                    // package check one by one. The first entry that passes sets the FI name, and
                    // later ones are not checked.
                    if (ATV_FU_Update.Instance.CheckForUpdate(entryStream, (int)entry.Length, out fileNameOfUpdateFile, out ds_type, out fi_bausteinst))
                    {
                        fi_Baustein = fileNameOfUpdateFile;
                        fi_update_available_set = true;
                    }
                }
                else if (entry.FullName.Equals("App.zip"))
                {
                    appZipCorrect = true;
                }
                else if (entry.FullName.ToLower().Equals("hbs.bin"))
                {
                    hbsBinCorrect = true;
                }

                else if (entry.FullName.ToLower().Equals("new_msr.bin"))
                {
                    newMsrBinCorrect = true;
                }
                else if (entry.FullName.ToLower().Equals("msr.bin"))
                {
                    msrBinCorrect = true;
                }
            }
            archive.Dispose();

            //Exception for Stepper msr .bin ( singel file)
            if (OptionsManagement.IsBicycleErgometer)
            {
                // A bicycle ergometer also needs hbs.bin. Both machine kinds need both MSR
                // binaries, even though the start methods later use only one of them.
                return (appZipCorrect && versionCorrect && msrBinCorrect && newMsrBinCorrect && hbsBinCorrect);
            }
            return (appZipCorrect && versionCorrect && newMsrBinCorrect && msrBinCorrect);
        }

        /// <summary>
        /// Starts a combined MSR and HBS firmware update on a background task. Returns false if
        /// another update is running or no package file exists. The task checks the package again
        /// against the versions stored by the last CheckForUpdate, so that check must have run on
        /// the same file first. It then extracts the archives, loads hbs.bin and one MSR binary,
        /// transfers or keeps the package, flashes the MSR or MSR-mini and finally the HBS. On a
        /// bicycle ergometer the MSR stage reports 0 to 50 and the HBS stage 50 to 100.
        /// </summary>
        public bool StartUpdateHBS(string fileToUpdate, bool updateParaControl)
        {
            try
            {
                // Logged before the running check, so a refused call still leaves this line in the
                // log.
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start update HBS to (" + MainSWVersionFile + ", MSR: " + FirmwareVersionMSRFile + "), para control only " + updateParaControl.ToString() + ", MSRInterface: "  +MSRInterface.GetInstance.GetType().ToString());
                LastUpdateWasParaControl = updateParaControl;
                // Claims the shared flag atomically. A second caller gets false and does not
                // disturb the running update.
                lock (this)
                {
                    if (IsRunning)
                    {
                        return false;
                    }

                    IsRunning = true;
                }

                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Start update to (" + MainSWVersionFile + ", MSR: " + FirmwareVersionMSRFile + "), para control only: " + updateParaControl.ToString());
                // A null argument falls back to the package found by CheckForUpdate.
                string realFile = fileToUpdate != null ? fileToUpdate : UpdateFilePath;
                if (realFile == null || !File.Exists(realFile))
                {
                    lock (this)
                    {
                        IsRunning = false;
                    }
                    return false;
                }

                // Reset before the task starts, so an abort left over from an earlier run does not
                // stop this one.
                Abort = false;

                Task.Run(async () =>
                {
                    try
                    {
                        // The controller is put into firmware update mode before anything is
                        // written. This step is skipped for ParaControl runs and when the
                        // controller is offline.
                        if (MSRInterface.GetInstance is MSRInterface && MSRInterface.GetInstance.IsOnline && !updateParaControl)
                        {
                            MSRInterface.GetInstance.FirmwareUpdateService.EnterFirmwareUpdateMode();
                        }


                        // For a ParaControl run on a UT machine, the MSR-mini is prepared instead.
                        if (OptionsManagement.GetInstance.IsUT && MSRMini.GetInstanceExists && MSRMini.GetInstance.IsOnline && updateParaControl)
                        {
                            MSRMini.GetInstance.FirmwareUpdateService.EnterFirmwareUpdateMode();
                        }

                        bool versionCorrect = false;
                        bool appZipCorrect = false;
                        bool newMsrBinCorrect = false;
                        bool hbsBinCorrect = false;

                        // Held across decryption and extraction, so AbortUpdate cannot delete
                        // archives while they are being written.
                        lock (LockUpdateFiles)
                        {
                            MemoryStream ms;
                            // The package is decrypted a second time here, so a file that was
                            // changed since the check is caught by the version comparison below.
                            if (!Security.FileDecrypt(realFile, out ms, null))
                            {
                                if (UpdateProgress != null)
                                {
                                    UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                                }
                                lock (this)
                                {
                                    IsRunning = false;
                                }
                                return;
                            }

                            ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Read);
                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                if (entry.FullName.Equals("Version.txt"))
                                {
                                    StreamReader r = new StreamReader(entry.Open());
                                    String chk;
                                    chk = r.ReadLine();
                                    String chkHBS = "";
                                    if (OptionsManagement.IsBicycleErgometer)
                                    {
                                        chkHBS = r.ReadLine();
                                    }
                                    // The package must carry the same versions as the last check,
                                    // otherwise the run fails here. Off a bicycle ergometer both
                                    // HBS values are empty strings and always match. A missing
                                    // first line makes chk null, which throws and ends in the
                                    // general error path.
                                    if (!chk.Equals(FirmwareVersionMSRFile) || !chkHBS.Equals(FirmwareVersionHBSFile))
                                    {
                                        if (UpdateProgress != null)
                                        {
                                            UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                                        }
                                        lock (this)
                                        {
                                            IsRunning = false;
                                        }
                                        return;
                                    }
                                    versionCorrect = true;
                                }
                                // Each archive entry is compared against every name below; none of
                                // the if blocks uses else.
                                if (entry.FullName.Equals("App.zip"))
                                {
                                    if (!Directory.Exists(@"C:\quasano"))
                                    {
                                        Directory.CreateDirectory(@"C:\quasano");
                                    }
                                    // Overwrites any earlier copy of the same archive.
                                    entry.ExtractToFile(Path.Combine(@"C:\quasano", entry.FullName), true);
                                    appZipCorrect = true;
                                }
                                if (entry.FullName.Equals("Remote.zip"))
                                {
                                    if (!Directory.Exists(@"C:\quasano"))
                                    {
                                        Directory.CreateDirectory(@"C:\quasano");
                                    }
                                    // Remote.zip is extracted when present but is not required.
                                    entry.ExtractToFile(Path.Combine(@"C:\quasano", entry.FullName), true);
                                }
                                if (entry.FullName.Equals("UpdateMCU.zip"))
                                {
                                    if (!Directory.Exists(@"C:\quasano"))
                                    {
                                        Directory.CreateDirectory(@"C:\quasano");
                                    }
                                    entry.ExtractToFile(Path.Combine(@"C:\quasano", entry.FullName), true);
                                    Directory.CreateDirectory(@"C:\quasano\update");
                                    // Unpacks the inner archive into the update subfolder. Any
                                    // entry whose path would resolve outside that folder is
                                    // dropped; see GetEntryTargetPath.
                                    ZipArchive x = ZipFile.OpenRead(Path.Combine(@"C:\quasano", entry.FullName));
                                    foreach (ZipArchiveEntry entr in x.Entries)
                                    {
                                        string target = GetEntryTargetPath(@"C:\quasano\update", entr.FullName);
                                        if (target == null)
                                        {
                                            continue;
                                        }
                                        entr.ExtractToFile(target, true);
                                    }
                                }
                                if (entry.FullName.ToLower().Equals("hbs.bin"))
                                {
                                    //Update hbs
                                    Stream stream = entry.Open();
                                    // Copies the entry with 8000-byte reads into a buffer sized
                                    // from its uncompressed length, until Read returns 0.
                                    int r = 1;
                                    byte[] buff = new byte[8000];
                                    MyBufferHBS = new byte[entry.Length];
                                    int i = 0;
                                    while (r > 0)
                                    {
                                        r = stream.Read(buff, 0, 8000);
                                        if (r > 0)
                                        {
                                            Array.Copy(buff, 0, MyBufferHBS, i, r);
                                            i += r;
                                        }
                                    }
                                    hbsBinCorrect = true;
                                }
                                //Exception for Stepper msr .bin ( singel file)
                                if (((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString))).Value.StartsWith("1."))
                                {
                                    // Reached when the installed MSR version in option
                                    // Basic_SoftwareVersionMSR_002 starts with "1."; the image
                                    // then comes from msr.bin, and for any other version from
                                    // new_msr.bin below. Both branches set newMsrBinCorrect.
                                    if (entry.FullName.ToLower().Equals("msr.bin"))
                                    {
                                        Stream stream = entry.Open();
                                        int r = 1;
                                        byte[] buff = new byte[8000];
                                        MyBufferMSR = new byte[entry.Length];
                                        int i = 0;
                                        while (r > 0)
                                        {
                                            r = stream.Read(buff, 0, 8000);
                                            if (r > 0)
                                            {
                                                Array.Copy(buff, 0, MyBufferMSR, i, r);
                                                i += r;
                                            }
                                        }
                                        newMsrBinCorrect = true;
                                    }
                                }
                                else
                                {
                                    if (entry.FullName.ToLower().Equals("new_msr.bin"))
                                    {
                                        Stream stream = entry.Open();
                                        int r = 1;
                                        byte[] buff = new byte[8000];
                                        MyBufferMSR = new byte[entry.Length];
                                        int i = 0;
                                        while (r > 0)
                                        {
                                            r = stream.Read(buff, 0, 8000);
                                            if (r > 0)
                                            {
                                                Array.Copy(buff, 0, MyBufferMSR, i, r);
                                                i += r;
                                            }
                                        }
                                        newMsrBinCorrect = true;
                                    }
                                }


                            }
                            // All four parts are required here, hbs.bin included. On failure the
                            // extracted App.zip is removed before the error event.
                            if (!(appZipCorrect && versionCorrect && newMsrBinCorrect && hbsBinCorrect))
                            {
                                try
                                {
                                    string fileToDelete = @"c:\quasano\App.zip";
                                    if (File.Exists(fileToDelete))
                                    {
                                        File.Delete(fileToDelete);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                if (UpdateProgress != null)
                                {
                                    UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                                }
                                lock (this)
                                {
                                    IsRunning = false;
                                }
                                return;
                            }
                            // Disposed only on the success path; the early returns above leave the
                            // archive open.
                            archive.Dispose();
                        }

                        // A remote MSR receives the whole encrypted package. In every other case
                        // the package is kept at LatestUpdateFilePath, where CheckForUpdate can
                        // read it again.
                        if (MSRInterface.GetInstance is MSRRemote && !updateParaControl)
                        {
                            //transfer file
                            TransferUpdateFile(realFile);
                        }
                        else
                        {
                            if (realFile != LatestUpdateFilePath)
                            {
                                File.Copy(realFile, LatestUpdateFilePath, true);
                            }
                        }

                        // An MSR version starting with "99." ends the run here as a success. This
                        // happens after extraction and copy, but before any firmware is written.
                        if (FirmwareVersionMSRFile.StartsWith("99."))
                        {
                            if (UpdateProgress != null)
                            {
                                UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW, 0, false));
                            }
                            lock (this)
                            {
                                IsRunning = false;
                            }
                            return;
                        }

                        //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                        //MSR MINI Update
                        //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                        if (OptionsManagement.GetInstance.IsUT && MSRMini.GetInstanceExists && MSRMini.GetInstance.IsOnline && updateParaControl)
                        {
                            // DoUpdateMSR(false) writes to the MSR-mini when the ParaControl
                            // options select it.
                            if (MSRMini.GetInstance.IsOnline)
                            {
                                await DoUpdateMSR(false);
                            }
                            else
                            {
                                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Skipped MSR-Mini update. is not online.");
                                if (UpdateProgress != null)
                                {
                                    UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW, 0, false));
                                }
                            }
                        }
                        //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                        //MSR Update
                        //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                        else if (MSRInterface.GetInstance.IsOnline && !(MSRInterface.GetInstance is MSRSimulation))
                        {
                            // A simulated MSR is never flashed. A remote MSR gets Update_Start,
                            // and a directly connected one gets the image written block by block.
                            await DoUpdateMSR(true);
                        }
                        else
                        {
                            Logger.Instance.Log(Logger.LogLevel.LifeTime, "Skipped MSR update. is not online or simu.");
                            if (UpdateProgress != null)
                            {
                                // The error flag is set only for a non-ParaControl run on real
                                // hardware. A simulated MSR or a ParaControl run reports 100 as a
                                // plain skip.
                                UpdateProgress(this, new UpdateProgressEventArgs(100, "not online", UpdateProgressEventArgs.UpdateMode.SW, 0, (!updateParaControl && ((MSRInterface.GetInstance is MSRSimulation) == false))));
                            }

                        }
                        // DoUpdateMSR clears IsRunning after an error or abort it has reported.
                        lock (this)
                        {
                            if (!IsRunning) return;
                        }
                        //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                        //HBS Update
                        //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!

                        int chunkSize = 160;
                        // percent tracks the share of HBS bytes sent; oldpercent holds the last
                        // value that raised an event.
                        int percent = 0;
                        int oldpercent = 0;

                        // The HBS gets the image in 160-byte chunks between UpdateInit and
                        // UpdateEnd, with progress at 50 plus half the percent sent. For example,
                        // 1000 bytes give 6 full chunks reported as 58, 66, 74, 82, 90 and 98. The
                        // last 40 bytes follow with a final 100.
                        if (HBSInterface.Instance.IsOnline && !updateParaControl)
                        {
                            HBSInterface.Instance.UpdateInit();
                            uint length = (uint)(MyBufferHBS.Length / chunkSize);
                            int all = MyBufferHBS.Length;
                            byte[] chunk = new byte[chunkSize];
                            uint i = 0;
                            for (int p = 0; p < length; p++)
                            {
                                // Abort is checked before each full chunk. After an abort, neither
                                // the last partial chunk nor UpdateEnd is sent.
                                if (Abort)
                                {
                                    if (UpdateProgress != null)
                                    {
                                        UpdateProgress(this, new UpdateProgressEventArgs(100, "Aborted!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                                    }
                                    lock (this)
                                    {
                                        IsRunning = false;
                                        return;
                                    }
                                }
                                // Uses a reused chunk buffer; HBSInterface gets the same array on
                                // every call.
                                Array.Copy(MyBufferHBS, p * chunkSize, chunk, 0, chunkSize);
                                HBSInterface.Instance.UpdateData(chunk);
                                i += (uint)chunkSize;
                                percent = (int)(((double)i / (double)all) * 100);
                                // Events are raised only when the integer percent has moved by at
                                // least one, which caps them at roughly one per percent.
                                if (percent - oldpercent >= 1)
                                {
                                    oldpercent = percent;
                                    if (UpdateProgress != null)
                                    {
                                        UpdateProgress(this, new UpdateProgressEventArgs((uint)(50 + percent / 2), "", UpdateProgressEventArgs.UpdateMode.SW, 0));
                                    }
                                }
                            }
                            if (((long)length) * chunkSize != MyBufferHBS.Length)
                            {
                                // Size of the tail that does not fill a chunk, for example 1000 -
                                // 6 * 160 = 40.
                                int lastChunkSize = (int)(MyBufferHBS.Length - length * chunkSize);
                                byte[] lastChunk = new byte[lastChunkSize];
                                Array.Copy(MyBufferHBS, MyBufferHBS.Length - lastChunkSize, lastChunk, 0, lastChunkSize);
                                HBSInterface.Instance.UpdateData(lastChunk);
                                i += (uint)lastChunkSize;
                                percent = (int)(((double)i / (double)all) * 100);
                                if (UpdateProgress != null)
                                {
                                    UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW, 0));
                                }
                            }
                            // Sent after the tail, or directly after the last full chunk when the
                            // size is an exact multiple of 160.
                            HBSInterface.Instance.UpdateEnd();
                            try
                            {
                                // A failing reset is ignored, and the update is still reported as
                                // complete.
                                HBSInterface.Instance.Reset();
                            }
                            catch (Exception) { }
                        }
                    }
                    catch (Exception)
                    {
                        // Catches failures on the task itself. The synchronous part of the method
                        // has its own catch below.
                        lock (this)
                        {
                            IsRunning = false;
                        }
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                        }
                        return;
                    }

                    // Final success event. It is also sent when neither the MSR nor the HBS was
                    // online.
                    if (UpdateProgress != null)
                    {
                        UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW));
                    }
                    lock (this)
                    {
                        IsRunning = false;
                    }
                });

            }
            catch (Exception)
            {
                // Only failures before the task starts end up here. Failures on the task are
                // reported through UpdateProgress.
                lock (this)
                {
                    IsRunning = false;
                }
                return false;
            }
            lock (this)
            {
            }
            // True means the update has started, not that it has finished.
            return true;
        }

        /// <summary>
        /// Starts an MSR-centred update on a background task: an optional NRF image, one MSR binary
        /// and the application archives. Returns false if an update is running or no package file
        /// exists. Unlike StartUpdateHBS, it takes the MSR version from the package instead of
        /// comparing it, and it does not need hbs.bin. On ParaControl machines it extracts archives
        /// only for a ParaControl run. Task failures outside its own catches go to the faulted
        /// continuation.
        /// </summary>
        public bool StartUpdateMSR(string fileToUpdate, bool updateParaControl)
        {
            try
            {
                LastUpdateWasParaControl = updateParaControl;
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start update to (" + MainSWVersionFile + ", MSR: " + FirmwareVersionMSRFile + "), para control only " + updateParaControl.ToString() + ", MSRInterface: "  +MSRInterface.GetInstance.GetType().ToString());

                // Same atomic claim as in StartUpdateHBS. A refused call is logged and changes
                // nothing.
                lock (this)
                {
                    if (IsRunning)
                    {
                        Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start already running. nothing done!");
                        return false;

                    }

                    IsRunning = true;
                }

                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Start update to (" + MainSWVersionFile + ", MSR: " + FirmwareVersionMSRFile + "), para control only: " + updateParaControl.ToString());
                string realFile = fileToUpdate != null ? fileToUpdate : UpdateFilePath;
                if (realFile == null || !File.Exists(realFile))
                {
                    lock (this)
                    {
                        IsRunning = false;
                    }
                    return false;
                }

                // Reset before the task starts, so an abort left over from an earlier run does not
                // stop this one.
                Abort = false;

                Task.Run(async () =>
                {
                    try
                    {
                        if (MSRInterface.GetInstance is MSRInterface && MSRInterface.GetInstance.IsOnline && !updateParaControl)
                        {
                            MSRInterface.GetInstance.FirmwareUpdateService.EnterFirmwareUpdateMode();
                        }


                        if (OptionsManagement.GetInstance.IsUT && MSRMini.GetInstanceExists && MSRMini.GetInstance.IsOnline && updateParaControl)
                        {
                            MSRMini.GetInstance.FirmwareUpdateService.EnterFirmwareUpdateMode();
                        }
                    }
                    catch (Exception)
                    {
                        // Only entering firmware update mode is guarded by this catch. Later
                        // failures reach the ContinueWith handler.
                        IsRunning = false;
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                        }
                        return;
                    }

                    bool versionCorrect = false;
                    bool appZipCorrect = false;
                    bool newMsrBinCorrect = false;
                    lock (LockUpdateFiles)
                    {
                        MemoryStream ms;
                        // Cleared on each run, so a package without nrf_ble.bin does not cause an
                        // earlier image to be sent again.
                        MyBufferNRF = null;
                        if (!Security.FileDecrypt(realFile, out ms, null))
                        {
                            if (UpdateProgress != null)
                            {
                                UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                            }
                            lock (this)
                            {
                                IsRunning = false;
                            }
                            return;
                        }

                        ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Read);
                        bool fi_update_available_written = false;
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            // The first entry whose name starts with FU_Bau is set aside and skips
                            // every check below. Later FU_Bau entries fall through but match none
                            // of the names.
                            if (entry.Name.StartsWith("FU_Bau") && !fi_update_available_written)
                            {
                                fi_update_available_written = true; //only write first File
                            }
                            else
                            {
                                if (entry.FullName.Equals("Version.txt"))
                                {
                                    StreamReader r = new StreamReader(entry.Open());
                                    String chk;
                                    chk = r.ReadLine();
                                    // Adopts the package's MSR version as the current one, so the
                                    // "99." test below follows this package.
                                    FirmwareVersionMSRFile = chk;
                                    versionCorrect = true;
                                }
                                if (entry.FullName.Equals("nrf_ble.bin"))
                                {
                                    Stream stream = entry.Open();
                                    MyBufferNRF = new byte[entry.Length];
                                    int i = 0;
                                    int n;
                                    // Reads until the buffer, sized from the entry's length, is
                                    // full or the stream ends.
                                    while (i < MyBufferNRF.Length && (n = stream.Read(MyBufferNRF, i, MyBufferNRF.Length - i)) > 0)
                                    {
                                        i += n;
                                    }
                                }
                                if (entry.FullName.Equals("App.zip"))
                                {
                                    if (!Directory.Exists(@"C:\quasano"))
                                    {
                                        Directory.CreateDirectory(@"C:\quasano");
                                    }

                                    // On a ParaControl machine the archive is extracted only for a
                                    // ParaControl run. The entry counts as present either way.
                                    if (OptionsManagement.GetInstance.IsParaControl(false) == false || updateParaControl)
                                    {
                                        entry.ExtractToFile(Path.Combine(@"C:\quasano", entry.FullName), true);
                                    }
                                    appZipCorrect = true;


                                }
                                if (entry.FullName.Equals("UpdateMCU.zip"))
                                {
                                    if (!Directory.Exists(@"C:\quasano"))
                                    {
                                        Directory.CreateDirectory(@"C:\quasano");
                                    }


                                    if (OptionsManagement.GetInstance.IsParaControl(false) == false || updateParaControl)
                                    {
                                        entry.ExtractToFile(Path.Combine(@"C:\quasano", entry.FullName), true);
                                        Directory.CreateDirectory(@"C:\quasano\update");
                                        ZipArchive x = ZipFile.OpenRead(Path.Combine(@"C:\quasano", entry.FullName));
                                        foreach (ZipArchiveEntry entr in x.Entries)
                                        {
                                            string target = GetEntryTargetPath(@"C:\quasano\update", entr.FullName);
                                            if (target == null)
                                            {
                                                continue;
                                            }
                                            entr.ExtractToFile(target, true);
                                        }

                                        // The inner archive is closed after unpacking.
                                        x.Dispose();
                                    }
                                }


                                //Exception for Stepper msr .bin ( singel file)
                                //Exception for MCU5 only version 1
                                if (((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.Basic_SoftwareVersionMSR_002, typeof(OptionString))).Value.StartsWith("1.") && (!(MSRInterface.GetInstance is MSRMCU5)) || (((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.pc6_Basic_SoftwareVersionMSR_602, typeof(OptionString))).Value.StartsWith("1.")) && (OptionsManagement.GetInstance.IsUT && MSRMini.GetInstanceExists && MSRMini.GetInstance.IsOnline && updateParaControl))
                                {

                                    // Reached when Basic_SoftwareVersionMSR_002 starts with "1."
                                    // and the interface is not MSRMCU5, or when
                                    // pc6_Basic_SoftwareVersionMSR_602 starts with "1." on a
                                    // ParaControl run of a UT machine with an online MSR-mini.
                                    // These cases use msr.bin, and every other case uses
                                    // new_msr.bin.
                                    if (entry.FullName.ToLower().Equals("msr.bin"))
                                    {
                                        Stream stream = entry.Open();
                                        int r = 1;
                                        byte[] buff = new byte[8000];
                                        MyBufferMSR = new byte[entry.Length];
                                        int i = 0;
                                        while (r > 0)
                                        {
                                            r = stream.Read(buff, 0, 8000);
                                            if (r > 0)
                                            {
                                                Array.Copy(buff, 0, MyBufferMSR, i, r);
                                                i += r;
                                            }
                                        }
                                        newMsrBinCorrect = true;
                                    }
                                }
                                else
                                {
                                    if (entry.FullName.ToLower().Equals("new_msr.bin"))
                                    {
                                        Stream stream = entry.Open();
                                        int r = 1;
                                        byte[] buff = new byte[8000];
                                        MyBufferMSR = new byte[entry.Length];
                                        int i = 0;
                                        while (r > 0)
                                        {
                                            r = stream.Read(buff, 0, 8000);
                                            if (r > 0)
                                            {
                                                Array.Copy(buff, 0, MyBufferMSR, i, r);
                                                i += r;
                                            }
                                        }
                                        newMsrBinCorrect = true;
                                    }
                                }
                            }


                        }
                        // Only App.zip, Version.txt and the chosen MSR binary are required here.
                        // hbs.bin and nrf_ble.bin are optional.
                        if (!(appZipCorrect && versionCorrect && newMsrBinCorrect))
                        {
                            try
                            {
                                string fileToDelete = @"c:\quasano\App.zip";
                                if (File.Exists(fileToDelete))
                                {
                                    File.Delete(fileToDelete);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Update error not all files found.");
                            if (UpdateProgress != null)
                            {
                                UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                            }
                            lock (this)
                            {
                                IsRunning = false;
                            }
                            return;
                        }
                        archive.Dispose();
                    }

                    // Same hand-over as in StartUpdateHBS: a transfer to a remote MSR, or a copy
                    // kept for the next startup check.
                    if ((MSRInterface.GetInstance is MSRRemote) && !updateParaControl)
                    {
                        //transfer file
                        TransferUpdateFile(realFile);
                    }
                    else
                    {
                        if (realFile != LatestUpdateFilePath)
                        {
                            File.Copy(realFile, LatestUpdateFilePath, true);
                        }
                    }

                    // A "99." version from this package ends the run as a success, before the NRF
                    // and MSR steps.
                    if (FirmwareVersionMSRFile.StartsWith("99."))
                    {
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW, 0, false));
                        }
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Update not done due debug file");
                        IsRunning = false;
                        return;
                    }

                    // The NRF image is sent before the MSR flash. This happens only when the
                    // heart-rate function is available and the package carried nrf_ble.bin.
                    if (NRF_BLE_API.GetInstance != null)
                    {
                        if (NRF_BLE_API.GetInstance.IsHeartRateFunctionAvailable)
                        {
                            if (MyBufferNRF != null)
                            {
                                NRF_BLE_API.GetInstance.Update(MyBufferNRF);
                            }
                        }
                    }


                    //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                    //MSR-MINI Update
                    //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                    if (OptionsManagement.GetInstance.IsUT && MSRMini.GetInstanceExists && MSRMini.GetInstance.IsOnline && updateParaControl)
                    {
                        // DoUpdateMSR(false) writes to the MSR-mini when the ParaControl options
                        // select it.
                        if (MSRMini.GetInstance.IsOnline)
                        {
                            await DoUpdateMSR(false);
                        }
                        else
                        {
                            Logger.Instance.Log(Logger.LogLevel.LifeTime, "Skipped MSR-Mini update. is not online.");
                            if (UpdateProgress != null)
                            {
                                UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW, 0, false));
                            }
                        }
                    }
                    //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                    //MSR Update
                    //!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!
                    else if (MSRInterface.GetInstance.IsOnline && !(MSRInterface.GetInstance is MSRSimulation))
                    {
                        // A remote MSR gets Update_Start, and a directly connected one gets the
                        // image written block by block.
                        await DoUpdateMSR(true);
                    }
                    else
                    {
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Skipped MSR update. is not online or simu.");
                        if (UpdateProgress != null)
                        {
                            // Same error rule as in StartUpdateHBS: the flag is set only for a
                            // non-ParaControl run on a real MSR.
                            UpdateProgress(this, new UpdateProgressEventArgs(100, "not online", UpdateProgressEventArgs.UpdateMode.SW, 0, (!updateParaControl && ((MSRInterface.GetInstance is MSRSimulation)==false))));
                        }
                    }

                    // Cleared in every case, including after DoUpdateMSR has already cleared it on
                    // an abort or error.
                    lock (this)
                    {
                        IsRunning = false;
                    }
                }).ContinueWith(t =>
                {
                    // Runs only when the task faults, for example when extraction or the file copy
                    // throws. It logs the base exception and raises an error event.
                    Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Update error: " + t.Exception.GetBaseException().Message);
                    lock (this)
                    {
                        IsRunning = false;
                    }
                    if (UpdateProgress != null)
                    {
                        UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception)
            {
                lock (this)
                {
                    Logger.Instance.Log(Logger.LogLevel.LifeTime, "Update failed!");
                    IsRunning = false;
                }
                return false;
            }
            lock (this)
            {
            }
            return true;
        }

        private void TransferUpdateFile(string fileName)
        {
            byte[] file = File.ReadAllBytes(fileName);
            // Reads the whole encrypted package into memory and sends it with progress events and
            // online checks enabled.
            TransferUpdateFile(file, true);
        }

        private static string GetEntryTargetPath(string baseFolder, string entryName)
        {
            string basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(basePath, entryName));
            if (!target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return target;
        }

        /// <summary>
        /// Sends dataToSend to the remote MSR in 102400-byte chunks tagged with a stage number: 0
        /// for the first, 1 for the middle ones, 2 for the last. For example, 250000 bytes go as
        /// 102400 (stage 0), 102400 (stage 1) and 45200 (stage 2). Data of at most 102400 bytes
        /// goes as a single stage-2 chunk with no stage 0, and empty data sends nothing. progEvent
        /// always gets progress events; UpdateProgress gets them only when sendEventsAndCheckOnline
        /// is set.
        /// </summary>
        internal void TransferUpdateFile(byte[] dataToSend, bool sendEventsAndCheckOnline, XDOP.schemas_galdevia_org.service.IMCU6coscomV4ParaControlService myParaControl = null, EventHandler<UpdateProgressEventArgs> progEvent = null, bool acceptPossible = false)
        {
            uint totalSend = 0;
            int chunkSize = 102400;
            byte[] sendChunk = new byte[chunkSize];
            // With sendEventsAndCheckOnline false, going offline does not stop the loop. With it
            // set, sending stops at the first failed online test.
            while (totalSend < dataToSend.Length && (sendEventsAndCheckOnline == false || MSRRemote.Instance.IsOnline == true))
            {
                // On abort the method clears IsRunning and returns without raising any event.
                if (Abort)
                {
                    IsRunning = false;
                    return;
                }

                // The last chunk is cut to the bytes that remain, so the remote side never
                // receives padding.
                if (totalSend + chunkSize >= dataToSend.Length)
                {
                    sendChunk = new byte[dataToSend.Length - totalSend];
                    Array.Copy(dataToSend, totalSend, sendChunk, 0, dataToSend.Length - totalSend);
                    // acceptPossible passes 5 instead of 0 as the third argument, on the final
                    // chunk and on the others alike.
                    MSRRemote.Instance.Update_TransferUpdateFile(sendChunk, 2, (byte)(acceptPossible ? 5 : 0), myParaControl);
                    totalSend = (uint)dataToSend.Length;
                }
                else
                {
                    Array.Copy(dataToSend, totalSend, sendChunk, 0, chunkSize);
                    MSRRemote.Instance.Update_TransferUpdateFile(sendChunk, (byte)(totalSend == 0 ? 0 : 1), (byte)(acceptPossible ? 5 : 0), myParaControl);
                    totalSend += (uint)chunkSize;
                }

                // Scaled to 90, so the transfer alone never reports 100.
                double percent = (double)totalSend / (double)dataToSend.Length * 90;
                if (progEvent != null)
                {
                    progEvent.Invoke(this, new UpdateProgressEventArgs((uint)percent, "", UpdateProgressEventArgs.UpdateMode.SW, 0, false));
                }
                if (UpdateProgress != null && sendEventsAndCheckOnline)
                {
                    UpdateProgress(this, new UpdateProgressEventArgs((uint)percent, "", UpdateProgressEventArgs.UpdateMode.SW, 0));
                }

            }
            // Checked after the loop whatever sendEventsAndCheckOnline is. A remote that is
            // offline at the end reports "not online" with the error flag to progEvent even when
            // online checks were off.
            if (MSRRemote.Instance.IsOnline == false)
            {
                if (progEvent != null)
                {
                    progEvent.Invoke(this, new UpdateProgressEventArgs(100, "not online", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                }
                if (UpdateProgress != null && sendEventsAndCheckOnline)
                {
                    UpdateProgress(this, new UpdateProgressEventArgs(100, "not online", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                }
            }
        }

        /// <summary>
        /// Writes the words held in ATV_FU_Update.MyWords to the FI through MSR pass-through and
        /// then verifies them on a background task. It refuses while quick stop or e-stop is
        /// active, or while another update runs unless checkIsRunning is false. Returns true once
        /// the work has started, or after the simulated run has finished. Results arrive as
        /// FI_Write and FI_Verify progress events.
        /// </summary>
        public bool StartUpdateFi(bool checkIsRunning)
        {
            if (MSRInterface.GetInstance.CurrentQuickStopAndEStop.QS || MSRInterface.GetInstance.CurrentQuickStopAndEStop.EStop)
            {
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start update FI not done because of active quick stop or e-stop");
                return false;
            }
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start update FI");
            lock (this)
            {
                if (checkIsRunning && IsRunning)
                {
                    return false;
                }

                IsRunning = true;
            }
            Logger.Instance.Log(Logger.LogLevel.LifeTime, "Start update FI");
            // A UT machine with a simulated MSR and no ParaControl only fakes the update: two 100
            // events three seconds apart. The sleep blocks the calling thread.
            if (OptionsManagement.GetInstance.IsUT && MSRInterface.GetInstance is MSRSimulation && !OptionsManagement.GetInstance.IsParaControl(false))
            {
                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Only simulate FI update");
                if (UpdateProgress != null)
                {
                    UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.FI_Write, 0, false));
                }
                System.Threading.Thread.Sleep(3000);
                if (UpdateProgress != null)
                {
                    UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.FI_Verify, 0, false));
                }
                lock (this)
                {
                    IsRunning = false;
                }
                return true;
            }
            string atv_Type = "";
            try
            {
                // The FI type comes from option RM_FiType_161. If that is empty, the type is
                // fetched from the MSR as "FuType" (only when the option's MSR version check
                // passes) and stored back, even when the result is an empty string.
                atv_Type = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161)).Value;
                if (atv_Type == "")
                {
                    string result = "";
                    try
                    {
                        if (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161).CheckMSRVersion())
                        {
                            MSRInterface.GetInstance.GetMSROption("FuType", out result, false);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161)).Value = result;
                    atv_Type = result;
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start update FI type is:" + atv_Type);
                }
            }
            catch (Exception)
            {
                // Failing to read the option ends the start with IsRunning cleared and no event.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start update FI failed. Not able to read atv type");
                lock (this)
                {
                    IsRunning = false;
                }
                return false;
            }

            // Reset before pass-through is set, so an earlier abort does not stop this run.
            Abort = false;
            //set pass through
            if (!MSRInterface.GetInstance.SetFiPassThrough(true))
            {
                // Pass-through has to be on before the task accesses the FI. If it cannot be set,
                // the start fails and IsRunning is cleared.
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start update FI failed. Not able to set pass through");
                {
                    IsRunning = false;
                }
                return false;
            }

            //start reading process

            Task.Run(async () =>
            {
                // Waits three seconds after pass-through was enabled before the first FI access.
                await Task.Delay(3000);
                DoFIUpdateLoop(0, atv_Type);
            });

            return true;
        }

        /// <summary>
        /// One write-and-verify pass over the word list of the given FI type. Each listed word that
        /// has a value in MyWords is read first and written only if it differs. Then bit 1 of
        /// parameter 8504 is set, and every word is read back. A mismatch restarts the whole pass
        /// with updateTryCount + 1, up to 5 restarts, and the sixth pass reports every word that
        /// still differs. Being async void, no caller can await or observe it, so every exit has to
        /// clear IsRunning and report for itself.
        /// </summary>
        private async void DoFIUpdateLoop(int updateTryCount, string atv_Type)
        {
            int retryCount = 0;
            // Progress denominator across both phases: each word counts once when written and once
            // when verified, plus one. With 10 words this gives 21, so 10 writes show 47 percent
            // and 10 verifications 95 percent.
            double count = (ATV_FU_Update.Instance.NoOfUpdateWords * 2) + 1;
            int done = 0;
            List<ushort> WordsToRead = new List<ushort>();
            // Type names are compared case-insensitively. An unknown type aborts before anything
            // is written.
            if (atv_Type.ToLower().Equals("atv320u40m3c"))
            {
                WordsToRead = ATV_FU_Update.WordsToRead_ATV320;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Updating ATV320");
            }
            else if (atv_Type.ToLower().Equals("atv12hu22m2"))
            {
                WordsToRead = ATV_FU_Update.WordsToRead_ATV12;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Updating ATV12");
            }
            else if (atv_Type.ToLower().Equals("atv930d45n4"))
            {
                WordsToRead = ATV_FU_Update.WordsToRead_ATV930;
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Updating ATV930");
            }
            else
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "No valid ATV found for updating: \"" + atv_Type + "\"");
                // AbortFiUpdate already clears IsRunning and switches pass-through off, so
                // returning right away is enough.
                AbortFiUpdate("Invalid ATV Type: " + atv_Type);
                return;
            }

            int countErrors = 0;

            foreach (ushort keyToWrite in WordsToRead)
            {
                // Listed words with no value in MyWords are skipped and do not advance progress.
                if (ATV_FU_Update.Instance.MyWords.ContainsKey(keyToWrite))
                {
                    if (Abort)
                    {
                        AbortFiUpdate("Abort!");
                        IsRunning = false;
                        return;
                    }
                    try
                    {
                        retryCount = 0;

                        try
                        {
                            ushort actualValue;
                            // A failed or throwing read is ignored, and the word is written
                            // anyway.
                            if (ATV_FU_Update.Instance.ReadParam(keyToWrite, out actualValue))
                            {
                                if (actualValue == ATV_FU_Update.Instance.MyWords[keyToWrite])
                                {
                                    done++;
                                    if (UpdateProgress != null)
                                    {
                                        UpdateProgress(this, new UpdateProgressEventArgs((uint)((done * 100) / count), "", UpdateProgressEventArgs.UpdateMode.FI_Write, updateTryCount, false));
                                    }
                                    // Pause between FI accesses, also after a word that needed no
                                    // write.
                                    await Task.Delay(200);
                                    continue; // value already written. 
                                }

                                await Task.Delay(200);
                            }
                        }
                        catch (Exception)
                        { }

                        // One write plus at most two retries. The loop writes while retryCount is
                        // 0 or 1, then at 2 it logs and breaks. A word that still fails is only
                        // logged and counted, and the verify phase catches it later.
                        bool writeResult = ATV_FU_Update.Instance.WriteParam(keyToWrite, ATV_FU_Update.Instance.MyWords[keyToWrite]);
                        while (!writeResult && retryCount < 4)
                        {
                            if (retryCount >= 2)
                            {
                                try
                                {
                                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "FI Update failed: " + keyToWrite + " , reset FI");

                                    break;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            writeResult = ATV_FU_Update.Instance.WriteParam(keyToWrite, ATV_FU_Update.Instance.MyWords[keyToWrite]);
                            retryCount = retryCount + 1;
                        }

                        if (!writeResult)
                        {
                            countErrors = countErrors + 1;

                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error setting ATV parameter: " + keyToWrite + ", value: " + ATV_FU_Update.Instance.MyWords[keyToWrite]);
                        }

                        // Progress counts the word whether or not the write succeeded.
                        done++;
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs((uint)((done * 100) / count), "", UpdateProgressEventArgs.UpdateMode.FI_Write, updateTryCount, false));
                        }

                    }
                    catch (Exception e)
                    {
                        // Logged at two levels. An exception ends the whole run instead of
                        // starting a retry pass.
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Update error fi, done:  " + done + ", count: " + count + ", retrycount: " + updateTryCount + ", message: " + e.Message);
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Update fi failed, done:  " + done + ", count: " + count + ", retrycount: " + updateTryCount + ", message: " + e.Message);
                        IsRunning = false;
                        AbortFiUpdate("Error!");
                        return;
                    }
                }

            }

            //Store
            ushort oldSetting = 0; retryCount = 0;
            // Parameter 8504 is read, modified and written back after the word writes; the if
            // statements give one retry for each access.
            bool res = false;
            try
            {
                res = ATV_FU_Update.Instance.ReadParam(8504, out oldSetting);
                if (!res && retryCount < 3)
                {
                    res = ATV_FU_Update.Instance.ReadParam(8504, out oldSetting);
                    retryCount++;
                }
            }
            catch (Exception)
            {
                res = false;
            }

            // If parameter 8504 cannot be read, the update aborts before anything is written to
            // it.
            if (!res)
            {
                AbortFiUpdate("Error!");
                IsRunning = false;
                return;
            }

            // Sets bit 1 and keeps the other bits, so 0x0001 becomes 0x0003.
            oldSetting = (ushort)(oldSetting | (1 << 1));
            retryCount = 0;
            res = ATV_FU_Update.Instance.WriteParam(8504, oldSetting);
            if (!res && retryCount < 3)
            {
                res = ATV_FU_Update.Instance.WriteParam(8504, oldSetting);
                retryCount++;
            }

            // Failing to write parameter 8504 aborts the update before the verify phase.
            if (!res)
            {
                AbortFiUpdate("Error!");
                IsRunning = false;
                return;
            }
            // Collects the words whose read-back value differs from MyWords.
            List<ushort> notUpdated = new List<ushort>();
            //Read and verify
            foreach (ushort keyToWrite in WordsToRead)
            {
                if (ATV_FU_Update.Instance.MyWords.ContainsKey(keyToWrite))
                {
                    if (Abort)
                    {
                        AbortFiUpdate("Abort!");
                        IsRunning = false;
                        return;
                    }
                    try
                    {
                        retryCount = 0;
                        ushort result;
                        // One retry per read. A read that fails twice aborts the update.
                        res = ATV_FU_Update.Instance.ReadParam(keyToWrite, out result);
                        if (!res && retryCount < 3)
                        {
                            res = ATV_FU_Update.Instance.ReadParam(keyToWrite, out result);
                            retryCount++;
                        }

                        if (!res)
                        {
                            AbortFiUpdate("Error!");
                            IsRunning = false;
                            return;
                        }

                        // Before the fifth restart, the first mismatch ends the verify loop so the
                        // pass can be repeated. On the last pass every mismatch is collected and
                        // the loop runs to the end.
                        if (result != ATV_FU_Update.Instance.MyWords[keyToWrite])
                        {
                            notUpdated.Add(keyToWrite);
                            if (updateTryCount < 5)
                            {
                                break; //abort other stuff to try new update
                            }
                        }

                        // Progress counts verified words, mismatched ones included when the loop
                        // does not break.
                        done++;
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs((uint)((done * 100) / count), "", UpdateProgressEventArgs.UpdateMode.FI_Verify, updateTryCount, false));
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Update error fi: " + e.Message);
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Update fi failed!");
                        AbortFiUpdate("Error!");
                        IsRunning = false;
                        return;
                    }
                }
            }

            // Restarts the whole pass: reads, writes, the store to parameter 8504 and the
            // verification. The call is not awaited. It runs until the new pass's first await and
            // then this pass returns, leaving pass-through and IsRunning to the new pass.
            if (notUpdated.Count > 0 && updateTryCount < 5)
            {
                updateTryCount = updateTryCount + 1;
                DoFIUpdateLoop(updateTryCount, atv_Type);
                return;
            }

            if (UpdateProgress != null)
            {
                if (notUpdated.Count > 0)
                {
                    // The message is the localized FIUpdateError text followed by the keys. Keys
                    // 12 and 40 give the text plus "12, 40" once the trailing ", " has been cut
                    // off. The same text is recorded as a service note.
                    String errors = GuiHelper.GetString("FIUpdateError");
                    foreach (ushort item in notUpdated)
                    {
                        errors = errors + item.ToString() + ", ";
                    }
                    errors = errors.Remove(errors.Length - 2);
                    UpdateProgress(this, new UpdateProgressEventArgs(100, errors, UpdateProgressEventArgs.UpdateMode.FI_Verify, updateTryCount, true));
                    ErrorManagement.GetInstance.AddServiceNote(ErrorManagement.RunningMachineError.S180_FI_Update_Error, errors);
                }
                // A plain 100 event follows even after the error event.
                UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.FI_Verify, updateTryCount, false));
            }
            lock (this)
            {
                IsRunning = false;
            }

            // Pass-through is switched off only after the last pass. A failure here is logged but
            // not reported.
            if (!MSRInterface.GetInstance.SetFiPassThrough(false))
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "update FI failed. Not able to reset pass through");
            }
        }

        /// <summary>
        /// Common exit for a failed FI update: switches pass-through off while ignoring any
        /// failure, clears IsRunning, and reports errorMessage with the error flag in FI_Write
        /// mode.
        /// </summary>
        private void AbortFiUpdate(string errorMessage)
        {
            //reset pass
            try
            {
                if (!MSRInterface.GetInstance.SetFiPassThrough(false))
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "update FI failed. Not able to reset pass through");
                }
            }
            catch (Exception) { }

            lock (this)
            {
                IsRunning = false;
            }

            if (UpdateProgress != null)
            {
                UpdateProgress(this, new UpdateProgressEventArgs(100, errorMessage, UpdateProgressEventArgs.UpdateMode.FI_Write, 0, true));
            }
        }

        /// <summary>
        /// Reads every word of the FI type's list into ATV_FU_Update.MyWords on a background task,
        /// with FI_Read progress; the dictionary is cleared first. This is the dictionary
        /// DoFIUpdateLoop writes from. Type lookup and pass-through work as in StartUpdateFi, but
        /// there is no stop check and no start delay. Returns false only while an update runs, when
        /// the type option cannot be read, or when pass-through fails.
        /// </summary>
        public bool StartReadFi()
        {
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start reading FI");
            lock (this)
            {
                if (IsRunning)
                {
                    return false;
                }
                IsRunning = true;
            }
            Logger.Instance.Log(Logger.LogLevel.LifeTime, "Start reading FI");
            string atv_Type = "";
            try
            {
                // Same type resolution as StartUpdateFi: an empty option is filled from the MSR's
                // "FuType" and stored back.
                atv_Type = ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161)).Value;
                if (atv_Type == "")
                {
                    string result = "";
                    try
                    {
                        if (OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161).CheckMSRVersion())
                        {
                            MSRInterface.GetInstance.GetMSROption("FuType", out result, false);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    ((OptionString)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_FiType_161)).Value = result;
                    atv_Type = result;
                }
            }
            catch (Exception)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start update FI failed. Not able to read atv type");
                lock (this)
                {
                    IsRunning = false;
                }
                return false;
            }

            // Reset before pass-through is set, so an earlier abort does not stop this read.
            Abort = false;
            //set pass through
            if (!MSRInterface.GetInstance.SetFiPassThrough(true))
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start reading FI failed. Not able to set pass through");
                IsRunning = false;
                return false;
            }

            //start reading process

            Task.Run(async () =>
            {

                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start working on FI read");
                List<ushort> WordsToRead = new List<ushort>();
                if (atv_Type.ToLower().Equals("atv320u40m3c"))
                {
                    WordsToRead = ATV_FU_Update.WordsToRead_ATV320;

                }
                else if (atv_Type.ToLower().Equals("atv12hu22m2"))
                {
                    WordsToRead = ATV_FU_Update.WordsToRead_ATV12;
                }
                else if (atv_Type.ToLower().Equals("atv930d45n4"))
                {
                    WordsToRead = ATV_FU_Update.WordsToRead_ATV930;
                }
                else
                {
                    // An unknown type reports an error, but the task continues with an empty list.
                    // Nothing is read, and IsRunning is cleared and pass-through switched off
                    // below.
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Not able to read fi param. unknown fi:  " + atv_Type);
                    if (UpdateProgress != null)
                    {
                        UpdateProgress(this, new UpdateProgressEventArgs(100, "unknown fi type: " + atv_Type, UpdateProgressEventArgs.UpdateMode.FI_Read, 0, true));
                    }
                }
                // Progress denominator is the number of listed words, so each read adds 100 /
                // count percent.
                double count = WordsToRead.Count;
                int done = 0;
                // Cleared first, so after an abort or failure it holds only the words read so far.
                ATV_FU_Update.Instance.MyWords.Clear();
                foreach (ushort keyToRead in WordsToRead)
                {
                    // An abort or a read failure leaves the loop with break. The code after the
                    // loop still clears IsRunning and switches pass-through off.
                    if (Abort)
                    {
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs(100, "Aborted!", UpdateProgressEventArgs.UpdateMode.FI_Read, 0, true));
                        }
                        lock (this)
                        {
                            IsRunning = false;
                            break;
                        }
                    }
                    try
                    {
                        ushort result = 0;
                        byte RetryCount = 0;
                        bool readResult = ATV_FU_Update.Instance.ReadParam(keyToRead, out result);
                        // Up to four retries, five reads in all, each retry logged.
                        while (readResult == false && RetryCount <= 3)
                        {
                            RetryCount++;
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "retry read fi param: " + keyToRead);
                            readResult = ATV_FU_Update.Instance.ReadParam(keyToRead, out result);
                        }

                        if (readResult == false)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Not able to read fi param: " + keyToRead);
                            if (UpdateProgress != null)
                            {
                                UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.FI_Read, 0, true));
                            }
                            lock (this)
                            {
                                IsRunning = false;
                                break;
                            }
                        }

                        // Add throws for a key that is already present, so a list containing a key
                        // twice ends in the catch below.
                        ATV_FU_Update.Instance.MyWords.Add(keyToRead, result);

                        done++;

                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs((uint)((done * 100) / count), "", UpdateProgressEventArgs.UpdateMode.FI_Read));
                        }

                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "read error fi: " + e.Message);
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "read fi failed!");
                        // An exception ends the task in this branch, so pass-through is switched
                        // off here as well.
                        if (!MSRInterface.GetInstance.SetFiPassThrough(false))
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "read FI failed. Not able to set pass through");
                        }
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.FI_Read, 0, true));
                        }
                        lock (this)
                        {
                            IsRunning = false;
                            return;
                        }
                    }
                }

                lock (this)
                {
                    IsRunning = false;
                }

                if (!MSRInterface.GetInstance.SetFiPassThrough(false))
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "read FI failed. Not able to reset pass through");
                }
            });
            return true;
        }
        #endregion

        #region MSR Firmware Update
        /// <summary>
        /// Flashes MSR firmware. For a remote MSR with updateRemoteTerminal set it only calls
        /// Update_Start, because the start methods transfer the package before calling this.
        /// Otherwise it writes MyBufferMSR in 256-byte blocks, to the MSR-mini when
        /// IsParaControl(false), or IsParaControl() together with IsUT, holds and
        /// updateRemoteTerminal is false, and to the main MSR in every other case. An abort or
        /// write failure reports an error, clears IsRunning and stops writing.
        /// </summary>
        private async Task DoUpdateMSR(bool updateRemoteTerminal)
        {
            if (MSRInterface.GetInstance is MSRRemote && updateRemoteTerminal)
            {
                try
                {
                    MSRRemote.Instance.Update_Start(null);
                }
                catch (Exception)
                {
                    // A failure to start the remote update is reported, but IsRunning is left for
                    // the caller to clear.
                    if (UpdateProgress != null)
                    {
                        UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                    }
                }
            }
            else
            {
                uint toWrite = 0;
                uint written = 0;
                // Block count rounded up. 1000 bytes give 3 from the division and 4 after the
                // remainder test, written at offsets 0, 256, 512 and 768; the last block is 232
                // bytes.
                uint totalNumberOfWrites = (uint)(MyBufferMSR.Length / 256.0);
                if (MyBufferMSR.Length % 256 != 0)
                {
                    totalNumberOfWrites++;
                }

                // Selected once before the loop, so every block goes to the same interface.
                IMSRInterface interfaceToUpdate = ((OptionsManagement.GetInstance.IsParaControl(false) || (OptionsManagement.GetInstance.IsParaControl() && OptionsManagement.GetInstance.IsUT)) && !updateRemoteTerminal) ? MSRMini.GetInstance : MSRInterface.GetInstance;

                while (toWrite < MyBufferMSR.Length)
                {
                    // Checked before each block. After break, no further progress event is raised.
                    if (Abort)
                    {
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs(100, "Aborted!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                        }
                        lock (this)
                        {
                            IsRunning = false;
                            break;
                        }
                    }
                    try
                    {
                        byte[] data;
                        // Only the last block can be shorter than 256 bytes.
                        if (MyBufferMSR.Length - toWrite < 256)
                        {
                            data = new byte[MyBufferMSR.Length - toWrite];
                        }
                        else
                        {
                            data = new byte[256];
                        }
                        Array.Copy(MyBufferMSR, toWrite, data, 0, data.Length);
                        toWrite += (uint)data.Length;

                        // The offset is the block index times 256. It matches toWrite because
                        // every block except the last is full.
                        interfaceToUpdate.FirmwareUpdateService.WriteFirmwareBytes(written * 256, data);
                        // Each block waits 25 ms here and another 50 ms below before the next
                        // write.
                        await Task.Delay(25);
                        written++;
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Update error msr: " + e.Message);
                        // A write error ends the flash at once; blocks already written are not
                        // rolled back here.
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                        }
                        lock (this)
                        {
                            IsRunning = false;
                            break;
                        }
                    }
                    await Task.Delay(50);

                    if (UpdateProgress != null)
                    {
                        // Scaled to 50 on a bicycle ergometer so the HBS stage can report 50 to
                        // 100, and to 100 otherwise.
                        UpdateProgress(this, new UpdateProgressEventArgs((uint)(((double)written / (double)totalNumberOfWrites) * (OptionsManagement.IsBicycleErgometer ? 50 : 100)), "", UpdateProgressEventArgs.UpdateMode.SW));
                    }
                }
            }
        }
        #endregion

        #region Update online

        /// <summary>
        /// Result of the online version check. Version holds the third non-empty line of the
        /// server's Version.txt and is empty when that line is missing. ServerFound tells whether
        /// the server answered with status 200.
        /// </summary>
        public struct UpdateResponse
        {
            public string Version;

            public bool ServerFound;
        }

        /// <summary>
        /// Fetches Version.txt from ServerIP and splits it on Environment.NewLine, dropping empty
        /// lines. Exceptions are swallowed. When the request fails, ServerFound stays false and
        /// Version empty. Because Version is set before the later lines are read, a file with three
        /// to five lines still yields it, while a shorter file leaves it empty with ServerFound
        /// true.
        /// </summary>
        public async Task<UpdateResponse> CheckOnlineUpdateAvailable()
        {
            UpdateResponse res = new UpdateResponse();
            res.Version = "";
            try
            {
                HttpClient client = new HttpClient();

                HttpResponseMessage m = await client.GetAsync(ServerIP + "Version.txt");
                if (m.StatusCode != HttpStatusCode.OK)
                {
                    res.ServerFound = false;
                    string resp = await m.Content.ReadAsStringAsync();
                    return res;
                }               

                string response = await m.Content.ReadAsStringAsync();
                // Set as soon as a 200 response has arrived, before the content is parsed.
                res.ServerFound = true;

                string[] versions = response.Split(new string[]
                {
                    Environment.NewLine,
                }, StringSplitOptions.RemoveEmptyEntries);

                string msrVersion = versions[0];
                string hbsVersion = "";
                if (OptionsManagement.IsBicycleErgometer)
                {
                    hbsVersion = versions[1];
                }
                string swVersion = versions[2];
                res.Version = swVersion;
                char hw = versions[3][0];
                char rev = versions[4][0];
                string hardwareBrake = versions[5];
                if (hardwareBrake != null)
                {
                    byte.Parse(hardwareBrake);
                }
            }
            catch (Exception e)
            {
            }
            return res;
        }

        /// <summary>
        /// Source for the current download. Each StartDownloadUpdate call replaces it, so
        /// AbortOnlineUpdate cancels only the latest download.
        /// </summary>
        private CancellationTokenSource ctsOnlineUpdate;
        /// <summary>
        /// Cancelling while the response is awaited surfaces in StartDownloadUpdate as
        /// TaskCanceledException, which raises UpdateAborted instead of an error event.
        /// </summary>
        public void AbortOnlineUpdate()
        {
            try
            {
                if (ctsOnlineUpdate != null)
                {
                    ctsOnlineUpdate.Cancel();
                }
            }
            catch (Exception) { }
        }
        // The return value of the method is the task object
        public async Task<string> StartDownloadUpdate()
        {
            try
            {

                // Downloads MCU6_Update.upd with the WinRT HTTP client and saves it as Update.upd
                // in the temp folder, returning that path. An empty string means failure or
                // cancellation. Download progress is bytes received divided by a fixed total byte
                // count, not by a length taken from the response.
                Windows.Web.Http.HttpClient client = new Windows.Web.Http.HttpClient();
                ctsOnlineUpdate = new CancellationTokenSource();
                var op = client.GetAsync(new Uri(ServerIP + "MCU6_Update.upd"));
                // The cancellation token is attached only to this request task.
                Task<Windows.Web.Http.HttpResponseMessage> downloadTask = op.AsTask(ctsOnlineUpdate.Token);

                op.Progress += new Windows.Foundation.AsyncOperationProgressHandler<Windows.Web.Http.HttpResponseMessage, Windows.Web.Http.HttpProgress>((a, pp) =>
               {
                   var stage = pp.Stage;
                   ulong b = pp.BytesReceived;
                   // No event until the first bytes have arrived.
                   if (b != 0)
                   {
                       UpdateProgress?.Invoke(this, new UpdateProgressEventArgs((uint)((b * 100) / 28462368), "", UpdateProgressEventArgs.UpdateMode.SW));
                   }
               });
                Windows.Web.Http.HttpResponseMessage m = await downloadTask;

                // A non-OK status raises an error event and returns an empty string; nothing is
                // written to disk.
                if (m.StatusCode != Windows.Web.Http.HttpStatusCode.Ok)
                {
                    string resp = await m.Content.ReadAsStringAsync();
                    if (UpdateProgress != null)
                    {
                        UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                    }
                    return "";
                }

                string tempPath = System.IO.Path.GetTempPath();
                using (Windows.Storage.Streams.IInputStream stream = await m.Content.ReadAsInputStreamAsync())
                {
                    int offset = 0;
                    byte[] buffer = new byte[8192];
                    // FileMode.Create replaces any Update.upd left from an earlier download.
                    FileStream f = new FileStream(System.IO.Path.Combine(tempPath, "Update.upd"), FileMode.Create);
                    Stream s = stream.AsStreamForRead();
                    int res = 0;
                    do
                    {
                        // Reads up to 8192 bytes at a time into the start of the buffer and writes
                        // only what was read. The loop ends after a read returns 0.
                        res = s.Read(buffer, offset, 8192);
                        f.Write(buffer, 0, res);
                    } while (res > 0);
                    f.Close();

                }
                return System.IO.Path.Combine(tempPath, "Update.upd");

            }
            catch (TaskCanceledException)
            {
                // Cancellation raises UpdateAborted instead of an error event.
                UpdateAborted?.Invoke(this, new EventArgs());
                return "";
            }
            catch (Exception)
            {
                if (UpdateProgress != null)
                {
                    UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                }
                return "";
            }
        }

        /// <summary>
        /// Starts UpdateMCU.exe from the application's base folder with the PC6WindowMode argument
        /// and the quoted package path, then shuts the WPF application down. The process is started
        /// first, so the updater is already running while this application closes.
        /// </summary>
        public void DoStartUpdatePC6AndExit(string updatefile)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo("UpdateMCU.exe");
            p.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            p.StartInfo.Arguments = "PC6WindowMode \"" + updatefile + "\"";
            p.Start();
            System.Windows.Application.Current.Shutdown();
        }
        #endregion

        /// <summary>
        /// Handles a user abort: sets Abort for the running loops, deletes the extracted archives
        /// under LockUpdateFiles, and raises UpdateAborted. Taking the lock makes it wait for any
        /// extraction in progress. IsRunning is not cleared here; the running work clears it when
        /// it next checks the flag.
        /// </summary>
        public void AbortUpdate()
        {
            Abort = true;
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Update aborted by user!");
            lock (LockUpdateFiles)
            {
                // Delete failures are ignored, so UpdateAborted is still raised.
                try
                {
                    if (File.Exists(@"C:\quasano\App.zip"))
                    {
                        File.Delete(@"C:\quasano\App.zip");
                    }
                    if (File.Exists(@"C:\quasano\Remote.zip"))
                    {
                        File.Delete(@"C:\quasano\Remote.zip");
                    }
                    if (File.Exists(@"C:\quasano\UpdateMCU.zip"))
                    {
                        File.Delete(@"C:\quasano\UpdateMCU.zip");
                    }
                    if (File.Exists(@"C:\quasano\App.zip"))
                    {
                        File.Delete(@"C:\quasano\App.zip");
                    }

                }
                catch (Exception)
                {
                }
            }
            if (UpdateAborted != null)
            {
                UpdateAborted(this, new EventArgs());
            }
        }
    }
}
