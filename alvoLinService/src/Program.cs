/*
 * Starts the Windows service, and if startup throws, writes the exception message and stack to the
 * Windows Application event log under its own source, then passes the exception to the error
 * reporter.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using alvoLin;

namespace alvoLinService
{

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            try
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
            { 
                new alvoLinService() 
            };
                ServiceBase.Run(ServicesToRun);
            }
            catch (Exception ex)
            {
                // The source is created only the first time a startup failure is logged; later
                // failures reuse it.
                string ExceptionLogSource = "WindowsService.ExceptionLog";
                if (!EventLog.SourceExists(ExceptionLogSource))
                {
                    EventLog.CreateEventSource(ExceptionLogSource, "Application");
                }
                EventLog warnLog = new EventLog();
                warnLog.Source = ExceptionLogSource;

                String ErrorText = String.Format(
                    "Exception: {0} \n\nStack: {1}",
                    ex.Message, ex.StackTrace
                );

                warnLog.WriteEntry(ErrorText, EventLogEntryType.Error);
                // No options or log buffer exist at this point, so both text arguments are empty.
                ErrorReportManager.ReportError(ex, "", ErrorReportManager.ErrorLocations.ServiceStart, "");
            }
        }
    }
}
