/*
 * Declares classes named after tables. Most pair auto-properties with a nested COLUMN_NAMES class
 * of string constants, while COMPANY_TABLE, SUBJECTS_TABLE and QUESTION_BANK_TABLE carry only the
 * column names. In every class that has properties, each COLUMN_NAMES string spells exactly the
 * name of its matching property, so code can refer to a column by the constant instead of a typed
 * literal. The classes hold no logic and share no state; they only give shape and names to data.
 */
using System.IO;

namespace SHIELD.Helpers
{
    /// <summary>
    /// Device and sync state kept as a flat set of values; AppVersion is a float, so 1.10 and 1.1
    /// are the same value and a three-part version such as 1.2.3 can't be held.
    /// </summary>
    internal class TBL_METADATA
    {
        public float AppVersion { get; set; }
        public bool IsDeviceEnabled { get; set; }
        /// <summary>
        /// The timestamps in this class are plain strings; nothing here parses or checks their
        /// format, so their layout is whatever the writer stores.
        /// </summary>
        public string DeviceConnectedToServerOn { get; set; }
        public string LastDataUploadDate { get; set; }
        public string LastDataDownloadDate { get; set; }
        public bool IsLocalMacAddressUpdated { get; set; }
        /// <summary>
        /// IsLocalMacAddressUpdated is a bool but ServerMacAddressUpdateStatus is an int, so the
        /// server-side field can carry more than two states; no number is given a meaning in this
        /// class.
        /// </summary>
        public int ServerMacAddressUpdateStatus { get; set; }
        public bool HDMI_VGA_Enabled { get; set; }
        /// <summary>
        /// An int with no unit or range stated or enforced here.
        /// </summary>
        public int Max_Screen_Size { get; set; }
        public string LastPlayerParamsSyncedOn { get; set; }
        public string LastLiveStreamSyncedOn { get; set; }
        public string LastScreenCaptureAppsSyncedOn { get; set; }

        /// <summary>
        /// These are static readonly fields, not const, so they are read at run time and can't be
        /// used in switch case labels or attribute arguments; each value matches its property name
        /// exactly.
        /// </summary>
        public static class COLUMN_NAMES
        {
            public static readonly string AppVersion = "AppVersion";
            public static readonly string IsDeviceEnabled = "IsDeviceEnabled";
            public static readonly string DeviceConnectedToServerOn = "DeviceConnectedToServerOn";
            public static readonly string LastDataUploadDate = "LastDataUploadDate";
            public static readonly string LastDataDownloadDate = "LastDataDownloadDate";
            public static readonly string IsLocalMacAddressUpdated = "IsLocalMacAddressUpdated";
            public static readonly string ServerMacAddressUpdateStatus = "ServerMacAddressUpdateStatus";
            public static readonly string HDMI_VGA_Enabled = "HDMI_VGA_Enabled";
            public static readonly string Max_Screen_Size = "Max_Screen_Size";
            public static readonly string LastPlayerParamsSyncedOn = "LastPlayerParamsSyncedOn";
            public static readonly string LastLiveStreamSyncedOn = "LastLiveStreamSyncedOn";
            public static readonly string LastScreenCaptureAppsSyncedOn = "LastScreenCaptureAppsSyncedOn";
        }
    }

    /// <summary>
    /// Pairs an integer Id with a path string and nothing more.
    /// </summary>
    internal class TBL_PACKAGE_PATHS
    {
        public string Path { get; set; }
        public int Id { get; set; }

        public static class COLUMN_NAMES
        {
            /// <summary>
            /// The field names are upper case (ID, PATH) but their values keep the property
            /// spelling, "Id" and "Path"; go by the value, not the field name.
            /// </summary>
            public static readonly string ID = "Id";
            public static readonly string PATH = "Path";
        }
    }

