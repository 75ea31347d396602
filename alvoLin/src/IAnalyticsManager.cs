using System;
using System.Collections.Generic;

namespace alvoLin
{
    /*
     * The interface to the code that reports usage analytics
     */
    public class AppDatum
    {
    }

    public interface IAnalyticsManager
    {
        /// <summary>
        /// Records whether the user agreed to analytics.
        /// </summary>
        void ReportAgree(String username);
        void ReportDecline(String username);
        void SendApps(List<AppDatum> processStore, DateTime startTime, String username, String clientType);
    }
}
