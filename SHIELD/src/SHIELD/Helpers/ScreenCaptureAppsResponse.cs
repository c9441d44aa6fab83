/*
 * Data holder pairing an integer id with an application name.
 */
namespace SHIELD.Helpers
{
    public class ScreenCaptureAppsResponse
    {
        public int Id;
        public string AppName;
    }
}
