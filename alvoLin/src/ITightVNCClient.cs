/*
 * Contract for starting and stopping a VNC client on a port; start success, mutex failures and
 * general failures are reported through IVNCClientDelegate.
 */
namespace alvoLin
{
    public interface ITightVNCClient
    {
        void setDelegates(IVNCClientDelegate del, IOptionsManager om);
        void Start(int port);
        void Stop();
        bool isStarted
        {
            get;
        }
        int GetPort();
    }

    public interface IVNCClientDelegate
    {
        void startSucceeded(int port);
        void startFailedMutex();
        void startFailedError();
    }
}
