/*
 * Declares the same three start callbacks as IVNCClientDelegate, as a separate interface.
 */
namespace alvoLin
{
    public interface TightVNCClientDelegate
    {
        void startSucceeded(int port);
        void startFailedMutex();
        void startFailedError();
    }
   
}
