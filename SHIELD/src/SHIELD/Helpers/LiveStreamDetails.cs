/*
 * Data holder for one live stream entry; date, sourceProvider and status are nullable and can be
 * absent.
 */
namespace SHIELD.Helpers
{
    public class LiveStreamDetails
    {
        public string activationCode;
        public int liveId;
        public string subject;
        public string description;
        public long? date;
        public string timeFrom;
        public string timeTo;
        public int? sourceProvider;
        public string liveUrl;
        public int? status;
        public string playerUrl;

    }
}
