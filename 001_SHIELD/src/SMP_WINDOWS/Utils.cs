using System;
using System.IO;

namespace SMP_WINDOWS
{
    public class Utils
    {
        /// <summary>
        /// A question's attempt state; QUESTIONS_TABLE.Status holds its number.
        /// </summary>
        public enum StQuestionStatus
        {
            NotVisited = 0,
            NotAnswered = 1,
            Answered = 2,
            MarkedForReview = 3
        }

        private static readonly object logLock = new object();

        /// <summary>
        /// Appends one line to IXVORO\log.txt under local app data. It never throws, since every
        /// catch block calls it.
        /// </summary>
        public static void LogFile(string message, string detail, string context = "")
        {
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVORO");
                lock (logLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + message + "\t" + detail + "\t" + context + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
