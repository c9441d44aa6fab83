using zenmelor.decrypter.utils;
using Finisar.SQLite;
using SHIELD;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;

namespace SMP_WINDOWS
{
    partial class DB_Helper
    {
        private static DB_Helper dbHelper = null;
        static readonly string localAppData =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static readonly string SHIELD_METADATA_DB = Path.Combine(localAppData, "SHIELD_METADATA.db");
        private static readonly string ispw_DB = Path.Combine(localAppData, "ispw.db");
        /// <summary>
        /// Read once at type initialization, with dots removed and the value lowercased, so a value
        /// of "My.App" gives a database file named ispw_myapp.db under local application data.
        /// </summary>
        private static string AppDisplayName = Helpers.AppSettings.GetValueForKey("App2.config", "AppDbName").Replace(".", "").ToLower();
        static readonly string DB_NAME = Path.Combine(localAppData, $"ispw_{AppDisplayName}.db");
        public static readonly String MEDIA_TABLE_NAME = "media";
        public static readonly String TOKENS_TABLE_NAME = "TOKENS_TABLE";
        public static readonly String IMPORTED_PACKAGES_TABLE_NAME = "IMPORTED_PACKAGES_TABLE";
        public static readonly string PROFILE_TABLE_NAME = "PROFILE_TABLE";
        public static readonly string SERVER_SETTINGS_TABLE_NAME = "SERVER_SETTINGS_TABLE";
        public static readonly string TBL_COPY_STATUS = "CopyStatus";

        public static readonly string sCOMPANY_TABLE = "COMPANY_TABLE";
        public static readonly string sCOMPETITION_RANKS_TABLE = "COMPETITION_RANKS_TABLE";
        public static readonly string sCOMPETITION_TABLE = "COMPETITION_TABLE";
        public static readonly string sGCM_SUBSCRIBED_TOPIC_TABLE = "GCM_SUBSCRIBED_TOPIC_TABLE";
        public static readonly string sHIERARCHY_TABLE = "HIERARCHY_TABLE";
        public static readonly string sQUESTIONS_TABLE = "QUESTIONS_TABLE";
        public static readonly string sQUESTION_BANK_TABLE = "QUESTION_BANK_TABLE";
        public static readonly string sQUESTION_OPTIONS_TABLE = "QUESTION_OPTIONS_TABLE";
        public static readonly string sSUBJECTS_TABLE = "SUBJECTS_TABLE";
        public static readonly string sSUB_TOPICS_TABLE = "SUB_TOPICS_TABLE";
        public static readonly string sTESTS_SCORES_TABLE = "TESTS_SCORES_TABLE";
        public static readonly string sTESTS_TABLE = "TESTS_TABLE";
        public static readonly string sTOPICS_TABLE = "TOPICS_TABLE";
        public static readonly string sTBL_PACKAGE_PATHS = "TBL_PACKAGE_PATHS";
        public static readonly string sTBL_METADATA = "TBL_METADATA";
        public static readonly string sTBL_UPGRADE_HISTORY = "TBL_UPGRADE_HISTORY";
        public static readonly string sTBL_LIVE_STREAM = "TBL_LIVE_STREAM";
        public static readonly string sTBL_SCREEN_CAPTURE_APPS = "TBL_SCREEN_CAPTURE_APPS";
        public static readonly string sTBL_ONLINE_PACKAGES = "TBL_ONLINE_PACKAGES";

        /// <summary>
        /// ReviewCount and PackageID default to -1 and CompletedDuration to 0. The bulk insert
        /// never writes these duration and count columns, so new rows carry these defaults. The
        /// SELECT in Get_media_by_packageName uses literal column names that must match the
        /// MediaRecord constants used here.
        /// </summary>
        static string createMediaTable = "create table " + MEDIA_TABLE_NAME +
            " ( " + MediaRecord.ID + " INTEGER PRIMARY KEY, " +
            " " + MediaRecord.FILENAME + " TEXT, " +
            " " + MediaRecord.KEY + " TEXT, " +
            " " + MediaRecord.TOKEN + " VARCHAR(30), " +
            " " + MediaRecord.THUMBNAME + " TEXT, " +
            " " + MediaRecord.TOTAL_DURATION + " INTEGER, " +
            " " + MediaRecord.COMPLETED_DURATION + " INTEGER DEFAULT 0, " +
            " " + MediaRecord.REVIEW_COUNT + " INTEGER DEFAULT -1, " +
            " " + MediaRecord.NAME + " TEXT, " +
            " " + MediaRecord.ENABLED + " INTEGER, " +
            " " + MediaRecord.Package_ID + " INTEGER DEFAULT -1)";
        static string createTokensTable = "create table " + TOKENS_TABLE_NAME + "(" +
                                                Token.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                                Token.COLUMN_NAMES.TOKEN + " TEXT NOT NULL, " +
                                                Token.COLUMN_NAMES.SECURITY_KEY + " TEXT, " +
                                                Token.COLUMN_NAMES.ActivationCode + " TEXT NULL, " +
                                                Token.COLUMN_NAMES.IsLicenseEnabled + " BOOLEAN DEFAULT TRUE, " +
                                                Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " TEXT NULL, " +
                                                Token.COLUMN_NAMES.PackageID + " INTEGER NULL" + ")";

