/*
 * Tests message sockets against a loopback TcpListener on a free port, with the listener acting as
 * the server. Each test connects the socket under test, accepts its connection, and writes raw
 * text to the accepted stream. It then pumps the socket's per-frame method until messages reach
 * the queue or events fire. The tests cover messages split or joined across writes, reconnecting
 * after the server drops, a POST carrying non-ASCII text, and the order of timeout events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Assets.Scripts.com.syvefen.blackfish.network.socket;
using Xunit;

namespace Blackfish.Tests
{
    public class SocketTests
    {
        // Runs the frame loop until done() or the time is up.
        private static bool PumpUntil(Action frame, Func<bool> done, double seconds = 10)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                frame();
                if (done())
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        private static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static List<string> Receive(MessageSocket socket, NetworkStream stream, string open, string close, Action frame)
        {
            List<string> got = new List<string>();
            // The first write ends inside the first message's string and a second message, so the
            // close bracket after a must be taken as text, not as the end of the message.
            Write(stream, open + "\"m\":1,\"s\":\"a" + close + open + "b\"");
            Thread.Sleep(100);
            // The second write finishes the cut message and adds two newline-separated messages,
            // the last nested, so the expected results are {"m":1,"s":"a}{b"}, {2} and {3,{4}}.
            Write(stream, close + "\n" + open + "2" + close + "\n" + open + "3," + open + "4" + close + close);
            PumpUntil(frame, () =>
            {
                while (socket.HasMessageInQueue())
                    got.Add(Serialize.ParseString(socket.RemoveNextMessageInQueue()).Trim());
                return got.Count >= 3;
            });
            return got;
        }

        [Fact]
        public void SplitAndJoinedMessagesComeOutWhole()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the OS pick a free port, which is read back here for the sockets to
            // connect to.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            EntryPointSocket social = new EntryPointSocket(SocketType.Stream, ProtocolType.Tcp, MessageSeparator.JsonBrackets, "127.0.0.1", port);
            social.Connect();
            using (TcpClient server = listener.AcceptTcpClient())
            {
                List<string> got = Receive(social, server.GetStream(), "{", "}", social.Update);
                Assert.Equal(new[] { "{\"m\":1,\"s\":\"a}{b\"}", "{2}", "{3,{4}}" }, got);

                // The server reads up to the newline, so the sent text must arrive intact as one
                // line.
                social.SendData("{\"m\":37}\n");
                StreamReader reader = new StreamReader(server.GetStream());
                Assert.Equal("{\"m\":37}", reader.ReadLine());
                social.ForceCloseConnection();
            }

            // The same listener takes a second client; this socket frames on square brackets, and
            // CheckTimeout is its per-frame step.
            GameServerSocket game = new GameServerSocket(SocketType.Stream, ProtocolType.Tcp, MessageSeparator.SquareBrackets, "127.0.0.1", port);
            game.Connect();
            using (TcpClient server = listener.AcceptTcpClient())
            {
                List<string> got = Receive(game, server.GetStream(), "[", "]", () => game.CheckTimeout(0, false));
                Assert.Equal(new[] { "[\"m\":1,\"s\":\"a][b\"]", "[2]", "[3,[4]]" }, got);
                game.Disconnect();
            }
            listener.Stop();
        }

        [Fact]
        public void EntryPointReconnectsAfterTheServerDropsIt()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            EntryPointSocket socket = new EntryPointSocket(SocketType.Stream, ProtocolType.Tcp, MessageSeparator.JsonBrackets, "127.0.0.1", port);
            int closedByServer = 0;
            socket.OnServerClosedConnection += () => closedByServer++;
            socket.SetShouldReconnect(true);
            socket.Connect();

            // Accepting and at once closing the connection makes the server drop the client, which
            // should raise OnServerClosedConnection exactly once.
            listener.AcceptTcpClient().Close();
            Assert.True(PumpUntil(socket.Update, () => closedByServer == 1));
            Assert.False(socket.IsConnected());

            // With reconnect on, further frames should open a new connection, seen as a pending
            // accept on the listener.
            Assert.True(PumpUntil(socket.Update, () => listener.Pending() && socket.IsConnected()));
            using (TcpClient server = listener.AcceptTcpClient())
            {
                Write(server.GetStream(), "{\"m\":51}");
                // A message written on the new connection must reach the queue, showing the
                // reconnected socket reads data.
                Assert.True(PumpUntil(socket.Update, socket.HasMessageInQueue));
            }
            socket.ForceCloseConnection();
            Assert.False(socket.IsConnected());
            listener.Stop();
        }

        [Fact]
        public void PostKeepsNonAsciiText()
        {
            TestGame.StartServers();
            TestGame.Reset();
            DirtyHTTPSocket http = new UnityEngine.GameObject("HTTP").AddComponent<DirtyHTTPSocket>();
            // The å characters test non-ASCII text, and the GUID makes the device unique in the
            // shared store.
            string device = "Skärgård-" + Guid.NewGuid().ToString("N"), reply = null;
            http.POST("http://" + TestGame.Host + ":" + TestGame.Servers.PostPort + "/", "{\"m\":1,\"u\":\"Sjoman\",\"d\":\"" + device + "\"}", r => reply = r);
            Assert.True(TestGame.RunUntil(() => reply != null, 10));
            // The store holds the device only if the posted text arrived intact; the read runs
            // under the store's lock.
            Assert.NotNull(TestGame.Locked(() => TestGame.Social.Store.FindByDevice(device)));
        }

        [Fact]
        public void GameServerTimeoutEventsComeInOrder()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;

            GameServerSocket socket = new GameServerSocket(SocketType.Stream, ProtocolType.Tcp, MessageSeparator.SquareBrackets, "127.0.0.1", port);
            // With a 0.6 s timeout, a silent server brings the first event quickly.
            socket.TimeoutSeconds = 0.6;
            List<string> events = new List<string>();
            socket.OnTimeoutSuspicion += () => events.Add("suspicion");
            socket.OnTimeoutReset += () => events.Add("reset");
            socket.OnTimeoutDisconnect += () => events.Add("timeout");
            socket.OnDisconnected += () => events.Add("disconnected");
            socket.Connect();

            using (TcpClient server = listener.AcceptTcpClient())
            {
                Action frame = () => socket.CheckTimeout(1, false);
                Assert.True(PumpUntil(frame, () => events.Count == 1));
                // Data after the first suspicion should raise reset; silence afterwards brings a
                // second suspicion, then the timeout and the disconnect.
                Write(server.GetStream(), "[38]");
                Assert.True(PumpUntil(frame, () => events.Contains("disconnected")));
            }
            Assert.Equal(new[] { "suspicion", "reset", "suspicion", "timeout", "disconnected" }, events);
            Assert.False(socket.IsConnected());
            listener.Stop();
        }
    }
}
