using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;

namespace alvoLin
{
    public class ServerInfoManager
    {
        public const string kServerInfoApiServersKey = "servers";
        public const string kServerInfoApiServerJIDKey = "jid";
        public const string kServerInfoApiServerNameKey = "name";
        public const string kServerInfoApiAddServerMethod = "add_server";

        
        public static void addServerWithInfo(Dictionary<string, string> serverInfo, string userID)
        {
            try
            {
                var jsonKVs = serverInfo.Select((KeyValuePair<string, string> kvp) => { return "\"" + kvp.Key + "\":\"" + kvp.Value + "\""; });
                var jsonStr = "{" + string.Join(",", jsonKVs.ToArray()) + "}";
                ThreadStart addServerThreadStart = delegate()
                {
                    Post(kServerInfoApiAddServerMethod, "email=" + userID + "&si=" + jsonStr);
                };

                new Thread(addServerThreadStart).Start();         
            }
            catch(Exception) { }
        }


       
        private const string apiRoot = "https://analytics.example";
        
        internal static void Post(string url, string parameters)
        {
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(apiRoot + "/" + url + "?" + parameters);
            request.KeepAlive = false;
            request.ContentType = "application/x-www-form-urlencoded";
            request.ProtocolVersion = HttpVersion.Version10;
            request.Method = "POST";

            try
            {
                WebResponse response = request.GetResponse();
                using ( StreamReader responseStream = new StreamReader(response.GetResponseStream()))
                {
                    responseStream.ReadToEnd();
                }
                
            } catch (System.Exception e) {
                System.Console.WriteLine(e.Message);
            }
        }
    }
}
