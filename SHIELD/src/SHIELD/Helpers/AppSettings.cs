/*
 * Static helpers: LockDb opens a file and keeps the stream in a static property for the life of
 * the process, and GetValueForKey reads one appSettings value from an external config file,
 * returning an empty string on any failure.
 */
using System;
using System.Configuration;
using System.IO;

namespace SHIELD.Helpers
{
    public class AppSettings
    {
        /// <summary>
        /// The stream is never closed here. Keeping the reference holds the file open;
        /// FileShare.ReadWrite still lets others read and write it.
        /// </summary>
        private static FileStream PropLockDb { get; set; }

        /// <summary>
        /// Returns false and clears the stored stream when the file cannot be opened, for example
        /// when it does not exist, since FileMode.Open does not create it.
        /// </summary>
        public static bool LockDb(string dbPath)
        {
            try
            {
                PropLockDb = new FileStream(dbPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                return true;
            }
            catch (Exception)
            {
                PropLockDb = null;
                return false;
            }
        }

        public static string GetValueForKey(string FileName, string Key)
        {
            string ret = "";
            try
            {
                var configFile = new ExeConfigurationFileMap();
                // A name that does not resolve from the working directory is retried next to the
                // executable, for example "App2.config" becomes BaseDirectory plus "App2.config".
                if (!File.Exists(FileName))
                {
                    configFile.ExeConfigFilename = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, FileName);
                }
                else
                    configFile.ExeConfigFilename = FileName;


                Configuration cConfigurationManager = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);


                AppSettingsSection appSettings = (AppSettingsSection)cConfigurationManager.GetSection("appSettings");

                KeyValueConfigurationElement getVal = appSettings.Settings[Key];
                // A missing key gives a null element, and the exception that follows is caught
                // below, so the caller gets "".
                ret = getVal.Value;


            }
            catch (Exception)
            {
                ret = "";
            }

            return ret;
        }

    }

}
