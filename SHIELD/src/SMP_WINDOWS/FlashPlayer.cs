// Stand-in for the Flash (SWF) player: no Flash runtime can be had, so it says so and still records the reading.
using Microsoft.Web.WebView2.Core;

namespace SMP_WINDOWS
{
    public class FlashPlayer : ReaderForm
    {
        public FlashPlayer(string path) : base("Flash player")
        {
        }

        protected override void ShowContent(CoreWebView2 browser)
        {
            browser.NavigateToString("<p style='font-family:sans-serif'>Flash content cannot be played on this computer: no Flash player is available.</p>");
        }
    }
}
