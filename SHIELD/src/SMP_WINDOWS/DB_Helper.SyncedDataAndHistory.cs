using System;
using System.Collections.Generic;
using System.Linq;
using Finisar.SQLite;
using System.Windows.Forms;
using SHIELD;
using SHIELD.Helpers;
using Helpers = SHIELD.Helpers;
using WatchHistory = SHIELD.WatchHistory;
using System.Media;
using System.Data.SqlClient;

namespace SMP_WINDOWS
{
    //////////////////////////////////////////////////////////////////////////////////////////////////////
    // This is the class which has all the methods and properties related to data base opertions
    partial class DB_Helper
    {
        /// <summary>
        /// Makes a value fit inside a '...' SQL literal by doubling each single quote, so O'Neil is
        /// written as O''Neil. Convert.ToString turns null into an empty string, so a null field is
        /// stored as '', and numbers are formatted with the current culture before they become
        /// text.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Empties the whole screen-capture-apps table; addScreenCaptureApp refills it one row at a
        /// time. Returns true once the DELETE has run and false on any exception, which is
        /// swallowed without a log entry.
        /// </summary>
        public bool deleteScreenCaptureApps()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                string sql = "DELETE  FROM " + sTBL_SCREEN_CAPTURE_APPS + ";";
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                // Zero is the ADO.NET convention for no time limit, and the same setting recurs in
                // the older methods below.
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();

                return true;

            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs on both the success and the failure path; the return value has already been
                // fixed by then, so closing here does not change what the caller gets.
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns the AppName of every row, in the order SQLite yields them. If reading fails part
        /// way, the catch keeps whatever names were already added, so the caller gets an empty or
        /// partial list and never null.
        /// </summary>
        public List<string> getScreenCaptureApps()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            List<String> apps = new List<string>();

            try
            {
                string deviceMac = Utils.GetMACAddress(null);
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                string sql = "SELECT " + Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName + " FROM " + sTBL_SCREEN_CAPTURE_APPS; ;
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;


                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // A NULL column comes back as DBNull, whose ToString is empty, so such a row
                    // adds an empty name instead of failing.
                    apps.Add(reader[Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName].ToString());
                }
                reader.Close();
            }
            catch (Exception e)
            {

            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return apps;
        }

        /// <summary>
        /// Inserts one catalogue row from the ten descriptive fields only; PackageLocalPath,
        /// DownloadStatus, LicenseKey and the two permission columns are not written here and are
        /// set later by the update* methods. The method does no duplicate check of its own, so a
        /// second call with the same package_name can add a second row unless the table forbids it;
        /// CheckOnlinePackageExists answers that question first.
        /// </summary>
        public bool AddOnlinePackage(TBL_ONLINE_PACKAGE obj)
        {
            bool result = false;
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                string sql = "INSERT INTO " + sTBL_ONLINE_PACKAGES + " ( " +
                    Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + ", " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + ", " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + ", " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + ", " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + ", " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + ", " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + ", " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + ", " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + ", " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags + ") " +
                    "VALUES ( " +
                    "'" + EscapeSqlText(obj.package_name) + "', " +
                    "'" + EscapeSqlText(obj.package_base_url) + "', " +
                    "'" + EscapeSqlText(obj.package_url) + "', " +
                    "'" + EscapeSqlText(obj.thumbnail) + "', " +
                    "'" + EscapeSqlText(obj.package_size) + "', " +
                    "'" + EscapeSqlText(obj.class_or_competition) + "', " +
                    "'" + EscapeSqlText(obj.title_or_course) + "', " +
                    "'" + EscapeSqlText(obj.price) + "', " +
                    "'" + EscapeSqlText(obj.description) + "', " +
                    "'" + EscapeSqlText(obj.search_tags) + "' " +
                    ") ";

                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                result = true;

            }
            catch (Exception e)
            {
                // Among the package methods, only this one logs its failure; the others return
                // false, null or an empty list without a trace.
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return result;
        }

        /// <summary>
        /// True when at least one row has this package_name. A failed query is swallowed and also
        /// yields false, so a caller cannot tell a missing package from a database error.
        /// </summary>
        public bool CheckOnlinePackageExists(string name)
        {
            bool result = false;
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                string sql = "SELECT * FROM " + sTBL_ONLINE_PACKAGES + " WHERE " + Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + "='" + EscapeSqlText(name) + "';";
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;

                SQLiteDataReader reader = command.ExecuteReader();
                int count = 0;
                while (reader.Read())
                {
                    count++;
                    // One row is enough to answer the question, so reading stops at once and count
                    // is only ever 0 or 1.
                    break;
                }
                reader.Close();
                result = count > 0;
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return result;
        }

