/*
 * Row classes and column-name constants for three local tables, so that queries can refer to
 * columns through COLUMN_NAMES instead of string literals.
 */
using System.Security.Permissions;

namespace SHIELD.Helpers
{
    /// <summary>
    /// Row shape for a package record. IsDownloadAllowed and IsStreamAllowed are nullable, so a row
    /// can leave either permission unset.
    /// </summary>
    public class TBL_ONLINE_PACKAGE
    {
        public int Id { get; set; }
        public string package_name { get; set; }
        public string package_base_url { get; set; }
        public string package_url { get; set; }
        public string thumbnail { get; set; }
        public string package_size { get; set; }
        public string class_or_competition { get; set; }
        public string title_or_course { get; set; }
        public string price { get; set; }
        public string description { get; set; }
        public string search_tags { get; set; }
        public bool? IsDownloadAllowed { get; set; }
        public bool? IsStreamAllowed { get; set; }
        public string DownloadStatus { get; set; }
        public string PackageLocalPath { get; set; }
        public string LicenseKey { get; set; }

        /// <summary>
        /// Each constant holds the column name for the property of the same name, except for the
        /// two permission entries at the end.
        /// </summary>
        public static class COLUMN_NAMES
        {
            public static readonly string Id = "Id";
            public static readonly string package_name = "package_name";
            public static readonly string package_base_url = "package_base_url";
            public static readonly string package_url = "package_url";
            public static readonly string thumbnail = "thumbnail";
            public static readonly string package_size = "package_size";
            public static readonly string class_or_competition = "class_or_competition";
            public static readonly string title_or_course = "title_or_course";
            public static readonly string price = "price";
            public static readonly string description = "description";
            public static readonly string search_tags = "search_tags";
            public static readonly string DownloadStatus = "DownloadStatus";
            public static readonly string PackageLocalPath = "PackageLocalPath";
            public static readonly string LicenseKey = "LicenseKey";
            /// <summary>
            /// Constant name IsStreamingAllowed maps to column "Is_Stream_Allowed", while the row
            /// property is called IsStreamAllowed. Code that maps columns by name has to use this
            /// constant.
            /// </summary>
            public static readonly string IsStreamingAllowed = "Is_Stream_Allowed";
            /// <summary>
            /// Column "Is_Download_Allowed" backs the IsDownloadAllowed property.
            /// </summary>
            public static readonly string IsDownloadAllowed = "Is_Download_Allowed";
        }
    }

    /// <summary>
    /// Row shape for the screen capture application list, with the same two fields as
    /// ScreenCaptureAppsResponse.
    /// </summary>
    class TBL_SCREEN_CAPTURE_APPS
    {
        public int Id { get; set; }
        public string AppName { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string Id = "Id";
            public static readonly string AppName = "AppName";
        }
    }

    /// <summary>
    /// Holds only column names; no row class is defined for this table.
    /// </summary>
    class TBL_LIVE_STREAM
    {
        public static class COLUMN_NAMES
        {
            public static readonly string liveId = "liveId";
            public static readonly string subject = "subject";
            public static readonly string description = "description";
            public static readonly string date = "date";
            public static readonly string timeFrom = "timeFrom";
            public static readonly string timeTo = "timeTo";
            public static readonly string sourceProvider = "sourceProvider";
            public static readonly string liveUrl = "liveUrl";
            public static readonly string status = "status";
            public static readonly string playerUrl = "playerUrl";
            /// <summary>
            /// pId has no matching field in LiveStreamDetails, and activationCode from that class
            /// has no column listed here.
            /// </summary>
            public static readonly string pId = "pId";
        }
    }
}
