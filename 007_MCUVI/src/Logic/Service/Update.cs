/*
 * Validates encrypted firmware update packages and runs the updates they carry: MSR controller
 * firmware, HBS flash pages, a remote terminal on para-control setups, and the FI parameter words.
 * CheckForUpdate finds a package (a given path, the saved copy, or a stick), decrypts it, reads
 * its versions and checks the hardware. The StartUpdate methods then decrypt it again on a
 * background task, extract the helper archives, load the binaries into buffers and write them out.
 * A shared IsRunning flag, guarded by lock(this), lets only one update or FI read run at a time,
 * and a shared Abort flag is polled between writes. Results reach the caller only through
 * UpdateProgress events, whose error flag marks failure.
 */
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.Bicycle;
using MCU_VI.Logic.Control.MSR.MCU5;
using MCU_VI.Logic.Control.MSR.Remote;
using MCU_VI.Logic.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using ZM3350_UpdateInterface;
using ZM75_UpdateInterface;
using XDOP.Core.Exception;
using System.IO.Compression;
using System.Text;
using System.Security.Cryptography;
using MCU_VI.Logic.Control.MSR;
using MCU_VI.Logic.Control.MSR.MCU6;
using MCU_VI.Logic.DataProcessing.Data.Workout;
using MCU_VI.GUI.Common;

namespace MCU_VI.Logic.Service
{
    /// <summary>
    /// Singleton reached through Instance; the private constructor means all callers share one set
    /// of IsRunning, Abort and buffer fields.
    /// </summary>
    public class Update
    {
        #region Events
        /// <summary>
        /// Raised from background tasks, not the caller's thread. Each event carries a percentage,
        /// a message, the update mode, a retry count and an error flag. Failures are reported as
        /// 100 percent (or 99 from the remote terminal) with the flag set, so handlers must check
        /// the flag rather than the percentage.
        /// </summary>
        internal event EventHandler<UpdateProgressEventArgs> UpdateProgress = null;

        #endregion

        #region Public methods

        /// <summary>
        /// Reads IsRunning without taking the lock, so the value can change right after it is read;
        /// the start methods do their own locked check.
        /// </summary>
        public bool IsUpdateRunning { get { return IsRunning; } }

        #endregion

        #region Members

        /// <summary>
        /// Held by StartUpdateMSR while it extracts the package and by AbortUpdate while it deletes
        /// the extracted archives, so the deletion cannot run in the middle of an extraction.
        /// </summary>
        private static object LockUpdateFiles = new object();

        /// <summary>
        /// Created lazily under lockMe in Instance.
        /// </summary>
        private static Update TheInstance = null;

        /// <summary>
        /// Guards only the creation of the singleton; the update state uses lock(this) instead.
        /// </summary>
        private static object lockMe = new object();

        /// <summary>
        /// Set by AbortUpdate and reset by each start method. The write, HBS page and FI loops poll
        /// it between steps, so an abort takes effect only after the current write finishes.
        /// </summary>
        private bool Abort = false;

        /// <summary>
        /// True from the moment a start method accepts a request until its task ends. Every start
        /// method refuses while it is set, so HBS update, MSR update, FI update and FI read never
        /// overlap.
        /// </summary>
        private bool IsRunning = false;

        /// <summary>
        /// This is the package chosen by CheckForUpdate, null when none was found. StartUpdateHBS
        /// and StartUpdateMSR without an explicit file read it, so CheckForUpdate must succeed first.
        /// </summary>
        string UpdateFilePath = null;

        /// <summary>
        /// Set from Version.txt by DoCheckForUpdate. StartUpdateHBS compares the package against
        /// this value and the HBS value to detect a file that changed since the check, and
        /// StartUpdateMSR overwrites it from the package it decrypts.
        /// </summary>
        internal string FirmwareVersionMSRFile = "";

        /// <summary>
        /// Stays empty unless the machine is a bicycle ergometer, because only then is the second
        /// line of Version.txt stored.
        /// </summary>
        internal string FirmwareVersionHBSFile = "";

        /// <summary>
        /// Within this class it only appears in StartUpdateMSR's log lines.
        /// </summary>
        internal string MainSWVersionFile = "";

        /// <summary>
        /// Whole content of msr.bin, sized from the entry length. Filled by the update tasks and
        /// consumed by DoUpdateMSR in 256-byte blocks.
        /// </summary>
        byte[] MyBufferMSR = null;

        /// <summary>
        /// Whole content of hbs.bin; StartUpdateHBS hands it to WriteFlashPage page by page.
        /// </summary>
        byte[] MyBufferHBS = null;

        /// <summary>
        /// Each package that passes the contents check on the local update path is copied here, so
        /// CheckForUpdate with savedInternalFileForStartup can find it again without a stick.
        /// </summary>
        private static string LatestUpdateFilePath = @"c:\quasano\LatestUpdate.zip";

        /// <summary>
        /// Records the updateParaControl argument of the last StartUpdateMSR call. It is set before
        /// the running check, so it changes even when that call is refused.
        /// </summary>
        public bool LastUpdateWasParaControl = false;
        #endregion

        #region Constructor

        /// <summary>
        /// Subscribes to the remote terminal's progress only when the para-control option is active
        /// at the first access to Instance; later option changes do not add or remove the
        /// subscription.
        /// </summary>
        private Update()
        {
            
            // register for update updates of the para control if the terminal supports this
            if (OptionsManagement.GetInstance.IsParaControl)
            {
                MSRRemote.Instance.UpdateProgressChanged += MyParaControl_UpdateProgressChanged;
            }

        }