        /// <summary>
        /// Rewrites the nine descriptive fields of every row whose package_name matches; the name
        /// is the key and is not changed. The local columns (path, status, license, permissions)
        /// are left alone, so refreshing the catalogue keeps download state. Returns true whenever
        /// the statement runs, even if no row matched and nothing changed.
        /// </summary>
        public bool UpdateOnlinePackage(TBL_ONLINE_PACKAGE obj)
        {
            bool result = false;
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                command = m_dbConnection.CreateCommand();

                string sql = "UPDATE " + sTBL_ONLINE_PACKAGES + " SET " +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + " = '" + EscapeSqlText(obj.package_base_url) + "'," +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + " = '" + EscapeSqlText(obj.package_url) + "'," +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + " = '" + EscapeSqlText(obj.thumbnail) + "'," +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + " = '" + EscapeSqlText(obj.package_size) + "'," +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + " = '" + EscapeSqlText(obj.class_or_competition) + "'," +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + " = '" + EscapeSqlText(obj.title_or_course) + "'," +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + " = '" + EscapeSqlText(obj.price) + "'," +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + " = '" + EscapeSqlText(obj.description) + "'," +
                    TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags + " = '" + EscapeSqlText(obj.search_tags) + "' " +
                    "WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + "='" + EscapeSqlText(obj.package_name) + "';";
                command.CommandText = sql;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                result = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return result;
        }

        /// <summary>
        /// Builds one command text holding a DELETE per name and runs it with a single
        /// ExecuteNonQuery, so it relies on the provider running every statement of a
        /// multi-statement text, as saveStudentProfile and saveServerSettings do. A name listed
        /// twice just repeats a DELETE that then finds nothing.
        /// </summary>
        public bool DeleteOnlinePackagesByName(List<string> names)
        {
            bool result = false;
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                string sql = "";
                foreach (var name in names)
                {
                    sql = sql + "DELETE  FROM " + sTBL_ONLINE_PACKAGES + " WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + "='" + EscapeSqlText(name) + "';";
                }
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                result = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return result;
        }

