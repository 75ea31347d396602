/*
 * Callback contract for a tunnel closing by ID or finishing its connection.
 */
namespace alvoLin
{
    public interface ITunnelDelegate
    {
        void OnTunnelClosed(int delegateID);
        void OnTunnelConnected(Tunnel tunnel);
    }
}
