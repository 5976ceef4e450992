/*
 * Base for TCP socket classes. Subclasses supply SendMessage(byte[], string) and report connection
 * changes through OnConnStatusChanged, which stores the status and raises ConnStatusChanged. The
 * public SendMessage overloads serialize a value at call time through DatacontractTranslator and
 * hand the actual send to a SendMessageQueue, so callers do not wait on the socket. DoSocketAction
 * runs socket work under a lock on the socket and turns any exception into a false result.
 */
using System;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

namespace L2AutoTradeCommn
{
    /// <summary>
    /// Abstract top socket that handles TCP connections. 
    /// </summary>
    public abstract class AbstractSocket
    {
        public const Int32 MAX_BUFFER_LEN = 10 * 1000;

        protected const Int32 PORT = 60000;
        protected const Int32 TLOCK = 10000;

        protected abstract void SendMessage(byte[] data, string clientID);

        protected void OnConnStatusChanged(ConnectionStatus status, string clientID)
        {
            // Stored before raising, so handlers that read the status see the new value.
            _connStatus = status;
            var handler = ConnStatusChanged;
            if (handler != null)
            {
                // Handler exceptions are swallowed so a failing subscriber cannot break the socket
                // code; subscribers after the one that throws are not called.
                try
                {
                    handler(this, new ConnectionStatusEventArgs(status, clientID));
                }
                catch (Exception)
                {
                }
            }
        }
        internal static string GetDataHash(Byte[] data)
        {
            // The 16-byte MD5 digest encodes to a 24-character Base64 string.
            byte[] hash = new MD5CryptoServiceProvider().ComputeHash(data);
            return Convert.ToBase64String(hash);
        }

        private readonly Dictionary<string, string> _workbookWorkerMap = new Dictionary<string, string>();

        protected ConnectionStatus _connStatus = ConnectionStatus.None;

        private readonly SendMessageQueue _sendMsgQueue = new SendMessageQueue();

        protected AbstractSocket()
        {
        }

        protected delegate void SocketAction(Socket socket);

        protected delegate T SocketFunc<T>(Socket socket);

        /// <summary>
        /// specific for sending/receiving along pairs
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        protected bool DoSocketAction(SocketAction action, Socket socket)
        {
            int tmp;
            // Wraps the action as a function returning a dummy 0, so both overloads share the same
            // locking and error handling.
            return DoSocketAction(s =>
            {
                action(s);
                return 0;
            }, socket, out tmp);
        }

        /// <summary>
        /// specific for sending/receiving along pairs
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        protected bool DoSocketAction<T>(SocketFunc<T> func, Socket socket, out T retval)
        {
            // Set first so that retval is default(T) on every false return.
            retval = default(T);

            if (socket == null)
            {
                return false;
            }
            // Locking on the socket makes concurrent callers take turns, so one caller's send and
            // receive pair is not interleaved with another's.
            lock (socket)
            {
                try
                {
                    retval = func(socket);
                    return true;
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        public event EventHandler<ConnectionStatusEventArgs> ConnStatusChanged;

        public void UpdateWorkbookWorkerMap(string workbook, string workerID)
        {
            lock (_workbookWorkerMap)
            {
                if (workerID != null)
                {
                    // The indexer adds or overwrites, so registering a workbook again replaces its
                    // worker.
                    _workbookWorkerMap[workbook] = workerID;
                }
                else // probably the value hasn't been registered when first appearing in qntrack spreadsheet
                {
                    // Remove on a workbook that is not in the map does nothing.
                    _workbookWorkerMap.Remove(workbook);
                }
            }
        }

        public void SendMessage(IPortableRepresentable value)
        {
            SendMessage(value, null);
        }

        public void SendMessage(IPortableRepresentable value, String recipientID)
        {
            // Serialized on the caller's thread, so changes made to value after this call do not
            // affect what is sent.
            var buffer = DatacontractTranslator.GetPortableMessage(value);
            _sendMsgQueue.Enqueue(() =>
                {
                    SendMessage(buffer, recipientID);
                });
        }

        private class SendMessageQueue : CALRIRIX.GeneralFunctionLibrary.WorkerQueueWrapper<ThreadStart>
        {
            protected override Boolean ProcessItem(ThreadStart item)
            {
                item();
                return true;
            }
        }

        private static readonly string DBG_CAT = typeof(AbstractSocket).FullName;

    }
}
