using System;
using System.Net.Sockets;
using Assets.Scripts.com.syvefen.blackfish.config;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.network.socket
{
    /// <summary>
    /// Socket to the game server. CheckTimeout must be called each frame: it raises the socket's
    /// events and watches the time since anything was received.
    /// </summary>
    public class GameServerSocket : MessageSocket
    {
        public event Action OnTimeoutReset;
        public event Action OnTimeoutSuspicion;
        public event Action OnTimeoutDisconnect;

        /// <summary>
        /// Silence that ends the connection; suspicion comes after half of it.
        /// </summary>
        internal double TimeoutSeconds = ApplicationConfig.SERVER_TIMEOUT;

        private bool _timeoutSuspected;

        public GameServerSocket(SocketType socketType, ProtocolType protocolType, MessageSeparator separator, string address, int port)
            : base(socketType, protocolType, separator, address, port)
        {
        }

        /// <summary>
        /// Suspicion after half the timeout without a message, reset once messages flow again.
        /// After the whole timeout the connection is closed, but only in a match with human
        /// opponents outside a custom game: elsewhere (waiting in a lobby, bots only) the server
        /// may well stay silent.
        /// </summary>
        public void CheckTimeout(int numberOfHumanOpponents, bool inCustomGame)
        {
            RaisePendingEvents();

            if (!IsSocketConnected())
            {
                _timeoutSuspected = false;
                return;
            }

            double silence = SecondsSinceLastReceive();
            if (_timeoutSuspected && silence < TimeoutSeconds / 2)
            {
                _timeoutSuspected = false;
                Raise(OnTimeoutReset);
            }
            else if (!_timeoutSuspected && silence >= TimeoutSeconds / 2)
            {
                _timeoutSuspected = true;
                Raise(OnTimeoutSuspicion);
            }

            if (silence >= TimeoutSeconds && numberOfHumanOpponents > 0 && !inCustomGame)
            {
                Debug.Log(Name + ": nothing received for " + (int)silence + " s, disconnecting");
                Raise(OnTimeoutDisconnect);
                Disconnect();
            }
        }

        public void Disconnect()
        {
            _timeoutSuspected = false;
            Close();
        }
    }
}
