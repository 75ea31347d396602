using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace alvoLin
{
    public class TightVNCServiceClient : ITightVNCClient
    {
        public bool isStarted
        {
            get { return isStarted_; }
        }

        public TightVNCServiceClient()
        {
            isStarted_ = false;

        }
        public void setDelegates(IVNCClientDelegate del, IOptionsManager optionsManager)
        {
            theDelegate_ = del;
            om = optionsManager;
        }

        // Start the tight VNC server using port number
        public void Start(int port)
        {
            bool isStarted = TightVNCServiceDLL.ServiceStart(port);

            if (isStarted)
            {
                if (om.autoManageVNCPassword)
                    SetPassword(om.password);
                else
                {
                    // else use it if not dummy
                    if (!om.vncPassword.Equals("dummyvnc"))
                        SetPassword(om.vncPassword);
                }

                if (TightVNCServiceDLL.ServiceIsStarted())
                {
                    isStarted_ = true;
                    theDelegate_.startSucceeded(port);
                }
                else
                {
                    isStarted_ = false;
                    theDelegate_.startFailedError();
                }
            }
            else
            {
                theDelegate_.startFailedMutex();
            }
        }

        // Stop the tight VNC server
        public void Stop()
        {
            if (isStarted_)
            {
                TightVNCServiceDLL.ServiceStop();
                isStarted_ = false;
            }
        }

        // Set the password for the Tight VNC server
        public void SetPassword(string password)
        {
            TightVNCServiceDLL.ServiceSetPassword(password);
        }

        // Set the port number for the Tight VNC server
        public void SetPort(int port)
        {
            TightVNCServiceDLL.ServiceSetPort(port);
        }
        
        public int GetPort()
        {
            return TightVNCServiceDLL.ServiceGetPort();
        }
        
        #region Private Instance Variables
        private bool isStarted_;
        #endregion
        
        #region Private Delegates
        private IVNCClientDelegate theDelegate_;
        private IOptionsManager om;
        #endregion

    }

    class TightVNCServiceDLL
    {
        #region vncserver-wrapper DLL
        // Start the VNC server using a given port number.
        [DllImport("vncservice-wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ServiceStart(int port);

        // Check if the server is already running.
        [DllImport("vncservice-wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ServiceIsStarted();

        // Stop the VNC server.
        [DllImport("vncservice-wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ServiceStop();

        // Set the authentication password
        [DllImport("vncservice-wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ServiceSetPassword([MarshalAs(UnmanagedType.LPStr), In] string password);

        // Get the port number for the Tight VNC server
        [DllImport("vncservice-wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ServiceGetPort();

        // Set the port number for the Tight VNC server
        [DllImport("vncservice-wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ServiceSetPort(int port);
        #endregion
    }
}
