// Stand-in for IL.TcpCommunicationLib, written for this project from the way vmKeyenceClient
// uses it, because no registry serves that library. TcpClient is a plain TCP client channel over
// System.Net.Sockets: Connect opens a socket and starts a background reader thread, which hands
// each chunk it reads to the received handler as ASCII text; Send writes ASCII text; Close ends
// both.
//
// The nine TcpClient constructor arguments, in order, mean here:
//   1 received           handler the reader thread calls for each chunk read
//   2 id                 the channel's Id, shown in notifications
//   3 idleTime           ms without received data before onNoDataRead is raised, once per
//                        silence; negative: never
//   4 retries            connection retries after the first attempt; negative: a single attempt
//   5 retryPause         ms to wait between two connection attempts
//   6 sendTimeout        ms one Send may block; 0 or negative: no limit
//   7 connectTimeout     s to wait for one connection attempt (at least 1)
//   8 receiveBufferSize  socket receive buffer size in bytes; 0 or negative: system default
//   9 sendBufferSize     socket send buffer size in bytes; 0 or negative: system default
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IL.TcpCommunicationLib
{
    public delegate void TcpChannelEventHandler<T>(TcpChannel sender, T e);

    public class TcpChannelReceivedEventArgs : EventArgs
    {
        internal TcpChannelReceivedEventArgs(string text)
        {
            AreBytesAvailable = text.Length > 0;
            AsciiStringReceived = text;
        }

        public bool AreBytesAvailable { get; private set; }
        public string AsciiStringReceived { get; private set; }
    }

    public class TcpChannelNotifyEventArgs : EventArgs
    {
        internal TcpChannelNotifyEventArgs(string data, Exception ex)
        {
            Data = data;
            Ex = ex;
        }

        public string Data { get; private set; }
        public Exception Ex { get; private set; }
    }

    /// <summary>A socket with its reader thread; TcpClient makes the connection.</summary>
    public class TcpChannel
    {
        // The reader wakes up at least this often to notice Close and measure silence.
        const int PollMicroseconds = 50000;

        readonly object _sync = new object();
        readonly TcpChannelEventHandler<TcpChannelReceivedEventArgs> _received;
        readonly int _idleTime;
        volatile Socket _socket;
        volatile bool _closed;
        Thread _reader;

        protected TcpChannel(TcpChannelEventHandler<TcpChannelReceivedEventArgs> received, string id, int idleTime)
        {
            _received = received;
            _idleTime = idleTime;
            Id = id;
            RemoteEP = new IPEndPoint(IPAddress.Any, 0);
        }

        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onSocketNullOrNotConnected;
        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onProcessingThreadException;

        public string Id { get; private set; }

        /// <summary>The endpoint last given to Connect; 0.0.0.0:0 before that.</summary>
        public IPEndPoint RemoteEP { get; protected set; }

        protected bool IsClosed { get { return _closed; } }

        public bool IsConnected()
        {
            var s = _socket;
            return s != null && s.Connected;
        }

        /// <summary>Sends the text as ASCII bytes; without a connected socket it only notifies.</summary>
        public void Send(string text)
        {
            var s = _socket;
            if (s == null || !s.Connected) {
                Raise(onSocketNullOrNotConnected, "nothing sent, no connection", null);
                return;
            }
            try {
                s.Send(Encoding.ASCII.GetBytes(text ?? ""));
            } catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) {
                Raise(onSocketNullOrNotConnected, "send failed", ex);
            }
        }

        /// <summary>Closes the socket and ends the reader. Safe to call again, and from the reader.</summary>
        public void Close()
        {
            Socket s;
            Thread reader;
            lock (_sync) {
                _closed = true;
                s = _socket;
                _socket = null;
                reader = _reader;
                _reader = null;
            }
            if (s != null) Shut(s);
            if (reader != null && reader != Thread.CurrentThread) reader.Join(2000);
        }

        /// <summary>Lets Connect use the channel again after a Close.</summary>
        protected void Reopen()
        {
            _closed = false;
        }

        /// <summary>Takes a connected socket and starts its reader; false (socket shut) after Close.</summary>
        protected bool Attach(Socket s)
        {
            lock (_sync) {
                if (!_closed) {
                    _socket = s;
                    _reader = new Thread(() => Read(s)) { IsBackground = true, Name = "TcpChannel " + Id };
                    _reader.Start();
                    return true;
                }
            }
            Shut(s);
            return false;
        }

        /// <summary>Called on the reader thread when nothing arrived for the idle time.</summary>
        protected virtual void OnIdle(long silentMs)
        {
        }

        protected void Raise(TcpChannelEventHandler<TcpChannelNotifyEventArgs> handler, string data, Exception ex)
        {
            if (handler != null) handler(this, new TcpChannelNotifyEventArgs(data, ex));
        }

        void Read(Socket s)
        {
            var buffer = new byte[Math.Max(1024, s.ReceiveBufferSize)];
            var silence = Stopwatch.StartNew();
            bool idleReported = false;
            try {
                // The loop ends when Close (or a newer connection) has replaced this socket.
                while (_socket == s) {
                    if (!s.Poll(PollMicroseconds, SelectMode.SelectRead)) {
                        if (_idleTime >= 0 && !idleReported && silence.ElapsedMilliseconds >= _idleTime) {
                            idleReported = true;
                            OnIdle(silence.ElapsedMilliseconds);
                        }
                        continue;
                    }
                    int n = s.Receive(buffer);
                    if (n == 0) break; // the peer closed the connection
                    silence.Restart();
                    idleReported = false;
                    if (_received != null)
                        _received(this, new TcpChannelReceivedEventArgs(Encoding.ASCII.GetString(buffer, 0, n)));
                }
            } catch (Exception ex) {
                // After Close a failing read is expected and ends the reader quietly.
                if (_socket == s) Raise(onProcessingThreadException, "reader stopped", ex);
            } finally {
                lock (_sync) {
                    if (_socket == s) _socket = null;
                    if (_reader == Thread.CurrentThread) _reader = null;
                }
                Shut(s);
            }
        }

        static void Shut(Socket s)
        {
            try {
                if (s.Connected) s.Shutdown(SocketShutdown.Both);
            } catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException) {
            }
            s.Close();
        }
    }

    public class TcpClient : TcpChannel
    {
        readonly int _retries, _retryPause, _sendTimeout, _connectTimeout, _receiveBufferSize, _sendBufferSize;

        /// <summary>Makes the channel without connecting; see the top of the file for the arguments.</summary>
        public TcpClient(TcpChannelEventHandler<TcpChannelReceivedEventArgs> received, string id, int idleTime,
                         int retries, int retryPause, int sendTimeout, int connectTimeout,
                         int receiveBufferSize, int sendBufferSize)
            : base(received, id, idleTime)
        {
            _retries = retries;
            _retryPause = retryPause;
            _sendTimeout = sendTimeout;
            _connectTimeout = connectTimeout;
            _receiveBufferSize = receiveBufferSize;
            _sendBufferSize = sendBufferSize;
        }

        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onConnectionAttempt;
        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onSocketConnectionFailed;
        public event TcpChannelEventHandler<TcpChannelNotifyEventArgs> onNoDataRead;

        /// <summary>Connects in 1 + retries attempts (one when retries is negative); true once connected.</summary>
        public bool Connect(string ip, int port)
        {
            if (IsConnected()) return true;
            Reopen();
            string target = ip + ":" + port;
            int attempts = _retries < 0 ? 1 : 1 + _retries;
            for (int i = 1; i <= attempts && !IsClosed; i++) {
                if (i > 1 && _retryPause > 0) Thread.Sleep(_retryPause);
                try {
                    var ep = new IPEndPoint(IPAddress.Parse(ip), port);
                    RemoteEP = ep;
                    Raise(onConnectionAttempt, "attempt " + i + " to " + target, null);
                    if (Attach(Open(ep))) return true;
                } catch (Exception ex) {
                    Raise(onSocketConnectionFailed, "attempt " + i + " to " + target + " failed", ex);
                }
            }
            return false;
        }

        protected override void OnIdle(long silentMs)
        {
            Raise(onNoDataRead, "no data for " + silentMs + " ms", null);
        }

        Socket Open(IPEndPoint ep)
        {
            var s = new Socket(ep.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try {
                s.NoDelay = true;
                if (_receiveBufferSize > 0) s.ReceiveBufferSize = _receiveBufferSize;
                if (_sendBufferSize > 0) s.SendBufferSize = _sendBufferSize;
                s.SendTimeout = _sendTimeout > 0 ? _sendTimeout : 0;
                var ar = s.BeginConnect(ep, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(Math.Max(1, _connectTimeout))))
                    throw new TimeoutException("no answer from " + ep + " within " + _connectTimeout + " s");
                s.EndConnect(ar);
                return s;
            } catch {
                s.Close();
                throw;
            }
        }
    }
}
