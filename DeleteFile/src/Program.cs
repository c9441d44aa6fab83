using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DeleteFile
{
    class Program
    {
        static void Main(string[] args)
        {
            string filename = "";

            // The last non-empty argument wins. With no arguments the name stays empty, which
            // gives "ispw_.db" and starts no program.
            foreach (var arg in args)
            {
                if (arg != null && arg != "")
                {
                    filename = arg;
                }
            }
            string dbFileName = "";
            // Dots are checked before spaces, so "My App.x" becomes "ispw_my appx.db". Only names
            // with a dot or a space are lowercased.
            if (filename.Contains("."))
            {
                dbFileName = "ispw_"+filename.Replace(".", "").ToLower()+ ".db";
            }
            else if (filename.Contains(" "))
            {
                dbFileName = "ispw_" + filename.Replace(" ", "").ToLower() + ".db";
            }
            else
            {
                dbFileName = "ispw_" + filename + ".db";
            }
            // The name "top" maps to a different data file.
            if (dbFileName == "ispw_top.db")
            {
                dbFileName = "ispw_topgmat.db";
            }
            
            string exeName = filename + ".exe";
            string processNameContains = filename;

            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            FileInfo dbFile = new FileInfo(localAppData + "\\"+dbFileName);

            var oProc = Process.GetProcesses().Where( n => n.ProcessName.Contains(processNameContains)).FirstOrDefault();


            #region

            if (File.Exists(localAppData + "\\" + dbFileName))
            {


                // This spins without any pause until an exclusive open succeeds, so the delete
                // below only runs once no other handle holds the file.
                do
                {

                } while (IsFileLocked(dbFile));

                File.Delete(localAppData + "\\" + dbFileName);

            }
            #endregion

           
            
            string path = localAppData + "\\" + "IXVORO";
            if (System.IO.Directory.Exists(path))
            {
                // The delete is recursive and removes every subfolder and file.
                System.IO.Directory.Delete(path, true);
            }

            var appProcess = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    FileName=exeName
                }
            };

            // With no name given there is no program to start.
            if (filename != "")
            {
                appProcess.Start();
            }
        }

        static bool IsFileLocked(FileInfo file)
        {
            try
            {
                // FileShare.None makes the open throw an IOException whenever any other handle is
                // open.
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (FileNotFoundException)
            {
                //the file does not exist (has already been processed)
                return false;
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                return true;
            }

            //file is not locked
            return false;
        }
    }
}
