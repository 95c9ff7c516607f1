/*
 * Wraps TcpClient with a background thread that connects, reconnects and reads, reporting through
 * ConnectionEvent and ReceiveEvent. Connect stores the target and starts the thread, which retries
 * every second until connected. Once connected it reads up to 4096 bytes at a time, decodes each
 * chunk as ASCII, and starts over when the peer closes or a read fails. Disconnect clears the
 * shared _isEnable flag, closes the socket and joins the thread. Events are raised on the worker
 * thread, except Disconnected, which Disconnect raises on its caller's thread.
 */
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System;
using System.Net;

namespace Common
{
    public class TCPClient
    {
        /// <summary>
        /// How long each connection attempt waits before it is reported as failed.
        /// </summary>
        protected readonly TimeSpan CONNECTION_TIMEOUT = TimeSpan.FromSeconds(2.0);
        protected const uint ARRAY_LENGTH = 1 << 12; // = 4096;

        /// <summary>
        /// Replaced by a new instance on every attempt, so isConnected always reads the socket of
        /// the current attempt.
        /// </summary>
        protected TcpClient _client = new TcpClient();

        protected string _address;
        protected int _port;
        protected TimeSpan _receiveTimeout;

        private bool _isEnable;
        private Thread _thread;

        public event EventHandler<ConnectionEventArgs> ConnectionEvent;
        public event EventHandler<ReceiveEventArgs> ReceiveEvent;

        public virtual bool isConnected => _client.Connected;

        /// <summary>
        /// Null when no address has been stored or the stored text is not an IP literal, for
        /// example a host name.
        /// </summary>
        public IPAddress CurrentAddress {
            get
            {
                try
                {
                    return IPAddress.Parse(_address);
                }
                catch (Exception) { }
                return null;
            }
        }

        /// <summary>
        /// Does nothing while an earlier Connect is still active, so a new target is ignored until
        /// Disconnect. A zero receiveTimeout leaves the socket's default read timeout in place.
        /// </summary>
        public virtual void Connect(string address, int port, TimeSpan receiveTimeout = new TimeSpan())
        {
            if (!_isEnable)
            {
                _isEnable = true;
                _address = address;
                _port = port;
                _receiveTimeout = receiveTimeout;

                _thread = new Thread(() => { clientThread(); });
                _thread.Start();
            }
        }

        /// <summary>
        /// Clearing the flag first, then closing the socket, unblocks the read so Join can return.
        /// </summary>
        public virtual void Disconnect()
        {
            _isEnable = false;

            if (_client.Connected)
            {
                _client.Close();
            }

            _thread?.Join();

            OnConnection(ConnectionStates.Disconnected);
        }

        /// <summary>
        /// The text is dropped without notice when not connected or when the write throws.
        /// Characters outside ASCII are replaced by the ASCII encoder.
        /// </summary>
        public virtual void Send(string text)
        {
            if (isConnected)
            {
                try
                {
                    var stream = _client.GetStream();
                    var data = ASCIIEncoding.ASCII.GetBytes(text);
                    stream.Write(data, 0, data.Length);
                }
                catch (Exception) { }
            }
        }

        protected virtual void OnConnection(ConnectionStates state)
        {
            if (ConnectionEvent != null)
            {
                ConnectionEvent(this, new ConnectionEventArgs(state));
            }
        }

        /// <summary>
        /// Decodes only the first readed bytes of the buffer, and nothing is decoded when no
        /// handler is attached.
        /// </summary>
        protected virtual void OnReceive(byte[] data, int readed)
        {
            if (ReceiveEvent != null)
            {
                var receiveMessage = ASCIIEncoding.ASCII.GetString(data, 0, readed);
                ReceiveEvent(this, new ReceiveEventArgs(receiveMessage));
            }
        }

        private void clientThread()
        {
            // Each pass of this loop is one connection attempt, and the loop ends only after
            // Disconnect clears _isEnable.
            while (_isEnable)
            {
                _client = new TcpClient();
                try
                {
                    // The wait result is not checked; isConnected decides the outcome. An attempt
                    // still pending after the timeout therefore counts as failed.
                    _client.BeginConnect(_address, _port, null, null).AsyncWaitHandle.WaitOne(CONNECTION_TIMEOUT);
                }
                catch (Exception) { }

                OnConnection(isConnected ? ConnectionStates.Connected : ConnectionStates.ConnectionFailed);

                if (isConnected)
                {
                    if (_receiveTimeout.TotalMilliseconds > 0.0)
                    {
                        // Read then throws after this many milliseconds without data, and the
                        // catch below treats that like a closed connection.
                        _client.ReceiveTimeout = (int)_receiveTimeout.TotalMilliseconds;
                    }

                    while (_isEnable)
                    {
                        var data = new byte[ARRAY_LENGTH];
                        int readed = 0;

                        try
                        {
                            readed = _client.GetStream().Read(data, 0, data.Length);
                        }
                        catch (Exception)
                        {
                            readed = 0;
                        }

                        // Zero bytes means the peer closed or the read failed, so the socket is
                        // closed and the outer loop reconnects. When Disconnect caused it,
                        // _isEnable is already false, so a zero-length chunk reaches OnReceive
                        // before the inner loop exits.
                        if (readed == 0 && _isEnable)
                        {
                            _client.Close();
                            break;
                        }

                        OnReceive(data, readed);
                    }
                }
                else
                {
                    // Waits one second between failed attempts.
                    Thread.Sleep(TimeSpan.FromSeconds(1.0));
                }

                // Each attempt closes its socket, also a failed one or one that connected after
                // Disconnect cleared the flag. Closing the socket alone keeps isConnected readable.
                _client.Client?.Close();
            }
        }
    }
}
