using System;
using System.IO;
using System.Net;
using System.Threading;

namespace alvoLin
{
    /// <summary>
    /// Reports marketing events (first login, first connect) to the analytics api.
    /// </summary>
    public class MarketingReportManager
    {
        private const string apiRoot = "https://analytics.example";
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
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(apiRoot + "/" + kReportMethod + "?mid="
                        + Uri.EscapeDataString(marketingID) + "&event=" + Uri.EscapeDataString(eventName));
                    request.KeepAlive = false;
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.Method = "POST";
                    request.ContentLength = 0;
                    using (StreamReader responseStream = new StreamReader(request.GetResponse().GetResponseStream()))
                    {
                        responseStream.ReadToEnd();
                    }
                }
                catch (Exception) { }
            };
            new Thread(reportThreadStart).Start();
        }
    }
}