    internal class COMPETITION_TABLE
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int CompanyID { get; set; }
        /// <summary>
        /// Marks are strings rather than numbers here and in TOPICS_TABLE and SUB_TOPICS_TABLE, so
        /// any sum or comparison needs a parse first.
        /// </summary>
        public string AttemptedMarks { get; set; }
        public string MarksGained { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
            public static readonly string CompanyID = "CompanyID";
            public static readonly string AttemptedMarks = "AttemptedMarks";
            public static readonly string MarksGained = "MarksGained";
        }
    }

    internal class COMPETITION_RANKS_TABLE
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int NumOfParticipants { get; set; }
        /// <summary>
        /// Rank and NumOfParticipants are independent ints; nothing here keeps Rank within 1 to
        /// NumOfParticipants.
        /// </summary>
        public int Rank { get; set; }
        /// <summary>
        /// A float, unlike the string timestamps of TBL_METADATA, so it holds a number rather than
        /// formatted date text.
        /// </summary>
        public float UpdatedOn { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
            public static readonly string NumOfParticipants = "NumOfParticipants";
            public static readonly string Rank = "Rank";
            public static readonly string UpdatedOn = "UpdatedOn";
        }
    }


    internal class TESTS_SCORES_TABLE
    {
        public int ID { get; set; }
        public int TestID { get; set; }
        public string StudentLoginID { get; set; }
        /// <summary>
        /// A float like TESTS_TABLE.Score, so 7.5 is kept exactly while a value such as 0.1 is held
        /// as the nearest binary float.
        /// </summary>
        public float Score { get; set; }
        public int TEST_MODE { get; set; }
        public string TestTakenDateTime { get; set; }
        /// <summary>
        /// TEST_MODE and IsSubmittedToServer are ints, so IsSubmittedToServer can hold values other
        /// than 0 and 1; the class limits neither.
        /// </summary>
        public int IsSubmittedToServer { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string TestID = "TestID";
            public static readonly string StudentLoginID = "StudentLoginID";
            public static readonly string Score = "Score";
            public static readonly string TEST_MODE = "TEST_MODE";
            public static readonly string TestTakenDateTime = "TestTakenDateTime";
            public static readonly string IsSubmittedToServer = "IsSubmittedToServer";
        }
    }

    internal class QUESTIONS_TABLE
    {
        public int ID { get; set; }
        public string Question { get; set; }
        public int QuestionNumber { get; set; }
        /// <summary>
        /// UserAnswer and UserAnswerValue are two separate strings, mirroring the Answer and
        /// AnswerValue column pair named in QUESTION_BANK_TABLE.
        /// </summary>
        public string UserAnswer { get; set; }
        public string UserAnswerValue { get; set; }
        public int Status { get; set; }
        public int TestID { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Question = "Question";
            public static readonly string QuestionNumber = "QuestionNumber";
            public static readonly string UserAnswer = "UserAnswer";
            public static readonly string UserAnswerValue = "UserAnswerValue";
            public static readonly string Status = "Status";
            public static readonly string TestID = "TestID";
        }
    }

    internal class TESTS_TABLE
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int Status { get; set; }
        public int PausedState { get; set; }
        /// <summary>
        /// PausedState and RemainingTime are plain ints with no unit stated; nothing in this class
        /// changes them as time passes.
        /// </summary>
        public int RemainingTime { get; set; }
        public float Score { get; set; }
        /// <summary>
        /// TotalMarks is an int while Score is a float, so a score can carry a fraction the total
        /// cannot.
        /// </summary>
        public int TotalMarks { get; set; }
        public int AttemptedCount { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
            public static readonly string Path = "Path";
            public static readonly string Status = "Status";
            public static readonly string PausedState = "PausedState";
            public static readonly string RemainingTime = "RemainingTime";
            public static readonly string Score = "Score";
            public static readonly string TotalMarks = "TotalMarks";
            public static readonly string AttemptedCount = "AttemptedCount";
        }
    }

    /// <summary>
    /// Keeps both CompetitionID and SubjectID, while SUB_TOPICS_TABLE keeps only TopicID and
    /// SUBJECTS_TABLE names only CompetitionID.
    /// </summary>
    internal class TOPICS_TABLE
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int CompetitionID { get; set; }
        public int SubjectID { get; set; }
        public string AttemptedMarks { get; set; }
        public string MarksGained { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
            public static readonly string CompetitionID = "CompetitionID";
            public static readonly string SubjectID = "SubjectID";
            public static readonly string AttemptedMarks = "AttemptedMarks";
            public static readonly string MarksGained = "MarksGained";
        }
    }

    /// <summary>
    /// Holds only integer IDs: a QuestionID plus one ID for each level named Company, Competition,
    /// Subject, Topic and SubTopic; nothing here checks that those IDs exist elsewhere.
    /// </summary>
    internal class HIERARCHY_TABLE
    {
        public int ID { get; set; }
        public int QuestionID { get; set; }
        public int CompanyID { get; set; }
        public int CompetitionID { get; set; }
        public int SubjectID { get; set; }
        public int TopicID { get; set; }
        public int SubTopicID { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string QuestionID = "QuestionID";
            public static readonly string CompanyID = "CompanyID";
            public static readonly string CompetitionID = "CompetitionID";
            public static readonly string SubjectID = "SubjectID";
            public static readonly string TopicID = "TopicID";
            public static readonly string SubTopicID = "SubTopicID";
        }
    }

    /// <summary>
    /// Its only ID besides its own is TopicID, with the same string marks pair as TOPICS_TABLE.
    /// </summary>
    internal class SUB_TOPICS_TABLE
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int TopicID { get; set; }
        public string AttemptedMarks { get; set; }
        public string MarksGained { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
            public static readonly string TopicID = "TopicID";
            public static readonly string AttemptedMarks = "AttemptedMarks";
            public static readonly string MarksGained = "MarksGained";
        }
    }

    /// <summary>
    /// COMPANY_TABLE, SUBJECTS_TABLE and QUESTION_BANK_TABLE declare column names only, with no
    /// properties, so there is no typed object of these classes to fill with a row.
    /// </summary>
    internal class COMPANY_TABLE
    {
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
        }
    }

    internal class SUBJECTS_TABLE
    {
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
            public static readonly string CompetitionID = "CompetitionID";
            public static readonly string AttemptedMarks = "AttemptedMarks";
            public static readonly string MarksGained = "MarksGained";
        }
    }

    /// <summary>
    /// Names question text, answer, marks, duration, image and explanation columns; only the names
    /// are given, not the column types.
    /// </summary>
    internal class QUESTION_BANK_TABLE
    {
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Question = "Question";
            public static readonly string Type = "Type";
            public static readonly string DifficultyLevel = "DifficultyLevel";
            public static readonly string Year = "Year";
            public static readonly string MaxMarks = "MaxMarks";
            public static readonly string NegativeMarks = "NegativeMarks";
            public static readonly string Answer = "Answer";
            public static readonly string AnswerValue = "AnswerValue";
            public static readonly string Duration = "Duration";
            public static readonly string IsQuestionImage = "IsQuestionImage";
            public static readonly string ImagePath = "ImagePath";
            public static readonly string AnswerExplanationHasImage = "AnswerExplanationHasImage";
            public static readonly string AnswerExplanation = "AnswerExplanation";
            public static readonly string AnswerExplanationImagePath = "AnswerExplanationImagePath";
            /// <summary>
            /// PackageID uses the same name as the PackageID that Adapter sets on each media record
            /// from getPackageID.
            /// </summary>
            public static readonly string Enabled = "Enabled";
            public static readonly string PackageID = "PackageID";
        }
    }
}
