using System.Net.Sockets;

namespace alvoLin
{
}
