#pragma warning disable 1591

namespace midaNix.ConnectionService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ConnectionService.ConnectionServiceContract")]
    public interface ConnectionServiceContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ConnectionServiceContract/GetFailureState", ReplyAction="http://tempuri.org/ConnectionServiceContract/GetFailureStateResponse")]
        alvoLin.FailureState GetFailureState();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ConnectionServiceContract/GetConnectionState", ReplyAction="http://tempuri.org/ConnectionServiceContract/GetConnectionStateResponse")]
        alvoLin.ConnectionState GetConnectionState();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ConnectionServiceContract/UserRequestedStateChange", ReplyAction="http://tempuri.org/ConnectionServiceContract/UserRequestedStateChangeResponse")]
        void UserRequestedStateChange();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ConnectionServiceContract/SendAppList", ReplyAction="http://tempuri.org/ConnectionServiceContract/SendAppListResponse")]
        void SendAppList(alvoLin.AvailableApplication[] appList);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ConnectionServiceContract/SendActiveAppList", ReplyAction="http://tempuri.org/ConnectionServiceContract/SendActiveAppListResponse")]
        void SendActiveAppList(alvoLin.ActiveApplication[] activeAppList);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ConnectionServiceContract/ReportCurrentApp", ReplyAction="http://tempuri.org/ConnectionServiceContract/ReportCurrentAppResponse")]
        void ReportCurrentApp(string processName, string windowTitle);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ConnectionServiceContract/Disconnect", ReplyAction="http://tempuri.org/ConnectionServiceContract/DisconnectResponse")]
        void Disconnect();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ConnectionService.FormUpdateContract", CallbackContract=typeof(midaNix.ConnectionService.FormUpdateContractCallback))]
    public interface FormUpdateContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/FormUpdateContract/Subscribe", ReplyAction="http://tempuri.org/FormUpdateContract/SubscribeResponse")]
        bool Subscribe();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/FormUpdateContract/Unsubscribe", ReplyAction="http://tempuri.org/FormUpdateContract/UnsubscribeResponse")]
        bool Unsubscribe();
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface FormUpdateContractCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/OnStatusUpdate")]
        void OnStatusUpdate();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/ShowWarning")]
        void ShowWarning(string message);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/ShowInformation")]
        void ShowInformation(string message);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/ShowError")]
        void ShowError(string message);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/OnVNCUpdate")]
        void OnVNCUpdate(string message);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/OnRDPUpdate")]
        void OnRDPUpdate(string message);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/OnServiceClose")]
        void OnServiceClose();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/AppPollerStart")]
        void AppPollerStart(string username, string clientType, bool shouldStart);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/AppPollerStop")]
        void AppPollerStop();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/RunProgram")]
        void RunProgram(string program);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/FormUpdateContract/ForceAvailableUpdate")]
        void ForceAvailableUpdate(string jid);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ConnectionService.LoggerServiceContract")]
    public interface LoggerServiceContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LoggerServiceContract/LogMessage", ReplyAction="http://tempuri.org/LoggerServiceContract/LogMessageResponse")]
        void LogMessage(string message);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LoggerServiceContract/LogInternalMessage", ReplyAction="http://tempuri.org/LoggerServiceContract/LogInternalMessageResponse")]
        void LogInternalMessage(string message);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LoggerServiceContract/SaveLog", ReplyAction="http://tempuri.org/LoggerServiceContract/SaveLogResponse")]
        void SaveLog(string filename);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ConnectionService.SettingsServiceContract")]
    public interface SettingsServiceContract {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetGoogleConnectionMethod", ReplyAction="http://tempuri.org/SettingsServiceContract/SetGoogleConnectionMethodResponse")]
        void SetGoogleConnectionMethod(int googleConnectionMethod);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetVNCPassword", ReplyAction="http://tempuri.org/SettingsServiceContract/GetVNCPasswordResponse")]
        string GetVNCPassword();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetVNCPassword", ReplyAction="http://tempuri.org/SettingsServiceContract/SetVNCPasswordResponse")]
        void SetVNCPassword(string vncPassword);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetAnalyticsEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/GetAnalyticsEnabledResponse")]
        System.Nullable<bool> GetAnalyticsEnabled();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetAnalyticsEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/SetAnalyticsEnabledResponse")]
        void SetAnalyticsEnabled(System.Nullable<bool> analyticsEnabled);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetHostName", ReplyAction="http://tempuri.org/SettingsServiceContract/GetHostNameResponse")]
        string GetHostName();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetMarketingId", ReplyAction="http://tempuri.org/SettingsServiceContract/GetMarketingIdResponse")]
        string GetMarketingId();

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetDisplayedJingle0619Notice", ReplyAction="http://tempuri.org/SettingsServiceContract/GetDisplayedJingle0619NoticeResponse")]
        bool GetDisplayedJingle0619Notice();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetDisplayedJingle0619Notice", ReplyAction="http://tempuri.org/SettingsServiceContract/SetDisplayedJingle0619NoticeResponse")]
        void SetDisplayedJingle0619Notice(bool displayedJingle0619Notice);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetVNCServerEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/GetVNCServerEnabledResponse")]
        bool GetVNCServerEnabled();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetVNCServerEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/SetVNCServerEnabledResponse")]
        void SetVNCServerEnabled(bool vncServerEnabled);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetRDPServerEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/GetRDPServerEnabledResponse")]
        bool GetRDPServerEnabled();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetRDPServerEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/SetRDPServerEnabledResponse")]
        void SetRDPServerEnabled(bool rdpServerEnabled);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetRDPSearchPort", ReplyAction="http://tempuri.org/SettingsServiceContract/GetRDPSearchPortResponse")]
        int GetRDPSearchPort();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetRDPSearchPort", ReplyAction="http://tempuri.org/SettingsServiceContract/SetRDPSearchPortResponse")]
        void SetRDPSearchPort(int rdpSearchPort);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SaveOptions", ReplyAction="http://tempuri.org/SettingsServiceContract/SaveOptionsResponse")]
        void SaveOptions();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetUsername", ReplyAction="http://tempuri.org/SettingsServiceContract/GetUsernameResponse")]
        string GetUsername();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetUsername", ReplyAction="http://tempuri.org/SettingsServiceContract/SetUsernameResponse")]
        void SetUsername(string username);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetPassword", ReplyAction="http://tempuri.org/SettingsServiceContract/GetPasswordResponse")]
        string GetPassword();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetPassword", ReplyAction="http://tempuri.org/SettingsServiceContract/SetPasswordResponse")]
        void SetPassword(string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetShouldRememberPassword", ReplyAction="http://tempuri.org/SettingsServiceContract/GetShouldRememberPasswordResponse")]
        bool GetShouldRememberPassword();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetShouldRememberPassword", ReplyAction="http://tempuri.org/SettingsServiceContract/SetShouldRememberPasswordResponse")]
        void SetShouldRememberPassword(bool shouldRememberPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetFirstRun", ReplyAction="http://tempuri.org/SettingsServiceContract/GetFirstRunResponse")]
        bool GetFirstRun();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetKeepRunning", ReplyAction="http://tempuri.org/SettingsServiceContract/GetKeepRunningResponse")]
        bool GetKeepRunning();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetKeepRunning", ReplyAction="http://tempuri.org/SettingsServiceContract/SetKeepRunningResponse")]
        void SetKeepRunning(bool keepRunning);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetIsAutoStart", ReplyAction="http://tempuri.org/SettingsServiceContract/GetIsAutoStartResponse")]
        bool GetIsAutoStart();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetIsAutoStart", ReplyAction="http://tempuri.org/SettingsServiceContract/SetIsAutoStartResponse")]
        void SetIsAutoStart(bool isAutoStart);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetIsOnlyLocalAccess", ReplyAction="http://tempuri.org/SettingsServiceContract/GetIsOnlyLocalAccessResponse")]
        bool GetIsOnlyLocalAccess();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetIsOnlyLocalAccess", ReplyAction="http://tempuri.org/SettingsServiceContract/SetIsOnlyLocalAccessResponse")]
        void SetIsOnlyLocalAccess(bool isOnlyLocalAccess);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetIsServiceEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/GetIsServiceEnabledResponse")]
        bool GetIsServiceEnabled();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetIsServiceEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/SetIsServiceEnabledResponse")]
        void SetIsServiceEnabled(bool isServiceEnabled);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetIsUpdateEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/GetIsUpdateEnabledResponse")]
        bool GetIsUpdateEnabled();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetIsUpdateEnabled", ReplyAction="http://tempuri.org/SettingsServiceContract/SetIsUpdateEnabledResponse")]
        void SetIsUpdateEnabled(bool isUpdateEnabled);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetShouldSkipLocalPortSearch", ReplyAction="http://tempuri.org/SettingsServiceContract/GetShouldSkipLocalPortSearchResponse")]
        bool GetShouldSkipLocalPortSearch();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetShouldSkipLocalPortSearch", ReplyAction="http://tempuri.org/SettingsServiceContract/SetShouldSkipLocalPortSearchResponse")]
        void SetShouldSkipLocalPortSearch(bool shouldSkipLocalPortSearch);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetShouldRunVncServer", ReplyAction="http://tempuri.org/SettingsServiceContract/GetShouldRunVncServerResponse")]
        bool GetShouldRunVncServer();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetShouldRunVncServer", ReplyAction="http://tempuri.org/SettingsServiceContract/SetShouldRunVncServerResponse")]
        void SetShouldRunVncServer(bool shouldRunVncServer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetRunPort", ReplyAction="http://tempuri.org/SettingsServiceContract/GetRunPortResponse")]
        int GetRunPort();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetRunPort", ReplyAction="http://tempuri.org/SettingsServiceContract/SetRunPortResponse")]
        void SetRunPort(int runPort);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetVncSearchPort", ReplyAction="http://tempuri.org/SettingsServiceContract/GetVncSearchPortResponse")]
        int GetVncSearchPort();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetVncSearchPort", ReplyAction="http://tempuri.org/SettingsServiceContract/SetVncSearchPortResponse")]
        void SetVncSearchPort(int vncSearchPort);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetAutoManageVNCPassword", ReplyAction="http://tempuri.org/SettingsServiceContract/GetAutoManageVNCPasswordResponse")]
        bool GetAutoManageVNCPassword();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/SetAutoManageVNCPassword", ReplyAction="http://tempuri.org/SettingsServiceContract/SetAutoManageVNCPasswordResponse")]
        void SetAutoManageVNCPassword(bool autoManageVNCPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SettingsServiceContract/GetGoogleConnectionMethod", ReplyAction="http://tempuri.org/SettingsServiceContract/GetGoogleConnectionMethodResponse")]
        int GetGoogleConnectionMethod();
    }
}

#pragma warning restore 1591
