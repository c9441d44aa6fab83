/*
 * Brings an installed package folder in line with a newer copy and keeps media records in step
 * with it. CompareDirectories walks both trees: it deletes old subfolders missing from the new
 * tree and drops their media entries, recurses into shared subfolders, creates and fills missing
 * ones through CopyDirectoryContents, then deletes stale files and copies every new file across.
 * Each .eub folder that gets created also gets a media record, and stored paths are made relative
 * by cutting CurrentPackagePath out of the full path, so that property must be set before either
 * method runs. The remaining types are plain data holders and a WPF attached property.
 */
using SHIELD;
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace SMP_WINDOWS
{
    public partial class Adapter : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Makes oldPackagePath match newPackagePath in place, except inside .eub folders that
        /// exist on both sides, which are left as they are. Phases run in a fixed order: removed
        /// folders, then added or shared folders, then files. An exception in any phase stops the
        /// walk there and is rethrown, so changes already made stay on disk.
        /// </summary>
        private void CompareDirectories(string oldPackagePath, string newPackagePath, TBL_ONLINE_PACKAGE package, string token)
        {
            try
            {
                string oldpath;
                DirectoryInfo oldDir = new DirectoryInfo(oldPackagePath);
                DirectoryInfo newDir = new DirectoryInfo(newPackagePath);

                // Check for deleted directories
                foreach (DirectoryInfo oldSubDir in oldDir.GetDirectories())
                {

                    try
                    {
                        // Folders are matched by name only; GetDirectories returned an array, so
                        // deleting from disk while looping doesn't change what the loop visits.
                        string correspondingNewPath = Path.Combine(newPackagePath, oldSubDir.Name);
                        if (!Directory.Exists(correspondingNewPath))
                        {
                            oldSubDir.Delete(true);
                            Utils.LogFile("Directory deleted.", oldSubDir.Name, "");

                            // The key is the full path with CurrentPackagePath cut out;
                            // String.Replace throws if that property is null or empty. Example:
                            // with CurrentPackagePath C:\Pkg and folder C:\Pkg\Maths\Unit1.eub,
                            // oldpath becomes \Maths\Unit1.eub.
                            oldpath = oldSubDir.FullName.Replace(CurrentPackagePath, "");
                            // A .eub folder is passed by its exact relative path with false; any
                            // other folder goes through the else branch.
                            if (oldpath.EndsWith(".eub"))
                            {
                                DB_Helper.getInstance().DeleteMedia(oldpath, false);
                            }
                            else
                            {
                                // A non-.eub folder is passed as a prefix ending in a backslash
                                // with true, e.g. \Maths\ for C:\Pkg\Maths.
                                oldpath += "\\";
                                DB_Helper.getInstance().DeleteMedia(oldpath, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs here and rethrows; the outer catch of this same call then logs the
                        // exception a second time.
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                        throw;
                    }
                }

                // Check for new directories and files
                foreach (DirectoryInfo newSubDir in newDir.GetDirectories())
                {
                    try
                    {
                        string correspondingOldPath = Path.Combine(oldPackagePath, newSubDir.Name);
                        if (Directory.Exists(correspondingOldPath))
                        {
                            // A .eub folder present on both sides is not recursed into, so files
                            // changed inside it are not copied; only a brand-new .eub folder
                            // receives content.
                            if (!newSubDir.Name.EndsWith(".eub"))
                            {
                                // The nested call gets the same package and token; an exception
                                // from it is logged by its own outer catch, then by the catch
                                // here, then by this call's outer catch.
                                CompareDirectories(correspondingOldPath, newSubDir.FullName, package, token);
                            }
                        }
                        else
                        {
                            // The folder is created under the old tree first so
                            // CopyDirectoryContents has a destination to copy into; the record for
                            // a .eub folder is written only after its contents are copied.
                            DirectoryInfo newdir = Directory.CreateDirectory(correspondingOldPath);
                            CopyDirectoryContents(newSubDir.FullName, correspondingOldPath, package, token);
                            if (newdir.Name.EndsWith(".eub"))
                            {
                                MediaRecord mr = new MediaRecord();
                                // filePath is relative with no trailing backslash, e.g.
                                // \Maths\Unit1.eub, and title drops the extension, giving Unit1.
                                mr.filePath = newdir.FullName.Replace(CurrentPackagePath, "");
                                mr.title = Path.GetFileNameWithoutExtension(newdir.FullName);
                                mr.thumbname = "";
                                // Each new record takes its key from Utils.GetMACAddress(null) and
                                // starts with reviewCount -1.
                                mr.key = Utils.GetMACAddress(null);
                                mr.token = token;
                                mr.enabled = true;
                                // getPackageID runs once for each new .eub folder, using
                                // package_name and CurrentPackagePath.
                                mr.PackageID = DB_Helper.getInstance().getPackageID(package.package_name, CurrentPackagePath);
                                mr.reviewCount = -1;
                                DB_Helper.getInstance().addMediaItemToDB(mr);
                                Utils.LogFile("Media record saved", mr.filePath, "");
                            }
                            Utils.LogFile("Directory created", newdir.FullName, "");
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                        throw;
                    }
                }

                // Check for deleted, new and changed files
                foreach (FileInfo oldFile in oldDir.GetFiles())
                {
                    // Files are matched by name only; an old file with no same-named file in the
                    // new folder is deleted.
                    if (!File.Exists(Path.Combine(newPackagePath, oldFile.Name)))
                        oldFile.Delete();
                }
                // Every new file is copied over with overwrite on, changed or not; no sizes, dates
                // or contents are compared.
                foreach (FileInfo newFile in newDir.GetFiles())
                {
                    newFile.CopyTo(Path.Combine(oldPackagePath, newFile.Name), true);
                }
            }
            catch (Exception ex)
            {
                // The update's caller reports the failure; running the update again finishes it.
                Utils.LogFile(ex.Message, ex.ToString(), "");
                throw;
            }
        }

        /// <summary>
        /// Copies sourceDir's files and subfolders into destinationDir, which must already exist
        /// because files are copied into it before any folder is created. Unlike CompareDirectories
        /// it does recurse into .eub folders, and it writes a media record for each .eub subfolder
        /// it creates at any depth. It has no catch, so the first failure propagates to
        /// CompareDirectories.
        /// </summary>
        private void CopyDirectoryContents(string sourceDir, string destinationDir, TBL_ONLINE_PACKAGE package, string token)
        {
            DirectoryInfo source = new DirectoryInfo(sourceDir);
            DirectoryInfo destination = new DirectoryInfo(destinationDir);


            // Copy files to the corresponding destination directory.
            foreach (FileInfo file in source.GetFiles())
            {
                string newFilePath = Path.Combine(destination.FullName, file.Name);
                // With overwrite on, an existing file of that name is replaced instead of raising
                // IOException.
                file.CopyTo(newFilePath, true);
            }

            // Recursively copy directories and their contents.
            foreach (DirectoryInfo subDir in source.GetDirectories())
            {
                DirectoryInfo newSubDir = Directory.CreateDirectory(Path.Combine(destinationDir, subDir.Name));
                // Here the record is saved before the recursive call below copies the folder's
                // contents, the reverse of the order used in CompareDirectories.
                if (newSubDir.Name.EndsWith(".eub"))
                {
                    MediaRecord mr = new MediaRecord();
                    mr.filePath = newSubDir.FullName.Replace(CurrentPackagePath, "");
                    mr.title = Path.GetFileNameWithoutExtension(newSubDir.FullName);
                    mr.thumbname = "";
                    mr.key = Utils.GetMACAddress(null);
                    mr.token = token;
                    mr.enabled = true;
                    mr.PackageID = DB_Helper.getInstance().getPackageID(package.package_name, CurrentPackagePath);
                    mr.reviewCount = -1;
                    DB_Helper.getInstance().addMediaItemToDB(mr);
                    Utils.LogFile("Media record saved", mr.filePath, "");
                }
                CopyDirectoryContents(subDir.FullName, newSubDir.FullName, package, token);
            }
        }


        #region other

        /// <summary>
        /// Static, so one count is shared by every Adapter window.
        /// </summary>
        private static int importCount = 0;

        /// <summary>
        /// Public and static, so any code can read or set it and the value is shared across all
        /// windows.
        /// </summary>
        public static bool isPopUpActive = false;

        /// <summary>
        /// The folder that holds the package being worked on.
        /// </summary>
        public string CurrentPackagePath { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion other

        #region "Control event handlers"

        /// <summary>
        /// Static and starting at 1, shared by every Adapter instance.
        /// </summary>
        private static int Count = 1;




        #endregion "Control event handlers"


    }



    /// <summary>
    /// studentInfo, deviceInfo and securityInfo use public fields rather than properties and are
    /// grouped together by offlinePkgInfoss.
    /// </summary>
    public class studentInfo
    {
        public string name;
        public string emailId;
        public string contactNumber;
    }

    public class deviceInfo
    {
        public string brand;
        public string model;
        public string os;
        public string macAddress;
    }

    public class securityInfo
    {
        public string token;
        public string secretKey;
    }

    public class offlinePkgInfoss
    {
        /// <summary>
        /// Each of the three fields starts null until assigned.
        /// </summary>
        public studentInfo studentInfo;
        public deviceInfo deviceInfo;
        public securityInfo securityInfo;
    }

    public static class FilePathClass
    {
        /// <summary>
        /// Registers an attached string property named FilePath, default null, that any UIElement
        /// can carry. The XAML loader finds the GetFilePath and SetFilePath pair by that name, so
        /// the registered name and the method names must stay in step.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty =
        DependencyProperty.RegisterAttached(
        "FilePath",                         // Name of the property
        typeof(string),                     // Data Type of the attribute
        typeof(FilePathClass),               // Name of the static class that stores this property name
                                            // Attribute Property Metadata    
        new FrameworkPropertyMetadata(null) // Default Value
        );

        public static string GetFilePath(UIElement element)
        {
            if (element == null) throw new ArgumentNullException("element");

            // Returns null for an element that never had a value set, from the null default; a
            // null element throws before this point.
            return (string)element.GetValue(FilePathProperty);
        }

        public static void SetFilePath(UIElement element, string value)
        {
            if (element == null) throw new ArgumentNullException("element");

            element.SetValue(FilePathProperty, value);
        }
    }





    /// <summary>
    /// Mirrors a few FileInfo members with setters limited to this assembly; length is a uint
    /// field, so it can't hold more than 4,294,967,295.
    /// </summary>
    internal class FileInfo_Class
    {
        public string DirectoryName { get; internal set; }

        public string Extension { get; internal set; }

        public string FullName { get; internal set; }

        public string Name { get; internal set; }

        internal uint length;
    }

    public class DrivesClass
    {
        public string path { get; set; }
        public string ShortPath { get; set; }
        public bool hasIt { get; set; }
        public string name { get; set; }
        public string Expiresin { get; set; }
        public bool Expiresinvalidity { get; set; }
        public string validity { get; set; }
        public bool validityVisibility { get; set; }

        /// <summary>
        /// Defaults to false, so a new entry counts as not expired until set otherwise.
        /// </summary>
        public bool IsPackageExpired
        {
            get;set;
        } = false;

        public string thumbnailPath { get; set; }
    }

    public class clsRecommendations
    {
        public int RecommendationType { get; set; }

        public string Text { get; set; }
    }

    public class UpgradeFile
    {
        public string FullName { get; set; }
        public string Category { get; set; }
        public bool UpgradeStatus { get; set; }
    }
}
