/*
 * Queues raw byte pieces under an id and runs each one through a Filler whose Add gives back zero
 * or more buffers. For each buffer it raises DataReceived, tagging it with the queue's id.
 */
using System;
using log4net;
using CALRIRIX.GeneralFunctionLibrary;

namespace L2AutoTradeCommn
{
    internal class SocketReceivedDataQueue : WorkerQueueWrapper<byte[]>
    {
        private readonly string _id;
        /// <summary>
        /// One Filler per queue is reused for every piece this instance handles.
        /// </summary>
        private readonly Filler _filler = new Filler();

        public SocketReceivedDataQueue( string id )
        {
            _id = id;
        }

        protected override bool ProcessItem( byte[] piece )
        {
            // The handler is copied once, so a subscriber removed mid-loop cannot null it between
            // the check and the call.
            var receiveDataHandler = DataReceived;

            foreach ( byte[] buffer in _filler.Add( piece ) )
            {
                if ( receiveDataHandler != null )
                {
                    // Handler exceptions are swallowed, so the loop still raises any remaining
                    // buffers from this piece.
                    try
                    {
                        receiveDataHandler( this, new DataReceivedEventArgs( _id, buffer ) );
                    }
                    catch ( Exception )
                    {
                    }
                }
            }

            return true;
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        public class DataReceivedEventArgs : EventArgs
        {
            public readonly byte[] Data;
            public readonly String ID;

            public DataReceivedEventArgs( string id, byte[] data )
            {
                ID = id;
                Data = data;
            }
        }

        private static readonly string DBG_CAT = typeof ( SocketReceivedDataQueue ).FullName;
    }
}
