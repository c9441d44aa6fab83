/*
 * Keeps the app's local SQLite database. It builds the CREATE TABLE text for each table from
 * column-name constants, and the locked getInstance creates the file and any missing tables once.
 * It then serves reads and writes of packages, tokens and media. Most queries go through runSql,
 * which opens a fresh connection per call and binds values to @p0, @p1 and so on; querySql and
 * executeSql wrap it, and firstRow, allRows and changeRows add logging and a fallback on failure.
 * Packages are found by their unique name, and a media row belongs to a package by PackageID or by
 * a file name starting with \Name\. Media keys and tokens are stored MAC-encrypted and
 * Base64-encoded, and are decrypted on read.
 */
using zenmelor.decrypter.utils;
using Finisar.SQLite;
using SHIELD;
using SHIELD.Helpers;
using Helpers = SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Text;

namespace SMP_WINDOWS
{
    partial class DB_Helper
    {
        /// <summary>
        /// Set once, under instanceLock, by getInstance.
        /// </summary>
        private static DB_Helper dbHelper = null;
        static readonly string localAppData =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static readonly string SHIELD_METADATA_DB = Path.Combine(localAppData, "SHIELD_METADATA.db");
        private static readonly string ispw_DB = Path.Combine(localAppData, "ispw.db");
        /// <summary>
        /// The config value, with dots removed and lowercased, names the database file: "My.App"
        /// becomes "myapp" and the file ispw_myapp.db. It must stay above DB_NAME, because static
        /// field initializers in one file run in textual order and DB_NAME reads it.
        /// </summary>
        private static string AppDisplayName = Helpers.AppSettings.GetValueForKey("App2.config", "AppDbName").Replace(".", "").ToLower();
        /// <summary>
        /// Every connection in this class points at this path, including the one that first creates
        /// the file.
        /// </summary>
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
        /// COMPLETED_DURATION starts at 0 and REVIEW_COUNT at -1, which getFileReviewCount reports
        /// for a file never read to its end. Rows inserted by InsertMediaItemBulkForPackage rely on
        /// these defaults, since it writes neither column; it also skips TOTAL_DURATION, which
        /// therefore stays NULL.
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
        /// <summary>
        /// TOKEN has no unique constraint, so one token can have several rows. The lookups by token
        /// or activation code below read the row with the highest ID.
        /// </summary>
        static string createTokensTable = "create table " + TOKENS_TABLE_NAME + "(" +
                                                Token.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                                Token.COLUMN_NAMES.TOKEN + " TEXT NOT NULL, " +
                                                Token.COLUMN_NAMES.SECURITY_KEY + " TEXT, " +
                                                Token.COLUMN_NAMES.ActivationCode + " TEXT NULL, " +
                                                Token.COLUMN_NAMES.IsLicenseEnabled + " BOOLEAN DEFAULT TRUE, " +
                                                Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " TEXT NULL, " +
                                                Token.COLUMN_NAMES.PackageID + " INTEGER NULL" + ")";

        /// <summary>
        /// NAME is UNIQUE, which is why every package lookup below matches on name alone and a
        /// second insert of the same name fails. addPackage stores OpenLimit and OriginalOpenLimit
        /// equal, and only OpenLimit grows on renewal.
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
                                                Package.COLUMN_NAMES.OpenLimit+ " INTEGER NOT NULL DEFAULT 0, " +
                                                Package.COLUMN_NAMES.OriginalOpenLimit + " INTEGER NOT NULL DEFAULT 0)";
        /// <summary>
        /// Top of the chain company, competition, subject, topic, sub-topic that the foreign keys
        /// of the following tables follow.
        /// </summary>
        static string createCOMPANY_TABLE = "CREATE TABLE " + sCOMPANY_TABLE +
                                            "(" + COMPANY_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                            COMPANY_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL)";
        /// <summary>
        /// Attempted and gained marks are TEXT with a text default of '0', so they come back as
        /// strings and need converting before any arithmetic.
        /// </summary>
        static string createCOMPETITION_TABLE = "CREATE TABLE " + sCOMPETITION_TABLE + "(" +
                                    COMPETITION_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    COMPETITION_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL, " +
                                    COMPETITION_TABLE.COLUMN_NAMES.CompanyID + " INTEGER, " +
                                    COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                                    COMPETITION_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0', " +
                                    "FOREIGN KEY(" + COMPETITION_TABLE.COLUMN_NAMES.CompanyID + ") REFERENCES " + sCOMPANY_TABLE + "(" + COMPANY_TABLE.COLUMN_NAMES.ID + ") " +
                                    ")";
        /// <summary>
        /// PackageID ties each question to an imported package, and Enabled starts at 1 for a new
        /// question.
        /// </summary>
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
        /// <summary>
        /// Each subject points to its competition through CompetitionID.
        /// </summary>
        static string createSUBJECTS_TABLE = "CREATE TABLE " + sSUBJECTS_TABLE + "(" +
                                    SUBJECTS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    SUBJECTS_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL, " +
                                     SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID + " INTEGER, " +
                                    SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                                    SUBJECTS_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0', " +
                                    "FOREIGN KEY(" + SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID + ") REFERENCES " + sCOMPETITION_TABLE + "(" + COMPETITION_TABLE.COLUMN_NAMES.ID + ") " +
                                    ")";
        /// <summary>
        /// This references TOPICS_TABLE, which comes later in createDatabase's list. SQLite accepts
        /// a foreign key to a table that does not exist yet, so the creation order does not break
        /// this statement.
        /// </summary>
        static string createSUB_TOPICS_TABLE = "CREATE TABLE " + sSUB_TOPICS_TABLE + "(" +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL, " +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID + " INTEGER, " +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                                    SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0', " +
                                    "FOREIGN KEY(" + SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID + ") REFERENCES " + sTOPICS_TABLE + "(" + TOPICS_TABLE.COLUMN_NAMES.ID + ") " +
                                    ")";
        /// <summary>
        /// Path has no unique constraint; addPackagePath keeps duplicates out with its own NOT
        /// EXISTS check.
        /// </summary>
        static string createTBL_PACKAGE_PATHS = "CREATE TABLE " + sTBL_PACKAGE_PATHS + "(" +
                                    TBL_PACKAGE_PATHS.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    TBL_PACKAGE_PATHS.COLUMN_NAMES.PATH + " TEXT NOT NULL" + 
                                    ")";

