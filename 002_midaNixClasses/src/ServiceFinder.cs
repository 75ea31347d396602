using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace midaNix.Classes
{
    class ServiceFinder
    {
        ServiceType serviceType;
        bool didFindService;
        ServiceFinderDelegate theDelegate;

        public ServiceFinder(ServiceFinderDelegate aDelegate)
        {
            didFindService = false;
            theDelegate = aDelegate;
        }

        public void findService(ServiceType aServiceType)
        {
            serviceType = aServiceType;

            Thread findThread = new Thread(startFindingService);
            findThread.Start();
        }

        public void startFindingService()
        {
            OptionsManager om = OptionsManager.sharedOptionsManager;

            int portToConnect;

            if (serviceType == ServiceType.ServiceTypeVNC)
            {
                portToConnect = om.vncSearchPort;
            }
            else if (serviceType == ServiceType.ServiceTypeSSH)
            {
                portToConnect = om.sshSearchPort;
            }
            else
            {
                portToConnect = -1;
            }

            try
            {
                TcpClient tcp = new TcpClient();
                tcp.Connect(new IPEndPoint(IPAddress.Loopback, portToConnect));

                #region Test the protocol and determine whether a local service is running
                if (tcp.Connected)
                {
                    if (serviceType == ServiceType.ServiceTypeVNC)
                    {
                        Byte[] data = new Byte[3];

                        tcp.GetStream().Read(data, 0, 3);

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

            theDelegate.networkServiceWasFound(serviceType, portToConnect, IPAddress.Loopback.ToString(), didFindService);
        }
    }
}
