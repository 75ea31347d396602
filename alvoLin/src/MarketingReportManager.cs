using System;
using System.Threading;

namespace alvoLin
{
    /// <summary>
    /// Reports marketing events (first login, first connect) to the analytics api.
    /// </summary>
    public class MarketingReportManager
    {
        private const string kReportMethod = "report";

        private string marketingID;

        public MarketingReportManager(string marketingIDIn)
        {
            marketingID = marketingIDIn;
        }

        public void report(string eventName)
        {
            ThreadStart reportThreadStart = delegate()
            {
                try
                {
                    ServerInfoManager.Post(kReportMethod, "mid=" + Uri.EscapeDataString(marketingID)
                        + "&event=" + Uri.EscapeDataString(eventName));
                }
                catch (Exception) { }
            };
            new Thread(reportThreadStart).Start();
        }
    }
}
