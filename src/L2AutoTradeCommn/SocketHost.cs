namespace L2AutoTradeCommn {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using log4net;

    /// <summary>
    /// Represents the host of the socket.
    /// </summary>
    public class SocketHost : AbstractSocket, IDisposable {
        private static readonly string DBG_CAT = typeof(SocketHost).FullName;

        #region Fields

        private const int YES = 1;

        private const int NO = 0;

        private readonly ManualResetEvent _clientAcceptRunning = new ManualResetEvent(true);

        private readonly ManualResetEvent _dataReceivedHeaderRunning = new ManualResetEvent(true);

        private readonly ManualResetEvent _listenerRunning = new ManualResetEvent(true);

        private readonly ManualResetEvent _sendMessageRunning = new ManualResetEvent(true);

        private readonly AutoResetEvent _waitListen = new AutoResetEvent(false);

        private readonly List<WorkerState> _workers = new List<WorkerState>();

        private int _disconnecting;

        private int _disposeInProgress;

        private Socket _listener;

        private int _listening = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="SocketHost"/> class.
        /// </summary>
        public SocketHost() {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the connected client IDs.
        /// </summary>
        /// <value>The connected client IDs.</value>
        public ICollection<string> ConnectedClientIDs {
            get {
                ICollection<string> connectedClientIDs;
                lock (_workers) {
                    // Callers get a copy taken under the lock, so later connects and disconnects
                    // do not change it.
                    connectedClientIDs = _workers.ConvertAll<string>(delegate(WorkerState state) {
                        return state.ID;
                    });
                }
                return connectedClientIDs;
            }
        }

        #endregion
 
        #region Methods

        /// <summary>
        /// Performs application-defined tasks associated with freeing, 
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Error event
        /// <summary>
        /// Occurs when an error encountered.
        /// </summary>
        public event EventHandler Error;
        #endregion Error event

        /// <summary>
        /// Binds the socket listener.
        /// </summary>
        /// <returns>True if the binding successfully.</returns>
        private bool Bind() {
            string hostName = Dns.GetHostName();
            IPHostEntry ipHostEntry = Dns.GetHostEntry(hostName);

            // Only the first IPv4 address resolved for the local host name is used, and no others
            // are tried. The result is false if there is none.
            foreach (IPAddress ipAddress in ipHostEntry.AddressList) {
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork) {
                    IPEndPoint endPoint = new IPEndPoint(ipAddress, PORT);
                    return this.DoSocketAction(s => s.Bind(endPoint), _listener);
                }
            }
            return false;
        }

        /// <summary>
        /// Kick off the listener thread if it's not already running.
        /// </summary>
        public void StartListening() {
            // The handle is checked and reset under one lock, so a second call that comes before
            // the listener thread has run starts no second thread.
            lock (_listenerRunning) {
                if (_listenerRunning.WaitOne(0)) {
                    _listenerRunning.Reset();
                    Thread listenerThread = new Thread(this.ListenerThread);
                    listenerThread.Start();
                }
            }
        }

        /// <summary>
        /// Handles when a connection to a worker is error.
        /// </summary>
        /// <param name="worker">The worker the error occur.</param>
        /// <param name="errorMsg">The error message.</param>
        private void OnConnectionError(WorkerState worker, string errorMsg) {
            // A worker-level error drops only that worker.
            this.DisconnectWorker(worker);
        }

        /// <summary>
        /// Handles when a connection error occur.
        /// </summary>
        /// <param name="errorMsg">The error message.</param>
        private void OnConnectionError(string errorMsg) {
            // A listener-level error raises Error, then tears down the listener and every worker.
            this.OnError(errorMsg);
            this.Disconnect();
        }

        /// <summary>
        /// Disconnects the worker.
        /// </summary>
        /// <param name="state">The worker state.</param>
        /// <returns>A wait handle you need to wait for the disconnection to complete.</returns>
        private WaitHandle DisconnectWorker(WorkerState state) {
            // Only the first caller switches disconnecting from NO to YES and starts a teardown.
            // Later callers, such as a failed send and a failed receive on the same worker, get an
            // already-signalled handle.
            if (Interlocked.CompareExchange(ref state.disconnecting, YES, NO) == YES) {
                return new ManualResetEvent(true);
            }
            ManualResetEvent waitHandle = new ManualResetEvent(false);
            // BeginInvoke runs the teardown on a pool thread. Its completion callback ends the
            // call and signals the returned handle only if the method finished without an
            // exception; a failure raises Error, and the waiter times out.
            Action<WorkerState> disconnectWorkerThread = this.DisconnectWorkerThread;
            disconnectWorkerThread.BeginInvoke(state, ar => {
                try {
                    disconnectWorkerThread.EndInvoke(ar);
                    waitHandle.Set();
                } catch (Exception ex) {
                    this.OnError(ex.Message);
                }
            }, null);
            return waitHandle;
        }

        /// <summary>
        /// The method run by the thread to disconnect a worker.
        /// </summary>
        /// <param name="state">The worker state.</param>
        private void DisconnectWorkerThread(WorkerState state) {
            try {
                // Waking the accept thread lets its receive loop re-check disconnecting, which is
                // already YES, and exit. Without this, state.clientAcceptRunning is never set and
                // the wait below times out.
                state.waitReceive.Set();

                WaitHandle[] threadWaitHandles = new[] {
                    _dataReceivedHeaderRunning, state.dataReceivedRunning, state.clientAcceptRunning
                };
                // Each handler must leave within 10000 ms before the socket they use is shut down
                // and closed.
                if (!WaitHandle.WaitAll(threadWaitHandles, TLOCK)) {
                    throw new TimeoutException("Some threads did not complete in time: Data Received, Client Accept");
                }

                this.DoSocketAction(s => {
                    s.Shutdown(SocketShutdown.Both);
                    s.Close();
                }, state.worker);

                // Unhooking the queue callback stops data still queued for this worker from being
                // forwarded through DataReceived.
                state.Dispose();

                lock (_workers) {
                    _workers.Remove(state);
                }
                this.OnConnStatusChanged(ConnectionStatus.ClientDisconnected, state.ID);
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// Disconnects all the workers and the listener.
        /// </summary>
        /// <returns>A wait handle you need to wait for the disconnection processes to complete.</returns>
        private WaitHandle Disconnect() {
            // The same once-only guard applies to the whole host. Nothing shown resets
            // _disconnecting, so afterwards the listener, accept, receive and send paths all
            // return early.
            if (Interlocked.CompareExchange(ref _disconnecting, YES, NO) == YES) {
                return new ManualResetEvent(true);
            }
            ManualResetEvent waitHandle = new ManualResetEvent(false);
            // As for a worker, the handle is signalled only if the teardown succeeded.
            ThreadStart disconnectThread = this.DisconnectThread;
            disconnectThread.BeginInvoke(ar => {
                try {
                    disconnectThread.EndInvoke(ar);
                    waitHandle.Set();
                } catch (Exception ex) {
                    this.OnError(ex.Message);
                }
            }, null);
            return waitHandle;
        }

        /// <summary>
        /// The method run by the thread to disconnect everything.
        /// </summary>
        private void DisconnectThread() {
            try {
                // _listening must be cleared before _waitListen is signalled. If the order were
                // reversed, the woken loop could see YES and queue another accept.
                Interlocked.Exchange(ref _listening, NO);
                _waitListen.Set();

                // The listener thread must have left its loop before _listener is closed.
                if (!WaitHandle.WaitAll(new WaitHandle[] { _listenerRunning }, TLOCK)) {
                    throw new TimeoutException("A thread did not complete in time: Listener");
                }

                // Closing the listener completes any pending BeginAccept. Its callback then fails
                // EndAccept and returns.
                this.DoSocketAction(s => s.Close(), _listener);

                // A snapshot is taken because each worker's teardown thread locks _workers to
                // remove itself. Holding the lock while waiting for those threads would deadlock.
                List<WorkerState> workers;
                lock (_workers) {
                    workers = new List<WorkerState>(_workers);
                }

                if (workers.Count > 0) {
                    WaitHandle[] threadWaitHandles = new WaitHandle[workers.Count];
                    for (int i = 0; i < workers.Count; i ++) {
                        threadWaitHandles[i] = this.DisconnectWorker(workers[i]);
                    }
                    if (!WaitHandle.WaitAll(threadWaitHandles, TLOCK)) {
                        throw new TimeoutException("Some threads did not complete in time: Disconnect worker(s)");
                    }
                }

                // _clientAcceptRunning is shared by all accept callbacks. Waiting on it covers an
                // accept that was still in progress while the workers were disconnected.
                if (!WaitHandle.WaitAll(new WaitHandle[] { _clientAcceptRunning }, TLOCK)) {
                    throw new TimeoutException("A thread did not complete in time: Client accept");
                }
                // This clears any state that an accept racing with the teardown added after the
                // snapshot.
                lock (_workers) {
                    _workers.Clear();
                }
                this.OnConnStatusChanged(ConnectionStatus.AllDisconnected, null);
            } catch (Exception) {
                throw;
            }
        }

        /// <summary>
        /// The listener thread method.
        /// </summary>
        private void ListenerThread() {
            // Reset marks the listener as running, as StartListening has already done. StartListening
            // only starts a thread while this handle is set, and the finally block sets it again.
            _listenerRunning.Reset();
            try {
                try {
                    // CompareExchange with equal values is used as an atomic read of
                    // _disconnecting.
                    if (Interlocked.CompareExchange(ref _disconnecting, YES, YES) == YES) return;

                    _listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    this.SetOptions(_listener);

                    bool bind = this.Bind();
                    if (bind) {
                        // The backlog is 100 pending connections.
                        bool listen = this.DoSocketAction(s => s.Listen(100), _listener);
                        if (listen) {
                            this.OnConnStatusChanged(ConnectionStatus.Listening, null);

                            ThreadStart clientAcceptThreadStart = null;
                            // Each pass queues exactly one BeginAccept and then blocks on
                            // _waitListen. ClientAcceptThread sets it after every EndAccept,
                            // success or failure, so only one accept is outstanding at a time.
                            while (Interlocked.CompareExchange(ref _listening, YES, YES) == YES) {
                                if (clientAcceptThreadStart == null)
                                { clientAcceptThreadStart = () => { 
                                    bool beginAccept = this.DoSocketAction(s => s.BeginAccept(this.ClientAcceptThread, null), _listener);
                                    if (!beginAccept) {
                                        this.OnConnectionError(Resource.ERRMSG_SocketBeginAccept);
                                    } }; };

                                clientAcceptThreadStart.BeginInvoke(null, null);
                                _waitListen.WaitOne();
                            }
                        } else {
                            this.OnConnectionError(Resource.ERRMSG_SocketListen);
                        }
                    } else {
                        this.OnConnectionError(Resource.ERRMSG_SocketBind);
                    }
                } catch (Exception) {
                    throw;
                }
            }
            finally {
                _listenerRunning.Set();
            }
        }

        /// <summary>
        /// Sets some options for a socket.
        /// </summary>
        /// <param name="socket">The socket.</param>
        /// <remarks>
        /// Currently only "don't linger" option is set. The idea is to try to set that
        /// each time after Accept a connection from a client. (Http://msdn.microsoft.com/en-us/library/system.net.sockets.sockoptionname(VS.80).aspx
        /// Socket does not say whether opt available on accepted connection)
        /// 
        /// </remarks>
        private void SetOptions(Socket socket) {
            bool completed = this.DoSocketAction(s => s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, true), socket);
            if (!completed) {
            }
        }

        #region DataReceived event

        /// <summary>
        /// Occurs when data is received.
        /// </summary>
        /// <remarks>
        /// <para>
        /// There is no guarantee that this event will be fired in one of the main thread.
        /// </para>
        /// </remarks>
        public event EventHandler<DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// The event arguments for <see cref="SocketHost.DataReceived"/>.
        /// </summary>
        public class DataReceivedEventArgs : EventArgs {
            /// <summary>
            /// Creates a new instance of the <see cref="SocketHost.DataReceivedEventArgs"/> class.
            /// </summary>
            /// <param name="workerID">The worker ID.</param>
            /// <param name="data">The received data.</param>
            public DataReceivedEventArgs(string workerID, byte[] data) {
                this.WorkerID = workerID;
                this.Data = data;
            }

            /// <summary>
            /// The received data.
            /// </summary>
            public readonly byte[] Data;

            /// <summary>
            /// The worker ID.
            /// </summary>
            public readonly string WorkerID;
        }

        /// <summary>
        /// Maintains the state of a worker.
        /// </summary>
        private class WorkerState : IDisposable {
            private static int _counter;

            public readonly string ID;

            private EventHandler<SocketReceivedDataQueue.DataReceivedEventArgs> _dataReceivedCallback;

            private SocketReceivedDataQueue _dataWorkerQueue;

            public readonly ManualResetEvent clientAcceptRunning = new ManualResetEvent(true);

            /// <summary>
            /// One buffer per worker is reused for every receive.
            /// </summary>
            public readonly byte[] dataBuffer = new byte[MAX_BUFFER_LEN];

            public readonly ManualResetEvent dataReceivedRunning = new ManualResetEvent(true);

            public readonly AutoResetEvent waitReceive = new AutoResetEvent(false);

            public int disconnecting;

            public Socket worker;

            /// <summary>
            /// Creates a new instance of the <see cref="WorkerState"/> class.
            /// </summary>
            public WorkerState(EventHandler<SocketReceivedDataQueue.DataReceivedEventArgs> dataReceivedCallback) {
                //this class is generate with counter to secure unique ID
                int currentCounter = Interlocked.Increment(ref _counter);
                this.ID = "SocketHostWorker" + currentCounter;
                this._dataWorkerQueue = new SocketReceivedDataQueue(this.ID);
                // The delegate is kept so Dispose can unsubscribe the same instance.
                this._dataReceivedCallback = dataReceivedCallback;
                this.DataWorkerQueue.DataReceived += dataReceivedCallback;
            }

            /// <summary>
            /// Gets the data worker queue.
            /// </summary>
            /// <value>The data worker queue.</value>
            public SocketReceivedDataQueue DataWorkerQueue {
                get { return this._dataWorkerQueue; }
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources
            /// </summary>
            public void Dispose() {
                if (this._dataWorkerQueue != null) {
                    if (this._dataReceivedCallback != null) {
                        this._dataWorkerQueue.DataReceived -= this._dataReceivedCallback;
                        this._dataReceivedCallback = null;
                    }
                    this._dataWorkerQueue = null;
                }
            }
        }
        #endregion DataReceived event


        /// <summary>
        /// Forward the event of received data from worker into event from this object.
        /// </summary>
        private void OnWorkerQDataReceived(object sender, SocketReceivedDataQueue.DataReceivedEventArgs e) {
            EventHandler<DataReceivedEventArgs> dataReceived = this.DataReceived;
            if (dataReceived != null) {
                dataReceived(this, new DataReceivedEventArgs(e.ID, e.Data));
            }
        }

        /// <summary>
        /// The client accept thread method.
        /// </summary>
        private void ClientAcceptThread(IAsyncResult asyn) {
            // This runs as the BeginAccept callback. For a successful accept it then stays as that
            // client's receive loop, holding a thread for the client's lifetime.
            _clientAcceptRunning.Reset();
            try {
                WorkerState state;
                if (Interlocked.CompareExchange(ref _disconnecting, YES, YES) == YES) return;

                state = new WorkerState(this.OnWorkerQDataReceived);
                state.clientAcceptRunning.Reset();
                try {
                    //remove workers that failed to establish
                    lock (_workers) {
                        // Workers already marked as disconnecting are purged here before the new
                        // state is considered.
                        _workers.RemoveAll(ws => ws.disconnecting == YES);
                    }
                    //if disconnecting, it is too late to beginReceive
                    if (Interlocked.CompareExchange(ref state.disconnecting, YES, YES) == YES) return;

                    // _waitListen is set in both branches, so the listener thread never stays
                    // blocked after an accept completes.
                    if (this.DoSocketAction<Socket>(s => s.EndAccept(asyn), _listener, out state.worker)) {
                        _waitListen.Set();
                        this.SetOptions(state.worker);
                        lock (_workers) {
                            _workers.Add(state);
                    }
                    this.OnConnStatusChanged(ConnectionStatus.ClientAccepted, state.ID);
                } else {
                        _waitListen.Set();
                        return;
                    }

                    // Only one BeginReceive is outstanding per worker. waitReceive is set either
                    // by DataReceivedThread after a successful read or by DisconnectWorkerThread.
                    while (Interlocked.CompareExchange(ref state.disconnecting, NO, NO) == NO) {
                        // The length 10000 matches the size of dataBuffer.
                        AbstractSocket.SocketAction callAsynReceive = s => s.BeginReceive(state.dataBuffer, 0, MAX_BUFFER_LEN, SocketFlags.None, this.DataReceivedThread, state);

                        bool succeed = this.DoSocketAction(callAsynReceive, state.worker);
                        if (succeed) {
                            state.waitReceive.WaitOne();
                        } else {
                            this.OnConnectionError(state, "BeginReceive failed");
                            return;
                        }
                    }
                } finally {
                    state.clientAcceptRunning.Set();
                }
            } finally {
                _clientAcceptRunning.Set();
            }
        }

        /// <summary>
        /// The data received thread method.
        /// </summary>
        private void DataReceivedThread(IAsyncResult asyn) {
            _dataReceivedHeaderRunning.Reset();
            try {
                WorkerState state = asyn.AsyncState as WorkerState;
                // Once the host is disconnecting, the callback returns without calling EndReceive.
                if (Interlocked.CompareExchange(ref _disconnecting, YES, YES) == YES) return;

                if (state == null) {
                    InvalidCastException ex = new InvalidCastException(
                        string.Format(CultureInfo.CurrentCulture, "The async state '{0}' is not a WorkerState", asyn.AsyncState));
                    return;
                }

                try {
                    state.dataReceivedRunning.Reset();
                    if (Interlocked.CompareExchange(ref state.disconnecting, YES, YES) == YES) return;

                    int bytesRead;
                    bool succeed = this.DoSocketAction(s => s.EndReceive(asyn), state.worker, out bytesRead);
                    if (succeed) {
                        // This is raised before the length check, so it also fires for the
                        // zero-byte read that ends the connection.
                        this.OnConnStatusChanged(ConnectionStatus.DataReceived, state.ID);
                        // A zero-byte read means the peer closed its side, so only this worker is
                        // torn down. DisconnectWorkerThread sets waitReceive, which ends the
                        // receive loop.
                        if (bytesRead > 0) {
                            // The copy is needed because dataBuffer is reused by the next
                            // BeginReceive. For example, 42 bytes read yields a 42-byte array,
                            // whatever the buffer size.
                            byte[] data = new byte[bytesRead];
                            Array.Copy(state.dataBuffer, 0, data, 0, bytesRead);
                            state.DataWorkerQueue.Enqueue(data);
                        } else {
                            OnConnectionError(state, "Zero bytes read");
                            return;
                        }
                        state.waitReceive.Set();
                    } else {
                        this.OnConnectionError(state, "EndReceived failed");
                    }
                } finally {
                    state.dataReceivedRunning.Set();
                }
            } finally {
                _dataReceivedHeaderRunning.Set();
            }
        }

        private void OnError(string message) {
            EventHandler error = this.Error;
            if (error != null) {
                error(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Send message to worker(s).
        /// </summary>
        /// <param name="data">The data to send.</param>
        /// <param name="clientID">The client ID to send the data to. Pass a null or empty string to send data to all clients.</param>
        protected override void SendMessage(byte[] data, string clientID) {
            _sendMessageRunning.Reset();
            try {
                if (Interlocked.CompareExchange(ref _disconnecting, YES, YES) == YES) return;

                // The 10000-byte limit applies to the payload before the header is added.
                if (data.Length > MAX_BUFFER_LEN) {
                    this.OnError("Sent message too long");
                    return;
                }

                OnConnStatusChanged(ConnectionStatus.SendingMsg, null);

                // Sending happens under the _workers lock. OnConnectionError only starts an
                // asynchronous teardown, and that teardown's removal waits on this lock, so the
                // list is not changed during the foreach.
                lock (_workers) {
                    foreach (WorkerState state in _workers) {
                        if (state.disconnecting == YES) continue;
                        // A null or empty clientID sends to every worker that is not
                        // disconnecting. Otherwise the ID must match exactly.
                        if (!string.IsNullOrEmpty(clientID) && state.ID != clientID) continue;

                        bool succeed = this.DoSocketAction(s => {
                            // The framed packet is built separately for each target worker.
                            s.Send(DataPacketHelper.GetDataPacketWithHeader(data));
                        }, state.worker);
                        if (!succeed) {
                            this.OnConnectionError(state, "Send data failed");
                        }
                    }
                }
            } finally {
                _sendMessageRunning.Set();
            }
        }
        
        #region Implements Dispose pattern

        private void Dispose(bool disposing) {
            // Dispose runs its teardown only once, however many times it is called.
            if (Interlocked.CompareExchange(ref _disposeInProgress, YES, NO) == YES) {
                return;
            }

            WaitHandle waitHandle = this.Disconnect();
            // A timeout throws only when disposing is true.
            if (!waitHandle.WaitOne(TLOCK) && disposing) {
                throw new TimeoutException(Resource.ERRMSG_DisconnectTimeout);
            }
        }
        #endregion Implements Dispose pattern

        #endregion
    }
}