        /// <summary>
        /// Both config values are pasted unquoted into the DEFAULT clauses of TBL_METADATA. Each
        /// must therefore be a valid SQL literal such as 1 or 0, or creating that table fails. They
        /// are declared above createTBL_METADATA so they are set before it is built.
        /// </summary>
        private static string MaxScreenSize = Helpers.AppSettings.GetValueForKey("App2.config", "MaxScreenSize");
        private static string MultiMonitorsAllowed = Helpers.AppSettings.GetValueForKey("App2.config", "MultiMonitorsAllowed");
        /// <summary>
        /// Meant to hold a single settings row, which createDatabase inserts. The device flags and
        /// sync timestamps are columns of that row, not separate rows.
        /// </summary>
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
        /// <summary>
        /// There is no primary key, so nothing in the schema stops two rows with the same liveId.
        /// </summary>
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
        /// <summary>
        /// As with the live-stream table, no key keeps Id values unique.
        /// </summary>
        static string createTBL_SCREEN_CAPTURE_APPS = "CREATE TABLE " + sTBL_SCREEN_CAPTURE_APPS + "(" +
                                    Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.Id + " INTEGER NOT NULL, " +
                                    Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName + " TEXT NOT NULL " +
                                    ")";

        /// <summary>
        /// Every column except Id is nullable TEXT, including the size, price and allowed flags, so
        /// readers must convert them.
        /// </summary>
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
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed + " TEXT NULL, " +
                                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed + " TEXT NULL " +
                                    ")";
        /// <summary>
        /// TestID ties each answered question to a row of TESTS_TABLE, and Status starts at 0.
        /// </summary>
        static string createQUESTIONS_TABLE = "CREATE TABLE " + sQUESTIONS_TABLE + "(" +
                                    QUESTIONS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    QUESTIONS_TABLE.COLUMN_NAMES.Question + " TEXT, " +
                                    QUESTIONS_TABLE.COLUMN_NAMES.QuestionNumber + " INTEGER, " +
                                    QUESTIONS_TABLE.COLUMN_NAMES.UserAnswer + " TEXT, " +
                                    QUESTIONS_TABLE.COLUMN_NAMES.UserAnswerValue + " TEXT, " +
                                    QUESTIONS_TABLE.COLUMN_NAMES.Status + " INTEGER DEFAULT 0, " +
                                    QUESTIONS_TABLE.COLUMN_NAMES.TestID + " INTEGER)";
        /// <summary>
        /// ID is the test paper's own Id, not one the database assigns.
        /// </summary>
        static string createTESTS_TABLE = "CREATE TABLE " + sTESTS_TABLE + "(" +
                                    TESTS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    TESTS_TABLE.COLUMN_NAMES.Name + " TEXT, " +
                                    TESTS_TABLE.COLUMN_NAMES.Path + " TEXT, " +
                                    TESTS_TABLE.COLUMN_NAMES.Status + " INTEGER DEFAULT 0, " +
                                    TESTS_TABLE.COLUMN_NAMES.PausedState + " INTEGER DEFAULT 0, " +
                                    TESTS_TABLE.COLUMN_NAMES.RemainingTime + " INTEGER DEFAULT 0, " +
                                    TESTS_TABLE.COLUMN_NAMES.Score + " REAL DEFAULT 0, " +
                                    TESTS_TABLE.COLUMN_NAMES.TotalMarks + " INTEGER DEFAULT 0, " +
                                    TESTS_TABLE.COLUMN_NAMES.AttemptedCount + " INTEGER DEFAULT 0)";
        /// <summary>
        /// IsSubmittedToServer starts at 0 for every new score row.
        /// </summary>
        static string createTESTS_SCORES_TABLE = "CREATE TABLE " + sTESTS_SCORES_TABLE + "(" +
                                    TESTS_SCORES_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    TESTS_SCORES_TABLE.COLUMN_NAMES.TestID + " INTEGER, " +
                                    TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID + " TEXT, " +
                                    TESTS_SCORES_TABLE.COLUMN_NAMES.Score + " REAL, " +
                                    TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE + " INTEGER, " +
                                    TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime + " TEXT, " +
                                    TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer + " INTEGER DEFAULT 0)";
        static string createCOMPETITION_RANKS_TABLE = "CREATE TABLE " + sCOMPETITION_RANKS_TABLE + "(" +
                                    COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    COMPETITION_RANKS_TABLE.COLUMN_NAMES.Name + " TEXT, " +
                                    COMPETITION_RANKS_TABLE.COLUMN_NAMES.NumOfParticipants + " INTEGER, " +
                                    COMPETITION_RANKS_TABLE.COLUMN_NAMES.Rank + " INTEGER, " +
                                    COMPETITION_RANKS_TABLE.COLUMN_NAMES.UpdatedOn + " REAL)";
        /// <summary>
        /// TOPICS carries CompetitionID as plain data, but only SubjectID has a foreign key, to
        /// SUBJECTS_TABLE.
        /// </summary>
        static string createTOPICS_TABLE = "CREATE TABLE " + sTOPICS_TABLE + "(" +
                                    TOPICS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    TOPICS_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL, " +
                                    TOPICS_TABLE.COLUMN_NAMES.CompetitionID + " INTEGER, " +
                                    TOPICS_TABLE.COLUMN_NAMES.SubjectID + " INTEGER, " +
                                    TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                                    TOPICS_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0', " +
                                    "FOREIGN KEY(" + TOPICS_TABLE.COLUMN_NAMES.SubjectID + ") REFERENCES " + sSUBJECTS_TABLE + "(" + SUBJECTS_TABLE.COLUMN_NAMES.ID + ") " +
                                    ")";
        /// <summary>
        /// There are no foreign keys here; each row just records, side by side, the ids of a
        /// question's company, competition, subject, topic and sub-topic.
        /// </summary>
        static string createHIERARCHY_TABLE = "CREATE TABLE " + sHIERARCHY_TABLE + "(" +
                                    HIERARCHY_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                                    HIERARCHY_TABLE.COLUMN_NAMES.QuestionID + " INTEGER, " +
                                    HIERARCHY_TABLE.COLUMN_NAMES.CompanyID + " INTEGER, " +
                                    HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID + " INTEGER, " +
                                    HIERARCHY_TABLE.COLUMN_NAMES.SubjectID + " INTEGER, " +
                                    HIERARCHY_TABLE.COLUMN_NAMES.TopicID + " INTEGER, " +
                                    HIERARCHY_TABLE.COLUMN_NAMES.SubTopicID + " INTEGER)";
        /// <summary>
        /// These two tables spell out their column names here instead of taking them from
        /// constants.
        /// </summary>
        static string createPROFILE_TABLE = "CREATE TABLE " + PROFILE_TABLE_NAME + "(LoginID TEXT NOT NULL, Name TEXT, Password TEXT)";
        static string createSERVER_SETTINGS_TABLE = "CREATE TABLE " + SERVER_SETTINGS_TABLE_NAME + "(IP TEXT NOT NULL, Port TEXT NOT NULL)";
        /// <summary>
        /// Returns every media row of the named package, with key and token as stored, still
        /// encrypted and Base64, unlike getMediaRecord. A NULL ReviewCount reads as 0 here but as
        /// -1 in getMediaRecord, and thumbname is not read. On a failure the error is logged and
        /// the rows read so far are returned.
        /// </summary>
        public List<MediaRecord> Get_media_by_packageName(string packageName)
        {
            List<MediaRecord> mediaRecords = new List<MediaRecord>();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    // The WHERE test on the package name drops media rows with no matching
                    // package, so the LEFT JOIN yields only this package's rows. The name goes
                    // through EscapeSqlText because it is pasted into the text, not bound.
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
        /// Deletes by exact file name, or, with isSubject, every row whose name contains the text,
        /// so one call may remove many rows. Returns true when at least one row went; a null name
        /// or a database error is logged and gives false.
        /// </summary>
        public bool DeleteMedia(string filename, bool isSubject)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    string rawQuery = "";
                    // Without isSubject, a name lacking the leading backslash gets one, so
                    // Pkg\a.pdf becomes \Pkg\a.pdf. That is the form the \Name\ prefix tests
                    // elsewhere in this class expect.
                    if (!filename.StartsWith("\\") && !isSubject)
                    {
                        filename = "\\" + filename;
                    }
                    string escapedFilename = EscapeSqlText(filename);
                    // The LIKE pattern has % on both sides, so the text may match anywhere in the
                    // file name.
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
        /// Builds one script with an INSERT per record and runs it in a single transaction. Either
        /// every record is stored, or on an error none is and false is returned. Durations and
        /// ReviewCount are not written, so they take their column defaults.
        /// </summary>
        public Boolean InsertMediaItemBulkForPackage(IReadOnlyList<MediaRecord> mediaRecords)
        {
            try
            {
                string macAddress = Utils.GetMACAddress();
                StringBuilder insertQueryBuilder = new StringBuilder();
                for (int i = 0; i < mediaRecords.Count; ++i)
                {
                    MediaRecord mediaRecord = mediaRecords[i];
                    // Key and token are encrypted with this machine's MAC address, then
                    // Base64-encoded; decryptWithMac is the matching read. The MAC address is read
                    // once for the whole batch.
                    string encryptedKey = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(mediaRecord.key, macAddress));
                    string encryptedToken = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(mediaRecord.token, macAddress));
                    insertQueryBuilder.Append("INSERT INTO media (");
                    insertQueryBuilder.Append(MediaRecord.FILENAME + ", "
                        + MediaRecord.NAME + ", " + MediaRecord.THUMBNAME + ", " + MediaRecord.KEY + ", "
                        + MediaRecord.TOKEN + ", " + MediaRecord.ENABLED + ", " + MediaRecord.Package_ID);
                    // PackageID is quoted, but SQLite's type affinity stores it as a number in the
                    // INTEGER column. enabled is written as 1 or 0.
                    insertQueryBuilder.Append($@") VALUES ('{EscapeSqlText(mediaRecord.filePath)}', '{EscapeSqlText(mediaRecord.title)}', '{EscapeSqlText(mediaRecord.thumbname)}', '{encryptedKey}', '{encryptedToken}', {(mediaRecord.enabled ? 1 : 0)}, '{mediaRecord.PackageID}');");

                }
                string insertQuery = insertQueryBuilder.ToString();
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand command = conn.CreateCommand())
                    {
                        command.CommandText = (insertQuery);
                        try
                        {
                            // The transaction is attached to the command before it runs, and
                            // Commit makes every INSERT of the script permanent together.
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
                            // Rollback undoes any INSERT of the script that already ran, so a
                            // failing record leaves none of the batch stored.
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
        /// Guards getInstance, so the instance is made and the database created only once even when
        /// several threads make the first call together.
        /// </summary>
        private static readonly object instanceLock = new object();

        /// <summary>
        /// With New=False, opening fails while the file is missing; getInstance makes it first.
        /// </summary>
        private static string ConnectionString
        {
            get { return "Data Source=" + DB_NAME + ";Version=3;New=False;Compress=True;"; }
        }

        /// <summary>
        /// The one DB_Helper. The first call, from whichever thread, makes the database before it
        /// returns.
        /// </summary>
        public static DB_Helper getInstance()
        {
            lock (instanceLock)
            {
                if (dbHelper == null)
                {
                    dbHelper = new DB_Helper();
                    // dbHelper is assigned before createDatabase runs, but other threads wait on
                    // the lock, so none gets the instance before that call has finished.
                    dbHelper.createDatabase();
                }
                return dbHelper;
            }
        }

        /// <summary>
        /// Makes the file on first use, then every table that is not there yet, the one
        /// TBL_METADATA row that holds the device settings' defaults, and the later tables.
        /// </summary>
        private void createDatabase()
        {
            try
            {
                // ConnectionString opens with New=False, so the file is made here with New=True;
                // opening the connection is enough to create it.
                if (!File.Exists(DB_NAME))
                {
                    using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + DB_NAME + ";Version=3;New=True;"))
                    {
                        conn.Open();
                    }
                }
                // Maps each table name to its CREATE statement. Only a missing table is created
                // and an existing one is never altered, so a column added to a statement above
                // does not reach a database that already has that table.
                var tables = new Dictionary<string, string>
                {
                    { MEDIA_TABLE_NAME, createMediaTable }, { TOKENS_TABLE_NAME, createTokensTable },
                    { IMPORTED_PACKAGES_TABLE_NAME, createImportedPackagesTable }, { sCOMPANY_TABLE, createCOMPANY_TABLE },
                    { sCOMPETITION_TABLE, createCOMPETITION_TABLE }, { sQUESTION_BANK_TABLE, createQUESTION_BANK_TABLE },
                    { sSUBJECTS_TABLE, createSUBJECTS_TABLE }, { sSUB_TOPICS_TABLE, createSUB_TOPICS_TABLE },
                    { sTBL_PACKAGE_PATHS, createTBL_PACKAGE_PATHS }, { sTBL_METADATA, createTBL_METADATA },
                    { sTBL_LIVE_STREAM, createTBL_LIVE_STREAM }, { sTBL_SCREEN_CAPTURE_APPS, createTBL_SCREEN_CAPTURE_APPS },
                    { sTBL_ONLINE_PACKAGES, createTBL_ONLINE_PACKAGES }, { sQUESTIONS_TABLE, createQUESTIONS_TABLE },
                    { sTESTS_TABLE, createTESTS_TABLE }, { sTESTS_SCORES_TABLE, createTESTS_SCORES_TABLE },
                    { sCOMPETITION_RANKS_TABLE, createCOMPETITION_RANKS_TABLE }, { sTOPICS_TABLE, createTOPICS_TABLE },
                    { sHIERARCHY_TABLE, createHIERARCHY_TABLE }, { PROFILE_TABLE_NAME, createPROFILE_TABLE },
                    { SERVER_SETTINGS_TABLE_NAME, createSERVER_SETTINGS_TABLE }
                };
                // isTableExists and executeSql are not wrapped in allRows or changeRows. An error
                // in either therefore jumps to the catch below, and the remaining tables are not
                // created on this run.
                foreach (var table in tables.Where(t => !isTableExists(t.Key)))
                {
                    executeSql(table.Value);
                }
                // NOT EXISTS inserts only while the table is empty, so a restart never adds a
                // second settings row. The columns not named take their defaults, including the
                // two taken from config.
                executeSql("INSERT INTO " + sTBL_METADATA + " (" + TBL_METADATA.COLUMN_NAMES.AppVersion + ") SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM " + sTBL_METADATA + ")");
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            // Runs after the catch, so it is called even when creating the tables above failed.
            CreateWatchHistoryTable();
        }

        private bool isTableExists(string tableName)
        {
            return querySql("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p0", reader => 1, tableName).Count > 0;
        }

        /// <summary>
        /// Runs the SQL with values bound to @p0, @p1, ... and reads each row with read.
        /// </summary>
        private static List<T> querySql<T>(string sql, Func<SQLiteDataReader, T> read, params object[] values)
        {
            List<T> rows = new List<T>();
            // The rows are collected inside the callback while the connection is still open. An
            // error is not caught here and reaches the caller.
            runSql(sql, values, command =>
            {
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(read(reader));
                    }
                }
            });
            return rows;
        }

        /// <summary>
        /// Runs the SQL with values bound to @p0, @p1, ... and returns the rows changed.
        /// </summary>
        private static int executeSql(string sql, params object[] values)
        {
            int rowsAffected = 0;
            // The count is captured inside the callback because runSql itself returns nothing.
            runSql(sql, values, command => rowsAffected = command.ExecuteNonQuery());
            return rowsAffected;
        }

        private static void runSql(string sql, object[] values, Action<SQLiteCommand> run)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                conn.Open();
                using (SQLiteCommand command = conn.CreateCommand())
                {
                    command.CommandText = sql;
                    for (int i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    }
                    run(command);
                }
            }
        }

        /// <summary>
        /// The first row read, or fallback when there is none or the query fails; a failure is
        /// logged.
        /// </summary>
        private static T firstRow<T>(string sql, Func<SQLiteDataReader, T> read, T fallback, params object[] values)
        {
            // Reads every row and then takes the first, so the query's ORDER BY decides which row
            // wins. GetPackageLicenseByPackageID, for example, sorts by ID DESC without LIMIT to
            // get the newest.
            return allRows(sql, read, values).DefaultIfEmpty(fallback).First();
        }

        /// <summary>
        /// Every row read; a failure is logged and gives an empty list.
        /// </summary>
        private static List<T> allRows<T>(string sql, Func<SQLiteDataReader, T> read, params object[] values)
        {
            try
            {
                // If read throws on some row, querySql never returns. The rows already read are
                // lost, and the empty list below is returned.
                return querySql(sql, read, values);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            return new List<T>();
        }

        /// <summary>
        /// True when the statement changed a row; a failure is logged and gives false.
        /// </summary>
        private static bool changeRows(string sql, params object[] values)
        {
            try
            {
                // A statement that matches no row also gives false, so false covers both no change
                // and an error.
                return executeSql(sql, values) > 0;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// The inverse of the encryption InsertMediaItemBulkForPackage applies to key and token.
        /// </summary>
        private static string decryptWithMac(object stored)
        {
            // The stored value is turned into text and decoded from Base64 before decryption. The
            // MAC address is read again on every call; it is not stored with the row.
            return zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(stored)), Utils.GetMACAddress());
        }

        /// <summary>
        /// The database file, which the app holds open while it runs.
        /// </summary>
        public static string DatabasePath
        {
            get { return DB_NAME; }
        }

        /// <summary>
        /// Stores an imported package with the number of times each of its files may be opened,
        /// and returns its id; 0 when it could not be stored.
        /// </summary>
        public int addPackage(Package package, int openLimit)
        {
            // @p7 appears twice, so OpenLimit and OriginalOpenLimit both get openLimit.
            // IS_PACKAGE_EXPIRED is the inverse of Enabled.
            changeRows("INSERT INTO " + IMPORTED_PACKAGES_TABLE_NAME + " (Name, Path, ADDED_ON, CID, START_DATE, EXPIRY_DATE, IS_PACKAGE_EXPIRED, OpenLimit, OriginalOpenLimit) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p7)",
                package.Name, package.Path, package.AddedOn, package.Cid, package.StartDate, package.ExpiryDate, (int)(package.Enabled ? Package.IsPackageExpired.False : Package.IsPackageExpired.True), openLimit);
            // The id is looked up by name even when the insert failed. For a name already stored
            // it is that package's id, and it is 0 only when no row has the name.
            return getPackageID(package.Name, package.Path);
        }

        /// <summary>
        /// Stores the token of an imported package with its security key and activation code.
        /// </summary>
        public bool addToken(string token, string securityKey, string activationCode, int packageId)
        {
            // ActivationCode may be null. GetPackageLicenseByPackageID then reports PIDButNoKey
            // for this row, not NoPID.
            return changeRows("INSERT INTO " + TOKENS_TABLE_NAME + " (TOKEN, SECURITY_KEY, ActivationCode, PackageID) VALUES (@p0, @p1, @p2, @p3)", token, securityKey, activationCode, packageId);
        }

        /// <summary>
        /// The folders that hold packages, as they were added.
        /// </summary>
        public List<string> getPackagePaths()
        {
            // Path is NOT NULL, so each entry converts to a non-null string; a failure gives an
            // empty list.
            return allRows("SELECT Path FROM " + sTBL_PACKAGE_PATHS + " ORDER BY Id", reader => Convert.ToString(reader[TBL_PACKAGE_PATHS.COLUMN_NAMES.PATH]));
        }

        /// <summary>
        /// Name is unique, so a package is found by name alone, also after its folder has moved.
        /// Returns 0 when there is none.
        /// </summary>
        public int getPackageID(string packageName, string packagePath)
        {
            return firstRow("SELECT ID FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE Name = @p0", reader => Convert.ToInt32(reader[Package.COLUMN_NAMES.ID]), 0, packageName);
        }

        /// <summary>
        /// Null when the package is not imported. The package counts as enabled until it is
        /// marked expired.
        /// </summary>
        public Package getPackageFromDB(string packageName, string packagePath)
        {
            // IS_PACKAGE_EXPIRED is NOT NULL, so its Int32 conversion has a value to read. Text
            // columns that are NULL become "" through Convert.ToString. packagePath is not used.
            return firstRow("SELECT * FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE Name = @p0", reader => new Package(
                Convert.ToString(reader[Package.COLUMN_NAMES.NAME]),
                Convert.ToString(reader[Package.COLUMN_NAMES.PATH]),
                Convert.ToString(reader[Package.COLUMN_NAMES.ADDED_ON]),
                Convert.ToInt32(reader[Package.COLUMN_NAMES.IS_PACKAGE_EXPIRED]) == (int)Package.IsPackageExpired.False,
                Convert.ToString(reader[Package.COLUMN_NAMES.CID]),
                Convert.ToString(reader[Package.COLUMN_NAMES.START_DATE]),
                Convert.ToString(reader[Package.COLUMN_NAMES.EXPIRY_DATE]),
                Convert.ToInt32(reader[Package.COLUMN_NAMES.ID])), null, packageName);
        }

        /// <summary>
        /// How many times each file may be opened; 0 is unlimited and -1 means no package row.
        /// </summary>
        public int getPackageOpenLimit(string packageName, string packagePath)
        {
            // Reads the stored value without changing it; packagePath is not used.
            return firstRow("SELECT OpenLimit FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE Name = @p0", reader => Convert.ToInt32(reader[Package.COLUMN_NAMES.OpenLimit]), -1, packageName);
        }

        /// <summary>
        /// A renewal gives every file its original number of openings once more. The files' review
        /// counts are kept, so the limit grows by the original limit.
        /// </summary>
        public bool UpdatePackageOpenLimit(string packageName, string packagePath)
        {
            // A package imported with a limit of 3 has OpenLimit 3. One renewal makes it 6 and a
            // second makes it 9, while OriginalOpenLimit stays 3. A package imported with 0 stays
            // at 0, still unlimited.
            return changeRows("UPDATE " + IMPORTED_PACKAGES_TABLE_NAME + " SET OpenLimit = OpenLimit + OriginalOpenLimit WHERE Name = @p0", packageName);
        }

        /// <summary>
        /// Writes the licence period of the named package; its ADDED_ON and CID stay.
        /// </summary>
        public bool updatePackageStartNExpiryDate(Package package)
        {
            // Name is bound as @p0 although it appears last in the SQL, because binding goes by
            // the number in the placeholder. A package that is not stored changes no row and gives
            // false.
            return changeRows("UPDATE " + IMPORTED_PACKAGES_TABLE_NAME + " SET START_DATE = @p1, EXPIRY_DATE = @p2, IS_PACKAGE_EXPIRED = @p3 WHERE Name = @p0",
                package.Name, package.StartDate, package.ExpiryDate, (int)(package.Enabled ? Package.IsPackageExpired.False : Package.IsPackageExpired.True));
        }

        public bool deletePackageByID(string packageId)
        {
            // Removes only the package row. Its media and token rows stay; deleteMediaForPackage
            // and deleteTokenForPackage remove them by the same id.
            return changeRows("DELETE FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE ID = @p0", packageId);
        }

        /// <summary>
        /// Deletes the package row and its media rows: those with its id and those under its
        /// folder. Its folder stays in TBL_PACKAGE_PATHS, so it is listed again as not imported.
        /// </summary>
        public bool deletePackageAndMedia(string packageName, string packagePath)
        {
            // The media DELETE runs first because its subquery finds the package id through the
            // package row, which the second statement removes. substr and length compare the
            // prefix literally, so % or _ in a name act as no wildcards. For a package named
            // Physics, @p1 is \Physics\ and matches \Physics\ch1.pdf.
            return changeRows("DELETE FROM " + MEDIA_TABLE_NAME + " WHERE PackageID IN (SELECT ID FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE Name = @p0) OR substr(fileName, 1, length(@p1)) = @p1;" +
                "DELETE FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE Name = @p0;", packageName, "\\" + packageName + "\\");
        }

        /// <summary>
        /// Adds a folder that holds packages; a folder already listed is not added twice.
        /// </summary>
        public bool addPackagePath(string folderPath)
        {
            // When the folder is already listed, no row is inserted and false is returned. The
            // match is exact and case-sensitive, so a path differing only in case or a trailing
            // backslash is added as a new entry.
            return changeRows("INSERT INTO " + sTBL_PACKAGE_PATHS + " (Path) SELECT @p0 WHERE NOT EXISTS (SELECT 1 FROM " + sTBL_PACKAGE_PATHS + " WHERE Path = @p0)", folderPath);
        }

        /// <summary>
        /// The activation code the package was imported with; "NoPID" when no token row carries
        /// the package's id (an older import) and "PIDButNoKey" when that row has no code.
        /// </summary>
        public string GetPackageLicenseByPackageID(string packageName, string packagePath)
        {
            // ORDER BY ID DESC makes firstRow pick the newest token row. A NULL code converts to
            // "" and so also gives PIDButNoKey. An unknown package name makes the subquery NULL,
            // which matches no row.
            return firstRow("SELECT ActivationCode FROM " + TOKENS_TABLE_NAME + " WHERE PackageID = (SELECT ID FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE Name = @p0) ORDER BY ID DESC",
                reader => Convert.ToString(reader[Token.COLUMN_NAMES.ActivationCode]) == "" ? "PIDButNoKey" : Convert.ToString(reader[Token.COLUMN_NAMES.ActivationCode]), "NoPID", packageName);
        }

        /// <summary>
        /// The package's plain token, read from one of its media rows, which needs no token row
        /// with the package's id. "" when the package has no media.
        /// </summary>
        public string GetPackageToken(string packageName, string packagePath)
        {
            // LIMIT 1 takes whichever matching row SQLite returns first. If decryption throws,
            // firstRow logs it and returns "".
            return firstRow("SELECT token FROM " + MEDIA_TABLE_NAME + " WHERE PackageID = (SELECT ID FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE Name = @p0) OR substr(fileName, 1, length(@p1)) = @p1 LIMIT 1",
                reader => decryptWithMac(reader[MediaRecord.TOKEN]), "", packageName, "\\" + packageName + "\\");
        }

        /// <summary>
        /// The newest activation code stored for the token, or null.
        /// </summary>
        public string getActivationCode(string token)
        {
            // Gives null both when no row has the token and when the newest row's code is NULL.
            return firstRow("SELECT ActivationCode FROM " + TOKENS_TABLE_NAME + " WHERE TOKEN = @p0 ORDER BY ID DESC LIMIT 1",
                reader => reader[Token.COLUMN_NAMES.ActivationCode] == DBNull.Value ? null : Convert.ToString(reader[Token.COLUMN_NAMES.ActivationCode]), null, token);
        }

        public List<string> getActivationCodes(string token)
        {
            // The <> '' test also drops NULL codes, since a comparison with NULL is never true.
            // Codes come oldest first, and none or a failure gives an empty list.
            return allRows("SELECT ActivationCode FROM " + TOKENS_TABLE_NAME + " WHERE TOKEN = @p0 AND ActivationCode <> '' ORDER BY ID",
                reader => Convert.ToString(reader[Token.COLUMN_NAMES.ActivationCode]), token);
        }

        public string getSecurityKey(string token)
        {
            // Takes the newest row for the token, or null when there is none.
            return securityKeyWhere(Token.COLUMN_NAMES.TOKEN, token);
        }

        /// <summary>
        /// The security key, as the hex text stored, of the package imported with this activation
        /// code; null when there is none.
        /// </summary>
        public string getSecurityKeyByLicese(string activationCode)
        {
            return securityKeyWhere(Token.COLUMN_NAMES.ActivationCode, activationCode);
        }

        private string securityKeyWhere(string column, string value)
        {
            // column is pasted into the SQL, so it must be a column name; both callers pass a
            // Token column constant. Only the value is bound.
            return firstRow("SELECT SECURITY_KEY FROM " + TOKENS_TABLE_NAME + " WHERE " + column + " = @p0 ORDER BY ID DESC LIMIT 1",
                reader => Convert.ToString(reader[Token.COLUMN_NAMES.SECURITY_KEY]), null, value);
        }

        /// <summary>
        /// "TOKEN" and "SECURITY_KEY" of the package; empty when it has no token.
        /// </summary>
        public Dictionary<string, string> GetPackageSKAndToken(string packageName, string packagePath)
        {
            // Token and key come from different tables. The token is decrypted from a media row,
            // then matched against the TOKEN column of the token rows, and SECURITY_KEY is null
            // when no token row has it.
            Dictionary<string, string> result = new Dictionary<string, string>();
            string token = GetPackageToken(packageName, packagePath);
            if (token != "")
            {
                result.Add("TOKEN", token);
                result.Add("SECURITY_KEY", getSecurityKey(token));
            }
            return result;
        }

        /// <summary>
        /// Replaces the old activation code, which may be null, and the security key of the token.
        /// </summary>
        public bool updateActivationKeyForLicenseRenewal(string token, string securityKey, string oldActivationCode, string newActivationCode)
        {
            // IS rather than = lets a null oldActivationCode match rows whose code is NULL, which
            // = never would. Every row of the token with that old code is updated.
            return changeRows("UPDATE " + TOKENS_TABLE_NAME + " SET SECURITY_KEY = @p1, ActivationCode = @p3 WHERE TOKEN = @p0 AND ActivationCode IS @p2",
                token, securityKey, oldActivationCode, newActivationCode);
        }

        public bool deleteTokenForPackage(string packageId)
        {
            // Removes every token row carrying this package id.
            return changeRows("DELETE FROM " + TOKENS_TABLE_NAME + " WHERE PackageID = @p0", packageId);
        }

        /// <summary>
        /// The media row of the file with key and token in plain text, or null when there is none.
        /// </summary>
        public MediaRecord getMediaRecord(string relativeFilePath)
        {
            // Unlike Get_media_by_packageName, a NULL PackageID or ReviewCount reads as -1 here.
            // If key or token cannot be decrypted, the exception ends the read, and firstRow logs
            // it and returns null.
            return firstRow("SELECT * FROM " + MEDIA_TABLE_NAME + " WHERE fileName = @p0", reader => new MediaRecord
            {
                filePath = Convert.ToString(reader[MediaRecord.FILENAME]),
                title = Convert.ToString(reader[MediaRecord.NAME]),
                thumbname = Convert.ToString(reader[MediaRecord.THUMBNAME]),
                key = decryptWithMac(reader[MediaRecord.KEY]),
                token = decryptWithMac(reader[MediaRecord.TOKEN]),
                enabled = Convert.ToBoolean((reader[MediaRecord.ENABLED] == DBNull.Value) ? false : reader[MediaRecord.ENABLED]),
                PackageID = Convert.ToInt32((reader[MediaRecord.Package_ID] == DBNull.Value) ? -1 : reader[MediaRecord.Package_ID]),
                totalDuration = Convert.ToInt32((reader[MediaRecord.TOTAL_DURATION] == DBNull.Value) ? 0 : reader[MediaRecord.TOTAL_DURATION]),
                completedDuration = Convert.ToInt32((reader[MediaRecord.COMPLETED_DURATION] == DBNull.Value) ? 0 : reader[MediaRecord.COMPLETED_DURATION]),
                reviewCount = Convert.ToInt32((reader[MediaRecord.REVIEW_COUNT] == DBNull.Value) ? -1 : reader[MediaRecord.REVIEW_COUNT])
            }, null, relativeFilePath);
        }

        /// <summary>
        /// Stores one file as the bulk insert does, key and token encrypted.
        /// </summary>
        public bool addMediaItemToDB(MediaRecord mr)
        {
            // The one-element list goes through the same encrypted INSERT, in its own transaction.
            return InsertMediaItemBulkForPackage(new List<MediaRecord> { mr });
        }

        public bool isMediaExists(string relativeFilePath)
        {
            // Matches fileName exactly and case-sensitively; no row or a failed query gives false.
            return firstRow("SELECT ID FROM " + MEDIA_TABLE_NAME + " WHERE fileName = @p0", reader => true, false, relativeFilePath);
        }

        /// <summary>
        /// How often the file was read to its end, less one: -1 when never, or when it has no row.
        /// </summary>
        public int getFileReviewCount(string relativeFilePath)
        {
            return firstRow("SELECT ReviewCount FROM " + MEDIA_TABLE_NAME + " WHERE fileName = @p0",
                reader => Convert.ToInt32((reader[MediaRecord.REVIEW_COUNT] == DBNull.Value) ? -1 : reader[MediaRecord.REVIEW_COUNT]), -1, relativeFilePath);
        }

        /// <summary>
        /// The file's thumbnail name, or "" when it has none.
        /// </summary>
        public string getThumbnailsPathForPackagedFile(string relativeFilePath)
        {
            // A NULL thumbname also becomes "" through Convert.ToString.
            return firstRow("SELECT thumbname FROM " + MEDIA_TABLE_NAME + " WHERE fileName = @p0", reader => Convert.ToString(reader[MediaRecord.THUMBNAME]), "", relativeFilePath);
        }

        /// <summary>
        /// getReadingProgressForDashboard's average for the files under one folder (\Pkg\Folder\),
        /// 0 to 100.
        /// </summary>
        public int getReadingProgressForFolderPath(string relativeFolderPath)
        {
            // Only files with one of these endings count toward the average. The read returns null
            // for any other file, and those nulls are filtered out before averaging.
            string[] extensions = { FileTypesExtension.mp4, FileTypesExtension.swf, FileTypesExtension.epub, FileTypesExtension.pdf, FileTypesExtension.mp3 };
            var percentages = allRows("SELECT fileName, TotalDuration, CompletedDuration, ReviewCount FROM " + MEDIA_TABLE_NAME + " WHERE substr(fileName, 1, length(@p0)) = @p0", reader =>
            {
                if (!extensions.Any(e => Convert.ToString(reader[MediaRecord.FILENAME]).EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                    return (double?)null;
                int totalDuration = Convert.ToInt32(reader["TotalDuration"] == DBNull.Value ? 0 : reader["TotalDuration"]);
                int completedDuration = Convert.ToInt32(reader["CompletedDuration"] == DBNull.Value ? 0 : reader["CompletedDuration"]);
                int reviewCount = Convert.ToInt32(reader["ReviewCount"] == DBNull.Value ? 0 : reader["ReviewCount"]);
                // Any ReviewCount above -1 counts the file as fully read. A NULL ReviewCount
                // becomes 0 here, so it also counts as read.
                if (reviewCount > -1)
                    completedDuration = totalDuration;
                // TotalDuration 200 and CompletedDuration 50 give 25 with ReviewCount -1, and 100
                // with ReviewCount 0. A zero or NULL total gives 0.
                return totalDuration > 0 ? (completedDuration * 100d) / totalDuration : 0;
            }, relativeFolderPath).Where(p => p != null).ToList();
            // The mean is truncated to an int: files at 25 and 100 give 62.5, which returns 62.
            // When no file counts, the result is 0.
            return percentages.Count > 0 ? (int)(percentages.Sum().Value / percentages.Count) : 0;
        }

        public bool deleteMediaForPackage(string packageId)
        {
            // Matches PackageID only; rows that deletePackageAndMedia would also find by the
            // \Name\ prefix are left.
            return changeRows("DELETE FROM " + MEDIA_TABLE_NAME + " WHERE PackageID = @p0", packageId);
        }
    }
}
