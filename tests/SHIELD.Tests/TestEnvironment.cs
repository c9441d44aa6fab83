using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SHIELD.Tests
{
    internal static class TestEnvironment
    {
        /// <summary>
        /// Points local app data at a fresh temp folder before any app code reads it.
        /// </summary>
        [ModuleInitializer]
        internal static void PointLocalAppDataAtTemp()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewTempFolder());
        }

        /// <summary>
        /// The configuration these tests were built in, which the other programs were built in too.
        /// </summary>
        internal static string Configuration =>
            new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

        /// <summary>
        /// A path below the repository's root.
        /// </summary>
        internal static string RepoPath(params string[] parts)
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
                root = root.Parent;
            return Path.Combine(root.FullName, Path.Combine(parts));
        }

        internal static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "shield-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
