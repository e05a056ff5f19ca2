/*
 * Loads a zipped MCU5 update package into a singleton used by MCU5Update. VerifyAndLoadUpdateFile
 * checks the archive's entry names. getInfoFile then reads the key:value text file and rejects
 * missing keys, software versions ending in 95–105, and files that require a newer application.
 * getBytesACCFlash parses the hex entry through getBank01 into both the page list and a flash
 * image filled with 0xFF. Each of these opens the zip file again by name, and the parsed fields
 * keep their values until a later load overwrites them.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Service.Update;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MCU_VI.Logic.Service.Update
{
    internal class MCU5UpdateFile
    {
        /// <summary>
        /// Set by getInfoFile from SoftwareVersion, DefaultType and DefaultSubType; the version
        /// also feeds key derivation and the expected version in MCU5Update.
        /// </summary>
        public byte FiledefaultType;
        public byte FileDefaultSubType;
        public string FileSoftWareVersion;

        public byte DefaultType;
        public string SWVersion;
        public byte DefaultSubType;

        /// <summary>
        /// Flash image: getBytesACCFlash sets its first 196608 bytes to 0xFF and copies each record
        /// to its address.
        /// </summary>
        byte[] myBytesACCFlash = new byte[262144];
        /// <summary>
        /// Page number and data bytes of each data record, in file order; rebuilt by getBank01 and
        /// written by MCU5Update's write loop.
        /// </summary>
        internal List<Page> MyPages = new List<Page>();
        private MCU5UpdateFile()
        {
        }

        /// <summary>
        /// Singleton pattern implementation
        /// </summary>
        public static MCU5UpdateFile Instance
        {
            get
            {
                lock (LockMe)
                {
                    if (TheInstance == null)
                    {
                        //private constructor call
                        TheInstance = new MCU5UpdateFile();
                    }
                }
                //return singleton instance
                return TheInstance;
            }
        }

        private static MCU5UpdateFile TheInstance = null;
        private static object LockMe = new object();

        public byte[] BytesACCFlash
        {
            get
            {
                return myBytesACCFlash;
            }
        }

        /// <summary>
        /// Checks if the define .zip file actually is a update file 
        /// and if so sets all properties found in the information file that is part of
        /// the file
        /// </summary>
        /// <param name="fileName">Fileobject that has been selected</param>
        /// <param name="errorDescription">String containing failurereason</param>
        /// <returns>True if file was verified, else false</returns>
        public bool VerifyAndLoadUpdateFile(String fileName, string appversion, out string errorDescription)
        {
            errorDescription = "";
            bool containsInfoFile = false;
            int containsHexFile = 0;

            try
            {


                using (ZipArchive archive =
                     new ZipArchive(
                         new FileStream(fileName, FileMode.Open, FileAccess.Read),
                         ZipArchiveMode.Read
                     )
                )
                {
                    // Only entry names are checked here: exactly one name containing "hex" and at
                    // least one ending in ".txt" are required before anything is parsed. Example:
                    // "fw_b01.hex" plus "info.txt" passes; two hex entries fail with
                    // ACCFileMissing.
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.Contains("hex"))
                        {
                            containsHexFile++;
                        }

                        if (entry.Name.EndsWith(".txt"))
                        {
                            containsInfoFile = true;
                        }
                    }
                }

                if (containsHexFile != 1)
                {
                    errorDescription = GuiHelper.GetString("ACCFileMissing");
                    return false;
                }

                if (!containsInfoFile)
                {
                    errorDescription = GuiHelper.GetString("MissingInfofile");
                    return false;
                }

                // The info file is processed before the flash data, so a version rejection leaves
                // the page list from the previous load untouched.
                if (!getInfoFile(fileName, appversion, out errorDescription))
                {
                    return false;
                }

                if (!getBytesACCFlash(fileName, out errorDescription))
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Exceptions not handled further down are reported with the ErrorZip text and the
                // exception message. Examples are a missing file, a broken archive, a key repeated
                // in the info file, or a type value that is not a byte.
                errorDescription = GuiHelper.GetString("ErrorZip") + " " + ex.Message;
                return false;
            }
            if (containsHexFile != 1)
            {
                errorDescription = GuiHelper.GetString("MissingFile");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the bank-byte arrays from a zip file containing .hex files
        /// </summary>
        /// <param name="fileName">File to be used as soure for the hex files</param>
        /// <returns>The byte arrays of the hex files order by bank</returns>
        public bool getBytesACCFlash(String fileName, out string errorDescription)
        {
            // Parses every entry whose lowercased name contains "b01". A parse failure returns
            // false with FailureInFile. No such entry, or an IOException, returns false with an
            // empty description.
            errorDescription = "";
            Hashtable programBuffer = new Hashtable();
            bool foundBank = false;
            try
            {
                using (ZipArchive archive =
                    new ZipArchive(
                        new FileStream(fileName, FileMode.Open, FileAccess.Read),
                        ZipArchiveMode.Read
                    )
                )
                {
                    //Inhalt der zip Datei ausgeben
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.ToLower().Contains("b01"))
                        {
                            try
                            {
                                getBank01(entry, ref programBuffer);
                                foundBank = true;
                            }
                            catch (Exception ex)
                            {
                                errorDescription = GuiHelper.GetString("FailureInFile") + " b01: " + ex.Message;
                                return false;
                            }
                        }
                    }
                }
                if (!foundBank)
                {
                    return false;
                }

                // 256 * 128 * 2 * 3 = 196608 bytes are set to 0xFF, the same fill the write loop
                // uses for short pages. Every address in that range is then looked up, and a
                // record found there is copied to it.
                int flashsize = 256 * 128 * 2 * 3;

                for (int i = 0; i < flashsize; i++)
                {
                    myBytesACCFlash[i] = 0xFF;
                }
                for (int i = 0; i < flashsize; i++)
                {
                    if (programBuffer.Contains(i))
                    {
                        Array.Copy((byte[])programBuffer[i], 0, myBytesACCFlash, i, ((byte[])programBuffer[i]).Length);
                    }
                }

                return true;
            }
            catch (IOException ioEx)
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the *.hex file found for AVR Bank 0
        /// </summary>
        /// <param name="entry">Entry of the zip file containing the information</param>
        /// <param name="programBuffer">Buffer upfilled with the bytes in intel hex format</param>
        public void getBank01(ZipArchiveEntry entry, ref Hashtable programBuffer)
        {
            // The page list is cleared for each entry parsed, while the Hashtable is shared, so
            // with several b01 entries the pages come from the last entry and the image from all
            // of them.
            MyPages.Clear();

            // Reads the whole entry into a buffer of its uncompressed length, looping until Read
            // returns 0.
            byte[] result = new byte[entry.Length];
            int count = 0;
            //Extrahieren der Datei
            using (Stream stream = entry.Open())
            {
                int read = stream.Read(result, 0, 2048);
                while (read > 0)
                {
                    count += read;
                    read = stream.Read(result, count, (int)(entry.Length - count));
                }
                // Each line is split by position: ':' followed by two hex digits of data length,
                // four address characters, two record-type characters, then the data. Example:
                // ":02001200AABB" has length 2, address "0012", type "00" and data {0xAA, 0xBB}.
                StringReader reader = new StringReader(System.Text.Encoding.UTF8.GetString(result));
                String line;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        //Der Teil nach der Adresse ist mit dem 0. Byte der Eintragszeile identisch
                        string infoElement = line.Substring(7, 2);
                        // Record type 01 ends parsing, and lines after it are not read. Other
                        // types besides 00 are skipped, but their length is still parsed, and a
                        // line shorter than its stated data throws.
                        if (infoElement.Equals("01"))
                        {
                            break;
                        }
                        int dataLength = getdezimal(line.Substring(1, 2));
                        string infoDataSize = line.Substring(3, 4);
                        string data = line.Substring(9, dataLength * 2);
                        if (infoElement.Equals("00"))
                        {
                            // The four address characters are parsed as a decimal number and used
                            // as a page index. Example: "0012" becomes page 12 and key 12 * 128 =
                            // 1536. A repeated address makes Hashtable.Add throw, and an address
                            // containing a letter fails int.Parse; either case fails the whole
                            // load.
                            programBuffer.Add(GetAddressFromPageIndex(infoDataSize), asciitohex(data));
                            MyPages.Add(new Page(int.Parse(infoDataSize), asciitohex(data)));
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the byte address of a page from its page index
        /// by multiplication with the page size of 128
        /// </summary>
        private int GetAddressFromPageIndex(string address)
        {
            return (int.Parse(address) * 128);
        }

        /// <summary>
        /// Calculates a power of x. I did not want to use Math for some reason
        /// </summary>
        /// <param name="zahl">Basis</param>
        /// <param name="exponent">Exponent or potency</param>
        private int power(int zahl, int exponent)
        {
            // Returns 1 for exponent 0 and otherwise multiplies by zahl exponent times; its only
            // caller uses base 16 for digit weights.
            if (exponent == 0)
            {
                return 1;
            }
            int erg = 1;
            for (int i = 0; i < exponent; i++)
            {
                erg *= zahl;
            }
            return erg;
        }

        /// <summary>
        /// Converts a hexadezimal number to its dezimal representation
        /// </summary>
        /// <param name="hex">Hex-String</param>
        /// <returns>Dezimal representation</returns>
        private int getdezimal(String hex)
        {
            // Adds each digit times 16 to the power of its position from the right. A–F count in
            // either case; any other character counts as its code minus 48. Example: "1F" gives 1
            // * 16 + 15 = 31.
            int result = 0;
            int length = hex.Length;
            for (int i = 0; i < length; i++)
            {
                int hexChar = hex.ToUpper()[i];
                if ((hexChar >= 65) && (hexChar <= 70))
                {
                    result += Convert.ToInt32((hexChar - 65 + 10) * power(16, (hex.Length - i - 1)));
                }
                else
                {
                    result += Convert.ToInt32((hex[i] - 48) * power(16, (hex.Length - i - 1)));
                }
            }
            return result;
        }

        /// <summary>
        /// Converts ASCII to HexBytes
        /// </summary>
        private byte[] asciitohex(String asciistring)
        {
            // Turns each pair of hex digits into one byte. Example: "0A1B" gives {0x0A, 0x1B}.
            int nchars = asciistring.Length;
            byte[] result = new byte[(nchars + 1) / 2];
            for (int i = 0; i < nchars; i += 2)
            {
                result[i / 2] = (byte)getdezimal(asciistring.Substring(i, 2));
            }
            return result;
        }


        /// <summary>
        /// Extracts the information file from the .zip file. It will also 
        /// set the variable of the File-Class to the properties found in 
        /// this information file.
        /// </summary>
        /// <param name="fileName">File to be processed</param>
        /// <returns>True, if everything was succesful, else false</returns>
        public bool getInfoFile(String fileName, string appVersion, out string errorDescription)
        {
            // Reads every entry whose name ends in "txt" into one dictionary, splitting each line
            // at its first colon. Lines with no colon, or starting with one, are skipped, and
            // values are kept untrimmed. A key seen twice makes Add throw, and that exception
            // reaches the caller's catch.
            errorDescription = "";
            try
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();

                using (ZipArchive archive =
                    new ZipArchive(
                        new FileStream(fileName, FileMode.Open, FileAccess.Read),
                        ZipArchiveMode.Read
                    )
                )
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        if (entry.Name.EndsWith("txt"))
                        {
                            byte[] result = new byte[entry.Length];
                            int count = 0;
                            //Extrahieren der Datei
                            using (Stream stream = entry.Open())
                            {
                                int read = stream.Read(result, 0, (int)entry.Length);
                                while (read > 0)
                                {
                                    count += read;
                                    read = stream.Read(result, count, (int)(entry.Length - count));
                                }
                                StringReader reader = new StringReader(System.Text.Encoding.UTF8.GetString(result));
                                String line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    int pos = line.IndexOf(":");
                                    if (pos > 0)
                                    {
                                        dict.Add(line.Substring(0, pos), line.Substring(pos + 1));
                                    }
                                }
                                // All four keys are required, and a missing one of any of them
                                // returns the same MissingInfo text.
                                if (!dict.ContainsKey("Applicationversion"))
                                {
                                    errorDescription = GuiHelper.GetString("MissingInfo");
                                    return false;
                                }
                                if (!dict.ContainsKey("SoftwareVersion"))
                                {
                                    errorDescription = GuiHelper.GetString("MissingInfo");
                                    return false;
                                }

                                if (!dict.ContainsKey("DefaultType"))
                                {
                                    errorDescription = GuiHelper.GetString("MissingInfo");
                                    return false;
                                }
                                if (!dict.ContainsKey("DefaultSubType"))
                                {
                                    errorDescription = GuiHelper.GetString("MissingInfo");
                                    return false;
                                }

                                int digit = 0;
                                // A version whose number after the last dot is 95 to 105 is
                                // refused; this is the range MCU5Update handles specially on the
                                // device. Example: "3.2.99" is refused and "3.2.106" passes.
                                if (Int32.TryParse(dict["SoftwareVersion"].Substring(dict["SoftwareVersion"].LastIndexOf(".") + 1), out digit))
                                {
                                    if (digit >= 95 && digit <= 105)
                                    {
                                        errorDescription = GuiHelper.GetString("UpdateMCU5DefectNotAllowed");
                                        return false;
                                    }
                                }

                                // These fields are set before the application-version check, so a
                                // file refused there still leaves its version and types in place.
                                FileSoftWareVersion = dict["SoftwareVersion"];
                                FiledefaultType = byte.Parse(dict["DefaultType"]);
                                FileDefaultSubType = byte.Parse(dict["DefaultSubType"]);
                                //Check if the Applicationversion is higher or equal to the app which is currently running
                                bool bIsNewer = false;

                                try
                                {
                                    // Compares dot-separated numbers from left to right; bIsNewer
                                    // ends true when the running application's version is equal to
                                    // or higher than the file's Applicationversion. Example: app
                                    // "2.1.0" against file "2.0.5" compares 2 with 2, then 1 > 0,
                                    // which gives true. App "1.9" against file "2.0" gives false.
                                    String appversionfile = dict["Applicationversion"];

                                    int sidx = 0;
                                    int fidx = appversionfile.IndexOf('.');
                                    int sidxapp = 0;
                                    int fidxapp = appVersion.IndexOf('.');


                                    // An application version without a dot never enters the loop,
                                    // so the file is refused.
                                    while (fidxapp >= 0)
                                    {
                                        // A file version with no dot is accepted without comparing
                                        // any numbers.
                                        if (fidx < 0)
                                        {
                                            bIsNewer = true;
                                            break;
                                        }

                                        Int32 numfile = Int32.Parse(appversionfile.Substring(sidx, fidx - sidx));
                                        Int32 numapp = Int32.Parse(appVersion.Substring(sidxapp, fidxapp - sidxapp));
                                        if (numapp < numfile)
                                        {
                                            bIsNewer = false;
                                            break;
                                        }
                                        else if (numapp > numfile)
                                        {
                                            bIsNewer = true;
                                            break;
                                        }

                                        // Once the file's last number has matched, the app counts
                                        // as at least as new. Example: "1.2" against "1.2" ends
                                        // here with true.
                                        if (fidx > appversionfile.Length - 2)
                                        {
                                            bIsNewer = true;
                                            break;
                                        }

                                        // When the app's last number has matched but the file has
                                        // more numbers, bIsNewer stays false. Example: app "1.2"
                                        // against file "1.2.1" is refused.
                                        if (fidxapp > appVersion.Length - 2)
                                        {
                                            break;
                                        }

                                        sidxapp = fidxapp + 1;
                                        sidx = fidx + 1;

                                        fidxapp = appVersion.IndexOf('.', sidxapp);
                                        fidx = appversionfile.IndexOf('.', sidx);

                                        // A missing next dot is replaced by the string length, so
                                        // the final number is compared too.
                                        if (fidxapp == -1)
                                            fidxapp = appVersion.Length;
                                        if (fidx == -1)
                                            fidx = appversionfile.Length;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A part that is not a number throws, and the file is refused
                                    // with ErrorCheckingAppVersion.
                                    errorDescription = GuiHelper.GetString("ErrorCheckingAppVersion");
                                    return false;
                                }

                                if (!bIsNewer)
                                {
                                    errorDescription = GuiHelper.GetString("NewerAppVersionRequired");
                                    return false;
                                }

                                //If the update file has a lesser App-version, then the file was marked as invalid
                            }
                        }
                    }
                }
                return true;
            }
            catch (IOException ioEx)
            {
                return false;
            }
        }

    }
}
