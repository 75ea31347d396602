namespace alvoLin
{
    /*
     * The FormLogger (an implementation of ILogger) will log timestamped
     * messages and also save logs to a file.
     */
    public interface ILogger
    {
        void Log(string message);

        void LogInternal(string message);

        /// <summary>
        /// FormLogger treats this argument as the full file path to write.
        /// </summary>
        void SaveLog(string filename);
    }
    
} //end namespace alvoLin