        /// <summary>
        /// Turns the remote terminal's progress text into UpdateProgress. The text holds three
        /// semicolon-separated integers in the order mode, progress, retry count; for example
        /// "1;45;0" gives mode 1, 45 percent and retry 0. Fewer than three fields or non-numeric
        /// text make the indexing or parsing throw inside this handler.
        /// </summary>
        private void MyParaControl_UpdateProgressChanged(string update)
        {
            // RemoveEmptyEntries drops empty fields, so "1;;45;0" parses like "1;45;0".
            string[] split = update.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            uint progress = uint.Parse(split[1]);
            UpdateProgressEventArgs.UpdateMode mode = (UpdateProgressEventArgs.UpdateMode)int.Parse(split[0]);
            int retryCount = int.Parse(split[2]);

            // Any progress above 100 is the remote's error signal. It is forwarded as 99 percent
            // with the error flag and the fixed text "Error!".
            if (progress > 100)
            {
                // error
                if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(99, "Error!", mode, retryCount, true));
            }
            else
            {
                if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(progress, "", mode, retryCount, false));
            }
        }

        #endregion

        #region Public properties

        public static Update Instance
        {
            get
            {
                // Every access takes lockMe, so two threads asking at once still get the same
                // instance, and the constructor's subscription happens once.
                lock (lockMe)
                {
                    if (TheInstance == null) TheInstance = new Update();
                    return TheInstance;
                }
            }
        }
        #endregion

        #region Public Event

        /// <summary>
        /// Raised by AbortUpdate after it has deleted the leftover archives.
        /// </summary>
        public event EventHandler UpdateAborted;

        #endregion

        /// <summary>
        /// Check update file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="firmwareVersionMSR"></param>
        /// <param name="firmwareversionHBS"></param>
        /// <param name="mainSWVersion"></param>
        /// <param name="savedInternalFileForStartup"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool CheckForUpdate(string file, out string firmwareVersionMSR, out string firmwareversionHBS, out string mainSWVersion, bool savedInternalFileForStartup, out string error)
        {
            // Clears every version output and field first, so a failed or partial check never
            // leaves values from an earlier package.
            MainSWVersionFile = FirmwareVersionMSRFile = FirmwareVersionHBSFile = firmwareversionHBS = mainSWVersion = firmwareVersionMSR = "";
            byte hardware = 0x00;
            byte revision = 0x00;
            error = "";
            // UpdateFilePath stays null unless a package's contents pass, which makes the start
            // methods refuse to run.
            UpdateFilePath = null;
            MyBufferMSR = null;
            try
            {
                // An explicit file wins over the saved copy; with neither, the search falls
                // through to the stick scan below.
                if (savedInternalFileForStartup || file != null)
                {
                    // the file that should be updated is saved internally
                    if (File.Exists(file != null ? file : LatestUpdateFilePath))
                    {
                        // DoCheckForUpdate decrypts and inspects the package; malformed contents
                        // throw and land in the outer catch, which returns false.
                        bool result = DoCheckForUpdate(file != null ? file : LatestUpdateFilePath, out firmwareVersionMSR, out firmwareversionHBS, out mainSWVersion, out hardware, out revision);
                        if (result)
                        {
                            // The path is recorded as soon as the package contents pass, before
                            // the hardware check.
                            UpdateFilePath = file != null ? file : LatestUpdateFilePath;
                            // The hardware check runs only when a firmware update service exists;
                            // without one the package is accepted on its contents alone.
                            if (MSRInterface.GetInstance.FirmwareUpdateService != null)
                            {
                                // before update assure that hardware and revision can be supported by this software version
                                try
                                {
                                    // Any exception other than the device exception falls into the
                                    // empty catch below, and the package is then accepted.
                                    byte currentHardware = 0x00;
                                    byte currentRevision = 0x00;
                                    try
                                    {
                                        // A device exception here means the controller cannot
                                        // report its hardware; this is turned into a refusal with
                                        // a readable error.
                                        MSRInterface.GetInstance.FirmwareUpdateService.GetHardwareRevision(ref currentHardware, ref currentRevision);
                                    }
                                    catch (XDOPDeviceException ex)
                                    {
                                        error = GuiHelper.GetString("InvalidHardwareOrRevision") + " (" + GuiHelper.GetString("HardwareNotAvailable") + ")";
                                        return false;
                                    }

                                    if (hardware != currentHardware || currentRevision > revision)
                                    {
                                        error = GuiHelper.GetString("InvalidHardwareOrRevision") + "HW: " + currentHardware + " (" + hardware + "), Rev: " + currentRevision + " (" + revision + ")";
                                        return false;
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        // Also reached when the package contents failed, in which case result is
                        // false and no hardware check was made.
                        return result;
                    }

                    // The requested or saved file does not exist.
                    return false;
                }

                // Scans the sticks in turn and stops at the first one holding an existing package,
                // returning its result even if a later stick has a valid one.
                foreach (DirectoryInfo dir in CommonFunctions.GetStickPaths().Values)
                {
                    foreach (var fi in dir.GetFiles())
                    {
                        // Any file name ending in update.upd matches, so "machine_update.upd"
                        // qualifies; the break keeps the first match in listing order.
                        if (fi.Name.EndsWith("update.upd"))
                        {
                            UpdateFilePath = Path.Combine(dir.FullName, fi.Name);
                            break;
                        }
                    }
                    // Without a match, the plain name is tried; File.Exists below then decides.
                    if (UpdateFilePath == null) UpdateFilePath = Path.Combine(dir.FullName, "update.upd");

                    // A missing file resets UpdateFilePath to null, so the next stick starts its
                    // search fresh; the null test above only supplies the default name when
                    // nothing was found.
                    if (File.Exists(UpdateFilePath))
                    {
                        // Same contents and hardware checks as the explicit-file path above,
                        // including the swallowed non-device exceptions.
                        bool result = DoCheckForUpdate(UpdateFilePath, out firmwareVersionMSR, out firmwareversionHBS, out mainSWVersion, out hardware, out revision);
                        if (result && MSRInterface.GetInstance.FirmwareUpdateService != null)
                        {
                            // before update assure that hardware and revision can be supported by this software version
                            try
                            {
                                byte currentHardware = 0x00;
                                byte currentRevision = 0x00;
                                try
                                {
                                    MSRInterface.GetInstance.FirmwareUpdateService.GetHardwareRevision(ref currentHardware, ref currentRevision);
                                }
                                catch (XDOPDeviceException ex)
                                {
                                    error = GuiHelper.GetString("InvalidHardwareOrRevision") + " (" + GuiHelper.GetString("HardwareNotAvailable") + ")";
                                    return false;
                                }

                                if (hardware != currentHardware || currentRevision > revision)
                                {
                                    error = GuiHelper.GetString("InvalidHardwareOrRevision") + " HW: " + currentHardware + " (" + hardware + "), Rev: " + currentRevision + " (" + revision + ")";
                                    return false;
                                }
                            }
                            catch (Exception)
                            { }
                        }
                        return result;
                    }
                    else UpdateFilePath = null;
                }
            }
            catch (Exception)
            {
                // On an exception the path becomes an empty string. File.Exists returns false for
                // an empty string, so the start methods still refuse to run.
                FirmwareVersionMSRFile = MainSWVersionFile = firmwareVersionMSR = FirmwareVersionHBSFile = firmwareversionHBS = UpdateFilePath = "";
                MyBufferMSR = null;
            }
            // Also reached when no stick holds a package.
            return false;
        }

        /// <summary>
        /// Perform update file check
        /// </summary>
        /// <param name="fileLocation"></param>
        /// <param name="firmwareVersionMSR"></param>
        /// <param name="firmwareVersionHBS"></param>
        /// <param name="mainSWVersion"></param>
        /// <returns></returns>
        private bool DoCheckForUpdate(string fileLocation, out string firmwareVersionMSR, out string firmwareVersionHBS, out string mainSWVersion, out byte hardware, out byte revision)
        {
            firmwareVersionMSR = firmwareVersionHBS = mainSWVersion = "";
            hardware = revision = 0x00;

            bool versionAvailable = false;
            bool appExtracted = false;
            bool msrHexExtraced = false;
            bool hbsHexExtracted = false;

            //check file (extract zip and bin)
            MemoryStream dec = null;
            // Security.FileDecrypt yields the plain zip in memory; a false return rejects the
            // package before any zip parsing.
            if (!Security.FileDecrypt(fileLocation, out dec)) return false;
            ZipArchive theZippedUpdateArchive = new ZipArchive(dec, ZipArchiveMode.Read);
            // Only entry names are examined, plus the content of Version.txt; nothing is extracted
            // here.
            foreach (ZipArchiveEntry zae in theZippedUpdateArchive.Entries)
            {
                // Version.txt and App.zip are matched case-sensitively, the .bin entries
                // case-insensitively through ToLower.
                if (zae.FullName.Equals("Version.txt"))
                {
                    StreamReader reader = new StreamReader(zae.Open());
                    // Version.txt line layout: MSR firmware version, HBS firmware version (stored
                    // only on bicycle ergometers, skipped otherwise), main software version, then
                    // one character each for hardware and revision. A missing or empty hardware or
                    // revision line makes the indexing throw, which CheckForUpdate catches as a
                    // failed check.
                    firmwareVersionMSR = FirmwareVersionMSRFile = reader.ReadLine();
                    if (OptionsManagement.IsBicycleErgometer)
                    {
                        firmwareVersionHBS = FirmwareVersionHBSFile = reader.ReadLine();
                    }
                    else
                    {
                        reader.ReadLine();
                    }
                    mainSWVersion = MainSWVersionFile = reader.ReadLine();
                    // The character's UTF-16 code is truncated to a byte, so "A" gives 65; the
                    // hardware check compares these codes.
                    hardware = (byte)reader.ReadLine()[0];
                    revision = (byte)reader.ReadLine()[0];
                    versionAvailable = true;
                }


                if (zae.FullName.Equals("App.zip"))
                {
                    appExtracted = true;
                }

                if (zae.FullName.ToLower().Equals("hbs.bin"))
                {
                    hbsHexExtracted = true;
                }

                if (zae.FullName.ToLower().Equals("msr.bin"))
                {
                    msrHexExtraced = true;
                }
            }

            theZippedUpdateArchive.Dispose();

            // A package needs App.zip, Version.txt and msr.bin; bicycle ergometers also need
            // hbs.bin. Extra entries such as Remote.zip are ignored.
            if (OptionsManagement.IsBicycleErgometer)
            {
                return appExtracted && versionAvailable && msrHexExtraced && hbsHexExtracted;
            }
            else
            {
                return appExtracted && versionAvailable && msrHexExtraced;
            }
        }

        /// <summary>
        /// Start the update for HBS software
        /// </summary>
        /// <returns></returns>
        public bool StartUpdateHBS()
        {
            // Returns true as soon as the background task is queued; the flashing's success or
            // failure is reported only through UpdateProgress.
            try
            {
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start update HBS");

                // The check and the set happen under one lock, so two callers cannot both pass the
                // running test.
                lock (this)
                {
                    // Update is already running, no further start requests necessary
                    if (IsRunning)
                    {
                        return false;
                    }

                    // The update was not aborted now
                    IsRunning = true;
                }


                // installation file really available?
                if (UpdateFilePath == null || !File.Exists(UpdateFilePath))
                {
                    // UpdateFilePath comes from CheckForUpdate, which must have accepted a package
                    // first.
                    lock (this)
                    {
                        // The update was not aborted now
                        IsRunning = false;

                        return false;
                    }
                }

                // Update is not aborted
                Abort = false;

                //after entering updatemode no other i2c connection maybe open
                HBSInterface.Instance.EnterUpdateMode();
                // Both controllers are switched into update mode on the calling thread before the
                // task starts. An exception here lands in the outer catch, which clears IsRunning
                // and returns false.
                MSRInterface.GetInstance.FirmwareUpdateService.EnterFirmwareUpdateMode();

                // start one task to update the machine
                Task.Run(async () =>
                {
                    bool VersionAvailable = false;
                    bool AppExtracted = false;
                    bool msrHexExtraced = false;
                    bool hbsHexExtracted = false;

                    //check file (extract zip and bin)
                    MemoryStream dec = null;
                    // The package is decrypted a second time, so the task works on the file as it
                    // is now.
                    if (!Security.FileDecrypt(UpdateFilePath, out dec))
                    {
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                        lock (this)
                        {
                            IsRunning = false;
                        }
                        return;
                    }
                    ZipArchive theZippedUpdateArchive = new ZipArchive(dec, ZipArchiveMode.Read);
                    foreach (ZipArchiveEntry zae in theZippedUpdateArchive.Entries)
                    {

                        if (zae.FullName.Equals("Version.txt"))
                        {
                            StreamReader reader = new StreamReader(zae.Open());
                            string msrversion = reader.ReadLine();
                            string hbsversion = "";
                            if (OptionsManagement.IsBicycleErgometer)
                            {
                                hbsversion = reader.ReadLine();
                            }

                            // Rejects the package if its MSR or HBS version differs from what
                            // CheckForUpdate recorded, meaning the file changed between check and
                            // start. On non-bicycle machines both HBS values are empty and compare
                            // equal.
                            if (!msrversion.Equals(FirmwareVersionMSRFile) || !hbsversion.Equals(FirmwareVersionHBSFile))
                            {
                                // the applicat firmware does not fit to the update firmware, no update possible
                                if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                                lock (this)
                                {
                                    IsRunning = false;
                                    return;
                                }
                            }
                            VersionAvailable = true;
                        }

                        // App.zip, Remote.zip and UpdateMCU.zip are written into the fixed update
                        // folder, overwriting older copies; App.zip is the only one whose presence
                        // is required.
                        if (zae.FullName.Equals("App.zip"))
                        {
                            // create folder for update
                            if (!Directory.Exists(@"C:\quasano"))
                            {
                                Directory.CreateDirectory(@"C:\quasano");
                            }

                            // extract the update application for HBS
                            zae.ExtractToFile(Path.Combine(@"C:\quasano", zae.FullName), true);
                            AppExtracted = true;
                        }

                        if (zae.FullName.Equals("Remote.zip"))
                        {
                            // create folder for update
                            if (!Directory.Exists(@"C:\quasano"))
                            {
                                Directory.CreateDirectory(@"C:\quasano");
                            }

                            // extract the update application for HBS
                            zae.ExtractToFile(Path.Combine(@"C:\quasano", zae.FullName), true);
                        }

                        if (zae.FullName.Equals("UpdateMCU.zip"))
                        {
                            if (!Directory.Exists(@"C:\quasano"))
                            {
                                Directory.CreateDirectory(@"C:\quasano");
                            }

                            // extract the update dependency application
                            zae.ExtractToFile(Path.Combine(@"C:\quasano", zae.FullName), true);

                            Directory.CreateDirectory(@"C:\quasano\update");
                            // UpdateMCU.zip is reopened from disk and each entry unpacked into the
                            // update subfolder through GetEntryTargetPath, which throws for names
                            // that would leave that folder.
                            foreach (ZipArchiveEntry zae2 in ZipFile.OpenRead(Path.Combine(@"C:\quasano", zae.FullName)).Entries)
                            {
                                zae2.ExtractToFile(GetEntryTargetPath(@"C:\quasano\update", zae2.FullName), true);
                            }

                        }

                        if (zae.FullName.ToLower().Equals("hbs.bin"))
                        {
                            // Copies the entry into a buffer sized from its uncompressed length,
                            // in chunks of up to 8000 bytes. Read may return fewer bytes than
                            // asked, so startIndex tracks the real count, and the loop ends when
                            // Read returns 0.
                            Stream entryStream = zae.Open();
                            int toRead = 1;
                            byte[] bufferBin = new byte[8000];
                            MyBufferHBS = new byte[zae.Length];
                            int startIndex = 0;
                            while (toRead > 0)
                            {
                                toRead = entryStream.Read(bufferBin, 0, 8000);

                                if (toRead > 0)
                                {
                                    Array.Copy(bufferBin, 0, MyBufferHBS, startIndex, toRead);
                                    startIndex += toRead;
                                }
                            }
                            hbsHexExtracted = true;
                        }

                        if (zae.FullName.ToLower().Equals("msr.bin"))
                        {
                            // Same chunked copy as for hbs.bin, filling MyBufferMSR for
                            // DoUpdateMSR.
                            Stream entryStream = zae.Open();
                            int toRead = 1;
                            byte[] bufferBin = new byte[8000];
                            MyBufferMSR = new byte[zae.Length];
                            int startIndex = 0;
                            while (toRead > 0)
                            {
                                toRead = entryStream.Read(bufferBin, 0, 8000);

                                if (toRead > 0)
                                {
                                    Array.Copy(bufferBin, 0, MyBufferMSR, startIndex, toRead);
                                    startIndex += toRead;
                                }
                            }
                            msrHexExtraced = true;
                        }
                    }

                    // validat result
                    if (!(AppExtracted && hbsHexExtracted && VersionAvailable && msrHexExtraced))
                    {
                        // On an incomplete package the extracted App.zip is deleted; errors while
                        // deleting are ignored, and the error event is still sent.
                        try
                        {
                            string saveFile = "c:\\quasano\\App.zip";
                            if (File.Exists(saveFile))
                            {
                                // remove file
                                File.Delete(saveFile);
                            }
                        }
                        catch (Exception)
                        {

                        }

                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                        lock (this)
                        {
                            IsRunning = false;
                            return;
                        }
                    }

                    theZippedUpdateArchive.Dispose();
                    // Only a package that passed the contents check reaches this point, so the
                    // saved copy at LatestUpdateFilePath is one that passed it.
                    File.Copy(UpdateFilePath, LatestUpdateFilePath, true);

                    // An MSR version starting with "99." ends the update here with a success event
                    // and without flashing either controller. The helper archives have already
                    // been extracted and the package saved by then.
                    if (FirmwareVersionMSRFile.StartsWith("99."))
                    {
                        //the update file does not contain a valid msr software version: do not perform an update
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW));
                        lock (this)
                        {
                            IsRunning = false;
                        }
                        return;
                    }

                    // update msr first
                    if (MSRInterface.GetInstance.IsOnline)
                    {
                        // On bicycle ergometers DoUpdateMSR scales its progress to 0 to 50
                        // percent, leaving 50 to 100 for the HBS pages below.
                        await DoUpdateMSR(false);

                        // DoUpdateMSR clears IsRunning after an error or abort it has reported.
                        lock (this)
                        {
                            if (!IsRunning) return;
                        }
                    }

                    // If HBS is offline its pages are skipped, and the update still ends with a
                    // success event.
                    if (HBSInterface.Instance.IsOnline)
                    {

                        // Pages 33 to 63 (31 pages) are written, each from source page (page minus
                        // 32) of the buffer, so buffer pages 1 to 31 go to flash pages 33 to 63.
                        uint page = 33;
                        while (page < 64)
                        {
                            // Check for abort
                            if (Abort)
                            {
                                // An abort between pages reports "Aborted!" with the error flag;
                                // pages already written stay written and HBS is not reset.
                                if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Aborted!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                                lock (this)
                                {
                                    IsRunning = false;
                                }
                                return;
                            }

                            try
                            {
                                uint pageSource = page - 32;
                                uint pageDest = page;

                                // Waits 100 ms before each page.
                                await Task.Delay(100);
                                HBSInterface.Instance.WriteFlashPage(MyBufferHBS, pageSource, pageDest);

                                // 1.6129… is 50/31, spreading the 31 pages over 50 to 100 percent.
                                // Page 33 reports 50, page 48 reports 50 + 15 × 1.613 = 74.2,
                                // shown as 74, and page 63 reports 98; the final 100 comes after
                                // the loop.
                                if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs((uint)(50.0 + (page - 33) * 1.6129032258064515), "", UpdateProgressEventArgs.UpdateMode.SW));

                            }
                            catch (Exception)
                            {
                                // One failed page stops the update; pages already written stay
                                // written and HBS is not reset.
                                if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                                lock (this)
                                {
                                    IsRunning = false;
                                    return;
                                }
                            }
                            page++;
                        }

                        // The reset follows only after all 31 pages were written.
                        HBSInterface.Instance.Reset();
                    }
                    if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW));
                    lock (this)
                    {
                        IsRunning = false;
                    }
                }
                );
            }

            catch (Exception)
            {
                // Any exception before the task was queued, for example while entering update
                // mode, clears IsRunning so later starts remain possible.
                lock (this)
                {
                    IsRunning = false;
                }
                return false;
            }

            lock (this)
            {
            }

            // true only means the task was queued.
            return true;
        }

        /// <summary>
        /// Start the update for MSR 5 software
        /// </summary>
        /// <returns></returns>
        public bool StartUpdateMSR(string fileToUpdate, bool updateParaControl)
        {
            // Starts the controller update in a background task and returns true as soon as the
            // task is started. A non-null fileToUpdate replaces UpdateFilePath for the existence
            // check, the decryption, the remote transfer and the saved copy. On a para-control
            // terminal with updateParaControl false the package
            // goes to the remote terminal; otherwise a local or mini controller is flashed.
            try
            {
                // Stored before the running check and before anything else can fail.
                LastUpdateWasParaControl = updateParaControl;
                Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start update to (" + MainSWVersionFile + ", MSR: " + FirmwareVersionMSRFile + "), para control only " + updateParaControl);

                lock (this)
                {
                    // Update is already running, no further start requests nessessary
                    if (IsRunning)
                    {
                        // A second request while any update or FI read runs is refused, not
                        // queued.
                        Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start already running. nothing done!");
                        return false;
                    }

                    // The update was not aborted now
                    IsRunning = true;
                }

                Logger.Instance.Log(Logger.LogLevel.LifeTime, "Start update to (" + MainSWVersionFile + ", MSR: " + FirmwareVersionMSRFile + "), para control only: " + updateParaControl);

                // installation file really available?
                string realFile = fileToUpdate != null ? fileToUpdate : UpdateFilePath;
                // realFile is captured by the task, so a later CheckForUpdate that changes
                // UpdateFilePath does not redirect this run.
                if (realFile == null || !File.Exists(realFile))
                {
                    lock (this)
                    {
                        // The update was not aborted now
                        IsRunning = false;

                        return false;
                    }
                }

                // Update is not aborted
                Abort = false;

                //after entering updatemode no other i2c connection maybe open
                if (!OptionsManagement.GetInstance.IsParaControl && MSRInterface.GetInstance.IsOnline && !updateParaControl && OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_IsParaControl_992)!=3)
                {
                    // The main controller enters update mode only when all of these hold: the
                    // terminal is not para-control, the option value is not 3, the controller is
                    // online, and updateParaControl is false.
                    MSRInterface.GetInstance.FirmwareUpdateService.EnterFirmwareUpdateMode();
                }

                if ((OptionsManagement.GetInstance.IsParaControl || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_IsParaControl_992)==3) && MSRMini.GetInstance.IsOnline && updateParaControl)
                {
                    // The mini controller enters update mode only when the para-control option or
                    // option value 3 is set, the mini is online and updateParaControl asks for it.
                    // In the remaining cases no controller is switched here.
                    MSRMini.GetInstance.FirmwareUpdateService.EnterFirmwareUpdateMode();
                }

                // start one task to update the machine
                Task.Run(async () =>
                {
                    // Holding LockUpdateFiles during extraction makes AbortUpdate wait before
                    // deleting the archives; the lock is released before any controller is
                    // written.
                    lock (LockUpdateFiles)
                    {
                        bool VersionAvailable = false;
                        bool AppExtracted = false;
                        bool msrHexExtraced = false;

                        //check file (extract zip and bin)
                        MemoryStream dec = null;
                        // Decryption failure ends the task with an error event before any file is
                        // touched.
                        if (!Security.FileDecrypt(realFile, out dec))
                        {
                            if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                            lock (this)
                            {
                                IsRunning = false;
                                return;
                            }
                        }
                        ZipArchive theZippedUpdateArchive = new ZipArchive(dec, ZipArchiveMode.Read);
                        foreach (ZipArchiveEntry zae in theZippedUpdateArchive.Entries)
                        {

                            if (zae.FullName.Equals("Version.txt"))
                            {
                                StreamReader reader = new StreamReader(zae.Open());
                                // Only the first line of Version.txt is read, replacing the MSR
                                // version from CheckForUpdate; the later "99." test uses this
                                // value.
                                FirmwareVersionMSRFile = reader.ReadLine();
                                VersionAvailable = true;
                            }

                            if (zae.FullName.Equals("App.zip"))
                            {
                                // create folder for update
                                if (!Directory.Exists(@"C:\quasano"))
                                {
                                    Directory.CreateDirectory(@"C:\quasano");
                                }

                                // extract the update application, but no not overwrite running app if it is para-control only
                                if (!(OptionsManagement.GetInstance.IsParaControl) || updateParaControl)
                                {
                                    // On a para-control terminal sending the update only to the
                                    // remote side, App.zip is not extracted but still counts as
                                    // present.
                                    zae.ExtractToFile(Path.Combine(@"C:\quasano", zae.FullName), true);
                                }
                                AppExtracted = true;
                            }

                            if (zae.FullName.Equals("UpdateMCU.zip"))
                            {
                                if (!Directory.Exists(@"C:\quasano"))
                                {
                                    Directory.CreateDirectory(@"C:\quasano");
                                }

                                // Same rule for UpdateMCU.zip: on a para-control terminal it is
                                // unpacked only when updateParaControl is set.
                                if (!OptionsManagement.GetInstance.IsParaControl || updateParaControl)
                                {
                                    // extract the update application
                                    zae.ExtractToFile(Path.Combine(@"C:\quasano", zae.FullName), true);

                                    Directory.CreateDirectory(@"C:\quasano\update");
                                    // Entries unpack into the update subfolder through
                                    // GetEntryTargetPath, and the archive is disposed afterwards.
                                    ZipArchive ar = ZipFile.OpenRead(Path.Combine(@"C:\quasano", zae.FullName));
                                    foreach (ZipArchiveEntry zae2 in ar.Entries)
                                    {
                                        zae2.ExtractToFile(GetEntryTargetPath(@"C:\quasano\update", zae2.FullName), true);
                                    }

                                    ar.Dispose();
                                }
                            }

                            if (zae.FullName.ToLower().Equals("msr.bin"))
                            {
                                Stream entryStream = zae.Open();
                                int toRead = 1;
                                byte[] bufferBin = new byte[8000];
                                // Same chunked copy as in StartUpdateHBS, filling MyBufferMSR.
                                MyBufferMSR = new byte[zae.Length];
                                int startIndex = 0;
                                while (toRead > 0)
                                {
                                    toRead = entryStream.Read(bufferBin, 0, 8000);

                                    if (toRead > 0)
                                    {
                                        Array.Copy(bufferBin, 0, MyBufferMSR, startIndex, toRead);
                                        startIndex += toRead;
                                    }
                                }
                                msrHexExtraced = true;
                            }

                        }

                        // validat result
                        if (!(AppExtracted && VersionAvailable && msrHexExtraced))
                        {
                            // On an incomplete package the extracted App.zip is deleted; deletion
                            // errors are ignored, and the failure is logged and reported.
                            try
                            {
                                string saveFile = "c:\\quasano\\App.zip";
                                if (File.Exists(saveFile))
                                {
                                    // remove file
                                    File.Delete(saveFile);
                                }
                            }
                            catch (Exception)
                            {

                            }
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Update error not all files found.");

                            if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                            lock (this)
                            {
                                IsRunning = false;
                                return;
                            }
                        }

                        theZippedUpdateArchive.Dispose();
                    }

                    // Para-control terminal with updateParaControl false: the package file as
                    // stored on disk, not its decrypted contents, is streamed to the remote
                    // terminal, and no local copy is saved.
                    if (OptionsManagement.GetInstance.IsParaControl && !updateParaControl)
                    {
                        // update remote terminal
                        byte[] file = File.ReadAllBytes(realFile);
                        // Sends 100 KiB chunks tagged 0 for the first, 1 for middle ones and 2 for
                        // the last. For a 250000-byte file, the chunk at 0 is tagged 0, the chunk
                        // at 102400 is tagged 1, and at 204800 the remaining 45200 bytes go tagged
                        // 2. A file of 102400 bytes or less goes as one chunk tagged 2.
                        uint offset = 0;
                        byte[] bytesToTransfer = new byte[1024 * 100];
                        // The loop also stops if the remote terminal goes offline; the check after
                        // the loop then reports "not online".
                        while (offset < file.Length && MSRRemote.Instance.IsOnline)
                        {
                            // Check for abort
                            if (Abort)
                            {
                                // Ends the task on abort without sending a progress event.
                                IsRunning = false;
                                return;
                            }

                            // The >= test also sends a tail of exactly 100 KiB as the last chunk.
                            if (offset + (1024 * 100) >= file.Length)
                            {
                                // last part
                                bytesToTransfer = new byte[file.Length - offset];
                                Array.Copy(file, offset, bytesToTransfer, 0, file.Length - offset);
                                MSRRemote.Instance.Update_TransferUpdateFile(bytesToTransfer, 2, 0);
                                offset = (uint)file.Length;
                            }
                            else
                            {
                                Array.Copy(file, offset, bytesToTransfer, 0, 1024 * 100);
                                MSRRemote.Instance.Update_TransferUpdateFile(bytesToTransfer, offset == 0 ? (byte)0 : (byte)1, 0);
                                offset += 1024 * 100;
                            }

                            if (UpdateProgress != null)
                            {
                                // The transfer covers 0 to 90 percent; after the first chunk of a
                                // 250000-byte file this reports 102400 / 250000 × 90 = 36.9, shown
                                // as 36.
                                double percent = ((double)offset / (double)file.Length) * 90;
                                UpdateProgress(this, new UpdateProgressEventArgs((uint)percent, "", UpdateProgressEventArgs.UpdateMode.SW));
                            }
                        }

                        // updateParaControl is always false in this branch, so only the online
                        // state decides.
                        if (!MSRRemote.Instance.IsOnline && !updateParaControl)
                        {
                            if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "not online", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                        }
                    }
                    else
                    {
                        //copy the latest update
                        File.Copy(realFile, LatestUpdateFilePath, true);
                    }

                    // On the remote path this test runs after the transfer, so the package has
                    // already been sent when a "99." version stops the rest.
                    if (FirmwareVersionMSRFile.StartsWith("99."))
                    {
                        //the update file does not contain a valid msr software version: do not perform an update
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW));
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Update not done due debug file");
                        IsRunning = false;
                        return;
                    }



                    // MCU5 controllers and para-control updates flash through DoUpdateMSR(false),
                    // and this branch is gated on the controller DoUpdateMSR writes to. Every other case goes
                    // through DoUpdateMSR(true), which on a para-control terminal only starts the
                    // remote update.
                    if (MSRInterface.GetInstance is MSRMCU5 || ((OptionsManagement.GetInstance.IsParaControl || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_IsParaControl_992) == 3) && updateParaControl))
                    {
                        // The online check follows the same target choice as DoUpdateMSR: the mini
                        // controller when the para-control option or value 3 is set, otherwise the
                        // main controller. An offline target is skipped with a success event, not
                        // an error.
                        if ((OptionsManagement.GetInstance.IsParaControl || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_IsParaControl_992) == 3) ? MSRMini.GetInstance.IsOnline : MSRInterface.GetInstance.IsOnline)
                        {
                            await DoUpdateMSR(false);
                        }
                        else
                        {
                            Logger.Instance.Log(Logger.LogLevel.LifeTime, "Skipped MSR-Mini update. is not online.");
                            if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.SW));
                        }
                    }
                    else if (MSRInterface.GetInstance.IsOnline)
                    {
                        // DoUpdateMSR(true) starts the remote update on a para-control terminal
                        // and flashes the main controller elsewhere.
                        await DoUpdateMSR(true);
                    }
                    else
                    {
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Skipped MSR update. is not online.");
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "not online", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                    }

                    // The task ends with IsRunning cleared, whatever DoUpdateMSR reported.
                    lock (this)
                    {
                        IsRunning = false;
                    }
                }
                );
            }

            catch (Exception)
            {
                lock (this)
                {
                    // Reached when an exception occurs before the task is queued; IsRunning is
                    // cleared so a new start is possible.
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

        /// <summary>
        /// Start the update for FI software
        /// </summary>
        /// <returns></returns>
        public bool StartUpdateFi()
        {
            // Needs no package file: it writes the words already held in
            // ATV_FU_Update.Instance.MyWords.
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start update FI");

            lock (this)
            {
                // Update is already running, no further start requests nessessary
                if (IsRunning)
                {
                    return false;
                }

                // The update was not aborted now
                IsRunning = true;

            }

            Logger.Instance.Log(Logger.LogLevel.LifeTime, "Start update FI");

            // Update is not aborted
            Abort = false;

            // The FI words are reached through the MSR controller in pass-through mode; if that
            // cannot be enabled, the request is refused and IsRunning cleared.
            if (!MSRInterface.GetInstance.SetFiPassThrough(true))
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start update FI failed. Not able to set pass through");
                lock (this)
                {
                    IsRunning = false;
                }
                return false;
            }

            // start one task to update the FI
            Task.Run(async () =>
            {
                // DoFIUpdateLoop contains no await, so it runs to completion inside this task
                // before the task returns.
                DoFIUpdateLoop(0);
                return;
            });

            return true;
        }

        /// <summary>
        /// Perform a fi update
        /// </summary>
        /// <returns></returns>
        private async void DoFIUpdateLoop(int updateTryCount)
        {
            //try write
            double numberOfWordsInUpdate = ATV_FU_Update.Instance.NoOfUpdateWords * 2 + 1;// +1 because we need to save at address 8504

            // Writes and verification share one counter against a denominator of twice the word
            // count plus one. With 10 words it is 21, so the writes end at 10 × 100 / 21 = 47
            // percent and verification at 20 × 100 / 21 = 95.
            int done = 0;
            int retry = 0;

            // Only addresses in WordsToRead that also have a value in MyWords are written, in
            // WordsToRead order; StartReadFi fills MyWords from the device.
            foreach (UInt16 adress in ATV_FU_Update.Instance.WordsToRead)
            {
                if (ATV_FU_Update.Instance.MyWords.ContainsKey(adress))
                {
                    // Check for abort
                    if (Abort)
                    {
                        AbortFiUpdate("Abort!");
                        return;
                    }
                    
                    try
                    {
                        // always write all words
                        retry = 0;
                        // One write plus up to three retries, four attempts per word; a word that
                        // still fails aborts the whole update.
                        bool success = ATV_FU_Update.Instance.WriteParam(adress, ATV_FU_Update.Instance.MyWords[adress]);
                        while (!success && retry < 3)
                        {
                            success = ATV_FU_Update.Instance.WriteParam(adress, ATV_FU_Update.Instance.MyWords[adress]);
                            retry++;
                        }

                        if (!success)
                        {
                            // no success
                            AbortFiUpdate("Error!");
                            return;
                        }

                        done++;
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs((uint)((done * 100) / numberOfWordsInUpdate), "", UpdateProgressEventArgs.UpdateMode.FI_Write, updateTryCount, false));
                    }
                    catch (Exception ex)
                    {
                        // Logged both at short-term and lifetime level with the progress counters,
                        // then aborted.
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Update error fi, done:  " + done + ", count: " + numberOfWordsInUpdate + ", retrycount: " + updateTryCount + ", message: " + ex.Message);
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Update fi failed, done:  " + done + ", count: " + numberOfWordsInUpdate + ", retrycount: " + updateTryCount + ", message: " + ex.Message);
                        AbortFiUpdate("Error!");
                        return;
                    }
                }
            }

            // now write 8504 (trigger saving to non-volatile storage)
            UInt16 read8504 = 0;
            retry = 0;
            // Register 8504 is read, bit 0x2 is set, and the value is written back, each with the
            // same four-attempt rule; any failure aborts with "Error!".
            bool readsuccess = ATV_FU_Update.Instance.ReadParam(8504, out read8504);
            while (!readsuccess && retry < 3)
            {
                readsuccess = ATV_FU_Update.Instance.ReadParam(8504, out read8504);
                retry++;
            }
            if (!readsuccess)
            {
                //failed
                AbortFiUpdate("Error!");
                return;
            }

            // The OR keeps the other bits; for example a read value 0x0010 is written back as
            // 0x0012.
            read8504 = (UInt16)(read8504 | 0x2);
            retry = 0;
            bool success2 = ATV_FU_Update.Instance.WriteParam(8504, read8504);
            while (!success2 && retry < 3)
            {
                success2 = ATV_FU_Update.Instance.WriteParam(8504, read8504);
                retry++;
            }
            if (!success2)
            {
                //failed
                AbortFiUpdate("Error!");
                return;
            }

            // now verify
            List<UInt16> missVerified = new List<ushort>();
            // Verification reads every written word back with the same retries; a read failure
            // aborts, and a mismatch is recorded.
            foreach (UInt16 adress in ATV_FU_Update.Instance.WordsToRead)
            {
                if (ATV_FU_Update.Instance.MyWords.ContainsKey(adress))
                {
                    // Check for abort
                    if (Abort)
                    {
                        AbortFiUpdate("Abort!");
                        return;
                    }
                    
                    try
                    {
                        UInt16 value = 0;
                        retry = 0;
                        bool s = ATV_FU_Update.Instance.ReadParam(adress, out value);
                        while (!s && retry < 3)
                        {
                            s = ATV_FU_Update.Instance.ReadParam(adress, out value);
                            retry++;
                        }
                        if (!s)
                        {
                            AbortFiUpdate("Error!");
                            return;
                        }
                        else
                        {
                            // compare data
                            if (value != ATV_FU_Update.Instance.MyWords[adress])
                            {
                                // word not written correctly
                                missVerified.Add(adress);

                                // repeat the whole update as long as retries are left
                                if (updateTryCount < 9)
                                {
                                    // Before the tenth pass the first mismatch ends verification
                                    // at once so the next pass starts; on the tenth pass every
                                    // mismatch is collected for the report.
                                    break;
                                }
                            }
                        }

                        done++;
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs((uint)((done * 100) / numberOfWordsInUpdate), "", UpdateProgressEventArgs.UpdateMode.FI_Verify, updateTryCount, false));

                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Update error fi: " + ex.Message);
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "Update fi failed!");
                        AbortFiUpdate("Error!");
                        return;
                    }
                }
            }

            // Passes are numbered 0 to 9, so the words are written at most ten times. The
            // recursive call contains no await and has finished, including pass-through reset and
            // events, before this return.
            if (missVerified.Count > 0 && updateTryCount < 9)
            {
                // retry the update
                DoFIUpdateLoop(updateTryCount + 1);
                return;
            }

            if (UpdateProgress != null)
            {
                if (missVerified.Count > 0)
                {
                    // The message lists the failing addresses joined by ", " with the trailing
                    // separator cut off; addresses 100 and 200 give the text followed by "100,
                    // 200".
                    string errormsg = GuiHelper.GetString("FIUpdateError");
                    foreach (var miss in missVerified)
                    {
                        errormsg += miss.ToString() + ", ";
                    }
                    errormsg = errormsg.Remove(errormsg.Length - 2);
                    // Sent with the error flag, then a service note with the same text is added.
                    UpdateProgress(this, new UpdateProgressEventArgs(100, errormsg, UpdateProgressEventArgs.UpdateMode.FI_Verify, updateTryCount, true));
                    //add service note
                    ErrorManagement.GetInstance.AddServiceNote(ErrorManagement.RunningMachineError.S180_FI_Update_Error, errormsg);
                }
                // A non-error 100 percent event follows in every case, also right after the error
                // event above.
                UpdateProgress(this, new UpdateProgressEventArgs(100, "", UpdateProgressEventArgs.UpdateMode.FI_Verify, updateTryCount, false));

            }

            lock (this)
            {
                IsRunning = false;
            }

            // Failure to leave pass-through is only logged; the update already counts as finished.
            if(!MSRInterface.GetInstance.SetFiPassThrough(false))
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "update FI failed. Not able to reset pass through");
            }
        }

        /// <summary>
        /// Abort update with error
        /// </summary>
        private void AbortFiUpdate(string errorMessage)
        {
            // Pass-through is turned off first with any exception swallowed, so IsRunning is
            // cleared and the event sent even when the controller does not respond.
            try
            {
                if (!MSRInterface.GetInstance.SetFiPassThrough(false))
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "update FI failed. Not able to reset pass through");
                }
            }
            catch (Exception)
            {
            }
            lock (this)
            {
                IsRunning = false;
            }

            // Always reports in FI_Write mode with retry count 0, also when called from the verify
            // phase.
            if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, errorMessage, UpdateProgressEventArgs.UpdateMode.FI_Write, 0, true));
        }

        /// <summary>
        /// Start reading FI params
        /// </summary>
        /// <returns></returns>
        public bool StartReadFi()
        {
            // Fills MyWords with the device's current values, which StartUpdateFi later writes
            // back.
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Start reading FI");

            lock (this)
            {
                // Update is already running, no further start requests nessessary
                if (IsRunning)
                {
                    return false;
                }

                // The update was not aborted now
                IsRunning = true;

            }

            Logger.Instance.Log(Logger.LogLevel.LifeTime, "Start reading FI");

            // Update is not aborted
            Abort = false;

            // Same pass-through requirement as StartUpdateFi.
            if (!MSRInterface.GetInstance.SetFiPassThrough(true))
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start reading FI failed. Not able to set pass through");
                lock (this)
                {
                    IsRunning = false;
                }
                return false;
            }

            // start one task to update the FI
            Task.Run(async () =>
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Start working on FI read");
                // A double, so the percentage below is computed in floating point and then
                // truncated.
                double numberOfParams = ATV_FU_Update.Instance.WordsToRead.Count;
                int done = 0;
                // MyWords is emptied before reading, so after an abort or error it holds only the
                // words read so far, and a later StartUpdateFi writes only those.
                ATV_FU_Update.Instance.MyWords.Clear();
                foreach (UInt16 adress in ATV_FU_Update.Instance.WordsToRead)
                {
                    // Check for abort
                    if (Abort)
                    {
                        // operation aborted
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Aborted!", UpdateProgressEventArgs.UpdateMode.FI_Read, 0, true));

                        lock (this)
                        {
                            IsRunning = false;
                        }
                        // Leaving the loop on abort still runs the pass-through reset below.
                        break;
                    }

                    try
                    {
                        UInt16 read = 0;
                        bool success = ATV_FU_Update.Instance.ReadParam(adress, out read);
                        byte collectErrors = 0;
                        // collectErrors runs from 0 to 4, giving one read plus up to four retries,
                        // five attempts per address, each retry logged.
                        while (!success && collectErrors <= 3)
                        {
                            collectErrors++;
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "retry read fi param: " + adress);
                            success = ATV_FU_Update.Instance.ReadParam(adress, out read);
                        }

                        if (!success)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Not able to read fi param: " + adress);

                            // After reporting, the break leaves the loop, and the code after it
                            // clears IsRunning again and turns pass-through off.
                            if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.FI_Read, 0, true));
                            lock (this)
                            {
                                IsRunning = false;
                                break;
                            }
                        }

                        ATV_FU_Update.Instance.MyWords.Add(adress, read);
                        done++;
                        // For example 3 of 8 addresses give 3 × 100 / 8 = 37.5, shown as 37.
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs((uint)((done * 100) / numberOfParams), "", UpdateProgressEventArgs.UpdateMode.FI_Read));

                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "read error fi: " + ex.Message);
                        Logger.Instance.Log(Logger.LogLevel.LifeTime, "read fi failed!");

                        // This path returns directly, so it turns pass-through off itself.
                        if (!MSRInterface.GetInstance.SetFiPassThrough(false))
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTerm, "read FI failed. Not able to set pass through");
                        }

                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.FI_Read, 0, true));
                        lock (this)
                        {
                            IsRunning = false;
                            return;
                        }
                    }
                }

                // Reached after completion, abort or read failure.
                IsRunning = false;

                if (!MSRInterface.GetInstance.SetFiPassThrough(false))
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "read FI failed. Not able to reset pass through");
                }
            });

            return true;
        }

        /// <summary>
        /// Performs the msr update
        /// </summary>
        /// <returns></returns>
        private async Task DoUpdateMSR(bool updateRemoteTerminal)
        {
            // On a para-control terminal with updateRemoteTerminal set, only the remote update is
            // started, and nothing is written from MyBufferMSR. Its progress arrives through
            // MyParaControl_UpdateProgressChanged. A failure to start is reported here, but
            // IsRunning is left to the caller.
            if (OptionsManagement.GetInstance.IsParaControl && updateRemoteTerminal)
            {
                try
                {
                    MSRRemote.Instance.Update_Start();
                }
                catch (Exception)
                {
                    if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                }
            }
            else
            {
                uint done = 0;
                uint i = 0;
                // Counts 256-byte blocks, rounded up. 1000 bytes give 3 from the division plus 1
                // for the 232-byte rest: four writes at addresses 0, 256, 512 and 768. MyBufferMSR
                // must have been filled by an update task, because CheckForUpdate clears it.
                uint numberOfWrites = (UInt32)(MyBufferMSR.Length / 256.0);
                if (MyBufferMSR.Length % 256 != 0)
                {
                    // is there a reminder?
                    numberOfWrites++;
                }
                // The mini controller is flashed when the para-control option or value 3 is set
                // and the remote terminal is not the target; otherwise the main controller is.
                IMSRInterface interfaceToUpdate = (OptionsManagement.GetInstance.IsParaControl || OptionsManagement.GetInstance.GetOptionSelectionValue(OptionsManagement.AvailableOptions.Basic_IsParaControl_992)==3) && !updateRemoteTerminal
                                                           ? (IMSRInterface)MSRMini.GetInstance
                                                           : (IMSRInterface)MSRInterface.GetInstance;
                while (done < MyBufferMSR.Length)
                {
                    // Check for abort
                    if (Abort)
                    {
                        // Blocks already written stay written when an abort is seen.
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Aborted!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                        lock (this)
                        {
                            IsRunning = false;
                        }
                        return;
                    }
                    try
                    {
                        Byte[] toWrite;
                        // The last block is shortened to the remaining bytes rather than padded.
                        if ((MyBufferMSR.Length - done) < 256)
                        {
                            toWrite = new Byte[MyBufferMSR.Length - done];
                        }
                        else
                        {
                            toWrite = new Byte[256];
                        }
                        Array.Copy(MyBufferMSR, done, toWrite, 0, toWrite.Length);
                        done += (uint)toWrite.Length;
                        // The address is the block index times 256, so blocks go out in order with
                        // no gaps.
                        interfaceToUpdate.FirmwareUpdateService.WriteFirmwareBytes(i * 256, toWrite);
                        i++;
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Update error msr: " + ex.Message);

                        //error writing part of the software
                        if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs(100, "Error!", UpdateProgressEventArgs.UpdateMode.SW, 0, true));
                        // An error stops the loop; blocks already written remain, and no further
                        // progress event follows.
                        lock (this)
                        {
                            IsRunning = false;
                            break;
                        }
                    }

                    //give micro controller some time to handle remaining tasks
                    await Task.Delay(50);

                    // With 4 writes, progress after the second is 2 / 4 × 100 = 50 percent, or 25
                    // on a bicycle ergometer, where the HBS pages supply the second half.
                    if (UpdateProgress != null) UpdateProgress(this, new UpdateProgressEventArgs((uint)(((double)i / numberOfWrites) * (OptionsManagement.IsBicycleErgometer ? 50 : 100)), "", UpdateProgressEventArgs.UpdateMode.SW));
                }
            }
        }

        /// <summary>
        /// Resolves the target path of an archive entry below the given folder
        /// </summary>
        private static string GetEntryTargetPath(string baseFolder, string entryName)
        {
            // The base gets a trailing separator so that a sibling folder such as "update2" does
            // not pass the prefix test for "update".
            string basePath = Path.GetFullPath(baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves ".." segments, and Path.Combine returns a rooted entry name
            // unchanged, so "..\a.dll" or an absolute name ends outside the base. Such a name is
            // refused with an IOException, which stops the extraction.
            string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            // Case is ignored because Windows paths are case-insensitive.
            if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Archive entry is outside of the target folder: " + entryName);
            }
            return targetPath;
        }

        /// <summary>
        /// Only sets the flag and cleans up. The loops that poll Abort notice it between steps and
        /// clear IsRunning themselves, so IsRunning may still be true when this returns.
        /// </summary>
        public void AbortUpdate()
        {
            this.Abort = true;
            Logger.Instance.Log(Logger.LogLevel.LongTerm, "Update aborted by user!");

            // Waits for an extraction in StartUpdateMSR to finish before deleting, so the files
            // are not removed while being written.
            lock (LockUpdateFiles)
            {
                // remove the left over update zip files
                try
                {
                    // Deletion errors are swallowed; UpdateAborted is raised in any case.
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
            // Raised on the calling thread after the cleanup, whether or not any update was
            // running.
            UpdateAborted?.Invoke(this, new EventArgs());
        }
    }
}
