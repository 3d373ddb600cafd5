using System.Net.Sockets;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.network.socket
{
    /// <summary>
    /// Socket to the social ("entry point") server. Update must be called each frame: it raises
    /// the socket's events and, with reconnect on, connects again a while after the connection
    /// failed or was dropped by the server.
    /// </summary>
    public class EntryPointSocket : MessageSocket
    {
        private const double RECONNECT_DELAY = 2;

        private bool _shouldReconnect;

        public EntryPointSocket(SocketType socketType, ProtocolType protocolType, MessageSeparator separator, string address, int port)
            : base(socketType, protocolType, separator, address, port)
        {
        }

        public void SetShouldReconnect(bool value)
        {
            _shouldReconnect = value;
        }

        public void Update()
        {
            RaisePendingEvents();

            if (_shouldReconnect && IsDownFor(RECONNECT_DELAY))
            {
                Debug.Log(Name + " reconnecting");
                Connect();
            }
        }

        /// <summary>
        /// Closes for good: reconnect is switched off.
        /// </summary>
        public void ForceCloseConnection()
        {
            _shouldReconnect = false;
            Close();
        }
    }
}
