/*
 * Plain data types for the local database: static string constants name each table's columns, and
 * the classes carry rows in memory. The constants and the properties are separate sets, so code
 * that reads or writes a table must take column names from the COLUMN_NAMES classes or the
 * MediaRecord constants, not from property names.
 */
namespace SHIELD.Helpers
{
    /// <summary>
    /// One row of the media table: a package file, its key and token and its reading progress.
    /// </summary>
    public class MediaRecord
    {
        /// <summary>
        /// The spellings differ from the properties below, for example the fileName column beside
        /// the filePath property, so a renamed column needs its constant changed here.
        /// </summary>
        public static readonly string ID = "ID";
        public static readonly string FILENAME = "fileName";
        public static readonly string KEY = "key";
        public static readonly string TOKEN = "token";
        public static readonly string THUMBNAME = "thumbname";
        public static readonly string TOTAL_DURATION = "TotalDuration";
        public static readonly string COMPLETED_DURATION = "CompletedDuration";
        public static readonly string REVIEW_COUNT = "ReviewCount";
        public static readonly string NAME = "name";
        public static readonly string ENABLED = "enabled";
        public static readonly string Package_ID = "PackageID";

        public string filePath { get; set; }
        public string title { get; set; }
        public string key { get; set; }
        public string token { get; set; }
        public string thumbname { get; set; }
        /// <summary>
        /// enabled stays false and PackageID stays 0 until they are set.
        /// </summary>
        public bool enabled { get; set; }
        public int PackageID { get; set; }
        public int totalDuration { get; set; }
        public int completedDuration { get; set; }
        /// <summary>
        /// -1 until the file has been read to its end once.
        /// </summary>
        public int reviewCount { get; set; } = -1;
    }

    /// <summary>
    /// Token has no fields or properties of its own; it only groups column names.
    /// </summary>
    internal class Token
    {
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string TOKEN = "TOKEN";
            public static readonly string SECURITY_KEY = "SECURITY_KEY";
            public static readonly string ActivationCode = "ActivationCode";
            public static readonly string IsLicenseEnabled = "IsLicenseEnabled";
            public static readonly string PkgDeviceConnectedToServerOn = "PkgDeviceConnectedToServerOn";
            public static readonly string PackageID = "PackageID";
        }
    }

    /// <summary>
    /// An imported package; the dates are epoch milliseconds as text.
    /// </summary>
    public class Package
    {
        /// <summary>
        /// The enums name the 0 and 1 values of the IS_PACKAGE_EXPIRED and IS_QUESTION_BANK_ADDED
        /// columns; the class has no property for either.
        /// </summary>
        public enum IsPackageExpired { False = 0, True = 1 }
        public enum IsQuestionBankAdded { False = 0, True = 1 }

        /// <summary>
        /// Private and read through getId; it is 0 when the constructor call leaves it out.
        /// </summary>
        private readonly int id;
        public string Name { get; }
        public string Path { get; }
        public string AddedOn { get; }
        public bool Enabled { get; }
        public string Cid { get; }
        public string StartDate { get; }
        public string ExpiryDate { get; }

        /// <summary>
        /// No property has a setter, so every value is fixed here and a changed package needs a new
        /// instance.
        /// </summary>
        public Package(string name, string path, string addedOn, bool enabled, string cid, string startDate, string expiryDate, int id = 0)
        {
            Name = name;
            Path = path;
            AddedOn = addedOn;
            Enabled = enabled;
            Cid = cid;
            StartDate = startDate;
            ExpiryDate = expiryDate;
            this.id = id;
        }

        public int getId() => id;

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string NAME = "Name";
            public static readonly string PATH = "Path";
            public static readonly string ADDED_ON = "ADDED_ON";
            public static readonly string CID = "CID";
            public static readonly string START_DATE = "START_DATE";
            public static readonly string EXPIRY_DATE = "EXPIRY_DATE";
            public static readonly string IS_PACKAGE_EXPIRED = "IS_PACKAGE_EXPIRED";
            public static readonly string IS_QUESTION_BANK_ADDED = "IS_QUESTION_BANK_ADDED";
            /// <summary>
            /// OpenLimit and OriginalOpenLimit are columns with no matching property in this class.
            /// </summary>
            public static readonly string OpenLimit = "OpenLimit";
            public static readonly string OriginalOpenLimit = "OriginalOpenLimit";
        }
    }

    /// <summary>
    /// The student signed in on this device (PROFILE_TABLE).
    /// </summary>
    public class StudentProfile
    {
        /// <summary>
        /// Login ID and name are fixed once built; only the password can change, through
        /// setPassword.
        /// </summary>
        private readonly string loginID;
        private readonly string name;
        private string password;

        public StudentProfile(string loginID, string name, string password)
        {
            this.loginID = loginID;
            this.name = name;
            this.password = password;
        }

        public string getLoginID() => loginID;
        public string getName() => name;
        public string getPassword() => password;
        public void setPassword(string value) => password = value;
    }

    /// <summary>
    /// One line of a dashboard breakdown; pValue is a whole percentage.
    /// </summary>
    public class ProgressModel
    {
        public string pTitle { get; set; }
        public string pType { get; set; }
        public string pValue { get; set; }
        public string pComp_id { get; set; }
        public string pSub_id { get; set; }
        public string pTop_id { get; set; }
        /// <summary>
        /// Starts true, so a new line hides its toggler until the caller sets it false.
        /// </summary>
        public bool pHideToggler { get; set; } = true;
    }

    /// <summary>
    /// Numeric type codes; each pairs by name with an extension in FileTypesExtension, so mp4 is
    /// code 2 here and ".eub" there.
    /// </summary>
    public static class FileTypes
    {
        public const int pdf = 1;
        public const int mp4 = 2;
        public const int swf = 3;
        public const int epub = 4;
        public const int xml = 5;
        public const int mp3 = 6;
    }

    /// <summary>
    /// The extensions of the encrypted package files; a video is a folder ending in .eub.
    /// </summary>
    public static class FileTypesExtension
    {
        public const string pdf = ".epd";
        public const string mp4 = ".eub";
        public const string swf = ".ewf";
        public const string epub = ".epb";
        public const string xml = ".exm";
        public const string mp3 = ".eum";
    }
}
