/*
 * Keeps the process-wide list of user profiles loaded from the user profile folder, plus a
 * favorite flag per profile that is persisted in a small text file. The lazily created singleton
 * loads the profile files on first access. Favorites load separately through Init, which should
 * run before any favorite is set, because each change rewrites the whole file from the in-memory
 * dictionary. Profiles enter the list from disk, from a given path, or in memory with replacement
 * by ID. Each addition except the startup load raises UserProfileAdded with the profile's string
 * form, and deleting removes a profile from both lists and, by default, its file.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using MCU_VI.Logic.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace MCU_VI.Logic.Control.Basic
{
    /// <summary>
    /// Singleton with lazy, lock-protected initialization, as per following:
    /// https://www.infoworld.com/article/3416759/4-ways-to-implement-singletons-in-c-sharp.html
    /// </summary>
    internal class ProfileManagement
    {
        /// <summary>
        /// Created on first access to Instance; the lock on MyObject keeps two threads that access
        /// it at the same time from building two instances.
        /// </summary>
        private static ProfileManagement MyInstance = null;
        private static object MyObject = new object();
        public static ProfileManagement Instance
        {
            get
            {
                lock (MyObject)
                {
                    if (MyInstance == null)
                    {
                        // Stored before loading profiles, so a failed load still leaves an
                        // instance, possibly partly filled, that later accesses return without
                        // retrying the load.
                        MyInstance = new ProfileManagement();

                        try
                        {
                            MyInstance.InitUserProfiles();
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Error int user profiles" + e.Message, "C:\\Entwicklung\\Vendor\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Control\\Basic\\ProfileManagement.cs");
                        }
                    }
                }
                return MyInstance;
            }
        }

        /// <summary>
        /// Nothing in this class adds to this list; DeleteUserProfile is the only member here that
        /// touches it.
        /// </summary>
        public List<BasicProfile> AvailableUserProfilesMainTerminal = new List<BasicProfile>();
        public List<BasicProfile> AvailableUserProfiles = new List<BasicProfile>();

        /// <summary>
        /// Maps a profile's InternalID to its favorite flag and mirrors Favs.txt, one line per
        /// entry written as the id, a semicolon and 1 or 0. Profiles with InternalID -1 are never
        /// stored.
        /// </summary>
        Dictionary<int, bool> FavoriteSettings = new Dictionary<int, bool>();

        private ProfileManagement()
        {
        }

        private bool CanAddUserProfiles
        {
            get
            {
                //User profiles can always be added, they don't need to be associated with a profile type
                return true;
            }
        }

        public event EventHandler<EventArgsProfileAdded> UserProfileAdded;

        /// <summary>
        /// Loads a profile from path and appends it to AvailableUserProfiles without checking for
        /// an equal ID, then raises UserProfileAdded. Returns false when Load yields null or
        /// anything throws; limitReached is always false here.
        /// </summary>
        public bool AddUserProfile(string path, out bool limitReached)
        {
            limitReached = false;

            try
            {
                BasicProfile bp = BasicProfile.Load(path);

                if (bp != null)
                {
                    AvailableUserProfiles.Add(bp);

                    UserProfileAdded?.Invoke(this, new EventArgsProfileAdded(bp.GetProfileAsString(true)));
                }
                else
                    return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removes a user profile from the profile lists and optionally deletes its file.
        /// </summary>
        /// <param name="p">Profile to be deleted</param>
        /// <param name="deleteFile">whether the user profile file is deleted too</param>
        public void DeleteUserProfile(BasicProfile p, bool deleteFile = true)
        {
            // Removal from both lists happens before the file delete, so if deleting the file
            // fails the profile stays out of the lists and the error is only logged, not thrown.
            try
            {
                if (AvailableUserProfiles.Contains(p))
                {
                    AvailableUserProfiles.Remove(p);
                }
                if (AvailableUserProfilesMainTerminal.Contains(p))
                {
                    AvailableUserProfilesMainTerminal.Remove(p);
                }


                // An empty FileLocation means there is no file to delete; passing deleteFile as
                // false leaves the file on disk.
                if (p.FileLocation != "" & deleteFile)
                {
                    File.Delete(p.FileLocation);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "delete user profiles failed: " + e.Message + ", " + e.StackTrace, "C:\\Entwicklung\\Vendor\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Control\\Basic\\ProfileManagement.cs");
            }
        }


        public bool GetIsFavorite(BasicProfile p)
        {
            // -1 marks a profile without a usable ID, which can never be a favorite.
            if (p.InternalID == -1)
            {
                return false;
            }

            // An ID missing from the dictionary counts as not favorite.
            return FavoriteSettings.ContainsKey(p.InternalID) && FavoriteSettings[p.InternalID] == true;
        }

        /// <summary>
        /// Copies the profile's own IsFavorite value into the dictionary and at once rewrites
        /// Favs.txt with every entry, so IsFavorite must be set on the profile before the call.
        /// </summary>
        public void SetIsFavorite(BasicProfile p)
        {
            if (p.InternalID == -1)
            {
                return;
            }

            if (FavoriteSettings.ContainsKey(p.InternalID))
            {
                FavoriteSettings[p.InternalID] = p.IsFavorite;
            }
            else
            {
                FavoriteSettings.Add(p.InternalID, p.IsFavorite);
            }

            SaveStandardFavorites();
        }

        public void SaveStandardFavorites()
        {
            StringBuilder s = new StringBuilder();

            foreach (int key in FavoriteSettings.Keys)
            {
                s.AppendLine(key.ToString() + ";" + (FavoriteSettings[key] == true ? "1" : "0"));
            }

            // Overwrites the whole file; if LoadStandardFavorites has not run first, entries from
            // an earlier session are replaced by only those set since.
            File.WriteAllText(PathFavsFile, s.ToString());
        }

        private string PathFavsFile => Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "Favs.txt");

        public void LoadStandardFavorites()
        {
            try
            {
                // Cleared first so a reload replaces rather than merges; a missing file leaves no
                // favorites.
                FavoriteSettings.Clear();

                if (!File.Exists(PathFavsFile))
                {
                    return;
                }

                string[] lines = File.ReadAllLines(PathFavsFile);

                foreach (string s in lines)
                {
                    // Each line must be a numeric id, a semicolon and a flag; any flag other than
                    // 1 reads as false, e.g. "7;1" sets 7 to true. An empty or malformed line or a
                    // repeated id throws, which stops loading and keeps only the entries read
                    // before it.
                    string[] arr = s.Split(';');
                    FavoriteSettings.Add(Int32.Parse(arr[0]), arr[1] == "1");
                }

                StringBuilder s2 = new StringBuilder();

                foreach (int key in FavoriteSettings.Keys)
                {
                    s2.Append(key.ToString() + ";" + (FavoriteSettings[key] == true ? "1" : "0"));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves into the user profile folder, creating it if needed. Returns false and logs on any
        /// exception; limitReached is always false.
        /// </summary>
        public bool SaveUserProfile(BasicProfile bp, out bool limitReached, bool overwrite = false)
        {
            limitReached = false;
            try
            {
                string dir = UserProfileDirectoryPath;

                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // A profile with a FileLocation keeps only that file's name, so a profile loaded
                // from elsewhere is written into this folder under its own name; otherwise the
                // name is the current date as yyyyMMdd followed by _User.xml.
                string filename = DateTime.Now.ToString("yyyyMMdd") + "_User.xml";
                if (bp.FileLocation != null && bp.FileLocation != "")
                {
                    filename = new FileInfo(bp.FileLocation).Name;
                }

                bp.Save(Path.Combine(dir, filename), true, overwrite);
            }
            catch (Exception)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTermError, "Saving user profile failed", "C:\\Entwicklung\\Vendor\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Control\\Basic\\ProfileManagement.cs");
                return false;
            }

            return true;
        }

        public bool UserProfileLimitReached
        {
            get
            {
                return false;
            }
        }

        public static string UserProfileDirectoryPath => Path.Combine(CommonFunctions.GetBasicUserDataFolderPath, "UserProfiles");

        /// <summary>
        /// Display saved user profiles.
        /// </summary>
        public void InitUserProfiles()
        {
            string filename = null;

            try
            {
                // Makes repeated calls a no-op once any profile is loaded; while the folder yields
                // no profiles, each call scans it again.
                if (AvailableUserProfiles.Count == 0)  // only once after program start
                {
                    string dir = UserProfileDirectoryPath;
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    string[] files = Directory.GetFiles(dir);

                    // Sorting by full path fixes the list order; for names of the form
                    // yyyyMMdd_User.xml that is date order.
                    Array.Sort(files);

                    foreach (string fname in files)
                    {
                        // filename is assigned before Load runs so the catch knows which file was
                        // being read.
                        BasicProfile prof = BasicProfile.Load(filename = fname);
                        if (prof != null)
                            AvailableUserProfiles.Add(prof);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log(Logger.LogLevel.ShortTerm, "Init user profiles failed: " + e.Message + ", " + e.StackTrace, "C:\\Entwicklung\\Vendor\\MCU6\\WPF\\MCU_VI\\MCU_VI\\MCU_VI\\Logic\\Control\\Basic\\ProfileManagement.cs");
                // A file whose load throws is deleted, and files after it in sorted order are not
                // loaded this time; Load returning null only skips the file. If the folder scan
                // itself fails, filename is still null and nothing is deleted.
                try
                {
                    if (filename != null)
                        File.Delete(filename);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Only AvailableUserProfiles is rescaled, not the main terminal list.
        /// </summary>
        internal void ScaleUserProfilesAccordingToDirection()
        {
            foreach (BasicProfile prof in AvailableUserProfiles)
            {
                prof.ScaleAccordingToRunningDirection();
            }
        }

        /// <summary>
        /// Loads favorites; Instance does not do this, so callers must invoke it themselves.
        /// </summary>
        internal void Init()
        {
            LoadStandardFavorites();
        }

        /// <summary>
        /// Replaces the first profile with the same ID, if any, appends b at the end and raises
        /// UserProfileAdded. Instance is this same object, since the constructor is private.
        /// </summary>
        internal void AddUserProfileToList(BasicProfile b)
        {
            //If the id is already in there, remove
            BasicProfile toRemove = null;

            foreach (BasicProfile p in AvailableUserProfiles)
            {
                if (p.ID == b.ID)
                {
                    toRemove = p;
                    break;
                }
            }

            if (toRemove != null)
            {
                Instance.AvailableUserProfiles.Remove(toRemove);
            }

            Instance.AvailableUserProfiles.Add(b);
            UserProfileAdded?.Invoke(this, new EventArgsProfileAdded(b.GetProfileAsString(true)));
        }

        /// <summary>
        /// Carries the added profile's string form as produced by GetProfileAsString(true).
        /// </summary>
        public class EventArgsProfileAdded : EventArgs
        {
            public string Profile;

            public EventArgsProfileAdded(string profile)
            {
                Profile = profile;
            }
        }
    }
}
