/*
 * Describes the settings store the agent reads and writes: account details, startup and access
 * flags, VNC and RDP server choices with their ports, and one-time notice flags, plus getHostName
 * and saveOptions. The getter-only properties firstRun, uniqueID and marketingID cannot be
 * assigned through this interface.
 */
using System;
using Microsoft.Win32;
using System.Runtime.Serialization.Json;

namespace alvoLin
{
    public interface IOptionsManager
    {
        #region permanent variables

        string username
        {
            get;
            set;
        }

        string password
        {
            get;
            set;
        }

        bool shouldRememberPassword
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only here, unlike firstLogin and firstConnect, which can be set.
        /// </summary>
        bool firstRun
        {
            get;
        }

        bool keepRunning
        {
            get;
            set;
        }

        bool isAutoStart
        {
            get;
            set;
        }

        bool isOnlyLocalAccess
        {
            get;
            set;
        }

        bool isServiceEnabled
        {
            get;
            set;
        }

        bool isUpdateEnabled
        {
            get;
            set;
        }


        bool shouldSkipLocalPortSearch
        {
            get;
            set;
        }

        int vncSearchPort
        {
            get;
            set;
        }

        bool autoManageVNCPassword
        {
            get;
            set;
        }

        bool shouldRunVNCServer
        {
            get;
            set;
        }

        int runPort
        {
            get;
            set;
        }

        /// <summary>
        /// An int here, whereas IJingleClient.Login takes its connectionMethod as a string.
        /// </summary>
        int googleConnectionMethod
        {
            get;
            set;
        }

        string vncPassword
        {
            get;
            set;
        }


        string rdpUsername
        {
            get;
            set;
        }

        /// <summary>
        /// A nullable bool has three states, true, false and null, and callers must handle null
        /// apart from false.
        /// </summary>
        bool? analyticsEnabled
        {
            get;
            set;
        }

        String uniqueID
        {
            get;
        }

        String marketingID
        {
            get;
        }

        bool firstLogin
        {
            get;
            set;
        }

        bool firstConnect
        {
            get;
            set;
        }

        bool displayedJingle0619Notice
        {
            get;
            set;
        }

        bool vncServerEnabled
        {
            get;
            set;
        }

        bool rdpServerEnabled
        {
            get;
            set;
        }

        int rdpSearchPort
        {
            get;
            set;
        }
        #endregion
        string getHostName();
        void saveOptions();
    }
}
