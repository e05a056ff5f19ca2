/*
 * Drives a firmware flash update of an MCU5 treadmill controller through device services and
 * reports progress through an event. StartProgramDevice accepts the entered key only if it matches
 * a key derived from the file's software version or from the device serial number. DoUpdate then
 * runs InvokeStep1 (write and verify pages), InvokeStep2 (start the update) and InvokeStep3 (check
 * the reported version) in that order. The countdown callback and DoUpdate share the counters and
 * the Sync flag, and the callback's pulse releases DoUpdate between steps 2 and 3. SetServices
 * must run first, because every step calls the stored services.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Control.MSR.MCU5;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using XDOP.schemas_galdevia_org.service;

namespace MCU_VI.Logic.Service.Update
{
    /// <summary>
    /// Reached only through Instance, so its fields carry over from one run to the next; DoUpdate
    /// resets the abort flag, the sync flag and the write counter at the start of each run.
    /// </summary>
    internal class MCU5Update
    {
        /// <summary>
        /// Page list of the loaded file, taken from MCU5UpdateFile.MyPages by StartProgramDevice;
        /// the write loop and every write percentage divide by its Count.
        /// </summary>
        private List<Page> PagesToUpdate;
        /// <summary>
        /// Set by the application-closing handler and checked between pages and while waiting for
        /// the device; cleared at the start of each DoUpdate run.
        /// </summary>
        internal bool Abort = false;
        /// <summary>
        /// Incremented once for each pass of the write loop that ends without an error code; it
        /// drives the write percentage.
        /// </summary>
        public int MyWriteCounter = 0;
        /// <summary>
        /// Last value reported by the device's page countdown.
        /// </summary>
        public int MyDoneCounter = 0;
        private ISMCU5FlashUpdate UpdateService;
        private ISTerminalLCD6x4Panel TerminalService;
        private ISTreadmillGeneralConfig GeneralConfigService;
        private XDOP.schemas_galdevia_org.device.IDMCU5Treadmill MyDevice;

        /// <summary>
        /// Highest countdown value seen in this run, used as the 100 % base of the done percentage;
        /// reset to 0 at the start of step 1.
        /// </summary>
        private ushort MaxDoneCounter = 0;

        /// <summary>
        /// Value of option A/49 read before it is set to 0 for a firmware in the 95–105 range;
        /// written back on failure in step 1 and again in step 3.
        /// </summary>
        private int mcu5DefctFW_FIcon;

        /// <summary>
        /// True when the device's firmware version ends in a number from 95 to 105. Such a device
        /// gets the option handling, soft reset and resubscription in step 1, and a second full run
        /// started from step 3.
        /// </summary>
        private bool DefectMCU5Firmware = false;
        /// <summary>
        /// Value of option U/23 saved and restored under the same rules as the A/49 value above.
        /// </summary>
        private int mcu5DefctFW_Com3;
        /// <summary>
        /// Exposed through UpdateRunning; set when step 1 starts and cleared on the failure paths
        /// and on successful completion.
        /// </summary>
        private bool MyUpdateRunning = false;
        /// <summary>
        /// Target version and default type/subtype stored by DoUpdate and passed on to step 2 and
        /// step 3.
        /// </summary>
        public string MyupdateToSoftWareVersionACCFlash;
        public byte MyupdateTodefaultTypeACCFlash;
        public byte MyupdateToDefaultSubTypeACCFlash;


        /// <summary>
        /// Sums the first 128 bytes with byte wraparound and compares the sum with byte 128.
        /// Example: data bytes 0xF0 and 0x20 with all others 0 sum to 0x110, so byte 128 must be
        /// 0x10. A read-back shorter than 129 bytes throws, and that ends step 1 with false.
        /// </summary>
        private static bool CheckCheckSum(byte[] bytes)
        {
            byte checksum = 0;
            for (int i = 0; i < 128; i++)
            {
                checksum += bytes[i];
            }

            return bytes[128] == checksum;
        }

        /// <summary>
        /// Writes back both saved option values when the soft reset in step 1 fails, so the device
        /// keeps its earlier settings; the result codes are not examined.
        /// </summary>
        private void RestoreDefectFWOptions()
        {
            int resultint;
            MSRMCU5.Instance.setOption('A', 49, mcu5DefctFW_FIcon, out resultint);
            MSRMCU5.Instance.setOption('U', 23, mcu5DefctFW_Com3, out resultint);
        }

        /// <summary>
        /// Stores the wraparound byte sum of the first 128 bytes in byte 128, the same rule
        /// CheckCheckSum tests. Example: 128 bytes of 0xFF sum to 32640 (0x7F80), so byte 128
        /// becomes 0x80.
        /// </summary>
        private void AddCheckSum(ref byte[] bytes)
        {
            byte check = 0;
            for (int i = 0; i < 128; i++)
                check += bytes[i];
            bytes[128] = check;
        }

        /// <summary>
        /// Key used with ReadBuffer: the random byte XOR 0x57. Example: random 0x10 gives 0x47.
        /// </summary>
        public static byte getKey2(int key1)
        {
            return (byte)((byte)key1 ^ (byte)0x57);
        }

        /// <summary>
        /// Key used with StartUpdate: adds the low byte of every version character and the random
        /// byte, wrapping at 256, then XORs the sum with 0x57. Example: "1.0" gives 0x31 + 0x2E +
        /// 0x30 = 0x8F; with random 0x01 that becomes 0x90, and 0x90 ^ 0x57 = 0xC7.
        /// </summary>
        public static byte getKey2(string version, int key1)
        {
            byte b = 0;

            int count = 0;

            for (int i = 0; i < version.Length; i++)
            {
                b += ((byte)version[i]);
                count += ((byte)version[i]);
            }

            b += (byte)key1;

            b = (byte)(b ^ (byte)0x57);
            return b;
        }

        /// <summary>
        /// Key used with WriteBuffer: (checksum byte + random byte) XOR 0x57. The sum is formed in
        /// int and only the low byte survives the final cast. Example: 0x80 + 0x90 = 0x110, and
        /// 0x110 ^ 0x57 = 0x147, which is cast to 0x47.
        /// </summary>
        public static byte getKey2(byte byte1, int key1)
        {
            return (byte)(((byte)byte1 + (byte)key1) ^ (byte)0x57);
        }

        /// <summary>
        /// Only sets Abort, so the write loop stops at the next page and DoUpdate's wait loop stops
        /// within 500 ms.
        /// </summary>
        private void GuiHelper_AppIsClosing(object sender, EventArgs e)
        {
            Abort = true;
        }

        /// <summary>
        /// Carries a write percentage, a done value, an error flag and a completion flag; raised by
        /// the countdown callback, the write loop and setProcessingAllDone.
        /// </summary>
        public event EventHandler<UpdateEventArgs> UpdateProgressChanged;

        /// <summary>
        /// Singleton pattern implementation
        /// </summary>
        public static MCU5Update Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so concurrent first
                // calls share one instance.
                lock (LockMe)
                {
                    if (TheInstance == null)
                    {
                        //private constructor call
                        TheInstance = new MCU5Update();
                    }
                }
                //return singleton instance
                return TheInstance;
            }
        }

        private static MCU5Update TheInstance = null;
        private static object LockMe = new object();

        /// <summary>
        /// Single-element array that serves as both the monitor object and the flag showing that
        /// the countdown reached 0; the callback sets it and pulses, and DoUpdate waits on it.
        /// </summary>
        private bool[] Sync = new bool[1];

        private MCU5Update()
        {
            // Subscribed once, when the singleton is created, and never removed.
            GUI.Common.GuiHelper.AppIsClosing += GuiHelper_AppIsClosing;
        }

        /// <summary>
        /// Stores the device and the service proxies used by every step and attaches the countdown
        /// handler; each call attaches one more handler to the given service.
        /// </summary>
        public void SetServices(
            XDOP.schemas_galdevia_org.device.IDMCU5Treadmill device,
            ISMCU5FlashUpdate updateService,
            ISTerminalLCD6x4Panel terminalService,
            ISTreadmillGeneralConfig generalConfigService
            )
        {
            this.MyDevice = device;
            this.TerminalService = terminalService;
            this.GeneralConfigService = generalConfigService;
            this.UpdateService = updateService;
            this.UpdateService.UpdatePageCountdownChanged += MyService_Update_UpdatePageCountdown;
        }

        /// <summary>
        /// Handles each countdown value from the device. It tracks the maximum, derives both
        /// percentages and, once the countdown is 0 after at least one page was written, sets
        /// Sync[0] and wakes DoUpdate. Example: maximum 200 and new value 50 give a done value of
        /// (200 - 50) / 200 * 100 + 0.5 = 75.5, truncated to 75.
        /// </summary>
        private void MyService_Update_UpdatePageCountdown(ushort newValue)
        {
            try
            {
                if (newValue > MaxDoneCounter)
                {
                    MaxDoneCounter = newValue;
                }

                MyDoneCounter = newValue;

                // Without a page list the write percentage is reported as 100.
                int percentWrite = 100;
                if (PagesToUpdate != null)
                    percentWrite = (int)((((double)MyWriteCounter) / (double)PagesToUpdate.Count * 100) + 0.5);

                // Requires MyWriteCounter > 0, so a zero countdown that arrives before the write
                // loop has written a page does not count as completion.
                if (newValue == 0 && MyWriteCounter > 0)
                {
                    lock (Sync)
                    {
                        Sync[0] = true;
                        Monitor.PulseAll(Sync);
                    }
                }

                this.UpdateProgressChanged?.Invoke(this,
                                                   new UpdateEventArgs(
                                                       percentWrite,
                                                       (int)((((double)MaxDoneCounter - MyDoneCounter) / (double)MaxDoneCounter * 100) + 0.5),
                                                       false,
                                                       false)
                                                   );

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Implements the first step of the update: programming the flash
        /// </summary>
        public bool InvokeStep1()
        {
            // Returns false on abort, on a device error other than 800, when the retry after error
            // 800 fails, or when any exception leaves the write loop, including the one thrown on
            // the 14th failed attempt. Otherwise it returns true once the loop has passed the last
            // page.
            try
            {
                // Countdown tracking restarts for this run, so the base of the done percentage is
                // rebuilt from the first countdown value.
                this.MyDoneCounter = 0;
                this.MaxDoneCounter = 0;
                try
                {
                    MyUpdateRunning = true;
                    DefectMCU5Firmware = false;

                    // The number after the last dot of the device version selects the special
                    // handling. Example: "2.01.100" gives 100, which is in range; "2.01.94" gives
                    // 94; a version without a dot is not checked.
                    int index = MSRMCU5.Instance.DeviceFWVersion.LastIndexOf(".");
                    if (index > 0)
                    {
                        int idigit = 0;
                        if (Int32.TryParse(MSRMCU5.Instance.DeviceFWVersion.Substring(index + 1), out idigit))
                        {
                            if (idigit >= 95 && idigit <= 105)
                            {
                                DefectMCU5Firmware = true;
                            }
                        }
                    }

                    if (DefectMCU5Firmware)
                    {
                        int error = 0, set2 = 0;
                        int fiIcon = 0, com3 = 0;


                        TerminalService.KeyDown('S');
                        TerminalService.KeyUp('S');


                        // Saves the current A/49 and U/23 values, then sets both to 0. They stay 0
                        // through the flash and are written back in step 3, or by
                        // RestoreDefectFWOptions if the reset below fails.
                        MSRMCU5.Instance.GetOption('A', 49, ref error, ref fiIcon, ref set2);
                        mcu5DefctFW_FIcon = fiIcon;
                        MSRMCU5.Instance.GetOption('U', 23, ref error, ref com3, ref set2);
                        mcu5DefctFW_Com3 = com3;
                        int resultint;
                        MSRMCU5.Instance.setOption('U', 23, 0, out resultint);
                        MSRMCU5.Instance.setOption('A', 49, 0, out resultint);


                        // Shows the update screen and soft-resets the device. Device error 800
                        // gets one retry after another S key press; any other failure restores the
                        // options and ends the step with false.
                        try
                        {
                            UpdateService.ShowUpdateScreen();
                            UpdateService.SoftReset();
                        }
                        catch (XDOP.Core.Exception.XDOPDeviceException ex)
                        {
                            if (ex.ErrorCode.Code == 800)
                            {
                                try
                                {
                                    TerminalService.KeyDown('S');
                                    TerminalService.KeyUp('S');
                                    UpdateService.ShowUpdateScreen();
                                    UpdateService.SoftReset();
                                }
                                catch (Exception exx)
                                {
                                    RestoreDefectFWOptions();
                                    MyUpdateRunning = false;
                                    return false;
                                }
                            }
                            else
                            {
                                RestoreDefectFWOptions();
                                MyUpdateRunning = false;
                                return false;
                            }
                        }

                        // Gives the device 3 s to come back from the soft reset before the
                        // protocol parameters are set again.
                        System.Threading.Thread.Sleep(3000);

                        MSRMCU5.Instance.MyGeneralConfig.SetProtocolParams(true, false, false);

                        // The reset ends the device's subscriptions: the update service (index 9) is
                        // subscribed again; with no variable indices no callback is registered twice.
                        XDOP.Core.Core.GetInstance.SubscribeToEvents(XDOP.Core.Core.GetInstance.GetTransportId(this.MyDevice.GetTransportObject()), 9, new int[0], null);

                        // Attaches the countdown handler again after the resubscription above.
                        UpdateService.UpdatePageCountdownChanged += new OnChangeMCU5FlashUpdateUpdatePageCountdown(this.MyService_Update_UpdatePageCountdown);

                    }

                    // Runs for every device; for the special firmware it comes after the reset and
                    // the resubscription.
                    UpdateService.ShowUpdateScreen();

                }
                catch (XDOP.Core.Exception.XDOPDeviceException ex)
                {
                    // Error 800 gets one more try at the update screen after an S key press; any
                    // other device error, or a failed retry, ends step 1 with false.
                    MyUpdateRunning = false;
                    if (ex.ErrorCode.Code == 800)
                    {
                        try
                        {
                            TerminalService.KeyDown('S');
                            TerminalService.KeyUp('S');
                            UpdateService.ShowUpdateScreen();
                        }
                        catch (Exception exx)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                if (Abort)
                    return false;

                // Warning: MSR suspended can be an issue. When in suspended state serial link is open but not supported.

                this.MyWriteCounter = 0;

                // repeated counts failed attempts since the last verified pair. buffer holds 128
                // data bytes plus the checksum. lastPage and lastwritten keep the even page of the
                // current pair so it can be checked after the odd page is written.
                int repeated = 0;
                byte[] buffer = new byte[129];
                int lastPage = 0;
                byte[] lastwritten = new byte[256];
                // Pages are handled in even/odd pairs: an even page number is written and
                // remembered, and writing the following odd page triggers a read-back of both
                // pages that is compared with the 256 bytes sent. On failure the loop index is
                // moved back, so i can revisit earlier entries.
                for (int i = 0; i < PagesToUpdate.Count; i++)
                {
                    var page = PagesToUpdate[i];
                    if (Abort)
                        return false;

                    // A page shorter than 128 bytes is padded with 0xFF; without this, bytes from
                    // the previous page would stay in the reused buffer.
                    Array.Copy(page.Bytes, 0, buffer, 0, page.Bytes.Length);
                    if (page.Bytes.Length < 128)
                    {
                        for (int j = page.Bytes.Length; j < 128; j++)
                        {
                            buffer[j] = 0xFF;
                        }
                    }

                    this.AddCheckSum(ref buffer);

                    byte errorcode = 0;
                    try
                    {
                        // A new random byte is drawn for each page. The write key comes from it
                        // and the checksum, and both read-backs of a pair use the odd page's
                        // random byte with the simpler key.
                        byte random = (byte)new Random().Next(0, 0x100);
                        UpdateService.WriteBuffer((ushort)page.PageNumber, buffer, random, getKey2(buffer[128], (int)random), ref errorcode);

                        //read the buffer back to verify write operation was successful
                        if ((page.PageNumber & 0x01) != 0)
                        {
                            byte[] byResult = new byte[0];
                            byte[] firstArray = new byte[256];
                            // The odd page's 128 bytes form the second half of the 256-byte
                            // expected image; the first half is the even page stored earlier.
                            Array.Copy(buffer, 0, lastwritten, 128, 128);
                            // Reads the even page first, then the odd page. Each must carry a
                            // valid checksum, and only then are the 256 data bytes compared.
                            UpdateService.ReadBuffer((ushort)lastPage, random, getKey2((int)random), ref byResult);
                            if (!CheckCheckSum(byResult))
                            {
                                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error update mcu5 (checksum read) at page: " + i, "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Service\\Update\\MCU5Update.cs");
                                errorcode = 3;
                            }
                            Array.Copy(byResult, firstArray, 128);

                            UpdateService.ReadBuffer((ushort)page.PageNumber, random, getKey2((int)random), ref byResult);
                            if (!CheckCheckSum(byResult))
                            {
                                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error update mcu5 (checksum read) at page: " + i, "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Service\\Update\\MCU5Update.cs");
                                errorcode = 3;
                            }

                            if (errorcode != 3)
                            {
                                Array.Copy(byResult, 0, firstArray, 128, 128);

                                for (int z = 0; z < firstArray.Length; z++)
                                {
                                    if (lastwritten[z] != firstArray[z])
                                    {
                                        Logger.Instance.Log(Logger.LogLevel.ShortTermError, "error update mcu5 (data mismatch) at page: " + i, "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Service\\Update\\MCU5Update.cs");
                                        errorcode = 2;
                                        // i - 2 plus the loop's increment resumes at the entry
                                        // before the odd page, so the whole pair is written again.
                                        // Example: a mismatch at index 7 continues at index 6.
                                        i = i - 2;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A bad checksum on either read-back also rewinds to the even page
                                // of the pair.
                                i = i - 2;
                            }
                        }
                        else
                        {
                            // Even page: nothing is read back yet; its number and data are kept
                            // for the check after the odd page.
                            lastPage = page.PageNumber;
                            Array.Copy(buffer, lastwritten, 128);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the services end the step: false while aborting,
                        // otherwise rethrown to the outer catch, which also returns false.
                        if (Abort)
                            return false;

                        throw ex;
                    }

                    // Code 1 comes from WriteBuffer; codes 2 and 3 come from the read-back checks.
                    // The 14th failed attempt without a verified pair in between throws, which
                    // step 1 turns into false. Code 1 moves i back by one, so the same page is
                    // written again.
                    if (errorcode == 1 || errorcode == 2 || errorcode == 3)
                    {
                        repeated++;
                        if (repeated == 14)
                        {
                            throw new Exception(GUI.Common.GuiHelper.GetString("DataSendNotPossible"));
                        }
                        if (errorcode == 1) i--; //Page wurde nicht korrekt übertragen erneut probieren
                    }
                    else
                    {
                        if (Abort)
                            return false;

                        // repeated is cleared only after an odd page passes, so failures on either
                        // page of a pair count toward the same limit.
                        if ((page.PageNumber & 0x01) != 0)
                            repeated = 0;
                        this.MyWriteCounter++;

                        // The second value here is the raw countdown, not the percentage that the
                        // countdown callback sends.
                        this.UpdateProgressChanged?.Invoke(this,
                            new UpdateEventArgs(
                                (int)((((double)MyWriteCounter) / (double)PagesToUpdate.Count * 100) + 0.5),
                                MyDoneCounter,
                                false,
                                false)
                            );
                    }

                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Implements step 2 of update: set done after program flash
        /// </summary>
        public bool InvokeStep2(string updateToVersion)
        {
            // Sends the start-update command with a new random byte and a key derived from the
            // target version string; an abort or any exception returns false. The device countdown
            // that follows is what releases DoUpdate's wait.
            try
            {
                if (Abort)
                    return false;

                byte random = (byte)new Random().Next(0, 0x100);

                UpdateService.StartUpdate(random, getKey2(updateToVersion, (int)random));
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Implements step 3 of the update: after mcu reset verify the flash update was successful, and check
        /// </summary>
        public bool InvokeStep3(
            string updateToSWVersionACCFlash,
            byte updateTodefaultTypeACCFlash,
            byte updateTodefaultSubTypeACCFlash,
            out bool ignore
            )
        {
            // ignore becomes true only when the special firmware path starts a second DoUpdate
            // run, which tells the caller to leave the final report to that run.
            ignore = false;
            if (Abort)
                return false;

            // Writes back the saved option values; a failed write is logged but does not stop the
            // version check.
            if (DefectMCU5Firmware)
            {
                int resultint;
                if (!MSRMCU5.Instance.setOption('A', 49, mcu5DefctFW_FIcon, out resultint))
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTermError, "MCU5 update, could not restore fi connection",
                                        "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Service\\Update\\MCU5Update.cs");
                }

                if (!MSRMCU5.Instance.setOption('U', 23, mcu5DefctFW_Com3, out resultint))
                {
                    Logger.Instance.Log(Logger.LogLevel.LongTermError, "MCU5 update, could not restore com3 setting",
                                        "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Service\\Update\\MCU5Update.cs");
                }
            }

            string versionNb = "";
            byte defaultType = 0, defaultSubType = 0;
            // Success requires the device version to equal the expected string exactly.
            this.UpdateService.GetFirmwareVersion(ref versionNb);
            this.UpdateService.GetDefaultType(ref defaultType, ref defaultSubType);

            if (versionNb == updateToSWVersionACCFlash)
            {
                // After a successful first flash of the special firmware, the whole update runs
                // again from the loaded file. The device version is recorded, and the protocol
                // parameters and event subscription are set again. getInfoFile refuses file
                // versions ending in 95–105, so the recorded version does not select the special
                // path a second time. DoUpdate runs synchronously until its first await, so that
                // run's steps 1 and 2 and its wait finish before this method returns.
                if (DefectMCU5Firmware)
                {
                    MSRMCU5.Instance.DeviceFWVersion = versionNb;
                    MSRMCU5.Instance.MyGeneralConfig.SetProtocolParams(true, false, false);
                    XDOP.Core.Core.GetInstance.SubscribeToEvents(XDOP.Core.Core.GetInstance.GetTransportId(this.MyDevice.GetTransportObject()), 9, new int[0], null);
                    DoUpdate(MCU5UpdateFile.Instance.FileSoftWareVersion, MCU5UpdateFile.Instance.FiledefaultType, MCU5UpdateFile.Instance.FileDefaultSubType);
                    ignore = true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Final report of a run. When swresetneeded is true and neither Abort nor abortafterstep1
        /// is set, the device is soft-reset and given 2 s; a failure there is only logged. The
        /// event then carries the write percentage, 100 as the done value, !successful as the error
        /// flag, and step3Done.
        /// </summary>
        public void setProcessingAllDone(bool successful, bool swresetneeded, bool abortafterstep1, bool step3Done)
        {
            if (swresetneeded)
            {
                try
                {
                    if (!Abort && !abortafterstep1)
                    {
                        UpdateService.ShowUpdateScreen();
                        UpdateService.SoftReset();
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Error setting processing done for updating flash!",
                                        "C:\\Entwicklung\\quasano\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Service\\Update\\MCU5Update.cs");
                }
            }


            UpdateProgressChanged?.Invoke(this,
                                          new UpdateEventArgs(
                                              (int)(((double)MyWriteCounter) / (double)PagesToUpdate.Count * 100 + 0.5),
                                              100,
                                              !successful,
                                              step3Done)
                                          );
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecuritySafeCritical]
        public static unsafe int GetHashCode32(string s)
        {
            // Pins the string and reads its UTF-16 data as 32-bit ints, two characters per int.
            // Alternate ints feed num and num2 through a shift-add-rotate step, and the two are
            // combined with int wraparound. A pinned string ends in a NUL character, so for an odd
            // length the last int takes the terminator as its high half.
            fixed (char* ptr = s)
            {
                var ptrChar = ptr;
                var num = 0x15051505;
                var num2 = num;

                var numPtr = (int*)ptrChar;
                for (var i = s.Length; i > 0; i -= 4)
                {
                    num = ((num << 5) + num + (num >> 27)) ^ *numPtr;
                    if (i <= 2)
                    {
                        break;
                    }
                    num2 = ((num2 << 5) + num2 + (num2 >> 27)) ^ numPtr[1];
                    numPtr += 2;
                }
                return num + num2 * 1566083941;
            }
        }


        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        [SecuritySafeCritical]
        public static unsafe int GetHashCode64(string s)
        {
            // Reads one character at a time up to the pinned string's NUL terminator and
            // alternates characters between num and num2 with a shift-add step, then combines them
            // in the same way as GetHashCode32. A NUL character inside the string ends the loop
            // there.
            fixed (char* ptr = s)
            {
                var ptrChar = ptr;
                var num = 5381;
                var num2 = num;
                int num3;
                while ((num3 = ptrChar[0]) != 0)
                {
                    num = ((num << 5) + num) ^ num3;
                    num3 = ptrChar[1];
                    if (num3 == 0)
                    {
                        break;
                    }
                    num2 = ((num2 << 5) + num2) ^ num3;
                    ptrChar += 2;
                }
                return num + num2 * 1566083941;
            }
        }

        public static String GetMasterKey(String firmware, bool Bit32)
        {
            // Builds a decimal key from the firmware string. It adds the hash of the string and
            // the hash of the decimal text of the sum of its digit characters, takes the absolute
            // value in long, then multiplies by 40 until the value reaches 10000. Example: "1.2.3"
            // has digit sum 6, so the hash of "6" is added; a key of 7 would become 280, then
            // 11200.
            long key;
            if (Bit32)
            {
                key = GetHashCode32(firmware);
            }
            else
            {
                key = GetHashCode64(firmware);
            }

            int qkey = 0;
            foreach (char c in firmware.ToCharArray())
            {
                int t;
                if (Int32.TryParse(c + "", out t))
                {
                    qkey += t;
                }
            }
            if (Bit32)
            {
                key = Math.Abs(key + GetHashCode32("" + qkey));
            }
            else
            {
                key = Math.Abs(key + GetHashCode64("" + qkey));
            }
            while (key < 10000)
            {
                key = key * 40;
            }
            return "" + key;
        }

        public static String getSerialKey(char c1, char c2, char c3, uint num, String firmware, bool Bit32)
        {
            // c4 is the integer quotient c1 / c2, or 0 when c2 is the NUL character. Example: 'A'
            // (65), 'B' (66), 'C' (67) with num 5 give c4 = 0 and key = 65 + 132 + 402 - 0 + 5 =
            // 604, and the text "604" is hashed next.
            int c4 = c2 == 0 ? 0 : Math.Abs(c1 / c2);

            long key = ((uint)c1 + (2 * c2) + (6 * c3)) - (3 * c4);
            key += num;
            if (Bit32)
            {
                // The hash of the number's text and the absolute hash of the firmware are added in
                // long; the value then gets the same factor-of-40 padding as in GetMasterKey.
                key = Math.Abs(GetHashCode32("" + key));
                key += Math.Abs(GetHashCode32(firmware));
            }
            else
            {
                key = Math.Abs(GetHashCode64("" + key));
                key += Math.Abs(GetHashCode64(firmware));
            }
            key = Math.Abs(key);
            while (key < 10000)
            {
                key = key * 40;
            }
            return "" + key;
        }


        /// <summary>
        /// Returns the four keys that StartProgramDevice accepts, in the order 32-bit master,
        /// 64-bit master, 32-bit serial, 64-bit serial. It reads the serial number from the device,
        /// so the services must be set first.
        /// </summary>
        public string[] GetUpdateKeys()
        {
            String masterKey32 = GetMasterKey(MCU5UpdateFile.Instance.FileSoftWareVersion, true);
            String masterKey64 = GetMasterKey(MCU5UpdateFile.Instance.FileSoftWareVersion, false);

            char c1 = ' ';
            char c2 = ' ';
            char c3 = ' ';
            uint num = 1;
            GeneralConfigService.GetSerialNumber(ref c1, ref c2, ref c3, ref num);

            String key32 = getSerialKey(c1, c2, c3, num, MCU5UpdateFile.Instance.FileSoftWareVersion, true);
            String key64 = getSerialKey(c1, c2, c3, num, MCU5UpdateFile.Instance.FileSoftWareVersion, false);

            return new String[] { masterKey32, masterKey64, key32, key64 };
        }

        /// <summary>
        /// Loads the page list, checks the key and starts DoUpdate. error receives "Key missmatch"
        /// when no key matches or when computing the keys throws. DoUpdate catches its own
        /// exceptions and reports through UpdateProgressChanged, so true means the run started, not
        /// that it succeeded.
        /// </summary>
        internal bool StartProgramDevice(string key, out string error)
        {
            error = "";

            // The page list is replaced before the key check, so a rejected key still changes it.
            PagesToUpdate = MCU5UpdateFile.Instance.MyPages;

            try
            {
                String masterKey32 = GetMasterKey(MCU5UpdateFile.Instance.FileSoftWareVersion, true);
                String masterKey64 = GetMasterKey(MCU5UpdateFile.Instance.FileSoftWareVersion, false);

                //Master Key 32Bit, 64Bit
                if (! key.Equals(masterKey32) && ! key.Equals(masterKey64))
                {
                    char c1 = ' ';
                    char c2 = ' ';
                    char c3 = ' ';
                    uint num = 1;
                    GeneralConfigService.GetSerialNumber(ref c1, ref c2, ref c3, ref num);

                    String key32 = getSerialKey(c1, c2, c3, num, MCU5UpdateFile.Instance.FileSoftWareVersion, true);
                    String key64 = getSerialKey(c1, c2, c3, num, MCU5UpdateFile.Instance.FileSoftWareVersion, false);

                    //serial-based key 32Bit, 64Bit
                    if (! key.Equals(key32) && ! key.Equals(key64))
                    {
                        error = "Key missmatch";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                error = "Key missmatch";
                return false;
            }

            try
            {
                DoUpdate(MCU5UpdateFile.Instance.FileSoftWareVersion, MCU5UpdateFile.Instance.FiledefaultType, MCU5UpdateFile.Instance.FileDefaultSubType);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }

            return true;
        }


        /// <summary>
        /// To avoid major mess on the SuspendState in MCU1Update
        /// </summary>
        public bool UpdateRunning
        {
            get
            {
                return MyUpdateRunning;
            }
        }

        /// <summary>
        /// Runs one update. Everything before the 3 s delay, including the whole write loop and the
        /// wait for the countdown, runs on the caller's thread. Every failure path reports through
        /// setProcessingAllDone with successful set to false.
        /// </summary>
        public async void DoUpdate(string updateToSoftWareVersionACCFlash, byte updateTodefaultTypeACCFlash, byte updateToDefaultSubTypeACCFlash)
        {
            try
            {
                // Each run starts with Abort and the sync flag cleared, so an earlier run's state
                // does not stop or release this one.
                this.Abort = false;
                this.Sync[0] = false;

                this.MyupdateToSoftWareVersionACCFlash = updateToSoftWareVersionACCFlash;
                this.MyupdateTodefaultTypeACCFlash = updateTodefaultTypeACCFlash;
                this.MyupdateToDefaultSubTypeACCFlash = updateToDefaultSubTypeACCFlash;

                MyWriteCounter = 0;

                //step1: Programming
                if (!InvokeStep1())
                {
                    this.MyUpdateRunning = false;
                    setProcessingAllDone(false, false, false, false);
                    return;
                }
                //step2: Restart
                if (!InvokeStep2(MyupdateToSoftWareVersionACCFlash))
                {
                    this.MyUpdateRunning = false;
                    setProcessingAllDone(false, false, false, false);
                    return;
                }

                // The flag is checked under the lock before waiting, so a countdown that reached 0
                // during step 2 is not missed. Monitor.Wait releases the lock while waiting and
                // wakes on the callback's PulseAll, or after 500 ms to check Abort.
                lock (Sync)
                {
                    if (Abort)
                    {
                        setProcessingAllDone(false, false, false, false);
                        return;
                    }

                    if (!Sync[0])
                    {
                        while (true)
                        {
                            if (Abort)
                            {
                                // An abort during the wait disposes the device connection and
                                // reports the run as failed.
                                MSRInterface.GetInstance.DisposeDevice(true, true);
                                setProcessingAllDone(false, true, false, false);
                                return;
                            }

                            if (!Monitor.Wait(Sync, 500))
                                continue;

                            break;
                        }
                    }
                }

                //wait 3s for device complete restart
                await Task.Delay(3000);

                // When step 3 starts a second run it sets ignore, and this run then reports
                // nothing; the second run's report stands.
                bool ignore = false;
                //step3: Verify the Firmware has been updated
                if (!InvokeStep3(
                    MyupdateToSoftWareVersionACCFlash,
                    MyupdateTodefaultTypeACCFlash,
                    MyupdateToDefaultSubTypeACCFlash,
                    out ignore
                    ))
                {
                    if (!ignore)
                    {
                        this.MyUpdateRunning = false;
                        setProcessingAllDone(false, false, false, false);
                        return;
                    }
                }
                else
                {
                    if (!ignore)
                    {
                        this.MyUpdateRunning = false;
                        setProcessingAllDone(true, false, false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                this.MyUpdateRunning = false;
                setProcessingAllDone(false, false, false, false);
            }
        }

    }
}
