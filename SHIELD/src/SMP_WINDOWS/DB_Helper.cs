/*
 * Reads and writes the app's SQLite data for test papers and learning progress: the question rows
 * of an attempt, test and score rows, competition ranks, marks summed along a competition,
 * subject, topic and subtopic hierarchy, and how far media files have been completed. Up to
 * getMediaTypeWiseProgress, each method opens its own connection and splices values into the SQL
 * text through EscapeSql. When something inside their try block throws, these methods log it with
 * Utils.LogFile and return null, false or 0, and their writes run in a transaction that is then
 * rolled back. getTEST and the methods after it pass values as numbered @p parameters to firstRow
 * and changeRows. The progress readers form a drill-down: each ProgressModel they return carries
 * the IDs that the next level's method filters by, and loadTestHierarchy fills those tables from
 * XML so that submitTest can score an attempt, add its marks along the hierarchy and leave a score
 * row for getUnSyncedTestsScores.
 */
using Finisar.SQLite;
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SHIELD.TestPaper;

namespace SMP_WINDOWS
{
    partial class DB_Helper
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. it's
        /// becomes it''s. Null stays null, and both string.Format and + concatenation then insert
        /// nothing, so a null id is compared with the empty literal ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns every question row stored for one test, in the order the database yields them.
        /// No match gives an empty list, while a failure is logged and gives null, so callers can
        /// tell the two apart.
        /// </summary>
        public List<QUESTIONS_TABLE> getQUESTIONS(string TestID)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();
                List<QUESTIONS_TABLE> qt_List = new List<QUESTIONS_TABLE> { };
                QUESTIONS_TABLE qt_obj = null;
                string sql = string.Format("SELECT * FROM " + sQUESTIONS_TABLE + " WHERE TestID='{0}'", EscapeSql(TestID));
                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // A NULL in any numeric column makes Convert.ToInt32 throw on DBNull, which
                    // ends the whole read with a logged error and a null result; NULL text columns
                    // become empty strings through Convert.ToString.
                    qt_obj = new QUESTIONS_TABLE
                    {
                        ID = Convert.ToInt32(reader[QUESTIONS_TABLE.COLUMN_NAMES.ID]),
                        Question = Convert.ToString(reader[QUESTIONS_TABLE.COLUMN_NAMES.Question]),
                        QuestionNumber = Convert.ToInt32(reader[QUESTIONS_TABLE.COLUMN_NAMES.QuestionNumber]),
                        UserAnswer = Convert.ToString(reader[QUESTIONS_TABLE.COLUMN_NAMES.UserAnswer]),
                        UserAnswerValue = Convert.ToString(reader[QUESTIONS_TABLE.COLUMN_NAMES.UserAnswerValue]),
                        Status = Convert.ToInt32(reader[QUESTIONS_TABLE.COLUMN_NAMES.Status]),
                        TestID = Convert.ToInt32(reader[QUESTIONS_TABLE.COLUMN_NAMES.TestID])
                    };
                    qt_List.Add(qt_obj);
                }
                reader.Close();
                return qt_List;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                // The finally block runs after the return value has been computed, so the
                // connection is closed on both the success and the failure path.
                conn.Close();
                conn = null;
                cmd = null;
            }
            // Reached only after the catch, so null here marks a failed read.
            return null;
        }

        /// <summary>
        /// Deletes every question row of the test in its own transaction. It returns true even when
        /// no row matched, and false after a logged failure with the delete rolled back.
        /// </summary>
        public bool deleteTestQUESTIONS(string TestID)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();
                string sql = "DELETE FROM " + sQUESTIONS_TABLE + " WHERE " + QUESTIONS_TABLE.COLUMN_NAMES.TestID + "='" + EscapeSql(TestID) + "'";
                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.Transaction = conn.BeginTransaction();
                cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // The null-conditional chain covers a failure that comes before the command or its
                // transaction exists, such as a connection that does not open; in that case there
                // is nothing to roll back.
                cmd?.Transaction?.Rollback();
                Utils.LogFile(ex.Message, ex.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }


        /// <summary>
        /// Inserts one question row inside its own transaction. ID is not in the column list, so
        /// the stored row gets its ID from the table rather than from qtobj.ID.
        /// </summary>
        public bool addQUESTIONSToDB(QUESTIONS_TABLE qtobj)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();

                // Every value, numbers included, is written as a quoted literal. Text passes
                // through EscapeSql, so a null Question, UserAnswer or UserAnswerValue is stored
                // as the empty string '' rather than NULL.
                string sql = "INSERT INTO " + sQUESTIONS_TABLE + " (" + QUESTIONS_TABLE.COLUMN_NAMES.Question
                    + ", " + QUESTIONS_TABLE.COLUMN_NAMES.QuestionNumber +
                    ", " + QUESTIONS_TABLE.COLUMN_NAMES.UserAnswer +
                    ", " + QUESTIONS_TABLE.COLUMN_NAMES.UserAnswerValue +
                    ", " + QUESTIONS_TABLE.COLUMN_NAMES.Status +
                    ", " + QUESTIONS_TABLE.COLUMN_NAMES.TestID +
                    ") VALUES ( " +
                    "'" + EscapeSql(qtobj.Question) + "'," +
                    "'" + qtobj.QuestionNumber.ToString() + "'," +
                    "'" + EscapeSql(qtobj.UserAnswer) + "'," +
                    "'" + EscapeSql(qtobj.UserAnswerValue) + "'," +
                    "'" + qtobj.Status.ToString() + "'," +
                    "'" + qtobj.TestID.ToString() + "'" +
                    " )";
                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.Transaction = conn.BeginTransaction();
                cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                cmd?.Transaction?.Rollback();
                Utils.LogFile(ex.Message, ex.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Inserts a whole list on one connection inside one transaction, reusing a single command
        /// whose text is replaced for each row, so the batch is all or nothing. A null list throws
        /// at the foreach and is handled like a failed insert.
        /// </summary>
        public bool addQUESTIONSToDB(List<QUESTIONS_TABLE> qtobjList)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();
                cmd = conn.CreateCommand();
                cmd.CommandTimeout = 0;
                cmd.Transaction = conn.BeginTransaction();
                foreach (var qtobj in qtobjList)
                {
                    // An insert that throws ends the batch: nothing is committed, the error is
                    // logged and the method returns false.
                    try
                    {
                        // The SQL text matches the single-row overload, so a column change has to
                        // be made in both places.
                        string sql = "INSERT INTO " + sQUESTIONS_TABLE + " (" + QUESTIONS_TABLE.COLUMN_NAMES.Question
                    + ", " + QUESTIONS_TABLE.COLUMN_NAMES.QuestionNumber +
                    ", " + QUESTIONS_TABLE.COLUMN_NAMES.UserAnswer +
                    ", " + QUESTIONS_TABLE.COLUMN_NAMES.UserAnswerValue +
                    ", " + QUESTIONS_TABLE.COLUMN_NAMES.Status +
                    ", " + QUESTIONS_TABLE.COLUMN_NAMES.TestID +
                    ") VALUES ( " +
                    "'" + EscapeSql(qtobj.Question) + "'," +
                    "'" + qtobj.QuestionNumber.ToString() + "'," +
                    "'" + EscapeSql(qtobj.UserAnswer) + "'," +
                    "'" + EscapeSql(qtobj.UserAnswerValue) + "'," +
                    "'" + qtobj.Status.ToString() + "'," +
                    "'" + qtobj.TestID.ToString() + "'" +
                    " )";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                // An empty list commits nothing and returns true.
                cmd.Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                cmd?.Transaction?.Rollback();
                Utils.LogFile(ex.Message, ex.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }


        /// <summary>
        /// Returns the score rows not yet marked as sent (IsSubmittedToServer 0) whose TestID still
        /// has a row in the tests table; the inner join drops scores of tests that have none. The
        /// list is empty if nothing is waiting, and null after a logged failure.
        /// </summary>
        public List<TESTS_SCORES_TABLE> getUnSyncedTestsScores()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();
                List<TESTS_SCORES_TABLE> tst_scr_List = new List<TESTS_SCORES_TABLE> { };
                TESTS_SCORES_TABLE tst_scr_obj = null;
                string sql = string.Format("select a.* from " + sTESTS_SCORES_TABLE + " a inner join " + sTESTS_TABLE + " b on b.ID=a.TestID where a.IsSubmittedToServer=0");

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Score is read as a double and narrowed to float. A NULL in ID, TestID,
                    // Score, TEST_MODE or IsSubmittedToServer throws on DBNull and ends the read
                    // with null.
                    tst_scr_obj = new TESTS_SCORES_TABLE
                    {
                        ID = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.ID]),
                        TestID = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.TestID]),
                        StudentLoginID = Convert.ToString(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID]),
                        Score = (float)Convert.ToDouble(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.Score]),
                        TEST_MODE = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE]),
                        TestTakenDateTime = Convert.ToString(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime]),
                        IsSubmittedToServer = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer])
                    };
                    tst_scr_List.Add(tst_scr_obj);
                }
                reader.Close();
                return tst_scr_List;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Looks up a rank row by ID. The loop overwrites the object on each row, so with several
        /// matches the last one read is returned; no match and a failure both give null.
        /// </summary>
        public COMPETITION_RANKS_TABLE getCompetitionRanksByID(String ID)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();
                COMPETITION_RANKS_TABLE cmpt_rank_obj = null;
                string sql = string.Format("SELECT * FROM " + sCOMPETITION_RANKS_TABLE + " WHERE ID='{0}';", EscapeSql(ID));

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    cmpt_rank_obj = new COMPETITION_RANKS_TABLE
                    {
                        ID = Convert.ToInt32(reader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.Name]),
                        NumOfParticipants = Convert.ToInt32(reader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.NumOfParticipants]),
                        Rank = Convert.ToInt32(reader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.Rank]),
                        UpdatedOn = (float)Convert.ToDouble(reader[COMPETITION_RANKS_TABLE.COLUMN_NAMES.UpdatedOn])
                    };
                }
                reader.Close();
                return cmpt_rank_obj;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Averages, across all competition rows, the percentage of marks gained over marks
        /// attempted, truncated to an int. No rows and a failure both give 0.
        /// </summary>
        public int getTestScoreForDashboard()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();

                string sql = string.Format("select ID, AttemptedMarks, MarksGained from " + sCOMPETITION_TABLE);

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                int test_count = 0;

                double avg_score = 0;
                double attemptedMarks = 0;
                double marksGained = 0;
                double scr = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    test_count++;
                    // Convert.ToString turns DBNull into "", so a NULL or empty AttemptedMarks is
                    // read as 1 and a NULL MarksGained as 0. Such a row scores 0% instead of
                    // throwing.
                    attemptedMarks = Convert.ToDouble(string.IsNullOrEmpty(Convert.ToString(reader["AttemptedMarks"])) ? 1 : reader["AttemptedMarks"]);
                    marksGained = Convert.ToDouble(string.IsNullOrEmpty(Convert.ToString(reader["MarksGained"])) ? 0 : reader["MarksGained"]);
                    // Each row weighs the same whatever its marks. Rows of (20 attempted, 15
                    // gained) and (0 attempted, 0 gained) give 75 and 0, and 75 / 2 = 37.5 is cut
                    // to 37. Gained marks can be negative after wrong answers: 10 attempted with
                    // -2 gained gives -20.
                    scr = ((attemptedMarks != 0) ? ((marksGained * 100) / attemptedMarks) : 0);
                    avg_score = avg_score + scr;
                }
                reader.Close();

                // The cast truncates toward zero, so -7.5 becomes -7.
                return test_count > 0 ? (int)(avg_score / test_count) : 0;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return 0;
        }

        /// <summary>
        /// Top level of the progress drill-down: one ProgressModel per competition, with its ID in
        /// pComp_id, which getSubjectWiseProgress takes back to list that competition's subjects.
        /// Returns null after a logged failure.
        /// </summary>
        public List<ProgressModel> getCompetitionWiseProgress()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();

                List<ProgressModel> pm_list = new List<ProgressModel>();

                string sql = string.Format("select ID, Name, sum(AttemptedMarks) AttemptedMarks, sum(MarksGained) MarksGained from " + sCOMPETITION_TABLE + " group by ID, Name order by ID asc");

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    double attemptedMarks = Convert.ToDouble(reader[COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks] == DBNull.Value ? 0 : reader[COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks]);
                    double marksGained = Convert.ToDouble(reader[COMPETITION_TABLE.COLUMN_NAMES.MarksGained] == DBNull.Value ? 0 : reader[COMPETITION_TABLE.COLUMN_NAMES.MarksGained]);
                    // A null sum, of marks that are all null, reads as 0, and a zero sum of attempted marks
                    // shows as 0% rather than throwing.
                    double scr = ((attemptedMarks != 0) ? ((marksGained * 100) / attemptedMarks) : 0);

                    // pValue is the percentage as a truncated integer string: 30 gained of 40
                    // attempted gives 75, so "75", and 2 of 3 gives 66.67, so "66".
                    pm_list.Add(new ProgressModel
                    {
                        pTitle = Convert.ToString(reader[COMPETITION_TABLE.COLUMN_NAMES.Name]),
                        pType = "Competition",
                        pComp_id = Convert.ToString(reader[COMPETITION_TABLE.COLUMN_NAMES.ID]),
                        pValue = ((int)scr).ToString(),
                    });
                }
                reader.Close();

                return pm_list;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Second level: the subjects whose CompetitionID equals pm.pComp_id, each returned with
        /// pComp_id and its own ID in pSub_id for getTopicWiseProgress. Only pm.pComp_id is read
        /// from pm, and a null one is matched against the empty literal.
        /// </summary>
        public List<ProgressModel> getSubjectWiseProgress(ProgressModel pm)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();

                List<ProgressModel> pm_list = new List<ProgressModel>();

                string sql = string.Format("select ID, Name, CompetitionID, sum(AttemptedMarks) AttemptedMarks, sum(MarksGained) MarksGained from " + sSUBJECTS_TABLE + " WHERE CompetitionID='{0}' group by ID, Name, CompetitionID order by ID asc", EscapeSql(pm.pComp_id));

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Same null and zero handling as the competition level: NULL sums are read as
                    // 0, and zero attempted marks give 0%.
                    double attemptedMarks = Convert.ToDouble(reader[SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks] == DBNull.Value ? 0 : reader[SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks]);
                    double marksGained = Convert.ToDouble(reader[SUBJECTS_TABLE.COLUMN_NAMES.MarksGained] == DBNull.Value ? 0 : reader[SUBJECTS_TABLE.COLUMN_NAMES.MarksGained]);
                    double scr = ((attemptedMarks != 0) ? ((marksGained * 100) / attemptedMarks) : 0);

                    pm_list.Add(new ProgressModel
                    {
                        pTitle = Convert.ToString(reader[SUBJECTS_TABLE.COLUMN_NAMES.Name]),
                        pType = "Subject",
                        pComp_id = Convert.ToString(reader[SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID]),
                        pSub_id = Convert.ToString(reader[SUBJECTS_TABLE.COLUMN_NAMES.ID]),
                        pValue = ((int)scr).ToString(),
                    });
                }
                reader.Close();

                return pm_list;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Third level: topics filtered by both pm.pComp_id and pm.pSub_id, each returned with
        /// pTop_id set to its own ID for getSubTopicWiseProgress.
        /// </summary>
        public List<ProgressModel> getTopicWiseProgress(ProgressModel pm)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();

                List<ProgressModel> pm_list = new List<ProgressModel>();

                string sql = string.Format("select ID, Name, CompetitionID, SubjectID, sum(AttemptedMarks) AttemptedMarks, sum(MarksGained) MarksGained from " + sTOPICS_TABLE + " WHERE CompetitionID='{0}' AND SubjectID='{1}' group by ID, Name, CompetitionID, SubjectID order by ID asc", EscapeSql(pm.pComp_id), EscapeSql(pm.pSub_id));

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    double attemptedMarks = Convert.ToDouble(reader[TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks] == DBNull.Value ? 0 : reader[TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks]);
                    double marksGained = Convert.ToDouble(reader[TOPICS_TABLE.COLUMN_NAMES.MarksGained] == DBNull.Value ? 0 : reader[TOPICS_TABLE.COLUMN_NAMES.MarksGained]);
                    double scr = ((attemptedMarks != 0) ? ((marksGained * 100) / attemptedMarks) : 0);

                    pm_list.Add(new ProgressModel
                    {
                        pTitle = Convert.ToString(reader[TOPICS_TABLE.COLUMN_NAMES.Name]),
                        pType = "Topic",
                        pComp_id = Convert.ToString(reader[TOPICS_TABLE.COLUMN_NAMES.CompetitionID]),
                        pSub_id = Convert.ToString(reader[TOPICS_TABLE.COLUMN_NAMES.SubjectID]),
                        pTop_id = Convert.ToString(reader[TOPICS_TABLE.COLUMN_NAMES.ID]),
                        pValue = ((int)scr).ToString(),
                    });
                }
                reader.Close();

                return pm_list;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Fourth level: subtopics filtered only by pm.pTop_id. In these models pSub_id holds the
        /// subtopic's own ID, pComp_id is left unset, and only this level sets pHideToggler, to
        /// false.
        /// </summary>
        public List<ProgressModel> getSubTopicWiseProgress(ProgressModel pm)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();

                List<ProgressModel> pm_list = new List<ProgressModel>();

                string sql = string.Format("select ID, Name, TopicID, sum(AttemptedMarks) AttemptedMarks, sum(MarksGained) MarksGained from " + sSUB_TOPICS_TABLE + " WHERE TopicID='{0}' group by ID, Name, TopicID order by ID asc", EscapeSql(pm.pTop_id));

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    double attemptedMarks = Convert.ToDouble(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks] == DBNull.Value ? 0 : reader[SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks]);
                    double marksGained = Convert.ToDouble(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained] == DBNull.Value ? 0 : reader[SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained]);
                    double scr = ((attemptedMarks != 0) ? ((marksGained * 100) / attemptedMarks) : 0);

                    pm_list.Add(new ProgressModel
                    {
                        pTitle = Convert.ToString(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.Name]),
                        pType = "SubTopic",
                        pTop_id = Convert.ToString(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID]),
                        pSub_id = Convert.ToString(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.ID]),
                        pValue = ((int)scr).ToString(),
                        pHideToggler = false
                    });
                }
                reader.Close();

                return pm_list;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Averages the completion of the media rows whose filename ends in one of the five
        /// FileTypesExtension values, as a truncated percentage. No rows and a failure both give 0.
        /// The using blocks dispose the command and the connection even when the method returns
        /// from inside them.
        /// </summary>
        public int getReadingProgressForDashboard()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();

                    // Each extension is spliced after a % wildcard, so LIKE matches names that end
                    // with it. SQLite's LIKE ignores ASCII case by default, so upper-case
                    // extensions match as well.
                    string sql = @"select filename, TotalDuration, CompletedDuration, ReviewCount 
                    from " + MEDIA_TABLE_NAME + @" 
                    where filename like '%" + FileTypesExtension.mp4 + @"' 
                    or filename like '%" + FileTypesExtension.swf + @"' 
                    or filename like '%" + FileTypesExtension.epub + @"' 
                    or filename like '%" + FileTypesExtension.pdf + @"' 
                    or filename like '%" + FileTypesExtension.mp3 + @"'";

                    int count = 0;
                    double total_perc = 0;

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            count++;
                            // Here a NULL TotalDuration is read as 0, unlike in
                            // getMediaTypeWiseProgress. Such a row still counts in count but adds
                            // nothing, which lowers the average.
                            int totalDuration = Convert.ToInt32(reader["TotalDuration"] == DBNull.Value ? 0 : reader["TotalDuration"]);
                            int completedDuration = Convert.ToInt32(reader["CompletedDuration"] == DBNull.Value ? 0 : reader["CompletedDuration"]);
                            int reviewCount = Convert.ToInt32(reader["ReviewCount"] == DBNull.Value ? 0 : reader["ReviewCount"]);
                            // A NULL ReviewCount is read as 0 and so also counts the row as
                            // complete; only a negative ReviewCount keeps the stored
                            // CompletedDuration.
                            if (reviewCount > -1)
                            {
                                completedDuration = totalDuration; // so make it 100%
                            }
                            if (totalDuration > 0)
                            {
                                // Example: rows of (200 total, 50 done, review -1), (100 total,
                                // review 0) and (0 total) give 25, 100 and nothing. (25 + 100) / 3
                                // = 41.67 is returned as 41.
                                total_perc = total_perc + ((completedDuration * 100d) / totalDuration);
                            }
                        }
                        if (count > 0)
                        {
                            return (int)(total_perc / count);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            return 0;
        }

        /// <summary>
        /// Builds one ProgressModel per media group in a fixed order of five: VIDEOs, PDFs, SWFs,
        /// EPUBs and AUDIOs. Each holds its average completion as a string, or "0" when the group
        /// has no files. Rows come from the same set of extensions as
        /// getReadingProgressForDashboard; the method returns null after a logged failure.
        /// </summary>
        public List<ProgressModel> getMediaTypeWiseProgress()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString);
                conn.Open();

                List<ProgressModel> pm_list = new List<ProgressModel>();

                List<MediaRecord> MediaRecord_List = new List<MediaRecord>();
                string sql = string.Format("select filename, TotalDuration, CompletedDuration, ReviewCount from " + MEDIA_TABLE_NAME + " where ");
                sql = sql + string.Format(" filename like '%" + FileTypesExtension.mp4 + "' or filename like '%" + FileTypesExtension.pdf + "' or filename like '%" + FileTypesExtension.swf + "' or filename like '%" + FileTypesExtension.epub + "' or filename like '%" + FileTypesExtension.mp3 + "'");

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Convert.ToString turns DBNull into "", so a NULL TotalDuration becomes 1,
                    // which keeps the later division defined; a NULL CompletedDuration or
                    // ReviewCount becomes 0.
                    int totalDuration = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(reader["TotalDuration"])) ? 1 : reader["TotalDuration"]);
                    int completedDuration = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(reader["CompletedDuration"])) ? 0 : reader["CompletedDuration"]);

                    int ReviewCount = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(reader["ReviewCount"])) ? 0 : reader["ReviewCount"]);
                    if (ReviewCount > -1)
                        completedDuration = totalDuration; // so make it 100%
                    // MediaRecord keeps the path and the two durations; the review count has
                    // already been applied above and is not stored.
                    MediaRecord_List.Add(new MediaRecord { filePath = Convert.ToString(reader["filename"]), totalDuration = totalDuration, completedDuration = completedDuration });
                }
                reader.Close();

                //Computing Completed percentage for VIDEOs
                List<MediaRecord> mr_list = new List<MediaRecord>();
                // The group is chosen by the text after the last dot, lowercased and trimmed. A
                // name with no dot is compared whole, since LastIndexOf returns -1 and the
                // substring then starts at 0.
                mr_list = MediaRecord_List.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "eub").ToList();
                // The arithmetic is all integer: each file's percentage is truncated before
                // summing and the average is truncated again. Files at 1/3 and 3/3 give 33 + 100 =
                // 133, and 133 / 2 = 66.
                int v_scoreGained = (mr_list.Sum(x => x.completedDuration * 100 / x.totalDuration));
                pm_list.Add(new ProgressModel
                {
                    pTitle = "VIDEOs",
                    pType = "VIDEOs",
                    pValue = ((mr_list.Count() != 0) ? (v_scoreGained / mr_list.Count()) : 0).ToString(),
                });

                //Computing Completed percentage for PDFs
                mr_list = new List<MediaRecord>();
                // Same selection and arithmetic as the video group, with its own suffix.
                mr_list = MediaRecord_List.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "epd").ToList();
                int p_scoreGained = (mr_list.Sum(x => x.completedDuration * 100 / x.totalDuration));
                pm_list.Add(new ProgressModel
                {
                    pTitle = "PDFs",
                    pType = "PDFs",
                    pValue = ((mr_list.Count() != 0) ? (p_scoreGained / mr_list.Count()) : 0).ToString(),
                });

                //Computing Completed percentage for SWFs
                mr_list = new List<MediaRecord>();
                mr_list = MediaRecord_List.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "ewf").ToList();
                int s_scoreGained = (mr_list.Sum(x => x.completedDuration * 100 / x.totalDuration));
                pm_list.Add(new ProgressModel
                {
                    pTitle = "SWFs",
                    pType = "SWFs",
                    pValue = ((mr_list.Count() != 0) ? (s_scoreGained / mr_list.Count()) : 0).ToString(),
                });

                //Computing Completed percentage for EPUBs
                mr_list = new List<MediaRecord>();
                mr_list = MediaRecord_List.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "epb").ToList();
                int e_scoreGained = (mr_list.Sum(x => x.completedDuration * 100 / x.totalDuration));
                pm_list.Add(new ProgressModel
                {
                    pTitle = "EPUBs",
                    pType = "EPUBs",
                    pValue = ((mr_list.Count() != 0) ? (e_scoreGained / mr_list.Count()) : 0).ToString(),
                });

                // Audio group, built the same way as the four above.
                mr_list = new List<MediaRecord>();
                mr_list = MediaRecord_List.Where(x => x.filePath.Substring(x.filePath.LastIndexOf(".") + 1).ToLower().Trim() == "eum").ToList();
                int a_scoreGained = (mr_list.Sum(x => x.completedDuration * 100 / x.totalDuration));
                pm_list.Add(new ProgressModel
                {
                    pTitle = "AUDIOs",
                    pType = "AUDIOs",
                    pValue = ((mr_list.Count() != 0) ? (a_scoreGained / mr_list.Count()) : 0).ToString(),
                });

                // Reached only once every group has been computed, so a successful result always
                // has five entries.
                return pm_list;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// The row of the test paper with this Id, or null.
        /// </summary>
        public TESTS_TABLE getTEST(string testId)
        {
            // Values go in separately as numbered parameters (@p0 here) instead of being spliced
            // into the SQL text, and the lambda maps the row's columns onto a TESTS_TABLE.
            return firstRow("SELECT * FROM " + sTESTS_TABLE + " WHERE ID = @p0", reader => new TESTS_TABLE
            {
                ID = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.ID]),
                Name = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.Name]),
                Path = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.Path]),
                Status = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.Status]),
                PausedState = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.PausedState]),
                RemainingTime = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.RemainingTime]),
                Score = (float)Convert.ToDouble(reader[TESTS_TABLE.COLUMN_NAMES.Score]),
                TotalMarks = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.TotalMarks]),
                AttemptedCount = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.AttemptedCount])
            }, null, testId);
        }

        /// <summary>
        /// 0 when the test at this path was never taken, 1 while an attempt is paused, else its
        /// Status (3 once submitted).
        /// </summary>
        public int CheckForTestHistory(string testName, string fullPath)
        {
            // A nonzero PausedState wins over Status, so a row with Status 3 and PausedState 2
            // still yields 1. testName and fullPath fill @p0 and @p1 in that order.
            return firstRow("SELECT Status, PausedState FROM " + sTESTS_TABLE + " WHERE Name = @p0 AND Path = @p1", reader =>
                Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.PausedState]) != 0 ? 1 : Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.Status]), 0, testName, fullPath);
        }

        /// <summary>
        /// Adds or replaces the row of a test paper.
        /// </summary>
        public bool saveTest(TESTS_TABLE test)
        {
            // INSERT OR REPLACE removes any row that clashes on a unique or primary key and writes
            // the new one, so every column takes its value from test. Fields left unset in the
            // object, like PausedState in submitTest, are written as their default 0 and not kept
            // from the old row.
            return changeRows("INSERT OR REPLACE INTO " + sTESTS_TABLE + " (ID, Name, Path, Status, PausedState, RemainingTime, Score, TotalMarks, AttemptedCount) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                test.ID, test.Name, test.Path, test.Status, test.PausedState, test.RemainingTime, test.Score, test.TotalMarks, test.AttemptedCount);
        }

        /// <summary>
        /// Records the answer and status of one question of the attempt at its test.
        /// </summary>
        public bool saveQuestionAnswer(QUESTIONS_TABLE question)
        {
            // The arguments follow the @p numbers, not the order of the SQL text: TestID and
            // QuestionNumber are @p0 and @p1 in the WHERE. Only an existing row is changed; when
            // no question matches, no row is added.
            return changeRows("UPDATE " + sQUESTIONS_TABLE + " SET UserAnswer = @p2, UserAnswerValue = @p3, Status = @p4 WHERE TestID = @p0 AND QuestionNumber = @p1",
                question.TestID, question.QuestionNumber, question.UserAnswer, question.UserAnswerValue, question.Status);
        }

        /// <summary>
        /// Reads the hierarchy files that lie beside the test papers (CompanyInfo.xml,
        /// CompetitionInfo.xml, Subjects.xml, Topics.xml, Subtopics.xml, Hierarchies.xml) into the
        /// hierarchy tables. A missing file is skipped; rows already stored keep their marks.
        /// </summary>
        public void loadTestHierarchy(string folder)
        {
            // readXml gives null for a missing or unreadable file, and the ?? then yields an empty
            // list, so that file adds nothing; a null list does the same. Each row is written by a
            // separate changeRows call.
            foreach (var company in readXml<CompanyInfo>(folder, "CompanyInfo.xml")?.Company ?? new List<Company>())
                changeRows("INSERT OR IGNORE INTO " + sCOMPANY_TABLE + " (ID, Name) VALUES (@p0, @p1)", company.Id, company.Name);
            foreach (var competition in readXml<CompetitionInfo>(folder, "CompetitionInfo.xml")?.Competition ?? new List<Competition>())
                changeRows("INSERT OR IGNORE INTO " + sCOMPETITION_TABLE + " (ID, Name, CompanyID) VALUES (@p0, @p1, @p2)", competition.Id, competition.Name, competition.Company_id);
            foreach (var subject in readXml<Subjects>(folder, "Subjects.xml")?.Subject ?? new List<Subject>())
                changeRows("INSERT OR IGNORE INTO " + sSUBJECTS_TABLE + " (ID, Name, CompetitionID) VALUES (@p0, @p1, @p2)", subject.Id, subject.Name, subject.Competition_id);
            foreach (var topic in readXml<Topics>(folder, "Topics.xml")?.Topic ?? new List<Topic>())
                changeRows("INSERT OR IGNORE INTO " + sTOPICS_TABLE + " (ID, Name, CompetitionID, SubjectID) VALUES (@p0, @p1, @p2, @p3)", topic.Id, topic.Name, topic.Competition_id, topic.Subject_id);
            foreach (var subtopic in readXml<Subtopics>(folder, "Subtopics.xml")?.Subtopic ?? new List<Subtopic>())
                changeRows("INSERT OR IGNORE INTO " + sSUB_TOPICS_TABLE + " (ID, Name, TopicID) VALUES (@p0, @p1, @p2)", subtopic.Id, subtopic.Name, subtopic.Topic_id);
            // Hierarchy rows link each QuestionID to its company, competition, subject, topic and
            // subtopic IDs, and submitTest follows these links to add marks.
            foreach (var hierarchy in readXml<Hierarchies>(folder, "Hierarchies.xml")?.Hierarchy ?? new List<Hierarchy>())
                changeRows("INSERT OR IGNORE INTO " + sHIERARCHY_TABLE + " (ID, QuestionID, CompanyID, CompetitionID, SubjectID, TopicID, SubTopicID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    hierarchy.Id, hierarchy.Question_id, hierarchy.Company_id, hierarchy.Competition_id, hierarchy.Subject_id, hierarchy.Topic_id, hierarchy.Sub_topic_id);
        }

        /// <summary>
        /// Returns null both when the file is absent and when it fails to deserialize. The failure
        /// is logged with the path, but callers cannot tell the two cases apart.
        /// </summary>
        private static T readXml<T>(string folder, string fileName) where T : class
        {
            string path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
                return null;
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    // XmlSerializer maps the XML root onto type T; a root that does not match T
                    // throws and takes the catch path.
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), path);
            }
            return null;
        }

        /// <summary>
        /// Scores a submitted paper: a right answer gains the question's MaxMarks, a wrong one
        /// loses its NegativeMarks and an unanswered one counts nothing. Each answered question's
        /// MaxMarks (attempted) and result (gained) are added to its competition, subject, topic and
        /// subtopic. The test's row gets the score and one more attempt, and a score row waits for
        /// the sync to upload it. Returns the score.
        /// </summary>
        public float submitTest(TestPaperHelpers paper, string paperPath, string studentLoginID)
        {
            // The score starts at 0 and can end negative when wrong answers outweigh right ones.
            float score = 0;
            // Only questions with a non-empty UserAnswer are scored. A whitespace-only answer
            // passes this filter and, once trimmed, is compared as "".
            foreach (Question question in paper.Questions.Question.Where(q => !string.IsNullOrEmpty(q.UserAnswer)))
            {
                // Marks are parsed with the invariant culture, so "2.5" reads as 2.5 whatever the
                // machine's locale; a value that is not a number throws.
                float maxMarks = Convert.ToSingle(question.MaxMarks, CultureInfo.InvariantCulture);
                // The match ignores case and surrounding spaces, and a null Answer never equals
                // the trimmed answer, so that question counts as wrong. With MaxMarks 4 and
                // NegativeMarks 1, a right answer gives +4 and a wrong one -1, so two right and
                // one wrong give 7.
                float gained = string.Equals(question.UserAnswer.Trim(), question.Answer?.Trim(), StringComparison.OrdinalIgnoreCase)
                    ? maxMarks : -Convert.ToSingle(question.NegativeMarks, CultureInfo.InvariantCulture);
                score += gained;
                // {0} is filled with the hierarchy column for each level, and the four UPDATE
                // statements go in one command sharing @p0 (question ID), @p1 (MaxMarks) and @p2
                // (gained). Attempted marks grow by MaxMarks even for a wrong answer, and the
                // progress percentages divide by them.
                string marks = " SET AttemptedMarks = AttemptedMarks + @p1, MarksGained = MarksGained + @p2 WHERE ID IN (SELECT {0} FROM " + sHIERARCHY_TABLE + " WHERE QuestionID = @p0);";
                // ID IN (...) changes each matching row once per statement, even when several
                // hierarchy rows of the question name the same ID; a question with no hierarchy
                // row changes nothing. The marks are written question by question, before the test
                // row is saved.
                changeRows("UPDATE " + sCOMPETITION_TABLE + string.Format(marks, "CompetitionID") + "UPDATE " + sSUBJECTS_TABLE + string.Format(marks, "SubjectID") +
                    "UPDATE " + sTOPICS_TABLE + string.Format(marks, "TopicID") + "UPDATE " + sSUB_TOPICS_TABLE + string.Format(marks, "SubTopicID"), question.Id, maxMarks, gained);
            }
            // Read before saveTest because the replace overwrites the row. A test with 2 attempts
            // stored is saved with 3, and a test with no row starts at 1.
            TESTS_TABLE previous = getTEST(paper.Id);
            // The new object leaves PausedState and RemainingTime at 0, so the replace clears any
            // paused attempt.
            saveTest(new TESTS_TABLE
            {
                ID = Convert.ToInt32(paper.Id),
                Name = Path.GetFileNameWithoutExtension(paperPath),
                Path = paperPath,
                Status = 3,
                Score = score,
                TotalMarks = Convert.ToInt32(paper.TotalMarks),
                AttemptedCount = (previous?.AttemptedCount ?? 0) + 1
            });
            // TEST_MODE is fixed at 1. The time is local, formatted with the invariant culture as
            // year-month-day and 24-hour time, so it sorts as text. IsSubmittedToServer is not in
            // the column list, so its value comes from the table.
            changeRows("INSERT INTO " + sTESTS_SCORES_TABLE + " (TestID, StudentLoginID, Score, TEST_MODE, TestTakenDateTime) VALUES (@p0, @p1, @p2, 1, @p3)",
                paper.Id, studentLoginID, score, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            return score;
        }
    }
}
