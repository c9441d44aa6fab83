using System.Configuration;

namespace SHIELD.Properties
{
    /// <summary>
    /// The user's settings, kept between runs: DecFilePaths lists, comma-separated, the decrypted
    /// files still to be deleted.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DecFilePaths
        {
            get { return (string)this[nameof(DecFilePaths)]; }
            set { this[nameof(DecFilePaths)] = value; }
        }
    }
}
