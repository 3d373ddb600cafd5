using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.network.socket
{
    /// <summary>
    /// TCP client shared by the entry point and game server sockets. Connect runs in the
    /// background; a receive thread cuts the stream into bracket-balanced messages (brackets inside
    /// JSON strings do not count) and queues them. Events found by other threads wait until the
    /// owner pumps them on the main thread with RaisePendingEvents. Closing from the client raises
    /// OnDisconnected at once.
    /// </summary>
    public abstract class MessageSocket
    {
        private const double KEEP_ALIVE_INTERVAL = 5;
        private const int CONNECT_TIMEOUT_MS = 10000;

        public string Name;

        public event Action OnDisconnected;
        public event Action OnConnectFailed;
        public event Action OnServerClosedConnection;

        private readonly SocketType _socketType;
        private readonly ProtocolType _protocolType;
        private readonly string _host;
        private readonly int _port;
        private readonly byte _open;
        private readonly byte _close;

        private readonly object _lock = new object();
        private readonly object _sendLock = new object();
        private readonly Queue<byte[]> _messages = new Queue<byte[]>();
        private readonly List<Action> _pendingEvents = new List<Action>();
        private readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();

        private Socket _socket;
        /// <summary>
        /// Raised by every Connect and client close, so a stale connect or receive thread can
        /// tell that its socket is no longer the current one.
        /// </summary>
        private int _generation;
        private bool _connected;
        private bool _connecting;
        private bool _shouldSendKeepAlivePing;
        private double _lastReceive;
        private double _lastPing;
        private double _droppedAt = -1;

        protected MessageSocket(SocketType socketType, ProtocolType protocolType, MessageSeparator separator, string host, int port)
        {
            if (separator == MessageSeparator.JsonBrackets)
            {
                _open = (byte)'{';
                _close = (byte)'}';
            }
            else if (separator == MessageSeparator.SquareBrackets)
            {
                _open = (byte)'[';
                _close = (byte)']';
            }
            else
            {
                throw new ArgumentException("Unsupported message separator: " + separator);
            }

            _socketType = socketType;
            _protocolType = protocolType;
            _host = host;
            _port = port;
            Name = host + ":" + port;
        }

        protected double Now
        {
            get { return _clock.Elapsed.TotalSeconds; }
        }

        public void SetShouldSendKeepAlivePing(bool value)
        {
            _shouldSendKeepAlivePing = value;
        }

        /// <summary>
        /// True once per interval while connected with keep-alive on; the caller then sends its
        /// heartbeat.
        /// </summary>
        public bool ShouldSendKeepAlivePing()
        {
            lock (_lock)
            {
                if (!_shouldSendKeepAlivePing || !_connected || Now - _lastPing < KEEP_ALIVE_INTERVAL)
                {
                    return false;
                }
                _lastPing = Now;
                return true;
            }
        }

        public void Connect()
        {
            Socket socket;
            int generation;
            lock (_lock)
            {
                if (_connected || _connecting)
                {
                    return;
                }
                _connecting = true;
                generation = ++_generation;
                socket = Socket.OSSupportsIPv6 ? new Socket(_socketType, _protocolType) : new Socket(AddressFamily.InterNetwork, _socketType, _protocolType);
                _socket = socket;
            }
            Task.Run(() => ConnectInBackground(socket, generation));
        }

        private async Task ConnectInBackground(Socket socket, int generation)
        {
            try
            {
                using (CancellationTokenSource timeout = new CancellationTokenSource(CONNECT_TIMEOUT_MS))
                {
                    await socket.ConnectAsync(_host, _port, timeout.Token);
                }
            }
            catch (Exception e)
            {
                socket.Close();
                lock (_lock)
                {
                    if (generation != _generation)
                    {
                        return;
                    }
                    _connecting = false;
                    _droppedAt = Now;
                }
                Debug.LogWarning(Name + " could not connect to " + _host + ":" + _port + ": " + e.Message);
                QueueEvent(() => Raise(OnConnectFailed));
                return;
            }

            lock (_lock)
            {
                if (generation != _generation)
                {
                    socket.Close();
                    return;
                }
                socket.NoDelay = true;
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, _shouldSendKeepAlivePing);
                _connecting = false;
                _connected = true;
                _droppedAt = -1;
                _lastReceive = Now;
                _lastPing = Now;
            }
            Debug.Log(Name + " connected to " + _host + ":" + _port);

            Thread receiveThread = new Thread(() => ReceiveLoop(socket, generation));
            receiveThread.IsBackground = true;
            receiveThread.Name = Name + " receive";
            receiveThread.Start();
        }

        private void ReceiveLoop(Socket socket, int generation)
        {
            byte[] buffer = new byte[8192];
            MemoryStream frame = new MemoryStream();
            int depth = 0;
            bool inString = false;
            bool escaped = false;

            while (true)
            {
                int read;
                try
                {
                    read = socket.Receive(buffer);
                }
                catch (Exception)
                {
                    read = 0;
                }
                if (read <= 0)
                {
                    break;
                }

                lock (_lock)
                {
                    _lastReceive = Now;
                }

                for (int i = 0; i < read; i++)
                {
                    byte b = buffer[i];
                    if (depth == 0 && b != _open)
                    {
                        // Line ends and anything else between messages are skipped.
                        continue;
                    }

                    frame.WriteByte(b);
                    if (inString)
                    {
                        if (escaped)
                            escaped = false;
                        else if (b == '\\')
                            escaped = true;
                        else if (b == '"')
                            inString = false;
                    }
                    else if (b == '"')
                    {
                        inString = true;
                    }
                    else if (b == _open)
                    {
                        depth++;
                    }
                    else if (b == _close && --depth == 0)
                    {
                        lock (_messages)
                        {
                            _messages.Enqueue(frame.ToArray());
                        }
                        frame.SetLength(0);
                    }
                }
            }

            lock (_lock)
            {
                if (generation != _generation)
                {
                    return;
                }
                _connected = false;
                _droppedAt = Now;
                _socket = null;
            }
            socket.Close();
            Debug.Log(Name + ": the server closed the connection");
            QueueEvent(() => Raise(OnServerClosedConnection));
        }

        /// <summary>
        /// Stays true after the server has closed the connection until the messages it sent
        /// before closing have been taken, so the caller can still read them.
        /// </summary>
        public bool IsConnected()
        {
            return IsSocketConnected() || HasMessageInQueue();
        }

        protected bool IsSocketConnected()
        {
            lock (_lock)
            {
                return _connected;
            }
        }

        public bool HasMessageInQueue()
        {
            lock (_messages)
            {
                return _messages.Count > 0;
            }
        }

        /// <summary>
        /// One whole message, or null when the queue is empty.
        /// </summary>
        public byte[] RemoveNextMessageInQueue()
        {
            lock (_messages)
            {
                return _messages.Count > 0 ? _messages.Dequeue() : null;
            }
        }

        /// <summary>
        /// Sends the text as UTF-8, ending it with a line end if it has none. Dropped with a
        /// warning while not connected.
        /// </summary>
        public void SendData(string data)
        {
            if (!data.EndsWith("\n"))
            {
                data += "\n";
            }

            Socket socket;
            lock (_lock)
            {
                socket = _connected ? _socket : null;
            }
            if (socket == null)
            {
                Debug.LogWarning(Name + " is not connected, message dropped: " + data.Trim());
                return;
            }

            try
            {
                lock (_sendLock)
                {
                    socket.Send(Encoding.UTF8.GetBytes(data));
                }
            }
            catch (Exception e)
            {
                // The receive thread notices the broken connection and reports it.
                Debug.LogWarning(Name + " send failed: " + e.Message);
            }
        }

        /// <summary>
        /// Seconds since anything was received (or since the connection was made).
        /// </summary>
        protected double SecondsSinceLastReceive()
        {
            lock (_lock)
            {
                return Now - _lastReceive;
            }
        }

        /// <summary>
        /// True when the last connection attempt failed, or the server dropped the connection, at
        /// least the given seconds ago and nothing is connecting now.
        /// </summary>
        protected bool IsDownFor(double seconds)
        {
            lock (_lock)
            {
                return !_connected && !_connecting && _droppedAt >= 0 && Now - _droppedAt >= seconds;
            }
        }

        /// <summary>
        /// Closed by the client: drops unread messages and pending events, then raises
        /// OnDisconnected on the calling thread.
        /// </summary>
        protected void Close()
        {
            Socket socket;
            bool wasOpen;
            lock (_lock)
            {
                _generation++;
                wasOpen = _connected || _connecting;
                socket = _socket;
                _socket = null;
                _connected = false;
                _connecting = false;
                _droppedAt = -1;
            }
            lock (_messages)
            {
                _messages.Clear();
            }
            lock (_pendingEvents)
            {
                _pendingEvents.Clear();
            }

            if (socket != null)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                socket.Close();
            }
            if (wasOpen)
            {
                Debug.Log(Name + " disconnected");
            }
            Raise(OnDisconnected);
        }

        private void QueueEvent(Action raise)
        {
            lock (_pendingEvents)
            {
                _pendingEvents.Add(raise);
            }
        }

        /// <summary>
        /// Raises, on the calling thread, the events found by the background threads. Each reads
        /// its handlers only now, so a handler removed in the meantime is not called.
        /// </summary>
        protected void RaisePendingEvents()
        {
            Action[] pending;
            lock (_pendingEvents)
            {
                if (_pendingEvents.Count == 0)
                {
                    return;
                }
                pending = _pendingEvents.ToArray();
                _pendingEvents.Clear();
            }
            foreach (Action raise in pending)
            {
                raise();
            }
        }

        protected static void Raise(Action handlers)
        {
            if (handlers != null)
            {
                handlers();
            }
        }
    }
}
