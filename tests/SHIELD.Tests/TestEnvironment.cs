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

        internal static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "shield-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
