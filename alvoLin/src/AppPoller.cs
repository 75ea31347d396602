using System;

namespace alvoLin
{
    /*
     * The interface to the code that polls the currently active application
     * and reports its process name and window title.
     */
    public interface IAppPollerDelegate
    {
        /// <summary>
        /// Called with the foreground process name and its window title.
        /// </summary>
        void ReportCurrentApp(string processName, string windowTitle);
    }
    public interface IAppPoller
    {
        void SetDelegate(IAppPollerDelegate del);
        /// <summary>
        /// shouldSend decides whether the polled results are passed on.
        /// </summary>
        void Start(String username, String clientType, bool shouldSend);
        void Stop();
    }
}
