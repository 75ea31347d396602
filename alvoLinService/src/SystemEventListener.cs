using alvoLin;
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace alvoLinService
{
    public partial class SystemEventListener : Form
    {
        //from windows.h
        private const int WM_POWERBROADCAST = 0x218;
        /// <summary>
        /// Resume is detected only through this message in WndProc. The PowerModeChanged handler
        /// acts on Suspend alone.
        /// </summary>
        private const int PBT_APMRESUMEAUTOMATIC = 0x0012;

        private ConnectionManager cm;

        // Remembers whether the user was connected when the computer suspended/slept. If it is SignedIn, the connection is re-established on Resume. 
        private ConnectionTarget savedConnectionTarget;

        public SystemEventListener(ConnectionManager connectionManager)
        {
            cm = connectionManager;
            // Starting at SignedOut means a wake without an earlier drop on suspend never
            // starts a connection.
            savedConnectionTarget = ConnectionTarget.SignedOut;
            InitializeComponent();
        }

        private void HiddenForm_Load(object sender, EventArgs e)
        {
            // SystemEvents is static and keeps a reference to this handler, so it must be removed
            // again in FormClosing.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(this.SystemEvents_PowerModeChanged);
        }

        private void HiddenForm_FormClosing(object sender, EventArgs e)
        {
            // A new delegate still removes the earlier one, because delegates compare equal by
            // target and method.
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(this.SystemEvents_PowerModeChanged);
        }

        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend) {
                this.PowerMode_Suspend();
                return;
            }
        }

        //flag for application suspend, save connection state
        private void PowerMode_Suspend()
        {
            // The connection is dropped and remembered only when the target is SignedIn and the
            // state Connected. A pending connection is left alone.
            if (cm.getConnectionTarget() == ConnectionTarget.SignedIn
                && cm.getConnectionState() == ConnectionState.Connected)
            {
                //cnxn was on before the suspend, stop the cnxn and remember it
                cm.userRequestedStateChange();
                this.savedConnectionTarget = ConnectionTarget.SignedIn;
            }
        }

        //restore connection target if it was connected before power state change
        private void PowerMode_Resume()
        {
            if (savedConnectionTarget == ConnectionTarget.SignedIn)
            {
                // The restore call is made only while the target is still SignedOut, so a
                // connection already requested again is not touched.
                if (cm.getConnectionTarget() == ConnectionTarget.SignedOut)
                {
                    cm.userRequestedStateChange();
                }
                savedConnectionTarget = ConnectionTarget.SignedOut;
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_POWERBROADCAST)
            {
                // For this message, WParam holds the power event code.
                int state = m.WParam.ToInt32();
                if (state == PBT_APMRESUMEAUTOMATIC)
                {
                    this.PowerMode_Resume();
                }
            }
            // Every message, power broadcasts included, still reaches the default handling.
            base.WndProc(ref m);
        }
    }
}
