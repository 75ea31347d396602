using System;
using System.Text;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Json;
using alvoLin;

namespace midaNix.Classes
{
    /// <summary>
    /// Singleton that fetches update JSON and raises updateAvailableDelegate when the advertised
    /// version differs from the running one.
    /// </summary>
    class UpdateManager
    {
        public const String UpdateCheckUrl = "https://updates.example/updateCheck.php?os=win";

        public static readonly UpdateManager sharedUpdateManager = new UpdateManager();
        public delegate void UpdateAvailableDelegate(UpdateData updateData);

        public interface UpdateManagerDelegate
        {
            void updateAvailable(UpdateData updateData);
        }

        public UpdateManager.UpdateAvailableDelegate updateAvailableDelegate;
        
        private UpdateManager()
        {
        }

        /// <summary>
        /// Returns at once; RespCallback handles the response on a thread-pool thread, so the
        /// delegate also runs there.
        /// </summary>
        public void checkForUpdate()
        {
            HttpWebRequest req = null;
            UpdateRequestState rs = null;

            try
            {
                Uri uri = new Uri(UpdateCheckUrl);
                req = (HttpWebRequest)WebRequest.Create(uri);

                rs = new UpdateRequestState();
                rs.request = req;

                //  Issue the async request.

               req.BeginGetResponse( new AsyncCallback( RespCallback ), rs );
            }
            catch (Exception e)
            {
            }
        }

        private void RespCallback(IAsyncResult asyncResult)
        {
            HttpWebResponse resp = null;
            try
            {
                //Get the State object and the HttpWebRequest from it.
                UpdateRequestState rs = (UpdateRequestState)asyncResult.AsyncState;
                WebRequest req = rs.request;
                //  End the Asynchronous response and get the actual resonse object
                resp = (HttpWebResponse)req.EndGetResponse(asyncResult);
                //  Start reading data from the response stream.
                StringBuilder sb = new StringBuilder();
                Byte[] readBuff = new Byte[8192];

                //  Get Response Stream and store in responseStream property
                Stream responseStream = resp.GetResponseStream();

                String responseBufferedString = null;
                int bytesRead = 0;

                //  Read the stream in 8k chunks and append it do the string builder sb
                do
                {
                    //               //  Fill readBuff with n bytes from the stream

                    bytesRead = responseStream.Read(readBuff, 0, readBuff.Length);
                    // Zero bytes means the server closed the stream; everything read so far is
                    // then parsed.
                    if (bytesRead == 0)
                        break;

                    //              //  Convert read bytes into string that can be appended to sb.
                    responseBufferedString = Encoding.ASCII.GetString(readBuff, 0, bytesRead);


                    // Each chunk is decoded as ASCII, so any non-ASCII byte becomes '?' before the
                    // text is parsed as UTF-8 below.
                    sb.Append(responseBufferedString);

                } while (bytesRead > 0);

                Console.WriteLine(sb.ToString());

                UpdateData updateData = parseJsonResults(sb.ToString());

                // Any exception in this block, including an unparsable body or a null result, is
                // swallowed and no update is reported.
                if (needsUpdate(updateData.version))
                {
                    // A handler must be attached before checkForUpdate runs; otherwise this call
                    // throws and the catch hides it.
                    updateAvailableDelegate.Invoke(updateData);
                }

            }
            catch (Exception e)
            {
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                }
            }
        }

        private UpdateData parseJsonResults(String jsonStr)
        {
            DataContractJsonSerializer serializer =
            new DataContractJsonSerializer(typeof(UpdateData));

            MemoryStream stream =
                new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));

            // "as" yields null rather than throwing when the result is not UpdateData.
            UpdateData jsonObj = serializer.ReadObject(stream) as UpdateData;

            stream.Close();

            return jsonObj;
        }

        private bool needsUpdate(String newVersion)
        {

            if (!AppMetadataManager.sharedAppMetadataManager.version.Equals(newVersion))
            {
                return true;
            }

            return false;
        }
    }//class end

    //  State object for reading client data asynchronously
    class UpdateRequestState
    {
        public HttpWebRequest request;

        public UpdateRequestState()
        {
        }
    }

    /// <summary>
    /// Field names must match the JSON keys updateMsg, version and updateUrl, or those fields stay
    /// null.
    /// </summary>
    [Serializable]
    class UpdateData
    {
        public String updateMsg;

        public String version;

        public String updateUrl;
    }
}
