/*
 * A WinForms settings window that ties each control to a property on an options manager. Every
 * change handler writes the control's value straight back, and most also reveal the "updated on
 * connect" label. The owner builds it with the options manager, calls setDelegates, then
 * updateUIonLoad; that load fires the same handlers and hides the label at the end.
 * setControlsEnabled and updateVNCRDPCheckboxEnabledStates together decide which controls can be
 * used. The VNC and RDP status labels may be set from any thread, and a user close hides the
 * window instead of disposing it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using alvoLin;

namespace midaNix.Classes
{
	/// <summary>
	/// Settings window that writes each change straight into the options manager and shows the
	/// "updated on connect" note. It also shows VNC and RDP status pushed from other threads.
	/// </summary>
	public class SettingsForm : Form, ISettingsForm, IServerStatusDisplay
	{
		/// <summary>
		/// Designer container that owns the tooltip component, which is created with it, so Dispose
		/// releases the tooltip too.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.LinkLabel llSaveLog;
		private System.Windows.Forms.CheckBox cbOnlyLocal;
		private System.Windows.Forms.CheckBox cbLaunch;
		private System.Windows.Forms.Label lWarning;
		private System.Windows.Forms.Label lVersion;
		private System.Windows.Forms.GroupBox gbVNCServer;
		private System.Windows.Forms.RadioButton rbSearchVNCServer;
		private System.Windows.Forms.RadioButton rbRunVNCServer;
		private System.Windows.Forms.Label lVNCPassword;
		private System.Windows.Forms.TextBox tbVNCPassword;
		private System.Windows.Forms.NumericUpDown nIntPort;
		private System.Windows.Forms.CheckBox cbAutoManageVNCPassword;
        private System.Windows.Forms.Label lCustomRunPort;
        private System.Windows.Forms.NumericUpDown nIntRunPort;
        private System.Windows.Forms.ToolTip tipAdvancedSettings;
        private System.Windows.Forms.Label lGoogle;
        private System.Windows.Forms.ComboBox cbGoogleConnectionMethod;
        private System.Windows.Forms.Label lVNCServerStatus;
        /// <summary>
        /// A single dialog reused for every save; llSaveLog_LinkClicked resets its directory,
        /// title, file name and filter on each click.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog saveLogFileDialog;
        private System.Windows.Forms.CheckBox cbAnalyticsEnabled;
        private System.Windows.Forms.CheckBox cbKeepRunning;
        private System.Windows.Forms.CheckBox cbVNCServerEnabled;
        private System.Windows.Forms.GroupBox gbRDPServer;
        private System.Windows.Forms.CheckBox cbRDPServerEnabled;
        private System.Windows.Forms.Label lRDPServerStatus;
        private System.Windows.Forms.Label lSearchForRDPServerPort;
        private System.Windows.Forms.NumericUpDown nRDPSearchPort;


		/// <summary>
		/// Matches both status-label methods, so each can re-invoke itself on the UI thread.
		/// </summary>
		private delegate void UpdateLabelCallback(string text);

        /// <summary>
        /// Read and written by every handler without a null check, so the constructor must receive
        /// a non-null manager.
        /// </summary>
        IOptionsManager om;
        /// <summary>
        /// Used only to ask formIsQuitting before a cross-thread Invoke.
        /// </summary>
        IConnectForm theDelegate;
        ILogger logger;
        /// <summary>
        /// Decides whether the keep-running checkbox is shown and usable.
        /// </summary>
        bool isServiceManager;
        /// <summary>
        /// Gates the Google method list in both setControlsEnabled and setConnectionMethods.
        /// </summary>
        bool isGmail;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing)
		{
			// Only an explicit Dispose releases the container; the base call below runs in both
			// cases.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.llSaveLog = new System.Windows.Forms.LinkLabel();
            this.saveLogFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.cbOnlyLocal = new System.Windows.Forms.CheckBox();
            this.cbLaunch = new System.Windows.Forms.CheckBox();
            this.lWarning = new System.Windows.Forms.Label();
            this.lVersion = new System.Windows.Forms.Label();
            this.gbVNCServer = new System.Windows.Forms.GroupBox();
            this.lVNCServerStatus = new System.Windows.Forms.Label();
            this.lCustomRunPort = new System.Windows.Forms.Label();
            this.nIntRunPort = new System.Windows.Forms.NumericUpDown();
            this.rbSearchVNCServer = new System.Windows.Forms.RadioButton();
            this.rbRunVNCServer = new System.Windows.Forms.RadioButton();
            this.lVNCPassword = new System.Windows.Forms.Label();
            this.tbVNCPassword = new System.Windows.Forms.TextBox();
            this.nIntPort = new System.Windows.Forms.NumericUpDown();
            this.cbVNCServerEnabled = new System.Windows.Forms.CheckBox();
            this.cbAutoManageVNCPassword = new System.Windows.Forms.CheckBox();
            this.tipAdvancedSettings = new System.Windows.Forms.ToolTip(this.components);
            this.lGoogle = new System.Windows.Forms.Label();
            this.cbGoogleConnectionMethod = new System.Windows.Forms.ComboBox();
            this.cbAnalyticsEnabled = new System.Windows.Forms.CheckBox();
            this.cbKeepRunning = new System.Windows.Forms.CheckBox();
            this.gbRDPServer = new System.Windows.Forms.GroupBox();
            this.lRDPServerStatus = new System.Windows.Forms.Label();
            this.cbRDPServerEnabled = new System.Windows.Forms.CheckBox();
            this.lSearchForRDPServerPort = new System.Windows.Forms.Label();
            this.nRDPSearchPort = new System.Windows.Forms.NumericUpDown();
            this.gbVNCServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nIntRunPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nIntPort)).BeginInit();
            this.gbRDPServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nRDPSearchPort)).BeginInit();
            this.SuspendLayout();
            // 
            // llSaveLog
            // 
            this.llSaveLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.llSaveLog.AutoSize = true;
            this.llSaveLog.Location = new System.Drawing.Point(9, 482);
            this.llSaveLog.Name = "llSaveLog";
            this.llSaveLog.Size = new System.Drawing.Size(86, 13);
            this.llSaveLog.TabIndex = 61;
            this.llSaveLog.TabStop = true;
            this.llSaveLog.Text = "Save log to file...";
            this.tipAdvancedSettings.SetToolTip(this.llSaveLog, "Saves your alvoLin Connect log to a file.  Whenever\r\nyou contact us for technica" +
                    "l support (at \r\nsupport@vendor.example), it helps if you include\r\nyour saved " +
                    "log file.");
            this.llSaveLog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llSaveLog_LinkClicked);
            // 
            // cbOnlyLocal
            // 
            this.cbOnlyLocal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbOnlyLocal.AutoSize = true;
            this.cbOnlyLocal.Location = new System.Drawing.Point(12, 433);
            this.cbOnlyLocal.Name = "cbOnlyLocal";
            this.cbOnlyLocal.Size = new System.Drawing.Size(117, 17);
            this.cbOnlyLocal.TabIndex = 59;
            this.cbOnlyLocal.Text = "No Internet Access";
            this.tipAdvancedSettings.SetToolTip(this.cbOnlyLocal, resources.GetString("cbOnlyLocal.ToolTip"));
            this.cbOnlyLocal.UseVisualStyleBackColor = true;
            this.cbOnlyLocal.CheckedChanged += new System.EventHandler(this.cbOnlyLocal_CheckedChanged);
            // 
            // cbLaunch
            // 
            this.cbLaunch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbLaunch.AutoSize = true;
            this.cbLaunch.Location = new System.Drawing.Point(12, 412);
            this.cbLaunch.Name = "cbLaunch";
            this.cbLaunch.Size = new System.Drawing.Size(110, 17);
            this.cbLaunch.TabIndex = 58;
            this.cbLaunch.Text = "Launch on reboot";
            this.tipAdvancedSettings.SetToolTip(this.cbLaunch, resources.GetString("cbLaunch.ToolTip"));
            this.cbLaunch.UseVisualStyleBackColor = true;
            this.cbLaunch.CheckedChanged += new System.EventHandler(this.cbLaunch_CheckedChanged);
            // 
            // lWarning
            // 
            this.lWarning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lWarning.AutoSize = true;
            this.lWarning.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lWarning.Location = new System.Drawing.Point(55, 508);
            this.lWarning.Margin = new System.Windows.Forms.Padding(0);
            this.lWarning.Name = "lWarning";
            this.lWarning.Size = new System.Drawing.Size(176, 13);
            this.lWarning.TabIndex = 67;
            this.lWarning.Text = "Settings will be updated on connect";
            // 
            // lVersion
            // 
            this.lVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lVersion.AutoSize = true;
            this.lVersion.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lVersion.Location = new System.Drawing.Point(239, 508);
            this.lVersion.Margin = new System.Windows.Forms.Padding(0);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new System.Drawing.Size(35, 13);
            this.lVersion.TabIndex = 67;
            this.lVersion.Text = "v5.x.x";
            // 
            // gbVNCServer
            // 
            this.gbVNCServer.Controls.Add(this.lVNCServerStatus);
            this.gbVNCServer.Controls.Add(this.lCustomRunPort);
            this.gbVNCServer.Controls.Add(this.nIntRunPort);
            this.gbVNCServer.Controls.Add(this.rbSearchVNCServer);
            this.gbVNCServer.Controls.Add(this.rbRunVNCServer);
            this.gbVNCServer.Controls.Add(this.lVNCPassword);
            this.gbVNCServer.Controls.Add(this.tbVNCPassword);
            this.gbVNCServer.Controls.Add(this.nIntPort);
            this.gbVNCServer.Controls.Add(this.cbVNCServerEnabled);
            this.gbVNCServer.Controls.Add(this.cbAutoManageVNCPassword);
            this.gbVNCServer.Location = new System.Drawing.Point(12, 12);
            this.gbVNCServer.Name = "gbVNCServer";
            this.gbVNCServer.Size = new System.Drawing.Size(260, 237);
            this.gbVNCServer.TabIndex = 68;
            this.gbVNCServer.TabStop = false;
            this.gbVNCServer.Text = "VNC Server";
            // 
            // lVNCServerStatus
            // 
            this.lVNCServerStatus.AutoSize = true;
            this.lVNCServerStatus.Location = new System.Drawing.Point(10, 210);
            this.lVNCServerStatus.Name = "lVNCServerStatus";
            this.lVNCServerStatus.Size = new System.Drawing.Size(102, 13);
            this.lVNCServerStatus.TabIndex = 73;
            this.lVNCServerStatus.Text = "VNC server stopped";
            // 
            // lCustomRunPort
            // 
            this.lCustomRunPort.AutoSize = true;
            this.lCustomRunPort.Location = new System.Drawing.Point(43, 134);
            this.lCustomRunPort.Name = "lCustomRunPort";
            this.lCustomRunPort.Size = new System.Drawing.Size(88, 13);
            this.lCustomRunPort.TabIndex = 75;
            this.lCustomRunPort.Text = "Default VNC Port";
            // 
            // nIntRunPort
            // 
            this.nIntRunPort.Location = new System.Drawing.Point(46, 150);
            this.nIntRunPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nIntRunPort.Name = "nIntRunPort";
            this.nIntRunPort.Size = new System.Drawing.Size(64, 20);
            this.nIntRunPort.TabIndex = 74;
            this.tipAdvancedSettings.SetToolTip(this.nIntRunPort, "This is the port where alvoLin will run its internal VNC server. \r\nIf this port" +
                    " is unavailable, a new one will be chosen automatically.");
            this.nIntRunPort.Value = new decimal(new int[] {
            5900,
            0,
            0,
            0});
            this.nIntRunPort.ValueChanged += new System.EventHandler(this.nIntRunPort_ValueChanged);
            // 
            // rbSearchVNCServer
            // 
            this.rbSearchVNCServer.AutoSize = true;
            this.rbSearchVNCServer.Location = new System.Drawing.Point(13, 180);
            this.rbSearchVNCServer.Name = "rbSearchVNCServer";
            this.rbSearchVNCServer.Size = new System.Drawing.Size(169, 17);
            this.rbSearchVNCServer.TabIndex = 71;
            this.rbSearchVNCServer.TabStop = true;
            this.rbSearchVNCServer.Text = "Search for VNC Server on port";
            this.tipAdvancedSettings.SetToolTip(this.rbSearchVNCServer, resources.GetString("rbSearchVNCServer.ToolTip"));
            this.rbSearchVNCServer.UseVisualStyleBackColor = true;
            this.rbSearchVNCServer.CheckedChanged += new System.EventHandler(this.rbSearchVNCServer_CheckedChanged);
            // 
            // rbRunVNCServer
            // 
            this.rbRunVNCServer.AutoSize = true;
            this.rbRunVNCServer.Location = new System.Drawing.Point(13, 47);
            this.rbRunVNCServer.Name = "rbRunVNCServer";
            this.rbRunVNCServer.Size = new System.Drawing.Size(104, 17);
            this.rbRunVNCServer.TabIndex = 72;
            this.rbRunVNCServer.TabStop = true;
            this.rbRunVNCServer.Text = "Run VNC Server";
            this.tipAdvancedSettings.SetToolTip(this.rbRunVNCServer, resources.GetString("rbRunVNCServer.ToolTip"));
            this.rbRunVNCServer.UseVisualStyleBackColor = true;
            this.rbRunVNCServer.CheckedChanged += new System.EventHandler(this.rbRunVNCServer_CheckedChanged);
            // 
            // lVNCPassword
            // 
            this.lVNCPassword.AutoSize = true;
            this.lVNCPassword.Location = new System.Drawing.Point(42, 90);
            this.lVNCPassword.Name = "lVNCPassword";
            this.lVNCPassword.Size = new System.Drawing.Size(77, 13);
            this.lVNCPassword.TabIndex = 70;
            this.lVNCPassword.Text = "VNC password";
            // 
            // tbVNCPassword
            // 
            this.tbVNCPassword.Location = new System.Drawing.Point(45, 106);
            this.tbVNCPassword.Name = "tbVNCPassword";
            this.tbVNCPassword.PasswordChar = '*';
            this.tbVNCPassword.Size = new System.Drawing.Size(172, 20);
            this.tbVNCPassword.TabIndex = 69;
            this.tipAdvancedSettings.SetToolTip(this.tbVNCPassword, "Set your VNC password here");
            this.tbVNCPassword.TextChanged += new System.EventHandler(this.tbVNCPassword_TextChanged);
            // 
            // nIntPort
            // 
            this.nIntPort.Location = new System.Drawing.Point(183, 179);
            this.nIntPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nIntPort.Name = "nIntPort";
            this.nIntPort.Size = new System.Drawing.Size(64, 20);
            this.nIntPort.TabIndex = 68;
            this.tipAdvancedSettings.SetToolTip(this.nIntPort, "Set the port where you are running an external VNC server here.");
            this.nIntPort.Value = new decimal(new int[] {
            5900,
            0,
            0,
            0});
            this.nIntPort.ValueChanged += new System.EventHandler(this.nIntPort_ValueChanged);
            // 
            // cbVNCServerEnabled
            // 
            this.cbVNCServerEnabled.AutoSize = true;
            this.cbVNCServerEnabled.Location = new System.Drawing.Point(13, 24);
            this.cbVNCServerEnabled.Name = "cbVNCServerEnabled";
            this.cbVNCServerEnabled.Size = new System.Drawing.Size(65, 17);
            this.cbVNCServerEnabled.TabIndex = 67;
            this.cbVNCServerEnabled.Text = "Enabled";
            this.cbVNCServerEnabled.UseVisualStyleBackColor = true;
            this.cbVNCServerEnabled.CheckedChanged += new System.EventHandler(this.cbVNCServerEnabled_CheckedChanged);
            // 
            // cbAutoManageVNCPassword
            // 
            this.cbAutoManageVNCPassword.AutoSize = true;
            this.cbAutoManageVNCPassword.Location = new System.Drawing.Point(25, 70);
            this.cbAutoManageVNCPassword.Name = "cbAutoManageVNCPassword";
            this.cbAutoManageVNCPassword.Size = new System.Drawing.Size(212, 17);
            this.cbAutoManageVNCPassword.TabIndex = 67;
            this.cbAutoManageVNCPassword.Text = "Use Gmail Password for VNC Password";
            this.tipAdvancedSettings.SetToolTip(this.cbAutoManageVNCPassword, resources.GetString("cbAutoManageVNCPassword.ToolTip"));
            this.cbAutoManageVNCPassword.UseVisualStyleBackColor = true;
            this.cbAutoManageVNCPassword.CheckedChanged += new System.EventHandler(this.cbAutoManageVNCPassword_CheckedChanged);
            // 
            // lGoogle
            // 
            this.lGoogle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lGoogle.AutoSize = true;
            this.lGoogle.Location = new System.Drawing.Point(10, 365);
            this.lGoogle.Name = "lGoogle";
            this.lGoogle.Size = new System.Drawing.Size(137, 13);
            this.lGoogle.TabIndex = 70;
            this.lGoogle.Text = "Google Connection Method";
            this.tipAdvancedSettings.SetToolTip(this.lGoogle, resources.GetString("lGoogle.ToolTip"));
            // 
            // cbGoogleConnectionMethod
            // 
            this.cbGoogleConnectionMethod.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbGoogleConnectionMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbGoogleConnectionMethod.FormattingEnabled = true;
            this.cbGoogleConnectionMethod.Items.AddRange(new object[] {
            "HTTPS",
            "HTTP",
            "XMPP"});
            this.cbGoogleConnectionMethod.Location = new System.Drawing.Point(153, 362);
            this.cbGoogleConnectionMethod.Name = "cbGoogleConnectionMethod";
            this.cbGoogleConnectionMethod.Size = new System.Drawing.Size(121, 21);
            this.cbGoogleConnectionMethod.TabIndex = 71;
            this.tipAdvancedSettings.SetToolTip(this.cbGoogleConnectionMethod, resources.GetString("cbGoogleConnectionMethod.ToolTip"));
            this.cbGoogleConnectionMethod.SelectedIndexChanged += new System.EventHandler(this.cbGoogleConnectionMethod_SelectedIndexChanged);
            // 
            // cbAnalyticsEnabled
            // 
            this.cbAnalyticsEnabled.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbAnalyticsEnabled.AutoSize = true;
            this.cbAnalyticsEnabled.Location = new System.Drawing.Point(12, 455);
            this.cbAnalyticsEnabled.Name = "cbAnalyticsEnabled";
            this.cbAnalyticsEnabled.Size = new System.Drawing.Size(190, 17);
            this.cbAnalyticsEnabled.TabIndex = 72;
            this.cbAnalyticsEnabled.Text = "Enable anonymized data collection";
            this.tipAdvancedSettings.SetToolTip(this.cbAnalyticsEnabled, "Checking this option will allow alvoLin Connect to send anonymized usage data t" +
                    "o help improve user experience. For more information, visit http://www.vendor" +
                    ".example/dataprivacy/\r\n");
            this.cbAnalyticsEnabled.UseVisualStyleBackColor = true;
            this.cbAnalyticsEnabled.CheckedChanged += new System.EventHandler(this.cbAnalyticsEnabled_CheckedChanged);
            // 
            // cbKeepRunning
            // 
            this.cbKeepRunning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbKeepRunning.AutoSize = true;
            this.cbKeepRunning.Location = new System.Drawing.Point(12, 389);
            this.cbKeepRunning.Name = "cbKeepRunning";
            this.cbKeepRunning.Size = new System.Drawing.Size(185, 17);
            this.cbKeepRunning.TabIndex = 73;
            this.cbKeepRunning.Text = "Keep service connected on close";
            this.tipAdvancedSettings.SetToolTip(this.cbKeepRunning, resources.GetString("cbKeepRunning.ToolTip"));
            this.cbKeepRunning.UseVisualStyleBackColor = true;
            this.cbKeepRunning.CheckedChanged += new System.EventHandler(this.cbKeepRunning_CheckedChanged);
            // 
            // gbRDPServer
            // 
            this.gbRDPServer.Controls.Add(this.lSearchForRDPServerPort);
            this.gbRDPServer.Controls.Add(this.lRDPServerStatus);
            this.gbRDPServer.Controls.Add(this.cbRDPServerEnabled);
            this.gbRDPServer.Controls.Add(this.nRDPSearchPort);
            this.gbRDPServer.Location = new System.Drawing.Point(12, 255);
            this.gbRDPServer.Name = "gbRDPServer";
            this.gbRDPServer.Size = new System.Drawing.Size(260, 101);
            this.gbRDPServer.TabIndex = 68;
            this.gbRDPServer.TabStop = false;
            this.gbRDPServer.Text = "RDP Proxy";
            // 
            // lRDPServerStatus
            // 
            this.lRDPServerStatus.AutoSize = true;
            this.lRDPServerStatus.Location = new System.Drawing.Point(10, 74);
            this.lRDPServerStatus.Name = "lRDPServerStatus";
            this.lRDPServerStatus.Size = new System.Drawing.Size(0, 13);
            this.lRDPServerStatus.TabIndex = 68;
            // 
            // cbRDPServerEnabled
            // 
            this.cbRDPServerEnabled.AutoSize = true;
            this.cbRDPServerEnabled.Location = new System.Drawing.Point(13, 24);
            this.cbRDPServerEnabled.Name = "cbRDPServerEnabled";
            this.cbRDPServerEnabled.Size = new System.Drawing.Size(65, 17);
            this.cbRDPServerEnabled.TabIndex = 67;
            this.cbRDPServerEnabled.Text = "Enabled";
            this.cbRDPServerEnabled.UseVisualStyleBackColor = true;
            this.cbRDPServerEnabled.CheckedChanged += new System.EventHandler(this.cbRDPServerEnabled_CheckedChanged);
            // 
            // lSearchForRDPServerPort
            // 
            this.lSearchForRDPServerPort.AutoSize = true;
            this.lSearchForRDPServerPort.Location = new System.Drawing.Point(10, 44);
            this.lSearchForRDPServerPort.Name = "lSearchForRDPServerPort";
            this.lSearchForRDPServerPort.Size = new System.Drawing.Size(152, 13);
            this.lSearchForRDPServerPort.TabIndex = 68;
            this.lSearchForRDPServerPort.Text = "Search for RDP Server on port";
            // 
            // nRDPSearchPort
            // 
            this.nRDPSearchPort.Location = new System.Drawing.Point(168, 42);
            this.nRDPSearchPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nRDPSearchPort.Name = "nRDPSearchPort";
            this.nRDPSearchPort.Size = new System.Drawing.Size(64, 20);
            this.nRDPSearchPort.TabIndex = 68;
            this.nRDPSearchPort.Value = new decimal(new int[] {
            3389,
            0,
            0,
            0});
            this.nRDPSearchPort.ValueChanged += new System.EventHandler(this.nRDPSearchPort_ValueChanged);
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(286, 530);
            this.Controls.Add(this.cbKeepRunning);
            this.Controls.Add(this.cbAnalyticsEnabled);
            this.Controls.Add(this.cbGoogleConnectionMethod);
            this.Controls.Add(this.lGoogle);
            this.Controls.Add(this.gbRDPServer);
            this.Controls.Add(this.gbVNCServer);
            this.Controls.Add(this.lVersion);
            this.Controls.Add(this.lWarning);
            this.Controls.Add(this.llSaveLog);
            this.Controls.Add(this.cbOnlyLocal);
            this.Controls.Add(this.cbLaunch);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "SettingsForm";
            this.Text = "Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SettingsForm_FormClosing);
            this.Load += new System.EventHandler(this.SettingsForm_Load);
            this.gbVNCServer.ResumeLayout(false);
            this.gbVNCServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nIntRunPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nIntPort)).EndInit();
            this.gbRDPServer.ResumeLayout(false);
            this.gbRDPServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nRDPSearchPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion



		/// <summary>
		/// Inside InitializeComponent, each numeric default is assigned before its ValueChanged
		/// handler is attached, so no handler runs while om is still null.
		/// </summary>
		public SettingsForm(IOptionsManager optionsManager, bool isService)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            om = optionsManager;
            isServiceManager = isService;
            // Defaults to true, so the Google method list stays usable until setConnectionMethods
            // says otherwise.
            isGmail = true;
		}

        /// <summary>
        /// Must be called before any status update arrives from another thread or any log save,
        /// since both use these fields without a null check.
        /// </summary>
        public void setDelegates(IConnectForm connectForm, ILogger log)
        {
            theDelegate = connectForm;
            logger = log;
        }

        /// <summary>
        /// Works in three passes: it sets the general controls, then the VNC/RDP lock, then narrows
        /// the VNC controls to the chosen mode. A child control reports Enabled as false while its
        /// group box is disabled, so the reads below also reflect the group state.
        /// </summary>
        public void setControlsEnabled(bool isEnabled)
        {
            cbOnlyLocal.Enabled = isEnabled;
            cbLaunch.Enabled = isEnabled;
            cbAnalyticsEnabled.Enabled = isEnabled;
            rbRunVNCServer.Enabled = isEnabled;
            rbSearchVNCServer.Enabled = isEnabled;
            gbVNCServer.Enabled = isEnabled;
            lVNCPassword.Enabled = isEnabled;
            lGoogle.Enabled = isEnabled;
            // The Google method can only be changed for Gmail accounts.
            cbGoogleConnectionMethod.Enabled = isEnabled && isGmail;
            lVNCServerStatus.Enabled = isEnabled;
            gbRDPServer.Enabled = isEnabled;
            lRDPServerStatus.Enabled = isEnabled;
            // Special logic for VNC and RDP Enabled Checkboxes
            if (isEnabled)
            {
                // This step turns the VNC sub-controls on or off to match the VNC checkbox. The
                // lines below then narrow the password and port controls to the selected radio
                // button, so they must run after it.
                updateVNCRDPCheckboxEnabledStates();
            }
            else
            {
                // When disabling, the lock is ignored and both server checkboxes are turned off.
                cbRDPServerEnabled.Enabled = false;
                cbVNCServerEnabled.Enabled = false;
            }

            // Example: enabled, VNC checked, Run selected and auto-manage checked gives
            // auto-manage on, password box off, search port off and run port on.
            cbAutoManageVNCPassword.Enabled = (rbRunVNCServer.Enabled) && (rbRunVNCServer.Checked);
            tbVNCPassword.Enabled = (cbAutoManageVNCPassword.Enabled) && (!cbAutoManageVNCPassword.Checked);
            // The external-server port is editable only in search mode.
            nIntPort.Enabled = (rbSearchVNCServer.Enabled) && (rbSearchVNCServer.Checked);
            nIntRunPort.Enabled = (rbRunVNCServer.Enabled) && (rbRunVNCServer.Checked);
            cbKeepRunning.Visible = isServiceManager;
            // Keep-running applies only when running as the service manager. Otherwise it is both
            // hidden and disabled.
            cbKeepRunning.Enabled = (isServiceManager) ? isEnabled : false;
        }

        /// <summary>
        /// Keeps at least one of VNC and RDP turned on. When only one is checked, that checkbox is
        /// disabled so it cannot be unchecked. When neither is checked, the enabled states are left
        /// as they were.
        /// </summary>
        public void updateVNCRDPCheckboxEnabledStates()
        {
            // With both checked, either one may be unchecked, because the other stays on.
            if (cbVNCServerEnabled.Checked && cbRDPServerEnabled.Checked)
            {
                cbVNCServerEnabled.Enabled = cbRDPServerEnabled.Enabled = true;
            }
            else if (cbVNCServerEnabled.Checked)
            {
                // VNC is the only one on, so it is locked while RDP remains free to toggle.
                cbVNCServerEnabled.Enabled = false;
                cbRDPServerEnabled.Enabled = true;
            }
            else if (cbRDPServerEnabled.Checked)
            {
                cbVNCServerEnabled.Enabled = true;
                cbRDPServerEnabled.Enabled = false;
            }
            // All VNC controls follow the VNC checkbox, whatever the run/search choice.
            // setControlsEnabled refines this afterwards.
            rbRunVNCServer.Enabled = rbSearchVNCServer.Enabled = cbAutoManageVNCPassword.Enabled = lVNCPassword.Enabled = tbVNCPassword.Enabled = lCustomRunPort.Enabled = nIntRunPort.Enabled = nIntPort.Enabled = cbVNCServerEnabled.Checked;
        }

        /// <summary>
        /// Copies every stored option into the controls. It may throw if a stored port or method
        /// index is out of range for its control.
        /// </summary>
        public void updateUIonLoad()
        {
            cbOnlyLocal.Checked = om.isOnlyLocalAccess;
            cbLaunch.Checked = om.isAutoStart;
            if (om.analyticsEnabled == true)
                cbAnalyticsEnabled.Checked = true;
            else // Unset (null) and False values will disable analytics checkbox
                cbAnalyticsEnabled.Checked = false;
            // NumericUpDown.Value throws if the stored port is outside 0 to 65535.
            nIntPort.Value = om.vncSearchPort;
            // Each Checked or Value assignment below fires its change handler when the value
            // differs. Those handlers write the value back to the options and show the warning,
            // which is hidden again once all are loaded.
            lVersion.Text = AppMetadataManager.sharedAppMetadataManager.version;
            // If this changes the box, its handler calls setControlsEnabled(true), which enables
            // every control during load.
            cbAutoManageVNCPassword.Checked = om.autoManageVNCPassword;
            cbKeepRunning.Checked = om.keepRunning;
            cbVNCServerEnabled.Checked = om.vncServerEnabled;
            cbRDPServerEnabled.Checked = om.rdpServerEnabled;
            nRDPSearchPort.Value = om.rdpSearchPort;
            // Runs after both server checkboxes are loaded so the lock reflects the saved state.
            updateVNCRDPCheckboxEnabledStates();
            // Setting the text fires TextChanged, which writes it back to vncPassword only when
            // auto-manage is off.
            updateVNCPasswordTextBox();
            // Checking one radio button unchecks the other, and both fire CheckedChanged. The
            // handlers ignore which state they moved to, so shouldRunVNCServer ends up as set by
            // the handler that runs last.
            if (om.shouldRunVNCServer)
            {
                rbRunVNCServer.Checked = true;
            }
            else
            {
                rbSearchVNCServer.Checked = true;
            }
            // This handler stores runPort without showing the warning.
            nIntRunPort.Value = om.runPort;
            // The stored method is an index into the list: 0 is HTTPS, 1 is HTTP, 2 is XMPP.
            // Reordering the items changes the meaning of saved values.
            cbGoogleConnectionMethod.SelectedIndex = om.googleConnectionMethod;
            // Hides the warning raised by the handlers that fired during load, so a fresh load
            // shows no pending change.
            lWarning.Visible = false;
        }

        /// <summary>
        /// Picks the source from the stored option rather than the checkbox, so the option must
        /// already be written, as cbAutoManageVNCPassword_CheckedChanged does.
        /// </summary>
        public void updateVNCPasswordTextBox()
        {
            if (om.autoManageVNCPassword)
            {
                tbVNCPassword.Text = om.password;
            }
            else
            {
                tbVNCPassword.Text = om.vncPassword;
            }
        }

        public void showWarning(bool visible)
        {
            lWarning.Visible = visible;
        }

        /// <summary>
        /// Records whether the account is Gmail. For any other account it forces HTTPS and locks
        /// the list.
        /// </summary>
        public void setConnectionMethods(bool isGmailParam)
        {
            isGmail = isGmailParam;
            if (!isGmail)
            {
                // Selecting HTTPS fires SelectedIndexChanged, which stores index 0 when the
                // selection changes.
                cbGoogleConnectionMethod.SelectedItem = "HTTPS";
            }
            // cbOnlyLocal.Enabled reflects the last setControlsEnabled call, so it stands in for
            // the form's enabled state.
            cbGoogleConnectionMethod.Enabled = cbOnlyLocal.Enabled && isGmail;
        }

        /// <summary>
        /// For example, port 5900 gives "VNC server started on port 5900".
        /// </summary>
        public void  serverStarted(int port)
		{
			updateVNCServerStatusLabel("VNC server started on port " + port);
		}

		public void serverStopped()
		{
			updateVNCServerStatusLabel("VNC server stopped");
		}

		public void serverSearch(int port)
		{
			updateVNCServerStatusLabel("Searching for VNC server on port " + port);
		}

		public void serverFound(int port)
		{
			updateVNCServerStatusLabel("Found VNC server on port " + port);
		}

		public void serverNotFound(int port)
		{
			updateVNCServerStatusLabel("VNC server not found on port " + port);
		}

		public void updateVNCServerStatusLabel(string text)
		{
			// Status updates may come from worker threads, so they are marshalled to the UI
			// thread. Invoke blocks the caller until the label is set. No update is marshalled
			// once the form is quitting, so no Invoke is posted to a form on its way out.
			if (lVNCServerStatus.InvokeRequired)
			{
				// On the UI thread InvokeRequired is false, so the re-entered call takes the else
				// branch and sets the label.
				UpdateLabelCallback d = new UpdateLabelCallback(updateVNCServerStatusLabel);
				// theDelegate must be set by setDelegates; otherwise this throws on any
				// cross-thread update.
				if (!theDelegate.formIsQuitting())
				{
                    Invoke(d, new object[] { text });
				}
			}
			else
			{
                lVNCServerStatus.Text = text;
			}
		}
        
        /// <summary>
        /// Same marshalling as the VNC label, applied to the RDP status label.
        /// </summary>
        public void updateRDPServerStatusLabel(string text)
        {
            if (lRDPServerStatus.InvokeRequired)
            {
                UpdateLabelCallback d = new UpdateLabelCallback(updateRDPServerStatusLabel);
                if (!theDelegate.formIsQuitting())
                {
                    Invoke(d, new object[] { text });
                }
            }
            else
            {
                lRDPServerStatus.Text = text;
            }
        }

		/// <summary>
		/// Writes on every change, including the write-back during load.
		/// </summary>
		private void cbOnlyLocal_CheckedChanged(object sender, System.EventArgs e)
		{
			om.isOnlyLocalAccess = cbOnlyLocal.Checked;
			showWarning(true);
		}

		private void cbLaunch_CheckedChanged(object sender, System.EventArgs e)
		{
            // Writes only on a real change, so the write-back during updateUIonLoad does not set
            // the option again.
            if (om.isAutoStart != cbLaunch.Checked)
                om.isAutoStart = cbLaunch.Checked;
			showWarning(true);
		}

        /// <summary>
        /// Stores a plain bool. If the box is already unchecked, loading a null value fires no
        /// change, so null stays stored until the box is toggled.
        /// </summary>
        private void cbAnalyticsEnabled_CheckedChanged(object sender, System.EventArgs e)
        {
            om.analyticsEnabled = cbAnalyticsEnabled.Checked;
            showWarning(true);
        }

		/// <summary>
		/// The control allows only whole numbers from 0 to 65535, so the cast from decimal is
		/// exact.
		/// </summary>
		private void nIntPort_ValueChanged(object sender, System.EventArgs e)
		{
            om.vncSearchPort = (int)nIntPort.Value;
			showWarning(true);
		}

		private void cbAutoManageVNCPassword_CheckedChanged(object sender, System.EventArgs e)
		{
			om.autoManageVNCPassword = cbAutoManageVNCPassword.Checked;
            // Re-evaluates which controls are enabled, because the password box is editable only
            // when auto-manage is off. This also enables every control.
            setControlsEnabled(true);
            updateVNCPasswordTextBox();
			showWarning(true);
		}

		private void tbVNCPassword_TextChanged(object sender, System.EventArgs e)
		{
            // While auto-managed, the box shows om.password, and copying it would overwrite the
            // stored VNC password.
            if (!om.autoManageVNCPassword)
                om.vncPassword = tbVNCPassword.Text;
			showWarning(true);
		}

        /// <summary>
        /// Re-runs setControlsEnabled so the password and port controls follow the new mode.
        /// </summary>
        private void rbRunVNCServer_CheckedChanged(object sender, System.EventArgs e)
		{
			om.shouldRunVNCServer = true;
			setControlsEnabled(true);
			// Clears the status because it describes the previous run/search mode.
			lVNCServerStatus.Text = "";
			showWarning(true);
		}

		private void rbSearchVNCServer_CheckedChanged(object sender, System.EventArgs e)
		{
			om.shouldRunVNCServer = false;
			setControlsEnabled(true);
			lVNCServerStatus.Text = "";
			showWarning(true);
		}

        /// <summary>
        /// Needs logger from setDelegates; the file name the user picked is passed to SaveLog.
        /// </summary>
        private void llSaveLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// set saveLogFileDialog defaults
            saveLogFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            saveLogFileDialog.Title = "Save Log File";
            // For example, an app named "Connect" at version 5.2.1 gives "Connect v5.2.1 for
            // Windows Logfile.txt".
            saveLogFileDialog.FileName = AppMetadataManager.sharedAppMetadataManager.appName + " v" + AppMetadataManager.sharedAppMetadataManager.version + " for Windows Logfile.txt";
            saveLogFileDialog.Filter = "Text Files|*.txt|All Files|*.*";
            
			// A SaveFileDialog returns only OK or Cancel, so any other result means a file was
			// chosen.
			if (saveLogFileDialog.ShowDialog() != DialogResult.Cancel)
			{
                logger.SaveLog(saveLogFileDialog.FileName);
			}
		}

		private void SettingsForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Hide the form and minimize to memory
			if (e.CloseReason == CloseReason.UserClosing)
			{
				// A user close only hides the form, so the instance and its state survive for the
				// next Show. Other close reasons, such as application exit or Windows shutdown,
				// close it normally.
				e.Cancel = true;
				// Minimizing after hiding means the next Show starts minimized until the owner
				// sets WindowState.
				Hide();
				WindowState = FormWindowState.Minimized;
			}
		}

        /// <summary>
        /// Unlike the search-port handler, this one shows no warning.
        /// </summary>
        private void nIntRunPort_ValueChanged(object sender, EventArgs e)
        {
            om.runPort = (int)nIntRunPort.Value;
        }

        /// <summary>
        /// Stores the raw index with no warning; setConnectionMethods also reaches this through its
        /// forced HTTPS selection.
        /// </summary>
        private void cbGoogleConnectionMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            om.googleConnectionMethod = cbGoogleConnectionMethod.SelectedIndex;
        }

        /// <summary>
        /// Does nothing; the controls are filled only by updateUIonLoad.
        /// </summary>
        private void SettingsForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Skips the write when the stored value already matches, as during load.
        /// </summary>
        private void cbKeepRunning_CheckedChanged(object sender, EventArgs e)
        {
            if (om.keepRunning != cbKeepRunning.Checked)
                    om.keepRunning = cbKeepRunning.Checked;
			showWarning(true);
        }

        /// <summary>
        /// Re-runs the lock after each toggle. Example: with both checked, unchecking VNC locks RDP
        /// on and disables all VNC sub-controls.
        /// </summary>
        private void cbVNCServerEnabled_CheckedChanged(object sender, EventArgs e)
        {
            if (om.vncServerEnabled != cbVNCServerEnabled.Checked)
            {
                om.vncServerEnabled = cbVNCServerEnabled.Checked;
            }
			showWarning(true);
            updateVNCRDPCheckboxEnabledStates();
        }

        /// <summary>
        /// Example: with both checked, unchecking RDP locks the VNC checkbox and leaves the VNC
        /// sub-controls enabled.
        /// </summary>
        private void cbRDPServerEnabled_CheckedChanged(object sender, EventArgs e)
        {
            if (om.rdpServerEnabled != cbRDPServerEnabled.Checked)
            {
                om.rdpServerEnabled = cbRDPServerEnabled.Checked;
            }
			showWarning(true);
            updateVNCRDPCheckboxEnabledStates();
        }


        /// <summary>
        /// Stores the RDP port without showing the warning, like the run-port handler.
        /// </summary>
        private void nRDPSearchPort_ValueChanged(object sender, EventArgs e)
        {
            om.rdpSearchPort = (int)nRDPSearchPort.Value;
        }

        /// <summary>
        /// Explicit interface members forward to the Form's own members, so callers holding only
        /// ISettingsForm act on the real window.
        /// </summary>
        void ISettingsForm.Show()
        {
            this.Show();
        }

        void ISettingsForm.Hide()
        {
            this.Hide();
        }

        /// <summary>
        /// Gives the interface read and write access to the form's screen position.
        /// </summary>
        Point ISettingsForm.Location
        {
            get { return this.Location; }
            set { this.Location = value; }
        }

        FormWindowState ISettingsForm.WindowState
        {
            get { return this.WindowState; }
            set { this.WindowState = value; }
        }

        System.Drawing.Size ISettingsForm.Size
        {
            get { return this.Size; }
            set { this.Size = value; }
        }
	}
}
