namespace SHIELD
{
    /// <summary>
    /// The address of the app's server (SERVER_SETTINGS_TABLE).
    /// </summary>
    public class ServerSettings
    {
        private readonly string ip;
        private readonly string port;

        public ServerSettings(string ip, string port)
        {
            this.ip = ip;
            this.port = port;
        }

        public string getIP() => ip;
        public string getPort() => port;
    }
}
