/*
 * Advertises one Service on the local network through the zeroconf NetService, with a TXT record
 * os=win, and withdraws it on request; progress and errors go to the connect form's log.
 */
using System;
using ZeroconfService;
using System.Collections;

namespace midaNix.Classes
{
    class ServicePublisher
    {
        NetService zeroConfService;
        Service theService;

        public void StopPublishing()
        {
            if (zeroConfService != null)
            {
                ConnectForm.theForm.Log("Local share stopped");
                zeroConfService.Stop();
                zeroConfService = null;
            }
        }

        public void StartPublishing( Service aService)
        {
            theService = aService;

            // Withdraws any earlier advertisement first, so at most one is live per publisher.
            StopPublishing();

            zeroConfService = new NetService("", theService.bonjourServiceName, theService.name, theService.port);

            Hashtable records = new Hashtable();

            records.Add("os", "win");
            zeroConfService.setTXTRecordData(ZeroconfService.NetService.DataFromTXTRecordDictionary(records));

            try
            {
                zeroConfService.Publish();

                ConnectForm.theForm.Log("Local share started");
            }
            catch (Exception e)
            {
                // An exception message mentioning dnssd is taken to mean the Bonjour runtime is
                // absent; in either case the half-created service is then torn down.
                if (e.Message.Contains("dnssd"))
                {
                    ConnectForm.theForm.Log("Bonjour not found.\r\n\r\nPlease install the latest verion of iTunes.");
                }
                else
                {
                    ConnectForm.theForm.Log("Error with Bonjour: " + e.Message);
                }
                StopPublishing();
            }
        }
    }
}
