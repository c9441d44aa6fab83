/*
 * Runs the DeleteFile program under mono against a throwaway local app data folder, then checks
 * which files it removed and that it launched the app it was given. RunDeleteFile puts a shell
 * script named after the app first on PATH. The script only touches a mark file, so the mark
 * appearing proves the launch. Each test fills its own fresh folder, so the two tests never share
 * files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SHIELD.Tests
{
    public class DeleteFileTests
    {
        /// <summary>
        /// Runs DeleteFile as the README starts it, with local app data at localAppData and a
        /// stand-in appName.exe on PATH that writes the returned mark file.
        /// </summary>
        private static string RunDeleteFile(string localAppData, string appName)
        {
            string bin = TestEnvironment.NewTempFolder();
            string mark = Path.Combine(bin, "started");
            string exe = Path.Combine(bin, appName + ".exe");
            // The shebang line lets the system run this script despite its .exe name, once the
            // next line makes it executable.
            File.WriteAllText(exe, "#!/bin/sh\ntouch '" + mark + "'\n");
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            // UseShellExecute must be false for the Environment entries set below to reach the
            // child process.
            var start = new ProcessStartInfo("mono") { UseShellExecute = false };
            start.ArgumentList.Add(TestEnvironment.RepoPath("DeleteFile", "bin", TestEnvironment.Configuration, "net48", "DeleteFile.exe"));
            start.ArgumentList.Add(appName);
            start.Environment["MONO_IOMAP"] = "all";
            // Under mono, LocalApplicationData resolves to XDG_DATA_HOME, so this points
            // DeleteFile at the temporary folder.
            start.Environment["XDG_DATA_HOME"] = localAppData;
            start.Environment["PATH"] = bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000), "DeleteFile did not end");
                Assert.Equal(0, process.ExitCode);
            }
            // The app may start after DeleteFile has exited, so this waits up to 100 × 100 ms, ten
            // seconds, for the mark. A mark that never appears is left for the caller's assertion.
            for (int i = 0; i < 100 && !File.Exists(mark); i++)
                Thread.Sleep(100);
            return mark;
        }

        [Fact]
        public void DeletesTheDatabaseAndDataFolderThenStartsTheApp()
        {
            string localAppData = TestEnvironment.NewTempFolder();
            File.WriteAllText(Path.Combine(localAppData, "ispw_Shield.db"), "db");
            // A nested folder holding its own file means the data folder can only go if it is
            // deleted recursively.
            Directory.CreateDirectory(Path.Combine(localAppData, "IXVORO", "logs"));
            File.WriteAllText(Path.Combine(localAppData, "IXVORO", "a.txt"), "a");
            File.WriteAllText(Path.Combine(localAppData, "IXVORO", "logs", "b.txt"), "b");

            string mark = RunDeleteFile(localAppData, "Shield");

            Assert.False(File.Exists(Path.Combine(localAppData, "ispw_Shield.db")));
            Assert.False(Directory.Exists(Path.Combine(localAppData, "IXVORO")));
            Assert.True(File.Exists(mark));
        }

        [Fact]
        public void NameWithADotMapsToTheLowercasedDotlessDatabase()
        {
            string localAppData = TestEnvironment.NewTempFolder();
            File.WriteAllText(Path.Combine(localAppData, "ispw_myapp.db"), "db");
            File.WriteAllText(Path.Combine(localAppData, "ispw_My.App.db"), "other");
            File.WriteAllText(Path.Combine(localAppData, "ispw_other.db"), "other");

            string mark = RunDeleteFile(localAppData, "My.App");

            // The decoys show the mapping: "My.App" loses its dots and is lowercased to myapp, so
            // only ispw_myapp.db goes. The dotted name and the unrelated database stay.
            Assert.False(File.Exists(Path.Combine(localAppData, "ispw_myapp.db")));
            Assert.True(File.Exists(Path.Combine(localAppData, "ispw_My.App.db")));
            Assert.True(File.Exists(Path.Combine(localAppData, "ispw_other.db")));
            Assert.True(File.Exists(mark));
        }
    }
}
