/*
 * Checks on a background thread whether a service of a given kind is listening on a loopback port,
 * then reports the outcome to a delegate. findService copies the type and port into fields and
 * starts a thread running startFindingService. That method connects, then checks the greeting the
 * server sends for VNC or SSH, or accepts a bare connection for RDP. Because the probe reads those
 * shared fields, each instance should run one probe at a time.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace alvoLin
{
    class ServiceFinder
    {
        ServiceType serviceType;
        int portToConnect;
        bool didFindService;
        ServiceFinderDelegate theDelegate;

        public ServiceFinder(ServiceFinderDelegate aDelegate)
        {
            didFindService = false;
            theDelegate = aDelegate;
        }

        public void findService(Service aService)
        {
            serviceType = aService.serviceType;
            portToConnect = aService.port;

            Thread findThread = new Thread(startFindingService);
            findThread.Start();
        }

        public void startFindingService()
        {
            TcpClient tcp = new TcpClient();
            // a service that waits for the client to speak first must not hold the search
            tcp.ReceiveTimeout = 5000;
            try
            {
                // A refused or failed connection throws, and the catch turns that into a not-found
                // result.
                tcp.Connect(new IPEndPoint(IPAddress.Loopback, portToConnect));

                #region Test the protocol and determine whether a local service is running
                if (tcp.Connected)
                {
                    if (serviceType == ServiceType.ServiceTypeVNC)
                    {
                        Byte[] data = new Byte[3];

                        tcp.GetStream().Read(data, 0, 3);

                        // A VNC server opens with its protocol banner, whose first three bytes are
                        // "RFB".
                        if ((data[0] == 'R') && (data[1] == 'F') && (data[2] == 'B'))
                        {
                            //we got our match
                            didFindService = true;
                        }
                    }
                    else if (serviceType == ServiceType.ServiceTypeSSH)
                    {
                        Byte[] data = new Byte[7];

                        tcp.GetStream().Read(data, 0, 7);

                        // An SSH greeting such as "SSH-2.0-..." has 'S', 'S', 'H' in bytes 0 to 2
                        // and '2' at index 4; byte 3 is not checked.
                        if (
                            (data[0] == 'S') &&
                            (data[1] == 'S') &&
                            (data[2] == 'H') &&
                            (data[4] == '2')
                            )
                        {
                            //we got our match
                            didFindService = true;
                        }
                    }
                    else if (serviceType == ServiceType.ServiceTypeRDP)
                    {
                        // an RDP server waits for the client to speak first
                        didFindService = true;
                    }
                    tcp.Client.Disconnect(false);
                }
                #endregion

                tcp.Client.Close();
                tcp.Close();

            }
            catch (Exception e)
            {
                didFindService = false;
            }
            finally
            {
                tcp.Close();
            }

            // Runs after the try, catch and finally, so the delegate is called in both the found
            // and not-found cases, and always on the worker thread rather than the caller's.
            theDelegate.networkServiceWasFound(serviceType, portToConnect, IPAddress.Loopback.ToString(), didFindService);
        }
    }
}