        /// <summary>
        /// Name is UNIQUE, so a lookup by package name matches at most one package row.
        /// </summary>
        static string createImportedPackagesTable = "create table " + IMPORTED_PACKAGES_TABLE_NAME + "(" +
                                                Package.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                                Package.COLUMN_NAMES.NAME + " TEXT UNIQUE NOT NULL, " +
                                                Package.COLUMN_NAMES.PATH + " TEXT, " +
                                                Package.COLUMN_NAMES.ADDED_ON + " TEXT, " +
                                                Package.COLUMN_NAMES.CID + " TEXT, " +
                                                Package.COLUMN_NAMES.START_DATE + " TEXT, " +
                                                Package.COLUMN_NAMES.EXPIRY_DATE + " TEXT, " +
                                                Package.COLUMN_NAMES.IS_PACKAGE_EXPIRED + " INTEGER NOT NULL DEFAULT " + (int)Package.IsPackageExpired.False + ", " +
                                                Package.COLUMN_NAMES.IS_QUESTION_BANK_ADDED + " INTEGER NOT NULL DEFAULT " + (int)Package.IsQuestionBankAdded.False + ", " +
                                                Package.COLUMN_NAMES.OpenLimit+ " INTEGER NOT NULL DEFAULT " + (int)0 + ", " +
                                                Package.COLUMN_NAMES.OriginalOpenLimit + " INTEGER NOT NULL DEFAULT " + (int)0 + ")";
        static string createCOMPANY_TABLE = "CREATE TABLE " + sCOMPANY_TABLE +
                                            "(" + COMPANY_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                            COMPANY_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL)";
        static string createCOMPETITION_TABLE = "CREATE TABLE " + sCOMPETITION_TABLE + "(" +
                                    COMPETITION_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    COMPETITION_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL, " +
                                    COMPETITION_TABLE.COLUMN_NAMES.CompanyID + " INTEGER, " +
                                    COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                                    COMPETITION_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0', " +
                                    "FOREIGN KEY(" + COMPETITION_TABLE.COLUMN_NAMES.CompanyID + ") REFERENCES " + sCOMPANY_TABLE + "(" + COMPANY_TABLE.COLUMN_NAMES.ID + ") " +
                                    ")";
        static string createQUESTION_BANK_TABLE = "CREATE TABLE " + sQUESTION_BANK_TABLE + " ( " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Question + " TEXT, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Type + " INTEGER, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel + " INTEGER, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Year + " INTEGER, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks + " REAL, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks + " REAL, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Answer + " TEXT, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue + " TEXT, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Duration + " REAL, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage + " BOOLEAN, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath + " TEXT, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage + " BOOLEAN, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation + " TEXT, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath + " TEXT, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled + " BOOLEAN DEFAULT 1, " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID + " INTEGER)";
        static string createSUBJECTS_TABLE = "CREATE TABLE " + sSUBJECTS_TABLE + "(" +
                                    SUBJECTS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    SUBJECTS_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL, " +
                                     SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID + " INTEGER, " +
                                    SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                                    SUBJECTS_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0', " +
                                    "FOREIGN KEY(" + SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID + ") REFERENCES " + sCOMPETITION_TABLE + "(" + COMPETITION_TABLE.COLUMN_NAMES.ID + ") " +
                                    ")";
        static string createSUB_TOPICS_TABLE = "CREATE TABLE " + sSUB_TOPICS_TABLE + "(" +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL, " +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID + " INTEGER, " +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0', " +
                                    "FOREIGN KEY(" + SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID + ") REFERENCES " + sTOPICS_TABLE + "(" + TOPICS_TABLE.COLUMN_NAMES.ID + ") " +
                                    ")";
        static string createTBL_PACKAGE_PATHS = "CREATE TABLE " + sTBL_PACKAGE_PATHS + "(" +
                                    TBL_PACKAGE_PATHS.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    TBL_PACKAGE_PATHS.COLUMN_NAMES.PATH + " TEXT NOT NULL" + 
                                    ")";