        /// <summary>
        /// Maps every catalogue row, local columns included, into a TBL_ONLINE_PACKAGE. A failure
        /// part way, such as a permission value that does not parse, ends the loop in the catch and
        /// returns only the rows read before it.
        /// </summary>
        public List<TBL_ONLINE_PACKAGE> getOnlinePackages()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            List<TBL_ONLINE_PACKAGE> records = new List<TBL_ONLINE_PACKAGE>();

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();
                string sql = "SELECT * FROM " + sTBL_ONLINE_PACKAGES;

                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;

                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    TBL_ONLINE_PACKAGE obj = new TBL_ONLINE_PACKAGE();
                    obj.Id = Convert.ToInt32(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id]?.ToString());
                    obj.package_name = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name]?.ToString();
                    obj.package_base_url = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url]?.ToString();
                    obj.package_url = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url]?.ToString();
                    obj.PackageLocalPath = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath]?.ToString();
                    obj.thumbnail = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail]?.ToString();

                    obj.DownloadStatus = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus]?.ToString();
                    obj.LicenseKey = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey]?.ToString();

                    // A blank permission column is treated as unset and leaves the property at
                    // TBL_ONLINE_PACKAGE's default. Convert.ToBoolean only accepts "True" or
                    // "False" in any letter case, so text such as "1" throws and stops the whole
                    // read, as described above.
                    var tempDa = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed]?.ToString();
                    if (!string.IsNullOrWhiteSpace(tempDa))
                    {
                        obj.IsDownloadAllowed = Convert.ToBoolean(tempDa);
                    }
                    var tempSa = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed]?.ToString();
                    if (!string.IsNullOrWhiteSpace(tempSa))
                    {
                        obj.IsStreamAllowed = Convert.ToBoolean(tempSa);
                    }



                    records.Add(obj);
                }
                reader.Close();
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return records;
        }

        /// <summary>
        /// Returns the first row with this package_name, or null when none matches or the query
        /// fails. Only seven fields are filled; price, description, the other descriptive fields,
        /// DownloadStatus and both permission flags stay at their defaults, so callers needing
        /// those must use getOnlinePackages.
        /// </summary>
        public TBL_ONLINE_PACKAGE getOnlinePackageByName(string name)
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            TBL_ONLINE_PACKAGE record = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();
                string sql = "SELECT * FROM " + sTBL_ONLINE_PACKAGES + " WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + "='" + EscapeSqlText(name) + "'";

                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;

                SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    record = new TBL_ONLINE_PACKAGE
                    {
                        Id = Convert.ToInt32(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id].ToString()),
                        package_name = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name].ToString()),
                        package_base_url = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url].ToString()),
                        package_url = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url].ToString()),
                        PackageLocalPath = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath].ToString()),
                        thumbnail = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail].ToString()),
                        LicenseKey = Convert.ToString(reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey].ToString()),
                    };
                    // Later rows with the same name are ignored; the first one SQLite returns
                    // wins.
                    break;
                }
                reader.Close();
            }
            catch (Exception)
            {

            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return record;
        }

        /// <summary>
        /// Sets only DownloadStatus, stored as the given text and read back verbatim by
        /// getOnlinePackages. Returns true whenever the statement runs, so a name with no row still
        /// reports success.
        /// </summary>
        public bool updateOnlinePackageDownloadStatus(string name, string downloadStatus)
        {
            bool result = false;
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                command = m_dbConnection.CreateCommand();

                string sql = "UPDATE " + sTBL_ONLINE_PACKAGES + " SET " +
                        TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus + " = '" + EscapeSqlText(downloadStatus) + "' " +
                        "WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + "='" + EscapeSqlText(name) + "';";
                command.CommandText = sql;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                result = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return result;

        }
        /// <summary>
        /// Sets only PackageLocalPath for the named package; as with the status update, a name that
        /// matches no row still returns true.
        /// </summary>
        public bool updateOnlinePackageLocalPath(string name, string packageLocalPath)
        {
            bool result = false;
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                command = m_dbConnection.CreateCommand();

                string sql = "UPDATE " + sTBL_ONLINE_PACKAGES + " SET " +
                        TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath + " = '" + EscapeSqlText(packageLocalPath) + "' " +
                        "WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + "='" + EscapeSqlText(name) + "';";
                command.CommandText = sql;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                result = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return result;

        }
        /// <summary>
        /// Sets only LicenseKey for the named package; getOnlinePackages and getOnlinePackageByName
        /// read it back as text.
        /// </summary>
        public bool updateOnlinePackageLicenseKey(string name, string LicenseKey)
        {
            bool result = false;
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                command = m_dbConnection.CreateCommand();

                string sql = "UPDATE " + sTBL_ONLINE_PACKAGES + " SET " +
                        TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey + " = '" + EscapeSqlText(LicenseKey) + "' " +
                        "WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + "='" + EscapeSqlText(name) + "';";
                command.CommandText = sql;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                result = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return result;

        }
        /// <summary>
        /// Stores both flags as the text given. For later reads to work each must be "True" or
        /// "False" (any case) or blank, since the readers pass non-blank text to Convert.ToBoolean
        /// and treat blank as unset.
        /// </summary>
        public bool updateOnlinePackageStreamAndDownload(string name, string isStreamAllowed, string isDownloadAllowed)
        {
            bool result = false;
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                command = m_dbConnection.CreateCommand();

                string sql = "UPDATE " + sTBL_ONLINE_PACKAGES + " SET " +
                        TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed + " = '" + EscapeSqlText(isStreamAllowed) + "', " +
                        TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed + " = '" + EscapeSqlText(isDownloadAllowed) + "' " +
                        "WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + "='" + EscapeSqlText(name) + "';";
                command.CommandText = sql;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                result = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return result;

        }

        /// <summary>
        /// Both outputs start as true, so a missing package, a blank column or a failed query all
        /// leave streaming and downloading allowed. The return value is true only when a row was
        /// found and both flags parsed: for example ida = "yes" throws before result is set,
        /// isDownloadingAllowed stays true and the method returns false. The loop has no break, so
        /// with duplicate names the last row decides.
        /// </summary>
        public bool GetOnlinePackageStreamingOrDownloadAllowed(string package_Name, out bool isStreamAllowed, out bool isDownloadingAllowed)
        {
            bool result = false;
            isStreamAllowed = true;
            isDownloadingAllowed = true;
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString);
                m_dbConnection.Open();

                string sql = "SELECT * FROM " + sTBL_ONLINE_PACKAGES + " WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + "='" + EscapeSqlText(package_Name) + "';";
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;

                using SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var ida = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed]?.ToString();
                    if (!string.IsNullOrWhiteSpace(ida))
                    {
                        isDownloadingAllowed = Convert.ToBoolean(ida);
                    }
                    var isa = reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed]?.ToString();
                    if (!string.IsNullOrWhiteSpace(isa))
                    {
                        isStreamAllowed = Convert.ToBoolean(isa);
                    }
                    result = true;
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            return result;

        }


        /// <summary>
        /// Lists every rank row, newest UpdatedOn first, with NULL Name, NumOfParticipants, Rank or
        /// UpdatedOn turned into "" or 0. Unlike the other list readers, any failure, including a
        /// NULL ID that Convert.ToInt32 cannot handle, logs the error and returns null, not a
        /// partial list.
        /// </summary>
        public List<COMPETITION_RANKS_TABLE> getCompetitionRankForDashboard()
        {
            List<COMPETITION_RANKS_TABLE> result = new List<COMPETITION_RANKS_TABLE>();
            try
            {
                using (SQLiteConnection m_dbConnection = new SQLiteConnection(ConnectionString))
                {
                    m_dbConnection.Open();

                    string sql = "SELECT * FROM " + sCOMPETITION_RANKS_TABLE + " ORDER BY UpdatedOn DESC;";
                    using (SQLiteCommand command = m_dbConnection.CreateCommand())
                    {
                        command.CommandText = sql;
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // UpdatedOn is narrowed from double to float, which keeps about
                                // seven significant digits, so larger values are rounded to that
                                // precision before saveCompetitionRank could write them back.
                                COMPETITION_RANKS_TABLE obj = new COMPETITION_RANKS_TABLE
                                {
                                    ID = Convert.ToInt32(reader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID]),
                                    Name = Convert.ToString((reader["Name"] == DBNull.Value) ? "" : reader["Name"]),
                                    NumOfParticipants = Convert.ToInt32((reader["NumOfParticipants"] == DBNull.Value) ? 0 : reader["NumOfParticipants"]),
                                    Rank = Convert.ToInt32((reader["Rank"] == DBNull.Value) ? 0 : reader["Rank"]),
                                    UpdatedOn = (float)Convert.ToDouble((reader["UpdatedOn"] == DBNull.Value) ? 0 : reader["UpdatedOn"])
                                };
                                result.Add(obj);
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            return null;
        }

        /// <summary>
        /// Reads the progress of one file from the first matching media row; with no row, or on
        /// error, the caller gets a fresh MediaRecord with its own defaults. Quotes in the name are
        /// doubled inline, and a null filename throws inside the try, is logged and also yields the
        /// default record.
        /// </summary>
        public MediaRecord getFileReadingStatus(string filename)
        {
            MediaRecord record = new MediaRecord();
            try
            {
                using (SQLiteConnection m_dbConnection = new SQLiteConnection(ConnectionString))
                {
                    m_dbConnection.Open();

                    string sql = "SELECT TotalDuration, CompletedDuration, ReviewCount " +
                                    "FROM " + MEDIA_TABLE_NAME + " " +
                                    "WHERE " + MediaRecord.FILENAME + " ='" + filename.Replace("'", "''") + "'";
                    using (SQLiteCommand command = m_dbConnection.CreateCommand())
                    {
                        command.CommandText = sql;

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string td = Convert.ToString(reader[MediaRecord.TOTAL_DURATION]);
                                string cd = Convert.ToString(reader[MediaRecord.COMPLETED_DURATION]);
                                string rc = Convert.ToString(reader[MediaRecord.REVIEW_COUNT]);

                                // Blank or zero durations are skipped and leave the record's
                                // defaults in place, while a ReviewCount of 0 is applied. Text
                                // that is not a whole number throws, is logged, and leaves the
                                // fields already set.
                                if (td.Trim() != "" && td.Trim() != "0") record.totalDuration = Convert.ToInt32(td);
                                if (cd.Trim() != "" && cd.Trim() != "0") record.completedDuration = Convert.ToInt32(cd);
                                if (rc.Trim() != "") record.reviewCount = Convert.ToInt32(rc);
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }

            return record;
        }

        /// <summary>
        /// Updates the progress of a media row that must already exist; with no matching filename
        /// nothing is written yet true is still returned. When reviewCount is left at -1 and the
        /// file is not finished, -1 is written to the column, so callers that want to keep the
        /// count pass the value read by getFileReadingStatus.
        /// </summary>
        public bool saveFileReadingStatus(string filename, int totalDuration, int watchedDuration, int reviewCount = -1)
        {
            try
            {
                using (SQLiteConnection m_dbConnection = new SQLiteConnection(ConnectionString))
                {
                    m_dbConnection.Open();
                    // A watched time past the stored total raises the total: total 300 with
                    // watched 320 becomes total 320, which the next step then counts as finished.
                    if (totalDuration < watchedDuration)
                    {
                        totalDuration = watchedDuration;
                    }

                    //Set review count if completd duration is full
                    if (watchedDuration >= (totalDuration - 10))
                    {
                        reviewCount++;
                        watchedDuration = 0;
                    }

                    // Both durations and the review count are integers, so culture formatting
                    // cannot change them; only the filename needs its quotes doubled.
                    string sql = string.Format(@"UPDATE {0}
                                    SET {1}='{2}', 
                                    {3}='{4}',
                                    {5} = {6}  
                                    WHERE {7} ='{8}'",
                                    MEDIA_TABLE_NAME, MediaRecord.TOTAL_DURATION, totalDuration, MediaRecord.COMPLETED_DURATION, watchedDuration,
                                    MediaRecord.REVIEW_COUNT, reviewCount, MediaRecord.FILENAME, filename.Replace("'", "''"));
                    using (SQLiteCommand command = m_dbConnection.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }

            return false;
        }

        /// <summary>
        /// Creates WatchHistory only when isTableExists reports it missing, so it is safe to call
        /// on every start. It must have run before SaveWatchHistory or GetWatchHistory, which
        /// otherwise log the error and return false or an empty list. Date is TEXT in yyyy-MM-dd
        /// form so that plain text comparison in GetWatchHistory orders rows by day.
        /// </summary>
        private void CreateWatchHistoryTable()
        {
            try

            {
                if (!isTableExists("WatchHistory"))
                {
                    using (SQLiteConnection m_dbConnection = new SQLiteConnection(ConnectionString))
                    {
                        m_dbConnection.Open();

                        using (SQLiteCommand command = m_dbConnection.CreateCommand())
                        {

                            command.CommandText = @"CREATE TABLE WatchHistory (
                                                Id        INTEGER PRIMARY KEY
                                                                  UNIQUE
                                                                  NOT NULL,
                                                StartTime TEXT    NOT NULL,
                                                EndTime   TEXT    NOT NULL,
                                                Media     TEXT    NOT NULL,
                                                Date      TEXT    NOT NULL);
                                            ";

                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
        }
        public bool SaveWatchHistory(string filename, DateTime startDateTime, DateTime endDateTime)
        {
            try
            {
                using (SQLiteConnection m_dbConnection = new SQLiteConnection(ConnectionString))
                {
                    m_dbConnection.Open();

                    // Times are kept as 24-hour clock text and the date as yyyy-MM-dd. The Date
                    // column comes from the start time, so a session that runs past midnight is
                    // filed under the day it started.
                    string sql = string.Format(@"INSERT INTO WatchHistory (StartTime, EndTime, Media, Date) 
                            VALUES ('{0:HH:mm:ss}', '{1:HH:mm:ss}', '{2}', '{3:yyyy-MM-dd}');",
                                    startDateTime, endDateTime, EscapeSqlText(filename), startDateTime);
                    using (SQLiteCommand command = m_dbConnection.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                        // Returning from inside the using blocks still disposes the command and
                        // the connection.
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            return false;
        }
        /// <summary>
        /// Returns sessions whose Date lies between the two days, both ends included; only the day
        /// part of fromDate and toDate is used, and the zero-padded yyyy-MM-dd text compares like
        /// dates. Any failure is logged and ends the read with the items gathered so far.
        /// </summary>
        public List<WatchHistory.WatchItem> GetWatchHistory(DateTime fromDate, DateTime toDate)
        {
            List<WatchHistory.WatchItem> records = new List<WatchHistory.WatchItem>();
            try
            {
                using (SQLiteConnection m_dbConnection = new SQLiteConnection(ConnectionString))
                {
                    m_dbConnection.Open();
                    string sql = string.Format(@"SELECT Id,
                                               StartTime,
                                               EndTime,
                                               Media,
                                               Date 
                                          FROM WatchHistory 
                                WHERE Date >= '{0:yyyy-MM-dd}' 
                                AND Date <= '{1:yyyy-MM-dd}' ;", fromDate, toDate);

                    using (SQLiteCommand command = m_dbConnection.CreateCommand())
                    {
                        command.CommandText = sql;

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                WatchHistory.WatchItem obj = new WatchHistory.WatchItem();
                                obj.Item = Convert.ToString((reader["Media"] == DBNull.Value) ? "" : reader["Media"]);
                                // StartTime and EndTime hold only a time of day, so
                                // Convert.ToDateTime gives both the same date part and Duration
                                // below is the clock difference: 14:05:00 to 14:35:30 gives 30
                                // minutes 30 seconds.
                                obj.StartTime = Convert.ToDateTime((reader["StartTime"] == DBNull.Value) ? DateTime.MinValue : reader["StartTime"]);
                                obj.EndTime = Convert.ToDateTime((reader["EndTime"] == DBNull.Value) ? DateTime.MinValue : reader["EndTime"]);
                                obj.Date = Convert.ToDateTime((reader["Date"] == DBNull.Value) ? DateTime.MinValue : reader["Date"]);

                                // Turns a stored path into a display label. For
                                // Maths\Algebra\01.Intro.mp4 the last part splits into 01, Intro
                                // and mp4; exactly three pieces means the middle one is kept, so
                                // the label is Maths>>Algebra>>Intro. For Intro.mp4 the first
                                // piece is kept, and a path with no backslash gives a label that
                                // starts with >>.
                                var temp = obj.Item.Split('\\');
                                string thisLastPart = "";
                                var last = temp.Last().Split('.');
                                if (last.Length == 3)
                                {
                                    thisLastPart = last[1];
                                }
                                else
                                {
                                    thisLastPart = last[0];
                                }

                                obj.Item = string.Join(">>", temp.Take(temp.Length - 1).ToArray()).Replace('\\', ' ') + ">>" + thisLastPart;
                                obj.Duration = obj.EndTime - obj.StartTime;
                                records.Add(obj);
                            }
                        }

                    }

                }
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            return records;
        }

        /// <summary>
        /// Returns one item per row of the media table, with no filter, carrying the stored total,
        /// watched time and review count, NULLs read as 0. Parent and the three counts are set to
        /// empty or zero here; this method does no grouping of its own.
        /// </summary>
        public List<WatchHistory.WatchItem> GetWatchProgress()
        {
            List<WatchHistory.WatchItem> records = new List<WatchHistory.WatchItem>();
            try
            {
                using (SQLiteConnection m_dbConnection = new SQLiteConnection(ConnectionString))
                {
                    m_dbConnection.Open();
                    using (SQLiteCommand command = m_dbConnection.CreateCommand())
                    {
                        command.CommandText = @"SELECT ID,
                                       filename,     
                                       TotalDuration,
                                       CompletedDuration,
                                       ReviewCount,
                                       name,
                                       PackageID
                                  FROM media;
                                ";

                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                WatchHistory.WatchItem obj = new WatchHistory.WatchItem
                                {
                                    Item = Convert.ToString((reader["fileName"] == DBNull.Value) ? "" : reader["fileName"]),
                                    TotalTimeInSec = Convert.ToInt32((reader["TotalDuration"] == DBNull.Value) ? 0 : reader["TotalDuration"]),
                                    WatchedTimeInSec = Convert.ToInt32((reader["CompletedDuration"] == DBNull.Value) ? 0 : reader["CompletedDuration"]),
                                    ReviewCount = Convert.ToInt32((reader["ReviewCount"] == DBNull.Value) ? 0 : reader["ReviewCount"]),

                                    Parent = "",
                                    TotalCount = 0,
                                    WatchCount = 0,
                                    CompleteWatchCount = 0
                                };

                                records.Add(obj);
                            }
                        }

                    }

                }
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            return records;
        }

        /// <summary>
        /// The student signed in on this device, or null before the first sign-in.
        /// </summary>
        public StudentProfile getStudentProfile()
        {
            // Reads the single profile row; the last argument to firstRow is what comes back when
            // there is no row, here null.
            return firstRow("SELECT LoginID, Name, Password FROM " + PROFILE_TABLE_NAME + " LIMIT 1", reader => new StudentProfile(
                Convert.ToString(reader["LoginID"]), Convert.ToString(reader["Name"]), Convert.ToString(reader["Password"])), null);
        }

        public string getStudentLoginID()
        {
            // An empty string stands in for a missing profile, so callers get text rather than
            // null; getStudentLoginPassword below does the same.
            return getStudentProfile()?.getLoginID() ?? "";
        }

        public string getStudentLoginPassword()
        {
            return getStudentProfile()?.getPassword() ?? "";
        }

        public bool changeStudentPassword(StudentProfile profile)
        {
            // Values are bound in argument order, so LoginID is @p0 and the new password @p1 even
            // though @p1 comes first in the text. Only the row whose LoginID matches is changed.
            return changeRows("UPDATE " + PROFILE_TABLE_NAME + " SET Password = @p1 WHERE LoginID = @p0", profile.getLoginID(), profile.getPassword());
        }

        /// <summary>
        /// Stores the student signed in on this device, in place of any earlier one.
        /// </summary>
        public bool saveStudentProfile(StudentProfile profile)
        {
            // Deleting first and inserting in the same command keeps at most one profile row,
            // which is the row getStudentProfile's LIMIT 1 reads.
            return changeRows("DELETE FROM " + PROFILE_TABLE_NAME + "; INSERT INTO " + PROFILE_TABLE_NAME + " (LoginID, Name, Password) VALUES (@p0, @p1, @p2)",
                profile.getLoginID(), profile.getName(), profile.getPassword());
        }

        /// <summary>
        /// Stores the server's address, in place of any earlier one.
        /// </summary>
        public bool saveServerSettings(ServerSettings settings)
        {
            // Same delete-then-insert pattern as the profile, so getServerSettings finds at most
            // one address.
            return changeRows("DELETE FROM " + SERVER_SETTINGS_TABLE_NAME + "; INSERT INTO " + SERVER_SETTINGS_TABLE_NAME + " (IP, Port) VALUES (@p0, @p1)", settings.getIP(), settings.getPort());
        }

        /// <summary>
        /// The server's address, or null until it has been entered.
        /// </summary>
        public ServerSettings getServerSettings()
        {
            // Reads the single settings row, with null as the result when no address has been
            // stored yet.
            return firstRow("SELECT IP, Port FROM " + SERVER_SETTINGS_TABLE_NAME + " LIMIT 1", reader => new ServerSettings(
                Convert.ToString(reader["IP"]), Convert.ToString(reader["Port"])), null);
        }

        /// <summary>
        /// The device's one metadata row; never null.
        /// </summary>
        public TBL_METADATA getMetaData()
        {
            // Reads the first metadata row, or hands back a new TBL_METADATA when the table has
            // none, as the last argument to firstRow shows. AppVersion is narrowed from double to
            // float.
            return firstRow("SELECT * FROM " + sTBL_METADATA + " LIMIT 1", reader => new TBL_METADATA
            {
                AppVersion = (float)Convert.ToDouble(reader[TBL_METADATA.COLUMN_NAMES.AppVersion]),
                IsDeviceEnabled = Convert.ToBoolean(reader[TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled]),
                DeviceConnectedToServerOn = Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn]),
                LastDataUploadDate = Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.LastDataUploadDate]),
                LastDataDownloadDate = Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate]),
                IsLocalMacAddressUpdated = Convert.ToBoolean(reader[TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated]),
                ServerMacAddressUpdateStatus = Convert.ToInt32(reader[TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus]),
                HDMI_VGA_Enabled = Convert.ToBoolean(reader[TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled]),
                Max_Screen_Size = Convert.ToInt32(reader[TBL_METADATA.COLUMN_NAMES.Max_Screen_Size]),
                LastPlayerParamsSyncedOn = Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn]),
                LastLiveStreamSyncedOn = Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn]),
                LastScreenCaptureAppsSyncedOn = Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn])
            }, new TBL_METADATA());
        }

        /// <summary>
        /// The live sessions of the imported package with this id; an empty list when there are
        /// none.
        /// </summary>
        public List<LiveStreamDetails> getLiveStreamDetailsForPackage(string packageId)
        {
            // The package id is bound as @p0 and matched against pId, the column saveLiveStreams
            // fills from the tokens table. An empty or NULL date becomes a null date, since
            // Convert.ToString turns DBNull into an empty string.
            return allRows("SELECT * FROM " + sTBL_LIVE_STREAM + " WHERE pId = @p0", reader => new LiveStreamDetails
            {
                liveId = Convert.ToInt32(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.liveId]),
                subject = Convert.ToString(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.subject]),
                description = Convert.ToString(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.description]),
                date = string.IsNullOrEmpty(Convert.ToString(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.date])) ? (long?)null : Convert.ToInt64(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.date]),
                timeFrom = Convert.ToString(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.timeFrom]),
                timeTo = Convert.ToString(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.timeTo]),
                sourceProvider = Convert.ToInt32(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.sourceProvider]),
                liveUrl = Convert.ToString(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.liveUrl]),
                status = Convert.ToInt32(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.status]),
                playerUrl = Convert.ToString(reader[Helpers.TBL_LIVE_STREAM.COLUMN_NAMES.playerUrl])
            }, packageId);
        }

        public bool deleteLiveStreamForPackage(string packageId)
        {
            // Removes the live sessions of one package only; saveLiveStreams replaces every
            // package's sessions at once.
            return changeRows("DELETE FROM " + sTBL_LIVE_STREAM + " WHERE pId = @p0", packageId);
        }

        /// <summary>
        /// Sets one column, named by TBL_METADATA.COLUMN_NAMES, of the metadata row.
        /// </summary>
        public bool updateMetaData(string column, object value)
        {
            // Only the value is bound; the column name is joined into the SQL text, so it has to
            // be one of the names in TBL_METADATA.COLUMN_NAMES. With no WHERE clause the change
            // goes to every row, which with the single metadata row is that row.
            return changeRows("UPDATE " + sTBL_METADATA + " SET " + column + " = @p0", value);
        }

        public bool addScreenCaptureApp(int id, string appName)
        {
            // The caller supplies Id; together with deleteScreenCaptureApps this rebuilds the list
            // that getScreenCaptureApps returns.
            return changeRows("INSERT INTO " + sTBL_SCREEN_CAPTURE_APPS + " (Id, AppName) VALUES (@p0, @p1)", id, appName);
        }

        /// <summary>
        /// Replaces every stored live session. A session is stored for the package imported with
        /// its activation code; one whose code no package has is left out.
        /// </summary>
        public void saveLiveStreams(List<LiveStreamDetails> streams)
        {
            // Clears all sessions first, so an empty list leaves the table empty. Each insert is a
            // separate changeRows call whose result is ignored, so a failed insert drops just that
            // session and the others still go in.
            changeRows("DELETE FROM " + sTBL_LIVE_STREAM);
            foreach (var stream in streams)
            {
                // INSERT ... SELECT takes pId from the tokens table row whose ActivationCode is
                // @p0; with no such row the SELECT yields nothing and the session is skipped, and
                // LIMIT 1 keeps one session from being stored twice when several tokens share a
                // code. A null status is stored as 0.
                changeRows("INSERT INTO " + sTBL_LIVE_STREAM + " (liveId, subject, description, date, timeFrom, timeTo, sourceProvider, liveUrl, status, playerUrl, pId) " +
                    "SELECT @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, PackageID FROM " + TOKENS_TABLE_NAME + " WHERE ActivationCode = @p0 AND PackageID IS NOT NULL LIMIT 1",
                    stream.activationCode, stream.liveId, stream.subject, stream.description, stream.date, stream.timeFrom, stream.timeTo, stream.sourceProvider, stream.liveUrl, stream.status ?? 0, stream.playerUrl);
            }
        }

        public bool markTestScoreSubmitted(int scoreId)
        {
            // Sets IsSubmittedToServer to 1 on the score row with this ID.
            return changeRows("UPDATE " + sTESTS_SCORES_TABLE + " SET IsSubmittedToServer = 1 WHERE ID = @p0", scoreId);
        }

        public bool saveCompetitionRank(COMPETITION_RANKS_TABLE rank)
        {
            // INSERT OR REPLACE makes a repeat call for the same rank overwrite the stored row
            // rather than add one, when the table holds ID as a unique key; NULL fields are read
            // back by getCompetitionRankForDashboard as "" or 0.
            return changeRows("INSERT OR REPLACE INTO " + sCOMPETITION_RANKS_TABLE + " (ID, Name, NumOfParticipants, Rank, UpdatedOn) VALUES (@p0, @p1, @p2, @p3, @p4)",
                rank.ID, rank.Name, rank.NumOfParticipants, rank.Rank, rank.UpdatedOn);
        }
    }

}
