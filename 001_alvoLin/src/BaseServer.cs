using System.Net.Sockets;
using Deusty.Net.Jingle;

namespace alvoLin
{
}
