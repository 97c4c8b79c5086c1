/*
 * Runs the client against a TcpListener on the loopback address at an OS-chosen port, so
 * connecting, polling, writing and reconnecting all go through real sockets. ClientOf points a
 * client at a listener and gives it one Int16 variable. Plc starts a background accept loop that
 * answers each read on each connection with a fixed reply. Tests pump messages until the client's
 * background threads have produced a value or changed state. Stopping a listener makes
 * AcceptTcpClient throw, which ends its loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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
            // The listener was bound to port 0, so LocalEndpoint holds the port the OS actually
            // chose.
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
            // Background threads do not keep the test process alive after the run.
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
                                // Each read of up to 256 bytes gets one copy of the reply,
                                // whatever it contained, and a read of 0 ends the thread when the
                                // client closes. reply.Length equals the byte count only because
                                // the replies are ASCII.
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
            // This test accepts the connection itself, so it can read what the client sends and
            // then drop the link.
            var plc = new TcpListener(IPAddress.Loopback, 0);
            plc.Start();
            using (var c = ClientOf(plc))
            {
                Assert.True(c.Start());
                using (var peer = plc.AcceptTcpClient())
                {
                    peer.ReceiveTimeout = 5000;
                    Assert.True(c.IsConnected);
                    // Bytes arriving show that polling sends commands once Start succeeds.
                    Assert.True(peer.GetStream().Read(new byte[64], 0, 64) > 0);
                    c.Stop();
                    Assert.False(c.IsConnected);
                }
                // The PLC drops the link, and Start is called as AutoRecover calls it: the old
                // polling thread ends and the old client is closed.
                Assert.True(c.Start());
                // The polling thread and the TCP client are captured before the link drops. After
                // the next Start, the test checks that the old thread has ended and the old
                // client's non-public IsClosed is true.
                var polling = Ui.Get<Thread>(c, "thCheckChannel");
                var client = Ui.Get<IL.TcpCommunicationLib.TcpClient>(c, "_tcpclient");
                // The second connection is accepted and closed at once, and the pump waits until
                // the client sees the link is gone.
                plc.AcceptTcpClient().Close();
                Assert.True(Ui.Pump(() => !c.IsConnected));
                Assert.True(c.Start());
                Assert.False(polling.IsAlive);
                Assert.True((bool)typeof(IL.TcpCommunicationLib.TcpChannel).GetProperty("IsClosed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client));
                c.Stop();
                plc.Stop();
                // With the listener stopped, Start cannot connect and returns false.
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
                    // Pumps until polling has stored any value; the data reply 7 gives "7" and the
                    // error reply gives "0".
                    Assert.True(Ui.Pump(() => c.Get("Temp") != ""));
                    Assert.Equal(reply == "7\r\n" ? "7" : "0", c.Get("Temp"));
                    c.Stop();
                }
                plc.Stop();
            }
        }

        [Fact]
        public void CommandsAskForEachTypesWidthAndUnicodeTextComesBackWhole()
        {
            var plc = Plc("1\r\n");
            // A fresh temp directory per run keeps this test's log file apart from every other
            // run.
            var dir = Path.Combine(Path.GetTempPath(), "obdafen-commands-" + Guid.NewGuid().ToString("N"));
            using (var c = ClientOf(plc))
            {
                c.Name = "commandTest";
                c.EnableLog = true;
                c.SaveToLogFile = true;
                c.LogFilePath = dir;
                c.Variables.Clear();
                foreach (var line in new[] { "D,100,Text,String,UNICODE,2", "D,102,Count,UInt16,0,1", "D,104,Ratio,Float,0,1", "R,0,Lamp,Bit,0,1", "D,106,Total,Double,0,1" })
                {
                    var v = new Variable(line);
                    c.Variables.Add(v.Name, v);
                }
                Assert.True(c.Start());
                // One word 0001: the UTF-16 character U+0100, whose first byte is zero.
                Assert.True(Ui.Pump(() => c.Get("Text") == "\u0100" && c.Get("Count") != ""));
                Assert.Equal("1", c.Get("Count"));
                // t reads the localized string table by index, and the expected commands are built
                // from its entries.
                Func<int, string> t = LocalizedStrings.StringTable.Get;
                Assert.True(c.Set("Lamp", t(146)));
                // Set only queues the write. Waiting until the queue is empty makes sure it was
                // sent before Stop.
                Assert.True(Ui.Pump(() => Ui.Get<Queue<Variable>>(c, "SetVariables").Count == 0));
                c.Stop();
                // The log file is named after the client, then an underscore and today's date as
                // yyyyMMdd. Each sent command is logged after "send=>" and ends with t(186), which
                // is compared ordinally.
                var sent = File.ReadAllLines(Path.Combine(dir, "commandTest_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
                foreach (var cmd in new[] {
                    t(252) + "D104" + t(278),           // one float: one 32-bit value
                    t(192) + "D106" + t(232) + 2,       // one double: two 32-bit values
                    t(252) + "R0",                      // one bit: the single read
                    t(152) + "R0" + t(162) + t(146) })  // one bit written as its table entry
                    Assert.Contains(sent, l => l.EndsWith("send=>" + cmd + t(186), StringComparison.Ordinal));
            }
            plc.Stop();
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
            // This listener never replies, so the test looks only at connection state.
            var plc = Plc(null);
            using (var c = ClientOf(plc))
            {
                c.AutoRecover = true;
                Assert.True(c.Start());
                c.Stop();
                Assert.False(c.IsConnected);
                // AutoRecover gets 10 seconds to reconnect, twice Pump's default wait.
                Assert.True(Ui.Pump(() => c.IsConnected, 10000));
                c.Stop();
            }
            plc.Stop();
        }
    }
}
