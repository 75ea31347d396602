using System;
using System.Text;

using System.IO;
using System.Net;

namespace alvoLin
{
    public static class ErrorReportManager
    {
        public enum ErrorLocations
        {
            ApplicationStart,
            ApplicationRun,
            ServiceStart,
            ServiceRun
        }
        private const string kApplicationStart = "application.start";
        private const string kApplicationRun = "application.run";
        private const string kServiceStart = "service.start";
        private const string kServiceRun = "service.run";

        private static string apiRoot = "http://errors.example/error/windows";

        /// <summary>
        /// Reports an exception to the error reporting api with the accompanying info
        /// </summary>
        /// <param name="e">The exception to be reported. You really should create one if it doesn't exist.</param>
        /// <param name="username">Typically this is the email address of the client. Passing an empty string is acceptable.</param>
        /// <param name="location">ErrorReportManager.ErrorLocations.x where x is any of the public values above.</param>
        /// <param name="logtext">Pass in a log here if you have one. Empty string is acceptable.</param>
        public static void ReportError(Exception e, string username, ErrorLocations location, string logtext)
        {
            string loc = "";
            switch(location)
            {
                case ErrorLocations.ApplicationRun:
                    loc = kApplicationRun;
                    break;
                case ErrorLocations.ApplicationStart:
                    loc = kApplicationStart;
                    break;
                case ErrorLocations.ServiceRun:
                    loc = kServiceRun;
                    break;
                case ErrorLocations.ServiceStart:
                    loc = kServiceStart;            
                    break;
            }


            string jsonstring = "{ \"stacktrace\" : \"" + e.StackTrace + "\" , \"email\" : \"" + username + "\" , \"message\" : \"" + e.Message + "\" , \"exception\" : \"" +
                e.GetType().FullName + "\" , \"location\" : \"" + loc + "\" , \"errorlog\" : \"" + logtext + "\" }";
            Post(jsonstring);
        }

        private static void Post(string jsonstr)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(jsonstr);

            int bytelen = bytes.Length;
   

            // Construct a Webrequest object encapsulating the call to the error reporting API.
            WebRequest ErrorRequest = System.Net.WebRequest.Create(apiRoot);
            ErrorRequest.ContentType = "application/json";
            ErrorRequest.Method = "POST";
            ErrorRequest.ContentLength = bytelen;
            Stream stream = ErrorRequest.GetRequestStream();
            stream.Write(bytes, 0, bytelen);
            try
            {
                ErrorRequest.GetResponse();
            }
            catch (Exception) { }


        }

    }


}
