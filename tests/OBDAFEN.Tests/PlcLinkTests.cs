using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OBDAFEN.KeyencePlc;
using Xunit;

namespace OBDAFEN.Tests
{
    /// <summary>
    /// A TcpListener on 127.0.0.1 stands in the PLC's place.
    /// </summary>
    public class PlcLinkTests
    {
        static vmKeyenceClient ClientOf(TcpListener plc)
        {
            var c = new vmKeyenceClient { IpAddr = "127.0.0.1", PortNum = ((IPEndPoint)plc.LocalEndpoint).Port };
            var v = new Variable("D,100,Temp,Int16,0,1");
            c.Variables.Add(v.Name, v);
            return c;
        }

        /// <summary>
        /// Accepts connections and answers every command with reply, or answers nothing when reply is null.
        /// </summary>
        static TcpListener Plc(string reply)
        {
            var plc = new TcpListener(IPAddress.Loopback, 0);
            plc.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var peer = plc.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                var s = peer.GetStream();
                                var buf = new byte[256];
                                while (s.Read(buf, 0, buf.Length) > 0)
                                    if (reply != null) s.Write(Encoding.ASCII.GetBytes(reply), 0, reply.Length);
                            }
                            catch (System.IO.IOException) { }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
            return plc;
        }

        [Fact]
        public void StartConnectsAndPollsAndStopBreaks()
        {
            var plc = new TcpListener(IPAddress.Loopback, 0);
            plc.Start();
            using (var c = ClientOf(plc))
            {
                Assert.True(c.Start());
                using (var peer = plc.AcceptTcpClient())
                {
                    peer.ReceiveTimeout = 5000;
                    Assert.True(c.IsConnected);
                    Assert.True(peer.GetStream().Read(new byte[64], 0, 64) > 0);
                    c.Stop();
                    Assert.False(c.IsConnected);
                }
                plc.Stop();
                Assert.False(c.Start());
            }
        }

        [Fact]
        public void PolledValuesComeFromDataRepliesAndErrorRepliesLeaveZero()
        {
            foreach (var reply in new[] { "7\r\n", "E1\r\n" })
            {
                var plc = Plc(reply);
                using (var c = ClientOf(plc))
                {
                    Assert.True(c.Start());
                    Assert.True(Ui.Pump(() => c.Get("Temp") != ""));
                    Assert.Equal(reply == "7\r\n" ? "7" : "0", c.Get("Temp"));
                    c.Stop();
                }
                plc.Stop();
            }
        }

        [Fact]
        public void PingAnswersForLoopbackAndFailsForAnUnparsableAddress()
        {
            using (var c = new vmKeyenceClient { IpAddr = "127.0.0.1" })
            {
                long t;
                Assert.True(c.Ping(out t));
                c.IpAddr = "not-an-address";
                Assert.False(c.Ping(out t));
            }
        }

        [Fact]
        public void AutoRecoverReconnectsAStoppedClient()
        {
            var plc = Plc(null);
            using (var c = ClientOf(plc))
            {
                c.AutoRecover = true;
                Assert.True(c.Start());
                c.Stop();
                Assert.False(c.IsConnected);
                Assert.True(Ui.Pump(() => c.IsConnected, 10000));
                c.Stop();
            }
            plc.Stop();
        }
    }
}