        /// <summary>
        /// These two config values are spliced unquoted into the TBL_METADATA DDL as column
        /// defaults, so they must be valid SQL literals. They are declared above createTBL_METADATA
        /// because static initializers in one file run in textual order. Moving them below would
        /// leave them null when the DDL string is built.
        /// </summary>
        private static string MaxScreenSize = Helpers.AppSettings.GetValueForKey("App2.config", "MaxScreenSize");
        private static string MultiMonitorsAllowed = Helpers.AppSettings.GetValueForKey("App2.config", "MultiMonitorsAllowed");
        static string createTBL_METADATA = "CREATE TABLE " + sTBL_METADATA + "(" +
                                    TBL_METADATA.COLUMN_NAMES.AppVersion + " DOUBLE DEFAULT 0, " +
                                    TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + " BOOLEAN DEFAULT TRUE, " +
                                    TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + " TEXT NULL, " +
                                    TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + " TEXT NULL, " +
                                    TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + " TEXT NULL, " +
                                    TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + " BOOLEAN DEFAULT FALSE, " +
                                    TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + " INT DEFAULT -1, " +
                                    TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled + " BOOLEAN DEFAULT " + MultiMonitorsAllowed + ", " +
                                    TBL_METADATA.COLUMN_NAMES.Max_Screen_Size + " INT DEFAULT " + MaxScreenSize + ", " +
                                    TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn + " TEXT NULL, " +
                                    TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn + " TEXT NULL, " +
                                    TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn + " TEXT NULL " +
                                    ")";
        static string createTBL_LIVE_STREAM = "CREATE TABLE " + sTBL_LIVE_STREAM + "(" +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.liveId + " TEXT NOT NULL, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.subject + " TEXT NULL, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.description + " TEXT NULL, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.date + " TEXT NULL, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.timeFrom + " TEXT NULL, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.timeTo + " TEXT NULL, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.sourceProvider + " TEXT NOT NULL, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.liveUrl + " TEXT NULL, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.status + " INTEGER DEFAULT 0, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.playerUrl + " TEXT NULL, " +
                                    Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.pId + " INTEGER NOT NULL " +
                                    ")";
        static string createTBL_SCREEN_CAPTURE_APPS = "CREATE TABLE " + sTBL_SCREEN_CAPTURE_APPS + "(" +
                                    Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.Id + " INTEGER NOT NULL, " +
                                    Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName + " TEXT NOT NULL " +
                                    ")";

