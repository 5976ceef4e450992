using System;
using System.Threading;
using System.Collections.Concurrent;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace L2AutoTradeCommn
{
    public class SocketClient : AbstractSocket, ISocketClient, IDisposable
    {
        private const Int32 YES = 1;
        private const Int32 NO = 0;

        /// <summary>
        /// These events are set while no worker is running and reset while one is, so
        /// DisconnectThread can wait for all workers to finish.
        /// </summary>
        private readonly ManualResetEvent _connectedRunning = new ManualResetEvent(true);
        private readonly ManualResetEvent _dataReceivedRunning = new ManualResetEvent(true);
        private readonly ManualResetEvent _mainClientThreadRunning = new ManualResetEvent(true);
        private readonly Object _sendMessagePadlock = new Object();
        private readonly ManualResetEvent _sendMessageRunning = new ManualResetEvent(true);
        private readonly AutoResetEvent _waitConnect = new AutoResetEvent(false);
        private readonly AutoResetEvent _waitReceive = new AutoResetEvent(false);

        /// <summary>
        /// Guards Disconnect: only the caller that swaps NO to YES proceeds, so overlapping error
        /// paths start one disconnect.
        /// </summary>
        private int _disconnecting = NO;

        private Socket _clientSocket;
        private int _connecting;
        private readonly SocketReceivedDataQueue _recDataConcatWrkQ;
        private int _receiving;

        private static readonly string DBG_CAT = typeof(SocketClient).FullName;

        #region "Construction"
        public SocketClient()
        {
            OnConnStatusChanged(ConnectionStatus.None, null);

            _recDataConcatWrkQ = new SocketReceivedDataQueue("SocketClientRecDataWrkQ");
            _recDataConcatWrkQ.DataReceived += OnRecDataConcatWrkQ;
        }

        public void Dispose()
        {
            Disconnect(thenReconnect: false, blockUntilCompleted: true);
        }

        #endregion

        #region "events"
        public class DataReceivedEventArgs : EventArgs
        {
            public readonly byte[] Data;

            public DataReceivedEventArgs(byte[] data)
            {
                Data = data;
            }
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler ConnectionError;
        #endregion

        private class SocketPacket
        {
            /// <summary>
            /// Receive buffer of 10000 bytes; SendMessage rejects payloads above the same size.
            /// </summary>
            public byte[] dataBuffer = new byte[MAX_BUFFER_LEN];
        }

        #region "public functions"
        public void Connect()
        {
            // Both flags must be YES before the thread starts, because its loops run only while
            // they stay YES.
            Interlocked.Exchange(ref _connecting, YES);
            Interlocked.Exchange(ref _receiving, YES);

            var mainClientThread = new Thread(MainClientThread);
            mainClientThread.Start();
        }

        private void Disconnect(bool thenReconnect, bool blockUntilCompleted)
        {
            // A second call while a disconnect is in progress returns at once, even with
            // blockUntilCompleted.
            if (Interlocked.CompareExchange(ref _disconnecting, YES, NO) == YES) return;

            ThreadStart disconnectThread = DisconnectThread;
            IAsyncResult iar;

            if (thenReconnect)
            {
                AsyncCallback callback = (ar) =>
                    {
                        try
                        {
                            // If the disconnect threw, the flag stays YES and no reconnect
                            // happens, so later Disconnect calls do nothing.
                            disconnectThread.EndInvoke(ar);
                        }
                        catch (Exception)
                        {
                            return;
                        }

                        // The flag must be cleared before Connect, or the new main thread would
                        // exit immediately.
                        Interlocked.Exchange(ref _disconnecting, NO);
                        Connect();
                    };

                iar = disconnectThread.BeginInvoke(callback, null);
            }
            else
            {
                iar = disconnectThread.BeginInvoke(null, null);
            }

            if (blockUntilCompleted)
            {
                // Blocking with reconnect still waits only for the disconnect, not for the new
                // connection.
                disconnectThread.EndInvoke(iar);
            }
        }

        private void DisconnectThread()
        {
            // _disconnecting == YES

            if (!_sendMessageRunning.WaitOne(TLOCK))
            {
                // IMPOSSIBLE
                throw new TimeoutException("Waiting for SendMessage end");
            }

            // Clearing the flags and then signalling lets both worker loops wake, see NO and exit.
            Interlocked.Exchange(ref _connecting, NO);
            _waitConnect.Set();

            Interlocked.Exchange(ref _receiving, NO);
            _waitReceive.Set();

            // Workers must have stopped before the socket is closed so none uses a closed socket.
            if (!WaitHandle.WaitAll(
                        new[] { _mainClientThreadRunning, _connectedRunning, _dataReceivedRunning }, TLOCK))
            {
                // IMPOSSIBLE
                var threadStates = new StringBuilder("Waiting for thread completion:\n");
                threadStates.AppendFormat("mainClientThreadRunning: {0}\n", !_mainClientThreadRunning.WaitOne(0));
                threadStates.AppendFormat("connectedRunning: {0}\n", !_connectedRunning.WaitOne(0));
                threadStates.AppendFormat("dataReceivedRunning: {0}\n", !_dataReceivedRunning.WaitOne(0));
                throw new TimeoutException("Waiting for MainClientThread:\n" + threadStates);
            }

            DoSocketAction(s =>
            {
                s.Shutdown(SocketShutdown.Both);
                s.Close();
            },
            _clientSocket);

            // Copied to a local so an unsubscribe between check and call cannot cause a null call.
            var connError = ConnectionError;
            if (connError != null)
            {
                connError(this, EventArgs.Empty);
            }

            OnConnStatusChanged(ConnectionStatus.ClientDisconnected, null);
        }

        private void SetOptions(Socket socket)
        {
            bool ok = DoSocketAction(s =>
                                         {
                                             s.SetSocketOption(SocketOptionLevel.Socket,
                                                               SocketOptionName.DontLinger, true);
                                         }, socket);

            if (!ok)
            {
                throw new InvalidOperationException("Set Socket options error");
            }
        }

        private void MainClientThread()
        {
            try
            {
                _mainClientThreadRunning.Reset();

                // CompareExchange with equal values is an atomic read of the flag.
                if (Interlocked.CompareExchange(ref _disconnecting, YES, YES) == YES)
                    return;

                _clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                SetOptions(_clientSocket);

                // Connects to the local machine's own host name on port 60000.
                string remoteHostName = Dns.GetHostName();

                while (Interlocked.CompareExchange(ref _connecting, YES, YES) == YES)
                {
                    IAsyncResult futureConnect;
                    bool ok = DoSocketAction(
                        s => s.BeginConnect(remoteHostName, PORT, ConnectedThread, null), 
                        _clientSocket, out futureConnect);

                    OnConnStatusChanged(ConnectionStatus.BeginConnect, null);

                    if (!ok)
                    {
                        OnConnectionError(@"BeginConnect failed");
                        break;
                    }

                    // Waits until ConnectedThread signals a failed connect for a retry, or a
                    // disconnect ends the loop.
                    _waitConnect.WaitOne();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _mainClientThreadRunning.Set();
            }
        }

        private void OnConnectionError(string errorMsg)
        {
            // Always disconnects and then reconnects without blocking; the message is not used.
            Disconnect(true, false);
        }
        #endregion

        #region "threads"
        private void ConnectedThread(IAsyncResult asynIn)
        {
            try
            {
                _connectedRunning.Reset();

                if (Interlocked.CompareExchange(ref _disconnecting, YES, YES) == YES)
                    return;

                bool ok = DoSocketAction(s => s.EndConnect(asynIn), _clientSocket);

                if (!ok)
                {
                    // MAYBE get here, if timeout.
                    Thread.Sleep(3000);
                    _waitConnect.Set();
                    return;
                }

                while (Interlocked.CompareExchange(ref _connecting, YES, YES) == YES)
                {
                    OnConnStatusChanged(ConnectionStatus.ClientConnected, null);

                    var state = new SocketPacket();
                    IAsyncResult futureRead;
                    bool success = DoSocketAction(s => s.BeginReceive(state.dataBuffer, 0,
                                                                      state.dataBuffer.Length,
                                                                      SocketFlags.None, DataReceivedThread,
                                                                      state), _clientSocket, out futureRead);
                    if (!success)
                    {
                        OnConnectionError("BeginReceive failed");
                        break;
                    }

                    // Each loop posts one receive, then waits until DataReceivedThread has handled
                    // it.
                    _waitReceive.WaitOne();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _connectedRunning.Set();
            }
        }

        private void OnRecDataConcatWrkQ(object sender, SocketReceivedDataQueue.DataReceivedEventArgs e)
        {
            byte[] data = e.Data;

            OnConnStatusChanged(ConnectionStatus.DataReceived, null);

            // An empty chunk is treated as a broken connection and triggers a reconnect.
            if (data == null || data.Length == 0)
            {
                OnConnectionError("Null or zero-length data received");
                return;
            }

            var handler = DataReceived;
            if (handler != null)
            {
                handler(this, new DataReceivedEventArgs(data));
            }
        }

        private void DataReceivedThread(IAsyncResult asynIn)
        {
            try
            {
                _dataReceivedRunning.Reset();

                if (Interlocked.CompareExchange(ref _disconnecting, YES, YES) == YES)
                    return;

                var state = (SocketPacket)asynIn.AsyncState;

                int numBytes;
                bool success = DoSocketAction(s => s.EndReceive(asynIn), _clientSocket, out numBytes);

                // Zero bytes means the peer closed the connection, handled like a failure.
                if (!success || numBytes <= 0)
                {
                    OnConnectionError("EndReceive failed, or 0 bytes received");
                    return;
                }

                // Copied out because each receive uses its own buffer, and the queue gets exactly
                // the received bytes, for example 120 of 10000.
                byte[] data = new byte[numBytes];
                Array.Copy(state.dataBuffer, data, numBytes);
                _recDataConcatWrkQ.Enqueue(data);

                _waitReceive.Set();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _dataReceivedRunning.Set();
            }
        }
        #endregion

        #region "conversion"
        // Transmit the data with a packet header
        protected sealed override void SendMessage(byte[] data, string recipientIDdummy)
        {
            // Sends are serialised, and the reset event lets DisconnectThread wait out a send in
            // progress.
            lock (_sendMessagePadlock)
            {
                try
                {
                    _sendMessageRunning.Reset();

                    // The limit is checked on the payload before the header is added.
                    if (data.Length > MAX_BUFFER_LEN)
                    {
                        throw new ArgumentException("Message too long");
                    }

                    OnConnStatusChanged(ConnectionStatus.SendingMsg, null);

                    // The result of the send is ignored, so a failed send does not raise an error
                    // here.
                    DoSocketAction(s => s.Send(DataPacketHelper.GetDataPacketWithHeader(data)),_clientSocket);
                }
                finally
                {
                    _sendMessageRunning.Set();
                }
            }
        }
        #endregion
    }
}