        static string createTBL_ONLINE_PACKAGES = "CREATE TABLE " + sTBL_ONLINE_PACKAGES + "(" +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id + " INTEGER PRIMARY KEY , " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey + " TEXT NULL " +
                                    ")";
        /// <summary>
        /// Returns every media row of the named package, with key and token as stored (the Base64
        /// form written by the bulk insert). NULL columns become "", false or 0. This includes
        /// ReviewCount, even though its column default is -1. On an exception the error is logged,
        /// and the rows read before the failure are still returned.
        /// </summary>
        public List<MediaRecord> Get_media_by_packageName(string packageName)
        {
            List<MediaRecord> mediaRecords = new List<MediaRecord>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString2))
                {
                    conn.Open();
                    // The WHERE filter on the joined package name drops media rows with no
                    // matching package, despite the LEFT JOIN. Quotes in the name are doubled so
                    // that a name like O'Neil still forms one string literal.
                    string rawQuery = $@"SELECT media.fileName, media.name, media.key, media.token, media.enabled, media.PackageID, media.TotalDuration
                                            , media.CompletedDuration, media.ReviewCount 
                                                FROM media 
                                                LEFT JOIN IMPORTED_PACKAGES_TABLE 
                                                ON IMPORTED_PACKAGES_TABLE.ID = media.PackageID WHERE IMPORTED_PACKAGES_TABLE.Name = '{EscapeSqlText(packageName)}';";
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = (rawQuery);

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                MediaRecord media = new MediaRecord
                                {
                                    filePath = Convert.ToString((reader["fileName"] == DBNull.Value) ? "" : reader["fileName"]),
                                    title = Convert.ToString((reader["name"] == DBNull.Value) ? "" : reader["name"]),
                                    key = Convert.ToString((reader["key"] == DBNull.Value) ? "" : reader["key"]),
                                    token = Convert.ToString((reader["token"] == DBNull.Value) ? "" : reader["token"]),
                                    enabled = Convert.ToBoolean((reader["enabled"] == DBNull.Value) ? false : reader["enabled"]),
                                    PackageID = Convert.ToInt32((reader["PackageID"] == DBNull.Value) ? 0 : reader["PackageID"]),
                                    totalDuration = Convert.ToInt32((reader["TotalDuration"] == DBNull.Value) ? 0 : reader["TotalDuration"]),
                                    completedDuration = Convert.ToInt32((reader["CompletedDuration"] == DBNull.Value) ? 0 : reader["CompletedDuration"]),
                                    reviewCount = Convert.ToInt32((reader["ReviewCount"] == DBNull.Value) ? 0 : reader["ReviewCount"])
                                };

                                mediaRecords.Add(media);

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            return mediaRecords;
        }

        /// <summary>
        /// Returns true only when at least one row was removed. It returns false when nothing
        /// matched or an exception was logged, including a null filename, because StartsWith is
        /// called before isSubject is checked.
        /// </summary>
        public bool DeleteMedia(string filename, bool isSubject)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString2))
                {
                    conn.Open();
                    string rawQuery = "";
                    // In exact mode the stored paths are compared with a leading backslash, so
                    // "a.mp4" becomes "\a.mp4". In subject mode the text is used as given.
                    if (!filename.StartsWith("\\") && !isSubject)
                    {
                        filename = "\\" + filename;
                    }
                    string escapedFilename = EscapeSqlText(filename);
                    // Subject mode deletes every row whose fileName contains the text anywhere.
                    // Any % or _ in the text acts as a LIKE wildcard.
                    rawQuery = isSubject ? $"DELETE FROM media WHERE fileName LIKE '%{escapedFilename}%';" : $"DELETE FROM media WHERE fileName = '{escapedFilename}';";
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = (rawQuery);
                        int rowsAffected = command.ExecuteNonQuery();

                        if (rowsAffected > 0)
                        {
                            return true;
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Builds one multi-statement command and runs it in a single transaction, so the batch is
        /// stored entirely or not at all. Key and token are encrypted with this machine's MAC
        /// address and stored as Base64, so the stored values are tied to the address
        /// Utils.GetMACAddress reports.
        /// </summary>
        public Boolean InsertMediaItemBulkForPackage(IReadOnlyList<MediaRecord> mediaRecords)
        {
            try
            {
                // Encryption happens before the connection is opened. A failure here is caught by
                // the outer handler, and nothing is written.
                string macAddress = Utils.GetMACAddress();
                StringBuilder insertQueryBuilder = new StringBuilder();
                for (int i = 0; i < mediaRecords.Count; ++i)
                {
                    MediaRecord mediaRecord = mediaRecords[i];
                    string encryptedKey = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(mediaRecord.key, macAddress));
                    string encryptedToken = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(mediaRecord.token, macAddress));
                    insertQueryBuilder.Append("INSERT INTO media (");
                    insertQueryBuilder.Append(MediaRecord.FILENAME + ", "
                        + MediaRecord.NAME + ", " + MediaRecord.THUMBNAME + ", " + MediaRecord.KEY + ", "
                        + MediaRecord.TOKEN + ", " + MediaRecord.ENABLED + ", " + MediaRecord.Package_ID);
                    // PackageID is written as a quoted string. SQLite's INTEGER column affinity
                    // stores a numeric text like '5' as the integer 5. A null title, path or
                    // thumbname becomes an empty string through interpolation, not NULL.
                    insertQueryBuilder.Append($@") VALUES ('{EscapeSqlText(mediaRecord.filePath)}', '{EscapeSqlText(mediaRecord.title)}', '{EscapeSqlText(mediaRecord.thumbname)}', '{encryptedKey}', '{encryptedToken}', {(mediaRecord.enabled ? 1 : 0)}, '{mediaRecord.PackageID}');");

                }
                string insertQuery = insertQueryBuilder.ToString();
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString2))
                {
                    conn.Open();
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = (insertQuery);
                        try
                        {
                            command.Transaction = conn.BeginTransaction();
                            int rowsAffected = command.ExecuteNonQuery();
                            command.Transaction.Commit();
                            if (rowsAffected > 0)
                            {
                                return true;
                            }
                        }
                        catch (Exception transactionEx)
                        {
                            // Discards every statement of the batch, not just the one that failed.
                            command.Transaction.Rollback();
                            Utils.LogFile(transactionEx.Message, transactionEx.ToString());
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal; O'Brien becomes
        /// O''Brien. Null passes through as null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
